/*
 * Saves, lists, reads, confirms and deletes the finished-goods other stock-out return bill, which
 * is a header plus serial entries. It also pages containers by status and keeps inspection upload
 * log rows. Save, confirm and delete run their writes inside an InTransaction lambda that returns
 * null or the first error message. Each of the three also appends a WhOtherStockOutReturnLog row
 * tagged insert, update, confirm or delete. A new bill starts at status 1, and confirm sets the
 * status passed by the caller; a bill at status 2 can't be saved or deleted. Confirming turns the
 * stored entries into serial records, per-pallet WhPackPallets rows and one WhApply, all carrying
 * the bill number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using One.Wms.Rm;
using One.Wms.Wh;
using static One.OneExtensions;
using One.MesGroup;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Apewer.JsonUtilities;


namespace One.Wms.WhDelivery
{
    public partial class WhDeliveryService : WhService
    {
        /// <summary> 获取容器内托盘信息 </summary>
        public List<ContainerPalletInfo> getContainerPalletInfo(string containerKey)
        {
            // Reads the pallets of the given container through a fresh WhWarehouseAccessor on this
            // service's Source and Lang; no filtering is added here.
            WhWarehouseAccessor accessor = new WhWarehouseAccessor(Source, Lang);
            return accessor.getContainerPalletInfo(containerKey);
        }
        /// <summary>
        /// 获取容器列表
        /// </summary>
        /// <param name="status">容器状态</param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<WhContainer> GetWhContainerFromStatus(long status, int currentPage, int pageSize, out int total)
        {
            // total stays 0 and the list stays empty on every early return, so callers can page on
            // total without a null check.
            var list = new List<WhContainer>();
            total = 0;
            if (status.IsNull())
            {
                return list;
            }
            // status is a long, so interpolating it yields only digits. The count covers rows with
            // _flag = 1 and that status, the same filter as the page query below.
            var data = $"select count(*) from [dbo].[wh_container] WHERE _flag = 1 and status = {status}";
            total = OneExtensions.Int32(OneExtensions.Cell(Source, data, false));
            // When no rows match, the page query is skipped entirely.
            if (total <= 0)
            {
                return list;
            }
            // Out-of-range paging inputs are clamped: a page below 1 becomes 1, and a page size
            // below 1 becomes 15.
            if (currentPage < 1) currentPage = 1;
            if (pageSize < 1) pageSize = 15;
            // Pages are counted from the high end of the row numbers, and row numbers ascend by
            // _updated then code, so page 1 holds the latest rows. Example: total 40, page 1, size
            // 15 gives start 25 and end 40, which is rows 26 to 40. Page 3 gives start -5 and end
            // 10, a short last page of rows 1 to 10.
            var start = total - currentPage * pageSize;
            var end = total - (currentPage - 1) * pageSize;
            // The outer ORDER BY Seq desc puts the most recently updated container first within
            // the page.
            var sql = $@"SELECT * from (
SELECT row_number() over(order by _updated,code) as Seq,* FROM [dbo].[wh_container] WHERE _flag = 1 and status = {status}) as t 
WHERE t.Seq > {start} AND t.Seq <= {end}
ORDER BY t.Seq desc;";
            list = Source.Query<WhContainer>(sql).ToList();
            return list;
        }

        /// <summary>
        /// 保存成品其他退库单及其明细
        /// </summary>
        /// <param name="model">单据</param>
        /// <param name="user">操作人</param>
        /// <param name="profile">厂区</param>
        /// <param name="key">保存后的单据key</param>
        /// <returns></returns>
        public string WhOtherStockOutReturnSave(WhOtherStockOutReturn model, User user, string profile, out string key)
        {
            // key stays empty on every failure path and receives the bill key only after the
            // transaction reports no error.
            key = "";
            var accessor = new WhDeliveryAccessor(Source, Lang);
            // The stored copy is read only for an existing key, so both the incoming status and
            // the saved status can block the save.
            var stored = model.Key.IsEmpty() ? null : accessor.Get<WhOtherStockOutReturn>(model.Key);
            if (model.status == 2 || (stored != null && stored.status == 2))
            {
                return "该单据已确认出库，无法修改";
            }
            string billkey = "";

            // The factory is resolved before the transaction because its Code feeds the new bill
            // number. An unknown profile ends the call with a message and writes nothing.
            Factory factory = Poly.GetFactory(profile);
            if (factory.IsNull()) { return "厂区" + profile + "不存在。"; }

            // The lambda returns null on success or the message of the first failing step, and
            // that value comes back as err.
            var err = Dao.InTransaction(() =>
            {
                string explain_;
                // An empty Key selects the create path; any other Key updates the stored bill and
                // replaces its entries.
                if (model.Key.IsEmpty())
                {
                    // The new header starts at status 1 with Flag 1 and the operator taken from
                    // user. Its bill_no comes from RmTransferService.GetNumber with the profile
                    // and the factory code.
                    var info = new WhOtherStockOutReturn()
                    {
                        bill_no = new Rm.RmTransferService().GetNumber("6", profile, factory.Code),
                        bill_type = model.bill_type,
                        bill_type_desc = model.bill_type_desc,
                        stock_id = model.stock_id,
                        location_id = model.location_id,
                        supplier_id = model.supplier_id,
                        bill_date = model.bill_date,
                        remark = model.remark,
                        researchProject = model.researchProject,
                        department_code = model.department_code,
                        department_name = model.department_name,
                        pick_user = model.pick_user,
                        pick_username = model.pick_username,
                        Profile = profile,
                        Flag = 1,
                        status = 1,
                        operator_code = user.Key,
                        operator_name = user.Name
                    };
                    var errMsg = accessor.Insert(info);
                    if (errMsg.NotEmpty())
                    {
                        return errMsg;
                    }
                    // billkey is read from info after Insert, so the key that Insert leaves on
                    // info becomes the out key.
                    billkey = info.Key;
                    foreach (var item in model.entry)
                    {
                        // Each entry's pallet_nbr is looked up as a WhPackPallets key. A pallet
                        // found with status 2 and Flag 1 is refused with the message below, which
                        // stops the loop at that entry.
                        var pallets = Dao.Get<WhPackPallets>(item.pallet_nbr);
                        if (!pallets.IsNull() && pallets.status == 2 && pallets.Flag == 1)
                        {
                            explain_ = "托盘【" + pallets.pallet_nbr + "】当前已经在仓库，不能重复导入";
                            return explain_;
                        }
                        // Entries are linked to the header by parent_key, and materialCode mirrors
                        // product_code, as the read methods also do.
                        item.parent_key = info.Key;
                        item.materialCode = item.product_code;
                        var errMsg2 = accessor.Insert(item);
                        if (errMsg2.NotEmpty())
                        {
                            explain_ = errMsg2;
                            return explain_;
                        }
                    }
                    // The insert log copies the header just written and carries the action insert.
                    var language = new WhOtherStockOutReturnLog()
                    {
                        bill_no = info.bill_no,
                        bill_type = info.bill_type,
                        stock_id = info.stock_id,
                        location_id = info.location_id,
                        supplier_id = info.stock_id,
                        bill_date = info.bill_date,
                        remark = info.remark,
                        researchProject = info.researchProject,
                        department_code = info.department_code,
                        department_name = info.department_name,
                        pick_user = info.pick_user,
                        pick_username = info.pick_username,
                        Profile = info.Profile,
                        status = info.status,
                        operator_code = user.Key,
                        operator_name = user.Name,
                        action = "insert"
                    };
                    var e = accessor.Insert(language);
                    if (e.NotEmpty())
                    {
                        return e;
                    }
                    return null;
                }
                // On the update path, billkey is fixed to the incoming key before any write.
                billkey = model.Key;
                var original = accessor.Get<WhOtherStockOutReturn>(model.Key);

                // Only these header fields are copied from model. bill_no, status, Profile,
                // department_name, pick_username and the other stored fields keep their saved
                // values.
                original.bill_date = model.bill_date;
                original.bill_type = model.bill_type;
                original.researchProject = model.researchProject;
                original.remark = model.remark;
                original.pick_user = model.pick_user;
                original.department_code = model.department_code;
                original.stock_id = model.stock_id;
                original.location_id = model.location_id;
                original.supplier_id = model.supplier_id;

                // Update here is the service's own Update method, and it writes the header before
                // any entries are touched.
                var err1 = Update(original);
                if (err1.NotEmpty())
                {
                    return err1;
                }
                // Entries are replaced wholesale: every stored entry of the bill is deleted, then
                // model.entry is inserted afresh. An entry left out of model.entry is therefore
                // gone after the save.
                var oldDetail = accessor.getWhOtherStockOutReturnEntrys(model.Key).ToList();
                foreach (var item in oldDetail)
                {
                    accessor.Delete<WhOtherStockOutReturnEntry>(item.Key);
                }
                foreach (var item in model.entry)
                {
                    var pallets = Dao.Get<WhPackPallets>(item.pallet_nbr);
                    if (!pallets.IsNull() && pallets.status == 2 && pallets.Flag == 1)
                    {
                        explain_ = "托盘【" + pallets.pallet_nbr + "】当前已经在仓库，不能重复导入";
                        return explain_;
                    }
                    // Re-inserted entries get Flag 1 and the stored header's key, whatever values
                    // the client sent for these fields.
                    item.Flag = 1;
                    item.parent_key = original.Key;
                    item.materialCode = item.product_code;
                    var materialDetail = item;


                    var err3 = accessor.Insert(materialDetail);
                    if (err3.NotEmpty())
                    {
                        explain_ = err3;
                        return explain_;
                    }
                }
                // The update log takes its values from original after the copy and carries the
                // action update.
                var ff = new WhOtherStockOutReturnLog()
                {
                    bill_no = original.bill_no,
                    bill_type = original.bill_type,
                    stock_id = original.stock_id,
                    location_id = original.location_id,
                    supplier_id = original.supplier_id,
                    bill_date = original.bill_date,
                    remark = original.remark,
                    researchProject = original.researchProject,
                    department_code = original.department_code,
                    department_name = original.department_name,
                    pick_user = original.pick_user,
                    pick_username = original.pick_username,
                    Profile = original.Profile,
                    status = original.status,
                    operator_code = user.Key,
                    operator_name = user.Name,
                    action = "update"
                };
                var err2 = accessor.Insert(ff);
                if (err2.NotEmpty())
                {
                    return err2;
                }
                return null;
            });
            if (err.NotEmpty())
            {
                return err;
            }
            // Example: for a new bill whose header and entries all insert cleanly, the method
            // returns null and key holds the new header's key.
            key = billkey;
            return null;
        }
        /// <summary>
        /// 获取其他出库单详情
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public WhOtherStockOutReturn getWhOtherStockOutReturnInfo(string key)
        {
            var accessor = new WhDeliveryAccessor(Source, Lang);
            // The header and its entries are read by the same key, and each entry's materialCode
            // is filled from product_code.
            var info = accessor.Get<WhOtherStockOutReturn>(key);
            var detailist = accessor.getWhOtherStockOutReturnEntrys(key);
            foreach (var item in detailist)
            {
                item.materialCode = item.product_code;
            }
            // The header takes the first entry's material code, or null when there are no entries.
            // qty is the entry count as text, so 3 entries give "3".
            info.materialCode = detailist.Select(x => x.materialCode).FirstOrDefault();
            info.entry = detailist;
            info.qty = info.entry.Count().ToString();
            return info;

        }
        /// <summary>
        /// 拉取成品其他退库单列表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="search"></param>
        /// <param name="profile"></param>
        public List<WhOtherStockOutReturn> getWhOtherStockOutReturnList(string type, string search, string profile)
        {
            var accessor = new WhDeliveryAccessor(Source, Lang);
            // Bills are filtered by the accessor on type, search and profile; the summary fields
            // below are computed in memory for each bill.
            var info = accessor.getWhOtherStockOutReturnList(type, search, profile);

            // Suppliers are listed once and matched to each bill by Id below.
            var suppliers = new MesGroup.Poly.Service().Business.ListSupplier(false, true).ToRmSuppliers();

            // Entries are fetched once with an empty key and matched to bills by parent_key in
            // memory, instead of one query per bill.
            List<WhOtherStockOutReturnEntry> serialInfos = accessor.getWhOtherStockOutReturnEntrys("");
            foreach (var item in info)
            {
                // Example: a bill with 5 entries on pallets A, A, B, B, B and grades X, X, Y, Y, X
                // gets pallet_count 2, serial_count 5 and a final_grade joining X and Y with a
                // comma.
                var ds = serialInfos.FindAll(x => x.parent_key == item.Key);
                if (ds.Count() > 0)
                {
                    item.pallet_count = ds.Select(x => x.pallet_nbr).Distinct().Count();
                    item.serial_count = ds.Count();
                    item.final_grade = string.Join(",", ds.Select(x => x.final_grade).Distinct().ToList());
                    item.materialCode = ds[0].materialCode;
                }
                // A bill whose supplier_id matches no listed supplier gets an empty supplier_name
                // rather than null.
                var supplier = suppliers.FindAll(x => x.Id == item.supplier_id);
                if (supplier.Count() > 0)
                {
                    item.supplier_name = supplier[0].Name;
                }
                else
                {
                    item.supplier_name = "";
                }
            }
            return info;
        }
        /// <summary>
        /// 确认出库
        /// </summary>
        /// <param name="model">单据</param>
        /// <param name="status">单据状态</param>
        /// <returns></returns>
        public string setWhOtherStockOutReturnEntryStatus(WhOtherStockOutReturn model, int status, User user)
        {
            //更新出库单状态
            // 更新重新现有库位状态
            //同时在WMS -- 成品发货申请里面生成一个单据
            var bill_date = Convert.ToDateTime(model.bill_date).Lucid();
            // bill_date was parsed from model.bill_date with Convert.ToDateTime above. It is
            // reused for the apply's confirm time, and the stamp is parsed again from the same
            // value.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var accessor1 = new WhWarehouseAccessor(Source, Lang);
            var accessor3 = new Rm.RmMaterialAccessor(Profile, Lang);
            var accessor4 = new WhApplyAccessor(Source, Lang);
            // The stored header is overwritten with model's fields and the given status. These
            // changes are written only inside InTransaction at the end.
            var info = accessor.Get<WhOtherStockOutReturn>(model.Key);
            info.bill_date = model.bill_date;
            info.bill_type = model.bill_type;
            info.bill_type_desc = model.bill_type_desc;
            info.researchProject = model.researchProject;
            info.remark = model.remark;
            info.status = status;
            info.pick_user = model.pick_user;
            info.pick_username = model.pick_username;
            info.department_code = model.department_code;
            info.department_name = model.department_name;
            info.stock_id = model.stock_id;
            info.location_id = model.location_id;
            info.supplier_id = model.supplier_id;
            info.Updated = DateTime.Now.Stamp();
            // The log is built from the updated header with action confirm, before any of the
            // lookups below can throw.
            var logDetail = new WhOtherStockOutReturnLog()
            {
                bill_no = info.bill_no,
                bill_type = info.bill_type,
                stock_id = info.stock_id,
                location_id = info.location_id,
                supplier_id = info.stock_id,
                bill_date = info.bill_date,
                remark = info.remark,
                researchProject = info.researchProject,
                department_code = info.department_code,
                department_name = info.department_name,
                pick_user = info.pick_user,
                pick_username = info.pick_username,
                Profile = info.Profile,
                status = info.status,
                operator_code = user.Key,
                operator_name = user.Name,
                action = "confirm"
            };
            var suppliers = new Rm.RmSupplierService().GetPage(Profile);
            // cvendorid resolves model.supplier_id to that supplier's Code. A missing supplier, or
            // one without a code, throws instead of returning a message, and nothing has been
            // written yet.
            var cvendorid = suppliers.Find(x => x.Code == suppliers.Find(y => y.Id == model.supplier_id)?.Code)?.Code;
            if (cvendorid.IsEmpty() || cvendorid.IsNull()) { throw new Exception("缺少供应商 NCC 编码。"); }
            //1 获取出库单据详情
            //查询单据号
            var accessor5 = new Rm.RmStockAccessor(Profile, Lang);
            // Stock and location are looked up by the incoming ids, and either one missing also
            // throws before any write. Their names feed every pallet row.
            var rStock = accessor5.GetById(model.stock_id);
            if (rStock.IsNull()) { throw new Exception("缺少仓库编码。"); }
            var accessor6 = new Rm.RmLocationAccessoer(Profile, Lang);
            var rLocation = accessor6.GetById(model.location_id);
            if (rLocation.IsNull()) { throw new Exception("缺少库位信息。"); }
            // Entries are read from storage by key, so unsaved edits in model.entry don't reach
            // the confirm.
            var entry = accessor.getWhOtherStockOutReturnEntrys(model.Key);

            // Two rows are built per entry: an assembly_status_out with the measured values, and
            // an assembly_status with most text fields blank. Both carry bill_no as applyId, and
            // both get pallet_key filled in later by the pallet loop.
            var datalist = new List<assembly_status_out>();// 更新serial_nbr 时将记录保存到这个系列表里面;
            var serialInfo = new List<assembly_status>();

            foreach (var item in entry)
            {
                assembly_status_out outSetList = new assembly_status_out();

                outSetList.profile = item.profile;
                outSetList.profile_oem = item.profile;
                outSetList.serial_nbr = item.serial_nbr;
                outSetList.security_code = item.security_code;
                outSetList.pallet_nbr = item.pallet_nbr;
                outSetList.product_code = item.product_code;
                outSetList.exterior_grade = item.exterior_grade;
                outSetList.el_grade = item.el_grade;
                outSetList.final_grade = item.final_grade;
                outSetList.power_grade = item.power_grade;
                outSetList.current_grade = item.current_grade;
                outSetList.pmax = item.pmax;
                outSetList.voc = item.voc;
                outSetList.isc = item.isc;
                outSetList.vpm = item.vpm;
                outSetList.ipm = item.ipm;
                outSetList.ff = item.ff;
                outSetList.eff = item.eff;
                outSetList.workorder = "";
                outSetList.sale_order = "";


                outSetList.applyId = info.bill_no;

                datalist.Add(outSetList);

                assembly_status status2 = new assembly_status();
                status2.applyId = info.bill_no;
                status2.serial_nbr = item.serial_nbr;
                status2.pallet_nbr = item.pallet_nbr;
                status2.workorder = "";
                status2.product_code = item.product_code;
                status2.schedule_nbr = "N/A";
                status2.sale_order = "";
                status2.pack_workorder = "";
                status2.exterior_grade = item.exterior_grade;
                status2.el_grade = item.el_grade;
                status2.final_grade = item.final_grade;
                status2.create_date = DateTime.Now.Lucid(true, true, true, true);
                status2.last_update = DateTime.Now.Lucid(true, true, true, true);
                status2.pack_date = "";
                // power_grade is converted with OneExtensions.Int64 for this record, while the
                // pallet row below casts the same value to short.
                status2.power_grade = OneExtensions.Int64(item.power_grade);
                status2.current_grade = item.current_grade;
                status2.packrule_string = "";
                status2.pack_seq = 0;
                status2.jbox_status = "";
                status2.ny_result = "";
                status2.pass_flag = "";
                status2.Module_Color = "";
                status2.ex_workorder = "";
                status2.pack_workorder = "";
                status2.prefix = "";
                status2.suffix = "";
                status2.waterCode = "";
                status2.vid = "";
                status2.Created = DateTime.Now.Stamp().ToString();
                status2.Updated = DateTime.Now.Stamp().ToString();
                status2.Migrated = 0;

                status2.materialCode = item.materialCode;
                status2.cunitid = "";
                status2.castunitid = "";
                status2.sale_order = "";
                status2.iswy = 0;

                serialInfo.Add(status2);
            }

            //2 添加单据数据 改变库位状态、更改与GH 系统连接的系列表serial数量、更改与GH 系统连接的状态表状态信息   
            var outpallet = new List<WhPackPallets>();
            // Entries are grouped by pallet_nbr, and the group count becomes pallect_nbr as text.
            // Example: 3 serials on P1 and 2 on P2 give two groups and "2".
            var palletdata = entry.GroupBy(x => x.pallet_nbr).ToList();
            WhApply applymodel = new WhApply();
            applymodel.applyId = info.bill_no;
            applymodel.AreaDesc = Profile;
            applymodel.Profile = Profile;
            applymodel.nccOutType = "";
            applymodel.applyType = "CPQTCK";
            applymodel.userName = user.Nick;
            applymodel.UserNick = user.Name;
            applymodel.SupplierKey = model.supplier_id;
            applymodel.DocDetailKey = "";
            applymodel.DocumentNo = "";
            applymodel.OnlyNumber = "";

            applymodel.pallect_nbr = palletdata.Count().ToString();
            // Grades and material code come from the first entry, so an empty entry list makes
            // First throw here.
            applymodel.final_grade = entry.First().final_grade;
            applymodel.power_grade = Convert.ToString(entry.First().power_grade);
            applymodel.current_grade = entry.First().current_grade;
            applymodel.nccDepartment = model.department_code;
            // This assignment replaces the empty nccOutType set above, so the later value is the
            // one saved.
            applymodel.nccOutType = "4I-Cxx-01";
            applymodel.confirmStockInTime = bill_date;
            applymodel.confirmStockInStamp = Convert.ToDateTime(model.bill_date).Stamp();
            // The apply is created already at status 2 and is stamped with the bill date, not the
            // current time.
            applymodel.status = 2;
            applymodel.Project = model.researchProject;
            applymodel.MaterialCode = entry.First().materialCode;

            for (var i = 0; i < palletdata.Count; i++)
            {
                // serial holds the entries of this pallet, and its count sets pallet_qty and
                // FullNumber, e.g. 3 for P1 in the example above.
                var serial = entry.FindAll(x => x.pallet_nbr == palletdata[i].Key);

                var outwarehousepallet = new WhPackPallets();
                // applyKey takes applymodel.Key as it stands before applymodel is inserted.
                outwarehousepallet.applyKey = applymodel.Key;
                outwarehousepallet.applyId = info.bill_no;
                outwarehousepallet.status = 2;
                outwarehousepallet.userName = "";
                outwarehousepallet.UserNick = "";
                outwarehousepallet.warehouse_name = rStock.Name ?? "";
                outwarehousepallet.warehouse_key = model.stock_id ?? "";
                outwarehousepallet.location_name = rLocation.LocationName ?? "";
                outwarehousepallet.location_key = model.location_id ?? "";
                outwarehousepallet.pallet_nbr = palletdata[i].Key;
                // The grades are taken from the first entry on the pallet, and power_grade is cast
                // to short.
                outwarehousepallet.power_grade = (short)entry.First(x => x.pallet_nbr == palletdata[i].Key).power_grade;
                outwarehousepallet.power_grade_group_id = 1;
                outwarehousepallet.current_grade = entry.First(x => x.pallet_nbr == palletdata[i].Key).current_grade;
                outwarehousepallet.final_grade = entry.First(x => x.pallet_nbr == palletdata[i].Key).final_grade;
                outwarehousepallet.workorder = "";
                outwarehousepallet.ord_code = "";
                outwarehousepallet.workorder_original = "";
                // product_code is the caller's model.materialCode, while materialCode is left
                // empty.
                outwarehousepallet.product_code = model.materialCode;
                outwarehousepallet.pallet_qty = serial.Count();
                outwarehousepallet.FullNumber = serial.Count();
                outwarehousepallet.materialCode = "";
                outwarehousepallet.is_DownshiftPack = false;
                outwarehousepallet.is_DownGradePack = 0;
                outwarehousepallet.Profile = model.Profile;

                // The serial and status rows on this pallet receive this pallet's Key. Those lists
                // must therefore be built before this loop and inserted after it.
                foreach (var item in serialInfo.FindAll(x => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                {
                    item.pallet_key = outwarehousepallet.Key;
                }
                foreach (var item in datalist.FindAll(x => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                {
                    item.pallet_key = outwarehousepallet.Key;
                }

                outpallet.Add(outwarehousepallet);

            }

            //3 获取厂区 和 客户端 获取库位托盘 拉取数据
            var result = accessor.InTransaction(() =>
            {
                // Writes run in this order: header, log, apply, then per pallet addstockout,
                // insert and status change, then serial rows and status rows. The first failure
                // returns its message.
                var err = accessor.Update(info);
                if (err.NotEmpty())
                {
                    return err;
                }
                else
                {
                    var language = accessor.Insert(logDetail);

                    if (language.NotEmpty())
                    {
                        // A log failure replaces the accessor's message with a fixed one.
                        return "日志累加出错";
                    }
                    else
                    {
                        //添加单据 12001
                        var err2 = accessor.Insert(applymodel, false);
                        if (err2.NotEmpty())
                        {
                            return err2;
                        }
                        // 添加使用库存的子单据
                        foreach (var item in outpallet)
                        {
                            // addstockout reports failure as false, which is mapped to a fixed
                            // message.
                            if (!accessor1.addstockout(item))
                            {
                                return "添加收货单子单据出错";
                            }

                            // The pallet is inserted under the key handed on. Status is then set to 6 with
                            // a second update, because every pallet here was built with status 2.
                            var err3 = accessor.Insert(item, false);
                            if (err3.NotEmpty())
                            {
                                return err3;
                            }
                            if (item.status != 6)
                            {
                                item.status = 6;
                                var err4 = accessor.Update(item);
                                if (err4.NotEmpty())
                                {
                                    return err4;
                                }
                            }


                        }
                        // Insert errors for these rows are replaced by fixed messages, so the
                        // accessor's own text doesn't reach the caller.
                        foreach (var item in serialInfo)
                        {
                            //更新系列表
                            var err5 = accessor.Insert(item);
                            if (err5.NotEmpty())
                            {
                                return "系列表内没有查询到及相关数据的serial_nbr";
                            }
                            //更新状态表
                        }
                        foreach (var item in datalist)
                        {
                            var err4 = accessor.Insert(item);
                            if (err4.NotEmpty())
                            {
                                return "状态表内没有查询到及相关数据的serial_nbr";
                            }
                        }
                        return null;
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Deletes a bill only when the key exists, its bill_no equals billNo under ordinal Equals,
        /// and its status is not 2. Each refusal returns a message and writes nothing.
        /// </summary>
        public string DeleteWhOtherStockOutReturn(string key, string billNo, User user)
        {
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var info = accessor.Get<WhOtherStockOutReturn>(key);

            if (info.IsNull())
            {
                return "该出库记录不存在或已删除";
            }
            if (!info.bill_no.Equals(billNo))
            {
                return "该记录与出库单据号不匹配";
            }
            if (info.status == 2)
            {
                return "该出库单已确认出库，不可删除";
            }
            var err4 = accessor.InTransaction(() =>
            {
                // Inside InTransaction the header is deleted first, then the delete log is built
                // from the header read above, then all entries under the key are deleted. Entry
                // delete errors get a fixed prefix.
                var err = accessor.Delete<WhOtherStockOutReturn>(key);
                if (!err.IsEmpty())
                {
                    return err;
                }
                var record = new WhOtherStockOutReturnLog()
                {
                    bill_no = info.bill_no,
                    bill_type = info.bill_type,
                    stock_id = info.stock_id,
                    location_id = info.location_id,
                    supplier_id = info.stock_id,
                    bill_date = info.bill_date,
                    remark = info.remark,
                    researchProject = info.researchProject,
                    department_code = info.department_code,
                    department_name = info.department_name,
                    pick_user = info.pick_user,
                    pick_username = info.pick_username,
                    Profile = info.Profile,
                    status = info.status,
                    operator_code = user.Key,
                    operator_name = user.Name,
                    action = "delete"
                };
                var err2 = accessor.Insert(record);
                if (!err2.IsEmpty())
                {
                    return err2;
                }
                var err3 = accessor.DeleteWhOtherStockOutReturnEntry(key);
                if (!err3.IsEmpty())
                {
                    return "删除成品其他退库单明细失败：" + err3;
                }
                return null;
            });
            return err4;
        }
        /// <summary>
        /// 插入检验合格证/检验结果
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public string InsertInspectPicLog(WhInspectUploadLog log)
        {
            var accessor = new WhDeliveryAccessor(Source, Lang);
            // Returns null on success, or the accessor's error text unchanged.
            var err1 = accessor.Insert(log);
            if (!err1.IsEmpty())
            {
                return err1;
            }
            return null;
        }

        /// <summary>
        /// 获取记录
        /// </summary>
        /// <param name="containkey"></param>
        /// <returns></returns>
        public List<WhInspectUploadLog> getWhInspectUploadLog(string containkey)
        {
            var accessor = new WhDeliveryAccessor(Source, Lang);
            // Single quotes are doubled so the key stays inside the SQL string literal, and null
            // is treated as empty. Only rows with _flag = 1 are returned, so rows hidden by
            // deletepic drop out.
            var safeKey = (containkey ?? "").Replace("'", "''");
            return accessor.Query<WhInspectUploadLog>("SELECT * FROM wh_inspect_upload_log WHERE container_key = '" + safeKey + "' AND _flag = 1").ToList();
        }
        /// <summary>
        /// 删除记录图片
        /// </summary>
        /// <param name="pickey"></param>
        /// <returns></returns>
        public string deletepic(string pickey)
        {
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var safeKey = (pickey ?? "").Replace("'", "''");
            // Deletion is soft: _flag is set to 0 and the row stays in the table.
            var sql = "update wh_inspect_upload_log SET _flag = 0 WHERE _key = '" + safeKey + "'";
            var result = accessor.Execute(sql);
            // Success needs at least one affected row, so an unknown key gets the failure message.
            // Both outcomes are returned as display text, unlike the null-on-success convention of
            // the other methods.
            if (result.Success && result.Rows > 0)
            {
                return "删除成功";
            }
            else
            {
                return "删除失败，请重试！";
            }
        }

        //创建容器主表
        static object _AddContainer = new object();
    }
}
