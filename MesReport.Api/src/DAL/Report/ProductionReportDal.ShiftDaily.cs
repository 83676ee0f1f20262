/*
 * Builds a daily production report per shift and per line for each requested work order. It runs
 * raw SQL through the context's DynamicListFromSql and reads each result as a dynamic row. For
 * each work order it works out a time window from the shift, or uses 08:00 to 08:00 the next day,
 * and picks one active line or all of them. For each line it fills a ZRShiftDailyProductInfo with
 * output per process, two defect rates, graded low-level counts, FPY, the top three defects, a
 * previous-day rate and two pending counts. The window strings datestr, starttime, nextdate and
 * endtime are shared by every query for that work order. Problems are reported through msg,
 * together with any rows already gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using One.MesReport.Web;

namespace Warehouse.DAL.Report
{
    public partial class ProductionReportDal
    {

        /// <summary>
        /// Returns one entry for each pair of work order and resolved line, in the order of
        /// model.WorkOrder and then the line query. msg stays empty on success and holds a reason
        /// or exception message otherwise.
        /// </summary>
        public List<ZRShiftDailyProductInfo> GetZRShiftDailyProductList(ZRShiftDailyProductModel model, out string msg)
        {
            var data = new List<ZRShiftDailyProductInfo>();
            // This parse runs before the try block, so a date that cannot be converted throws to
            // the caller instead of being reported through msg.
            var date = Convert.ToDateTime(model.date);
            var datestr = date.ToString("yyyy-MM-dd");//默认开始日期
            // With no shift given, the window runs from 08:00 on the report day to 08:00 the next
            // day. For example, day D gives the range D 08:00:00 up to but not including D+1
            // 08:00:00.
            var nextdate = date.AddDays(1).ToString("yyyy-MM-dd");//默认排除日期
            msg = "";
            try
            {
                using (var context = new mesModel())
                {
                    foreach (var w in model.WorkOrder)
                    {
                        // These defaults and the line-filter strings are replaced per work order
                        // and per line further down. Every query inside the loop reads the values
                        // current at that point.
                        var starttime = "08:00:00";
                        var endtime = "08:00:00";
                        var wksstr = "";
                        var waststr = "";
                        // fpy carries the M10 output of the current line from the process loop to
                        // the FPY calculation.
                        var fpy = 0;
                        var shift = "";
                        var linedatalist = new List<Linedata>();
                        // Doubling single quotes lets the value sit inside the quoted SQL literals
                        // below. A null work order becomes null here, and string concatenation
                        // turns it into an empty literal.
                        var sqlWorkOrder = w == null ? null : w.Replace("'", "''");
                        // The shift lookup repeats for every work order. Each pass reads the same
                        // shiftid, so the window comes out the same each time.
                        if (!String.IsNullOrEmpty(model.shiftid))
                        {
                            var sql = "SELECT top 1 * from mes_main.dbo.df_shift_type where shift_type ='" + model.shiftid.Replace("'", "''") + "' and active_flag=1";
                            var datelist = context.DynamicListFromSql(sql).ToList();
                            if (datelist.Count < 1)
                            {
                                // This return leaves the method at once. Rows built for earlier
                                // work orders are still returned along with the message.
                                msg = "未查到班次信息";
                                return data;
                            }
                            shift = datelist[0].descriptions;
                            // Seconds are appended to the stored shift time, so a value such as
                            // 20:00 becomes 20:00:00 for the SQL comparison.
                            starttime = datelist[0].shift_time + ":00";
                            endtime = datelist[0].end_time + ":00";
                            // A shift flagged as ending the next day closes on D+1. Otherwise it
                            // closes on D. For example, a 20:00 to 08:00 shift spans D 20:00:00 to
                            // D+1 08:00:00, while an 08:00 to 20:00 shift spans D 08:00:00 to D
                            // 20:00:00.
                            if (datelist[0].is_nextday)
                            {
                                nextdate = date.AddDays(1).ToString("yyyy-MM-dd");//包含日期
                            }
                            else
                            {
                                nextdate = datestr;
                            }
                            //班次   

                        }
                        if (!String.IsNullOrEmpty(model.lineid))
                        {
                            //线别不为空
                            var slinesql = "SELECT top 1 * from mes_main.dbo.df_lines where line_id='" + model.lineid.Replace("'", "''") + "' and active_flag=1";
                            // Only the first active match is used. Without one, the method stops
                            // with a message, just as it does for a missing shift.
                            var slinelist = context.DynamicListFromSql(slinesql).ToList();
                            if (slinelist.Count < 1)
                            {
                                msg = "未查到线别信息";
                                return data;
                            }
                            linedatalist.Add(new Linedata()
                            {
                                LineName = slinelist[0].descriptions,
                                lineid = slinelist[0].line_id
                            });

                        }
                        else
                        {
                            //为空，查全部线别
                            var linesql = "SELECT  * from mes_main.dbo.df_lines where active_flag=1";
                            // With no line requested, every active line gets its own report row
                            // for this work order.
                            var linelist = context.DynamicListFromSql(linesql).ToList();
                            if (linelist.Count < 1)
                            {
                                msg = "未查到线别信息";
                                return data;
                            }
                            foreach (var lineent in linelist)
                            {
                                linedatalist.Add(new Linedata()
                                {
                                    LineName = lineent.descriptions,
                                    lineid = lineent.line_id
                                });
                            }

                        }
                        foreach (var line in linedatalist)
                        {
                            var gy = new ZRShiftDailyProductInfo();
                            // fpy is set back to 0 for each line so that one line's M10 output
                            // never becomes another line's FPY denominator.
                            fpy = 0;
                            gy.Date = datestr;
                            gy.Line = line.LineName;
                            gy.Shift = shift;
                            gy.LineId = line.lineid;
                            gy.ShiftId = model.shiftid;
                            gy.WorkOrder = w;
                            // The cast to object sends the dynamic line_id through
                            // Convert.ToString(object) before its quotes are doubled.
                            var sqlLineId = Convert.ToString((object)line.lineid).Replace("'", "''");
                            // Two filters are built because the workstation table has the alias d
                            // in most queries and e in the defect-list query.
                            wksstr = " and d.line_id ='" + sqlLineId + "'";
                            waststr = " and e.line_id ='" + sqlLineId + "'";

                            // Counts distinct serials per process code for this work order and
                            // line in the window. It draws on three visit sources plus a final
                            // branch for pallets entering storage. UNION takes its column names
                            // from the first SELECT, so rows from the qty2 branches are still read
                            // as qty. The Apply branch has no line filter and reports line_id as
                            // empty, so every line's row shows the same Apply count for the work
                            // order.
                            var sqlcommon = "SELECT a.workorder,d.line_id,d.process_code,count(distinct a.serial_nbr) as qty FROM mes_main.dbo.assembly_status a\r\n\t\t                    left join mes_main.dbo.trace_workstation_visit b on b.serial_nbr = a.serial_nbr\r\n\t\t                    left join mes_main.dbo.wo_mfg c on c.workorder = a.workorder\r\n\t\t                    left join mes_main.dbo.config_workstation d on d.wks_id = b.wks_id\r\n\t\t                    where 1= 1  and a.workorder ='" + sqlWorkOrder + "' and b.wks_visit_date >='" + datestr + " " + starttime + "' and  b.wks_visit_date <'" + nextdate + " " + endtime + "' " + wksstr + "\r\n\t\t                    GROUP BY d.process_code,a.workorder,d.line_id\r\n\t\t                    UNION\r\n\t\t                    SELECT a.workorder,d.line_id,d.process_code,count(distinct a.serial_nbr) as qty2 FROM mes_main.dbo.assembly_status a\r\n\t\t                    left join mes_level2_iface.dbo.el b on b.serial_nbr = a.serial_nbr\r\n\t\t                    left join mes_main.dbo.wo_mfg c on c.workorder = a.workorder\r\n\t\t                    left join mes_main.dbo.config_workstation d on d.wks_id = b.wks_id\r\n\t\t                    where 1= 1  and a.workorder ='" + sqlWorkOrder + "' and b.wks_visit_date >='" + datestr + " " + starttime + "' and  b.wks_visit_date <'" + nextdate + " " + endtime + "' " + wksstr + "\r\n\t\t                    GROUP BY d.process_code,a.workorder,d.line_id\r\n\t\t                    UNION\r\n\t\t                    SELECT a.workorder,d.line_id,d.process_code,count(distinct a.serial_nbr) as qty2 FROM mes_main.dbo.assembly_status a\r\n\t\t                    left join mes_level2_iface.dbo.iv b on b.serial_nbr = a.serial_nbr\r\n\t\t                    left join mes_main.dbo.wo_mfg c on c.workorder = a.workorder\r\n\t\t                    left join mes_main.dbo.config_workstation d on d.wks_id = b.wks_id\r\n\t\t                    where 1= 1 and a.workorder ='" + sqlWorkOrder + "' and b.wks_visit_date >='" + datestr + " " + starttime + "' and  b.wks_visit_date <'" + nextdate + " " + endtime + "' " + wksstr + "\r\n\t\t                    GROUP BY d.process_code,a.workorder,d.line_id\r\n\t\t                    UNION\r\n\t\t                    SELECT a.workorder,'' as line_id,'Apply' as process_code,count(distinct a.serial_nbr) as qty2 FROM mes_main.dbo.assembly_status a\r\n\t\t                    left join mes_main.dbo.wo_mfg c on c.workorder = a.workorder\r\n\t\t                    inner join wh.dbo.tapplystoragein e on e.pallet = a.pallet_nbr\r\n\t\t                    where 1= 1  and a.workorder ='" + sqlWorkOrder + "' and e.createtime >='" + datestr + " " + starttime + "' and  e.createtime <'" + nextdate + " " + endtime + "'\r\n\t\t                    GROUP BY a.workorder";

                            var commonlist = context.DynamicListFromSql(sqlcommon).ToList();
                            // This array sets both which processes appear and their order in
                            // passlist. Each code gets an entry even when no rows match, and that
                            // entry keeps ProQty 0.
                            var sum = new string[] { "M10", "M15", "MEL", "N30", "M45", "JXH", "N50", "IV", "P100", "Apply" };
                            List<ProcessPassdata> listpass = new List<ProcessPassdata>();
                            //组装过程产量数据按照工站顺序
                            foreach (var item in sum)
                            {
                                var process = new ProcessPassdata() { ProcessCode = item, ProQty = 0, NGQty = 0, NGRate = "" };
                                if (commonlist.Count > 0)
                                {
                                    // When several rows share a process code, for example the same
                                    // code from more than one UNION branch, the last one read
                                    // overwrites the earlier ones.
                                    foreach (var d in commonlist)
                                    {
                                        if (d.process_code == item)
                                        {
                                            process.ProQty = d.qty;
                                        }

                                    }

                                }

                                // The M10 defect count comes from defects logged at process QEL,
                                // not at M10 itself. The ProQty check keeps the division below
                                // from using a zero denominator.
                                if (item == "M10" && process.ProQty != 0)
                                {
                                    //一次补焊不良
                                    var wastqtysql = "SELECT count(distinct a.serial_nbr) as qty from mes_main.dbo.defects a\r\n\t\t\t\t                left join mes_main.dbo.assembly_status b on b.serial_nbr = a.serial_nbr\r\n\t\t\t\t                left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id\r\n\t\t\t\t                where 1= 1 and  b.workorder ='" + sqlWorkOrder + "' and a.create_date >='" + datestr + " " + starttime + "' and  a.create_date <'" + nextdate + " " + endtime + "' and d.process_code='QEL' " + wksstr;
                                    var wastqty = context.DynamicListFromSql(wastqtysql).ToList();
                                    process.NGQty = wastqty.Count <= 0 ? 0 : wastqty[0].qty;
                                    // The rate is NGQty as a percentage of ProQty, rounded to two
                                    // decimals. For example, 3 defects against 400 units gives
                                    // 0.75%.
                                    process.NGRate = Math.Round(Convert.ToDouble(process.NGQty) * 100 / process.ProQty, 2) + "%";
                                    // The M10 output is kept as the denominator for the FPY below.
                                    // fpy is reset for each line, so a line whose M10 is 0 leaves
                                    // the FPY blank.
                                    fpy = process.ProQty;
                                }
                                else if (item == "MEL" && process.ProQty != 0)
                                {
                                    //MEL不良
                                    var wastqtysql = "SELECT count(distinct a.serial_nbr) as qty from mes_main.dbo.defects a\r\n\t\t\t\t                left join mes_main.dbo.assembly_status b on b.serial_nbr = a.serial_nbr\r\n\t\t\t\t                left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id\r\n\t\t\t\t                where 1= 1 and  b.workorder ='" + sqlWorkOrder + "' and a.create_date >='" + datestr + " " + starttime + "' and  a.create_date <'" + nextdate + " " + endtime + "' and d.process_code='MEL' " + wksstr;
                                    // MEL defects are counted at process MEL with the same window
                                    // and line filter as the M10 case.
                                    var wastqty = context.DynamicListFromSql(wastqtysql).ToList();
                                    process.NGQty = wastqty.Count <= 0 ? 0 : wastqty[0].qty;
                                    process.NGRate = Math.Round(Convert.ToDouble(process.NGQty) * 100 / process.ProQty, 2) + "%";

                                }
                                listpass.Add(process);
                            }
                            // The three queries differ only in the grade they match: P1, P2 or C,
                            // on either the final or the exterior grade. Each counts distinct
                            // serials of this work order with defects at N40, N60, HEL or BH on
                            // this line in the window.
                            var finishsql = "\tselect count(distinct a.serial_nbr) as qty from mes_main.dbo.defects a\r\n\t                                left join mes_main.dbo.assembly_status b on b.serial_nbr = a.serial_nbr\r\n                                    left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id\r\n\t                                where b.workorder ='" + sqlWorkOrder + "' and a.create_date >='" + datestr + " " + starttime + "' and  a.create_date <'" + nextdate + " " + endtime + "' and (b.final_grade='P1' or b.exterior_grade ='P1' ) and d.process_code in ('N40','N60','HEL','BH') " + wksstr;
                            var finishsql2 = "\tselect count(distinct a.serial_nbr) as qty from mes_main.dbo.defects a\r\n\t                                left join mes_main.dbo.assembly_status b on b.serial_nbr = a.serial_nbr\r\n                                    left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id\r\n\t                                where b.workorder ='" + sqlWorkOrder + "' and a.create_date >='" + datestr + " " + starttime + "' and  a.create_date <'" + nextdate + " " + endtime + "' and (b.final_grade='P2' or b.exterior_grade ='P2' ) and d.process_code in ('N40','N60','HEL','BH') " + wksstr;
                            var finishsql3 = "\tselect count(distinct a.serial_nbr) as qty from mes_main.dbo.defects a\r\n\t                                left join mes_main.dbo.assembly_status b on b.serial_nbr = a.serial_nbr\r\n                                    left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id\r\n\t                                where b.workorder ='" + sqlWorkOrder + "' and a.create_date >='" + datestr + " " + starttime + "' and  a.create_date <'" + nextdate + " " + endtime + "' and (b.final_grade='C' or b.exterior_grade ='C' ) and d.process_code in ('N40','N60','HEL','BH') " + wksstr;
                            var finishqty1 = context.DynamicListFromSql(finishsql).ToList();
                            gy.LowLevel1 = finishqty1.Count <= 0 ? 0 : finishqty1[0].qty;

                            var finishqty2 = context.DynamicListFromSql(finishsql2).ToList();
                            gy.LowLevel2 = finishqty2.Count <= 0 ? 0 : finishqty2[0].qty;
                            //C
                            var finishqty3 = context.DynamicListFromSql(finishsql3).ToList();
                            gy.LowLevel3 = finishqty3.Count <= 0 ? 0 : finishqty3[0].qty;

                            // FPY is the sum of the three low-level counts as a percentage of M10
                            // output. For example, 2 + 1 + 1 against 400 gives 1%. It stays blank
                            // when the line had no M10 output.
                            if (fpy != 0)
                            {
                                gy.FPY = Math.Round(Convert.ToDouble((gy.LowLevel1 + gy.LowLevel2 + gy.LowLevel3)) * 100 / fpy, 2) + "%";
                            }
                            else
                            {
                                gy.FPY = "";
                            }
                            gy.passlist = listpass;
                            //缺陷项
                            var deflistsql = "\tselect COUNT(a.serial_nbr) as qty,a.defect_type_desc,a.defect_group_desc\r\n\t                                    from\r\n\t                                    (\r\n\t\t\t                                    select b.serial_nbr,\r\n\t\t\t                                    b.wks_id,\r\n\t\t\t                                    e.wks_desc,\r\n\t\t\t                                    e.process_code,\r\n\t\t\t                                    f.descriptions as process_code_desc,\r\n\t\t\t                                    isnull(c.defect_type_desc,'其它') as defect_type_desc,\r\n\t\t\t                                    isnull(d.defect_group_desc,'其它') as defect_group_desc,\r\n\t\t\t                                    e.line_id\r\n\t\t\t                                    from mes_main.dbo.defects b\r\n\t\t\t                                    left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id\r\n\t\t\t                                    left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id\r\n\t\t\t                                    inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id\r\n\t\t\t                                    inner join mes_main.dbo.df_processes f on f.process_code = e.process_code\r\n\t\t\t                                    inner join mes_main.dbo.assembly_status g on g.serial_nbr=b.serial_nbr\r\n\t\t\t                                    where d.active_flag = 1 and b.create_date>= '" + datestr + " " + starttime + "' and b.create_date< '" + nextdate + " " + endtime + "'  and g.workorder='" + sqlWorkOrder + "' " + waststr + "\r\n\t                                    ) a\r\n\t                                    group by a.defect_type_desc,a.defect_group_desc,a.line_id\r\n\t                                    ORDER BY qty desc";
                            var deflist = context.DynamicListFromSql(deflistsql).ToList();
                            List<Defectsdata> DefL = new List<Defectsdata>();
                            // The list always has exactly three entries. When fewer defect groups
                            // exist, the remaining slots are filled with empty strings.
                            for (int i = 0; i < 3; i++)
                            {
                                var def = new Defectsdata() { DefectGroupName = "", DefectTypeName = "", Qty = "" };
                                if (deflist.Count > i)
                                {
                                    def.DefectGroupName = deflist[i].defect_group_desc;
                                    def.DefectTypeName = deflist[i].defect_type_desc;
                                    def.Qty = Convert.ToString(deflist[i].qty);
                                }
                                DefL.Add(def);
                            }
                            gy.deflist = DefL;
                            //前一日直通率
                            var lastdate = Convert.ToDateTime(datestr);
                            // The previous-day window is the current window moved back one day at
                            // both ends. For example, D 20:00 to D+1 08:00 becomes D-1 20:00 to D
                            // 08:00, using the same start and end times.
                            lastdate = lastdate.AddDays(-1);
                            var lastdatestr = lastdate.ToString("yyyy-MM-dd");//默认开始日期
                            lastdate = Convert.ToDateTime(nextdate);
                            lastdate = lastdate.AddDays(-1);
                            var lastnextdate = lastdate.ToString("yyyy-MM-dd");//默认排除日期

                            // Only the first row is read. The query groups by process code, work
                            // order and line, and the M10 and line filters leave one group per
                            // line.
                            var lasthgsql = "SELECT count(distinct a.serial_nbr) as qty FROM mes_main.dbo.assembly_status a\r\n\t\t                                left join mes_main.dbo.trace_workstation_visit b on b.serial_nbr = a.serial_nbr\r\n\t\t                                left join mes_main.dbo.wo_mfg c on c.workorder = a.workorder\r\n\t\t                                left join mes_main.dbo.config_workstation d on d.wks_id = b.wks_id\r\n\t\t                                where 1= 1 and  a.workorder ='" + sqlWorkOrder + "' and b.wks_visit_date >='" + lastdatestr + " " + starttime + "' and  b.wks_visit_date <'" + lastnextdate + " " + endtime + "'  and d.process_code='M10' " + wksstr + "\r\n\t\t                                GROUP BY d.process_code,a.workorder,d.line_id";
                            var lasthgsqty = context.DynamicListFromSql(lasthgsql).ToList();
                            var lasthgsQty = lasthgsqty.Count <= 0 ? 0 : lasthgsqty[0].qty;

                            // Counts grade-A serials seen at P100 that have a pallet assigned, in
                            // the previous-day window.
                            var lastgoodsql = "SELECT count(distinct a.serial_nbr) as qty FROM mes_main.dbo.assembly_status a\r\n\t\t                                left join mes_main.dbo.trace_workstation_visit b on b.serial_nbr = a.serial_nbr\r\n\t\t                                left join mes_main.dbo.wo_mfg c on c.workorder = a.workorder\r\n\t\t                                left join mes_main.dbo.config_workstation d on d.wks_id = b.wks_id\r\n\t\t                                where 1= 1 and a.workorder ='" + sqlWorkOrder + "' and b.wks_visit_date >='" + lastdatestr + " " + starttime + "' and  b.wks_visit_date <'" + lastnextdate + " " + endtime + "' \r\n\t\t                                and d.process_code='P100' and final_grade='A' and pallet_nbr is not null  and pallet_nbr <> '' " + wksstr;
                            var lastgoodsqty = context.DynamicListFromSql(lastgoodsql).ToList();
                            var lastgoodsqty1 = lastgoodsqty.Count <= 0 ? 0 : lastgoodsqty[0].qty;


                            // Counts every serial seen at P100 with a pallet assigned, whatever
                            // its grade. This serves as the fallback denominator.
                            var lastqtysql = "SELECT count(distinct a.serial_nbr) as qty FROM mes_main.dbo.assembly_status a\r\n\t\t                                left join mes_main.dbo.trace_workstation_visit b on b.serial_nbr = a.serial_nbr\r\n\t\t                                left join mes_main.dbo.wo_mfg c on c.workorder = a.workorder\r\n\t\t                                left join mes_main.dbo.config_workstation d on d.wks_id = b.wks_id\r\n\t\t                                where 1= 1 and a.workorder ='" + sqlWorkOrder + "' and b.wks_visit_date >='" + lastdatestr + " " + starttime + "' and  b.wks_visit_date <'" + lastnextdate + " " + endtime + "'\r\n                                        and d.process_code='P100'  and pallet_nbr is not null  and pallet_nbr <> '' " + wksstr;

                            var lastqtysqty = context.DynamicListFromSql(lastqtysql).ToList();

                            var lastqty1 = lastqtysqty.Count <= 0 ? 0 : lastqtysqty[0].qty;

                            // The previous-day rate is normally grade-A P100 output divided by M10
                            // output. If M10 is 0, or that ratio falls outside 10 to 100, it is
                            // worked out against all palletized P100 output instead. For example,
                            // 380 against 400 M10 gives 95%. Against 50 M10 the ratio is 760, so
                            // 380 against 390 palletized gives 97.44%.
                            if (lasthgsQty > 0)
                            {
                                var rows = Convert.ToDouble(lastgoodsqty1) * 100 / lasthgsQty;
                                if (rows < 10 || rows > 100)
                                {
                                    if (lastqty1 > 0)
                                    {
                                        //直通率()保留2位再取整后面加%
                                        gy.LastDayARate = Math.Round(Convert.ToDouble(lastgoodsqty1) * 100 / lastqty1, 2) + "%";
                                    }
                                    else
                                    {
                                        // Neither denominator is usable, so the rate is left blank
                                        // and no division by zero occurs.
                                        gy.LastDayARate = "";
                                    }
                                }
                                else
                                {
                                    //直通率()保留2位再取整后面加%
                                    gy.LastDayARate = Math.Round(rows, 2) + "%";
                                }
                            }
                            else
                            {
                                if (lastqty1 > 0)
                                {
                                    //直通率()保留2位再取整后面加%
                                    gy.LastDayARate = Math.Round(Convert.ToDouble(lastgoodsqty1) * 100 / lastqty1, 2) + "%";

                                }
                                else
                                {
                                    // No M10 output and no palletized P100 output leave the rate
                                    // blank.
                                    gy.LastDayARate = "";
                                }
                            }

                            //入挺钢板数量//入栈
                            var ruTinGang_BanSql = @"SELECT count(distinct a.serial_nbr) as qty from mes_main.dbo.assembly_status a
                            inner join mes_main.dbo.trace_workstation_visit b on b.serial_nbr = a.serial_nbr
                            left join mes_main.dbo.config_workstation d on d.wks_id = b.wks_id
                            where a.workorder='" + sqlWorkOrder + "' and b.wks_visit_date >='" + datestr + " " + starttime + "' and  b.wks_visit_date <'" + nextdate + " " + endtime + "' " + wksstr;
                            // Counts distinct serials of the work order that visited any
                            // workstation on this line in the window, at any process.
                            var ruTinGang_BanSqty = context.DynamicListFromSql(ruTinGang_BanSql).ToList();
                            gy.CXZZQty = ruTinGang_BanSqty.Count <= 0 ? 0 : ruTinGang_BanSqty[0].qty;
                            //站综合数
                            var bznum_proSql = "SELECT a.workorder,b.product_code,c.process_idx,c.process_code from mes_main.dbo.wo_mfg a\r\n\t\t                                inner join mes_main.dbo.config_product_process b on b.product_code = a.product_code\r\n\t\t                                inner join mes_main.dbo.config_process c on c.process_group_id = b.process_group_id\r\n\t\t                                where a.workorder = '" + sqlWorkOrder + "' and c.process_idx= ((SELECT top 1 c.process_idx from mes_main.dbo.wo_mfg a\r\n\t\t                                inner join mes_main.dbo.config_product_process b on b.product_code = a.product_code\r\n\t\t                                inner join mes_main.dbo.config_process c on c.process_group_id = b.process_group_id\r\n\t\t                                where a.workorder = '" + sqlWorkOrder + "' and c.process_code='P100' )-1)";
                            var bznum_procodelist = context.DynamicListFromSql(bznum_proSql).ToList();
                            // A routing with no P100, or no station before it, has no station to wait at, so
                            // no units are counted as waiting for packing (BZZZQty stays 0).
                            if (bznum_procodelist.Count > 0)
                            {
                                // The step's code has its quotes doubled before it goes into the
                                // next query. The index is a number and is inserted without
                                // quotes.
                                var processcode = Convert.ToString((object)bznum_procodelist[0].process_code).Replace("'", "''");
                                var processidx = bznum_procodelist[0].process_idx;
                                // Counts serials of the work order that are at that step, by index
                                // or by code, and have no pallet yet. This count ignores the
                                // report window and the line, so it reflects the current status
                                // for the whole work order.
                                var cztogang = string.Format(@"SELECT count(distinct serial_nbr) as qty from mes_main.dbo.assembly_status where( process_idx= {0} or process_code='{1}') and workorder = '{2}' and (pallet_nbr is null or pallet_nbr='') ", processidx, processcode, sqlWorkOrder);
                                var cztogangqty = context.DynamicListFromSql(cztogang).ToList();
                                gy.BZZZQty = cztogangqty.Count <= 0 ? 0 : cztogangqty[0].qty;
                            }



                            // The row is added only after every query for the line has run. An
                            // exception partway through therefore leaves this line out while
                            // keeping the rows already added.
                            data.Add(gy);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from SQL or from reading a dynamic row, ends processing. The
                // caller receives its message together with the rows gathered so far.
                msg = ex.Message;
            }
            return data;
        }
    }
}
