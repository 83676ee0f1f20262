/*
 * Builds and runs one SQL query that gathers, for each assembly serial, the product spec,
 * electrical test values, container and shipment data, component lots with supplier descriptions,
 * cell attributes, work-order cell quantity and a per-pallet serial count. An optional
 * comma-separated serial list is turned by QuoteSerials into a quoted IN list and appended to an
 * always-true where clause. A small helper converts strings to decimals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 组件投诉单
    /// </summary>
    public class ComplaintAssemblyDal
    {
        /// <summary>
        /// 查询组件投诉单数据
        /// </summary>
        /// <param name="Lot">批次号，多个用逗号分隔，SQL语句拼接使用</param>
        /// <returns></returns>
        public List<dynamic> ComplaintAssembly(string Lot)
        {
            using (var db = new mesModel())
            {
                // This starts empty, so when Lot is null or empty the query ends in "where 1 = 1"
                // and returns every assembly row.
                string strWhere = string.Empty;
                
                #region 查询条件

                if (!string.IsNullOrEmpty(Lot))
                {
                    // For example, Lot "A1, 'B2'" appends "and A.serial_nbr in ('A1','B2')".
                    strWhere += $" and A.serial_nbr in ({QuoteSerials(Convert.ToString(Lot))})";
                }
                
                #endregion
                string strSql = $@"
                    select A.serial_nbr, B.mod_spec_value modspecvalue, G.cell_eff, G.cell_uop, H.cell_qty,
                    A.final_grade finalgrade, A.current_grade currentgrade, C.voc, C.isc, C.vpm, C.ipm, C.ff, C.pmax,
                    D.containerno, E.shipmentcarton, E.shipmenttime, E.shipmentuser, E.billlading, E.batchnumber, F.*,
                    I.lot_nbr hulianLot, I.supplier_code hulianSuppler, J.count
                    FROM [mes_main].[dbo].[assembly_status] A left join [mes_main].[dbo].[config_products] B
                    on A.product_code = B.product_code left join mes_level2_iface.dbo.iv C 
                    on A.serial_nbr = C.serial_nbr left join wh.dbo.tcontainerpallet D
                    on A.pallet_nbr = D.palletno left join wh.dbo.tcontainer E
                    on D.containerno = E.containerno left join (
                    select serial_nbr, max(part_nbr) as part_nbr, max(lot_nbr) as lot_nbr,
                    max(case when part_type = 'CELL' then part_nbr else null end) as cellPart,
                    max(case when part_type = 'CELL' then descriptions else null end) as cellSuppler,
                    max(case when part_type = 'CELL' then lot_nbr else null end) as cellLot,
                    max(case when part_type = 'EVA' then lot_nbr else null end) as evaLot,
                    max(case when part_type = 'EVA' then descriptions else null end) as evaSuppler,
                    max(case when part_type = 'BKSHEET' then lot_nbr else null end) as bksLot,
                    max(case when part_type = 'BKSHEET' then descriptions else null end) as bksSuppler,
                    max(case when part_type = 'GLASS' then lot_nbr else null end) as galssLot,
                    max(case when part_type = 'GLASS' then descriptions else null end) as galssSuppler,
                    max(case when part_type = 'LFRAME' then lot_nbr else null end) as lframeLot,
                    max(case when part_type = 'LFRAME' then descriptions else null end) as lframeSuppler,
                    max(case when part_type = 'JBOX' then lot_nbr else null end) as jboxLot,
                    max(case when part_type = 'JBOX' then descriptions else null end) as jboxSuppler
                    from (select a.serial_nbr, a.part_type, a.part_nbr, a.lot_nbr, b.descriptions from mes_main.dbo.trace_componnet_lot a 
						left join mes_level4_iface.dbo.master_supplier b on a.supplier_code = b.supplier_code) X
                    group by serial_nbr) F on A.serial_nbr = F.serial_nbr left join (
                    select part_nbr,
				        max(case attr_code when 'cell_uop' then attr_value end) as cell_uop, -- 单片功率
				        max(case attr_code when 'cell_eff' then attr_value end) as cell_eff -- 电池效率
			        from mes_main.dbo.config_mat_attr
			        group by part_nbr) G on F.cellPart = G.part_nbr left join mes_main.dbo.wo_mfg H
                    on A.workorder = H.workorder left join mes_main.dbo.trace_componnet_lot I
					on A.serial_nbr = I.serial_nbr and I.part_type = (select part_type from mes_level4_iface.dbo.df_part_type where descriptions = '焊带')
					left join (select count(serial_nbr) count, pallet_nbr from mes_main.dbo.assembly_status group by pallet_nbr) J
					on E.plateno = J.pallet_nbr
                    where 1 = 1 {strWhere}";

                // The serial filter is already inlined in strSql, and ToList runs the query before
                // the context is disposed.
                return db.DynamicListFromSql(strSql, null).ToList();
            }
        }

        /// <summary>
        /// 将逗号分隔的序列号转为带引号并转义的 SQL 列表
        /// </summary>
        private static string QuoteSerials(string lot)
        {
            // Each item is trimmed, one enclosing pair of single quotes is removed, inner quotes
            // are doubled, and the item is quoted again. For example, "A1, 'B2',C'3" yields
            // 'A1','B2','C''3'. An empty item, as in "A1,,B2", becomes ''.
            var items = lot.Split(',')
                .Select(s => s.Trim())
                .Select(s => s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2) : s)
                .Select(s => "'" + s.Replace("'", "''") + "'");
            return string.Join(",", items);
        }

        public decimal StringToDec(string str)
        {
            // Null or empty input gives 0. Other text goes to Decimal.Parse, which uses the
            // current culture and throws on non-numeric text, so "12.5" gives 12.5 but "abc"
            // throws FormatException.
            decimal result = 0;

            if (!string.IsNullOrEmpty(str))
            {
                result = Decimal.Parse(str);
            }
            return result;
        }
    }
}
