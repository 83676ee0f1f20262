/*
 * Confirms warehouse "other" stock-in and stock-out bills and records the outcome. Stock-in checks
 * the bill, its supplier, its warehouse and its single material, and builds a WhApply from them.
 * It gathers the bill's pallets and their assembly rows. When MeltezaNccClient.Required is set, it
 * posts to NCC and saves the apply, log, bill, serial rows and pallets inside that branch, then
 * returns. Otherwise it saves them locally and may call the VelriVex ERP. Stock-out writes a
 * confirm log first, calls each configured external system in turn (NCC, Velvetor, VelriVex), and
 * finally updates the bill.
 */
using Apewer;
using Apewer.Source;
using Newtonsoft.Json;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.Wms.Rm;
using One.Wms.Wh;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;

namespace One.Wms.WhDelivery
{
    public partial class WhDeliveryService : WhService
    {
        /// <summary>
        /// Returns null on success or a message text on a validation or save failure. A failed log
        /// insert or bill update throws instead of returning.
        /// </summary>
        public string setWhOtherStockInConfirm(WhOtherStockIn WhOtherStockInOne, string lan, string money, string user_code, string password)
        {
            // 检查名称
            if (WhOtherStockInOne.Name.IsEmpty())
            {
                return "名称不能为空";
            }

            // 检查供应商
            using (var service = new One.Wms.Rm.RmSupplierService())
            {
                // The supplier must be among those GetPage returns for the bill's own Profile. The
                // NCC branch and the ERP branch rely on this check when they call First on the
                // same lookup.
                List<RmSuppliers> SuppliersList = service.GetPage(WhOtherStockInOne.Profile);
                if (!SuppliersList.Exists(x => x.Id == WhOtherStockInOne.supplier_id))
                {
                    return "供应商不存在";
                }
            }


            // The accessor uses the service's Profile and Lang, while the supplier and material
            // lookups use the bill's Profile.
            WhDeliveryAccessor accessor = new WhDeliveryAccessor(Profile, Lang);
            var applymodel = new WhApply(); //申请单
            // The entries are loaded by the bill's Key. They drive the material check, the pallet
            // collection and the NCC quantity columns.
            var whOtherStockInEntryList = accessor.getWhOtherStockInEntrys(WhOtherStockInOne.Key);

            applymodel.applyId = accessor.NewID("其他入库申请单", WhOtherStockInOne.Profile);
            // When NewID yields null, the bill number is used instead. The local path later
            // overwrites applyId with the bill number anyway, so the NewID value only survives on
            // the NCC path.
            applymodel.applyId = applymodel.applyId == null ? WhOtherStockInOne.bill_no : applymodel.applyId;
            applymodel.applyType = "OTHER";
            applymodel.relevantApplyId = WhOtherStockInOne.bill_no;
            applymodel.status = 2;
            applymodel.version = "";
            applymodel.templateId = "";
            applymodel.materialType = "成品";
            applymodel.mainType = "";
            applymodel.materialSubType = "";
            applymodel.productType = "成品";
            applymodel.productSubType = "";
            applymodel.internalOrderNumber = "";




            // 检查仓库
            var rStock = accessor.Get<RStock>(WhOtherStockInOne.stock_id);
            if (rStock == null)
            {
                return accessor.First("无效的仓库");
            }
            // The warehouse must have StockType "成品", and its TypeId must not equal the fixed
            // value shown.
            if (rStock.StockType != "成品" || rStock.TypeId == "100900001")
            {
                return "仓库类型不为成品仓库或申请单的类型小类不是无库位";
            }
            applymodel.stockId = WhOtherStockInOne.stock_id;

            var materialNewId = whOtherStockInEntryList.Select(x => x.material_id).Distinct().ToList();// 原材料ID
            // The distinct material ids are turned into an SQL IN list. Only material rows whose
            // delete column is null are kept.
            var materialNewIdList = accessor.Find<RMaterial>(string.Format("delete is null and id in ({0})", Apewer.TextUtility.ConvertTo(materialNewId).In()));
            var materialcodes = materialNewIdList.Select(x => x.Code).Distinct().ToList();
            // MaterialCode is filled before the count check, so with exactly one material it holds
            // that single code.
            applymodel.MaterialCode = Apewer.TextUtility.ConvertTo(materialcodes);
            if (materialNewId.Count > 1)
            {
                return "物料明细中不允许多个物料";
            }
            #region 获取原材料某页数据
            RmMaterialBatchAccessor accessorMaterialBatch = new RmMaterialBatchAccessor(WhOtherStockInOne.Profile, Lang);
            string code = applymodel.MaterialCode ?? "";

            // The material is looked up by code under the bill's Profile. A null result ends
            // confirmation before anything is written.
            var materialInfo = accessorMaterialBatch.GetMaterialByCode(code);
            if (materialInfo.IsNull())
            {
                return "未获取到物料编码" + applymodel.MaterialCode + "的信息";
            }



            #endregion



            var userdata = Poly.Account.GetUser(user_code, false);
            // user and userdata are the same object. userdata feeds the NCC header, and user
            // supplies the workcode for the VelriVex call.
            var user = userdata;

            // The applying user comes from the bill's UserId. That user's department code fills
            // both NCC department columns and nccDepartment on the apply.
            var applyUser = Poly.Account.GetUser(WhOtherStockInOne.UserId, false);
            var departmentInfo = Poly.Business.GetDepartmentById(applyUser.department);

            var factory = Poly.GetFactory(Profile);
            var option = accessor.Get<ROptions>(WhOtherStockInOne.bill_type);

            // 入库的托盘及其组件
            var serialInfo = new List<assembly_status>();
            var outpallet = new List<WhPackPallets>();
            // Each distinct pallet number is read once. A pallet that cannot be found is skipped
            // silently, so it contributes neither a pallet row nor assembly rows.
            foreach (var palletKey in whOtherStockInEntryList.Select(x => x.pallet_nbr).Distinct())
            {
                var pallet = accessor.Get<WhPackPallets>(palletKey);
                if (pallet.IsNull())
                {
                    continue;
                }
                outpallet.Add(pallet);
                // serialInfo collects the assembly-status rows of every pallet found. They are
                // stamped with the apply id later and bulk-copied.
                serialInfo.AddRange(((WhAccessor)accessor).getassemblystatus(palletKey));
            }


            #region NCC对接
            applymodel.nccStorageInCode = null;
            applymodel.NccCgeneralhid = null;
            applymodel.NccResult = null;
            // Convert.ToDateTime throws FormatException on an unparsable bill_date and gives
            // DateTime.MinValue for null. These confirm times come from the bill's date before
            // bill_date is replaced below.
            applymodel.confirmStockInTime = Convert.ToDateTime(WhOtherStockInOne.bill_date).Lucid();
            applymodel.confirmStockInStamp = Convert.ToDateTime(WhOtherStockInOne.bill_date).Stamp();

            // Current time as a string in the current culture's format. It later replaces
            // bill_date on both the log and the bill, and fills header columns col22 and col23.
            var billdate = DateTime.Now.ToString();
            var log = new WhOtherStockInLog();
            if (WhOtherStockInOne.IsNotNull())
            {
                // The log copies the bill header fields. operator_code receives the bill's Key and
                // operator_name receives user_code. The action is fixed to "adopt".
                log = new WhOtherStockInLog()
                {
                    bill_no = WhOtherStockInOne.bill_no,
                    bill_type = WhOtherStockInOne.bill_type,
                    UserId = WhOtherStockInOne.UserId,
                    UserName = WhOtherStockInOne.UserName,
                    stock_id = WhOtherStockInOne.stock_id,
                    stock_name = WhOtherStockInOne.stock_name,
                    supplier_id = WhOtherStockInOne.supplier_id,
                    supplier_name = WhOtherStockInOne.supplier_name,
                    bill_date = WhOtherStockInOne.bill_date,
                    remark = WhOtherStockInOne.remark,
                    status = WhOtherStockInOne.status,

                    operator_code = WhOtherStockInOne.Key,
                    operator_name = user_code,
                    action = "adopt"
                };
            }
            else
            {
                return "没有传入单据";
            }

            // This branch saves everything itself and always returns. The local save below, and
            // the VelriVex ERP call, run only when MeltezaNccClient.Required is false.
            if (MeltezaNccClient.Required)
            {
                Logger.Write("开始进行成品其他入库" + WhOtherStockInOne.bill_no);
                // 成品其他入库对接NCC
                using (var service = new One.Wms.Rm.RmSupplierService())
                {
                    List<RmSuppliers> SuppliersList = service.GetPage(WhOtherStockInOne.Profile);
                    using (var batchAccessor = new RmMaterialBatchAccessor(WhOtherStockInOne.Profile, Lang))
                    {
                        // The material is loaded again by the single MaterialCode. Its unit fields
                        // (cunitid, castunitid, vchangerate) fill item columns col7 to col9.
                        RMaterial material = batchAccessor.GetMaterialByCode(applymodel.MaterialCode);
                        if (material.IsNull())
                        {
                            return "未获取到物料编码 " + applymodel.MaterialCode + " 的信息";
                        }
                        List<object> items = new List<object>();

                        // FindAll never returns null, and the earlier supplier check guarantees a
                        // match, so First finds the supplier and yields its Code.
                        var supplier = SuppliersList.FindAll(x => x.Id == WhOtherStockInOne.supplier_id)?.First().Code;
                        // One item line is sent for the single material. Columns col1 to col4 all
                        // carry the number of entry rows, so three entries send 3 in each.
                        items.Add(new
                        {
                            col1 = whOtherStockInEntryList.Count(),
                            col2 = whOtherStockInEntryList.Count(),
                            col3 = whOtherStockInEntryList.Count(),
                            col4 = whOtherStockInEntryList.Count(),
                            col5 = applymodel.MaterialCode ?? "",
                            col6 = "",
                            col7 = material.cunitid ?? "",
                            col8 = material.castunitid ?? "",
                            col9 = material.vchangerate ?? "",
                            col10 = WhOtherStockInOne.bill_date ?? "",
                            col11 = "",
                            col12 = supplier,
                        });
                        // The request is an array with one element holding the header body and the
                        // items. The header takes the factory company code, the warehouse code,
                        // both users' workcodes, the department code and the bill-type option
                        // Code.
                        object[] requestBody = new object[]
                    {
                        new
                        {
                            body = new
                            {
                                col1=  factory.oa_companycode,
                                col2= rStock.Code,
                                col3= userdata.workcode,
                                col4 = applyUser.workcode,
                                col5 = departmentInfo.departmentcode,
                                col6 = departmentInfo.departmentcode,
                                col7 = WhOtherStockInOne.remark??"",
                                col8 = "001",
                                col9 = WhOtherStockInOne.bill_date??"",
                                pk_busitype = "2",
                                col10 = applyUser.workcode,
                                col11 = option.Code,
                                col12 = applyUser.workcode,
                                col13 = userdata.workcode,
                                col22 = billdate??"",
                                col23 = billdate??"",

                            },
                            items = items.ToArray(),
                        }
                    };
                        Logger.Write("单据【" + WhOtherStockInOne.bill_no + "】开始进行成品其他入库对接NCC。");
                        var	body = new MeltezaNccClient().PostJson("/nccloud/api/ic/generalinext/operation/savesign", requestBody);
                        // The raw response is bound to the bill number before it is parsed. The
                        // reply is therefore kept even when NCC reports failure.
                        MeltezaNccClient.SaveBinding<WhOtherStockIn>(WhOtherStockInOne.bill_no, body, "Profile = " + Profile);
                        Json nccReturn = Json.From(body);
                        // Failure is detected by comparing the "success" field to the text
                        // "false". In that case the apply, log, pallets and serial rows are not
                        // written; only the bill gets NccResult 3 and NCC's message.
                        if (nccReturn["success"] == "false")
                        {
                            var ncclog = nccReturn.ToString();
                            int length = ncclog.IndexOf("\",\"errorStack\":\"");
                            if (length > 0)
                            {
                                // Everything from the errorStack marker onward is cut off. If the
                                // marker starts at position 120, only the first 120 characters are
                                // logged.
                                ncclog = ncclog.Substring(0, length);
                            }
                            Logger.Write("成品其他入库对接NCC", "/nccloud/api/ic/generalinext/operation/savesign", "成品其他入库对接NCC", Json.From(requestBody, false, -1, false).ToString(), ncclog);
                            WhOtherStockInOne.NccResult = 3;
                            WhOtherStockInOne.NccErrMsg = nccReturn["message"];
                            var ex1 = batchAccessor.Update<WhOtherStockIn>(WhOtherStockInOne);
                            if (ex1.NotEmpty())
                            {
                                throw new Exception(ex1);
                            }

                            // NCC's message field is preferred. The trimmed response text is used
                            // only when that field is null.
                            return "成品其他入库---ERP参数传递失败 " + (nccReturn["message"] ?? ncclog);
                        }
                        try
                        {
                            // The header is read from the "ic.GeneralInHeadVO" member of the first
                            // item in data. Its bill code and header id are copied to the apply,
                            // the log and the bill, each with NccResult 2.
                            Json json = Json.From(Json.From(nccReturn["data"]).GetItems().First()["ic.GeneralInHeadVO"]);
                            var vbillcode = json["vbillcode"];
                            var cgeneralhid = json["cgeneralhid"];
                            applymodel.nccStorageInCode = vbillcode;
                            applymodel.confirmStockInTime = Convert.ToDateTime(WhOtherStockInOne.bill_date).Lucid();
                            applymodel.confirmStockInStamp = Convert.ToDateTime(WhOtherStockInOne.bill_date).Stamp();
                            applymodel.NccResult = 2;
                            applymodel.status = 2;
                            applymodel.NccCgeneralhid = cgeneralhid;

                            log.NccReturnNO = vbillcode;
                            log.NccResult = 2;
                            log.NccCgeneralhid = cgeneralhid;
                            WhOtherStockInOne.NccReturnNO = vbillcode;
                            WhOtherStockInOne.NccResult = 2;
                            WhOtherStockInOne.NccCgeneralhid = cgeneralhid;

                        }
                        catch (Exception ex1)
                        {
                            // A parse failure is only logged, and the save continues. The apply's
                            // NCC fields then keep the null values set above.
                            Logger.Write("成品其他入库", "保存 NCC 单据号失败", ex1.Message(), body);
                        }
                        applymodel.nccDepartment = departmentInfo.departmentcode;
                        // A non-empty result from Insert is treated as error text and returned as
                        // is. The log and bill are not written in that case.
                        string AppId = batchAccessor.Insert(applymodel, false);
                        if (AppId.NotEmpty())
                        {
                            return AppId;
                        }
                        log.bill_date = billdate;
                        string ex = batchAccessor.Insert(log, false);
                        if (ex.NotEmpty())
                        {
                            throw new Exception(ex);
                        }

                        // The bill is marked status 2 and linked to the new apply's Key. Its
                        // bill_date becomes the confirm time string.
                        WhOtherStockInOne.status = 2;
                        WhOtherStockInOne.apply_id = applymodel.Key;
                        WhOtherStockInOne.bill_date = billdate;
                        string ex2 = batchAccessor.Update<WhOtherStockIn>(WhOtherStockInOne);
                        if (ex2.NotEmpty())
                        {
                            throw new Exception(ex2);
                        }

                        // Serial rows and pallets carry the apply's applyId, and pallets also
                        // carry its Key. Here applyId is the NewID value unless NewID returned
                        // null.
                        foreach (var serial in serialInfo)
                        {
                            serial.applyId = applymodel.applyId;
                        }
                        foreach (var pallet in outpallet)
                        {
                            pallet.applyId = applymodel.applyId;
                            pallet.applyKey = applymodel.Key;
                        }
                        try
                        {
                            // The assembly rows are bulk-copied into Source. Any exception is
                            // logged and turned into a message, not rethrown.
                            Source.BulkCopy(serialInfo.ToArray(), null);
                        }
                        catch (Exception exc3)
                        {
                            Logger.Write("setWhOtherStockOutReturnEntryStatus", "成品其他入库组件数据同步条码数据报错", exc3.GetType().Name, exc3.Message());
                            return "其他退库组件数据同步条码数据报错";
                        }
                        try
                        {
                            // The pallets are inserted through a new WhAccessor on the same
                            // Source. A result whose Success is false is reported as a pallet sync
                            // error.
                            if (!new WhAccessor(Source, Lang).Insert<WhPackPallets>(outpallet).Success)
                            {
                                return "托盘号数据同步错误";
                            }
                        }
                        catch (Exception ex4)
                        {
                            Logger.Write("setWhOtherStockOutReturnEntryStatus", "其他退库组件数据同步托盘数据报错", ex4.GetType().Name, ex4.Message());
                            return "其他退库组件数据同步托盘数据报错";
                        }
                        return null;
                    }
                }
            }


            applymodel.nccDepartment = departmentInfo.departmentcode;
            // On the local path applyId is always the bill number, so serial rows and pallets
            // below are stamped with the bill number.
            applymodel.applyId = WhOtherStockInOne.bill_no;
            // Same save order as the NCC branch: apply, then log, then bill, then serial rows,
            // then pallets. Here Insert and Update run on the service's accessor.
            string ApplyId = accessor.Insert(applymodel, true);
            if (ApplyId.NotEmpty())
            {
                return ApplyId;
            }

            log.bill_date = billdate;
            string msgField = accessor.Insert(log, true);
            if (msgField.NotEmpty())
            {
                throw new Exception(msgField);
            }

            WhOtherStockInOne.status = 2;
            WhOtherStockInOne.apply_id = applymodel.Key;
            WhOtherStockInOne.bill_date = billdate;
            string ex3 = accessor.Update<WhOtherStockIn>(WhOtherStockInOne);
            if (ex3.NotEmpty())
            {
                throw new Exception(ex3);
            }

            foreach (var serial in serialInfo)
            {
                serial.applyId = applymodel.applyId;
            }
            foreach (var pallet in outpallet)
            {
                pallet.applyId = applymodel.applyId;
                pallet.applyKey = applymodel.Key;
            }
            try
            {
                Source.BulkCopy(serialInfo.ToArray(), null);
            }
            catch (Exception ex4)
            {
                Logger.Write("setWhOtherStockOutReturnEntryStatus", "成品其他入库组件数据同步条码数据报错", ex4.GetType().Name, ex4.Message());
                return "其他退库组件数据同步条码数据报错";
            }
            try
            {
                if (!new WhAccessor(Source, Lang).Insert<WhPackPallets>(outpallet).Success)
                {
                    return "托盘号数据同步错误";
                }
            }
            catch (Exception ex5)
            {
                Logger.Write("setWhOtherStockOutReturnEntryStatus", "其他退库组件数据同步托盘数据报错", ex5.GetType().Name, ex5.Message());
                return "其他退库组件数据同步托盘数据报错";
            }
            #endregion

            // The ERP call runs only after all local rows are stored. An ERP error therefore
            // surfaces as an exception with those rows already saved.
            if (One.MesGroup.VelriVex.ErpService.Required)
            {
                using (var service = new One.Wms.Rm.RmSupplierService())
                {
                    List<RmSuppliers> SuppliersList = service.GetPage(WhOtherStockInOne.Profile);
                    // The supplier exists because of the check at the top, so First finds it.
                    var supplierCode = SuppliersList.FindAll(x => x.Id == WhOtherStockInOne.supplier_id)?.First().Code;
                    // The ERP receives the pallets, the serial rows, the supplier code, the
                    // department code and the confirming user's workcode. It returns an error text
                    // and, through the out parameter, its bill number.
                    var erpError = new One.MesGroup.VelriVex.ErpService(Poly, Poly.GetFactory(Profile), Dao.Source).ErpOtherSotckIn(outpallet, serialInfo, supplierCode, departmentInfo.departmentcode, user.workcode, out string returnNo);
                    if (erpError.NotEmpty())
                    {
                        throw new Exception("ERP接口返回错误：" + erpError);
                    }
                    // The ERP bill number is kept in NccReturnNO with NccResult 2, reusing the NCC
                    // result columns.
                    WhOtherStockInOne.NccReturnNO = returnNo;
                    WhOtherStockInOne.NccResult = 2;
                    accessor.Update<WhOtherStockIn>(WhOtherStockInOne);
                }
            }
            return null;
        }

