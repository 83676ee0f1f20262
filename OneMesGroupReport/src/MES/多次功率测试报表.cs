/*
 * Lists module power test records from the level-2 interface history together with work order,
 * product and cell data, and computes a cell-to-module ratio for each row. Execute gives the
 * shared Standard helper a profile selector and a callback that receives the database client, the
 * Condition and a value whose Alias is read. The callback turns the optional filters into a WHERE
 * clause and runs one query. It then copies each result row column by column into a Row stamped
 * with the alias, and fills in ctm in a second pass over the list.
 */
namespace One.MesGroup.Report.MES
{
    using Apewer.Source;
    using One;
    using System;
    using System.Collections.Generic;

    #region Template

    [Template("多次功率测试报表", "/mes/report/MultipleTestDetail")]
    public partial class 多次功率测试报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The third callback argument's Alias is passed on and written into each row's
        /// FactoryAlias.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        private static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        private List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            var where = new List<string>();
            // Null inputs become empty text before escaping and splitting, so an absent filter
            // yields an empty list and adds no clause. Each value has its single quotes doubled
            // before being joined into an IN list.
            var serials = Escape(condition.Serials ?? "").SplitValues();
            if (serials.NotEmpty())
            {
                where.Add(" iv.serial_nbr in ('" + serials.Join("','") + "') ");
            }
            // If AsDateTime returns null for a value, that bound is left out rather than raising
            // an error. The begin bound is inclusive and the end bound exclusive, so consecutive
            // ranges that share a boundary do not overlap.
            var beginTime = condition.BeginTime.AsDateTime();
            if (beginTime != null)
            {
                where.Add(" iv.wks_visit_date >= '" + beginTime.Sql() + "' ");
            }
            var endTime = condition.EndTime.AsDateTime();
            if (endTime != null)
            {
                where.Add(" iv.wks_visit_date < '" + endTime.Sql() + "' ");
            }
            // Several area codes are accepted here and matched with IN.
            var areas = Escape(condition.AreaCodes ?? "").SplitValues();
            if (areas.NotEmpty())
            {
                where.Add(" wm.area_code in ('" + areas.Join("','") + "') ");
            }
            var orders = Escape(condition.WorkOrders ?? "").SplitValues();
            if (orders.NotEmpty())
            {
                where.Add(" sm.workorder IN ('" + orders.Join("','") + "') ");
            }
            // Clauses are joined with ' and ' and placed inside the inner subquery, so filtering
            // happens before the cell lot joins; with no filters the subquery reads the whole
            // history table.
            var whereText = where.IsEmpty() ? "" : "where " + where.Join(" and ");
            // The inner DISTINCT collapses identical test rows. The outer query adds the cell
            // power attribute through the serial's CELL component lot, so a serial with several
            // matching lot rows appears once per match. Results are newest first, and
            // wks_visit_date is emitted again as 'yyyy-mm-dd hh:mi:ss' text by convert style 120.
            var querySql = $@"
select
    convert(varchar(19), iv.[wks_visit_date], 120) as wks_visit_date,
    iv.*,
    cmc.attr_value as cell_uop
from (
    select distinct
        iv.[wks_visit_date],
        iv.[createtype],
        iv.[serial_nbr],
        iv.[wks_id],
        iv.[pmax],
        iv.[voc],
        iv.[isc],
        iv.[ff],
        iv.[vpm],
        iv.[ipm],
        iv.[rs],
        iv.[rsh],
        iv.[eff],
        cast(iv.[env_temp] as numeric(18,2)) env_temp,
        cast(convert(numeric(18,2),iv.[surf_temp]) as varchar(10)) tmod,
        iv.[jigname] as jigname,
        sm.[workorder],
        sm.[product_code],
        sm.el_grade,
        c.[cell_qty] as cell_qty
    from mes_level2_iface.dbo.iv_hist iv 
    left join assembly_status sm on iv.serial_nbr = sm.serial_nbr
    left join config_products c on sm.product_code = c.product_code
    left join wo_mfg wm on sm.workorder = wm.workorder
    {whereText}
) iv
left join trace_componnet_lot tl on iv.serial_nbr = tl.serial_nbr and tl.part_type='CELL'
left join config_mat_cell_attr cmc on tl.lot_nbr=cmc.lot_nbr and cmc.attr_code = 'cell_uop' and tl.part_nbr = cmc.part_nbr
order by iv.wks_visit_date desc
";
            using (var table = mesMain.Query(querySql))
            {
                if (!table.Success) throw new SqlException(table, null);
                var result = new List<Row>();
                // Every value is read as text by column name; ctm starts empty and is set only by
                // the pass below.
                for (var index = 0; index < table.Rows; index++)
                {
                    result.Add(new Row
                    {
                        FactoryAlias = factoryAlias,
                        SerialNbr = table.Text(index, "serial_nbr"),
                        WksVisitDate = table.Text(index, "wks_visit_date"),
                        WksId = table.Text(index, "wks_id"),
                        WorkOrder = table.Text(index, "workorder"),
                        Voc = table.Text(index, "voc"),
                        Isc = table.Text(index, "isc"),
                        Pmax = table.Text(index, "Pmax"),
                        Vpm = table.Text(index, "vpm"),
                        Ipm = table.Text(index, "ipm"),
                        Ff = table.Text(index, "ff"),
                        Rs = table.Text(index, "rs"),
                        Rsh = table.Text(index, "rsh"),
                        Eff = table.Text(index, "eff"),
                        EnvTemp = table.Text(index, "env_temp"),
                        Tmod = table.Text(index, "tmod"),
                        ProductCode = table.Text(index, "product_code"),
                        jigname = table.Text(index, "jigname"),
                        cell_qty = table.Text(index, "cell_qty"),
                        cell_uop = table.Text(index, "cell_uop"),
                        ctm = ""
                    });
                }
                foreach (var row in result)
                {
                    // ctm = Pmax / (cell_uop × (cell_qty / 2)) × 100, where cell_qty is halved by
                    // integer division, and the result is rounded to two places with a percent
                    // sign. E.g. cell_uop 5.5 and cell_qty 144 give 5.5 × 72 = 396, and Pmax 390
                    // gives 98.48%. Rows with a non-positive cell power or count keep an empty
                    // ctm. A null Pmax counts as 0, and int.Parse throws if cell_qty is not
                    // integer text.
                    var cell_uop = Apewer.NumberUtility.Double(row.cell_uop);
                    var cell_qty = row.cell_qty ?? "0";
                    if (cell_uop > 0 && int.Parse(cell_qty) > 0)
                    {
                        var Pmax = double.Parse(row.Pmax ?? "0");
                        var P_Cell = cell_uop * (int.Parse(cell_qty) / 2);
                        row.ctm = (Pmax / P_Cell * 100).Round(2).ToString() + "%";
                    }
                }
                return result;
            }
        }

        #region Model

        #region Condition
        /// <summary>
        /// Filter input; a null or empty field adds no clause, and AreaCodes, WorkOrders and
        /// Serials may hold several values split by SplitValues.
        /// </summary>
        private sealed class Condition
        {
            /// <summary>获取或设置 模板Profile。</summary>
            public string Profile { get; set; }

            /// <summary>获取或设置 开始时间。</summary>
            public string BeginTime { get; set; }

            /// <summary>获取或设置 结束时间。</summary>
            public string EndTime { get; set; }

            /// <summary>获取或设置 工单。</summary>
            public string WorkOrders { get; set; }

            /// <summary>获取或设置 序列号。</summary>
            public string Serials { get; set; }

            /// <summary>获取或设置 多个车间以半角逗号分隔。</summary>
            public string AreaCodes { get; set; }
        }
        #endregion

        #region Row
        /// <summary>
        /// One test record held as text. FactoryAlias comes from the template callback and ctm from
        /// the computed ratio; the other fields come from query columns.
        /// </summary>
        private sealed class Row
        {
            /// <summary>获取或设置 生产基地。</summary>
            public string FactoryAlias { get; set; }
            /// <summary>获取或设置 序列号。</summary>
            public string SerialNbr { get; set; }
            /// <summary>获取或设置 测试日期。</summary>
            public string WksVisitDate { get; set; }
            /// <summary>获取或设置 工位 ID。</summary>
            public string WksId { get; set; }
            /// <summary>获取或设置 工单。</summary>
            public string WorkOrder { get; set; }
            /// <summary>获取或设置 开路电压 Voc。</summary>
            public string Voc { get; set; }
            /// <summary>获取或设置 短路电流 Isc。</summary>
            public string Isc { get; set; }
            /// <summary>获取或设置 最大功率 Pmax。</summary>
            public string Pmax { get; set; }
            /// <summary>获取或设置 最大功率点电压 Vpm。</summary>
            public string Vpm { get; set; }
            /// <summary>获取或设置 最大功率点电流 Ipm。</summary>
            public string Ipm { get; set; }
            /// <summary>获取或设置 填充因子 FF。</summary>
            public string Ff { get; set; }
            /// <summary>获取或设置 串联电阻 Rs。</summary>
            public string Rs { get; set; }
            /// <summary>获取或设置 并联电阻 Rsh。</summary>
            public string Rsh { get; set; }
            /// <summary>获取或设置 转换效率 Eff。</summary>
            public string Eff { get; set; }
            /// <summary>获取或设置 环境温度。</summary>
            public string EnvTemp { get; set; }
            /// <summary>获取或设置 组件温度。</summary>
            public string Tmod { get; set; }
            /// <summary>获取或设置 产品型号。</summary>
            public string ProductCode { get; set; }
            /// <summary>获取或设置 机台号。</summary>
            public string jigname { get; set; }
            /// <summary>获取或设置 电池片数量</summary>
            public string cell_qty { get; set; }
            /// <summary>获取或设置 电池片功率</summary>
            public string cell_uop { get; set; }
            /// <summary>获取或设置 CTM</summary>
            public string ctm { get; set; }
        }
        #endregion

        #endregion

    }

    #endregion
}
