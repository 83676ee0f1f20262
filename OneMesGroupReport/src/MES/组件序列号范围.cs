/*
 * Lists, for each work order, the contiguous ranges of module serial numbers that have been
 * generated, and saves them to an Excel file. Execute turns the optional work-order list into a
 * WHERE clause and splices it into one SQL statement. It runs that statement against the database
 * chosen by the condition's Profile and writes the mapped rows with SaveFile. The SQL splits each
 * serial into a prefix and a numeric tail using the work order's coding rule, finds runs of
 * consecutive tails, and reports each run's first serial, last serial and size next to work-order
 * details.
 */
using Apewer.Excel;
using Apewer.Source;
using Apewer;
using One.MesGroup;
using One;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 查询组件序列号范围
    /// </summary>
    [Template("组件序列号范围")]
    public sealed class 组件序列号范围 : TemplateBase<组件序列号范围.Condition>
    {
        /// <summary>
        /// Doubles single quotes so each work order fits inside a quoted SQL literal; null is
        /// returned as null.
        /// </summary>
        static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// The prefix length is the sum of the coding-rule sections before the Water_Code section,
        /// and the tail is the rightmost water_length characters converted to int. Runs are found
        /// with window functions ordered by workorder, prefix and water. A row starts a run unless
        /// the previous row has the same workorder and prefix and a tail one less, ends a run
        /// unless the next row continues it the same way, and is a middle row when both hold.
        /// Middle rows are removed before the second lead, so the next row after each run start is
        /// its run end.
        /// </summary>
        public override void Execute(Condition condition)
        {
            // 遍历查询参数，拼接筛选条件
            var conditions = new List<string>();

            // Only a non-empty work-order array adds a filter; each value is escaped and the list
            // becomes workorder in ('A', 'B').
            if (condition.Workorders.NotEmpty())
                conditions.Add("a.workorder in ('" + condition.Workorders.Select(Escape).ToArray().Join("', '") + "')");

            // With no filter w is empty and every assembly_status row is scanned. w limits only
            // the innermost serial scan; the generated_qty subquery still counts all
            // assembly_status rows of each work order.
            var w = conditions.IsEmpty() ? "" : "where " + conditions.Join(" and ");

            // 查询数据
            var sql = $@"

-- 报表输出
select

    -- 工单信息
    a.descriptions as area_desc, wo.product_code, wo.plan_qty, wo.target_qty, convert(nvarchar(19), wo.create_date, 120) as wo_time,
		
		-- 工单的已生码数量
		generated.qty as generated_qty,

    -- 主查询
    x.workorder, x.sn_first, x.prefix, x.water, case when x.sn_first = x.sn_last then null else x.sn_last end as sn_last, x.sn_count

from (
    -- 主查询
    select
        -- 只保留起始条码，追加结束条码和流水号差值
        workorder, serial_nbr as sn_first, prefix, water,
        case when is_last = 1 then serial_nbr else sn_next end as sn_last,
        case when is_last = 1 then 1 else water_next - water + 1 end as sn_count
    from (
        -- 查询前一个流水号和后一个流水号
        select
            workorder, serial_nbr, prefix, water,
            is_first, is_last, is_middle,
            lead(workorder) over (order by workorder, prefix, water) as wo_next,
            lead(serial_nbr) over (order by workorder, prefix, water) as sn_next,
            lead(prefix) over (order by workorder, prefix, water) as prefix_next,
            lead(water) over (order by workorder, prefix, water) as water_next,
            lead(is_last) over (order by workorder, prefix, water) as next_is_last
        from (
            select 
                workorder, serial_nbr, prefix, water,
                case when workorder = wo_previous and prefix = prefix_previous and water - 1 = water_previous then 0 else 1 end is_first,
                case when workorder = wo_next and prefix = prefix_next and water + 1 = water_next then 0 else 1 end is_last,
                case when workorder = wo_previous and prefix = prefix_previous and water - 1 = water_previous and workorder = wo_next and prefix = prefix_next and water + 1 = water_next then 1 else 0 end as is_middle
            from (
                select
                    a.workorder, a.serial_nbr, a.prefix, a.water,
                    lag(workorder) over (order by a.workorder, a.prefix, a.water) as wo_previous,
                    lag(serial_nbr) over (order by a.workorder, a.prefix, a.water) as sn_previous,
                    lag(prefix) over (order by a.workorder, a.prefix, a.water) as prefix_previous,
                    lag(water) over (order by a.workorder, a.prefix, a.water) as water_previous,
                    lead(workorder) over (order by a.workorder, a.prefix, a.water) as wo_next,
                    lead(serial_nbr) over (order by a.workorder, a.prefix, a.water) as sn_next,
                    lead(prefix) over (order by a.workorder, a.prefix, a.water) as prefix_next,
                    lead(water) over (order by a.workorder, a.prefix, a.water) as water_next
                from (
                    -- 查询每个组件的前缀和流水号
                    select
                        a.workorder, a.serial_nbr,
                        case when r.prefix_length is not null then left(a.serial_nbr, r.prefix_length) end prefix,
                        case when r.water_length > 0 then convert(int, right(a.serial_nbr, r.water_length)) end water
                    from assembly_status a
                    left join new_workorder_info i on i.workorder = a.workorder
                    left join (
                        -- 查询每个编码规则的流水码长度、前缀长度和后缀长度
                        select
                            r.codingrule_code, sum(r.prefix_length) as prefix_length, r.water_length, sum(r.postfix_length) as postfix_length
                        from (
                            -- 查询编码规则每一节的位置和长度
                            select
                                r.codingrule_code, r.codesection_seq, r.codesection_lenght,
                                w.codesection_seq as water_seq, w.codesection_lenght as water_length,
                                case when r.codesection_seq < w.codesection_seq then r.codesection_lenght else 0 end prefix_length,
                                case when r.codesection_seq > (w.codesection_seq + w.codesection_lenght) then r.codesection_lenght else 0 end postfix_length
                            from rule_CodeSectionConfig r
                            left join (
                                -- 查询每个编码规则的流水码位置
                                select codingrule_code, codesection_seq, codesection_lenght
                                from rule_CodeSectionConfig
                                where codesection_code = 'Water_Code'
                            ) w on r.codingrule_code = w.codingrule_code
                        ) r
                        group by codingrule_code, r.water_length
                    ) r on r.codingrule_code = i.serialcoderule
                    {w}
                    -- where a.workorder in ('MBZ2504011')
                ) a
            ) x
        ) x
        where is_middle = 0
    ) x
    where is_first = 1
) x

left join wo_mfg wo on wo.workorder = x.workorder
left join df_areas a on wo.area_code = a.area_code
left join df_source oem on wo.OEMcustomer = oem.source_value
left join assembly_status m on m.serial_nbr = x.sn_first
left join (select workorder, count(*) as qty from assembly_status group by workorder) generated on generated.workorder = wo.workorder

where wo.workorder is not null
order by a.area_code, wo.create_date, wo.workorder, m.create_date, x.prefix, x.water

";

            Row[] array;
            // The connection is obtained from the base class by Profile and disposed once the rows
            // have been read.
            using (var mes = base.Poly.MesSubscribedDB(condition.Profile))
            {
                // Each row is one run. Example: tails 1, 2, 3 and 7 under one work order and
                // prefix give 1 first, 2 middle, 3 last, and 7 both first and last. After 2 is
                // removed, 1 pairs with 3 for sn_count 3 - 1 + 1 = 3, while 7 keeps count 1 and
                // shows sn_last as null because it equals sn_first. Serials with no matching
                // coding rule get a null prefix and tail, so each forms a one-serial run. Runs
                // whose work order is absent from wo_mfg are dropped.
                array = mes.Query<Row>(sql);
            }

            // Writes the rows to RangeOfSerialNbr.xlsx; Row property names match the SQL column
            // aliases, and wo_time arrives already formatted by style 120 as yyyy-mm-dd hh:mi:ss.
            this.SaveFile(array, "RangeOfSerialNbr.xlsx");
        }



        /// <summary>
        /// 报表结果
        /// </summary>
        public sealed class Row
        {
            /// <summary>
            /// 区域名称
            /// </summary>
            [Lang(0, "车间"), Width(100)]
            public string area_desc { get; set; }

            /// <summary>
            /// 工单创建时间
            /// </summary>
            [Lang("工单创建时间"), Width(170)]
            public string wo_time { get; set; }

            /// <summary>
            /// 工单编号
            /// </summary>
            [Lang(300003, "工单号"), Width(200)]
            public string workorder { get; set; }

            /// <summary>
            /// 产品编码
            /// </summary>
            [Lang("产品编码"), Width(200)]
            public string product_code { get; set; }

            /// <summary>
            /// 工单计划生产数
            /// </summary>
            [Lang("计划数量"), Width(100)]
            public int plan_qty { get; set; }

            /// <summary>
            /// 工单生产数量
            /// </summary>
            [Lang("工单数量"), Width(100)]
            public int target_qty { get; set; }

            /// <summary>
            /// 组件生码数
            /// </summary>
            [Lang("工单已生码数量"), Width(100)]
            public int generated_qty { get; set; }

            /// <summary>
            /// 起始组件序列号
            /// </summary>
            [Lang("起始组件序列号"), Width(250)]
            public string sn_first { get; set; }

            /// <summary>
            /// 结束组件序列号
            /// </summary>
            [Lang("结束组件序列号"), Width(250)]
            public string sn_last { get; set; }

            /// <summary>
            /// 本次生码数量
            /// </summary>
            [Lang("本次生码数量"), Width(100)]
            public string sn_count { get; set; }
        }

        /// <summary>
        /// 报表条件
        /// </summary>
        public sealed class Condition
        {
            /// <summary>
            /// 生产基地
            /// </summary>
            [Lang(300001, "生产基地")]
            [ConditionProfile]
            public string Profile { get; set; }

            /// <summary>
            /// 工单号码
            /// </summary>
            [Lang(300003, "工单号")]
            [ConditionOption("selectwos", "workorder", "workorder")]
            public string[] Workorders { get; set; }
        }
    }
}
