/*
 * Handles follow-up records, their photos and several statistics queries, all reading inputs from
 * request and the caller from Operator. UpdateYlfnSfjl is the main write path: it updates the
 * follow-up row and may queue photo inserts, a new pregnancy registry row and a distribution
 * record, then runs all queued statements in one transaction. Log statements go into a separate
 * list and are written on a background task, so a logging failure does not undo the data change.
 * The string-returning methods share strCode, strMsg and json, and each ends with CallBackCode
 * over json with trailing commas trimmed.
 */
using db;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Linq;
using dbll;
using JGeneral;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using JDBGeneral;
using System.IO;
using System.Security.Cryptography;
using System.Web.Configuration;
using System.Threading.Tasks;
namespace AppYlfn
{
    public partial class YlfnBusiness
    {
        /// <summary>
        /// 随访
        /// </summary>
        /// <returns></returns>
        public string UpdateYlfnSfjl()
        {
            // listSql holds the data-changing statements that run together in one transaction at
            // the end. listRz holds the matching log statements, which run later on their own.
            ArrayList listSql = new ArrayList();
            ArrayList listRz = new ArrayList();
            // This one czfs value is passed to every log writer in this method.
            string czfs = JString.boolToCzfs(false);
            // Becomes true as soon as any photo, pregnancy registry row or distribution record is
            // queued. That selects the transactional path at the end; otherwise only the follow-up
            // row is updated.
            bool isInsert = false;//是否修改孕情库记录
            try
            {
                // On a failed permission check, strCode and strMsg are filled through ref and no
                // record is read or changed.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))
                {
                    // Lookups and writes happen only when Verification returns true.
                    bool flag = Verification();
                    if (flag)
                    {
                        string yhId = Operator.yhid;
                        string jgId = Operator.dwid;
                        string ryid = Operator.ryid;
                        string czyxm = Operator.xm;
                        dm_xtgl_dwdm jgInfo = dbll.bDmxtgldwdm.GetModel(yhId, jgId);
                        string jgMc = jgInfo.mc;
                        // The follow-up row is found by the posted sjid, and its dybid gives the
                        // archive row. If the first lookup yields null, reading dybid throws and
                        // the outer catch reports the message.
                        sj_ylfn_sfb sfbmodel = dbll.bSjylfnsfb.GetModel(yhId, request["sjid"]);
                        sj_ylfn_jbzl jbzlmodel = dbll.bSjylfnjbzl.GetModel(yhId, sfbmodel.dybid);
                        // Starts empty. Its yqid is set only in the pregnancy branch below, and
                        // the insert step later tests yqid to decide whether this row is written
                        // at all.
                        sj_yqgl_jbzl yqJbzlModel = new sj_yqgl_jbzl();//孕情库信息
                        bool yqdjOld = sfbmodel.yqdj;//修改前是否登记为孕
                        // The posted fields are copied only when the archive row exists. The
                        // follow-up row itself is still saved later either way.
                        if (jbzlmodel != null)
                        {//管理档案信息更新
                            sfbmodel.sfrq = request["sfrq"].GMTToLocal();
                            sfbmodel.yyrq = request["yyrq"].GMTToLocal();
                            sfbmodel.sffs = request["sffs"];
                            sfbmodel.sfsm = request["sfsm"];
                            sfbmodel.sfysid = request["sfysid"];
                            // The doctor name is looked up from the posted id so the stored name
                            // matches it. A null lookup makes reading xm throw.
                            db.dm_xtgl_dw_rydm sfysModel = dbll.bDmxtgldwrydm.GetModel(yhId, sfbmodel.sfysid);
                            sfbmodel.sfys = sfysModel.xm;//随访医生姓名
                            // An absent yqdj keeps the stored value. Convert.ToBoolean accepts
                            // "true" or "false" in any case and throws FormatException on other
                            // text.
                            sfbmodel.yqdj = request["yqdj"] == null ? sfbmodel.yqdj : Convert.ToBoolean(request["yqdj"]);
                            sfbmodel.dwid = jgId;//单位id
                            sfbmodel.last_modified = DateTime.Now;
                        }
                        // fileList is parsed as a JSON array, and each element becomes one photo
                        // row.
                        if (!string.IsNullOrEmpty(request["fileList"]))
                        {
                            isInsert = true;
                            JArray imglst = JArray.Parse(request["fileList"]);
                            foreach (JToken item in imglst)
                            {
                                sj_photo_sfdj photoSfdj = new sj_photo_sfdj();
                                // Each photo gets its own key from GetTableid, and the same key is
                                // passed to Base64toHttpUrl below.
                                photoSfdj.sjid = JImportData.GetTableid(sfbmodel.yhid);//生成16位主键
                                photoSfdj.dyb = "sj_ylfn_sfb";//sj_ylfn_sfb
                                // The photo is tied back to this follow-up through dyb and dybid.
                                // ViewImg later finds photos by that dybid.
                                photoSfdj.dybid = sfbmodel.sjid;//主键ID
                                photoSfdj.yhid = yhId;//用户ID
                                string _temUrl = string.Empty;
                                // Without czyxm in the request the element's thumbUrl is used,
                                // otherwise its url. If the chosen property is absent, ToString on
                                // the null token throws.
                                if (string.IsNullOrEmpty(request["czyxm"]))
                                {
                                    _temUrl = item["thumbUrl"].ToString();
                                }
                                else
                                {
                                    _temUrl = item["url"].ToString();
                                }
                                //获取图片扩展名URL
                                photoSfdj.url = JString.Base64toHttpUrl(request, _temUrl, photoSfdj.sjid, "Ylfnsf");
                                photoSfdj.cjrq = DateTime.Now;//采集人日期
                                photoSfdj.cjr = czyxm;//采集人员
                                photoSfdj.cjrid = ryid;//采集人id
                                photoSfdj.dwid = jgId;//单位ID
                                // zt 0 marks an active row; the delete methods set it to 1.
                                photoSfdj.zt = 0;
                                photoSfdj.last_modified = DateTime.Now;
                                listSql.Add(dbll.bSjphotosfdj.AddSql(photoSfdj));
                            }
                        }
                        // Runs only when the record was not already registered, so later edits of
                        // a registered follow-up never create a second registry row.
                        if (!yqdjOld)
                        {//更新孕情：1.原来未登记为孕，现在为登记为孕，2.未转归，
                            bool yqdj = request["yqdj"] == null ? sfbmodel.yqdj : Convert.ToBoolean(request["yqdj"]);
                            if (yqdj)
                            {
                                isInsert = true;
                                jbzlmodel.stateinfo = "发现孕情";//状态信息
                                // Looks up rows with the same posted sfz_hm. Any match fixes the
                                // plan fields below instead of taking them from the request.
                                List<sj_ycf_jbzl> ycfList = dbll.bSjycfjbzl.GetModelFilter(Operator.yhid, "and sfz_hm='" + EscapeSqlLiteral(request["sfz_hm"]) + "'");
                                yqJbzlModel.yhid = Operator.yhid;
                                yqJbzlModel.yqid = JDBGeneral.JImportData.GetTableid(Operator.yhid);
                                yqJbzlModel.grid = jbzlmodel.grid;
                                // The new number is built from the last existing number returned
                                // here. An empty result starts the sequence at 000001.
                                string yqbh = GetYqglLastYqbh();
                                string lsh = "1";
                                if (string.IsNullOrEmpty(yqbh))
                                {
                                    lsh = lsh.PadLeft(6, '0');
                                }
                                else
                                {
                                    // The numbers are laid out as 6 characters of dwid, then 4
                                    // year digits, then 6 sequence digits, so Substring(10, 6)
                                    // takes the sequence. A last sequence of 000041 gives 000042.
                                    // A sequence of 999999 gives 1000000, because PadLeft never
                                    // shortens the text.
                                    lsh = (Convert.ToInt32(yqbh.Substring(10, 6)) + 1).ToString().PadLeft(6, '0');
                                }
                                // Substring(0, 6) throws when dwid is shorter than six characters.
                                yqJbzlModel.yqbh = Operator.dwid.Substring(0, 6) + DateTime.Now.Year.ToString() + lsh;
                                // When a matching plan row exists, the three plan fields are fixed
                                // values.
                                if (ycfList.Count > 0)
                                {
                                    yqJbzlModel.hyjh = "计划内";//是否计划内
                                    yqJbzlModel.djfs = "采集";
                                    yqJbzlModel.jhw_bl = false;
                                }
                                else
                                {
                                    // Each field is taken from the request when present; otherwise
                                    // it keeps the value of the freshly constructed model.
                                    yqJbzlModel.hyjh = request["hyjh"] == null ? yqJbzlModel.hyjh : request["hyjh"];//是否计划内
                                    yqJbzlModel.djfs = request["djfs"] == null ? yqJbzlModel.djfs : request["djfs"];//登记方式
                                    yqJbzlModel.jhw_bl = request["jhw_bl"] == null ? yqJbzlModel.jhw_bl : Convert.ToBoolean(request["jhw_bl"]);//是否计划外
                                }
                                yqJbzlModel.djjgid = jgId;//登记机构ID
                                yqJbzlModel.djjgmc = jgMc;//登记机构名称
                                yqJbzlModel.djr = czyxm;//登记人
                                yqJbzlModel.djrid = ryid;//登记人ID
                                yqJbzlModel.zt = 0;//状态
                                yqJbzlModel.jd = true;//是否活动
                                yqJbzlModel.dwid = jgId;//单位ID
                                yqJbzlModel.gl_zz = false;
                                yqJbzlModel.djrq = DateTime.Now;//登记日期
                                yqJbzlModel.last_modified = DateTime.Now;//最后修改时间
                                // The insert statement for this model is only queued later, in the
                                // isInsert block.
                                YqglJbzlWriteModel(yqJbzlModel);
                            }
                        }
                        // Finds distribution rows already linked to this follow-up. A new
                        // distribution is recorded only when none exist, so repeated saves do not
                        // add a second one.
                        List<sj_wz_ff> listFf = dbll.bSjwzff.GetModelFilter(Operator.yhid, "and dybid='" + sfbmodel.sjid + "'");
                        bool flagwzff = false;
                        if (listFf.Count == 0)
                        {
                            // Short-circuit evaluation means an absent wzff gives false without
                            // calling Convert.
                            flagwzff = request["wzff"] != null && Convert.ToBoolean(request["wzff"]);
                            if (flagwzff)
                            {
                                isInsert = true;
                                string daId = request["daid"];
                                string fflx = request["fflx"];
                                string fflxbfyy = request["ff_lx_bfyy"];
                                string ffbz = request["ff_bz"];
                                string lxdh = jbzlmodel.lxdh;
                                string grid = jbzlmodel.grid;
                                string kcid = request["kcid"];
                                // Convert.ToInt32 returns 0 for a null string and throws
                                // FormatException on non-numeric text.
                                int sl = Convert.ToInt32(request["sl"]);//发放数量
                                sj_wz_kcb wzModel = dbll.bSjwzkcb.GetModel(Operator.yhid, kcid);
                                sj_fybj_grxx grxxModel = dbll.bSjfybjgrxx.GetModel(Operator.yhid, grid);
                                // Both lists are passed in, so any statements this call adds run
                                // in the same transaction and log batch below.
                                dbll.bSjwzff.wzffSave(Operator, "214", "", "女", "sj_ylfn_sfb",
                                    sfbmodel.sjid, fflx, fflxbfyy, ffbz, lxdh, grxxModel, null, wzModel,
                                    sl, listSql, listRz);
                            }
                        }
                        // This path commits everything queued in a single transaction. The else
                        // path saves only the follow-up row directly.
                        if (isInsert)
                        {//同时修改
                            // yqid is non-empty only when the pregnancy branch ran, and then the
                            // new registry row is inserted.
                            if (!string.IsNullOrEmpty(yqJbzlModel.yqid))
                            {
                                listSql.Add(dbll.bSjyqgljbzl.AddSql(yqJbzlModel));
                                listRz.Add(dbll.bRzsjyqgljbzl.WrieteRzSql(yqJbzlModel, Operator, czfs, "新增成功"));
                            }
                            if (jbzlmodel != null)
                            {
                                // The archive row is written here, including the stateinfo set in
                                // the pregnancy branch.
                                listSql.Add(dbll.bSjylfnjbzl.UpdateSql(jbzlmodel));
                                listRz.Add(dbll.bRzsjylfnjbzl.WrieteRzSql(jbzlmodel, Operator, czfs, "修改成功"));
                            }
                            if (sfbmodel != null)
                            {
                                listSql.Add(dbll.bSjylfnsfb.UpdateSql(sfbmodel));
                                listRz.Add(dbll.bRzsjylfnsfb.WrieteRzSql(sfbmodel, Operator, czfs, "修改成功"));
                            }
                            JDBGeneral.DbHelper.ExecuteSqlTran(listSql);
                            // Runs after the commit and outside the transaction, only when a new
                            // distribution was recorded above.
                            if (flagwzff)
                            {
                                dbll.bSjwzffsf.SfSave(Operator, sfbmodel.sjid, jbzlmodel.grid, "sj_ylfn_jbzl",
                                    jbzlmodel.daid, sfbmodel.sffs, sfbmodel.sfsm);//同时登记免费放发
                            }
                            // The task is created, started and never awaited. The response does
                            // not wait for the log write, and a log failure is only recorded
                            // through WriteExcption.
                            Task tsadd = new Task(() =>
                            {//开启另外一个线程进行写日志
                                try
                                {
                                    JDBGeneral.DbHelper.ExecuteSqlTran(listRz);
                                }
                                catch (Exception ex)
                                {
                                    bRzexcption.WriteExcption("UpdateYlfnSfjl", ex, Operator);
                                }
                            });
                            tsadd.Start();
                        }
                        else
                        {
                            //修改孕妇随访
                            dbll.bSjylfnsfb.Update(sfbmodel);
                            //写日志
                            Task ts = new Task(() =>
                              {
                                  try
                                  {
                                      bRzsjylfnsfb.WrieteRz(sfbmodel, Operator, czfs, "修改成功");
                                  }
                                  catch (Exception ex)
                                  {
                                      bRzexcption.WriteExcption("UpdateYlfnSfjl", ex, Operator);
                                  }
                              });
                            // In the else path the follow-up row was updated directly, and only
                            // its own log entry is written, in the background.
                            ts.Start();
                        }
                        // Reached only when every step above completed without throwing.
                        strMsg = "修改成功";
                        strCode = StatusCode._200;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is replaced here; strCode keeps whatever value it already held.
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 删除孕妇随访记录
        /// </summary>
        /// <returns></returns>
        public string DeleteYlfnSfjl()
        {
            try
            {
                // Deleting needs the delete right on sj_ylfn_jbzl; otherwise strCode and strMsg
                // come back from the check.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "delete", ref strCode, ref strMsg))
                {
                    string yhId = Operator.yhid;
                    if (string.IsNullOrEmpty(yhId))
                    {
                        yhId = Operator.yhid;
                    }
                    sj_ylfn_sfb sfbmodel = dbll.bSjylfnsfb.GetModel(yhId, request["sjid"]);
                    // This is a soft delete: setting zt to 1 keeps the row. GetYlfnSfjlByDaid
                    // filters on sfb.zt=0, so the row drops out of that query. Photos linked to it
                    // are not changed.
                    sfbmodel.zt = 1;
                    sfbmodel.last_modified = DateTime.Now;
                    string czfs = JString.boolToCzfs(false);
                    dbll.bSjylfnsfb.Update(sfbmodel);
                    //写日志
                    strMsg = "删除成功";
                    // The result is set before the log task starts, so a failed log write does not
                    // change the response.
                    strCode = StatusCode._200;
                    Task ts = new Task(() =>
                      {
                          try
                          {
                              bRzsjylfnsfb.WrieteRz(sfbmodel, Operator, czfs, "删除成功");
                          }
                          catch (Exception ex)
                          {
                              dbll.bRzexcption.WriteExcption("DeleteYlfnSfjl", ex, Operator);
                          }
                      });
                    ts.Start();
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 孕妇随访记录
        /// </summary>
        /// <returns></returns>
        public string GetYlfnSfjlByDaid()
        {
            try
            {
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "browse", ref strCode, ref strMsg))
                {
                    // Selects follow-ups whose dybid equals the posted daid, the same key the join
                    // below matches against jbzl.daid.
                    string filter = " and dybid='" + EscapeSqlLiteral(request["daid"]) + "'";
                    string yhId = Operator.yhid;
                    if (string.IsNullOrEmpty(yhId))
                    {
                        yhId = Operator.yhid;
                    }
                    // The posted dwid limits results by gldwid. It falls back to the caller's own
                    // unit when absent.
                    string jgId = request["dwid"];
                    if (string.IsNullOrEmpty(jgId))
                    {
                        jgId = Operator.dwid;
                    }
                    // Joins person to archive on grid and archive to follow-up on daid = dybid,
                    // keeping only rows with zt = 0 in all three tables. imgs counts the photo
                    // rows in the _PH database whose dybid is the follow-up's sjid. Results come
                    // newest sfrq first.
                    string strSql = "select grxx.xm,grxx.sfz_lx,grxx.sfz_hm,grxx.csrq as csrq,jbzl.lxdh,jbzl.dqnl,sfb.*," +
                        "(select count(*) from  " + DbHelper._PH + ".dbo.sj_photo_sfdj  where dybid=sfb.sjid) as imgs" +
                        " from " + DbHelper._FN + ".dbo.sj_fybj_grxx grxx  inner join " + DbHelper._FN + ".dbo.sj_ylfn_jbzl jbzl" +
                        " on grxx.grid=jbzl.grid inner join " + DbHelper._FN + ".dbo.sj_ylfn_sfb sfb" +
                        " on jbzl.daid = sfb.dybid" + "   and jbzl.zt=0 and grxx.zt=0  and  sfb.zt=0 and sfb.yhid='" + yhId + "'" +
                        ("  and gldwid='" + EscapeSqlLiteral(jgId) + "' ") + filter + " order by sfb.sfrq desc";
                    DataTable dt = DbHelper.Query(strSql).Tables[0];
                    // DataTable.Dispose does not clear rows, so dt is still serialized on the next
                    // line.
                    dt.Dispose();
                    // The table is serialized, parsed and serialized again, and the resulting JSON
                    // array text is appended to json.
                    JArray jar = JArray.Parse(JsonHelper.SerializeObject(dt));
                    json.Append(JsonHelper.SerializeObject(jar));
                    strMsg = "查询成功";
                    strCode = StatusCode._200;
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 孕妇随访列表
        /// </summary>
        /// <returns></returns>
        public string GetYlfnSfjlList()
        {
            try
            {
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "browse", ref strCode, ref strMsg))
                {
                    string filter = " and yhid=@yhid";
                    string yhId = Operator.yhid;
                    string jgId = Operator.dwid;
                    // xm matches as a prefix through LIKE 'value%'.
                    if (!string.IsNullOrEmpty(request["xm"]))
                    {
                        filter += " and  xm  like '" + EscapeSqlLiteral(request["xm"]) + "%'";
                    }
                    if (!string.IsNullOrEmpty(request["sffs"]))
                    {
                        filter += " and sffs='" + EscapeSqlLiteral(request["sffs"]) + "'";
                    }
                    if (!string.IsNullOrEmpty(request["sfysid"]))
                    {
                        filter += " and sfysid='" + EscapeSqlLiteral(request["sfysid"]) + "'";
                    }
                    // "hkd" and "xzz" apply the same rule to different columns: household address
                    // here, residence address below. With dz given, the area is resolved and
                    // matched by its dqfhmc prefix, and no area filter is added if the model is
                    // null. Without dz, results are limited to the caller's area prefix from
                    // GetDqid_xq.
                    if (request["dztype"] == "hkd")
                    {
                        string dz = request["dz"];
                        if (!string.IsNullOrEmpty(dz))
                        {
                            string dqID = dbll.bDmxtglxzdq.GetDqid(dz);
                            dm_xtgl_xzdq hkdzModel = dbll.bDmxtglxzdq.GetModel(yhId, dqID);
                            if (hkdzModel != null)
                            {
                                filter += " and  hkdz_dqfhmc like '" + hkdzModel.dqfhmc + "%'";
                            }
                        }
                        else
                        {
                            string dqId = JGeneral.JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                            filter += " and  hkdz_dqid like '" + dqId + "%'";
                        }
                    }
                    if (request["dztype"] == "xzz")
                    {
                        string dz = request["dz"];
                        if (!string.IsNullOrEmpty(dz))
                        {
                            string dqID = dbll.bDmxtglxzdq.GetDqid(dz);
                            dm_xtgl_xzdq hkdzModel = dbll.bDmxtglxzdq.GetModel(yhId, dqID);
                            if (hkdzModel != null)
                            {
                                filter += " and  jtzz_dqfhmc like'" + hkdzModel.dqfhmc + "%'";
                            }
                        }
                        else
                        {
                            string dqId = JGeneral.JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                            filter += " and  jtzz_dqid like'" + dqId + "%'";
                        }
                    }
                    // jddwmc is used as a unit id. The unit's mc is compared with sfyy, and a null
                    // lookup makes reading mc throw.
                    if (!string.IsNullOrEmpty(request["jddwmc"]))
                    {
                        dm_xtgl_dwdm jgModel = dbll.bDmxtgldwdm.GetModel(Operator.yhid, request["jddwmc"]);
                        filter += " and sfyy='" + jgModel.mc + "'";
                    }
                    // Both dates must be present; one alone adds no date filter. sfrq is cut to a
                    // yyyy-mm-dd string with style 120, so a record on the end date matches at any
                    // time of that day.
                    if ((!string.IsNullOrEmpty(request["startDate"]) && !string.IsNullOrEmpty(request["endDate"])))
                    {
                        filter += " and (convert(varchar(10),sfrq,120) >='" + EscapeSqlLiteral(request["startDate"]) + "' and  convert(varchar(10),sfrq,120) <='" + EscapeSqlLiteral(request["endDate"]) + "')";
                    }
                    // xh numbers the rows in the same descending sfrq order as the final sort.
                    string strSql = "select ROW_NUMBER()over(order by sfrq desc) as xh,* from " + DbHelper._FN +
                        ".dbo.vw_ylfn_sfb_cx sfb where 1=1 " + filter + " order by sfrq desc";
                    DataTable dt = DbHelper.Query(strSql, new SqlParameter("@yhid", yhId)).Tables[0];
                    dt.Dispose();
                    JArray jar = JArray.Parse(JsonHelper.SerializeObject(dt));
                    json.Append(JsonHelper.SerializeObject(jar));
                    strMsg = "查询成功";
                    strCode = StatusCode._200;
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 根据身份证获取孕妇计划
        /// </summary>
        /// <returns></returns>
        public string GetYcfJbzlBySfzhm()
        {
            try
            {
                // No permission check runs here. Rows are matched only by the posted sfz_hm within
                // the caller's yhid.
                string sfzHm = request["sfz_hm"];
                string filter = "and sfz_hm='" + EscapeSqlLiteral(sfzHm) + "'";
                List<sj_ycf_jbzl> listycf = dbll.bSjycfjbzl.GetModelFilter(Operator.yhid, filter);
                // Only the first match is returned. With none, json stays empty but the result is
                // still success.
                if (listycf.Count > 0)
                {
                    var jbzlJson = JsonConvert.SerializeObject(listycf[0]);
                    json.Append(jbzlJson);
                }
                strMsg = "查询成功";
                strCode = JGeneral.StatusCode._200;
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 随访图片列表
        /// </summary>
        /// <returns></returns>
        public string ViewImg()
        {
            try
            {
                string sjId = request["sjid"];
                // The filter passed here restricts only by dybid, the follow-up's sjid set when
                // photos were queued in UpdateYlfnSfjl.
                string filter = " and dybid='" + EscapeSqlLiteral(sjId) + "'";
                List<sj_photo_sfdj> listImg = dbll.bSjphotosfdj.GetModelFilter(Operator.yhid, filter);
                json.Append(JsonHelper.SerializeObject(listImg));
                strMsg = "获取成功";
                strCode = StatusCode._200;
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        public string DeleteImg()
        {
            string sjId = request["sjid"];
            // This lookup sits outside the try, so an exception here propagates to the caller
            // instead of becoming strMsg.
            sj_photo_sfdj model = dbll.bSjphotosfdj.GetModel(Operator.yhid, sjId);
            try
            {
                // Photos linked to sj_yqgl_sfb are checked against sj_yqgl_jbzl rights; all others
                // against sj_ylfn_jbzl.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, model.dyb == "sj_yqgl_sfb" ? "sj_yqgl_jbzl" : "sj_ylfn_jbzl", "delete", ref strCode, ref strMsg))
                {
                    if (!string.IsNullOrEmpty(model.url))
                    {
                        // The stored file is removed before the row is marked. DeleteFile's result
                        // is ignored, so a missing file still lets the row be soft-deleted.
                        DeleteFile(model.url);//删除远程URl附件
                    }
                    // The row is kept and only marked with zt = 1.
                    model.zt = 1;
                    model.last_modified = DateTime.Now;
                    dbll.bSjphotosfdj.Update(model);
                    strCode = StatusCode._200;
                    strMsg = "删除成功";
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DeleteFile(string path)
        {
            //我们要删除的文件相对于当前根目录的路径
            try
            {
                // The path is resolved two levels above the current request path. For example, url
                // "upload/a.jpg" maps to "../../upload/a.jpg".
                string mappath = request.MapPath("../../" + path); //获取文件所在路径！
                bool exists = System.IO.File.Exists(mappath);
                if (exists)
                {
                    System.IO.File.Delete(mappath);
                    return true;
                }
                else
                {
                    // Returns true only when the file existed and was deleted. Returns false when
                    // it is absent or when mapping or deleting throws.
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 孕前统计分析
        /// </summary>
        /// <returns></returns>
        public string GetYlfnTjfxData()
        {
            try
            {
                string _type = request["type"];
                string _start = request["start"];
                string _end = request["end"];
                string _dqfhmc = string.Empty;
                // place is resolved to an area. Its dqfhmc becomes the fourth procedure argument,
                // or an empty string when no area model is found.
                string dqId = dbll.bDmxtglxzdq.GetDqid(request["place"]);
                dm_xtgl_xzdq _xzModel = dbll.bDmxtglxzdq.GetModel(Operator.yhid, dqId);
                if (_xzModel != null)
                {
                    _dqfhmc = _xzModel.dqfhmc;
                }
                string _dz = request["dz"];
                // The procedure takes five positional text arguments: type, start, end, area
                // prefix and dz.
                DataTable dataTable = DbHelper.Query("exec " + DbHelper._FN + ".dbo.proc_ylfn_tjfx '" + EscapeSqlLiteral(_type) + "','" + EscapeSqlLiteral(_start) + "','" + EscapeSqlLiteral(_end) + "','" + _dqfhmc + "','" + EscapeSqlLiteral(_dz) + "'").Tables[0];
                dataTable.Dispose();
                JArray jar = new JArray();
                // An empty result leaves jar as an empty array, so "[]" is appended instead of
                // nothing.
                if (dataTable.Rows.Count > 0)
                {
                    jar = JArray.Parse(JsonHelper.SerializeObject(dataTable));
                }
                json.Append(jar);
                strCode = StatusCode._200;
                strMsg = "获取数据成功";
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 扫描的孕前统计分析
        /// </summary>
        /// <returns></returns>
        public string GetYqscTjfxData()
        {
            try
            {
                string _type = request["type"];
                string _start = request["start"];
                string _end = request["end"];
                string _dqfhmc = string.Empty;
                string dqId = dbll.bDmxtglxzdq.GetDqid(request["place"]);
                dm_xtgl_xzdq _xzModel = dbll.bDmxtglxzdq.GetModel(Operator.yhid, dqId);
                if (_xzModel != null)
                {
                    _dqfhmc = _xzModel.dqfhmc;
                }
                string _dz = request["dz"];
                // Same flow as GetYlfnTjfxData, calling proc_yqsc_tjfx instead.
                DataTable dataTable = DbHelper.Query("exec " + DbHelper._FN + ".dbo.proc_yqsc_tjfx '" + EscapeSqlLiteral(_type) + "','" + EscapeSqlLiteral(_start) + "','" + EscapeSqlLiteral(_end) + "','" + _dqfhmc + "','" + EscapeSqlLiteral(_dz) + "'").Tables[0];
                dataTable.Dispose();
                JArray jar = new JArray();
                if (dataTable.Rows.Count > 0)
                {
                    jar = JArray.Parse(JsonHelper.SerializeObject(dataTable));
                }
                json.Append(jar);
                strCode = StatusCode._200;
                strMsg = "获取数据成功";
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        public string GetYlfnZxData()
        {
            try
            {
                string _start = request["start"];
                string _end = request["end"];
                int czyjb = Operator.czyjb;
                string dqid = string.Empty;
                string jgid = string.Empty;
                // Callers with czyjb below 5 are scoped by area prefix and the rest by their own
                // unit. The unused one of dqid and jgid stays empty in the procedure call.
                if (czyjb < 5)
                {
                    dqid = JString.GetDqid_xq(Operator.czyjb,Operator.dqid);
                }
                else
                {
                    jgid = Operator.dwid;
                }
                JObject jsonobj = new JObject();
                // The first procedure argument selects the data set. This method calls the
                // procedure five times, once each for sjfx, nl, dq, tzxxmsgdata and tzxxtipsdata.
                string sj_sql = "exec " + DbHelper._FN + ".dbo.proc_ylfn_zx_data 'sjfx','" + EscapeSqlLiteral(_start) + "','" + EscapeSqlLiteral(_end) + "','','" + dqid + "','" + jgid + "'";
                DataTable dtsjfx = DbHelper.Query(sj_sql).Tables[0];
                dtsjfx.Dispose();
                JArray jar = new JArray();
                if (dtsjfx.Rows.Count != 0)
                {
                    // Each row yields two chart points sharing its month: jds under 建档人数 and jas
                    // under 结案人数. For example, a row with jds 12 and jas 5 gives two entries with
                    // values 12 and 5.
                    foreach (DataRow dr in dtsjfx.Rows)
                    {
                        JObject tempJO1 = new JObject();
                        tempJO1.Add("name", "建档人数");
                        tempJO1.Add("month", dr["month"] == null ? "" : Convert.ToString(dr["month"]));
                        tempJO1.Add("value", dr["jds"] == null ? 0 : Convert.ToInt32(dr["jds"]));
                        JObject tempJO2 = new JObject();
                        tempJO2.Add("name", "结案人数");
                        tempJO2.Add("month", dr["month"] == null ? "" : Convert.ToString(dr["month"]));
                        tempJO2.Add("value", dr["jas"] == null ? 0 : Convert.ToInt32(dr["jas"]));
                        jar.Add(tempJO1);
                        jar.Add(tempJO2);
                    }
                }
                jsonobj.Add("sjfx", jar);

                sj_sql = "exec " + DbHelper._FN + ".dbo.proc_ylfn_zx_data 'nl','" + EscapeSqlLiteral(_start) + "','" + EscapeSqlLiteral(_end) + "','','" + dqid + "','" + jgid + "'";
                DataTable dtnl = DbHelper.Query(sj_sql).Tables[0];
                dtnl.Dispose();
                jar = new JArray();
                if (dtnl.Rows.Count != 0)
                {
                    // The age buckets are built only when the first row's nl_15_rs is non-empty;
                    // otherwise "nl" is an empty array.
                    if (!string.IsNullOrEmpty(dtnl.Rows[0]["nl_15_rs"].ToString()))
                    {
                        foreach (DataRow dr in dtnl.Rows)
                        {

                            JObject tempJO1 = new JObject();
                            JObject tempJO2 = new JObject();
                            JObject tempJO3 = new JObject();
                            JObject tempJO4 = new JObject();
                            JObject tempJO5 = new JObject();
                            JObject tempJO6 = new JObject();
                            JObject tempJO7 = new JObject();
                            tempJO1.Add("item", "15～18");
                            // An empty cell counts as 0. Each row adds seven entries, from
                            // nl_15_rs through nl_50_rs, in ascending bucket order.
                            tempJO1.Add("count", string.IsNullOrEmpty(dr["nl_15_rs"].ToString()) ? 0 : Convert.ToInt32(dr["nl_15_rs"]));
                            tempJO2.Add("item", "18～20");
                            tempJO2.Add("count", string.IsNullOrEmpty(dr["nl_18_rs"].ToString()) ? 0 : Convert.ToInt32(dr["nl_18_rs"]));
                            tempJO3.Add("item", "20～30");
                            tempJO3.Add("count", string.IsNullOrEmpty(dr["nl_20_rs"].ToString()) ? 0 : Convert.ToInt32(dr["nl_20_rs"]));
                            tempJO4.Add("item", "30～40");
                            tempJO4.Add("count", string.IsNullOrEmpty(dr["nl_30_rs"].ToString()) ? 0 : Convert.ToInt32(dr["nl_30_rs"]));
                            tempJO5.Add("item", "40～45");
                            tempJO5.Add("count", string.IsNullOrEmpty(dr["nl_40_rs"].ToString()) ? 0 : Convert.ToInt32(dr["nl_40_rs"]));
                            tempJO6.Add("item", "45～50");
                            tempJO6.Add("count", string.IsNullOrEmpty(dr["nl_45_rs"].ToString()) ? 0 : Convert.ToInt32(dr["nl_45_rs"]));
                            tempJO7.Add("item", "50～64");
                            tempJO7.Add("count", string.IsNullOrEmpty(dr["nl_50_rs"].ToString()) ? 0 : Convert.ToInt32(dr["nl_50_rs"]));

                            jar.Add(tempJO1);
                            jar.Add(tempJO2);
                            jar.Add(tempJO3);
                            jar.Add(tempJO4);
                            jar.Add(tempJO5);
                            jar.Add(tempJO6);

                            jar.Add(tempJO7);
                        }
                    }
                }
                jsonobj.Add("nl", jar);

                sj_sql = "exec " + DbHelper._FN + ".dbo.proc_ylfn_zx_data 'dq','" + EscapeSqlLiteral(_start) + "','" + EscapeSqlLiteral(_end) + "','','" + dqid + "','" + jgid + "'";
                DataTable dtdq = DbHelper.Query(sj_sql).Tables[0];
                jar = new JArray();
                if (dtdq.Rows.Count != 0)
                {
                    foreach (DataRow dr in dtdq.Rows)
                    {
                        JObject tempJO1 = new JObject();
                        // One entry per row: dq as the item and jdrs as the count.
                        tempJO1.Add("item", Convert.ToString(dr["dq"]));
                        tempJO1.Add("count", Convert.ToInt32(dr["jdrs"]));
                        jar.Add(tempJO1);
                    }
                }
                jsonobj.Add("dq", jar);
                // The message and tip sets take only Operator.ryid, with empty dates and scope.
                string msg_sql = "exec " + DbHelper._FN + ".dbo.proc_ylfn_zx_data 'tzxxmsgdata','','','" + Operator.ryid + "','',''";
                DataTable dtmsg = DbHelper.Query(msg_sql).Tables[0];
                jar = new JArray();
                // "msgdata" is always present, as an empty array when the procedure returns no
                // rows. The same holds for "tipsdata" below.
                if (dtmsg.Rows.Count != 0)
                {
                    jar = JArray.Parse(JsonHelper.SerializeObject(dtmsg));
                    jsonobj.Add("msgdata", jar);
                }
                else
                {
                    jsonobj.Add("msgdata", jar);
                }
                //获取一般提示接口通知
                string tip_sql = "exec " + DbHelper._FN + ".dbo.proc_ylfn_zx_data 'tzxxtipsdata','','','" + Operator.ryid + "','',''";
                DataTable dttip = DbHelper.Query(tip_sql).Tables[0];
                jar = new JArray();
                if (dttip.Rows.Count != 0)
                {
                    jar = JArray.Parse(JsonHelper.SerializeObject(dttip));
                    jsonobj.Add("tipsdata", jar);
                }
                else
                {
                    jsonobj.Add("tipsdata", jar);
                }



                // All five arrays are returned together as one JSON object in a single append.
                json.Append(jsonobj);
                strCode = StatusCode._200;
                strMsg = "获取数据成功";
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ReplaceAll();
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
    }
}
