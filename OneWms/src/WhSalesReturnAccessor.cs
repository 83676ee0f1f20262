/*
 * Holds the database queries and writes behind sales returns of finished modules in the warehouse.
 * Lookup methods take serial numbers or pallet keys, drop duplicates, answer empty input with an
 * empty result, and quote every value into an IN list. SaveOutWarehouseData is the main write
 * path. It loads the return application, builds serial and pallet rows from the scanned items, and
 * bulk-inserts them inside one transaction. When enabled, it then posts to NCC or the ERP service,
 * and finally records the return head, one detail row per pallet, and the updated application.
 * Most write helpers return null on success and a message on failure, so callers check for a
 * non-empty string.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.VelriVex;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Linq;
using static One.OneExtensions;
using One.MesGroup;

namespace One.Wms
{
    /// <summary>
    /// Data access for sales-return tables, built on WhAccessor. It uses the inherited Source,
    /// Query, Insert, Update, Execute and InTransaction members and the Lang used for localized
    /// messages.
    /// </summary>
    class WhSalesReturnAccessor:WhAccessor
    {

        /// <summary>
        /// Hands the database client and language straight to WhAccessor; this class keeps no state
        /// of its own.
        /// </summary>
        public WhSalesReturnAccessor(IDbClient source, OneLanguage lang) : base(source, lang) { }

        // 转义 SQL 字符串中的单引号
        static string Escape(string text) => text?.Replace("'", "''");

        // 查询出库的条码
        public assembly_status[] SearchDeliveredSerials(string[] serial_nbr)
        {
            // Drops duplicate serial numbers before building the IN list, and returns no rows when
            // nothing remains, so an empty IN clause is never sent.
            var numbers = TextUtility.Distinct(serial_nbr);
            if (numbers.IsEmpty()) return new assembly_status[0];

            // The left joins run pallet, combine and container in turn. The filter c.status = 3
            // drops any serial whose chain has no active container with that status. Values are
            // escaped by doubling quotes, so B'X is written as 'B''X' inside the list.
            var sql = $@"
select a.*
from wh_assembly_status a
left join wh_pack_pallets p on a.pallet_key = p._key and p._flag = 1
left join wh_combine m on m.pallet_key = p._key and m._flag = 1
left join wh_container c on c._key = m.container_key and c._flag = 1
where a._flag = 1 and c.status = 3 and a.serial_nbr in (
'{OneExtensions.Join(numbers.Select(Escape).ToArray(), "','", false)}')
";
            return Source.Query<assembly_status>(sql);
        }

        // 查询出库的托盘
        public WhPackPallets[] SearchDeliveredPallets(string[] pallet_key)
        {
            // Same de-duplication and empty short-circuit as the serial search, applied to pallet
            // keys.
            var keys = TextUtility.Distinct(pallet_key);
            if (keys.IsEmpty()) return new WhPackPallets[0];

            // A pallet qualifies only if an active combine row links it to an active container
            // whose status is 3.
            var sql = $@"
select p.*
from wh_pack_pallets p
left join wh_combine m on p._key = m.pallet_key and m._flag = 1
left join wh_container c on c._key = m.container_key and c._flag = 1
where c.status = 3 and p._flag = 1 and p._key in ('{OneExtensions.Join(keys.Select(Escape).ToArray(), "','", false)}')
";
            return Source.Query<WhPackPallets>(sql);
        }

        // 返回已经入库（未销售退货）的条码
        public string[] CheckSerialsInside(string[] serial_nbr)
        {
            // Serials that already have an active return detail with status 1 are returned, so the
            // caller can reject serials that were scanned twice.
            var numbers = TextUtility.Distinct(serial_nbr);
            if (numbers.IsEmpty()) return new string[0];

            var sql = $@"select serial_nbr from wh_sales_return_serial where _flag = 1 and status = 1 and serial_nbr in ('{OneExtensions.Join(numbers.Select(Escape).ToArray(), "','", false)}')";

            // Reads only the first column of the result, the matching serial numbers.
            return Source.Column(sql, true);
        }

        // 查询条码对应的批次
        public Dictionary<string, string> QueryDeliveryDetailOfSerials(string[] serial_key)
        {
            // The input is assembly_status keys, not serial numbers, and the result maps each key
            // to the key of its delivery batch.
            var keys = TextUtility.Distinct(serial_key);
            if (keys.IsEmpty()) return new Dictionary<string, string>();
            // Each left join keeps the serial row even when a link is missing, so a serial with no
            // pallet, container or batch maps to a null batch key.
            var sql = $@"
select
    a._key, d._key
from wh_assembly_status a
left join wh_pack_pallets p on p._key = a.pallet_key and p._flag = 1
left join wh_combine m on m.pallet_key = p._key and m._flag = 1
left join wh_container c on c._key = m.container_key and c._flag = 1
left join wh_delivery_batch d on d._key = c.batch_key and d._flag = 1
where a._flag = 1 and a._key in ('{OneExtensions.Join(keys.Select(Escape).ToArray(), "', '", false)}')
";
            return Source.Dictionary<string, string>(sql, x => x as string, x => x as string);
        }

        public Dictionary<string, string> QueryPalletSupplier(string[] pallet_key)
        {
            // Empty or duplicate pallet keys are handled the same way as in the other lookups,
            // returning an empty dictionary.
            var numbers = TextUtility.Distinct(pallet_key);
            if (numbers.IsEmpty()) return new Dictionary<string, string>();
            // The CASE takes the first source that applies: a non-empty supplier on the apply row,
            // then the factory from the move-pallet log, then the apply row's profile. A pallet
            // with none of these maps to null.
            var sql = $@"
select
    p._key,
    case                                                                                -- 供应商
        when a.supplier_key is not null and a.supplier_key <> '' then a.supplier_key    -- 优先使用申请单中的供应商
        when m.local_factory is not null then m.local_factory                           -- 托盘来自移库
        when a._profile is not null then a._profile                                     -- 使用申请单的厂区（MES 申请入库）
    end as supplier
from wh_pack_pallets p
left join wh_apply a on a._key = p.applyKey and a._flag = 1
left join wh_cr_movepallet_log m on m._key = p.cr_key and m._flag = 1
where p._flag = 1 and p._key in ('{OneExtensions.Join(numbers.Select(Escape).ToArray(), "','", false)}')
";
            return Source.Dictionary<string, string>(sql, x => x as string, x => x as string);
        }

        /// <summary>
        /// Writes the bill_code column of the return head with the given key, and passes through
        /// the result of SetColumn.
        /// </summary>
        public string SetHeadBillCode(string key, string billCode)
        {
            return SetColumn<WhSalesReturnHead>("bill_code", key, billCode);
        }

        // 统计各单据已扫描的数量
        public Dictionary<string, long> CountSerials()
        {
            // Maps each return head key to the number of assembly rows found on its scanned
            // pallets.
            var dictionary = new Dictionary<string, long>();
            // count(b._key) counts only pallets that have assembly rows, so a head whose pallets
            // have none still appears with 0.
            using (var q = Source.Query(@"select head_key, count(b._key) from wh_sales_return_serial a left join wh_assembly_status b on a.pallet_key = b.pallet_key where a._flag = 1 group by head_key"))
            {
                // A failed query is raised as an exception rather than returned as an empty map.
                if (!q.Success) throw new SqlException(q);
                for (int i = 0, rows = q.Rows; i < rows; i++)
                {
                    var head_key = q.Text(i, 0);
                    var serials = q.Int64(i, 1);
                    // Rows with an empty head_key are skipped; the ContainsKey check keeps the
                    // first value if a key repeats.
                    if (head_key.IsEmpty()) continue;
                    if (!dictionary.ContainsKey(head_key)) dictionary.Add(head_key, serials);
                }
            }
            return dictionary;
        }

        public Dictionary<string, string> HeadMaterialCode()
        {
            var dictionary = new Dictionary<string, string>();
            // Maps each active return head to the material code of its delivery batch. A head
            // without a batch maps to null or empty, depending on q.Text.
            using (var q = Source.Query(@"select a._key, b.material_code from wh_sales_return_head a left join wh_delivery_batch b on a.batch_key = b._key where a._flag = 1"))
            {
                if (!q.Success) throw new SqlException(q);
                for (int i = 0, rows = q.Rows; i < rows; i++)
                {
                    var head_key = q.Text(i, 0);
                    var material_code = q.Text(i, 1);
                    if (head_key.IsEmpty()) continue;
                    if (!dictionary.ContainsKey(head_key)) dictionary.Add(head_key, material_code);
                }
            }
            return dictionary;
        }

        public WhSalesReturnSerial[] ListSerialByHeadKey(string headKey)
        {
            // SafeKey is applied before the key goes into the SQL; an empty result returns no rows
            // and skips the query.
            var k = headKey.SafeKey();
            if (k.IsEmpty()) return new WhSalesReturnSerial[0];
            var sql = $"select * from wh_sales_return_serial where _flag = 1 and head_key = '{k}'";
            return Query<WhSalesReturnSerial>(sql);
        }
        /// <summary>
        /// Marks the listed active pallets with status -2 in one statement. Returns null on success
        /// and a fixed message if the update fails.
        /// </summary>
        public string updatePalletStatus(string[] palletKeys)
        {

            // Each key is escaped and quoted, then joined with ", ", giving for example 'P1',
            // 'P2'.
            var pname = OneExtensions.Join(CollectionUtility.Map(palletKeys, x => "'" + Escape(x) + "'"), ", ", false);
            pname = "update " + Table<WhPackPallets>() + " set status = -2 where _flag = 1 and _key in (" + pname + ")";
            if (!Execute(pname).Success)
                return ("更新托盘状态失败");

            return (null);
        }
        /// <summary>
        /// Soft-deletes return detail rows by moving _flag from 1 to 2. Rows already at another
        /// flag are left alone.
        /// </summary>
        public string updateSalesReturnSerialFlag(string[] Keys)
        {
            var pname = OneExtensions.Join(CollectionUtility.Map(Keys, x => "'" + Escape(x) + "'"), ", ", false);
            pname = "update " + Table<WhSalesReturnSerial>() + " set _flag = 2 where _flag = 1 and _key in (" + pname + ")";
            if (!Execute(pname).Success)
                return ("删除销售退货明细表失败");

            return null;
        }

        /// <summary>
        /// Unlike ListSerialByHeadKey, this lists one row per assembly serial on each pallet. A
        /// pallet holding 30 serials gives 30 rows with the same pallet_key and different
        /// serial_nbr and serial_key.
        /// </summary>
        public WhSalesReturnSerial[] ListSerial(string headKey)
        {
            var k = headKey.SafeKey();
            if (k.IsEmpty()) return new WhSalesReturnSerial[0];
            var sql = $"select a._key,a._flag,a.head_key,a.status,b.serial_nbr,b._key serial_key,a.pallet_key from wh_sales_return_serial a left join wh_assembly_status b on a.pallet_key = b.pallet_key where a._flag = 1 and head_key = '{k}'";
            return Query<WhSalesReturnSerial>(sql);
        }

        /// <summary>
        /// Creates a return application of type TH with status 2 and pallet count "0". The factory
        /// value fills both AreaDesc and Profile.
        /// </summary>
        public string insertwyapply(string applyId, string fectory_oem, string nick, string name, string docNo = "", string onlyNumber = "", string supplierKey = "", string detailKey = "")
        {
            string str = "";
            WhApply wyapply = new WhApply()
            {
                applyId = applyId,
                pallect_nbr = "0",
                AreaDesc = fectory_oem,
                Profile = fectory_oem,
                nccOutType = "",
                applyType = "TH",
                userName = nick,
                UserNick = name,
                SupplierKey = supplierKey,
                DocDetailKey = detailKey,
                DocumentNo = docNo,
                OnlyNumber = onlyNumber,
                status = 2L
            };
            // A non-empty result from Insert is treated as an error, and the caller gets the
            // localized import-error message in its place.
            if (Insert(wyapply, true).NotEmpty())
                str = OneLanguageExtensions.First(Lang, 320716L, "退货组件数据导入报错");
            if (str.NotEmpty())
               return str;
            return null;
        }

        /// <summary>
        /// Turns scanned return items into warehouse rows. Validation errors before the transaction
        /// return a message, and a missing stock or location throws. Inside the transaction each
        /// step returns a localized message on failure, and null means everything was written.
        /// </summary>
        public string SaveOutWarehouseData(List<assembly_status_out> model, List<WoInfo> workList, string applyid, string userId, string UserName, object erpjsondata, string stock, string location, string materialCode, WhSalesReturnHead WhSalesReturnHead, WhDeliveryBatch batchdata)
        {
            // The application must already exist; its key links every new pallet, and its profile
            // selects the stock and location lookups.
            var sql = "select * from wh_apply where applyid = '" + Escape(applyid) + "'  and _flag = 1";
            string apply_key;
            var list = Query<WhApply>(sql).ToList();
            if (list.Count == 0)
                return OneLanguageExtensions.First(Lang, 320663L, "申请单号获取失败");
            apply_key = list[0].Key;
            WhApply applydata = list.FirstOrDefault();
            // Items are grouped by pallet number, and each group becomes one pallet row below.
            var palletdata = model.GroupBy(x => x.pallet_nbr).ToList();
            // Serials are trimmed and de-duplicated only for this check. The rows built later
            // still come from every item in model.
            var serialdata1 = TextUtility.Distinct(model.Select(x => x.serial_nbr.ToTrim()));
            if (serialdata1.IsEmpty())
                return OneLanguageExtensions.First(Lang, 320664L, "没有有效的条码。");
            // Any serial with a single quote or an @ rejects the whole batch, and the message
            // names the first offending serial.
            foreach (string item in serialdata1)
                if (item.Contains("'") || item.Contains("@"))
                    return OneLanguageExtensions.First(Lang, 320665L, "存在无效格式的条码：") + item;

            // Stock and location are looked up by id in the application's profile, and each is
            // required.
            using (var stocks = new RmStockAccessor(applydata.Profile, Lang))
            {
                RStock rStock = stocks.GetById(stock);
                if (rStock.IsNull())
                    throw new Exception(OneLanguageExtensions.First(Lang, 320408L, "缺少仓库编码。"));
                using (var location_accessor = new RmLocationAccessoer(applydata.Profile, Lang))
                {
                    RStockLocation stockLocation = location_accessor.GetById(location);
                    if (stockLocation.IsNull()) throw new Exception(OneLanguageExtensions.First(Lang, 320409L, "缺少库位信息。"));
                    var serialnbrlist = new List<assembly_status>(model.Count);
                    // Builds one assembly_status row per scanned item. Grades, colour and work
                    // order are copied, the material code comes from the argument, and most
                    // MES-only fields are set to empty strings or zero.
                    foreach (assembly_status_out item in model)
                    {
                        assembly_status assembly_statu = new assembly_status();
                        assembly_statu.applyId = item.applyId;
                        assembly_statu.serial_nbr = item.serial_nbr;
                        assembly_statu.pallet_nbr = item.pallet_nbr;
                        assembly_statu.workorder = item.workorder;
                        assembly_statu.product_code = materialCode;
                        assembly_statu.schedule_nbr = "N/A";
                        // Only for the three listed profiles is the sale order taken from the
                        // matching work order in workList; every other profile gets an empty sale
                        // order.
                        if (Array.IndexOf(new string[3]
                        {
                          "蠡县英利",
                          "telratra",
                          "tordedor"
                        }, applydata.Profile) > -1)
                            assembly_statu.sale_order = workList.Find(x => x.workorder == item.workorder).sale_order;
                        else
                            assembly_statu.sale_order = "";
                        assembly_statu.pack_workorder = item.workorder;
                        assembly_statu.exterior_grade = item.exterior_grade;
                        assembly_statu.el_grade = item.el_grade;
                        assembly_statu.final_grade = item.final_grade;
                        assembly_statu.create_date = DateTime.Now.Lucid(true, true, true, true);
                        assembly_statu.last_update = DateTime.Now.Lucid(true, true, true, true);
                        assembly_statu.pack_date = "";
                        assembly_statu.power_grade = item.power_grade.Int64();
                        assembly_statu.current_grade = item.current_grade;
                        assembly_statu.packrule_string = "";
                        assembly_statu.pack_seq = 0;
                        assembly_statu.jbox_status = "";
                        assembly_statu.ny_result = "";
                        assembly_statu.pass_flag = "";
                        assembly_statu.Module_Color = item.Module_Color ?? "";
                        assembly_statu.ex_workorder = item.workorder;
                        assembly_statu.pack_workorder = item.workorder;
                        assembly_statu.prefix = "";
                        assembly_statu.suffix = "";
                        assembly_statu.waterCode = "";
                        assembly_statu.vid = "";
                        assembly_statu.Created = DateTime.Now.Stamp().ToString();
                        assembly_statu.Updated = DateTime.Now.Stamp().ToString();
                        assembly_statu.Migrated = 0L;
                        assembly_statu.materialCode = materialCode;
                        assembly_statu.cunitid = "";
                        assembly_statu.castunitid = "";
                        assembly_statu.iswy = 0;
                        serialnbrlist.Add(assembly_statu);
                    }

                    var outpallet = new List<WhPackPallets>(palletdata.Count);
                    // One pallet row per group. The first item found for that pallet number
                    // supplies the grade, work order and profile values.
                    for (var i = 0; i < palletdata.Count; i++)
                    {
                        var outwarehousepallet = new WhPackPallets();
                        var serialdata = model.Find(x => x.pallet_nbr == palletdata[i].Key);

                        outwarehousepallet.applyKey = apply_key;
                        outwarehousepallet.applyId = applyid;
                        outwarehousepallet.status = 2;
                        outwarehousepallet.userName = "";
                        outwarehousepallet.UserNick = "";
                        outwarehousepallet.warehouse_name = rStock.Name ?? "";
                        outwarehousepallet.warehouse_key = stock ?? "";
                        outwarehousepallet.location_name = stockLocation.LocationName ?? "";
                        outwarehousepallet.location_key = location ?? "";
                        outwarehousepallet.pallet_nbr = palletdata[i].Key;
                        outwarehousepallet.power_grade = (short)serialdata.power_grade;
                        outwarehousepallet.power_grade_group_id = 1;
                        outwarehousepallet.current_grade = serialdata.current_grade;
                        outwarehousepallet.final_grade = serialdata.final_grade;
                        outwarehousepallet.workorder = serialdata.workorder;
                        if (Array.IndexOf(new string[3]
                          {
                            "蠡县英利",
                            "telratra",
                            "tordedor"
                          }, applydata.Profile) > -1)
                            outwarehousepallet.ord_code = workList.Find(x => x.workorder == serialdata.workorder).sale_order;
                        else
                            outwarehousepallet.ord_code = serialdata.sale_order;
                        outwarehousepallet.workorder_original = serialdata.workorder;
                        outwarehousepallet.product_code = materialCode;
                        // pallet_qty and FullNumber both equal the item count of the group; a
                        // pallet with 30 scanned items gets 30 for each.
                        outwarehousepallet.pallet_qty = model.FindAll(x => x.pallet_nbr == palletdata[i].Key).Count;
                        var FullNumber = model.FindAll(x => x.pallet_nbr == palletdata[i].Key).Count;
                        outwarehousepallet.FullNumber = FullNumber;
                        outwarehousepallet.materialCode = "";
                        outwarehousepallet.is_DownshiftPack = false;
                        outwarehousepallet.is_DownGradePack = 0;
                        outwarehousepallet.Profile = serialdata.profile;
                        outwarehousepallet.mod_color = serialdata.Module_Color ?? "";
                        // When the ERP service is enabled, the batch's power, final grade, colour
                        // and current grade replace the values taken from the first item.
                        if (ErpService.Required)
                        {
                            outwarehousepallet.power_grade = (short)batchdata.Power;
                            outwarehousepallet.final_grade = batchdata.FinalGrade;
                            outwarehousepallet.mod_color = batchdata.Color;
                            outwarehousepallet.current_grade = batchdata.CurrentGrade;
                        }

                        // The pallet's Key, already set on the new object, is copied to its serial
                        // rows before any insert, which is how serials and pallets are linked.
                        foreach (assembly_status assembly_statu in serialnbrlist.FindAll((x) => x.pallet_nbr == outwarehousepallet.pallet_nbr))
                        {
                            assembly_statu.pallet_key = outwarehousepallet.Key;
                        }
                        outpallet.Add(outwarehousepallet);
                    }

                    // The first item of the first pallet group fills the application's grade
                    // fields. pallect_nbr becomes the number of pallet groups, for example "3" for
                    // three pallets.
                    var firstdata = model.Find((x) => x.pallet_nbr == palletdata[0].Key);
                    applydata.final_grade = firstdata.final_grade;
                    applydata.applyId = firstdata.applyId;
                    applydata.power_grade = firstdata.power_grade.ToString();
                    applydata.current_grade = firstdata.current_grade;
                    applydata.pallect_nbr = palletdata.Count.ToString();
                    // The stored profile is kept; the item's profile is used only when the stored
                    // one is empty.
                    applydata.Profile = applydata.Profile.IsEmpty() ? firstdata.profile : applydata.Profile;

                    // The delegate's return value is this method's result; null means every step
                    // below succeeded.
                    return InTransaction(() =>
                    {
                        try
                        {
                            // Raw scanned items are bulk-copied first, then the serial rows, then
                            // the pallet rows. Each failure is logged and turned into its own
                            // localized message.
                            Source.BulkCopy(model.ToArray());

                        }
                        catch (Exception e)
                        {
                            Logger.Write("SaveOutWarehouseData", "退货组件数据导入报错", e.GetType().Name, e.Message());
                            return OneLanguageExtensions.First(Lang, 320716L, "退货组件数据导入报错");
                        }
                        try
                        {
                            Source.BulkCopy(serialnbrlist.ToArray());
                        }
                        catch (Exception e)
                        {
                            Logger.Write("SaveOutWarehouseData", "退货组件数据同步条码数据报错", e.GetType().Name, e.Message());
                            return OneLanguageExtensions.First(Lang, 320717L, "退货组件数据同步条码数据报错");
                        }
                        try
                        {
                            if (!Insert(outpallet).Success)
                                return OneLanguageExtensions.First(Lang, 320669L, "托盘号数据同步错误");
                        }
                        catch (Exception e)
                        {
                            Logger.Write("SaveOutWarehouseData", "退货组件数据同步托盘数据报错", e.GetType().Name, e.Message());
                            return OneLanguageExtensions.First(Lang, 320718L, "退货组件数据同步托盘数据报错");
                        }
                        // When the NCC client is enabled, the prepared erpjsondata is posted and
                        // the response is bound to the application. The returned binding becomes
                        // the storage-in code and the head's return number.
                        if (MeltezaNccClient.Required)//调用NCC
                        {
                            try
                            {
                                var json = new MeltezaNccClient().PostJson("/nccloud/api/ic/saleoutext/savecheck", erpjsondata);
                                MeltezaNccClient.SaveBinding<WhApply>(applydata?.Key, json, $"Profile = {applydata.Profile}");
                                var binding = MeltezaNccClient.SaveBinding<WhApply>(applydata, json, $"Profile = {applydata.Profile}");
                                var jresult = Apewer.Json.From(json);
                                if (!jresult) return OneLanguageExtensions.First(Lang, 320151L, "调用 NCC 失败：HTTP 响应为空。");
                                // A response with success "false" marks the head with NccResult 3
                                // and the NCC message, then returns that message. The head insert
                                // further down does not run in this call.
                                if (jresult["success"] == "false")
                                {
                                    Logger.Write("成品销售退货对接NCC", "/nccloud/api/ic/saleoutext/savecheck", (Json.From(erpjsondata, false, -1, false)).ToString(), jresult["message"].ToString());
                                    WhSalesReturnHead.NccResult = 3;
                                    WhSalesReturnHead.NccErrMsg = jresult["message"].ToString();
                                    return jresult["message"].ToString();
                                }
                                applydata.nccStorageInCode = binding;
                                WhSalesReturnHead.NccResult = 2;
                                WhSalesReturnHead.NccReturnNO = binding;
                            }
                            catch (Exception e)
                            {
                                Logger.Write("SaveOutWarehouseData", "退货组件数据同步托盘数据报错", e.GetType().Name, e.Message());
                                return OneLanguageExtensions.First(Lang, 320718L, "退货组件数据同步托盘数据报错");
                            }
                        }

                        // When the ERP service is enabled, the return notice is found by the
                        // head's DocNo, and its only_number goes to the ERP call along with the
                        // new serials, pallets and stock code.
                        if (ErpService.Required)
                        {
                            try
                            {
                                var sql1 = $"SELECT * from wh_delivery_ord where _flag =1 and ord_no = '{Escape(WhSalesReturnHead.DocNo)}'";
                                var wtz = Query<WhDeliveryOrder>(sql1);
                                if (wtz.Length < 1)
                                {
                                    // Missing notices and ERP error text are raised as exceptions,
                                    // so the catch below logs them and returns the general sync
                                    // message.
                                    throw new Exception(OneLanguageExtensions.First(Lang, 320719L, "未查询到{0}的退货通知单", WhSalesReturnHead.DocNo));
                                }
                                var wtzno = wtz.FirstOrDefault();
                                var err_msg = new ErpService().ErpSalStockReturn(wtzno.only_number, WhSalesReturnHead.OnlyNo, serialnbrlist, outpallet, rStock.Code, location, materialCode, WhSalesReturnHead, out var otzno);
                                if (err_msg.NotEmpty())
                                    throw new Exception(OneLanguageExtensions.First(Lang, 320156L, "ERP接口返回错误：{0}", err_msg));
                                // The order number returned by the ERP call is written to both the
                                // application and the head, and NccResult is set to 2, as on the
                                // NCC path.
                                applydata.nccStorageInCode = otzno;
                                WhSalesReturnHead.NccResult = 2;
                                WhSalesReturnHead.NccReturnNO = otzno;
                            }
                            catch (Exception e)
                            {
                                Logger.Write("SaveOutWarehouseData", "退货组件数据同步托盘数据报错", e.GetType().Name, e.Message());
                                return OneLanguageExtensions.First(Lang, 320718L, "退货组件数据同步托盘数据报错");
                            }
                        }
                        // The head is inserted only after the external call, so the NccResult and
                        // return number set above are saved with it.
                        if (!Insert(WhSalesReturnHead, true).IsEmpty())
                            return OneLanguageExtensions.First(Lang, 320720L, "成品销售退货主数据记录异常");
                        List<WhSalesReturnSerial> WhSalesReturnSerial = new List<WhSalesReturnSerial> { };
                        // One detail row per new pallet, not per serial, each linking the head key
                        // to the pallet key with status 1.
                        outpallet.ForEach(x =>
                        {
                            var serial = new WhSalesReturnSerial();
                            serial.HeadKey = WhSalesReturnHead.Key;
                            serial.PalletKey = x.Key;
                            serial.Status = 1;
                            WhSalesReturnSerial.Add(serial);
                        });
                        if (!Insert(WhSalesReturnSerial).Success)
                            return OneLanguageExtensions.First(Lang, 320721L, "成品销售退货明细数据记录异常");
                        // Saves the application fields changed above, including the pallet count
                        // and storage-in code; this is the last write before success.
                        if (!Update(applydata).IsEmpty())
                            return OneLanguageExtensions.First(Lang, 320722L, "更新退货申请单数据报错");
                        return null;
                    });
                }
            }
        }

        public WhApply GetWhApplyFromHead(WhSalesReturnHead head)
        {
            // The application is matched by the head's BillCode against applyId. Returns null when
            // no active row matches.
            var sql = $"select * from wh_apply where _flag = 1 and applyId = '{Escape(head.BillCode)}'";
            return Query<WhApply>(sql).FirstOrDefault();
        }
        /// <summary>
        /// Soft-deletes the active application with the given id by setting its flag to Deleted.
        /// Returns null on success or a fixed message if the update fails.
        /// </summary>
        public string updatewyapply(string applyId)
        {
            string str = "";
            var sql = "select * from wh_apply where applyid = '" + Escape(applyId) + "' and _flag = 1";
            var wyapplydata = Query<WhApply>(sql).FirstOrDefault();
            wyapplydata.Flag = Deleted;
            if (Update(wyapplydata).NotEmpty())
                str = "委外组件数据更新报错";
            if (str.NotEmpty())
                return str;
            return null;
        }
    }
}
