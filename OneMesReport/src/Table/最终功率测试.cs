using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Table
{
    /// <summary>
    /// 提供“最终功率测试报表”相关功能。
    /// </summary>
    public class 最终功率测试
    {
        /// <summary>
        /// Enforces an upper bound on list filters. A null array means the filter was not given and
        /// passes unchecked. An oversized list throws before any SQL is built, so the message can
        /// tell the user to split the query.
        /// </summary>
        private static void RestrictCount<T>(T[] array, int maxCount, string name)
        {
            if (array == null) return;
            if (array.Length > maxCount) throw new Exception($"输入的{name}数量【{array.Length}】过多，请分多次查询。");
        }

        /// <summary>
        /// Escapes each value separately so that Join can place them between the quote delimiters
        /// of an IN list.
        /// </summary>
        private static string[] EscapeAll(string[] values)
        {
            return values.Select(value => value.Escape()).ToArray();
        }

        /// <summary>
        /// 获取最终功率测试（标准）。
        /// </summary>
        public object[] Standard(IDbClient mes_main, Condition condition)
        {
            if (mes_main == null) throw new ArgumentNullException(nameof(mes_main));
            if (condition == null) throw new ArgumentNullException(nameof(condition));

            // 查询条数限制
            RestrictCount(condition.serial_nbr, 10000, "组件序列号");
            RestrictCount(condition.pallet_nbr, 10000, "托盘号");
            
            List<string> where_and = new List<string>();
            // The time window is half-open: begin is inclusive and end is exclusive. Querying one
            // day therefore means begin = that day 00:00 and end = the next day 00:00.
            if (condition.begin != null) where_and.Add($" iv.wks_visit_date >= '{condition.begin.Value.Sql()}' ");
            if (condition.end != null) where_and.Add($" iv.wks_visit_date < '{condition.end.Value.Sql()}' ");
            if (condition.area_code.NotEmpty()) where_and.Add($" wo.area_code in ('{EscapeAll(condition.area_code).Join("', '")}') ");
            if (condition.sale_order.NotEmpty()) where_and.Add($" wo.sale_order in ('{EscapeAll(condition.sale_order).Join("', '")}') ");
            if (condition.workorders.NotEmpty()) where_and.Add($" a.workorder in ('{EscapeAll(condition.workorders).Join("', '")}') ");
            if (condition.serial_nbr.NotEmpty()) where_and.Add($" a.serial_nbr in ('{EscapeAll(condition.serial_nbr).Join("', '")}') ");
            if (condition.pallet_nbr.NotEmpty()) where_and.Add($" a.pallet_nbr in ('{EscapeAll(condition.pallet_nbr).Join("', '")}') ");
            if (condition.check_nbr.NotEmpty()) where_and.Add($" pack.check_nbr in ('{EscapeAll(condition.check_nbr).Join("', '")}') ");
            if (condition.container_nbr.NotEmpty()) where_and.Add($" pack.container_nbr in ('{EscapeAll(condition.container_nbr).Join("', '")}') ");
            // At least one filter must be present. Without one, the query would read the whole iv
            // table.
            if (where_and.IsEmpty()) throw new ArgumentException("未指定查询条件。");

            string sweepFields = "";
            // The sweep and LTI columns are selected only for this profile. For every other
            // profile, the matching StandardResultRow properties stay null.
            if (OneProgram.ProfileName == "旭合100") sweepFields = ",iv.sweep_time,iv.sweep_direction,iv.sweep_mode,iv.lti,iv.isc_moncell";
            
            var where = "where " + where_and.Join(" and ");
            
            // The inner select picks the serials that match the filters. CROSS APPLY then keeps,
            // for each serial, only its newest CELL trace record (the highest aiid). A serial with
            // no CELL record is dropped from the result entirely. The filters are applied to the
            // inner select only; the outer joins bring in every iv row for each chosen serial.
            var sql = $@"
select
    -- 组件基本信息
    x.serial_nbr,
    a.product_code ,a.pallet_nbr, a.workorder, a.exterior_grade, a.el_grade, a.final_grade, a.Module_Color as mod_color,
    a.power_grade as PowerGrade, a.current_grade as CurrentGrade,

    -- 工单信息    
    wo.cell_qty,
    
    -- 供应商
    ms.descriptions as cell_supplier,
    
    -- 电池片子批
    c.lot_nbr as cell_batch,
    cell.cell_uop, cell.cell_color, cell.cell_grade, cell.cell_type, cell.cell_eff, cell.cell_large, cell.cell_size, cell.crys_type,
    
    -- IV
    iv.wks_visit_date, iv.wks_id, iv.pmax, iv.voc, iv.isc, iv.vpm, iv.ipm, iv.ff, iv.rs, iv.rsh, iv.eff, iv.temp, iv.env_temp, iv.surf_temp Tmod, iv.sun_ref, iv.std_isc
    {sweepFields}
from (
    -- 追加每个条码的最后一次焊接扣料记录
    select
        a.serial_nbr, b.aiid
    from (
        -- 传入查询条件，确定条码
        select distinct
            a.serial_nbr
        from mes_level2_iface.dbo.iv iv
        left join mes_main.dbo.assembly_status a on a.serial_nbr = iv.serial_nbr
        left join mes_main.dbo.wo_mfg wo on wo.workorder = a.workorder
        left join mes_main.dbo.pack_pallets pack on pack.pallet_nbr = a.pallet_nbr
        {where}
    ) a
    cross apply (
        select top 1 aiid 
        from mes_main.dbo.trace_componnet_lot 
        where serial_nbr = a.serial_nbr and part_type = 'CELL'
        order by aiid desc
    ) b
) x
left join mes_main.dbo.trace_componnet_lot c on x.aiid = c.aiid
left join (
    -- 查询电池片子批信息
    select
        lot_nbr, part_nbr,
        max(cell_uop) as cell_uop, max(cell_color) as cell_color, max(cell_grade) as cell_grade, max(cell_type) as cell_type, 
        max(cell_eff) as cell_eff, max(cell_large) as cell_large, max(cell_size) as cell_size, max(crys_type) as crys_type
    from (
        select
            lot_nbr, part_nbr,
            case attr_code when 'cell_uop' then attr_value end as cell_uop,
            case attr_code when 'cell_color' then attr_value end as cell_color,
            case attr_code when 'cell_grade' then attr_value end as cell_grade,
            case attr_code when 'cell_type' then attr_value end as cell_type,
            case attr_code when 'cell_eff' then attr_value end as cell_eff,
            case attr_code when 'cell_large' then attr_value end as cell_large,
            case attr_code when 'cell_size' then attr_value end as cell_size,
            case attr_code when 'crys_type' then attr_value end as crys_type
        from config_mat_cell_attr
    ) x
    group by lot_nbr, part_nbr
) cell on c.lot_nbr = cell.lot_nbr and c.part_nbr = cell.part_nbr
left join mes_level2_iface.dbo.iv iv on x.serial_nbr = iv.serial_nbr
left join mes_main.dbo.assembly_status a ON a.serial_nbr = x.serial_nbr
left join mes_main.dbo.wo_mfg wo ON a.workorder = wo.workorder
left join mes_level4_iface.dbo.master_supplier ms ON c.supplier_code = ms.supplier_code
";
            // Each row maps to StandardResultRow by column name. Aliases such as PowerGrade,
            // CurrentGrade, mod_color and Tmod must therefore match the property names.
            var result = mes_main.Query<StandardResultRow>(sql);

            //添加新的功率档和电流档计算
            if (result.Length != 0)
            {
                // A single grouper serves all rows in the result.
                var gradeGroup = new One.MesMain.Processor.GradeGrouper(mes_main);
                foreach (var item in result)
                {
                    // Only rows whose stored power grade is 0 are graded here, and only if they
                    // have a workorder. Rows that already carry a grade keep their stored power
                    // and current grades.
                    if (item.PowerGrade == 0 && item.workorder.NotEmpty())
                    {
                        // The power grade result is also passed to Current, so the current grade
                        // is picked within that power grade.
                        var tmp = gradeGroup.Power(item.workorder, item.pmax);
                        item.PowerGrade = tmp.Int32();
                        item.CurrentGrade = gradeGroup.Current(item.workorder, item.isc, item.ipm, tmp);
                    }
                }
            }

            //计算概率功率
            if (result.Length != 0)
            {
                foreach (var item in result)
                {
                    // The theoretical power and CTM are computed only when the cell batch has a
                    // cell_uop attribute. Other rows keep theoreticalPower 0 and ctm null.
                    if (item.cell_uop.NotEmpty())
                    {
                        // cell_uop may carry a trailing W or w unit. It is stripped before
                        // parsing, so "5.8W" and "5.8" both give 5.8.
                        char Cly = item.cell_uop[item.cell_uop.Length - 1];
                        double theoreticalPowerTemp = 0;
                        if (Cly == 'W' || Cly == 'w')
                            theoreticalPowerTemp = item.cell_uop.Left(item.cell_uop.Length - 1).Double();
                        else
                            theoreticalPowerTemp = item.cell_uop.Double();
                        // Integer division: the cell count is halved and truncated. For example,
                        // cell_qty 144 gives 72 and 5.8 × 72 = 417.6. An odd count drops the
                        // remainder, so 145 also gives 72.
                        int halfCellsZong = item.cell_qty / 2;
                        theoreticalPowerTemp *= halfCellsZong;
                        // Guards the division. If cell_qty is 0 or 1, or the cell power parses to
                        // 0 or less, the row keeps no theoretical power and no CTM.
                        if (theoreticalPowerTemp > 0)
                        {
                            // CTM is actual Pmax over theoretical power. For example, 400 / 417.6
                            // = 0.957854…, which is stored as "0.9579" (four decimals).
                            double ctm_temp = Convert.ToDouble(item.pmax) / theoreticalPowerTemp;
                            item.theoreticalPower = Convert.ToDecimal(Math.Round(theoreticalPowerTemp, 6));
                            item.ctm = ctm_temp.ToString("F4");
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 提供查询条件。
        /// </summary>
        public sealed class Condition
        {
            /// <summary>
            /// Get or set 起始时间。
            /// </summary>
            public DateTime? begin { get; set; }

            /// <summary>
            /// Get or set 结束时间。
            /// </summary>
            public DateTime? end { get; set; }

            /// <summary>
            /// Get or set 工工序对应to_process_code。
            /// </summary>
            public string[] area_code { get; set; }

            /// <summary>
            /// Get or set 销售订单。
            /// </summary>
            public string[] sale_order { get; set; }

            /// <summary>
            /// Get or set 工单。
            /// </summary>
            public string[] workorders { get; set; }

            /// <summary>
            /// Get or set 组件序列号。
            /// </summary>
            public string[] serial_nbr { get; set; }

            /// <summary>
            /// Get or set 托盘号。
            /// </summary>
            public string[] pallet_nbr { get; set; }

            /// <summary>
            /// Get or set 检验单号。
            /// </summary>
            public string[] check_nbr { get; set; }

            /// <summary>
            /// Get or set 集装箱号。
            /// </summary>
            public string[] container_nbr { get; set; }
        }

        /// <summary>
        /// 提供基础数据。
        /// </summary>
        public sealed class StandardResultRow
        {
            /// <summary>
            /// Get or set 组件条码。
            /// </summary>
            public string serial_nbr { get; set; }

            /// <summary>
            /// Get or set 产品料号。
            /// </summary>
            public string product_code { get; set; }

            /// <summary>
            /// Get or set 托盘号。
            /// </summary>
            public string pallet_nbr { get; set; }

            /// <summary>
            /// Get or set 工单号。
            /// </summary>
            public string workorder { get; set; }

            /// <summary>
            /// Get or set 外观结果。
            /// </summary>
            public string exterior_grade { get; set; }

            /// <summary>
            /// Get or set EL检测等级。
            /// </summary>
            public string el_grade { get; set; }

            /// <summary>
            /// Get or set 最终外观颜色。
            /// </summary>
            public string final_grade { get; set; }

            /// <summary>
            /// Get or set 组件颜色。
            /// </summary>
            public string mod_color { get; set; }

            /// <summary>
            /// Get or set 功率档。
            /// </summary>
            public int PowerGrade { get; set; }

            /// <summary>
            /// Get or set 电流档。
            /// </summary>
            public string CurrentGrade { get; set; }

            /// <summary>
            /// Get or set 电池片个数。
            /// </summary>
            public int cell_qty { get; set; }

            /// <summary>
            /// Get or set 电池片供应商。
            /// </summary>
            public string cell_supplier { get; set; }

            /// <summary>
            /// Get or set 电池功率档。
            /// </summary>
            public string cell_uop { get; set; }

            /// <summary>
            /// Get or set 电池片颜色。
            /// </summary>
            public string cell_color { get; set; }

            /// <summary>
            /// Get or set 电池片等级。
            /// </summary>
            public string cell_grade { get; set; }

            /// <summary>
            /// Get or set 电池版型。
            /// </summary>
            public string cell_type { get; set; }

            /// <summary>
            /// Get or set 电池片D效率。
            /// </summary>
            public string cell_eff { get; set; }

            /// <summary>
            /// Get or set 电池等级。
            /// </summary>
            public string cell_large { get; set; }

            /// <summary>
            /// Get or set 电池片大小。
            /// </summary>
            public string cell_size { get; set; }

            /// <summary>
            /// Get or set 硅片类型。
            /// </summary>
            public string crys_type { get; set; }

            /// <summary>
            /// Get or set 电池片子批。
            /// </summary>
            public string cell_batch { get; set; }

            /// <summary>
            /// Get or set 检测时间。
            /// </summary>
            public System.DateTime wks_visit_date { get; set; }

            /// <summary>
            /// Get or set 检测设备。
            /// </summary>
            public string wks_id { get; set; }

            /// <summary>
            /// Get or set Pmax。
            /// </summary>
            public decimal pmax { get; set; }

            /// <summary>
            /// Get or set Voc。
            /// </summary>
            public decimal voc { get; set; }

            /// <summary>
            /// Get or set Isc。
            /// </summary>
            public decimal isc { get; set; }

            /// <summary>
            /// Get or set Vmp。
            /// </summary>
            public decimal vpm { get; set; }

            /// <summary>
            /// Get or set Imp。
            /// </summary>
            public decimal ipm { get; set; }

            /// <summary>
            /// Get or set FF。
            /// </summary>
            public decimal ff { get; set; }

            /// <summary>
            /// Get or set RS。
            /// </summary>
            public double rs { get; set; }

            /// <summary>
            /// Get or set RSH。
            /// </summary>
            public double rsh { get; set; }

            /// <summary>
            /// Get or set Eff。
            /// </summary>
            public double eff { get; set; }

            /// <summary>
            /// Get or set Temp。
            /// </summary>
            public decimal temp { get; set; }

            /// <summary>
            /// Get or set 环境温度。
            /// </summary>
            public decimal env_temp { get; set; }

            /// <summary>
            /// Get or set 组件温度。
            /// </summary>
            public decimal surf_temp { get; set; }

            /// <summary>
            /// Get or set 组件温度 (surf_temp)。
            /// </summary>
            public decimal Tmod { get { return surf_temp; } set { surf_temp = value; } }

            /// <summary>
            /// Get or set 太阳光辐照度。
            /// </summary>
            public string sun_ref { get; set; }

            /// <summary>
            /// Get or set 标准电池片Isc。
            /// </summary>
            public string std_isc { get; set; }

            /// <summary>
            /// Get or set 理论功率。
            /// </summary>
            public decimal theoreticalPower { get; set; }

            /// <summary>
            /// Get or set 根据实际Pmax计算(CTM = 实际Pmax / 理论功率)。
            /// </summary>
            public string ctm { get; set; }

            /// <summary>
            /// Get or set 子批扫描时间。
            /// </summary>
            public string sweep_time { get; set; }

            /// <summary>
            /// Get or set 子批扫描方向。
            /// </summary>
            public string sweep_direction { get; set; }

            /// <summary>
            /// Get or set 子批扫描模式。
            /// </summary>
            public string sweep_mode { get; set; }

            /// <summary>
            /// Get or set 隔离电阻LTI。
            /// </summary>
            public string lti { get; set; }

            /// <summary>
            /// Get or set 主栅检测电池片电流值。
            /// </summary>
            public string isc_moncell { get; set; }
        }
    }
}
