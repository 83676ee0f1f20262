/*
 * Serves the warehouse pages of the WMS API: it lists in-stock pallets together with the filter
 * values found in them, moves pallets within and across factory regions, reports move orders and
 * their pallets, and sends a fixed Excel import template. Each action reads query parameters or
 * the JSON body from Request, hands the values to the shared WhWarehouseService and puts the
 * outcome on Response with SetData. A string that comes back non-empty from the service is
 * returned as the action's message, and a null return means the call went through. Listing actions
 * first turn the caller's profile into a repository scope with OperationStockList, and that scope
 * then limits every pallet query.
 */
using System;
using One.Wms;

using One.Wms.Wh;
using One.Wms.Rm;
using Apewer;

using static Apewer.Web.ApiModelExtension;
using Apewer.Excel;
using System.Collections.Generic;
using System.Linq;
using One.Excel;
using One.MesGroup;
using Apewer.Web;
using One.MesGroup.Velvetor.Models;

namespace One.Wms.Web {
    [Api("WhWarehouse")]
    public class WhWarehouseController : WhController<WhWarehouseService> {
        /// <summary>
        /// Short alias for the Wh service supplied by WhController, so every action below uses the
        /// same service instance.
        /// </summary>
        WhWarehouseService service { get { return Wh; } }

