// Stand-in for the outside library Linger.Common: SQL and settings kept in XML files.
using System;
using System.IO;
using System.Xml.Linq;

namespace Linger.Common
{
    public class XmlHelper
    {
        private XElement _root;

        //strFile lies in the application's base folder
        public XmlHelper(string strFile)
        {
            _root = XElement.Load(Path.Combine(AppContext.BaseDirectory, strFile));
        }

        //text of the root's child element of that name
        public string GetNodeValue(string strName)
        {
            XElement node = _root.Element(strName);
            return node == null ? null : node.Value;
        }

        public string GetSqlString(string strName)
        {
            return GetNodeValue(strName);
        }
    }
}
