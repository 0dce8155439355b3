/*
 * xUnit tests call the PDPControl classes directly against PDP.db, which the static constructor
 * rebuilds once per run from three SQL scripts, while the instance constructor signs in user 1
 * through the static YshWebUI.User before every test. Parallel runs are turned off because all
 * tests share that static user, the one database file and the static TableEditControl.dicIdentity.
 * Most methods under test return JSON text, which the Column helper turns into one list of values
 * per key. The expected ids, labels and states depend on the rows those scripts load.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PDPControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDPControl.Tests
{
    public class PDPControlTests
    {
        //one fresh PDP.db a run, made from the three .sql files
        static PDPControlTests()
        {
            // File.Delete does not throw when the file is missing, so a first run works too. The
            // scripts are read by relative path, so they must sit in the working folder.
            File.Delete("PDP.db");
            foreach (string strFile in new string[] { "PDPControl.sql", "Stubs.sql", "Sample.sql" })
                YshGrid.GetCurrDBManager().GetDBAdapter(string.Empty).ExecuteCommand(File.ReadAllText(strFile));
        }

        public PDPControlTests()
        {
            // This runs before each test, so a test that changes or clears the user, or fills
            // OtherInfo, still leaves the next test signed in as user 1 with empty OtherInfo.
            YshWebUI.User = new YshJWT.UserInfo() { UserNum = 1 };
        }

        /// <summary>
        /// Takes the value under strKey from each object of a JSON array, in order. An object
        /// without that key gives null, which is how the deal test sees a null first column key.
        /// </summary>
        private static List<string> Column(string strJson, string strKey)
        {
            return JArray.Parse(strJson).Select(item => (string)item[strKey]).ToList();
        }

        [Fact]
        public void Menu_FiltersByPrivilege_AndIsEmptyWithNobodySignedIn()
        {
            // User 1 gets entries 1, 2 and 4 but not 3. User 2 loses entry 4 as well, and with
            // nobody signed in the menu is empty rather than failing.
            Assert.Equal(new[] { "1", "2", "4" }, ElementMenu.LoadMenu().Select(m => m[0]));
            Assert.Equal("{\"url\":\"repair\"}", ElementMenu.LoadMenu()[1][5]);
            YshWebUI.User = new YshJWT.UserInfo() { UserNum = 2 };
            Assert.Equal(new[] { "1", "2" }, ElementMenu.LoadMenu().Select(m => m[0]));
            YshWebUI.User = null;
            Assert.Empty(ElementMenu.LoadMenu());
        }

        [Fact]
        public void ConfigTable_GetColumns()
        {
            // The first of the three list columns is the index column. Only the second sets
            // minWidth, and only the third allows filters.
            JArray arr = JArray.Parse(new ConfigTable().GetColumns("device", "list"));
            Assert.Equal(new[] { "index", null, null }, arr.Select(c => (string)c["type"]));
            Assert.Equal(120, (int)arr[1]["minWidth"]);
            Assert.Equal(new[] { false, false, true }, arr.Select(c => (bool)c["filters"]));
        }

        [Fact]
        public void FlowList_Deal_WithAndWithoutOperation()
        {
            string[] arr = new FlowListControl().GetFlowListInfo("repair", "GetRepairList", "deal", "7");
            Assert.Equal(new[] { null, "title", "urgent" }, Column(arr[0], "key"));
            Assert.Equal(new[] { "1", "2", "5" }, Column(arr[1], "itemid"));
            // Changing the last argument from 7 to "3,作废" narrows the three items to item 5 alone.
            Assert.Equal(new[] { "5" }, Column(new FlowListControl().GetFlowListInfo("repair", "GetRepairList", "deal", "3,作废")[1], "itemid"));
        }

        [Fact]
        public void FlowList_MyNode_AndNoType()
        {
            Assert.Equal(new[] { "3" }, Column(new FlowListControl().GetFlowListInfo("repair", "GetRepairList", "mynode", "N3")[1], "itemid"));
            // With an empty list type, the data part is still a JSON array, just an empty one, and
            // never null.
            Assert.Equal("[]", new FlowListControl().GetFlowListInfo("repair", "GetRepairList", "", "")[1]);
        }

        [Fact]
        public void FlowInfo()
        {
            FlowServer.Flow flow = new FlowListControl().GetFlowInfo("repair");
            Assert.Equal(new[] { "N1", "N2", "N3" }, flow.Nodes.Select(n => n.NodeID));
        }

        [Fact]
        public void SearchInfo()
        {
            JArray arr = JArray.Parse(new FlowSearchControl().GetSearchInfo("repair"));
            Assert.Equal(new[] { "flowsearch-input", "flowsearch-select", "flowsearch-checkboxgroup" }, arr.Select(c => (string)c["ctrlname"]));
            Assert.Null(arr[0]["datalist"]);
            // The select's options come back with values 1 and 2. The checkbox group lists the
            // flow's nodes and then Node_Finish and Node_Invalid, the order in which the stub's
            // GetSearchNodes builds them.
            Assert.Equal(new[] { "1", "2" }, Column(arr[1]["datalist"].ToString(), "value"));
            Assert.Equal(new[] { "N1", "N2", "N3", "Node_Finish", "Node_Invalid" }, Column(arr[2]["datalist"].ToString(), "value"));
        }

        [Fact]
        public void SearchList_LikeAndEqual_WithState()
        {
            // Each searched field maps to {r, v}, where r picks the match kind ("l" here for
            // title, "e" for deviceid). Only item 1 meets both, and its state column holds the
            // name of the node where it stays.
            string[] arr = new FlowSearchControl().GetSearchListInfo("repair", "SearchRepair", "{\"title\":{\"r\":\"l\",\"v\":\"空调\"},\"deviceid\":{\"r\":\"e\",\"v\":\"1\"}}");
            Assert.Equal("state", Column(arr[0], "key").Last());
            Assert.Equal(new[] { "1" }, Column(arr[1], "itemid"));
            Assert.Equal(new[] { "维修" }, Column(arr[1], "state"));
            // A search value holding a single quote must give an empty list rather than an SQL
            // error.
            Assert.Equal("[]", new FlowSearchControl().GetSearchListInfo("repair", "SearchRepair", "{\"title\":{\"r\":\"l\",\"v\":\"it's\"}}")[1]);
        }

        [Fact]
        public void SearchList_In_FinishedAndInvalid()
        {
            string[] arr = new FlowSearchControl().GetSearchListInfo("repair", "SearchRepair", "{\"itemid\":{\"r\":\"i\",\"v\":\"3,4,5\"}}");
            // Items 3, 4 and 5 come back in that order: 3 with the name of its current node, and 4
            // and 5 with the finished and invalid texts that FlowHelper defines.
            Assert.Equal(new[] { "验收", "已完成", "已作废" }, Column(arr[1], "state"));
        }

        [Fact]
        public void StateItemList_HistoryAndStayNodes()
        {
            FlowSearchControl control = new FlowSearchControl();
            Assert.Equal(new[] { "4" }, control.GetStateItemList("repair", new List<string> { "Node_Finish" }));
            // Assert.Equal compares sequences, so the order counts here. The finished item 4 comes
            // first, then the invalid item 5, then items 1 and 2, which stay at node N2.
            Assert.Equal(new[] { "4", "5", "1", "2" }, control.GetStateItemList("repair", new List<string> { "Node_Finish", "Node_Invalid", "N2" }));
        }

        [Fact]
        public void TableEdit_GetData_WithCondition()
        {
            string[] arr = new TableEditControl().GetData("tbDevice", "usernum=1");
            Assert.Equal(new[] { "devicename", "devtype", "usernum" }, Column(arr[0], "slot"));
            // Column 1 (devtype) carries its choices in selColData, with labels in this order.
            Assert.Equal(new[] { "空调", "电脑" }, Column(JArray.Parse(arr[0])[1]["selColData"].ToString(), "label"));
            Assert.Equal(new[] { "1", "2" }, Column(arr[1], "deviceid"));
        }

        private static string Add(string strName)
        {
            // dicIdentity is static, so it is cleared before each add to keep entries from earlier
            // calls out of this one.
            TableEditControl.dicIdentity.Clear();
            // The JSON sends deviceid 1, an id that already exists. The first element must name
            // deviceid as the identity column, and the second holds the id the new row really got.
            string[] arr = new TableEditControl().AddData("tbDevice", "{\"deviceid\":\"1\",\"devicename\":\"" + strName + "\",\"devtype\":\"\",\"usernum\":\"9\"}");
            Assert.Equal("deviceid", arr[0]);
            return arr[1];
        }

        private static List<Dictionary<string, string>> Rows(string strCondition)
        {
            // Reads GetData's rows as string dictionaries, so each column value is compared as
            // text.
            return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(new TableEditControl().GetData("tbDevice", strCondition)[1]);
        }

        [Fact]
        public void TableEdit_AddData_LeavesIdentityOut()
        {
            string strID = Add("打印机");
            Assert.NotEqual("1", strID);
            Dictionary<string, string> row = Rows("deviceid=" + strID).Single();
            Assert.Equal("打印机", row["devicename"]);
            Assert.Equal("", row["devtype"]);
        }

        [Fact]
        public void TableEdit_ModifyData()
        {
            string strID = Add("扫描仪");
            // The name holds a single quote, so this checks that modify writes it unchanged and
            // returns true.
            Assert.True(new TableEditControl().ModifyData("tbDevice", "{\"deviceid\":\"" + strID + "\",\"devicename\":\"O'扫描仪\",\"usernum\":\"9\"}"));
            Assert.Equal("O'扫描仪", Rows("deviceid=" + strID).Single()["devicename"]);
        }

        [Fact]
        public void TableEdit_DeleteData()
        {
            string strID = Add("投影仪");
            Assert.True(new TableEditControl().DeleteData("tbDevice", "{\"deviceid\":\"" + strID + "\"}"));
            // After a delete that returns true, the same condition finds no row.
            Assert.Empty(Rows("deviceid=" + strID));
        }

        [Fact]
        public void ColumnSource_JsonAndUserValues()
        {
            // A JSON object source gives one entry per property, with the property name as its
            // value.
            Assert.Equal(new[] { "a" }, TableEditControl.GetColumnSource("{\"a\":\"甲\"}").Select(s => s.value));
            Assert.Equal(new[] { "一楼空调", "办公电脑" }, TableEditControl.GetColumnSource("ConnMain:FlowListSql:GetMyDevices:UserNum").Select(s => s.label));
            YshWebUI.User.OtherInfo["UserNum"] = "2";
            // Setting OtherInfo["UserNum"] to 2 changes the result from two devices to one, so the
            // value under that key of the signed-in user's info takes part in the query.
            Assert.Equal(new[] { "会议室空调" }, TableEditControl.GetColumnSource("ConnMain:FlowListSql:GetMyDevices:UserNum").Select(s => s.label));
        }
    }
}
