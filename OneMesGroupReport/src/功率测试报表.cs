/*
 * Builds the power test report for one task. It reads the JSON condition and checks it, then runs
 * a grade query for each selected factory that has a PolyDB source. It then runs four analysis
 * queries per factory, adding their rows to lists shared across all factories. The grade list from
 * the first pass shapes the per-grade count and percentage columns of the later queries, so it
 * must be complete before they are built. After every factory is read, stdev and ctm are computed
 * in C# from the per-serial pmax readings, and the results are saved as a JSON file and as a
 * workbook made by GenerateXlsx.
 */
using Apewer;
using One.MesFactory;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report
{
    [Template("功率测试报表")]
    public partial class 功率测试报表 : TemplateBase
    {
        /// <summary>
        /// Returns a localized message string when input is missing or no detail rows come back,
        /// and null once both files are saved.
        /// </summary>
        public override string Execute()
        {
            // 声明和初始化
            PowerTestCondition condition = Apewer.Json.DeserializeObject<PowerTestCondition>(Task.Condition);
            var factories = SelectFactories(condition.factorykey.Split(','));

            //参数校验
            if(factories.IsEmpty())
            {
                return Lang.First(300807, "没有指定生产基地。");
            }
            if (string.IsNullOrEmpty(condition.begintime))
            {
                return Lang.First(300808, "时间不能为空");
            }
            //求时间段
            var start = Convert.ToDateTime(condition.begintime).Stamp();
            // Both bounds become stamps compared with iv_stamp using strict > and <, so a record
            // stamped exactly at either bound is left out of every query.
            var end = Convert.ToDateTime(condition.endtime).Stamp();
            //参数替换
            string areacode = condition.areacode?.Replace("'", "''").Replace(",", "','");
            string linecode = condition.linecode?.Replace("'", "''").Replace(",", "','");
            string productcode = condition.productcode?.Replace("'", "''").Replace(",", "','");

            double powerrange = Convert.ToDouble(condition.powerrange);
            //sql结果集
            var list1 = new List<ObjectSet>();
            // Each list collects rows from every factory in turn: list1 gets per-day rows, list2
            // per-group totals, pmaxs one reading per serial, and datelist daily averages.
            var list2 = new List<ObjectSet>();
            var grades = new List<PowerGrades>();
            var pmaxs = new List<Pmaxs>();
            var datelist = new List<Datelist>();


            //求天数字符串
            var begindate = Convert.ToDateTime(condition.begintime);
            var enddate = Convert.ToDateTime(condition.endtime);
            var differ = enddate.Subtract(begindate);
            // Days counts whole 24-hour spans, so the loop makes days + 1 WHEN branches, each
            // starting at begindate's time of day; bounds two days apart yield three branches.
            var days = differ.Days;
            var casewhen2 = "";
            for(int i =0; i < (days + 1); i++){
                var str = begindate.AddDays(i).ToString("yyyy-MM-dd");
                var start1 = begindate.AddDays(i);
                var start2 = begindate.AddDays(i+1);
                // Each branch maps stamps in [day, next day) to that day's yyyy-MM-dd text,
                // building the CASE used as ivdate in the detail and chart queries; a stamp
                // outside every branch gets NULL.
                casewhen2 += $@" when (iv.iv_stamp >= {start1.Stamp()}  and iv.iv_stamp <{start2.Stamp()} ) then '{str}' 
                            ";
            }

            //求档位的数量(sql)
            foreach (var factory in factories)
            {
                var where = "";
                if (!string.IsNullOrEmpty(areacode))
                {
                    where = where + $" and a.iv_area_code in ('{areacode}')";
                }
                if (!string.IsNullOrEmpty(linecode))
                {
                    where = where + $" and a.iv_line_id in ('{linecode}') ";
                }
                if (!string.IsNullOrEmpty(productcode))
                {
                    where = where + $" and a.product_code in ('{productcode}') ";
                }
                // Gathers the distinct pmax5 values in the window, leaving out rows whose
                // iv_create_type is 'import'. The alias serial_power lets Fill map them onto
                // PowerGrades.
                var casewhen = $@"SELECT DISTINCT a.pmax5 as serial_power from  iv_hist a 
                                    where a.iv_stamp > {start}  and a.iv_stamp < {end} {where}
                                    AND a.iv_create_type != 'import'
                                    ORDER BY  serial_power ASC";
                // Factories without PolyDB are passed over in this pass and in every later one.
                if (!factory.PolyDB.IsEmpty())
                {
                    var source = Poly.GetSource(factory.PolyDB);
                    using (var client = source.Connect())
                    {
                        using var query = client.Query(casewhen, null);
                        var p =  query.Fill<PowerGrades>().ToList();
                        // Adds only grades not yet in the list, so a grade found at two factories
                        // appears once; the list keeps each factory's ascending order, appended
                        // factory by factory.
                        grades.AddRange(p.Where(g => !grades.Any(x => x.serial_power == g.serial_power)).ToList());
                    }
                }
            }
            //求出档位数量(result)
            var case1 = "";
            var case2 = "";
            for (int j = 0; j < grades.Count; j++)
            {
                if (string.IsNullOrEmpty(grades[j].serial_power))
                {
                    // An empty grade is renamed to "<" plus the next grade, so its bucket holds
                    // values below that grade: with grades "", "300", "305" the first becomes
                    // "<300".
                    grades[j].serial_power = $@"<{grades[j + 1].serial_power}";
                }
                // A "<" grade compares with less-than against the number after the sign, any other
                // grade with equality.
                var compare = grades[j].serial_power.StartsWith("<") ? $"< '{grades[j].serial_power.Substring(1)}'" : $"= '{grades[j].serial_power}'";
                // Each grade adds a count column named qty plus the grade. pmax is truncated to
                // int and rounded down to a multiple of 5 before comparing, so 307.8 becomes 307,
                // then 305, and counts toward qty305. The trailing comma is needed because nopower
                // follows in the SELECT.
                case1 += $" isnull(sum(case when (convert(int, AA.iv_pmax) - (convert(int, AA.iv_pmax) % 5) {compare}) then 1 else 0 end ),0) as 'qty{grades[j].serial_power}',";
                // Each grade adds a percentage column: its count times 100 over the group's qty,
                // so 30 of 120 gives 25. The trailing comma leads into nopower_pct.
                case2 += $"(isnull(CONVERT(FLOAT,AAA.[qty{grades[j].serial_power}]),0) * 100 /CONVERT(FLOAT,AAA.qty)) as '{grades[j].serial_power}_pct',";
            }

            //数据分析sql1
            foreach (var factory in factories)
            {
                var where = "";
                if (!string.IsNullOrEmpty(areacode))
                {
                    where = where + $" and iv_area_code in ('{areacode}')";
                }
                if (!string.IsNullOrEmpty(linecode))
                {
                    where = where + $" and iv_line_id in ('{linecode}') ";
                }
                if (!string.IsNullOrEmpty(productcode))
                {
                    where = where + $" and product_code in ('{productcode}') ";
                }

                // Per-day detail query. For each serial seen in the window, t1 takes the highest
                // aiid from all of that serial's iv_hist rows, not only those in the window. It
                // then joins serial, product and that iv_hist row, drops imports, and groups by
                // the seven keys plus description, cell count and ivdate. tmax is cell_uop with
                // 'W' removed, times prd_cells over prd_split; ctm and stdev are 0.00 here and
                // replaced in C# below.
                var iv = $@"
SELECT
    AAA.*,
 {case2}
    ( isnull( CONVERT ( FLOAT, AAA.nopower ), 0 ) * 100 / CONVERT ( FLOAT, AAA.qty ) ) AS 'nopower_pct',
    0.00 AS ctm,
    0.00 AS stdev 
FROM
    (
    SELECT
        AA.ivdate,
        AA.factoryname,
        AA.areaname,
        AA.linename,
        AA.prd_code,
        AA.cell_supname,
        AA.cell_eff,
        AA.prd_desc,
        COUNT ( AA.serial_nbr ) AS qty,
        AA.cell_uop,
        AA.prd_cells,
        AVG ( AA.tmax ) AS tmax,
        AVG ( AA.iv_voc ) AS voc,
        AVG ( AA.iv_isc ) AS isc,
        AVG ( AA.iv_ff ) AS ff,
        AVG ( AA.iv_pmax ) AS pmax,
        AVG ( AA.iv_vpm ) AS vpm,
        AVG ( AA.iv_ipm ) AS ipm,
{case1}
    isnull( SUM ( CASE WHEN ( AA.iv_pmax = '' OR AA.iv_pmax IS NULL ) THEN 1 ELSE 0 END ), 0 ) AS 'nopower' 
FROM
    (-- AA
        SELECT DISTINCT
            '{factory.Alias}' factoryname,
            iv.iv_area_desc AS areaname,
            iv.iv_line_desc AS linename,
            (
            CASE 
               {casewhen2} 
                END 
                ) AS ivdate,
                a.prd_code,
                a.cell_supdesc AS cell_supname,
                a.cell_eff,
                a.serial_nbr,
                b.prd_desc AS prd_desc,
                (
                    CONVERT ( FLOAT, ISNULL( REPLACE( a.cell_uop, 'W', '' ), 0 ) ) * CONVERT ( INT, b.prd_cells ) / CONVERT ( INT, b.prd_split ) 
                ) AS tmax,
                iv.iv_voc,
                iv.iv_isc,
                iv.iv_ff,
                iv.iv_pmax,
                iv.iv_vpm,
                iv.iv_ipm,
                a.cell_uop,
                b.prd_cells,
                CONVERT ( FLOAT, ISNULL( REPLACE( a.cell_uop, 'W', '' ), 0 ) ) AS uop,
                CONVERT ( INT, b.prd_cells ) AS cells 
            FROM
                (-- x
                SELECT
                    t2.serial_nbr,
                    MAX ( i1.aiid ) aiid 
                FROM
                    (-- t1
                    SELECT
                        serial_nbr 
                    FROM
                        iv_hist 
                    WHERE
                        iv_stamp > {start} 
                        AND iv_stamp < {end} 
                        {where} 
                    ) t2
                    LEFT JOIN iv_hist i1 ON t2.serial_nbr = i1.serial_nbr 
                GROUP BY
                    t2.serial_nbr 
                ) t1
                LEFT JOIN serial a ON a.serial_nbr = t1.serial_nbr
                LEFT JOIN product b ON a.prd_code = b.prd_code
                LEFT JOIN iv_hist iv ON t1.aiid = iv.aiid 
            WHERE
                iv.iv_create_type != 'import' AND a.serial_nbr is not NULL
          
        ) AA 
    GROUP BY
        AA.factoryname,
        AA.areaname,
        AA.linename,
        AA.prd_code,
        AA.cell_supname,
        AA.cell_eff,
        AA.prd_desc,
        AA.cell_uop,
        AA.prd_cells,
        AA.ivdate 
    ) AAA 
ORDER BY
    AAA.ivdate";

                if (!factory.PolyDB.IsEmpty())
                {
                    // Each query opens its own connection and disposes it before the next one is
                    // opened.
                    using (var client = this.Poly.GetSource(factory.PolyDB).Connect())
                    {
                        using var query = client.Query(iv, null);
                        // These rows are read back later through dynamic, so their column names
                        // must match the members used in the loops below.
                        var p = query.ObjectSet();
                        list1.AddRange(p);
                    }
                }
                //数据分析sql2
                var iv1 = $@"
SELECT
    AAA.*,
{case2}
    ( isnull( CONVERT ( FLOAT, AAA.nopower ), 0 ) * 100 / CONVERT ( FLOAT, AAA.qty ) ) AS 'nopower_pct',
    0.00 AS ctm,
    0.00 AS stdev 
FROM
    (
    SELECT
        AA.factoryname,
        AA.areaname,
        AA.linename,
        AA.prd_code,
        AA.cell_supname,
        AA.cell_eff,
        AA.prd_desc,
        COUNT ( AA.serial_nbr ) AS qty,
        AA.cell_uop,
        AA.prd_cells,
        AVG ( AA.tmax ) AS tmax,
        AVG ( AA.iv_voc ) AS voc,
        AVG ( AA.iv_isc ) AS isc,
        AVG ( AA.iv_ff ) AS ff,
        AVG ( AA.iv_pmax ) AS pmax,
        AVG ( AA.iv_vpm ) AS vpm,
        AVG ( AA.iv_ipm ) AS ipm,
{case1}
    isnull( SUM ( CASE WHEN ( AA.iv_pmax = '' OR AA.iv_pmax IS NULL ) THEN 1 ELSE 0 END ), 0 ) AS 'nopower' 
FROM
    (
        SELECT DISTINCT
            '{factory.Alias}' factoryname,
            iv.iv_area_desc AS areaname,
            iv.iv_line_desc AS linename,
            a.prd_code,
            a.cell_supdesc AS cell_supname,
            a.cell_eff,
            a.serial_nbr,
            cell_uop,
            CONVERT ( INT, b.prd_cells ) AS prd_cells,
            b.prd_desc AS prd_desc,
            (
                CONVERT ( FLOAT, ISNULL( REPLACE( a.cell_uop, 'W', '' ), 0 ) ) * CONVERT ( INT, b.prd_cells ) / CONVERT ( INT, b.prd_split ) 
            ) AS tmax,
            iv.iv_voc,
            iv.iv_isc,
            iv.iv_ff,
            iv.iv_pmax,
            iv.iv_vpm,
            iv.iv_ipm,
            CONVERT ( FLOAT, ISNULL( REPLACE( a.cell_uop, 'W', '' ), 0 ) ) AS uop,
            CONVERT ( INT, b.prd_cells ) AS cells 
        FROM
            (
            SELECT
                t2.serial_nbr,
                MAX ( i1.aiid ) aiid 
            FROM
                (
                SELECT
                    serial_nbr 
                FROM
                    iv_hist 
                WHERE
                    iv_stamp > {start} 
                    AND iv_stamp < {end} 
                   {where}
                ) t2
                LEFT JOIN iv_hist i1 ON t2.serial_nbr = i1.serial_nbr 
            GROUP BY
                t2.serial_nbr 
            ) t1
            LEFT JOIN serial a ON t1.serial_nbr = a.serial_nbr
            LEFT JOIN product b ON a.prd_code = b.prd_code
            LEFT JOIN iv_hist iv ON t1.aiid = iv.aiid 
        WHERE
            iv.iv_create_type != 'import' AND a.serial_nbr is not NULL
    ) AA 
GROUP BY
    AA.factoryname,
    AA.areaname,
    AA.linename,
    AA.prd_code,
    AA.cell_supname,
    AA.cell_eff,
    AA.prd_desc,
    AA.cell_uop,
    AA.prd_cells 
    ) AAA";
                // iv1 repeats the detail query without ivdate, so each row covers one group over
                // the whole range; its rows go to list2 and become the summary sheet.
                if (!factory.PolyDB.IsEmpty())
                {
                    using (var client = this.Poly.GetSource(factory.PolyDB).Connect())
                    {
                        using var query = client.Query(iv1, null);
                        var p = query.ObjectSet();
                        list2.AddRange(p);
                    }
                }

                //最高功率(pmaxs)
                var pm = $@"
    SELECT
        '{factory.Alias}' factoryname,
        a.serial_nbr,
        iv.iv_area_desc AS areaname,
        iv.iv_line_desc AS linename,
        a.prd_code,
        a.cell_supdesc AS cell_supname,
        a.cell_eff,
        cell_uop,
        iv.iv_pmax,
        CONVERT ( FLOAT, ISNULL( REPLACE( a.cell_uop, 'W', '' ), 0 ) ) AS uop,
        CONVERT ( INT, b.prd_cells ) AS cells 
    FROM
        (
        SELECT
            t2.serial_nbr,
            MAX ( i1.aiid ) aiid 
        FROM
            (
            SELECT
                serial_nbr 
            FROM
                iv_hist 
            WHERE
                iv_stamp > {start} 
                AND iv_stamp < {end} 
                {where} 
            ) t2
            LEFT JOIN iv_hist i1 ON t2.serial_nbr = i1.serial_nbr 
        GROUP BY
            t2.serial_nbr 
        ) t1
        LEFT JOIN serial a ON t1.serial_nbr = a.serial_nbr
        LEFT JOIN product b ON a.prd_code = b.prd_code
        LEFT JOIN iv_hist iv ON t1.aiid = iv.aiid 
    WHERE
        iv.iv_create_type != 'import' AND a.serial_nbr is not NULL

    ";

                // The pm query returns one ungrouped row per serial, holding that serial's latest
                // pmax and the same keys; these readings feed stdev below and the pmaxs list in
                // the result.
                if (!factory.PolyDB.IsEmpty())
                {
                    using (var client = this.Poly.GetSource(factory.PolyDB).Connect())
                    {
                        using var query = client.Query(pm, null);
                        pmaxs.AddRange(query.Fill<Pmaxs>().ToList());
                    }
                }
                //折线图sql
                var datetime = $@"
SELECT
    AA.ivdate,
    AVG ( tmax ) AS tmax,
    AVG ( pmax ) AS pmax 
FROM
    (
        SELECT
            (
            CASE
               {casewhen2}
                END 
                ) AS ivdate,
                (
                    CONVERT ( FLOAT, ISNULL( REPLACE( a.cell_uop, 'W', '' ), 0 ) ) * ( CONVERT ( INT, b.prd_cells ) / CONVERT ( INT, b.prd_split ) ) 
                ) AS tmax,
                ( iv.iv_pmax ) AS pmax,
                CONVERT ( FLOAT, ISNULL( REPLACE( a.cell_uop, 'W', '' ), 0 ) ) AS uop,
                CONVERT ( INT, b.prd_cells ) AS cells 
            FROM
                (
                SELECT
                    t2.serial_nbr,
                    MAX ( i1.aiid ) aiid 
                FROM
                    (
                    SELECT
                        serial_nbr 
                    FROM
                        iv_hist 
                    WHERE
                        iv_stamp > {start} 
                        AND iv_stamp < {end} 
                         {where}
                    ) t2
                    LEFT JOIN iv_hist i1 ON t2.serial_nbr = i1.serial_nbr 
                GROUP BY
                    t2.serial_nbr 
                ) t1
                LEFT JOIN serial a ON a.serial_nbr = t1.serial_nbr
                LEFT JOIN product b ON a.prd_code = b.prd_code
                LEFT JOIN iv_hist iv ON t1.aiid = iv.aiid 
            WHERE
                iv.iv_create_type != 'import' AND a.serial_nbr is not NULL
            GROUP BY
                iv.iv_stamp,
                a.cell_uop,
                b.prd_cells,
                iv.iv_pmax,
                b.prd_split 
        ) AA 
GROUP BY
    AA.ivdate";
                // The chart query averages tmax and pmax per ivdate. Here prd_cells over prd_split
                // is an integer division done before multiplying, so cells 144, split 2 and
                // cell_uop 5.5W give 5.5 × 72 = 396. Its inner GROUP BY merges rows that share
                // stamp, cell_uop, cells, pmax and split.
                if (!factory.PolyDB.IsEmpty())
                {
                    using (var client = this.Poly.GetSource(factory.PolyDB).Connect())
                    {
                        using var query = client.Query(datetime, null);
                        datelist.AddRange(query.Fill<Datelist>().ToList());
                    }
                }
            }

            // With no detail rows, no file is saved and only this message is returned.
            if (list1.Count == 0)
            {
                return Lang.First(300637, "无数据");
            }

            //功率等级分析
            foreach (dynamic item in list1)
            {

                // Matches readings by the same seven keys as IsSameGroup but not by day, so a
                // per-day row's deviation is taken over every matching reading in the range.
                var maxlist = pmaxs.FindAll(x => x.factoryname == item.factoryname && x.areaname == item.areaname && x.linename == item.linename && x.prd_code == item.prd_code && x.cell_eff == item.cell_eff && x.cell_supname == item.cell_supname && x.cell_uop == item.cell_uop);
                float sum = 0;
                foreach (var m in maxlist)
                {
                    // sum collects squared distances from the row's average pmax, and dividing by
                    // the count gives the population standard deviation: readings 400 and 410 with
                    // mean 405 give (25 + 25) / 2 = 25, so stdev is 5.
                    sum += Math.Pow(m.iv_pmax - item.pmax, 2);
                }
                item.stdev = Math.Sqrt(sum / maxlist.Count);
                // ctm is the percentage by which the average pmax falls short of tmax, with a zero
                // tmax replaced by 1: pmax 396 and tmax 400 give (1 − 0.99) × 100 = 1. Setting the
                // members through dynamic overwrites the query's 0.00 placeholders.
                item.ctm = (1 - item.pmax / (item.tmax == 0 ? 1 : item.tmax)) * 100;
            }

            // The same stdev and ctm steps run for the summary rows, whose matching also spans the
            // whole range.
            foreach (dynamic item in list2)
            {

                var maxlist = pmaxs.FindAll(x => x.factoryname == item.factoryname && x.areaname == item.areaname && x.linename == item.linename && x.prd_code == item.prd_code && x.cell_eff == item.cell_eff && x.cell_supname == item.cell_supname && x.cell_uop == item.cell_uop);
                float sum = 0;
                foreach (var m in maxlist)
                {
                    sum += Math.Pow(m.iv_pmax - item.pmax, 2);
                }
                item.stdev = Math.Sqrt(sum / maxlist.Count);
                item.ctm = (1 - item.pmax / (item.tmax == 0 ? 1 : item.tmax)) * 100;
            }

            foreach (var item in datelist)
            {
                // Chart rows store ctm as text with two decimals, such as "1.00".
                item.ctm = ((1 - item.pmax / (item.tmax==0?1:item.tmax))*100).ToString("0.00");
            }

            //求出档位 
            List<float> doubles = pmaxs.Select(x => x.iv_pmax).ToList();
            //生成数据
            var list = new List<PowerTestResult>();
            // The JSON output is a one-element list holding this result. datelist is sorted by its
            // yyyy-MM-dd text, which follows date order.
            var result = new PowerTestResult
            {
                list = list1.ToList<object>(),
                collectList = list2.ToList<object>(),
                grades = grades,
                pmaxs = doubles,
                datelist = datelist.OrderBy(l=>l.ivdate).ToList()
            };
            list.Add(result);
            //报表文件名


            var name1 = "【" + Apewer.ClockUtility.DateTime(condition.begintime).Lucid() + "-" + Apewer.ClockUtility.DateTime(condition.endtime).Lucid() + "】";
            // name1 starts with the period in brackets and gets one bracketed part per factory
            // without a ParentKey; factories that have one add nothing.
            foreach (var factory in factories)
            {
                if (!factory.ParentKey.NotEmpty())
                {
                    name1 += "【" + factory.Alias;
                    if (!string.IsNullOrEmpty(condition.areacode))
                    {
                        name1 += "-";
                        if (factory.PolyDB.IsEmpty())
                        {
                            continue;
                        }
                        using (var client = Poly.GetSource(factory.PolyDB).Connect())
                        {
                            // Looks up the descriptions of the areas listed in the raw areacode
                            // and joins them with "&", so codes A1,A2 yield both descriptions as
                            // one string.
                            var where1 = client.List<Area>(0).Where(x => condition.areacode.Split(",").IndexOf(x.area_code) > -1).Select(x => x.area_desc).ToList().Join("&");
                            name1 += where1;
                        }
                    }
                    if (!string.IsNullOrEmpty(condition.linecode))
                    {
                        name1 += "-";
                        if (factory.PolyDB.IsEmpty())
                        {
                            continue;
                        }
                        using (var client = Poly.GetSource(factory.PolyDB).Connect())
                        {
                            // Line descriptions are found and joined the same way from the raw
                            // linecode.
                            var where2 = client.List<Line>(0).Where(x => condition.linecode.Split(",").IndexOf(x.line_id) > -1).Select(x => x.line_desc).ToList().Join("&");
                            name1 += where2;
                        }
                    }
                    name1 += "】";
                }

            }
            // The raw product codes are appended as given, commas included.
            if (condition.productcode.NotEmpty())
            {
                name1 += $"【{condition.productcode}】";
            }
            // Long names are cut to their first 50 characters, which can drop closing brackets.
            if (name1.Length > 50)
            {
                name1 = name1.Substring(0, 50);
            }
            // Both files share the localized report title; the JSON holds the full result, while
            // the workbook holds only the detail and summary rows.
            this.SaveFile(Lang.First(300525, "功率测试报表") + ".json", Apewer.Json.From(list, false, -1, false).ToString().Bytes(), false);
            this.SaveFile(Lang.First(300525, "功率测试报表") + name1 + ".xlsx", this.GenerateXlsx(list1, list2, grades), true);
            // Returning null, unlike the message strings above, marks a completed run.
            return null;
        }
    }
}
