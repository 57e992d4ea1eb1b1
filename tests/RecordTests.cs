/*
 * Tests the woman's record (daid) actions: creating, checking, editing, deleting, closing and
 * transferring out records, listing them, and refusing operators without permission. Each test
 * makes its own women with NewSfzhm and AddWoman, calls the handler through Api.Call, and checks
 * the JSON code and msg as well as the stored rows through Scalar. Several checks read the person
 * row (sj_fybj_grxx) and the husband row (sj_fybj_grxx_ar), which AddYlfnJbzl writes together with
 * the record.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;
using static Ylfn.Tests.Api;

namespace Ylfn.Tests
{
    public class RecordTests
    {
        [Fact]
        public void AddYlfnJbzl_CreatesWomanHusbandAndRecord_AndRefusesTheSameIdNumber()
        {
            string sfzhm = NewSfzhm();
            string daid = AddWoman(sfzhm);
            Assert.NotNull(daid);
            // The household region codes are expected to be stored as the full region name.
            Assert.Equal("广东省广州市天河区", Scalar("select hkdz_dqfhmc from dbo.sj_fybj_grxx where sfz_hm=@p0", sfzhm));
            Assert.Equal("李强", Scalar("select ar.xm from dbo.sj_fybj_grxx_ar ar join dbo.sj_fybj_grxx g on g.grid=ar.fn_grid where g.sfz_hm=@p0", sfzhm));
            // gldwid is not in the request; the test expects this unit for the default operator
            // czy01.
            Assert.Equal("4401060001", Scalar("select gldwid from dbo.sj_ylfn_jbzl where daid=@p0", daid));
            // The log row is written in the background, so Logs waits for it.
            Assert.Equal(1L, Logs("sj_ylfn_jbzl", daid, 1));

            // A second record for the same ID number must be refused with 400 and leave a single
            // person row.
            JObject again = Call("AddYlfnJbzl", "xm", "王芳", "sfz_hm", sfzhm);
            Assert.Equal("400", (string)again["code"]);
            Assert.Equal("用户已建档，请勿重复建档", (string)again["msg"]);
            Assert.Equal(1L, Scalar("select count(*) from dbo.sj_fybj_grxx where sfz_hm=@p0", sfzhm));
        }

        /// <summary>
        /// Each case changes one field of an otherwise valid request; an age of 50 falls outside
        /// the 15 to 49 range.
        /// </summary>
        [Theory]
        [InlineData("xm", "", "姓名不能为空")]
        [InlineData("dqnl", "50", "育龄妇女建档年龄需在15-49岁")]
        public void AddYlfnJbzl_RefusesAMissingFieldOrAnAgeOutOfRange(string field, string value, string msg)
        {
            string sfzhm = NewSfzhm();
            string[] kv = { "xm", "王芳", "lxdh", "1", "dqnl", "30", "sfz_hm", sfzhm, "gj", "中国", "mz", "汉族", "whcd", "大学",
                "hkdz_arrdqid", "440106", "jtzz_arrdqid", "440106" };
            // The value follows its name, so IndexOf + 1 is the value slot: for dqnl, index 4, so
            // kv[5] becomes the case's value.
            kv[System.Array.IndexOf(kv, field) + 1] = value;
            JObject r = Call("AddYlfnJbzl", kv);
            Assert.Equal("400", (string)r["code"]);
            Assert.Equal(msg, (string)r["msg"]);
            // A refused request must not leave a person row behind.
            Assert.Equal(0L, Scalar("select count(*) from dbo.sj_fybj_grxx where sfz_hm=@p0", sfzhm));
        }

        [Fact]
        public void UpdateYlfnJbzl_ChangesPersonHusbandAndRecord()
        {
            string sfzhm = NewSfzhm();
            string daid = AddWoman(sfzhm);
            // grid and ar_grid are read back so the update can name the person and husband rows it
            // changes.
            JObject p = (JObject)Call("GetGrxxDataBySfzhm", "sfz_hm", sfzhm)["data"];
            JObject r = Call("UpdateYlfnJbzl", "daid", daid, "grid", (string)p["grid"], "ar_grid", (string)p["ar_grid"], "xm", "王芳芳",
                "lxdh", "13900000000", "dqnl", "31", "sfz_hm", sfzhm, "gj", "中国", "mz", "汉族", "whcd", "大学",
                "hkdz_arrdqid", "440000,440100,440106", "jtzz_arrdqid", "440000,440100,440104", "ar_xm", "李刚");
            Assert.Equal("200", (string)r["code"]);
            Assert.Equal("王芳芳", Scalar("select xm from dbo.sj_fybj_grxx where sfz_hm=@p0", sfzhm));
            // The new home region codes must be stored under their new name.
            Assert.Equal("广东省广州市越秀区", Scalar("select jtzz_dqfhmc from dbo.sj_fybj_grxx where sfz_hm=@p0", sfzhm));
            Assert.Equal("李刚", Scalar("select xm from dbo.sj_fybj_grxx_ar where grid=@p0", (string)p["ar_grid"]));
            Assert.Equal("13900000000", Scalar("select lxdh from dbo.sj_ylfn_jbzl where daid=@p0", daid));
        }

        [Fact]
        public void DeleteYlfnJbzl_MarksTheRecordDeleted_AndAnUnknownOneIsInvalid()
        {
            string daid = AddWoman(NewSfzhm());
            Assert.Equal("200", (string)Call("DeleteYlfnJbzl", "daid", daid)["code"]);
            Assert.Equal((short)1, Scalar("select zt from dbo.sj_ylfn_jbzl where daid=@p0", daid));
            // An id with no record gives an error message rather than success.
            Assert.Equal("无效数据", (string)Call("DeleteYlfnJbzl", "daid", "nosuchid")["msg"]);
        }

        [Fact]
        public void GetGrxxDataBySfzhm_ReturnsThePersonWithTheHusband()
        {
            string sfzhm = NewSfzhm();
            AddWoman(sfzhm);
            JObject r = Call("GetGrxxDataBySfzhm", "sfz_hm", sfzhm);
            Assert.Equal("200", (string)r["code"]);
            Assert.Equal("王芳", (string)r["data"]["xm"]);
            Assert.Equal("李强", (string)r["data"]["ar_xm"]);
            // An unknown ID number gives an empty string as data.
            Assert.Equal("", (string)Call("GetGrxxDataBySfzhm", "sfz_hm", NewSfzhm())["data"]);
        }

        [Fact]
        public void YlfnJa_AndYlfnBatchJa_CloseRecords_WithAReason()
        {
            string a = AddWoman(NewSfzhm()), b = AddWoman(NewSfzhm()), c = AddWoman(NewSfzhm());
            // Closing without ja_yy is refused; the batch form below needs the reason just the
            // same.
            Assert.Equal("结案原因不能为空", (string)Call("YlfnJa", "daid", a)["msg"]);
            Assert.Equal("200", (string)Call("YlfnJa", "daid", a, "ja_yy", "迁出", "ja_rq", "2026-12-01")["code"]);
            Assert.Equal("迁出", Scalar("select ja_yy from dbo.sj_ylfn_jbzl where daid=@p0 and ja=1 and ja_rq='2026-12-01'", a));

            string data = new JArray(new JObject { ["daid"] = b }, new JObject { ["daid"] = c }).ToString();
            Assert.Equal("结案原因不能为空", (string)Call("YlfnBatchJa", "data", data)["msg"]);
            // One reason given once applies to every daid in the data array.
            Assert.Equal("200", (string)Call("YlfnBatchJa", "data", data, "ja_yy", "超龄")["code"]);
            Assert.Equal(2L, Scalar("select count(*) from dbo.sj_ylfn_jbzl where daid in (@p0,@p1) and ja=1 and ja_yy='超龄'", b, c));
        }

        [Fact]
        public void YlfnZc_AndYlfnBatchZc_TransferRecordsOut_WithAReason()
        {
            string a = AddWoman(NewSfzhm()), b = AddWoman(NewSfzhm());
            Assert.Equal("转出原因不能为空", (string)Call("YlfnZc", "daid", a)["msg"]);
            // The single transfer sends its reason as zc_sm, while the batch one sends zcyy; both
            // are expected in zc_sm.
            Assert.Equal("200", (string)Call("YlfnZc", "daid", a, "zc_sm", "外迁", "zc_rq", "2026-12-02")["code"]);
            Assert.Equal("外迁", Scalar("select zc_sm from dbo.sj_ylfn_jbzl where daid=@p0 and zc=1", a));

            string data = new JArray(new JObject { ["daid"] = b }).ToString();
            Assert.Equal("转出原因不能为空", (string)Call("YlfnBatchZc", "data", data)["msg"]);
            Assert.Equal("200", (string)Call("YlfnBatchZc", "data", data, "zcyy", "随夫迁出")["code"]);
            Assert.Equal("随夫迁出", Scalar("select zc_sm from dbo.sj_ylfn_jbzl where daid=@p0 and zc=1", b));
        }

        [Fact]
        public void GetYlfnList_ListsManagedDueAndTransferredOutRecords_WithItsFilters()
        {
            // b gets a different home region and is then transferred out, so it must move from the
            // managed list to the transferred list.
            string sa = NewSfzhm(), a = AddWoman(sa), sb = NewSfzhm(), b = AddWoman(sb, jtzz: "440000,440100,440104");
            Call("YlfnZc", "daid", b, "zc_sm", "外迁");
            // list picks one named list (zgdata, dsfdata or zcdata) from the response; has checks
            // whether it holds a daid.
            System.Func<string, string[], JArray> list = (name, kv) => (JArray)Call("GetYlfnList", kv)["data"][name];
            System.Func<JArray, string, bool> has = (rows, daid) => rows.Any(r => (string)r["daid"] == daid);

            Assert.True(has(list("zgdata", new[] { "sfz_hm", sa }), a));
            Assert.True(has(list("dsfdata", new[] { "sfz_hm", sa }), a));
            Assert.True(has(list("zcdata", new[] { "sfz_hm", sb }), b));
            Assert.False(has(list("zgdata", new[] { "sfz_hm", sb }), b));
            Assert.True(has(list("zgdata", new[] { "xm", "王", "dztype", "xzz", "dz", "广东省广州市天河区", "ja", "0" }), a));
            // The home-address filter on the transferred list must leave out b, whose home region
            // differs.
            Assert.False(has(list("zcdata", new[] { "dztype", "xzz", "dz", "广东省广州市天河区" }), b));
            // Asking for the managed list only (zt=zg) leaves the due list null.
            Assert.Null(Call("GetYlfnList", "zt", "zg")["data"]["dsfdata"]);

            // A follow-up whose next appointment lies 30 days ahead takes a off the due list.
            Call("AddYlfnSfjl", "daid", a, "sffs", "电话", "sfysid", "r0101", "sfsm", "好", "sfrq", "2026-01-01", "yyrq", System.DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"));
            Assert.False(has(list("dsfdata", new[] { "sfz_hm", sa }), a));
            // A newer follow-up with a fixed appointment date puts a back, so the due list follows
            // the latest follow-up.
            Call("AddYlfnSfjl", "daid", a, "sffs", "电话", "sfysid", "r0101", "sfsm", "好", "sfrq", "2026-02-01", "yyrq", "2026-03-01");
            Assert.True(has(list("dsfdata", new[] { "sfz_hm", sa }), a));
        }

        [Fact]
        public void AnOperatorWithoutThePermission_OrNoOperator_OrAnUnknownAction_IsRefused()
        {
            string sfzhm = NewSfzhm();
            // czy02 lacks add permission on the screening table, and the message names that table.
            JObject r = Call("AddYqsc", "czyid", "czy02", "xm", "王芳", "sfz_hm", sfzhm);
            Assert.Equal("400", (string)r["code"]);
            Assert.Equal("没有sj_yqgl_jbzl的add权限", (string)r["msg"]);
            // An operator id with no match is refused too, and neither call may create a person
            // row.
            Assert.Equal("400", (string)Call("AddYlfnJbzl", "czyid", "nobody", "sfz_hm", sfzhm)["code"]);
            Assert.Equal(0L, Scalar("select count(*) from dbo.sj_fybj_grxx where sfz_hm=@p0", sfzhm));
            Assert.Equal("400", (string)Call("NoSuchAction")["code"]);
        }
    }
}
