// Stand-in for the host application's database library (PrimeWorks.DataBaseLibrary): the local (XML)
// database, kept in memory here, and the remote database server interface. Only what the driver calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using PrimeWorks.CommonData;

namespace PrimeWorks.DataBaseLibrary
{
    public enum ObjectType { LoggerConfig }

    /// <summary>One named object of the database.</summary>
    public class PWObject
    {
        public string Name { get; set; }
        public ObjectType Type { get; set; }
        public object Data { get; set; }
        public bool VirtualSite { get; set; }
    }

    public class DataBaseManager
    {
        private readonly List<PWObject> m_objObjects = new List<PWObject>();

        /// <summary>The object of that name and type; null when absent unless a_blnCreate (then a new empty one).</summary>
        public PWObject FindObject(string a_strName, ObjectType a_enType, object a_objParent, bool a_blnCreate)
        {
            lock (m_objObjects)
            {
                PWObject objFound = m_objObjects.Find(o => o.Type == a_enType && o.Name == a_strName);
                if (objFound == null && a_blnCreate)
                {
                    objFound = new PWObject { Name = a_strName, Type = a_enType };
                    m_objObjects.Add(objFound);
                }
                return objFound;
            }
        }
    }

    /// <summary>In-memory stand-in of the host's XML database.</summary>
    public class DataBase
    {
        public DataBaseManager Manager { get; } = new DataBaseManager();

        /// <summary>Stores a logger config under its site name (its public SiteName property).</summary>
        public bool SetConfigData(object a_objConfig, bool a_blnVirtualSite)
        {
            PropertyInfo objSiteName = a_objConfig?.GetType().GetProperty("SiteName", BindingFlags.Public | BindingFlags.Instance);
            string strSiteName = objSiteName?.GetValue(a_objConfig, null) as string;
            if (string.IsNullOrEmpty(strSiteName))
                return false;
            PWObject objEntry = Manager.FindObject(strSiteName, ObjectType.LoggerConfig, null, true);
            lock (objEntry)
            {
                objEntry.Data = a_objConfig;
                objEntry.VirtualSite = a_blnVirtualSite;
            }
            return true;
        }

        /// <summary>The config stored in a_objFound when it is of type a_typConfig, else null.</summary>
        public object GetConfigData(PWObject a_objFound, Type a_typConfig)
        {
            if (a_objFound == null || a_typConfig == null)
                return null;
            object objData = a_objFound.Data;
            return a_typConfig.IsInstanceOfType(objData) ? objData : null;
        }
    }

    /// <summary>The host's remote database server.</summary>
    public interface IRemoteDatabaseServer
    {
        object SaveLogData(string a_strMainSite, LoggingFunction a_objLoggingFunction);
        bool SaveSite(XmlDocument a_objSite);
    }
}