        /// <summary>分页获取仓库内在库托盘数据</summary>
        [Caption("分页获取仓库内在库托盘数据")]
        public string GetPackPallet() {
            // The profile is not used to filter directly; OperationStockList below turns it into
            // the repository scope the caller may see.
            string profile = Request.Parameter("profile");
            // A missing page number defaults to 1 and a missing pagesize to 10; text that is not a
            // number makes int.Parse throw, so the request fails instead of falling back to a
            // default.
            int page = Request.Parameter("page").IsEmpty() ? 1 : int.Parse(Request.Parameter("page"));
            int pagesize = Request.Parameter("pagesize").IsEmpty() ? 10 : int.Parse(Request.Parameter("pagesize"));

            // The repository scope may be null, and it is passed on unchanged to the service,
            // which decides what null means.
            string? repository = OperationStockList(profile);
            // Loads every matching pallet into memory; the filter lists below are built from this
            // whole set before paging, so they cover all pages and not just the one returned.
            List<WhPackPallets> model = service.GetTypePage(repository);

            // 获取各个分类
            // 获取供应商名称
            var customer = model.GroupBy(s => new { s.customer, s.customerdesc }).Select(s => new u<string, string>(s.Key.customerdesc, s.Key.customer)).Where(s => !s.title.IsEmpty()).ToList();
            // 获取功率档名称
            var power_grade = model.GroupBy(s => s.power_grade).Select(s => new u<int, int>(s.Key, s.Key)).Where(s => !s.title.IsNull()).ToList();
            // 获取外观等级
            var current_grade = model.GroupBy(s => s.current_grade).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty()).ToList();
            // 获取EL等级
            var final_grade = model.GroupBy(s => s.final_grade).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty()).ToList();
            // 获取片数
            var cell_qty = model.GroupBy(s => s.cell_qty).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty()).ToList();
            // 获取电池类型
            var cell_crys_type_id = model.GroupBy(s => new { s.cell_crys_type_id, s.crys_type_desc }).Select(s => new u<string, string>(s.Key.crys_type_desc, s.Key.cell_crys_type_id)).Where(s => !s.title.IsEmpty()).ToList();
            // 获取型号描述
            var mod_spec_value = model.GroupBy(s => s.mod_spec_value).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty()).ToList();
            // 获取组件颜色
            var mod_color = model.GroupBy(s => s.mod_color).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty()).ToList();
            // 获取电池片颜色
            var cell_color = model.GroupBy(s => s.cell_color).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty()).ToList();

            // totalpage starts at 0 and is filled through ref by ToPageList; with 25 pallets and
            // pagesize 10 the page list holds at most 10 items, and totalpage is whatever
            // ToPageList computes.
            int totalpage = 0;
            var list = model.ToPageList(page, pagesize, ref totalpage);
            // The property names of this anonymous object become the JSON field names the client
            // reads, so renaming any of them breaks the client.
            var cur = new {
                mastermodel = customer?.ToList(),
                productModelList = power_grade?.ToList(),
                currentGradelist = current_grade?.ToList(),
                finalGradelist = final_grade?.ToList(),
                cellQtylist = cell_qty?.ToList(),
                crysTypeList = cell_crys_type_id?.ToList(),
                modSpeclist = mod_spec_value?.ToList(),
                modColorList = mod_color?.ToList(),
                cellColorList = cell_color?.ToList(),
                pagesize = pagesize,
                page = page,
                totalpage = totalpage,
                list = list,
            };
            // The data travels in the Response; the null return tells the framework no error
            // message is sent.
            Response.SetData(cur);
            return null;
        }

        /// <summary>分页获取仓库内在库托盘数据</summary>
        public string GetPackPalletPage() {
            // Unlike GetPackPallet, paging and filtering settings come from the JSON body, and the
            // service returns a page item that is already paged.
            GetPackPalletPageMode model = Request.Data.Object<GetPackPalletPageMode>();
            string profile = Request.Parameter("profile");

            string? repository = OperationStockList(profile);
            PageItem<WhPackPallets> pageItem = service.GetPackPalletPage(model, repository);
            Response.SetData(pageItem);
            return null;
        }

        /// <summary>获取仓库内全部在库托盘数据</summary>
        public string GetPackPalletAll() {
            string profile = Request.Parameter("profile");
            // 权限标示
            string? repository = OperationStockList(profile);

            // The same body model used for paging is passed here, so its filter fields narrow the
            // full list while no paging is applied.
            GetPackPalletPageMode model = Request.Data.Object<GetPackPalletPageMode>();

            // 查出全部托盘，筛选倍不同分类
            List<WhPackPallets> all = service.GetPackPalletAll(model, repository);
            // These queries are lazy and run only when ToList is called inside the object below,
            // once for each list.
            var customer = all.GroupBy(s => new { s.customer, s.customerdesc }).Select(s => new u<string, string>(s.Key.customerdesc, s.Key.customer)).Where(s => !s.title.IsEmpty());
            // 获取功率档名称
            var power_grade = all.GroupBy(s => s.power_grade).Select(s => new u<int, int>(s.Key, s.Key)).Where(s => !s.title.IsNull());
            // 获取外观等级
            var current_grade = all.GroupBy(s => s.current_grade).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty());
            // 获取EL等级
            var final_grade = all.GroupBy(s => s.final_grade).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty());
            // 获取片数
            var cell_qty = all.GroupBy(s => s.cell_qty).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty());
            // 获取电池类型
            var cell_crys_type_id = all.GroupBy(s => new { s.cell_crys_type_id, s.crys_type_desc }).Select(s => new u<string, string>(s.Key.crys_type_desc, s.Key.cell_crys_type_id)).Where(s => !s.title.IsEmpty());
            // 获取型号描述
            var mod_spec_value = all.GroupBy(s => s.mod_spec_value).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty());
            // 获取组件颜色
            var mod_color = all.GroupBy(s => s.mod_color).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty());
            // 获取电池片颜色
            var cell_color = all.GroupBy(s => s.cell_color).Select(s => new u<string, string>(s.Key, s.Key)).Where(s => !s.title.IsEmpty());

            // totalpage is never updated here, so the client always gets 0, and pagesize is fixed
            // at 10 even though list holds every pallet.
            int totalpage = 0;
            var cur = new {
                mastermodel = customer?.ToList(),
                productModelList = power_grade?.ToList(),
                currentGradelist = current_grade?.ToList(),
                finalGradelist = final_grade?.ToList(),
                cellQtylist = cell_qty?.ToList(),
                crysTypeList = cell_crys_type_id?.ToList(),
                modSpeclist = mod_spec_value?.ToList(),
                modColorList = mod_color?.ToList(),
                cellColorList = cell_color?.ToList(),
                pagesize = 10,
                totalpage = totalpage,
                list = all,
            };
            Response.SetData(cur);

            return null;
        }

        /// <summary>移库</summary>
        [Caption("移库")]
        public string ChangewareHouse() {
            // The move request is read from the JSON body; the operator's name and key are added
            // from Owner and not from the request.
            InwareHouseRequest modle = Request.Data.Object<InwareHouseRequest>();

            // An empty or null result means the move went through, and any other text is an error
            // message returned at once.
            string result = service.ChangeWarehousing(modle, Owner.Name, Owner.Key);
            if (!string.IsNullOrEmpty(result))

                return result;

            // Only reached when result is null or empty, so the data sent back holds no content.
            Response.SetData(result);
            return null;
        }

        /// <summary>删除移库</summary>
        [Caption("删除移库")]
        public string DeleteChangeWareHouse() {
            // key names the move to delete inside the given profile; the check and the audit entry
            // use the current user's name and key.
            string profile = Request.Parameter("profile");

            string key = Request.Parameter("key");
            // 操作人
            string? userName = Owner.Name;

            string result = service.DeleteChangeWareHouse(profile, key, userName, Owner.Key);
            if (!string.IsNullOrWhiteSpace(result))
                return result;

            return null;
        }

        /// <summary>获取本场区移出的移库记录</summary>
        [Caption("获取本场区移出的移库记录")]
        public string getWHMovePalletRecord() {
            // Each lookup accepts several parameter names as aliases, so older and newer clients
            // can send pallet, stock and location under different names.
            string palletNbr = Request.Parameter("pallet", "palletNbr");
            string stock = Request.Parameter("stockKey", "stock", "warehouseKey");
            string location = Request.Parameter("locationKey", "location");

            var result = service.getWHMovePalletRecord(palletNbr, stock, location);
            Response.SetData(result);

            return null;
        }

        /// <summary>跨区域移库</summary>
        [Caption("跨区域移库")]
        public string CrossRegionMovePallet() {
            string profile = Request.Parameter("profile");
            // 目标仓库
            string refactorykey = Request.Parameter("refactorykey");
            // 移库列表
            string batchKey = Request.Parameter("batch_key");
            // The "list" property is turned from JSON array text into values by stripping brackets
            // and quotes and splitting on commas; for ["P01","P02"] this gives P01 and P02, and a
            // pallet number containing a comma would be split in two.
            string[] nbrList = Request.Data.GetProperty("list").Text.Replace("[", "").Replace("]", "").Replace("\"", "").Split(",");
            string reMark = Request.Parameter("reMark");

            // 时间戳
            string time = DateTime.Now.Stamp().ToString();

            // Records the cross-region move for every pallet number under the batch key and target
            // factory, together with the operator and the remark.
            string result = service.InsertCRMovePalletLog(profile, batchKey, refactorykey, nbrList, Owner.Key, Owner.Name, time, reMark);
            if (!result.IsEmpty())
                return result;

            return null;
        }

        /// <summary>获取其他厂区移入的移库记录</summary>
        [Caption("获取其他厂区移入的移库记录")]
        public string getCRMovePalletLog() {
            string profile = Request.Parameter("profile");
            // The status value is passed unchanged, so the service decides which statuses count
            // and what an empty one returns.
            string status = Request.Parameter("status");

            var result = service.getCRMovePalletLog(profile, status);
            Response.SetData(result);

            return null;
        }

        /// <summary>获取本场区移出的移库记录</summary>
        [Caption("获取本场区移出的移库记录")]
        public string getLocalCRMovePalletLog() {
            string profile = Request.Parameter("profile");

            var result = service.getLocalCRMovePalletLog(profile);
            Response.SetData(result);

            return null;
        }

        /// <summary>移库记录</summary>
        [Caption("移库记录")]
        public string getmoveorderdata() {
            string type = Request.Parameter("type");
            string status = Request.Parameter("status");

            // The type and status strings go straight to the service with no checks or defaults.
            var result = service.GethandledMoveorderData(type, status);

            Response.SetData(result);

            return null;
        }

        /// <summary>跨区域移库接收</summary>
        [Caption("跨区域移库接收")]
        public string ReciveCRMovePalletLogStatus() {
            // The raw post body is logged before any check, so rejected receive requests are
            // recorded too.
            Logger.Write("ReciveCRMovePalletLogStatus", "Api", Request.PostText);
            string profile = Request.Parameter("profile");
            // list holds pallet keys and orderlist holds move-order keys, both parsed with the
            // same strip-and-split method as in CrossRegionMovePallet.
            string[] keyList = Request.Data.GetProperty("list").Text.Replace("[", "").Replace("]", "").Replace("\"", "").Split(",");
            string stockKey = Request.Parameter("stockkey");
            string[] orderkeyList = Request.Data.GetProperty("orderlist").Text.Replace("[", "").Replace("]", "").Replace("\"", "").Split(",");
            string locationKey = Request.Parameter("stolockey");
            string arrivalKey = Request.Parameter("arrival_key");
            // 接收时间
            string receiveTime = Request.Parameter("stockintime");
            // The receive time is required and is checked before the pallet list, so a request
            // missing both gets only the time message.
            if (receiveTime.IsEmpty())
                return "接收时间不能为空";
            if (keyList.Length == 0)
                return "请选择托盘";

            // Owner.id is passed as well as Owner.Key and Owner.Name; this receive call is the
            // only one in this file that also needs the user id.
            string result = service.ReciveCRMovePalletLogStatus2(profile, keyList, stockKey, locationKey, orderkeyList, arrivalKey, Owner.Key, Owner.Name, Owner.id, receiveTime);
            if (!result.IsEmpty())
                return result;

            return null;
        }

        // 跨区域移库状态变成已拒收
        [Caption("跨区域移库拒收")]
        public string ReturnCRMovePalletLogStatus() {
            string profile = Request.Parameter("profile");
            // Rejecting takes the same pallet and order key lists as receiving, but no stock,
            // location or receive time is needed.
            string[] keyList = Request.Data.GetProperty("list").Text.Replace("[", "").Replace("]", "").Replace("\"", "").Split(",");
            string[] orderkeyList = Request.Data.GetProperty("orderlist").Text.Replace("[", "").Replace("]", "").Replace("\"", "").Split(",");
            string arrivalKey = Request.Parameter("arrival_key");

            string result = service.ReturnCRMovePalletLogStatus(profile, keyList, orderkeyList, arrivalKey, Owner.Key, Owner.Name);
            if (!result.IsEmpty())
                return result;

            return null;
        }

        // 将已拒收的状态修改为待处理
        [Caption("跨区域移入退回待处理")]
        public string RevertCRMovePalletLogStatus() {
            string profile = Request.Parameter("profile");
            string orderkey = Request.Parameter("orderkey");
            // Without an order key nothing is sent to the service and the prompt text is returned
            // as the message.
            if (orderkey.IsEmpty()) return "请选择移库单";

            string result = service.RevertCRMovePalletStatus(profile, orderkey, Owner.Key, Owner.Name);
            if (!result.IsEmpty())
                return result;

            return null;
        }

        // 删除跨区域移入的移库单
        [Caption("跨区域移入删除单据")]
        public string DeleteCRMovePalletLogStatus() {
            string profile = Request.Parameter("profile");
            string orderkey = Request.Parameter("orderkey");
            // Same check as the revert action: the delete is refused before reaching the service
            // when no order key is given.
            if (orderkey.IsEmpty()) return "请选择移库单";

            string result = service.DeleteCRMovePalletStatus(profile, orderkey, Owner.Key, Owner.Name);
            if (!result.IsEmpty())
                return result;

            return null;
        }


        /// <summary>
        /// Returns no string; the whole answer is the workbook bytes set on Response.Model at the
        /// end.
        /// </summary>
        public void outfinishdownload() {
            // The using block disposes the stream after its bytes have been copied into the
            // response model.
            using (var stream = new NPoiMemoryStream()) {
                var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
                var sheet = workbook.CreateSheet();
                var headrow = sheet.CreateRow(0);

                // Each header text comes from Lang.First with a numeric dictionary key and a
                // Chinese default; columns 0 to 17 give 18 columns that row 1 fills in the same
                // order.
                headrow.CreateCell(0).SetCellValue(Lang.First(320380, "组件条码"));//字典
                headrow.CreateCell(1).SetCellValue(Lang.First(320330, "防伪码"));//字典
                headrow.CreateCell(2).SetCellValue(Lang.First(320049, "托盘号"));//字典
                headrow.CreateCell(3).SetCellValue(Lang.First(320673, "产品编号"));//字典
                headrow.CreateCell(4).SetCellValue(Lang.First(320331, "外观等级"));//字典
                headrow.CreateCell(5).SetCellValue(Lang.First(320332, "EL等级"));//字典
                headrow.CreateCell(6).SetCellValue(Lang.First(320012, "最终等级"));//字典
                headrow.CreateCell(7).SetCellValue(Lang.First(320054, "功率档"));//字典
                headrow.CreateCell(8).SetCellValue(Lang.First(320055, "电流档"));//字典
                headrow.CreateCell(9).SetCellValue(Lang.First(320333, "PMAX"));//字典
                headrow.CreateCell(10).SetCellValue(Lang.First(320334, "VOC"));//字典
                headrow.CreateCell(11).SetCellValue(Lang.First(320335, "ISC"));//字典
                headrow.CreateCell(12).SetCellValue(Lang.First(320336, "VPM"));//字典
                headrow.CreateCell(13).SetCellValue(Lang.First(320337, "IPM"));//字典
                headrow.CreateCell(14).SetCellValue(Lang.First(320338, "FF"));//字典
                headrow.CreateCell(15).SetCellValue(Lang.First(320339, "EFF"));//字典
                headrow.CreateCell(16).SetCellValue(Lang.First(320110, "组件颜色"));//字典
                headrow.CreateCell(17).SetCellValue(Lang.First(320050, "工单号"));//字典

                // Row 1 holds one example row showing the value format for each column, such as
                // decimals for the electrical readings and a letter for the grades.
                var one = sheet.CreateRow(1);
                one.CreateCell(0).SetCellValue("12345678");
                one.CreateCell(1).SetCellValue("12345678222222");
                one.CreateCell(2).SetCellValue("P011111111111");
                one.CreateCell(3).SetCellValue("Code11111");
                one.CreateCell(4).SetCellValue("A");
                one.CreateCell(5).SetCellValue("A");
                one.CreateCell(6).SetCellValue("A");
                one.CreateCell(7).SetCellValue("545");
                one.CreateCell(8).SetCellValue("Ⅱ");
                one.CreateCell(9).SetCellValue("548.4462");
                one.CreateCell(10).SetCellValue("49.791719");
                one.CreateCell(11).SetCellValue("13.648992");
                one.CreateCell(12).SetCellValue("41.910667");
                one.CreateCell(13).SetCellValue("13.086078");
                one.CreateCell(14).SetCellValue("0.807005");
                one.CreateCell(15).SetCellValue("0.211658");
                one.CreateCell(16).SetCellValue("蓝色"); 
                one.CreateCell(17).SetCellValue("250822001"); 

                // AllowClose is turned off before Write so the workbook can write into the stream
                // without the stream being closed before ToArray reads its bytes.
                stream.AllowClose = false;
                workbook.Write(stream);
                // The xlsx content type lets the client save the download as an Excel workbook.
                Response.Model = new ApiBytesModel(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
        }


        /// <summary>获取工单出库信息</summary>
        public string getoutwarehousedata(string profile, int page, int size, string workorder, string saleorder, string fectory) {
            // The page and size values are applied to the full result in memory by Page after the
            // service returns all data.
            var data = service.getassemblystatusData(profile, workorder, saleorder, fectory);
            Response.SetData(data.Page(page, size));
            return null;
        }


        //通过移库单号查询该移库单下的移库批次信息
        public string getmoveorderdatabyorder() {
            // Reads orderkey through Parameters.GetValue, not Request.Parameter, and passes it on
            // without an empty check.
            string key = Request.Parameters.GetValue("orderkey");
            List<CrossRegionMovePalletLog> result = service.getmovelistbyorder(key);
            Response.SetData(result);
            return null;
        }

        /// <summary>通过移库单号查托盘</summary>
        [Caption("列出移库单号关联的托盘")]
        public string ListPalletByMoveOrder() {
            // Accepts either key or orderKey as the move order number.
            string key = Request.Parameter("key", "orderKey");
            var result = service.ListPalletByMoveOrder(key);
            Response.SetData(result);
            return null;
        }


        /// <summary>获取装配信息</summary>
        [Caption("起初托盘数据导入查询")]
        public string GetInitWarehouseData(string profile, string workorder, string saleorder) {
            var data = service.GetInitWarehouseData(profile, workorder, saleorder);

            // Returns the Message of the object that SetData returns, not null as the other
            // actions do.
            return Response.SetData(data).Message;
        }


        /// <summary>获取所有受益人的人员信息</summary>
        [Caption("示范厂受益人受益部门信息查询接口")]
        public string VelvetorBenefitInfo() {
            // The user and department lists are fixed in code: 15 users and 16 departments, with
            // department codes 10 to 19 and 21 to 26, and no service or database call.
            var users = new object[] {
                new { UserNo = "E0001", Name = "赵甲" },
                new { UserNo = "E0002", Name = "钱乙" },
                new { UserNo = "E0003", Name = "孙丙" },
                new { UserNo = "E0004", Name = "周丁" },
                new { UserNo = "E0005", Name = "郑戊" },
                new { UserNo = "E0006", Name = "冯己" },
                new { UserNo = "E0007", Name = "褚庚" },
                new { UserNo = "E0008", Name = "卫辛" },
                new { UserNo = "E0009", Name = "蒋壬" },
                new { UserNo = "E0010", Name = "韩癸" },
                new { UserNo = "E0011", Name = "杨子" },
                new { UserNo = "WD001", Name = "仓库主管" },
                new { UserNo = "WD002", Name = "仓库文员" },
                new { UserNo = "WD003", Name = "成品组长" },
                new { UserNo = "E0012", Name = "朱丑" }
            };
            var depts = new List<Option> {
                new Option{Code="10",Name="总经办"},
                new Option{Code="11",Name="销售部"},
                new Option{Code="12",Name="物流部"},
                new Option{Code="13",Name="财务部"},
                new Option{Code="14",Name="制造部"},
                new Option{Code="15",Name="工艺部"},
                new Option{Code="16",Name="计划部"},
                new Option{Code="17",Name="采购部"},
                new Option{Code="18",Name="生产部"},
                new Option{Code="19",Name="质量部"},
                new Option{Code="21",Name="仓库"},
                new Option{Code="22",Name="设备部"},
                new Option{Code="23",Name="行政部"},
                new Option{Code="24",Name="研发部"},
                new Option{Code="25",Name="宿舍部"},
                new Option{Code="26",Name="食堂部"},
            };
            // The client receives both lists in one object under the fields users and depts.
            var res = new { users, depts };
            Response.SetData(res);
            return null;
        }

    }
}
