/*
 * Serves the report front end's HTTP endpoints, mostly option lists and time-window statistics,
 * all read through one shared Order data object. Request values arrive as a dynamic JSON body, a
 * typed model or query-string parameters, and are passed unchanged to the matching Order query.
 * Most list endpoints turn each returned row into a label/value pair, placed after a fixed first
 * entry with an empty value. Other endpoints return the query result as it is, or wrapped in a
 * data property. Two endpoints pivot hourly rows into nine chart series.
 */
using Apewer.AspNetBridge;
using NPOI.HSSF.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Warehouse.DAL.Config.WorkOrder;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    /// <summary>
    /// Responses leave through two helpers inherited from BaseController: Json, used for raw or
    /// lightly wrapped results, and Success, used for the label/value lists. Clients read the
    /// payload under a data property wherever an endpoint wraps it as { data = ... }.
    /// </summary>
    public class OrdersController : BaseController
    {
        /// <summary>
        /// Each controller instance creates its own Order, and every endpoint below goes through
        /// this one field for its database reads.
        /// </summary>
        global::Warehouse.DAL.Order.Order order = new DAL.Order.Order();

        WorkOrderMSDal wodal = new WorkOrderMSDal();
        /// <summary>
        /// 获取工单下拉选项
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/ORDERs"), HttpPost]
        public IHttpActionResult qbdd(dynamic para)
        {
            // para is dynamic, so the conversion of para.workshop to string is bound at run time;
            // a value that cannot convert fails at this line rather than at compile time.
            string workshop = para.workshop;
            // The workshop is the only filter. The result goes back unwrapped, so the client reads
            // it directly, unlike QueryWorkshop, which nests it under data.
            var data = order.QueryStockInfoByPallet(workshop);
            return Json(data);
        }

        /// <summary>
        /// 获取工单下拉选项
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/ORDERsL6"), HttpPost]
        public IHttpActionResult Qbdd()
        {
            // Shares the route prefix with qbdd but reads no body and calls the parameterless L6
            // query, so the caller cannot narrow the result.
            var data = order.QueryStockInfoByPalletL6();
            return Json(data);
        }
        /// <summary>
        /// 查询车间
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryWorkshop"), HttpPost]
        public IHttpActionResult QueryWorkshop()
        {
            // Nests the raw rows under data. QueryWorkshopNew runs the same query but reshapes the
            // rows into label/value pairs.
            var data = new { data= order.QueryWorkshop() };
            return Json(data);
        }

        /// <summary>
        /// 查询设备树
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryEquipmentCode"), HttpPost]
        public IHttpActionResult QueryEquipmentCode()
        {
            var list = order.QueryEquipmentCode();
            // The list is typed as object so that anonymous entries with matching shapes can be
            // stored side by side.
            List<object> keyList = new List<object>();
            // This first entry with an empty value always comes first, so the list returned has at
            // least one item even when no equipment is found. For three equipment rows the client
            // gets four entries.
            keyList.Add(new { label = "选择设备号", value = "" });
            list.ForEach(e =>
            {
                // Label and value are both the equipment code, so the selected value is the same
                // text the user sees.
                keyList.Add(new
                {
                    label = e.EquipmentCode,
                    value = e.EquipmentCode
                });
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询车间s
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryWorkshopNew"), HttpPost]
        public IHttpActionResult QueryWorkshopNew()
        {
            // Same query as QueryWorkshop; only the shaping and the response helper differ.
            var result= order.QueryWorkshop();
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择车间", value = "" });
            result.ForEach(x =>
            {
                // A row is skipped only when both conditions hold: the program's profile name
                // equals one set value and the row's description equals one set workshop name.
                // Under any other profile that workshop is still listed, and under that profile
                // every other workshop is listed.
                if (!(One.OneProgram.ProfileName=="福克斯" && x.descriptions == "组件一车间"))
                {
                    // The user sees the description, but the selected value is area_code, so later
                    // requests from the client carry the area code, not the name.
                    keyList.Add(new
                    {
                        label = x.descriptions,
                        value = x.area_code
                    });
                }
               
            });
            return Success(new { data = keyList });
        }

        /// <summary>
        /// 查询工序(公共)
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/orders/getProcessOption")]
        public IHttpActionResult GetProcessOption()
        {
            // GET with no parameters; the option data is returned under data without reshaping.
            var data = order.GetProcessesOption();

            return Success(new { data = data });
        }

        /// <summary>
        /// 查询工位(公共)
        /// </summary>
        ///  /// <param name="areaCode">车间编码</param>
        ///  /// <param name="processCode">工序编码</param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/orders/getWorkStationByAreaAndProcess")]
        public IHttpActionResult GetWorkStationByAreaAndProcess(string areaCode,string processCode)
        {
            // Both codes are simple parameters read from the query string and passed in the order
            // area, then process, matching the query's signature.
            var data = order.GetWorkStationByAreaAndProcess(areaCode, processCode);

            return Success(new { data = data });
        }

        /// <summary>
        /// 班次
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/orders/getShiftTypeOption")]
        public IHttpActionResult GetShiftTypeOption(int flag)
        {
            // flag is forwarded unchanged. The Order query decides how it changes the returned
            // shift options.
            var data = order.GetShiftTypeOption(flag);

            return Success(new { data = data });
        }

        //急变检
        [HttpGet]
        [Route("api/orders/getFinalGradeOption")]
        public IHttpActionResult getFinalGradeOption()
        {
            // Returns the grade options as the query gives them, with no first entry added.
            var data = order.getFinalGradeOption();

            return Success(new { data = data });
        }
        //电性
        [HttpGet]
        [Route("api/orders/getPowerGradeOption")]
        public IHttpActionResult getPowerGradeOption()
        {
            // Same shape as getFinalGradeOption, but reads the power grade options.
            var data = order.getPowerGradeOption();

            return Success(new { data = data });
        }


        /// <summary>
        /// 查询车间
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryWorkshopbyidNew"), HttpPost]
        public IHttpActionResult QueryWorkshopidNew(QueryworkshopidModel model)
        {
            // No empty first entry is added here, and each item carries only a value key holding
            // the description. A client expecting label/value pairs gets no label.
            var result = order.QueryWorkshopid(model.workshop);
            List<object> keyList = new List<object>();
            result.ForEach(x =>
            {
                keyList.Add(new
                {
                    value = x.descriptions
                });
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询班次
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryWorkTime"), HttpPost]
        public IHttpActionResult QueryWorkTime()
        {
            // Reads the shift rows; QueryWorkTime2 reads the same rows but builds a different
            // value.
            var result = order.QueryWorkTime();
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择班次", value = "" });
            result.ForEach(x =>
            {
                // The value sent back on selection is shift_type, the code, while the label shows
                // the description.
                keyList.Add(new
                {
                    label = x.descriptions,
                    value = x.shift_type
                });
            });
            return Success(new { data = keyList });
        }

        /// <summary>
        /// 查询班次2
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryWorkTime2"), HttpPost]
        public IHttpActionResult QueryWorkTime2()
        {
            // Identical to QueryWorkTime except in the value field below.
            var result = order.QueryWorkTime();
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择班次", value = "" });
            result.ForEach(x =>
            {
                // Both label and value are the description, so a client using this list sends the
                // shift's display text instead of its shift_type code.
                keyList.Add(new
                {
                    label = x.descriptions,
                    value = x.descriptions
                });
            });
            return Success(new { data = keyList });
        }

        /// <summary>
        /// 查询班次4小时
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryWorkTimehs"), HttpPost]
        public IHttpActionResult QueryWorkTimehs()
        {
            // Uses a different query from the two shift endpoints above, and its first entry is
            // labelled "全部" instead of "选择班次".
            var result = order.QueryWorkTimehs();
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "全部", value = "" });
            result.ForEach(x =>
            {
                // class_type serves as both label and value.
                keyList.Add(new
                {
                    label = x.class_type,
                    value = x.class_type
                });
            });
            return Success(new { data = keyList });
        }

        /// <summary>
        /// 查询电池片供应商
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/Querydianchi"), HttpPost]
        public IHttpActionResult Querydianchi()
        {
            // Each supplier name becomes both label and value. Any duplicates returned by the
            // query would appear as duplicate entries, because no de-duplication happens here.
            var result = order.Querydianchi();
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "全部", value = "" });
            result.ForEach(x =>
            {
                keyList.Add(new
                {
                    label =x.cell_supplier,
                    value = x.cell_supplier
                });
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询晶体类型
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryCrysType"), HttpPost]
        public IHttpActionResult QueryCrysType()
        {
            // The user sees source_desc while source_value is what gets submitted.
            var result = order.QueryCrysType();
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择晶体", value = "" });
            result.ForEach(x =>
            {
                keyList.Add(new
                {
                    label = x.source_desc,
                    value = x.source_value
                });
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询晶体类型
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryDfSource"), HttpPost]
        public IHttpActionResult QueryDfSource(string type)
        {
            // type is a simple parameter, not part of a model, and is forwarded unchanged as the
            // only filter of the source query. The mapping is the same as in QueryCrysType.
            var result = order.QueryDfSource(type);
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择全部", value = "" });
            result.ForEach(x =>
            {
                keyList.Add(new
                {
                    label = x.source_desc,
                    value = x.source_value
                });
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询工单类型
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryWorkOrderType"), HttpPost]
        public IHttpActionResult QueryWorkOrderType()
        {
            // Description is shown, workorder_type is submitted; the empty first entry stands for
            // "all" in this list.
            var result = order.QueryWorkOrderType();
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择全部", value = "" });
            result.ForEach(x =>
            {
                keyList.Add(new
                {
                    label = x.descriptions,
                    value = x.workorder_type
                });
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询机台
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryMachine"), HttpPost]
        public IHttpActionResult QueryMachine(dynamic para)
        {
            // var keeps the value dynamic, so the QueryMachine call below is bound at run time
            // against the actual type of areacode rather than at compile time.
            var areacode = para.areacode;
            // Returns raw machine rows under data, while QueryMachineNew runs the same query and
            // reshapes the rows.
            return Json(new { data = order.QueryMachine(areacode) });
        }

        /// <summary>
        /// 查询机台
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryMachineByStatusNew"), HttpPost]
        public IHttpActionResult QueryMachineByStatusNew(QueryMachineByStatusModel model)
        {
            // The arguments go in the order station, then workshop. Swapping them would still
            // compile if both are strings, but it would filter on the wrong columns.
            var result = order.QueryMachineByStatus(model.Station, model.WorkShop);
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择机台", value = "" });
            result.ForEach(x =>
            {
                // wks_desc is shown and wks_id is submitted, the same mapping used by the two
                // machine endpoints below.
                keyList.Add(new
                {
                    label =x.wks_desc,
                    value =x.wks_id
                }) ;
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询机台
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryMachineNew"), HttpPost]
        public IHttpActionResult QueryMachineNew(QueryMachineModel model)
        {
            // Calls QueryMachine with the model's workshop, the same query that the dynamic
            // QueryMachine endpoint uses.
            var result = order.QueryMachine(model.WorkShop);
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择机台", value = "" });
            result.ForEach(x =>
            {
                keyList.Add(new
                {
                    label = x.wks_desc,
                    value = x.wks_id
                });
            });
            return Success(new { data = keyList });
        }
        /// <summary>
        /// 查询机台
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryMachineNewbyworkshop"), HttpPost]
        public IHttpActionResult QueryMachinebyworkshopNew(QueryMachineModel model)
        {
            // Differs from QueryMachineNew only in calling QueryMachinenew; the route, model type
            // and mapping are otherwise the same.
            var result = order.QueryMachinenew(model.WorkShop);
            List<object> keyList = new List<object>();
            keyList.Add(new { label = "选择机台", value = "" });
            result.ForEach(x =>
            {
                keyList.Add(new
                {
                    label = x.wks_desc,
                    value = x.wks_id
                });
            });
            return Success(new { data = keyList });
        }


        /// <summary>
        /// 查询人员工序
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/StationInfos"), HttpPost]
        public IHttpActionResult StationInfos(dynamic para)
        {
            // All five body fields are read as strings and passed in the order station, bt, et,
            // workshop, line. The bt and et bounds are not parsed or checked here, so their format
            // is whatever the query accepts.
            string station = para.station;
            string bt = para.bt;
            string et = para.et;
            string workshop = para.workshop;
            string line = para.line;
            var data = order.StationInfos(station, bt, et, workshop, line);

            return Json(new { data = data });
        }
        /// <summary>
        /// 在制品检验
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/IVtest"), HttpPost]
        public IHttpActionResult IVtest(dynamic para)
        {
            // IVtest, ELtest and Inspection share this shape: four string fields, bt, et, workshop
            // and line, forwarded in that order, with the rows returned under data.
            string bt = para.bt;
            string et = para.et;
            string workshop = para.workshop;
            string line = para.line;
            var data = order.IVtest(bt, et, workshop, line);

            return Json(new { data = data });
        }
        /// <summary>
        /// 在制品检验
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/ELtest"), HttpPost]
        public IHttpActionResult ELtest(dynamic para)
        {
            // Same fields and order as IVtest, sent to the EL query.
            string bt = para.bt;
            string et = para.et;
            string workshop = para.workshop;
            string line = para.line;
            var data = order.ELtest(bt, et, workshop, line);

            return Json(new { data = data });
        }
        /// <summary>
        /// 巡检
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/Inspection"), HttpPost]
        public IHttpActionResult Inspection(dynamic para)
        {
            // Same fields and order again, sent to the inspection query.
            string bt = para.bt;
            string et = para.et;
            string workshop = para.workshop;
            string line = para.line;
            var data = order.Inspection(bt, et, workshop, line);

            return Json(new { data = data });
        }
        /// <summary>
        /// 搜索线别
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/SearchLine"), HttpPost]
        public IHttpActionResult SearchLine(dynamic para)
        {
            // Lines are filtered by workshop only. The result goes back without a data wrapper,
            // like qbdd.
            string workshop = para.workshop;
            var data = order.SearchLine(workshop);

            return Json(data);
        }

        /// <summary>
        /// 查询工序
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/Twohours"), HttpPost]
        public IHttpActionResult Twohours(dynamic para)
        {
            // Convert.ToString turns whatever value the body holds into a string, so a numeric
            // workshop in the JSON is accepted, where a direct string assignment could fail at run
            // time.
            string workshop = Convert.ToString(para.workshop);
            var data = order.TwohoursHJ(workshop);
            // One list per chart series. Each holds one point per returned row, so all nine lists
            // end with the same length.
            List<object> weldtimes = new List<object>();
            List<object> laminations = new List<object>();
            List<object> layups = new List<object>();
            List<object> inspectionafterlayups = new List<object>();
            List<object> frames = new List<object>();
            List<object> cleans = new List<object>();
            List<object> fullinspections = new List<object>();
            List<object> IVs = new List<object>();
            List<object> ELs = new List<object>();
            // Each row feeds all nine series at once. Every point pairs one of the row's process
            // columns, as category, with the row's shared times value.
            foreach (var l in data)
            {
                // Example: a row with times 8 whose weld column holds 120 adds { category = 120,
                // value = 8 } to weldtimes. The other eight lists receive their own columns from
                // the same row with the same value of 8.
                weldtimes.Add(new
                {
                    category = l.焊接,
                    value = l.times
                });

                laminations.Add(new
                {
                    category = l.叠层,
                    value = l.times
                });

                layups.Add(new
                {
                    category = l.层压,
                    value = l.times
                });

                inspectionafterlayups.Add(new
                {
                    category = l.层压后检验,
                    value = l.times
                });

                frames.Add(new
                {
                    category = l.装框,
                    value = l.times
                });

                cleans.Add(new
                {
                    category = l.清洗,
                    value = l.times
                });

                fullinspections.Add(new
                {
                    category = l.全检,
                    value = l.times
                });

                IVs.Add(new
                {
                    category = l.iv,
                    value = l.times
                });

                ELs.Add(new
                {
                    category = l.el,
                    value = l.times
                });
            }
            // The series are added in a fixed order under fixed English names. A chart that
            // matches series by name or position depends on both, so renaming or reordering
            // changes the client's display.
            var dataset = new List<object>();
            dataset.Add(new { seriesname = "weld", data = weldtimes });
            dataset.Add(new { seriesname = "lamination", data = laminations });
            dataset.Add(new { seriesname = "layup", data = layups });
            dataset.Add(new { seriesname = "inspectionafterlayup", data = inspectionafterlayups });
            dataset.Add(new { seriesname = "frame", data = frames });
            dataset.Add(new { seriesname = "clean", data = cleans });
            dataset.Add(new { seriesname = "fullinspection", data = fullinspections });
            dataset.Add(new { seriesname = "IV", data = IVs });
            dataset.Add(new { seriesname = "EL", data = ELs });
            return Json(dataset);
        }

        /// <summary>
        /// Same pivot as Twohours, except the rows come from a query filtered by both workshop and
        /// line.
        /// </summary>
        [Route("api/Orders/TwohoursLine"), HttpPost]
        public IHttpActionResult TwohoursLine(dynamic para)
        {
            // Both fields go through Convert.ToString for the same run-time tolerance as in
            // Twohours.
            string workshop = Convert.ToString(para.workshop);
            string line = Convert.ToString(para.line);
            var data = order.TwohoursLine(workshop,line);
            List<object> weldtimes = new List<object>();
            List<object> laminations = new List<object>();
            List<object> layups = new List<object>();
            List<object> inspectionafterlayups = new List<object>();
            List<object> frames = new List<object>();
            List<object> cleans = new List<object>();
            List<object> fullinspections = new List<object>();
            List<object> IVs = new List<object>();
            List<object> ELs = new List<object>();
            // Rows are pivoted exactly as in Twohours: nine points per row, each with that row's
            // times value.
            foreach (var l in data)
            {
                weldtimes.Add(new
                {
                    category = l.焊接,
                    value = l.times
                });

                laminations.Add(new
                {
                    category = l.叠层,
                    value = l.times
                });

                layups.Add(new
                {
                    category = l.层压,
                    value = l.times
                });

                inspectionafterlayups.Add(new
                {
                    category = l.层压后检验,
                    value = l.times
                });

                frames.Add(new
                {
                    category = l.装框,
                    value = l.times
                });

                cleans.Add(new
                {
                    category = l.清洗,
                    value = l.times
                });

                fullinspections.Add(new
                {
                    category = l.全检,
                    value = l.times
                });

                IVs.Add(new
                {
                    category = l.iv,
                    value = l.times
                });

                ELs.Add(new
                {
                    category = l.el,
                    value = l.times
                });
            }
            // Series names and order match Twohours, so a client can render either response with
            // the same chart code.
            var dataset = new List<object>();
            dataset.Add(new { seriesname = "weld", data = weldtimes });
            dataset.Add(new { seriesname = "lamination", data = laminations });
            dataset.Add(new { seriesname = "layup", data = layups });
            dataset.Add(new { seriesname = "inspectionafterlayup", data = inspectionafterlayups });
            dataset.Add(new { seriesname = "frame", data = frames });
            dataset.Add(new { seriesname = "clean", data = cleans });
            dataset.Add(new { seriesname = "fullinspection", data = fullinspections });
            dataset.Add(new { seriesname = "IV", data = IVs });
            dataset.Add(new { seriesname = "EL", data = ELs });
            return Json(dataset);
        }
        /// <summary>
        /// 查询飞数
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/FoursHours"), HttpPost]
        public IHttpActionResult FourHours(dynamic para)
        {
            // The body keys do not all match the variable names: lamin goes into laminationss,
            // lamination stays lamination, and iv becomes IV. Clients must send the keys on the
            // right of these lines.
            string workshop = para.workshop;
            string weld = para.weld;
            string laminationss = para.lamin;
            string lamination = para.lamination;
            
            string laminationQC = para.laminationQC;
            string frame = para.frame;
            string clean = para.clean;
            string IV = para.iv;
            string el = para.el;
            string complete = para.complete;
            string pack = para.pack;

            // The eleven strings are passed by position in the order declared above. Swapping two
            // of them compiles silently, so the order must follow FourHours' parameter list.
            var data = order.FourHours(workshop, weld, laminationss, lamination, laminationQC, frame, clean, IV, el, complete, pack);

            return Json(data);
        }

        /// <summary>
        /// 查询供应商
        /// </summary>
        /// <returns></returns>
        [Route("api/Orders/QueryProvider"), HttpPost]
        public IHttpActionResult QueryProvider()
        {
            // Takes no input and returns the provider rows under data without reshaping.
            return Json(new { data = order.QueryProvider() });
        }
    }
}
