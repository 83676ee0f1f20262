/*
 * Builds the SQL text for a module's electronic traveller and its EL image list; these methods
 * only return query text and run nothing. TravellerSql starts from the module's assembly_status
 * row and joins its work order and current process. It then joins a one-row pivot of the module's
 * traced material part and lot numbers, whose columns come from TravellerPart. Material specs are
 * joined by part number from config_mat_attr pivots built by AttrPivot. The bool chooses whether
 * cell attributes are read from the cell lot first, falling back to the part.
 */
using System.Linq;

namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>
        /// 电子流转单：组件的工单、订单、版型、当前工序、等级与托盘，及所用物料（电池片、EVA、玻璃、背板、汇流条、型材、接线盒）的料号、批次与规格；
        /// 物料属性按料号取自 config_mat_attr。
        /// </summary>
        public string QuerySql2(string serialnum) => TravellerSql(serialnum, false);

        /// <summary>电子流转单（瞩日）：同上，电池片属性取该电池片批次的属性（config_mat_cell_attr），批次没有的取料号的。</summary>
        public string QuerySql2forZR(string serialnum) => TravellerSql(serialnum, true);

        /// <summary>流水单图片：组件在该工序（processcode，空时不限）的 EL 图片，新的在前。</summary>
        public string QueryImageSql(string serialnum, string processcode)
        {
            // Sorting by wks_visit_date descending puts the latest image first; style 120 gives
            // the visit time as yyyy-mm-dd hh:mi:ss text.
            return @"select e.serial_nbr as 组件编号, e.process_code, e.wks_id, e.el_grade, e.el_path, convert(varchar(100), e.wks_visit_date, 120) as wks_visit_date
from mes_level2_iface.dbo.el e
where e.serial_nbr = " + Q(serialnum) + And("e.process_code", "=", processcode) + @"
order by e.wks_visit_date desc";
        }

        /// <summary>电池片属性：属性代码与流转单上的列名。</summary>
        static readonly string[][] CellAttrColumns = {
            new[] { "crys_type", "电池种类" }, new[] { "cell_eff", "电池片效率" }, new[] { "cell_grade", "片源档位" },
            new[] { "cell_color", "片源颜色" }, new[] { "cell_size", "电池尺寸" }, new[] { "cell_uop", "单片功率" } };

        /// <summary>一种物料在组件上的料号、批次（取 trace_componnet_lot 中该类型的一条）。</summary>
        static string TravellerPart(string type, string name) => "max(case when part_type = '" + type + "' then part_nbr end) as " + name + "料号, max(case when part_type = '" + type + "' then lot_nbr end) as " + name + "批次";

        /// <summary>属性按料号（或批次与料号）转为列：每个属性代码一列。</summary>
        static string AttrPivot(string table, string keys, params string[] codes)
        {
            // Each code becomes a column through max(case ...): a code with no row for a key gives
            // null, and several rows for one code keep the greatest value. For example, codes
            // cell_eff and cell_size keyed by part_nbr give one row per part with columns
            // part_nbr, cell_eff and cell_size. The text is parenthesised so callers can use it
            // directly after "left join" with an alias.
            return "(select " + keys + ", " + string.Join(", ", codes.Select(x => "max(case when attr_code = '" + x + "' then attr_value end) as " + x)) + " from mes_main.dbo." + table + " group by " + keys + ")";
        }

        /// <summary>
        /// With cellLotAttrs false, cell attributes come only from the part pivot ca; with true, a
        /// lot pivot cl is joined as well and takes precedence.
        /// </summary>
        static string TravellerSql(string serialnum, bool cellLotAttrs)
        {
            var serial = Q(serialnum);
            // The six codes are shared by the part pivot and the lot pivot, so both expose the
            // same column names for the isnull pairing.
            var cellCodes = CellAttrColumns.Select(x => x[0]).ToArray();
            // With lot attributes, cell_eff becomes "isnull(cl.cell_eff, ca.cell_eff) as 电池片效率",
            // so a lot value wins and the part value fills gaps; otherwise it is "ca.cell_eff as
            // 电池片效率".
            var cellColumns = string.Join(", ", CellAttrColumns.Select(x => (cellLotAttrs ? "isnull(cl." + x[0] + ", ca." + x[0] + ")" : "ca." + x[0]) + " as " + x[1]));
            // One pivot holds the cell codes plus five spec codes. Its text is inlined six times,
            // under aliases ca, ea, ga, ba, ha and fa, each joined on a different material's part
            // number and read for its own spec column only. The junction box has no spec join.
            var partAttrs = AttrPivot("config_mat_attr", "part_nbr", cellCodes.Concat(new[] { "eva_length", "glass_size", "bks_size", "huiliu_type", "frame_size" }).ToArray());
            // Everything is left joined from assembly_status, so a module with no traced material
            // still returns one row with null material columns. The m subquery is filtered to this
            // serial and grouped by serial_nbr, giving at most one row. If a module has several
            // lots of one type, max takes the greatest part number and the greatest lot number
            // separately.
            return @"select s.serial_nbr as 组件编号, s.workorder as 工单号, isnull(w.sale_order, '') as 订单号, isnull(w.product_code, '') as 组件版型,
  isnull(p.descriptions, isnull(s.process_code, '')) as 当前工序, isnull(s.final_grade, '') as 最终等级, isnull(s.power_grade, '') as 功率档位,
  isnull(s.el_grade, '') as EL等级, isnull(s.exterior_grade, '') as 外观等级, isnull(s.pallet_nbr, '') as 托盘号,
  convert(varchar(100), s.create_date, 120) as 投产时间, convert(varchar(100), s.pack_date, 120) as 包装时间,
  m.电池片料号, m.电池片批次, m.电池片厂家, " + cellColumns + @",
  m.EVA料号, m.EVA批次, ea.eva_length as 普通EVA规格, m.玻璃料号, m.玻璃批次, ga.glass_size as 玻璃规格,
  m.背板料号, m.背板批次, ba.bks_size as 背板规格, m.汇流条料号, m.汇流条批次, ha.huiliu_type as 汇流条规格,
  m.型材料号, m.型材批次, fa.frame_size as 型材规格, m.接线盒料号, m.接线盒批次
from mes_main.dbo.assembly_status s
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.df_processes p on p.process_code = s.process_code
left join (
    select serial_nbr, " + TravellerPart("CELL", "电池片") + @", max(case when part_type = 'CELL' then supplier_code end) as 电池片厂家,
      " + TravellerPart("EVA", "EVA") + ", " + TravellerPart("GLASS", "玻璃") + ", " + TravellerPart("BKSHEET", "背板") + @",
      " + TravellerPart("HUILIU", "汇流条") + ", " + TravellerPart("LFRAME", "型材") + ", " + TravellerPart("JBOX", "接线盒") + @"
    from mes_main.dbo.trace_componnet_lot
    where serial_nbr = " + serial + @"
    group by serial_nbr
) m on m.serial_nbr = s.serial_nbr
left join " + partAttrs + @" ca on ca.part_nbr = m.电池片料号" + (cellLotAttrs ? @"
left join " + AttrPivot("config_mat_cell_attr", "lot_nbr, part_nbr", cellCodes) + " cl on cl.lot_nbr = m.电池片批次 and cl.part_nbr = m.电池片料号" : "") + @"
left join " + partAttrs + @" ea on ea.part_nbr = m.EVA料号
left join " + partAttrs + @" ga on ga.part_nbr = m.玻璃料号
left join " + partAttrs + @" ba on ba.part_nbr = m.背板料号
left join " + partAttrs + @" ha on ha.part_nbr = m.汇流条料号
left join " + partAttrs + @" fa on fa.part_nbr = m.型材料号
where s.serial_nbr = " + serial;
        }
    }
}
