// Stand-in for the web host's libraries: named connections (YshGrid), the signed-in user
// (YshJWT, YshWebUI: a sign-in stand-in, the host signs a user in) and privileges (YshPrivHelper).
using Linger.Common;
using System.Collections.Generic;
using System.Data;

namespace YshJWT
{
    public class UserInfo
    {
        public int UserNum;
        public Dictionary<string, string> OtherInfo = new Dictionary<string, string>();
    }
}

public class YshGrid
{
    private static XmlHelper config = new XmlHelper("DBConfig.xml");

    public static YshGrid GetCurrDBManager()
    {
        return new YshGrid();
    }

    //connection string of that name in DBConfig.xml; empty name: ConnMain
    public DBAdapte.DBAdapter GetDBAdapter(string strName)
    {
        return new DBAdapte.DBAdapter(config.GetNodeValue(string.IsNullOrEmpty(strName) ? "ConnMain" : strName));
    }
}

public static class YshWebUI
{
    public static YshJWT.UserInfo User;

    //null when nobody is signed in
    public static YshJWT.UserInfo GetUserInfo()
    {
        return User;
    }
}

public static class Common
{
    //version of the privilege rules; this stand-in has one
    public const int CHECK_VERSION = 1;
}

public class YshPrivHelper
{
    private int _userNum;

    public YshPrivHelper(int userNum, int checkVersion)
    {
        _userNum = userNum;
    }

    public bool Judge(string strPriv)
    {
        if (string.IsNullOrEmpty(strPriv)) return true;
        using (IDataReader reader = YshGrid.GetCurrDBManager().GetDBAdapter(string.Empty).ExecuteReader(
            "select 1 from tbUserPriv where usernum=@p0 and priv=@p1", _userNum, strPriv))
            return reader.Read();
    }
}
