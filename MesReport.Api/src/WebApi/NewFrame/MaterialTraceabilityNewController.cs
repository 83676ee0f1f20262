/*
 * Two POST endpoints serve a material traceability report. QueryInfo reads the workstations of one
 * workshop and returns them as Text/Value pairs behind a placeholder entry. MaterialTracea turns
 * the multi-line child batch and serial inputs into quoted, comma-separated lists. It passes them
 * with the other filters to MaterialTraceabilityDal, then fills null fields of each returned row
 * with "-". Both wrap their work in try/catch and report any exception through Failure.
 */
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;
using Warehouse.WebApi.Report;

namespace Warehouse.WebApi.NewFrame
{
    public class MaterialTraceabilityNewController : BaseController
    {
        ConfigWksDal DT = new ConfigWksDal();

        [Route("api/NewConfigWks/NewConfigWks")]
        [HttpPost]
        public IHttpActionResult QueryInfo(MaterialTraceabilityModel model)
        {
            string wks = model.WorkShop;
            try
            {
                var info = DT.ConfigWksNew(wks);

                List<object> keyList = new List<object>();
                // The first entry has an empty Value, so it always appears first, ahead of the
                // real workstations.
                keyList.Add(new { Text = "选择机台", Value = "" });
                info.ForEach(x =>
                {
                    // Each workstation becomes one pair: its wks_desc is shown and its wks_id is
                    // the value.
                    keyList.Add(new { Text = x.wks_desc, Value = x.wks_id });
                });
                return Success(new ResultModel<List<object>>(keyList));
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }


        MaterialTraceabilityDal Material = new MaterialTraceabilityDal();
        /// <summary>
        /// 物料追溯查询
        /// </summary>
        [Route("api/MaterialTraceabilityNew/MaterialTraceabilityNew")]
        [HttpPost]
        public IHttpActionResult MaterialTracea(MaterialTraceabilityModel model)
        {
            //子批
            string ChildBatch = "";
            if (!string.IsNullOrEmpty(model.ChildBatches))
            {
                // Lines are split, trimmed, single quotes doubled, duplicates dropped, and
                // blank-after-trim lines removed. For example, "A\r\nB'\n\nA" gives ["A","B''"].
                List<string> ChildBatches = model.ChildBatches.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                ChildBatch = string.Join("','", ChildBatches);
                // Joining and wrapping gives 'A','B''' for the example above. When ChildBatches is
                // null or empty, ChildBatch stays "".
                ChildBatch = "'" + ChildBatch + "'";
            }
            //条码
            string seria = string.Empty;
            if (!string.IsNullOrEmpty(model.Serials))
            {
                // This applies the same normalisation as the child batches. An empty Serials input
                // leaves seria as "".
                List<string> Serial = model.Serials.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                seria = string.Join("','", Serial);
                seria = "'" + seria + "'";
            }
            //母批
            string MotherBatc = model.MotherBatches;
            //条码
            string SerialNu = model.SerialNum;
            //开始时间
            string TestTimeBeg = model.TestTimeBegin;
            //结束时间
            string TestTimeE = model.TestTimeEnd;
            //工位
            string Statio = model.Station;
            //车间
            string WorkShop = model.WorkShop;
            //销售订单
            string SaleOrde = model.SaleOrder;
            //工单
            string WorkOrde = model.WorkOrder;
            //产品编码
            string MaterialCod = model.MaterialCode;
            try
            {
                // Arguments are positional, so the order matters: ChildBatch comes first and seria
                // comes eighth, after WorkShop.
                var info = Material.MaterialTraceabilityNew(ChildBatch, MotherBatc, SerialNu, TestTimeBeg, TestTimeE, Statio, WorkShop, seria, SaleOrde, WorkOrde, MaterialCod);
                // Rows are changed in place, and the same list is returned below.
                for (int i = 0, n = info.Count; i < n; i++)
                {
                    var x2 = info[i];
                    if (x2.part_type == null)
                        x2.part_type = "-";
                    if (x2.supplier_lot == null)
                        x2.supplier_lot = "-";
                    if (x2.lot_nbr == null)
                        x2.lot_nbr = "-";
                    if (x2.part_size == null)
                        x2.part_size = "-";
                    if (x2.supplier == null)
                        x2.supplier = "-";
                    if (x2.orig_batch_nbr == null)
                        x2.orig_batch_nbr = "-";
                    if (x2.serial_nbr == null)
                        x2.serial_nbr = "-";
                    if (x2.wks_desc == null)
                        x2.wks_desc = "-";
                    if (x2.final_grade == null)
                        x2.final_grade = "-";

                    if (x2.pallet_nbr == null)
                        x2.pallet_nbr = "-";
                    if (x2.create_date == null)
                        x2.create_date = "-";

                    if (x2.workorder == null)
                        x2.workorder = "-";
                    // This runs after the null check, so workOrder always mirrors workorder,
                    // including the "-" default.
                    x2.workOrder = x2.workorder;
                }
                return Success(new Result<List<object>>(info));
            }
            catch (Exception ex)
            {
                // Any exception from the query or the row loop is reported through Failure instead
                // of Success.
                return Failure(ex);
            }
        }
    }
}
