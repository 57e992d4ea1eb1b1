/*
 * Tests moving records between unit A and unit B: sending a record to another unit, the receiver
 * accepting or refusing it, asking to take a record in, and the batch forms of these steps. Each
 * test makes new records, calls actions, then checks the response and the rows written to the
 * transfer table dbo.sj_fybj_zdjl, the notice table dbo.sj_fybj_tzxx and its per-staff read flags
 * in dbo.sj_fybj_tzxx_yd. Notice finds one record's notice in an operator's list. Its tzid, ryid
 * and sjid must be read before Receive or Refuse can be called.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;
using static Ylfn.Tests.Api;

namespace Ylfn.Tests
{
    /// <summary>Unit A (4401060001, czy01, staff r0101 r0102) and unit B (4401040001, czy02, staff r0401).</summary>
    public class TransferTests
    {
        const string A = "4401060001", B = "4401040001";

        /// <summary>
        /// SingleOrDefault gives null when the list has no notice for daid and throws when it has
        /// two, so a duplicate notice also fails the test.
        /// </summary>
        static JObject Notice(string list, string czyid, string daid)
        {
            return Call(list, "czyid", czyid)["data"].Cast<JObject>().SingleOrDefault(n => (string)n["dybid"] == daid);
        }

        [Fact]
        public void YlfnZd_ToAnotherUnit_NotifiesItsStaff_WhoReceiveTheRecord()
        {
            string sfzhm = NewSfzhm(), daid = AddWoman(sfzhm);
            // Leaving out js_dwid is rejected before anything is written.
            Assert.Equal("转档机构不能为空", (string)Call("YlfnZd", "daid", daid, "operation", "zd")["msg"]);
            Assert.Equal("200", (string)Call("YlfnZd", "daid", daid, "operation", "zd", "js_dwid", B, "zc_sm", "搬家")["code"]);
            // js_qr=0 marks the transfer as sent but not yet answered.
            Assert.Equal(B, Scalar("select js_dwid from dbo.sj_fybj_zdjl where dybid=@p0 and type='zd' and js_qr=0 and czsm='搬家'", daid));
            Assert.Equal(B, Scalar("select jsdwid from dbo.sj_fybj_tzxx where dybid=@p0", daid));
            // Only B's single staff member gets an unread flag; A's staff do not.
            Assert.Equal("r0401", Scalar("select string_agg(ryid,',') from dbo.sj_fybj_tzxx_yd yd join dbo.sj_fybj_tzxx t on t.tzid=yd.tzid where t.dybid=@p0 and yd.yd=0", daid));
            Assert.Null(Notice("GetYlfnZdList", "czy01", daid));

            JObject n = Notice("GetYlfnZdList", "czy02", daid);
            Assert.Equal("王芳", (string)n["xm"]);
            // The ids come from B's notice, so the accept step depends on the list lookup above.
            JObject r = Call("Receive", "czyid", "czy02", "tzid", (string)n["tzid"], "ryid", (string)n["ryid"], "daid", daid, "dwid", B, "sjid", (string)n["sjid"]);
            Assert.Equal("200", (string)r["code"]);
            // Accepting moves the managing unit to B and sets the home address area to B's
            // district codes.
            Assert.Equal(B, Scalar("select gldwid from dbo.sj_ylfn_jbzl where daid=@p0", daid));
            Assert.Equal("440000,440100,440104", Scalar("select jtzz_arrdqid from dbo.sj_fybj_grxx where sfz_hm=@p0", sfzhm));
            // The literal is cast to short because Assert.Equal compares it with Scalar's boxed
            // result as objects, and a boxed int would not equal a boxed short.
            Assert.Equal((short)1, Scalar("select js_qr from dbo.sj_fybj_zdjl where sjid=@p0", (string)n["sjid"]));
            Assert.Equal((short)1, Scalar("select yd from dbo.sj_fybj_tzxx_yd where tzid=@p0", (string)n["tzid"]));
            // Once it is read, the notice leaves B's list.
            Assert.Null(Notice("GetYlfnZdList", "czy02", daid));
        }

        [Fact]
        public void Refuse_AnswersTheSender_AndClosesTheTransfer_WhichTheSenderReads()
        {
            string daid = AddWoman(NewSfzhm());
            Call("YlfnZd", "daid", daid, "operation", "zd", "js_dwid", B, "zc_sm", "搬家");
            JObject n = Notice("GetYlfnZdList", "czy02", daid);
            // fsryid names A's sender, who should receive the refusal notice.
            JObject r = Call("Refuse", "czyid", "czy02", "daid", daid, "fsryid", "r0101", "sjid", (string)n["sjid"], "jjsm", "不在辖区");
            Assert.Equal("发送成功", (string)r["msg"]);
            // js_qr=1 with js_success=0 records an answered but refused transfer, together with
            // its reason.
            Assert.Equal("不在辖区", Scalar("select js_sm from dbo.sj_fybj_zdjl where sjid=@p0 and js_qr=1 and js_success=0", (string)n["sjid"]));
            // Refusing leaves the record managed by A.
            Assert.Equal(A, Scalar("select gldwid from dbo.sj_ylfn_jbzl where daid=@p0", daid));
            string tzid = (string)Scalar("select t.tzid from dbo.sj_fybj_tzxx t join dbo.sj_fybj_tzxx_yd yd on yd.tzid=t.tzid where t.dybid=@p0 and yd.ryid='r0101' and t.xxtitle='拒绝接收育龄妇女档案通知'", daid);
            Assert.NotNull(tzid);
            Assert.Null(Notice("GetYlfnZdList", "czy02", daid));
            // An unknown daid gives a message, not a failure code.
            Assert.Equal("未找到育龄妇女信息", (string)Call("Refuse", "czyid", "czy02", "daid", "nosuchid")["msg"]);

            // Marking the refusal notice read sets yd to 1 for r0101 only.
            Assert.Equal("确认阅读", (string)Call("ReadMessage", "tzid", tzid, "ryid", "r0101")["msg"]);
            Assert.Equal((short)1, Scalar("select yd from dbo.sj_fybj_tzxx_yd where tzid=@p0 and ryid='r0101'", tzid));
        }

        [Fact]
        public void YlfnZd_AskingToTakeARecordIn_NotifiesTheManagingUnit()
        {
            string daid = AddWoman(NewSfzhm());
            // Here czy02 asks to take in a record that A manages, so js_dwid points back to A.
            Assert.Equal("200", (string)Call("YlfnZd", "czyid", "czy02", "daid", daid, "operation", "zr", "zc_sm", "现住本区")["code"]);
            Assert.Equal(A, Scalar("select js_dwid from dbo.sj_fybj_zdjl where dybid=@p0 and type='zr'", daid));
            // Both of A's staff get a read flag, 2 rows in all.
            Assert.Equal(2L, Scalar("select count(*) from dbo.sj_fybj_tzxx_yd yd join dbo.sj_fybj_tzxx t on t.tzid=yd.tzid where t.dybid=@p0 and yd.ryid in ('r0101','r0102')", daid));
            // The request shows up in A's take-in list and not in its transfer list.
            Assert.Equal("育龄妇女档案申请转入通知", (string)Notice("GetYlfnZrList", "czy01", daid)["xxtitle"]);
            Assert.Null(Notice("GetYlfnZdList", "czy01", daid));
        }

        [Fact]
        public void YlfnBatchZd_WritesATransferAndANoticeForEachRecord()
        {
            string a = AddWoman(NewSfzhm()), b = AddWoman(NewSfzhm());
            // Each item names its record and its current unit A.
            string data = new JArray(new JObject { ["daid"] = a, ["yhid"] = A }, new JObject { ["daid"] = b, ["yhid"] = A }).ToString();
            Assert.Equal("转档机构不能为空", (string)Call("YlfnBatchZd", "data", data)["msg"]);
            // The target unit and reason are given once for the whole batch.
            Assert.Equal("批量转档成功", (string)Call("YlfnBatchZd", "data", data, "dwid", B, "zc_sm", "搬家", "type", "zd")["msg"]);
            Assert.Equal(2L, Scalar("select count(*) from dbo.sj_fybj_zdjl where dybid in (@p0,@p1) and js_dwid=@p2 and type='zd'", a, b, B));
            // One notice per record, each text ending with the target unit's name.
            Assert.Equal(2L, Scalar("select count(*) from dbo.sj_fybj_tzxx where dybid in (@p0,@p1) and jsdwid=@p2 and xxlr like '%转档到越秀区妇幼保健院'", a, b, B));
            Assert.NotNull(Notice("GetYlfnZdList", "czy02", a));
            Assert.NotNull(Notice("GetYlfnZdList", "czy02", b));
        }

        [Fact]
        public void YlfnZr_AndYlfnBatchZr_TakeTransferredOutRecordsIn()
        {
            string sa = NewSfzhm(), a = AddWoman(sa), b = AddWoman(NewSfzhm());
            // Both records are first moved out in one batch so they appear in the transferred-out
            // list.
            Call("YlfnBatchZc", "data", new JArray(new JObject { ["daid"] = a }, new JObject { ["daid"] = b }).ToString(), "zcyy", "外迁");
            JArray zc = (JArray)Call("GetYlfnZcList")["data"];
            Assert.Contains(zc, r => (string)r["daid"] == a);
            Assert.Contains(zc, r => (string)r["daid"] == b);

            Assert.Equal("转入成功", (string)Call("YlfnZr", "czyid", "czy02", "daid", a, "zc_sm", "迁入")["msg"]);
            // zc=0 checks that taking the record in also cleared its moved-out state.
            Assert.Equal(B, Scalar("select gldwid from dbo.sj_ylfn_jbzl where daid=@p0 and zc=0", a));
            Assert.Equal("440000,440100,440104", Scalar("select jtzz_arrdqid from dbo.sj_fybj_grxx where sfz_hm=@p0", sa));
            Assert.Equal("迁入", Scalar("select czsm from dbo.sj_fybj_zdjl where dybid=@p0 and type='zr' and js_success=1 and js_dwid=@p1", a, B));

            Assert.Equal("批量转入成功", (string)Call("YlfnBatchZr", "czyid", "czy02", "data", new JArray(new JObject { ["daid"] = b, ["yhid"] = A }).ToString())["msg"]);
            Assert.Equal(B, Scalar("select gldwid from dbo.sj_ylfn_jbzl where daid=@p0 and zc=0", b));
            // Exactly one zr row, so the batch writes one transfer per record.
            Assert.Equal(1L, Scalar("select count(*) from dbo.sj_fybj_zdjl where dybid=@p0 and type='zr'", b));
            // After both take-ins, neither record is left in the moved-out list.
            Assert.DoesNotContain((JArray)Call("GetYlfnZcList")["data"], r => (string)r["daid"] == a || (string)r["daid"] == b);
        }
    }
}
