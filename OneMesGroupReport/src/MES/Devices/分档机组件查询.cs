/*
 * Builds a spreadsheet of the modules that passed a separator station, gathered across the
 * factories selected by a profile. Execute checks the condition and builds one SQL text with
 * GenerateSQL. It runs that text against the database from Poly.MesSubscribedDB for each factory
 * through Query, which tags each row with the factory alias. When return values are given, it
 * keeps only rows whose return_value holds one of them, then saves the rows as an .xlsx file. For
 * each separator request, the SQL also fetches the latest N40, N60, HEL and hold defect records
 * and the latest security-code check created before that request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using static One.OneLanguageExtensions;

#pragma warning disable CS1591
#pragma warning disable IDE0060
namespace One.MesGroup.Report.MES.Devices
{

    [Template("分档机组件查询", "/report/mes/devices/serials-grading")]
    public class 分档机组件查询 : TemplateBase<分档机组件查询.Condition>
    {

        /// <summary>
        /// Throws when the condition is null, either time bound is missing, no factory is found, or
        /// no row is left after filtering.
        /// </summary>
        public override void Execute(Condition condition)
        {
            // 完善查询条件。
            if (condition == null) throw new Exception(First(Lang, 300636, "查询条件无效。"));

            // 读取查询条件。
            var profile = condition.Profile;
            var begin = condition.BeginTime;
            var end = condition.EndTime;
            var workorders = condition.WorkOrders;
            var serials = condition.Serials;
            var lineIds = condition.LineIds;
            // Duplicate requested values are removed before they are matched against each row's
            // return_value.
            var returnValues = Apewer.TextUtility.Distinct(condition.ReturnValues);

            // 验证查询条件。
            if (begin == null && end == null) throw new ArgumentException(First(Lang, 300638, "未指定时间范围。"));
            if (begin == null) throw new ArgumentException(First(Lang, 300639, "未指定起始时间。"));
            if (end == null) throw new ArgumentException(First(Lang, 300640, "未指定结束时间。"));

            // 查询工厂列表。
            var factories = SelectFactories(profile);
            if (factories.IsEmpty()) throw new ArgumentException(First(Lang, 300641, "无厂区。"));

            // 生成查询条件。
            var sql = GenerateSQL(begin, end, workorders, serials, lineIds);

            // 查询每个基地的数据。
            var list = new List<Row>();
            // The same SQL text is reused for every factory, and rows are appended in factory
            // order.
            foreach (var factory in factories)
            {
                using (var db = Poly.MesSubscribedDB(factory.Key))
                {
                    // A factory for which no database client is returned adds no rows instead of
                    // failing the whole report.
                    if (db == null) continue;
                    var array = Query(db, sql, factory.Alias);
                    list.AddRange(array);
                }
            }

            // 删除不匹配挡位。
            if (returnValues.NotEmpty())
            {
                var list2 = new List<Row>(list.Count);
                foreach (var row in list)
                {
                    if (row.return_value.IsEmpty()) continue;
                    // One return_value may list several positions, split on '|' or ','. For
                    // example, "A1|B2,C3" gives A1, B2 and C3, and the row is kept when any
                    // requested value equals one of them exactly. Rows with an empty return_value
                    // are dropped whenever a filter is given.
                    var split = row.return_value.Split('|', ',');
                    if (returnValues.Any(x => split.Contains(x)))
                        list2.Add(row);
                }
                list = list2;
            }


            // 产生导出文件。
            if (list.IsEmpty()) throw new ArgumentException(First(Lang, 300637, "无数据。"));
            Column.Reflect<Row>();
            var array2 = list.ToArray();
            _Extensions.SaveFile(this, array2, First(Lang, 300493, "分档机组件查询") + ".xlsx");
        }

        /// <summary>
        /// Each given criterion becomes one predicate, ANDed into the innermost where clause. The
        /// end bound is exclusive, and text values are escaped and quoted: serials ["A","B"] give
        /// s.serial_nbr in ('A', 'B'). Execute always passes both times, so the range is always
        /// present from there.
        /// </summary>
        public string GenerateSQL(DateTime? begin, DateTime? end, string[] workorders, string[] serials, string[] lineIds)
        {
            string[] conditions;
            {
                var cnd = new List<string>();
                if (begin != null)
                    cnd.Add("s.request_time >= '" + begin.Sql() + "'");
                if (end != null)
                    cnd.Add("s.request_time < '" + end.Sql() + "'");
                if (serials.NotEmpty())
                    cnd.Add("s.serial_nbr in ('" + serials.Select(x => Apewer.Source.SourceUtility.Escape(x, 0)).ToArray().Join("', '") + "')");
                if (lineIds.NotEmpty())
                    cnd.Add("s.line_id in ('" + lineIds.Select(x => Apewer.Source.SourceUtility.Escape(x, 0)).ToArray().Join("', '") + "')");
                if (workorders.NotEmpty())
                    cnd.Add("m.workorder in ('" + workorders.Select(x => Apewer.Source.SourceUtility.Escape(x, 0)).ToArray().Join("', '") + "')");
                conditions = cnd.ToArrayOrNull();
                // Without at least one predicate, the joined clause after "and" would be empty and
                // the SQL invalid.
                if (conditions.IsEmpty()) throw new ArgumentException("未指定查询条件。");
            }

            // The innermost select keeps requests whose serial exists in assembly_status. The
            // middle level groups by request aiid, so a serial graded twice yields two rows, and
            // takes the highest defect aiid and check id created before that request as the
            // latest. The outer level joins back on those ids to read the full records; a null id
            // leaves those columns null.
            return $@"
select
    x.serial_nbr,
    s.line_id, s.return_value, convert(varchar(23), s.request_time, 120) as [time], s.error_msg,
    m.workorder, m.pallet_nbr, m.final_grade, m.serial_status, m.el_grade, m.final_grade, m.exterior_grade, m.power_grade, m.current_grade, 
    n40type.defect_type_desc as n40_defect, n40.defect_position as n40_position,
    n60type.defect_type_desc as n60_defect, n60.defect_position as n60_position,
    heltype.defect_type_desc as hel_defect, hel.defect_position as hel_position,
    hold.remark as hold_remark,
    chk.result as chk_result
from (
    -- 关联其它表，取分档时间之前的最后一次
    select
        x.serial_nbr, x.aiid, x.request_time,
        max(n40.aiid) as n40_aiid,
        max(n60.aiid) as n60_aiid,
        max(hel.aiid) as hel_aiid,
        max(hold.aiid) as hold_aiid,
        max(chk.id) as chk_id
    from (
        -- 主查询（根据查询条件确定组件序列号）
        select
            m.serial_nbr,
            s.aiid, s.request_time
        from mes_level2_iface.dbo.separator_request_log s
        left join mes_main.dbo.assembly_status m on s.serial_nbr = m.serial_nbr
        left join mes_level2_iface.dbo.separator_lines l on s.line_id = l.line_id
        where m.serial_nbr is not null
            and {conditions.Join(" and ")}
            -- and s.request_time >= '2025-06-01'
            -- and s.request_time < '2025-06-06'
            -- and s.serial_nbr in ('')
            -- and s.line_id in ('{{lineIds.Join(""', '"")}}')"";
            -- and l.area_code ('')
            -- and m.workorder in ('')
    ) x

    -- 层压后检验不良
    left join mes_main.dbo.defects n40 on x.serial_nbr = n40.serial_nbr and n40.process_code = 'N40' and n40.create_date < x.request_time

    -- 全检不良
    left join mes_main.dbo.defects n60 on x.serial_nbr = n60.serial_nbr and n60.process_code = 'N60' and n60.create_date < x.request_time

    -- HEL 不良
    left join mes_main.dbo.defects hel on x.serial_nbr = hel.serial_nbr and hel.process_code = 'HEL' and hel.create_date < x.request_time

    -- 扣留
    left join mes_main.dbo.defects hold on x.serial_nbr = hold.serial_nbr and hold.process_code in ('QC', 'BatchHold') and hold.create_date < x.request_time

    -- 三码校验
    left join mes_main.dbo.wks_serialsecuritycode_log chk on x.serial_nbr = chk.serial_nbr and chk.create_date < x.request_time

    group by x.serial_nbr, x.aiid, x.request_time
) x

-- 主要信息
left join mes_level2_iface.dbo.separator_request_log s on x.aiid = s.aiid
left join mes_main.dbo.assembly_status m on s.serial_nbr = m.serial_nbr

-- 层压后检验不良
left join mes_main.dbo.defects n40 on n40.aiid = x.n40_aiid
left join mes_main.dbo.config_defect_type n40type on n40.defect_type_id = n40type.defect_type_id

-- 全检不良
left join mes_main.dbo.defects n60 on n60.aiid = x.n60_aiid
left join mes_main.dbo.config_defect_type n60type on n60.defect_type_id = n60type.defect_type_id

-- HEL 不良
left join mes_main.dbo.defects hel on hel.aiid = x.hel_aiid
left join mes_main.dbo.config_defect_type heltype on hel.defect_type_id = heltype.defect_type_id

-- 扣留
left join mes_main.dbo.defects hold on hold.aiid = x.hold_aiid
left join mes_main.dbo.config_defect_type holdtype on hold.defect_type_id = holdtype.defect_type_id

-- 三码校验
left join mes_main.dbo.wks_serialsecuritycode_log chk on x.chk_id = chk.id

-- 按时间排序
order by x.aiid desc
";
        }

        /// <summary>
        /// Throws on a null client, empty SQL or a failed query. Columns are filled into Row by
        /// SourceUtility.Fill, then factory_alias is set on every row, left null when no alias is
        /// passed.
        /// </summary>
        public static Row[] Query(Apewer.Source.IDbClient mes_main, string sql, string factoryAlias = null)
        {
            if (mes_main == null) throw new ArgumentNullException(nameof(mes_main));
            if (sql.IsEmpty()) throw new ArgumentNullException(nameof(sql));
            using (var adorm = mes_main.Query(sql))
            {
                if (!adorm.Success) throw new SqlException(adorm);
                var array = Apewer.Source.SourceUtility.Fill<Row>(adorm);
                foreach (var i in array) i.factory_alias = factoryAlias;
                return array;
            }
        }

        /// <summary>
        /// Export columns; each attribute carries a language id with its default caption and, on
        /// some columns, a width. power_grade is an int while the other columns are strings.
        /// </summary>
        [Serializable]
        public sealed class Row
        {
            [Lang(300009, "基地")] public string factory_alias { get; set; }
            [Lang(300680, "时间")] public string time { get; set; }
            [Lang(300068, "组件序列号"), Width(200)] public string serial_nbr { get; set; }
            [Lang(300137, "线别"), Width(70)] public string line_id { get; set; }
            [Lang(300656, "位置"), Width(70)] public string return_value { get; set; }
            [Lang(300681, "错误信息"), Width(200)] public string error_msg { get; set; }
            [Lang(300003, "工单号")] public string workorder { get; set; }
            [Lang(300069, "托盘号")] public string pallet_nbr { get; set; }
            [Lang(20262, "组件状态"), Width(70)] public string serial_status { get; set; }
            [Lang(300072, "功率挡位"), Width(70)] public int power_grade { get; set; }
            [Lang(300073, "电流挡位"), Width(70)] public string current_grade { get; set; }
            [Lang(300386, "最终等级"), Width(70)] public string final_grade { get; set; }
            [Lang(300385, "EL 等级"), Width(70)] public string el_grade { get; set; }
            [Lang(300384, "外观等级"), Width(70)] public string exterior_grade { get; set; }
            [Lang(21271, "三码校验"), Width(70)] public string chk_result { get; set; }
            [Lang(300682, "层压后检不良"), Width(100)] public string n40_defect { get; set; }
            [Lang(300683, "层压后检不良位")] public string n40_position { get; set; }
            [Lang(300684, "全检不良"), Width(100)] public string n60_defect { get; set; }
            [Lang(300685, "全检不良位置")] public string n60_position { get; set; }
            [Lang(300686, "HEL 不良"), Width(100)] public string hel_defect { get; set; }
            [Lang(300687, "HEL 不良位置")] public string hel_position { get; set; }
            [Lang(300688, "批次扣留备注"), Width(200)] public string hold_remark { get; set; }
        }

        /// <summary>
        /// BeginTime and EndTime are nullable but Execute requires both. The arrays are optional
        /// filters, and ReturnValues is applied after the query rather than in SQL.
        /// </summary>
        [Serializable]
        public sealed class Condition
        {
            [Lang(300001, "生产基地"), ConditionProfile] public string Profile { get; set; }
            [Lang(300066, "开始时间")] public DateTime? BeginTime { get; set; }
            [Lang(300067, "结束时间")] public DateTime? EndTime { get; set; }
            [Lang(300003, "工单号"), ConditionOption("selectwos", "workorder", "workorder")] public string[] WorkOrders { get; set; }
            [Lang(300068, "组件序列号")] public string[] Serials { get; set; }
            [Lang(300111, "产线"), ConditionOption("separatorLines", "lineDesc", "lineId")] public string[] LineIds { get; set; }
            [Lang(300656, "位置"), ConditionOption("separatorPositions", "returnValue", "returnValue")] public string[] ReturnValues { get; set; }
        }

    }
}
