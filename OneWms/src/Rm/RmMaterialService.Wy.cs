/*
 * Confirms an outsourced stock-out bill: it sets its status to "1", gathers the authorized issue
 * rows for the work order and, when NCC sync is required, turns them into NCC material-out detail
 * rows. Those rows go out as one savesign request. The NCC result is written back onto the
 * rm_wy_stockout bill row and copied onto a confirm log. The log is inserted last, so it is only
 * written when the NCC step succeeds or is skipped. The method returns null on success and a
 * message on most failures; a failed log insert throws.
 */
using One.MesGroup;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
	/// <summary>
	/// 原辅料明细（辅助）
	/// </summary>
	public partial class RmMaterialService : ServiceBase
	{
		/// <summary>
		/// 委外出库确认
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string ConfirmWyStockOut(string key)
		{
			var accessor = new RmMaterialAccessor();
			RWyStockOut info = accessor.Get<RWyStockOut>(key);
			if (info == null)
			{
				throw new Exception("单据数据异常");
			}

			info.status = "1";
			// Update returns error text; a non-empty value is passed straight back to the caller.
			string err = accessor.Update(info);
			if (err.NotEmpty())
			{
				return err;
			}

			List<object> entryDatas = new List<object>();
			List<RmSuppliers> supplierList = new RmSupplierService().GetPage(profile);
			RStockRes stockList = new RmMaterialAccessor().Get<RStockRes>(x => x.Id == info.stock_id);
			// Only batches for this work order in this warehouse are loaded, and each authorized
			// row must match one by batch number.
			List<RMaterialBatch> batchList = accessor.GetMaterialBatch(info.work_order, info.stock_id);	// 批次
			List<RWyStockOutEntryAuthorizedState> enterydata = accessor.GetAuthorized("", info.work_order);
			string ncclog = "";
			// The rows are only built when NCC sync is required; otherwise the loop just walks the
			// entries.
			foreach (var item in enterydata)
			{
				if (MeltezaNccClient.Required)
				{
					// A batch missing from this warehouse and work order makes Find return null,
					// and the confirmation stops with a message.
					RMaterialBatch batch = batchList.Find(x => x.Number == item.batch_no);
					if (batch == null) return "未找到批次：" + item.batch_no;
					// An unknown agent supplier leaves vdef1 empty instead of failing.
					string AgentSupplierCode = supplierList.Find(x => x.Id == batch.AgentSupplierId)?.Code ?? "";
					// The authorized stockout_qty fills noutnum, nastnum and nnum alike.
					var entryData = new
					{
						vrowcode = "",
						cmaterialoid_code = batch.MaterialCode,
						cunitid = batch.cunitid,
						castunitid = batch.castunitid,
						vchangerate = batch.vchangerate,
						noutnum = item.stockout_qty,
						nastnum = item.stockout_qty,
						nnum = item.stockout_qty,
						vdef1 = AgentSupplierCode,
						vdef5 = info.sale_order,
						vdef8 = info.work_order,
						vdef13 = "0104",
						cprojectid = "",
						vdef15 = "",
						ccostcenterid = "",
					};
					entryDatas.Add(entryData);
				}
			}

			// 生成子单据日志记录
			// 子单据日志
			RWyStockOutLog log = new RWyStockOutLog
			{
				bill_no = info.bill_no,
				bill_type = info.bill_type,
				bill_date = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true),
				order_type = info.order_type,
				order_no = info.order_no,
				approver = info.approver,
				approve_time = Convert.ToDateTime(info.approve_time).Lucid(withY: true, withM: true, withD: true),
				sale_order = info.sale_order,
				respond_doc = info.respond_doc,
				work_order = info.work_order,
				invcl_code = info.invcl_code,
				department_code = info.department_code,
				desti = info.desti,
				desti_name = info.desti_name,
				area = info.area,
				line_area = info.line_area,
				pick_user = info.pick_user,
				operator_code = info.operator_code,
				operator_name = info.operator_name,
				status = info.status,
				consignment_id = info.consignment_id,
				action = "confirm"
			};

			// NCC同步
			if (MeltezaNccClient.Required)
			{
				// The operator's workcode is the bill maker and operator, and the pick user's
				// workcode is the business person.
				One.MesGroup.Account.User operatorer = new One.MesGroup.Account.Service().GetUser(info.operator_code, false); // OA制单人
				One.MesGroup.Account.User userdata = new One.MesGroup.Account.Service().GetUser(info.pick_user, false); //OA领用人
				List<One.MesGroup.Poly.Factory> facList = GetFactoriesList();
				string NCCCode = Enumerable.FirstOrDefault(facList, a => a.Profile == profile)?.oa_companycode;
				// Missing company code returns a message here, while the bill status set above
				// stays saved.
				if (NCCCode.IsNull())
				{
					return "未获取到厂区编码";
				}

				string GenerateType = "4D-Cxx-02"; // 走退货途径
				string billDate = Convert.ToDateTime(info.bill_date).Lucid(withY: true, withM: true, withD: true);
				object[] param1 = new object[]
				{
					new
					{
						hid = new
						{
							fbillflag = "001",
							pk_org = NCCCode, // 物料采购-》组织 必填
							cwarehouseid_code = stockList.Code,// 出库仓库编码，领用出库使用OA库房转中间库编码
							vmemo = info.remark ?? "",
							ctrantypeid_code = GenerateType,
							dbilldate = billDate,
							billmaker = operatorer.workcode,
							cbizid_code = userdata.workcode,
							cdptvid_code = info.department_code,
							cdptid_code = info.department_code,
							vnote = "2",
							coperatorid_code = operatorer.workcode,
							caccountbookid_code = operatorer.workcode,
							cbizid_code_v = operatorer.workcode,
							dbizdate = billDate,
							dvdate = billDate,
							modifier = "",
							modifieddate = billDate,
						},
						vos = entryDatas.ToArray()
					}
				};
				// JsonData is only used for the failure log entry below.
				string JsonData = Apewer.Json.From((IList)param1, false, -1, false).ToString();
				var HTTPResult = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", param1);
				// The response is recorded against the stock-out bill's key.
				MeltezaNccClient.SaveBinding<RWyStockOut>(key, HTTPResult, $"Profile = {profile}");
				var nccResult = Apewer.Json.From(HTTPResult);
				if (!nccResult)
				{
					return "调用 NCC 失败：HTTP 响应为空。";
				}
				if (nccResult["success"] == "false")
				{
					string err2 = nccResult.ToString();

					// 截除 errorStack 及其后的内容
					int posErrorStack = err2.IndexOf("\",\"errorStack\":\"");
					// Cutting at the quote before the errorStack key keeps the text in front of
					// it. For example, {"message":"x","errorStack":"..."} becomes {"message":"x.
					if (posErrorStack > 0) { err2 = err2.Substring(0, posErrorStack); }

					// 写入日志
					Apewer.Logger.Write(
						"委外材料对接NCC",
						"/nccloud/api/ic/materialoutext/savesign",
						"委外材料出库对接NCC",
						JsonData,
						err2
						);

					// The failure is written onto the stock-out bill row itself; single quotes are
					// doubled for the SQL literal.
					ncclog += "update rm_wy_stockout set NccErrMsg = '" + nccResult["message"].ToString().Replace("'", "''") + "',NccResult=3 where _key='" + key + "'; ";
					try { accessor.Execute(ncclog); } catch (Exception ex) { Apewer.Logger.Write("NCC保存回写失败", ex.Message); }
					return nccResult["message"].ToString();
				}
				else
				{
					Apewer.Json data = nccResult["data"];
					// Only the first item in data is read, and its ic.MaterialOutHeadVO head
					// supplies the NCC bill number and hid.
					Apewer.Json sonData = Apewer.Json.From(data.GetItems().First(null));
					string vbillcode = sonData["ic.MaterialOutHeadVO"]["vbillcode"];
					string cgeneralhid = sonData["ic.MaterialOutHeadVO"]["cgeneralhid"];

					ncclog += "update rm_wy_stockout set NccResult=2, nccWYStorageOutCode = '" + vbillcode.Replace("'", "''") + "', NccCgeneralhid = '" + cgeneralhid.Replace("'", "''") + "' where _key='" + key + "'; ";
					try { accessor.Execute(ncclog); } catch (Exception ex) { Apewer.Logger.Write("NCC保存回写失败", ex.Message); }

					// The NCC results are copied onto the log so the inserted log row carries them
					// as well.
					log.NccReturnNO = vbillcode;
					log.NccCgeneralhid = cgeneralhid;
					log.NccResult = 2;
				}
			}

			// Unlike earlier steps, a failed log insert throws instead of returning a message.
			string errMsg = accessor.Insert(log, false);
			if (!errMsg.IsEmpty()) { throw new Exception(errMsg); }
			return null;
		}
	}
}
