/*
 * Tests the pregnancy screening actions: adding with numbering, editing, stopping, marking as
 * recorded, deleting, the filtered screening lists and screening follow-ups. Each test makes its
 * screenings through AddScreening with a new ID number and the shared last menstrual date Lmp,
 * then checks the handler's msg and the stored rows. List reads one named list from GetYqscList.
 * The numbering checks rely on tests running one at a time, as set in Api.cs, since they expect
 * consecutive numbers.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;
using static Ylfn.Tests.Api;

namespace Ylfn.Tests
{
    public class ScreeningTests
    {
        /// <summary>
        /// Kept a fixed 100 days before today, so the pregnancy is always current and the
        /// gestational age in follow-ups stays known.
        /// </summary>
        static readonly string Lmp = DateTime.Today.AddDays(-100).ToString("yyyy-MM-dd");

        static JArray List(string name, params string[] kv)
        {
            return (JArray)Call("GetYqscList", kv)["data"][name];
        }

        [Fact]
        public void AddYqsc_NumbersScreenings_AndMakesARecordOnlyForANewWoman()
        {
            string s1 = NewSfzhm(), s2 = NewSfzhm();
            // Without mcyj the screening must be refused.
            Assert.Equal("末次月经不能为空", (string)Call("AddYqsc", "xm", "赵敏", "lxdh", "1", "sfz_hm", s1, "gj", "中国", "mz", "汉族", "whcd", "高中",
                "hkdz_arrdqid", "440106", "jtzz_arrdqid", "440106")["msg"]);
            string y1 = AddScreening(s1, Lmp);
            Assert.NotNull(y1);
            string bh1 = (string)Scalar("select yqbh from dbo.sj_yqgl_jbzl where yqid=@p0", y1);
            // yqbh is 440106, the current year and six digits, e.g. 440106 followed by the year
            // and 000123.
            Assert.Matches("^440106" + DateTime.Now.Year + @"\d{6}$", bh1);
            Assert.Equal("天河区妇幼保健院", Scalar("select yxjdyy from dbo.sj_yqgl_jbzl where yqid=@p0 and jd=0 and gl_zz=0", y1));
            // A screening of a woman with no record also creates her record, with the age the test
            // expects from AddScreening's birth date.
            Assert.Equal((short)31, Scalar("select dqnl from dbo.vw_ylfn_jbzl_cx where sfz_hm=@p0", s1));

            string daid = AddWoman(s2);
            JObject p = (JObject)Call("GetGrxxDataBySfzhm", "sfz_hm", s2)["data"];
            // Passing grid and ar_grid links the screening to the existing person and husband
            // instead of creating new ones.
            string y2 = AddScreening(s2, Lmp, "grid", (string)p["grid"], "ar_grid", (string)p["ar_grid"]);
            // The next screening takes the previous number plus one.
            Assert.Equal((long.Parse(bh1) + 1).ToString(), Scalar("select yqbh from dbo.sj_yqgl_jbzl where yqid=@p0", y2));
            // The woman still has exactly one record, and her person row takes the screening's
            // name.
            Assert.Equal(1L, Scalar("select count(*) from dbo.vw_ylfn_jbzl_cx where sfz_hm=@p0", s2));
            Assert.Equal("赵敏", Scalar("select xm from dbo.sj_fybj_grxx where sfz_hm=@p0", s2));

            Assert.Equal("已建档标记成功", (string)Call("YqscJdbj", "yqid", y1, "jdyy", "市一院", "jdys", "刘医生")["msg"]);
            string y3 = AddScreening(NewSfzhm(), Lmp);
            // Marking y1 as recorded does not change numbering: the third screening gets the first
            // number plus two.
            Assert.Equal((long.Parse(bh1) + 2).ToString(), Scalar("select yqbh from dbo.sj_yqgl_jbzl where yqid=@p0", y3));
        }

        [Fact]
        public void UpdateYqsc_ChangesTheScreeningAndThePerson()
        {
            string s = NewSfzhm(), yqid = AddScreening(s, Lmp);
            JObject p = (JObject)Call("GetGrxxDataBySfzhm", "sfz_hm", s)["data"];
            string[] kv = { "yqid", yqid, "grid", (string)p["grid"], "ar_grid", (string)p["ar_grid"], "xm", "赵敏敏", "lxdh", "13711111111", "sfz_hm", s,
                "gj", "中国", "mz", "汉族", "whcd", "高中", "hkdz_arrdqid", "440106", "jtzz_arrdqid", "440104", "mcyj", Lmp, "ycq", "2027-03-01",
                "djfs", "上门", "gwyq", "true", "hyjh", "计划内", "yc", "2", "cc", "1", "yxjdyyid", "4401040001" };
            Assert.Equal("修改成功", (string)Call("UpdateYqsc", kv)["msg"]);
            Assert.Equal("越秀区妇幼保健院", Scalar("select yxjdyy from dbo.sj_yqgl_jbzl where yqid=@p0 and yc=2 and gwyq=1 and lxdh='13711111111'", yqid));
            Assert.Equal("广东省广州市越秀区", Scalar("select jtzz_dqfhmc from dbo.sj_fybj_grxx where sfz_hm=@p0 and xm='赵敏敏'", s));

            Assert.Equal("已建档标记成功", (string)Call("YqscJdbj", "yqid", yqid, "jdyy", "市一院", "jdys", "刘医生")["msg"]);
            // The last value is yxjdyyid; it is set to "-" after the screening is marked as
            // recorded.
            kv[kv.Length - 1] = "-";
            Assert.Equal("修改成功", (string)Call("UpdateYqsc", kv)["msg"]);
            // With "-" the id is stored as sent while the hospital name set before is kept.
            Assert.Equal("越秀区妇幼保健院", Scalar("select yxjdyy from dbo.sj_yqgl_jbzl where yqid=@p0 and yxjdyyid='-'", yqid));
        }

        [Fact]
        public void StopYqsc_AndBatchStopYqsc_EndManagement()
        {
            string a = AddScreening(NewSfzhm(), Lmp), b = AddScreening(NewSfzhm(), Lmp);
            Assert.Equal("终止成功", (string)Call("StopYqsc", "yqid", a, "gl_zz_yy", "流产")["msg"]);
            // The reason goes to gl_zzsm, and the stopping person is filled in though the request
            // names none.
            Assert.Equal("流产", Scalar("select gl_zzsm from dbo.sj_yqgl_jbzl where yqid=@p0 and gl_zz=1 and gl_zzr='张医生'", a));
            string data = new JArray(new JObject { ["yqid"] = b }).ToString();
            // The batch stop needs the same reason.
            Assert.Equal("终止原因不能为空", (string)Call("BatchStopYqsc", "data", data)["msg"]);
            Assert.Equal("终止成功", (string)Call("BatchStopYqsc", "data", data, "gl_zz_yy", "外迁")["msg"]);
            Assert.Equal("外迁", Scalar("select gl_zzsm from dbo.sj_yqgl_jbzl where yqid=@p0 and gl_zz=1", b));

            // A stopped screening moves to the stopped list and leaves the managed list.
            Assert.Contains(List("zzgldata"), r => (string)r["yqid"] == a);
            Assert.DoesNotContain(List("zgdata"), r => (string)r["yqid"] == a);
        }

        [Fact]
        public void YqscJdbj_AndYqscBatchJdbj_MarkScreeningsAsRecorded()
        {
            string a = AddScreening(NewSfzhm(), Lmp), b = AddScreening(NewSfzhm(), Lmp);
            // djddata holds screenings not yet marked as recorded.
            Assert.Contains(List("djddata"), r => (string)r["yqid"] == a);
            // The single mark needs both jdyy and jdys; the batch mark below is sent with neither.
            Assert.Equal("建档医生不能为空", (string)Call("YqscJdbj", "yqid", a, "jdyy", "市一院")["msg"]);
            Assert.Equal("已建档标记成功", (string)Call("YqscJdbj", "yqid", a, "jdyy", "市一院", "jdys", "刘医生")["msg"]);
            Assert.Equal("刘医生", Scalar("select jdys from dbo.sj_yqgl_jbzl where yqid=@p0 and jd=1 and jdyy='市一院'", a));
            Assert.DoesNotContain(List("djddata"), r => (string)r["yqid"] == a);

            Assert.Equal("已建档标记成功", (string)Call("YqscBatchJdbj", "data", new JArray(new JObject { ["yqid"] = b }).ToString())["msg"]);
            Assert.Equal((short)1, Scalar("select jd from dbo.sj_yqgl_jbzl where yqid=@p0", b));
        }

        [Fact]
        public void DeleteYqsc_HidesTheScreening_AndGetYqscListFilters()
        {
            string s = NewSfzhm(), a = AddScreening(s, Lmp);
            Assert.Single(List("zgdata", "sfz_hm", s));
            Assert.Single(List("dsfdata", "sfz_hm", s));
            // AddScreening sends gwyq false, so filtering for gwyq 1 gives nothing.
            Assert.Empty(List("zgdata", "sfz_hm", s, "gwyq", "1"));
            // The household address matches its region name; the home-address filter on another
            // region must not.
            Assert.Contains(List("zgdata", "xm", "赵", "dztype", "hkd", "dz", "广东省广州市天河区"), r => (string)r["yqid"] == a);
            Assert.DoesNotContain(List("zgdata", "dztype", "xzz", "dz", "广东省广州市越秀区"), r => (string)r["yqid"] == a);

            Assert.Equal("删除成功", (string)Call("DeleteYqsc", "yqid", a)["msg"]);
            // Delete is soft: zt becomes 1 and the screening leaves the list.
            Assert.Equal((short)1, Scalar("select zt from dbo.sj_yqgl_jbzl where yqid=@p0", a));
            Assert.Empty(List("zgdata", "sfz_hm", s));
        }

        [Fact]
        public void ScreeningFollowUps_AreAddedWithTheirNotice_Edited_Listed_AndDeleted()
        {
            string s = NewSfzhm(), yqid = AddScreening(s, Lmp);
            string[] kv = { "yqid", yqid, "sfz_hm", s, "sffs", "电话", "sfysid", "r0102", "sfsm", "情况良好", "sfrq", "2026-12-01", "yyrq", "2027-01-05" };
            // Without yqgl the follow-up is refused.
            Assert.Equal("异常情况不能为空", (string)Call("AddYqscSfjl", kv)["msg"]);
            Assert.Equal("新增成功", (string)Call("AddYqscSfjl", kv.Concat(new[] { "yqgl", "无" }).ToArray())["msg"]);
            string sjid = (string)Scalar("select sjid from dbo.sj_yqgl_sfb where dybid=@p0", yqid);
            // yz is weeks+days from Lmp to today: 100 days = 14 × 7 + 2, so 14+2 with yz2 = 14.
            Assert.Equal("14+2", Scalar("select yz from dbo.sj_yqgl_sfb where sjid=@p0 and yz2=14 and sfys='陈护士'", sjid));
            // The notice row names its source table in dyb.
            Assert.Equal(DateTime.Parse("2027-01-05"), Scalar("select yyrq from dbo.sj_fybj_yytz where dybid=@p0 and dyb='sj_yqgl_sfb'", sjid));
            Assert.Equal(1L, Scalar("select count(*) from dbo.vw_ylfn_sfb_cx where sfz_hm=@p0", s));

            string yyid = (string)Scalar("select yyid from dbo.sj_fybj_yytz where dybid=@p0", sjid);
            // The update passes yyid so that notice row is changed, and the expected reply is the
            // add message.
            Assert.Equal("新增成功", (string)Call("UpdateYqscSfjl", "sjid", sjid, "yyid", yyid, "sffs", "上门", "sfysid", "r0101", "sfsm", "复查",
                "yqgl", "无", "sfrq", "2026-12-02", "yyrq", "2027-02-01", "fileList", new JArray(new JObject { ["thumbUrl"] = "data:image/png;base64,iVBORw==" }).ToString())["msg"]);
            Assert.Equal("上门", Scalar("select sffs from dbo.sj_yqgl_sfb where sjid=@p0 and sfys='张医生'", sjid));
            Assert.Equal(DateTime.Parse("2027-02-01"), Scalar("select yyrq from dbo.sj_fybj_yytz where yyid=@p0", yyid));

            string photo = (string)Scalar("select sjid from dbo.sj_photo_sfdj where dybid=@p0 and dyb='sj_yqgl_sfb'", sjid);
            // czy02 may not delete the photo, and the permission checked is delete on the
            // screening table.
            Assert.Equal("没有sj_yqgl_jbzl的delete权限", (string)Call("DeleteImg", "czyid", "czy02", "sjid", photo)["msg"]);
            Assert.Equal("删除成功", (string)Call("DeleteImg", "sjid", photo)["msg"]);

            Assert.Single((JArray)Call("GetYqscSfjlList", "xm", "赵敏", "sffs", "上门")["data"], r => (string)r["sjid"] == sjid);
            JArray byYqid = (JArray)Call("GetYqscSfjlByYqid", "yqid", yqid)["data"];
            Assert.Equal(s, (string)byYqid.Single()["sfz_hm"]);
            // Moving the follow-up to another unit hides it from czy01's list; the unit is
            // restored so the delete below still works.
            Scalar("update dbo.sj_yqgl_sfb set yhid='4401040001' where sjid=@p0", sjid);
            Assert.DoesNotContain((JArray)Call("GetYqscSfjlList")["data"], r => (string)r["sjid"] == sjid);
            Scalar("update dbo.sj_yqgl_sfb set yhid='4401060001' where sjid=@p0", sjid);

            Assert.Equal("删除成功", (string)Call("DeleteYqscSfjl", "sjid", sjid)["msg"]);
            Assert.Empty((JArray)Call("GetYqscSfjlByYqid", "yqid", yqid)["data"]);
            // After delete the follow-up is gone from both lists.
            Assert.DoesNotContain((JArray)Call("GetYqscSfjlList")["data"], r => (string)r["sjid"] == sjid);
        }
    }
}
