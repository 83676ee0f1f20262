/*
 * Handles "other stock-in" bills in three ways: it lists them with display fields filled in, it
 * imports entries into a new or existing unconfirmed bill, and it confirms a bill by turning its
 * entries into pallet records, serial status records and an apply header. Import and confirmation
 * run the same checks: the bill type's option must have ncc_code "4A", and the warehouse and
 * location must exist. Both write inside Dao.InTransaction. Confirmation expects an imported bill,
 * because it reads the status-1 bill and loads its entries by the bill_key that import sets.
 * Values placed inside quoted SQL text go through EscapeSqlValue.
 */
using Newtonsoft.Json;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.WhDelivery
{
    public partial class WhDeliveryService : WhService
    {
        #region ---- 黄冈出库使用的函数 ----
        /// <summary>
        /// Fills each bill's display fields from lookups restricted to the current Profile. Names
        /// are matched in memory against lists loaded once. Each bill still runs one query for its
        /// entries.
        /// </summary>
        public List<WhOtherStockIn> getWhOtherStockInList()
        {
            WhDeliveryAccessor accessor = new WhDeliveryAccessor(this.Source, this.Lang);
            List<RStock> stocklist = accessor.Query<RStock>(1).Where(v => v.Profile == Profile).ToList();
            List<RStockLocation> StockLocationlist = accessor.Query<RStockLocation>(1).Where(v => v.Profile == Profile).ToList();
            // Only options with Flag 1 describe bill types, so a bill whose type option has
            // another flag gets a null bill_type_desc.
            List<ROptions> optionlist = accessor.Query<ROptions>(1).Where(v => v.Profile == Profile && v.Flag == 1).ToList();
            // Users are loaded once here, so pick_name is resolved without a query per bill.
            var userlist = new LoginService().ListUser();
            var WhOtherStockInlist = accessor.Query<WhOtherStockIn>(1).ToList();
            foreach (var item in WhOtherStockInlist)
            {
                // Entries are matched to their bill by bill_key, the header's Key that import
                // writes onto every entry.
                List<WhOtherStockInEntry> entry = accessor.Query<WhOtherStockInEntry>($@"select * from wh_other_stockin_entry where _flag = 1 and rm_profile = '{this.Profile}' and bill_key = '{item.Key}'").ToList();
                // Each summary field holds the distinct entry values joined by commas. For
                // example, power grades 450, 450 and 455 become one string holding 450 and 455.
                item.power_grade = Apewer.TextUtility.Distinct(entry.Select(x => x.power_grade.ToString())).Join(",");
                item.final_grade = Apewer.TextUtility.Distinct(entry.Select(x => x.final_grade)).Join(",");
                item.materialCode = Apewer.TextUtility.Distinct(entry.Select(x => x.product_code)).Join(",");
                // FirstOrDefault()?. leaves a name null when no lookup record matches, for example
                // when stock_id points to a stock outside this Profile.
                item.stock_name = stocklist.Where(v => v.Key == item.stock_id).FirstOrDefault()?.Name;
                item.stock_id_loc_name = StockLocationlist.Where(v => v.Key == item.stock_id_loc_id).FirstOrDefault()?.LocationName;
                item.bill_type_desc= optionlist.Where(v => v.Key == item.bill_type).FirstOrDefault()?.Remark;
                item.pick_name = userlist.Where(v => v.Key == item.pick_user).FirstOrDefault()?.Name;
            }
            return WhOtherStockInlist;
        }
        /// <summary>
        /// Returns the flag-1 entries of one bill number; the query has no Profile condition. The
        /// import uses it to count the pallets already on a bill it appends to.
        /// </summary>
        public List<WhOtherStockInEntry> getWhOtherStockInEntryList(string billno)
        {
            WhDeliveryAccessor accessor = new WhDeliveryAccessor(this.Source, this.Lang);
            return accessor.Query<WhOtherStockInEntry>($@"select * from wh_other_stockin_entry where _flag = 1 and bill_no = '{EscapeSqlValue(billno)}'").ToList();
        }

        /// <summary>
        /// 其它入库单导入
        /// </summary>
        /// <returns></returns>
        public string WhOtherStockInImport(WhOtherStockIn whOtherStockInModel, List<WhOtherStockInEntry> whOtherStockInEntryList, User user)
        {
            // All in-memory and database checks run before the transaction. A failed check throws
            // or returns a message before anything is written.
            WhDeliveryAccessor accessor = new WhDeliveryAccessor(this.Source, this.Lang);
            //检查组件号是否重复
            var serialnbr = Apewer.TextUtility.Distinct(whOtherStockInEntryList.Select(v => v.serial_nbr));
            // The distinct count falls short of the entry count when serial numbers repeat. For
            // example, 5 entries with 4 distinct serials throw here. An empty entry list passes
            // this check and the next two.
            if (serialnbr.ToList().Count() !=whOtherStockInEntryList.Count)
            {
                throw new Exception(Lang.First(320404,"组件号存在重复请检查"));
            }
            //数据库检查组件号是否重复
            List<WhOtherStockInEntry> oldEntryList = accessor.Query<WhOtherStockInEntry>($@"select * from wh_other_stockin_entry where _flag = 1 and serial_nbr in ('{string.Join("','", serialnbr.Select(EscapeSqlValue))}')").ToList();
            // A single flag-1 entry in the database with any of these serials rejects the whole
            // import. This includes entries on the bill being appended to.
            if (oldEntryList.Count > 0)
            {
                throw new Exception(Lang.First(320404, "组件号存在重复请检查"));
            }
            //校验组件列表中物料编码唯一，出入库前都判断一下，确保成品物料唯一
            var materialCode = Apewer.TextUtility.Distinct(whOtherStockInEntryList.Select(v => v.product_code)).ToList();
            // Every entry must carry the same product_code. Confirmation later copies the first
            // entry's code onto the apply and every pallet.
            if (materialCode.Count() > 1)
            {
                throw new Exception(Lang.First(320405, "存在多个成品物料编码"));
            }
            var dt = new RmMaterialService();
            var factory = dt.GetFactoriesList().FirstOrDefault(a => a.Profile == this.Profile);
            // Unlike the surrounding checks, a missing factory company code returns a message to
            // the caller instead of throwing.
            if (((object)factory?.oa_companycode).IsNull()) { return Lang.First(320148, "未获取到厂区编码"); }
            // bill_type is the key of an ROptions record. Its ncc_code must be present and exactly
            // "4A", or the import throws.
            string nccOutType = accessor.Get<ROptions>(whOtherStockInModel.bill_type, 1)?.ncc_code;
            if (nccOutType.IsEmpty())
            {
                throw new Exception(Lang.First(320406, "没有选择交易类型。"));
            }
            else if (nccOutType != "4A")
            {
                throw new Exception(Lang.First(320407, "选择了不允许的交易类型【{0}】。", nccOutType));
            }
            using RmStockAccessor stockDao = new RmStockAccessor(this.Profile, this.Lang);
            // The warehouse and location are looked up by id through accessors opened for this
            // Profile. The using declarations dispose them when the method ends.
            var rStock = stockDao.GetById(whOtherStockInModel.stock_id);
            if (rStock.IsNull()) { throw new Exception(Lang.First(320408, "缺少仓库编码。")); }
            using RmLocationAccessoer stockLocDao = new RmLocationAccessoer(this.Profile, this.Lang);
            var stockLoc = stockLocDao.GetById(whOtherStockInModel.stock_id_loc_id);
            if (stockLoc.IsNull()) { throw new Exception(Lang.First(320409, "缺少库位信息。")); }
            //校验托盘信息
            var pallets = whOtherStockInEntryList.GroupBy(x => x.pallet_nbr).ToList();
            // The check runs once per distinct pallet_nbr. The pallet number itself is passed to
            // Get as the key. A matching flag-1 pallet with status 2 stops the import with a
            // returned message.
            foreach (var item in pallets)
            {
                WhPackPallets whpallet = this.Dao.Get<WhPackPallets>(item.Key, 1);
                if (!whpallet.IsNull() && whpallet.status == 2 && whpallet.Flag == 1)
                {
                    return Lang.First(320410, "托盘【{0}】当前已经在仓库，不能重复导入",whpallet.pallet_nbr);
                }
            }
            // The lambda always returns null, and the call's result is ignored here, so every
            // failure inside is signalled by throwing.
            this.Dao.InTransaction(() =>
            {
                // A non-empty bill_no appends entries to an existing bill; an empty one creates a
                // new bill with a generated number.
                if (whOtherStockInModel.bill_no.NotEmpty())
                {
                    foreach (var item in whOtherStockInEntryList)
                    {
                        item.bill_no =whOtherStockInModel.bill_no;
                        item.Profile = this.Profile;
                    }
                    // 检查完要修改的单据和托盘都没问题了 修改单据
                    var m= accessor.Query<WhOtherStockIn>($@"select * from wh_other_stockin where _flag = 1 and status = 1 and bill_no = '{EscapeSqlValue(whOtherStockInModel.bill_no)}'").FirstOrDefault();
                    // The bill must already exist with flag 1 and be unconfirmed (status 1, as the
                    // confirmation reads it), or the transaction is aborted by the exception.
                    if (!m.NotNull()) { throw new Exception(Lang.First(320411, "单据不存在")); }
                    // The appended entries join the bill by its Key, as the confirmation loads them.
                    whOtherStockInEntryList.ForEach(item => item.bill_key = m.Key);
                    // The header fields are overwritten from the imported model. The pick user and
                    // department come from the importing user, and supplier_id is left as stored.
                    m.bill_date = whOtherStockInModel.bill_date;
                    m.bill_type = whOtherStockInModel.bill_type;
                    m.pick_user = user.Key;
                    m.department_code = user.department;
                    m.remark = whOtherStockInModel.remark;
                    m.stock_id = whOtherStockInModel.stock_id;
                    m.stock_id_loc_id = whOtherStockInModel.stock_id_loc_id;

                    // The existing pallets are read before the insert and merged with the imported
                    // ones, then counted once each. For example, existing P1, P2 and imported P2,
                    // P3 give pallet_count 3.
                    var plist1 = getWhOtherStockInEntryList(m.bill_no).Select(v => v.pallet_nbr).ToList();//现有的托盘
                    var plist2 = whOtherStockInEntryList.Select(v => v.pallet_nbr).ToList();//导入的托盘
                    var plist = new List<string>();//去重托盘
                    plist.AddRange(plist1);
                    plist.AddRange(plist2);
                    m.pallet_count = Apewer.TextUtility.Distinct(plist).ToList().Count;
                    // The new serial count is added to the stored count. Serials already in the
                    // database were rejected above, so none is counted twice.
                    m.serial_count = m.serial_count + Apewer.TextUtility.Distinct(whOtherStockInEntryList.Select(v => v.serial_nbr)).ToList().Count;

                    // A non-empty result means the update failed. Throwing here stops the
                    // transaction before any entry is inserted.
                    string rs = accessor.Update<WhOtherStockIn>(m);
                    if (rs.NotEmpty()) { throw new Exception(rs); }

                    // The entries are inserted only after the header update has succeeded.
                    Apewer.Source.Execute re = accessor.Insert<WhOtherStockInEntry>(whOtherStockInEntryList);
                    if (!re.Success) { throw new Exception(re.Message); }
                }
                else
                {
                    // The new number is copied onto every entry below; the counts are the distinct
                    // pallets and serials of this import.
                    whOtherStockInModel.bill_no = WhOtherStockOutCreateBillNo();//生成单号
                    whOtherStockInModel.pallet_count = Apewer.TextUtility.Distinct(whOtherStockInEntryList.Select(v => v.pallet_nbr)).ToList().Count;
                    whOtherStockInModel.serial_count = Apewer.TextUtility.Distinct(whOtherStockInEntryList.Select(v => v.serial_nbr)).ToList().Count;
                    whOtherStockInModel.Profile = this.Profile;
                    whOtherStockInModel.pick_user = user.Key;
                    whOtherStockInModel.department_code = user.department;
                    // The header is inserted before its entries. Each entry's bill_key is then set
                    // from whOtherStockInModel.Key.
                    string rs = accessor.Insert<WhOtherStockIn>(whOtherStockInModel, true);
                    if (rs.NotEmpty()) { throw new Exception(rs); }
                    foreach (var item in whOtherStockInEntryList)
                    {
                        item.bill_no = whOtherStockInModel.bill_no;
                        item.Profile = this.Profile;
                        // New bills set bill_key here; appended entries take the existing
                        // bill's Key above.
                        item.bill_key = whOtherStockInModel.Key;
                    }
                    // A failed entry insert throws, so the header insert above does not stand
                    // alone within the transaction.
                    Apewer.Source.Execute re = accessor.Insert<WhOtherStockInEntry>(whOtherStockInEntryList);
                    if (!re.Success) { throw new Exception(re.Message); }
                    //添加日志
                    WhOtherStockInLog log = new WhOtherStockInLog()
                    {
                        bill_no = whOtherStockInModel.bill_no,
                        bill_type = whOtherStockInModel.bill_type,
                        stock_id = whOtherStockInModel.stock_id,
                        stock_id_loc_id = whOtherStockInModel.stock_id_loc_id,
                        supplier_id = whOtherStockInModel.supplier_id,
                        pallet_count = whOtherStockInModel.pallet_count,
                        serial_count = whOtherStockInModel.serial_count,
                        bill_date = whOtherStockInModel.bill_date,
                        remark = whOtherStockInModel.remark,
                        department_code = whOtherStockInModel.department_code,
                        pick_user = whOtherStockInModel.pick_user,
                        Profile = whOtherStockInModel.Profile,
                        operator_code = user.Key,
                        operator_name = user.Name,
                        action = "insert"
                    };
                    // Only new bills get an "insert" log row; the append path writes no log.
                    string rs1 = accessor.Insert<WhOtherStockInLog>(log, true);
                    if (rs1.NotEmpty()) { throw new Exception(rs1); }
                }
                return null;
            });
            // Null means success. Only the factory and pallet checks report failure through a
            // return value; the rest throw.
            return null;
        }

        /// <summary>
        /// 其他入库确认
        /// </summary>
        /// <param name="billno"></param>
        /// <param name="billdate"></param>
        /// <param name="user"></param>
        /// return 错误信息
        /// <returns></returns> 
        public string WhOtherStockIn(string billno, string billdate, One.MesGroup.Account.User user)
        {
            WhDeliveryAccessor accessor = new WhDeliveryAccessor(this.Source, this.Lang);
            // Only an unconfirmed bill (status 1) is selected. After confirmation sets status 2,
            // this query no longer finds the bill.
            string sql = $@"select * from wh_other_stockin where _flag = 1 and status = 1 and bill_no = '{EscapeSqlValue(billno)}'";
            var whOtherStockInList = accessor.Query<WhOtherStockIn>(sql).ToList();
            WhOtherStockIn WhOtherStockInOne = new WhOtherStockIn();
            // If no bill matches, WhOtherStockInOne stays a new, empty WhOtherStockIn, and the
            // entry query below runs with its Key.
            if (whOtherStockInList.Count() > 0)
            {
                WhOtherStockInOne = whOtherStockInList.First(null);
            }
            // Entries are matched by bill_key, as import wrote them.
            string sql2 = $@"select * from wh_other_stockin_entry where _flag = 1 and bill_key = '{WhOtherStockInOne.Key}'";
            var whOtherStockInEntryList = accessor.Query<WhOtherStockInEntry>(sql2).ToList();
            // 检查
            ROptions option = accessor.Get<ROptions>(WhOtherStockInOne.bill_type, 1);
            // This repeats the import's transaction type check, but its messages are fixed strings
            // and do not go through Lang.
            string nccOutType = option?.ncc_code;
            if (nccOutType.IsEmpty())
            {
                throw new Exception("没有选择交易类型。");
            }
            else if (nccOutType != "4A")
            {
                throw new Exception("选择了不允许的交易类型【" + nccOutType + "】。");
            }
            using RmStockAccessor stockDao = new RmStockAccessor(this.Profile, this.Lang);
            // The warehouse and location records are needed again here, because their names are
            // copied onto every pallet below.
            var rStock = stockDao.GetById(WhOtherStockInOne.stock_id);
            if (rStock.IsNull()) { throw new Exception("缺少仓库编码。"); }
            using RmLocationAccessoer stockLocDao = new RmLocationAccessoer(this.Profile, this.Lang);
            var stockLoc = stockLocDao.GetById(WhOtherStockInOne.stock_id_loc_id);
            if (stockLoc.IsNull()) { throw new Exception("缺少库位信息。"); }

            Factory factory = new Factory();
            User userdata = new User();
            User applyUser = new User();
            using (One.MesGroup.Poly.Service serviceAccessor = new One.MesGroup.Poly.Service())
            {
                // The factory is looked up by the bill's Profile. A missing factory returns a
                // message before anything is built.
                factory = serviceAccessor.GetFactory(WhOtherStockInOne.Profile);
                if (factory.IsNull()) { return  "未获取到基地信息"; }
            }
            using (One.MesGroup.Account.Service serviceAccessor = new One.MesGroup.Account.Service())
            {
                applyUser = serviceAccessor.GetUser(WhOtherStockInOne.pick_user, false);//领料人
                // The operator is read again by key; its Key and Name go into the confirm log.
                userdata = serviceAccessor.GetUser(user.Key, false);//操作人
            }
            MesGroup.Business.Department departmentInfo = Poly.Business.GetDepartmentById(WhOtherStockInOne.department_code);

            // 库存条码信息2.0集合
            List<assembly_status> serialInfo = new List<assembly_status>();
            // Builds one assembly_status per entry, with most fields blank. pallet_key is filled
            // in later by the pallet loop.
            foreach (var item in whOtherStockInEntryList)
            {
                assembly_status ser = new assembly_status()
                {
                    applyId = WhOtherStockInOne.bill_no,
                    serial_nbr = item.serial_nbr,
                    pallet_nbr = item.pallet_nbr,
                    workorder = "",
                    product_code = item.product_code,
                    schedule_nbr = "N/A",
                    sale_order = "",
                    pack_workorder = "",
                    exterior_grade = item.exterior_grade,
                    el_grade = item.el_grade,
                    final_grade = item.final_grade,
                    create_date = DateTime.Now.Lucid(true, true, true, true),
                    last_update = DateTime.Now.Lucid(true, true, true, true),
                    pack_date = "",
                    power_grade = item.power_grade.Int64(),
                    current_grade = item.current_grade,
                    packrule_string = "",
                    pack_seq = 0,
                    jbox_status = "",
                    ny_result = "",
                    pass_flag = "",
                    ex_workorder = "",
                    prefix = "",
                    suffix = "",
                    waterCode = "",
                    vid = "",
                    Created = DateTime.Now.Stamp().ToString(),
                    Updated = DateTime.Now.Stamp().ToString(),
                    Migrated = 0,
                    materialCode = item.product_code,
                    cunitid = "",
                    castunitid = "",
                    iswy = 0,
                    Module_Color = item.mod_color
                };
                serialInfo.Add(ser);
            }
            // 托盘
          var  palletdata = whOtherStockInEntryList.GroupBy(x => x.pallet_nbr).ToList();
            WhApply applymodel = new WhApply();
            applymodel.applyId = WhOtherStockInOne.bill_no;
            applymodel.AreaDesc = this.Profile;
            applymodel.Profile = this.Profile;
            // nccOutType takes the option's Code, whereas the check above read its ncc_code.
            applymodel.nccOutType = option.Code;
            applymodel.applyType = "CPQTRK";
            applymodel.userName = user.Nick;
            applymodel.UserNick = user.Name;
            // The count is stored as text. For example, entries on pallets P1, P1 and P2 give "2".
            applymodel.pallect_nbr = palletdata.Count.ToString();
            applymodel.SupplierKey = WhOtherStockInOne.supplier_id;
            // The grades and material code come from the first entry only. Import enforced a
            // single product_code, but grades may differ between entries.
            applymodel.final_grade = whOtherStockInEntryList.First(null).final_grade;
            applymodel.power_grade = Convert.ToString(whOtherStockInEntryList.First(null).power_grade);
            applymodel.current_grade = whOtherStockInEntryList.First(null).current_grade;
            applymodel.nccDepartment = WhOtherStockInOne.department_code;
            // The caller's billdate is stored as text, while the stamp comes from the stored
            // bill_date. Convert.ToDateTime throws if that value cannot be converted.
            applymodel.confirmStockInTime = billdate;
            applymodel.confirmStockInStamp = Convert.ToDateTime(WhOtherStockInOne.bill_date).Stamp();
            applymodel.DocDetailKey = "";
            applymodel.DocumentNo = "";
            applymodel.OnlyNumber = "";
            applymodel.status = 2;
            applymodel.MaterialCode = whOtherStockInEntryList.First(null).product_code;
            // 托盘 
            List<WhPackPallets> outpallet = new List<WhPackPallets>(palletdata.Count);
            for (int i = 0; i < palletdata.Count; i++)
            {
                // Each pallet copies the warehouse and location names and keys. It takes its
                // grades and color from the first entry in its group. pallet_qty and FullNumber
                // are both the number of entries in the group. applyKey reads applymodel.Key
                // before the apply is inserted.
                WhPackPallets outwarehousepallet=new WhPackPallets();
                //托盘内的产品
                List<WhOtherStockInEntry> palletContainer= whOtherStockInEntryList.FindAll(x => x.pallet_nbr == palletdata[i].Key);
                #region 构造出库单当中的WMS托盘 把信息都复制到出库单
                //明细关联key
                outwarehousepallet.applyKey = applymodel.Key;
                //入库单单号
                outwarehousepallet.applyId = WhOtherStockInOne.bill_no;
                //物资流动Status
                outwarehousepallet.status = 2;
                //用户名
                outwarehousepallet.userName = "";
                //用户姓名
                outwarehousepallet.UserNick = "";
                //出库的WMS仓库名称
                outwarehousepallet.warehouse_name = rStock.Name ?? "";
                //出库的WMSkey
                outwarehousepallet.warehouse_key = WhOtherStockInOne.stock_id ?? "";
                //出库的位置名
                outwarehousepallet.location_name = stockLoc.LocationName ?? "";
                //出库位置key
                outwarehousepallet.location_key = WhOtherStockInOne.stock_id_loc_id ?? "";
                //物流托盘码
                outwarehousepallet.pallet_nbr = palletdata[i].Key;
                //功率档位
                outwarehousepallet.power_grade = (Int16)palletContainer.First(null).power_grade;
                //功率档位组别
                outwarehousepallet.power_grade_group_id = 1;
                //电流档别
                outwarehousepallet.current_grade = palletContainer.First(null).current_grade;
                //外观等级
                outwarehousepallet.final_grade = palletContainer.First(null).final_grade;
                //工单
                outwarehousepallet.workorder = "";
                //成品料号
                outwarehousepallet.product_code = applymodel.MaterialCode;
                //配方
                outwarehousepallet.ord_code = "";
                //原工单
                outwarehousepallet.workorder_original = "";
                //托盘数量
                outwarehousepallet.pallet_qty = palletContainer.Count;
                //满箱数量
                outwarehousepallet.FullNumber = palletContainer.Count;

                // materialCode is left blank; the material is carried by product_code.
                outwarehousepallet.materialCode = "";

                //是否降级
                outwarehousepallet.is_DownshiftPack = false;
                outwarehousepallet.is_DownGradePack = 0;
                // 分档之后组件颜色
                outwarehousepallet.mod_color = palletContainer.First(null).mod_color;
                outwarehousepallet.Profile = Profile;
                // Every serial record on this pallet gets this pallet's Key before anything is
                // inserted. This links the two inserts made inside the transaction.
                foreach (var entry in serialInfo.FindAll(x => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                {
                    entry.pallet_key = outwarehousepallet.Key;
                }
                #endregion
                // The pallets are only collected here; nothing is written until the transaction
                // below.
                outpallet.Add(outwarehousepallet);
            }
            #region 打印日志
            // The confirm log records the caller's billdate and the stored bill's pallet and
            // serial counts.
            var log = new WhOtherStockInLog()
            {
                bill_no = WhOtherStockInOne.bill_no,
                bill_type = WhOtherStockInOne.bill_type,
                stock_id = WhOtherStockInOne.stock_id,
                stock_id_loc_id = WhOtherStockInOne.stock_id_loc_id,
                supplier_id = WhOtherStockInOne.supplier_id,
                pallet_count = WhOtherStockInOne.pallet_count,
                serial_count = WhOtherStockInOne.serial_count,
                bill_date = billdate,
                remark = WhOtherStockInOne.remark,
                department_code = WhOtherStockInOne.department_code,
                pick_user = WhOtherStockInOne.pick_user,
                Profile =WhOtherStockInOne.Profile,
                operator_code = userdata.Key,
                operator_name = userdata.Name,
                action = "confirm"
            };
            #endregion

            // Pallets, apply header, serial inserts, status change and log are written together. A
            // failing pallet, apply or serial insert or status change returns a message; a failing
            // log insert throws.
            return Dao.InTransaction(() =>

            {
                foreach (var outwarehousepallet in outpallet)
                {
                    // Pallets are inserted before the apply header, and the first failure stops
                    // the loop with a message.
                    string rsFlag= this.Dao.Insert<WhPackPallets>(outwarehousepallet, false);
                    if (rsFlag.NotEmpty()) {
                        return Lang.First(333330, "插入出库托盘表错误");
                    }
                }
               // The apply header is inserted after all pallets. The same message code is used for
               // both insert failures.
               string rsFlag1= this.Dao.Insert<WhApply>(applymodel, false);
                if (rsFlag1.NotEmpty())
                {
                    return Lang.First(333330, "插入出库单表错误");
                }
                //插入条码
                foreach (var item in serialInfo)
                {
                    // Updated is refreshed to the insert time; Created keeps the time the record
                    // was built.
                    item.Updated = DateTime.Now.Stamp().ToString();
                    // A failed serial insert returns the insert's own message, not a translated
                    // one.
                    string rsFlag2 = this.Dao.Insert<assembly_status>(item);
                    if (rsFlag2.NotEmpty()) { return rsFlag2; }
                }
                // Status 2 marks the bill as confirmed, with the current time as the confirm date and the
                // application's key.
                var rsStatus = Dao.Execute($@"update wh_other_stockin set `status`= '2',`confirm_date` = '{DateTime.Now}',`apply_id` = @apply where _flag = 1 and bill_no = '{EscapeSqlValue(WhOtherStockInOne.bill_no)}'", new Dictionary<string, object> { { "@apply", applymodel.Key } });
                // The status change runs after all inserts have succeeded, so the bill leaves
                // status 1 only when its records were written.
                if (!rsStatus.Success) { return rsStatus.Message; }
                // Only the log insert throws on failure, unlike the returns above.
                string re= this.Dao.Insert<WhOtherStockInLog>(log, true);
                if(re.NotEmpty())
                {
                    throw new Exception("打印日志异常");
                }
                // Null is what the caller receives on success; otherwise it receives the first
                // returned message.
                return null;
            });
        }
        #endregion

        /// <summary>
        /// Doubles backslashes and single quotes so a value stays inside a quoted SQL literal. For
        /// example, a'b\c becomes a''b\\c. A null value stays null, and interpolation writes it as
        /// empty text between the quotes.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (value == null) return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
