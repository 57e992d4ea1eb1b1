/*
 * Checks three statistics actions by taking a count first, then adding records and checking that
 * the count grew by exactly the number this test added, so other tests' rows in the shared
 * database cancel out. Count asks an action for today's date range, picks the row whose mc
 * matches, and reads one column from it. Each test has to take its baseline before it makes any
 * records.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;
using static Ylfn.Tests.Api;

namespace Ylfn.Tests
{
    /// <summary>The database holds other tests' records too: each test counts what its own records add.</summary>
    public class StatisticsTests
    {
        /// <summary>
        /// Used as both start and end, so only records dated today are counted.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
        const string Yuexiu = "440000,440100,440104";

        /// <summary>
        /// A missing row counts as 0, so a unit or area with no records today still gives a usable
        /// baseline.
        /// </summary>
        static int Count(string action, string mc, string column, params string[] kv)
        {
            JToken row = Call(action, new[] { "start", Today, "end", Today }.Concat(kv).ToArray())["data"].FirstOrDefault(r => (string)r["mc"] == mc);
            return row == null ? 0 : (int)row[column];
        }

        [Fact]
        public void GetYlfnTjfxData_CountsRecordsMadeAndClosed_PerUnitOrPerArea()
        {
            // All four baselines are read before anything is created, so the expected values below
            // are simple deltas.
            int a = Count("GetYlfnTjfxData", "天河区妇幼保健院", "jds"), closed = Count("GetYlfnTjfxData", "天河区妇幼保健院", "jas"),
                b = Count("GetYlfnTjfxData", "越秀区妇幼保健院", "jds"), area = Count("GetYlfnTjfxData", "广东省广州市天河区", "jds", "type", "dq", "place", "440000,440100,440106");
            string d1 = AddWoman(NewSfzhm());
            AddWoman(NewSfzhm());
            // Added under czy02 in the Yuexiu area, so it counts toward the other unit and stays
            // outside the first unit's area.
            AddWoman(NewSfzhm(), "czy02", Yuexiu);
            // Closing d1 raises the closed count by one but leaves it in the created count, which
            // is why the jds delta below is still 2.
            Call("YlfnJa", "daid", d1, "ja_yy", "迁出", "ja_rq", Today);

            Assert.Equal(a + 2, Count("GetYlfnTjfxData", "天河区妇幼保健院", "jds"));
            Assert.Equal(closed + 1, Count("GetYlfnTjfxData", "天河区妇幼保健院", "jas"));
            Assert.Equal(b + 1, Count("GetYlfnTjfxData", "越秀区妇幼保健院", "jds"));
            Assert.Equal(area + 2, Count("GetYlfnTjfxData", "广东省广州市天河区", "jds", "type", "dq", "place", "440000,440100,440106"));
            // An absolute zero rather than a delta: filtered to place 440106, the Yuexiu row is
            // absent and Count returns 0.
            Assert.Equal(0, Count("GetYlfnTjfxData", "广东省广州市越秀区", "jds", "type", "dq", "place", "440000,440100,440106"));
            // Expects zero for a 2000 date range, in which none of today's records fall.
            Assert.Equal(0, Count("GetYlfnTjfxData", "天河区妇幼保健院", "jds", "start", "2000-01-01", "end", "2000-12-31"));
        }

        [Fact]
        public void GetYqscTjfxData_CountsScreeningsRegisteredAndStopped()
        {
            int made = Count("GetYqscTjfxData", "天河区妇幼保健院", "djs"), stopped = Count("GetYqscTjfxData", "天河区妇幼保健院", "zzs");
            string y = AddScreening(NewSfzhm(), "2026-09-01");
            AddScreening(NewSfzhm(), "2026-09-01");
            // Stops only y, so one of the two screenings adds to zzs.
            Call("StopYqsc", "yqid", y, "gl_zz_yy", "流产");
            Assert.Equal(made + 2, Count("GetYqscTjfxData", "天河区妇幼保健院", "djs"));
            Assert.Equal(stopped + 1, Count("GetYqscTjfxData", "天河区妇幼保健院", "zzs"));
        }

        [Fact]
        public void GetYlfnZxData_GivesTheOperatorsAreaByMonthAgeAndArea_AndItsUnreadNotices()
        {
            Func<JObject> zx = () => (JObject)Call("GetYlfnZxData", "start", Today, "end", Today)["data"];
            // Since && binds tighter than ||, the month check applies only to rows matched by
            // name. The number comes from count, or from value when count is missing, and a
            // missing row gives 0.
            Func<JObject, string, string, int> value = (d, list, item) =>
                d[list].Where(r => (string)r["item"] == item || (string)r["name"] == item && (string)r["month"] == DateTime.Today.ToString("yyyy-MM"))
                    .Select(r => (int)(r["count"] ?? r["value"])).FirstOrDefault();
            JObject before = zx();
            // A birth date 16 years back puts her in the 15～18 band; the next record, 31 years
            // back, falls in 30～40.
            string d1 = AddWoman(NewSfzhm(), csrq: DateTime.Today.AddYears(-16).ToString("yyyy-MM-dd"));
            AddWoman(NewSfzhm(), csrq: DateTime.Today.AddYears(-31).ToString("yyyy-MM-dd"));
            // This Yuexiu record is why the Tianhe dq count below rises by 2, not 3.
            AddWoman(NewSfzhm(), "czy02", Yuexiu);
            Call("YlfnJa", "daid", d1, "ja_yy", "迁出", "ja_rq", Today);
            // czy02 asks to take d1 in, which should put a notice in the current operator's
            // tipsdata but not in msgdata.
            Call("YlfnZd", "czyid", "czy02", "daid", d1, "operation", "zr", "zc_sm", "现住本区");
            JObject after = zx();

            Assert.Equal(value(before, "sjfx", "建档人数") + 2, value(after, "sjfx", "建档人数"));
            Assert.Equal(value(before, "sjfx", "结案人数") + 1, value(after, "sjfx", "结案人数"));
            Assert.Equal(value(before, "nl", "15～18") + 1, value(after, "nl", "15～18"));
            Assert.Equal(value(before, "nl", "30～40") + 1, value(after, "nl", "30～40"));
            Assert.Equal(value(before, "dq", "天河区") + 2, value(after, "dq", "天河区"));
            Assert.Equal(0, value(after, "dq", "越秀区"));
            Assert.Contains(after["tipsdata"], n => (string)n["dybid"] == d1 && (string)n["xxtitle"] == "育龄妇女档案申请转入通知");
            Assert.DoesNotContain(after["msgdata"], n => (string)n["dybid"] == d1);
        }
    }
}
