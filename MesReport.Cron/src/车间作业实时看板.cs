/*
 * Builds a snapshot of production counts per area, line and sale order from the MES main database
 * and writes it into the report database's salesOrderInfo table. All work runs from the
 * constructor, which opens both database clients and calls StatisticalData. StatisticalData walks
 * the active areas, storing each one in _areaInfo before calling GetAreaInfo. GetAreaInfo loads
 * rows already saved for the current time, then merges the cumulative counts from GetAllsql and
 * the shift-window counts from GetDetailsql into one record per sale order, area, line and shift
 * bounds. Records flagged Saved are inserted and the others are updated.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Apewer;

namespace One.MesReport.Cron
{
    [CronAttribute(240)]
    public class 车间作业实时看板
    {
        /// <summary>
        /// Creation stamp for records built in this run; the constructor overwrites this start
        /// value before any record is made.
        /// </summary>
        DateTime _time = DateTime.Now;
        /// <summary>
        /// The area being processed, shared state: GetAllsql, GetDetailsql and the record fields
        /// all read it, so it must be set before GetAreaInfo runs.
        /// </summary>
        areaInfo _areaInfo = new areaInfo();
        /// <summary>
        /// Creating an instance does the whole job; nothing happens unless a profile name is
        /// configured, and both clients are disposed once every area is processed.
        /// </summary>
        public 车间作业实时看板()
        {
            // New records are stamped eleven minutes before the run, not with the construction
            // time.
            _time = DateTime.Now.AddMinutes(-11);
            if (One.OneProgram.ProfileName.NotEmpty())
            {
                using (Apewer.Source.IDbClient main = One.OneSources.MesMain(true))
                using (Apewer.Source.IDbClient report = One.OneSources.MesReport(true))

                {
                    StatisticalData(main, report);
                }
            }
        }

        /// <summary>
        /// 统计数据
        /// </summary>
        private void StatisticalData(Apewer.Source.IDbClient main, Apewer.Source.IDbClient report)
        {
            // Used as the pallet status that GetAreaInfo filters on when it builds the order
            // totals list; "3" is the default and "1" applies to the profiles listed below.
            string allcode = "3";
            if (One.OneProgram.ProfileName == "dalnorix" || One.OneProgram.ProfileName == "测试" || One.OneProgram.ProfileName == "galvirel" || One.OneProgram.ProfileName == "泰明报表")
            {
                allcode = "1";
            }
            //各区域数据
            string sqlarea = "SELECT area_code,descriptions FROM mes_main.dbo.df_areas WHERE active_flag = '1'";
            // Only areas whose active_flag is '1' are processed; if none match, nothing is read or
            // written.
            List<areaInfo> listarea = main.Query<areaInfo>(sqlarea).ToList();
            foreach (areaInfo item in listarea)
            {
                // Assigned before the call because the SQL builders take the area from _areaInfo,
                // not from the areacode argument.
                _areaInfo = item;
                this.GetAreaInfo(main, report, item.area_code, allcode);

            }
        }

        /// <summary>
        /// 统计当前区域的数据并写入报表库
        /// </summary>
        public bool GetAreaInfo(Apewer.Source.IDbClient main, Apewer.Source.IDbClient report, string areacode, string pallet_status = "3")
        {
            // Shift bounds parsed from the period; records must match them exactly to be reused.
            DateTime st;
            DateTime ed;
            try
            {
                int x = 0;

                // Lists sale orders whose count of pallet rows with the given status differs from
                // OrderData.TotalNum. A sale order with no OrderData row drops out, because
                // comparing against NULL is never true. The status is quoted with single quotes
                // doubled so it stays inside the literal.
                string strsql = $@"select   ab.sale_order SaleOrder,ord.TotalNum from (
                                        select aa.sale_order,count(1) counts from(
                                        select info.sale_order from  mes_main.dbo.pack_pallets pall
                                        left join mes_main.dbo.assembly_status ass on pall.pallet_nbr= ass.pallet_nbr
                                        left join mes_main.dbo.New_WorkOrder_info info on info.workorder= pall.workorder
                                        where pallet_status = '" + (pallet_status ?? "").Replace("'", "''") + @"')aa
                                         GROUP BY aa.sale_order) ab
                                          left join mes_main.dbo.OrderData ord on ord.SaleOrder = ab.sale_order
                                         where ab.counts != ord.TotalNum ORDER BY ord.CreateTime desc";

                List<SaleOrders> orderslist = main.Query<SaleOrders>(strsql).ToList();

                // begin and end come from this period; they bound the shift query and are stored
                // on every new record.
                Period period = Period.Shift();


                string begin = period.BeginLucid;
                string end = period.EndLucid;

                st = Convert.ToDateTime(begin);
                ed = Convert.ToDateTime(end);

                //数据统计SQL
                string sqlall = GetAllsql();

                // Working set of records for this area; rows found in the report table replace it
                // below, and new ones are appended.
                List<salesOrderInfo> data = new List<salesOrderInfo>();
                //检查数据库是否存在当天、当班数据
                string strhasInfo =$@"SELECT  * from mes_report.dbo.salesOrderInfo where classBegin<='{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' and  '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' <=classEnd";
                // Selects saved rows whose class range contains the current clock time. The range
                // check uses DateTime.Now, not the period bounds, and it is not limited to the
                // current area; the Find calls below narrow matches by area and line.
                List<salesOrderInfo> old = report.Query<salesOrderInfo>(strhasInfo).ToList();
                if (old.Count != 0)
                {
                    data = old;
                }
                //统计数据
                using (Apewer.Source.IQuery query = main.Query(sqlall))
                {

                    // Cumulative counts: one row per sale order and line, with one column per
                    // process code.
                    for (int z = query.Rows, index = 0; index < z; index++)
                    {
                        string sale_order = query.Text(index, "sale_order") ?? "";
                        string area_desc = query.Text(index, "descriptions");
                        string line_code = query.Text(index, "line_id");

                        long M10allNum = query.Int64(index, "M10");
                        long M15allNum = query.Int64(index, "M15");
                        long N30allNum = query.Int64(index, "N30");
                        long HELallNum = query.Int64(index, "HEL");
                        long M45allNum = query.Int64(index, "M45");
                        long N60allNum = query.Int64(index, "N60");
                        long P100allNum = query.Int64(index, "P100");
                        long inhouseNumAll = query.Int64(index, "inhouseNum");
                        if (!(sale_order == "" || sale_order == null))
                        {
                            salesOrderInfo salesOrer = new salesOrderInfo();
                            // Reuses an existing record only when sale order, current area, line
                            // and both shift bounds all match; otherwise a fresh record is used.
                            if (data != null && data.Count > 0 && salesOrer.creat_time == null)
                            {
                                salesOrer = data.Find(s => s.saleOrder == sale_order && s.areaCode == this._areaInfo.area_code && s.lineCode == line_code && s.classBegin == st.Lucid() && s.classEnd == ed.Lucid());
                                if (salesOrer == null)
                                {
                                    salesOrer = new salesOrderInfo();
                                }
                            }
                            // A record without a creation time is new, so it gets its identity
                            // fields, is flagged for insert and is added to data. A matched record
                            // keeps its fields and only has its counts overwritten below.
                            if (salesOrer != null && salesOrer.creat_time == null)
                            {
                                salesOrer.Saved = true;
                                salesOrer.saleOrder = sale_order;
                                var order = orderslist.Find(s => s.SaleOrder == sale_order);
                                // Total quantity is taken from the mismatch list; a sale order not
                                // in that list gets 0.
                                salesOrer.saleTotalNum = order == null ? 0 : order.TotalNum;
                                salesOrer.areaCode = _areaInfo.area_code;
                                salesOrer.areaDesc = _areaInfo.descriptions;
                                salesOrer.lineCode = line_code;
                                // lineDesc takes the descriptions column of the query row, which
                                // comes from df_lines, while areaDesc comes from _areaInfo.
                                salesOrer.lineDesc = area_desc;
                                salesOrer.classBegin = Convert.ToDateTime(begin).Lucid();

                                salesOrer.classEnd = Convert.ToDateTime(end).Lucid();
                                salesOrer.creat_time = _time.Lucid();
                                data.Add(salesOrer);
                            }
                            // The *All fields hold the counts with no time limit and are
                            // overwritten on each run.
                            salesOrer.M10All = M10allNum;
                            salesOrer.M15All = M15allNum;
                            salesOrer.N30All = N30allNum;
                            salesOrer.HELAll = HELallNum;
                            salesOrer.M45All = M45allNum;
                            salesOrer.N60All = N60allNum;
                            salesOrer.P100All = P100allNum;
                            salesOrer.inhouseNumAll = inhouseNumAll;
                        }
                    }
                }
                //当班数据
                string sqldeteils = GetDetailsql(begin, end);
                // Shift counts, limited to the half-open window from begin up to but not including
                // end.
                using (Apewer.Source.IQuery query = main.Query(sqldeteils))
                {

                    for (int z = query.Rows, index = 0; index < z; index++)
                    {
                        string sale_order = query.Text(index, "sale_order") ?? "";
                        string area_desc = query.Text(index, "descriptions");
                        string line_code = query.Text(index, "line_id");

                        long M10allNum = query.Int64(index, "M10");
                        long M15allNum = query.Int64(index, "M15");
                        long N30allNum = query.Int64(index, "N30");
                        long HELallNum = query.Int64(index, "HEL");
                        long M45allNum = query.Int64(index, "M45");
                        long N60allNum = query.Int64(index, "N60");
                        long P100allNum = query.Int64(index, "P100");
                        long inhouseNumAll = query.Int64(index, "inhouseNum");
                        if (!(sale_order == "" || sale_order == null))
                        {
                            salesOrderInfo salesOrer = new salesOrderInfo();
                            if (data != null && data.Count > 0 && salesOrer.creat_time == null)
                            {
                                // Matches records on the same keys as the cumulative loop, so both
                                // loops write into one record per sale order, area and line.
                                salesOrer = data.Find(s => s.saleOrder == sale_order && s.areaCode == this._areaInfo.area_code && s.lineCode == line_code && s.classBegin == st.Lucid() && s.classEnd == ed.Lucid());
                                if (salesOrer == null)
                                {
                                    salesOrer = new salesOrderInfo();
                                }
                            }
                            if (salesOrer == null)
                            {
                                salesOrer.Saved = true;

                                salesOrer.areaCode = _areaInfo.area_code;
                                salesOrer.areaDesc = _areaInfo.descriptions;
                                salesOrer.lineCode = line_code;
                                salesOrer.lineDesc = area_desc;
                                salesOrer.classBegin = Convert.ToDateTime(begin).Lucid();
                                salesOrer.classEnd = Convert.ToDateTime(end).Lucid();
                                salesOrer.creat_time = _time.Lucid();
                                data.Add(salesOrer);
                            }
                            // The fields without the All suffix hold counts inside the shift
                            // window.
                            salesOrer.M10 = M10allNum;
                            salesOrer.M15 = M15allNum;
                            salesOrer.N30 = N30allNum;
                            salesOrer.HEL = HELallNum;
                            salesOrer.M45 = M45allNum;
                            salesOrer.N60 = N60allNum;
                            salesOrer.P100 = P100allNum;
                            salesOrer.inhouseNum = inhouseNumAll;

                        }
                    }

                    //统计数据写入
                    foreach (salesOrderInfo item in data)
                    {
                        // Records created in this run carry Saved = true and are inserted; any
                        // record whose Saved is false takes the update branch.
                        if (item.Saved)
                        {
                            // A non-empty result from Insert increments x; the log shows
                            // data.Count minus x, so with 5 records the second such insert logs 3
                            // remaining.
                            if ((report.Insert(item)).NotEmpty())
                            {
                                x++;
                                Apewer.Logger.Write(this, "车间作业实时数据写入成功" + "，" + "剩余" + (data.Count - x) + "条");
                            }
                        }
                        else
                        {
                            // Updated rows get a fresh updateTime; a non-empty result string from
                            // Update is written to the log.
                            item.updateTime = DateTime.Now.Lucid();
                            string result = report.Update(item);
                            if (result.NotEmpty())
                            {
                                Apewer.Logger.Write(this, "MEL更新失败" + result);
                            }


                        }
                    }

                }
                // Reached after every record has been written or logged; failures are not turned
                // into false.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception propagates out through StatisticalData to the constructor, and the
                // remaining areas are not processed.
                throw ex;

            }
        }



        /// <summary>
        /// Builds the cumulative query for the area in _areaInfo, ignoring time. Three sources are
        /// unioned: the latest visit per serial and workstation, pallet membership (pallet status 3
        /// counts as inhouseNum, any other as P100), and HEL records. Work orders are mapped to
        /// sale orders through wo_mfg, and rows with a null or empty sale order are dropped. The
        /// outer MAX(CASE) turns process-code rows into columns, giving 0 for a process with no
        /// row.
        /// </summary>
        public string GetAllsql()
        {
            // Single quotes are doubled so the area code cannot end the SQL literal early.
            string areacode = (_areaInfo.area_code ?? "").Replace("'", "''");
            // Inner counts are grouped per work order, so when one sale order has several work
            // orders on a line, each column takes the largest count: work orders with M10 counts
            // of 4 and 6 yield M10 = 6.
            string strsqlall = $@"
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

select mfg.sale_order, x.process_code,lines.line_id, lines.descriptions, x.qty 
from (

  select asm.workorder, wks.process_code, wks.line_id, count(*) as qty
  from (select max(wks_visit_date) as wks_visit_date, serial_nbr, wks_id from mes_main.dbo.trace_workstation_visit group by serial_nbr, wks_id) visit
  left join mes_main.dbo.assembly_status asm on asm.serial_nbr = visit.serial_nbr
  left join mes_main.dbo.config_workstation wks on visit.wks_id = wks.wks_id
  where wks.area_code = '{areacode}'
  group by asm.workorder, wks.process_code, wks.line_id

  union

  select b.workorder, b.process_code, b.line_id, count(*) as qty
  from (
    select distinct asm.serial_nbr,CASE pack.pallet_status WHEN 3 THEN 'inhouseNum'  ELSE 'P100' END as process_code, asm.workorder, wks.line_id
    from mes_main.dbo.assembly_status asm
    left join mes_main.dbo.pack_pallets pack on asm.pallet_nbr is not null and asm.pallet_nbr <> '' and asm.pallet_nbr = pack.pallet_nbr
    left join mes_main.dbo.config_workstation wks on pack.wks_id = wks.wks_id
    where  wks.area_code = '{areacode}'
  ) b group by b.workorder, b.process_code, b.line_id

  union

  select c.workorder, 'HEL' as process_code, c.line_id, count(*) as qty
  from (
    select el.serial_nbr, asm.workorder, wks.line_id
    from mes_level2_iface.dbo.el el
    left join mes_main.dbo.config_workstation wks on el.wks_id = wks.wks_id
    left join mes_main.dbo.assembly_status asm on asm.serial_nbr = el.serial_nbr
    where el.process_code = 'HEL'   and wks.area_code = '{areacode}'
  ) c group by c.workorder, c.line_id

) x
INNER join mes_main.dbo.df_lines lines on lines.line_id = x.line_id
INNER join mes_main.dbo.wo_mfg mfg on mfg.workorder = x.workorder 
where mfg.sale_order is not null and mfg.sale_order!=''
--order by mfg.sale_order, x.process_code, lines.descriptions
) y GROUP BY y.sale_order,y.descriptions,y.line_id  order by y.sale_order, y.descriptions
";

            return strsqlall;

        }
        /// <summary>
        /// Builds the shift query for the area in _areaInfo. Visits, pack dates and HEL records are
        /// each limited to the window from begin up to but not including end. Each serial is
        /// counted once per process through DISTINCT. The outer pivot matches GetAllsql, so both
        /// result sets share the same column names.
        /// </summary>
        public string GetDetailsql(string begin, string end)
        {
            string areacode = (_areaInfo.area_code ?? "").Replace("'", "''");
            // The bounds are quoted the same way as the area code, because all three are spliced
            // into the SQL as string literals.
            begin = (begin ?? "").Replace("'", "''");
            end = (end ?? "").Replace("'", "''");
            // The inner query already groups by process, sale order and line, so MAX only picks
            // the single count for each process. The left joins to df_lines and wo_mfg still drop
            // rows without a sale order, because of the WHERE filter.
            string strdeteils = $@"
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
select x.process_code, mfg.sale_order,lines.line_id, lines.descriptions, count(*) as qty
from(

  select distinct visit.serial_nbr, wks.process_code, asm.workorder, wks.line_id
  from mes_main.dbo.trace_workstation_visit visit
  left
  join mes_main.dbo.assembly_status asm on asm.serial_nbr = visit.serial_nbr

left
  join mes_main.dbo.config_workstation wks on visit.wks_id = wks.wks_id
  where visit.wks_visit_date >= '{begin}' and visit.wks_visit_date < '{end}' and wks.area_code = '{areacode}'

  union

  select distinct asm.serial_nbr,CASE pack.pallet_status WHEN 3 THEN 'inhouseNum'  ELSE 'P100' END as process_code, asm.workorder, wks.line_id
  from mes_main.dbo.assembly_status asm
  left
  join pack_pallets pack on asm.pallet_nbr is not null and asm.pallet_nbr <> '' and asm.pallet_nbr = pack.pallet_nbr
  left join mes_main.dbo.config_workstation wks on pack.wks_id = wks.wks_id
  where asm.pack_date >= '{begin}' and asm.pack_date < '{end}' and wks.area_code = '{areacode}'

  union

  select distinct el.serial_nbr, 'HEL' as process_code, asm.workorder, wks.line_id
  from mes_level2_iface.dbo.el el
  left
  join mes_main.dbo.config_workstation wks on el.wks_id = wks.wks_id

left
  join mes_main.dbo.assembly_status asm on asm.serial_nbr = el.serial_nbr
  where el.process_code = 'HEL'
  and el.wks_visit_date >= '{begin}' and el.wks_visit_date < '{end}' and wks.area_code = '{areacode}'

) x
left join mes_main.dbo.df_lines lines on lines.line_id = x.line_id
left join mes_main.dbo.wo_mfg mfg on mfg.workorder = x.workorder
where mfg.sale_order is not null and mfg.sale_order!=''
group by x.process_code, mfg.sale_order, lines.descriptions,lines.line_id
--order by mfg.sale_order, lines.descriptions, x.process_code
) y GROUP BY y.sale_order,y.descriptions,y.line_id  order by y.sale_order, y.descriptions
";

            return strdeteils;

        }
    }














}
