using JGeneral;
using JDBGeneral;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using dbll;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using db;

namespace AppYlfn
{
    public partial class YlfnBusiness
    {
        #region 数据转档

        public string YlfnBatchZd()
        {
            ArrayList listSql = new ArrayList();

            string data = request["data"];
            string dwid = request["dwid"];
            string zc_sm = request["zc_sm"];
            string type = request["type"];

            try
            {


                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))
                {
                    ArrayList list = new ArrayList();
                    List<sj_ylfn_jbzl> dalist = new List<sj_ylfn_jbzl>();
                    ArrayList listRz = new ArrayList();
                    JArray ja = JArray.Parse(data);

                    if (dwid == "" || dwid == null)
                    {
                        strMsg = "转档机构不能为空";
                    }
                    else
                    {

                        foreach (var j in ja)
                        {
                            //档案信息
                            string daid = j["daid"].ToString();
                            string yhid = j["yhid"].ToString();

                            //接收方

                            string js_dwid = dwid;
                            // 查询区域id
                            dm_xtgl_dwdm dw = bDmxtgldwdm.GetModel(Operator.yhid, dwid);
                            string js_yhid = dw.yhid;
                            string js_dwmc = dw.mc;
                            string _czfs = JGeneral.JString.boolToCzfs(true);
                            //转档记录
                            sj_fybj_zdjl zdjl = new sj_fybj_zdjl();
                            zdjl.yhid = Operator.yhid;
                            zdjl.sjid = JImportData.GetTableid(zdjl.yhid);
                            zdjl.dyb = "sj_ylfn_jbzl";
                            zdjl.dybid = daid;
                            zdjl.type = "zd";
                            zdjl.czsj = DateTime.Now;
                            zdjl.czjgid = Operator.dwid;
                            zdjl.czjgmc = Operator.dwmc;
                            zdjl.czr = Operator.xm;
                            zdjl.czrid = Operator.czyid;
                            zdjl.czsm = zc_sm;
                            zdjl.js_dwid = js_dwid;
                            zdjl.js_dwmc = js_dwmc;
                            zdjl.js_qr = false;
                            zdjl.js_success = false;
                            zdjl.zt = 0;
                            zdjl.last_modified = DateTime.Now;


                            // 档案信息

                            sj_ylfn_jbzl model = bSjylfnjbzl.GetModel(yhid, daid);
                            string gldwmc = model.gldwmc;
                            sj_fybj_grxx grModel = bSjfybjgrxx.GetModel(Operator.yhid, model.grid);

                            //发送消息
                            sj_fybj_tzxx tzxx = new sj_fybj_tzxx();
                            tzxx.yhid = Operator.dwid;
                            tzxx.tzid = JImportData.GetTableid(Operator.dwid);
                            tzxx.dyb = "sj_ylfn_jbzl";
                            tzxx.dybid = daid;
                            tzxx.fsdwid = Operator.dwid;
                            tzxx.dwid = Operator.dwid;
                            tzxx.fsdwmc = Operator.dwmc;
                            tzxx.fsryid = Operator.ryid;
                            tzxx.fsryxm = Operator.xm;
                            tzxx.jsdwid = js_dwid;
                            tzxx.jsdwmc = js_dwmc;
                            if (type == "zd")
                            {
                                tzxx.xxtitle = "育龄妇女档案申请转档通知";
                                tzxx.xxlr = gldwmc + "于" + DateTime.Now.ToString() + "申请将" + grModel.xm + "的育龄妇女档案申请转档到" + tzxx.jsdwmc;
                            }
                            else
                            {
                                tzxx.xxtitle = "育龄妇女档案申请转入通知";
                                tzxx.xxlr = gldwmc + "于" + DateTime.Now.ToString() + "申请将" + grModel.xm + "的育龄妇女档案转入到本单位";
                            }
                            tzxx.fsrq = DateTime.Now;
                            tzxx.yxq = DateTime.Now;
                            tzxx.xxlx = "tips";
                            tzxx.zt = 0;
                            tzxx.last_modified = DateTime.Now;
                            //已读表
                            List<dm_xtgl_dw_rydm> rylist = bDmxtgldwrydm.ryidListLoad("09014", js_yhid, js_dwid);
                            List<sj_fybj_tzxx_yd> ydlist = new List<sj_fybj_tzxx_yd>();
                            foreach (var rydm in rylist)
                            {
                                var ydmodel = new sj_fybj_tzxx_yd();
                                ydmodel.yhid = Operator.yhid;
                                ydmodel.tzid = tzxx.tzid;
                                ydmodel.ryid = rydm.ryid;
                                ydmodel.yd = false;
                                ydmodel.zt = 0;
                                ydmodel.last_modified = DateTime.Now;

                                ydlist.Add(ydmodel);

                            }


                            listSql.Add(bSjfybjzdjl.AddSql(zdjl));
                            listSql.Add(bSjfybjtzxx.AddSql(tzxx));
                            foreach (var ydItem in ydlist)
                            {
                                listSql.Add(bSjfybjtzxxyd.AddSql(ydItem));
                            }
                            listRz.Add(bRzsjfybjzdjl.WrieteRzSql(zdjl, Operator, _czfs, "转档成功"));
                        }
                        DbHelper.ExecuteSqlTran(listSql);
                        strCode = StatusCode._200;
                        strMsg = "批量转档成功";
                        //日志
                        Task task = new Task(() =>
                        {
                            try
                            {
                                DbHelper.ExecuteSqlTran(listRz);
                            }
                            catch (Exception ex)
                            {
                                bRzexcption.WriteExcption("YlfnBatchZd", ex, Operator);
                            }
                        });
                        task.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        //转档
        public string YlfnZd()
        {
            ArrayList listSql = new ArrayList();
            try
            {
                string wsyhid = Operator.yhid;
                string wsdwid = Operator.dwid;
                string wsryid = Operator.ryid;
                string wsryxm = Operator.xm;

                dm_xtgl_dwdm czdwdm = bDmxtgldwdm.GetModel(wsyhid, wsdwid);
                string wsdwmc = czdwdm.mc;
                string js_dwid = request["js_dwid"];
                string daid = request["daid"];
                string zc_sm = request["zc_sm"];
                string operation = request["operation"];

                //档案信息
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))
                {
                    if (string.IsNullOrEmpty(js_dwid) && operation == "zd")
                    {
                        strMsg = "转档机构不能为空";
                    }
                    else
                    {
                        dm_xtgl_dwdm zrdwdm = new dm_xtgl_dwdm();

                        if (operation == "zd")
                        {
                            zrdwdm = bDmxtgldwdm.GetModel(wsyhid, js_dwid);
                        }

                        string js_dwmc = zrdwdm.mc;
                        string _czfs = JGeneral.JString.boolToCzfs(true);

                        sj_ylfn_jbzl model = bSjylfnjbzl.GetModel(wsyhid, daid);
                        string gldwmc = model.gldwmc;

                        //转档记录
                        sj_fybj_zdjl zdjl = new sj_fybj_zdjl();
                        zdjl.yhid = Operator.yhid;
                        zdjl.sjid = JImportData.GetTableid(zdjl.yhid);
                        zdjl.dyb = "sj_ylfn_jbzl";
                        zdjl.dybid = daid;
                        zdjl.type = operation;
                        zdjl.czsj = DateTime.Now;
                        zdjl.czjgid = wsdwid;
                        zdjl.czjgmc = wsdwmc;
                        zdjl.czr = wsryxm;
                        zdjl.czrid = wsryid;
                        zdjl.czsm = zc_sm;
                        zdjl.bzsm = zc_sm;
                        if (operation == "zd")
                        {
                            zdjl.js_dwid = js_dwid;
                            zdjl.js_dwmc = js_dwmc;
                        }
                        else {
                            zdjl.js_dwid = model.gldwid;
                            zdjl.js_dwmc = model.gldwmc;
                        }
                        zdjl.js_qr = false;
                        zdjl.js_success = false;
                        zdjl.zt = 0;
                        zdjl.last_modified = DateTime.Now;


                        // 档案信息
                        sj_fybj_grxx grModel = bSjfybjgrxx.GetModel(wsyhid, model.grid);


                        //发送消息
                        sj_fybj_tzxx tzxx = new sj_fybj_tzxx();
                        tzxx.yhid = wsdwid;
                        tzxx.tzid = JImportData.GetTableid(wsdwid);
                        tzxx.dyb = "sj_ylfn_jbzl";
                        tzxx.dybid = daid;
                        tzxx.fsdwid = wsdwid;
                        tzxx.dwid = wsdwid;
                        tzxx.fsdwmc = wsdwmc;
                        tzxx.fsryid = Operator.ryid;
                        tzxx.fsryxm = Operator.xm;

                        if (operation == "zd")
                        {
                            tzxx.xxtitle = "育龄妇女档案申请转档通知";
                            tzxx.xxlr = gldwmc+ "于" + DateTime.Now.ToString() + "申请将" + grModel.xm + "的育龄妇女档案申请转档到" + js_dwmc;
                           
                            tzxx.jsdwid = js_dwid;
                            tzxx.jsdwmc = js_dwmc;
          
                        }
                        else
                        {
                            tzxx.jsdwid = model.gldwid;
                            tzxx.jsdwmc = model.gldwmc;
                            tzxx.xxtitle = "育龄妇女档案申请转入通知";
                            tzxx.xxlr = gldwmc + "于" + DateTime.Now.ToString() + "申请将" + grModel.xm + "的育龄妇女档案转入到本单位";
                            js_dwid = model.gldwid;
                        }
                        tzxx.fsrq = DateTime.Now;
                        tzxx.yxq = DateTime.Now;
                        tzxx.xxlx = "tips";
                        tzxx.zt = 0;
                        tzxx.last_modified = DateTime.Now;
                        //已读表
                        List<dm_xtgl_dw_rydm> rylist = bDmxtgldwrydm.ryidListLoad("09014", wsyhid, js_dwid);
                        List<sj_fybj_tzxx_yd> ydlist = new List<sj_fybj_tzxx_yd>();
                        foreach (var rydm in rylist)
                        {
                            var ydmodel = new sj_fybj_tzxx_yd();
                            ydmodel.yhid = wsyhid;
                            ydmodel.tzid = tzxx.tzid;
                            ydmodel.ryid = rydm.ryid;
                            ydmodel.yd = false;
                            ydmodel.zt = 0;
                            ydmodel.last_modified = DateTime.Now;

                            ydlist.Add(ydmodel);

                        }
                        listSql.Add(bSjfybjzdjl.AddSql(zdjl));
                        listSql.Add(bSjfybjtzxx.AddSql(tzxx));
                        foreach (var ydItem in ydlist)
                        {
                            listSql.Add(bSjfybjtzxxyd.AddSql(ydItem));
                        }
                        DbHelper.ExecuteSqlTran(listSql);
                        strCode = StatusCode._200;
                        strMsg = "转档成功";
                        //日志
                        Task task = new Task(() =>
                        {
                            try
                            {
                                //转档记录日志
                                bRzsjfybjzdjl.WrieteRz(zdjl, Operator, _czfs, "新增成功");
                            }
                            catch (Exception ex)
                            {
                                bRzexcption.WriteExcption("YlfnZd", ex, Operator);
                            }

                        });
                        task.Start();
                    }

                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));

        }


