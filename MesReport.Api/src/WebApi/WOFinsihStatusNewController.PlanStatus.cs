/*
 * Two endpoints of a partial controller that read report data from a remote HTTP service and the
 * inherited db and dbHelper data access. GetPlanStatusForNew pulls plan status and finished-output
 * detail, derives counts from them, counts FAIL kanban records for a fixed work order, and writes
 * these into the first plan-status row before returning it as JSON. SaveToOutputAccept pulls
 * ship-output detail for a fixed work order and upserts one OUTPUT_ACCEPT row per item, plus a
 * JSON-converted copy of any OUTPUT_CHECK row with the same serial. Both return a fixed two-string
 * JSON array when anything throws.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Web;
using Newtonsoft.Json;
using One;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        [HttpGet("GetPlanStatusForNew")]
        public string GetPlanStatusForNew(string unitName=null,string line=null,string planDate=null)
        {
            // A failed request, failed deserialization, an empty result list or a SQL error all
            // end in the catch below.
            try
            {
                // The query values are interpolated without URL encoding, and null arguments
                // become empty values.
                var jsonData = new HttpClient().GetString($"http://203.0.113.10:9000/ReportShopFloorData/GetPlanStatus?unitName={unitName}&line={line}&planDate={planDate}");            
                var dto = JsonConvert.DeserializeObject<QueryResoonse<DefaultResponse>>(jsonData);
                // Filters given as empty strings go out as empty values, and the bool renders as
                // "True".
                var acceptCount = new HttpClient().GetString($"http://203.0.113.10:9000/ReportShopFloorData/getOutPutdefecteDetail?lableType={""}&checkResult={""}&unitName={unitName}&line={line}&startTime={planDate}" +
                        $"&endTime={planDate}&productLevel={""}&stationName={""}&defectType={""}&defectGroup={""}&isComplete={true}");
                var dto1 = JsonConvert.DeserializeObject<DomainResult<DefaultDetailResponse>>(acceptCount);
                // Records whose serial equals their parent barcode are taken as finished units.
                var done = dto1.result.Where(item => item.serialNbr == item.parentBarCode).ToList();
                var unionTolistButdonedefect = done.Distinct().ToList();
                // A finished unit counts as defective if it has either a defect type or a defect
                // group.
                var donedefecttList = unionTolistButdonedefect.Where(item => item.defectType != null||item.defectGroup!=null).ToList();



                // The remaining records contribute only their parent barcodes, which are then
                // de-duplicated.
                var notdo = dto1.result.Where(item => item.serialNbr != item.parentBarCode).Select(item=>item.parentBarCode).ToList();
                var unionTolistButnotdonedefect = notdo.Distinct().ToList();
                // Indexing result[0] throws on an empty list, which sends control to the catch.
                var NotComplete = dto.result[0].NotComplete + donedefecttList.Count;
                // Distinct serials minus distinct unfinished parents minus defective finished
                // units, e.g. 10 - 3 - 2 = 5.
                var AcceptCount = dto1.result.Select(item=>item.serialNbr).Distinct().ToList().Count-unionTolistButnotdonedefect.Count-donedefecttList.Count;
                // Counts FAIL kanban serials on lines whose code starts with 21 that have no
                // record in the repair-defect table for the same work order.
                var fail = db.sql($"select serial_nbr from [203.0.113.32\\mes,1718].QCMESDB.dbo.R_KANBAN_WIFI  where wo = 2000015146 and substring(wip_line_code,1,2) = '21' and [status] = 'FAIL' and serial_nbr not in (select distinct parent_bar_code from [203.0.113.32\\mes,1718].QCMESDB.dbo.R_REPAIR_TEST_DEFECT where wo = 2000015146)").firstResult.asList<KanbanData>();
                var FailCount = fail.Count;
                var Status = dto.result[0].wipLineCode;
                var result = dto.result.ToList();
                result[0].NotComplete = NotComplete;
                result[0].AcceptCount = AcceptCount;
                // The same derived count is copied into four fields of the returned row.
                result[0].StockinCount = AcceptCount;
                result[0].QualifiedOutput = AcceptCount;
                result[0].Inflow = AcceptCount;
                result[0].FailCount = FailCount;
                result[0].wipLineCode = Status;
                return JsonConvert.SerializeObject(result);
            }
            catch(Exception e)
            {
                // Fallback payload returned for any error.
                var list = new List<string> { "44444","44444" };
                return JsonConvert.SerializeObject(list);
            }
        }
        [HttpPost("SaveToOutputAccept")]
        public string SaveToOutputAccept()
        {
            try
            {
                // Both ends of the plan range are the same work order, so only that order's detail
                // is fetched.
                var jsonData = new HttpClient().GetString($"http://203.0.113.10:9000/ReportYieldData/getShipOutputDetailNew?planStart=2000018544&planEnd=2000018544");
                var dub = JsonConvert.DeserializeObject<QueryResoonse<BadDto>>(jsonData);
                var result = dub.result;
                // Each item is processed in turn and its inserts finish before the next one
                // starts, so the method returns only after all of them, and exceptions thrown
                // inside them are caught below.
                foreach (var item in result)
                {
                    var outputAccept = new OUTPUT_ACCEPT();
                    outputAccept.line = item.line_name;
                    outputAccept.serial_nbr = item.serial_nbr;
                    outputAccept.accept_time = item.accept_time;
                    outputAccept.delivery_date = item.delivery_date;
                    outputAccept.operatorOut = item.@operator;
                    outputAccept.unit_name = item.unit_name;
                    outputAccept.wo = "2000018544";
                    outputAccept.plan_start_date = item.plan_start_date;
                    // Blocks until the upsert completes, so rows are written strictly in item
                    // order.
                    dbHelper.insertOrUdateAsync<OUTPUT_ACCEPT>(outputAccept).GetAwaiter().GetResult();
                    var outputCheck = db.from<OUTPUT_CHECK>().where(ot => ot.serial_nbr == item.serial_nbr).firstResult<OUTPUT_CHECK>();
                    var outputKanban = db.from<R_KANBAN_WIFI>().where(ot => ot.serial_nbr == item.serial_nbr).firstResult<R_KANBAN_WIFI>();
                    if (outputCheck != null)
                    {
                        // Converting through JSON copies only properties whose names match
                        // OUTPUT_ACCEPT; the rest keep their defaults.
                        var c = JsonConvert.SerializeObject(outputCheck);
                        var b = JsonConvert.DeserializeObject<OUTPUT_ACCEPT>(c);
                        dbHelper.insertOrUdateAsync<OUTPUT_ACCEPT>(b).GetAwaiter().GetResult();
                    }
                    else if (outputKanban != null)
                    {
                        var c = JsonConvert.SerializeObject(outputKanban);
                        var b = JsonConvert.DeserializeObject<OUTPUT_ACCEPT>(c);
                        if (outputKanban != null)
                        {
                            // Doubling single quotes keeps the work order value inside the SQL
                            // string literal.
                            var woValue = item.wo == null ? null : item.wo.ToString().Replace("'", "''");
                            var worksMessage = db.sql($"select line_name,plan_start_date,unit_name,product_level from [203.0.113.32\\mes,1718].QCMESDB.dbo.r_wo_base where wo = '" + woValue + "'").firstResult.asDictionary();
                        }
                    }
                }
                // Success returns null rather than a payload.
                return null;
            }
            catch (Exception e)
            {
                var list = new List<string> { "44444", "44444" };
                return JsonConvert.SerializeObject(list);
            }
        }
    }
}
