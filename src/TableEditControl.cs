/*
 * Reads and edits rows of configured tables for a grid editor, using column settings from the
 * GetTableEditColumn query. GetData turns those settings into column JSON and selects every
 * configured column. AddData, ModifyData and DeleteData build insert, update and delete statements
 * keyed on the table's auto-increment column. That column name is cached per table in a shared
 * static dictionary, filled by GetData or by GetIdentity.
 */
using Linger.Common;
using Newtonsoft.Json;
using PDP2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using YshJWT;

namespace PDPControl
{
    /// <summary>
    /// One option of a select column: the stored value and the shown label.
    /// </summary>
    class ColumnSource
    {
        public string value { get; set; }
        public string label { get; set; }
    }

    /// <summary>
    /// Column definition sent to the editor; slot is the lower-cased column name that also keys the
    /// row dictionaries.
    /// </summary>
    class Column
    {
        public string title { get; set; }
        public string slot { get; set; }
        public string colType { get; set; }
        public int? width { get; set; }
        public int? minWidth { get; set; }
        public bool isfilter { get; set; }
        public List<ColumnSource> selColData { get; set; }
    }

    class TableEditControl
    {
        public static string strXmlFile = "PDPControl.xml";
        public static XmlHelper helper = new XmlHelper(strXmlFile);
        /// <summary>
        /// Maps a table name, exactly as passed, to its lower-cased auto-increment column; TryAdd
        /// keeps the first value for each name for as long as the process runs.
        /// </summary>
        public static ConcurrentDictionary<string, string> dicIdentity = new ConcurrentDictionary<string, string>();

