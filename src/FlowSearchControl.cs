/*
 * Serves the search form and the search results for a workflow. GetSearchInfo turns rows of the
 * GetFlowSearchInfo query into control descriptions, filling option lists from TableEditControl or
 * from the flow's search nodes. GetSearchListInfo parses the submitted JSON conditions into a SQL
 * fragment and reuses FlowListControl.GetInfo to get columns and rows. It then appends a state
 * column computed for each item by the flow server. GetStateItemList separately maps state names
 * to item ids.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PDPControl
{
    class FlowSearchControl
    {
        public static string strXmlFile = "PDPControl.xml";

        public string GetSearchInfo(string strFlow)
        {
            List<Dictionary<string, object>> lsReturn = new List<Dictionary<string, object>>();
            List<List<string>> lsResult = DbAssist.GetDataListEx(strXmlFile, "GetFlowSearchInfo", strFlow);
            foreach (List<string> lsItem in lsResult)
            {
                Dictionary<string, object> dicItem = new Dictionary<string, object>();
                dicItem.Add("title", lsItem[0]);
                // Each row holds title, control kind, option source and field; the kind is
                // prefixed with "flowsearch-" to form the control name.
                dicItem.Add("ctrlname", "flowsearch-" + lsItem[1]);
                // Only select and checkboxgroup controls get a datalist: select options come from
                // the option-source text, checkboxgroup options from the flow's search nodes.
                if (lsItem[1] == "select")
                {
                    dicItem.Add("datalist", TableEditControl.GetColumnSource(lsItem[2]));
                }
                else if (lsItem[1] == "checkboxgroup")
                {
                    dicItem.Add("datalist", GetState(strFlow));
                }
                dicItem.Add("field", lsItem[3]);
                lsReturn.Add(dicItem);
            }
            return JsonConvert.SerializeObject(lsReturn);
        }

        public string[] GetSearchListInfo(string strFlow, string strSqlNode, string strConds)
        {
            strConds = strConds.Replace("@@", "");
            // The expected shape maps a field name to an object with r, the relation code, and v,
            // the value, for example {"a.name":{"r":"l","v":"x"}}.
            Dictionary<string, Dictionary<string, string>> dicConds = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(strConds);
            strConds = GetConditions(dicConds);
            object[] arrReturns = FlowListControl.GetInfo(strFlow, strSqlNode, strConds);
            List<TableColumn> lsColumn = arrReturns[0] as List<TableColumn>;
            List<Dictionary<string, string>> lsData = arrReturns[1] as List<Dictionary<string, string>>;
            // The state column is appended after the configured columns, and each row gets a
            // matching state entry looked up by its itemid.
            lsColumn.Add(new TableColumn() { title = "单子状态", key = "state" });
            FlowServer.FlowServer fs = FlowUsing.GetFlowServer(string.Empty);

            FlowServer.Flow flow = fs.GetFlow(strFlow);
            lsData.ForEach(dic => { dic.Add("state", FlowHelper.GetFlowState(fs, flow, dic["itemid"], true)); });
            return new string[] {
                JsonConvert.SerializeObject(lsColumn, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }),
                JsonConvert.SerializeObject(lsData) };
        }

        private string GetConditions(Dictionary<string, Dictionary<string, string>> dicConds)
        {
            DBAdapte.DBAdapter adapter = YshGrid.GetCurrDBManager().GetDBAdapter("ConnMain");
            string strConditions = string.Empty;
            foreach (KeyValuePair<string, Dictionary<string, string>> pair in dicConds)
            {
                Dictionary<string, string> dicItem = pair.Value;
                //字段须为列名；{{0}}处的值在引号内，单引号成对，in的各值各加引号
                if (!Regex.IsMatch(pair.Key, @"^\w+(\.\w+)?$")) throw new ArgumentException("查询字段无效: " + pair.Key);
                // For relation e the value is used as given; every other relation doubles single
                // quotes and turns a null value into an empty string.
                string strValue = dicItem["r"] == "e" ? dicItem["v"] : (dicItem["v"] ?? string.Empty).Replace("'", "''");
                // For in, each comma-separated value is quoted: ab,c'd becomes ab,c''d and then
                // 'ab','c''d'.
                if (dicItem["r"] == "i") strValue = "'" + strValue.Replace(",", "','") + "'";
                // Conditions are concatenated in dictionary order and each starts with " and "; an
                // empty map yields an empty string.
                strConditions += adapter.GetSQL(" and " + pair.Key + GetOperator(dicItem["r"]), strValue);
            }
            return strConditions;
        }

        /// <summary>
        /// Maps a relation code to the operator template passed to GetSQL; an unknown code adds no
        /// operator, leaving only the field name.
        /// </summary>
        private string GetOperator(string strType)
        {
            switch (strType)
            {
                case "e":
                    return "={0}";
                case "l":
                    return " like '%{{0}}%'";
                case "i":
                    return " in ({{0}})";
                default:
                    return "";
            }
        }

        private List<Dictionary<string, string>> GetState(string strFlow)
        {
            List<Dictionary<string, string>> lsReturn = new List<Dictionary<string, string>>();
            List<string[]> lsNodes = PDP2.FlowSearch.GetSearchNodes(strFlow);            
            // Each node array gives the label at index 0 and the value at index 1.
            lsNodes.ForEach(arrNode =>
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("label", arrNode[0]);
                dic.Add("value", arrNode[1]);
                lsReturn.Add(dic);
            });
            return lsReturn;
        }

        /// <summary>
        /// The two fixed state names become history conditions, and any other name is treated as a
        /// node whose staying items are looked up. History keys come first; a node item is added
        /// only if it is not already present, so the result has no repeats. An empty state list
        /// returns an empty list.
        /// </summary>
        public List<string> GetStateItemList(string strFlow, List<string> lsState)
        {
            FlowServer.FlowServer fs = FlowUsing.GetFlowServer(string.Empty);
            List<FlowServer.FlowHistoryCondition> lsHisCon = new List<FlowServer.FlowHistoryCondition>();
            List<string> lsStayNode = new List<string>();
            foreach (string state in lsState)
            {
                switch (state)
                {
                    case "Node_Finish":
                        lsHisCon.Add(new FlowServer.FlowHistoryCondition(6, 4));                        
                        break;
                    case "Node_Invalid":
                        lsHisCon.Add(new FlowServer.FlowHistoryCondition(6, 3));
                        break;
                    default:
                        lsStayNode.Add(state);    
                        break;
                }
            }
            List<string> lsItems = new List<string>();
            if (lsHisCon.Count > 0)
            {
                DBSearch.Condition c = null;
                // A single history condition is used on its own; two or more are joined with Or,
                // so an item matching either state is returned.
                if (lsHisCon.Count == 1) c = lsHisCon[0];
                else
                {
                    DBSearch.CompsiteCondition com = new DBSearch.CompsiteCondition(DBSearch.RelateEnum.Or);
                    foreach (FlowServer.FlowHistoryCondition con in lsHisCon) com.AddSubCondition(con);
                    c = com;
                }
                Dictionary<string, FlowServer.ItemFlowHisList> dicHistory = fs.GetHistoryList(strFlow, c);
                foreach (KeyValuePair<string, FlowServer.ItemFlowHisList> pair in dicHistory) { lsItems.Add(pair.Key); }
            }
            if (lsStayNode.Count > 0)
            {
                ArrayList lsItemsInStayNode = fs.GetItemsInStayNode(strFlow, lsStayNode.ToArray());
                foreach (string itemid in lsItemsInStayNode)
                {
                    if (lsItems.Contains(itemid)) continue;
                    else lsItems.Add(itemid);
                }
            }

            return lsItems;
        }
    }
}
