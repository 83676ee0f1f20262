/*
 * Serves three HTTP endpoints that read defect records through scp and shape them for the
 * response. The GET endpoint sends a time range and a station to scp.GetDefect and turns each
 * record into an anonymous object that also carries a value from GetClassShift. The ZR endpoint
 * passes its posted model straight to scp.GetFirstDefectZRNew. The largest endpoint checks its
 * inputs and turns a pasted serial list into a quoted fragment. It then queries either a fixed set
 * of stations plus optional ones picked by substrings of Grade, or one station named by Grade,
 * through one of two data calls chosen by OneProgram.ProfileName. All three endpoints catch any
 * exception and pass it to Failure instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;
using One;
using Warehouse.DAL.WOFinsihStatus;
using One.MesReport;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        #region  推移站点
        /// <summary>
        /// Handles GET on route GetDefectOpen. Only the time range and Station come from the
        /// caller. Every other filter passed to scp.GetDefect is whatever DemotionNewModel2 holds
        /// after construction.
        /// </summary>
        [HttpGet]
        [Route("GetDefectOpen")]
        public IHttpActionResult GetQELDefect(string BeginTime, string EndTime, string Station)
        {
            // Any exception from the data call, from GetClassShift or from reading members of the
            // dynamic rows ends in the catch below.
            try
            {
                // Only BeginTime and EndTime are set here. AreaCode, LineId, WorkOrder, WorkTime,
                // DefectGroup and DefectType keep the values the model gets from its own
                // construction.
                DemotionNewModel2 model =new DemotionNewModel2() { BeginTime=BeginTime, EndTime=EndTime};
                // Rows are held as object because each one is an anonymous type, which still lets
                // the list be wrapped in DataContent.
                List<object> list = new List<object>();
                // null goes in the fourth position, where GetDefectYL below receives the serial
                // fragment, so no serial list is sent from this endpoint. Station is passed
                // exactly as received, including null or empty.
                scp.GetDefect(model.AreaCode,model.LineId,model.WorkOrder,null,  model.BeginTime, model.EndTime, Station, model.WorkTime, model.DefectGroup, model.DefectType).ForEach(item => {
                    // date is GetClassShift applied to the default string form of create_date.
                    // create_date itself is passed through unformatted, unlike the yyyy-MM-dd
                    // HH:mm:ss strings built in GetDefectYL.
                    list.Add(new {
                       
                        date = GetClassShift(item.create_date.ToString()),
                        workorder = item.workorder,
                        serial_nbr = item.serial_nbr,
                        defect_group_desc = item.defect_group_desc,
                        defect_type_desc = item.defect_type_desc,
                        defect_position = item.defect_position,
                        exterior_grade = item.exterior_grade,
                        el_grade = item.el_grade,
                        final_grade = item.final_grade,
                        product_code = item.product_code,
                        create_date = item.create_date,
                        wks_desc = item.wks_desc,
                        line = item.line,
                        processName = item.processName,
                        remark = item.remark,
                        serial_status = item.serial_status,
                        workordertime = item.workordertime,
                    });
                });
                // The list is wrapped in DataContent before Success. A query with no rows still
                // returns success with an empty list.
                return Success(new DataContent<List<object>>(list));
            }
            catch (Exception ex)
            {
                // The exception object itself goes to Failure, and nothing else is done with it in
                // this method.
                return Failure(ex);
            }
        } 
        #endregion


        #region ZR站点
        /// <summary>
        /// Handles POST on GetFirstDefectZR. The posted model is passed unchanged to
        /// scp.GetFirstDefectZRNew, with no checks in this method.
        /// </summary>
        [HttpPost]
        [Route("GetFirstDefectZR")]
        public IHttpActionResult GetFirstDefectZR(FirstDefectZRModel model)
        {
            try
            {
                // All filtering and shaping happen inside GetFirstDefectZRNew, and this method
                // adds no fields or ordering of its own.
                List<FirstDefectZRResponse> List=scp.GetFirstDefectZRNew(model);
                // The list goes to Success bare, not wrapped in DataContent as the other two
                // endpoints do.
                return Success(List);
            }
            catch (Exception ex)
            {
                // Same error path as the other endpoints: the caught exception goes straight to
                // Failure.
                return Failure(ex);
            }
        }
        #endregion


        #region 推移站点统计
        /// <summary>
        /// Handles POST on getDefectYL, and Grade picks the mode. A value containing HELN60 gives a
        /// multi-station report with bad-part flags. An empty value is rejected. Any other value is
        /// queried as a single station name.
        /// </summary>
        [HttpPost]
        [Route("getDefectYL")]
        public IHttpActionResult GetDefectYL(DemotionNewModel model)
        {
            try
            {
                // A start time is required only when no serial list is sent. When serial numbers
                // are present, BeginTime and EndTime may both be empty.
                if (String.IsNullOrEmpty(model.SerialNbrList) && String.IsNullOrEmpty(model.BeginTime))
                { return Failure("请选择开始时间"); }
                // Checked after BeginTime, so a request missing both times gets only the
                // start-time message.
                if (String.IsNullOrEmpty(model.SerialNbrList) && String.IsNullOrEmpty(model.EndTime))
                { return Failure("请选择结束时间"); }
                // Splits the pasted list on CRLF or LF, trims each entry, removes duplicates and
                // drops entries that became empty. Example: "A1\r\n A1 \n\nB2" splits to A1, " A1
                // ", B2, trims to A1, A1, B2, and ends as A1, B2. A list made only of spaces and
                // blank lines passes the checks above but leaves this list empty.
                var serailEmp= String.IsNullOrEmpty(model.SerialNbrList) ? new List<string>() : model.SerialNbrList.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(o=>o.Trim()).Distinct().Where(n => n!="").ToList();
                // Doubles each single quote and joins the values with ',' between them, so the
                // fragment has no opening or closing quote of its own. Example: A1 and O'B become
                // A1','O''B. With no list, or an empty cleaned list, the fragment is the empty
                // string.
                var serailStr=String.IsNullOrEmpty(model.SerialNbrList) ? "" : string.Join("','",serailEmp.Select(o => o.Replace("'", "''")));
                // This is a substring test, not an equality test, so any Grade containing HELN60
                // takes this branch. A null Grade throws here and ends in the catch with
                // Failure(ex), not a validation message.
                if (model.Grade.Contains("HELN60"))
                {
                    // HEL and N60 are always queried in this branch. The other stations are added
                    // only when Grade also contains their names.
                    List<dynamic> VH = scp.GetDefectYL(model.AreaCode,model.LineId,model.WorkOrder, serailStr, model.BeginTime, model.EndTime, "HEL", model.WorkTime, model.DefectGroup, model.DefectType);
                    // Uses the same filters and serial fragment as the HEL call and changes only
                    // the station name.
                    List<dynamic> NB = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, "N60", model.WorkTime, model.DefectGroup, model.DefectType);
                    // Rows are appended in a fixed order: HEL, then N60, then N40, N50, QC,
                    // BatchHold, N55, QEL and N56 as selected. Each group keeps the order its
                    // query returned.
                    List<DefaultDetailResponse> list = new List<DefaultDetailResponse>();
                    // GetBad is called once with the raw time range, and every station loop below
                    // shares its result. It gets the model's times even when a serial list made
                    // them optional and they are empty.
                    var dto = scp.GetBad(model.BeginTime, model.EndTime);
                    // HEL rows are labelled VH-Prd-01 in ProcessName.
                    VH.ForEach(item =>
                    {
                        // Takes the first GetBad record whose OrgSerial equals this row's serial.
                        // Each row scans dto from the start, so duplicates in dto do not change
                        // the result.
                        var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                        // Rows with no match are always kept with BadFlag 0. Rows with a match are
                        // kept with BadFlag 1 only when Badbool is true, and are dropped
                        // otherwise. Example: with Badbool false, a serial found in dto disappears
                        // from the report.
                        if (OKSN == null || model.Badbool == true) //通过修改model.Badbool属性为True来显示NG品
                        { 
                        // ProcessName holds the fixed station label, and processName holds the
                        // record's own value, replaced by Limbo when null or empty. Both dates are
                        // formatted on a 24-hour clock.
                        list.Add(new DefaultDetailResponse()
                        {
                            BadFlag = (OKSN == null) ? 0 : 1,
                            ProcessName = "VH-Prd-01",
                            create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                            workorder = item.workorder,
                            serial_nbr = item.serial_nbr,
                            defect_group_desc = item.defect_group_desc,
                            defect_type_desc = item.defect_type_desc,
                            defect_position = item.defect_position,
                            exterior_grade = item.exterior_grade,
                            el_grade = item.el_grade,
                            final_grade = item.final_grade,
                            product_code = item.product_code,
                            wks_desc = item.wks_desc,
                            line = item.line,
                            processName = System.String.IsNullOrEmpty(item.processName)?"Limbo": item.processName,
                            remark = item.remark,
                            serial_status = item.serial_status,
                            workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                        });}
                    });

                    // N60 rows get the label NB-QC-01 and follow the same keep-or-drop rule
                    // against dto.
                    NB.ForEach(item =>
                    {
                        var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                        // Same rule as for HEL: unmatched rows are always kept, and matched rows
                        // only when Badbool is true.
                        if (OKSN == null || model.Badbool == true)
                        {
                            list.Add(new DefaultDetailResponse()
                            {
                                BadFlag = (OKSN == null) ? 0 : 1,
                                ProcessName = "NB-QC-01",
                                create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                workorder = item.workorder,
                                serial_nbr = item.serial_nbr,
                                defect_group_desc = item.defect_group_desc,
                                defect_type_desc = item.defect_type_desc,
                                defect_position = item.defect_position,
                                exterior_grade = item.exterior_grade,
                                el_grade = item.el_grade,
                                final_grade = item.final_grade,
                                product_code = item.product_code,
                                processName = System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                wks_desc = item.wks_desc,
                                line = item.line,
                                remark = item.remark,
                                serial_status = item.serial_status,
                                workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                            });
                        }
                    });
                    // Grade is tested once for each optional station, so one value can turn on
                    // several. For example, HELN60,N40,QEL adds N40 and QEL rows after the HEL and
                    // N60 groups.
                    if (model.Grade.Contains("N40"))
                    {
                        // Each optional station runs its own query with the same filters and
                        // serial fragment, changing only the station name.
                        List<dynamic> N40 = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, "N40", model.WorkTime, model.DefectGroup, model.DefectType);
                        // N40 rows are labelled NB-QC-02.
                        N40.ForEach(item =>
                        {
                            var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                            // The same dto lookup and Badbool rule decide whether each N40 row is
                            // kept.
                            if (OKSN == null || model.Badbool == true)
                            {
                                list.Add(new DefaultDetailResponse()
                                {
                                    BadFlag = (OKSN == null) ? 0 : 1,
                                    ProcessName = "NB-QC-02",
                                    create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                    workorder = item.workorder,
                                    serial_nbr = item.serial_nbr,
                                    defect_group_desc = item.defect_group_desc,
                                    defect_type_desc = item.defect_type_desc,
                                    defect_position = item.defect_position,
                                    exterior_grade = item.exterior_grade,
                                    el_grade = item.el_grade,
                                    final_grade = item.final_grade,
                                    product_code = item.product_code,
                                    wks_desc = item.wks_desc,
                                    processName =System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                    line = item.line,
                                    remark = item.remark,
                                    serial_status = item.serial_status,
                                    workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                                });
                            }
                        });
                    }
                    // N50 is queried only when its name appears anywhere in Grade.
                    if (model.Grade.Contains("N50"))
                    {
                        List<dynamic> N50 = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, "N50", model.WorkTime, model.DefectGroup, model.DefectType);
                        // N50 rows are labelled NB-QC-03.
                        N50.ForEach(item =>
                        {
                            var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                            if (OKSN == null || model.Badbool == true)
                            {
                                list.Add(new DefaultDetailResponse()
                                {
                                    BadFlag = (OKSN == null) ? 0 : 1,
                                    ProcessName = "NB-QC-03",
                                    create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                    workorder = item.workorder,
                                    serial_nbr = item.serial_nbr,
                                    defect_group_desc = item.defect_group_desc,
                                    defect_type_desc = item.defect_type_desc,
                                    defect_position = item.defect_position,
                                    exterior_grade = item.exterior_grade,
                                    el_grade = item.el_grade,
                                    final_grade = item.final_grade,
                                    product_code = item.product_code,
                                    wks_desc = item.wks_desc,
                                    line = item.line,
                                    processName = System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                    remark = item.remark,
                                    serial_status = item.serial_status,
                                    workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                                });
                            }
                        });
                    }
                    // QC matches any Grade that contains those two letters anywhere, not only a
                    // separate QC entry.
                    if (model.Grade.Contains("QC"))
                    {
                        List<dynamic> QC = scp.GetDefectYL(model.AreaCode,model.LineId,model.WorkOrder, serailStr, model.BeginTime, model.EndTime, "QC", model.WorkTime, model.DefectGroup, model.DefectType);
                        // QC rows are labelled NB-QC-04.
                        QC.ForEach(item =>
                        {
                            var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                            if (OKSN == null || model.Badbool == true)
                            {
                                list.Add(new DefaultDetailResponse()
                                {
                                    BadFlag = (OKSN == null) ? 0 : 1,
                                    ProcessName = "NB-QC-04",
                                    create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                    workorder = item.workorder,
                                    serial_nbr = item.serial_nbr,
                                    defect_group_desc = item.defect_group_desc,
                                    defect_type_desc = item.defect_type_desc,
                                    defect_position = item.defect_position,
                                    exterior_grade = item.exterior_grade,
                                    el_grade = item.el_grade,
                                    final_grade = item.final_grade,
                                    product_code = item.product_code,
                                    wks_desc = item.wks_desc,
                                    line = item.line,
                                    processName = System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                    remark = item.remark,
                                    serial_status = item.serial_status,
                                    workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                                });
                            }
                        });
                    }
                    // BatchHold is queried only when that exact substring, with its casing,
                    // appears in Grade, because Contains is case-sensitive here.
                    if (model.Grade.Contains("BatchHold"))
                    {
                        List<dynamic> BatchHold = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, "BatchHold", model.WorkTime, model.DefectGroup, model.DefectType);
                        // BatchHold rows are labelled NB-QC-05.
                        BatchHold.ForEach(item =>
                        {
                            var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                            if (OKSN == null || model.Badbool == true)
                            {
                                list.Add(new DefaultDetailResponse()
                                {
                                    BadFlag = (OKSN == null) ? 0 : 1,
                                    ProcessName = "NB-QC-05",
                                    create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                    workorder = item.workorder,
                                    serial_nbr = item.serial_nbr,
                                    defect_group_desc = item.defect_group_desc,
                                    defect_type_desc = item.defect_type_desc,
                                    defect_position = item.defect_position,
                                    exterior_grade = item.exterior_grade,
                                    el_grade = item.el_grade,
                                    final_grade = item.final_grade,
                                    product_code = item.product_code,
                                    wks_desc = item.wks_desc,
                                    line = item.line,
                                    processName = System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                    remark = item.remark,
                                    serial_status = item.serial_status,
                                    workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                                });
                            }
                        });
                    }
                    // N55 is queried only when its name appears in Grade.
                    if (model.Grade.Contains("N55"))
                    {
                        List<dynamic> N55 = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, "N55", model.WorkTime, model.DefectGroup, model.DefectType);
                        // N55 rows are labelled NB-QC-06.
                        N55.ForEach(item =>
                        {
                            var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                            if (OKSN == null || model.Badbool == true)
                            {
                                list.Add(new DefaultDetailResponse()
                                {
                                    BadFlag = (OKSN == null) ? 0 : 1,
                                    ProcessName = "NB-QC-06",
                                    create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                    workorder = item.workorder,
                                    serial_nbr = item.serial_nbr,
                                    defect_group_desc = item.defect_group_desc,
                                    defect_type_desc = item.defect_type_desc,
                                    defect_position = item.defect_position,
                                    exterior_grade = item.exterior_grade,
                                    el_grade = item.el_grade,
                                    final_grade = item.final_grade,
                                    product_code = item.product_code,
                                    wks_desc = item.wks_desc,
                                    line = item.line,
                                    processName = System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                    remark = item.remark,
                                    serial_status = item.serial_status,
                                    workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                                });
                            }
                        });
                    }
                    // QEL is queried only when its name appears in Grade.
                    if (model.Grade.Contains("QEL"))
                    {
                        List<dynamic> QEL = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, "QEL", model.WorkTime, model.DefectGroup, model.DefectType);

                        // QEL rows are labelled NB-QC-07 and are checked against the same dto
                        // fetched before the HEL loop.
                        QEL.ForEach(item =>
                        {
                            var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                            if (OKSN == null || model.Badbool == true)
                            {
                                list.Add(new DefaultDetailResponse()
                                {
                                    BadFlag = (OKSN == null) ? 0 : 1,
                                    ProcessName = "NB-QC-07",
                                    create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                    workorder = item.workorder,
                                    serial_nbr = item.serial_nbr,
                                    defect_group_desc = item.defect_group_desc,
                                    defect_type_desc = item.defect_type_desc,
                                    defect_position = item.defect_position,
                                    processName = System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                    exterior_grade = item.exterior_grade,
                                    el_grade = item.el_grade,
                                    final_grade = item.final_grade,
                                    product_code = item.product_code,
                                    wks_desc = item.wks_desc,
                                    line = item.line,
                                    remark = item.remark,
                                    serial_status = item.serial_status,
                                    workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                                });
                            }
                        });
                    }
                    // N56 is checked last, so its rows, labelled NB-QC-08, close the list.
                    if (model.Grade.Contains("N56"))
                    {
                        List<dynamic> N56 = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, "N56", model.WorkTime, model.DefectGroup, model.DefectType);
                        N56.ForEach(item =>
                        {
                            var OKSN = dto.Where(o => o.OrgSerial == item.serial_nbr).FirstOrDefault();
                            if (OKSN == null || model.Badbool == true)
                            {
                                list.Add(new DefaultDetailResponse()
                                {
                                    BadFlag = (OKSN == null) ? 0 : 1,
                                    ProcessName = "NB-QC-08",
                                    create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                                    workorder = item.workorder,
                                    serial_nbr = item.serial_nbr,
                                    defect_group_desc = item.defect_group_desc,
                                    defect_type_desc = item.defect_type_desc,
                                    defect_position = item.defect_position,
                                    exterior_grade = item.exterior_grade,
                                    el_grade = item.el_grade,
                                    final_grade = item.final_grade,
                                    product_code = item.product_code,
                                    wks_desc = item.wks_desc,
                                    processName = System.String.IsNullOrEmpty(item.processName) ? "Limbo" : item.processName,
                                    line = item.line,
                                    remark = item.remark,
                                    serial_status = item.serial_status,
                                    workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                                });
                            }
                        });
                    }

                    // Returns every collected row wrapped in DataContent. With Badbool false and
                    // every serial found in dto, the list can be empty and the call still
                    // succeeds.
                    return Success(new DataContent<List<DefaultDetailResponse>>(list));
                }
                else if (model.Grade == "")
                {
                    // Reached only when Grade is the empty string, and the message asks for a
                    // quality station. A null Grade never gets here because the Contains call
                    // above has already thrown.
                    return Failure("品管站点不能为空");
                }
                else
                    if (One.OneProgram.ProfileName != "zalsatra")
                {
                    // For any profile name other than zalsatra, the whole Grade value is passed to
                    // GetDefectYL as a single station name.
                    List<dynamic> TL = scp.GetDefectYL(model.AreaCode, model.LineId, model.WorkOrder,serailStr, model.BeginTime, model.EndTime, model.Grade, model.WorkTime, model.DefectGroup, model.DefectType);
                    // Rows in this path carry no BadFlag, ProcessName or processName and are not
                    // checked against GetBad, so Badbool has no effect here.
                    List<DefaultDetailResponse> list = new List<DefaultDetailResponse>();
                    TL.ForEach(item =>
                    {
                        // The fields match the multi-station branch apart from those three.
                        // create_date and workordertime use the same yyyy-MM-dd HH:mm:ss format.
                        list.Add(new DefaultDetailResponse()
                        {
                            create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                            workorder = item.workorder,
                            serial_nbr = item.serial_nbr,
                            defect_group_desc = item.defect_group_desc,
                            defect_type_desc = item.defect_type_desc,
                            defect_position = item.defect_position,
                            exterior_grade = item.exterior_grade,
                            el_grade = item.el_grade,
                            final_grade = item.final_grade,
                            product_code = item.product_code,
                            wks_desc = item.wks_desc,
                            line = item.line,
                            remark = item.remark,
                            serial_status = item.serial_status,
                            workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                        });
                    });
                    // Same response shape as the multi-station branch: the list is wrapped in
                    // DataContent.
                    return Success(new DataContent<List<DefaultDetailResponse>>(list));
                }
                else
                {
                    // Under profile zalsatra, the same arguments go to GetDefectLN instead of
                    // GetDefectYL.
                    List<dynamic> LN = scp.GetDefectLN(model.AreaCode, model.LineId, model.WorkOrder, serailStr, model.BeginTime, model.EndTime, model.Grade, model.WorkTime, model.DefectGroup, model.DefectType);
                    List<DefaultDetailResponse> list = new List<DefaultDetailResponse>();
                    // The mapping is the same as in the other single-station path, so both data
                    // calls must return rows with the same member names.
                    LN.ForEach(item =>
                    {
                        list.Add(new DefaultDetailResponse()
                        {
                            create_date = item.create_date.ToString("yyyy-MM-dd HH:mm:ss"),
                            workorder = item.workorder,
                            serial_nbr = item.serial_nbr,
                            defect_group_desc = item.defect_group_desc,
                            defect_type_desc = item.defect_type_desc,
                            defect_position = item.defect_position,
                            exterior_grade = item.exterior_grade,
                            el_grade = item.el_grade,
                            final_grade = item.final_grade,
                            product_code = item.product_code,
                            wks_desc = item.wks_desc,
                            line = item.line,
                            remark = item.remark,
                            serial_status = item.serial_status,
                            workordertime = item.workordertime.ToString("yyyy-MM-dd HH:mm:ss"),
                        });
                    });
                    // Returns the GetDefectLN rows in the same DataContent shape as the other two
                    // branches.
                    return Success(new DataContent<List<DefaultDetailResponse>>(list));
                }
            }
            catch (Exception ex)
            {
                // Covers a null Grade, failures inside the scp calls, and any row missing a member
                // such as create_date or workordertime. Those members are bound at run time
                // through dynamic, so such a row throws here rather than failing at compile time.
                return Failure(ex);
            }
        }
        #endregion

    }
}
