/*
 * Builds warehouse report queries over the wh stock-in and stock-out logs, joined to MES pallet
 * and work-order data. InStockLogs is the shared derived table of pallets now in stock; it is used
 * by InventorySql and receivedanddepositSql here and by the inventory reports in the work-order
 * queries. It takes each pallet's highest-id stock-in log and keeps it only if its status is 2, 3
 * or 4 and no stock-out log references it. As a result, a pallet whose latest stock-in has another
 * status counts as out of stock even if an earlier log qualified.
 */
namespace SelvaNor.DAL
{
    public partial class ReportDal
    {
        /// <summary>
        /// 在库托盘：每个托盘最后一次入库记录（已入库状态 2、3、4），且该次入库之后没有出库记录。
        /// </summary>
        const string InStockLogs = @"(select ins.* from (select palletno, max(id) as id from wh.dbo.tstockinlog group by palletno) ids
    join wh.dbo.tstockinlog ins on ins.id = ids.id
    where ins.status in (2, 3, 4) and not exists (select 1 from wh.dbo.tstockoutlog o where o.stockinlogid = ins.id))";

        /// <summary>库存：在库托盘，带仓库、库位、入库时间与托盘信息，按库位名与仓库名筛选。</summary>
        public string InventorySql(string locationname, string name)
        {
            // Location and stock filters sit in WHERE, so when they are given, pallets without a
            // matching location or stock row drop out despite the left joins.
            return @"select t.name, l.locationname, s.palletno, s.createtime as instocktime, p.workorder, w.sale_order, p.product_code, p.pallet_qty, p.power_grade, p.current_grade, p.final_grade, p.mod_color
from " + InStockLogs + @" s
left join wh.dbo.tstoragelocation l on l.id = s.storagelocationid
left join wh.dbo.tstock t on t.id = l.stockid
left join mes_main.dbo.pack_pallets p on p.pallet_nbr = s.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
where 1=1" + And("l.locationname", "=", locationname) + And("t.name", "=", name) + @"
order by t.name, l.locationname, s.palletno";
        }

        /// <summary>
        /// 收发存：各仓库库位时段内入库、出库的托盘数与组件数，与当前在库的托盘数与组件数；按仓库名、库位名与订单筛选。
        /// </summary>
        public string receivedanddepositSql(string bt, string et, string name, string locationname, string sale_order)
        {
            // The same filter text is appended to all three union branches, so received, delivered
            // and in-stock counts share one scope; every branch therefore keeps the aliases t, l
            // and w.
            var where = And("t.name", "=", name) + And("l.locationname", "=", locationname) + And("w.sale_order", "=", sale_order);
            // Each branch yields one row per log or in-stock pallet, with a 1 in exactly one of
            // received, delivered or instock plus the pallet quantity. Summing the flags gives
            // pallet counts, and summing flag times qty gives module counts. For example, two
            // stock-ins of 30- and 31-module pallets at one location give received_pallets 2 and
            // received_qty 61. A stock-out takes its location from the stock-in log it references.
            // The in-stock branch ignores bt and et, so it shows current stock.
            return @"select x.name, x.locationname, sum(x.received) as received_pallets, sum(x.received * x.qty) as received_qty,
  sum(x.delivered) as delivered_pallets, sum(x.delivered * x.qty) as delivered_qty, sum(x.instock) as stock_pallets, sum(x.instock * x.qty) as stock_qty
from (
    select t.name, l.locationname, 1 as received, 0 as delivered, 0 as instock, isnull(p.pallet_qty, 0) as qty
    from wh.dbo.tstockinlog i
    left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid left join wh.dbo.tstock t on t.id = l.stockid
    left join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
    where 1=1" + And("i.createtime", ">=", bt) + And("i.createtime", "<=", et) + where + @"
    union all
    select t.name, l.locationname, 0, 1, 0, isnull(p.pallet_qty, 0)
    from wh.dbo.tstockoutlog o
    left join wh.dbo.tstockinlog i on i.id = o.stockinlogid
    left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid left join wh.dbo.tstock t on t.id = l.stockid
    left join mes_main.dbo.pack_pallets p on p.pallet_nbr = o.palletno left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
    where 1=1" + And("o.createtime", ">=", bt) + And("o.createtime", "<=", et) + where + @"
    union all
    select t.name, l.locationname, 0, 0, 1, isnull(p.pallet_qty, 0)
    from " + InStockLogs + @" i
    left join wh.dbo.tstoragelocation l on l.id = i.storagelocationid left join wh.dbo.tstock t on t.id = l.stockid
    left join mes_main.dbo.pack_pallets p on p.pallet_nbr = i.palletno left join mes_main.dbo.wo_mfg w on w.workorder = p.workorder
    where 1=1" + where + @"
) x
group by x.name, x.locationname
order by x.name, x.locationname";
        }

        /// <summary>物料批号：工单组件所用物料的类型、料号、批号与厂家，及用到的组件数。</summary>
        public string MaterialBatchNumberSql(string workorder) => MaterialBatchNumberSql(new System.Collections.Generic.List<string> { workorder });

        /// <summary>物料批号：工单组件所用物料的类型、料号、批号与厂家，及用到的组件数。</summary>
        public string MaterialBatchNumberSql(System.Collections.Generic.List<string> workorder)
        {
            // Counting distinct serials makes a module with several trace rows for one lot count
            // once. The inner join drops trace rows with no assembly_status row.
            return @"select s.workorder, l.part_type, l.part_nbr, l.lot_nbr, l.supplier_code, count(distinct l.serial_nbr) as qty
from mes_main.dbo.trace_componnet_lot l
join mes_main.dbo.assembly_status s on s.serial_nbr = l.serial_nbr
where 1=1" + AndIn("s.workorder", workorder) + @"
group by s.workorder, l.part_type, l.part_nbr, l.lot_nbr, l.supplier_code
order by s.workorder, l.part_type, l.lot_nbr";
        }
    }
}
