/*
 * Queries MES for IV-tested modules joined to their work order, product, cell lot, supplier and
 * cell attributes. CellPower builds its WHERE text from And and AndIn calls on one parameter
 * dictionary, then passes the SQL and that dictionary to QueryMes. QueryMes opens a MesMain
 * connection for each call and returns the rows as a list.
 */
using System.Collections.Generic;
using System.Linq;
using SelvaNor.DAL;
using Warehouse.WebApi.Model;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 质量查询
    /// </summary>
    class QualityDal
    {

        /// <summary>
        /// 由sql连接查询MES
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private static List<object> QueryMes(string sql, Dictionary<string, object> parameters = null)
        {
            // Null or empty SQL returns an empty list without opening a connection.
            if (string.IsNullOrEmpty(sql)) return new List<object>();

            using (var dao = Dao.MesMain())
            { return dao.DynamicListFromSql(sql, parameters).ToList(); }
        }

        /// <summary>
        /// 电池片与组件功率：时段内 IV 测试的组件，带电池片厂家、效率与功率，按组件尺寸（size）、电池片厂家、电池片效率、工艺（gy）、
        /// 工单（引号列表）、功率范围与车间筛选。
        /// </summary>
        public List<object> CellPower(string start, string end, string size, string supplier, string eff, string gy, string workorders, string powerMin, string powerMax, string areaCode)
        {
            var ps = new Dictionary<string, object>();
            // Each call adds a text fragment to where and works on the same ps, so ps must reach
            // QueryMes together with the SQL; the power bounds are inclusive on both ends.
            var where = ps.And("iv.wks_visit_date", ">=", "start", start) + ps.And("iv.wks_visit_date", "<=", "end", end) + ps.And("p.mod_spec_value", "=", "size", size)
                + ps.And("l.supplier_code", "=", "supplier", supplier) + ps.And("ce.attr_value", "=", "eff", eff) + ps.And("p.process_type_desc", "=", "gy", gy)
                + ps.AndIn("s.workorder", "wo", SqlParameters.Unquote(workorders)) + ps.And("iv.pmax", ">=", "pmin", powerMin) + ps.And("iv.pmax", "<=", "pmax", powerMax)
                + ps.And("w.area_code", "=", "area", areaCode);
            // "where 1=1" lets every fragment begin with "and"; cell columns come from left joins
            // on the CELL lot, so modules without one still appear with nulls unless a supplier or
            // eff filter excludes them.
            return QueryMes(@"select iv.serial_nbr, s.workorder, w.product_code, p.mod_spec_value, p.process_type_desc, iv.wks_id, iv.wks_visit_date, iv.pmax, iv.voc, iv.isc, iv.ff, iv.eff,
  l.supplier_code, ms.descriptions as supplier_desc, l.lot_nbr as cell_lot, cu.attr_value as cell_uop, ce.attr_value as cell_eff
from mes_level2_iface.dbo.iv iv
join mes_main.dbo.assembly_status s on s.serial_nbr = iv.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_products p on p.product_code = w.product_code
left join mes_main.dbo.trace_componnet_lot l on l.serial_nbr = s.serial_nbr and l.part_type = 'CELL'
left join mes_level4_iface.dbo.master_supplier ms on ms.supplier_code = l.supplier_code
left join mes_main.dbo.config_mat_cell_attr cu on cu.part_nbr = l.part_nbr and cu.lot_nbr = l.lot_nbr and cu.attr_code = 'cell_uop'
left join mes_main.dbo.config_mat_cell_attr ce on ce.part_nbr = l.part_nbr and ce.lot_nbr = l.lot_nbr and ce.attr_code = 'cell_eff'
where 1=1" + where + @"
order by iv.wks_visit_date", ps);
        }
    }
   
}
