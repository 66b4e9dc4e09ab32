// Stand-ins for the host application itself (IHostBI, which stores the logged data a plug-in hands it) and
// for its remote database server (IRemoteDatabaseServer); both keep what they get in memory to read back.
using System;
using System.Collections.Generic;
using System.Xml;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;

namespace WmrStandIns
{
    public class HostStandIn : IHostBI
    {
        private readonly Dictionary<string, List<LoggingFunction>> m_objSaved = new Dictionary<string, List<LoggingFunction>>();

        /// <summary>"savevirtualloggeddata" [LoggingFunction, main site]: keeps the function and returns true; anything else false.</summary>
        public object Execute(PlugCmd a_objCmd)
        {
            if (a_objCmd == null
                || !string.Equals(a_objCmd.Command, "savevirtualloggeddata", StringComparison.OrdinalIgnoreCase)
                || a_objCmd.Parameters.Count < 2
                || !(a_objCmd.Parameters[0] is LoggingFunction objFunction))
            {
                return false;
            }
            string strMainSite = a_objCmd.Parameters[1] as string ?? "";
            lock (m_objSaved)
            {
                if (!m_objSaved.TryGetValue(strMainSite, out List<LoggingFunction> objList))
                    m_objSaved[strMainSite] = objList = new List<LoggingFunction>();
                objList.Add(objFunction);
            }
            return true;
        }

        /// <summary>The logging functions saved for a main site, in the order they came.</summary>
        public IList<LoggingFunction> SavedFor(string mainSite)
        {
            lock (m_objSaved)
                return m_objSaved.TryGetValue(mainSite ?? "", out List<LoggingFunction> objList)
                    ? objList.ToArray() : new LoggingFunction[0];
        }
    }

    public class RemoteDatabaseStandIn : IRemoteDatabaseServer
    {
        private readonly List<XmlDocument> m_objSites = new List<XmlDocument>();
        private readonly Dictionary<string, List<LoggingFunction>> m_objLogData = new Dictionary<string, List<LoggingFunction>>();

        public object SaveLogData(string a_strMainSite, LoggingFunction a_objLoggingFunction)
        {
            if (a_objLoggingFunction == null)
                return false;
            lock (m_objLogData)
            {
                string strKey = a_strMainSite ?? "";
                if (!m_objLogData.TryGetValue(strKey, out List<LoggingFunction> objList))
                    m_objLogData[strKey] = objList = new List<LoggingFunction>();
                objList.Add(a_objLoggingFunction);
            }
            return true;
        }

        public bool SaveSite(XmlDocument a_objSite)
        {
            if (a_objSite == null)
                return false;
            lock (m_objSites)
                m_objSites.Add(a_objSite);
            return true;
        }

        /// <summary>The site documents saved, in the order they came.</summary>
        public IList<XmlDocument> Sites
        {
            get { lock (m_objSites) return m_objSites.ToArray(); }
        }

        /// <summary>The log data saved for a main site, in the order it came.</summary>
        public IList<LoggingFunction> LogDataFor(string a_strMainSite)
        {
            lock (m_objLogData)
                return m_objLogData.TryGetValue(a_strMainSite ?? "", out List<LoggingFunction> objList)
                    ? objList.ToArray() : new LoggingFunction[0];
        }
    }
}
