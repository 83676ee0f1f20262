/*
 * Builds MES report data by running SQL text against one database client that the object holds for
 * its whole lifetime. OrderWorking gathers a single order's header, product model, completion rate
 * and yield through separate queries, and only the first row of each result is used.
 * GetWeekSaleOrder lists recent orders or work orders with packed counts, then attaches cell and
 * module type taken from work-order attributes. Both methods pick their SQL by comparing
 * One.OneProgram.ProfileName, which also decides whether an order is keyed by sale order or by
 * work order. Order and work-order values placed in SQL pass through SqlText, and Dispose releases
 * the client.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Excel;

using Source = Apewer.Source;


using Model = One.MesReport.Model;

namespace One.MesReport.Statistics
{
    /// <summary>
    /// Each instance owns one client for all its queries, so it is meant to be created, used for a
    /// few report calls, and then disposed.
    /// </summary>
    public class DataService : System.IDisposable
    {
        /// <summary>
        /// Set once by a constructor and never reassigned; every query in the class goes through
        /// it.
        /// </summary>
        private Apewer.Source.IDbClient source;

        /// <summary>
        /// 获取引用。
        /// </summary>
        public Apewer.Source.IDbClient Source
        {
            get { return source; }
        }

        /// <summary>
        /// 创建数据服务实例。
        /// </summary>
        public DataService()
        {
            // With no argument the client comes from One.OneSources.MesMain; the meaning of the
            // true flag isn't shown here.
            source = One.OneSources.MesMain(true);
        }

        /// <summary>
        /// 创建数据服务实例。
        /// </summary>
        public DataService(Apewer.Source.IDbClient mes_main)
        {
            // A null argument falls back to the same default client as the parameterless
            // constructor, so source is only null if that call returns null.
            source = mes_main == null ? One.OneSources.MesMain(true) : mes_main;
        }

        /// <summary>
        /// Keeps the accessor's Source client rather than the accessor itself, so disposing this
        /// service disposes that client.
        /// </summary>
        public DataService(One.OneAccessor mes_main)
        {
            source = mes_main == null ? One.OneSources.MesMain(true) : mes_main.Source;
        }

        /// <summary>
        /// 析构。
        /// </summary>
        public void Dispose()
        {
            // Disposes whatever client is held, including one handed in by the caller, so the
            // caller must not use that client afterwards.
            source?.Dispose();
        }

        /// <summary>
        /// Returns null when the header query finds no row; otherwise it fills productType,
        /// workingYield and orderYield on the first row and returns it. The default header query
        /// starts from OrderData by sale order, takes the top 1 assembly row ordered by pack_date
        /// (in SQL Server NULL pack dates sort first), and reaches the line description through
        /// pallet, workstation and line, falling back to a fixed label when no line matches.
        /// </summary>
        public Model.WordingSaleorder OrderWorking(string saleOrder)
        {
            //工单车间信息

            string sql_order = @"select  a.SaleOrder,a.workorder,d.crys_type_desc, a.PowerGear ,a.SaleNum,ISNULL(g.descriptions, '一线') as descriptions,a.DeliveryDate 
											FROM(select top 1 b.product_code,c.SaleOrder,b.workorder,c.SaleNum,c.DeliveryDate,a.pallet_nbr,c.PowerGear from OrderData c
			                                   left join wo_mfg b on b.sale_order = c.SaleOrder
			                                   left join  assembly_status a on a.workorder = b.workorder
			                                   where c.SaleOrder='" + SqlText(saleOrder) + "' ORDER BY a.pack_date	) a  left join config_products d on d.product_code = a.product_code left join pack_pallets e on e.pallet_nbr = a.pallet_nbr  left join config_workstation f on e.wks_id = f.wks_id left join df_lines g on g.line_id = f.line_id";
            // In these profiles the argument is a work order. Each profile in this list also gets
            // its completion and yield queries replaced further down, so none of them reaches the
            // OrderData-keyed default queries.
            if (One.OneProgram.ProfileName == "selvetia" || One.OneProgram.ProfileName == "telvofen" || One.OneProgram.ProfileName == "alralor" || One.OneProgram.ProfileName == "sellator" || One.OneProgram.ProfileName == "norvanix" || One.OneProgram.ProfileName == "jalvirio" || One.OneProgram.ProfileName == "bribelix" || One.OneProgram.ProfileName == "旭合100" || One.OneProgram.ProfileName == "norririo")
            {

                // The work order is returned in the SaleOrder column. plan_qty stands in for
                // SaleNum, create_date for DeliveryDate, and the gear comes from NormalGear, so
                // the model's fields keep their names whichever key is used.
                sql_order = @"select  a.workorder as SaleOrder,a.workorder,d.crys_type_desc, a.PowerGear ,a.SaleNum,ISNULL(g.descriptions, '一线') as descriptions,a.DeliveryDate 
											FROM(select top 1 wo.product_code,wo.sale_order AS SaleOrder,wo.workorder,wo.plan_qty AS SaleNum,wo.create_date AS DeliveryDate,a.pallet_nbr,ng.Gear AS PowerGear from wo_mfg wo
			                                   left join  assembly_status a on a.workorder = wo.workorder
												 LEFT JOIN  NormalGear ng on ng.WorkOrder = wo.workorder
			                                   where wo.workorder='" + SqlText(saleOrder) + "' ORDER BY a.pack_date	) a  left join config_products d on d.product_code = a.product_code left join pack_pallets e on e.pallet_nbr = a.pallet_nbr  left join config_workstation f on e.wks_id = f.wks_id left join df_lines g on g.line_id = f.line_id";


            }


            // Only order[0] is read from here on; any further rows the query returns are ignored.
            var order = source.Query<Model.WordingSaleorder>(sql_order, null);
            // An empty result ends the method with null before any follow-up query runs, so
            // callers must check for null.
            if (order.Count() == 0)
            {
                return null;
            }
            //产品型号
            string sql_productType = "select prd.mod_spec_value from config_products prd left join wo_mfg wo on wo.product_code = prd.product_code where wo.workorder = '" + SqlText(order[0].workorder) + "'";
            // Filled from the first cell of a separate lookup through the order's work order.
            order[0].productType = source.Cell(sql_productType);

            //工单完成率
            string sql_working = @"select sum(z.serial_nbr_d)*100.0/z.SaleNum  from (
                                        select  DISTINCT(c.serial_nbr) serial_nbr_c, a.SaleNum, CASE WHEN c.pallet_nbr is null THEN 0 ELSE 1 END as serial_nbr_d from OrderData a
                                        left join wo_mfg b on a.SaleOrder= b.sale_order
                                        left join assembly_status c on c.workorder = b.workorder 
                                 where a.SaleOrder ='" + SqlText(order[0].SaleOrder) + @"' and c.process_idx>1  ) z GROUP BY z.SaleNum	";

            // The profile sets of the three replacement blocks below don't overlap, so each
            // profile runs either the default completion query or exactly one replacement. The
            // default counts, per distinct serial with process_idx above 1, 1 when it has a
            // pallet, and divides by SaleNum; for example 450 palletized serials of a 500-unit
            // order gives 90.0.
            if (One.OneProgram.ProfileName == "泰明报表")
            {
                // Only assembly rows with process code M45 or M15 are joined. serial_nbr_d is the
                // count of such rows per serial, so a serial with rows at both codes adds 2 to the
                // sum before division by SaleNum.
                sql_working = @"select sum(z.serial_nbr_d)*100.0/z.SaleNum  from (
                                        select  DISTINCT(c.serial_nbr) serial_nbr_c, a.SaleNum, count(c.serial_nbr)  as serial_nbr_d from OrderData a
                                        left join wo_mfg b on a.SaleOrder= b.sale_order
                                        left join (select * from assembly_status  where process_code in('M45','M15'))c on c.workorder = b.workorder
                                 where a.SaleOrder ='" + SqlText(order[0].SaleOrder) + @"'   GROUP BY c.serial_nbr,a.SaleNum) z GROUP BY z.SaleNum";

            }

            // Profiles listed here key the completion rate on the work order and use plan_qty as
            // the denominator. The alralor and 旭合100 profiles are handled separately below, so
            // they are left out of this list.
            if (One.OneProgram.ProfileName == "selvetia" || One.OneProgram.ProfileName == "telvofen" || One.OneProgram.ProfileName == "sellator" || One.OneProgram.ProfileName == "norvanix" || One.OneProgram.ProfileName == "jalvirio" || One.OneProgram.ProfileName == "bribelix" || One.OneProgram.ProfileName == "norririo")
            {
                // Same per-serial pallet flag as the default, but it filters by work order and
                // divides by plan_qty; for example 180 palletized serials with plan_qty 200 gives
                // 90.0.
                sql_working = @"select sum(z.serial_nbr_d)*100.0/z.SaleNum  from (
                                        select  DISTINCT(c.serial_nbr) serial_nbr_c, b.plan_qty AS SaleNum, CASE WHEN c.pallet_nbr is null THEN 0 ELSE 1 END as serial_nbr_d from wo_mfg b
                                        left join assembly_status c on c.workorder = b.workorder 
                                 where b.workorder ='" + SqlText(order[0].workorder) + @"' and c.process_idx>1  ) z GROUP BY z.SaleNum	";

            }

            if (One.OneProgram.ProfileName == "alralor" || One.OneProgram.ProfileName == "旭合100")
            {
                // Writes the query text to the log before and after the replacement, so both
                // versions can be compared from the log.
                Apewer.Logger.Write(20241204, LogPriority.Information, LogStatus.Unknow, "", "", "", "晶旭目前的sql" + sql_working);

                // Palletized serials of the work order times 100, divided by the distinct serials
                // of that work order that visited process M15, rounded to two decimals. For
                // example 180 over 200 gives 90.00. NULLIF turns a zero divisor into NULL instead
                // of a division error.
                sql_working = @"SELECT 
                                CAST(
                                    ROUND(
                                        (SELECT COUNT(serial_nbr) FROM assembly_status WHERE pallet_nbr IS NOT NULL AND workorder = '" + SqlText(order[0].workorder) + @"') * 100.0 / 
                                        NULLIF((SELECT COUNT(DISTINCT a.serial_nbr) FROM trace_workstation_visit a 
                                        LEFT JOIN assembly_status b ON a.serial_nbr = b.serial_nbr 
                                        WHERE b.workorder = '" + SqlText(order[0].workorder) + @"' AND a.ProcessCode = 'M15'), 0),
                                    2) AS DECIMAL(10,2)
                                ) AS 完成率";

                Apewer.Logger.Write(20241204, LogPriority.Information, LogStatus.Unknow, "", "", "", "晶旭目前的sql完整" + sql_working);

            }
            // The query result is disposed as soon as its value has been read.
            using (var a = source.Query(sql_working, null))
            {
                // The first value is read as a number and stored as text with two decimals, so
                // 87.5 becomes "87.50".
                order[0].workingYield = a.Double().ToString("0.00");
            }

            //良率
            string sql_rate = @"select sum(z.serial_nbr_d)*100.0/sum(z.num) ---,sum(z.serial_nbr_d),sum(z.num) 
                                        from (
                                        select  DISTINCT(c.serial_nbr) serial_nbr_c, 1 num, CASE WHEN d.serial_nbr is null THEN 1 ELSE 0 END as serial_nbr_d from OrderData a
                                        left join wo_mfg b on a.SaleOrder= b.sale_order
                                        left join assembly_status c on c.workorder = b.workorder
                                        left join  defects d on d.serial_nbr = c.serial_nbr
                                 where a.SaleOrder ='" + SqlText(order[0].SaleOrder) + @"' and c.process_idx>1  ) z GROUP BY z.num";

            // As with completion, these profile sets don't overlap, so at most one replacement
            // applies. The default yield gives each distinct serial with process_idx above 1 the
            // value 1 when it has no defects row, and divides the sum by the serial count; for
            // example 480 of 500 clean serials gives 96.0.
            if (One.OneProgram.ProfileName == "selvetia" || One.OneProgram.ProfileName == "telvofen" || One.OneProgram.ProfileName == "sellator" || One.OneProgram.ProfileName == "norvanix" || One.OneProgram.ProfileName == "bribelix" || One.OneProgram.ProfileName == "norririo")
            {
                // Same defect-free share as the default, but selected by work order instead of
                // through OrderData.
                sql_rate = @"select sum(z.serial_nbr_d)*100.0/sum(z.num) ---,sum(z.serial_nbr_d),sum(z.num) 
                                        from (select  DISTINCT(c.serial_nbr) serial_nbr_c, 1 num, CASE WHEN d.serial_nbr is null THEN 1 ELSE 0 END as serial_nbr_d from wo_mfg b
                                        left join assembly_status c on c.workorder = b.workorder
                                        left join  defects d on d.serial_nbr = c.serial_nbr
                                 where b.workorder ='" + SqlText(order[0].workorder) + @"' and c.process_idx>1  ) z GROUP BY z.num";

            }

            // For this profile yield is the share of grade-A serials among those with HEL records
            // in the el table of the mes_level2_iface database. The CASE returns 0 when no serial
            // matches instead of dividing by zero, so 0 of 0 yields 0 and 95 of 100 yields 95.
            if (One.OneProgram.ProfileName == "sylerex")
            {
                Apewer.Logger.Write(20250530, LogPriority.Information, LogStatus.Unknow, "", "", "", "泉为旧的sql" + sql_rate);

                sql_rate = @"WITH FirstQuery AS (
    SELECT COUNT(DISTINCT a.serial_nbr) as first_count
		FROM (SELECT serial_nbr,Max(wks_visit_date) wks_visit_date from mes_level2_iface.dbo.el GROUP BY serial_nbr) a
		LEFT JOIN mes_level2_iface.dbo.el b on a.serial_nbr = b.serial_nbr
		LEFT JOIN mes_main.dbo.assembly_status c on a.serial_nbr = c.serial_nbr
		WHERE b.process_code = 'HEL' AND c.final_grade = 'A' AND c.workorder = '" + SqlText(order[0].workorder) + @"'
),
SecondQuery AS (
    SELECT COUNT(DISTINCT a.serial_nbr) as second_count
		FROM (SELECT serial_nbr,Max(wks_visit_date) wks_visit_date from mes_level2_iface.dbo.el GROUP BY serial_nbr) a
		LEFT JOIN mes_level2_iface.dbo.el b on a.serial_nbr = b.serial_nbr
		LEFT JOIN mes_main.dbo.assembly_status c on a.serial_nbr = c.serial_nbr
		WHERE b.process_code = 'HEL' AND c.workorder = '" + SqlText(order[0].workorder) + @"'
)
SELECT 
case WHEN SecondQuery.second_count = 0
THEN 0 
else
CAST(FirstQuery.first_count as FLOAT)*100/SecondQuery.second_count
END
AS difference
FROM FirstQuery, SecondQuery";

                Apewer.Logger.Write(20250530, LogPriority.Information, LogStatus.Unknow, "", "", "", "泉为新的sql" + sql_rate);
            }

            if (One.OneProgram.ProfileName == "jalvirio")
            {
                Apewer.Logger.Write(20241204, LogPriority.Information, LogStatus.Unknow, "", "", "", "seg目前的sql" + sql_rate);
                // Yield here is A-grade serials over packed serials, both counted on pallets with
                // pallet_status above 0. For example 190 of 200 gives 95.00, and NULLIF makes the
                // result NULL when nothing is packed.
                sql_rate = @"SELECT CAST( ROUND( (A级数量 * 100.0 / NULLIF(已包装数量, 0)), 2 ) AS DECIMAL(10, 2) ) AS 良率
FROM ( SELECT
      ( SELECT COUNT(a.serial_nbr)
        FROM assembly_status a
          LEFT JOIN pack_pallets b ON a.pallet_nbr = b.pallet_nbr
        WHERE a.workorder = '" + SqlText(order[0].workorder) + @"' AND b.pallet_status > 0
      ) AS 已包装数量,
      ( SELECT COUNT(a.serial_nbr)
        FROM assembly_status a
          LEFT JOIN pack_pallets b ON a.pallet_nbr = b.pallet_nbr
        WHERE a.workorder = '" + SqlText(order[0].workorder) + @"'
          AND b.pallet_status > 0
          AND a.final_grade = 'A'
      ) AS A级数量
  ) AS sub";
                Apewer.Logger.Write(20241204, LogPriority.Information, LogStatus.Unknow, "", "", "", "seg目前的sql完整" + sql_rate);

            }


            if (One.OneProgram.ProfileName == "alralor" || One.OneProgram.ProfileName == "旭合100")
            {
                // Counts distinct serials of the work order present in the iv table of the
                // mes_level2_iface database. The A-grade share of that count is rounded to two
                // decimals, and NULLIF gives NULL when none are present.
                sql_rate = @"SELECT 
                            CAST(
                                ROUND(
                                    (SELECT COUNT(DISTINCT a.serial_nbr) FROM mes_level2_iface.dbo.iv a 
                                    LEFT JOIN assembly_status b ON a.serial_nbr = b.serial_nbr 
                                    WHERE b.workorder = '" + SqlText(order[0].workorder) + @"' AND b.final_grade = 'A') * 100.0 / 
                                    NULLIF((SELECT COUNT(DISTINCT a.serial_nbr) FROM mes_level2_iface.dbo.iv a 
                                    LEFT JOIN assembly_status b ON a.serial_nbr = b.serial_nbr 
                                    WHERE b.workorder = '" + SqlText(order[0].workorder) + @"'), 0),
                                2) AS DECIMAL(10,2)
                            ) AS 良率
                            ";
                Apewer.Logger.Write(20241204, LogPriority.Information, LogStatus.Unknow, "", "", "", "晶旭目前的sql完整" + sql_rate);


            }
            using (var a = source.Query(sql_rate, null))
            {
                // Formatted like workingYield: a number with two decimals.
                order[0].orderYield = a.Double().ToString("0.00");
            }

            // The same object returned by the header query, now carrying the three values filled
            // in above.
            return order[0];
        }

        /// <summary>
        /// May return null: when the profile's query yields nothing, weekSale stays null and the
        /// loop below is skipped. It returns an empty array when the first work-order lookup of a
        /// branch finds no rows.
        /// </summary>
        public Model.WeekSaleOrderInfo[] GetWeekSaleOrder()
        {
            var dtThis = DateTime.Now;
            dtThis = dtThis.AddMonths(-1);
            // The first day of last month in yyyy-MM-01 form; for example a run in March gives the
            // first of February. Only the first profile branch uses it, to filter on DeliveryDate.
            var start_time = dtThis.ToString("yyyy-MM-01");
            // Lower bound for the pack, visit or create dates that select this week's work orders
            // in the other branches; the exact date comes from Period.GetMondayDate.
            var t_start = Period.GetMondayDate();

            Model.WeekSaleOrderInfo[] weekSale = null;
            Model.WeekSaleOrderInfo[] retSerial = new Model.WeekSaleOrderInfo[0];
            Model.WeekSaleOrderInfo[] retSerialM45 = new Model.WeekSaleOrderInfo[0];
            // The column exported as sale_order by the attribute query below. It must match what
            // each branch puts into SaleOrder, so the workorder-keyed branches switch it to
            // a.workorder.
            var attrKey = "c.sale_order";


            Apewer.Logger.Write(new string[] { "one配置", One.OneProgram.ProfileName });
            // Each branch first collects work orders and returns an empty array when there are
            // none, so the IN lists built from them are never empty.
            switch (One.OneProgram.ProfileName)
            {
                case "sylerex":
                case "安徽泉为":
                    // This branch takes every work order in assembly_status except one fixed
                    // value, with no weekly bound; the date limit comes from DeliveryDate further
                    // down.
                    var mom_Workorder = "select distinct workorder from assembly_status where workorder <>'QW20230209-001'";
                    var mom_Workorder_array = source.Column(mom_Workorder, true);
                    if (mom_Workorder_array.IsEmpty())
                    { return new Model.WeekSaleOrderInfo[0]; }

                    // Counts serials with status S at process P01 per sale order. The loop below
                    // adds these counts to productNum for one of the two profiles that share this
                    // branch.
                    var sql_P01 = @"select count(a.serial_nbr) as productNum,b.sale_order as SaleOrder from assembly_status a 
                             left join wo_mfg b 
                             on a.workorder = b.workorder
                             where a.serial_status='S' and a.process_code = 'P01' and b.workorder in ('" + SqlText(mom_Workorder_array).Join("', '", false) + @"')
                             GROUP BY b.sale_order";
                    retSerial = source.Query<Model.WeekSaleOrderInfo>(sql_P01, null);
                    // Counts serials with status S at any process other than P01 per sale order.
                    // The loop below subtracts these counts from SaleNum.
                    var sql_notP01 = @"select count(a.serial_nbr) as productNum,b.sale_order as SaleOrder from assembly_status a 
                             left join wo_mfg b 
                             on a.workorder = b.workorder
                             where a.serial_status='S' and a.process_code != 'P01' and b.workorder in ('" + SqlText(mom_Workorder_array).Join("', '", false) + @"')
                             GROUP BY b.sale_order";
                    retSerialM45 = source.Query<Model.WeekSaleOrderInfo>(sql_notP01, null);
                    //获取数据
                    var sql_WeekSaleOrder = @"
select
    ord.saleorder as SaleOrder,
    ord.Customer as Customer,
    ord.DeliveryDate as BeginTime,
    --info.plan_date as BeginTime,
    ord.salenum as SaleNum,
    prd.crys_type_desc as crys_type_desc,
     SUM(CASE WHEN ser.pallet_nbr is not null THEN 1 else 0 END) as productNum
from wo_mfg wo
left join orderdata ord on ord.saleorder = wo.sale_order
left join config_products prd on prd.product_code = ord.productcode
left join assembly_status ser on ser.workorder = wo.workorder
where wo.workorder in ('" + SqlText(mom_Workorder_array).Join("', '", false) + @"')
and ord.saleorder is not null and ord.saleorder!='HYBDN132-720'  and ser.pallet_nbr is not null and ord.DeliveryDate>='" + start_time + @"'
group by ord.saleorder, ord.Customer, ord.DeliveryDate, ord.salenum, prd.crys_type_desc
having SUM(CASE WHEN ser.pallet_nbr is not null THEN 1 else 0 END) != '0'
order by ord.saleorder
";

                    // The main query counts only palletized serials, keeps orders with a
                    // DeliveryDate on or after start_time, and drops one fixed sale order.
                    weekSale = source.Query<Model.WeekSaleOrderInfo>(sql_WeekSaleOrder, null);
                    break;
                case "泰明报表":
                    //取出所有本周入库的工单号 入库窗口为N60
                    var sql_WeekWorkorder = "select distinct workorder from assembly_status a left join  [mes_main].[dbo].[trace_workstation_visit] b on a.serial_nbr = b.serial_nbr left join mes_main.dbo.config_workstation c on c.wks_id = b.wks_id where  1=1 and c.process_code = 'N60' and b.wks_visit_date > '" + t_start.Sql() + "'";
                    // These work orders are those with a workstation visit at process N60 after
                    // t_start.
                    var WeekWorkorder_array = source.Column(sql_WeekWorkorder, true);
                    if (WeekWorkorder_array.IsEmpty())
                    { return new Model.WeekSaleOrderInfo[0]; }
                    // productNum here counts assembly rows at process M15, without a pallet
                    // condition, and Customer isn't selected.
                    var sql_m15 = @"select
    ord.saleorder as SaleOrder,
    --ord.Customer as Customer,
    ord.begintime as BeginTime,
    ord.salenum as SaleNum,
    prd.crys_type_desc as crys_type_desc,
     SUM(CASE WHEN ser.process_code ='M15' THEN 1 else 0 END) as productNum
from wo_mfg wo
left
join orderdata ord on ord.saleorder = wo.sale_order
left
join config_products prd on prd.product_code = ord.productcode
left
join assembly_status ser on ser.workorder = wo.workorder
where wo.workorder in ('" + SqlText(WeekWorkorder_array).Join("', '", false) + @"')
and ord.saleorder is not null and ord.saleorder != 'HYBDN132-720' 
                group by ord.saleorder, ord.begintime, ord.salenum, prd.crys_type_desc
                order by ord.saleorder";
                    weekSale = source.Query<Model.WeekSaleOrderInfo>(sql_m15, null);
                    break;
                case "selvetia":
                case "telvofen":
                case "alralor":
                case "norvanix":
                case "norririo":
                case "jalvirio":
                case "bribelix":
                case "旭合100":
                    Apewer.Logger.Write(20241204, LogPriority.Information, LogStatus.Unknow, "", "", "", "目前的sql" + t_start.Sql());
                    // These profiles report per work order, so the attribute join must match on
                    // the work order too.
                    attrKey = "a.workorder";

                    // Open work orders (wo_status O) with a pack date after t_start.
                    var sql_WeekWorkorder1 = @"select distinct a.workorder from assembly_status a 
                                LEFT JOIN wo_mfg b ON a.workorder = b.workorder
                                where a.pack_date > '" + t_start.Sql() + @"'
                                AND b.wo_status='O'";
                    var WeekWorkorder_array1 = source.Column(sql_WeekWorkorder1, true);
                    if (WeekWorkorder_array1.IsEmpty())
                    { return new Model.WeekSaleOrderInfo[0]; }

                    // The work order is returned as SaleOrder and plan_qty as SaleNum, with
                    // productNum counting palletized serials. Work orders without a wo_mfg row are
                    // dropped inside the subquery.
                    var sql_order1 = @"
select
    x.workorder as SaleOrder,
    info.plan_date as BeginTime,
    wo.plan_qty as SaleNum,
    prd.crys_type_desc as crys_type_desc,
	x.productNum
from (
    select
        ser.workorder,
        SUM(CASE WHEN ser.pallet_nbr is not null  THEN 1 else 0 END) as productNum
    from assembly_status ser
    left join wo_mfg wo on ser.workorder = wo.workorder
    where ser.workorder in ('" + SqlText(WeekWorkorder_array1)?.Join("', '", false) + @"')
    and wo.workorder is not null and ser.pallet_nbr is not null
    group by ser.workorder
) x
left join wo_mfg wo on wo.workorder = x.workorder
left join new_workorder_info info on info.workorder = wo.workorder
left join config_products prd on prd.product_code = wo.product_code
order by x.workorder
";
                    weekSale = source.Query<Model.WeekSaleOrderInfo>(sql_order1, null);
                    break;
                case "sellator":
                    // Keyed by work order like the branch above.
                    attrKey = "a.workorder";
                    // Differs from the branch above by selecting on create_date instead of
                    // pack_date.
                    var sql_WeekWorkorder2 = @"select distinct a.workorder from assembly_status a 
                                LEFT JOIN wo_mfg b ON a.workorder = b.workorder
                                where a.create_date > '" + t_start.Sql() + @"'
                                AND b.wo_status='O'";
                    var WeekWorkorder_array2 = source.Column(sql_WeekWorkorder2, true);
                    if (WeekWorkorder_array2.IsEmpty())
                    { return new Model.WeekSaleOrderInfo[0]; }
                    // productNum here counts every serial of the work order, whether or not it is
                    // palletized.
                    var sql_order2 = @"
                        select
                            x.workorder as SaleOrder,
                            info.plan_date as BeginTime,
                            wo.plan_qty as SaleNum,
                            prd.crys_type_desc as crys_type_desc,
	                        x.productNum
                        from (
                            select
                                ser.workorder,
                                COUNT(serial_nbr) as productNum
                            from assembly_status ser
                            left join wo_mfg wo on ser.workorder = wo.workorder
                            where ser.workorder in ('" + SqlText(WeekWorkorder_array2)?.Join("', '", false) + @"')
                            and wo.workorder is not null
                            group by ser.workorder
                        ) x
                        left join wo_mfg wo on wo.workorder = x.workorder
                        left join new_workorder_info info on info.workorder = wo.workorder
                        left join config_products prd on prd.product_code = wo.product_code
                        order by x.workorder
                        ";
                    weekSale = source.Query<Model.WeekSaleOrderInfo>(sql_order2, null);
                    break;
                default:
                    // Any other profile selects open work orders packed after t_start. It then
                    // reports per sale order through OrderData, counting palletized serials and
                    // dropping the same fixed sale order as the other sale-order branches.
                    var sql_WeekWorkorder3 = @"select distinct a.workorder from assembly_status a 
                                LEFT JOIN wo_mfg b ON a.workorder = b.workorder
                                where a.pack_date > '" + t_start.Sql() + @"'
                                AND b.wo_status='O'";
                    var WeekWorkorder_array3 = source.Column(sql_WeekWorkorder3, true);
                    if (WeekWorkorder_array3.IsEmpty())
                    { return new Model.WeekSaleOrderInfo[0]; }
                    var sql_order3 = @"
select
    ord.saleorder as SaleOrder,
    ord.Customer as Customer,
    ord.begintime as BeginTime,
    ord.salenum as SaleNum,
    prd.crys_type_desc as crys_type_desc,
     SUM(CASE WHEN ser.pallet_nbr is not null THEN 1 else 0 END) as productNum
from wo_mfg wo
left join orderdata ord on ord.saleorder = wo.sale_order
left join config_products prd on prd.product_code = ord.productcode
left join assembly_status ser on ser.workorder = wo.workorder
where wo.workorder in ('" + SqlText(WeekWorkorder_array3)?.Join("', '", false) + @"')
and ord.saleorder is not null and ord.saleorder!='HYBDN132-720'  and ser.pallet_nbr is not null
group by ord.saleorder, ord.Customer, ord.begintime, ord.salenum, prd.crys_type_desc
order by ord.saleorder
";

                    weekSale = source.Query<Model.WeekSaleOrderInfo>(sql_order3, null);
                    break;
            }

            //材料信息

            var sql_SourceGroup = @"SELECT  " + attrKey + @" sale_order,isnull(b.Code,a.code) SourceGroup_Code, isnull(a.ValueDesc,a.Description) Source_Desc
                                FROM mes_main.dbo.WoAttributeData a
                                    LEFT JOIN mes_main.dbo.WoAttributeOption b ON a.AttributeId = b.Id
									left join wo_mfg c on a.workorder = c.workorder
                                WHERE   (b.Code = 'ModuleType' or b.Code = 'CellType' or a.Code = 'CELL_TYPE')";
            // Loads every row of these three attribute codes without a week filter, and matches
            // them to rows in memory below.
            var soure = source.Query<Model.SaleOrderTypeInfo>(sql_SourceGroup, null).ToList();

            // weekSale is still null only if the branch's query returned null; in that case the
            // method returns null.
            if (weekSale != null)
            {
                var lsdw = weekSale.ToJsonText();
                Apewer.Logger.Write(new string[] { "订单信息", lsdw });

                // Find takes the first matching attribute row, so when an order has several rows
                // for the same code only one of them is used.
                foreach (var da in weekSale)
                {
                    //料箱
                    var soureProduct = soure.Find(s => s.sale_order == da.SaleOrder && (s.SourceGroup_Code == "CellType" || s.SourceGroup_Code == "CELL_TYPE"));
                    if (soureProduct.NotNull())
                    {
                        da.cell_type = soureProduct.Source_Desc;
                    }

                    //组件类型
                    var proudctGroup = soure.Find(s => s.sale_order == da.SaleOrder && (s.SourceGroup_Code == "ModuleType"));
                    if (proudctGroup.NotNull())
                    {
                        da.serial_type = proudctGroup.Source_Desc;
                    }


                    //IE组件入库
                    if (One.OneProgram.ProfileName == "sylerex")
                    {
                        // Only the profile named in the check above gets this correction; the
                        // other name sharing its branch does not. For example productNum 300 plus
                        // 20 P01 serials becomes 320, and SaleNum 1000 minus 50 serials elsewhere
                        // becomes 950.
                        var r = retSerial.Find(x => x.SaleOrder == da.SaleOrder);
                        if (r.NotNull())
                        {
                            da.productNum += r.productNum;
                        }
                        // Serials found at other processes reduce the order quantity that is
                        // shown.
                        var r1 = retSerialM45.Find(x => x.SaleOrder == da.SaleOrder);
                        if (r1.NotNull())
                        {
                            da.SaleNum -= r1.productNum;
                        }
                    }

                }
            }


            // The entries are the same objects the branch query returned, with attribute values
            // and corrections applied in place.
            return weekSale;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal; for
        /// example O'Brien becomes O''Brien. A null value stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Converts each element with the string overload and keeps their order. A null array
        /// returns null, which the ?.Join calls above pass through.
        /// </summary>
        private static string[] SqlText(string[] values)
        {
            if (values == null) return null;
            var result = new string[values.Length];
            for (var i = 0; i < values.Length; i++) result[i] = SqlText(values[i]);
            return result;
        }
    }
}
