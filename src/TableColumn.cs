/*
 * Describes one output table column; callers drop null properties when serializing, but filters
 * always appears.
 */
using Newtonsoft.Json;

namespace PDPControl
{
    class TableColumn {
        public string type { get; set; }
        public string title { get; set; }
        public string key { get; set; }
        public int? width { get; set; }
        public int? minWidth { get; set; }
        public string align { get; set; }
        public bool filters { get; set; }
    }
}
