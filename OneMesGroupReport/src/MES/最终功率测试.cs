/*
 * Produces final power test rows from IV test records, adding each module's status, work order,
 * pallet and cell lot attributes. Execute chooses a variant by Profile: the standard query fills
 * Row, while StandardJD fills RowJD, which adds glass, HULIAN and HUILIU part columns. Both
 * variants split the filters in two. Some filters go inside the subquery over the IV table and the
 * others go on the outer query after the lot and pallet joins. Once the rows are filled, missing
 * power and current grades are worked out with GradeGrouper from the NormalGear and
 * WoSettingOption tables. A CTM percentage is then computed from pmax, the cell UOP and the
 * product's cell count.
 */
using Apewer;
using Apewer.Source;
using One;
using One.Excel;
using One.MesMain;
using One.MesMain.Processor;
using System;
using System.Collections.Generic;
using static Extensions;

namespace One.MesGroup.Report.MES
{

    [Template("最终功率测试", "/report/mes/final-power")]
    public sealed partial class 最终功率测试 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        /// <summary>
        /// The substring check is made before the exact name check, so a profile that matches the
        /// substring takes the standard path even when other profiles follow. Any profile that
        /// matches neither test also takes the standard path.
        /// </summary>
        public override string Execute()
        {
            if (Profile.Contains("dormedex"))
                return Melteza();
            if (Profile == "江东光能")
                return 江东光能();
            else
                return Standard();
        }

        /// <summary>
        /// The callback ignores the third value the base helper supplies and passes only the client
        /// and the condition to the standard query.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// This is the same base call as Standard, with RowJD as the row type, so the extra part
        /// columns are filled by name.
        /// </summary>
        string StandardJD() => this.Standard<Condition, RowJD>(x => x.Profile, (db, x, f) => StandardJD(db, x));

