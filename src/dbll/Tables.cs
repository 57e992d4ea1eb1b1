/*
 * Holds the per-table classes over bTable<T>, the operation and exception logs, the operator
 * lookup and permission check, and the stock handout save. Each statement is a KeyValuePair of SQL
 * and SqlParameters. The methods whose names end in Sql return one for the caller to put into a
 * list for DbHelper.ExecuteSqlTran, and the others run their own transaction at once. So after
 * wzffSave fills listSql and listRz, the caller must run them.
 */
using db;
using JDBGeneral;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace dbll
{
    /// <summary>
    /// Each empty subclass gives bTable's static members a name for one table. Each closed generic
    /// type keeps its own Props and Keys.
    /// </summary>
    public class bSjfybjgrxx : bTable<sj_fybj_grxx> { }
    public class bSjfybjgrxxar : bTable<sj_fybj_grxx_ar> { }
    public class bSjylfnjbzl : bTable<sj_ylfn_jbzl> { }
    public class bSjylfnsfb : bTable<sj_ylfn_sfb> { }
    public class bSjyqgljbzl : bTable<sj_yqgl_jbzl> { }
    public class bSjyqglsfb : bTable<sj_yqgl_sfb> { }
    public class bSjfybjyytz : bTable<sj_fybj_yytz> { }
    public class bSjfybjzdjl : bTable<sj_fybj_zdjl> { }
    public class bSjfybjtzxx : bTable<sj_fybj_tzxx> { }
    public class bSjphotosfdj : bTable<sj_photo_sfdj> { }
    public class bSjycfjbzl : bTable<sj_ycf_jbzl> { }
    public class bSjwzkcb : bTable<sj_wz_kcb> { }
    public class bDmxtgldwdm : bTable<dm_xtgl_dwdm> { }

    public class bSjfybjtzxxyd : bTable<sj_fybj_tzxx_yd>
    {
        /// <summary>The reader ryid's row of notice tzid, or null.</summary>
        public static sj_fybj_tzxx_yd GetModel(string yhid, string tzid, string ryid)
        {
            // Matches on both keys, unlike the inherited GetModel, and yhid does not narrow the
            // lookup.
            return Select("tzid=@tzid and ryid=@ryid", new SqlParameter("@tzid", tzid), new SqlParameter("@ryid", ryid)).FirstOrDefault();
        }
    }

    public class bDmxtgldwrydm : bTable<dm_xtgl_dw_rydm>
    {
        /// <summary>The staff of unit dwid who hold the function code.</summary>
        public static List<dm_xtgl_dw_rydm> ryidListLoad(string code, string yhid, string dwid)
        {
            // In PostgreSQL, which DbHelper runs on, || joins text. So gndm "a,b" becomes ",a,b,"
            // and matches the pattern "%,b,%" built for code "b".
            return Select("dwid=@dwid and ','||gndm||',' like @code", new SqlParameter("@dwid", dwid), new SqlParameter("@code", "%," + code + ",%"));
        }
    }

    public class bDmxtglxzdq : bTable<dm_xtgl_xzdq>
    {
        /// <summary>The dqid of an area given by its dqid, its arrdqid (ancestors' codes) or its full name.</summary>
        public static string GetDqid(string area)
        {
            // One parameter is compared with all three columns. When no row matches,
            // Convert.ToString turns the null into "", and when several rows match, the first one
            // the database returns wins.
            return Convert.ToString(DbHelper.GetSingle("select dqid from " + Table + " where dqid=@a or arrdqid=@a or dqfhmc=@a", new SqlParameter("@a", (object)area ?? DBNull.Value)));
        }
    }

    /// <summary>Operation log of table T: one rz_czrz row a change.</summary>
    public class bRz<T> where T : new()
    {
        /// <summary>
        /// Returns the insert as an object for an ExecuteSqlTran list. jlid joins the key values
        /// with commas, so keys "A" and "B" give "A,B". nr holds the model's JSON as it is at this
        /// call, so a change made to the model later is not logged.
        /// </summary>
        public static object WrieteRzSql(T model, loginCzy czy, string czfs, string msg)
        {
            string id = string.Join(",", bTable<T>.Keys.Select(p => p.GetValue(model)));
            return new KeyValuePair<string, SqlParameter[]>("insert into dbo.rz_czrz (bm,jlid,czfs,czsm,czyid,czrq,nr) values (@bm,@jlid,@czfs,@czsm,@czyid,localtimestamp,@nr)",
                new[] { new SqlParameter("@bm", typeof(T).Name), new SqlParameter("@jlid", id), new SqlParameter("@czfs", czfs), new SqlParameter("@czsm", msg),
                    new SqlParameter("@czyid", (object)czy?.czyid ?? DBNull.Value), new SqlParameter("@nr", JsonConvert.SerializeObject(model)) });
        }

        public static void WrieteRz(T model, loginCzy czy, string czfs, string msg)
        {
            DbHelper.ExecuteSqlTran(new ArrayList { WrieteRzSql(model, czy, czfs, msg) });
        }
    }

    public class bRzsjfybjgrxx : bRz<sj_fybj_grxx> { }
    public class bRzsjfybjgrxxar : bRz<sj_fybj_grxx_ar> { }
    public class bRzsjylfnjbzl : bRz<sj_ylfn_jbzl> { }
    public class bRzsjylfnsfb : bRz<sj_ylfn_sfb> { }
    public class bRzsjyqgljbzl : bRz<sj_yqgl_jbzl> { }
    public class bRzsjfybjzdjl : bRz<sj_fybj_zdjl> { }

    public static class bRzexcption
    {
        public static void WriteExcption(string method, Exception ex, loginCzy czy)
        {
            // ex.ToString() stores the whole text, including the stack trace and inner exceptions.
            // A null czy is logged as a NULL czyid.
            DbHelper.ExecuteSqlTran(new ArrayList { new KeyValuePair<string, SqlParameter[]>("insert into dbo.rz_excption (ff,xx,czyid,rq) values (@ff,@xx,@czyid,localtimestamp)",
                new[] { new SqlParameter("@ff", method), new SqlParameter("@xx", ex.ToString()), new SqlParameter("@czyid", (object)czy?.czyid ?? DBNull.Value) }) });
        }
    }

    public static class bLoginCzy
    {
        /// <summary>The operator czyid, or null when there is none.</summary>
        public static loginCzy LoadCzy(string czyid, string ksid)
        {
            // ksid is unused and no yhid is passed. A czyid that has no row also yields null.
            return czyid == null ? null : bTable<loginCzy>.GetModel(null, czyid);
        }

        /// <summary>True when the operator holds the permission (table, action); else sets code and msg.</summary>
        public static bool AppCheckOperator(loginCzy czy, string table, string action, ref string code, ref string msg)
        {
            // Both failure branches fall through to set code to 400 below. On success, code and
            // msg are left as the caller passed them.
            if (czy == null)
            {
                msg = "操作员不存在或未登录";
            }
            else if (Convert.ToInt32(DbHelper.GetSingle("select count(*) from dbo.xt_czyqx where czyid=@czyid and bm=@bm and qx=@qx",
                new SqlParameter("@czyid", czy.czyid), new SqlParameter("@bm", table), new SqlParameter("@qx", action))) > 0)
            {
                return true;
            }
            else
            {
                msg = "没有" + table + "的" + action + "权限";
            }
            code = JGeneral.StatusCode._400;
            return false;
        }
    }

    public class bSjwzff : bTable<sj_wz_ff>
    {
        /// <summary>Puts the handout of sl of stock kc to the woman grxx (or the husband grxxar) into
        /// listSql, with the stock lowered by sl, and their log rows into listRz.</summary>
        public static void wzffSave(loginCzy czy, string ffdxlx, string ffdx, string xb, string dyb, string dybid, string fflx, string ff_lx_bfyy,
            string ff_bz, string lxdh, sj_fybj_grxx grxx, sj_fybj_grxx_ar grxxar, sj_wz_kcb kc, int sl, ArrayList listSql, ArrayList listRz)
        {
            // When the husband's row is given, it takes the place of the woman's; the cast lets
            // both share one variable because sj_fybj_grxx_ar derives from sj_fybj_grxx.
            sj_fybj_grxx gr = (sj_fybj_grxx)grxxar ?? grxx;
            sj_wz_ff ff = new sj_wz_ff
            {
                ffid = JImportData.GetTableid(czy.yhid), yhid = czy.yhid, kcid = kc.kcid, wzmc = kc.wzmc, sl = sl, ffdxlx = ffdxlx, ffdx = ffdx, xb = xb,
                dyb = dyb, dybid = dybid, grid = gr.grid, xm = gr.xm, sfz_hm = gr.sfz_hm, lxdh = lxdh, fflx = fflx, ff_lx_bfyy = ff_lx_bfyy, ff_bz = ff_bz,
                ffrq = DateTime.Now, ffrid = czy.ryid, ffr = czy.xm, dwid = czy.dwid, last_modified = DateTime.Now
            };
            // Lowers the caller's kc in place, so sl 10 less 3 leaves 7, and the update and log
            // row built below carry the new count. Nothing reaches the database until the caller
            // runs listSql.
            kc.sl -= sl;
            kc.last_modified = DateTime.Now;
            // The insert goes in first and the stock update second. Running the list in one
            // ExecuteSqlTran commits the handout and the stock change together.
            listSql.Add(AddSql(ff));
            listSql.Add(bSjwzkcb.UpdateSql(kc));
            listRz.Add(bRz<sj_wz_ff>.WrieteRzSql(ff, czy, "add", "物资发放"));
            listRz.Add(bRz<sj_wz_kcb>.WrieteRzSql(kc, czy, "edit", "物资出库"));
        }
    }

    public class bSjwzffsf : bTable<sj_wz_ffsf>
    {
        /// <summary>Records the follow-up sfbid (of record dyb/dybid, person grid) of a handout.</summary>
        public static void SfSave(loginCzy czy, string sfbid, string grid, string dyb, string dybid, string sffs, string sfsm)
        {
            // Unlike wzffSave, this writes at once in its own transaction, and the bool that Add
            // returns is dropped.
            Add(new sj_wz_ffsf
            {
                sjid = JImportData.GetTableid(czy.yhid), yhid = czy.yhid, sfbid = sfbid, grid = grid, dyb = dyb, dybid = dybid, sffs = sffs, sfsm = sfsm,
                sfrq = DateTime.Now, sfrid = czy.ryid, sfr = czy.xm, dwid = czy.dwid, last_modified = DateTime.Now
            });
        }
    }
}
