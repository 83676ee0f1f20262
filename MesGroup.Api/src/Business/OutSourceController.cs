/*
 * Handles outsourced-factory data through three actions. One POST stores a single image file
 * against a component serial, a second returns an Excel template for IV data, and a third POST
 * saves an array of IV rows. Both upload actions run inside Online with false, reject non-POST
 * requests first and pass the Owner to the shared Service. Their parameters are read with
 * GetValue(..., true) and passed through SafeKey(255) before use.
 */
using Apewer;
using Apewer.Web;
using NPOI.SS.UserModel;
using One.Excel;
using One.MesGroup.Account;
using One.MesGroup.Business;
using System;
using System.IO;

namespace One.MesGroup.Web.Business
{
    [Caption("委外数据上传管理器")]
    [Api("OutSource")]
    public class OutSourceController : ControllerBase
    {
        /// <summary>
        /// MemoryStream whose Close does nothing while AllowClose is false. This lets the workbook
        /// write finish without closing the buffer, which is then copied out with ToArray.
        /// </summary>
        public class NPoiMemoryStream : MemoryStream
        {
            public NPoiMemoryStream()
            {
                AllowClose = true;
            }
            public bool AllowClose { get; set; }
            public override void Close()
            {
                if (AllowClose)
                    base.Close();
            }
        }

        private Service service = new Service();
        [Caption("保存委外代工厂EL、IV图片数据")]
        public string SaveOutSourceAttachment()
        {
            return Online(user =>
            {
                if (Request.Method != Apewer.Network.HttpMethod.Post)
                    return "请求方法无效。";
                var serial = Request.Parameters.GetValue("serial", true).SafeKey(255);
                if (serial.IsEmpty())
                    return "未指定组件序列号。";
                var ext = Request.Parameters.GetValue("ext", true).SafeKey(255);
                var type = Request.Parameters.GetValue("type", true).SafeKey(255);
                var profile = Request.Parameters.GetValue("profile", true).SafeKey(255);

                //1.查询当前编号的委外档位数据
                var date = service.GetOutSourceDateBySerial(serial);

                //2.获取当前POST请求发过来的数据
                var data = Request.PostData;
                // An empty POST body stops here with an error message. Otherwise the looked-up
                // date, serial, extension, raw bytes, owner, type and profile all go to the
                // service in one call.
                if (data.IsEmpty())
                    return "文件无效。";

                return this.service.SaveOutSourceSerialAttachment(date, serial, ext, data, this.Owner, type, profile);
            }, false);
        }

        [Caption("委外数据模板下载")]
        public void outfinishdownload()
        {
            using (var memory = new NPoiMemoryStream())
            {
                var book = Workbook.Create();
                var sheet_1 = book.CreateSheet("IV数据");
                sheet_1.AddReportHead("组件条码", "防伪码", "外观等级", "EL等级", "最终等级", "功率档", "电流档",
                    "PMAX", "VOC", "ISC", "VPM", "IPM", "FF", "EFF");
                // The sample row lines up with the fourteen headers column by column, for example
                // "545" under the power bin and "Ⅱ" under the current bin.
                sheet_1.AddCells("12345678", "12345678222222", "A", "A", "A", "545", "Ⅱ", "548.4462",
                    "49.791719", "13.648992", "41.910667", "13.086078", "0.807005", "0.211658");
                memory.AllowClose = false;
                book.Write(memory);
                // The method returns nothing; the file reaches the client through Response.Model
                // as xlsx bytes.
                Response.Model = new ApiBytesModel(memory.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
        }

        [Caption("上传IV数据")]
        public string UploadIvData()
        {
            return Online(user =>
            {
                if (Request.Method != Apewer.Network.HttpMethod.Post)
                    return "请求方法无效。";
                var profile = Request.Parameters.GetValue("profile", true).SafeKey(255);
                // The rows come from the "data" array property of the request body, while profile
                // comes from the parameters.
                var datas = Request.Data.GetProperty("data").Array<OutsourceELAndIVDate>();

                return this.service.SaveIvData(profile, datas, this.Owner);
            }, false);
        }
    }
}
