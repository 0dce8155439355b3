// Stand-in for the outside data access library DBAdapte, over SQLite (Microsoft.Data.Sqlite).
using Microsoft.Data.Sqlite;
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace DBAdapte
{
    public class DBAdapter
    {
        private string _conn;

        public DBAdapter(string strConn)
        {
            _conn = strConn;
        }

        //args are bound to @p0, @p1, ...
        private SqliteCommand GetCommand(string strSql, object[] args)
        {
            SqliteConnection conn = new SqliteConnection(_conn);
            conn.Open();
            SqliteCommand cmd = new SqliteCommand(strSql, conn);
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
            return cmd;
        }

        //the connection closes with the reader
        public IDataReader ExecuteReader(string strSql, params object[] args)
        {
            return GetCommand(strSql, args).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public int ExecuteCommand(string strSql, params object[] args)
        {
            using (SqliteCommand cmd = GetCommand(strSql, args))
            using (cmd.Connection)
                return cmd.ExecuteNonQuery();
        }

        public long ExecuteInsertCommandGetID(string strSql)
        {
            using (SqliteCommand cmd = GetCommand(strSql + ";select last_insert_rowid()", new object[0]))
            using (cmd.Connection)
                return (long)cmd.ExecuteScalar();
        }

        //{n}: args[n] as a quoted SQL string; {{n}}: args[n] as it is, a piece of SQL
        public string GetSQL(string strFormat, params object[] args)
        {
            return Regex.Replace(strFormat, @"\{\{(\d+)\}\}|\{(\d+)\}", m => m.Groups[1].Success
                ? Convert.ToString(args[int.Parse(m.Groups[1].Value)])
                : "'" + Convert.ToString(args[int.Parse(m.Groups[2].Value)]).Replace("'", "''") + "'");
        }
    }

    public static class DBHelper
    {
        public static string Format(DBAdapter adapter, string strFormat, params object[] args)
        {
            return adapter.GetSQL(strFormat, args);
        }

        public static int GetIntFromDB(object value, int iDef)
        {
            int i;
            return int.TryParse(Convert.ToString(value), out i) ? i : iDef;
        }
    }
}
