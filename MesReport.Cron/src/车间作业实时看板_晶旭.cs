/*
 * Computes per-shift workshop production counts for each active area and stores them in the report
 * database's salesOrderInfo table. For two profiles only, the constructor sets _time eleven
 * minutes back, opens the main and report clients, and calls StatisticalData, which walks the
 * active areas from df_areas. It sets _areaInfo before handling each area, because GetAllsql,
 * GetDetailsql and the row matching in GetAreaInfo all read that field. GetAreaInfo merges two
 * pivoted queries onto the rows already stored for the shift: cumulative counts go into the *All
 * fields and counts inside the current shift into the plain fields. It then inserts or updates
 * those rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.Source;

namespace One.MesReport.Cron
{
    /// <summary>
    ///  定时统计更新车间作业看板信息【晶旭使用】
    /// </summary>
    [Apewer.Cron(60 * 4)]
    public class 车间作业实时看板_晶旭
    {
        /// <summary>
        /// Overwritten in the constructor with the start time minus 11 minutes; that value is
        /// written into creat_time of rows created in this run.
        /// </summary>
        DateTime _time=DateTime.Now;
        /// <summary>
        /// Holds the area being processed; StatisticalData replaces it before each GetAreaInfo
        /// call, so it must be set before the SQL builders run.
        /// </summary>
        areaInfo _areaInfo = new areaInfo();//车间信息

        public 车间作业实时看板_晶旭()
        {
            // Only the telvofen and selvetia profiles run this job; every other profile returns at
            // once and the constructor does nothing.
            if (One.OneProgram.ProfileName != "telvofen" && One.OneProgram.ProfileName != "selvetia")
            {
                return;
            }
            // Example: a run starting at 10:04 stamps new rows with 09:53.
            _time = DateTime.Now.AddMinutes(-11);
            using (var main = OneSources.MesMain())
            using (var report = OneSources.MesReport())
                StatisticalData(main, report);
        }

        private void StatisticalData(Apewer.Source.IDbClient main,Apewer.Source.IDbClient report)
        {
            string pallet_status = "3";
            // Four listed profiles switch the status to "1"; every other profile passes "3" to
            // GetAreaInfo.
            if (OneProgram.ProfileName == "dalnorix" || OneProgram.ProfileName == "测试" || OneProgram.ProfileName == "galvirel" || OneProgram.ProfileName == "泰明报表")
            {
                pallet_status = "1";
            }
            string areaSql = "SELECT area_code,descriptions FROM mes_main.dbo.df_areas WHERE active_flag = '1'";
            // Only areas with active_flag '1' are processed, one at a time, in the order the query
            // returns them.
            var areaInfoList = main.Query<areaInfo>(areaSql).ToList();
            foreach (var area in areaInfoList)
            { 
                _areaInfo = area;
                 GetAreaInfo(main, report, area.area_code, pallet_status);
            }
        }

        /// <summary>
        /// 某个车间数据
        /// </summary>
        /// <param name="areacode"></param>
        /// <param name="pallet_status"></param>
        /// <returns></returns>
        public bool GetAreaInfo(IDbClient main, IDbClient report, string areacode,string pallet_status="3")
        {
            DateTime st, ed;
            try
            {
                int i = 0;
                //工单总数sql
                string wrokorderSql = @"select workorder as SaleOrder,plan_qty as TotalNum
from mes_main.dbo.wo_mfg 
ORDER by create_date desc";
                // All work orders and their plan quantities are loaded once per area call and
                // searched in memory to fill saleTotalNum.
                List<SaleOrders> saleOrdersList = main.Query<SaleOrders>(wrokorderSql).ToList();
                //时间段
                Period where = Period.Shift();
                // Period.Shift() supplies the current shift's bounds as text. The text goes into
                // the time-window SQL, and the parsed st and ed values are used to match stored
                // rows by classBegin and classEnd.
                var begin = where.BeginLucid;
                var end = where.EndLucid;
                // Convert.ToDateTime parses the shift text; text it cannot parse throws and ends
                // the run.
                st = Convert.ToDateTime(begin);
                ed = Convert.ToDateTime(end);
                // 实时数据
                var allsql = GetAllsql();
                //时间段数据
                var detailsql = GetDetailsql(begin, end);

                // 1. 读取最新数据。
                List<salesOrderInfo> dayDatas = new List<salesOrderInfo>();
                // Loads every stored row whose shift span contains the current time, for all
                // areas, by comparing formatted date strings. These rows become the working list,
                // so the save loop below also updates rows that belong to other areas.
                var sqlLive = "SELECT  * from mes_report.dbo.salesOrderInfo where classBegin<='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' and  '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' <=classEnd";
                var dayDatasOld = report.Query<salesOrderInfo>(sqlLive).ToList();//已有数据  //如果刷新频率过快的话可能会出现脏读的数据
                if (dayDatasOld.Count != 0)
                {
                    dayDatas = dayDatasOld;
                }
                using (var execAll = main.Query(allsql))
                {

                    #region 实时统计
                    // The row count is read once into r. Each result row is one sale order on one
                    // line, with one column per process code.
                    for (int r = execAll.Rows, idx = 0; idx < r; ++idx)
                    {
                        var saleOrder = execAll.Text(idx, "sale_order")?? "" ;
                        var lineDec = execAll.Text(idx, "descriptions");
                        var lineCode = execAll.Text(idx, "line_id");
                        var M10All = execAll.Int64(idx, "M10");
                        var M15All = execAll.Int64(idx, "M15");
                        var N30All = execAll.Int64(idx, "N30");
                        var HELAll = execAll.Int64(idx, "HEL");
                        var M45All = execAll.Int64(idx, "M45");
                        var N60All = execAll.Int64(idx, "N60");
                        var P100All = execAll.Int64(idx, "P100");
                        var inhouseNumAll = execAll.Int64(idx, "inhouseNum");
                        if (string.IsNullOrEmpty(saleOrder))
                            continue;
                        salesOrderInfo salesOrderInfo = new salesOrderInfo();
                        if (dayDatas != null && dayDatas.Count > 0 && salesOrderInfo.creat_time == null)//缓存中存在当期同工单当期同线体数据
                        {
                            // Matches on sale order, area, line and the exact shift bounds, so a
                            // new shift, or the same order on another line, gets its own row.
                            salesOrderInfo = dayDatas.Find(s=>s.saleOrder==saleOrder&& s.areaCode == _areaInfo.area_code && s.lineCode == lineCode && s.classBegin == st.Lucid() && s.classEnd == ed.Lucid());
                            if (salesOrderInfo == null)
                                salesOrderInfo = new salesOrderInfo();
                        }
                        // A row that has no creat_time is filled with its identity fields and
                        // marked Saved so the save loop inserts it. It is also added to dayDatas
                        // so the time-window pass can find it.
                        if (salesOrderInfo != null && salesOrderInfo.creat_time == null)//缓存中没有当前车间当前线体当前工单当班的数据，新建
                        {
                            salesOrderInfo.Saved = true;
                            salesOrderInfo.saleOrder = saleOrder;
                            var saleOrderItem = saleOrdersList.Find(s => s.SaleOrder == saleOrder);
                            // The lookup compares against workorder codes. When a work order's
                            // sale order is empty, the SQL uses the workorder itself, so workorder
                            // W1 gives saleOrder W1 and its plan_qty. A non-empty sale order
                            // matches only a work order of the same code; otherwise the total is
                            // 0.
                            salesOrderInfo.saleTotalNum = saleOrderItem == null ? 0 : saleOrderItem.TotalNum;
                            salesOrderInfo.areaCode = _areaInfo.area_code;
                            salesOrderInfo.areaDesc = _areaInfo.descriptions;
                            salesOrderInfo.lineCode = lineCode;
                            salesOrderInfo.lineDesc = lineDec;
                            salesOrderInfo.classBegin = Convert.ToDateTime(begin).Lucid();
                            salesOrderInfo.classEnd = Convert.ToDateTime(end).Lucid();
                            salesOrderInfo.creat_time = _time.Lucid();//根据时间来判断是否为实时数据
                            dayDatas.Add(salesOrderInfo);
                        }
                        // The cumulative counters are overwritten on every run, for new and stored
                        // rows alike, with the latest totals from the query.
                        salesOrderInfo.M10All = M10All;
                        salesOrderInfo.M15All = M15All;
                        salesOrderInfo.N30All = N30All;
                        salesOrderInfo.HELAll = HELAll;
                        salesOrderInfo.M45All = M45All;
                        salesOrderInfo.N60All = N60All;
                        salesOrderInfo.P100All = P100All;
                        salesOrderInfo.inhouseNumAll = inhouseNumAll;
                    }
                    #endregion
                }

                #region 时段统计
                // Counts inside the current shift window, matched with the same key as above, fill
                // the per-shift fields.
                using (var execDetails = main.Query(detailsql))
                {
                    for (int r = execDetails.Rows, idx = 0; idx < r; ++idx)
                    {
                        var saleOrder = execDetails.Text(idx, "sale_order") ?? "";
                        var lineDec = execDetails.Text(idx, "descriptions");
                        var lineCode = execDetails.Text(idx, "line_id");
                        var M10 = execDetails.Int64(idx, "M10");
                        var M15 = execDetails.Int64(idx, "M15");
                        var N30 = execDetails.Int64(idx, "N30");
                        var HEL = execDetails.Int64(idx, "HEL");
                        var M45 = execDetails.Int64(idx, "M45");
                        var N60 = execDetails.Int64(idx, "N60");
                        var P100 = execDetails.Int64(idx, "P100");
                        var inhouseNum = execDetails.Int64(idx, "inhouseNum");

                        if (string.IsNullOrEmpty(saleOrder))
                            continue;
                        salesOrderInfo runTimeData = new salesOrderInfo();
                        if (dayDatas.Count > 0 && runTimeData.creat_time == null)
                        {
                            runTimeData =  dayDatas.Find(s=>s.saleOrder == saleOrder && s.areaCode == _areaInfo.area_code && s.lineCode == lineCode && s.classBegin == st.Lucid() && s.classEnd == ed.Lucid());
                            if (runTimeData == null)
                                runTimeData = new salesOrderInfo();

                        }
                        if (runTimeData == null)
                        {
                            runTimeData.Saved = true;
                            runTimeData.areaCode = _areaInfo.area_code;
                            runTimeData.areaDesc = _areaInfo.descriptions;
                            runTimeData.lineCode = lineCode;
                            runTimeData.lineDesc = lineDec;
                            runTimeData.classBegin = Convert.ToDateTime(begin).Lucid();
                            runTimeData.classEnd = Convert.ToDateTime(end).Lucid();
                            runTimeData.creat_time = _time.Lucid();//根据时间来判断是否为实时数据
                            dayDatas.Add(runTimeData);
                        }
                        // Per-shift counters are replaced, not added to: each run recounts the
                        // whole window from begin to end.
                        runTimeData.M10 = M10;
                        runTimeData.M15 = M15;
                        runTimeData.N30 = N30;
                        runTimeData.HEL = HEL;
                        runTimeData.M45 = M45;
                        runTimeData.N60 = N60;
                        runTimeData.P100 = P100;
                        runTimeData.inhouseNum = inhouseNum;
                    }

                    #region  数据保存
                    // Items with Saved set, such as those created above, are inserted; all others
                    // are updated with a fresh updateTime.
                    foreach (var item in dayDatas)
                    {
                        if (item.Saved)
                        {
                            // An empty result from Insert is taken as success. i counts successes
                            // and the log shows dayDatas.Count minus i, so 2 inserted out of 5
                            // logs 3 remaining.
                            if (report.Insert(item).IsEmpty())
                            {
                                i++;
                                var c = dayDatas.Count - i;
                                Apewer.Logger.Write(this, "车间作业实时数据写入成功，剩余" + c.ToString() + "条");
                            }
                        }
                        else
                        {
                            item.updateTime = DateTime.Now.Lucid();
                            string err = report.Update(item);
                            // Update returns an error text; a non-empty one is logged and the loop
                            // goes on with the next item.
                            if (err.NotEmpty())
                            {
                                Apewer.Logger.Write(this, "MEL更新失败" + err);
                            }
                        }
                    }
                    #endregion
                }
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                // Any exception leaves GetAreaInfo through StatisticalData, which does not catch
                // it, so the remaining areas are skipped for this run.
                throw ex;
            }
        }

        /// <summary>
        ///实时数据
        /// </summary>
        /// <returns></returns>
        public string GetAllsql()
        {
            // Builds the cumulative query for _areaInfo's area with no time limit. Three unioned
            // sources each give workorder, process, line and qty. The first counts the latest
            // visit per serial and workstation under the workstation's process code. The second
            // counts packed serials as inhouseNum when the pallet status is 3 and as P100
            // otherwise, and the third counts el records with process HEL. The outer query maps an
            // empty sale order to the workorder and pivots with MAX(CASE ...) into one row per
            // sale order and line. So two work orders of one sale order with M10 counts 40 and 25
            // on one line yield 40.
            return $@"
select y.sale_order,y.line_id,y.descriptions,
MAX(CASE  WHEN y.process_code ='M10' THEN y.qty ELSE 0 END) as M10,
MAX(CASE  WHEN y.process_code ='M15' THEN y.qty ELSE 0 END) as M15,
MAX(CASE  WHEN y.process_code ='N30' THEN y.qty ELSE 0 END) as N30,
MAX(CASE  WHEN y.process_code ='HEL' THEN y.qty ELSE 0 END) as HEL,
MAX(CASE  WHEN y.process_code ='M45' THEN y.qty ELSE 0 END) as M45,
MAX(CASE  WHEN y.process_code ='N60' THEN y.qty ELSE 0 END) as N60,
MAX(CASE  WHEN y.process_code ='P100' THEN y.qty ELSE 0 END) as P100,
MAX(CASE  WHEN y.process_code ='inhouseNum' THEN y.qty ELSE 0 END) as inhouseNum
from 
(

select case when mfg.sale_order = '' then mfg.workorder else mfg.sale_order end sale_order, x.process_code,lines.line_id, lines.descriptions, x.qty 
from (

  select asm.workorder, wks.process_code, wks.line_id, count(*) as qty
  from (select max(wks_visit_date) as wks_visit_date, serial_nbr, wks_id from mes_main.dbo.trace_workstation_visit group by serial_nbr, wks_id) visit
  left join mes_main.dbo.assembly_status asm on asm.serial_nbr = visit.serial_nbr
  left join mes_main.dbo.config_workstation wks on visit.wks_id = wks.wks_id
  where wks.area_code = '{SqlText(_areaInfo.area_code)}'
  group by asm.workorder, wks.process_code, wks.line_id

  union

  select b.workorder, b.process_code, b.line_id, count(*) as qty
  from (
    select distinct asm.serial_nbr,CASE pack.pallet_status WHEN 3 THEN 'inhouseNum'  ELSE 'P100' END as process_code, asm.workorder, wks.line_id
    from mes_main.dbo.assembly_status asm
    left join mes_main.dbo.pack_pallets pack on asm.pallet_nbr is not null and asm.pallet_nbr <> '' and asm.pallet_nbr = pack.pallet_nbr
    left join mes_main.dbo.config_workstation wks on pack.wks_id = wks.wks_id
    where  wks.area_code = '{SqlText(_areaInfo.area_code)}'
  ) b group by b.workorder, b.process_code, b.line_id

  union

  select c.workorder, 'HEL' as process_code, c.line_id, count(*) as qty
  from (
    select el.serial_nbr, asm.workorder, wks.line_id
    from mes_level2_iface.dbo.el el
    left join mes_main.dbo.config_workstation wks on el.wks_id = wks.wks_id
    left join mes_main.dbo.assembly_status asm on asm.serial_nbr = el.serial_nbr
    where el.process_code = 'HEL'   and wks.area_code = '{SqlText(_areaInfo.area_code)}'
  ) c group by c.workorder, c.line_id

) x
INNER join mes_main.dbo.df_lines lines on lines.line_id = x.line_id
INNER join mes_main.dbo.wo_mfg mfg on mfg.workorder = x.workorder 
where mfg.sale_order is not null --and mfg.sale_order!=''
--order by mfg.sale_order, x.process_code, lines.descriptions
) y GROUP BY y.sale_order,y.descriptions,y.line_id  order by y.sale_order, y.descriptions
";
        }

        /// <summary>
        /// 时段数据
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public string GetDetailsql(string begin, string end)
        {
            // Builds the same pivot, restricted to the half-open window begin <= date < end:
            // visits by wks_visit_date, packing by pack_date, and el records by their own
            // wks_visit_date. Serials are counted distinct per process, work order and line before
            // the pivot. Work orders without a matching wo_mfg row drop out through the sale_order
            // not null filter.
            return $@"
select y.sale_order,y.line_id,y.descriptions,
MAX(CASE  WHEN y.process_code ='M10' THEN y.qty ELSE 0 END) as M10,
MAX(CASE  WHEN y.process_code ='M15' THEN y.qty ELSE 0 END) as M15,
MAX(CASE  WHEN y.process_code ='N30' THEN y.qty ELSE 0 END) as N30,
MAX(CASE  WHEN y.process_code ='HEL' THEN y.qty ELSE 0 END) as HEL,
MAX(CASE  WHEN y.process_code ='M45' THEN y.qty ELSE 0 END) as M45,
MAX(CASE  WHEN y.process_code ='N60' THEN y.qty ELSE 0 END) as N60,
MAX(CASE  WHEN y.process_code ='P100' THEN y.qty ELSE 0 END) as P100,
MAX(CASE  WHEN y.process_code ='inhouseNum' THEN y.qty ELSE 0 END) as inhouseNum
from 
(
select x.process_code,case when mfg.sale_order = '' then mfg.workorder else mfg.sale_order end sale_order,lines.line_id, lines.descriptions, count(*) as qty
from(

  select distinct visit.serial_nbr, wks.process_code, asm.workorder, wks.line_id
  from mes_main.dbo.trace_workstation_visit visit
  left
  join mes_main.dbo.assembly_status asm on asm.serial_nbr = visit.serial_nbr

left
  join mes_main.dbo.config_workstation wks on visit.wks_id = wks.wks_id
  where visit.wks_visit_date >= '{SqlText(begin)}' and visit.wks_visit_date < '{SqlText(end)}' and wks.area_code = '{SqlText(_areaInfo.area_code)}'

  union

  select distinct asm.serial_nbr,CASE pack.pallet_status WHEN 3 THEN 'inhouseNum'  ELSE 'P100' END as process_code, asm.workorder, wks.line_id
  from mes_main.dbo.assembly_status asm
  left
  join pack_pallets pack on asm.pallet_nbr is not null and asm.pallet_nbr <> '' and asm.pallet_nbr = pack.pallet_nbr
  left join mes_main.dbo.config_workstation wks on pack.wks_id = wks.wks_id
  where asm.pack_date >= '{SqlText(begin)}' and asm.pack_date < '{SqlText(end)}' and wks.area_code = '{SqlText(_areaInfo.area_code)}'

  union

  select distinct el.serial_nbr, 'HEL' as process_code, asm.workorder, wks.line_id
  from mes_level2_iface.dbo.el el
  left
  join mes_main.dbo.config_workstation wks on el.wks_id = wks.wks_id

left
  join mes_main.dbo.assembly_status asm on asm.serial_nbr = el.serial_nbr
  where el.process_code = 'HEL'
  and el.wks_visit_date >= '{SqlText(begin)}' and el.wks_visit_date < '{SqlText(end)}' and wks.area_code = '{SqlText(_areaInfo.area_code)}'

) x
left join mes_main.dbo.df_lines lines on lines.line_id = x.line_id
left join mes_main.dbo.wo_mfg mfg on mfg.workorder = x.workorder
where mfg.sale_order is not null --and mfg.sale_order!=''
group by x.process_code,mfg.workorder,mfg.sale_order, lines.descriptions,lines.line_id
--order by mfg.sale_order, lines.descriptions, x.process_code
) y GROUP BY y.sale_order,y.descriptions,y.line_id  order by y.sale_order, y.descriptions
";
        }  

        /// <summary>
        /// 转义 SQL 字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so a value can sit inside a quoted SQL literal, for
            // example A'1 becomes A''1. Null stays null and interpolates as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
