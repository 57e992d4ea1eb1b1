/*
 * Serves the app's pregnancy-screening endpoints, all reading input from request and reporting
 * through the shared strCode, strMsg and json fields. Each public handler first asks
 * AppCheckOperator for a permission on sj_yqgl_jbzl, does its work only if that passes, and
 * returns JString.CallBackCode built from those fields. Handlers can batch-mark screening records,
 * soft-delete records or follow-ups by setting zt to 1, list follow-ups from a view with request
 * filters, and add or edit follow-ups with their appointment notices and photos. Add and edit run
 * VerificationYqsc first and queue their SQL into one transaction. Any exception is caught, and
 * its cleaned message is returned in strMsg.
 */
using db;
using JDBGeneral;
using JGeneral;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace AppYlfn
{
    public partial class YlfnBusiness
    {
        /// <summary>
        /// 孕期筛查建档标记接口
        /// </summary>
        public string YqscBatchJdbj()
        {
            try
            {
                // Needs the "permit" right. When the check fails the body is skipped, and whatever
                // AppCheckOperator wrote into strCode and strMsg is what the caller receives.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "permit", ref strCode, ref strMsg))
                {
                    string data = request["data"];
                    string czfs = JString.boolToCzfs(false);
                    List<sj_yqgl_jbzl> yqgls = new List<sj_yqgl_jbzl>();
                    ArrayList listRz = new ArrayList();
                    // The data parameter must be a JSON array whose items each carry a "yqid". A
                    // malformed value throws here, and the catch below returns its message before
                    // anything is written.
                    JArray jarry = JArray.Parse(data);
                    foreach (JToken tok in jarry)
                    {
                        // Records are only collected inside the loop and saved by the single
                        // Update call after it. If reading any item throws, the batch stops before
                        // any record is changed.
                        sj_yqgl_jbzl yqgl = dbll.bSjyqgljbzl.GetModel(Operator.yhid, tok["yqid"].ToString());
                        yqgl.jd = true;
                        yqgl.last_modified = DateTime.Now;
                        yqgls.Add(yqgl);
                        // Builds one log statement per record without running it. The list is run
                        // later on the background task.
                        listRz.Add(dbll.bRzsjyqgljbzl.WrieteRzSql(yqgl, Operator, czfs, "已建档标记成功"));
                    }
                    // This Update persists all the marked records. The success code and message
                    // are set only after it returns, so a throw here leaves them unset.
                    dbll.bSjyqgljbzl.Update(yqgls);
                    strCode = StatusCode._200;
                    strMsg = "已建档标记成功";
                    // The log statements run in one transaction on a separate task after the
                    // response values are set. A failure there does not change the reply and is
                    // only written to the exception log.
                    Task task = new Task(delegate ()
                    {
                        try
                        {
                            DbHelper.ExecuteSqlTran(listRz);
                        }
                        catch (Exception ex)
                        {
                            dbll.bRzexcption.WriteExcption("BatchStopYqsc", ex, Operator);
                        }
                    });
                    task.Start();

                }
            }
            catch (Exception ce)
            {
                strMsg = JString.ReplaceAll(ce.Message);
            }
            // Whatever has been appended to json is sent with its trailing comma trimmed. These
            // handlers append nothing, so their data part carries only the builder's existing
            // content.
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 删除孕期筛查记录
        /// </summary>
        public string DeleteYqsc()
        {
            try
            {
                // Deleting needs the "delete" right on the same table as the other handlers.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "delete", ref strCode, ref strMsg))
                {
                    string yhid = Operator.yhid;
                    string dwid = Operator.dwid;
                    string ryid = Operator.ryid;
                    string xm = Operator.xm;
                    string yqid = request["yqid"];
                    db.sj_yqgl_jbzl yqgl = dbll.bSjyqgljbzl.GetModel(yhid, yqid);
                    // Deletion is logical: the row stays and zt is set to 1. Lists that read the
                    // data are expected to filter on zt.
                    yqgl.zt = 1;
                    yqgl.last_modified = DateTime.Now;
                    dbll.bSjyqgljbzl.Update(yqgl);
                    strCode = StatusCode._200;
                    strMsg = "删除成功";
                    // The delete log is written on a background task after the update has
                    // succeeded. An error while logging goes only to the exception log.
                    Task task = new Task(delegate ()
                    {
                        try
                        {
                            dbll.bRzsjyqgljbzl.WrieteRz(yqgl, Operator, "delete", strMsg);
                        }
                        catch (Exception ex)
                        {
                            dbll.bRzexcption.WriteExcption("deleteYqsc", ex, Operator);
                        }
                    });
                    task.Start();
                }
            }
            catch (Exception ce)
            {
                strMsg = JString.ReplaceAll(ce.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取孕期筛查随访记录列表
        /// </summary>
        public string GetYqscSfjlList()
        {
            try
            {
                // Listing needs the "browse" right. On success json receives a JSON array of rows
                // from vw_yqgl_sfb_cx.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "browse", ref strCode, ref strMsg))
                {
                    // Only the operator's own user's (yhid) follow-ups are listed. Each filter is
                    // appended as " and ..." after "where 1=1". Every request value passes through
                    // EscapeSqlLiteral before it is placed inside quotes.
                    string where = " and yhid=@yhid";
                    string yhid = Operator.yhid;
                    string dwid = Operator.dwid;
                    // A prefix match: a value "ab" keeps rows whose xm starts with "ab".
                    if (!string.IsNullOrEmpty(request["xm"]))
                    {
                        where += " and  xm  like '" + EscapeSqlLiteral(request["xm"]) + "%'";
                    }

                    if (!string.IsNullOrEmpty(request["sffs"]))
                    {
                        where += " and sffs='" + EscapeSqlLiteral(request["sffs"]) + "'";
                    }

                    if (!string.IsNullOrEmpty(request["sfysid"]))
                    {
                        where += " and sfysid='" + EscapeSqlLiteral(request["sfysid"]) + "'";
                    }

                    // For dztype "hkd" the filter uses the hkdz_ columns. When dz is given, it is
                    // resolved to a region and its dqfhmc is prefix-matched. If that region is not
                    // found, no address filter is added at all.
                    if (request["dztype"] == "hkd")
                    {
                        string dz = request["dz"];
                        if (!string.IsNullOrEmpty(dz))
                        {
                            string dqid = dbll.bDmxtglxzdq.GetDqid(dz);
                            dm_xtgl_xzdq modelxzdq = dbll.bDmxtglxzdq.GetModel(yhid, dqid);
                            if (modelxzdq != null)
                            {
                                where += " and  hkdz_dqfhmc like '" + EscapeSqlLiteral(modelxzdq.dqfhmc) + "%'";
                            }
                        }
                        else
                        {
                            // With no dz, the operator's own level and region pick a dqid prefix
                            // through GetDqid_xq. Rows are then limited to ids starting with that
                            // prefix.
                            string dqid = JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                            where += " and  hkdz_dqid like '" + EscapeSqlLiteral(dqid) + "%'";
                        }


                    }
                    // dztype "xzz" repeats the "hkd" logic against the jtzz_ columns instead. Any
                    // other dztype value adds no address filter.
                    if (request["dztype"] == "xzz")
                    {
                        string dz = request["dz"];
                        if (!string.IsNullOrEmpty(dz))
                        {
                            string dqid = dbll.bDmxtglxzdq.GetDqid(dz);
                            dm_xtgl_xzdq modelxzdq = dbll.bDmxtglxzdq.GetModel(yhid, dqid);
                            if (modelxzdq != null)
                            {
                                where += " and  jtzz_dqfhmc like'" + EscapeSqlLiteral(modelxzdq.dqfhmc) + "%'";
                            }
                        }
                        else
                        {
                            string dqid = JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                            where += " and  jtzz_dqid like'" + EscapeSqlLiteral(dqid) + "%'";
                        }

                    }
                    if (!string.IsNullOrEmpty(request["jddwmc"]))
                    {
                        // jddwmc is used as a unit id. The unit's name mc is then matched exactly
                        // against the sfyy column.
                        dm_xtgl_dwdm dwmodel = dbll.bDmxtgldwdm.GetModel(Operator.yhid, request["jddwmc"]);
                        where += " and sfyy='" + EscapeSqlLiteral(dwmodel.mc) + "'";
                    }

                    // The filter applies only when both dates are present. Style 120 turns sfrq
                    // into a yyyy-mm-dd string, so the bounds are compared as text, both ends
                    // inclusive, and should be sent in that same form.
                    if ((!string.IsNullOrEmpty(request["startDate"])) && (!string.IsNullOrEmpty(request["endDate"])))
                    {
                        where += " and (convert(varchar(10),sfrq,120) >='" + EscapeSqlLiteral(request["startDate"]) + "' and  convert(varchar(10),sfrq,120) <='" + EscapeSqlLiteral(request["endDate"]) + "')";
                    }
                    // xh numbers the rows in descending sfrq order, so row 1 is the most recent
                    // follow-up.
                    string sql = "select ROW_NUMBER()over(order by sfrq desc) as xh," +
                       "* from " + DbHelper._FN + ".dbo.vw_yqgl_sfb_cx sfb where 1=1 " + where + " order by sfrq desc";
                    // @yhid is the only bound parameter. All other values are already inlined into
                    // where as escaped literals.
                    DataTable dt = DbHelper.Query(sql, new System.Data.SqlClient.SqlParameter("@yhid", yhid)).Tables[0];
                    dt.Dispose();
                    // The table is serialized, parsed back into a JArray and serialized again
                    // before being appended to json.
                    JArray jarry = JArray.Parse(JsonHelper.SerializeObject(dt));
                    json.Append(JsonHelper.SerializeObject(jarry));
                    strMsg = "查询成功";
                    strCode = StatusCode._200;
                }

            }
            catch (Exception ce)
            {
                strMsg = JString.ReplaceAll(ce.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        public string AddYqscSfjl()
        {
            // Every statement built below is queued here and run together by ExecuteSqlTran at the
            // end. Either all the inserts land or none do.
            ArrayList listExsql = new ArrayList();
            ArrayList listRz = new ArrayList();
            bool isupdate = false;
            string czfs = JString.boolToCzfs(true);
            try
            {
                // Adding needs the "add" right on sj_yqgl_jbzl.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "add", ref strCode, ref strMsg))
                {
                    // When a required field is missing, VerificationYqsc has already put the
                    // reason into strMsg. Nothing is saved, and strCode keeps the value the
                    // permission check left.
                    bool result = VerificationYqsc();
                    if (result)
                    {

                        sj_ylfn_sfb ylfnsf = new sj_ylfn_sfb();
                        sj_yqgl_sfb yqsf = new sj_yqgl_sfb();
                        sj_fybj_yytz tz = new sj_fybj_yytz();
                        string yhid = Operator.yhid;
                        string dwid = Operator.dwid;
                        string ryid = Operator.ryid;
                        string xm = Operator.xm;


                        //随访单位
                        dm_xtgl_dwdm modelyy = dbll.bDmxtgldwdm.GetModel(yhid, dwid);
                        // The unit name of the operator's dwid is copied into both follow-ups and
                        // into the notice text.
                        string yymc = modelyy.mc;

                        //判断是否进行孕前检查--孕期筛查
                        string sql = "select jbzl.daid from " + DbHelper._FN + ".dbo.sj_ylfn_jbzl jbzl " +
                            " inner join " + DbHelper._FN + ".dbo.sj_fybj_grxx grxx on jbzl.grid=grxx.grid " +
                            " and grxx.sfz_hm='" + EscapeSqlLiteral(request["sfz_hm"]) + "' ";
                        // Looks up an existing sj_ylfn_jbzl record for the person with the same ID
                        // card number. Only the first value of the result is used.
                        object da = DbHelper.GetSingle(sql);
                        string daid = string.Empty;
                        // With no match, daid stays empty. The lookup that follows then decides
                        // whether the extra follow-up branch runs.
                        if (da != null)
                        {
                            daid = da.ToString();
                        }

                        sj_ylfn_jbzl ylfnjbzl = dbll.bSjylfnjbzl.GetModel(yhid, daid);
                        // When that record exists, a matching sj_ylfn_sfb follow-up and its own
                        // notice are created alongside the screening follow-up. Photos are also
                        // stored once for each of the two follow-ups.
                        if (ylfnjbzl != null)
                        {
                            isupdate = true;
                            sj_fybj_grxx grxx = dbll.bSjfybjgrxx.GetModel(yhid, ylfnjbzl.grid);
                            ylfnsf.yhid = yhid;
                            ylfnsf.sjid = JImportData.GetTableid(yhid);
                            ylfnsf.dyb = "sj_ylfn_jbzl";
                            ylfnsf.dybid = daid;
                            // VerificationYqsc has already rejected an empty sfrq, so on this path
                            // the value is always converted from GMT to local time.
                            ylfnsf.sfrq = request["sfrq"] == null ? ylfnsf.sfrq : JString.GMTToLocal(request["sfrq"]);
                            ylfnsf.sffs = request["sffs"];
                            ylfnsf.sfsm = request["sfsm"];
                            ylfnsf.sfyyid = dwid;
                            ylfnsf.sfyy = yymc;
                            ylfnsf.sfysid = request["sfysid"];
                            dm_xtgl_dw_rydm ryyymodel1 = dbll.bDmxtgldwrydm.GetModel(yhid, ylfnsf.sfysid);
                            // The visitor's display name is copied from the staff record for
                            // sfysid, so the stored row keeps both the id and the name.
                            ylfnsf.sfys = ryyymodel1.xm;
                            ylfnsf.yqdj = true;
                            ylfnsf.dwid = dwid;
                            ylfnsf.zt = 0;
                            ylfnsf.last_modified = DateTime.Now;
                            tz.yhid = yhid;
                            tz.yyid = JImportData.GetTableid(yhid);
                            tz.dyb = "sj_ylfn_sfb";
                            // The notice points to its follow-up through dyb and dybid. dybid is
                            // the sjid generated a few lines above.
                            tz.dybid = ylfnsf.sjid;
                            tz.yyfl = "育龄妇女随访预约";
                            tz.daid = ylfnjbzl.daid;
                            tz.yyrq = request["yyrq"] == null ? tz.yyrq : JString.GMTToLocal(request["yyrq"]);
                            tz.yyrq_sj = "AM";//上班时间早上
                            tz.yyrq_xqi = 0;
                            tz.yyrq_jgts = 0;
                            tz.yyrq_sd = "孕";
                            tz.yyrq_sd_unit = "周";
                            tz.xxtx = false;
                            // The message text combines the person's name, the unit name and the
                            // appointment date formatted as yyyy-MM-dd.
                            tz.yylr = grxx.xm + "您好!" + yymc + "将定期安排人员进行随访，下次随访日期为" + tz.yyrq.ToString("yyyy-MM-dd") + ",有任何情况请及时反馈给我们";
                            tz.dwid = dwid;
                            tz.zt = 0;
                            tz.last_modified = DateTime.Now;
                            // This notice must be turned into SQL here. The tz variable is
                            // replaced by a new object further down, and deferring the call would
                            // lose this notice.
                            listExsql.Add(dbll.bSjfybjyytz.AddSql(tz));
                        }


                        //孕期筛查
                        string yqid = request["yqid"];
                        sj_yqgl_jbzl yqgl = dbll.bSjyqgljbzl.GetModel(yhid, yqid);
                        sj_fybj_grxx grxx1 = dbll.bSjfybjgrxx.GetModel(yhid, yqgl.grid);
                        yqsf.yhid = yhid;
                        yqsf.sjid = JImportData.GetTableid(yhid);
                        yqsf.yqgl = request["yqgl"];
                        yqsf.dyb = "sj_yqgl_jbzl";
                        yqsf.dybid = yqid;
                        yqsf.sfrq = request["sfrq"] == null ? yqsf.sfrq : JString.GMTToLocal(request["sfrq"]);
                        string type = string.Empty;
                        int time = 0;
                        string dw = string.Empty;
                        // GetYzNlYl writes the gestational value derived from mcyj and the current
                        // time into type. The time and dw outputs are not used.
                        JString.GetYzNlYl("yz", yqgl.mcyj, DateTime.Now, ref type, ref time, ref dw);
                        yqsf.yz = type;
                        if (!string.IsNullOrEmpty(yqsf.yz))
                        {
                            // Only the part before '+' becomes yz2. For example, "12+3" gives 12,
                            // and a value with no '+' is converted whole. A non-numeric part or a
                            // number above 255 throws, and the catch reports it.
                            yqsf.yz2 = Convert.ToByte(yqsf.yz.Split('+')[0]);
                        }

                        yqsf.sffs = request["sffs"];
                        yqsf.sfsm = request["sfsm"];
                        yqsf.sfyyid = dwid;
                        yqsf.sfyy = yymc;
                        yqsf.sfysid = request["sfysid"];
                        dm_xtgl_dw_rydm ryyymodel = dbll.bDmxtgldwrydm.GetModel(yhid, yqsf.sfysid);
                        yqsf.sfys = ryyymodel.xm;
                        yqsf.dwid = dwid;
                        yqsf.zt = 0;
                        yqsf.last_modified = DateTime.Now;
                        // A fresh notice object is created for the screening follow-up. Its daid
                        // holds the screening record id yqid rather than a daid.
                        tz = new sj_fybj_yytz();
                        tz.yhid = yhid;
                        tz.yyid = JImportData.GetTableid(yhid);
                        tz.dyb = "sj_yqgl_sfb";
                        tz.dybid = yqsf.sjid;
                        tz.yyfl = "孕情筛查随访预约";
                        tz.daid = yqid;
                        tz.yyrq = request["yyrq"] == null ? tz.yyrq : JString.GMTToLocal(request["yyrq"]);
                        tz.yyrq_sj = "AM";//上班时间早上
                        tz.yyrq_xqi = 0;
                        tz.yyrq_jgts = 0;
                        tz.yyrq_sd = "孕";
                        tz.yyrq_sd_unit = "周";
                        tz.xxtx = false;
                        tz.yylr = grxx1.xm + "您好!" + yymc + "将定期安排人员进行随访，下次随访日期为" + tz.yyrq.ToString("yyyy-MM-dd") + ",有任何情况请及时反馈给我们";
                        tz.dwid = dwid;
                        tz.zt = 0;
                        tz.last_modified = DateTime.Now;


                        //上传图片数据
                        if (!string.IsNullOrEmpty(request["fileList"]))
                        {
                            // The list is parsed twice. Each entry must have "thumbUrl" or "url",
                            // according to which key the czyxm branch reads.
                            if (JArray.Parse(request["fileList"]).Count > 0)
                            {
                                isupdate = true;
                                JArray jsonlist = JArray.Parse(request["fileList"]);
                                foreach (JToken tok in jsonlist)
                                {
                                    sj_photo_sfdj photo = new sj_photo_sfdj();
                                    // When the sj_ylfn_jbzl record exists, each uploaded image is
                                    // stored twice: once under the ylfn follow-up in folder
                                    // "Ylfnsf" and once under the screening follow-up in folder
                                    // "YqscSf". For example, two images produce four photo rows.
                                    if (ylfnjbzl != null)
                                    {
                                        photo.sjid = JDBGeneral.JImportData.GetTableid(yhid);
                                        photo.dyb = "sj_ylfn_sfb";
                                        photo.dybid = ylfnsf.sjid;
                                        photo.yhid = yhid;
                                        string purl = string.Empty;
                                        // An empty czyxm selects thumbUrl, and a non-empty one
                                        // selects url. The same rule is repeated for the second
                                        // photo row below.
                                        if (string.IsNullOrEmpty(request["czyxm"]))
                                        {
                                            purl = tok["thumbUrl"].ToString();
                                        }
                                        else
                                        {
                                            purl = tok["url"].ToString();
                                        }

                                        // Base64toHttpUrl turns the incoming image into a stored
                                        // URL, keyed by the new photo sjid and the folder tag.
                                        photo.url = JString.Base64toHttpUrl(request, purl, photo.sjid, "Ylfnsf");
                                        photo.cjrq = DateTime.Now;
                                        photo.cjr = xm;
                                        photo.cjrid = ryid;
                                        photo.dwid = dwid;
                                        photo.zt = 0;
                                        photo.last_modified = DateTime.Now;
                                        listExsql.Add(dbll.bSjphotosfdj.AddSql(photo));
                                    }

                                    photo = new sj_photo_sfdj();
                                    photo.sjid = JDBGeneral.JImportData.GetTableid(yhid);
                                    photo.dyb = "sj_yqgl_sfb";
                                    photo.dybid = yqsf.sjid;
                                    photo.yhid = yhid;
                                    string purl1 = string.Empty;
                                    if (string.IsNullOrEmpty(request["czyxm"]))
                                    {
                                        purl1 = tok["thumbUrl"].ToString();
                                    }
                                    else
                                    {
                                        purl1 = tok["url"].ToString();
                                    }

                                    photo.url = JString.Base64toHttpUrl(request, purl1, photo.sjid, "YqscSf");
                                    photo.cjrq = DateTime.Now;
                                    photo.cjr = xm;
                                    photo.cjrid = ryid;
                                    photo.dwid = dwid;
                                    photo.zt = 0;
                                    photo.last_modified = DateTime.Now;
                                    listExsql.Add(dbll.bSjphotosfdj.AddSql(photo));
                                }

                            }
                        }

                        // The follow-up inserts are queued after the photo and notice statements.
                        // The whole list still commits as one transaction, so the order within it
                        // has no effect on what is kept.
                        if (ylfnjbzl != null)
                        {
                            listExsql.Add(dbll.bSjylfnsfb.AddSql(ylfnsf));
                        }

                        if (yqsf != null)
                        {
                            listExsql.Add(dbll.bSjyqglsfb.AddSql(yqsf));
                            listExsql.Add(dbll.bSjfybjyytz.AddSql(tz));
                        }


                        // Success is reported only if the whole transaction completes. Any failure
                        // skips the two assignments below and leaves the catch message.
                        DbHelper.ExecuteSqlTran(listExsql);
                        strMsg = "新增成功";
                        strCode = JGeneral.StatusCode._200;
                    }
                }

            }
            catch (Exception ce)
            {
                strMsg = JString.ReplaceAll(ce.Message);
            }

            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 编辑孕期筛查随访记录
        /// </summary>
        public string UpdateYqscSfjl()
        {
            ArrayList listExsql = new ArrayList();
            ArrayList listRz = new ArrayList();
            string czfs = JString.boolToCzfs(false);
            bool isupdate = false;
            try
            {
                // Editing needs the "edit" right on sj_yqgl_jbzl.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "edit", ref strCode, ref strMsg))
                {
                    bool result = VerificationYqsc();
                    if (result)
                    {
                        string yhid = Operator.yhid;
                        string dwid = Operator.dwid;
                        string ryid = Operator.ryid;
                        string xm = Operator.xm;


                        //随访单位
                        dm_xtgl_dwdm modelyy = dbll.bDmxtgldwdm.GetModel(yhid, dwid);
                        string yymc = modelyy.mc;

                        // The follow-up to edit is found by sjid, and its notice by yyid. Either
                        // may be null if its id does not match.
                        sj_yqgl_sfb yqsf = dbll.bSjyqglsfb.GetModel(yhid, request["sjid"]);
                        sj_fybj_yytz tz = dbll.bSjfybjyytz.GetModel(yhid, request["yyid"]);
                        // If no follow-up matches sjid, the field updates are skipped. Only
                        // photos, if any, are considered after that.
                        if (yqsf != null)
                        {
                            //孕期筛查
                            sj_yqgl_jbzl yqgl = dbll.bSjyqgljbzl.GetModel(yhid, yqsf.dybid);
                            sj_fybj_grxx grxx1 = dbll.bSjfybjgrxx.GetModel(yhid, yqgl.grid);
                            yqsf.yqgl = request["yqgl"];
                            // As in AddYqscSfjl, validation guarantees sfrq is present, so the
                            // stored date is always replaced.
                            yqsf.sfrq = request["sfrq"] == null ? yqsf.sfrq : JString.GMTToLocal(request["sfrq"]);
                            string type = string.Empty;
                            int time = 0;
                            string dw = string.Empty;
                            JString.GetYzNlYl("yz", yqgl.mcyj, DateTime.Now, ref type, ref time, ref dw);
                            yqsf.yz = type;
                            if (!string.IsNullOrEmpty(yqsf.yz))
                            {
                                yqsf.yz2 = Convert.ToByte(yqsf.yz.Split('+')[0]);
                            }

                            yqsf.sffs = request["sffs"];
                            yqsf.sfsm = request["sfsm"];
                            yqsf.sfyyid = dwid;
                            yqsf.sfyy = yymc;
                            yqsf.sfysid = request["sfysid"];
                            dm_xtgl_dw_rydm ryyymodel = dbll.bDmxtgldwrydm.GetModel(yhid, yqsf.sfysid);
                            yqsf.sfys = ryyymodel.xm;
                            yqsf.dwid = dwid;
                            yqsf.last_modified = DateTime.Now;
                            // The notice is read again here. Only its date, message text, unit and
                            // timestamp are changed, and its other fields keep their stored
                            // values.
                            tz = dbll.bSjfybjyytz.GetModel(yhid, request["yyid"]);
                            if (tz != null)
                            {
                                tz.yyrq = request["yyrq"] == null ? tz.yyrq : JString.GMTToLocal(request["yyrq"]);
                                tz.yylr = grxx1.xm + "您好!" + yymc + "将定期安排人员进行随访，下次随访日期为" + tz.yyrq.ToString("yyyy-MM-dd") + ",有任何情况请及时反馈给我们";
                                tz.dwid = dwid;
                                tz.last_modified = DateTime.Now;
                                listExsql.Add(dbll.bSjfybjyytz.UpdateSql(tz));
                                // Setting isupdate routes the save below through the transaction,
                                // so the notice and follow-up change together.
                                isupdate = true;
                            }
                        }


                        //上传图片数据
                        if (!string.IsNullOrEmpty(request["fileList"]))
                        {
                            // New photos are only added. This code does not touch photos that
                            // already exist for the follow-up.
                            if (JArray.Parse(request["fileList"]).Count > 0)
                            {
                                isupdate = true;
                                JArray jsonlist = JArray.Parse(request["fileList"]);
                                foreach (JToken tok in jsonlist)
                                {
                                    sj_photo_sfdj photo = new sj_photo_sfdj();
                                    photo.sjid = JDBGeneral.JImportData.GetTableid(yhid);
                                    photo.dyb = "sj_yqgl_sfb";
                                    // Photos attach to the edited follow-up's sjid, which is read
                                    // from yqsf.
                                    photo.dybid = yqsf.sjid;
                                    photo.yhid = yhid;
                                    string purl = string.Empty;
                                    if (string.IsNullOrEmpty(request["czyxm"]))
                                    {
                                        purl = tok["thumbUrl"].ToString();
                                    }
                                    else
                                    {
                                        purl = tok["url"].ToString();
                                    }

                                    photo.url = JString.Base64toHttpUrl(request, purl, photo.sjid, "Ylfnsf");
                                    photo.cjrq = DateTime.Now;
                                    photo.cjr = xm;
                                    photo.cjrid = ryid;
                                    photo.dwid = dwid;
                                    photo.zt = 0;
                                    photo.last_modified = DateTime.Now;
                                    listExsql.Add(dbll.bSjphotosfdj.AddSql(photo));
                                }

                            }
                        }

                        // With photos or a notice, everything queued in listExsql, including the
                        // follow-up update, runs as one transaction. Without them, only the
                        // follow-up record is saved directly.
                        if (isupdate)
                        {
                            if (yqsf != null)
                            {
                                listExsql.Add(dbll.bSjyqglsfb.UpdateSql(yqsf));
                            }

                            DbHelper.ExecuteSqlTran(listExsql);
                        }
                        else
                        {
                            dbll.bSjyqglsfb.Update(yqsf);
                        }

                        // This message is the same one AddYqscSfjl returns on success.
                        strMsg = "新增成功";
                        strCode = JGeneral.StatusCode._200;
                    }
                }

            }
            catch (Exception ce)
            {
                strMsg = JString.ReplaceAll(ce.Message);
            }

            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 删除随访记录
        /// </summary>
        public string DeleteYqscSfjl()
        {
            try
            {
                // Deleting a follow-up needs the "delete" right on sj_yqgl_jbzl.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "delete", ref strCode, ref strMsg))
                {
                    string yhid = Operator.yhid;
                    if (string.IsNullOrEmpty(yhid))
                    {
                        yhid = Operator.yhid;
                    }

                    db.sj_yqgl_sfb sfmodel = dbll.bSjyqglsfb.GetModel(yhid, request["sjid"]);
                    // Soft delete: zt becomes 1 and the row is kept. Unlike DeleteYqsc, no log
                    // entry is written here.
                    sfmodel.zt = 1;
                    sfmodel.last_modified = System.DateTime.Now;
                    dbll.bSjyqglsfb.Update(sfmodel);
                    strMsg = "删除成功";
                    strCode = StatusCode._200;
                }
            }
            catch (Exception ce)
            {
                strMsg = JString.ReplaceAll(ce.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 验证是否通过
        /// </summary>
        private bool VerificationYqsc()
        {
            // Checks run in a fixed order, and the first missing field stops the check. Only one
            // message reaches the caller at a time, and strCode is left unchanged.
            bool result = false;
            if (string.IsNullOrEmpty(request["sffs"]))
            {
                strMsg = "随访方式不能为空";
                return result;
            }

            if (string.IsNullOrEmpty(request["sfysid"]))
            {
                strMsg = "随访人员不能为空";
                return result;
            }

            if (string.IsNullOrEmpty(request["sfsm"]))
            {
                strMsg = "随访说明不能为空";
                return result;
            }

            if (string.IsNullOrEmpty(request["yqgl"]))
            {
                strMsg = "异常情况不能为空";
                return result;
            }

            // Because sfrq and yyrq must be non-empty here, the callers' null checks on these
            // fields never fall back to the model defaults.
            if (string.IsNullOrEmpty(request["sfrq"]))
            {
                strMsg = "随访日期不能为空";
                return result;
            }

            if (string.IsNullOrEmpty(request["yyrq"]))
            {
                strMsg = "预约日期不能为空";
                return result;
            }

            result = true;
            return result;

        }
        /// <summary>
        /// 验证孕期筛查登记必填项
        /// </summary>
        public bool VerificationYqscRequireField()
        {
            // Uses the same first-failure pattern as VerificationYqsc, covering the fields of a
            // screening registration.
            bool result = false;
            if (string.IsNullOrEmpty(request["xm"]))
            {
                strMsg = "姓名不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["lxdh"]))
            {
                strMsg = "联系电话不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["sfz_hm"]))
            {
                strMsg = "身份证号码不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["gj"]))
            {
                strMsg = "国籍不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["mz"]))
            {
                strMsg = "民族不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["whcd"]))
            {
                strMsg = "文化程度不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["hkdz_arrdqid"]))
            {
                strMsg = "户口地址不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["jtzz_arrdqid"]))
            {
                strMsg = "现住址不能为空";
                return result;
            }
            // mcyj and ycq are rejected when empty and also when they equal one fixed timestamp
            // string, which the check treats the same as a missing value.
            if (string.IsNullOrEmpty(request["mcyj"]) || request["mcyj"] == "1840-06-28 00:00:00")
            {
                strMsg = "末次月经不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["ycq"]) || request["ycq"] == "1840-06-28 00:00:00")
            {
                strMsg = "预产期不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["djfs"]))
            {
                strMsg = "登记方式不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["gwyq"]))
            {
                strMsg = "高危孕情不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["hyjh"]))
            {
                strMsg = "怀孕计划不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["lxdh"]))
            {
                strMsg = "联系电话不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["yc"]))
            {
                strMsg = "孕次不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["cc"]))
            {
                strMsg = "产次不能为空";
                return result;
            }
            if (string.IsNullOrEmpty(request["yxjdyyid"]))
            {
                strMsg = "意向建档医院不能为空";
                return result;
            }

            result = true;
            return result;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal. For
        /// example, a'b becomes a''b, and null is returned as null. LIKE wildcards such as % and _
        /// are left unchanged.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
