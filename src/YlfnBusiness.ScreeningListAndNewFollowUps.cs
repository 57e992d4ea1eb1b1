/*
 * Lists screening records, returns one record's follow-up history, adds a single follow-up and
 * adds follow-ups in batch. Every public method reads form values from `request` and turns them
 * into SQL text or model fields. Each one reports through the shared `strCode`, `strMsg` and
 * `json` members, which `JString.CallBackCode` wraps into the response. `AddYlfnSfjl` first calls
 * `Verification`. It then builds a follow-up row, an appointment row and, when asked, photo rows,
 * an `sj_yqgl_jbzl` row and a goods distribution. The `sj_yqgl_jbzl` row is filled by
 * `YqglJbzlWriteModel` and numbered from `GetYqglLastYqbh`. Data statements run in one
 * transaction, and log statements run afterwards on a background `Task` that nobody waits for.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using JGeneral;
using JDBGeneral;
using dbll;
using db;
using System.Threading.Tasks;
using dbsql;
using System.Xml.Serialization;
using AppOpenIFS;

namespace AppYlfn
{
    public partial class YlfnBusiness
    {

        /// <summary>
        /// 获取预孕妇女列表
        /// </summary>
        /// <returns></returns>
        public string GetYqscList()
        {
            // Any exception raised below, such as a bad number in gwyq or jd or a null unit model,
            // lands in the catch. The catch only sets strMsg, so strCode keeps whatever value it
            // held before the call.
            try
            {
                // yhid scopes the area lookups made for the dz filter.
                string yhid = Operator.yhid;
                // strSql collects " and ..." fragments. Every query below appends it after a WHERE
                // clause that already ends in a condition, so each fragment must begin with "
                // and". An empty strSql adds no filter.
                string strSql = string.Empty;
                if (!string.IsNullOrEmpty(request["xm"]))
                {

                    // Prefix match: a value A becomes like 'A%', so it matches names that start
                    // with A rather than names that contain it.
                    strSql += " and  xm  like '" + EscapeSqlLiteral(request["xm"]) + "%'";

                }
                if (!string.IsNullOrEmpty(request["sfz_hm"]))
                {

                    strSql += " and  sfz_hm='" + EscapeSqlLiteral(request["sfz_hm"]) + "'";

                }
                // Both bounds are needed; if either is missing, no age filter is added.
                // DATEDIFF(year, ...) counts calendar-year boundaries crossed, so a birth late in
                // one year counts a full year as soon as the next year begins.
                if (!string.IsNullOrEmpty(request["start"]) && !string.IsNullOrEmpty(request["end"]))
                {
                    strSql += " and  (DATEDIFF(year,csrq,GETDATE()) >='" + EscapeSqlLiteral(request["start"]) + "' and  DATEDIFF(year,csrq,GETDATE()) <='" + EscapeSqlLiteral(request["end"]) + "')";

                }
                // dztype chooses the address columns. "hkd" filters on the hkdz_ columns and "xzz"
                // on the jtzz_ columns. Any other value, or none, adds no address filter.
                if (request["dztype"] == "hkd")
                {
                    string dzmc = request["dz"];
                    if (!string.IsNullOrEmpty(dzmc))
                    {
                        // The area name in dz is turned into an id and then into an area model.
                        // When no model is found, no condition is added, so an unknown name widens
                        // the result instead of emptying it.
                        string dqid = bDmxtglxzdq.GetDqid(dzmc);
                        dm_xtgl_xzdq model = bDmxtglxzdq.GetModel(yhid, dqid);
                        if (model != null)
                        {
                            // The area's dqfhmc becomes a prefix, so every row whose value starts
                            // with it matches, including rows in areas nested under it.
                            strSql += " and  hkdz_dqfhmc like '" + model.dqfhmc + "%'";
                        }

                    }
                    else
                    {
                        // When dz is empty, the filter falls back to a prefix that
                        // JString.GetDqid_xq derives from the operator's czyjb and dqid.
                        string dqid = JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                        strSql += " and  hkdz_dqid like '" + dqid + "%'";

                    }

                }
                // Same two-way choice as the hkd branch, applied to the jtzz_ columns.
                if (request["dztype"] == "xzz")
                {
                    string dzmc = request["dz"];
                    if (!string.IsNullOrEmpty(dzmc))
                    {
                        string dqid = bDmxtglxzdq.GetDqid(dzmc);
                        dm_xtgl_xzdq model = bDmxtglxzdq.GetModel(yhid, dqid);
                        if (model != null)
                        {
                            strSql += " and  jtzz_dqfhmc like'" + model.dqfhmc + "%'";
                        }
                    }
                    else
                    {
                        string dqid = JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                        strSql += " and  jtzz_dqid like'" + dqid + "%'";

                    }


                }
                if (!string.IsNullOrEmpty(request["jddwmc"]))
                {
                    // The jddwmc request value is used as the key for the unit lookup. The unit's
                    // mc is then compared exactly with djjgmc.
                    dm_xtgl_dwdm model = bDmxtgldwdm.GetModel(Operator.yhid, request["jddwmc"]);

                    strSql += " and   djjgmc='" + model.mc + "'";

                }
                if (!string.IsNullOrEmpty(request["djr"]))
                {
                    strSql += " and djr='" + EscapeSqlLiteral(request["djr"]) + "'";
                }
                // Dates are compared as text in style 120, the first 10 characters yyyy-mm-dd.
                // Both request dates must be in that same zero-padded form for text order to equal
                // date order.
                if (!string.IsNullOrEmpty(request["startDate"]) && !string.IsNullOrEmpty(request["endDate"]))
                {
                    strSql += " and (convert(varchar(10),djrq,120) >='" + EscapeSqlLiteral(request["startDate"]) + "' and  convert(varchar(10),djrq,120) <='" + EscapeSqlLiteral(request["endDate"]) + "')";
                }
                // Convert.ToInt32 parses the value and appends it unquoted. Text that is not a
                // number throws a FormatException, which the catch turns into the message.
                if (!string.IsNullOrEmpty(request["gwyq"]))
                {
                    strSql += " and gwyq=" + Convert.ToInt32(request["gwyq"]);
                }
                if (!string.IsNullOrEmpty(request["jd"]))
                {
                    strSql += " and jd=" + Convert.ToInt32(request["jd"]);
                }
                if (!string.IsNullOrEmpty(request["djfs"]))
                {
                    strSql += " and djfs='" + EscapeSqlLiteral(request["djfs"]) + "'";
                }
                // yc and cc bounds are sent as quoted literals, and both ends are required, as
                // with the age range.
                if (!string.IsNullOrEmpty(request["ycstart"]) && !string.IsNullOrEmpty(request["ycend"]))
                {
                    strSql += " and (yc >='" + EscapeSqlLiteral(request["ycstart"]) + "' and  yc <='" + EscapeSqlLiteral(request["ycend"]) + "')";
                }
                if (!string.IsNullOrEmpty(request["ccstart"]) && !string.IsNullOrEmpty(request["ccend"]))
                {
                    strSql += " and  (cc>='" + EscapeSqlLiteral(request["ccstart"]) + "' and  cc <='" + EscapeSqlLiteral(request["ccend"]) + "')";
                }
                // ycq range works like the djrq range above: yyyy-mm-dd text on both sides.
                if (!string.IsNullOrEmpty(request["ycqstartDate"]) && !string.IsNullOrEmpty(request["ycqendDate"]))
                {
                    strSql += " and (convert(varchar(10),ycq,120) >='" + EscapeSqlLiteral(request["ycqstartDate"]) + "' and  convert(varchar(10),ycq,120) <='" + EscapeSqlLiteral(request["ycqendDate"]) + "')";
                }
                // glzzSql reaches only the zgdata query. Conditions on gl_zz placed in strSql
                // reach every query.
                string glzzSql = string.Empty;
                // When zt is absent, the first query gets gl_zz=0 and all five lists are built.
                // "zg" or "zz" puts the gl_zz condition into strSql and only zgdata is built. Any
                // other zt value adds no gl_zz condition and still builds only zgdata.
                if (request["zt"] != null)
                {
                    if (request["zt"] == "zg")
                    {
                        strSql += " and gl_zz=0";
                    }
                    else if (request["zt"] == "zz")
                    {
                        strSql += " and gl_zz=1";
                    }
                }
                else
                {
                    glzzSql += " and gl_zz=0";
                }
                JObject res = new JObject();
                // zgdata keeps rows where now is no later than 30 days after ycq. ROW_NUMBER
                // numbers xh from 1 in the same djrq-descending order as the final ORDER BY, so xh
                // matches the row position.
                string zgSql = "select  ROW_NUMBER()over(order by djrq desc) as xh,* from  " + DbHelper._FN + ".dbo.vw_yqgl_jbzl_cx where 1=1 and    GETDATE()<=DATEADD(DAY,+30,ycq) " + glzzSql + strSql + " order by djrq desc";
                DataTable zgdt = DbHelper.Query(zgSql).Tables[0];
                zgdt.Dispose();
                // The table is serialized to JSON text and parsed back into a JArray so it can sit
                // as a nested value under its key in res.
                JArray zgArray = JArray.Parse(JsonHelper.SerializeObject(zgdt));
                res.Add("zgdata", zgArray);

                // The four extra lists are built only when zt is absent, and each uses the same
                // strSql filters.
                if (request["zt"] == null)
                {
                    // Follow-ups and their appointments are left-joined. A record is kept when it
                    // has no follow-up at all, or for the follow-up whose sfrq equals the maximum
                    // in the subquery. That subquery also needs the joined appointment date to be
                    // before now. gl_zz=0 is fixed here whatever zt holds.
                    string dsfSql = "select  ROW_NUMBER()over(order by djrq desc) as xh,* from  " + DbHelper._FN + ".dbo.vw_yqgl_jbzl_cx  left join " + DbHelper._FN + ".dbo.sj_yqgl_sfb sfb on yqid = sfb.dybid  left join  " + DbHelper._FN + ".dbo.sj_fybj_yytz yytz on sfb.sjid=yytz.dybid where (sfb.dybid is null or   sfb.sfrq=(select max(sfrq) from  " + DbHelper._FN + ".dbo.sj_yqgl_sfb where dybid=yqid and yytz.yyrq<getdate()))  and gl_zz=0  " + strSql + " order by djrq desc";
                    DataTable dsfdt = DbHelper.Query(dsfSql).Tables[0];
                    dsfdt.Dispose();
                    JArray dsfArray = JArray.Parse(JsonHelper.SerializeObject(dsfdt));
                    res.Add("dsfdata", dsfArray);

                    // Weeks come from integer division of the day difference by 7, so >13 needs at
                    // least 98 days. With 97 days, 97/7 = 13, which fails; with 98 days, 98/7 =
                    // 14, which passes. Rows also need jd=0 and gl_zz=0.
                    string djdSql = "select  ROW_NUMBER()over(order by djrq desc) as xh,* from  " + DbHelper._FN + ".dbo.vw_yqgl_jbzl_cx where 1=1  and (DATEDIFF(dd,mcyj, getdate())/7)>13 and jd=0 and gl_zz=0   " + strSql + " order by djrq desc";
                    DataTable djddt = DbHelper.Query(djdSql).Tables[0];
                    djddt.Dispose();
                    JArray djdArray = JArray.Parse(JsonHelper.SerializeObject(djddt));
                    res.Add("djddata", djdArray);

                    // ycyqdata is the opposite date test to zgdata: now is at or past 30 days
                    // after ycq.
                    string ycyqSql = "select  ROW_NUMBER()over(order by djrq desc) as xh,* from  " + DbHelper._FN + ".dbo.vw_yqgl_jbzl_cx where 1=1 and  gl_zz=0 and GETDATE()>=DATEADD(DAY,+30,ycq)  " + strSql + " order by djrq desc";
                    DataTable ycyqdt = DbHelper.Query(ycyqSql).Tables[0];
                    ycyqdt.Dispose();
                    JArray ycyqArray = JArray.Parse(JsonHelper.SerializeObject(ycyqdt));
                    res.Add("ycyqdata", ycyqArray);

                    // zzgldata takes every gl_zz=1 row with no date condition.
                    string zzglSql = "select  ROW_NUMBER()over(order by djrq desc) as xh,* from  " + DbHelper._FN + ".dbo.vw_yqgl_jbzl_cx where 1=1 and gl_zz=1 " + strSql + " order by djrq desc";
                    DataTable zzgldt = DbHelper.Query(zzglSql).Tables[0];
                    zzgldt.Dispose();
                    JArray zzglArray = JArray.Parse(JsonHelper.SerializeObject(zzgldt));
                    res.Add("zzgldata", zzglArray);
                }
                // The whole res object is appended to the shared json buffer. The return statement
                // trims any trailing commas before wrapping it under "data".
                json.Append(JsonHelper.SerializeObject(res));
                strCode = StatusCode._200;
                strMsg = "获取成功";


            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);  //返回消息
            }

            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 通过预妊产妇ID获取该产妇的随访记录
        /// </summary>
        /// <returns></returns>
        public string GetYqscSfjlByYqid()
        {
            try
            {
                // AppCheckOperator checks the browse right on sj_yqgl_jbzl. When it returns false
                // it fills strCode and strMsg through the refs, nothing is queried, and that
                // result is returned as is.
                if (bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "browse", ref strCode, ref strMsg))
                {
                    // yqid selects the follow-ups whose dybid points to that record.
                    string whereSql = " and sfb.dybid='" + EscapeSqlLiteral(request["yqid"]) + "'";
                    string yhid = Operator.yhid;
                    if (string.IsNullOrEmpty(yhid))
                    {
                        yhid = Operator.yhid;
                    }
                    string dwid = request["dwid"];
                    if (string.IsNullOrEmpty(dwid))
                    {
                        dwid = Operator.dwid;
                    }
                    // Inner joins return only follow-ups that have an appointment row, and every
                    // joined row must have zt=0. Rows are limited to the operator's yhid. imgs
                    // counts photo rows in the _PH database whose dybid is the follow-up's sjid,
                    // and rows come newest sfrq first.
                    string sql = "select grxx.grid,grxx.xm,grxx.sfz_lx,grxx.sfz_hm,grxx.csrq as csrq,sfb.*,yytz.*,jbzl.yqid,jbzl.lxdh,(select count(*) from  " + DbHelper._PH + ".dbo.sj_photo_sfdj  where dybid=sfb.sjid) as imgs from " + DbHelper._FN + ".dbo.sj_fybj_grxx grxx  inner join " + DbHelper._FN + ".dbo.sj_yqgl_jbzl jbzl on grxx.grid=jbzl.grid inner join  " + DbHelper._FN + ".dbo.sj_yqgl_sfb sfb on jbzl.yqid = sfb.dybid  inner join " + DbHelper._FN + ".dbo.sj_fybj_yytz yytz on sfb.sjid=yytz.dybid  and jbzl.zt=0 and grxx.zt=0  and  sfb.zt=0  and yytz.zt=0 and sfb.yhid='" + yhid + "'" + whereSql + " order by sfb.sfrq desc";
                    DataTable dt = DbHelper.Query(sql).Tables[0];
                    dt.Dispose();
                    // The table becomes a JSON array, and that array is written straight into json
                    // as the data value.
                    JArray res = JArray.Parse(JsonHelper.SerializeObject(dt));
                    json.Append(JsonHelper.SerializeObject(res));
                    strMsg = "查询成功";
                    strCode = StatusCode._200;
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);  //返回消息
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }


        /// <summary>
        /// 新增预孕妇女随访
        /// </summary>
        /// <returns></returns>
        public string AddYlfnSfjl()
        {
            
            // sqlList holds the data statements, which run together in one transaction. listRz
            // holds the log statements, which run later on a background task.
            ArrayList sqlList = new ArrayList();
            ArrayList listRz = new ArrayList();
            // result turns true once anything beyond a plain follow-up is asked for: photos, yqdj
            // or wzff. It chooses between the single-transaction path and the separate Add path at
            // the end.
            bool result = false;

            // _czfs comes from JString.boolToCzfs(true) and is passed to every log writer in this
            // method.
            string _czfs = JString.boolToCzfs(true);
            try
            {
                // The add right on sj_ylfn_jbzl is required. When the check fails, strCode and
                // strMsg come from the check.
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "add", ref strCode, ref strMsg))
                {
                    //先验证
                    bool flag = Verification();
                    // When a required field is missing, Verification has already set strMsg and
                    // nothing is written. strCode is left as it was.
                    if (flag)
                    {
                        sj_ylfn_sfb sfb = new sj_ylfn_sfb();
                        sj_yqgl_jbzl jbzl = new sj_yqgl_jbzl();
                        sj_fybj_yytz yytz = new sj_fybj_yytz();

                        string yhid = Operator.yhid;
                        string dwid = Operator.dwid;
                        string ryid = Operator.ryid;
                        string rymc = Operator.xm;
                        string daid = string.Empty;
                        // The operator's unit name becomes sfyy, appears in the appointment
                        // message, and becomes djjgmc on any new sj_yqgl_jbzl row.
                        dm_xtgl_dwdm model = bDmxtgldwdm.GetModel(yhid, dwid);
                        string dwmc = model.mc;
                        // The base record is looked up by the request daid. daid stays empty when
                        // no record is found, and that empty value is copied into yytz.daid.
                        sj_ylfn_jbzl ylfnjbzlModel = bSjylfnjbzl.GetModel(yhid, request["daid"]);
                        if (ylfnjbzlModel != null)
                        {
                            daid = ylfnjbzlModel.daid;
                        }
                        sfb.yhid = yhid;
                        // Each JImportData.GetTableid call yields a new id. sfb.sjid is the key
                        // that the appointment, photos and goods distribution point to.
                        sfb.sjid = JImportData.GetTableid(sfb.yhid);
                        sfb.dyb = "sj_ylfn_jbzl";
                        sfb.dybid = request["daid"];
                        // When sfrq is absent the model's default stays. Otherwise the GMT text is
                        // turned into local time. Verification has already made sure both sfrq and
                        // yyrq are present.
                        sfb.sfrq = request["sfrq"] == null ? sfb.sfrq : JString.GMTToLocal(request["sfrq"]);
                        sfb.yyrq = request["yyrq"] == null ? sfb.yyrq : JString.GMTToLocal(request["yyrq"]);
                        sfb.sffs = request["sffs"];
                        sfb.sfsm = request["sfsm"];
                        sfb.sfyyid = dwid;
                        sfb.sfyy = dwmc;
                        sfb.sfysid = request["sfysid"];
                        // sfys takes the staff name found for sfysid in the unit staff table.
                        dm_xtgl_dw_rydm sfysModel = bDmxtgldwrydm.GetModel(yhid, sfb.sfysid);
                        sfb.sfys = sfysModel.xm;
                        // yqdj decides whether the sj_yqgl_jbzl block below runs. Verification has
                        // already parsed the same value.
                        sfb.yqdj = request["yqdj"] == null ? sfb.yqdj : Convert.ToBoolean(request["yqdj"]);
                        sfb.dwid = dwid;
                        sfb.zt = 0;
                        sfb.last_modified = System.DateTime.Now;


                        yytz.yhid = yhid;
                        // The appointment gets its own id and is tied to the follow-up through dyb
                        // and dybid.
                        yytz.yyid = JImportData.GetTableid(yhid);
                        yytz.dyb = "sj_ylfn_sfb";
                        yytz.dybid = sfb.sjid;
                        yytz.yyfl = "育龄妇女随访预约";
                        yytz.daid = daid;
                        yytz.yyrq = request["yyrq"] == null ? yytz.yyrq : JString.GMTToLocal(request["yyrq"]);
                        // Fixed defaults for the appointment; only yyrq comes from the request.
                        yytz.yyrq_sj = "AM";
                        yytz.yyrq_xqi = 0;
                        yytz.yyrq_jgts = 0;
                        yytz.yyrq_sd = "孕";
                        yytz.yyrq_sd_unit = "周";
                        yytz.xxtx = false;
                        sj_fybj_grxx grxx = bSjfybjgrxx.GetModel(yhid, ylfnjbzlModel.grid);
                        // The message text joins the person's name, the unit name and yyrq
                        // formatted as yyyy-MM-dd.
                        yytz.yylr = grxx.xm + "您好!" + dwmc + "将定期安排人员进行随访，下次随访日期为" + yytz.yyrq.ToString("yyyy-MM-dd") + ",有任何情况请及时反馈给我们";
                        yytz.dwid = dwid;  
                        yytz.zt = 0;
                        yytz.last_modified = System.DateTime.Now;

                        // An empty array skips photo handling. Text that is not valid JSON throws,
                        // and nothing is written.
                        if (!string.IsNullOrEmpty(request["fileList"]) && JArray.Parse(request["fileList"]).Count > 0)
                        {
                            result = true;
                            JArray imgarr = JArray.Parse(request["fileList"]);
                            foreach (JToken item in imgarr)
                            {
                                sj_photo_sfdj photoModel = new sj_photo_sfdj();
                                photoModel.sjid = JImportData.GetTableid(sfb.yhid);
                                photoModel.dyb = "sj_ylfn_sfb";
                                photoModel.dybid = sfb.sjid;
                                photoModel.yhid = yhid;
                                string url = string.Empty;
                                // Without czyxm each item's thumbUrl is used, otherwise its url.
                                // The chosen value, the photo's new id and "Ylfnsf" go to
                                // JString.Base64toHttpUrl to produce the stored url.
                                if (string.IsNullOrEmpty(request["czyxm"]))
                                {
                                    url = item["thumbUrl"].ToString();
                                }
                                else
                                {
                                    url = item["url"].ToString();
                                }
                                photoModel.url = JString.Base64toHttpUrl(request, url,
                              photoModel.sjid, "Ylfnsf");
                                photoModel.cjrq = DateTime.Now;
                                photoModel.cjr = rymc;
                                photoModel.cjrid = ryid;
                                photoModel.dwid = dwid;
                                photoModel.zt = 0;
                                photoModel.last_modified = System.DateTime.Now;
                                // Only the insert SQL is collected here; photos are written in the
                                // same transaction as the follow-up.
                                sqlList.Add(bSjphotosfdj.AddSql(photoModel));
                            }
                        }

                        if (sfb.yqdj)
                        {
                            result = true;
                            
                            // stateinfo changes on the base record in memory. The change is saved
                            // through the UpdateSql added to the transaction further down.
                            ylfnjbzlModel.stateinfo = "发现孕情";

                            // Any sj_ycf_jbzl row with the request's sfz_hm sends the code into
                            // the fixed-values branch below.
                            List<sj_ycf_jbzl> ycfModelList = bSjycfjbzl.GetModelFilter(Operator.yhid, "and sfz_hm='" + EscapeSqlLiteral(request["sfz_hm"]) + "'");
                            
                            jbzl.yhid=Operator.yhid;
                            jbzl.yqid = JImportData.GetTableid(Operator.yhid);
                            jbzl.grid = ylfnjbzlModel.grid;
                            // GetYqglLastYqbh returns the yqbh with the highest six characters
                            // from position 11, so yqbh.Substring(10, 6) reads that same part. The
                            // new yqbh is the first six characters of the operator's dwid, plus
                            // the four-digit current year, plus the incremented six-digit
                            // sequence. For example, a last sequence of "000041" gives "000042".
                            // An empty result starts at "000001". The lookup covers all rows, so
                            // the sequence carries on across units and years.
                            string yqbh = GetYqglLastYqbh();
                            string lsh = "1";
                            if (string.IsNullOrEmpty(yqbh))
                            {
                                lsh = lsh.PadLeft(6, '0');
                            }
                            else
                            {
                                lsh = (Convert.ToInt32(yqbh.Substring(10, 6)) + 1).ToString().PadLeft(6, '0');
                            }
                            jbzl.yqbh = (Operator.dwid.Substring(0, 6) + DateTime.Now.Year.ToString() + lsh);
                            // With a match, hyjh, djfs and jhw_bl are fixed, and yxjdyy is copied
                            // from the jdyy request value. Without a match they come from the
                            // request, and yxjdyy is the name of the unit found for yxjdyyid, left
                            // at its default when no unit is found.
                            if (ycfModelList.Count > 0)
                            {
                                jbzl.hyjh = "计划内";
                                jbzl.djfs = "采集";
                                jbzl.jhw_bl = false;
                                jbzl.yxjdyyid = request["yxjdyyid"] == null ? jbzl.yxjdyyid : request["yxjdyyid"];
                                jbzl.yxjdyy = request["jdyy"] == null ? jbzl.yxjdyy : request["jdyy"];
                            }
                            else
                            {
                                jbzl.hyjh = request["hyjh"] == null ? jbzl.hyjh : request["hyjh"];
                                jbzl.djfs = request["djfs"] == null ? jbzl.djfs : request["djfs"];

                                jbzl.jhw_bl = request["jhw_bl"] == null ? jbzl.jhw_bl : Convert.ToBoolean(request["jhw_bl"]);
                                jbzl.yxjdyyid = request["yxjdyyid"] == null ? jbzl.yxjdyyid : request["yxjdyyid"];
                                dm_xtgl_dwdm dwdmModel = bDmxtgldwdm.GetModel(yhid, jbzl.yxjdyyid);
                                jbzl.yxjdyy = dwdmModel == null ? jbzl.yxjdyy : dwdmModel.mc;
                            }

                            jbzl.djjgid = dwid;
                            jbzl.djjgmc = dwmc;
                            jbzl.djr = rymc;
                            jbzl.djrid = ryid;
                            jbzl.zt = 0;
                            jbzl.dwid = dwid;
                            jbzl.gl_zz = false;
                            // xm is copied only when the person record was found.
                            if (grxx != null)
                            {
                                jbzl.xm = grxx.xm;
                            }
                            jbzl.lxdh = ylfnjbzlModel.lxdh;
                            jbzl.djrq = System.DateTime.Now;
                            jbzl.last_modified = System.DateTime.Now;
                            // YqglJbzlWriteModel fills the remaining fields from the request. It
                            // runs after the branch above, so it sets yxjdyyid again and takes
                            // daid from ycfid.
                            YqglJbzlWriteModel(jbzl);
                        }
                        // An absent wzff counts as false. Otherwise Convert.ToBoolean accepts
                        // "true" or "false" in any case and throws on other text.
                        bool isWzff = request["wzff"] != null && Convert.ToBoolean(request["wzff"]);
                        if (isWzff)
                        {
                            result = true;
                            
                            string fflx = request["fflx"];
                            string ff_lx_bfyy = request["ff_lx_bfyy"];
                            string ff_bz = request["ff_bz"];
                            string lxdh = ylfnjbzlModel.lxdh;

                            string kcid = request["kcid"];
                            // A missing sl gives 0, because Convert.ToInt32 returns 0 for a null
                            // string; text that is not a number throws.
                            int sl = Convert.ToInt32(request["sl"]);

                            sj_wz_kcb kcModel = bSjwzkcb.GetModel(Operator.yhid, kcid);

                            // Both collecting lists are handed over, together with the follow-up's
                            // sjid as the linked row and the person record.
                            bSjwzff.wzffSave(Operator, "214", "", "女", "sj_ylfn_sfb", sfb.sjid, fflx, ff_lx_bfyy, ff_bz, lxdh, grxx, null, kcModel, sl, sqlList, listRz);

                        }
                        // On this path every collected statement runs in one transaction. The
                        // order is photo and distribution statements, the new sj_yqgl_jbzl insert
                        // when there is one, the base record update, then the follow-up and
                        // appointment inserts.
                        if (result)
                        {
                            // yqid is set only inside the yqdj block, so a request with only
                            // photos or only wzff inserts no sj_yqgl_jbzl row.
                            if (!string.IsNullOrEmpty(jbzl.yqid))//预孕妇女登记
                            {
                                sqlList.Add(bSjyqgljbzl.AddSql(jbzl));
                                listRz.Add(bRzsjyqgljbzl.WrieteRzSql(jbzl, Operator, _czfs, "新增成功"));
                            }

                            if (ylfnjbzlModel != null)
                            {
                                sqlList.Add(bSjylfnjbzl.UpdateSql(ylfnjbzlModel));
                                listRz.Add(bRzsjylfnjbzl.WrieteRzSql(ylfnjbzlModel, Operator, _czfs, "修改成功"));
                            }
                            // sfb is always built above, so the follow-up and its appointment are
                            // always inserted on this path.
                            if (sfb != null)
                            {
                                sqlList.Add(bSjylfnsfb.AddSql(sfb));
                                sqlList.Add(bSjfybjyytz.AddSql(yytz));
                                listRz.Add(bRzsjylfnsfb.WrieteRzSql(sfb, Operator, _czfs, "修改成功"));
                            }
                            DbHelper.ExecuteSqlTran(sqlList);
                            // SfSave runs after the transaction has committed and outside it. A
                            // failure here still leaves the committed rows in place, while the
                            // catch reports the error.
                            if (isWzff)
                            {
                                bSjwzffsf.SfSave(Operator, sfb.sjid, ylfnjbzlModel.grid, "sj_ylfn_jbzl", ylfnjbzlModel.daid, sfb.sffs, sfb.sfsm);
                            }
                            // The Task is started and never awaited, so the response does not wait
                            // for the logs. A log failure is only recorded through bRzexcption and
                            // does not change strCode.
                            Task task = new Task(() =>
                            {
                                try
                                {
                                    DbHelper.ExecuteSqlTran(listRz);
                                }
                                catch (Exception ex)
                                {
                                    bRzexcption.WriteExcption("AddYlfnSfjl", ex, Operator);
                                }
                            });
                            task.Start();
                        }
                        else
                        {
                            // With no photos, yqdj or wzff, the follow-up and appointment are
                            // saved by two separate Add calls instead of one shared statement
                            // list.
                            bSjylfnsfb.Add(sfb);
                            bSjfybjyytz.Add(yytz);
                            Task task = new Task(() =>
                            {
                                try
                                {
                                    bRzsjylfnsfb.WrieteRz(sfb, Operator, _czfs, "新增成功");
                                }
                                catch (Exception ex)
                                {
                                    bRzexcption.WriteExcption("AddYlfnSfjl", ex, Operator);
                                }
                            });
                            task.Start();
                        }
                        // Success is reported without waiting for the background log task to
                        // finish.
                        strMsg = "新增成功";
                        strCode = StatusCode._200;
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);  //返回消息
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));

        }

        /// <summary>
        /// 预孕档案实体赋值
        /// </summary>
        /// <param name="model"></param>
        private void YqglJbzlWriteModel(sj_yqgl_jbzl model)
        {
            // For each field, an absent request key keeps the model's current value.
            // Convert.ToByte throws on non-numeric text or on values over 255, and the caller's
            // catch reports that error.
            model.yc = request["yc"] == null ? model.yc : Convert.ToByte(request["yc"]);
            model.cc = request["cc"] == null ? model.cc : Convert.ToByte(request["cc"]);
            model.mcyj = request["mcyj"] == null ? model.mcyj : JString.GMTToLocal(request["mcyj"]);
            model.ycq = request["ycq"] == null ? model.ycq : JString.GMTToLocal(request["ycq"]);
            model.gwyq = request["gwyq"] == null ? model.gwyq : Convert.ToBoolean(request["gwyq"]);
            model.jd = request["jd"] == null ? model.jd : Convert.ToBoolean(request["jd"]);
            model.jdrq = request["jdrq"]== null ? model.jdrq: JString.GMTToLocal(request["jdrq"]);
            model.jdys = request["jdys"] == null ? model.jdys : request["jdys"];
            model.jdysid = request["jdysid"] == null ? model.jdysid : request["jdysid"];
            model.jdyy = request["jdyy"] == null ? model.jdyy : request["jdyy"];
            model.yxjdyyid = request["yxjdyyid"] == null ? model.yxjdyyid : request["yxjdyyid"];
            model.rsfs = request["rsfs"] == null ? model.rsfs : request["rsfs"];
            // daid is filled from the ycfid request key, not from a daid key.
            model.daid = request["ycfid"] == null ? model.daid : request["ycfid"];
        }

        /// <summary>
        /// 获取预孕妇女最大编号
        /// </summary>
        /// <returns></returns>
        public string GetYqglLastYqbh()
        {
            string yqbh = string.Empty;
            // The six characters from position 11 are zero-padded, so ordering them as text
            // matches numeric order. For example, "000100" sorts after "000099". There is no WHERE
            // clause, so every row in the table is considered.
            string sql = "select top 1 yqbh from " + DbHelper._FN + ".dbo.sj_yqgl_jbzl  order by substring(yqbh,11,6) desc";
            Object temp = DbHelper.GetSingle(sql);
            // An empty table gives an empty string, and the caller then starts the sequence at
            // 000001.
            if (temp != null)
            {
                yqbh = temp.ToString();
            }
            return yqbh;
        }

        /// <summary>
        /// 批量接收
        /// </summary>
        /// <returns></returns>
        public string YlfnBatchSf()
        {
            try
            {
                string czfs = JString.boolToCzfs(true);
                // data must be a JSON array of objects, each holding a daid.
                string strParams = request["data"];
                // The permit right on sj_ylfn_sfb is required. When it is missing the batch does
                // nothing and the check's code and message are returned.
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_sfb", "permit", ref strCode, ref strMsg))
                {

                    ArrayList strSqls = new ArrayList();
                    List<sj_ylfn_jbzl> listModel = new List<sj_ylfn_jbzl>();
                    ArrayList listRz = new ArrayList();
                    JArray ja = JArray.Parse(strParams);
                    // One follow-up is built per array element. Dates, method, notes and staff
                    // come from the request and are the same for every element; only dybid
                    // differs. An empty array produces no statements.
                    foreach (JToken jt in ja)
                    {
                        sj_ylfn_sfb sfb = new sj_ylfn_sfb();
                        sfb.yhid = Operator.yhid;
                        sfb.sjid = JImportData.GetTableid(sfb.yhid);
                        sfb.dyb = "sj_ylfn_jbzl";
                        // An element without daid throws. Nothing has been executed at that point,
                        // so the whole batch is dropped.
                        sfb.dybid = jt["daid"].ToString();
                        sfb.sfrq = request["sfrq"] == null ? sfb.sfrq : JString.GMTToLocal(request["sfrq"]);
                        sfb.yyrq = request["yyrq"] == null ? sfb.yyrq : JString.GMTToLocal(request["yyrq"]);
                        sfb.sffs = request["sffs"];
                        sfb.sfsm = request["sfsm"];
                        sfb.sfyyid = Operator.dwid;
                        sfb.sfyy = Operator.dwmc;
                        sfb.sfysid = request["sfysid"];
                        // The staff lookup repeats for every element with the same id; a staff id
                        // that is not found throws.
                        sfb.sfys = bDmxtgldwrydm.GetModel(Operator.yhid, sfb.sfysid).xm;
                        sfb.dwid = Operator.dwid;
                        sfb.zt = 0;
                        sfb.last_modified = System.DateTime.Now;
                        strSqls.Add(bSjylfnsfb.AddSql(sfb));
                        listRz.Add(bRzsjylfnsfb.WrieteRzSql(sfb, Operator, czfs, "新增成功"));
                    }
                    // All follow-up inserts commit together, or, when the transaction throws, the
                    // catch reports the error. Unlike the single add, no appointment rows are
                    // created.
                    DbHelper.ExecuteSqlTran(strSqls);
                    strMsg = "批量随访成功";
                    strCode = StatusCode._200;
                    Task task = new Task(() =>
                    {
                        try
                        {
                            DbHelper.ExecuteSqlTran(listRz);
                        }
                        catch (Exception ex)
                        {
                            // Log failures are recorded under the name "YlfnBatchZc".
                            bRzexcption.WriteExcption("YlfnBatchZc", ex, Operator);
                        }
                    });
                    task.Start();
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);  //返回消息
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 验证信息是否正确
        /// </summary>
        /// <returns></returns>
        private bool Verification()
        {
            // flag comes from yqdj. Invalid text makes Convert.ToBoolean throw, and because
            // AddYlfnSfjl calls this inside its try, the error is reported there.
            bool flag = request["yqdj"] != null && Convert.ToBoolean(request["yqdj"]);
            bool vflag = false;
            // Checks run in order and stop at the first missing field, so only one message is
            // returned even when several fields are empty.
            if (string.IsNullOrEmpty(request["sffs"]))
            {
                strMsg="随访方式不能为空";
            }
            else if (string.IsNullOrEmpty(request["sfysid"]))
            {
                strMsg="随访人员不能为空";
            }
            else if (string.IsNullOrEmpty(request["sfsm"]))
            {
                strMsg="随访说明不能为空";
            }
            else if (string.IsNullOrEmpty(request["sfrq"]))
            {
                strMsg="随访日期不能为空";
            }
            else if (string.IsNullOrEmpty(request["yyrq"]))
            {
                strMsg="预约日期不能为空";
            }
            else if(flag)
            {
                if (string.IsNullOrEmpty(request["cc"]))
                {
                    strMsg = "产次不能为空";
                }
                else if (string.IsNullOrEmpty(request["ycq"]))
                {
                    strMsg = "预产期不能为空";
                }
                else if (string.IsNullOrEmpty(request["djfs"]))
                {
                    strMsg = "登记方式不能为空";
                }
                else if (string.IsNullOrEmpty(request["hyjh"]))
                {
                    strMsg = "怀孕计划不能为空";
                }
                else if (string.IsNullOrEmpty(request["gwyq"]))
                {
                    strMsg = "高危孕情不能为空";
                }
                else if (string.IsNullOrEmpty(request["yc"]))
                {
                    strMsg = "孕次不能为空";
                }
                else if (string.IsNullOrEmpty(request["cc"]))
                {
                    strMsg = "产次不能为空";
                }
                else if (string.IsNullOrEmpty(request["yxjdyyid"]))
                {
                    strMsg = "意向建档医院不能为空";
                }
                else
                {
                    vflag = true;
                }
            }
            else
            {
                vflag = true;
            }
            // True only when every check that applies has passed; otherwise strMsg already holds
            // the reason.
            return vflag;
        }
    }
}
