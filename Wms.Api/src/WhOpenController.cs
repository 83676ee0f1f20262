/*
 * Serves the WhOpen web actions. Most actions read request parameters or a JSON body, open a
 * WhApplyService or WhDeliveryService from the Poly provider for the caller's profile, call one
 * service method and put its result on Response. The Poly provider lives as long as the controller
 * and is released in Dispose, and a using block disposes each service when its action ends. Three
 * actions run inside a StringLocker section keyed by class and action name. The remaining actions
 * stream JPEG thumbnails or build two NPOI Excel templates, each with a header row and one sample
 * row, and return them as attachments.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using Apewer.Web;
using NPOI.XSSF.UserModel;
using One.MesGroup.Poly;
using One.MesGroup.Option;
using One.MesGroup.Business;
using One.Wms.Wh;
using One.Wms.WhDelivery;
using NPOI.SS.UserModel;
using One.Excel;
using NPOI;
using One.MesGroup;

namespace One.Wms.Web
{
    /// <summary>
    /// Each action that opens a warehouse service passes Profile, read from the profile request
    /// parameter, so the service works against whatever profile the caller names.
    /// </summary>
    [Api("WhOpen")]
    public class WhOpenController : ApiController, IDisposable
    {

        /// <summary>
        /// 数据库实例提供者
        /// </summary>
        MesGroup.Poly.Service Poly = new MesGroup.Poly.Service();

        /// <summary>
        /// 取 Profile 参数。
        /// </summary>
        string Profile { get { return Request.Parameter("profile"); } }

        /// <summary>
        /// 取当前语境。
        /// </summary>
        public OneLanguage Lang { get { return OneLanguage.GetInstance(Request); } }

        /// <summary>
        /// 释放资源。
        /// </summary>
        public void Dispose() => Apewer.RuntimeUtility.Dispose(Poly);

        /// <summary>
        /// Checks the posted application before any service is opened: the body, applyIn, its
        /// applyId, assembliesList and pack_palletList must all be present, or an exception is
        /// thrown and the service is never called.
        /// </summary>
        [Caption("MES申请入库")]
        public string ApplyForWarehousing()
        {
            // The body runs under a lock keyed by this class-and-action string, so overlapping
            // calls to this action run one after another; the value the lambda returns becomes the
            // action's return value.
            return StringLocker.InLock("WhOpenController." + nameof(ApplyForWarehousing), () => {
                var info = this.Request.PostJson.Object<MESApplyInfo>(true);
                if (info == null) { throw new Exception("请求体无效。"); }
                if (info.applyIn == null) { throw new ArgumentNullException("applyIn", "参数 applyIn 无效。"); }
                if (info.applyIn.applyId.IsEmpty()) { throw new ArgumentNullException("applyId", "申请单号无效。"); }
                if (info.assembliesList == null) { throw new ArgumentNullException("assembliesList", "组件列表无效。"); }
                if (info.pack_palletList == null) {throw new ArgumentNullException("pack_palletList", "托盘列表无效。"); }
                using (var whService = Poly.NewWhService<WhApplyService>(this.Profile, this.Lang)) {
                    // GetTypePage hands back a text result that decides the response: an empty
                    // string counts as success, and any other text is treated as an error message.
                    var result = whService.GetTypePage(info);
                    // For example, an empty result is written with Response.Set and returned
                    // empty; a non-empty result goes to Response.Error and is still returned as
                    // the action's value.
                    if (!result.IsEmpty())
                    {
                        Response.Error(result);
                    }
                    else
                    {
                        Response.Set(result, true);
                    }

                    return result;
                }            
            });
        }

        /// <summary>
        /// Looks up the code parameter through ReturnMesData and puts the item on Response;
        /// returning null leaves the response content to Response.Set.
        /// </summary>
        public string ListForMesStockReturn()
        {
            var code = this.Request.Parameter("code");
            using (var whService = Poly.NewWhService<WhApplyService>(this.Profile, OneLanguage.GetInstance(this.Request)))
            {
                var item = whService.ReturnMesData(code);
                Response.Set(item, true);
                return null;
            }
        }

        public string BringOut()
        {
            // The posted JSON is cast to a string and deserialized, and its PalletList, userid,
            // userName and type fields are passed straight into BringOut.
            var info = Json.DeserializeObject<PalletBringOutInfo>((string)this.Request.PostJson);
            using (var whService = Poly.NewWhService<WhApplyService>(this.Profile, OneLanguage.GetInstance(this.Request)))
            {
                var result = whService.BringOut(info.PalletList, info.userid, info.userName, info.type);
                Response.Set(result, true);
                return null;
            }
        }
        /// <summary>
        /// Passes the groupCode parameter to GetGroupListByGroup and sets the resulting list on the
        /// response.
        /// </summary>
        public string GetGroupListByGroup()
        {
            var code = Request.Parameter("groupCode");
            using (var whService = Poly.NewWhService<WhApplyService>(this.Profile, OneLanguage.GetInstance(this.Request)))
            {
                var result = whService.GetGroupListByGroup(code);
                Response.Set(result, true);
                return null;
            }
        }


        public string GetRmOptionList()
        {
            using (var whService = Poly.NewWhService<WhApplyService>(this.Profile, OneLanguage.GetInstance(this.Request)))
            {
                // Profile is used twice, to open the service and again as the argument to
                // GetRmOptionList, and the result goes out through SetData instead of Set.
                var result = whService.GetRmOptionList(this.Profile);
                Response.SetData(result, true);
                return null;
            }
        }


        public string GetGroupDepartmentList()
        {
            using (var whService = Poly.NewWhService<WhApplyService>(this.Profile, OneLanguage.GetInstance(this.Request)))
            {
                // Same pattern as GetRmOptionList, but the department list is written with Set.
                var result = whService.GetGroupDepartmentList(this.Profile);
                Response.Set(result, true);
                return null;
            }
        }


        [Caption("替换托盘内的组件")]
        public void ReplaceModuleInPallet()
        {
            // Locked by action name so that two replacements do not overlap; nothing is written to
            // the response, so a success shows only as the absence of an exception.
            StringLocker.InLock("WhOpenController." + nameof(ReplaceModuleInPallet), () => {
                string palletNbr = Request.Parameter("palletNbr");
                string serialNbr = Request.Parameter("serialNbr");
                // newModule is read as a JSON property of the request data, while the pallet and
                // serial numbers come from plain parameters.
                assembly_status newModule = Request.Data.GetProperty("newModule").Object<assembly_status>(true);
                using (var whService = Poly.NewWhService<WhApplyService>(this.Profile, OneLanguage.GetInstance(this.Request))) {
                    whService.ReplaceModuleInPallet(palletNbr, serialNbr, newModule);
                }
            });
        }

        [Caption("获取图片")]
        public void GetThumbnail()
        {
            var path = Request.Parameter("path");
            Logger.Write(path);
            // Loads thumbnail bytes for the requested path through OneFiles with the argument
            // 20000, and the path and the finished response are logged around the call.
            byte[] bytes = OneFiles.GetThumbnails(path, 20000);
            Response.Bytes(bytes, "image/jpeg");
            Logger.Write(Response);
        }



        [Caption("获取图片")]
        public void GetThumbnailStandard()
        {
            var path = Request.Parameter("path");
            Logger.Write(path);
            // Same flow as GetThumbnail, but through GetThumbnailsStandard.
            byte[] bytes = OneFiles.GetThumbnailsStandard(path, 20000);
            Response.Bytes(bytes, "image/jpeg");
            Logger.Write(Response);
        }


        public void outfinishdownload(string fileName)
        {
            // Builds an .xlsx template in memory: row 0 holds 18 header labels in columns 0 to 17,
            // taken from Lang with the given default text, and row 1 holds one fixed sample row.
            using (NPoiMemoryStream ms = new NPoiMemoryStream())
            {
                //新建工作簿 
                XSSFWorkbook xwork = new XSSFWorkbook();
                //获取工作簿中的 sheet 
                var sheet = xwork.CreateSheet();
                //创建表头
                IRow rowHeader = sheet.CreateRow(0);
                #region 添加表头
                // Header cell indexes line up with the sample row's cell indexes, so a new column
                // has to be added in both places with the same index.
                rowHeader.CreateCell(0).SetCellValue(Lang.First(320380, "组件条码"));
                rowHeader.CreateCell(1).SetCellValue(Lang.First(320330, "防伪码"));
                rowHeader.CreateCell(2).SetCellValue(Lang.First(320049, "托盘号"));
                rowHeader.CreateCell(3).SetCellValue(Lang.First(320673, "产品编号"));
                rowHeader.CreateCell(4).SetCellValue(Lang.First(320331, "外观等级"));
                rowHeader.CreateCell(5).SetCellValue(Lang.First(320332, "EL等级"));
                rowHeader.CreateCell(6).SetCellValue(Lang.First(320012, "最终等级"));
                rowHeader.CreateCell(7).SetCellValue(Lang.First(320054, "功率档"));
                rowHeader.CreateCell(8).SetCellValue(Lang.First(320055, "电流档"));
                rowHeader.CreateCell(9).SetCellValue(Lang.First(320333, "PMAX"));
                rowHeader.CreateCell(10).SetCellValue(Lang.First(320334, "VOC"));
                rowHeader.CreateCell(11).SetCellValue(Lang.First(320335, "ISC"));
                rowHeader.CreateCell(12).SetCellValue(Lang.First(320336, "VPM"));
                rowHeader.CreateCell(13).SetCellValue(Lang.First(320337, "IPM"));
                rowHeader.CreateCell(14).SetCellValue(Lang.First(320338, "FF"));
                rowHeader.CreateCell(15).SetCellValue(Lang.First(320339, "EFF"));
                rowHeader.CreateCell(16).SetCellValue(Lang.First(320110, "组件颜色"));
                rowHeader.CreateCell(17).SetCellValue(Lang.First(320050, "工单号"));
                #endregion
                //添加一行数据
                IRow row = sheet.CreateRow(1);
                // Every sample value goes in as a string, so cells that look numeric, such as the
                // power values, are stored as text cells.
                row.CreateCell(0).SetCellValue("12345678");
                row.CreateCell(1).SetCellValue("12345678222222");
                row.CreateCell(2).SetCellValue("P011111111111");
                row.CreateCell(3).SetCellValue("Code11111");
                row.CreateCell(4).SetCellValue(("A"));
                row.CreateCell(5).SetCellValue(("A"));
                row.CreateCell(6).SetCellValue(("A"));
                row.CreateCell(7).SetCellValue("545");
                row.CreateCell(8).SetCellValue("Ⅱ");
                row.CreateCell(9).SetCellValue("548.4462");
                row.CreateCell(10).SetCellValue("49.791719");
                row.CreateCell(11).SetCellValue("13.648992");
                row.CreateCell(12).SetCellValue("41.910667");
                row.CreateCell(13).SetCellValue("13.086078");
                row.CreateCell(14).SetCellValue("0.807005");
                row.CreateCell(15).SetCellValue("0.211658");
                row.CreateCell(16).SetCellValue("蓝色");
                row.CreateCell(17).SetCellValue("250822001");
                // AllowClose is set false before Write, so writing the workbook does not close the
                // stream, and ToArray can still read the written bytes.
                ms.AllowClose = false;
                xwork.Write(ms);
                ApiBytesModel model = new ApiBytesModel(ms.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                // With an empty fileName the attachment name is the Lang title plus .xlsx; a given
                // fileName is used exactly as passed, and no extension is added.
                if (fileName.IsEmpty())
                {
                    model.Attachment = Lang.First(320672, "委外组件信息上传") + ".xlsx";
                }
                else
                {
                    model.Attachment = fileName;
                }
                // The bytes model, carrying its attachment name, becomes the response content in
                // place of a data payload.
                Response.Model = model;
            }
        }

        /// <summary>
        /// Built the same way as outfinishdownload, with 17 columns (0 to 16): there is no
        /// work-order column, the product-code and final-grade headers use other Lang keys, and the
        /// sample colour is also taken from Lang.
        /// </summary>
        public void WhOtherStockInDownload(string fileName)
        {
            using (NPoiMemoryStream ms = new NPoiMemoryStream())
            {
                //新建工作簿 
                XSSFWorkbook xwork = new XSSFWorkbook();
                //获取工作簿中的 sheet 
                var sheet = xwork.CreateSheet();
                //创建表头
                IRow rowHeader = sheet.CreateRow(0);
                #region 添加表头
                rowHeader.CreateCell(0).SetCellValue(Lang.First(320380, "组件条码"));
                rowHeader.CreateCell(1).SetCellValue(Lang.First(320330, "防伪码"));
                rowHeader.CreateCell(2).SetCellValue(Lang.First(320049, "托盘号"));
                rowHeader.CreateCell(3).SetCellValue(Lang.First(320381, "产品编码"));
                rowHeader.CreateCell(4).SetCellValue(Lang.First(320331, "外观等级"));
                rowHeader.CreateCell(5).SetCellValue(Lang.First(320332, "EL等级"));
                rowHeader.CreateCell(6).SetCellValue(Lang.First(320218, "最终等级"));
                rowHeader.CreateCell(7).SetCellValue(Lang.First(320054, "功率档"));
                rowHeader.CreateCell(8).SetCellValue(Lang.First(320055, "电流档"));
                rowHeader.CreateCell(9).SetCellValue(Lang.First(320333, "PMAX"));
                rowHeader.CreateCell(10).SetCellValue(Lang.First(320334, "VOC"));
                rowHeader.CreateCell(11).SetCellValue(Lang.First(320335, "ISC"));
                rowHeader.CreateCell(12).SetCellValue(Lang.First(320336, "VPM"));
                rowHeader.CreateCell(13).SetCellValue(Lang.First(320337, "IPM"));
                rowHeader.CreateCell(14).SetCellValue(Lang.First(320338, "FF"));
                rowHeader.CreateCell(15).SetCellValue(Lang.First(320339, "EFF"));
                rowHeader.CreateCell(16).SetCellValue(Lang.First(320110, "组件颜色"));
                #endregion
                //添加一行数据
                IRow row = sheet.CreateRow(1);
                row.CreateCell(0).SetCellValue("12345678");
                row.CreateCell(1).SetCellValue("12345678222222");
                row.CreateCell(2).SetCellValue("P011111111111");
                row.CreateCell(3).SetCellValue("Code11111");
                row.CreateCell(4).SetCellValue(("A"));
                row.CreateCell(5).SetCellValue(("A"));
                row.CreateCell(6).SetCellValue(("A"));
                row.CreateCell(7).SetCellValue("545");
                row.CreateCell(8).SetCellValue("Ⅱ");
                row.CreateCell(9).SetCellValue("548.4462");
                row.CreateCell(10).SetCellValue("49.791719");
                row.CreateCell(11).SetCellValue("13.648992");
                row.CreateCell(12).SetCellValue("41.910667");
                row.CreateCell(13).SetCellValue("13.086078");
                row.CreateCell(14).SetCellValue("0.807005");
                row.CreateCell(15).SetCellValue("0.211658");
                row.CreateCell(16).SetCellValue(Lang.First(320383, "蓝色"));
                ms.AllowClose = false;
                xwork.Write(ms);
                ApiBytesModel model = new ApiBytesModel(ms.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                if (fileName.IsEmpty())
                {
                    // Default attachment name used when fileName is empty; otherwise the caller's
                    // name is used unchanged.
                    model.Attachment = Lang.First(320384, "成品其他入库模板") + ".xlsx";
                }
                else
                {
                    model.Attachment = fileName;
                }
                Response.Model = model;
            }
        }

        public string GetApplyStorageInList()
        {
            // Unlike most actions here, the service is opened without a language.
            using (var whService = Poly.NewWhService<WhApplyService>(this.Profile))
            {
                var type = Request.Parameter("type");
                // A missing page defaults to 1 and a missing pagesize to 999999, so a request
                // without paging gets page 1 of up to 999999 rows; a non-numeric value makes
                // Convert.ToInt32 throw.
                var page = Convert.ToInt32(Request.Parameter("page") ?? "1");
                var pagesize = Convert.ToInt32(Request.Parameter("pagesize") ?? "999999");
                // The applyno parameter is passed to GetTypePage as its keyword filter.
                var keyWord = Request.Parameter("applyno");
                var result = whService.GetTypePage(type, page, pagesize, keyWord);
                Response.SetData(result, true);
                return null;
            }
        }

        /// <summary>
        ///申请结果详情
        /// </summary>
        public string GetApplyDetailList()
        {
            // Opened without a language, like GetApplyStorageInList; the applykey parameter
            // selects the application whose pack list is returned through SetData.
            using (var whService = Poly.NewWhService<WhApplyService>(this.Profile))
            {
                var applyKey = Request.Parameter("applykey");
                var result = whService.getPackListbyApply(applyKey);
                Response.SetData(result, true);
                return null;
            }
        }

        [Caption("查询重复的拼柜记录")]
        public void QueryDuplicatedCombine()
        {
            // Both flags are read before the lock is taken; clear and clean are two names for the
            // same parameter.
            bool all = Request.Parameter("all").Boolean();
            bool delete = Request.Parameter("clear", "clean").Boolean();
            StringLocker.InLock("WhOpenController." + nameof(QueryDuplicatedCombine), () => {
                using(var whService = Poly.NewWhService<WhDeliveryService>(this.Profile, OneLanguage.GetInstance(this.Request)))
                {
                    // With all=true the query gets 0, and otherwise 1, so a request without
                    // all=true queries with 1.
                    int confirmed = all ? 0 : 1;
                    var list = whService.QueryDuplicatedCombine(confirmed);
                    // Each record found is deleted on its own and tagged OpenController, and the
                    // response still lists every record found, including the ones just deleted.
                    if(delete) foreach(var item in list) { whService.DeleteDuplicatedCombine(item, "OpenController"); }
                    Response.Data = Json.From(list).Camel();
                }
            });
        }
    }

}
