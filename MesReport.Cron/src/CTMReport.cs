/*
 * Builds daily CTM statistics for tested modules and stores them in the report database. The
 * constructor opens the two database clients and calls Run. Run walks backward one day at a time,
 * starting from yesterday, and sets the shared _startdate/_enddate window before each
 * StatisticalData call. StatisticalData groups that day's test records by cell manufacturer,
 * efficiency, power, cell count, workshop, crystal type and work order type. For each group it
 * computes theoretical power, average tested Pmax, their ratio and a 5-unit Pmax histogram, then
 * updates or inserts the matching ctm_count row. The walk stops when Program.CronBreaking is set,
 * or after more than 30 consecutive days that produce no groups.
 */
using System;
using One;
using Apewer;
using Apewer.Source;
using System.Linq;
namespace One.MesReport.Cron
{
    [Cron(Apewer.CronCycle.Hour, 60 * 60)]
    public class CTMReport
    {
        /// <summary>
        /// 统计开始时间
        /// </summary>
        private string _startdate = string.Empty;
        /// <summary>
        /// 统计结束时间
        /// </summary>
        private string _enddate = string.Empty;
        /// <summary>
        /// All the work happens while this constructor runs. Both clients are disposed by the using
        /// blocks when Run returns or throws.
        /// </summary>
        public CTMReport()
        {
            using (var mesmain = OneSources.MesMain(true))
            {
                using (var mesreport = OneSources.MesReport(true))
                {

                    // mesmain is used only for the source queries; mesreport is used only to look
                    // up, update and insert ctm_count rows.
                    Run(mesmain, mesreport);
                }
            }

        }

