/*
 * Handles app requests on sj_ylfn_jbzl records: creating, editing and soft-deleting them, closing
 * them (ja) and transferring them out (zc), plus a lookup of personal data by sfz_hm. Each public
 * method first runs a bLoginCzy.AppCheckOperator permission check. It then copies request values
 * onto sj_fybj_grxx, sj_fybj_grxx_ar and sj_ylfn_jbzl models through the private WriteModel
 * helpers and saves them through the b* data classes or DbHelper. The fields strCode, strMsg and
 * json hold the outcome, and every public method ends by passing them to JString.CallBackCode.
 * Operation logs are written afterwards on a started Task, so a logging exception goes only to
 * bRzexcption and never alters the response.
 */
using AppOpenIFS;
using db;
using dbll;
using JDBGeneral;
using JGeneral;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace AppYlfn
{
	public partial class YlfnBusiness
	{
		/// <summary>
		/// Loaded once from the request's czyid and czy_ksid. Its yhid scopes every lookup and
		/// write, and it supplies the fallback unit and manager values.
		/// </summary>
		loginCzy Operator;
		HttpRequest request;
		/// <summary>
		/// Holds the 400 value set in the constructor until a path completes and sets 200.
		/// Permission failures, validation failures and caught exceptions therefore all return 400,
		/// with strMsg giving the reason.
		/// </summary>
		private string strCode = string.Empty;
		private string strMsg = string.Empty;
		/// <summary>
		/// Only GetGrxxDataBySfzhm appends to this; every other method returns it empty.
		/// </summary>
		private StringBuilder json = new StringBuilder();
		/// <summary>
		/// Fixes request and Operator for the instance, so every method reads the same request it
		/// was built with.
		/// </summary>
		public YlfnBusiness(HttpRequest req, object _Czy)
		{
			request = req;
			strCode = StatusCode._400;
			strMsg = string.Empty;
			Operator = bLoginCzy.LoadCzy(request["czyid"], request["czy_ksid"]);
		}

		#region 建档
		#region 建档保存
		/// <summary>
		/// 育龄妇女建档1
		/// </summary>
		/// <returns></returns>
		public string AddYlfnJbzl()
		{
			try
			{
				// On failure AppCheckOperator fills strCode and strMsg through the ref arguments,
				// and nothing else runs.
				if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "add", ref strCode, ref strMsg))
				{
					bool isNewYlfn = false;
					bool isNewGrxx = false;

					string yhid = Operator.yhid;
					string dwid = Operator.dwid;
					var ryid = Operator.ryid;
					var czyxm = Operator.xm;
					ArrayList list = new ArrayList();
					if (request["sfz_hm"] != "")
					{
						// Both checks return true when nothing matches. If an archive exists, the
						// request is refused. If there is no archive and no person/husband pair,
						// all three rows are created. If there is no archive but a pair exists,
						// the pair is updated and a new archive is added.
						isNewYlfn = CheckYlfnData(request["sfz_hm"]);//判断育龄妇女档案存不存在
						isNewGrxx = CheckGrxxData(request["sfz_hm"]);//判断个人信息存不存在
						if (isNewYlfn)
						{
							sj_fybj_grxx grxx = new sj_fybj_grxx();
							sj_fybj_grxx_ar grxxar = new sj_fybj_grxx_ar();
							sj_ylfn_jbzl jbzl = new sj_ylfn_jbzl();
							// On failure strMsg already holds the message from
							// VerifyRequiredField, and strCode stays 400.
							bool isValid = VerifyRequiredField();
							if (isValid)
							{
								#region 个人信息
								//不存在时添加个人信息
								if (isNewGrxx)
								{
									grxx.yhid = yhid;
									// Each row gets its own id from JImportData.GetTableid.
									// grxxar.fn_grid points back at grxx.grid, the join key that
									// CheckGrxxData and GetGrxxDataBySfzhm depend on.
									grxx.grid = JImportData.GetTableid(yhid);
									grxx.zt = 0;
									grxx.bz = DateTime.Now.ToString() + "育龄妇女建档";
									grxx.dwid = dwid;
									grxx.last_modified = DateTime.Now;
									// Runs after the ids and defaults are set, so request values
									// are layered on top; the helper never touches grid or yhid.
									GrxxWriteModel(grxx);

									grxxar.yhid = yhid;
									grxxar.grid = JImportData.GetTableid(yhid);
									grxxar.fn_grid = grxx.grid;
									grxxar.fn_gx = "妻子";
									grxxar.zt = 0;
									grxxar.bz = DateTime.Now.ToString() + "育龄妇女建档";
									grxxar.dwid = dwid;
									grxxar.last_modified = DateTime.Now;
									GrxxArWriteModel(grxxar);
								}
								else//存在时更新个人信息
								{
									// Existing rows are loaded by the grid and ar_grid the client
									// sends, such as those returned by GetGrxxDataBySfzhm, not by
									// sfz_hm. If GetModel yields null, the next line throws and
									// the outer catch returns the message.
									grxx = bSjfybjgrxx.GetModel(yhid, request["grid"]);
									grxx.last_modified = DateTime.Now;
									GrxxWriteModel(grxx);
									grxxar = bSjfybjgrxxar.GetModel(yhid, request["ar_grid"]);
									grxxar.last_modified = DateTime.Now;
									GrxxArWriteModel(grxxar);
								}
								#endregion
								#region 育龄妇女
								jbzl.yhid = yhid;
								// The archive is always a new row with a fresh daid. Its grid is
								// taken from grxx in either branch, which links the archive to the
								// person row.
								jbzl.daid = JImportData.GetTableid(yhid);
								jbzl.grid = grxx.grid;
								jbzl.glrq = DateTime.Now;
								jbzl.stateinfo = "正常管理";
								jbzl.zt = 0;
								jbzl.ja = false;
								jbzl.last_modified = DateTime.Now;
								YlfnJbzlWriteModel(jbzl);
								//返回信息 及 日志记录
								if (isNewGrxx)
								{
									// czfs is true when the person rows are new and false when
									// they are reused; the log writers receive it as the operation
									// type.
									string czfs = JString.boolToCzfs(true);
									list.Add(bSjfybjgrxx.AddSql(grxx));
									list.Add(bSjfybjgrxxar.AddSql(grxxar));
									list.Add(bSjylfnjbzl.AddSql(jbzl));
									// All three row writes go through one ExecuteSqlTran call, so
									// they are saved together. strMsg and strCode are set to
									// success only after the call returns.
									DbHelper.ExecuteSqlTran(list);
									strMsg = "新增成功";
									strCode = StatusCode._200;
									//操作日志
									list = new ArrayList();
									list.Add(bRzsjfybjgrxx.WrieteRzSql(grxx, Operator, czfs, strMsg));
									list.Add(bRzsjfybjgrxxar.WrieteRzSql(grxxar, Operator, czfs, strMsg));
									list.Add(bRzsjylfnjbzl.WrieteRzSql(jbzl, Operator, czfs, strMsg));
								}
								else
								{
									string czfs = JString.boolToCzfs(false);
									list.Add(bSjfybjgrxx.UpdateSql(grxx));
									list.Add(bSjfybjgrxxar.UpdateSql(grxxar));
									// The person and husband rows are updated while the archive is
									// still inserted as new.
									list.Add(bSjylfnjbzl.AddSql(jbzl));
									DbHelper.ExecuteSqlTran(list);
									strMsg = "新增成功";
									strCode = StatusCode._200;
									//操作日志
									list = new ArrayList();
									list.Add(bRzsjfybjgrxx.WrieteRzSql(grxx, Operator, czfs, "修改成功"));
									list.Add(bRzsjfybjgrxxar.WrieteRzSql(grxxar, Operator, czfs, "修改成功"));
									list.Add(bRzsjylfnjbzl.WrieteRzSql(jbzl, Operator, czfs, strMsg));
								}

								//操作日志（执行失败也不影响程序继续执行）
								Task task = new Task(() =>
								{
									// The Task is started and not awaited, so the response does
									// not wait for it. Any exception is recorded under the method
									// name.
									try
									{
										DbHelper.ExecuteSqlTran(list);
									}
									catch (Exception ex)
									{
										bRzexcption.WriteExcption("AddYlfnJbzl", ex, Operator);
									}
								});
								task.Start();
								#endregion
							}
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
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			// Every path ends here, including caught exceptions, where strMsg holds the exception
			// message passed through JString.ReplaceAll.
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		#endregion
		#region
		public string UpdateYlfnJbzl()
		{
			try
			{
				if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "edit", ref strCode, ref strMsg))
				{
					string czfs = JString.boolToCzfs(false);
					string yhid = Operator.yhid;
					string dwid = Operator.dwid;
					string ryid = Operator.ryid;
					string czyxm = Operator.xm;

					// Editing requires the same fields as creation, including a dqnl from 15 to
					// 49.
					bool isValid = VerifyRequiredField();
					if (isValid)
					{
						ArrayList list = new ArrayList();
						//修改个人信息
						var grxx = bSjfybjgrxx.GetModel(yhid, request["grid"]);
						// Each model is loaded by the id the request carries (grid, ar_grid,
						// daid). Fields absent from the request keep their stored values.
						grxx.last_modified = DateTime.Now;
						GrxxWriteModel(grxx);
						var grxxar = bSjfybjgrxxar.GetModel(yhid, request["ar_grid"]);
						grxxar.last_modified = DateTime.Now;
						GrxxArWriteModel(grxxar);
						//修改育龄妇女
						var jbzl = bSjylfnjbzl.GetModel(yhid, request["daid"]);
						jbzl.last_modified = DateTime.Now;
						YlfnJbzlWriteModel(jbzl);

						list.Add(bSjfybjgrxx.UpdateSql(grxx));
						list.Add(bSjfybjgrxxar.UpdateSql(grxxar));
						list.Add(bSjylfnjbzl.UpdateSql(jbzl));
						// The three UpdateSql statements commit together in one transaction.
						DbHelper.ExecuteSqlTran(list);
						strCode = StatusCode._200;
						strMsg = "修改成功";
						//操作日志
						list = new ArrayList();
						list.Add(bRzsjfybjgrxx.WrieteRzSql(grxx, Operator, czfs, "修改成功"));
						list.Add(bRzsjfybjgrxxar.WrieteRzSql(grxxar, Operator, czfs, "修改成功"));
						list.Add(bRzsjylfnjbzl.WrieteRzSql(jbzl, Operator, czfs, strMsg));

						//操作日志（执行失败也不影响程序继续执行）
						Task task = new Task(() =>
						{
							try
							{
								DbHelper.ExecuteSqlTran(list);
							}
							catch (Exception ex)
							{
								bRzexcption.WriteExcption("UpdateYlfnJbzl", ex, Operator);
							}
						});
						task.Start();
					}
				}
			}
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		#endregion
		#region 删除
		public string DeleteYlfnJbzl()
		{
			try
			{
				if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "delete", ref strCode, ref strMsg))
				{
					string yhid = Operator.yhid;
					string dwid = Operator.dwid;
					var ryid = Operator.ryid;
					var czyxm = Operator.xm;
					// Takes daid, or sjid when daid is null or empty.
					var daid = string.IsNullOrEmpty(request["daid"]) ? request["sjid"] : request["daid"];
					var jbzl = bSjylfnjbzl.GetModel(yhid, daid);
					if (jbzl != null)
					{
						// A soft delete: the row stays in the table with zt set to 1.
						// CheckYlfnData has no zt filter, so such a row still blocks a new archive
						// for the same sfz_hm.
						jbzl.zt = 1;
						jbzl.last_modified = DateTime.Now;
						bSjylfnjbzl.Update(jbzl);
						strCode = StatusCode._200;
						strMsg = "删除成功";
						//操作日志（执行失败也不影响程序继续执行）
						Task task = new Task(() =>
						{
							try
							{
								// Passes the literal "delete" as the operation type instead of a
								// boolToCzfs value.
								bRzsjylfnjbzl.WrieteRz(jbzl, Operator, "delete", strMsg);
							}
							catch (Exception ex)
							{
								bRzexcption.WriteExcption("DeleteYlfnJbzl", ex, Operator);
							}
						});
						task.Start();
					}
					else
					{
						strMsg = "无效数据";
					}
				}
			}
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		#endregion
		#region 拼接个人信息Model
		/// <summary>
		/// 育龄妇女个人信息拼接
		/// </summary>
		/// <param name="model"></param>
		private void GrxxWriteModel(sj_fybj_grxx model)
		{
			// A field is replaced only when its key is present in the request. A present empty
			// string clears the field, while an absent key keeps the stored value.
			model.xm = (request["xm"] == null) ? (model.xm) : (request["xm"]);
			model.sfz_lx = (request["sfz_lx"] == null) ? (model.sfz_lx) : (request["sfz_lx"]);
			model.sfz_hm = (request["sfz_hm"] == null) ? (model.sfz_hm) : (request["sfz_hm"]);
			model.xb = "女";
			// The birth date is converted with JString.GMTToLocal before it is stored.
			model.csrq = (request["csrq"] == null) ? (model.csrq) : JString.GMTToLocal(request["csrq"]);
			model.hjfl = (request["hjfl"] == null) ? (model.hjfl) : (request["hjfl"]);
			model.whcd = (request["whcd"] == null) ? (model.whcd) : (request["whcd"]);
			model.gj = (request["gj"] == null) ? (model.gj) : (request["gj"]);
			model.mz = (request["mz"] == null) ? (model.mz) : (request["mz"]);
			// The arrdqid comes from the request, or from the stored value, and GetDqid turns it
			// into a dqid that is looked up under Operator.yhid. If the region is found, all three
			// address fields come from that record. Otherwise they stay unchanged, while hkdz_mx
			// below still updates.
			string hkdz_arrdqid = (request["hkdz_arrdqid"] == null) ? (model.hkdz_arrdqid) : (request["hkdz_arrdqid"]);
			string dqid = bDmxtglxzdq.GetDqid(hkdz_arrdqid);
			dm_xtgl_xzdq hkdzDq = bDmxtglxzdq.GetModel(Operator.yhid, dqid);
			if (hkdzDq != null)
			{
				model.hkdz_arrdqid = hkdzDq.arrdqid;
				model.hkdz_dqid = hkdzDq.dqid;
				model.hkdz_dqfhmc = hkdzDq.dqfhmc;
			}
			model.hkdz_mx = (request["hkdz_mx"] == null) ? (model.hkdz_mx) : (request["hkdz_mx"]);
			string jtzz_arrdqid = (request["jtzz_arrdqid"] == null) ? (model.jtzz_arrdqid) : (request["jtzz_arrdqid"]);
			dqid = bDmxtglxzdq.GetDqid(jtzz_arrdqid);
			dm_xtgl_xzdq jtzzDq = bDmxtglxzdq.GetModel(Operator.yhid, dqid);
			if (jtzzDq != null)
			{
				model.jtzz_arrdqid = jtzzDq.arrdqid;
				model.jtzz_dqid = jtzzDq.dqid;
				model.jtzz_dqfhmc = jtzzDq.dqfhmc;
			}
			model.jtzz_mx = (request["jtzz_mx"] == null) ? (model.jtzz_mx) : (request["jtzz_mx"]);
		}
		/// <summary>
		/// 丈夫个人信息拼接
		/// </summary>
		/// <param name="model"></param>
		private void GrxxArWriteModel(sj_fybj_grxx_ar model)
		{
			// Uses the same rules as GrxxWriteModel but reads ar_ keys, which match the aliases
			// returned by GetGrxxDataBySfzhm.
			model.xm = (request["ar_xm"] == null) ? (model.xm) : (request["ar_xm"]);
			model.sfz_lx = (request["ar_sfz_lx"] == null) ? (model.sfz_lx) : (request["ar_sfz_lx"]);
			model.sfz_hm = (request["ar_sfz_hm"] == null) ? (model.sfz_hm) : (request["ar_sfz_hm"]);
			// Example: on a new husband row with ar_sfz_hm given and ar_sfz_lx absent, sfz_lx
			// becomes "居民身份证". A stored sfz_lx is kept.
			if (string.IsNullOrEmpty(model.sfz_lx) && !string.IsNullOrEmpty(model.sfz_hm))
			{
				model.sfz_lx = "居民身份证";
			}
			model.xb = "男";
			model.csrq = (request["ar_csrq"] == null) ? (model.csrq) : JString.GMTToLocal(request["ar_csrq"]);
			model.hjfl = (request["ar_hjfl"] == null) ? (model.hjfl) : (request["ar_hjfl"]);
			model.whcd = (request["ar_whcd"] == null) ? (model.whcd) : (request["ar_whcd"]);
			model.gj = (request["ar_gj"] == null) ? (model.gj) : (request["ar_gj"]);
			model.mz = (request["ar_mz"] == null) ? (model.mz) : (request["ar_mz"]);
			string hkdz_arrdqid = (request["ar_hkdz_arrdqid"] == null) ? (model.hkdz_arrdqid) : (request["ar_hkdz_arrdqid"]);
			string dqid = bDmxtglxzdq.GetDqid(hkdz_arrdqid);
			dm_xtgl_xzdq hkdzDq = bDmxtglxzdq.GetModel(Operator.yhid, dqid);
			if (hkdzDq != null)
			{
				model.hkdz_arrdqid = hkdzDq.arrdqid;
				model.hkdz_dqid = hkdzDq.dqid;
				model.hkdz_dqfhmc = hkdzDq.dqfhmc;
			}
			model.hkdz_mx = (request["ar_hkdz_mx"] == null) ? (model.hkdz_mx) : (request["ar_hkdz_mx"]);
		}
		#endregion
		#region 拼接sj_ylfn_jbzl
		/// <summary>
		/// 拼接Model
		/// </summary>
		/// <param name="model"></param>
		private void YlfnJbzlWriteModel(sj_ylfn_jbzl model)
		{
			// Convert.ToByte throws on non-numeric input or values above 255, and the caller's
			// catch returns the message. In the create and edit paths, VerifyRequiredField has
			// already limited dqnl to 15–49.
			model.dqnl = (request["dqnl"] == null) ? (model.dqnl) : Convert.ToByte(request["dqnl"]);
			model.lxdh = (request["lxdh"] == null) ? (model.lxdh) : (request["lxdh"]);
			// Unlike the person helpers, these fields fall back to Operator when the request value
			// is null or empty. They are rewritten on every call, edits included.
			string dwmc = request["dwmc"];
			if (string.IsNullOrEmpty(dwmc))
			{
				dwmc = Operator.dwmc;
			}
			model.gldwmc = dwmc;
			// gldwid and dwid both read request["dwid"], so they always receive the same value.
			string dwid = request["dwid"];
			if (string.IsNullOrEmpty(dwid))
			{
				dwid = Operator.dwid;
			}
			model.gldwid = dwid;
			string xm = request["czyxm"];
			if (string.IsNullOrEmpty(xm))
			{
				xm = Operator.xm;
			}
			model.glr = xm;
			// czyid is the same key the constructor uses to load Operator. Operator.ryid is used
			// only when that key is empty.
			string czyid = request["czyid"];
			if (string.IsNullOrEmpty(czyid))
			{
				czyid = Operator.ryid;
			}
			model.glrid = czyid;
			string jbzlDwid = request["dwid"];
			if (string.IsNullOrEmpty(jbzlDwid))
			{
				jbzlDwid = Operator.dwid;
			}
			model.dwid = jbzlDwid;
		}

		#endregion
		/// <summary>
		/// 同一人是否已建档
		/// </summary>
		/// <param name="sfz_hm"></param>
		/// <returns></returns>
		private bool CheckYlfnData(string sfz_hm)
		{
			// A row matches only when grxx has a grxx_ar row through fn_grid and a jbzl row
			// through grid. DbHelper._FN supplies the database prefix, and sfz_hm passes through
			// EscapeSqlLiteral before concatenation.
			var sql = "select grxx.sfz_hm from " + DbHelper._FN + ".dbo.sj_fybj_grxx grxx " +
				" inner join " + DbHelper._FN + ".dbo.sj_fybj_grxx_ar grxxar on grxx.grid=grxxar.fn_grid " +
				" inner join " + DbHelper._FN + ".dbo.sj_ylfn_jbzl jbzl on grxx.grid=jbzl.grid and grxx.sfz_hm='" + EscapeSqlLiteral(sfz_hm) + "' ";
			var sfzhm = DbHelper.GetSingle(sql);
			// A null result is read as no match, meaning a new archive may be created.
			if (sfzhm == null)
			{
				return true;//可以建档增加

			}
			return false;//用户已建档，禁止增加
		}
		private bool CheckGrxxData(string sfz_hm)
		{
			// Uses the same join without jbzl. A grxx row with no grxx_ar row does not match, so
			// AddYlfnJbzl would insert a new person pair for that sfz_hm.
			var sql = "select grxx.sfz_hm from " + DbHelper._FN + ".dbo.sj_fybj_grxx grxx " +
				" inner join " + DbHelper._FN + ".dbo.sj_fybj_grxx_ar grxxar on grxx.grid=grxxar.fn_grid " +
				" and grxx.sfz_hm='" + EscapeSqlLiteral(sfz_hm) + "' ";
			var sfzhm = DbHelper.GetSingle(sql);
			if (sfzhm == null)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// 通过身份证号码查询个人信息
		/// </summary>
		/// <returns></returns>
		public string GetGrxxDataBySfzhm()
		{
			try
			{
				// This lookup runs without an AppCheckOperator check.
				string sfz_hm = request["sfz_hm"];
				// Husband columns are aliased with an ar_ prefix so the JSON keys match the
				// request names read by GrxxArWriteModel and UpdateYlfnJbzl. The left join keeps
				// women without a husband row, and only zt = 0 person rows are returned.
				string sql = "select grxx.*,grxxar.grid as ar_grid,grxxar.xm as ar_xm,grxxar.xb as ar_xb,grxxar.sfz_lx as ar_sfz_lx,grxxar.sfz_hm as ar_sfz_hm,grxxar.csrq as ar_csrq,grxxar.hjfl as ar_hjfl,grxxar.mz as ar_mz,grxxar.whcd as ar_whcd,grxxar.gj as ar_gj,grxxar.hjfl as ar_hjfl,grxxar.hkdz_dqid as ar_hkdz_dqid,grxxar.hkdz_arrdqid as ar_hkdz_arrdqid,grxxar.hkdz_dqfhmc as ar_hkdz_dqfhmc,grxxar.hkdz_mx as ar_hkdz_mx,grxxar.jtzz_dqid as ar_jtzz_dqid,grxxar.jtzz_arrdqid as ar_jtzz_arrdqid,grxxar.jtzz_dqfhmc as ar_jtzz_dqfhmc,grxxar.jtzz_mx as ar_jtzz_mx from " + DbHelper._FN + ".dbo.sj_fybj_grxx grxx  left join " + DbHelper._FN + ".dbo.sj_fybj_grxx_ar grxxar on grxx.grid=grxxar.fn_grid where grxx.zt = 0 and grxx.sfz_hm='" + EscapeSqlLiteral(sfz_hm) + "'";
				DataTable dt = DbHelper.Query(sql).Tables[0];
				dt.Dispose();
				JArray ja = JArray.Parse(JsonHelper.SerializeObject(dt));
				// Only the first row is appended. No match still returns 200 with empty data.
				if (ja.Count != 0)
				{
					json.Append(ja[0]);
				}
				strCode = StatusCode._200;
				strMsg = "获取成功";
			}
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		private bool VerifyRequiredField()
		{
			// dqnl is parsed before any required-field check, so a non-numeric value throws from
			// Convert.ToInt32 even when other fields are missing. A missing value leaves dqnl at
			// 0.
			int dqnl = 0;
			if (!string.IsNullOrEmpty(request["dqnl"]))
			{
				dqnl = (request["dqnl"] == null) ? 0 : Convert.ToInt32(request["dqnl"]);
			}
			bool isValid = false;
			// The first failing check sets strMsg, so the order of the checks decides which
			// message is returned.
			if (string.IsNullOrEmpty(request["xm"]))
			{
				strMsg = "姓名不能为空";
			}
			else if (string.IsNullOrEmpty(request["lxdh"]))
			{
				strMsg = "联系电话不能为空";
			}
			else if (string.IsNullOrEmpty(request["dqnl"]))
			{
				strMsg = "建档年龄不能为空";
			}
			else if (string.IsNullOrEmpty(request["sfz_hm"]))
			{
				strMsg = "身份证号码不能为空";
			}
			else if (string.IsNullOrEmpty(request["gj"]))
			{
				strMsg = "国籍不能为空";
			}
			else if (string.IsNullOrEmpty(request["mz"]))
			{
				strMsg = "民族不能为空";
			}
			else if (string.IsNullOrEmpty(request["whcd"]))
			{
				strMsg = "文化程度不能为空";
			}
			else if (string.IsNullOrEmpty(request["hkdz_arrdqid"]))
			{
				strMsg = "户口地址不能为空";
			}
			else if (string.IsNullOrEmpty(request["jtzz_arrdqid"]))
			{
				strMsg = "现住址不能为空";
			}
			else if (dqnl < 15 || dqnl > 49)
			{
				strMsg = "育龄妇女建档年龄需在15-49岁";
			}
			else
			{
				isValid = true;
			}
			return isValid;
		}
		#endregion
		#region 结案转出
		/// <summary>
		/// 育龄妇女结案
		/// </summary>
		/// <returns></returns>
		public string YlfnJa(sj_ylfn_jbzl jbzl)
		{
			try
			{
				// The ja and zc methods, single and batch, all require the "permit" right.
				if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "permit", ref strCode, ref strMsg))
				{
					if (jbzl.ja_yy == "" || jbzl.ja_yy == null)
					{
						strMsg = "结案原因不能为空";
					}
					else
					{
						string czfs = JString.boolToCzfs(true);
						// The stored row is reloaded by daid under Operator.yhid. The passed model
						// supplies only daid, ja_rq and ja_yy.
						var _jbzl = bSjylfnjbzl.GetModel(Operator.yhid, jbzl.daid);
						_jbzl.ja = true;
						_jbzl.ja_rq = jbzl.ja_rq;
						_jbzl.ja_yy = jbzl.ja_yy;
						_jbzl.last_modified = DateTime.Now;
						bSjylfnjbzl.Update(_jbzl);
						strCode = StatusCode._200;
						strMsg = "结案成功";
						//操作日志（执行失败也不影响程序继续执行）
						Task task = new Task(() =>
						{
							try
							{
								bRzsjylfnjbzl.WrieteRz(_jbzl, Operator, czfs, strMsg);
							}
							catch (Exception ex)
							{
								bRzexcption.WriteExcption("YlfnJa", ex, Operator);
							}
						});
						task.Start();
					}

				}
			}
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		/// <summary>
		/// 育龄妇女批量结案
		/// </summary>
		/// <returns></returns>
		public string YlfnBatchJa()
		{
			try
			{
				if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "permit", ref strCode, ref strMsg))
				{
					string data = request["data"];
					string jayy = request["ja_yy"];
					ArrayList list = new ArrayList();
					List<sj_ylfn_jbzl> jbzlList = new List<sj_ylfn_jbzl>();//批量更新LIST
					ArrayList listRz = new ArrayList();
					// data is parsed before the reason check, so malformed JSON returns the parse
					// error even when ja_yy is missing.
					JArray ja = JArray.Parse(data);

					if (jayy == "" || jayy == null)
					{
						strMsg = "结案原因不能为空";
					}
					else
					{
						foreach (JToken jt in ja)
						{
							// Each array element needs a daid key. If it is missing, jt["daid"] is
							// null and ToString throws into the outer catch.
							var daid = jt["daid"].ToString();
							var yhid = Operator.yhid;
							var czfs = JString.boolToCzfs(true);
							var _jbzl = bSjylfnjbzl.GetModel(yhid, daid);
							_jbzl.ja = true;
							_jbzl.ja_rq = DateTime.Now;
							_jbzl.ja_yy = jayy;
							_jbzl.last_modified = DateTime.Now;
							// Each record is written here inside the loop and written again
							// through the list after it. ja_rq is set to the current time rather
							// than taken from the request.
							bSjylfnjbzl.Update(_jbzl);
							strCode = StatusCode._200;
							jbzlList.Add(_jbzl);
							listRz.Add(bRzsjylfnjbzl.WrieteRzSql(_jbzl, Operator, czfs, "结案成功"));
						}

						// With an empty array the loop does nothing, and the method still reports
						// success with code 200.
						bSjylfnjbzl.Update(jbzlList);
						strMsg = "批量结案成功";
						strCode = StatusCode._200;
						Task task = new Task(() =>
						{
							try
							{
								DbHelper.ExecuteSqlTran(listRz);
							}
							catch (Exception ex)
							{
								bRzexcption.WriteExcption("YlfnBatchJa", ex, Operator);
							}
						});
						task.Start();
					}
				}
			}
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		/// <summary>
		/// 育龄妇女转出
		/// </summary>
		/// <returns></returns>
		public string YlfnZc(sj_ylfn_jbzl jbzl)
		{
			try
			{
				if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "permit", ref strCode, ref strMsg))
				{
					// The reason is required in zc_sm, while zc_rq is copied as given.
					if (jbzl.zc_sm == "" || jbzl.zc_sm == null)
					{
						strMsg = "转出原因不能为空";
					}
					else
					{
						string czfs = JString.boolToCzfs(true);
						var _jbzl = bSjylfnjbzl.GetModel(Operator.yhid, jbzl.daid);
						_jbzl.zc = true;
						_jbzl.zc_rq = jbzl.zc_rq;
						_jbzl.zc_sm = jbzl.zc_sm;
						_jbzl.last_modified = DateTime.Now;
						bSjylfnjbzl.Update(_jbzl);
						strCode = StatusCode._200;
						strMsg = "转出成功";
						//操作日志（执行失败也不影响程序继续执行）
						Task task = new Task(() =>
						{
							try
							{
								bRzsjylfnjbzl.WrieteRz(_jbzl, Operator, czfs, strMsg);
							}
							catch (Exception ex)
							{
								bRzexcption.WriteExcption("YlfnZc", ex, Operator);
							}
						});
						task.Start();

					}
				}
			}
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		/// <summary>
		/// 育龄妇女批量转出
		/// </summary>
		/// <returns></returns>
		public string YlfnBatchZc()
		{
			try
			{
				string data = request["data"];
				// The reason for the batch comes from the zcyy key, not from zc_sm.
				string zcyy = request["zcyy"];

				if (bLoginCzy.AppCheckOperator(Operator, "sj_ylfn_jbzl", "permit", ref strCode, ref strMsg))
				{
					ArrayList list = new ArrayList();
					List<sj_ylfn_jbzl> jbzlList = new List<sj_ylfn_jbzl>();//批量更新LIST
					ArrayList listRz = new ArrayList();
					JArray ja = JArray.Parse(data);

					if (zcyy == "" || zcyy == null)
					{
						strMsg = "转出原因不能为空";
					}
					else
					{
						foreach (JToken jt in ja)
						{
							var daid = jt["daid"].ToString();
							var yhid = Operator.yhid;
							var czfs = JString.boolToCzfs(true);
							// Unlike the batch close, records are written only once, through the
							// list update after the loop.
							var _jbzl = bSjylfnjbzl.GetModel(yhid, daid);
							_jbzl.zc = true;
							_jbzl.zc_rq = DateTime.Now;
							_jbzl.zc_sm = zcyy;
							_jbzl.last_modified = DateTime.Now;
							jbzlList.Add(_jbzl);
							// strMsg is set only inside the loop. An empty array returns 200 with
							// whatever message was already there.
							strMsg = "转出成功";
							listRz.Add(bRzsjylfnjbzl.WrieteRzSql(_jbzl, Operator, czfs, "转出成功"));
						}

						bSjylfnjbzl.Update(jbzlList);
						strCode = StatusCode._200;
						Task task = new Task(() =>
						{
							try
							{
								DbHelper.ExecuteSqlTran(listRz);
							}
							catch (Exception ex)
							{
								bRzexcption.WriteExcption("YlfnBatchZc", ex, Operator);
							}
						});
						task.Start();
					}
				}
			}
			catch (Exception e) { strMsg = JString.ReplaceAll(e.Message); }
			return JString.CallBackCode(strCode, strMsg, "data", json.ToString().TrimEnd(','));
		}
		#endregion
	}
}
