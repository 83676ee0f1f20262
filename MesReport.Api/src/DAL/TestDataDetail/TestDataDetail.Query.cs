/*
 * Reads component test data for reports. QueryData, QueryDataLJ and QueryDataZX all end in
 * QueryDataDH. QueryData calls it once per work order and joins the results, or calls it once with
 * a null work order when the list is null or empty. QueryDataYL, QueryCTM and QueryDefectPosition
 * each build a parameterised where clause with the SqlParameters helpers and read the rows through
 * a new mesModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.WebApi.Model;

namespace Warehouse.DAL.TestDataDetail
{
    public partial class TestDataDetail
    {
        /// <summary>测试数据明细：与 QueryDataDH 相同的查询（组件、工单、测试时间、车间、托盘、订单、柜号、检验编号与晶体类型），每个工单查一次。</summary>
        public List<object> QueryData(string lot, List<string> wo, string bt, string et, string workshop, string pallet_nbr, string sale_order, string containerno, string check_nbr, string CrysType)
            => (wo == null || wo.Count < 1 ? new List<string> { null } : wo).SelectMany(x => QueryDataDH(lot, x, bt, et, workshop, pallet_nbr, sale_order, containerno, check_nbr, CrysType)).ToList();

        /// <summary>测试数据明细（LJ）：与 QueryDataDH 相同的查询。</summary>
        public List<object> QueryDataLJ(string lot, string wo, string bt, string et, string workshop, string pallet_nbr, string sale_order, string containerno, string check_nbr, string CrysType)
            => QueryDataDH(lot, wo, bt, et, workshop, pallet_nbr, sale_order, containerno, check_nbr, CrysType);

        /// <summary>测试数据明细（ZX）：与 QueryData 相同。</summary>
        public List<object> QueryDataZX(string lot, List<string> wo, string bt, string et, string workshop, string pallet_nbr, string sale_order, string containerno, string check_nbr, string CrysType)
            => QueryData(lot, wo, bt, et, workshop, pallet_nbr, sale_order, containerno, check_nbr, CrysType);

        /// <summary>
        /// 测试数据明细（英利）：IV 测试的组件，带额定功率、测试机台、档位与等级、测试值、电池片的厂家、功率、颜色、等级、类型与效率档，订单与层压机台和时间。
        /// lot 为控制器拼好的引号列表。
        /// </summary>
        public List<dynamic> QueryDataYL(string lot, string wo, string bt, string et, string workshop, string pallet_nbr, string sale_order, string containerno, string check_nbr, string CrysType)
        {
            var ps = new Dictionary<string, object>();
            // lot is unquoted into a list of serials. Every other value adds an "=" condition only
            // when it is given. The container and inspection-number filters test left-joined
            // tables, so once they are given, components with no matching pallet or container row
            // drop out, because a null never equals the parameter.
            var where = ps.AndIn("iv.serial_nbr", "sn", SqlParameters.Unquote(lot)) + ps.And("s.workorder", "=", "wo", wo) + ps.And("iv.wks_visit_date", ">=", "bt", bt)
                + ps.And("iv.wks_visit_date", "<=", "et", et) + ps.And("w.area_code", "=", "area", workshop) + ps.And("s.pallet_nbr", "=", "pallet", pallet_nbr)
                + ps.And("w.sale_order", "=", "so", sale_order) + ps.And("cp.containerno", "=", "container", containerno) + ps.And("pp.check_nbr", "=", "check", check_nbr)
                + ps.And("w.crys_type", "=", "crys", CrysType);
            // Cell returns a correlated subquery for one attribute of the component's cell lot.
            // max picks a single value when the lot has several rows for that code. The code is
            // pasted in as a literal, and only the constant codes below are passed.
            string Cell(string code) => "(select max(ca.attr_value) from mes_main.dbo.config_mat_cell_attr ca where ca.part_nbr = l.part_nbr and ca.lot_nbr = l.lot_nbr and ca.attr_code = '" + code + "')";
            // Each IV test row gives one line, so a retested component appears once per test.
            // Several CELL lot rows for one serial also repeat it. TestTime uses style 120 cut to
            // yyyy-mm-dd and Time uses style 108 (hh:mi:ss). lam gives the N30 lamination station
            // and time per serial.
            var sql = @"select iv.serial_nbr as SerialNum, isnull(s.workorder, '') as WorkOrder, isnull(p.mod_spec_value, '') as StandardPower, convert(varchar(10), iv.wks_visit_date, 120) as TestTime,
  convert(varchar(8), iv.wks_visit_date, 108) as Time, iv.wks_id as TestMachineNum, isnull(s.power_grade, '') as PowerGrade, isnull(s.current_grade, '') as CurrentGrade,
  isnull(s.el_grade, '') as ElGrade, isnull(s.final_grade, '') as FinalGrade, iv.pmax as Pmax, iv.isc as ISC, iv.voc as VOC, iv.ipm as IPM, iv.vpm as VPM, iv.ff as FF, iv.rs as RS,
  iv.rsh as RSH, iv.eff as EFF, iv.env_temp as Envtmp, iv.surf_temp as Tmod, iv.sun_ref, isnull(ms.descriptions, isnull(l.supplier_code, '')) as BatteryChipManufacturers,
  isnull(" + Cell("cell_uop") + ", '') as SingleChipPower, isnull(" + Cell("cell_color") + ", '') as BatteryChipColor, isnull(" + Cell("cell_grade") + @", '') as BatteryChipGrade,
  isnull(" + Cell("cell_type") + ", '') as BatteryChipType, isnull(" + Cell("cell_eff") + @", '') as BatteryChipEfficiencyFile, isnull(w.sale_order, '') as OrderNum,
  isnull(lam.wks_id, '') as LaminationFacility, isnull(convert(varchar(100), lam.wks_visit_date, 120), '') as LaminationTime
from mes_level2_iface.dbo.iv iv
left join mes_main.dbo.assembly_status s on s.serial_nbr = iv.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_products p on p.product_code = w.product_code
left join mes_main.dbo.pack_pallets pp on pp.pallet_nbr = s.pallet_nbr
left join wh.dbo.tcontainerpallet cp on cp.palletno = s.pallet_nbr
left join mes_main.dbo.trace_componnet_lot l on l.serial_nbr = iv.serial_nbr and l.part_type = 'CELL'
left join mes_level4_iface.dbo.master_supplier ms on ms.supplier_code = l.supplier_code
left join (select v.serial_nbr, max(v.wks_id) as wks_id, max(v.wks_visit_date) as wks_visit_date from mes_main.dbo.trace_workstation_visit v
    join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id and c.process_code = 'N30' group by v.serial_nbr) lam on lam.serial_nbr = iv.serial_nbr
where 1=1" + where + @"
order by iv.wks_visit_date";
            using (mesModel m = new mesModel())
            {
                // The dynamic rows carry the aliases above as their member names.
                return m.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>
        /// CTM：时段内 IV 测试组件的功率与电池片总功率（单片功率 × 片数）之比（%），按车间、线别与产品筛选。
        /// </summary>
        public List<dynamic> QueryCTM(CTMSearchModel model)
        {
            var ps = new Dictionary<string, object>();
            // c is the workstation of the IV test, so workshop and line filter by where the test
            // ran. The product filter tests the work order's product.
            var where = ps.And("iv.wks_visit_date", ">=", "bt", model.TestTimeBegin) + ps.And("iv.wks_visit_date", "<=", "et", model.TestTimeEnd)
                + ps.And("c.area_code", "=", "area", model.WorkShop) + ps.And("c.line_id", "=", "line", model.Line) + ps.And("w.product_code", "=", "product", model.ProductCode);
            // cell_power is the cell_uop attribute with "W" removed, times the product's cell_qty.
            // For example, "5.2W" × 144 = 748.8, and a pmax of 700 gives ctm 700*100/748.8 =
            // 93.48. ctm is null when there is no cell attribute, no product, or the power is 0.
            // An attribute that is still not numeric after "W" is removed makes the cast, and so
            // the query, fail.
            var sql = @"select x.*, case when x.cell_power is null or x.cell_power = 0 then null else cast(round(x.pmax * 100.0 / x.cell_power, 2) as numeric(20,2)) end as ctm
from (
    select iv.serial_nbr, s.workorder, w.product_code, c.area_code, c.line_id, iv.wks_id, iv.wks_visit_date, iv.pmax, uop.attr_value as cell_uop, p.cell_qty,
      cast(replace(uop.attr_value, 'W', '') as decimal(18,4)) * cast(p.cell_qty as decimal(18,4)) as cell_power
    from mes_level2_iface.dbo.iv iv
    left join mes_main.dbo.config_workstation c on c.wks_id = iv.wks_id
    left join mes_main.dbo.assembly_status s on s.serial_nbr = iv.serial_nbr
    left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
    left join mes_main.dbo.config_products p on p.product_code = w.product_code
    left join mes_main.dbo.trace_componnet_lot l on l.serial_nbr = iv.serial_nbr and l.part_type = 'CELL'
    left join mes_main.dbo.config_mat_cell_attr uop on uop.part_nbr = l.part_nbr and uop.lot_nbr = l.lot_nbr and uop.attr_code = 'cell_uop'
    where 1=1" + where + @"
) x
order by x.wks_visit_date";
            using (mesModel m = new mesModel())
            {
                return m.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>
        /// 缺陷位置占比：时段内不良记录的位置（逗号分隔的电池片位置）拆开后，每个位置的组件。
        /// </summary>
        public List<DefPositionResult> QueryDefectPosition(DefectPositionSearchModel model)
        {
            var ps = new Dictionary<string, object>();
            var where = ps.And("d.create_date", ">=", "bt", model.TestTimeBegin) + ps.And("d.create_date", "<=", "et", model.TestTimeEnd)
                + ps.And("c.area_code", "=", "area", model.WorkShop) + ps.And("c.line_id", "=", "line", model.Line);
            // Only defect records with a non-blank position are read. Workshop and line come from
            // the workstation that recorded the defect.
            var sql = @"select d.defect_position as position, d.serial_nbr as sn, isnull(d.defect_type_id, 0) as defectTypeId
from mes_main.dbo.defects d
left join mes_main.dbo.config_workstation c on c.wks_id = d.wks_id
where isnull(d.defect_position, '') <> ''" + where;
            using (mesModel m = new mesModel())
            {
                var rows = m.UseSource(source => source.Query<DefPosition>(sql, ps));
                // Each position string is split on commas and trimmed, and empty pieces are
                // dropped. Serials are deduplicated per position. For example, ("A1, B2", S1),
                // ("A1", S2) and ("A1", S1) give A1 → [S1,S2] and B2 → [S1]. Positions are ordered
                // by serial count, highest first, then by name.
                return rows.SelectMany(x => (x.position ?? "").Split(',').Select(p => new { position = p.Trim(), x.sn }))
                    .Where(x => x.position.Length > 0)
                    .GroupBy(x => x.position)
                    .Select(g => new DefPositionResult { position = g.Key, sn = g.Select(x => x.sn).Distinct().ToList() })
                    .OrderByDescending(x => x.sn.Count).ThenBy(x => x.position).ToList();
            }
        }
    }
}
