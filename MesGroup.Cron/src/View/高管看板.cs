/*
 * Builds an hourly executive dashboard snapshot from every factory's production database and
 * stores it as JSON. The constructor works out the Monday that starts the first week of the
 * current month and passes it, with an open poly Service, to SyncFactoryData. That method queries
 * each reachable factory twice: once for per-customer, per-order piece counts from serial and
 * pallet rows, and once for weekly packed output in the current calendar month. The rows are
 * collected in one viewData, totalled by customer, and turned into week labels plus one weekly
 * count list per factory. The result is saved through View.Service under the current year, month,
 * day and hour.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Cron.View
{
    [Cron(CronCycle.Hourly, 0)]
    public class 高管看板
    {
        public 高管看板()
        {
            using (Service poly = new Service())
            {
                DateTime date = DateTime.Now.Date;
                DateTime begin = new DateTime(date.Year, date.Month, 1);
                // Moves back from the 1st of the month so that weeks count from the Monday of the
                // week that holds the 1st. For example, if the 1st is a Wednesday (3), it steps back
                // 2 days to the Monday before. If the 1st is a Sunday, it steps back 6 days to the
                // Monday before.
                var monthBegin = begin.AddDays(begin.DayOfWeek == DayOfWeek.Sunday ? -6 : -(int)begin.DayOfWeek + 1).Stamp();
                // 执行业务。 
                SyncFactoryData(poly, monthBegin);// 同步 工厂数据
            }

        }
        /// <summary>
        /// 同步工厂数据
        /// </summary>
        /// <param name="poly"></param>
        public void SyncFactoryData(Service poly, long monthBegin)
        {
            // now sets both the month window of the weekly query and the hour slot of the saved
            // snapshot.
            var now = DateTime.Now;
            var monthNext = now.AddMonths(1); //下月开始
                                              // 执行业务。 
            Factory[] factorys = poly.ListFactory();
            viewData viewData = new viewData();
            List<factoryWeekChild> weekChilds = new List<factoryWeekChild>();
            foreach (Factory factory in factorys)
            {
                // Factories whose source converts to false are skipped and add no rows and no
                // weekly list.
                Source source = poly.GetSource(factory.PolyDB);
                if (!(bool)source)
                    continue;
                // Doubles apostrophes so the alias can sit inside a quoted SQL literal; an alias
                // of A'B is written as 'A''B'.
                string alias = (factory.Alias ?? "").Replace("'", "''");
                #region  获取订单数据
                // Each serial row is turned into 0/1 flags, then summed per customer and order. A
                // row counts as input when m15_stamp is above 0, in stock for pallet status 3 or
                // 4, delivered for 5, and awaiting stock for 0 to 2. It counts as skipped when
                // m15_stamp is 0 but a pallet status exists, and as in work when m15_stamp is
                // above 0 with no pallet status. The MW columns multiply each flag by the power
                // value with its W stripped, so a delivered serial of 450W adds 1 to delivery and
                // 450 to InMW2.
                string sql = @"select '" + alias + @"' factoryname , X.ord_customer,X.ord_code
                                           ,SUM(X.inNum) InCount --投入数量
                                           ,SUM(X.inNum*ISNULL(REPLACE(X.ord_powergear, 'W', ''), 0)) InCountMW
                                           ,SUM(X.instock) instock --入库数量
                                           ,SUM(X.instock*ISNULL(REPLACE(X.power_grade, 'W', ''), 0)) instockMW1
                                           ,SUM(X.delivery) delivery --发货数量
                                           ,SUM(X.delivery*ISNULL(REPLACE(X.power_grade, 'W', ''), 0)) InMW2
                                           ,SUM(X.skipOut) skipOut  --跳叠层数量
                                           ,sum(X.warehouse)  warehouse --待入库数量
                                           ,sum(X.working) working --在制数量
                                           --,SUM(X.skipOut)+SUM(X.inNum) -SUM(X.instock)-SUM(X.delivery)-sum(X.warehouse)-sum(X.working)  --每行数据都应为0
                                           from (
                                                  select o.ord_customer,o.ord_code,p.power_grade,o.ord_powergear 
                                                  ,CASE WHEN  m15_stamp >0 then 1 else 0 end  as InNum 
                                                  ,CASE WHEN p.status=3 or p.status=4 THEN 1 ELSE 0 END AS instock
                                                  ,CASE WHEN p.status=5 THEN 1 ELSE 0 END AS delivery
                                                  ,CASE WHEN  m15_stamp =0 and p.status is not null  and m15_stamp =0  THEN 1 ELSE 0 END AS skipOut
                                                  ,CASE WHEN p.status=0 or p.status=1 or p.status=2  THEN 1 ELSE 0 END AS warehouse
                                                  ,CASE WHEN m15_stamp >0 and p.status is null  THEN 1 ELSE 0 END AS working
                                                  from serial s
                                                  left join ord o on s.ord_code=o.ord_code
                                                  left join pallet p on p.pallet_nbr=s.pallet_nbr 
                                   ) X  group by X.ord_customer,X.ord_code";

                using (IDbClient client = source.Connect())
                    using (IQuery query = client.Query(sql))
                     {
                        // 把查询到的数据存储到数组里。
                        List<customData> customData = query.Fill<customData>().ToList();
                        // viewData.CustomData starts as an empty list from the viewData
                        // constructor, so each factory's rows are appended and all factories end
                        // up in one list.
                        List<customData> monthLists = new List<customData>();
                        monthLists = viewData.CustomData;
                        if (monthLists == null)
                            monthLists = customData;
                        else
                            monthLists.AddRange(customData);

                        viewData.CustomData = monthLists;
                    }
                #endregion
                #region 获取月份数据
                // Numbers weeks from monthBegin in milliseconds, 7 * 86400000 being one week: a
                // pallet finished 9 days after that Monday gives 9 div 7 = 1, plus 1, so week 2.
                // Only pallets whose end_stamp falls from the 1st of this month up to, but not
                // including, the 1st of next month are counted, grouped by week and area. totalMW
                // is the sum of power_grade times qty divided by 1,000,000, and counts is the sum
                // of qty.
                string upsql = string.Format(@"select '{0}' factoryname , weeknum,area_code,area_desc,(SUM(power_grade*qty)/1000000.0) totalMW,SUM(qty) counts from (
                                      select cast((p.end_stamp-{1})/ (7 * 86400000) as bigint)+1 weeknum ,CAST(power_grade as bigint) power_grade,CAST(qty as bigint) qty,area_code,area_desc
                                          from pallet p where end_stamp>= {2} and end_stamp<{3}
                                 ) X group by weeknum,area_code,area_desc order by weeknum", alias, monthBegin, new DateTime(now.Year, now.Month, 1).Stamp(), new DateTime(monthNext.Year, monthNext.Month, 1).Stamp());// 构造查询语句。 
                using (IDbClient client = poly.GetSource(factory.PolyDB).Connect())// 获取数据库连接。
                    using (IQuery query = client.Query(upsql))// 执行查询语句。，
                    {
                        // 把查询到的数据存储到数组里。
                        List<MonthData> polys = query.Fill<MonthData>().ToList();
                        // A factory with no pallets this month gets no weekly list, though its
                        // order rows were already added above.
                        if (polys.Count == 0)
                            continue;
                        // The rows are copied into MountData before the zero rows below are added,
                        // so those zero rows only reach this factory's weekly list.
                        List<MonthData> monthList = new List<MonthData>();
                        monthList = viewData.MountData;
                        if (monthList == null)
                            monthList = polys;
                        else
                            monthList.AddRange(polys);

                        viewData.MountData = monthList;
                        // Adds a zero row for each week from 1 up to the highest week found that
                        // has no data, so the weekly list has no gaps; with data in weeks 1 and 3,
                        // week 2 is added with 0.
                        int maxWeek = polys.Max(s => s.weeknum);
                        for (int i = 1; i <= maxWeek; i++)
                        {
                            if (polys.FindAll(s => s.weeknum == i).Count == 0)
                            {
                                polys.Add(new MonthData() { weeknum = i, factoryname = factory.Alias, totalMW = "0", counts = 0 });
                            }
                        }
                        // Sums counts across areas for each week, in week order: week 1 with areas
                        // of 100 and 50, week 2 filled with 0 and week 3 with 20 gives [150, 0,
                        // 20].
                        List<long> factoryGroup = polys.OrderBy(l => l.weeknum).GroupBy(l => new { l.weeknum }).Select(grop => grop.Sum(s => s.counts)).ToList();
                        weekChilds.Add(new factoryWeekChild() { factory = factory.Alias, list = factoryGroup });
                    }
                #endregion
            }
            //客户归类求和
            List<customData> customDataAlls = new List<customData>();
            // Totals every count across all factories and orders for each customer; factoryname
            // and ord_code stay null in these rows, and a null customer forms its own group.
            foreach (var customGroups in viewData.CustomData.GroupBy(s => s.ord_customer))
            {
                List<customData> child = viewData.CustomData.FindAll(s => s.ord_customer == customGroups.Key);
                customDataAlls.Add(new customData()
                {
                    ord_customer = customGroups.Key,
                    instock = child.Sum(s => s.instock),
                    instockMW1 = child.Sum(s => s.instockMW1),
                    InCount = child.Sum(s => s.InCount),
                    InCountMW = child.Sum(s => s.InCountMW),
                    delivery = child.Sum(s => s.delivery),
                    InMW2 = child.Sum(s => s.InMW2),
                    skipOut = child.Sum(s => s.skipOut),
                    warehouse = child.Sum(s => s.warehouse),
                    working = child.Sum(s => s.working)
                }) ;
            }
            viewData.CustomAllData = customDataAlls;

            //第二页
            factoryWeekData factoryWeek = new factoryWeekData();
            // Week labels are the distinct week numbers in MountData across all factories,
            // ascending, as strings; the per-factory zero rows are not in MountData, so a week
            // with no pallets anywhere gets no label.
            factoryWeek.week = viewData.MountData.OrderBy(s => s.weeknum).GroupBy(s => s.weeknum).Select(s => s.Key.ToString()).ToList();
            factoryWeek.list = weekChilds;
            viewData.weekData = factoryWeek;
            using (One.MesGroup.View.Service service = new One.MesGroup.View.Service())
            {
                // Serializes the whole viewData to JSON bytes and stores them under the "高管看板"
                // name and the current year, month, day and hour, giving one snapshot per hour
                // slot.
                service.SyncDataToLocal(Json.From(viewData, false).ToString().Bytes(), "-", "高管看板", now.Year, now.Month, now.Day, now.Hour);
            }
        }
    }
    /// <summary>
    /// 月份数据
    /// </summary>
    [Serializable]
    public class MonthData
    {
        /// <summary>
        /// 工厂名称
        /// </summary>
        public string factoryname { get; set; }
        /// <summary>
        /// 周号数
        /// </summary>
        public int weeknum { get; set; }
        /// <summary>
        /// 产地代号
        /// </summary>
        public string area_code { get; set; }
        /// <summary>
        ///产地
        /// </summary>
        public string area_desc { get; set; }
        /// <summary>
        /// 总额
        /// </summary>
        public string totalMW { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public long counts { get; set; }
    }
    /// <summary>
    /// 订单数据源
    /// </summary>
    [Serializable]
    public class customData
    {
        /// <summary>
        /// 工厂名称
        /// </summary>
        public string factoryname { get; set; }
        /// <summary>
        /// 客户
        /// </summary>
        public string ord_customer { get; set; }
        /// <summary>
        /// 工单号
        /// </summary>
        public string ord_code { get; set; }
        /// <summary>
        /// 投入数量
        /// </summary>
        public long InCount { get; set; }
        /// <summary>
        /// Input count times the order's power gear with W stripped, summed by the SQL.
        /// </summary>
        public long InCountMW { get; set; }
        /// <summary>
        /// 入库数量
        /// </summary>
        public long instock { get; set; }
        /// <summary>
        /// Stocked count times the pallet's power grade.
        /// </summary>
        public long instockMW1 { get; set; }

        /// <summary>
        /// 发货数量
        /// </summary>
        public long delivery { get; set; }
        /// <summary>
        /// Delivered count times the pallet's power grade.
        /// </summary>
        public long InMW2 { get; set; }
        /// <summary>
        /// 跳叠层数量
        /// </summary>
        public long skipOut { get; set; }
        /// <summary>
        /// 待入库数量
        /// </summary>
        public long warehouse { get; set; }
        /// <summary>
        /// 在制数量
        /// </summary>
        public long working { get; set; }
    }

    /// <summary>
    /// 总数据实体
    /// </summary>
    [Serializable]
    public class viewData
    {
        /// <summary>
        /// 月度数据
        /// </summary>
        public List<MonthData> MountData { get; set; }

        /// <summary>
        /// 第二页面数据
        /// </summary>
        public factoryWeekData weekData { get; set; }
        /// <summary>
        /// 客户数据
        /// </summary>
        public List<customData> CustomData { get; set; }
        /// <summary>
        /// 客户总和数据
        /// </summary>
        public List<customData> CustomAllData { get; set; }
        /// <summary>
        /// Starts every list and weekData as non-null, so SyncFactoryData can append to MountData
        /// and CustomData straight away and group CustomData even when no factory returned rows.
        /// </summary>
        public viewData()
        {
            MountData = new List<MonthData>();
            CustomData = new List<customData>();
            CustomAllData = new List<customData>();
            weekData = new factoryWeekData();
        }
    }
    /// <summary>
    /// 工厂周数据，根据日期生成月份条形图 + 每个工厂的数据。
    /// </summary>
    [Serializable]
    public class factoryWeekData
    {
        /// <summary>
        ///周数据
        /// </summary>
        public List<string> week { get; set; }
        /// <summary>
        /// 工厂数据
        /// </summary>
        public List<factoryWeekChild> list { get; set; }
    }
    /// <summary>
    /// 工厂数据
    /// </summary>
    [Serializable]
    public class factoryWeekChild
    {
        /// <summary>
        /// 工厂名称
        /// </summary>
        public string factory { get; set; }
        /// <summary>
        /// 周数据
        /// </summary>
        public List<long> list { get; set; }
    }
}
