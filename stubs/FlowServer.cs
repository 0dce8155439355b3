// Stand-in for the outside workflow server (FlowServer, FlowUsing, FlowHelper, PDP2.FlowSearch):
// a plain workflow store on the tables of Stubs.sql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FlowServer
{
    public class FlowNode
    {
        public string NodeID;
        public string NodeName;
    }

    public class Flow
    {
        public string FlowID;
        public string FlowName;
        public List<FlowNode> Nodes = new List<FlowNode>();
    }

    //history rows of one item, columns as in tbFlowHistory
    public class ItemFlowHisList : List<object[]>
    {
    }

    public class FlowHistoryCondition : DBSearch.Condition
    {
        //field numbers: 3 operation, 4 time, 5 user, 6 state (3 invalid, 4 finished)
        private static string[] arrField = { "flowid", "itemid", "nodeid", "operation", "optime", "usernum", "state" };

        public FlowHistoryCondition(int iField, object value, DBSearch.CompareEnum compare = DBSearch.CompareEnum.Equal)
            : base(arrField[iField], value, compare)
        {
        }
    }

    public class FlowServer
    {
        private DBAdapte.DBAdapter _db;

        public FlowServer(DBAdapte.DBAdapter db)
        {
            _db = db;
        }

        public Flow GetFlow(string strFlow)
        {
            Flow flow = null;
            using (IDataReader reader = _db.ExecuteReader("select f.flowname,n.nodeid,n.nodename from tbFlow f join tbFlowNode n on n.flowid=f.flowid where f.flowid=@p0 order by n.nodeidx", strFlow))
            {
                while (reader.Read())
                {
                    if (flow == null) flow = new Flow() { FlowID = strFlow, FlowName = reader[0].ToString() };
                    flow.Nodes.Add(new FlowNode() { NodeID = reader[1].ToString(), NodeName = reader[2].ToString() });
                }
            }
            return flow;
        }

        //history rows that meet the condition, grouped by item id
        public Dictionary<string, ItemFlowHisList> GetHistoryList(string strFlow, DBSearch.Condition con)
        {
            List<object> lsParam = new List<object>() { strFlow };
            string strSql = "select * from tbFlowHistory where flowid=@p0 and " + con.GetSql(lsParam) + " order by itemid,optime";
            Dictionary<string, ItemFlowHisList> dicReturn = new Dictionary<string, ItemFlowHisList>();
            using (IDataReader reader = _db.ExecuteReader(strSql, lsParam.ToArray()))
            {
                while (reader.Read())
                {
                    object[] arrRow = new object[reader.FieldCount];
                    reader.GetValues(arrRow);
                    string strItem = arrRow[1].ToString();
                    if (!dicReturn.ContainsKey(strItem)) dicReturn.Add(strItem, new ItemFlowHisList());
                    dicReturn[strItem].Add(arrRow);
                }
            }
            return dicReturn;
        }

        public List<string> GetCurrentItems(string strFlow, string strNode, string strUserNum)
        {
            return GetItems("select itemid from tbFlowStay where flowid=@p0 and nodeid=@p1 and usernum=@p2", strFlow, strNode, strUserNum);
        }

        public ArrayList GetItemsInStayNode(string strFlow, string[] arrNode)
        {
            string strIn = string.Join(",", arrNode.Select((node, i) => "@p" + (i + 1)));
            return new ArrayList(GetItems("select distinct itemid from tbFlowStay where flowid=@p0 and nodeid in (" + strIn + ") order by itemid",
                new object[] { strFlow }.Concat(arrNode).ToArray()));
        }

        private List<string> GetItems(string strSql, params object[] args)
        {
            List<string> lsItems = new List<string>();
            using (IDataReader reader = _db.ExecuteReader(strSql, args))
            {
                while (reader.Read()) lsItems.Add(reader[0].ToString());
            }
            return lsItems;
        }
    }
}

public static class FlowUsing
{
    public static FlowServer.FlowServer GetFlowServer(string strConn)
    {
        return new FlowServer.FlowServer(YshGrid.GetCurrDBManager().GetDBAdapter(strConn));
    }
}

public static class FlowHelper
{
    public const string FINISH = "已完成", INVALID = "已作废";

    //finished, invalid, or the nodes where the item stays (their names, or their ids)
    public static string GetFlowState(FlowServer.FlowServer fs, FlowServer.Flow flow, string strItem, bool bNodeName)
    {
        FlowServer.ItemFlowHisList lsHis = fs.GetHistoryList(flow.FlowID, new FlowServer.FlowHistoryCondition(1, strItem)).Values.FirstOrDefault();
        if (lsHis != null && lsHis.Any(row => Convert.ToInt32(row[6]) == 4)) return FINISH;
        if (lsHis != null && lsHis.Any(row => Convert.ToInt32(row[6]) == 3)) return INVALID;
        return string.Join(",", flow.Nodes.Where(node => fs.GetItemsInStayNode(flow.FlowID, new string[] { node.NodeID }).Contains(strItem))
            .Select(node => bNodeName ? node.NodeName : node.NodeID));
    }
}

namespace PDP2
{
    public static class FlowSearch
    {
        //[label, value] of each node, then finished and invalid
        public static List<string[]> GetSearchNodes(string strFlow)
        {
            List<string[]> lsNodes = FlowUsing.GetFlowServer(string.Empty).GetFlow(strFlow).Nodes.Select(node => new string[] { node.NodeName, node.NodeID }).ToList();
            lsNodes.Add(new string[] { FlowHelper.FINISH, "Node_Finish" });
            lsNodes.Add(new string[] { FlowHelper.INVALID, "Node_Invalid" });
            return lsNodes;
        }
    }
}