        public string[] GetData(string strTable, string strCondition)
        {
            List<string> lsColumnSlot = new List<string>();
            List<Column> lsColumn = new List<Column>();
            // Each row holds title, column name, auto-increment flag, type, option source, width,
            // minimum width and filter flag.
            List<List<string>> lsColumns = DbAssist.GetDataListEx(strXmlFile, "GetTableEditColumn", strTable.ToLower());
            foreach (List<string> lsRes in lsColumns)
            {
                lsColumnSlot.Add(lsRes[1].ToLower());
                // The auto-increment column is still selected, so each row carries its id, but it
                // gets no editable column definition.
                if (lsRes[2] == "1")
                {   //是否自增               
                    dicIdentity.TryAdd(strTable, lsRes[1].ToLower());
                    continue;
                }
                // Empty widths stay null and are dropped from the JSON; filtering is on only when
                // the flag is exactly 1.
                Column column = new Column()
                {
                    title = lsRes[0],
                    slot = lsRes[1].ToLower(),
                    colType = lsRes[3],
                    selColData = string.IsNullOrEmpty(lsRes[4]) ? new List<ColumnSource>() : GetColumnSource(lsRes[4]),
                    width = string.IsNullOrEmpty(lsRes[5]) ? (int?)null : Convert.ToInt32(lsRes[5]),
                    minWidth = string.IsNullOrEmpty(lsRes[6]) ? (int?)null : Convert.ToInt32(lsRes[6]),
                    isfilter = (!string.IsNullOrEmpty(lsRes[7]) && Convert.ToInt32(lsRes[7]) == 1)
                };
                lsColumn.Add(column);
            }
            List<Dictionary<string, string>> lsData = new List<Dictionary<string, string>>();
            DBAdapte.DBAdapter adapter = YshGrid.GetCurrDBManager().GetDBAdapter("ConnMain");
            // Configured columns ID and Name on table t give "select id,name from t"; strCondition
            // is appended after where as given.
            string strSql = string.Format("select {0} from {1}", string.Join(",", lsColumnSlot), strTable);
            if (!string.IsNullOrEmpty(strCondition))
            {
                strSql += " where " + strCondition;
            }
            using (IDataReader reader = adapter.ExecuteReader(strSql))
            {
                while (reader.Read())
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Keys are the lower-cased names the reader reports, matching the slot
                        // values of the column definitions.
                        dic.Add(reader.GetName(i).ToLower(), reader[i].ToString());
                    }
                    lsData.Add(dic);
                }
            }
            return new string[] {
                JsonConvert.SerializeObject(lsColumn, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }),
                JsonConvert.SerializeObject(lsData)
            };
        }

        public static List<ColumnSource> GetColumnSource(string strInfo)
        {
            List<ColumnSource> lsReturn = new List<ColumnSource>();
            // Text that starts with { and ends with } is parsed as a JSON object whose keys become
            // option values and whose values become labels.
            if (Regex.IsMatch(strInfo, @"^\{.*\}$"))
            {   //json对象
                Dictionary<string, string> dicItems = JsonConvert.DeserializeObject<Dictionary<string, string>>(strInfo);
                foreach (KeyValuePair<string, string> pair in dicItems)
                {
                    ColumnSource item = new ColumnSource() { value = pair.Key, label = pair.Value };
                    lsReturn.Add(item);
                }
                return lsReturn;
            }
            else
            {
                // Otherwise the format is connection:file:node[:fields]; for example,
                // ConnMain:PDPControl:GetX runs the GetX SQL from PDPControl.xml on ConnMain, and
                // fewer than three parts makes the index access throw.
                string[] arr = strInfo.Split(':');
                string strDbNode = arr[0];
                string strFile = arr[1] + ".xml";
                string strSqlNode = arr[2];
                List<string> lsArgs = new List<string>();
                if (arr.Length > 3)
                {
                    // Each listed name is resolved against the current user: an OtherInfo entry
                    // wins, otherwise a public UserInfo field is read, and a name that matches
                    // neither throws. Values are passed in the order listed.
                    string[] arrUserItems = arr[3].Split(',');
                    for (int i = 0; i < arrUserItems.Length; i++)
                    {
                        UserInfo user = YshWebUI.GetUserInfo();
                        string strArg = string.Empty;
                        if(user.OtherInfo.ContainsKey(arrUserItems[i]))
                            strArg = user.OtherInfo[arrUserItems[i]];
                        else
                            strArg = user.GetFieldValue(arrUserItems[i]).ToString();                       
                        lsArgs.Add(strArg);
                    }
                }
                DBAdapte.DBAdapter adapter = YshGrid.GetCurrDBManager().GetDBAdapter(strDbNode);
                string strSql = DBAdapte.DBHelper.Format(adapter, new XmlHelper(strFile).GetNodeValue(strSqlNode), lsArgs.ToArray());
                using (IDataReader reader = adapter.ExecuteReader(strSql))
                {
                    while (reader.Read())
                    {
                        // The first query column is the option value and the second is the label.
                        ColumnSource item = new ColumnSource() { value = reader[0].ToString(), label = reader[1].ToString() };
                        lsReturn.Add(item);
                    }
                }
                return lsReturn;
            }
        }

        //自增列名，取自该表的配置；所传列须为配置中的列
        private static string GetIdentity(string strTable, IEnumerable<string> lsKey)
        {
            // Reads the configuration on every call, caches the auto-increment column, and
            // requires every passed key to be a configured lower-cased name; the comparison is
            // case-sensitive, so Name fails where name passes.
            List<string> lsColumnSlot = new List<string>();
            foreach (List<string> lsRes in DbAssist.GetDataListEx(strXmlFile, "GetTableEditColumn", strTable.ToLower()))
            {
                lsColumnSlot.Add(lsRes[1].ToLower());
                if (lsRes[2] == "1") dicIdentity.TryAdd(strTable, lsRes[1].ToLower());
            }
            List<string> lsUnknown = lsKey.Except(lsColumnSlot).ToList();
            if (lsUnknown.Count > 0) throw new ArgumentException("未配置的列: " + string.Join(",", lsUnknown));
            // Throws KeyNotFoundException when the table has no configured auto-increment column.
            return dicIdentity[strTable];
        }

        public string[] AddData(string strTable, string strColumnData)
        {
            Dictionary<string, string> dicColumn = JsonConvert.DeserializeObject<Dictionary<string, string>>(strColumnData);
            //主键是否存在，如果存在，则从dicColumn中除去
            string strIdentity = GetIdentity(strTable, dicColumn.Keys);
            // The id column is removed so the database assigns it; the method returns the id
            // column name and the new id.
            if (dicColumn.Keys.Contains(strIdentity))
            {
                dicColumn.Remove(strIdentity);
            }
            List<object> lsValue = new List<object>();
            foreach (KeyValuePair<string, string> pair in dicColumn)
            {
                // Empty values become SQL null; other values are quoted with their single quotes
                // doubled, so it's becomes 'it''s'.
                lsValue.Add(string.IsNullOrEmpty(pair.Value) ? "null" : ("'" + pair.Value.Replace("'", "''") + "'"));
            }
            DBAdapte.DBAdapter adapter = YshGrid.GetCurrDBManager().GetDBAdapter("ConnMain");
            string strSql = string.Format("insert into {0}({1}) values({2})", strTable, string.Join(",", dicColumn.Keys), string.Join(",", lsValue));
            return new string[] { strIdentity, adapter.ExecuteInsertCommandGetID(strSql).ToString() };
        }

        public bool ModifyData(string strTable, string strColumnData)
        {
            DBAdapte.DBAdapter adapter = YshGrid.GetCurrDBManager().GetDBAdapter("ConnMain");
            List<string> lsDataItem = new List<string>();
            string strWhere = "";
            Dictionary<string, string> dicColumn = JsonConvert.DeserializeObject<Dictionary<string, string>>(strColumnData);
            string strIdentityName = GetIdentity(strTable, dicColumn.Keys);
            foreach (KeyValuePair<string, string> pair in dicColumn)
            {
                // The id column's value forms the where clause; every other column becomes a set
                // item, and an empty value sets the column to null.
                if (pair.Key.Equals(strIdentityName))
                {
                    strWhere = pair.Key + "='" + (pair.Value ?? string.Empty).Replace("'", "''") + "'";
                }
                else lsDataItem.Add(pair.Key + "=" + (string.IsNullOrEmpty(pair.Value) ? "null" : "'" + pair.Value.Replace("'", "''") + "'"));
            }
            string strSql = string.Format("update {0} set {1} where {2}", strTable, string.Join(",", lsDataItem), strWhere);
            // Returns true only when exactly one row changed; zero or several changed rows give
            // false.
            return adapter.ExecuteCommand(strSql) == 1;
        }

        public bool DeleteData(string strTable, string strColumnData)
        {
            DBAdapte.DBAdapter adapter = YshGrid.GetCurrDBManager().GetDBAdapter("ConnMain");
            string strWhere = "";
            Dictionary<string, string> dicColumn = JsonConvert.DeserializeObject<Dictionary<string, string>>(strColumnData);
            // An empty key list is passed, so only the id entry of strColumnData is used and any
            // other keys are ignored.
            string strIdentityName = GetIdentity(strTable, new string[0]);
            if (dicColumn.Keys.Contains(strIdentityName))
            {
                strWhere = strIdentityName + "='" + (dicColumn[strIdentityName] ?? string.Empty).Replace("'", "''") + "'";
            }           
            string strSql = string.Format("delete from {0} where {1}", strTable, strWhere);
            return adapter.ExecuteCommand(strSql) == 1;
        }
    }
}
