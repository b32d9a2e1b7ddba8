// Stand-in for the DCI host framework: its log and configuration types, and the host's side of them.
using System;
using System.Collections.Generic;
using System.Configuration;

namespace vs.com.dalbero.gdsbg.easbu.dci.ped.itf
{
    public enum DCILogLevel { Debug, Error }

    public interface IDCILog
    {
        void write(int iLogLevel, string sMsg, object oValue);
    }

    //the host's log: level, message and value as one line on standard error
    public class DCILog : IDCILog
    {
        public void write(int iLogLevel, string sMsg, object oValue)
        {
            Console.Error.WriteLine("{0} {1} {2}", (DCILogLevel)iLogLevel, sMsg, oValue);
        }
    }
}

namespace vs.com.dalbero.easbg.easbu.dci.ped.itf
{
    public interface IDCIConfiguration
    {
        object GlobalParamMap { get; }
    }

    //the host's configuration: app.config's appSettings
    public class DCIConfiguration : IDCIConfiguration
    {
        public object GlobalParamMap { get; private set; }

        public DCIConfiguration()
        {
            var map = new Dictionary<string, object>();
            foreach (string sKey in ConfigurationManager.AppSettings.AllKeys)
                map[sKey] = ConfigurationManager.AppSettings[sKey];
            GlobalParamMap = map;
        }
    }
}
