/*
 * Declares kernel32's GetLocaleInfo with Unicode marshaling, so the StringBuilder receives
 * wide-character text.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace vs.com.dalbero.pdss.helper
{
    //kernel32's locale information
    public static class Win32_LocaleHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetLocaleInfo(int Locale, int LCType, StringBuilder lpLCData, int cchData);
    }
}