        /// <summary>
        /// Confirms an other stock-out bill. Returns null or a message text, and throws on several
        /// validation failures inside the external-system branches.
        /// </summary>
        public string setWhOtherStockOutConfirm(WhOtherStockOut info, One.MesGroup.Account.User user)
        {
            // Only Key is required from the caller's object. The other header fields are read from
            // the stored bill.
            if (string.IsNullOrEmpty(info.Key))
            {
                return "参数不完整。";
            }

            WhDeliveryAccessor accessor = new WhDeliveryAccessor(Profile, Lang);
            // accessor2 supplies pallet assembly rows and accessor3 looks materials up by code.
            var accessor2 = new WhWarehouseAccessor(Profile, Lang);
            var accessor3 = new One.Wms.Rm.RmMaterialAccessor(Profile, Lang);

            var model = accessor.Get<WhOtherStockOut>(info.Key);
            if (model.IsNull())
            {
                return accessor.First("无效的数据。");
            }
            int status = 2;
            string bill_date = info.bill_date;

            // bill_no and bill_date come from the caller's object. All other log fields come from
            // the stored bill.
            WhOtherStockOutLog logOne = new WhOtherStockOutLog()
            {
                bill_no = info.bill_no,
                bill_type = model.bill_type,
                stock_id = model.stock_id,
                bill_date = info.bill_date,
                remark = model.remark,
                researchProject = model.researchProject,

                department_code = model.department_code,
                pick_user = model.pick_user
            };
            logOne.Profile = info.Profile;
            logOne.status = status;
            logOne.operator_code = user.Key;
            logOne.operator_name = user.Name;
            logOne.action = "confirm";


            // The log is inserted before any external call. Later returns or exceptions leave it
            // in place.
            string msg = accessor.Insert(logOne, true);
            if (msg.NotEmpty())
            {
                return msg;
            }

            #region 调用 NCC，插入数据
            {
                List<object> items = new List<object>();
                // For NCC, the bill type's ncc_code must equal the single allowed transaction
                // type. The pick user and that user's department must both exist.
                if (MeltezaNccClient.Required)
                {
                    var option = accessor.Get<ROptions>(model.bill_type);
                    var trantype = option?.ncc_code;
                    if (trantype.IsEmpty())
                    {
                        throw new Exception(Lang.First(320406, "没有选择交易类型。"));
                    }
                    if (trantype != "4I-Cxx-01")
                    {
                        throw new Exception(Lang.First(320407, "选择了不允许的交易类型【{0}】。", trantype));
                    }
                    if (model.pick_user.IsEmpty())
                    {
                        throw new Exception(Lang.First(320446, "没有指定领用人。"));
                    }
                    var picker = Poly.Account.GetUser(model.pick_user, false);
                    if (!picker)
                    {
                        throw new Exception(Lang.First(320447, "领用人账号不存在。"));
                    }
                    var department = Poly.Business.GetDepartmentById(picker.department);
                    if (!department)
                    {
                        throw new Exception(Lang.First(320448, "领用人部门不存在。"));
                    }
                    // The picker's workcode is sent as header column col22.
                    var col22 = picker.workcode;

                    var pallets = accessor.getWhOtherStockOutEntrys(model.Key);// 原仓库出库明细
                    // Distinct pallet keys are taken from the entries. If this list is empty, so
                    // is the entry list, and confirmation stops here.
                    string[] palletKeys = Apewer.TextUtility.Distinct(pallets.Select(x => x.pallet_key));
                    if (palletKeys.IsEmpty())
                    {
                        throw new Exception(Lang.First(320449, "没有指定有效的托盘号。"));
                    }

                    // 读取销售订单对应的供应商
                    var supplyDict = accessor.Source.Dictionary<string, string>($@"
select 
a._key, 
case                                                                                -- 供应商
    when c.supplier_key is not null and c.supplier_key <> '' then c.supplier_key    -- 优先使用申请单中的供应商
    when b.local_factory is not null then b.local_factory                           -- 托盘来自移库
    when a._profile is not null then a._profile                                     -- 使用申请单的厂区（MES 申请入库）
end
from wh_pack_pallets a
left join wh_cr_movepallet_log b on a.cr_key = b._key and b._flag = 1
left join wh_apply c on a.applyKey = c._key
where a._flag = 1 and a.status = 5  and a._key in ('{palletKeys.Join("','")}')
", x => x as string ?? "", x => x as string ?? "", false);



                    int totalcount = 0;
                    // The entry list has at least one row here because the pallet key list was not
                    // empty, so First succeeds.
                    var palletId = pallets.First().pallet_key;// 托盘号
                    var packPallets = accessor.Get<WhPackPallets>(palletId);

                    new RmStockAccessor(Profile, Lang).GetStockList(1, 99999, "false", ref totalcount).Find(x => x.Id == packPallets.warehouse_key);
                    //组装物料详情字段
                    RmMaterialService rmMaterialService = new RmMaterialService();
                    // Takes the company code of the factory whose Profile matches this service. If
                    // none matches, a message is returned after the log was already inserted.
                    var factoryCode = rmMaterialService.GetFactoriesList().FirstOrDefault(a => a.Profile == Profile)?.oa_companycode;//获取厂区编码
                    if (factoryCode.IsNull())
                    {
                        return Lang.First(320148, "未获取到厂区编码");
                    }

                    string warehouseCode = "";
                    // The loop runs once per entry row, not per distinct pallet, so a pallet
                    // listed twice yields two item lines.
                    foreach (WhOtherStockOutEntry output in pallets)
                    {
                        var pallet = accessor.Get<WhPackPallets>(output.pallet_key);
                        var serials = accessor2.getassemblystatus(output.pallet_key);
                        // A pallet with no assembly rows stops the confirmation. Its material is
                        // taken from the first assembly row's materialCode.
                        if (serials.Count() == 0)
                        {
                            return Lang.First(320146, "获取托盘物料信息失败");
                        }
                        var material = accessor3.GetMaterialByCode(serials[0].materialCode);
                        if (material.IsNull())
                        {
                            return Lang.First(320450, "物料不存在");

                        }
                        // The warehouse code is resolved through the pallet's location and that
                        // location's stock.
                        string stockCode = Source.Cell(@$"
select c.code
from wh_pack_pallets a
left join rm_stock_location b on a.location_key = b._key and b._flag = 1
left join rm_stock c on c._key = b.StockId and c._flag = 1
where a._flag = 1 and a._key = '{output.pallet_key}'");
                        // The first non-empty code becomes the warehouse, and every later pallet
                        // must match it. For example, codes A and A pass, while A and B throw.
                        if (warehouseCode.IsEmpty())
                        {
                            warehouseCode = stockCode;
                        }
                        else
                        {
                            if (warehouseCode != stockCode)
                            {
                                throw new Exception(Lang.First(320451, "无法从多个仓库出库。"));
                            }
                        }


                        if (trantype == "4I-Cxx-01")
                        {
                            // A pallet missing from supplyDict leaves supplier null.
                            supplyDict.TryGetValue(pallet.Key, out string supplier);
                            var suppliers = new RmSupplierService().GetPage(Profile);
                            var factoryNew = Poly.GetFactoryByProfile(supplier);
                            // If the supplier value names a known factory profile, that factory's
                            // company code is used. Otherwise the value is matched as a supplier
                            // id.
                            var supplierCode = factoryNew?.oa_companycode ?? suppliers.FindAll(x => x.Id == supplier).First()?.Code;
                            if (supplierCode.IsEmpty())
                            {
                                throw new Exception(Lang.First(320360, "缺少供应商 NCC 编码。"));
                            }
                            // Each item sends the pallet quantity, as text, in all four quantity
                            // columns, along with the entry's sale order and work order.
                            items.Add(new
                            {
                                col1 = pallet.pallet_qty.ToString(),
                                col2 = pallet.pallet_qty.ToString(),
                                col3 = pallet.pallet_qty.ToString(),
                                col4 = pallet.pallet_qty.ToString(),
                                col5 = material.Code ?? "",  //物料编码
                                col6 = "",
                                col7 = material.cunitid ?? "",
                                col8 = material.castunitid ?? "",
                                col9 = material.vchangerate ?? "",
                                col10 = bill_date ?? "",
                                col11 = output.sale_order ?? "",//销售订单
                                col12 = supplierCode,//供应商编码 
                                col13 = output.workorder ?? "",//工单号
                                col14 = option.Code ?? "",
                                col15 = model.researchProject ?? "",
                            });
                        }
                    }
                    // This is reached when every pallet's warehouse lookup came back empty.
                    if (warehouseCode.IsEmpty())
                    {
                        throw new Exception(Lang.First(320149, "无法确定仓库编码。"));
                    }
                    if (trantype == "4I-Cxx-01")
                    {
                        var requestBody = new object[]
                        {
                        new
                        {
                            // The single warehouse code goes in view_status, and the stored
                            // department code fills both department columns. The bill date repeats
                            // across several date columns.
                            body = new
                            {
                                col27 = "001",
                                view_status = warehouseCode,
                                col2 = factoryCode??"",
                                col63 = bill_date??"",
                                col45 = user.workcode,
                                pk_busitype = "2",
                                col46 = bill_date??"",
                                col47 = user.workcode,
                                col48 = user.workcode,
                                col70 = user.workcode,
                                col97 = bill_date,
                                col34 = "4I-Cxx-01",   //交易类型
                                col91 = bill_date,
                                col55 = "",
                                col58 = bill_date,
                                col22 = col22,                                 // 领用人电工号
                                cdptnoid = model.department_code,
                                cdptid = model.department_code
                            },
                            items = items.ToArray()
                        }
                        };
                        string ncclog = "";
                        string ncclog2 = "";

                        // The raw response is bound to the stored bill's Key before any check. An
                        // empty response returns a message at once.
                        var body = new MeltezaNccClient().PostJson("/nccloud/api/ic/generaloutext/savesign", requestBody);
                        MeltezaNccClient.SaveBinding<WhOtherStockOut>(model?.Key, body, "Profile = " + Profile);
                        Json nccReturn = Json.From(body);
                        if (!nccReturn) { return Lang.First(320151, "调用 NCC 失败：HTTP 响应为空。"); }
                        // On a "false" success field the request and NCC's message are logged, and
                        // that message is returned. The bill itself is not updated.
                        if (nccReturn["success"] == "false")
                        {
                            Logger.Write("其他出库对接NCC", "/nccloud/api/ic/generaloutext/savesign", Json.From(requestBody, false, -1, false).ToString(), $@"{nccReturn["message"]}");
                            ncclog += $@"update wh_other_stockout set NccErrMsg = '{nccReturn["message"]}',NccResult=3 where _key='{model.Key}'; ";
                            ncclog2 += $@"update wh_other_stockout_log set NccErrMsg = '{nccReturn["message"]}',NccResult=3 where _key='{logOne.Key}'; ";

                            return nccReturn["message"];
                        }
                        string nccBillCode = "";
                        string ex = "";
                        string cgeneralhid = "";
                        try
                        {
                            // The dotted key "ic.GeneralOutHeadVO" is renamed to
                            // icMaterialOutHeadVO so it maps onto iccData during deserialization.
                            // A parse error is kept as text in ex rather than thrown.
                            var nccData = Json.DeserializeArray<iccData>(nccReturn["data"].ToString().Replace("ic.GeneralOutHeadVO", "icMaterialOutHeadVO"));
                            nccBillCode = nccData.First()?.icMaterialOutHeadVO?.vbillcode ?? "";
                            cgeneralhid = nccData.First()?.icMaterialOutHeadVO?.cgeneralhid ?? "";
                        }
                        catch (Exception exc)
                        {
                            ex = exc.Message;
                        }
                        ncclog += $@"update wh_other_stockout set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '{nccBillCode}', NccCgeneralhid = '{cgeneralhid}',NccResult=2,NccErrMsg = '{ex}' where _key='{model.Key}'; ";
                        ncclog2 += $@"update wh_other_stockout_log set  _updated = {DateTime.Now.Stamp()}, NccReturnNO = '{nccBillCode}', NccCgeneralhid = '{cgeneralhid}',NccResult=2,NccErrMsg = '{ex}' where _key='{logOne.Key}'; ";
                    }
                }
                if (One.MesGroup.Velvetor.ErpService.Required)
                {
                    // The Velvetor call is made only for the two profile values named here. The
                    // using declaration disposes the service at the end of this block.
                    if (Profile == "telvofen" || Profile == "丽瀑测试")
                    {
                        using var Erp = new One.MesGroup.Velvetor.ErpService(Poly.GetFactory(this.Profile), Lang);
                        Erp.CreateMiscShipSV(info.bill_no, user.workcode);
                    }
                }
                // These picker and department checks repeat the NCC branch's checks, so they still
                // apply when NCC is off.
                if (One.MesGroup.VelriVex.ErpService.Required)
                {
                    //调用KS的其他出库的方法
                    if (model.pick_user.IsEmpty())
                    {
                        throw new Exception(Lang.First(320446, "没有指定领用人。"));
                    }
                    var picker = Poly.Account.GetUser(model.pick_user, false);
                    if (!picker)
                    {
                        throw new Exception(Lang.First(320447, "领用人账号不存在。"));
                    }
                    var department = Poly.Business.GetDepartmentById(picker.department);
                    if (!department)
                    {
                        throw new Exception(Lang.First(320448, "领用人部门不存在。"));
                    }
                    string billno = info.bill_no;
                    string outdepartmentcode = model.department_code;//出库部门
                    string receiverworkcode = picker.workcode;//领用人电工号
                    // The ERP returns an error text, and its bill number through ReturnNo. That
                    // number is written into the bill's NccReturnNO column with NccResult 2.
                    string returnnO = new One.MesGroup.VelriVex.ErpService(Poly, Poly.GetFactory(Profile), accessor.Source).ErpOtherStockOut(billno, outdepartmentcode, receiverworkcode, out string ReturnNo);
                    if (returnnO.NotEmpty())
                    {
                        throw new Exception(Lang.First(320086, "ERP接口返回错误：{0}", returnnO));
                    }
                    string sql = $@"update wh_other_stockout set _updated = {DateTime.Now.Stamp()}, NccReturnNO = '{ReturnNo}',NccResult=2 where _key='{model.Key}'";

                    Execute(sql);
                }

                // After all external calls, the caller's object (not the stored model) is written
                // back. A non-empty result is returned as the error message.
                string records = Update<WhOtherStockOut>(info, true);
                if (records.NotEmpty())
                {
                    return records;
                }
            }
            #endregion


            return null;
        }
    }
}
