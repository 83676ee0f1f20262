/*
 * Builds a report that, for chosen work orders, lists each BOM line with its material lots, a spec
 * attribute picked by the line's material type, and the remaining quantity of the lot's origin
 * batch. Execute hands off to a generic Standard helper, giving it a selector for Profile and a
 * callback; the callback runs the private Standard with the database client it is passed. That
 * method builds one SQL statement, throws SqlException if the query fails, and fills Row objects
 * from the result. Spec attributes are stored one per row in config_mat_attr and are turned into
 * columns before the join.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    #region 模版注册

    [Template("材料批号查询", "/report/mes/MaterialBatchReport")]
    public sealed partial class 材料批号查询 : TemplateBase
    {
        /// <summary>
        /// Always returns true, so this template is offered with no precondition.
        /// </summary>
        public override bool Available() => true;

        public override string Execute()
        {
            // The report has a single mode, so Execute only delegates.
            return Standard();
        }

        /// <summary>
        /// The callback ignores its third argument f; only the client and the parsed condition
        /// reach the query.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

     
        /// <summary>
        /// Lists every BOM line of the given work orders with its material lots, one readable
        /// attribute per material type, and the remaining origin-batch quantity.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // 条件
            var wheres = new List<string>();

            // With no work order given, no where clause is added and every work order in the BOM
            // table is returned.
            var workorders = One.OneExtensions.SplitValues(condition.WorkOrders);
            // Single quotes in each value are doubled before quoting, e.g. values A1 and B'2
            // become ('A1', 'B''2').
            if (workorders.NotEmpty())
                wheres.Add("a.workorder in ('" + One.OneExtensions.Join(workorders.Select(x => x?.Replace("'", "''")).ToArray(), "', '") + "')");

            // With the one possible clause this becomes "where a.workorder in (...)", and with
            // none the {where} slot in the SQL stays empty. In the SQL, each inner CASE emits
            // attr_value only for its own part_type and attr_code pair, and the outer max per
            // part_nbr and part_type keeps the non-null value, so each part gets one row of
            // attribute columns.
            var where = wheres.Count < 1 ? "" : ("where " + wheres.Join(" and "));

            // attr_value picks one attribute per Chinese type description; a description not
            // listed gives null. Length/width pairs are joined with '/', e.g. '2278/1134' for EVA.
            var dataSql = $@"
select
    a.part_type_desc, a.real_nbr, a.serial_requirement,
    b.workorder, b.orig_batch_nbr, b.lot_nbr, b.lot_qty_remaining,b.lot_qty, b.uom, b.supplier_code,
    case
        when a.part_type_desc = '电池片' then c.cell_uop
        when a.part_type_desc = 'EVA' then c.eva_length + '/' + c.eva_width
        when a.part_type_desc = '高透EVA' then c.eva2_length + '/' + c.eva2_width
        when a.part_type_desc = '背板' then c.bks_length + '/' + c.bks_width
        when a.part_type_desc = '玻璃' then c.glass_size
        when a.part_type_desc = '互联条' then c.hulian_type
        when a.part_type_desc = '汇流条' then c.huiliu_type
        when a.part_type_desc = '助焊剂' then c.solder_type
        when a.part_type_desc = '线盒' then c.jbox_type
        when a.part_type_desc = '长型材' then c.lframe_length + '/' + c.lframe_thickness
        when a.part_type_desc = '短型材' then c.sframe_length + '/' + c.sframe_thickness
        when a.part_type_desc = '接线盒胶' then c.jboxglue_type
        when a.part_type_desc = 'AB胶' then c.abglue_type
        when a.part_type_desc = '型材胶' then c.frameglue_type
        when a.part_type_desc = '隔离条' then c.isolatingbar_type
    end as attr_value,
    o.surplus_qty as residue
FROM [mes_main].[dbo].[config_bom_mfg] a
left join [mes_main].[dbo].[pack_material_lot] b on a.workorder = b.workorder and a.bom_part_nbr = b.part_nbr
left join (
    select
        part_nbr, part_type,
        max(cell_uop) as cell_uop,
        max(eva_length) as eva_length,
        max(eva_width) as eva_width,
        max(eva2_length) as eva2_length,
        max(eva2_width) as eva2_width,
        max(bks_length) as bks_length,
        max(bks_width) as bks_width,
        max(glass_size) as glass_size,
        max(hulian_type) as hulian_type,
        max(huiliu_type) as huiliu_type,
        max(solder_type) as solder_type,
        max(jbox_type) as jbox_type,
        max(lframe_length) as lframe_length,
        max(lframe_thickness) as lframe_thickness,
        max(sframe_length) as sframe_length,
        max(sframe_thickness) as sframe_thickness,
        max(jboxglue_type) as jboxglue_type,
        max(abglue_type) as abglue_type,
        max(frameglue_type) as frameglue_type,
        max(isolatingbar_type) as isolatingbar_type
    from (
        select
            part_nbr, part_type,
            case when part_type = 'CELL' and attr_code = 'cell_uop' then attr_value end as cell_uop,
            case when part_type = 'EVA' and attr_code = 'eva_length' then attr_value end as eva_length,
            case when part_type = 'EVA' and attr_code = 'eva_width' then attr_value end as eva_width,
            case when part_type = 'EVA2' and attr_code = 'eva_length' then attr_value end as eva2_length,
            case when part_type = 'EVA2' and attr_code = 'eva_width' then attr_value end as eva2_width,
            case when part_type = 'BKSHEET' and attr_code = 'bks_length' then attr_value end as bks_length,
            case when part_type = 'BKSHEET' and attr_code = 'bks_width' then attr_value end as bks_width,
            case when part_type = 'GLASS' and attr_code = 'glass_size' then attr_value end as glass_size,
            case when part_type = 'HULIAN' and attr_code = 'hulian_type' then attr_value end as hulian_type,
            case when part_type = 'HUILIU' and attr_code = 'huiliu_type' then attr_value end as huiliu_type,
            case when part_type = 'Solder' and attr_code = 'Solder_type' then attr_value end as solder_type,
            case when part_type = 'JBOX' and attr_code = 'jbox_type' then attr_value end as jbox_type,
            case when part_type = 'LFRAME' and attr_code = 'frame_length' then attr_value end as lframe_length,
            case when part_type = 'LFRAME' and attr_code = 'frame_thickness' then attr_value end as lframe_thickness,
            case when part_type = 'SFRAME' and attr_code = 'frame_length' then attr_value end as sframe_length,
            case when part_type = 'SFRAME' and attr_code = 'frame_thickness' then attr_value end as sframe_thickness,
            case when part_type = 'JBOXGLUE' and attr_code = 'JBOXGLUE_type' then attr_value end as jboxglue_type,
            case when part_type = 'ABGLUE' and attr_code = 'ABGLUE_type' then attr_value end as abglue_type,
            case when part_type = 'FRAMEGLUE' and attr_code = 'FRAMEGLUE_type' then attr_value end as frameglue_type,
            case when part_type = 'IsolatingBar' and attr_code = 'IsolatingBar_type' then attr_value end as isolatingbar_type
        from config_mat_attr
    ) x
    group by part_nbr, part_type
) c on a.part_type = c.part_type and a.bom_part_nbr = c.part_nbr
left join [mes_main].[dbo].[batches_OriginBatches] o on a.workorder = o.workorder and o.orig_batch_nbr = b.orig_batch_nbr
{where}
order by a.workorder, a.orig_batch_nbr, a.part_type, b.lot_nbr
";

            // 查询
            using var dt = mesMain.Query(dataSql);
            // A failed query raises an exception built from the result instead of returning an
            // empty array that would read as no data.
            if (!dt.Success)
            {
                throw new SqlException(dt);
            }
            // Row declares no workorder or real_nbr property, and the query selects no
            // factory_alias column.
            return dt.Fill<Row>();
        }
        /// <summary>
        /// Only WorkOrders is read by the query; Profile is not used here.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            /// <summary>
            /// Passed through SplitValues, so several work orders can be given in one string.
            /// </summary>
            public string WorkOrders { get; set; }
        }

        /// <summary>
        /// Property names follow the query's column names and aliases; residue, for example, is the
        /// alias of o.surplus_qty.
        /// </summary>
        public class Row
        {
            public string factory_alias { get; set; }

            /// <summary>
            /// The Chinese type description from the BOM; it decides which branch of the CASE fills
            /// attr_value.
            /// </summary>
            public string part_type_desc { get; set; }

            public string orig_batch_nbr { get; set; }

            /// <summary>
            /// The lot join yields one row per lot, so a BOM line with three lots in the work order
            /// gives three rows, and a line with no lot gives one row with no lot fields.
            /// </summary>
            public string lot_nbr { get; set; }

            /// <summary>
            /// Decimal columns: a null from an unmatched left join (no lot, no origin batch) must
            /// be tolerated by Fill.
            /// </summary>
            public decimal lot_qty_remaining { get; set; }

            public decimal lot_qty { get; set; }

            /// <summary>
            /// Joined on work order and the lot's origin batch, so every lot of the same origin
            /// batch carries the same residue.
            /// </summary>
            public decimal residue { get; set; }

            public string uom { get; set; }

            /// <summary>
            /// Taken from the BOM line, so it repeats on every lot row of that line.
            /// </summary>
            public decimal serial_requirement { get; set; }

            public string supplier_code { get; set; }

            /// <summary>
            /// Null when the part has no matching attribute or its description is not one of the
            /// CASE branches.
            /// </summary>
            public string attr_value { get; set; }


        }


        #endregion
    }
}
