/*
 * Handles manual batch operations: a forced receipt marks a batch received and logs it, and a
 * batch move relocates material and logs the move. Each step opens its own accessor, so the data
 * change and its log are separate writes. Success returns null, and failure returns a message
 * text.
 */
using Apewer;
using One.MesGroup;
using System;
using System.Collections.Generic;

namespace One.Wms.Rm
{
    public class RmBatchService : ServiceBase
    {
        /// <summary>
        /// 批次 强制手动入库
        /// </summary>
        public string BatchForcedReceipt(string profile, string id, string userId)
        {
            // The batch is loaded outside the try block, so an error while reading it is thrown to
            // the caller rather than returned as text.
            RMaterialBatch rMaterialBatch = new RMaterialBatch();
            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                rMaterialBatch = ac.GetById(id);
            }

            List<RReceivingLog> Batchlist = new List<RReceivingLog>();
            // A single receiving log entry copies the batch's quantities and identifiers, with Num
            // fixed at 0 and the caller recorded as creator.
            RReceivingLog rReceiving = new RReceivingLog();
            rReceiving.Number = rMaterialBatch.Number;
            rReceiving.MaterialTypeId = rMaterialBatch.MaterialTypeId;
            rReceiving.MaterialCode = rMaterialBatch.MaterialCode;
            rReceiving.ReceiveNum = Convert.ToDouble(rMaterialBatch.ReceiveNum);
            rReceiving.FormerReceiveNum = Convert.ToDouble(rMaterialBatch.FormerReceiveNum);
            rReceiving.SupplierBatchNumber = rMaterialBatch.SupplierBatchNumber;
            rReceiving.SupplierId = rMaterialBatch.SupplierId;
            rReceiving.DateStr = rMaterialBatch.DateStr;
            // If the value's text form is empty, the log gets 0 instead.
            if (!string.IsNullOrEmpty(rMaterialBatch.WaterCode.ToString()))
            {
                rReceiving.WaterCode = rMaterialBatch.WaterCode;
            }
            else
            {
                rReceiving.WaterCode = 0;
            }
            if (!string.IsNullOrEmpty(rMaterialBatch.StockNum.ToString()))
            {
                rReceiving.StockNum = rMaterialBatch.StockNum;
            }
            else
            {
                rReceiving.StockNum = 0;
            }
            rReceiving.AllocationNo = rMaterialBatch.AllocationNo;
            rReceiving.OriginalBatchNo = rMaterialBatch.OriginalBatchNo;
            rReceiving.Num = 0;
            rReceiving.CreateUser = userId;
            rReceiving.CreateTime = System.DateTime.Now.Lucid(true, true, true, true);
            Batchlist.Add(rReceiving);


            try
            {
                bool Cflag = true;
                using (var ac = new RmMaterialBatchAccessor(profile, Lang))
                {
                    // The batch update runs first, and the sub-batch log is written only when it
                    // reports true. A non-empty result from the log write is turned into its own
                    // message.
                    Cflag = ac.BatchForcedReceiptSql(id);
                }

                if (!Cflag)
                {
                    return "修改物料表数据失败";
                }
                else
                {
                    using (var ac = new RmMaterialSubBatchAccessor(profile, Lang))
                    {
                        var flag = ac.AddSubBatchLog(Batchlist);
                        if (flag.NotEmpty())
                        {
                            Cflag = false;
                        }
                    }

                    if (!Cflag)
                    {
                        return "添加子批日志失败";
                    }

                    return null;
                }


            }
            catch (Exception e)
            {

                // Any exception from either write is returned as its message text.
                return e.Message;
            }
        }

        /// <summary>
        /// 批次移库
        /// </summary>
        public string BatchMove(string profile, string userId, BatchRequest mode)
        {

            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                // The move uses WarehouseId and location as supplied; the 0 defaults below apply
                // only to the log.
                var flag = ac.MaterialMove(mode.WarehouseId, mode.location, mode.id);
                if (flag.NotEmpty())
                {
                    return "修改物料失败";
                }
            }
            if (string.IsNullOrEmpty(mode.WarehouseId))
            {
                mode.WarehouseId = "0";
            }
            if (string.IsNullOrEmpty(mode.location))
            {
                mode.location = "0";
            }
            // The log takes its source from the request's StockId and LocationId and its target
            // from the possibly defaulted values.
            RWarehouseLog rWarehouse = new RWarehouseLog
            {
                MaterialCode = mode.MaterialCode,
                Number = mode.Number,
                WarehouseFrom = mode.StockId,
                LocationFrom = mode.LocationId,
                WarehouseTo = mode.WarehouseId,
                LocationTo = mode.location,
                CreateUser = userId,
            };

            using (var ac = new RmLocationAccessoer(profile, Lang))
            {
                // Runs only after the move has succeeded, in a separate accessor.
                var flag = ac.AddMoveLocationLog(rWarehouse);
                if (flag.NotEmpty())
                {
                    return "增加仓库修改日志失败";
                }
            }

            return null;
        }
    }
}
