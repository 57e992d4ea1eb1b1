/*
 * Declares plain property classes that bTable<T> maps onto database rows by reflection. Every
 * public property, inherited ones included, is read from and written to the column of the same
 * name. Reading goes through bTable.Set and writing through its parameter builder, so the property
 * types decide the conversions: DateTime.MinValue means no date, and bool and byte travel as
 * smallint. Most classes carry yhid, dwid, zt and last_modified; the handout saves in dbll fill
 * yhid and dwid from the logged-in operator and last_modified with the current time.
 */
using System;
using System.ComponentModel.DataAnnotations;

// The models: one class a table (or view), named as the table, with the columns the code uses.
// [Key] marks the columns a row is found by; bit columns are bool here and smallint in the schema.
namespace db
{
    /// <summary>个人信息</summary>
    public class sj_fybj_grxx
    {
        /// <summary>
        /// bTable.GetModel finds a person by grid alone. The husband class below inherits this key,
        /// so its rows are found by grid as well.
        /// </summary>
        [Key] public string grid { get; set; }
        public string yhid { get; set; }
        public string xm { get; set; }
        public string xb { get; set; }
        public string sfz_lx { get; set; }
        public string sfz_hm { get; set; }
        /// <summary>
        /// A birth date that was never set stays DateTime.MinValue and is written as NULL; a NULL
        /// read back leaves it at MinValue again.
        /// </summary>
        public DateTime csrq { get; set; }
        public string hjfl { get; set; }
        public string whcd { get; set; }
        public string gj { get; set; }
        public string mz { get; set; }
        public string hkdz_dqid { get; set; }
        public string hkdz_arrdqid { get; set; }
        public string hkdz_dqfhmc { get; set; }
        public string hkdz_mx { get; set; }
        public string jtzz_dqid { get; set; }
        public string jtzz_arrdqid { get; set; }
        public string jtzz_dqfhmc { get; set; }
        public string jtzz_mx { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        /// <summary>
        /// zt is written as smallint. bTable.GetModelFilter returns only rows whose zt is 0, and it
        /// does so for every table that has a zt column.
        /// </summary>
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>丈夫个人信息, linked to the wife by fn_grid</summary>
    public class sj_fybj_grxx_ar : sj_fybj_grxx
    {
        /// <summary>
        /// Besides these two columns the husband table needs every column of sj_fybj_grxx, because
        /// bTable lists inherited properties in each insert and update it builds.
        /// </summary>
        public string fn_grid { get; set; }
        public string fn_gx { get; set; }
    }

    /// <summary>育龄妇女档案</summary>
    public class sj_ylfn_jbzl
    {
        /// <summary>
        /// daid is the only key, so GetModel and UpdateSql match on it. YlfnHandler fills it, like
        /// every property here, from the request field of the same name.
        /// </summary>
        [Key] public string daid { get; set; }
        public string yhid { get; set; }
        public string grid { get; set; }
        /// <summary>
        /// A byte: a request or database value above 255 or below 0, such as "300", makes
        /// Convert.ChangeType throw OverflowException inside bTable.Set.
        /// </summary>
        public byte dqnl { get; set; }
        public string lxdh { get; set; }
        public DateTime glrq { get; set; }
        public string gldwid { get; set; }
        public string gldwmc { get; set; }
        public string glrid { get; set; }
        public string glr { get; set; }
        public string stateinfo { get; set; }
        /// <summary>
        /// From a request, "1" or "true" in any case sets ja, and any other non-empty text, such as
        /// "0" or "yes", clears it. The database holds 1 or 0; zc is handled the same way.
        /// </summary>
        public bool ja { get; set; }
        /// <summary>
        /// Request text for a date may be ISO text or the JavaScript Date.toString() form with a
        /// GMT offset; either becomes local time, and any other text throws FormatException.
        /// </summary>
        public DateTime ja_rq { get; set; }
        public string ja_yy { get; set; }
        public bool zc { get; set; }
        public DateTime zc_rq { get; set; }
        public string zc_sm { get; set; }
        public string dwid { get; set; }
        /// <summary>
        /// zt goes out as smallint and comes back through Convert.ChangeType from whatever integer
        /// type the column yields.
        /// </summary>
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>育龄妇女随访</summary>
    public class sj_ylfn_sfb
    {
        [Key] public string sjid { get; set; }
        public string yhid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public DateTime sfrq { get; set; }
        public DateTime yyrq { get; set; }
        public string sffs { get; set; }
        public string sfsm { get; set; }
        public string sfyyid { get; set; }
        public string sfyy { get; set; }
        public string sfysid { get; set; }
        public string sfys { get; set; }
        public bool yqdj { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>孕情筛查</summary>
    public class sj_yqgl_jbzl
    {
        [Key] public string yqid { get; set; }
        public string yhid { get; set; }
        public string grid { get; set; }
        public string daid { get; set; }
        public string yqbh { get; set; }
        public string xm { get; set; }
        public string lxdh { get; set; }
        /// <summary>
        /// yc and cc are bytes too, so each is limited to 0 through 255 on the way in.
        /// </summary>
        public byte yc { get; set; }
        public byte cc { get; set; }
        public DateTime mcyj { get; set; }
        public DateTime ycq { get; set; }
        public string hyjh { get; set; }
        public bool jhw_bl { get; set; }
        public bool gwyq { get; set; }
        public string djfs { get; set; }
        public string rsfs { get; set; }
        public string yxjdyyid { get; set; }
        public string yxjdyy { get; set; }
        public bool jd { get; set; }
        public DateTime jdrq { get; set; }
        public string jdyy { get; set; }
        public string jdysid { get; set; }
        public string jdys { get; set; }
        public string djjgid { get; set; }
        public string djjgmc { get; set; }
        public string djrid { get; set; }
        public string djr { get; set; }
        public DateTime djrq { get; set; }
        public bool gl_zz { get; set; }
        public DateTime gl_zzrq { get; set; }
        public string gl_zzsm { get; set; }
        public string gl_zzrid { get; set; }
        public string gl_zzr { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>孕情筛查随访</summary>
    public class sj_yqgl_sfb
    {
        [Key] public string sjid { get; set; }
        public string yhid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string yqgl { get; set; }
        public DateTime sfrq { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public string sffs { get; set; }
        public string sfsm { get; set; }
        public string sfyyid { get; set; }
        public string sfyy { get; set; }
        public string sfysid { get; set; }
        public string sfys { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>预约通知</summary>
    public class sj_fybj_yytz
    {
        [Key] public string yyid { get; set; }
        public string yhid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string daid { get; set; }
        public string yyfl { get; set; }
        public DateTime yyrq { get; set; }
        public string yyrq_sj { get; set; }
        /// <summary>
        /// An int: a request value that is not a whole number, such as "1.5", makes
        /// Convert.ChangeType throw FormatException.
        /// </summary>
        public int yyrq_xqi { get; set; }
        public int yyrq_jgts { get; set; }
        public string yyrq_sd { get; set; }
        public string yyrq_sd_unit { get; set; }
        public string yylr { get; set; }
        public bool xxtx { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>转档记录</summary>
    public class sj_fybj_zdjl
    {
        /// <summary>
        /// This table has no dwid column, and its statements list only the columns declared here.
        /// </summary>
        [Key] public string sjid { get; set; }
        public string yhid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string type { get; set; }
        public DateTime czsj { get; set; }
        public string czjgid { get; set; }
        public string czjgmc { get; set; }
        public string czrid { get; set; }
        public string czr { get; set; }
        public string czsm { get; set; }
        public string bzsm { get; set; }
        public string js_dwid { get; set; }
        public string js_dwmc { get; set; }
        public bool js_qr { get; set; }
        public string js_qrrid { get; set; }
        public string js_qrr { get; set; }
        public DateTime js_qrsj { get; set; }
        public string js_sm { get; set; }
        public bool js_success { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>通知消息</summary>
    public class sj_fybj_tzxx
    {
        [Key] public string tzid { get; set; }
        public string yhid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string fsdwid { get; set; }
        public string fsdwmc { get; set; }
        public string fsryid { get; set; }
        public string fsryxm { get; set; }
        public string jsdwid { get; set; }
        public string jsdwmc { get; set; }
        public string xxtitle { get; set; }
        public string xxlr { get; set; }
        public string xxlx { get; set; }
        public DateTime fsrq { get; set; }
        public DateTime yxq { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>通知消息的阅读人</summary>
    public class sj_fybj_tzxx_yd
    {
        /// <summary>
        /// Two [Key] columns. UpdateSql matches on both tzid and ryid, and bSjfybjtzxxyd.GetModel
        /// looks up a reader's row by both, while the inherited two-argument GetModel filters only
        /// on the first key that reflection reports.
        /// </summary>
        [Key] public string tzid { get; set; }
        [Key] public string ryid { get; set; }
        public string yhid { get; set; }
        public bool yd { get; set; }
        public DateTime yd_rq { get; set; }
        public string yd_bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>随访照片</summary>
    public class sj_photo_sfdj
    {
        [Key] public string sjid { get; set; }
        public string yhid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string url { get; set; }
        public DateTime cjrq { get; set; }
        public string cjrid { get; set; }
        public string cjr { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>孕产妇档案</summary>
    public class sj_ycf_jbzl
    {
        /// <summary>
        /// Has zt but no dwid or last_modified. bTable writes only the columns declared here, so
        /// any other column of the table is left out of every insert and update.
        /// </summary>
        [Key] public string ycfid { get; set; }
        public string yhid { get; set; }
        public string grid { get; set; }
        public string xm { get; set; }
        public string sfz_hm { get; set; }
        public DateTime mcyj { get; set; }
        public DateTime ycq { get; set; }
        public byte zt { get; set; }
    }

    /// <summary>物资库存</summary>
    public class sj_wz_kcb
    {
        [Key] public string kcid { get; set; }
        public string yhid { get; set; }
        public string wzmc { get; set; }
        /// <summary>
        /// sl is the stock count. bSjwzff.wzffSave subtracts the handed-out amount from it in
        /// memory before it builds the update.
        /// </summary>
        public int sl { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>物资发放</summary>
    public class sj_wz_ff
    {
        /// <summary>
        /// ffid comes from JImportData.GetTableid: 16 digits of the time to the millisecond plus
        /// one digit, raised by one when calls fall in the same millisecond.
        /// </summary>
        [Key] public string ffid { get; set; }
        public string yhid { get; set; }
        /// <summary>
        /// kcid links the handout to the sj_wz_kcb row it was taken from, and wzffSave also copies
        /// that row's wzmc here.
        /// </summary>
        public string kcid { get; set; }
        public string wzmc { get; set; }
        public int sl { get; set; }
        public string ffdx { get; set; }
        public string ffdxlx { get; set; }
        public string xb { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        /// <summary>
        /// grid, xm and sfz_hm are copied from the husband's row when wzffSave is given one,
        /// otherwise from the woman's.
        /// </summary>
        public string grid { get; set; }
        public string xm { get; set; }
        public string sfz_hm { get; set; }
        public string lxdh { get; set; }
        public string fflx { get; set; }
        public string ff_lx_bfyy { get; set; }
        public string ff_bz { get; set; }
        /// <summary>
        /// ffrq, ffrid, ffr and dwid record when the handout happened and which operator made it;
        /// wzffSave takes the operator fields from loginCzy.
        /// </summary>
        public DateTime ffrq { get; set; }
        public string ffrid { get; set; }
        public string ffr { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>物资发放随访</summary>
    public class sj_wz_ffsf
    {
        [Key] public string sjid { get; set; }
        public string yhid { get; set; }
        /// <summary>
        /// sfbid, grid, dyb and dybid are stored just as SfSave receives them, and sjid comes from
        /// GetTableid.
        /// </summary>
        public string sfbid { get; set; }
        public string grid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string sffs { get; set; }
        public string sfsm { get; set; }
        public DateTime sfrq { get; set; }
        public string sfrid { get; set; }
        public string sfr { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>行政地区</summary>
    public class dm_xtgl_xzdq
    {
        [Key] public string dqid { get; set; }
        /// <summary>
        /// bDmxtglxzdq.GetDqid accepts a value from any of dqid, arrdqid or dqfhmc as the way to
        /// name an area, and a match on any one of them returns dqid.
        /// </summary>
        public string arrdqid { get; set; }
        public string dqmc { get; set; }
        public string dqfhmc { get; set; }
    }

    /// <summary>单位</summary>
    public class dm_xtgl_dwdm
    {
        /// <summary>
        /// There is no zt column, so GetModelFilter on this table starts from 1=1 and returns every
        /// row the filter allows.
        /// </summary>
        [Key] public string dwid { get; set; }
        public string yhid { get; set; }
        public string mc { get; set; }
        public string dqid { get; set; }
    }

    /// <summary>单位人员; gndm lists the function codes a person holds</summary>
    public class dm_xtgl_dw_rydm
    {
        [Key] public string ryid { get; set; }
        public string yhid { get; set; }
        public string dwid { get; set; }
        public string xm { get; set; }
        /// <summary>
        /// A comma-separated list. ryidListLoad wraps it in commas and looks for ",code,", so code
        /// "b" matches gndm "a,b" but not "ab,c".
        /// </summary>
        public string gndm { get; set; }
    }

    /// <summary>登录操作员</summary>
    public class loginCzy
    {
        /// <summary>
        /// bLoginCzy.LoadCzy reads this from a table named loginCzy through the generic GetModel,
        /// with czyid as the only key; ksid plays no part in that lookup.
        /// </summary>
        [Key] public string czyid { get; set; }
        public string ksid { get; set; }
        public string yhid { get; set; }
        public string dwid { get; set; }
        public string dwmc { get; set; }
        public string ryid { get; set; }
        public string xm { get; set; }
        /// <summary>
        /// czyjb sets how many leading characters of dqid JGeneral.JString.GetDqid_xq keeps: level
        /// 1 keeps 2, 2 keeps 4, 3 keeps 6 and 4 keeps 9, and any other level keeps the whole code.
        /// For example, level 2 with dqid "123456" gives "1234".
        /// </summary>
        public int czyjb { get; set; }
        public string dqid { get; set; }
    }
}