        /// <summary>
        /// Checks the condition in a fixed order. The first filter that is not empty decides the
        /// outcome, and none after it is looked at. The limits are 10000 serials, 1000 pallets, 10
        /// work orders, 10 sale orders, 100 containers and 100 inspections. For example, 5 serials
        /// together with 2000 pallets passes, because only the serials are counted.
        /// </summary>
        private static void CheckCondition(Condition condition)
        {
            if (condition == null)
                throw new Exception("查询条件无效。");
            if (!string.IsNullOrEmpty(condition.Serials))
            {
                if (condition.Serials.SplitValues().Length > 10000)
                    throw new Exception("输入的组件序列号数量过多，请分多次查询（每次不超过 10000 行）。");
                return;
            }
            if (!string.IsNullOrEmpty(condition.Pallets))
            {
                if (condition.Pallets.SplitValues().Length > 1000)
                    throw new Exception("输入的托盘号数量过多，请分多次查询（每次不超过 1000 行）。");
                return;
            }
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                if (condition.WorkOrders.SplitValues().Length > 10)
                    throw new Exception("输入的工单号数量过多，请分多次查询（每次不超过 10 行）。");
                return;
            }
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                if (condition.SaleOrders.SplitValues().Length > 10)
                    throw new Exception("输入的订单号数量过多，请分多次查询（每次不超过 10 行）。");
                return;
            }
            if (!string.IsNullOrEmpty(condition.Containers))
            {
                if (condition.Containers.SplitValues().Length > 100)
                    throw new Exception("输入的柜号数量过多，请分多次查询（每次不超过 100 行）。");
                return;
            }
            if (!string.IsNullOrEmpty(condition.Inspections))
            {
                if (condition.Inspections.SplitValues().Length > 100)
                    throw new Exception("输入的报检单号数量过多，请分多次查询（每次不超过 100 行）。");
                return;
            }
            // Time is used only when none of the list filters is set. A span of exactly 35 days
            // passes, while 35 days and 1 hour throws an error. AreaCodes and CrysTypes alone
            // never satisfy this check.
            Class<DateTime> begin = ClockUtility.Parse(condition.BeginTime);
            Class<DateTime> end = ClockUtility.Parse(condition.EndTime);
            if (begin != null && end != null)
            {
                TimeSpan span = end.Value - begin.Value;
                if (span.TotalDays > 35)
                    throw new Exception("查询时间跨度过大，请缩小查询范围。");
                return;
            }
            // One missing bound gets its own message. When neither bound is given, control falls
            // through to the generic error.
            if (begin == null && end != null)
                throw new Exception("未输入开始时间。");
            if (begin != null && end == null)
                throw new Exception("未输入结束时间。");
            throw new Exception("未指定有效的查询条件。");
        }

        /// <summary>
        /// Doubles each single quote, so A'B becomes A''B inside the quoted IN lists. A null array
        /// comes back as null and a null element stays null. A new array is returned, and the input
        /// is left as it was.
        /// </summary>
        private static string[] Escape(string[] values)
        {
            if (values == null)
                return values;
            string[] escaped = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                escaped[i] = values[i] == null ? null : values[i].Replace("'", "''");
            return escaped;
        }

        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // condits holds filters on the aliases iv, m and wo, which exist only inside the
            // subquery, so they fill placeholder {0}. condits2 holds filters on pp and pro, which
            // are joined only in the outer query, so they fill {1}. All filters are combined with
            // AND.
            List<string> condits = new List<string>();
            List<string> condits2 = new List<string>();
            string[] serials = condition.Serials.SplitValues();
            if (serials.NotEmpty())
                condits.Add($" iv.serial_nbr in ('{Escape(serials).Join("', '")}') ");
            // The begin time is inclusive and the end time is exclusive, so a range from the 1st
            // to the 2nd at midnight covers exactly one day of visits. A bound that does not parse
            // adds no filter.
            Class<DateTime> begin = ClockUtility.Parse(condition.BeginTime);
            if (begin != null)
                condits.Add($" iv.wks_visit_date >= '{begin.Sql()}' ");
            Class<DateTime> end = ClockUtility.Parse(condition.EndTime);
            if (end != null)
                condits.Add($" iv.wks_visit_date < '{end.Sql()}' ");
            string[] orders = condition.SaleOrders.SplitValues();
            if (orders.NotEmpty())
                condits.Add($" wo.sale_order in ('{Escape(orders).Join("', '")}') ");
            string[] areas = condition.AreaCodes.SplitValues();
            if (areas.NotEmpty())
                condits.Add($" wo.area_code in ('{Escape(areas).Join("', '")}') ");
            string[] wos = condition.WorkOrders.SplitValues();
            if (wos.NotEmpty())
                condits.Add($" m.workorder in ('{Escape(wos).Join("', '")}') ");
            string[] pallets = condition.Pallets.SplitValues();
            if (pallets.NotEmpty())
                condits.Add($" m.pallet_nbr in ('{Escape(pallets).Join("', '")}') ");
            string[] containers = condition.Containers.SplitValues();
            // Container, inspection and crystal type filters apply after the outer joins, so they
            // narrow the rows that have already been joined, not the IV subquery.
            if (containers.NotEmpty())
                condits2.Add($" pp.container_nbr in ('{Escape(containers).Join("', '")}') ");
            string[] inspections = condition.Inspections.SplitValues();
            if (inspections.NotEmpty())
                condits2.Add($" pp.check_nbr in ('{Escape(inspections).Join("', '")}') ");
            string[] crystypes = condition.CrysTypes.SplitValues();
            if (crystypes.NotEmpty())
                condits2.Add($" pro.attr_value in ('{Escape(crystypes).Join("', '")}') ");
            // When a list is empty, its placeholder becomes an empty string and that level of the
            // query has no WHERE clause. With no filters at all, every IV record is read.
            string w0 = condits.IsEmpty() ? "" : ("where " + condits.Join(" and "));
            string w1 = condits2.IsEmpty() ? "" : ("where " + condits2.Join(" and "));
            #region SQL语句

            string sql = @"
