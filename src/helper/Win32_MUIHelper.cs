/*
 * Declares kernel32 functions for locale names and language identifiers. The two name functions
 * fill a caller-supplied StringBuilder as Unicode, up to the count given. The four language
 * functions take no arguments and return a 16-bit identifier.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace vs.com.dalbero.pdss.helper
{
    //kernel32's locale and UI language functions (MUI)
    public static class Win32_MUIHelper
    {
        /// <summary>
        /// cchLocaleName is counted in characters, so it should not exceed the builder's capacity.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetUserDefaultLocaleName(StringBuilder lpLocaleName, int cchLocaleName);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetSystemDefaultLocaleName(StringBuilder lpLocaleName, int cchLocaleName);
        [DllImport("kernel32.dll")]
        public static extern ushort GetUserDefaultUILanguage();
        [DllImport("kernel32.dll")]
        public static extern ushort GetSystemDefaultLangID();
        [DllImport("kernel32.dll")]
        public static extern ushort GetUserDefaultLangID();
        [DllImport("kernel32.dll")]
        public static extern ushort GetThreadUILanguage();
    }
}
