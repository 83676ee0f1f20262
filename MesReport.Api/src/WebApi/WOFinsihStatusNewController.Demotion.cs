/*
 * Serves the POST route getDemotion, which returns demotion records filtered by area, line, work
 * order, serial numbers, time range, grade and shift type. The pasted serial-number text is
 * normalised into one quoted-list fragment before the query. Each returned row is projected into
 * an output object that adds a running number and a shift label. Any exception becomes a Failure
 * response instead of propagating.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Data;
using Apewer.Excel;
using Apewer;
using Apewer.AspNetBridge;
using Warehouse.DAL.WOFinsihStatus;
using Newtonsoft.Json;
using Apewer.SqlDatabase;
using Apewer.Excel.Streaming;
using Apewer.Internals;
using System.Collections.Generic;
using One;
using One.MesReport;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        [HttpPost, Route("getDemotion")]
        public IHttpActionResult GetDemotion(DemotionNewModel model)
        {
            try
            {
                // Row counter, incremented before each use, so xh starts at 1.
                int key = 0;

                // Splits on newlines, trims, de-duplicates, drops blanks and doubles single
                // quotes; e.g. "A1\n A1 \r\nB'2" becomes A1','B''2 (no outer quotes). Null or
                // empty input yields "".
                string SerialNbrList = string.IsNullOrEmpty(model.SerialNbrList) ? "" : string.Join("','", model.SerialNbrList.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim(); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).Select(s => s.Replace("'", "''")).ToList());
                var data = scp.GetDemotion(model.AreaCode, model.LineId, model.WorkOrder, SerialNbrList, model.BeginTime, model.EndTime, model.Grade, model.ShiftType);
                var dataNew = new List<object>();
                data.ForEach(item =>
                {
                    key++;
                    dataNew.Add(new
                    {
                        xh = key,
                        bzbc = GetClassShift(item.hTime.ToString()),
                        sale_order = item.sale_order,
                        workorder = item.workorder,
                        exGrade = item.exGrade,
                        elGrade = item.elGrade,
                        oexGrade = item.oexGrade,
                        oelGrade = item.oelGrade,
                        finalGrade = item.finalGrade,
                        serial_nbr = item.serial_nbr,
                        defect_group_desc = item.defect_group_desc,
                        defect_type_desc = item.defect_type_desc,
                        defect_position = item.defect_position,
                        final_grade = item.final_grade,
                        remark = item.remark,
                        rlTime = item.rlTime,
                        rlName = item.rlName,
                        hTime = item.hTime,
                        hName = item.hName,
                        processName = item.processName,
                    });
                });
                // Rows are wrapped under a data property.
                return Success(new { data = dataNew });
            }
            catch (Exception ex)
            {

                // Any failure in parsing, querying or projection is reported here.
                return Failure(ex);
            }

        }
    }
}
