/*
 * Tests the follow-up actions of the handler end to end. Each test makes a fresh woman with
 * AddWoman and a new ID number, sends actions through Api.Call, and checks both the returned msg
 * and the rows written. Visit builds a complete follow-up request, and Sfb reads back the newest
 * follow-up id of a record so later steps can target it. The tests rely on rows already in the
 * database, such as the stock row kc01, operators czy01 and czy02 and the staff ids r0101 and
 * r0102.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Ylfn.Tests.Api;

namespace Ylfn.Tests
{
    public class FollowUpTests
    {
        /// <summary>
        /// Extra pairs in more are appended to the fixed pairs, not merged, so a name in more is
        /// sent in addition to these. A czyid in more still replaces the default operator, because
        /// Call looks for czyid anywhere in the array.
        /// </summary>
        static string[] Visit(string daid, string sfzhm, params string[] more)
        {
            return new[] { "daid", daid, "sfz_hm", sfzhm, "sffs", "电话", "sfysid", "r0102", "sfsm", "一切正常", "sfrq", "2026-12-10", "yyrq", "2027-03-10" }
                .Concat(more).ToArray();
        }

        /// <summary>
        /// Ordering by last_modified means that, after a second AddYlfnSfjl for the same daid, this
        /// returns the newer follow-up.
        /// </summary>
        static string Sfb(string daid)
        {
            return (string)Scalar("select sjid from dbo.sj_ylfn_sfb where dybid=@p0 order by last_modified desc limit 1", daid);
        }

        [Fact]
        public void YlfnFollowUps_AreAddedWithTheirNotice_Edited_Listed_AndDeleted()
        {
            string s = NewSfzhm(), daid = AddWoman(s);
            // This request has no sfysid, so it must be refused with the empty-staff message
            // before anything is written.
            Assert.Equal("随访人员不能为空", (string)Call("AddYlfnSfjl", "daid", daid, "sffs", "电话")["msg"]);
            Assert.Equal("新增成功", (string)Call("AddYlfnSfjl", Visit(daid, s))["msg"]);
            string sjid = Sfb(daid);
            // Only the staff id r0102 is sent; the expected staff name is looked up from it, and
            // yqdj stays 0 because no pregnancy flag was sent.
            Assert.Equal("陈护士", Scalar("select sfys from dbo.sj_ylfn_sfb where sjid=@p0 and sffs='电话' and yqdj=0", sjid));
            // The yyrq of the visit must also produce a notice row keyed by the follow-up's sjid
            // (dybid) and the woman's daid.
            Assert.Equal(DateTime.Parse("2027-03-10"), Scalar("select yyrq from dbo.sj_fybj_yytz where dybid=@p0 and daid=@p1", sjid, daid));

            Assert.Equal("修改成功", (string)Call("UpdateYlfnSfjl", "sjid", sjid, "sffs", "上门", "sfysid", "r0101", "sfsm", "复查", "sfrq", "2026-12-11", "yyrq", "2027-04-01")["msg"]);
            // The new staff id r0101 is expected to resolve to a different name, showing the
            // update redoes the lookup.
            Assert.Equal(DateTime.Parse("2026-12-11"), Scalar("select sfrq from dbo.sj_ylfn_sfb where sjid=@p0 and sffs='上门' and sfys='张医生'", sjid));

            // Single() fails if the update added a row instead of changing the existing one.
            Assert.Equal("上门", (string)((JArray)Call("GetYlfnSfjlByDaid", "daid", daid)["data"]).Single()["sffs"]);
            // The address filter matches because AddWoman's household region codes resolve to this
            // name.
            Assert.Contains((JArray)Call("GetYlfnSfjlList", "xm", "王", "sffs", "上门", "dztype", "hkd", "dz", "广东省广州市天河区")["data"], r => (string)r["sjid"] == sjid);
            Assert.DoesNotContain((JArray)Call("GetYlfnSfjlList", "sfysid", "r0102")["data"], r => (string)r["sjid"] == sjid);
            // A record made by operator czy02 must be listed for czy02 and hidden from the default
            // czy01.
            string t = NewSfzhm(), other = AddWoman(t, "czy02");
            Assert.Equal("新增成功", (string)Call("AddYlfnSfjl", Visit(other, t, "czyid", "czy02"))["msg"]);
            Assert.Contains((JArray)Call("GetYlfnSfjlList", "czyid", "czy02")["data"], r => (string)r["dybid"] == other);
            Assert.DoesNotContain((JArray)Call("GetYlfnSfjlList")["data"], r => (string)r["dybid"] == other);

            Assert.Equal("删除成功", (string)Call("DeleteYlfnSfjl", "sjid", sjid)["msg"]);
            // Delete is soft: the row stays with zt set to 1, and both lists below must then leave
            // it out.
            Assert.Equal((short)1, Scalar("select zt from dbo.sj_ylfn_sfb where sjid=@p0", sjid));
            Assert.Empty((JArray)Call("GetYlfnSfjlByDaid", "daid", daid)["data"]);
            Assert.DoesNotContain((JArray)Call("GetYlfnSfjlList")["data"], r => (string)r["sjid"] == sjid);
        }

        [Fact]
        public void FollowUpPhotos_AreSaved_Listed_AndDeleted()
        {
            string s = NewSfzhm(), daid = AddWoman(s);
            // The image is sent as a data URL, so the handler has to strip the prefix and decode
            // the base64 before saving.
            string img = "data:image/png;base64," + Convert.ToBase64String(new byte[] { 137, 80, 78, 71 });
            Call("AddYlfnSfjl", Visit(daid, s, "fileList", new JArray(new JObject { ["thumbUrl"] = img, ["url"] = "" }).ToString()));
            JObject photo = (JObject)((JArray)Call("ViewImg", "sjid", Sfb(daid))["data"]).Single();
            // The saved file is named after the photo's own sjid, under upload/Ylfnsf/ in the
            // application's base directory.
            Assert.Equal("upload/Ylfnsf/" + photo["sjid"] + ".png", (string)photo["url"]);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)photo["url"])));
            // A follow-up carrying photos must still get its notice row.
            Assert.NotNull(Scalar("select yyid from dbo.sj_fybj_yytz where dybid=@p0", Sfb(daid)));

            Assert.Equal("删除成功", (string)Call("DeleteImg", "sjid", (string)photo["sjid"])["msg"]);
            Assert.Equal((short)1, Scalar("select zt from dbo.sj_photo_sfdj where sjid=@p0", (string)photo["sjid"]));
            Assert.Empty((JArray)Call("ViewImg", "sjid", Sfb(daid))["data"]);
        }

        [Fact]
        public void Yqdj_RegistersThePregnancy_WhenAFollowUpIsAddedOrEdited()
        {
            string s = NewSfzhm(), daid = AddWoman(s);
            string[] preg = { "yqdj", "true", "cc", "0", "ycq", "2027-05-01", "djfs", "随访", "hyjh", "计划内", "gwyq", "true", "mcyj", "2026-08-01", "yxjdyyid", "4401040001" };
            // preg leaves out yc, so registering the pregnancy must be refused.
            Assert.Equal("孕次不能为空", (string)Call("AddYlfnSfjl", Visit(daid, s, preg))["msg"]);
            Assert.Equal("新增成功", (string)Call("AddYlfnSfjl", Visit(daid, s, preg.Concat(new[] { "yc", "1" }).ToArray()))["msg"]);
            // With yc added, the woman's state changes and a pregnancy row is created carrying her
            // name from the woman's record and the hospital name looked up from yxjdyyid.
            Assert.Equal("发现孕情", Scalar("select stateinfo from dbo.sj_ylfn_jbzl where daid=@p0", daid));
            Assert.Equal("越秀区妇幼保健院", Scalar("select y.yxjdyy from dbo.sj_yqgl_jbzl y join dbo.sj_ylfn_jbzl j on j.grid=y.grid where j.daid=@p0 and y.yc=1 and y.ycq='2027-05-01' and y.xm='王芳' and y.gwyq=1", daid));
            Assert.Equal((short)1, Scalar("select yqdj from dbo.sj_ylfn_sfb where dybid=@p0", daid));

            // The same registration is checked through UpdateYlfnSfjl on a follow-up that was
            // first added without it.
            string t = NewSfzhm(), edited = AddWoman(t);
            Call("AddYlfnSfjl", Visit(edited, t));
            Assert.Equal("修改成功", (string)Call("UpdateYlfnSfjl", Visit(edited, t, preg.Concat(new[] { "yc", "1", "sjid", Sfb(edited) }).ToArray()))["msg"]);
            Assert.Equal(1L, Scalar("select count(*) from dbo.sj_yqgl_jbzl y join dbo.sj_ylfn_jbzl j on j.grid=y.grid and j.stateinfo='发现孕情' where j.daid=@p0 and y.gwyq=1", edited));
            Assert.Equal((short)1, Scalar("select yqdj from dbo.sj_ylfn_sfb where dybid=@p0", edited));
        }

        [Fact]
        public void Wzff_HandsOutSuppliesOnce_FromTheStock_WhenAddingOrEditingAFollowUp()
        {
            string s = NewSfzhm(), daid = AddWoman(s);
            string[] wzff = { "wzff", "true", "kcid", "kc01", "sl", "2", "fflx", "免费" };
            // Stock is read first so the checks depend on the change, not on the starting amount.
            int stock = (int)Scalar("select sl from dbo.sj_wz_kcb where kcid='kc01'");
            Assert.Equal("新增成功", (string)Call("AddYlfnSfjl", Visit(daid, s, wzff))["msg"]);
            string sjid = Sfb(daid);
            Assert.Equal(2, Scalar("select sl from dbo.sj_wz_ff where dybid=@p0 and wzmc='叶酸片' and xm='王芳' and fflx='免费'", sjid));
            Assert.Equal(stock - 2, Scalar("select sl from dbo.sj_wz_kcb where kcid='kc01'"));
            Assert.Equal(daid, Scalar("select dybid from dbo.sj_wz_ffsf where sfbid=@p0", sjid));

            Call("AddYlfnSfjl", Visit(daid, s));
            string plain = Sfb(daid);
            string[] edit = { "sjid", plain, "sffs", "上门", "sfysid", "r0101", "sfsm", "复查", "sfrq", "2026-12-11", "yyrq", "2027-04-01", "daid", daid };
            Assert.Equal("修改成功", (string)Call("UpdateYlfnSfjl", edit.Concat(wzff).ToArray())["msg"]);
            // The same update is sent twice; stock goes S to S-2 after the add, S-4 after the
            // first update, and must stay S-4 after the second, with one supply row.
            Assert.Equal("修改成功", (string)Call("UpdateYlfnSfjl", edit.Concat(wzff).ToArray())["msg"]);
            Assert.Equal(1L, Scalar("select count(*) from dbo.sj_wz_ff where dybid=@p0", plain));
            Assert.Equal(stock - 4, Scalar("select sl from dbo.sj_wz_kcb where kcid='kc01'"));
        }

        [Fact]
        public void YlfnBatchSf_AddsAFollowUpToEachRecord()
        {
            string a = AddWoman(NewSfzhm()), b = AddWoman(NewSfzhm());
            JObject r = Call("YlfnBatchSf", "data", new JArray(new JObject { ["daid"] = a }, new JObject { ["daid"] = b }).ToString(),
                "sffs", "电话", "sfysid", "r0101", "sfsm", "批量", "sfrq", "2026-12-12", "yyrq", "2027-03-12");
            Assert.Equal("批量随访成功", (string)r["msg"]);
            Assert.Equal(2L, Scalar("select count(*) from dbo.sj_ylfn_sfb where dybid in (@p0,@p1) and sfsm='批量' and sfys='张医生'", a, b));
            // Logs polls up to 50 times, 100 ms apart, for the background log row of b's
            // follow-up.
            Assert.Equal(1L, Logs("sj_ylfn_sfb", Sfb(b), 1));
        }

        [Fact]
        public void GetYcfJbzlBySfzhm_ReturnsTheMaternalRecord()
        {
            string s = NewSfzhm();
            // The maternal row is inserted directly, since no action in these tests creates one.
            Scalar("insert into dbo.sj_ycf_jbzl (ycfid, yhid, xm, sfz_hm, zt) values (@p0, '4401060001', '周丽', @p1, 0)", "ycf" + s, s);
            Assert.Equal("周丽", (string)Call("GetYcfJbzlBySfzhm", "sfz_hm", s)["data"]["xm"]);
            // An unknown ID number gives an empty string as data, not null.
            Assert.Equal("", (string)Call("GetYcfJbzlBySfzhm", "sfz_hm", NewSfzhm())["data"]);
        }
    }
}