select
    iv.*,

    -- 电池片属性
    ms.descriptions as cell_supplier,
    cmc.attr_value as cell_uop ,
    color.attr_value as cell_color ,
    grade.attr_value as cell_grade ,
    cellType.attr_value as cell_type ,
    eff.attr_value as cell_eff ,
    csize.attr_value as cell_large ,
    lotsize.attr_value as cell_size ,
    tl.lot_nbr as cell_batch,
    c.cell_qty AS cell_qty
from (
    select
        m.serial_nbr as serial_nbr,
        m.product_code as product_code,
        m.pallet_nbr as pallet_nbr,
        m.workorder as workorder,
        m.exterior_grade as exterior_grade,
        m.el_grade as el_grade,
        m.power_grade AS power_grade,
        m.current_grade AS current_grade,
        m.final_grade as final_grade,
        m.Module_Color as module_color,
        iv.wks_visit_date as wks_visit_date,
        iv.wks_id as wks_id,
        iv.pmax, iv.voc, iv.isc, iv.vpm, iv.ipm, iv.ff, iv.rs, iv.rsh, iv.eff, iv.temp,iv.env_temp, iv.surf_temp Tmod, iv.sun_ref,iv.std_isc, iv.jigname
    from mes_level2_iface.dbo.iv iv
    left join assembly_status m on iv.serial_nbr = m.serial_nbr
    left join wo_mfg wo on wo.workorder = m.workorder
    {0}
) iv
LEFT JOIN mes_main.dbo.config_products c ON iv.product_code = c.product_code
left join trace_componnet_lot tl on iv.serial_nbr = tl.serial_nbr and tl.part_type='CELL'
left join mes_level4_iface.dbo.master_supplier ms on tl.supplier_code = ms.supplier_code
left join config_mat_cell_attr cmc on tl.lot_nbr=cmc.lot_nbr and cmc.attr_code = 'cell_uop' and tl.part_nbr = cmc.part_nbr
left join config_mat_cell_attr color on tl.lot_nbr=color.lot_nbr and color.attr_code = 'cell_color' and tl.part_nbr = color.part_nbr
left join config_mat_cell_attr grade on tl.lot_nbr=grade.lot_nbr and grade.attr_code = 'cell_grade' and tl.part_nbr = grade.part_nbr
left join config_mat_cell_attr cellType on tl.lot_nbr=cellType.lot_nbr and cellType.attr_code = 'cell_type' and tl.part_nbr = cellType.part_nbr
left join config_mat_cell_attr eff on tl.lot_nbr=eff.lot_nbr and eff.attr_code = 'cell_eff' and tl.part_nbr = eff.part_nbr
left join config_mat_cell_attr csize on  tl.lot_nbr=csize.lot_nbr and csize.attr_code = 'cell_large' and tl.part_nbr = csize.part_nbr
left join config_mat_cell_attr lotsize on lotsize.lot_nbr = tl.lot_nbr and lotsize.attr_code = 'cell_size' and tl.part_nbr = lotsize.part_nbr
left join config_mat_cell_attr pro on pro.lot_nbr = tl.lot_nbr and pro.attr_code = 'crys_type' and tl.part_nbr = pro.part_nbr
left join pack_pallets pp on iv.pallet_nbr = pp.pallet_nbr 
{1}
order by iv.wks_visit_date desc
";
            #endregion
            // string.Format fills {0} and {1}. Any literal brace added to the SQL text must be
            // doubled, or Format will throw.
            string script = string.Format(sql, w0, w1);
            Row[] rows = null;
            using (IQuery cursor = mesMain.Query(script))
            {
                if (!cursor.Success)
                    throw new SqlException(cursor);
                rows = cursor.Fill<Row>();
                rows.Round(6);
            }
            // Grading runs only when there are rows. The two lookup tables are read in full,
            // ordered by id, and both cursors stay open until the loop ends.
            if (rows.NotEmpty())
            {
                using (IQuery normalGearCursor = mesMain.Query($"select * from mes_main.dbo.NormalGear order by id"))
                {
                    using (IQuery woSettingCursor = mesMain.Query($"select * from mes_main.dbo.WoSettingOption order by id"))
                    {
                        NormalGear[] normalGears = normalGearCursor.Fill<NormalGear>();
                        WoSettingOption[] woSettings = woSettingCursor.Fill<WoSettingOption>();
                        // A single grouper, built from both tables, serves every row. Each call is
                        // given the row's work order.
                        var grouper = new GradeGrouper(normalGears, woSettings);
                        foreach (var row in rows)
                        {
                            // Rows that already have both grades are left as they are. When only
                            // one grade is present, both are worked out again, and the stored
                            // power grade may be replaced.
                            if (row.power_grade.NotEmpty() && row.current_grade.NotEmpty())
                                continue;
                            string work = row.workorder;
                            if (work.IsEmpty())
                                continue;
                            // A pmax of zero or less gives no power grade. An empty result from
                            // grouper.Power also leaves the row unchanged, because the current
                            // grade depends on the power grade.
                            string power = row.pmax > 0 ? grouper.Power(work, row.pmax.Decimal()) : "";
                            if (!power.NotEmpty())
                                continue;
                            row.power_grade = power;
                            // Without a positive isc and a positive ipm, only the power grade is
                            // assigned. Otherwise the current grade is looked up using the power
                            // grade just found.
                            if (row.isc <= 0 || row.ipm <= 0)
                                continue;
                            string current = grouper.Current(work, row.isc.Decimal(), row.ipm.Decimal(), power);
                            if (current.NotEmpty())
                                row.current_grade = current;
                        }
                    }
                }
            }
            #region 新增CTM 字段数据计算

            if (rows != null)
            {
                foreach (Row row in rows)
                {
                    double uop = Apewer.NumberUtility.Double(row.cell_uop);
                    // A null cell count is treated as "0", so that row gets no CTM. The UOP is
                    // parsed with NumberUtility.Double before it is compared with zero.
                    string qty = row.cell_qty ?? "0";
                    if (uop > 0 && int.Parse(qty) > 0)
                    {
                        double power = row.pmax;
                        //cellplusUOP = 电池UOP * 电池片数 / 2
                        double cellplusUOP = uop * (int.Parse(qty) / 2);
                        // The count is halved with integer division before the multiplication. For
                        // example, with UOP 5.5, 144 cells and pmax 400, the base is 5.5 × 72 =
                        // 396, and 400 / 396 × 100 rounded to two places gives "101.01%".
                        row.ctm = (((power / cellplusUOP) * 100).Round(2)).ToString() + "%";
                    }
                }
            }

            #endregion
            return rows;
        }

        /// <summary>
        /// Works like the standard query but fills RowJD. The filter lists, the placeholder split,
        /// the grading and the CTM steps are the same, so a change to one method usually needs the
        /// same change in the other.
        /// </summary>
        private RowJD[] StandardJD(IDbClient mesMain, Condition condition)
        {
            List<string> condits = new List<string>();
            List<string> condits2 = new List<string>();
            string[] serials = condition.Serials.SplitValues();
            if (serials.NotEmpty())
                condits.Add($" iv.serial_nbr in ('{Escape(serials).Join("', '")}') ");
            Class<DateTime> begin = ClockUtility.Parse(condition.BeginTime);
            if (begin != null)
                condits.Add($" iv.wks_visit_date >= '{begin.Sql()}' ");
            Class<DateTime> end = ClockUtility.Parse(condition.EndTime);
            if (end != null)
                condits.Add($" iv.wks_visit_date < '{end.Sql()}' ");
            string[] orders = condition.SaleOrders.SplitValues();
            if (orders.NotEmpty())
                condits.Add($" wo.sale_order in ('{Escape(orders).Join("', '")}') ");
            string[] areas = condition.AreaCodes.SplitValues();
            if (areas.NotEmpty())
                condits.Add($" wo.area_code in ('{Escape(areas).Join("', '")}') ");
            string[] wos = condition.WorkOrders.SplitValues();
            if (wos.NotEmpty())
                condits.Add($" m.workorder in ('{Escape(wos).Join("', '")}') ");
            string[] pallets = condition.Pallets.SplitValues();
            if (pallets.NotEmpty())
                condits.Add($" m.pallet_nbr in ('{Escape(pallets).Join("', '")}') ");
            string[] containers = condition.Containers.SplitValues();
            if (containers.NotEmpty())
                condits2.Add($" pp.container_nbr in ('{Escape(containers).Join("', '")}') ");
            string[] inspections = condition.Inspections.SplitValues();
            if (inspections.NotEmpty())
                condits2.Add($" pp.check_nbr in ('{Escape(inspections).Join("', '")}') ");
            string[] crystypes = condition.CrysTypes.SplitValues();
            if (crystypes.NotEmpty())
                condits2.Add($" pro.attr_value in ('{Escape(crystypes).Join("', '")}') ");
            string w0 = condits.IsEmpty() ? "" : ("where " + condits.Join(" and "));
            string w1 = condits2.IsEmpty() ? "" : ("where " + condits2.Join(" and "));
            #region SQL语句

            // Besides the standard columns, this query joins trace_componnet_lot three more times,
            // for the GLASS, HULIAN and HUILIU part types. Each of these joins adds a supplier, a
            // part number and a part description. The aliases match the RowJD property names.
            string sql = @"
select
    iv.*,

    -- 电池片属性
    ms.descriptions as cell_supplier,
    cmc.attr_value as cell_uop ,
    color.attr_value as cell_color ,
    grade.attr_value as cell_grade ,
    cellType.attr_value as cell_type ,
    eff.attr_value as cell_eff ,
    csize.attr_value as cell_large ,
    lotsize.attr_value as cell_size ,
    tl.lot_nbr as cell_batch,
    c.cell_qty AS cell_qty,
    ms2.descriptions as glass_supplier,
    t2.part_nbr as glass_part_nbr,
    mp2.descriptions as glass_description,
    ms3.descriptions as hulian_supplier,
    t3.part_nbr as hulian_part_nbr,
    mp3.descriptions as hulian_description,
    ms4.descriptions as huiliu_supplier,
    t4.part_nbr as huiliu_part_nbr,
    mp4.descriptions as huiliu_description
from (
    select
        m.serial_nbr as serial_nbr,
        m.product_code as product_code,
        m.pallet_nbr as pallet_nbr,
        m.workorder as workorder,
        m.exterior_grade as exterior_grade,
        m.el_grade as el_grade,
        m.power_grade AS power_grade,
        m.current_grade AS current_grade,
        m.final_grade as final_grade,
        m.Module_Color as module_color,
        iv.wks_visit_date as wks_visit_date,
        iv.wks_id as wks_id,
        iv.pmax, iv.voc, iv.isc, iv.vpm, iv.ipm, iv.ff, iv.rs, iv.rsh, iv.eff, iv.temp,iv.env_temp, iv.surf_temp Tmod, iv.sun_ref,iv.std_isc, iv.jigname
    from mes_level2_iface.dbo.iv iv
    left join assembly_status m on iv.serial_nbr = m.serial_nbr
    left join wo_mfg wo on wo.workorder = m.workorder
    {0}
) iv
LEFT JOIN mes_main.dbo.config_products c ON iv.product_code = c.product_code
left join trace_componnet_lot tl on iv.serial_nbr = tl.serial_nbr and tl.part_type='CELL'
left join mes_level4_iface.dbo.master_supplier ms on tl.supplier_code = ms.supplier_code
left join config_mat_cell_attr cmc on tl.lot_nbr=cmc.lot_nbr and cmc.attr_code = 'cell_uop' and tl.part_nbr = cmc.part_nbr
left join config_mat_cell_attr color on tl.lot_nbr=color.lot_nbr and color.attr_code = 'cell_color' and tl.part_nbr = color.part_nbr
left join config_mat_cell_attr grade on tl.lot_nbr=grade.lot_nbr and grade.attr_code = 'cell_grade' and tl.part_nbr = grade.part_nbr
left join config_mat_cell_attr cellType on tl.lot_nbr=cellType.lot_nbr and cellType.attr_code = 'cell_type' and tl.part_nbr = cellType.part_nbr
left join config_mat_cell_attr eff on tl.lot_nbr=eff.lot_nbr and eff.attr_code = 'cell_eff' and tl.part_nbr = eff.part_nbr
left join config_mat_cell_attr csize on  tl.lot_nbr=csize.lot_nbr and csize.attr_code = 'cell_large' and tl.part_nbr = csize.part_nbr
left join config_mat_cell_attr lotsize on lotsize.lot_nbr = tl.lot_nbr and lotsize.attr_code = 'cell_size' and tl.part_nbr = lotsize.part_nbr
left join config_mat_cell_attr pro on pro.lot_nbr = tl.lot_nbr and pro.attr_code = 'crys_type' and tl.part_nbr = pro.part_nbr
left join pack_pallets pp on iv.pallet_nbr = pp.pallet_nbr 
--玻璃
left join trace_componnet_lot t2 on iv.serial_nbr = t2.serial_nbr and t2.part_type='GLASS'
left join mes_level4_iface.dbo.master_supplier ms2 on t2.supplier_code = ms2.supplier_code
left join mes_level4_iface.dbo.master_part mp2 on t2.part_nbr = mp2.bom_part_nbr
--焊带
left join trace_componnet_lot t3 on iv.serial_nbr = t3.serial_nbr and t3.part_type='HULIAN'
left join mes_level4_iface.dbo.master_supplier ms3 on t3.supplier_code = ms3.supplier_code
left join mes_level4_iface.dbo.master_part mp3 on t3.part_nbr = mp3.bom_part_nbr
--汇流条
left join trace_componnet_lot t4 on iv.serial_nbr = t4.serial_nbr and t4.part_type='HUILIU'
left join mes_level4_iface.dbo.master_supplier ms4 on t4.supplier_code = ms4.supplier_code
left join mes_level4_iface.dbo.master_part mp4 on t4.part_nbr = mp4.bom_part_nbr
{1}
order by iv.wks_visit_date desc
";
            #endregion
            string script = string.Format(sql, w0, w1);
            RowJD[] rows = null;
            using (IQuery cursor = mesMain.Query(script))
            {
                if (!cursor.Success)
                    throw new SqlException(cursor);
                rows = cursor.Fill<RowJD>();
                rows.Round(6);
            }
            // Grade filling here follows the same rules as in Standard: both grades present means
            // skip, no work order means skip, and the power grade comes before the current grade.
            if (rows.NotEmpty())
            {
                using (IQuery normalGearCursor = mesMain.Query($"select * from mes_main.dbo.NormalGear order by id"))
                {
                    using (IQuery woSettingCursor = mesMain.Query($"select * from mes_main.dbo.WoSettingOption order by id"))
                    {
                        NormalGear[] normalGears = normalGearCursor.Fill<NormalGear>();
                        WoSettingOption[] woSettings = woSettingCursor.Fill<WoSettingOption>();
                        var grouper = new GradeGrouper(normalGears, woSettings);
                        foreach (var row in rows)
                        {
                            if (row.power_grade.NotEmpty() && row.current_grade.NotEmpty())
                                continue;
                            string work = row.workorder;
                            if (work.IsEmpty())
                                continue;
                            string power = row.pmax > 0 ? grouper.Power(work, row.pmax.Decimal()) : "";
                            if (!power.NotEmpty())
                                continue;
                            row.power_grade = power;
                            if (row.isc <= 0 || row.ipm <= 0)
                                continue;
                            string current = grouper.Current(work, row.isc.Decimal(), row.ipm.Decimal(), power);
                            if (current.NotEmpty())
                                row.current_grade = current;
                        }
                    }
                }
            }
            #region 新增CTM 字段数据计算

            if (rows != null)
            {
                foreach (RowJD row in rows)
                {
                    double uop = Apewer.NumberUtility.Double(row.cell_uop);
                    string qty = row.cell_qty ?? "0";
                    // The CTM rule matches Standard: a positive UOP and a positive cell count are
                    // required, and the count is halved with integer division.
                    if (uop > 0 && int.Parse(qty) > 0)
                    {
                        double power = row.pmax;
                        //cellplusUOP = 电池UOP * 电池片数 / 2
                        double cellplusUOP = uop * (int.Parse(qty) / 2);
                        row.ctm = (((power / cellplusUOP) * 100).Round(2)).ToString() + "%";
                    }
                }
            }

            #endregion
            return rows;
        }

        /// <summary>
        /// Only delegates to the standard query, so it returns the same rows as the default path.
        /// </summary>
        private string Melteza()
        {
            return Standard();
        }

        /// <summary>
        /// Only delegates to StandardJD, which is reached when Profile equals this exact name.
        /// </summary>
        private string 江东光能()
        {
            return StandardJD();
        }

        #region 条件

        /// <summary>
        /// Apart from Profile and the two times, each field is one string holding many values,
        /// split with SplitValues. An empty field adds no filter.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string AreaCodes { get; set; }
            public string WorkOrders { get; set; }
            public string SaleOrders { get; set; }
            public string Serials { get; set; }
            public string Pallets { get; set; }
            public string Containers { get; set; }
            public string Inspections { get; set; }
            public string CrysTypes { get; set; }
        }

        #endregion

        #region 普通团队版本行

        /// <summary>
        /// Properties are filled by name from the SQL column aliases. power_grade and current_grade
        /// may be changed afterwards by the grading step, and ctm stays null unless the CTM
        /// conditions are met.
        /// </summary>
        public class Row
        {
            public string factory_alias { get; set; }
            public string serial_nbr { get; set; }
            public string workorder { get; set; }
            public string product_code { get; set; }
            public string pallet_nbr { get; set; }
            public string wks_visit_date { get; set; }
            public string wks_id { get; set; }
            public string power_grade { get; set; }
            public string current_grade { get; set; }
            public string exterior_grade { get; set; }
            public string el_grade { get; set; }
            public string final_grade { get; set; }
            public double pmax { get; set; }
            public double vpm { get; set; }
            public double voc { get; set; }
            public double ipm { get; set; }
            public double isc { get; set; }
            public double ff { get; set; }
            public double rs { get; set; }
            public double rsh { get; set; }
            public double eff { get; set; }
            public string std_isc { get; set; }
            public double temp { get; set; }
            public double env_temp { get; set; }
            public double tmod { get; set; }
            public string sun_ref { get; set; }
            public string module_color { get; set; }
            public string cell_supplier { get; set; }
            public string cell_uop { get; set; }
            public string cell_color { get; set; }
            public string cell_grade { get; set; }
            public string cell_type { get; set; }
            public string cell_eff { get; set; }
            public string cell_batch { get; set; }
            public string cell_large { get; set; }
            public string cell_size { get; set; }
            public string jigname { get; set; }
            public string cell_qty { get; set; }
            public string ctm { get; set; }
        }

        #endregion

        #region 江东行

        /// <summary>
        /// Inherits every Row column, so the shared grading and CTM code works on it unchanged. The
        /// nine extra properties are filled by name from the aliases of the additional joins in
        /// StandardJD.
        /// </summary>
        public class RowJD : Row
        {
            public string glass_supplier { get; set; }
            public string glass_part_nbr { get; set; }
            public string glass_description { get; set; }
            public string hulian_supplier { get; set; }
            public string hulian_part_nbr { get; set; }
            public string hulian_description { get; set; }
            public string huiliu_supplier { get; set; }
            public string huiliu_part_nbr { get; set; }
            public string huiliu_description { get; set; }
        }
        
        #endregion
    }
}
