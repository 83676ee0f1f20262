/*
 * Serves two web endpoints for packing reports through one shared data-access object. The POST
 * action cleans up the pasted serial and pallet number lists, runs the pack output query with the
 * model's filters, and reshapes each row. Each reshaped row gets a 1-based sequence number and a
 * day or night shift label worked out from its pack time. The GET action passes workshop, line and
 * station to the same object to fetch EL grade options. Both actions return their data under an
 * "obj" property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.WOFinsihStatus;
using One;

using System.Data;

using Apewer.Web;
using Apewer.Raising;
using Newtonsoft.Json;
using One.MesReport;


namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        /// <summary>
        /// Created with the controller instance and used by both actions.
        /// </summary>
        private global::Warehouse.DAL.WOFinsihStatus.WOFinsihStatus scp = new global::Warehouse.DAL.WOFinsihStatus.WOFinsihStatus();

        #region 查询包装产量
        [Apewer.AspNetBridge.RouteAttribute("getPackOutput")]
        [Apewer.AspNetBridge.HttpPostAttribute]
        public Apewer.AspNetBridge.IHttpActionResult GetPackOutput(DemotionNewModel model)
        {
            //包含输入框， 用来记录input文本框的集合
            //添加主键去重 distinct
            //去除空值 where
            //按换行符分割
            //去除前后空格，换行符
            string SerialNbrList = string.IsNullOrEmpty(model.SerialNbrList) ? "" : string.Join("','", model.SerialNbrList.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList());
            // Splitting drops empty lines before trimming, so the Where removes lines that held
            // only spaces. For example, "A\r\n A\n \n" gives "A", "A" and "", then after Distinct
            // and Where just "A". Input "A\nB" gives A','B, and null or empty input gives "".
            string PalletNbrList = string.IsNullOrEmpty(model.PalletNbrList) ? "" : string.Join("','", model.PalletNbrList.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList());
            // No try/catch here, so exceptions from the query leave this action instead of
            // becoming a Failure result.
            var dt = scp.GetPackOutput(model.AreaCode, model.LineId, model.WorkOrder, SerialNbrList, model.BeginTime, model.EndTime, model.Grade, PalletNbrList,model.CheckNo);

            List<Object> list = new List<object>();
            // Counter captured by the lambda, so sequence numbers follow the order of the query
            // result.
            int i = 0;
            dt.ForEach((item) =>
            {
                i = i + 1;//设置生产序号

                //设置每一行数据
                list.Add(new
                {
                    iscenter = i,
                    ClassShift = GetClassShift(item.pack_date.ToString()),//班次
                    workorder = item.workorder,
                    serial_nbr = item.serial_nbr,
                    pallet_nbr = item.pallet_nbr,
                    power_grade = item.power_grade,
                    current_grade = item.current_grade,
                    final_grade = item.final_grade,
                    Module_Color = item.Module_Color,
                    PalletCreateTime = item.PalletCreateTime,
                    PalletFinishTime = item.PalletFinishTime,
                    LabelPrintBatch = item.pack_date,//2022/6/17 批号=【包装下线日期】--领导意见
                    wks_desc = item.wks_desc,
                    pmax = item.pmax,
                    voc = item.voc,
                    isc = item.isc,
                    vpm = item.vpm,
                    ipm = item.ipm,
                    ff = item.ff,
                    cell_eff = item.cell_eff,
                    Tmod = item.Tmod
                });
            });
            return Success(new { obj = list }, false, false);
        }
        #endregion
        #region 获取班次
        //获取班次
        private string GetClassShift(string date)
        {
            // The day shift runs from 08:30 inclusive to 20:30 exclusive. So 08:30 and 20:29 are
            // day shift, while 20:30 and 07:00 are night shift.
            string startTime = "08:30";
            string EndTime = "20:30";

            TimeSpan s = DateTime.Parse(startTime).TimeOfDay;
            TimeSpan e = DateTime.Parse(EndTime).TimeOfDay;
            // Throws FormatException if the text cannot be parsed as a date.
            DateTime dt = Convert.ToDateTime(
                date);
            TimeSpan d = dt.TimeOfDay;
            if (d >= s && d < e)
            {
                return "白班";
            }

            return "晚班";

        }
        #endregion
        /// <summary>
        /// 获取版型外观等级可选项
        /// </summary>
        /// <param name="workshop"></param>
        /// <param name="lineid"></param>
        /// <param name="station"></param>
        /// <returns></returns>
        [Apewer.AspNetBridge.RouteAttribute("getELGradeOption")]
        [Apewer.AspNetBridge.HttpGetAttribute]
        public Apewer.AspNetBridge.IHttpActionResult GetELGradeOption(string workshop,string lineid,string station)
        {
            try
            {
                var dt = scp.GetELGradeOption(workshop, lineid, station);

                return Success(new {
                    obj=dt
                }, false, false);
            }
            catch (Exception ex)
            {
                // Any exception from the query becomes a failure response rather than propagating.
                return Failure(ex);
            }
        }
    }
}
