/*
 * Handles material sale outbound deletion and outsourcing (委外) stock-out and return slips. Each
 * method opens an RmMaterialAccessor for the given profile and runs its writes through
 * accessor.InTransaction, whose lambda returns null on success or the first error message, or
 * throws. A stock-out slip lowers batch stock for each entry when saved. Passing it sets status
 * "1" and, when MeltezaNccClient.Required, posts it to NCC; refusing sets "2" and adds quantities
 * back through SetStockBatch2; returning sets "0" and deletes the NCC document. Return slips
 * (委外退库) insert entries without touching stock. Insert, update, pass and delete also add an
 * RWyStockOutLog row that copies the header and carries an action tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using Apewer.Supports;
using One.MesGroup;
using One.Wms;

namespace One.Wms.Rm
{
	/// <summary>
	/// 提供 API 服务。
	/// </summary>
	public partial class RmMaterialService : ServiceBase
	{
		#region 材料销售出库单逻辑
		/// <summary>
		/// Deletes a material sale outbound slip by key. It needs exactly one header, one notice
		/// detail found by the header's onlyNumber, and one sale record found by saleNo. In one
		/// transaction it then deletes the header and its log lines, adds each batch's checked
		/// quantity back to that batch, and takes the total off the detail's sendNumber. It returns
		/// null on success or the first error message.
		/// </summary>
		public string DeleteMetailSaleInfo(string profile, string key)
		{
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				Logger.Write("开始执行材料销售出库单删除");
				// Each lookup below must return exactly one row. Zero means the data is gone; more
				// than one is treated as inconsistent. Either case stops the delete before
				// anything is written.
				List<RMMaterialSaleLogMain> materialSaleList = accessor.GetROtherMetailSaleByKey(key);
				if (materialSaleList.Count == 0)
				{
					return "未查询到当前材料销售出库单据，请刷新后确认数据。";
				}
				else if (materialSaleList.Count > 1)
				{
					return "当前材料销售出库单据存在多个信息，请联系系统管理员。";
				}
				// With exactly one row left after the count checks, this yields that header.
				RMMaterialSaleLogMain materialSale = materialSaleList != null ? materialSaleList.FirstOrDefault() : null;
				List<RMMaterialSaleLog> materialSaleLogList = accessor.GetROtherMetailSaleLogByKey(key);
				// Batch numbers from the log lines are joined with the separator "','" and passed
				// to GetBatchInfo as one string, e.g. batches A1 and B2 become A1','B2.
				List<RMaterialBatch> materialBatchList = accessor.GetBatchInfo(string.Join("','", materialSaleLogList.Select(x => x.BatchNo)));
				// The notice detail is found through the header's onlyNumber, not through the slip
				// key.
				List<RMMaterialSaleDetail> materialSaleDetailsList = accessor.GetROtherMetailSaleDetailByKey(materialSale.onlyNumber);
				if (materialSaleDetailsList.Count == 0)
				{
					return "为查询到材料销售发货通知单明细行，请联系系统管理员。";
				}
				else if (materialSaleDetailsList.Count > 1)
				{
					return "当前材料销售发货通知单明细行存在多个，请联系系统管理员。";
				}
				RMMaterialSaleDetail materialSaleDetail = materialSaleDetailsList != null ? materialSaleDetailsList.FirstOrDefault() : null;
				// The sale record is looked up by the header's saleNo; here it is only checked for
				// a single row and written to the log.
				List<RMMaterialSale> purchaseOrderDetialList = accessor.GetRmMetailSaleByKey(materialSale.saleNo);
				if (purchaseOrderDetialList.Count == 0)
				{
					return "为查询到材料销售发货通知单明细行，请联系系统管理员。";
				}
				else if (purchaseOrderDetialList.Count > 1)
				{
					return "当前材料销售发货通知单明细行存在多个，请联系系统管理员。";
				}
				RMMaterialSale purchaseOrderDetail = purchaseOrderDetialList != null ? purchaseOrderDetialList.FirstOrDefault() : null;
				// Every fetched object is serialised into the log before any write, so the state
				// before deletion is recorded.
				Logger.Write("材料销售出库单数据查询完成",Json.From(materialSale).ToString(), Json.From(materialSaleLogList).ToString(), Json.From(materialBatchList).ToString(), Json.From(materialSaleDetail).ToString(), Json.From(purchaseOrderDetail).ToString());
				return accessor.InTransaction<string>(() =>
				   {
					   // The header is deleted first; a non-empty message from Delete ends the
					   // lambda and becomes the method's result.
					   string deletemsg = accessor.Delete<RMMaterialSaleLogMain>(materialSale.Key);
					   if (deletemsg.NotEmpty())
						   return deletemsg;
					   foreach (RMMaterialSaleLog log in materialSaleLogList)
					   {
						   string deleteentryMsg = accessor.Delete<RMMaterialSaleLog>(log.Key);
						   if (deleteentryMsg.NotEmpty())
							   return deleteentryMsg;
					   }
					   foreach (RMaterialBatch item in materialBatchList)
					   {
						   // Stock is given back per batch as the sum of checkNumber over all log
						   // lines with that batch number. E.g. lines of 5 and 3 on batch A1 with
						   // StockNum 10 set A1 to 18.
						   double stock_in = materialSaleLogList.FindAll(x => x.BatchNo == item.Number).Sum(y => y.checkNumber);
						   // The new value is computed from the StockNum read before the
						   // transaction and written as an absolute figure.
						   IExecute st = accessor.SetStockBatch(item.Number, item.StockNum + stock_in);
						   if (!st.Success)
							   return st.Message;
					   }
					   // The detail's sendNumber drops by the total of all log lines, e.g.
					   // sendNumber 20 minus 8 leaves 12.
					   double sendnum = materialSaleLogList.Sum(y => y.checkNumber);
					   materialSaleDetail.sendNumber = materialSaleDetail.sendNumber - sendnum;
					   string updatesendnum = accessor.Update<RMMaterialSaleDetail>(materialSaleDetail);
					   if (updatesendnum.NotEmpty())
						   return updatesendnum;
					   return null;
				   });
			}
		}
		#endregion
		#region 材料委委外出库退库Service
		/// <summary>
		/// Returns whatever the accessor's GetRWyStockOut yields for the key; the accessor is
		/// disposed when the call returns.
		/// </summary>
		public RWyStockOut GetRWyrStockOut(string profile, string key)
		{
			using (RmMaterialAccessor DB = new RmMaterialAccessor(profile, this.Lang))
			{
				return DB.GetRWyStockOut(key);
			}
		}
		/// <summary>
		/// Same accessor call as GetRWyrStockOut, with the same key and the same result.
		/// </summary>
		public RWyStockOut GetRWyStockOut(string profile, string key)
		{
			using (RmMaterialAccessor DB = new RmMaterialAccessor(profile, this.Lang))
			{
				return DB.GetRWyStockOut(key);
			}
		}
		/// <summary>
		/// Passes billstr to the accessor's StockWyOutCreateBillNo and returns the RWyStockOut it
		/// builds.
		/// </summary>
		public RWyStockOut StockWyOutCreateBillNo(string profile, string billstr)
		{
			using (RmMaterialAccessor DB = new RmMaterialAccessor(profile, this.Lang))
			{
				return DB.StockWyOutCreateBillNo(billstr);
			}
		}
		/// <summary>
		/// Returns the entry list for one slip key, as read by the accessor's
		/// GetWyStockOutEntryList.
		/// </summary>
		public List<RWyStockOutEntryAuthorizedState> GetWyStockOutEntryList(string profile, string key)
		{
			using (RmMaterialAccessor DB = new RmMaterialAccessor(profile, this.Lang))
			{
				return DB.GetWyStockOutEntryList(key);
			}
		}
		/// <summary>
		/// Creates an outsourcing stock-out slip. It inserts the header, an insert log, then each
		/// entry with parent_key and out_type 委外, lowering that entry's batch stock. Errors are
		/// thrown as exceptions inside the transaction.
		/// </summary>
		public string InsertWyStockOut(string profile, RWyStockOut info, RWyStockOutEntryAuthorizedState[] list, out string billinfokey)
		{
			// The out parameter must be assigned on every path. It starts empty and stays empty if
			// an exception leaves the method before the assignment at the end.
			billinfokey = "";
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				accessor.InTransaction(() =>
				{
					string message = accessor.InsertWyStockOut(info);
					if (!message.IsEmpty()) { throw new Exception(message); }
					// info.Key is read after InsertWyStockOut, so whatever key the header holds
					// after the insert becomes the parent of every entry.
					string billkey = info.Key;
					RWyStockOutLog log = new RWyStockOutLog()
					{
						bill_no = info.bill_no,
						bill_date = Convert.ToDateTime(info.bill_date).Lucid(),
						work_order = info.work_order,
						sale_order = info.sale_order,
						work_qty = info.work_qty,
						remark = info.remark,
						status = info.status,
						operator_code = info.operator_code,
						operator_name = info.operator_name,
						stock_id = info.stock_id,
						stock_name = info.stock_name,
						location_name = info.location_name,
						location_id = info.location_id,
						receive_factory_id = info.receive_factory_id,
						receive_factory_name = info.receive_factory_name,
						pick_user = info.pick_user,
						department_code = info.department_code,
						action = "insert"
					};
					// The log copies the header fields, including pick_user and department_code,
					// tagged with action insert.
					var logmessage = accessor.Insert(log);
					if (!logmessage.IsEmpty()) { throw new Exception(logmessage); }
					foreach (RWyStockOutEntryAuthorizedState item in list)
					{
						// A missing material aborts the whole slip; the material row is only
						// checked, not used further.
						RMaterial material = accessor.GetMaterialByCode(item.material_code);
						if (material.IsNull())
						{ throw new Exception("物料不存在"); }
						List<RMaterialBatch> batchoutinfo = accessor.GetStockInBatch(item.batch_no);
						// Stock is the sum across every batch row returned for that number. The
						// entry is accepted when the total covers the quantity: 50 on hand and 50
						// requested passes and leaves 0, while 49 fails with 库存不足.
						double StockNum = batchoutinfo.Sum(a => a.StockNum);
						if (StockNum >= item.stockout_qty)
						{
							item.parent_key = billkey;
							item.out_type = "委外";
							var entrymessage = accessor.InsertWyStockOutEntryAuthorizedState(item);
							if (!entrymessage.IsEmpty()) { throw new Exception(entrymessage); }
							// The remainder is written as an absolute stock value, e.g. 50 minus
							// 20 sets the batch to 30.
							IExecute st = accessor.SetStockBatch(item.batch_no, StockNum - item.stockout_qty);
							if (!st.Success)
							{ throw new Exception(st.Message); }
						}
						else
						{ throw new Exception("批次【" + item.batch_no + "】库存不足"); }
					}
					return null;
				});
				// Reached only if InTransaction returns normally; the key is handed back through
				// the out parameter.
				billinfokey = info.Key;
				return null;
			}
		}
		/// <summary>
		/// Updates the slip header, writes an update log with status "0" and inserts only entries
		/// whose key is not stored yet, taking each one's quantity off its batch as InsertWyStockOut
		/// does; entries that already exist are left as they are.
		/// </summary>
		public string UpdateWyStockOut(string profile, RWyStockOut info, RWyStockOutEntryAuthorizedState[] list)
		{
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				return accessor.InTransaction(() =>
				 {
					 // UpdateWyrStockOut writes the header. Unlike InsertWyStockOut, errors here
					 // are returned as messages rather than thrown.
					 string message = accessor.UpdateWyrStockOut(info);
					 if (!message.IsEmpty())
					 { return message; }
					 // This log omits pick_user and department_code and forces status 0 instead of
					 // copying info.status.
					 RWyStockOutLog log = new RWyStockOutLog()
					 {
						 bill_no = info.bill_no,
						 bill_date = Convert.ToDateTime(info.bill_date).Lucid(),
						 work_order = info.work_order,
						 sale_order = info.sale_order,
						 work_qty = info.work_qty,
						 remark = info.remark,
						 status = "0",
						 operator_code = info.operator_code,
						 operator_name = info.operator_name,
						 stock_id = info.stock_id,
						 stock_name = info.stock_name,
						 location_name = info.location_name,
						 location_id = info.location_id,
						 receive_factory_id = info.receive_factory_id,
						 receive_factory_name = info.receive_factory_name,
						 action = "update"
					 };
					 var logmessage = accessor.Insert(log);
					 if (!logmessage.IsEmpty()) { return logmessage; }
					 foreach (RWyStockOutEntryAuthorizedState item in list)
					 {
						 // Looking up the entry's key tells a stored entry from a new one; only a
						 // null result leads to an insert below.
						 RWyStockOutEntryAuthorizedState entryinfo = accessor.Get<RWyStockOutEntryAuthorizedState>(item.Key, 1);
						 // Only the first batch row is used. No row gives the 库存不足 message, even
						 // for entries that are already stored.
						 RMaterialBatch batchinfo = accessor.GetStockInBatch(item.batch_no).FirstOrDefault();
						 if (batchinfo == null) { return "批次【" + item.batch_no + "】库存不足"; }
						 double stock_out = accessor.GetStockOutByStockInBatch(item.batch_no).Sum(a => a.stockout_qty);
						 // Availability is StockNum minus the stockout_qty already recorded
						 // against the batch. E.g. StockNum 100 with 30 recorded leaves 70, so a
						 // new entry of 70 passes and 71 fails.
						 double surplus_num = batchinfo.StockNum - stock_out;
						 if (entryinfo.IsNull())
						 {
							 // The two comparisons together mean surplus_num >= stockout_qty.
							 if (surplus_num > item.stockout_qty || surplus_num == item.stockout_qty)
							 {
								 item.parent_key = info.Key;
								 item.out_type = "委外";
								 var entrymessage = accessor.InsertWyStockOutEntryAuthorizedState(item);
								 if (!entrymessage.IsEmpty()) { return entrymessage; }
								 // The batch is set from StockNum minus the new quantity, not from
								 // surplus_num, e.g. 100 minus 70 sets 30.
								 IExecute st = accessor.SetStockBatch(item.batch_no, batchinfo.StockNum - item.stockout_qty);
								 if (!st.Success) { return st.Message; }
							 }
							 else
							 { return "批次【" + batchinfo.OriginalBatchNo + "】库存不足"; }
						 }
					 }
					 return null;
				 });
			}
		}
		/// <summary>
		/// Confirms a stock-out slip. Header, entries, suppliers and the WWCL stock are loaded
		/// before the transaction. Inside it, the method sets status 1 and logs confirm, then
		/// recomputes each entry's batch stock or creates a negative batch. It writes an
		/// ROtherStockOutEntryLog and, when NCC is required, posts the slip and stores the returned
		/// cgeneralhids.
		/// </summary>
		public string passWyStockOut(string profile, string key)
		{
			// The accessor is created without using and released in the finally block, so it stays
			// open for the work after the transaction.
			RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang);
			try
			{
				int num = 0;
				RWyStockOut info = accessor.GetRWyStockOut(key);
				if (info.IsNull())
				{
					return "委外出库单不存在";
				}
				List<RWyStockOutEntryAuthorizedState> enterydata = accessor.GetWyAuthorizedStateEntryList(key);
				var batchList = new List<RMaterialBatch>();
				// Suppliers are loaded once and searched by Id for both supplier_key and
				// agentSupplier_key of every entry.
				var supplierList = new RmSupplierService().GetPage(profile);
				foreach (RWyStockOutEntryAuthorizedState item in enterydata)
				{
					// Each entry opens a new RmMaterialBatchAccessor. Item1 of the result is the
					// batch; entries without one add nothing to batchList.
					var eximsg = new RmMaterialBatchAccessor(profile, base.Lang).GetBatchInfoByNumber(item.batch_no, "", "false");
					RMaterialBatch batch = eximsg.Item1;
					if (batch.NotNull())
					{ batchList.Add(batch); }
				}
				// Reads up to 99999 stock rows and keeps the first with Code WWCL. Its Code,
				// InnerCode and Name feed new batches and the NCC payload.
				var stockList = new RmStockAccessor(profile, base.Lang).GetStockList(1, 99999, "false", ref num).Find(x => x.Code == "WWCL");//默认委外仓库WWCL
				string ncclog = string.Empty;
				// Built before the transaction, so its status is the slip's status before
				// confirmation, not 1.
				RWyStockOutLog log = new RWyStockOutLog()
				{
					bill_no = info.bill_no,
					bill_date = Convert.ToDateTime(info.bill_date).Lucid(),
					work_order = info.work_order,
					sale_order = info.sale_order,
					work_qty = info.work_qty,
					remark = info.remark,
					status = info.status,
					operator_code = info.operator_code,
					operator_name = info.operator_name,
					stock_id = info.stock_id,
					stock_name = info.stock_name,
					location_name = info.location_name,
					location_id = info.location_id,
					receive_factory_id = info.receive_factory_id,
					receive_factory_name = info.receive_factory_name,
					pick_user = info.pick_user,
					department_code = info.department_code,
					action = "confirm"
				};
				string message = accessor.InTransaction(() =>
				{
					// Status 1 marks the slip confirmed; refuse sets 2 and return sets 0.
					info.status = "1";
					string message2 = accessor.Update<RWyStockOut>(info);
					if (!message2.IsEmpty())
					{
						return message2;
					}
					string message3 = accessor.Insert(log);
					if (!message3.IsEmpty())
					{
						return message3;
					}
					var ncclist = new List<string>();
					foreach (RWyStockOutEntryAuthorizedState item2 in enterydata)
					{
						// Both the supplier and the agent supplier must be in the loaded list, or
						// the transaction ends with both keys in the message.
						RmSuppliers supplierinfo = supplierList.Find(x => x.Id == item2.supplier_key);
						RmSuppliers agentSupplierinfo = supplierList.Find(x => x.Id == item2.agentSupplier_key);
						if (supplierinfo == null || agentSupplierinfo == null)
						{
							return "供应商【" + item2.supplier_key + "或" + item2.agentSupplier_key + "】不存在。";
						}
						RMaterial material = accessor.GetMaterialByCode(item2.material_code);
						if (material.IsNull())
						{ return "物料不存在"; }
						List<RMaterialBatch> batchinfo = accessor.GetStockInBatch(item2.batch_no);
						// With no batch row for this number, a new batch is inserted with
						// ReceiveNum 0 and the negated quantity as StockNum and FormerReceiveNum,
						// e.g. 12 issued gives -12. LocationId is the WWCL stock's Code, and
						// Status 2, IsValid 2 and WaterCode -1 are fixed.
						if (batchinfo.Count() == 0)
						{
							RMaterialBatch mbatch = new RMaterialBatch()
							{
								Number = item2.batch_no,
								MaterialTypeId = material.MaterialTypeId,
								MaterialCode = material.Code,
								ReceiveNum = 0,
								FormerReceiveNum = (item2.stockout_qty * -1),
								SupplierBatchNumber = item2.supplier_Batch_no,
								SupplierId = item2.supplier_key,
								AgentSupplierId = item2.agentSupplier_key,
								StockId = info.stock_id,
								LocationId = stockList.Code,
								Status = 2,
								ReceiveUserId = "",
								ReceiveTime = Convert.ToDateTime(info.bill_date).Lucid(),
								ProductionTime = Convert.ToDateTime(item2.life_date).Lucid(),
								TimeType = (material.timeType ?? ""),
								ValidTime = (material.validTime ?? ""),
								CreateTime = Convert.ToDateTime(info.bill_date).Lucid(),
								WarehousingTime = Convert.ToDateTime(info.bill_date).Lucid(),
								NeedCheck = 0,
								IsValid = 2,
								DateStr = "",
								WaterCode = -1,
								StockNum = (item2.stockout_qty * -1)
							};
							var batchmessage = accessor.Insert(mbatch);
							if (!batchmessage.IsEmpty()) { return batchmessage; }
						}
						else
						{
							// Sums stockout_qty over the issue entries the accessor returns for
							// this batch.
							double stock_out = accessor.GetStockOutByStockInBatch(item2.batch_no).Sum(a => a.stockout_qty);
							// The entry's quantity left the batch when the slip was saved, so the
							// remaining stock is batch stock minus earlier issues, e.g. 80 minus 30
							// leaves 50; a negative result aborts the transaction.
							double surplus_num = batchinfo.FirstOrDefault().StockNum - stock_out;
							if (surplus_num >= 0)
							{
								// The batch is set to that surplus as an absolute value.
								IExecute cu = accessor.SetStockBatch(item2.batch_no, surplus_num);
								if (!cu.Success) { return cu.Message; }
							}
							else
							{
								return "批次【" + batchinfo.First().OriginalBatchNo + "】库存不足";
							}
						}
						ncclist.Add(item2.Key);
					}
					// One ROtherStockOutEntryLog per confirmation links the slip key to its
					// bill_no; sendInfo_UniqueCode is left empty.
					ROtherStockOutEntryLog outEntryLog = new ROtherStockOutEntryLog()
					{
						parent_key = info.Key,
						sendInfo_key = info.bill_no,
						sendInfo_UniqueCode = ""
					};
					var elogmessage = accessor.Insert(outEntryLog);
					if (!elogmessage.IsEmpty())
					{ return elogmessage; }
					// 同步NCC
					Logger.Write("开始对接委外材料发料--WMS下发");
					// The NCC post runs inside the transaction. An error reply returns a message
					// from the lambda before the desc row and the Remark1 updates are written.
					if (MeltezaNccClient.Required)
					{
						var data = new NCCRawMaterialParam()
						{
							bill_no = info.bill_no,
							bill_date = Convert.ToDateTime(info.bill_date).Lucid(),
							sale_order = info.sale_order,
							work_order = info.work_order,
							work_qty = info.work_qty,
							operator_code = info.operator_code,
							operator_name = info.operator_name,
							stock_code = info.stock_id,
							stock_name = info.stock_name,
							location_name = "",
							location_code = "",
							Details = new List<NCCRawMaterialweParamEntry>()

						};
						// N numbers the detail lines from 1 in entry order and becomes
						// sys_subloid.
						int N = 0;
						foreach (RWyStockOutEntryAuthorizedState item in enterydata)
						{
							N++;
							// The supplier check repeats because this loop builds the payload on
							// its own; each detail carries both suppliers' InnerCode and Name.
							RmSuppliers supplierinfo = supplierList.Find(x => x.Id == item.supplier_key);
							RmSuppliers agentSupplierinfo = supplierList.Find(x => x.Id == item.agentSupplier_key);
							if (supplierinfo == null || agentSupplierinfo == null)
							{
								return "供应商【" + item.supplier_key + "或" + item.agentSupplier_key + "】不存在。";
							}
							// Stock and location code and name both come from the WWCL stock's
							// InnerCode and Name, and old_qty repeats stockout_qty.
							var detail = new NCCRawMaterialweParamEntry()
							{
								sys_subloid = N.ToString(),
								material_code = item.material_code,
								batch_no = item.batch_no,
								stockout_qty = item.stockout_qty,
								stockout_type = item.out_type,
								stock_code = stockList.InnerCode,
								stock_name = stockList.Name,
								stock_loc_code = stockList.InnerCode,
								stock_loc_name = stockList.Name,
								old_qty = item.stockout_qty,
								supplier_code = supplierinfo.InnerCode,
								supplier_name = supplierinfo.Name,
								agent_supplier_code = agentSupplierinfo.InnerCode,
								agent_supplier_name = agentSupplierinfo.Name,
								life_date = Convert.ToDateTime(item.life_date).Lucid(),
								supplier_batch_no = item.supplier_Batch_no
							};
							data.Details.Add(detail);
						}
						var ncc = new MeltezaNccClient();
						Json ncc_result = Json.From(ncc.PostJson("/nccloud/api/ic/materialout/save", data));
						// Only code 100 counts as success. Any other code returns the NCC message,
						// e.g. message X yields 材料发料对接NCC返回错误：X.
						if (ncc_result["code"] != "100")
						{
							return "材料发料对接NCC返回错误：" + ncc_result["message"];
						}
						if (ncc_result["code"] == "100")
						{
							Logger.Write("单据" + info.bill_no + "发送NCC委外材料发料单成功--WMS下发");
							// The returned cgeneralhids value is kept in Remark2 of a new
							// RWyStockOutEntryDesc and in Remark1 of every entry.
							RWyStockOutEntryDesc desc = new RWyStockOutEntryDesc
							{
								parent_key = info.Key,
								Remark2 = ncc_result["cgeneralhids"]
							};
							var descmessage = accessor.Insert(desc);
							if (!descmessage.IsEmpty())
							{
								return descmessage;
							}
							foreach (RWyStockOutEntryAuthorizedState item in enterydata)
							{
								item.Remark1 = ncc_result["cgeneralhids"];
								var updatemessage = accessor.Update<RWyStockOutEntryAuthorizedState>(item);
								if (!updatemessage.IsEmpty()) { return updatemessage; }
							}
						}
					}
					return null;
				});
				// Runs after the transaction has finished. A failure here is only logged, and the
				// transaction's message is still returned.
				if (!ncclog.IsEmpty())
				{
					try { accessor.Execute(ncclog); } catch (Exception ex) { Logger.Write("NCC保存回写失败", ex.Message); }
				}
				return message;
			}
			finally { accessor?.Dispose(); }
		}
		/// <summary>
		/// Refuses a stock-out slip by setting status 2, with no log row. For every entry it sets
		/// the batch to the summed StockNum plus stockout_qty through SetStockBatch2, e.g. 30 on
		/// hand and 20 issued gives 50.
		/// </summary>
		public string refuseWyStockOut(string profile, string key)
		{
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				return accessor.InTransaction(() =>
				{
					RWyStockOut info = accessor.GetRWyStockOut(key);
					if (info.IsNull())
					{
						return "委外出库单不存在";
					}
					info.status = "2";
					string message = accessor.Update<RWyStockOut>(info);
					if (!message.IsEmpty())
					{
						return message;
					}
					List<RWyStockOutEntryAuthorizedState> enterydata = accessor.GetWyAuthorizedStateEntryList(key);
					foreach (RWyStockOutEntryAuthorizedState item in enterydata)
					{
						List<RMaterialBatch> batchinfo = accessor.GetStockInBatch(item.batch_no);
						double stock_num = batchinfo.Sum(a => a.StockNum);
						IExecute cu = accessor.SetStockBatch2(item.batch_no, stock_num + item.stockout_qty);
						if (!cu.Success) { return cu.Message; }
					}
					return null;
				});
			}
		}
		/// <summary>
		/// Sends a slip back: status 0, and every confirm log for its bill_no gets Flag 2. When
		/// MeltezaNccClient.Required, the NCC document named by NccCgeneralhid is deleted in the
		/// same transaction. Batch stock is not changed here.
		/// </summary>
		public string ReturnWyStockOut(string profile, string key)
		{
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				return accessor.InTransaction(() =>
				{
					RWyStockOut info = accessor.GetRWyStockOut(key);
					if (info.IsNull())
					{
						return "委外出库单不存在";
					}
					info.status = "0";
					string message = accessor.Update<RWyStockOut>(info);
					if (message.NotEmpty())
					{
						return message;
					}
					// Only log rows with action confirm are flagged; insert, update and delete
					// logs keep their Flag.
					var logList = accessor.GetStockWyOutByBillNo(info.bill_no).Where(x => x.action == "confirm").ToList();
					logList.ForEach(x => x.Flag = 2);
					IExecute execute = accessor.Update<RWyStockOutLog>(logList);
					if (!execute.Success)
					{
						return execute.Message;
					}
					Logger.Write("开始对接委外材料发料删除--WMS退回");
					if (MeltezaNccClient.Required)
					{
						// Without a stored NccCgeneralhid there is no NCC document to address, so
						// the method stops with a message that names NccReturnNO.
						if (info.NccCgeneralhid.IsNull() || info.NccCgeneralhid.IsEmpty())
						{
							return "委外出库单据" + info.bill_no + "发料时未存储NCC发料单主键，不支持删除NCC" + info.NccReturnNO + "发料单。";
						}
						// The delete endpoint takes an array of ids; here a single-element array
						// carries this slip's id.
						var data = new { cgeneralhids = new List<string>() { info.NccCgeneralhid }.ToArray() };
						Json ncc_result = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", data));
						// Success is the string true in the success field; anything else is
						// treated as an error.
						if (ncc_result["success"] != "true")
						{
							string ncc_message = ncc_result.ToString();
							// The reply text is cut before the errorStack field so only the
							// leading part is logged. If the marker is absent or at position 0,
							// the whole text is kept.
							int pos = ncc_message.IndexOf("\",\"errorStack\":\"");
							if (pos > 0)
							{
								ncc_message = ncc_message.Substring(0, pos);
							}
							Logger.Write("删除委外材料发料对接NCC--WMS退回", "/nccloud/api/ic/materialoutext/operation/delete", "删除委外材料发料对接NCC", Json.From(data).ToString(), ncc_message);
							return "退回材料发料对接NCC删除单据返回错误" + ncc_result["message"].ToString();
						}
						Logger.Write("WMS单据" + info.bill_no + "删除NCC委外材料发料单" + info.NccReturnNO + "成功--WMS退回");
					}
					return null;
				});
			}
		}
		/// <summary>
		/// Soft-deletes a slip with Flag 2, writes a delete log, restores batch stock for every
		/// entry, and when the ERP link is on and the slip is neither pending nor refused, deletes
		/// the ERP issue document in the same transaction.
		/// </summary>
		public string DelWyStockOut(string profile, string key)
		{
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				return accessor.InTransaction(() =>
				{
					RWyStockOut info = accessor.GetRWyStockOut(key);
					if (info.IsNull())
					{
						return "委外出库单不存在";
					}
					// The header is marked with Flag 2 instead of being removed, and its status is
					// left as is so the NCC check below can read it.
					info.Flag = 2;
					string message = accessor.Update<RWyStockOut>(info);
					if (message.NotEmpty())
					{
						return message;
					}
					// Like the update log, the delete log forces status 0 and omits pick_user and
					// department_code.
					RWyStockOutLog log = new RWyStockOutLog()
					{
						bill_no = info.bill_no,
						bill_date = Convert.ToDateTime(info.bill_date).Lucid(),
						work_order = info.work_order,
						sale_order = info.sale_order,
						work_qty = info.work_qty,
						remark = info.remark,
						status = "0",
						operator_code = info.operator_code,
						operator_name = info.operator_name,
						stock_id = info.stock_id,
						stock_name = info.stock_name,
						location_name = info.location_name,
						location_id = info.location_id,
						receive_factory_id = info.receive_factory_id,
						receive_factory_name = info.receive_factory_name,
						action = "delete"
					};
					var logmessage = accessor.Insert(log);
					if (!logmessage.IsEmpty()) { return logmessage; }

					List<RWyStockOutEntryAuthorizedState> enterydata = accessor.GetWyAuthorizedStateEntryList(key);
					foreach (RWyStockOutEntryAuthorizedState item in enterydata)
					{
						// Stock is restored for every entry whatever the slip's status, e.g. 30 on
						// hand plus 20 issued gives 50.
						double stock_num = accessor.GetStockInBatch(item.batch_no).Sum(a => a.StockNum);
						IExecute cu = accessor.SetStockBatch2(item.batch_no, stock_num + item.stockout_qty);
						if (!cu.Success) { return cu.Message; }
					}

					Logger.Write("开始对接委外材料发料删除--WMS删除");
					// Status 1, set by passWyStockOut, reaches the NCC delete. Status 0 is what
					// ReturnWyStockOut leaves after deleting the NCC document, and 2 is the
					// refused status, which never posts.
					if (MeltezaNccClient.Required && info.status != "0" && info.status != "2")
					{
						if (info.NccCgeneralhid.IsNull() || info.NccCgeneralhid.IsEmpty())
						{
							return "委外出库单据" + info.bill_no + "发料时未存储NCC发料单主键，不支持删除NCC" + info.NccReturnNO + "发料单。";
						}
						var data = new { cgeneralhids = new List<string>() { info.NccCgeneralhid }.ToArray() };
						Json ncc_result = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/operation/delete", data));
						if (ncc_result["success"] != "true")
						{
							string ncc_message = ncc_result.ToString();
							int pos = ncc_message.IndexOf("\",\"errorStack\":\"");
							if (pos > 0)
							{
								ncc_message = ncc_message.Substring(0, pos);
							}
							Logger.Write("删除委外材料发料对接NCC--WMS删除", "/nccloud/api/ic/materialoutext/operation/delete", "删除委外材料发料对接NCC", Json.From(data).ToString(), ncc_message);
							return "退回材料发料对接NCC删除单据返回错误" + ncc_result["message"].ToString();
						}
						Logger.Write("WMS单据" + info.bill_no + "删除NCC委外材料发料单" + info.NccReturnNO + "成功--WMS删除");
					}
					return null;
				});
			}
		}
		/// <summary>
		/// Creates an outsourcing return slip the same way as InsertWyStockOut, but entries get
		/// out_type 委外退库. No material or stock check is made and no batch changes.
		/// </summary>
		public string InsertWyStockOutReturn(string profile, RWyStockOut info, RWyStockOutEntryAuthorizedState[] list, out string billinfokey)
		{
			billinfokey = "";
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				accessor.InTransaction(() =>
				{
					string message = accessor.InsertWyStockOut(info);
					if (!message.IsEmpty()) { throw new Exception(message); }
					string billkey = info.Key;
					RWyStockOutLog log = new RWyStockOutLog()
					{
						bill_no = info.bill_no,
						bill_date = Convert.ToDateTime(info.bill_date).Lucid(),
						work_order = info.work_order,
						sale_order = info.sale_order,
						work_qty = info.work_qty,
						remark = info.remark,
						status = info.status,
						operator_code = info.operator_code,
						operator_name = info.operator_name,
						stock_id = info.stock_id,
						stock_name = info.stock_name,
						location_name = info.location_name,
						location_id = info.location_id,
						receive_factory_id = info.receive_factory_id,
						receive_factory_name = info.receive_factory_name,
						pick_user = info.pick_user,
						department_code = info.department_code,
						action = "insert"
					};
					var logmessage = accessor.Insert(log);
					if (!logmessage.IsEmpty()) { throw new Exception(logmessage); }
					foreach (RWyStockOutEntryAuthorizedState item in list)
					{
						item.parent_key = billkey;
						item.out_type = "委外退库";
						var entrymessage = accessor.InsertWyStockOutEntryAuthorizedState(item);
						if (!entrymessage.IsEmpty()) { throw new Exception(entrymessage); }
					}
					return null;
				});
				billinfokey = info.Key;
				return null;
			}
		}
		/// <summary>
		/// Sets only status 2; return entries never changed batch stock, so nothing is given back.
		/// </summary>
		public string refuseWyStockOutReturn(string profile, string key)
		{
			using (RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang))
			{
				return accessor.InTransaction(() =>
				{
					RWyStockOut info = accessor.GetRWyStockOut(key);
					if (info.IsNull())
					{
						return "委外退库单不存在";
					}
					info.status = "2";
					string message = accessor.Update<RWyStockOut>(info);
					if (!message.IsEmpty())
					{
						return message;
					}
					return null;
				});
			}
		}
		/// <summary>
		/// Confirms a return slip. Outside the transaction it checks each entry's suppliers and
		/// material, and that its batch number is new, building an RMaterialBatch object for each.
		/// Inside the transaction it sets status 1 and inserts the confirm log.
		/// </summary>
		public string passWyStockOutReturn(string profile, string key)
		{
			RmMaterialAccessor accessor = new RmMaterialAccessor(profile, base.Lang);
			try
			{
				int num = 0;
				// One timestamp taken before the loop stamps the receive, production, create and
				// warehousing times of every batch built below.
				DateTime date = DateTime.Now;
				RWyStockOut info = accessor.GetRWyStockOut(key);
				if (info.IsNull())
				{
					return "委外退库单不存在";
				}
				List<RWyStockOutEntryAuthorizedState> enterydata = accessor.GetWyAuthorizedStateEntryList(key);
				var batchList = new List<RMaterialBatch>();
				var supplierList = new RmSupplierService().GetPage(profile);
				var stockList = new RmStockAccessor(profile, base.Lang).GetStockList(1, 99999, "false", ref num).Find(x => x.Code == "WWCL");//默认委外仓库WWCL
				string ncclog = string.Empty;
				RWyStockOutLog log = new RWyStockOutLog()
				{
					bill_no = info.bill_no,
					bill_date = Convert.ToDateTime(info.bill_date).Lucid(),
					work_order = info.work_order,
					sale_order = info.sale_order,
					work_qty = info.work_qty,
					remark = info.remark,
					status = info.status,
					operator_code = info.operator_code,
					operator_name = info.operator_name,
					stock_id = info.stock_id,
					stock_name = info.stock_name,
					location_name = info.location_name,
					location_id = info.location_id,
					receive_factory_id = info.receive_factory_id,
					receive_factory_name = info.receive_factory_name,
					pick_user = info.pick_user,
					department_code = info.department_code,
					action = "confirm"
				};
				#region 添加批次信息，追溯批次预留信息中来料批次必须显示
				// These checks run before the transaction and throw, so a missing supplier or
				// material, or an existing batch number, leaves as an exception; the finally block
				// still disposes the accessor.
				foreach (RWyStockOutEntryAuthorizedState item in enterydata)
				{
					var supplierinfo = supplierList.Find(x => x.Id == item.supplier_key);
					var agentSupplierinfo = supplierList.Find(x => x.Id == item.agentSupplier_key);
					if (supplierinfo == null || agentSupplierinfo == null)
					{
						throw new Exception("供应商【" + item.supplier_key + "或" + item.agentSupplier_key + "】不存在。");
					}
					RMaterial material = accessor.GetMaterialByCode(item.material_code);
					if (material.IsNull())
					{ throw new Exception("物料不存在"); }
					// A batch number that GetBatchInfo already finds stops the confirmation.
					if (accessor.GetBatchInfo(item.batch_no).Count() > 0)
					{ throw new Exception("批次" + item.batch_no + "已经存在，禁止添加相同批次号物料信息"); }
					// Unlike the batch in passWyStockOut, this one has Status 5 and takes
					// LocationId from the entry's stock_loc_key. Stock is again the negated
					// quantity, e.g. 8 gives -8, and unit fields fall back to empty strings.
					var mbatch = new RMaterialBatch()
					{
						Number = item.batch_no,
						MaterialTypeId = material.MaterialTypeId,
						MaterialCode = material.Code,
						ReceiveNum = 0,
						FormerReceiveNum = (item.stockout_qty * -1),
						SupplierBatchNumber = item.supplier_Batch_no,
						SupplierId = item.supplier_key,
						AgentSupplierId = item.agentSupplier_key,
						StockId = info.stock_id,
						LocationId = item.stock_loc_key,
						Status = 5,
						ReceiveUserId = "",
						ReceiveTime = date.Lucid(),
						ProductionTime = date.Lucid(),
						TimeType = (material.timeType ?? ""),
						ValidTime = (material.validTime ?? ""),
						CreateTime = date.Lucid(),
						WarehousingTime = date.Lucid(),
						NeedCheck = 0,
						IsValid = 2,
						DateStr = "",
						WaterCode = -1,
						StockNum = (item.stockout_qty * -1),
						BusinessType = "",
						Purchasing = "",
						Receipttype = "",
						cunitid = material.cunitid ?? "",
						castunitid = material.castunitid ?? "",
						vchangerate = material.vchangerate ?? ""
					};
					batchList.Add(mbatch);
				}
				#endregion
				// The transaction only sets status 1 and writes the confirm log; its message, or
				// null, is returned.
				string message = accessor.InTransaction(() =>
				{
					info.status = "1";
					string message2 = accessor.Update<RWyStockOut>(info);
					if (!message2.IsEmpty())
					{
						return message2;
					}
					string message3 = accessor.Insert(log);
					if (!message3.IsEmpty())
					{
						return message3;
					}
					return null;
				});
				if (!ncclog.IsEmpty())
				{
					try { accessor.Execute(ncclog); } catch (Exception ex) { Logger.Write("NCC保存回写失败", ex.Message); }
				}
				return message;
			}
			finally { accessor?.Dispose(); }
		}
		#endregion
	}
}
