/*
 * Builds a per-module test report: it filters IV test rows by area, line, work order and visit
 * time, then attaches traced component lot data (cell, ribbons, EVA, backsheet, glass, junction
 * box) to each row. The filters are gathered as SQL text fragments. When no work order is given, a
 * first query finds the distinct work orders matching the other filters, so the component query
 * can be limited to them. A main query returns IV rows with blank component columns, a second
 * query reads component data for the serials in those work orders, and the two results are merged
 * in memory by serial number. All queries share one Dao opened for the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.ReportModel;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        #region 组件报告
        /// <summary>
        /// Returns the report rows as dynamic objects typed as object, one per joined IV record
        /// that passes the model's filters. Each row carries test values, module data and component
        /// trace fields.
        /// </summary>
        public List<object> GetCTMReportByZR(CTMEditSearchModel model)
        {
            List<object> list = new List<object>();
            // strWhere filters the IV queries through aliases iv, a, b and c. strWhereSub filters
            // the component sub-selects through alias ass. strWhereSubIt filters the outer
            // component query through alias a. Each starts empty and grows by " and ..." clauses
            // placed after "where 1=1".
            string strWhere = "";
            string strWhereSub = "";
            string strWhereSubIt = "";
            // Text values are embedded as SQL literals with each single quote doubled, so an area
            // code of A'1 becomes 'A''1'.
            if (!string.IsNullOrEmpty(model.AreaCode))
            {
                // The area is taken from the work order's wo_mfg row b, so when an area is given,
                // IV rows whose work order has no wo_mfg row drop out.
                strWhere = strWhere + " and b.area_code = '" + model.AreaCode.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(model.LineId))
            {
                // The line is matched through config_workstation c, which is the line of the
                // workstation where the IV visit happened.
                strWhere = strWhere + " and  c.line_id = '" + model.LineId.Replace("'", "''") + "'";
            }
            // A work-order list restricts all three fragments to the same set. When the list is
            // given, strWhereSub is non-empty and the lookup query below is skipped.
            if (model.WorkOrder.Any())
            {
                // Worked example: WorkOrder of WO1 and WO'2 gives sub = WO1','WO''2, which the
                // next lines wrap as IN ('WO1','WO''2'). A null entry becomes an empty-string
                // literal.
                string sub = string.Join("','", model.WorkOrder.Select(w => (w ?? "").Replace("'", "''")));
                strWhere = strWhere + " and  a.workorder IN ('" + sub + "')";
                strWhereSub = strWhereSub + " and  ass.workorder IN ('" + sub + "')";
                strWhereSubIt = strWhereSubIt + " and  a.workorder IN ('" + sub + "')";
            }
            // The time bounds are inclusive and compare iv.wks_visit_date against the value's
            // ToString text inside quotes. A value whose text is empty adds no bound. The bounds
            // go only into strWhere, so they reach the component query only through the work-order
            // lookup below.
            if (!string.IsNullOrEmpty(model.BeginTime.ToString()))
            {
                strWhere = strWhere + " and iv.wks_visit_date >= '" + model.BeginTime+"'";
            }
            if (!string.IsNullOrEmpty(model.EndTime.ToString()))
            {
                strWhere = strWhere + " and iv.wks_visit_date <= '" + model.EndTime+"'";
            }
            // One Dao serves every query here and is disposed when the block ends, also when a
            // query throws.
            using (Dao dao = Dao.MesMain())
            {
                // Lookup query: the distinct work orders of the IV rows that pass strWhere. It
                // uses the same aliases as the main query, so strWhere fits both.
                string sql = @"SELECT DISTINCT b.workorder
                            from mes_level2_iface.dbo.iv iv
                            INNER JOIN mes_main.dbo.assembly_status a ON a.serial_nbr = iv.serial_nbr
                            LEFT JOIN mes_main.dbo.wo_mfg b ON b.workorder = a.workorder
                            LEFT JOIN mes_main.dbo.config_workstation c ON c.wks_id=iv.wks_id
                            where 1=1 " + strWhere;
                // An empty strWhereSub means no work orders were supplied. Without a limit, the
                // component query would read every serial, so both component fragments are set to
                // the work orders found by the lookup.
                if (strWhereSub == "")
                {
                    List<dynamic> newList = dao.DynamicListFromSql(sql, null);
                    List<string> woStringList = new List<string>();
                    foreach (var it in newList)
                    {
                        // Each lookup row exposes workorder from the single selected column. It
                        // may be null when the LEFT JOIN to wo_mfg found nothing, and such entries
                        // become '' below.
                        woStringList.Add(it.workorder);
                    }
                    // If the lookup returns no rows, the clause becomes IN (''), so the component
                    // sub-selects match only serials whose work order is an empty string.
                    // strWhereSub is assigned rather than appended because it is empty at this
                    // point.
                    strWhereSub = "and ass.workorder IN ('" + string.Join("','", woStringList.Select(w => (w ?? "").Replace("'", "''"))) + "')";
                    // strWhereSubIt is also still empty here, so the append yields the same
                    // work-order list against the outer alias a.
                    strWhereSubIt = strWhereSubIt+ " and  a.workorder IN ('" + string.Join("','", woStringList.Select(w => (w ?? "").Replace("'", "''"))) + "')";
                }
                // Main query: one row per joined IV record. Component columns are selected as ''
                // so every row already carries those members, and rows without a component match
                // keep empty strings after the merge. Area, line and product spec come from
                // description tables, and g joins only master_part rows whose part_type is MODULE.
                sql = @"SELECT b.workorder,
                            d.descriptions as areaName,
                            a.serial_nbr,
                            c.wks_desc,
                            e.descriptions as lineName,
                            iv.wks_visit_date,
                            a.Module_Color,
                            iv.pmax,
                            iv.rsh,
                            iv.rs,
                            iv.ff,
                            iv.isc,
                            iv.voc,
                            iv.ipm,
                            iv.vpm,
                            a.power_grade,
                            iv.env_temp,
                            iv.surf_temp,
                            f.cell_qty,
                            g.descriptions as product_spec,
                            '' as cell_part_nbr,
                            '' as cell_lot_nbr,
                            '' as cell_supplier,
                            '' as cell_size,
                            '' as cell_uop,
                            '' as cell_eff,
                            '' as cell_thickness,
                            '' as hulian_part_nbr,
                            '' as hulian_lot_nbr,
                            '' as hulian_supplier,
                            '' as hulian_type,
                            '' as bus_bar_part_nbr,
                            '' as bus_bar_lot_nbr,
                            '' as bus_bar_supplier,
                            '' as bus_bar_spec,
                            '' as EVA_part_nbr,
                            '' as EVA_lot_nbr,
                            '' as EVA_supplier,
                            '' as EVA_spec,
                            '' as high_EVA_part_nbr,
                            '' as high_EVA_lot_nbr,
                            '' as high_EVA_supplier,
                            '' as high_EVA_spec,
                            '' as back_part_nbr,
                            '' as back_lot_nbr,
                            '' as back_supplier,
                            '' as back_spec,
                            '' as back_thickness,
                            '' as glass_part_nbr,
                            '' as glass_lot_nbr,
                            '' as glass_supplier,
                            '' as glass_size,
                            '' as glass2_part_nbr,
                            '' as glass2_lot_nbr,
                            '' as glass2_supplier,
                            '' as glass2_size,
                            '' as glass2_thickness,
                            '' as jbox_part_nbr,
                            '' as jbox_lot_nbr,
                            '' as jbox_supplier,
                            '' as jbox_spec
                            from mes_level2_iface.dbo.iv iv
                            INNER JOIN mes_main.dbo.assembly_status a ON a.serial_nbr = iv.serial_nbr
                            LEFT JOIN mes_main.dbo.wo_mfg b ON b.workorder = a.workorder
                            LEFT JOIN mes_main.dbo.config_workstation c ON c.wks_id=iv.wks_id
                            LEFT JOIN mes_main.dbo.df_areas d ON d.area_code = b.area_code
                            LEFT JOIN mes_main.dbo.df_lines e ON e.line_id = c.line_id
                            LEFT JOIN mes_main.dbo.config_products f on f.product_code = b.product_code
                            LEFT JOIN mes_level4_iface.dbo.master_part g on g.bom_part_nbr = f.product_code and g.part_type ='MODULE'
                            where 1=1 " + strWhere;
                // The merge below writes component values into these rows in place, and dt is the
                // list the method returns.
                List<dynamic> dt = dao.DynamicListFromSql(sql, null);
                // The component query runs only when there are IV rows to fill. Otherwise dt is
                // returned as it came from DynamicListFromSql.
                if (dt != null && dt.Count > 0)
                {
                    // Component query: takes every assembly_status row whose work order passes
                    // strWhereSubIt and LEFT JOINs nine derived tables, one per traced part_type
                    // (CELL, HULIAN, HUILIU, EVA, EVA2, BKSHEET, GLASS, GLASS2, JBOX). Each
                    // derived table inner joins assembly_status as ass, filtered by strWhereSub,
                    // so it reads trace rows only for the same work orders. Chinese-named inner
                    // columns are aliased to the English names the merge reads. A serial with
                    // several lots of one part type yields several output rows.
                    string strSql = @"SELECT a.serial_nbr,
                            CELL.cell_part_nbr,           	--电池片料号
                            CELL.cell_lot_nbr,				--电池片批号
                            CELL.cell_supplier,				--电池片厂家	
                            CELL.cell_size,   				--电池片规格
                            CELL.cell_uop,    				--电池片功率
                            CELL.cell_eff,     				--电池片效率
                            CELL.cell_thickness,   	        --电池片厚度
                            HD1.互联条料号 as hulian_part_nbr,
                            HD1.互联条批号 as hulian_lot_nbr,
                            HD1.互联条厂商 as hulian_supplier,
                            HD1.互联条规格 as hulian_type,
                            HD2.汇流条料号 as bus_bar_part_nbr,
                            HD2.汇流条批号 as bus_bar_lot_nbr,
                            HD2.汇流条厂商 as bus_bar_supplier,
                            HD2.汇流条规格 as bus_bar_spec,
                            EVA1.普通EVA料号 as EVA_part_nbr,
                            EVA1.普通EVA批号 as EVA_lot_nbr,
                            EVA1.普通EVA厂商 as EVA_supplier,
                            EVA1.普通EVA规格 as EVA_spec,
                            EVA2.高透EVA料号 as high_EVA_part_nbr,
                            EVA2.高透EVA批号 as high_EVA_lot_nbr,
                            EVA2.高透EVA厂商 as high_EVA_supplier,
                            EVA2.高透EVA规格 as high_EVA_spec,
                            BK.背板料号 as back_part_nbr,
                            BK.背板批号 as back_lot_nbr,
                            BK.背板厂商 as back_supplier,
                            BK.背板规格 as back_spec,
                            BK.背板厚度 as back_thickness,
                            GL1.玻璃料号 as glass_part_nbr,
                            GL1.玻璃批号 as glass_lot_nbr,
                            GL1.玻璃厂商 as glass_supplier,
                            GL1.玻璃尺寸 as glass_size,
                            GL2.玻璃背板料号 as glass2_part_nbr,
                            GL2.玻璃背板批号 as glass2_lot_nbr,
                            GL2.玻璃背板厂商 as glass2_supplier,
                            GL2.玻璃背板规格 as glass2_size,
                            GL2.玻璃背板厚度 as glass2_thickness,
                            JXH.线盒料号 as jbox_part_nbr,
                            JXH.线盒批号 as jbox_lot_nbr,
                            JXH.线盒厂商 as jbox_supplier,
                            JXH.线盒规格 as jbox_spec
                            FROM mes_main.dbo.assembly_status a
                            LEFT JOIN
                            (
	                            SELECT a.serial_nbr,
		                            a.part_nbr as cell_part_nbr,           	--电池片料号
		                            b.lot_nbr as cell_lot_nbr,				--电池片批号
		                            b.supplier_code as cell_supplier,		--电池片厂家	
		                            csize.attr_value as cell_size,   		--电池片规格
		                            cuop.attr_value as cell_uop,    		--电池片功率
		                            ceff.attr_value as cell_eff,     		--电池片效率
		                            cthick.attr_value as cell_thickness   	--电池片厚度
		                            FROM mes_main.dbo.trace_componnet_lot a
		                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
		                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
		                            LEFT JOIN mes_main.dbo.config_workstation c ON a.wks_id=c.wks_id
		                            LEFT JOIN [mes_main].[dbo].[config_mat_cell_attr] csize ON  b.lot_nbr=csize.lot_nbr AND csize.attr_code='cell_size'
		                            LEFT JOIN [mes_main].[dbo].[config_mat_cell_attr] cuop ON  b.lot_nbr=cuop.lot_nbr AND cuop.attr_code='cell_uop'
		                            LEFT JOIN [mes_main].[dbo].[config_mat_cell_attr] ceff ON  b.lot_nbr=ceff.lot_nbr AND ceff.attr_code='cell_eff'
		                            LEFT JOIN [mes_main].[dbo].[config_mat_cell_attr] cthick ON  b.lot_nbr=cthick.lot_nbr AND cthick.attr_code='cell_thickness'
		                            WHERE a.part_type='CELL'
                            ) CELL ON CELL.serial_nbr = a.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr,b.part_nbr 互联条料号,b.lot_nbr 互联条批号,s.descriptions 互联条厂商,c.attr_value 互联条规格
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  b.part_nbr=c.part_nbr AND c.attr_code='hulian_type'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='HULIAN'
                            ) HD1 on HD1.serial_nbr = a.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr, b.part_nbr 汇流条料号,s.descriptions 汇流条厂商,c.attr_value 汇流条规格,a.lot_nbr 汇流条批号
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  b.part_nbr=c.part_nbr AND c.attr_code='huiliu_type'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='HUILIU'
                            ) HD2 ON A.serial_nbr=HD2.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr,b.part_nbr 普通EVA料号, s.descriptions 普通EVA厂商,c.attr_value 普通EVA规格,a.lot_nbr 普通EVA批号
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  b.part_nbr=c.part_nbr AND c.attr_code='eva_length'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='EVA'
                            ) EVA1 ON A.serial_nbr=EVA1.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr,b.part_nbr 高透EVA料号,s.descriptions 高透EVA厂商, c.attr_value 高透EVA规格,a.lot_nbr 高透EVA批号
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  b.part_nbr=c.part_nbr AND c.attr_code='eva_length'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='EVA2'
                            ) EVA2 ON A.serial_nbr = EVA2.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr,b.part_nbr 背板料号, s.descriptions 背板厂商,c.attr_value 背板规格,a.lot_nbr 背板批号,f.attr_value 背板厚度
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  b.part_nbr=c.part_nbr AND c.attr_code='bks_length'
	                            LEFT JOIN mes_main.dbo.config_mat_attr f ON  b.part_nbr=f.part_nbr AND f.attr_code='bks_thickness'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='BKSHEET'
                            ) BK ON A.serial_nbr=BK.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr, b.part_nbr 玻璃料号,s.descriptions 玻璃厂商,c.attr_value 玻璃尺寸,a.lot_nbr 玻璃批号
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  a.part_nbr=c.part_nbr AND c.attr_code='glass_size'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='GLASS'
                            ) GL1 ON A.serial_nbr=GL1.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr,b.part_nbr 玻璃背板料号, s.descriptions 玻璃背板厂商,c.attr_value 玻璃背板规格,a.lot_nbr 玻璃背板批号,f.attr_value 玻璃背板厚度
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  b.part_nbr=c.part_nbr AND c.attr_code='glass_size'
	                            LEFT JOIN mes_main.dbo.config_mat_attr f ON  b.part_nbr=f.part_nbr AND f.attr_code='glass_thickness'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='GLASS2'
                            ) GL2 ON A.serial_nbr=GL2.serial_nbr
                            LEFT JOIN 
                            (
	                            SELECT a.serial_nbr,b.part_nbr 线盒料号, s.descriptions 线盒厂商,c.attr_value 线盒规格,a.lot_nbr 线盒批号
	                            FROM mes_main.dbo.trace_componnet_lot a
	                            inner join  mes_main.dbo.assembly_status ass on a.serial_nbr= ass.serial_nbr " + strWhereSub + @"
	                            LEFT JOIN mes_main.dbo.pack_material_lot b ON a.part_nbr=b.part_nbr AND a.lot_nbr=b.lot_nbr
	                            LEFT JOIN mes_main.dbo.config_mat_attr c ON  b.part_nbr=c.part_nbr AND c.attr_code='jbox_type'
	                            LEFT JOIN mes_level4_iface.dbo.master_supplier s on a.supplier_code = s.supplier_code
	                            WHERE a.part_type='JBOX'
                            ) JXH ON a.serial_nbr=JXH.serial_nbr
                            WHERE 1=1 " + strWhereSubIt;

                    // newList holds component rows for every serial in the filtered work orders,
                    // not only the serials in dt. The cell supplier is the raw supplier_code,
                    // while the other parts use the master_supplier description. HULIAN's lot
                    // comes from pack_material_lot, while the other non-cell parts use the traced
                    // lot. GL1 reads glass_size by the traced part number, so it can be found even
                    // without a pack_material_lot row.
                    List<dynamic> newList = dao.DynamicListFromSql(strSql, null);
                    // Merge by serial number: each IV row takes its component values from a
                    // component row with the same serial_nbr.
                    foreach (var ivitem in dt)
                    {
                        // Find returns the first matching row. When a serial has several component
                        // rows, for example two CELL lots, only the first is used. The search
                        // scans newList once for each IV row.
                        var match = newList.Find(x => x.serial_nbr == ivitem.serial_nbr);
                        // With no match, the row keeps the '' placeholders from the main query.
                        if (match != null)
                        {
                            // Every placeholder column of the main query is overwritten here. A
                            // part type the LEFT JOIN found nothing for sets its fields to the
                            // query's null instead of ''.
                            ivitem.cell_part_nbr = match.cell_part_nbr;
                            ivitem.cell_lot_nbr = match.cell_lot_nbr;
                            ivitem.cell_supplier = match.cell_supplier;
                            ivitem.cell_size = match.cell_size;
                            ivitem.cell_uop = match.cell_uop;
                            ivitem.cell_eff = match.cell_eff;
                            ivitem.cell_thickness = match.cell_thickness;
                            ivitem.hulian_part_nbr = match.hulian_part_nbr;
                            ivitem.hulian_lot_nbr = match.hulian_lot_nbr;
                            ivitem.hulian_supplier = match.hulian_supplier;
                            ivitem.hulian_type = match.hulian_type;
                            ivitem.bus_bar_part_nbr = match.bus_bar_part_nbr;
                            ivitem.bus_bar_lot_nbr = match.bus_bar_lot_nbr;
                            ivitem.bus_bar_supplier = match.bus_bar_supplier;
                            ivitem.bus_bar_spec = match.bus_bar_spec;
                            ivitem.EVA_part_nbr = match.EVA_part_nbr;
                            ivitem.EVA_lot_nbr = match.EVA_lot_nbr;
                            ivitem.EVA_supplier = match.EVA_supplier;
                            ivitem.EVA_spec = match.EVA_spec;
                            ivitem.high_EVA_part_nbr = match.high_EVA_part_nbr;
                            ivitem.high_EVA_lot_nbr = match.high_EVA_lot_nbr;
                            ivitem.high_EVA_supplier = match.high_EVA_supplier;
                            ivitem.high_EVA_spec = match.high_EVA_spec;
                            ivitem.back_part_nbr = match.back_part_nbr;
                            ivitem.back_lot_nbr = match.back_lot_nbr;
                            ivitem.back_supplier = match.back_supplier;
                            ivitem.back_spec = match.back_spec;
                            ivitem.back_thickness = match.back_thickness;
                            ivitem.glass_part_nbr = match.glass_part_nbr;
                            ivitem.glass_lot_nbr = match.glass_lot_nbr;
                            ivitem.glass_supplier = match.glass_supplier;
                            ivitem.glass_size = match.glass_size;
                            ivitem.glass2_part_nbr = match.glass2_part_nbr;
                            ivitem.glass2_lot_nbr = match.glass2_lot_nbr;
                            ivitem.glass2_supplier = match.glass2_supplier;
                            ivitem.glass2_size = match.glass2_size;
                            ivitem.glass2_thickness = match.glass2_thickness;
                            ivitem.jbox_part_nbr = match.jbox_part_nbr;
                            ivitem.jbox_lot_nbr = match.jbox_lot_nbr;
                            ivitem.jbox_supplier = match.jbox_supplier;
                            ivitem.jbox_spec = match.jbox_spec;
                        }
                    }
                }
                // The merged dt becomes the result, so the empty list created at the start is only
                // a default.
                list = dt;
            }
            return list;
        }
        #endregion
    }
}
