/*
 * Builds the repair report: filter values from Condition become optional SQL predicates, one query
 * runs on the database handed in by the base template, and each result row is copied into a Row
 * tagged with the factory alias. Execute calls the parameterless Standard, which passes a profile
 * selector and a callback to the generic Standard of the base; the callback runs the private
 * Standard for the given database. The query first reduces matching defects to one line per defect
 * record, with the newest related repair visit and M15 visit, then joins descriptive tables back
 * onto that record.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 返修报表。
    /// </summary>
    [Template("返修报表", "/mes/report/repair")]
    public partial class 返修报表 : TemplateBase
    {
        /// <summary>
        /// 检查模板能否使用。
        /// </summary>
        public override bool Available() => true;

        /// <summary>
        /// 执行模板。
        /// </summary>
        public override string Execute() => Standard();

        /// <summary>
        /// The callback receives a database, the parsed condition and a factory object; only the
        /// factory's Alias reaches the row building.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        /// <summary>
        /// Doubles every apostrophe so a value can sit inside a single-quoted SQL literal, so A'B
        /// becomes A''B; a null input stays null.
        /// </summary>
        private static string Quote(string value) => value?.Replace("'", "''");

        private List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // Collects optional predicates; each is added only when its condition field yields a
            // value, and they are joined with and further down.
            var wheresqlArray = new List<string>();
            //序列号
            var serials = TextUtility.Distinct(Quote(condition.Serials).SplitValues());
            if (serials.NotEmpty()) wheresqlArray.Add($" d.serial_nbr in ('{serials.Join("', '")}') ");
            //不良检验时间
            var bt = condition.BeginTime.AsDateTime();
            // Begin is inclusive and end exclusive, so a range from one midnight to the next
            // covers exactly one day of defect records.
            if (bt.HasValue) wheresqlArray.Add($" d.create_date >= '{bt.Sql()}' ");
            var et = condition.EndTime.AsDateTime();
            if (et.HasValue) wheresqlArray.Add($" d.create_date < '{et.Sql()}' ");
            //工单
            var workorders = Quote(condition.WorkOrders).SplitValues();
            if (workorders.NotEmpty()) wheresqlArray.Add($" wo.workorder in ('{workorders.Join("', '")}') ");
            //订单
            var saleorders = Quote(condition.SaleOrders).SplitValues();
            if (saleorders.NotEmpty()) wheresqlArray.Add($" wo.sale_order in ('{saleorders.Join("', '")}') ");
            //厂区
            var areacodes = Quote(condition.AreaCodes).SplitValues();
            if (areacodes.NotEmpty()) wheresqlArray.Add($" wo.area_code in ('{areacodes.Join("', '")}') ");
            //不良
            var defects = Quote(condition.Defects).SplitValues();
            // Filters on the defect group of the defect type, which the inner query joins as dt.
            if (defects.NotEmpty()) wheresqlArray.Add($" dt.defect_group_id in ('{defects.Join("','")}') ");
            // The text starts with and because the inner query already has a where on workstation
            // process codes; with serial A and begin time T it becomes: and d.serial_nbr in ('A')
            // and d.create_date >= 'T'. Every alias used here (d, wo, dt) must be joined in the
            // inner query, where wheresql is inserted.
            var wheresql = wheresqlArray.Count > 0 ? "and " + wheresqlArray.Join(" and ") : "";


            // The inner query keeps defects recorded at workstations whose process code is QEL, RW
            // or QC and groups by defect aiid, so each defect record gives one row there; max
            // picks the highest-aiid MEND visit of type M with the same uniqueid and the
            // highest-aiid M15 visit of the serial. The outer query joins work order, product,
            // color, cell lot, lamination station, repairer and shift details back onto that row,
            // maps MENDING and MENDED to the ismend labels and sorts by defect creation date.
            var sql = $@"
select
    d.create_date, d.serial_nbr, d.process_code, d.uniqueid, d.wks_id, d.defect_position, 
    wo.workorder, wo.sale_order, wo.area_code, wo.cell_qty, wo.mod_color, wo.product_code,
    dt.defect_type_id, dt.defect_type_desc,
    dg.defect_group_id, dg.defect_group_desc,
    color.source_desc, -- 组件颜色（中文）
    prod.process_type_desc, --工艺类型
    cell.part_nbr, cell.lot_nbr, cell.wks_id as weldwks, -- 焊接信息
    trace15.wks_id as dcwks_id, wks15.wks_desc as dcwks_desc, -- 叠层信息

    u.nickname, -- 返修人
    st.descriptions, --班次

    d.defect_position as defect_position, -- 不良片位
    -- STUFF((select ',' + defect_position from defects a where a.defect_type_id = d.defect_type_id and a.serial_nbr = d.serial_nbr and a.wks_id = d.wks_id and d.UniqueId = a.UniqueId for xml path('')), 1, 1, '') AS defect_position2,

    case
        when d.process_code = 'MENDING' THEN '未返修'
        when d.process_code = 'MENDED' THEN '已返修'
    else '未知' END AS ismend,

    qc.create_date as retime -- 返修时间

from (
    select
        d.aiid as defect_aiid,
        sum(len(d.defect_position)-len(replace(d.defect_position,',',''))+1) as defect_cell_qty,
        max(qc.aiid) as qc_aiid,
        max(trace15.aiid) as m15_aiid
    from defects d
    left join config_defect_type dt on d.defect_type_id = dt.defect_type_id
    left join config_workstation wks on d.wks_id = wks.wks_id
    left join assembly_status asm on d.serial_nbr = asm.serial_nbr
    left join wo_mfg wo on asm.workorder = wo.workorder
    left join qc_visit qc on d.serial_nbr = qc.serial_nbr and (qc.wks_id = 'MEND' and qc.visit_type = 'M') and qc.uniqueid = d.uniqueid
    left join trace_workstation_visit trace15 on trace15.serial_nbr = d.serial_nbr and trace15.processcode = 'M15'
    where wks.process_code in ('QEL','RW', 'QC')
        {wheresql}
        -- and d.create_date >= '2024-09-01' and d.create_date < '2024-09-02' -- 1306 rows
        -- and dt.defect_group_id in ('97', '98') -- 347 rows
        -- and wo.workorder in ('')
        -- and wo.sale_order in ('')
    --group by d.aiid
    group by d.aiid
) x

left join defects d on d.aiid = x.defect_aiid
left join config_defect_type dt on d.defect_type_id = dt.defect_type_id
left join config_workstation wks on d.wks_id = wks.wks_id
left join assembly_status asm on d.serial_nbr = asm.serial_nbr
left join wo_mfg wo on asm.workorder = wo.workorder

left join config_defect_group dg on dg.defect_group_id = dt.defect_group_id
left join config_products prod on prod.product_code = wo.product_code
left join df_source color on wo.mod_color = color.source_value and color.source_group_name = 'MOD_COLOR'
left join trace_componnet_lot cell on cell.serial_nbr = d.serial_nbr and cell.part_type = 'CELL'
left join trace_workstation_visit trace15 on trace15.aiid = x.m15_aiid
left join config_workstation wks15 on trace15.wks_id = wks15.wks_id

left join qc_visit qc on qc.aiid = x.qc_aiid
left join mes_auth.dbo.df_user u on u.username = qc.operator
left join df_shift_type st on st.shift_type = u.shift_code

order by d.create_date

";
            using (var q = mesMain.Query(sql))
            {
                // A failed query is raised as SqlException instead of returning a partial list.
                if (!q.Success) throw new SqlException(q);
                var rows = new List<Row>();
                for (var i = 0; i < q.Rows; i++)
                {
                    // DefectCellQty counts comma-separated positions: 3,5,7 has two commas and
                    // gives 3, while an empty position gives 0. CheckDate and ReTime stay null
                    // when their column is null.
                    rows.Add(new Row
                    {
                        FactoryAlias = factoryAlias,
                        SerialNbr = q.Text(i, "serial_nbr"),
                        SaleOrder = q.Text(i, "sale_order"),
                        WorkOrder = q.Text(i, "workorder"),
                        CellQty = q.Text(i, "cell_qty"),
                        SerialColor = q.Text(i, "source_desc"),
                        PartNbr = q.Text(i, "part_nbr"),
                        LotNbr = q.Text(i, "lot_nbr"),
                        DefectGroupDesc = q.Text(i, "defect_group_desc"),
                        DefectTypeDesc = q.Text(i, "defect_type_desc"),
                        DefectPosition = q.Text(i, "defect_position"),
                        WeldWks = q.Text(i, "WeldWks"),
                        ElWks = q.Text(i, "wks_id"),
                        StackWks = q.Text(i, "dcwks_desc"),
                        NickName = q.Text(i, "nickname"),
                        ShiftType = q.Text(i, "descriptions"),
                        CheckDate = q.DateTime(i, "create_date")?.Sql(),
                        IsMend = q.Text(i, "IsMend"),
                        DefectCellQty = q.Text(i, "defect_position").IsEmpty() ? 0 : Regex.Matches(q.Text(i, "defect_position"), ",").Count + 1,
                        
                        ReTime = q.DateTime(i, "retime")?.Sql(),
                    });
                }
                return rows;
            }
        }

        /// <summary>
        /// Filter values filled by the base template; every field is optional text, and list fields
        /// are split into separate values with SplitValues.
        /// </summary>
        private sealed class Condition
        {
            //生产基地
            public string Profile { get; set; }
            //不良时间
            public string BeginTime { get; set; }
            public string EndTime { get; set; }

            //厂区
            public string AreaCodes { get; set; }
            //订单号
            public string SaleOrders { get; set; }
            //工单号
            public string WorkOrders { get; set; }
            //序列号
            public string Serials { get; set; }
            //不良分类
            public string Defects { get; set; }

        }
        /// <summary>
        /// One report line; every field except DefectCellQty is copied as text from a query column,
        /// with dates formatted by Sql().
        /// </summary>
        private class Row
        {
            //product_factory
            public string FactoryAlias { get; set; }
            //序列号
            public string SerialNbr { get; set; }
            //订单号
            public string SaleOrder { get; set; }
            //工单号
            public string WorkOrder { get; set; }
            //电池片数量
            public string CellQty { get; set; }
            //颜色
            public string SerialColor { get; set; }
            //PartNbr
            public string PartNbr { get; set; }
            //LotNbr
            public string LotNbr { get; set; }
            //不良大分类
            public string DefectGroupDesc { get; set; }
            //不良小分类
            public string DefectTypeDesc { get; set; }
            //不良片位
            public string DefectPosition { get; set; }
            //焊接站点
            public string WeldWks { get; set; }
            //返修站点
            public string ElWks { get; set; }
            //叠层站点
            public string StackWks { get; set; }
            //返修人
            public string NickName { get; set; }
            //班次
            public string ShiftType { get; set; }

            //不良检验时间
            public string CheckDate { get; set; }
            //是否返修
            public string IsMend { get; set; }
            //不良电池片数
            public int DefectCellQty { get; set; }
            //返修时间
            public string ReTime { get; set; }
        }
    }
}