        //转入
        public string YlfnZr(sj_ylfn_jbzl jbzl)
        {
            ArrayList zdsql = new ArrayList();
            ArrayList listRz = new ArrayList();
            try
            {

                //当前人所在单位
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))
                {
                    string dwid = Operator.dwid;
                    dm_xtgl_dwdm dwdm = bDmxtgldwdm.GetModel(Operator.yhid, dwid);
                    string yhid = dwdm.yhid;
                    string dwmc = dwdm.mc;
                    string _czfs = JGeneral.JString.boolToCzfs(true);

                    //转档记录
                    sj_fybj_zdjl zdjl = new sj_fybj_zdjl();
                    zdjl.yhid = Operator.yhid;
                    zdjl.sjid = JImportData.GetTableid(zdjl.yhid);
                    zdjl.dyb = "sj_ylfn_jbzl";
                    zdjl.dybid = jbzl.daid;
                    zdjl.type = "zr";
                    zdjl.czsj = DateTime.Now;
                    zdjl.czjgid = Operator.dwid;
                    zdjl.czjgmc = Operator.dwmc;
                    zdjl.czr = Operator.xm;
                    zdjl.czrid = Operator.czyid;
                    zdjl.czsm = jbzl.zc_sm;
                    zdjl.zt = 0;
                    zdjl.js_dwid = Operator.dwid;
                    zdjl.js_dwmc = Operator.dwmc;
                    zdjl.js_qr = true;
                    zdjl.js_qrr = Operator.xm;
                    zdjl.js_qrrid = Operator.ryid;
                    zdjl.js_qrsj = System.DateTime.Now;
                    zdjl.js_sm = "育龄妇女档案重新纳入管理";
                    zdjl.bzsm = "育龄妇女档案重新纳入管理";
                    zdjl.js_success = true;
                    zdjl.last_modified = DateTime.Now;

                    //档案信息
                    sj_ylfn_jbzl model = bSjylfnjbzl.GetModel(Operator.yhid, jbzl.daid);
                    model.glrid = Operator.ryid;
                    model.glr = Operator.xm;
                    model.gldwid = Operator.dwid;
                    model.gldwmc = Operator.dwmc;
                    model.zc = false;
                    model.last_modified = DateTime.Now;
                    // 档案信息
                    sj_fybj_grxx grModel = bSjfybjgrxx.GetModel(Operator.yhid, model.grid);

                    string arrdqid = dwdm.dqid;

                    while (arrdqid.Length == 6 || arrdqid.Length == 9 || arrdqid.Length == 12)
                    {
                        if (arrdqid.Length == 6)
                        {
                            arrdqid = arrdqid.Substring(0, 2) + "0000," + arrdqid.Substring(0, 4) + "00," + arrdqid;
                        }
                        else if (arrdqid.Length == 9)
                        {
                            arrdqid = arrdqid.Substring(0, 2) + "0000," + arrdqid.Substring(0, 4) + "00," + arrdqid.Substring(0, 6) + "," + arrdqid;
                        }
                        else if (arrdqid.Length == 12)
                        {
                            arrdqid = arrdqid.Substring(0, 2) + "0000," + arrdqid.Substring(0, 4) + "00," + arrdqid.Substring(0, 6) + "," + arrdqid.Substring(0, 9) + "," + arrdqid;
                        }
                    }
                    grModel.jtzz_arrdqid = arrdqid;
                    zdsql.Add(bSjylfnjbzl.UpdateSql(model));
                    zdsql.Add(bSjfybjzdjl.AddSql(zdjl));
                    zdsql.Add(bSjfybjgrxx.UpdateSql(grModel));
                    JDBGeneral.DbHelper.ExecuteSqlTran(zdsql);

                    strCode = JGeneral.StatusCode._200;
                    strMsg = "转入成功";
                    listRz.Add(bRzsjylfnjbzl.WrieteRzSql(model, Operator, "edit", "更新育龄妇女档案"));
                    listRz.Add(bRzsjfybjgrxx.WrieteRzSql(grModel, Operator, "edit", "更新个人信息"));
                    listRz.Add(bRzsjfybjzdjl.WrieteRzSql(zdjl, Operator, "edit", "新增转档记录"));
                    Task task = new Task(() =>
                    {
                        try
                        {
                            JDBGeneral.DbHelper.ExecuteSqlTran(listRz);
                        }
                        catch (Exception ex)
                        {
                            bRzexcption.WriteExcption("YlfnZr", ex, Operator);
                        }
                    });
                    task.Start();
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        #endregion

        //批量转入
        public string YlfnBatchZr()
        {
            string data = request["data"];
            string dwid = Operator.dwid;
            string zc_sm = request["zc_sm"];
            try
            {
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))

                {


                    ArrayList list = new ArrayList();
                    List<sj_ylfn_jbzl> dalist = new List<sj_ylfn_jbzl>();
                    ArrayList listRz = new ArrayList();
                    JArray ja = JArray.Parse(data);

                    foreach (var j in ja)
                    {
                        //档案信息
                        string daid = j["daid"].ToString();
                        string yhid = j["yhid"].ToString();


                        string js_dwid = dwid;
                        // 查询区域id
                        dm_xtgl_dwdm dw = bDmxtgldwdm.GetModel(Operator.yhid, dwid);
                        string js_yhid = dw.yhid;
                        string js_dwmc = dw.mc;
                        //转档记录
                        sj_fybj_zdjl zdjl = new sj_fybj_zdjl();
                        zdjl.yhid = Operator.yhid;
                        zdjl.sjid = JImportData.GetTableid(zdjl.yhid);
                        zdjl.dyb = "sj_ylfn_jbzl";
                        zdjl.dybid = daid;
                        zdjl.type = "zr";
                        zdjl.czsj = DateTime.Now;
                        zdjl.czjgid = Operator.dwid;
                        zdjl.czjgmc = Operator.dwmc;
                        zdjl.czr = Operator.xm;
                        zdjl.czrid = Operator.czyid;
                        zdjl.czsm = zc_sm;
                        zdjl.zt = 0;
                        zdjl.js_dwid = Operator.dwid;
                        zdjl.js_dwmc = Operator.dwmc;
                        zdjl.js_qr = true;
                        zdjl.js_qrr = Operator.xm;
                        zdjl.js_qrrid = Operator.ryid;
                        zdjl.js_qrsj = System.DateTime.Now;
                        zdjl.js_sm = "育龄妇女档案重新纳入管理";
                        zdjl.bzsm = "育龄妇女档案重新纳入管理";
                        zdjl.js_success = true;
                        zdjl.last_modified = DateTime.Now;


                        // 档案信息

                        sj_ylfn_jbzl model = bSjylfnjbzl.GetModel(Operator.yhid, daid);
                        model.glrid = Operator.ryid;
                        model.glr = Operator.xm;
                        model.gldwid = Operator.dwid;
                        model.gldwmc = Operator.dwmc;
                        model.zc = false;
                        model.last_modified = DateTime.Now;
                        //档案个人信息
                        sj_fybj_grxx grModel = bSjfybjgrxx.GetModel(Operator.yhid, model.grid);


                        string dqid = dw.dqid;
                        while (dqid.Length == 6 || dqid.Length == 9 || dqid.Length == 12)
                        {
                            if (dqid.Length == 6)
                            {
                                dqid = dqid.Substring(0, 2) + "0000," + dqid.Substring(0, 4) + "00," + dqid;
                            }
                            else if (dqid.Length == 9)
                            {
                                dqid = dqid.Substring(0, 2) + "0000," + dqid.Substring(0, 4) + "00," + dqid.Substring(0, 6) + "," + dqid;
                            }
                            else if (dqid.Length == 12)
                            {
                                dqid = dqid.Substring(0, 2) + "0000," + dqid.Substring(0, 4) + "00," + dqid.Substring(0, 6) + "," + dqid.Substring(0, 9) + "," + dqid;
                            }
                        }
                        grModel.jtzz_arrdqid = dqid;

                        list.Add(bSjylfnjbzl.UpdateSql(model));
                        list.Add(bSjfybjzdjl.AddSql(zdjl));
                        list.Add(bSjfybjgrxx.UpdateSql(grModel));

                        listRz.Add(bRzsjylfnjbzl.WrieteRzSql(model, Operator, "edit", "更新育龄妇女档案"));
                        listRz.Add(bRzsjfybjgrxx.WrieteRzSql(grModel, Operator, "edit", "更新个人信息"));
                        listRz.Add(bRzsjfybjzdjl.WrieteRzSql(zdjl, Operator, "edit", "新增转档记录"));
                    }
                    DbHelper.ExecuteSqlTran(list);
                    strCode = StatusCode._200;
                    strMsg = "批量转入成功";
                    Task task = new Task(() =>
                    {
                        try
                        {
                            DbHelper.ExecuteSqlTran(listRz);
                        }
                        catch (Exception ex)
                        {
                            bRzexcption.WriteExcption("YlfnBatchZr", ex, Operator);
                        }
                    });
                    task.Start();
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        //阅读消息提示
        public string ReadMessage()
        {
            try
            {
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))

                {
                    string tzid = request["tzid"];
                    string ryid = request["ryid"];

                    //修改yd
                    sj_fybj_tzxx_yd model = bSjfybjtzxxyd.GetModel(Operator.yhid, tzid, ryid);
                    model.yd = true;
                    model.yd_rq = DateTime.Now;
                    model.yd_bz = "消息于" + DateTime.Now.ToString() + "由" + Operator.xm + "标识为已读状态";
                    model.last_modified = DateTime.Now;


                    bSjfybjtzxxyd.Update(model);
                    strMsg = "确认阅读";
                    strCode = StatusCode._200;

                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        //接收,这个是转移
        public string Receive()
        {
            try
            {
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))

                {
                    string tzid = request["tzid"];
                    string ryid = request["ryid"];
                    string daid = request["daid"];
                    string dwid = request["dwid"];
                    string grid = request["grid"];
                    string sjid = request["sjid"];

                    ArrayList list = new ArrayList();

                    //修改yd
                    sj_fybj_tzxx_yd ydmodel = bSjfybjtzxxyd.GetModel(Operator.yhid, tzid, ryid);
                    ydmodel.yd = true;
                    ydmodel.yd_rq = DateTime.Now;
                    ydmodel.yd_bz = "消息于" + DateTime.Now.ToString() + "由" + Operator.xm + "标识为已读状态";
                    ydmodel.last_modified = DateTime.Now;

                    //修改档案

                    sj_ylfn_jbzl jbzl = bSjylfnjbzl.GetModel(Operator.yhid, daid);
                    jbzl.glrid = Operator.ryid;
                    jbzl.glr = Operator.xm;
                    jbzl.gldwid = Operator.dwid;
                    jbzl.gldwmc = Operator.dwmc;
                    jbzl.last_modified = DateTime.Now;
                    //修改转档记录
                    sj_fybj_zdjl zdjl = bSjfybjzdjl.GetModel(Operator.yhid, sjid);
                    zdjl.js_dwid = Operator.dwid;
                    zdjl.js_dwmc = Operator.dwmc;
                    zdjl.js_qr = true;
                    zdjl.js_qrr = Operator.xm;
                    zdjl.js_qrrid = Operator.ryid;
                    zdjl.js_success = true;
                    zdjl.js_qrsj = DateTime.Now;
                    zdjl.js_sm = "育龄妇女档案纳入管理";
                    zdjl.bzsm = "育龄妇女档案纳入管理";
                    zdjl.js_success = true;
                    //个人信住地址
                    sj_fybj_grxx grModel = bSjfybjgrxx.GetModel(Operator.yhid, jbzl.grid);
                    dm_xtgl_dwdm dwdm = bDmxtgldwdm.GetModel(Operator.yhid, dwid);
                    string arrdqid = dwdm.dqid;
                    while (arrdqid.Length == 6 || arrdqid.Length == 9 || arrdqid.Length == 12)
                    {
                        if (arrdqid.Length == 6)
                        {
                            arrdqid = arrdqid.Substring(0, 2) + "0000," + arrdqid.Substring(0, 4) + "00," + arrdqid;
                        }
                        else if (arrdqid.Length == 9)
                        {
                            arrdqid = arrdqid.Substring(0, 2) + "0000," + arrdqid.Substring(0, 4) + "00," + arrdqid.Substring(0, 6) + "," + arrdqid;
                        }
                        else if (arrdqid.Length == 12)
                        {
                            arrdqid = arrdqid.Substring(0, 2) + "0000," + arrdqid.Substring(0, 4) + "00," + arrdqid.Substring(0, 6) + "," + arrdqid.Substring(0, 9) + "," + arrdqid;
                        }
                    }
                    grModel.jtzz_arrdqid = arrdqid;

                    list.Add(bSjfybjtzxxyd.UpdateSql(ydmodel));
                    list.Add(bSjylfnjbzl.UpdateSql(jbzl));
                    list.Add(bSjfybjzdjl.UpdateSql(zdjl));
                    list.Add(bSjfybjgrxx.UpdateSql(grModel));
                    DbHelper.ExecuteSqlTran(list);
                    strMsg = "确认阅读";
                    strCode = StatusCode._200;

                    list = new ArrayList();
                    list.Add(bRzsjylfnjbzl.WrieteRzSql(jbzl, Operator, "edit", "更新育龄妇女档案"));
                    list.Add(bRzsjfybjzdjl.WrieteRzSql(zdjl, Operator, "edit", "更新档案转出记录"));
                    list.Add(bRzsjfybjgrxx.WrieteRzSql(grModel, Operator, "edit", "更新个人信息"));
                    Task task = new Task(() =>
                    {
                        try
                        {
                            DbHelper.ExecuteSqlTran(list);
                        }
                        catch (Exception ex)
                        {
                            bRzexcption.WriteExcption("Receive", ex, Operator);
                        }
                    });
                    task.Start();

                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }

        //拒绝接收
        public string Refuse()
        {
            ArrayList listsql = new ArrayList();
            try
            {
                if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))

                {
                    string yhid = Operator.yhid;
                    string daid = request["daid"];
                    string fsryid = request["fsryid"];
                    string sjid = request["sjid"];
                    string jjsm = request["jjsm"];
                    string _czfs = JGeneral.JString.boolToCzfs(true);

                    sj_ylfn_jbzl model = bSjylfnjbzl.GetModel(yhid, daid);

                    if (model != null)
                    {
                        sj_fybj_grxx grModel = bSjfybjgrxx.GetModel(Operator.yhid, model.grid);
                        sj_fybj_zdjl zdjl = bSjfybjzdjl.GetModel(Operator.yhid, sjid);
                        // 确认
                        zdjl.js_dwid = Operator.dwid;
                        zdjl.js_dwmc = Operator.dwmc;
                        zdjl.js_qr = true;
                        zdjl.js_qrr = Operator.xm;
                        zdjl.js_qrrid = Operator.ryid;
                        zdjl.js_qrsj = DateTime.Now;
                        zdjl.js_success = false;
                        zdjl.js_sm = jjsm;
                        zdjl.bzsm = jjsm;

                        //发送消息
                        sj_fybj_tzxx tzxx = new sj_fybj_tzxx();
                        tzxx.yhid = Operator.dwid;
                        tzxx.tzid = JImportData.GetTableid(Operator.dwid);
                        tzxx.dyb = "sj_ylfn_jbzl";
                        tzxx.dybid = daid;
                        tzxx.fsdwid = Operator.dwid;
                        tzxx.dwid = Operator.dwid;
                        tzxx.fsdwmc = Operator.dwmc;
                        tzxx.fsryid = Operator.ryid;
                        tzxx.fsryxm = Operator.xm;
                        tzxx.jsdwid = "";
                        tzxx.jsdwmc = "";

                        tzxx.xxtitle = "拒绝接收育龄妇女档案通知";
                        tzxx.xxlr = grModel.xm + "的育龄妇女档案申请被拒绝";


                        tzxx.fsrq = DateTime.Now;
                        tzxx.yxq = DateTime.Now;
                        tzxx.xxlx = "tips";
                        tzxx.zt = 0;
                        tzxx.last_modified = DateTime.Now;
                        //已读表
                        sj_fybj_tzxx_yd ydmodel = new sj_fybj_tzxx_yd();
                        ydmodel.yhid = Operator.yhid;
                        ydmodel.tzid = tzxx.tzid;
                        ydmodel.ryid = fsryid;
                        ydmodel.yd = false;
                        ydmodel.zt = 0;
                        ydmodel.last_modified = DateTime.Now;

                        listsql.Add(bSjfybjzdjl.UpdateSql(zdjl));
                        listsql.Add(bSjfybjtzxx.AddSql(tzxx));
                        listsql.Add(bSjfybjtzxxyd.AddSql(ydmodel));

                        DbHelper.ExecuteSqlTran(listsql);
                        strCode = StatusCode._200;
                        strMsg = "发送成功";
                    }
                    else
                    {
                        strMsg = "未找到育龄妇女信息";
                    }

                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message);
            }
            return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
        }
    }
}
