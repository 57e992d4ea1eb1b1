using JDBGeneral;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using Xunit;

// One test at a time: numbering (yqbh) and the lists read what other tests write.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ylfn.Tests
{
    /// <summary>Calls the handler in-process, as a request to Ylfn.ashx would, and reads the database.</summary>
    public static class Api
    {
        // Settings are read before System.Web is touched: outside a web host, Mono's web configuration can't read app.config.
        static readonly string Db = DbHelper._FN;

        /// <summary>name, value, name, value, ...; czyid is czy01 unless given.</summary>
        public static JObject Call(string action, params string[] kv)
        {
            string q = "action=" + action + (kv.Contains("czyid") ? "" : "&czyid=czy01");
            for (int i = 0; i < kv.Length; i += 2)
            {
                q += "&" + kv[i] + "=" + HttpUtility.UrlEncode(kv[i + 1]);
            }
            HttpRequest request = new HttpRequest("Ylfn.ashx", "http://localhost/Ylfn.ashx", q);
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
            return JObject.Parse(AppOpenIFS.YlfnHandler.Run(request));
        }

        public static object Scalar(string sql, params object[] values)
        {
            return DbHelper.GetSingle(sql, values.Select((v, i) => new SqlParameter("@p" + i, v)).ToArray());
        }

        /// <summary>Waits for the background log rows of a record.</summary>
        public static long Logs(string table, string id, int atLeast)
        {
            long n = 0;
            for (int i = 0; i < 50 && n < atLeast; i++, Thread.Sleep(100))
            {
                n = (long)Scalar("select count(*) from dbo.rz_czrz where bm=@p0 and jlid=@p1", table, id);
            }
            return n;
        }

        static int seq = new Random().Next(100000);

        /// <summary>A new ID number, so that each test has its own woman.</summary>
        public static string NewSfzhm()
        {
            return "440106199001" + Interlocked.Increment(ref seq).ToString("D6");
        }

        /// <summary>A pregnancy screening of a new woman (or, given grid and ar_grid, of one who has a person record); returns its yqid.</summary>
        public static string AddScreening(string sfzhm, string mcyj, params string[] more)
        {
            string[] kv = { "xm", "赵敏", "lxdh", "13700000000", "sfz_hm", sfzhm, "gj", "中国", "mz", "汉族", "whcd", "高中", "csrq", "1995-03-01",
                "hkdz_arrdqid", "440000,440100,440106", "jtzz_arrdqid", "440000,440100,440106", "mcyj", mcyj, "ycq", DateTime.Today.AddDays(180).ToString("yyyy-MM-dd"),
                "djfs", "上门", "gwyq", "false", "hyjh", "计划内", "yc", "1", "cc", "0", "yxjdyyid", "4401060001" };
            Call("AddYqsc", kv.Concat(more).ToArray());
            return (string)Scalar("select yqid from dbo.vw_yqgl_jbzl_cx where sfz_hm=@p0", sfzhm);
        }

        /// <summary>A woman's record with the fields that AddYlfnJbzl requires; returns its daid.</summary>
        public static string AddWoman(string sfzhm, string czyid = "czy01", string jtzz = "440000,440100,440106", string csrq = "1996-05-01")
        {
            Call("AddYlfnJbzl", "czyid", czyid, "xm", "王芳", "lxdh", "13800000000", "dqnl", "30", "sfz_hm", sfzhm, "gj", "中国",
                "mz", "汉族", "whcd", "大学", "hkdz_arrdqid", "440000,440100,440106", "jtzz_arrdqid", jtzz, "csrq", csrq,
                "ar_xm", "李强", "ar_sfz_hm", "440106199001019999");
            return (string)Scalar("select jbzl.daid from dbo.sj_ylfn_jbzl jbzl join dbo.sj_fybj_grxx grxx on grxx.grid=jbzl.grid where grxx.sfz_hm=@p0", sfzhm);
        }
    }
}