        /// <summary>
        /// s1 is fixed to "1", so the backward day-by-day loop is the branch that runs; the else
        /// branch would process yesterday only, once.
        /// </summary>
        private void Run(IDbClient mesmain, IDbClient mesreport)
        {
            // This is today's date at midnight; the first AddDays(-1) inside the loop makes
            // yesterday the first day processed.
            var datetime = DateTime.Now.Date;
            ///源头为1-每一天，为$-第一天
            var s1 = "1";

            if (s1 == "1")
            {
                // num counts consecutive days whose StatisticalData result was not positive; a day
                // with data resets it to zero.
                int num = 0;
                while (true)
                {
                    // This check runs before each day, so a stop request also ends the loop after
                    // a day that returned -1.
                    if (Program.CronBreaking) break;

                    // The window is one whole day, half-open. If today is D, the first pass has
                    // start D-1 00:00:00 and end D 00:00:00, and the query uses >= start and <
                    // end. The next pass moves both bounds back one day.
                    datetime = datetime.AddDays(-1);
                    _startdate = datetime.ToString("yyyy-MM-dd 00:00:00");
                    _enddate = datetime.AddDays(1).ToString("yyyy-MM-dd 00:00:00");
                    var result = StatisticalData(mesmain, mesreport);
                    // StatisticalData returns the number of groups written, 0 for no data or a
                    // caught exception, and -1 when interrupted. Only a positive value counts as a
                    // day with data.
                    if (result > 0)
                    {
                        num = 0;
                    }
                    else
                    {
                        num += 1;
                        // The walk ends on the 31st consecutive empty day. Days that failed with
                        // an exception also count as empty, because they return 0.
                        if (num > 30)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // Yesterday only: start is yesterday 00:00:00 and end is today 00:00:00. The
                // returned count is not used.
                _startdate = datetime.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                _enddate = datetime.ToString("yyyy-MM-dd 00:00:00");
                StatisticalData(mesmain, mesreport);
            }
        }

        /// <summary>
        /// 转义 SQL 字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example a'b becomes a''b. A null value is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 检测结果统计
        /// </summary>
        /// <returns></returns>
        public int StatisticalData(IDbClient mesmain, IDbClient mesreport)
        {
            // Every run logs its window, so a later log line can be matched to the day it belongs
            // to.
            Logger.Write(this, _startdate, _enddate, "Begin");

            try
            {
                // Selects one row per test record in the iv table whose visit time falls in the
                // window. Each row is joined to its CELL component lot, that lot's cell_eff and
                // cell_uop attributes, the supplier, the assembly status, the work order and the
                // workstation. The where clause drops rows with no assembly status or no supplier
                // description. The window strings are inserted directly as literals and come from
                // Run's fixed format.
                var sql_ctm = $@"select 
                              iv.serial_nbr,
                              Pmax , --功率
                              supper.descriptions, --电池片厂家
                              cellatt.attr_value effvalue, --效率
                              cellu.attr_value uopvalue, --功率
                              womfg.cell_qty,
                              workstation.area_code,  --车间
                              womfg.crys_type,--晶体类型
                              womfg.workorder_type--工单类型
                                     -- iv.wks_visit_date,
                                     -- lot.supplier_code,
                                     --lot.part_nbr,
                                     --lot.lot_nbr,
                              from mes_level2_iface.dbo.iv iv
                              left join mes_main.dbo.trace_componnet_lot lot on iv.serial_nbr =lot.serial_nbr and part_type='CELL'
                              LEFT JOIN mes_main.dbo.config_mat_cell_attr cellatt ON cellatt.lot_nbr = lot.lot_nbr and cellatt.part_nbr= lot.part_nbr and cellatt.attr_code='cell_eff' --电池效率
                              LEFT JOIN mes_main.dbo.config_mat_cell_attr cellu ON cellu.lot_nbr = lot.lot_nbr and cellu.part_nbr= lot.part_nbr and cellu.attr_code='cell_uop' --单片功率(W)
                              left join mes_level4_iface.dbo.master_supplier supper on supper.supplier_code = lot.supplier_code   --获取供应商
                              left join mes_main.dbo.assembly_status status on status.serial_nbr=iv.serial_nbr
                              left join mes_main.dbo.wo_mfg womfg on womfg.workorder = status.workorder
                              left join mes_main.[dbo].[config_workstation] workstation on workstation.wks_id = iv.wks_id 
                              where iv.wks_visit_date >='{_startdate}' and iv.wks_visit_date<'{_enddate}'
                               and status.serial_nbr is not null  and supper.descriptions is not  null ";
                // Collapses the detail rows into one row per distinct combination of the seven
                // dimensions. The column aliases are the same names used below to find an existing
                // ctm_count row.
                var sql_ctmgroup = $@"select co.descriptions manufactor, --电池片厂家
                                                 co.effvalue cell_efficiency, --效率
                                                 co.uopvalue  cell_power, --功率
                                                 co.cell_qty cell_num,
                                                 co.area_code work_shop,  --车间
                                                 co.crys_type crystal_type,--晶体类型
                                                 co.workorder_type  work_type
                                          from  ( {sql_ctm} ) co group by co.descriptions, --电池片厂家
                                                   co.effvalue, --效率
                                                   co.uopvalue, --功率
                                                   co.cell_qty,
                                                   co.area_code,  --车间
                                                   co.crys_type,--晶体类型
                                                   co.workorder_type";
                var groupresult = mesmain.Query<CTMCount>(sql_ctmgroup);
                // The grouping query can be long, so a stop request is checked right after it.
                // Returning -1 keeps an interrupted day from counting as a day with data.
                if (Program.CronBreaking) return -1;

                // A day with no groups returns 0, which Run counts toward its 30-day stop limit.
                if (groupresult.IsEmpty())
                {
                    Logger.Write(this, _startdate, _enddate, "查询结果为空。");
                    return 0;
                }

                foreach (var item in groupresult)
                {
                    // Inside the group loop, a stop request throws. The catch below logs it and
                    // returns 0, and groups already written for this day stay written.
                    if (Program.CronBreaking) throw new Exception("CronBreaking");

                    // Narrows the detail query to this group's rows. A non-empty value becomes an
                    // escaped equality test. A null or empty value becomes "= '' or is null",
                    // because GROUP BY puts NULL values in their own group. That test matches both
                    // empty strings and NULLs, so such a group still finds its rows.
                    string sql_ful = sql_ctm;
                    sql_ful += !string.IsNullOrEmpty(item.Manufactor) ? (" and supper.descriptions = '" + SqlText(item.Manufactor) + "'") : (" and (supper.descriptions = '" + item.Manufactor + "' or supper.descriptions is null)");  //电池片厂家
                    sql_ful += !string.IsNullOrEmpty(item.CellEfficiency) ? (" and cellatt.attr_value  = '" + SqlText(item.CellEfficiency) + "'") : (" and (cellatt.attr_value  = '" + item.CellEfficiency + "' or cellatt.attr_value is null )");  //效率
                    sql_ful += !string.IsNullOrEmpty(item.CellPower) ? (" and cellu.attr_value  = '" + SqlText(item.CellPower) + "'") : (" and (cellu.attr_value  = '" + item.CellPower + "' or cellu.attr_value is null) ");  //功率
                    sql_ful += !string.IsNullOrEmpty(item.CellNum) ? (" and womfg.cell_qty = '" + SqlText(item.CellNum) + "'") : (" and (womfg.cell_qty = '" + item.CellNum + "' or womfg.cell_qty is null )");  //片数
                    sql_ful += !string.IsNullOrEmpty(item.WorkShop) ? (" and workstation.area_code = '" + SqlText(item.WorkShop) + "'") : (" and (workstation.area_code = '" + item.WorkShop + "' or workstation.area_code is null)");  //车间(area_code)
                    sql_ful += !string.IsNullOrEmpty(item.CrystalType) ? (" and womfg.crys_type = '" + SqlText(item.CrystalType) + "'") : (" and (womfg.crys_type = '" + item.CrystalType + "' or womfg.crys_type is null)");  //晶体类型
                    sql_ful += !string.IsNullOrEmpty(item.WorkType) ? (" and womfg.workorder_type  = '" + SqlText(item.WorkType) + "'") : (" and (womfg.workorder_type  = '" + item.WorkType + "' or womfg.workorder_type is null)");  //工单类型
                    // These are the group's detail rows. They are copied to a List because FindAll
                    // and Sum are used on them below.
                    var accumulatedata = mesmain.Query<ClassificationData>(sql_ful);
                    if (Program.CronBreaking) return -1;
                    var data = accumulatedata.ToList();

                    var countentity = new CTMCount();
                    countentity.WorkShop = item.WorkShop;
                    countentity.CrystalType = item.CrystalType;
                    // num is half the cell count, using integer division, and TheoreticalPower is
                    // CellPower times num. For example, CellNum 144 gives 72, and CellPower 8.5
                    // then gives 612. An odd count truncates, so 145 also gives 72.
                    var num = (item.CellNum.Int32() / 2).ToString();
                    countentity.CellNum = item.CellNum;
                    countentity.Manufactor = item.Manufactor;
                    countentity.WorkType = item.WorkType;
                    countentity.CellEfficiency = item.CellEfficiency;
                    countentity.CellPower = item.CellPower;
                    countentity.TheoreticalPower = item.CellPower.Decimal() * num.Decimal();
                    // Quantity is the number of detail rows in this group, stored as a string.
                    countentity.Quantity = accumulatedata.Length.ToString();   //片数
                    // The average tested power is the sum of Pmax divided by the row count, or 0
                    // when there are no rows. For example, Pmax values 600 and 610 give 1210 / 2 =
                    // 605.
                    countentity.TestAveragePower = accumulatedata.Length == 0 || countentity.Quantity == "0" ? 0 : (data.Sum(s => s.Pmax)?.Decimal() / (countentity.Quantity.Decimal()));   //平均功率
                    // CTMAverage is the tested average divided by the theoretical power, or 0 when
                    // the theoretical power is 0. Continuing the example, 605 / 612 is about
                    // 0.9886.
                    countentity.CTMAverage = countentity.TheoreticalPower == 0 ? 0 : (countentity.TestAveragePower.Decimal() / countentity.TheoreticalPower.Decimal());  //CTM平均值
                    // The window start is stored as the statistics time. It is also the first
                    // condition in the lookup below, so each day keeps its own rows.
                    countentity.StatisticsTime = this._startdate;  //统计日期

                    // These are half-open bins 5 units wide from 435 to 700, with an open bin
                    // below 435 and another at 700 or more. The bounds must stay contiguous so
                    // each Pmax lands in exactly one bin; for example, 439.9 counts in _435_440
                    // and 440 counts in _440_445.
                    countentity._435 = data.FindAll(s => s.Pmax < 435).Count;  //(-oo-435)
                    countentity._435_440 = data.FindAll(s => s.Pmax >= 435 && s.Pmax < 440).Count;  //[435-440)
                    countentity._440_445 = data.FindAll(s => s.Pmax >= 440 && s.Pmax < 445).Count;  //[440-445)
                    countentity._445_450 = data.FindAll(s => s.Pmax >= 445 && s.Pmax < 450).Count;  //[445-450)
                    countentity._450_455 = data.FindAll(s => s.Pmax >= 450 && s.Pmax < 455).Count;  //[450-455)
                    countentity._455_460 = data.FindAll(s => s.Pmax >= 455 && s.Pmax < 460).Count;  //[455-460)
                    countentity._460_465 = data.FindAll(s => s.Pmax >= 460 && s.Pmax < 465).Count;  //[460-465)
                    countentity._465_470 = data.FindAll(s => s.Pmax >= 465 && s.Pmax < 470).Count;  //[465-470)
                    countentity._470_475 = data.FindAll(s => s.Pmax >= 470 && s.Pmax < 475).Count;  //[470-475)
                    countentity._475_480 = data.FindAll(s => s.Pmax >= 475 && s.Pmax < 480).Count;  //[475-480)
                    countentity._480_485 = data.FindAll(s => s.Pmax >= 480 && s.Pmax < 485).Count;  //[480-485)
                    countentity._485_490 = data.FindAll(s => s.Pmax >= 485 && s.Pmax < 490).Count;  //[485-490)
                    countentity._490_495 = data.FindAll(s => s.Pmax >= 490 && s.Pmax < 495).Count;  //[490-495)
                    countentity._495_500 = data.FindAll(s => s.Pmax >= 495 && s.Pmax < 500).Count;  //[495-500)
                    countentity._500_505 = data.FindAll(s => s.Pmax >= 500 && s.Pmax < 505).Count;  //[500-505)
                    countentity._505_510 = data.FindAll(s => s.Pmax >= 505 && s.Pmax < 510).Count;  //[505-510)
                    countentity._510_515 = data.FindAll(s => s.Pmax >= 510 && s.Pmax < 515).Count;  //[510-515)
                    countentity._515_520 = data.FindAll(s => s.Pmax >= 515 && s.Pmax < 520).Count;  //[515-520)
                    countentity._520_525 = data.FindAll(s => s.Pmax >= 520 && s.Pmax < 525).Count;  //[520-525)
                    countentity._525_530 = data.FindAll(s => s.Pmax >= 525 && s.Pmax < 530).Count;  //[525-530)
                    countentity._530_535 = data.FindAll(s => s.Pmax >= 530 && s.Pmax < 535).Count;  //[530-535)
                    countentity._535_540 = data.FindAll(s => s.Pmax >= 535 && s.Pmax < 540).Count;  //[535-540)
                    countentity._540_545 = data.FindAll(s => s.Pmax >= 540 && s.Pmax < 545).Count;  //[540-545)
                    countentity._545_550 = data.FindAll(s => s.Pmax >= 545 && s.Pmax < 550).Count;  //[545-550)
                    countentity._550_555 = data.FindAll(s => s.Pmax >= 550 && s.Pmax < 555).Count;  //[550-555)
                    countentity._555_560 = data.FindAll(s => s.Pmax >= 555 && s.Pmax < 560).Count;  //[555-560)
                    countentity._560_565 = data.FindAll(s => s.Pmax >= 560 && s.Pmax < 565).Count;  //[560-565)
                    countentity._565_570 = data.FindAll(s => s.Pmax >= 565 && s.Pmax < 570).Count;  //[565-570)
                    countentity._570_575 = data.FindAll(s => s.Pmax >= 570 && s.Pmax < 575).Count;  //[570-575)
                    countentity._575_580 = data.FindAll(s => s.Pmax >= 575 && s.Pmax < 580).Count;  //[575-580)
                    countentity._580_585 = data.FindAll(s => s.Pmax >= 580 && s.Pmax < 585).Count;  //[580-585)
                    countentity._585_590 = data.FindAll(s => s.Pmax >= 585 && s.Pmax < 590).Count;  //[585-590)
                    countentity._590_595 = data.FindAll(s => s.Pmax >= 590 && s.Pmax < 595).Count;  //[590-595)
                    countentity._595_600 = data.FindAll(s => s.Pmax >= 595 && s.Pmax < 600).Count;  //[595-600)
                    countentity._600_605 = data.FindAll(s => s.Pmax >= 600 && s.Pmax < 605).Count;  //[600-605)
                    countentity._605_610 = data.FindAll(s => s.Pmax >= 605 && s.Pmax < 610).Count;  //[605-610)
                    countentity._610_615 = data.FindAll(s => s.Pmax >= 610 && s.Pmax < 615).Count;  //[610-615)
                    countentity._615_620 = data.FindAll(s => s.Pmax >= 615 && s.Pmax < 620).Count;  //[615-620)
                    countentity._620_625 = data.FindAll(s => s.Pmax >= 620 && s.Pmax < 625).Count;  //[620-625)
                    countentity._625_630 = data.FindAll(s => s.Pmax >= 625 && s.Pmax < 630).Count;  //[625-630)
                    countentity._630_635 = data.FindAll(s => s.Pmax >= 630 && s.Pmax < 635).Count;  //[630-635)
                    countentity._635_640 = data.FindAll(s => s.Pmax >= 635 && s.Pmax < 640).Count;  //[635-640)
                    countentity._640_645 = data.FindAll(s => s.Pmax >= 640 && s.Pmax < 645).Count;  //[640-645)
                    countentity._645_650 = data.FindAll(s => s.Pmax >= 645 && s.Pmax < 650).Count;  //[645-650)
                    countentity._650_655 = data.FindAll(s => s.Pmax >= 650 && s.Pmax < 655).Count;  //[650-655)
                    countentity._655_660 = data.FindAll(s => s.Pmax >= 655 && s.Pmax < 660).Count;  //[655-660)
                    countentity._660_665 = data.FindAll(s => s.Pmax >= 660 && s.Pmax < 665).Count;  //[660-665)
                    countentity._665_670 = data.FindAll(s => s.Pmax >= 665 && s.Pmax < 670).Count;  //[665-670)
                    countentity._670_675 = data.FindAll(s => s.Pmax >= 670 && s.Pmax < 675).Count;  //[670-675)
                    countentity._675_680 = data.FindAll(s => s.Pmax >= 675 && s.Pmax < 680).Count;  //[675-680)
                    countentity._680_685 = data.FindAll(s => s.Pmax >= 680 && s.Pmax < 685).Count;  //[680-685)
                    countentity._685_690 = data.FindAll(s => s.Pmax >= 685 && s.Pmax < 690).Count;  //[685-690)
                    countentity._690_695 = data.FindAll(s => s.Pmax >= 690 && s.Pmax < 695).Count;  //[690-695)
                    countentity._695_700 = data.FindAll(s => s.Pmax >= 695 && s.Pmax < 700).Count;  //[695-700)
                    // The top bin has no upper bound, so it takes every Pmax of 700 or more.
                    countentity._700_ = data.FindAll(s => s.Pmax >= 700).Count;  //[700-+oo)

                    // Looks for a row already stored for the same day and the same seven
                    // dimensions. Running a day again then updates that row instead of adding a
                    // second one.
                    var ctmCountSelect = $@"select * from mes_report.dbo.ctm_count where statistics_time =  '{_startdate}'";

                    // These filters follow the same rule as the detail query: an escaped equality
                    // for a non-empty value, and "= '' or is null" otherwise. A group keyed by
                    // NULL therefore finds the row it wrote earlier.
                    ctmCountSelect += !string.IsNullOrEmpty(item.Manufactor) ? (" and manufactor = '" + SqlText(item.Manufactor) + "'") : (" and (manufactor = '" + item.Manufactor + "' or manufactor is null)");  //电池片厂家
                    ctmCountSelect += !string.IsNullOrEmpty(item.CellEfficiency) ? (" and cell_efficiency  = '" + SqlText(item.CellEfficiency) + "'") : (" and (cell_efficiency  = '" + item.CellEfficiency + "' or cell_efficiency is null )");  //效率
                    ctmCountSelect += !string.IsNullOrEmpty(item.CellPower) ? (" and cell_power  = '" + SqlText(item.CellPower) + "'") : (" and (cell_power  = '" + item.CellPower + "' or cell_power is null) ");  //功率
                    ctmCountSelect += !string.IsNullOrEmpty(item.CellNum) ? (" and cell_num = '" + SqlText(item.CellNum) + "'") : (" and (cell_num = '" + item.CellNum + "' or cell_num is null )");  //片数
                    ctmCountSelect += !string.IsNullOrEmpty(item.WorkShop) ? (" and work_shop = '" + SqlText(item.WorkShop) + "'") : (" and (work_shop = '" + item.WorkShop + "' or work_shop is null)");  //车间(area_code)
                    ctmCountSelect += !string.IsNullOrEmpty(item.CrystalType) ? (" and crystal_type = '" + SqlText(item.CrystalType) + "'") : (" and (crystal_type = '" + item.CrystalType + "' or crystal_type is null)");  //晶体类型
                    ctmCountSelect += !string.IsNullOrEmpty(item.WorkType) ? (" and work_type  = '" + SqlText(item.WorkType) + "'") : (" and (work_type  = '" + item.WorkType + "' or work_type is null)");  //工单类型

                    var selectctm = mesreport.Query<CTMCount>(ctmCountSelect);
                    if (selectctm.Length != 0) //更新
                    {
                        // The key of the first match is copied so Update overwrites that row. If
                        // several rows match, only the first one is updated.
                        countentity.Key = selectctm[0].Key;
                        var updctm = mesreport.Update(countentity);
                        // The code treats a non-empty result from Update or Insert as an error
                        // message. It logs that message and moves on to the next group without
                        // stopping the day.
                        if (updctm.NotEmpty())
                        {
                            Logger.Write(this, _startdate, _enddate, "更新失败。", updctm);
                        }
                    }
                    else  //新增
                    {
                        var insctm = mesreport.Insert(countentity);
                        if (insctm.NotEmpty())
                        {
                            Logger.Write(this, _startdate, _enddate, "插入失败。", insctm);
                        }
                    }
                }

                // Returns the number of groups processed. Run treats any positive count as a day
                // with data and resets its empty-day counter.
                return groupresult.Length;
            }
            catch (Exception ex)
            {
                // Any exception, including the stop request thrown above, is logged with its type
                // name and message. The day then returns 0 and is treated as empty.
                Logger.Write(this, _startdate, _enddate, ex.GetType().Name, ex.Message);
                return 0;
            }
        }
    }
}
