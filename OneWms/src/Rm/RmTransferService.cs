/*
 * Handles stock transfers between stock locations and between factories. It generates document
 * numbers, moves batches within one factory and across two, queries and pages transfer records,
 * revokes transfers, receives allocations into stock, and reverses material conversions. Each
 * method opens its own accessor on a profile and disposes it before returning; cross-factory
 * methods open a second accessor on the other factory's profile, taken from NewFactory,
 * AllocationArea or the factory list. Supplier and factory names are filled in from dictionaries
 * built per call. Failures come back as message strings, and BatchMoveCrossFactory, Warehousing
 * and DelmaterialChange return null when they finish.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmTransferService : ServiceBase
    {
        /// <summary>
        /// The number is made from a type prefix, profileCode and the date as yyyyMMdd; for
        /// example, type "1" with code P gives "DB" + "P" + the eight date digits. That string and
        /// the width 5 go to the accessor's GetWaterNumber, whose result is returned. A type
        /// outside "0" to "6" leaves only the date, with no prefix and no profile code.
        /// </summary>
        public string GetNumber(string type, string profile, string profileCode)
        {
            using (RmTransferAccessor materialAccessor = new RmTransferAccessor(profile, Lang))
            {
                DateTime now = DateTime.Now;
                // The year is passed as a string, so "0000" does not pad it and it is used as is.
                // Month and day are numbers padded to two digits, so March becomes "03".
                string strDateTime = string.Format("{0:0000}{1:00}{2:00}", now.Year.ToString() ?? "", now.Month, now.Day);
                // The checks are separate ifs, but the type values are distinct, so at most one
                // prefix is added.
                bool flag = type == "0";
                if (flag)
                {
                    strDateTime = "YK" + profileCode + strDateTime;
                }
                bool flag2 = type == "1";
                if (flag2)
                {
                    strDateTime = "DB" + profileCode + strDateTime;
                }
                bool flag3 = type == "2";
                if (flag3)
                {
                    strDateTime = "CK" + profileCode + strDateTime;
                }
                bool flag4 = type == "3";
                if (flag4)
                {
                    strDateTime = "TK" + profileCode + strDateTime;
                }
                bool flag5 = type == "4";
                if (flag5)
                {
                    strDateTime = "XTZH" + profileCode + strDateTime;
                }
                bool flag6 = type == "5";
                if (flag6)
                {
                    strDateTime = "CC" + profileCode + strDateTime;
                }
                bool flag7 = type == "6";
                if (flag7)
                {
                    strDateTime = "CPQTCK" + profileCode + strDateTime;
                }
                return materialAccessor.GetWaterNumber(strDateTime, "", 5);
            }
        }

        /// <summary>
        /// 批量调拨
        /// </summary>
        public string BatchMove(MoveBatchRequest request, string userkey)
        {
            using (var materialAccessor = new RmTransferAccessor(request.profile, Lang))
            {
                return materialAccessor.Move(request, userkey);
            }
        }

        /// <summary>
        /// 查询物料调拨记录
        /// </summary>
        public List<TransferRecord> getMoveRecord(MaterialBatchSearchModel model, string profile)
        {
            var batch = new List<TransferRecord>();
            using (var materialAccessor = new RmTransferAccessor(profile, Lang))
            {
                // Only rows with _flag 1 and Type 0 are returned. The left joins keep a record
                // whose new warehouse or location key matches nothing, with null names.
                string str = "SELECT a.*,s.Name as newStockName,l.LocationName as newLocationName from rm_transfer_record a\r\n                            left join rm_stock s on s._key = a.NewWarehouse\r\n                            left join rm_stock_location l on l._key  = a.NewLocation\r\n                                where a._flag = 1 and a.Type = 0 ";
				// Code and number filters are substring LIKE matches. Warehouse and location are
				// exact comparisons against the key columns NewWarehouse and NewLocation, so
				// warehouseName must carry a key. Every value passes through SqlText first.
				if (model.MaterialCode.NotEmpty())
                {
                    str = str + " and a.ItemNo like '%" + SqlText(model.MaterialCode) + "%'";
                }
                if (model.Number.NotEmpty())
                {
                    str = str + " and a.BatchNo like '%" + SqlText(model.Number) + "%'";
                }
                if (model.warehouseName.NotEmpty())
                {
                    str = str + " and a.NewWarehouse = '" + SqlText(model.warehouseName) + "'";
                }
                if (model.location.NotEmpty())
                {
                    str = str + " and a.NewLocation = '" + SqlText(model.location) + "'";
                }
                // Newest records come first.
                str += " order by a.CreateTime DESC";
                batch = materialAccessor
                  .Query<TransferRecord>(str, null).ToList();

            }
            return batch;
        }

        /// <summary>
        /// 跨厂调拨
        /// </summary>
        /// <param name="isTransfer">转移更新状态用:有一步是转移</param>
        public string BatchMoveCrossFactory(MoveBatchRequest request, bool isTransfer = true)
        {
            List<AllowBatchMode> allowBatch = new List<AllowBatchMode>();
            List<SubList> subLists = new List<SubList>();
            List<RmSuppliers> suppliers1 = GetSuppliersList();
            // Suppliers are keyed by Id. ToDictionary throws if two suppliers share an Id.
            Dictionary<string, RmSuppliers> suppliers = suppliers1.ToDictionary(a => a.Id); //负责供应商对应

            using (var materialAccessor = new RmMaterialBatchAccessor(request.profile, Lang))
            {
                // ids is comma-separated. For example, "k1,k2,k3" expects three rows; if only two
                // come back, the method returns before any write in either factory.
                allowBatch = materialAccessor.GetList(request.ids);
                if (allowBatch.Count != request.ids.Split(',').Count())
                {
                    return "未获取到所有的调拨数据";
                }
                // SupplierName arrives holding a supplier Id and is overwritten with that
                // supplier's name, or "" for an unknown Id, before the rows are copied to the new
                // factory.
                allowBatch.ForEach(a => a.SupplierName = suppliers.ContainsKey(a.SupplierName) ? suppliers[a.SupplierName].Name : "");
                // Sub lists are read through the same source accessor, before any source-side
                // update below.
                subLists = materialAccessor.GetSubList(request.ids);
            }

            // With isTransfer false the source-side step is skipped and only the target factory
            // data is written.
            if (isTransfer)
            {
                using (var transferAccessor = new RmTransferAccessor(request.profile, Lang))
                {
                    // A non-empty message stops here, so the target factory is not touched.
                    var res = transferAccessor.MoveCrossFactory(request);
                    if (!string.IsNullOrEmpty(res))
                    {
                        return res;
                    }
                }
            }


            // The target side opens an accessor on request.NewFactory as its profile and receives
            // the batches and sub lists read from the source.
            using (var transferAccessor = new RmTransferAccessor(request.NewFactory, Lang))
            {
                var res = transferAccessor.AddnewFactoryData(request, allowBatch, subLists);
                if (!string.IsNullOrEmpty(res))
                {
                    return res;
                }
            }
            return null;
        }


        /// <summary>
        /// 调拨撤销
        /// </summary>

        public string AllocationRechange(string profile, string code, int type, string userId)
        {
            // Builds a process log with Status 3 from the first batch row of the document code,
            // then changes the record status and inserts the log.
            var rmp = new RMaterialProcessLog();
            using (var accessor = new RmTransferRecordAccessor(profile, Lang))
            {

                // 查询此单据下的批次
                var transfer = accessor.GetBatchEdit(code);

                if (transfer.Count < 1)
                {
                    return "未获取" + code + "到数据";
                }
                rmp.Number = transfer?[0]?.BatchNo;
                rmp.Num = transfer[0].FormerReceiveNum;
                using (var materiaAaccessor = new RmMaterialAccessor(profile, Lang))
                {
                    // NumAll is the material's current total plus this batch's FormerReceiveNum;
                    // for example, a total of 100 with Num 20 gives 120. With no material row, it
                    // is just 20.
                    var materia = materiaAaccessor.GetSearchNum(transfer[0].MaterialTypeId);
                    if (materia.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(materia[0].NumAll.ToString()))
                        {
                            rmp.NumAll = materia[0].NumAll + rmp.Num;
                        }
                        else
                        {
                            rmp.NumAll = 0 + rmp.Num;
                        }
                    }
                    else
                    {
                        rmp.NumAll = 0 + rmp.Num;
                    }
                }
                rmp.MaterialTypeId = transfer[0].MaterialTypeId;
                rmp.SupplierId = transfer[0].SupplierId;
                rmp.StockId = transfer[0].StockId;
                rmp.LocationId = transfer[0].LocationId;
                rmp.AllocationNo = transfer[0].AllocationNo;
                rmp.OriginalBatchNo = transfer[0].OriginalBatchNo;
                rmp.Status = 3;
                rmp.CreateUserId = userId;
                rmp.CreateTime = DateTime.Now.Lucid(true, true, true, true);
                rmp.Profile = profile;
                // 修改transferRecord状态
                if (accessor.ChangeTransferRecordStatus(code, type).NotEmpty())
                {
                    return "修改调拨申请表失败";
                }
                using (var materialAcc = new RmMaterialBatchAccessor(profile, Lang))
                {
                    // The log goes through a batch accessor on the same profile, and its result is
                    // the method's result.
                    return materialAcc.InsertRMaterialProcessLog(rmp);
                }
            }
        }

        /// <summary>
        /// Receives an allocation into the stock and location given by the caller rather than those
        /// stored on the record. Record updates use profile, and batch updates use the profile
        /// named by the first row's AllocationArea. Any failure is thrown inside the transaction
        /// callbacks and turned into the returned message; null means every step finished.
        /// </summary>
        public string Warehousing(string profile, string code, int type, string userId, string stockId, string locationId, string noticekey)
        {
            try
            {
                RMaterialProcessLog rmp = new RMaterialProcessLog();
                using (var accessor = new RmTransferRecordAccessor(profile, Lang))
                {
                    accessor.InTransaction(() =>
                    {
                        // 查询此单据下的批次
                        var transfer = accessor.GetRegionAllocation(code);

                        if (transfer.Count < 1)
                        {
                            // Failures leave the InTransaction callbacks by throwing, and the
                            // outer catch turns them into the returned message.
                            throw new Exception("未获取" + code + "到数据");
                        }
                        using (var maateriaAaccessor = new RmMaterialAccessor(profile, Lang))
                        using (var batchAccessor = new RmMaterialBatchAccessor(transfer[0].AllocationArea, Lang))
                        {
                            batchAccessor.InTransaction(() =>
                            {

                                rmp.Number = transfer?[0]?.BatchNo;
                                rmp.Num = transfer[0].FormerReceiveNum;
                                var materia = maateriaAaccessor.GetSearchNum(transfer[0].MaterialTypeId);
                                if (materia.Count > 0)
                                {
                                    if (!string.IsNullOrEmpty(materia[0].NumAll.ToString()))
                                    {
                                        rmp.NumAll = materia[0].NumAll + rmp.Num;
                                    }
                                    else
                                    {
                                        rmp.NumAll = 0 + rmp.Num;
                                    }
                                }
                                else
                                {
                                    rmp.NumAll = 0 + rmp.Num;
                                }
                                rmp.MaterialTypeId = transfer[0].MaterialTypeId;
                                rmp.SupplierId = transfer[0].SupplierId;
                                rmp.StockId = stockId;
                                rmp.LocationId = locationId;
                                rmp.AllocationNo = transfer[0].AllocationNo;
                                rmp.OriginalBatchNo = transfer[0].OriginalBatchNo;
                                // Status 2 marks this log, where AllocationRechange uses 3.
                                rmp.Status = 2;
                                rmp.CreateUserId = userId;
                                rmp.CreateTime = DateTime.Now.Lucid(true, true, true, true);
                                rmp.Profile = profile;
                                // 修改原厂区的库存
                                var changeStatus = batchAccessor.ChangeMoveStates(code, type, stockId, locationId);
                                if (!string.IsNullOrEmpty(changeStatus))
                                {
                                    throw new Exception(changeStatus);
                                }
                                if (accessor.ChangeTransferRecordStatus2(code, type, noticekey).NotEmpty())
                                {
                                    throw new Exception("修改调拨申请表失败");
                                }
                                // Type 2 stops after the two status updates; rmp is passed on only
                                // for other types.
                                if (type != 2)
                                {
                                    using (var materialAcc = new RmMaterialBatchAccessor(profile, Lang))
                                    {
                                        var inm = materialAcc.InsertMaterial(rmp, code, stockId, locationId, type);
                                        if (inm.NotEmpty())
                                        {
                                            throw new Exception(inm);
                                        }
                                    }
                                }
                            });

                        }
                    });

                }
            }
            catch (Exception ex)
            {
                // Every thrown message, including the ones raised above, comes back as this
                // string.
                return global::Extensions.Message(ex);
            }
            return null;
        }

        /// <summary>
        /// 调拨记录管理
        /// </summary>

        public PageItem<MoveRrecordResponse> TransferRecord(string profile, int page, int pageSize, string selectItem, string userkey)
        {
            // The accessor fills nums by ref with the total row count, which becomes Total, while
            // DataList holds only the requested page.
            var result = new PageItem<MoveRrecordResponse>() { Page = page, PageSize = pageSize };
            var nums = 0;

            using (var accessor = new RmTransferRecordAccessor(profile, Lang))
            {
                result.DataList = accessor.GetBatch(page, pageSize, selectItem, userkey, ref nums);
                using (var accessor1 = new LoginService())
                {
                    // Factories are keyed by Profile, and a duplicate Profile makes ToDictionary
                    // throw. Each row's PlantArea is looked up as a profile, and Name gets that
                    // factory's Alias or "".
                    var facs = accessor1.ListFactory().ToDictionary(a => a.Profile);
                    result.DataList.ForEach(a => a.Name = facs.ContainsKey(a.PlantArea) ? facs[a.PlantArea].Alias : "");
                }
                result.Total = nums;
            }
            return result;
        }

        /// <summary>
        /// 调拨记录详情
        /// </summary>
        public List<RecordDetailResponse> TransferRecordDetail(string profile, string transferNo)
        {
            List<RmSuppliers> suppliers1 = GetSuppliersList();

            using (var materialAccessor = new RmTransferRecordAccessor(profile, Lang))
            {

                Dictionary<string, RmSuppliers> suppliers = suppliers1.ToDictionary(a => a.Id);
                var res = materialAccessor.GetBatchDetail(transferNo);
                // supName comes from the accessor holding a supplier Id and is replaced by the
                // name, or "" for an unknown Id.
                res.ForEach(a => a.supName = suppliers.ContainsKey(a.supName) ? suppliers[a.supName].Name : "");
                return res;
            }
        }

        /// <summary>
        /// 调拨撤销操作
        /// </summary>
        public string TransferRevoke(string profile, string transferNo)
        {
            List<RmSuppliers> suppliers1 = GetSuppliersList();
            Dictionary<string, RmSuppliers> suppliers = suppliers1.ToDictionary(a => a.Id);

            List<RecordDetailResponse> res;
            using (var materialAccessor = new RmTransferRecordAccessor(profile, Lang))
            {
                res = materialAccessor.GetBatchDetail(transferNo);
                res.ForEach(a => a.supName = suppliers.ContainsKey(a.supName) ? suppliers[a.supName].Name : "");
            }
            // 先验证，再修改数据
            var recevingFac = res.FirstOrDefault()?.PlantArea; //接收厂区


            // The receiving factory is handled first. If it returns a message, none of the
            // source-profile updates below run.
            var resul = HandleReceivingFactoryData(recevingFac, transferNo); //校验撤销能不能使用

            if (resul.NotEmpty())
            {
                return resul;
            }
            using (var materialAccessor1 = new RmTransferRecordAccessor(profile, Lang))
            {
                // Contains matches "CK" anywhere: GetNumber's type "2" prefix "CK", its type "6"
                // prefix "CPQTCK", and any profile code holding those letters. For those numbers
                // the cross-factory entries joined to the header with that BillNo get _flag 2, and
                // then the header does.
                if (transferNo.Contains("CK"))
                {
                    string UPDATE_MATERIAL_2 = @"update rm_stockOut_crossFactory_entry set _flag=2  FROM rm_stockOut_crossFactory_entry A 
                                     LEFT JOIN rm_stockOut_crossFactory B ON B._key = A.ParentId where B.BillNo = '" + SqlText(transferNo) + "'";
                    materialAccessor1.Execute(UPDATE_MATERIAL_2, null);

                    string UPDATE_MATERIAL_3 = "update rm_stockOut_crossFactory set _flag=2  where BillNo = '" + SqlText(transferNo) + "'";
                    materialAccessor1.Execute(UPDATE_MATERIAL_3, null);
                }
                // The batch numbers from every detail row go to the source-side handler, and its
                // result is returned.
                return materialAccessor1.HandleCalloutFactoryData(res.Select(s => s.BatchNo).ToList(), transferNo);
            }
        }

        /// <summary>
        /// 调拨撤销-修改接收厂区的数据
        /// </summary>
        public string HandleReceivingFactoryData(string receivingFac, string transferNo)
        {
            var profile = receivingFac;
            using (var accessor = new LoginService())
            {
                // The dictionary is keyed by Profile, so the lookup only tests that the factory
                // exists; the Profile read back equals receivingFac, and profile keeps that value.
                // A duplicate Profile makes ToDictionary throw.
                Dictionary<string, Factory> facsDict = accessor.ListFactory().ToDictionary(a => a.Profile);
                if (!facsDict.ContainsKey(receivingFac))
                {
                    return "未找到接收厂区相关信息,撤销失败";
                }
                else
                {
                    profile = facsDict[receivingFac].Profile;
                }
            }
            using (var materialAccessor = new RmTransferRecordAccessor(profile, Lang))
            {
                return materialAccessor.HandleReceivingFactoryData(transferNo);
            }
        }

        /// <summary>
        /// 领退料详情
        /// </summary>
        public List<RRegionAllocations> GetRegionAllocation(string receivingFac, string allocationNo)
        {
            var profile = receivingFac;
            using (var accessor = new LoginService())
            {
                // Here the dictionary is keyed by Key, so receivingFac is a factory Key,
                // translated to its Profile. An unknown key returns null without any query.
                Dictionary<string, Factory> facsDict = accessor.ListFactory().ToDictionary(a => a.Key);
                if (!facsDict.ContainsKey(receivingFac))
                {
                    return null;
                }
                else
                {
                    profile = facsDict[receivingFac].Profile;
                }
            }

            using (var materialAccessor = new RmTransferRecordAccessor(profile, Lang))
            {
                return materialAccessor.GetRegionAllocations(allocationNo);
            }
        }

        /// <summary>
        /// 总部领退料退回删除编辑的领退料记录
        /// </summary>
        public string DeleteRegionAllocationEditRecord(string receivingFac, string allocationNo, List<string> parentBatchNos)
        {
            var profile = receivingFac;
            using (var accessor = new LoginService())
            {
                // Same Key-to-Profile lookup as GetRegionAllocation. An unknown key returns null
                // without calling the accessor.
                Dictionary<string, Factory> facsDict = accessor.ListFactory().ToDictionary(a => a.Key);
                if (!facsDict.ContainsKey(receivingFac))
                {
                    return null;
                }
                else
                {
                    profile = facsDict[receivingFac].Profile;
                }
            }

            using (var materialAccessor = new RmTransferRecordAccessor(profile, Lang))
            {
                return materialAccessor.DeleteRegionAllocationEditRecord(allocationNo, parentBatchNos);
            }
        }

        /// <summary>
        /// 物料形态
        /// </summary>
        public string BatchMaterialChange(MoveBatchRequest request, string userkey)
        {
            using (var materialAccessor = new RmTransferAccessor(request.profile, Lang))
            {
                return materialAccessor.BatchMaterialChange(request, userkey);
            }
        }

        /// <summary>
        /// 物料形态单据删除
        /// </summary>
        public string DelmaterialChange(string key, User user, string profile)
        {
            using (RmTransferAccessor materialAccessor = new RmTransferAccessor(profile, Lang))
            {
            // The detail row is read by key, and its parent_key gives the conversion header.
            RmMaterialChangeDetailLog materialDetailModel = materialAccessor.Get<RmMaterialChangeDetailLog>(key, 1L);
            RmMaterialChangeLog materialChangeLog = materialAccessor.Get<RmMaterialChangeLog>(materialDetailModel.parent_key, 1L);
            // Inside one transaction, the header and detail get Flag 2, the batch rows under
            // newbatchno get Flag 2, and the rows under batchno get the quantity back. Any failure
            // throws.
            materialAccessor.InTransaction(() =>
            {
                materialChangeLog.Flag = 2L;
                string msg = materialAccessor.Update(materialChangeLog);
                bool flag = msg.NotEmpty();
                if (flag)
                {
                    throw new Exception(msg);
                }
                materialDetailModel.Flag = 2L;
                string msgdetail = materialAccessor.Update(materialDetailModel);
                bool flag3 = msgdetail.NotEmpty();
                if (flag3)
                {
                    throw new Exception(msgdetail);
                }
                List<RMaterialBatch> listBatch = materialAccessor.Query<RMaterialBatch>($"select * from rm_material_batch where Number = '{SqlText(materialDetailModel.newbatchno)}'", null).ToList<RMaterialBatch>();
                foreach (RMaterialBatch item in listBatch)
                {
                    // Every row under newbatchno must still hold at least qty; for example,
                    // StockNum 3 with qty 5 throws. All rows are checked before the update below,
                    // so one short row stops both batch updates.
                    bool flag4 = item.StockNum < materialDetailModel.qty;
                    if (flag4)
                    {
                        throw new Exception("批次数量小于转换数量无法回退删除");
                    }
                    item.Flag = 2L;
                }
                Execute result = materialAccessor.Update(listBatch);
                bool flag5 = !result.Success;
                if (flag5)
                {
                    throw new Exception(result.Message);
                }
                List<RMaterialBatch> list = materialAccessor.Query<RMaterialBatch>($"select * from rm_material_batch where Number = '{SqlText(materialDetailModel.batchno)}'", null).ToList<RMaterialBatch>();
                foreach (RMaterialBatch item2 in list)
                {
                    // Each row under the old batch number gets the full qty back and Status 5; for
                    // example, StockNum 10 with qty 5 becomes 15.
                    item2.StockNum += materialDetailModel.qty;
                    item2.Status = 5;
                }
                Execute exeresult = materialAccessor.Update(list);
                bool flag7 = !exeresult.Success;
                if (flag7)
                {
                    throw new Exception(exeresult.Message);
                }
                Logger.Write("开始对接其他出库单删除--WMS删除");
                // NCC deletion runs only when MeltezaNccClient.Required is set. It needs the
                // stored NccCgeneralhid, which is sent as a one-element array.
                bool flag9 = MeltezaNccClient.Required;
                if (flag9)
                {
                    bool flag10 = materialChangeLog.NccCgeneralhid.IsNull() || materialChangeLog.NccCgeneralhid.IsEmpty();
                    if (flag10)
                    {
                        throw new Exception($"单据{materialChangeLog.bill_no}形态转换时未存储NCC形态转换单主键，不支持删除NCC{materialChangeLog.NccReturnNO}形态转换单。");
                    }
                    be<string[]> data = new be<string[]>(new List<string> { materialChangeLog.NccCgeneralhid }.ToArray());
                    Json json = Json.From(new MeltezaNccClient().PostJson("/nccloud/api/ic/transformext/operation/delete", data));
                    // On any success value other than "true", the response text is cut at the
                    // errorStack marker before logging, and the thrown message uses the response's
                    // message field.
                    bool flag11 = json["success"] != "true";
                    if (flag11)
                    {
                        string msge = json.ToString();
                        int indexof = msge.IndexOf("\",\"errorStack\":\"");
                        bool flag12 = indexof > 0;
                        if (flag12)
                        {
                            msge = msge.Substring(0, indexof);
                        }
                        Logger.Write(new object[]
                        {
                            "删除形态转换对接NCC--WMS删除",
                            "/nccloud/api/ic/generaloutext/operation/delete",
                            "删除形态转换单对接NCC",
                            Json.From(data, false, -1, false).ToString(),
                            msge
                        });
                        throw new Exception("删除形态转换对接NCC删除单据返回错误" + json["message"].ToString());
                    }
                    Logger.Write(new object[]
                    {
                        "MES单据" + materialChangeLog.bill_no + "删除NCC形态转换单" + materialChangeLog.NccReturnNO + "成功--WMS删除"
                    });
                }
                // The callback returns null, and the method returns null after InTransaction.
                return null;
            });
            return null;
            }
        }

        /// <summary>
        /// 物料形态记录
        /// </summary>

        public List<RmMaterialChangeDetailLog> GetRmMaterialChangeDetails(MaterialBatchSearchModel model, string profile)
        {
            List<RmMaterialChangeDetailLog> list = new List<RmMaterialChangeDetailLog>();
            // The filter a._flag = 1 is on the left-joined detail table, so headers without detail
            // rows are dropped.
            string strSql = "SELECT a.*,b.bill_date from rm_material_change_log b\r\n                        left join rm_material_change_detail_log a on a.parent_key = b._key\r\n                        where a._flag = 1 and b._flag = 1";
            bool flag = model.MaterialCode.NotEmpty();
            if (flag)
            {
                // The material code matches either the new or the old code, and the batch filter
                // matches either the old or the new batch number.
                strSql = strSql + " and (a.new_materialcode like '%" + SqlText(model.MaterialCode) + "%' or a.old_materialcode like '%" + SqlText(model.MaterialCode) + "%')";
            }
            bool flag2 = model.Number.NotEmpty();
            if (flag2)
            {
                strSql = strSql + " and (a.batchno like '%" + SqlText(model.Number) + "%' or a.newbatchno like '%" + SqlText(model.Number) + "%')";
            }
            strSql += "ORDER BY b.bill_date desc";
            using (RmTransferRecordAccessor materialAccessor = new RmTransferRecordAccessor(profile, Lang))
            {
                list = materialAccessor.Query<RmMaterialChangeDetailLog>(strSql, null).ToList<RmMaterialChangeDetailLog>();
            }
            return list;
        }

        /// <summary>
        /// 货位调整删除
        /// </summary>
        public string DeleteTranferRecord(DeleteTranferRecordModel req)
        {
            using (RmTransferAccessor accessor = new RmTransferAccessor(req.profile, Lang))
            {
                return accessor.DeleteTranferRecord(req);
            }
        }

        /// <summary>
        /// Doubles each single quote, so a'b becomes a''b; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
