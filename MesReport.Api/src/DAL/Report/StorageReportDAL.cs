/*
 * Lists every module on each stock-in pallet with its warehouse, location, container, order, work
 * order, grades and IV values. Filters are optional, and their values collect in ps alongside the
 * SQL.
 */
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 入库报表：入库记录中托盘里的每块组件，带仓库、库位、柜号、订单、工单、等级与 IV 测试值。
    /// </summary>
    public class StorageReportDAL
    {
        /// <summary>
        /// containerno、palletno 是控制器拼好的引号列表（'a','b'）；其余条件为空时不限。
        /// </summary>
        public List<object> Storage(string bt, string et, string name, string locationname, string containerno, string palletno, string final_grade, string power_grade, string workorder, string saleorder, string workshop, string serial)
        {
            var ps = new Dictionary<string, object>();
            // The container and pallet lists are unquoted into IN lists. serial is split on CR,
            // LF, comma and space, so for example "S1 S2" gives S1 and S2. workshop filters on the
            // work order's area_code.
            var where = ps.And("i.createtime", ">=", "bt", bt) + ps.And("i.createtime", "<=", "et", et) + ps.And("t.name", "=", "name", name)
                + ps.And("l.locationname", "=", "location", locationname) + ps.AndIn("cp.containerno", "container", SqlParameters.Unquote(containerno))
                + ps.AndIn("i.palletno", "pallet", SqlParameters.Unquote(palletno)) + ps.And("s.final_grade", "=", "final", final_grade)
                + ps.And("s.power_grade", "=", "power", power_grade) + ps.And("s.workorder", "=", "wo", workorder) + ps.And("w.sale_order", "=", "so", saleorder)
                + ps.And("w.area_code", "=", "area", workshop) + ps.AndIn("s.serial_nbr", "sn", (serial ?? "").Split(new[] { '\r', '\n', ',', ' ' }));
            // Stock-in rows join modules by pallet number, so each log row fans out to one row per
            // module. IV values default to 0 when a module has no IV record. Rows are sorted
            // newest stock-in first, then by pallet, then by pack_seq.
            var sql = @"select i.id, i.createtime, t.name, l.locationname, w.sale_order, s.workorder, isnull(cp.containerno, '') as containerno, i.palletno, s.serial_nbr,
  isnull(iv.voc, 0) as voc, isnull(iv.isc, 0) as isc, isnull(iv.vpm, 0) as vpm, isnull(iv.ipm, 0) as ipm, isnull(iv.pmax, 0) as pmax, isnull(iv.ff, 0) as ff,
  isnull(s.final_grade, '') as final_grade, isnull(s.power_grade, '') as power_grade, isnull(s.current_grade, '') as current_grade, isnull(w.product_code, '') as product_code
from wh.dbo.tstockinlog i
join mes_main.dbo.assembly_status s on s.pallet_nbr = i.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = s.serial_nbr
left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid
left join wh.dbo.tstock t on t.id = l.stockid
left join wh.dbo.tcontainerpallet cp on cp.palletno = i.palletno
where 1=1" + where + @"
order by i.createtime desc, i.palletno, s.pack_seq";
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }
    }
}
