/*
 * Serves the handheld terminal: each method opens a profile-scoped accessor inside using, queries
 * stock, batches or pallets, and fills display fields such as supplier, stock and location names
 * before returning. Supplier names come from one GetSuppliersList call per request, matched by Id.
 * Pallet stacking pairs two pallets under a generated DT bill number. PDAdoPalletStack inserts a
 * StackPalletRecord and writes its number and key into both pallets, PDAdeletePalletStack clears
 * them, and PDAgetStackPallet reads a stack back by that number. Failures come back as message
 * text or as thrown exceptions, depending on the method.
 */
using Apewer;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class PDAService : ServiceBase
    {
        public List<object> GetRStockListByType(string profile, string type, string stockrole, out string msg)
        {
            using (var ac = new RmStockAccessor(profile, Lang))
            {
                return ac.GetRStockListByType(type, stockrole, profile, out msg);
            }
        }

        public List<RLocationPageModel> GetRLocationListByStock(string profile, string stockId)
        {
            using (var ac = new RmLocationAccessoer(profile, Lang))
            {
                return ac.GetLocationPage(stockId);
            }
        }

        public APPVersion GetAPPVersionInfo(string profile, string name)
        {
            using (var ac = new RmStockAccessor(profile, Lang))
            {
                return ac.GetAPPVersionInfo(name);
            }
        }

        /// <summary>
        /// 根据批次单号查询工单物料单中的物料信息
        /// </summary>
        public List<PDAReturnStockModel> GetMatSubInfoByNumber(string profile, string subbatchNo, string status)
        {
            var BContainers = new List<PDAReturnStockModel>();
            // The supplier list is fetched once, before the accessors, and searched for each item;
            // a missing supplier leaves SupplierName null.
            var list = GetSuppliersList();

            using (var ac = new RmMaterialSubBatchAccessor(profile, Lang))
            {
                BContainers = ac.GetMaterialSubBatchInfoByNumber(subbatchNo, status);
            }

            // One material accessor serves the whole loop, and each item gets the check rules of
            // its material type in rlist.
            using (var ac = new RmMaterialAccessor(profile, Lang))
            {
                foreach (var item in BContainers)
                {
                    var info = list.FirstOrDefault(a => a.Id == item.SupplierId);
                    item.SupplierName = info?.Name;
                    var checkRuleReocrd = ac.GetCheckRulesList(item.MaterialTypeId);
                    item.rlist = checkRuleReocrd;
                }
            }
            return BContainers;
        }

        /// <summary>
        /// 根据批次查询子批次
        /// </summary>
        public List<object> GetSubListByBatch(string profile, string batchid, string status)
        {
            var BContainers = new List<object>();
            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                BContainers = ac.GetSubBatchListByBatch(batchid, status);
            }

            // Items are dynamic, so SubNumber and SubBatchList are resolved at run time against
            // each item's actual type. Each item opens its own accessor and gets the sub-batch
            // checks for this batch and its SubNumber.
            foreach (dynamic item in BContainers)
            {
                using (var ac = new RmMaterialBatchAccessor(profile, Lang))
                {
                    var SubNumber = item.SubNumber;
                    List<RMaterialSubBatchCheck> SubBatchList = ac.GetSubBatchCheck(batchid, SubNumber);
                    item.SubBatchList = SubBatchList;
                }
            }

            return BContainers;
        }

        /// <summary>
        /// PDA 来料录入 通过批次单号查询物料批次表中的信息
        /// </summary>
        public List<PDAReturnStockModel> GetRMaterialBatchInfoByNo(string profile,string batchno,string status)
        {
            var BContainers = new List<PDAReturnStockModel>();
            var list = GetSuppliersList();

            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                BContainers = ac.GetMaterialBatchInfoByNumber(batchno, status);
            }

            // Each batch gets its supplier name, which is null when no Id matches. Through a fresh
            // sub-batch accessor it also gets the sub-batches of its BatchId.
            foreach (var item in BContainers)
            {
                var info = list.FirstOrDefault(a => a.Id == item.SupplierId);
                item.SupplierName = info?.Name;

                using (var ac = new RmMaterialSubBatchAccessor(profile, Lang))
                {
                    var RMSuobBatchInfo = ac.GetSubBatchByBatchId(item.BatchId);
                    item.SubBatchList = RMSuobBatchInfo;
                }
            }


            return BContainers;
        }

        /// <summary>
        /// 条件筛选物料批次
        /// </summary>
        public List<RMaterialBatch> PDASearchMaterialBatchList(string profile, string type, string search) {
            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                var list = ac.PDASearchMaterialBatchList(type, search);
                foreach (var item in list) {
                    // An empty StockId or LocationId yields an empty name; otherwise the name is
                    // read by key from the same accessor, one lookup per item.
                    item.StockName = item.StockId.IsEmpty() ? "" : ac.Get<RStock>(item.StockId).Name;
                    item.LocationName = item.LocationId.IsEmpty() ? "" : ac.Get<RStockLocation>(item.LocationId).LocationName;
                }
                return list;
            }
        }

        public List<StockInInfoRes2> PDAGetStockInBatchByBatchNo(string profile, string batchNo)
        {
            using (var ac = new RmMaterialAccessor(profile, Lang))
            {
                var list = ac.PDAGetStockInListByBatchNo(batchNo);
                // A null list is passed on as null, before any supplier lookup.
                if (list == null)
                {
                    return null;
                }
                // Keyed by supplier Id; ToDictionary throws if two suppliers share an Id.
                var suppdict = GetSuppliersList().ToDictionary(a => a.Id);
                foreach (var item in list)
                {
                    // Supplier arrives holding a supplier Id and is overwritten with that
                    // supplier's name, or with an empty string when the Id is unknown.
                    item.Supplier = suppdict.ContainsKey(item.Supplier) ? suppdict[item.Supplier].Name : "";
                    // The code is found by matching the name just written, not the Id. The first
                    // entry with that name supplies Code. When none matches, Find returns a
                    // default pair whose null Key selects the empty string.
                    item.SupplierCode = suppdict.ToList().Find(x => x.Value.Name == item.Supplier).Key != null ? suppdict.ToList().Find(x => x.Value.Name == item.Supplier).Value.Code : "";
                }
                return list;
            }
        }

        #region N30-1026 托盘叠托 <2021-10-30>
        /// <summary>
        /// Returns every pallet that shares the scanned pallet's stack number, or just the scanned
        /// pallet when it is not stacked; an unknown pallet number throws.
        /// </summary>
        public List<WhPackPallets> PDAgetStackPallet(string profile,string palletNbr){
            var list = new List<WhPackPallets>();
            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                var result = ac.PDAgetPalletInfo(palletNbr);
                if (result.IsNull())
                {
                    throw new Exception("未找到托盘");
                }
                if (result.stack_pallet_no.IsEmpty())
                {
                    list.Add(result);
                }
                else {
                    list = ac.PDAgetStackPallet(result.stack_pallet_no);
                }
                
                return list;
            }
        }

        /// <summary>
        /// Stacks two pallets given by pallet key and returns null on success or a message. Both
        /// keys must be non-empty, and neither pallet may already carry a stack key or stack
        /// number.
        /// </summary>
        public string PDAdoPalletStack(string profile,string pallet1,string pallet2,string area_code, User user) {
            string txError = null;
            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                if (pallet1.IsEmpty() || pallet2.IsEmpty())
                {
                    return "请扫描两个有效托盘";
                }
                DateTime time = System.DateTime.Now;
                string monthstr = "";
                string daystr = "";
                if (time.Month < 10)
                {
                    monthstr = "0" + time.Month.ToString();
                }
                else {
                    monthstr = time.Month.ToString();
                }

                if (time.Day < 10)
                {
                    daystr = "0" + time.Day.ToString();
                }
                else
                {
                    daystr = time.Day.ToString();
                }

                // The day's prefix is DT plus the year, a two-digit month and a two-digit day;
                // month 3 and day 7 give the month-day part 0307.
                string newbillno = "DT" + time.Year.ToString() + monthstr + daystr;

                // The record found for this prefix supplies the last sequence. Its last five
                // characters are parsed and incremented, so a number ending 00041 yields 00042
                // through the d5 format; with no record the sequence starts at 00001.
                var flow = ac.StackPalletCreateBillNo(newbillno);
                string billno;
                if (flow.IsNull())
                {
                    billno = newbillno + "00001";
                }
                else {
                    int x = Convert.ToInt32(flow.stack_pallet_no.Substring(flow.stack_pallet_no.Length - 5, 5)) + 1;
                    string xstr = string.Format("{0:d5}", x);
                    billno = newbillno + xstr;
                }

                var pallet1_info = ac.Get<WhPackPallets>(pallet1);
                var pallet2_info = ac.Get<WhPackPallets>(pallet2);
                // The bill number is built before these checks, but a rejected pair leads to no
                // write.
                if(pallet1_info.stack_pallet_key.NotEmpty() || pallet1_info.stack_pallet_no.NotEmpty())
                {
                    return "托盘" + pallet1_info.pallet_nbr + "已叠托";
                }
                if (pallet2_info.stack_pallet_key.NotEmpty() || pallet2_info.stack_pallet_no.NotEmpty())
                {
                    return "托盘" + pallet2_info.pallet_nbr + "已叠托";
                }

                // Inside the transaction, the first non-empty error text from the insert or from
                // either update is returned and becomes the method's result.
                txError = ac.InTransaction(() => {

                    StackPalletRecord newRecord = new StackPalletRecord
                    {
                        stack_pallet_no = billno,
                        pallet1_key = pallet1,
                        pallet1 = pallet1_info.pallet_nbr,
                        pallet2_key = pallet2,
                        pallet2 = pallet2_info.pallet_nbr,
                        result_status = 1,
                        area_code = area_code,
                        Flag=1,
                        result_message="叠托完成",
                        Profile=profile,
                        operator_code=user.Key,
                        operator_name=user.Name
                    };
                    var result = ac.Insert<StackPalletRecord>(newRecord);
                    if (result.NotEmpty())
                    {
                        return result;
                    }
                    else {
                        pallet1_info.stack_pallet_no = billno;
                        // Both pallets point at the new record through its Key and share the bill
                        // number, which is what PDAgetStackPallet and PDAdeletePalletStack later
                        // read.
                        pallet1_info.stack_pallet_key = newRecord.Key;
                        var flag1 = ac.Update(pallet1_info);
                        if (flag1.NotEmpty())
                        {
                            return flag1;
                        }
                        pallet2_info.stack_pallet_no = billno;
                        pallet2_info.stack_pallet_key = newRecord.Key;
                        var flag2 = ac.Update(pallet2_info);
                        if (flag2.NotEmpty())
                        {
                            return flag2;
                        }
                        return null;
                    }
                });


            }

            // Success ends here with null; a failure inside the transaction returns its error
            // text to the caller.
            return txError;
        }

        /// <summary>
        /// Unstacks the pair that contains the pallet with this key. The record must name that
        /// pallet as pallet1 or pallet2, and both pallets must have status 0 or lower, since a
        /// positive status is reported as an assigned location.
        /// </summary>
        public string PDAdeletePalletStack(string profile,string key, User user) {
            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                var pallet1_info= ac.Get<WhPackPallets>(key);
                if (pallet1_info.stack_pallet_key.IsEmpty()) {
                    return "托盘未叠托";
                }

                var info = ac.Get<StackPalletRecord>(pallet1_info.stack_pallet_key);
                if (pallet1_info.Key != info.pallet1_key && pallet1_info.Key != info.pallet2_key) {
                    return "叠托数据异常,叠托号："+ info.stack_pallet_no;
                }
                var pallet1 = ac.Get<WhPackPallets>(info.pallet1_key);
                var pallet2 = ac.Get<WhPackPallets>(info.pallet2_key);
                if (pallet1.status > 0) {
                    return "托盘"+pallet1.pallet_nbr+"已分配库位，无法删除";
                }

                if (pallet2.status > 0)
                {
                    return "托盘" + pallet2.pallet_nbr + "已分配库位，无法删除";
                }

                // Here errors are thrown as exceptions instead of returned, and the transaction
                // call's result is not used. Clearing writes empty strings to both stack fields of
                // each pallet.
                ac.InTransaction(() => {
                    var delResult= ac.Delete<StackPalletRecord>(info.Key);
                    if (delResult.NotEmpty())
                    {
                        throw new Exception(delResult);
                    }
                    else
                    {
                        pallet1.stack_pallet_no = "";
                        pallet1.stack_pallet_key = "";
                        var flag1 = ac.Update(pallet1);
                        if (flag1.NotEmpty())
                        {
                            throw new Exception(flag1);
                        }
                        pallet2.stack_pallet_no = "";
                        pallet2.stack_pallet_key = "";
                        var flag2 = ac.Update(pallet2);
                        if (flag2.NotEmpty())
                        {
                            throw new Exception(flag2);
                        }
                        return null;
                    }
                });
            }

            return null;
        }


        /// <summary>
        /// The code is matched as a location name; an unknown name throws, otherwise the pallets at
        /// that location's key are returned.
        /// </summary>
        public List<PDAQueryPalletsModel> PDAgetPalletsByLocation(string profile,string code) {
            using (var ac = new RmMaterialBatchAccessor(profile, Lang))
            {
                var stocklocation = ac.getLocationByName(code);
                if (stocklocation.IsNull())
                {
                    throw new Exception("找不到库位【"+code+"】");
                }

                return ac.getPalletsByLocation(stocklocation.Key);
            }
        }
        #endregion
    }
}
