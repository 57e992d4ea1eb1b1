/*
 * Serves the maternal-archive screens: list queries, referral notices, and the add, edit, stop and
 * mark-archived actions. Each public method reads the shared request and Operator, sets the shared
 * strCode and strMsg fields, and appends any payload to the shared json builder. CallBackCode then
 * wraps that payload under "data". Write actions first pass AppCheckOperator, then collect SQL
 * strings in an ArrayList and run them together through ExecuteSqlTran. Their log statements run
 * afterwards on a started Task, so the response does not wait for logging, and logging failures
 * are recorded through bRzexcption.WriteExcption.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace AppYlfn
{
    public partial class YlfnBusiness
    {
        /// <summary>
        /// 临床医生 获取孕妇档案列表
        /// </summary>
        /// <returns></returns>
        public string GetYlfnList()
        {

            try
            {
                // A dwid sent in the request takes priority, and the operator's own dwid is only
                // the fallback when the parameter is missing or empty.
                var dwid = request["dwid"];
                if (string.IsNullOrEmpty(dwid))
                {
                    dwid = Operator.dwid;
                }
                var yhid = Operator.yhid;
                if (string.IsNullOrEmpty(yhid))
                {
                    yhid = Operator.yhid;
                }
                string strWhere = string.Empty;
                string strzcdel = string.Empty;
                string strSql = string.Empty;
                // An ID number turns the search into an exact match, and every filter in the else
                // branch is skipped: name, age, address, unit and date range. The zt and ja
                // filters below still apply in both cases.
                if (!string.IsNullOrEmpty(request["sfz_hm"]))
                {
                    strWhere += " and sfz_hm='" + EscapeSqlLiteral(request["sfz_hm"]) + "'";
                }
                else
                {
                    if (!string.IsNullOrEmpty(request["xm"]))
                    {
                        // This is a prefix match, so xm="张" selects every name that starts with
                        // that character.
                        strWhere = strWhere + " and  xm  like '" + EscapeSqlLiteral(request["xm"]) + "%'";
                    }
                    if (!string.IsNullOrEmpty(request["start"]) && !string.IsNullOrEmpty(request["end"]))
                    {
                        // DATEDIFF(year, ...) counts calendar-year boundaries between csrq and
                        // now, not completed years of age. Both bounds are inclusive, so start=20
                        // and end=35 keep rows whose year difference is 20 through 35. The quoted
                        // values are converted by SQL Server when compared with the integer
                        // result.
                        strWhere = strWhere + " and  (DATEDIFF(year,csrq,GETDATE()) >='" + EscapeSqlLiteral(request["start"]) + "' and  DATEDIFF(year,csrq,GETDATE()) <='" + EscapeSqlLiteral(request["end"]) + "')";
                    }
                    // With dztype "hkd", the filter is on the hkdz_* columns. The "xzz" block
                    // below applies the same logic to the jtzz_* columns.
                    if (request["dztype"] == "hkd")
                    {
                        var fullname = request["dz"];
                        if (!string.IsNullOrEmpty(fullname))
                        {
                            // The address text is first resolved to a region id. The region row is
                            // then loaded for this yhid, and its dqfhmc is used as a prefix. When
                            // no region row is found, no address filter is added.
                            var xzdqid = dbll.bDmxtglxzdq.GetDqid(fullname);
                            db.dm_xtgl_xzdq model = dbll.bDmxtglxzdq.GetModel(yhid, xzdqid);
                            if (model != null)
                            {
                                strWhere = strWhere + " and  hkdz_dqfhmc like '" + EscapeSqlLiteral(model.dqfhmc) + "%'";
                            }
                        }
                        else
                        {
                            // With no address given, the prefix comes from the operator's level
                            // and region. The result is limited to rows under the operator's own
                            // area.
                            var dqid = JGeneral.JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                            strWhere = strWhere + " and  hkdz_dqid like '" + EscapeSqlLiteral(dqid) + "%'";
                        }
                    }
                    if (request["dztype"] == "xzz")
                    {
                        var fullname = request["dz"];
                        if (!string.IsNullOrEmpty(fullname))
                        {
                            var xzdqid = dbll.bDmxtglxzdq.GetDqid(fullname);
                            db.dm_xtgl_xzdq model = dbll.bDmxtglxzdq.GetModel(yhid, xzdqid);
                            if (model != null)
                            {
                                strWhere = strWhere + " and  jtzz_dqfhmc like'" + EscapeSqlLiteral(model.dqfhmc) + "%'";
                            }
                        }
                        else
                        {
                            var dqid = JGeneral.JString.GetDqid_xq(Operator.czyjb, Operator.dqid);
                            strWhere = strWhere + " and  jtzz_dqid like'" + EscapeSqlLiteral(dqid) + "%'";
                        }
                    }
                    if (!string.IsNullOrEmpty(request["jddwmc"]))
                    {
                        // The request value is used as a unit key, and the filter compares that
                        // unit's mc exactly against gldwmc. If no unit is found, reading model.mc
                        // throws and the outer catch returns the exception message.
                        db.dm_xtgl_dwdm model = dbll.bDmxtgldwdm.GetModel(Operator.yhid, request["jddwmc"]);
                        strWhere = strWhere + " and gldwmc='" + EscapeSqlLiteral(model.mc) + "'";
                    }
                    if (!string.IsNullOrEmpty(request["startDate"]) && !string.IsNullOrEmpty(request["endDate"]))
                    {
                        // Style 120 renders glrq as yyyy-mm-dd text, so startDate and endDate must
                        // use the same format to compare correctly as strings. Both ends are
                        // inclusive.
                        strWhere = strWhere + " and (convert(varchar(10),glrq,120) >='" + EscapeSqlLiteral(request["startDate"]) + "' and  convert(varchar(10),glrq,120) <='" + EscapeSqlLiteral(request["endDate"]) + "')";
                    }
                }
                // zt "zg" keeps only zc=0 rows, and "zc" keeps only zc=1 rows. Any other non-null
                // value, including an empty string, adds no zc filter.
                if (request["zt"] != null)
                {
                    if (request["zt"] == "zg")
                    {
                        strWhere = strWhere + " and zc=0";
                    }
                    else if (request["zt"] == "zc")
                    {
                        strWhere = strWhere + " and zc=1";
                    }
                }
                else
                {
                    // When zt is absent, zc=0 is kept in strzcdel instead of strWhere. That way it
                    // reaches only the first query, and the dsf and zc queries below can set zc
                    // themselves without a conflicting condition.
                    strzcdel = strzcdel + " and zc=0";
                }
                if (!string.IsNullOrEmpty(request["ja"]))
                {
                    // A non-numeric ja makes Convert.ToInt32 throw. The catch then returns the
                    // error text, and strCode is not set to 200.
                    strWhere = strWhere + " and ja=" + Convert.ToInt32(request["ja"]);
                }
                JObject jo = new JObject();
                // ROW_NUMBER over glrq descending gives each row an xh of 1..n that matches the
                // final ORDER BY. The front end can show xh as a sequence number.
                var zgSql = "select ROW_NUMBER()over(order by glrq desc) as xh,* from "+ JDBGeneral.DbHelper._FN + ".dbo.vw_ylfn_jbzl_cx where 1=1  " + strWhere + strzcdel + " order by glrq desc";
                DataTable zgdt = JDBGeneral.DbHelper.Query(zgSql).Tables[0];
                JArray zgArray = JArray.Parse(JGeneral.JsonHelper.SerializeObject(zgdt));
                jo.Add("zgdata", zgArray);
                // The two extra lists are built only when zt is null or empty. An empty zt
                // therefore returns all three arrays with an unfiltered zgdata, while zt="zg" or
                // "zc" returns zgdata alone. Because this branch runs only without a zt value,
                // strWhere never carries a zc condition here.
                if (string.IsNullOrEmpty(request["zt"]))
                {
                    // Each archive is left-joined to its follow-up rows (sfb.dybid = daid) and to
                    // the appointment linked to each follow-up (yytz.dybid = sfb.sjid). A row is
                    // kept when the archive has no follow-up at all. Otherwise it is kept when
                    // this follow-up's sfrq equals the archive's latest sfrq. The subquery returns
                    // a value only when the joined appointment's yyrq is already past, so rows
                    // with a null or future yyrq are dropped.
                    var dsfSql = "select ROW_NUMBER()over(order by glrq desc) as xh,*  from " + JDBGeneral.DbHelper._FN + ".dbo.vw_ylfn_jbzl_cx  jbzl   left join " + JDBGeneral.DbHelper._FN + ".dbo.sj_ylfn_sfb sfb on daid = sfb.dybid "
                           + " left join  " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_yytz yytz on sfb.sjid=yytz.dybid where    1=1  and (sfb.dybid is null or "
                           + "  sfb.sfrq=(select max(sfrq) from  " + JDBGeneral.DbHelper._FN + ".dbo.sj_ylfn_sfb where dybid=jbzl.daid and yytz.yyrq<getdate()))   and  zc=0 " + strWhere + "order by glrq desc";
                    DataTable dsfdt = JDBGeneral.DbHelper.Query(dsfSql).Tables[0];
                    JArray dsfArray = JArray.Parse(JGeneral.JsonHelper.SerializeObject(dsfdt));
                    jo.Add("dsfdata", dsfArray);
                    // The third list holds zc=1 rows with the same strWhere filters.
                    var zcSql = "select ROW_NUMBER()over(order by glrq desc) as xh,*  from " + JDBGeneral.DbHelper._FN + ".dbo.vw_ylfn_jbzl_cx where 1=1  and zc=1  " + strWhere + "   order by glrq desc";
                    DataTable zcdt = JDBGeneral.DbHelper.Query(zcSql).Tables[0];
                    JArray zcArray = JArray.Parse(JGeneral.JsonHelper.SerializeObject(zcdt));
                    jo.Add("zcdata", zcArray);
                }
                // json is shared state, so this method appends one object holding zgdata and, when
                // built, dsfdata and zcdata. CallBackCode later receives the text with any
                // trailing comma trimmed.
                json.Append(JGeneral.JsonHelper.SerializeObject(jo));
                strCode = JGeneral.StatusCode._200;
                strMsg = "获取成功";
            }
            catch (Exception ex)
            {
                // On any failure, only strMsg changes, after passing through ReplaceAll. strCode
                // keeps the value it had before the call, and json holds whatever was appended
                // before the exception.
                strMsg = JGeneral.JString.ReplaceAll(ex.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取孕妇转诊通知列表
        /// </summary>
        /// <returns></returns>
        public String GetYlfnZdList()
        {
            try
            {
                // Returns unread "tips" notices tied to maternal archives for the current person
                // (yd.ryid). Both the notice and its read row must have zt = 0, the notice must
                // have been sent within the last six days, and its zdjl record must be of type
                // 'zd' and unconfirmed (js_qr = 0). xh numbers the rows by yxq descending.
                var strSql = "select  ROW_NUMBER()over(order by tzxx.yxq desc) as xh,tzxx.*,yd.ryid,zdjl.sjid,grxx.xm "
                          + " from " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_tzxx tzxx"
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_tzxx_yd yd on tzxx.yhid = yd.yhid and tzxx.tzid = yd.tzid"
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_zdjl zdjl on zdjl.dybid = tzxx.dybid "
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_ylfn_jbzl ylfn on ylfn.daid = tzxx.dybid"
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_grxx grxx on grxx.grid = ylfn.grid "
                          + " where  xxlx = 'tips' and tzxx.dyb = 'sj_ylfn_jbzl' and tzxx.zt = 0 and yd.zt = 0 and tzxx.fsrq > DATEADD(DAY, -6, GETDATE())"
                          + " and zdjl.js_qr = 0 and   zdjl.type = 'zd' and yd.ryid ='" + EscapeSqlLiteral(Operator.ryid) + "'";
                DataTable dt = JDBGeneral.DbHelper.Query(strSql).Tables[0];
                dt.Dispose();
                // The table is serialized to text, parsed into a JArray and serialized again, so
                // the appended payload is always a JSON array, or [] when there are no rows.
                JArray array = JArray.Parse(JGeneral.JsonHelper.SerializeObject(dt));
                json.Append(JGeneral.JsonHelper.SerializeObject(array));
                strCode = JGeneral.StatusCode._200;
                strMsg = "获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取孕妇转诊转入列表
        /// </summary>
        /// <returns></returns>
        public string GetYlfnZrList()
        {
            try
            {
                // This is the same query as the 'zd' notice list, except that zdjl.type must be
                // 'zr'. The two lists therefore differ only in that one value.
                var strSql = "select  ROW_NUMBER()over(order by tzxx.yxq desc) as xh,tzxx.*,yd.ryid,zdjl.sjid,grxx.xm "
                          + " from " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_tzxx tzxx"
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_tzxx_yd yd on tzxx.yhid = yd.yhid and tzxx.tzid = yd.tzid"
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_zdjl zdjl on zdjl.dybid = tzxx.dybid "
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_ylfn_jbzl ylfn on ylfn.daid = tzxx.dybid"
                          + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_grxx grxx on grxx.grid = ylfn.grid "
                          + " where  xxlx = 'tips' and tzxx.dyb = 'sj_ylfn_jbzl' and tzxx.zt = 0 and yd.zt = 0 and tzxx.fsrq > DATEADD(DAY, -6, GETDATE())"
                          + " and zdjl.js_qr = 0 and   zdjl.type = 'zr' and yd.ryid ='" + EscapeSqlLiteral(Operator.ryid) + "'";
                DataTable dt = JDBGeneral.DbHelper.Query(strSql).Tables[0];
                dt.Dispose();
                JArray array = JArray.Parse(JGeneral.JsonHelper.SerializeObject(dt));
                json.Append(JGeneral.JsonHelper.SerializeObject(array));
                strCode = JGeneral.StatusCode._200;
                strMsg = "获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取孕妇转出列表
        /// </summary>
        /// <returns></returns>
        public string GetYlfnZcList()
        {
            try
            {
                // The filter text is appended to the yhid-scoped lookup, so only zc=1 archives
                // come back, as serialized entity objects rather than view rows.
                List<db.sj_ylfn_jbzl> list = dbll.bSjylfnjbzl.GetModelFilter(Operator.yhid, " and zc=1");
                json.Append(JGeneral.JsonHelper.SerializeObject(list));
                strCode = JGeneral.StatusCode._200;
                strMsg = "获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 添加临床档案
        /// </summary>
        /// <returns></returns>
        public string AddYqsc()
        {

            try
            {
                // When the "add" permission check fails, AppCheckOperator fills strCode and strMsg
                // through ref, and the method returns that result without touching the database.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "add", ref strCode, ref strMsg))
                {
                    // When validation fails, nothing else runs. The response carries whatever
                    // strCode and strMsg hold at that point.
                    bool isValid = VerificationYqscRequireField();  //判断某个属性是否为空，提示  
                    if (isValid)
                    {
                        var yhid = Operator.yhid;
                        var dwid = Operator.dwid;
                        var ryid = Operator.ryid;
                        var xm = Operator.xm;
                        bool checkSfzhm = false;
                        bool checkGrxxSfzhm = false;
                        ArrayList list = new ArrayList();
                        // Only the empty string is rejected here. A null sfz_hm passes on to the
                        // two lookups below.
                        if (request["sfz_hm"] != "")
                        {
                            // true means no managed record was found for this ID number, so adding
                            // may proceed. false leads to the duplicate message at the end of this
                            // method.
                            checkSfzhm = CheckYqscData(request["sfz_hm"]);   //获取孕期管理数据唯一
                            // When this returns true, the person is treated as new, and fresh
                            // personal and spouse rows are built. Otherwise the existing rows
                            // named by the request's grid and ar_grid are loaded and updated.
                            checkGrxxSfzhm = CheckGrxxData(request["sfz_hm"]);  //获取建档信息唯一
                            if (checkSfzhm)
                            {
                                //执行新增操作
                                db.sj_fybj_grxx grxxModel = new db.sj_fybj_grxx();
                                db.sj_fybj_grxx_ar ARModel = new db.sj_fybj_grxx_ar();
                                db.sj_yqgl_jbzl yqglModel = new db.sj_yqgl_jbzl();
                                db.sj_ylfn_jbzl jbzlModel = new db.sj_ylfn_jbzl();
                                if (checkGrxxSfzhm)
                                {
                                    //建个人信息
                                    grxxModel.yhid = Operator.yhid;
                                    // Every new row gets its own GetTableid call for this yhid, so
                                    // the woman, the spouse, the screening record and the archive
                                    // each receive a distinct id.
                                    grxxModel.grid = JDBGeneral.JImportData.GetTableid(Operator.yhid); //新增获取id
                                    grxxModel.zt = 0;
                                    grxxModel.bz = DateTime.Now.ToString() + "孕情筛查建档";
                                    grxxModel.dwid = Operator.dwid;
                                    grxxModel.last_modified = DateTime.Now;
                                    GrxxWriteModel(grxxModel);
                                    //建立档丈夫信息
                                    ARModel.yhid = Operator.yhid;
                                    ARModel.grid = JDBGeneral.JImportData.GetTableid(Operator.yhid);
                                    // fn_grid links the spouse row to the woman's grid.
                                    // CheckYqscData joins on this link, so a later duplicate check
                                    // can find her only after this row exists.
                                    ARModel.fn_grid = grxxModel.grid;
                                    ARModel.fn_gx = "妻子";
                                    ARModel.zt = 0;
                                    ARModel.bz = DateTime.Now.ToString() + "孕情筛查建档";
                                    ARModel.dwid = Operator.dwid;
                                    ARModel.last_modified = DateTime.Now;
                                    GrxxArWriteModel(ARModel);
                                }
                                else
                                {
                                    // If grid or ar_grid does not match a stored row, GetModel's
                                    // result is used without a check. The next assignment throws,
                                    // and the catch returns the exception message.
                                    grxxModel = dbll.bSjfybjgrxx.GetModel(Operator.yhid, request["grid"]);
                                    grxxModel.last_modified = DateTime.Now;
                                    GrxxWriteModel(grxxModel);
                                    ARModel = dbll.bSjfybjgrxxar.GetModel(Operator.yhid, request["ar_grid"]);
                                    ARModel.last_modified = DateTime.Now;
                                    GrxxArWriteModel(ARModel);
                                }
                                yqglModel.yhid = Operator.yhid;
                                yqglModel.yqid = JDBGeneral.JImportData.GetTableid(Operator.yhid);
                                yqglModel.grid = grxxModel.grid;
                                // The screening number is the first six characters of dwid, then
                                // the current four-digit year, then a six-digit counter. With no
                                // previous number, the counter is "000001". Otherwise the counter
                                // is read from characters 10–15 of the last number and
                                // incremented; for example, ABCDEF+YYYY+000041 yields counter
                                // 000042. dwid shorter than six characters, or a stored number
                                // shorter than sixteen, makes Substring throw.
                                var yqbh = GetYqglLastYqbh();
                                var s = "1";
                                if (string.IsNullOrEmpty(yqbh))
                                {
                                    s = s.PadLeft(6, '0');
                                }
                                else
                                {
                                    s = (Convert.ToInt32(yqbh.Substring(10, 6)) + 1).ToString().PadLeft(6, '0');
                                }
                                yqglModel.yqbh = Operator.dwid.Substring(0, 6) + DateTime.Now.Year.ToString() + s;
                                yqglModel.zt = 0;
                                yqglModel.jd = false;
                                yqglModel.gl_zz = false;
                                yqglModel.djjgid = dwid;
                                // The registering unit's name comes from the unit table. A missing
                                // unit makes dwdmModel.mc throw, which aborts the add before
                                // anything is written.
                                db.dm_xtgl_dwdm dwdmModel = dbll.bDmxtgldwdm.GetModel(yhid, dwid);
                                yqglModel.djjgmc = dwdmModel.mc;
                                yqglModel.djr = xm;
                                yqglModel.djrid = ryid;
                                yqglModel.dwid = dwid;
                                yqglModel.djrq = DateTime.Now;
                                yqglModel.last_modified = DateTime.Now;
                                // Request fields are copied after the system fields are set.
                                // YqglWriteModel only overwrites values whose request keys are
                                // present.
                                YqglWriteModel(yqglModel, yhid);
                                // An archive row is created only when none exists yet for this
                                // grid. The same Count == 0 test later decides whether its insert
                                // and log statements are added.
                                var sjy_jbzlList = dbll.bSjylfnjbzl.GetModelFilter(yhid, "and grid='" + EscapeSqlLiteral(grxxModel.grid) + "'");
                                if (sjy_jbzlList.Count == 0)
                                {
                                    jbzlModel.yhid = yhid;
                                    jbzlModel.daid = JDBGeneral.JImportData.GetTableid(yhid);
                                    jbzlModel.grid = grxxModel.grid;
                                    jbzlModel.glrq = DateTime.Now;
                                    jbzlModel.stateinfo = "正常管理";
                                    jbzlModel.zt = 0;
                                    jbzlModel.ja = false;
                                    jbzlModel.last_modified = DateTime.Now;
                                    YlfnJbzlWriteModel(jbzlModel);
                                    var strNl = "";
                                    var dqnl = 0;
                                    var strYl = "";
                                    // GetYzNlYl returns the age through the ref parameters.
                                    // Convert.ToByte throws OverflowException for a value above
                                    // 255, and this happens before any SQL runs.
                                    JGeneral.JString.GetYzNlYl("", grxxModel.csrq, DateTime.Now, ref strNl, ref dqnl, ref strYl);
                                    jbzlModel.dqnl = Convert.ToByte(dqnl);
                                }
                                // Both branches add the screening record, and the archive only
                                // when it is new. They differ in that a new person gets inserts
                                // for the personal and spouse rows, while an existing person gets
                                // updates. All statements in the list commit or fail together in
                                // one ExecuteSqlTran call.
                                if (checkGrxxSfzhm)
                                {
                                    var czfs = JGeneral.JString.boolToCzfs(true);
                                    list.Add(dbll.bSjfybjgrxx.AddSql(grxxModel));
                                    list.Add(dbll.bSjfybjgrxxar.AddSql(ARModel));
                                    list.Add(dbll.bSjyqgljbzl.AddSql(yqglModel));
                                    if (sjy_jbzlList.Count == 0)
                                    {
                                        list.Add(dbll.bSjylfnjbzl.AddSql(jbzlModel));
                                    }
                                    JDBGeneral.DbHelper.ExecuteSqlTran(list);  //执行数据库
                                    strMsg = "新增成功";
                                    strCode = JGeneral.StatusCode._200;
                                    // list is replaced with a fresh ArrayList for the log
                                    // statements. The Task below captures this variable, so
                                    // reassigning list after the Task is created would change what
                                    // the Task runs.
                                    list = new ArrayList();
                                    list.Add(dbll.bRzsjfybjgrxx.WrieteRzSql(grxxModel, Operator, czfs, strMsg));  //登记日志
                                    list.Add(dbll.bRzsjfybjgrxxar.WrieteRzSql(ARModel, Operator, czfs, strMsg));  //登记日志
                                    list.Add(dbll.bRzsjyqgljbzl.WrieteRzSql(yqglModel, Operator, czfs, strMsg));  //登记日志
                                    if (sjy_jbzlList.Count == 0)
                                    {
                                        list.Add(dbll.bRzsjylfnjbzl.WrieteRzSql(jbzlModel, Operator, czfs, strMsg));  //登记日志
                                    }

                                }
                                else
                                {
                                    var czfs = JGeneral.JString.boolToCzfs(false);
                                    list.Add(dbll.bSjfybjgrxx.UpdateSql(grxxModel));
                                    list.Add(dbll.bSjfybjgrxxar.UpdateSql(ARModel));
                                    list.Add(dbll.bSjyqgljbzl.AddSql(yqglModel));
                                    if (sjy_jbzlList.Count == 0)
                                    {
                                        list.Add(dbll.bSjylfnjbzl.AddSql(jbzlModel));
                                    }
                                    JDBGeneral.DbHelper.ExecuteSqlTran(list);  //执行数据库
                                    // The reply says "新增成功" in the update branch as well. Only the
                                    // personal and spouse log entries are labelled "修改成功".
                                    strMsg = "新增成功";
                                    strCode = JGeneral.StatusCode._200;
                                    list = new ArrayList();
                                    list.Add(dbll.bRzsjfybjgrxx.WrieteRzSql(grxxModel, Operator, czfs, "修改成功"));  //登记日志
                                    list.Add(dbll.bRzsjfybjgrxxar.WrieteRzSql(ARModel, Operator, czfs, "修改成功"));  //登记日志
                                    list.Add(dbll.bRzsjyqgljbzl.WrieteRzSql(yqglModel, Operator, czfs, strMsg));  //登记日志
                                    if (sjy_jbzlList.Count == 0)
                                    {
                                        list.Add(dbll.bRzsjylfnjbzl.WrieteRzSql(jbzlModel, Operator, czfs, strMsg));  //登记日志
                                    }

                                }
                                // Logging runs on a background Task after the main transaction has
                                // already committed. A logging failure is only recorded through
                                // WriteExcption and does not change the success response.
                                System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
                                {
                                    try
                                    {
                                        //登记日志列表
                                        JDBGeneral.DbHelper.ExecuteSqlTran(list);  //执行数据库插入数据
                                    }
                                    catch (Exception ex)
                                    {
                                        dbll.bRzexcption.WriteExcption("AddYqsc", ex, Operator);
                                    }
                                });
                                task.Start();

                            }
                            else
                            {
                                strMsg = "用户已建档，请勿重复建档";
                            }
                        }
                        else
                        {
                            strMsg = "身份证号码不能为空";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 孕期管理实体赋值
        /// </summary>
        /// <param name="model"></param>
        /// <param name="yhid"></param>
        private void YqglWriteModel(db.sj_yqgl_jbzl model, string yhid)
        {
            // Each field is overwritten only when its request key is present, so an omitted key
            // leaves the stored value unchanged. For yc and cc, a present but empty value makes
            // Convert.ToByte throw, while jhw_bl and gwyq treat an empty string as absent.
            model.xm = request["xm"] == null ? model.xm : request["xm"];//姓名
            model.lxdh = request["lxdh"] == null ? model.lxdh : request["lxdh"];
            model.yc = request["yc"] == null ? model.yc : Convert.ToByte(request["yc"]);
            model.cc = request["cc"] == null ? model.cc : Convert.ToByte(request["cc"]);
            model.mcyj = request["mcyj"] == null ? model.mcyj : JGeneral.JString.GMTToLocal(request["mcyj"]);
            model.ycq = request["ycq"] == null ? model.ycq : JGeneral.JString.GMTToLocal(request["ycq"]);
            model.hyjh = request["hyjh"] == null ? model.hyjh : request["hyjh"];
            model.jhw_bl = string.IsNullOrEmpty(request["jhw_bl"]) ? model.jhw_bl : Convert.ToBoolean(request["jhw_bl"]);
            model.gwyq = string.IsNullOrEmpty(request["gwyq"]) ? model.gwyq : Convert.ToBoolean(request["gwyq"]);
            model.yxjdyyid = request["yxjdyyid"] == null ? model.yxjdyyid : request["yxjdyyid"];
            // The hospital name is looked up from yxjdyyid. When no unit matches, the current
            // yxjdyy is kept instead of being cleared.
            db.dm_xtgl_dwdm dwdmModel = dbll.bDmxtgldwdm.GetModel(yhid, model.yxjdyyid);
            model.yxjdyy = dwdmModel == null ? model.yxjdyy : dwdmModel.mc;
            model.djfs = request["djfs"] == null ? model.djfs : request["djfs"];
            model.rsfs = request["rsfs"] == null ? model.rsfs : request["rsfs"];
        }

        /// <summary>
        /// 判断身份证号码已经建档
        /// </summary>
        /// <param name="sfz_hm"></param>
        /// <returns></returns>
        private bool CheckYqscData(string sfz_hm)
        {
            // Looks for a woman with this ID number whose personal row has a spouse row linked
            // through fn_grid and a sj_ycf_yqgl row with gl=1. All three must exist for a match.
            string s = "select grxx.sfz_hm from " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_grxx grxx " + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_fybj_grxx_ar grxxar on grxx.grid=grxxar.fn_grid " + " inner join " + JDBGeneral.DbHelper._FN + ".dbo.sj_ycf_yqgl yqgl on grxx.grid=yqgl.grid and yqgl.gl=1 and grxx.sfz_hm='" + EscapeSqlLiteral(sfz_hm) + "' ";
            var obj = JDBGeneral.DbHelper.GetSingle(s);
            // No value from GetSingle means no such managed record, so true allows a new screening
            // entry and false means one already exists.
            if (obj == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 修改临床档案
        /// </summary>
        /// <returns></returns>
        public string UpdateYqsc()
        {
            try
            {
                // Editing requires the "edit" permission on sj_yqgl_jbzl. A failed check returns
                // the code and message set by AppCheckOperator.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "edit", ref strCode, ref strMsg))
                {
                    bool isValid = VerificationYqscRequireField();  //判断某个属性是否为空，提示  
                    if (isValid)
                    {
                        var yhid = Operator.yhid;
                        var dwid = Operator.dwid;
                        var ryid = Operator.ryid;
                        var xm = Operator.xm;
                        var czfs = JGeneral.JString.boolToCzfs(false);
                        ArrayList list = new ArrayList();
                        // The three records are loaded by the ids the client sends back (grid,
                        // ar_grid, yqid). Each one is changed only if it was found.
                        var grxxModel = dbll.bSjfybjgrxx.GetModel(Operator.yhid, request["grid"]);
                        if (grxxModel != null)
                        {
                            grxxModel.last_modified = DateTime.Now;
                            GrxxWriteModel(grxxModel);
                        }
                        var ARModel = dbll.bSjfybjgrxxar.GetModel(Operator.yhid, request["ar_grid"]);
                        if (ARModel != null)
                        {
                            ARModel.last_modified = DateTime.Now;
                            GrxxArWriteModel(ARModel);
                        }
                        var yqglModel = dbll.bSjyqgljbzl.GetModel(yhid, request["yqid"]);
                        if (yqglModel != null)
                        {
                            YqglWriteModel(yqglModel, yhid);
                            yqglModel.last_modified = DateTime.Now;
                        }
                        // The personal, spouse and screening updates run in one transaction, so a
                        // failure leaves all three rows unchanged.
                        list.Add(dbll.bSjfybjgrxx.UpdateSql(grxxModel));
                        list.Add(dbll.bSjfybjgrxxar.UpdateSql(ARModel));
                        list.Add(dbll.bSjyqgljbzl.UpdateSql(yqglModel));
                        JDBGeneral.DbHelper.ExecuteSqlTran(list);  //执行数据库
                        strCode = JGeneral.StatusCode._200;
                        strMsg = "修改成功";
                        // The log list is built only after the commit succeeds. The logs are
                        // written in the background, and the response does not wait for them.
                        list = new ArrayList();
                        list.Add(dbll.bRzsjfybjgrxx.WrieteRzSql(grxxModel, Operator, czfs, strMsg));  //登记日志
                        list.Add(dbll.bRzsjfybjgrxxar.WrieteRzSql(ARModel, Operator, czfs, strMsg));  //登记日志
                        list.Add(dbll.bRzsjyqgljbzl.WrieteRzSql(yqglModel, Operator, czfs, strMsg));  //登记日志

                        System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
                        {
                            try
                            {
                                //登记日志列表
                                JDBGeneral.DbHelper.ExecuteSqlTran(list);  //执行数据库插入数据
                            }
                            catch (Exception ex)
                            {
                                dbll.bRzexcption.WriteExcption("UpdateYqsc", ex, Operator);
                            }
                        });
                        task.Start();
                    }
                }
            }
            catch (Exception e)
            {
                strMsg = JGeneral.JString.ReplaceAll(e.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 终止管理
        /// </summary>
        /// <returns></returns>
        public string StopYqsc()
        {
            try
            {
                // Stopping needs the "permit" right, which is the same right the batch stop and
                // archive-marking actions check.
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "permit", ref strCode, ref strMsg))
                {
                    var yhid = Operator.yhid;
                    var dwid = Operator.dwid;
                    var ryid = Operator.ryid;
                    var xm = Operator.xm;
                    //生成处置方式
                    var czfs = JGeneral.JString.boolToCzfs(false);
                    var yqid = request["yqid"];
                    var glzzyy = request["gl_zz_yy"];
                    // gl_zz_yy is stored as given, with no emptiness check in this method. If yqid
                    // matches no record, setting gl_zz throws and the catch returns the error.
                    db.sj_yqgl_jbzl yqsc = dbll.bSjyqgljbzl.GetModel(Operator.yhid, yqid);
                    yqsc.gl_zz = true;
                    yqsc.gl_zzrq = DateTime.Now;
                    yqsc.gl_zzsm = glzzyy;
                    yqsc.gl_zzr = xm;
                    yqsc.gl_zzrid = ryid;
                    yqsc.last_modified = DateTime.Now;
                    // The record is saved with a direct Update call, not through a statement list,
                    // so there is no shared transaction with the log write.
                    dbll.bSjyqgljbzl.Update(yqsc);
                    strCode = JGeneral.StatusCode._200;
                    strMsg = "终止成功";
                    //登记日志
                    System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
                    {
                        try
                        {
                            //登记日志
                            dbll.bRzsjyqgljbzl.WrieteRz(yqsc, Operator, czfs, strMsg);
                        }
                        catch (Exception ex)
                        {
                            dbll.bRzexcption.WriteExcption("stopYqsc", ex, Operator);
                        }
                    });
                    task.Start();
                }
            }
            catch (Exception e)
            {
                strMsg = JGeneral.JString.ReplaceAll(e.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 终止孕期管理
        /// </summary>
        /// <returns></returns>
        public string BatchStopYqsc()
        {
            try
            {
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "permit", ref strCode, ref strMsg))
                {
                    var glzzyy = request["gl_zz_yy"];
                    var dataList = request["data"];
                    var czfs = JGeneral.JString.boolToCzfs(false);
                    List<db.sj_yqgl_jbzl> yqscList = new List<db.sj_yqgl_jbzl>();
                    ArrayList listRz = new ArrayList();  //登记日志列表
                    // The data array is parsed before the reason is checked. Malformed JSON
                    // therefore throws and returns the parse error even when the reason is empty.
                    JArray dataArray = JArray.Parse(dataList);
                    if (string.IsNullOrEmpty(glzzyy))
                    {
                        strMsg = "终止原因不能为空";
                    }
                    else
                    {
                        // Each entry must carry a yqid. One missing or unknown id throws inside
                        // the loop before Update runs, so none of the batch is saved.
                        foreach (JToken item in dataArray)
                        {
                            db.sj_yqgl_jbzl yqsc = dbll.bSjyqgljbzl.GetModel(Operator.yhid, item["yqid"].ToString());
                            yqsc.gl_zz = true;
                            yqsc.gl_zzrq = DateTime.Now;
                            yqsc.gl_zzsm = glzzyy;
                            yqsc.gl_zzr = Operator.xm;
                            yqsc.gl_zzrid = Operator.ryid;
                            yqsc.last_modified = DateTime.Now;
                            yqscList.Add(yqsc);
                            listRz.Add(dbll.bRzsjyqgljbzl.WrieteRzSql(yqsc, Operator, czfs, "终止管理"));
                        }
                        // All marked records are saved by one list Update call once the loop has
                        // finished.
                        dbll.bSjyqgljbzl.Update(yqscList);
                        strCode = JGeneral.StatusCode._200;
                        strMsg = "终止成功";
                        // The per-record log statements built in the loop, each labelled "终止管理",
                        // are run as one transaction in the background.
                        System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
                        {
                            try
                            {
                                //登记日志列表
                                JDBGeneral.DbHelper.ExecuteSqlTran(listRz);  //执行数据库插入数据
                            }
                            catch (Exception ex)
                            {
                                dbll.bRzexcption.WriteExcption("BatchStopYqsc", ex, Operator);
                            }
                        });
                        task.Start();
                    }
                }
            }
            catch (Exception e)
            {
                strMsg = JGeneral.JString.ReplaceAll(e.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 批量标记已建档
        /// </summary>
        /// <returns></returns>
        public string YqscJdbj()
        {
            try
            {
                if (dbll.bLoginCzy.AppCheckOperator(Operator, "sj_yqgl_jbzl", "permit", ref strCode, ref strMsg))
                {
                    var yhid = Operator.yhid;
                    var dwid = Operator.dwid;
                    var ryid = Operator.ryid;
                    var xm = Operator.xm;
                    // The hospital is checked first, then the doctor, so only the first missing
                    // field is reported.
                    if (string.IsNullOrEmpty(request["jdyy"]))
                    {
                        strMsg = "建档医院不能为空";
                    }
                    else if (string.IsNullOrEmpty(request["jdys"]))
                    {
                        strMsg = "建档医生不能为空";
                    }
                    else
                    {
                        //生成处置方式
                        var czfs = JGeneral.JString.boolToCzfs(false);
                        var yqid = request["yqid"];
                        // A single record identified by the request's yqid is marked. If it is not
                        // found, the first assignment throws and the catch returns the exception
                        // message.
                        db.sj_yqgl_jbzl yqsc = dbll.bSjyqgljbzl.GetModel(yhid, yqid);
                        // The id fields are set to "-" while the free-text names come from the
                        // request. jd=true records that the archive is marked as created.
                        yqsc.yxjdyyid = "-";
                        yqsc.jdyy = request["jdyy"];
                        yqsc.jdysid = "-";
                        yqsc.jdys = request["jdys"];
                        yqsc.jd = true;
                        yqsc.last_modified = DateTime.Now;
                        dbll.bSjyqgljbzl.Update(yqsc);
                        strCode = JGeneral.StatusCode._200;
                        strMsg = "已建档标记成功";
                        // The log entry is written in the background after Update has already
                        // saved the record. A logging failure is only passed to WriteExcption and
                        // does not change the success reply.
                        System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
                        {
                            try
                            {
                                //登记日志
                                dbll.bRzsjyqgljbzl.WrieteRz(yqsc, Operator, czfs, "已建档标记成功");
                            }
                            catch (Exception ex)
                            {
                                dbll.bRzexcption.WriteExcption("BatchStopYqsc", ex, Operator);
                            }
                        });
                        task.Start();
                    }
                }
            }
            catch (Exception e)
            {
                strMsg = JGeneral.JString.ReplaceAll(e.Message);
            }

            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
    }
}
