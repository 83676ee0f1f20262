/*
 * Three POST endpoints that each pass request filters to the scp query object and turn the
 * returned rows into a numbered list. Each row becomes an anonymous object whose property names
 * are the ones clients see, and the list is returned as dataLst through Success. Any exception
 * thrown while reading the model, querying or projecting is caught and returned through Failure
 * instead.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Warehouse.DAL.WOFinsihStatus;
using One.MesReport;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {

        /// <summary>
        /// 条码补打查询
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("getSerialReprint")]
        public IHttpActionResult GetSerialReprint(DemotionNewModel model)
        {
            try
            {
                // Splits the pasted text on CRLF or LF, trims each entry, removes duplicates and
                // blanks, then joins them with quote-comma-quote. For example "A1\r\n A1 \nB2"
                // becomes A1','B2, because duplicates are compared after trimming. Null or empty
                // input gives an empty string. A null model throws here and is reported through
                // Failure.
                string serialNbrList = string.IsNullOrEmpty(model.SerialNbrList) ? "" : String.Join("','", model.SerialNbrList.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim()).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList());

                var dt = scp.GetSerialReprint(model.AreaCode, model.LineId, model.WorkOrder, serialNbrList, model.BeginTime, model.EndTime,model.Grade);

                List<object> re = new List<object>();
                // The lambda captures this counter, so pkid is the row's 1-based position in the
                // result rather than a stored key.
                var i = 0;
                dt.ForEach(item =>
                {
                    i++;
                    // Only these mapped fields reach the client, so renaming a property here
                    // changes the response contract.
                    re.Add(new
                    {
                        pkid = i,
                        WO = item.workorder,
                        Serial_nbr = item.serial_nbr,
                        CratedDate = item.create_date,
                        Size = item.nickname,
                        Printer = item.PrintTemplate,
                        Flag = item.pc_id,
                        reason = item.Reason //产品条码异常原因
                    });
                });

                return Success(new { dataLst = re });
            }
            catch (Exception ex)
            {
                // Errors are returned as a failure result instead of propagating out of the
                // action.
                return Failure(ex);
            }
        }


        /// <summary>
        /// 物料出入统计（主）
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("getMaterialInventoryMain")]
        public IHttpActionResult GetMaterialInventoryMain(DemotionModel model)
        {
            try
            {
                // Unlike the reprint query, these filters are passed through unchanged, with no
                // splitting or trimming.
                var dt = scp.GetMaterialInventoryMain(model.AreaCode, model.OrderNbr, model.WorkOrder, model.PartNbr);
                List<object> re = new List<object>();
                // Same 1-based numbering as the reprint endpoint, restarted on every request.
                var i = 0;
                dt.ForEach(item =>
                {
                    i++;
                    // Original, Actual and Consume carry originIssueqty, surplusqty and usedqty,
                    // in that order.
                    re.Add(new
                    {
                        Pkid = i,
                        Area = item.area,
                        Workorder = item.workorder,
                        PartType = item.parttype,
                        Partnbr = item.partnbr,
                        Original = item.originIssueqty,
                        Actual = item.surplusqty,
                        Consume = item.usedqty
                    });
                });

                return Success(new { dataLst = re });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }


        /// <summary>
        /// 物料出入统计（明细）
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("getMaterialInventoryDetail")]
        public IHttpActionResult GetMaterialInventoryDetail(DemotionModel model)
        {
            try
            {
                // Takes the same four filters as the summary endpoint, so both views can be
                // queried with one model.
                var dt = scp.GetMaterialInventoryDetail(model.AreaCode, model.OrderNbr, model.WorkOrder, model.PartNbr);
                List<object> re = new List<object>();
                var i = 0;
                dt.ForEach(item =>
                {
                    i++;
                    // Besides the work-order quantities, each row carries lot-level quantities:
                    // lotqty, lotqtyremaining and lotusedqty.
                    re.Add(new
                    {
                        Pkid = i,
                        Area = item.area,
                        Workorder = item.workorder,
                        Lot = item.lotnbr,
                        PartType = item.parttype,
                        Origin = item.origbatchnbr,
                        Original = item.originIssueqty,
                        Consume = item.usedqty,
                        Actual = item.surplusqty,
                        Partnbr = item.partnbr,
                        Initial = item.lotqty,
                        Qtyresidue = item.lotqtyremaining,
                        Usedqty = item.lotusedqty
                    });
                });

                return Success(new { dataLst = re });
            }
            catch (Exception ex)
            {
                // Any failure in the detail query or the mapping comes back here as a failure
                // result.
                return Failure(ex);
            }
        }
    }
}
