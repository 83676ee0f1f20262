/*
 * Moves raw-material stock between batches, warehouses and factories by building SQL text, and
 * issues document numbers from a counter table. Text values pass through SqlText and key lists
 * through SqlKeyList before being concatenated into statements. Multi-statement changes run inside
 * InTransaction, where the first failing Execute's message becomes the result. Move and
 * BatchMaterialChange share one splitting sequence: load the selected batches by key, turn each
 * matched batch into a new batch holding the moved quantity, and queue decrement statements for
 * the source batch. DeleteTranferRecord reverses one such split.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Apewer;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;

namespace One.Wms.Rm
{
    /// <summary>
    /// Methods that write stock return null on success and a message string on failure.
    /// GetWaterNumber instead returns the formatted number, or null when a write fails.
    /// </summary>
    public class RmTransferAccessor : RmAccessorBase
    {
        public RmTransferAccessor(string profile, OneLanguage lang) : base(profile, lang) { }

        public RmTransferAccessor(string profile, Apewer.Source.IDbClient source, OneLanguage lang) : base(profile, source, lang) { }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal, e.g. O'Neil becomes
        /// O''Neil. Null stays null, and concatenating null gives empty text, so the literal
        /// becomes ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Splits a comma list, trims spaces and surrounding quotes from each part, escapes it and
        /// rejoins with ',' so the caller only adds the outer (' and '). Example: "a, 'b'" becomes
        /// a','b, giving ('a','b'). Null input yields ('').
        /// </summary>
        private static string SqlKeyList(string ids)
        {
            if (ids == null) return null;
            return string.Join("','", ids.Split(',').Select(x => SqlText(x.Trim().Trim('\''))));
        }

        /// <summary>
        /// 获取流水号：前缀+流水号+后缀
        /// </summary>
        public string GetWaterNumber( string prefix,string suffix = null,int idx=5)
        {
            // A null suffix is escaped to null and concatenates as empty, so it matches rows whose
            // Suffix is ''. Only active rows (_flag=1) count.
            var sqlwaters = "select number from rm_document_no where Prefix ='" + SqlText(prefix) + "' and Suffix ='"+ SqlText(suffix) + "'   and _flag=1";
            // This default is what a brand-new counter returns, whatever idx is.
            string keysqlnumber = "00001";
            using (var reader = Query(sqlwaters))
            {
                var key = reader.Int32(0);
                // A positive stored counter means the prefix and suffix pair already has a row.
                // Otherwise a row starting at 1 is inserted.
                if (key > 0)
                {
                    var numberl = Convert.ToInt64(key) + 1;
                    // Example: stored number 7, idx 5 and prefix "TR" give 8, "00008" and the
                    // result "TR00008". Numbers longer than idx are not cut.
                    keysqlnumber = numberl.ToString().PadLeft(idx, '0');
                    // The database increments its own value rather than writing the computed one,
                    // so afterwards the stored counter equals the number just returned. If the
                    // update fails, null is returned and no number is issued.
                    var updatenumberSql = "update   rm_document_no set number=number+1  where Prefix ='" + SqlText(prefix) + "' and Suffix ='" + SqlText(suffix) + "'   and _flag=1";
                    if (!Execute(updatenumberSql).Success)
                        return null;
                    return prefix + keysqlnumber + suffix;
                }
                else
                {
                    // Stores 1 to match the "00001" returned below. A null suffix is written as
                    // N'' here, which is why the lookup above can find it next time.
                    var insertsql = string.Format("INSERT INTO [rm_document_no](_key,_flag, [prefix], [number], [suffix], [_created],  [rm_profile]) VALUES ('{0}',1,N'{1}', 1, N'{2}', {3}, N'{4}');", TextUtility.Key(), SqlText(prefix), SqlText(suffix), DateTime.Now.Stamp(), RmProfile);
                    if (!Execute(insertsql).Success)
                    {
                        return null;
                    }
                    return prefix + keysqlnumber + suffix;
                }
            }
            
        }
        public string Move(MoveBatchRequest model, String userkey)
        {
            //参数校验
            if (model == null)
                return "MoveBatch 请求模型无效。";
            // Validation failures return a message before any query on batches runs.
            if (model.ids.IsEmpty())
                return "MoveBatch 没有指定批次。";
            if (userkey.IsEmpty())
                return "MoveBatch 没有指定人员。";
            //查找厂区
            var resFactories = new ServiceBase().GetFactoriesList();
            // Null when no factory entry has the request's profile.
            var companycode = resFactories.FirstOrDefault(a => a.Profile == model.profile)?.oa_companycode;
            //userdata
            var accountsvc = new One.MesGroup.Account.Service();
            var userdata = accountsvc.GetUser(userkey);
            if (userdata == null)
                return "人员【" + userkey + "】不存在。";
            var deptsvc = new One.MesGroup.Business.Service();
            var outdepartment = deptsvc.GetDepartment().Find(x => x.id == userdata.department);
            if (outdepartment == null)
                return "人员的部门不存在。";
            // A company code is demanded only when the running program's profile name equals this
            // one value.
            if (companycode.IsEmpty() &&  One.OneProgram.ProfileName=="英利集团")
            {
                return "未获取到厂区编码";
            }
            //批次选择
            var sqlselct = "select * from  [rm_material_batch]  where _key in ('" + SqlKeyList(model.ids) + "') and _flag = 1";
            var oldbatchlist = Query<RMaterialBatch>(sqlselct);
            string updateSql = String.Empty;
            var str = new StringBuilder();
            //构建实体
            var list = new List<RMaterialBatch>();

            // First throws when an item's BatchNo is not among the loaded batches.
            foreach (var item in model.list)
            {
                //new batch
                var oldbatch = oldbatchlist.First(s => s.Number == item.BatchNo);
                //原批次库存数量
                var oldstocknum = oldbatch.StockNum;
                // The loaded source object is reused as the new batch. It gets a fresh key and
                // remembers the source number in OrangeBatchNo.
                oldbatch.Key = TextUtility.Key();
                oldbatch.OrangeBatchNo = oldbatch.Number;
                // Keeps the number's part before the first '-' and appends the first six
                // characters of the new key. Example: "B2301-0007" with key "a1b2c3d4…" becomes
                // "B2301-a1b2c3". Remove needs a key of at least six characters.
                oldbatch.Number = oldbatch.Number.Split('-')[0]+"-"+oldbatch.Key.Remove(6, oldbatch.Key.Length - 6);
                oldbatch.ReceiveNum = 0;
                // The new batch holds only the moved quantity, with type 1 here
                // (BatchMaterialChange uses 5) and the target warehouse and location.
                oldbatch.StockNum = Convert.ToDouble(item.Num);
                oldbatch.BatchType = 1;
                oldbatch.StockId = model.NewWarehouse;
                oldbatch.LocationId = model.NewLocation;
                list.Add(oldbatch);
                // One transfer record per line, Type 0 and an empty PlantArea, links the source
                // BatchNo to the new batch number. item.Num is inserted unquoted as a numeric
                // literal.
                str.Append("INSERT INTO [rm_transfer_record](_key,_flag,  [TransferNo], [WarehousePeo], [CreateTime], [BatchNo], [ItemNo], [Warehouse], [Location], [NewWarehouse], [NewLocation], [PlantArea], [Type], Num, NewBatchNumber, NccStorageMoveInCode,NccStorageMoveOutCode) VALUES \r\n                                    ('" + TextUtility.Key() + "',1, '" + SqlText(model.CKBillNo) + "', '" + SqlText(model.OpName) + "', '"+DateTime.Now.Lucid() + "', '" + SqlText(item.BatchNo) + "', '" + SqlText(item.ItemNo) + "', '" + SqlText(item.Warehouse) + "', '" + SqlText(item.Location) + "', '" + SqlText(model.NewWarehouse) + "', '" + SqlText(model.NewLocation) + "', '', 0, "+item.Num+",'" + SqlText(oldbatch.Number) + "','','');");
                // Example with source stock 10: moving 4 queues a decrement, moving 10 also sets
                // Status 6, and moving 12 returns the message. Statements are only queued at this
                // point, so returning here writes nothing.
                if (oldstocknum > Convert.ToDouble(item.Num))
                {
                    updateSql += "update [rm_material_batch] set StockNum=StockNum -"+ item.Num + "  where Number ='" + SqlText(item.BatchNo) + "';";
                }
                else if (oldstocknum == Convert.ToDouble(item.Num))
                {
                    updateSql += "update [rm_material_batch] set StockNum=StockNum -"+ item.Num + ",Status=6   where Number ='" + SqlText(item.BatchNo) + "';";
                }
                else
                {
                    return "原批次数量小于库存数量";
                }
            }
            var ncclog = string.Empty;
            var result = this.InTransaction(() =>
            {
                return null;
            });
            // ncclog runs outside the transaction. Its exception is logged rather than returned,
            // so it cannot change the result.
            if (!ncclog.IsEmpty())
            {
                try
                {
                    Execute(ncclog);
                }
                catch (Exception ex)
                {
                    Logger.Write(new string[] { "NCC保存回写失败", ex.Message });
                }
            }
            return result;
        }


        
/// <summary>
/// Marks every selected batch with Status 8 and the allocation number, and writes one Type 1
/// transfer record per line with the target factory in PlantArea. The status update runs before the
/// records inside InTransaction, and the first failure's message is returned. The request is used
/// without a null check.
/// </summary>
public string MoveCrossFactory(MoveBatchRequest request)
        {
            var updateSql = "update [rm_material_batch] set Status = 8,AllocationNo= '" + SqlText(request.CKBillNo) + "' where _key in  ('" + SqlKeyList(request.ids)+"')";
            var str = new StringBuilder();
            foreach (var item in request.list)
            {
                str.Append(string.Format("INSERT INTO [rm_transfer_record](_key,_flag, [TransferNo], [WarehousePeo], [CreateTime], [BatchNo], [ItemNo], [Warehouse], [Location], [NewWarehouse], [NewLocation], [PlantArea], [Type],Num,_created) VALUES \r\n                                    ('{0}',1, '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', 1,{11},{12});;", TextUtility.Key(), SqlText(request.CKBillNo), SqlText(request.OpName), DateTime.Now.Lucid(), SqlText(item.BatchNo), SqlText(item.ItemNo), SqlText(item.Warehouse), SqlText(item.Location), SqlText(request.NewWarehouse), SqlText(request.NewLocation), SqlText(request.NewFactory),item.Num,DateTime.Now.Stamp()));
            }
            return this.InTransaction(() =>
            {
                var resform = this.Execute(updateSql);
                if (!resform.Success)
                    return resform.Message;
                resform = this.Execute(str.ToString());
                if (!resform.Success)
                    return resform.Message;
                return null;
            });
        }
       

        /// <summary>
        /// 新增厂区调拨
        /// </summary>
        public string AddnewFactoryData(MoveBatchRequest request, List<AllowBatchMode> list, List<SubList> sublist)
        {
            // The header row links the bill number, the source profile, the operator and the
            // receiving factory, and starts with Status 1.
            var sql = string.Format(@"INSERT INTO [rm_region_allocation](_key,_flag, [AllocationNo], [AllocationArea], [AllocationPerson], [ReceivingArea],  [Status],_created) VALUES (
                           '{0}',1, N'{1}', N'{2}', N'{3}', N'{4}',1,{5});", TextUtility.Key(), SqlText(request.CKBillNo), SqlText(request.profile), SqlText(request.OpName), SqlText(request.NewFactory), DateTime.Now.Stamp());

            var str = new StringBuilder();
            // One detail row per batch. The batch Number is stored as ParentBatchNo and SubNumber
            // as BatchNo.
            foreach (var item in list)
            {
                str.Append(string.Format(@"INSERT INTO [rm_region_allocation_edit](_key,_flag, [AllocationNo], [ParentBatchNo], [BatchNo], 
                                           [MaterialName], [MaterialNo], [MaterialDescribe], [Num], [SupplierBatchNumber], 
                                           [SupplierName], [FromStock], [FromLocation],_created,MaterialTypeId ,
                                           SupplierId,AgentSupplierId  ,ProductionTime,OriginalBatchNo,TimeType,ValidTime) VALUES 
                                        ('{0}',1,N'{1}', N'{2}', N'{3}', 
                                       N'{4}', N'{5}', N'{6}', {7}, N'{8}',
                                       '{9}','{10}','{11}',{12},'{13}',
                                       N'{14}', N'{15}', N'{16}','{17}','{18}','{19}');", TextUtility.Key(), SqlText(request.CKBillNo), SqlText(item.Number), SqlText(item.SubNumber), SqlText(item.MaterialName), SqlText(item.MaterialCode), SqlText(item.Description), item.Num, SqlText(item.SupplierBatchNumber), SqlText(item.SupplierName), SqlText(item.StockName), SqlText(item.LocationName), DateTime.Now.Stamp(), SqlText(item.MaterialTypeId), SqlText(item.SupplierId), SqlText(item.AgentSupplierId), SqlText(item.ProductionTime), SqlText(item.OriginalBatchNo), SqlText(item.TimeType), SqlText(item.ValidTime)));
            }

            var substring = new StringBuilder();
            // Sub rows repeat the parent and sub numbers, and Num is written as quoted text here.
            foreach (var item in sublist)
            {
                substring.Append(string.Format(@"INSERT INTO [rm_region_allocation_edit_sub]([_key], [_flag], [AllocationNo], [ParentBatchNo], [SubNumber], [Num], [_created]) VALUES (
                                                        N'{0}', 1, N'{1}', N'{2}', N'{3}', N'{4}', {5});", TextUtility.Key(),
                     SqlText(request.CKBillNo), SqlText(item.Number), SqlText(item.SubNumber), SqlText(item.Num), DateTime.Now.Stamp()));
            }
            // Order is header, then details, then sub rows. A failing step returns its message and
            // the later steps are not executed.
            return this.InTransaction(() =>
            {
                var resform = this.Execute(sql);
                if (!resform.Success)
                    return resform.Message;
                resform = this.Execute(str.ToString());
                if (!resform.Success)
                    return resform.Message;
                // The sub-row statement runs only when sublist has entries. The details statement
                // runs even if list is empty.
                if (sublist.Count > 0)
                {
                    resform = this.Execute(substring.ToString());
                    if (!resform.Success)
                        return resform.Message;
                }
                return null;
            });
        }
        /// <summary>
        /// Splits selected batches into new batches as Move does, but gives them the new material
        /// code and that material's type and unit fields, and builds a change log with one detail
        /// per line.
        /// </summary>
        public string BatchMaterialChange(MoveBatchRequest model, string userkey)
        {
            var resFactories = new ServiceBase().GetFactoriesList();
            var companycode = resFactories.FirstOrDefault(a => a.Profile == model.profile)?.oa_companycode;
            //userdata
            var accountsvc = new One.MesGroup.Account.Service();
            var userdata = accountsvc.GetUser(userkey);
            var deptsvc = new One.MesGroup.Business.Service();
            var outdepartment = deptsvc.GetDepartment().Find(x => x.id == userdata.department);
            if (companycode.IsNull() && One.OneProgram.ProfileName == "英利集团")
            {
                return "未获取到厂区编码";
            }

            var sqlselct = "select * from  [rm_material_batch]  where _key in ('" + SqlKeyList(model.ids) + "') and _flag = 1";
            var oldbatchlist = Query<RMaterialBatch>(sqlselct);
            string updateSql = String.Empty;
            var list = new List<RMaterialBatch>();
            // The old material code is taken from the first loaded batch, and bill_date is derived
            // from pick_data.
            var log = new RmMaterialChangeLog()
            {
                bill_no = model.CKBillNo,
                old_material_code = oldbatchlist.First(default(RMaterialBatch)).MaterialCode ?? "",
                new_material_code = model.newMaterial ?? "",
                bill_date = One.OneExtensions.Lucid(ClockUtility.DateTime(model.pick_data), true, true, true, false),
                user_key = userkey,
                operators = model.OpName,
                Profile = model.profile,
            };

            // Loads every active material so that both codes can be resolved in memory.
            var materialsql = "select * from  [rm_material]  where _flag = 1";
            List<RMaterial> materials = Query<RMaterial>(materialsql).ToList();

            // First throws when either the old or the new material code has no active material
            // row.
            var oldMaterial = materials.First(x => x.Code == log.old_material_code);
            var material = materials.First(x => x.Code == log.new_material_code);

            var detailList = new List<RmMaterialChangeDetailLog>();
            foreach (var item in model.list)
            {
                var oldbatch = oldbatchlist.First(s => s.Number == item.BatchNo);
                var oldstocknum = oldbatch.StockNum;
                oldbatch.Key = TextUtility.Key();
                oldbatch.OrangeBatchNo = oldbatch.Number;
                oldbatch.Number = oldbatch.Number.Split('-')[0] + "-" + oldbatch.Key.Remove(6, oldbatch.Key.Length - 6);
                oldbatch.ReceiveNum = 0;
                oldbatch.StockNum = Convert.ToDouble(item.Num);
                // Type 5 separates material-change batches from the type 1 batches that Move
                // creates.
                oldbatch.BatchType = 5;
                oldbatch.MaterialCode = model.newMaterial;
                oldbatch.MaterialTypeId = material.MaterialTypeId;
                oldbatch.cunitid = material.cunitid;
                oldbatch.castunitid = material.castunitid;
                oldbatch.vchangerate = material.vchangerate;
                list.Add(oldbatch);
                // The detail records the source batch, the item code, the new batch number and the
                // quantity for this line.
                detailList.Add(new RmMaterialChangeDetailLog() { bill_no = model.CKBillNo, batchno = item.BatchNo, old_materialcode = item.ItemNo, newbatchno = oldbatch.Number, new_materialcode = model.newMaterial, qty = Convert.ToDouble(item.Num), user_key = userkey, operators = model.OpName, Profile = model.profile });
                // Same quantity rule as in Move: a partial take decrements, an exact take also
                // sets Status 6, and a larger take returns the message before anything is written.
                if (oldstocknum > Convert.ToDouble(item.Num))
                {
                    updateSql += "update [rm_material_batch] set StockNum=StockNum -" + item.Num + "  where Number ='" + SqlText(item.BatchNo) + "';";
                }
                else if (oldstocknum == Convert.ToDouble(item.Num))
                {
                    updateSql += "update [rm_material_batch] set StockNum=StockNum -" + item.Num + ",Status=6   where Number ='" + SqlText(item.BatchNo) + "';";
                }
                else
                {
                    return "原批次数量小于库存数量";
                }
            }
            var ncclog = string.Empty;
            var result = this.InTransaction(() =>
            {
                return null;
            });
            if (!ncclog.IsEmpty())
            {
                try
                {
                    Execute(ncclog);
                }
                catch (Exception ex)
                {
                    Logger.Write(new string[] { "NCC保存回写失败", ex.Message });
                }
            }
            return result;

        }
        /// <summary>
        /// 删除转储记录
        /// </summary>
        public string DeleteTranferRecord(DeleteTranferRecordModel req)
        {
            // The transfer record holds both batch numbers and the moved quantity that are needed
            // to reverse it.
            TransferRecord transfer = Get<TransferRecord>(req.key);
            if (transfer == null)
            {
                return "记录获取失败。";
            }
            var oldSql = $"select * from rm_material_batch where _flag = 1 and  Number = '{SqlText(transfer.BatchNo)}'";
            var oldbatch = Query<RMaterialBatch>(oldSql).ToList().FirstOrDefault();
            if (oldbatch == null)
            {
                return "原批次获取失败。";
            }
            // The new batch must still be active and have Status 5, otherwise deletion is refused.
            var oldBatchSql = $"select * from rm_material_batch where _flag = 1 and status = 5 and Number = '{SqlText(transfer.NewBatchNumber)}'";
            RMaterialBatch newBatchState = Query<RMaterialBatch>(oldBatchSql).ToList().FirstOrDefault();
            if (newBatchState == null)
            {
                return "新批次获取失败。";
            }
            // Both sides are rounded to six decimals, so floating noise such as 2.9999999 against
            // 3 counts as equal rather than short.
            if (Math.Round(newBatchState.StockNum , 6) < Math.Round(Convert.ToDouble(transfer.Num.ToString()) , 6))
            {
                return "新批次库存数量小于初始移动数量，无法删除。";
            }

             // The moved quantity is returned to the source batch, which is set back to Status 5.
             var updateSql = $" update [rm_material_batch] set status = 5,StockNum = StockNum + {transfer.Num} where Number = '{SqlText(transfer.BatchNo)}';";
            // Example with a moved quantity of 3: new stock 5 is decremented to 2, while new stock
            // 3 is zeroed and set to Status 6. Less than 3 was already refused above.
            if (Math.Round(newBatchState.StockNum , 6) > Math.Round(Convert.ToDouble(transfer.Num.ToString()) , 6))
            {
                updateSql += $" update [rm_material_batch] set StockNum = StockNum - {Math.Round(Convert.ToDouble(transfer.Num.ToString()) , 6)} where Number = '{SqlText(transfer.NewBatchNumber)}';";
            }
            else
            {
                updateSql += " update [rm_material_batch] set StockNum = 0,Status = 6 where Number = '" + SqlText(transfer.NewBatchNumber) + "';";
            }
            // The record is deleted before the stock updates. A non-empty delete message stops the
            // update and becomes the result.
            return this.InTransaction(() =>
            {
                var msg = this.Delete<TransferRecord>(transfer.Key);
                if (msg.NotEmpty())
                {
                    return msg;
                }
                var resform = this.Execute(updateSql);
                if (!resform.Success)
                    return resform.Message;
                return null;
            });
        }
    }
}
