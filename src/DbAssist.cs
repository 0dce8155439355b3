/*
 * Runs queries against named connections and returns each row as a list of strings. The overload
 * that takes params picks the connection, reads the SQL text from a named node of an XML file, and
 * formats it with the adapter and the arguments. It then passes the SQL to the raw-SQL overload,
 * which reads every column by position. XML helpers are cached per file name and shared across
 * threads.
 */
using DBAdapte;
using Linger.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

namespace PDPControl
{
    /// <summary>
    /// Member names are passed as text to GetDBAdapter, so renaming a member changes the connection
    /// it selects.
    /// </summary>
    public enum DbConnect
    {
        ConnMain,        
        DeviceParam,
        Province,
        EMS,
        OPMS,
        OMS,
        PMS,
        PeiWang
    }

    class DbAssist
    {
        static ConcurrentDictionary<string, XmlHelper> dicHelper = new ConcurrentDictionary<string, XmlHelper>();
        public static XmlHelper GetXmlObj(string strFile)
        {
            // Under contention GetOrAdd may run the factory more than once, but only one helper is
            // kept for each file name.
            return dicHelper.GetOrAdd(strFile, f => new XmlHelper(f));
        }

        public static DBAdapter GetAdapter(DbConnect dc)
        {
            return YshGrid.GetCurrDBManager().GetDBAdapter(dc.ToString());
        }

        public static List<List<string>> GetDataListEx(string strXmlFile, string strNode, params object[] strParams)
        {
            return GetDataListEx(DbConnect.ConnMain, strXmlFile, strNode, strParams);
        }

        public static List<List<string>> GetDataListEx(DbConnect dc, string strXmlFile, string strNode, params object[] strParams)
        {
            DBAdapter adapter = GetAdapter(dc);
            XmlHelper xHelper = GetXmlObj(strXmlFile);
            string strSql = DBAdapte.DBHelper.Format(adapter, xHelper.GetNodeValue(strNode), strParams);
            return GetDataListEx(dc, strSql);
        }

        public static List<List<string>> GetDataListEx(DbConnect dc, string strSql)
        {
            List<List<string>> lsReturn = new List<List<string>>();
            DBAdapter adapter = GetAdapter(dc);
            using (IDataReader reader = adapter.ExecuteReader(strSql))
            {
                while (reader.Read())
                {
                    List<string> lsItem = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object objItem = reader[i];
                        // Dates are written as yyyy-MM-dd HH:mm:ss. Other values, DBNull included,
                        // go through ToString, and DBNull gives an empty string.
                        if (objItem is DateTime)
                        {
                            lsItem.Add(Convert.ToDateTime(objItem).ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else
                        {
                            lsItem.Add(objItem.ToString());
                        }
                    }
                    lsReturn.Add(lsItem);
                }
            }
            return lsReturn;
        }
    }
}
