/*
 * Produces the column and row JSON for a workflow item list. GetFlowListInfo collects item keys
 * from the flow server according to a list type and joins them with commas into a condition, then
 * calls GetInfo. GetInfo builds columns from the GetFlowListColumns query, reads the list SQL from
 * FlowListSql.xml and returns an object array: the column list at index 0 and the row dictionaries
 * at index 1.
 */
using Linger.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PDPControl
{
    class FlowListControl
    {
        public static string strXmlFile = "PDPControl.xml";

        /// <summary>
        /// Returns two JSON strings, columns with null properties dropped and then rows; an empty
        /// or unrecognised type gathers no keys, so the condition passed on is an empty string.
        /// </summary>
        public string[] GetFlowListInfo(string strFlow, string strSqlNode, string strType, string strArg)
        {
            List<string> lsState = GetStateItemList(FlowUsing.GetFlowServer(string.Empty), strFlow, strType, strArg);
            string strCondition = string.Join(",", lsState);
            object[] arrReturns = GetInfo(strFlow, strSqlNode, strCondition);
            List<TableColumn> lsColumn = arrReturns[0] as List<TableColumn>;
            List<Dictionary<string, string>> lsData = arrReturns[1] as List<Dictionary<string, string>>;            
            return new string[] {
                JsonConvert.SerializeObject(lsColumn, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }),
                JsonConvert.SerializeObject(lsData) };
        }

        /// <summary>
        /// Callers cast the two array slots back to their list types, so the slot order must stay
        /// as it is.
        /// </summary>
        public static object[] GetInfo(string strFlow, string strSqlNode, string strCondition)
        {
            List<List<string>> lsColumns = DbAssist.GetDataListEx(strXmlFile, "GetFlowListColumns", strFlow);
            List<TableColumn> lsColumn = new List<TableColumn>();
            lsColumn.Add(new TableColumn() { title = "序号", type = "index", width = 80 });
            List<string> lsFieldName = new List<string>();
            foreach (List<string> item in lsColumns)
            {                
                TableColumn column = new TableColumn()
                {
                    title = item[0],
                    key = item[1],
                    width = string.IsNullOrEmpty(item[2]) ? (int?)null : Convert.ToInt32(item[2]),
                    align = string.IsNullOrEmpty(item[3]) ? null : item[3]
                };
                // Every configured key is later read from the result set by name, so the list SQL
                // must return each key as a column, and itemid as well.
                lsFieldName.Add(column.key);
                lsColumn.Add(column);
            }
            
            DBAdapte.DBAdapter adapter = YshGrid.GetCurrDBManager().GetDBAdapter("ConnMain");
            string strSql = adapter.GetSQL(new XmlHelper("FlowListSql.xml").GetSqlString(strSqlNode), strCondition);
            List<Dictionary<string, string>> lsDic = new List<Dictionary<string, string>>();            
            using (IDataReader reader = adapter.ExecuteReader(strSql))
            {
                while (reader.Read())
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // itemid is added first, so a configured key also named itemid makes Add throw
                    // on the duplicate.
                    dic.Add("itemid", reader["itemid"].ToString());
                    lsFieldName.ForEach(key => { dic.Add(key, reader[key].ToString());});
                    lsDic.Add(dic);
                }
            }                      
            return new object[] { lsColumn, lsDic };
        }

        private List<string> GetStateItemList(FlowServer.FlowServer fs, string strFlowID, string strType, string strArg)
        {   
            List<string> lsReturn = new List<string>();
            if (string.IsNullOrEmpty(strType)) return lsReturn;
            YshJWT.UserInfo user = YshWebUI.GetUserInfo();
            // Both branches read user.UserNum, so a signed-in user is required.
            switch (strType)
            {
                case "deal":
                    DateTime dtNow = DateTime.Now;
                    // strArg has the form days[,operation]: "7" keeps history from seven days
                    // before now up to now, while "7,abc" also filters on the operation abc.
                    string[] arrArgs = strArg.Split(',');
                    DateTime argTime = dtNow - new TimeSpan(int.Parse(arrArgs[0]), 0, 0, 0);
                    string strOperation = string.Empty;
                    if (arrArgs.Length > 1) strOperation = arrArgs[1];

                    // The sub-conditions are combined with And, and the time window includes its
                    // start and excludes the current moment.
                    DBSearch.CompsiteCondition con = new DBSearch.CompsiteCondition(DBSearch.RelateEnum.And);
                    con.AddSubCondition(new FlowServer.FlowHistoryCondition(5, user.UserNum));
                    con.AddSubCondition(new FlowServer.FlowHistoryCondition(4, argTime, DBSearch.CompareEnum.MoreEqu));
                    con.AddSubCondition(new FlowServer.FlowHistoryCondition(4, dtNow, DBSearch.CompareEnum.LessThen));
                    if (!string.IsNullOrEmpty(strOperation))
                        con.AddSubCondition(new FlowServer.FlowHistoryCondition(3, strOperation));
                    Dictionary<string, FlowServer.ItemFlowHisList> dicHistory = fs.GetHistoryList(strFlowID, con);
                    // Only the keys of the returned history map are collected.
                    foreach (KeyValuePair<string, FlowServer.ItemFlowHisList> pair in dicHistory) lsReturn.Add(pair.Key);
                    break;
                case "mynode":
                    // For mynode, strArg goes straight to GetCurrentItems together with the user
                    // number as text.
                    GudUsing.EnumHelper.AddSkipSame(lsReturn, fs.GetCurrentItems(strFlowID, strArg, user.UserNum.ToString()));
                    break;
            }     
            return lsReturn;
        }

        public FlowServer.Flow GetFlowInfo(string strFlow)
        {
            FlowServer.FlowServer fs = FlowUsing.GetFlowServer(string.Empty);
            return fs.GetFlow(strFlow);
        }
    }
}
