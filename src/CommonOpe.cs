/*
 * Provides two extension helpers and builds the current user's menu from module rows. LoadMenu
 * returns an empty list when no user is signed in. Otherwise it loads every row of tbModuleInfo,
 * ordered by parent id and then index, and keeps only the modules whose privilege string the
 * privilege helper accepts. Each kept module becomes a flat list of six strings, in the order the
 * query returned them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PDPControl
{
    public static class CommonOpe
    {
        /// <summary>
        /// Returns strDef only for a null reference; any non-null object returns its own ToString
        /// text, even when that text is empty.
        /// </summary>
        public static string ToStr(this object o, string strDef)
        {
            return o == null ? strDef : o.ToString();
        }

        /// <summary>
        /// Looks up a public field by exact, case-sensitive name on the compile-time type T rather
        /// than the runtime type, so a field declared only on a derived type is not found; returns
        /// null when no field matches.
        /// </summary>
        public static object GetFieldValue<T>(this T obj, string strName) where T : class
        {
            Type t = typeof(T);            
            FieldInfo[] fieldInfos = t.GetFields();
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                if (fieldInfo.Name == strName)
                {
                    return fieldInfo.GetValue(obj);
                }
            }
            return null;
        }
    }

    class ElementMenu
    {
        public static List<List<string>> LoadMenu()
        {
            YshJWT.UserInfo user = YshWebUI.GetUserInfo();
            if (user == null) return new List<List<string>>();

            YshPrivHelper helper = new YshPrivHelper(user.UserNum, Common.CHECK_VERSION);
            DBAdapte.DBAdapter db = YshGrid.GetCurrDBManager().GetDBAdapter(string.Empty);
            List<ModuleInfo> lstModule = GetAllModuleInfo(db);            
            return GetRootModule(lstModule, helper);
        }

        private static List<List<string>> GetRootModule(List<ModuleInfo> lstModule, YshPrivHelper helper)        
        {            
            List<List<string>> lstMenu = new List<List<string>>();
            foreach (ModuleInfo info in lstModule)
            {
                // A module whose privilege string fails Judge is skipped, and the flat parent-id
                // order from the query is kept rather than rebuilt into a tree.
                if (!helper.Judge(info._priv)) { continue; }                
                lstMenu.Add(GetMenuData(info));
            }
            return lstMenu;
        }

        public class ModuleInfo
        {
            public int _id = 0;
            public string _name = string.Empty;
            public string _type = string.Empty;            
            public string _priv = string.Empty;
            public string _arg = string.Empty;
            public int _idx = 0;
            public string _pid = string.Empty;
        }

        private static List<string> GetMenuData(ModuleInfo info)
        {
            // Consumers read by position: id, name, parent id, index, type, argument.
            return new List<string>() { info._id.ToString(), info._name, info._pid, info._idx.ToString(), info._type, info._arg };
        }

        public static List<ModuleInfo> GetAllModuleInfo(DBAdapte.DBAdapter db)
        {
            string strSql = "SELECT * FROM tbModuleInfo ORDER BY pmoduleid,moduleidx";
            List<ModuleInfo> lstInfo = new List<ModuleInfo>();
            using (System.Data.IDataReader reader = db.ExecuteReader(strSql))
            {
                while (reader.Read())
                {
                    lstInfo.Add(GetModuleInfoFromReader(reader));
                }
            }
            return lstInfo;
        }

        private static ModuleInfo GetModuleInfoFromReader(System.Data.IDataReader r)
        {
            ModuleInfo info = new ModuleInfo();
            info._id = DBAdapte.DBHelper.GetIntFromDB(r["moduleid"], 0);
            info._name = r["modulename"].ToString();
            info._type = r["moduletype"].ToString();            
            // The stored argument is wrapped in braces, so an empty or null column yields "{}".
            info._arg = "{" + r["modulearg"].ToString() + "}";
            info._priv = r["modulepriv"].ToString();
            info._pid = r["pmoduleid"].ToString();
            info._idx = DBAdapte.DBHelper.GetIntFromDB(r["moduleidx"], 0);
            return info;
        }
    }
}
