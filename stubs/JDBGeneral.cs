// Stand-in for the maker's database library JDBGeneral (not available): only the members that
// YlfnBusiness and dbll call. It runs on PostgreSQL through Npgsql, rewriting the few T-SQL forms
// that the given SQL uses (select top N, GETDATE(), DATEDIFF, DATEADD, convert(varchar(10),x,120), exec,
// and a number run into the "order by" after it, which SQL Server reads and PostgreSQL does not).
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Threading;

namespace JDBGeneral
{
    public static class DbHelper
    {
        static readonly NameValueCollection Settings = new NameValueCollection(ConfigurationManager.AppSettings);

        /// <summary>An appSetting of web.config (of app.config for the tests), read once.</summary>
        public static string Setting(string name)
        {
            return Settings[name];
        }

        /// <summary>The database names that the given SQL puts before ".dbo.".</summary>
        public static readonly string _FN = Setting("FN");
        public static readonly string _PH = Setting("PH");

        public static string ToPg(string sql)
        {
            const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s", I);
            if (top.Success)
            {
                sql = "select " + sql.Substring(top.Length) + " limit " + top.Groups[1].Value;
            }
            sql = Regex.Replace(sql, @"\bGETDATE\(\)", "localtimestamp", I);
            sql = Regex.Replace(sql, @"([=<>]\s*\d+)(order\s)", "$1 $2", I);
            sql = Regex.Replace(sql, @"\b(DATEDIFF|DATEADD)\(\s*(\w+)\s*,", "dbo.$1('$2',", I);
            sql = Regex.Replace(sql, @"\bconvert\(varchar\(10\),\s*([\w.]+)\s*,\s*120\)", "to_char($1,'YYYY-MM-DD')", I);
            Match exec = Regex.Match(sql, @"^\s*exec\s+([\w.]+)\s*(.*)$", I);
            if (exec.Success)
            {
                sql = "select * from " + exec.Groups[1].Value + "(" + exec.Groups[2].Value + ")";
            }
            return sql;
        }

        static NpgsqlCommand Command(NpgsqlConnection conn, string sql, SqlParameter[] ps)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(ToPg(sql), conn);
            foreach (SqlParameter p in ps ?? new SqlParameter[0])
            {
                cmd.Parameters.AddWithValue(p.ParameterName.TrimStart('@'), p.Value ?? DBNull.Value);
            }
            return cmd;
        }

        static NpgsqlConnection Open()
        {
            NpgsqlConnection conn = new NpgsqlConnection(Setting("ConnectionString"));
            conn.Open();
            return conn;
        }

        public static DataSet Query(string sql, params SqlParameter[] ps)
        {
            using (NpgsqlConnection conn = Open())
            {
                DataSet ds = new DataSet();
                new NpgsqlDataAdapter(Command(conn, sql, ps)).Fill(ds);
                return ds;
            }
        }

        /// <summary>The first column of the first row, or null.</summary>
        public static object GetSingle(string sql, params SqlParameter[] ps)
        {
            using (NpgsqlConnection conn = Open())
            {
                object o = Command(conn, sql, ps).ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        /// <summary>Runs every statement of the list in one transaction: a string, or a
        /// KeyValuePair of the SQL and its SqlParameters.</summary>
        public static int ExecuteSqlTran(ArrayList list)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlTransaction tran = conn.BeginTransaction())
            {
                int n = 0;
                foreach (object o in list)
                {
                    KeyValuePair<string, SqlParameter[]> kv = o is string s
                        ? new KeyValuePair<string, SqlParameter[]>(s, null) : (KeyValuePair<string, SqlParameter[]>)o;
                    NpgsqlCommand cmd = Command(conn, kv.Key, kv.Value);
                    cmd.Transaction = tran;
                    n += cmd.ExecuteNonQuery();
                }
                tran.Commit();
                return n;
            }
        }
    }

    public static class JImportData
    {
        static long last;

        /// <summary>A new 16-digit id (time to the millisecond and a digit), unique on every call.</summary>
        public static string GetTableid(string yhid)
        {
            long now = long.Parse(DateTime.Now.ToString("yyMMddHHmmssfff")) * 10;
            long prev, next;
            do
            {
                prev = Interlocked.Read(ref last);
                next = Math.Max(prev + 1, now);
            } while (Interlocked.CompareExchange(ref last, next, prev) != prev);
            return next.ToString("D16");
        }
    }
}
