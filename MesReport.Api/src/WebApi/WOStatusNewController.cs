/*
 * Exposes two POST endpoints under api/WOStatusNew that look up work order status and packing
 * detail through one shared WOStatus instance. Each turns the multi-line serial number input into
 * a quoted list and passes it, with the work order and time range, to the query. Status rows get
 * "-" for null fields, packing rows are returned unchanged, and any exception becomes a Failure
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.WOStatus;
using Warehouse.WebApi.Model;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/WOStatusNew")]
    public class WOStatusNewController : BaseController
    {
        private WOStatus wos = new WOStatus();

        /// <summary>
        /// 查询工单状态
        /// </summary>
        [Route("WOStatusInfoNew")]
        [HttpPost]
        public IHttpActionResult QueryStatusNew(WOStatusModel model)
        {
            try
            {
                // Stays empty when SerialNum is null or empty.
                string strSerailNum = string.Empty;
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var ss = model.SerialNum.Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Trimming happens before Distinct, so "A" and " A" count as one serial; lines
                    // holding only spaces are dropped afterwards.
                    var distinct = ss.Select(x => x.Trim()).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    // Doubling each single quote keeps a serial such as O'1 as a single quoted
                    // item, O''1.
                    strSerailNum = string.Join("','", distinct.Select(s => s.Replace("'", "''")));
                    // For "A\nB\r\nA" the lines are A, B, A, which become A','B and then 'A','B';
                    // input of only blank lines gives ''.
                    strSerailNum = "'" + strSerailNum + "'";
                }
                var dataInfo = wos.WOStatusInfo(model.WorkOrder, model.WorkOrderEnd, model.Sales, strSerailNum, model.BeginTime, model.EndTime);
                var list = new List<dynamic>();
                dataInfo.ForEach(x =>
                {
                    // Each status row is copied with null fields replaced by "-", so every field
                    // appears in the response.
                    list.Add(new
                    {
                        workorder = x.workorder ?? "-",
                        sale_order = x.sale_order ?? "-",
                        serial_nbr = x.serial_nbr ?? "-",
                        wks_visit_date = x.wks_visit_date ?? "-",
                        process_code = x.process_code ?? "-",
                        exterior_grade = x.exterior_grade ?? "-",
                        el_grade = x.el_grade ?? "-",
                        final_grade = x.final_grade ?? "-",
                        pmax = x.pmax ?? "-",
                        descriptions = x.descriptions ?? "-"
                    });
                });
                return Success(new
                {
                    dataInfo = list
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 查询作业单装箱信息
        /// </summary>
        [Route("getPackingDetail")]
        [HttpPost]
        public IHttpActionResult GetPackingDetail(PackingDetailModel model)
        {
            try
            {
                string strSerailNum = string.Empty;
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var ss = model.SerialNum.Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var distinct = ss.Select(x => x.Trim()).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    strSerailNum = string.Join("','", distinct.Select(s => s.Replace("'", "''")));
                    strSerailNum = "'" + strSerailNum + "'";
                }

                // Uses the same serial list format as QueryStatusNew, without the sales or work
                // order end filters.
                var dataInfo = wos.PackingDetailInfo(model.WorkOrder, strSerailNum, model.BeginTime, model.EndTime);
                return Success(new
                {
                    dataInfo = dataInfo
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
    }
}
