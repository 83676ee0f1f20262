/*
 * Counts modules per power gear for each factory picked by a production-base profile and exports
 * the counts as a spreadsheet. Execute checks the condition, resolves the factories, builds one
 * SQL string with GenerateSQL and runs it against each factory's MES database through Query. Query
 * stamps every returned row with its factory alias, and the rows from all factories are
 * concatenated before saving. GenerateSQL needs at least one date, work order or area filter or it
 * throws. CheckGearSQL builds a separate query of work orders whose tests have no matching gear
 * row.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.MES.Devices
{
    [Template("功率分布信息报表", "/report/mes/power-distribution")]
    public class 功率分布信息报表 : TemplateBase<功率分布信息报表.Condition>
    {
        /// <summary>
        /// 以 GenerateSQL 逐个查询所选基地各功率档位的组件数，导出为表格。
        /// </summary>
        public override void Execute(Condition condition)
        {
            if (condition == null) throw new Exception(Lang.First(300636, "查询条件无效。"));
            var factories = SelectFactories(condition.Profile);
            if (factories.IsEmpty()) throw new ArgumentException(Lang.First(300641, "无厂区。"));
            // The SQL is built once and reused unchanged for every factory, so each database gets
            // the same filters.
            var sql = GenerateSQL(condition.BeginTime, condition.EndTime, condition.WorkOrders, condition.Areas);
            var list = new List<Row>();
            foreach (var factory in factories)
            {
                using (var db = Poly.MesSubscribedDB(factory.Key))
                {
                    // A factory whose database cannot be obtained is skipped without error.
                    if (db == null) continue;
                    list.AddRange(Query(db, sql, factory.Alias));
                }
            }
            // Also reached when every factory was skipped or returned no gear rows.
            if (list.IsEmpty()) throw new ArgumentException(Lang.First(300637, "无数据。"));
            this.SaveFile(list.ToArray(), "功率分布信息报表.xlsx");
        }

        public string GenerateSQL(
            DateTime? begin, DateTime? end, string[] workorders, string[] areaCodes)
        {
            var cs = new List<string>();

            // The range is half-open: begin is inclusive and end is exclusive, so consecutive
            // ranges never count a test twice.
            if (begin != null)
            {
                cs.Add($"wks_visit_date >= '{begin.Sql()}'");
            }
            if (end != null)
            {
                cs.Add($"wks_visit_date < '{end.Sql()}'");
            }

            var conditions = new List<string>();
            if (workorders.NotEmpty())
            {
                // Single quotes are doubled so each value stays one SQL literal; ["W1", "O'K"]
                // becomes c.workorder in ('W1', 'O''K').
                conditions.Add($"c.workorder in ('{workorders.Select(x => x?.Replace("'", "''")).ToArray().Join("', '")}')");
            }
            if (areaCodes.NotEmpty())
            {
                conditions.Add($"c.area_code in ('{areaCodes.Select(x => x?.Replace("'", "''")).ToArray().Join("', '")}')");
            }

            if (cs.IsEmpty() && conditions.IsEmpty())
            {
                throw new ArgumentException("未指定查询条件。");
            }
            // A placeholder keeps the inner "where 1=1 and {...}" valid when only work order or
            // area filters were given.
            if (cs.IsEmpty())
            {
                cs.Add("1=1");
            }

            // The inner query ranks each serial_nbr's iv rows by wks_visit_date descending and
            // keeps row_num 1, so only the latest test inside the date window counts. That test's
            // pmax picks the gear whose Min <= pmax < Max for its work order. Serials with no such
            // gear are dropped, and the rest are counted per gear.
            string result = @$"select cast(d.Gear as int) power_grade,count(a.serial_nbr) number FROM 
            (select * from (
                SELECT ROW_NUMBER() OVER (PARTITION BY serial_nbr ORDER BY wks_visit_date desc) AS row_num, * from [mes_level2_iface].[dbo].[iv] where 1=1 and {cs.Join(" and ")}
                ) temp
            where temp.ROW_NUM=1 
            ) a
            left join mes_main.dbo.assembly_status b on a.serial_nbr=b.serial_nbr
            left join mes_main.dbo.wo_mfg c on b.workorder = c.workorder
            left join mes_main.dbo.NormalGear d on d.[Type] = 'NormalPowerGear' and d.WorkOrder = c.workorder and d.Min <= a.pmax and d.Max > a.pmax
            where d.Gear is not null
            group by d.Gear";

            // Work order and area filters go in the outer WHERE, after ranking, so the latest test
            // is chosen first and the serial is then kept or dropped by its work order or area.
            if (conditions.NotEmpty())
            {
                result =
            @$"select cast(d.Gear as int) power_grade,count(a.serial_nbr) number FROM 
                (select * from (
                    SELECT ROW_NUMBER() OVER (PARTITION BY serial_nbr ORDER BY wks_visit_date desc) AS row_num, * from [mes_level2_iface].[dbo].[iv] where 1=1 and {cs.Join(" and ")}
                    ) temp
                where temp.ROW_NUM=1 
                ) a
                left join mes_main.dbo.assembly_status b on a.serial_nbr=b.serial_nbr
                left join mes_main.dbo.wo_mfg c on b.workorder = c.workorder
                left join mes_main.dbo.NormalGear d on d.[Type] = 'NormalPowerGear' and d.WorkOrder = c.workorder and d.Min <= a.pmax and d.Max > a.pmax
                where d.Gear is not null and {conditions.Join(" and ")}
                group by d.Gear";
            }
            return result;
        }

        /// <summary>
        /// Unlike GenerateSQL, begin is exclusive here and missing filters fall back to "1=1"
        /// instead of throwing.
        /// </summary>
        public string CheckGearSQL(
            DateTime? begin, DateTime? end, string[] workorders, string[] areaCodes)
        {
            var cs = new List<string>();

            if (begin != null)
            {
                cs.Add($"a.wks_visit_date > '{begin.Sql()}'");
            }
            if (end != null)
            {
                cs.Add($"a.wks_visit_date < '{end.Sql()}'");
            }

            var conditions = new List<string>();
            if (workorders.NotEmpty())
            {
                // Work order and area filters are placed in the join to wo_mfg rather than in
                // WHERE, so they limit which wo_mfg rows join instead of which tests are kept.
                conditions.Add($"c.workorder IN ('{workorders.Select(x => x?.Replace("'", "''")).ToArray().Join("', '")}')");
            }
            if (areaCodes.NotEmpty())
            {
                conditions.Add($"c.area_code IN ('{areaCodes.Select(x => x?.Replace("'", "''")).ToArray().Join("', '")}')");
            }

            string conditionsWorkOrderAndAreaCode = conditions.NotEmpty() ? conditions.Join(" AND ") : "1=1";
            string conditionsDateRange = cs.NotEmpty() ? cs.Join(" AND ") : "1=1";


            // Lists distinct work orders that have tests in the date range but no NormalPowerGear
            // row in NormalGear.
            var result =
                $@"SELECT 
   DISTINCT c.workorder
FROM mes_level2_iface.dbo.iv a 
LEFT JOIN mes_main.dbo.assembly_status b 
    ON a.serial_nbr = b.serial_nbr
LEFT JOIN mes_main.dbo.wo_mfg c 
    ON b.workorder = c.workorder
    AND {conditionsWorkOrderAndAreaCode}
LEFT JOIN NormalGear d 
    ON c.workorder = d.WorkOrder 
    AND d.Type = 'NormalPowerGear'  
WHERE 
    {conditionsDateRange}
    AND d.Gear IS NULL;";

            return result;
        }

        /// <summary>
        /// 按 SQL 从 MES 获取数据。
        /// </summary>
        /// <param name="mes_main">MES Main 数据库。</param>
        /// <param name="sql">查询语句。</param>
        /// <param name="factoryAlias">工厂别名称。</param>
        public static Row[] Query(IDbClient mes_main, string sql, string factoryAlias = null)
        {
            if (mes_main == null)
            {
                throw new ArgumentNullException(nameof(mes_main));
            }
            if (sql.IsEmpty())
            {
                throw new ArgumentNullException(nameof(sql));
            }

            // The query result is disposed after the rows are filled; a failed query raises
            // SqlException.
            using (var query = mes_main.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                // Result columns power_grade and number are mapped onto Row properties of the same
                // names.
                var rows = query.Fill<Row>();
                // The alias is null when the caller passes none.
                foreach (var row in rows) row.factory_alias = factoryAlias;
                return rows;
            }
        }

        /// <summary>
        /// One Row holds one gear's module count for one factory.
        /// </summary>
        [Serializable]
        public sealed class Row
        {
            public string factory_alias { get; set; }
            public int power_grade { get; set; }
            public int number { get; set; }
            public double total { get; set; }
        }
        /// <summary>
        /// Profile chooses the factories; Areas and WorkOrders become IN filters in the SQL.
        /// </summary>
        [Serializable]
        public sealed class Condition
        {
            [Lang(300001, "生产基地"), ConditionProfile]
            public string Profile { get; set; }

            [Lang(300066, "开始时间")]
            public DateTime? BeginTime { get; set; } = null;

            [Lang(300067, "结束时间")]
            public DateTime? EndTime { get; set; } = null;

            [Lang(300002, "车间"), ConditionOption("selectareas", "areaname", "areacode")]
            public string[] Areas { get; set; }

            [Lang(300003, "工单号"), ConditionOption("selectwos", "workorder", "workorder")]
            public string[] WorkOrders { get; set; }

        }
    }
}
