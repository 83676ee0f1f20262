/*
 * Serves raw-material region allocation orders: paged and unpaged listings, location lookup,
 * status changes, and an approval that turns allocation lines into new main batches and
 * sub-batches. Every public method opens its own RmRegionAllocationAccessor for the given profile
 * and disposes it before returning. GetApproved does all of its writes inside one accessor
 * transaction. It reports the outcome as a string: null on success, otherwise the message of the
 * first failed step or of a caught exception. New main batch numbers end in a five-digit serial
 * produced by Uneven.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    /// <summary>
    /// 原材料调拨单
    /// </summary>
    public class RmRegionAllocationService:ServiceBase
    {
        /// <summary>
        /// 调拨单(待出库/已出库/已拒绝)
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="no">调拨单编号</param>
        /// <param name="status">状态</param>
        /// <param name="page"></param>
        /// <returns></returns>
        public PageItem<RRegionAllocation> GetPage(string profile, string no,  int status, int page)
        {
            // The accessor fills total through the ref argument while returning one page; PageSize
            // is reported as 20 whatever the accessor returned.
            PageItem<RRegionAllocation> page_item = new PageItem<RRegionAllocation>();
            int total = 0;
            using (RmRegionAllocationAccessor accessor = new RmRegionAllocationAccessor(profile, Lang))
            {
                page_item.DataList = accessor.GetList(no,  status, page, ref total);
            }
            page_item.Page = page;
            page_item.PageSize = 20;
            page_item.Total = total;
            return page_item;
        }

        /// <summary>
        /// 调拨单(已审核)
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="no">调拨单编号</param>
        /// <returns></returns>
        public List<RRegionAllocation> GetBatchPage(string profile, string no)
        {
            using (RmRegionAllocationAccessor accessor = new RmRegionAllocationAccessor(profile, Lang))
            {
                return accessor.GetBatchPage(no);
            }
        }

        public List<RLocationPageModel> GetLocationList(string profile, string typeId)
        {
            using (RmRegionAllocationAccessor accessor = new RmRegionAllocationAccessor(profile, Lang))
            {
                return accessor.GetLocationList(typeId);
            }
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="allocationNo"></param>
        /// <param name="stockId"></param>
        /// <param name="locationId"></param>
        /// <param name="userid"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetApproved(string profile, string allocationNo, string stockId, string locationId, string userid, int type)
        {
            using (RmRegionAllocationAccessor accessor = new RmRegionAllocationAccessor(profile, Lang))
            {
                // Allocation lines are read before the transaction starts, and each one becomes
                // one main batch in the first loop below.
                List<RRegionAllocation> list = accessor.GetBatch(allocationNo);
                RmSuppliers supplier = new RmSuppliers();
                List<RMaterial> material = new List<RMaterial>();
                List<RMaterialBatch> materialBatch = new List<RMaterialBatch>();
                RMaterialProcessLog materiallog = new RMaterialProcessLog();
                List<RMaterialProcessLog> materiallogList = new List<RMaterialProcessLog>();
                // One timestamp is shared by every sub-batch inserted during this approval.
                DateTime time = DateTime.Now;
                //批次流水号
                int WaterCode = 0;
                try
                {
                    // The lambda's return value becomes the method's result; a failed step returns
                    // its message at once and skips every later step.
                    return accessor.InTransaction(() =>
                    {
                    //更新调拨表状态
                    if (!accessor.UpdateRegionAllocation(allocationNo, stockId, locationId, userid, type))
                    {
                        return "更新调拨数据失败";
                    }
                    //批次日期
                    string dt = DateTime.Today.ToString("yy") + DateTime.Now.ToString("MMdd");
                    // Suppliers are loaded once and matched to lines by exact name, so a name that
                    // differs only in case or spacing is reported as missing.
                    List<RmSuppliers> suppliersList = this.GetSuppliersList();
                    for (int i = 0; i < list.Count; i++)
                    {
                        //供应商
                        supplier = suppliersList.FirstOrDefault(a => a.Name.Equals(list[i].SupplierName));
                        if (supplier == null)
                        {
                            return "请维护供应商:" + list[i].SupplierName;
                        }
                        //物料类型
                        material = accessor.GetMaterialTypeId(list[i].MaterialName);
                        if (material.Count == 0)
                        {
                            return "请维护物料编号:" + list[i].MaterialNo;
                        }
                        //主批次号
                        materialBatch = accessor.GetBatchNo(material[0].MaterialTypeId);
                        string BatchNo = null;//主批次号
                        // The stored serial for the material type decides the next one; a missing
                        // serial counts as 0, so the first batch of a type ends in 00001.
                        if (materialBatch[0].WaterCode.HasValue)
                        {
                            WaterCode = materialBatch[0].WaterCode.Value;
                            // The incremented serial is both the last five digits of BatchNo and
                            // the value passed to InsertReceiving; for example material code M,
                            // serial 41 and date part D give M + D + 00042.
                            BatchNo = material[0].Code + dt + this.Uneven(WaterCode + 1);
                        }
                        else
                        {
                            WaterCode = 0;
                            BatchNo = material[0].Code + dt + this.Uneven(WaterCode + 1);
                        }
                        //添加主批次表数据
                        if (!accessor.InsertReceiving(list[i], stockId, locationId, userid, BatchNo, material[0].MaterialTypeId, supplier.Id, WaterCode + 1, dt, type))
                        {
                            return "添加原材料收货失败";
                        }
                    }

                    //子批次号数据
                    List<RRegionAllocation> sublist = accessor.GetBatch1(allocationNo);
                    //物料子批次集合
                    List<RMaterialBatch> batchlist = accessor.GetAllocation(allocationNo);
                    //物料编号
                    string MaterialTypeId = string.Empty;
                    //原主批次号
                    string OriginalBatchNo = string.Empty;
                    // Each material batch of this allocation is paired with every sub-batch row
                    // whose material number and parent batch number equal its material code and
                    // original batch number; one batch can receive several sub-batches, and rows
                    // that match nothing are skipped.
                    for (int j = 0; j < batchlist.Count; j++)
                    {
                        MaterialTypeId = batchlist[j].MaterialCode;
                        OriginalBatchNo = batchlist[j].OriginalBatchNo;
                        for (int k = 0; k < sublist.Count; k++)
                        {
                            // A matching pair inserts a sub-batch whose quantity comes from
                            // double.Parse on Num; text that is not a number throws and is
                            // reported through the catch below.
                            if (MaterialTypeId == sublist[k].MaterialNo && OriginalBatchNo == sublist[k].ParentBatchNo)
                            {
                                //添加子批次号
                                if (!accessor.InsertMaterialSubBatch(batchlist[j].Key, sublist[k].BatchNo, double.Parse(sublist[k].Num), time))
                                {
                                    return "添加子批次号失败";
                                }
                            }
                        }
                    }

                    // Null signals that every step succeeded.
                    return null;
                    });
                }
                catch (Exception e)
                {
                    // Exceptions from the transaction or from any step are returned as their
                    // message instead of propagating to the caller.
                    return e.Message;
                }
            }
        }
        /// <summary>
        /// 拒绝
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="allocationNo"></param>
        /// <returns></returns>
        public string GetRejection(string profile, string allocationNo)
        {
            using (RmRegionAllocationAccessor accessor = new RmRegionAllocationAccessor(profile, Lang))
            {
                // Differs from GetExamine only in the status code passed to the accessor, 4 here
                // and 0 there; the accessor's string result is returned unchanged.
                return accessor.UpdateRegionAllocationStatus(allocationNo, 4);
            }
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="allocationNo"></param>
        /// <returns></returns>
        public string GetExamine(string profile, string allocationNo)
        {
            using (RmRegionAllocationAccessor accessor = new RmRegionAllocationAccessor(profile, Lang))
            {
                return accessor.UpdateRegionAllocationStatus(allocationNo, 0);
            }

        }

        /// <summary>
        /// 如果位数不足5位，则补0
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public string Uneven(int num)
        {
            // Pads with leading zeros to five characters, so 42 becomes 00042, while a value of
            // six or more digits is returned unshortened.
            return num.ToString().PadLeft(5, '0');
        }
    }
}
