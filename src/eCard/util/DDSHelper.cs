/*
 * Static holders for a configuration object and a log, plus helpers that write a message to that
 * log and echo it to the console with an HH:mm:ss.fff timestamp.
 */
using System;
using System.Collections.Generic;
using vs.com.dalbero.gdsbg.easbu.dci.ped.itf;

namespace vs.com.dalbero.pdss.pet_store.eCard.util
{
    class DDSHelper
    {
        public static vs.com.dalbero.easbg.easbu.dci.ped.itf.IDCIConfiguration IDCIConfiguration;
        public static IDCILog IDCILog;
        /// <summary>
        /// True only when GlobalParamMap, cast to Dictionary&lt;string, object&gt;, maps "IsDebug"
        /// to a value whose string form is "1"; a missing key throws.
        /// </summary>
        public static bool IsDebug { get { return ((Dictionary<string, object>)IDCIConfiguration.GlobalParamMap)["IsDebug"].ToString() == "1"; } }
        public static void Log(DCILogLevel LogLevel, string sMsg, object oValue)
        {
            IDCILog.write((int)LogLevel, sMsg, oValue);
            Console.WriteLine("{0} █ {1}", DateTime.Now.ToString("HH:mm:ss.fff"), sMsg);
        }

        public static void Log(DCILogLevel LogLevel, string sMsg)
        {
            IDCILog.write((int)LogLevel, sMsg, null);
            Console.WriteLine("{0} █ {1}", DateTime.Now.ToString("HH:mm:ss.fff"), sMsg);
        }
    }
}
