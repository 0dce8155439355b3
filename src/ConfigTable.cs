/*
 * Builds the column-definition JSON for a configurable table: an index column first, then one
 * column per row of the GetConfigTableColumn query for the given type and group, with null
 * properties left out of the output.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PDPControl
{
    class ConfigTable
    {
        public static string strXmlFile = "PDPControl.xml";

        public string GetColumns(string strType, string strGroup)
        {
            List<List<string>> lsReturn = DbAssist.GetDataListEx(strXmlFile, "GetConfigTableColumn", strType, strGroup);
            List<TableColumn> lsColumn = new List<TableColumn>();
            lsColumn.Add(new TableColumn() { title = "序号", type = "index", width = 80 });
            foreach (List<string> item in lsReturn)
            {
                // Each row holds title, key, minimum width, alignment and filter flag; an empty
                // width or alignment stays null and is omitted from the JSON.
                TableColumn column = new TableColumn()
                {
                    title = item[0],
                    key = item[1],
                    minWidth = string.IsNullOrEmpty(item[2]) ? (int?)null : Convert.ToInt32(item[2]),
                    align = string.IsNullOrEmpty(item[3]) ? null : item[3]
                };
                // Filtering is turned on only for a flag value of exactly "2".
                if (item[4] == "2")
                {
                    column.filters = true;
                }
                lsColumn.Add(column);
            }
            return JsonConvert.SerializeObject(lsColumn, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
