/*
 * Data access for stock-in of finished goods. It covers finished-goods stocks and their locations,
 * active location conditions, and pallet, product and serial lookups from the MES database. It
 * also covers stock-in records, pallet status updates, and report queries for net cell rate,
 * shifts and cell types. Typed entity queries open a whMSModel or mesModel context per call. Raw
 * SQL goes through DynamicListFromSql with named parameters, either on such a context or through
 * QueryMes on Dao.MesMain(). Nothing is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Apewer.Database;
using Warehouse.Models.mesModel;
using Warehouse.Models.whMS;
using One.MesReport;

namespace Warehouse.DAL.StockIn
{
    public class StockInMSDal
    {
        /// <summary>
        /// An empty SQL string returns an empty list without touching the database. Otherwise the
        /// rows are read into a list before the connection from Dao.MesMain() is disposed.
        /// </summary>
        static List<dynamic> QueryMes(string sql, Dictionary<string, object> parameters = null)
        {
            if (string.IsNullOrEmpty(sql)) return new List<dynamic>();
            using (var db = Dao.MesMain())
            {
                return db.DynamicListFromSql(sql, parameters).ToList<dynamic>();
            }
        }

        public List<tstock> QueryStock()
        {
            using (var Context = new whMSModel())
            {
                // Only stocks whose type is '成品仓' are returned, the same filter
                // QueryAllLocationCondction applies.
                return Context.tstocks.Where(a => a.type == "成品仓").ToList();
            }
        }

        public List<tstoragelocation> QueryLocationByStock(int stockid)
        {
            using (var Context = new whMSModel())
            {
                return Context.tstoragelocations.Where(a => a.stockid == stockid).ToList();
            }
        }

        public tlocationcondition QueryLocationCondiction(int LocationId)
        {
            using (var Context = new whMSModel())
            {
                // Returns the first active ('Y') condition of the location, or null if it has
                // none.
                return Context.tlocationconditions.Where(a => a.status == "Y" && a.storagelocationid == LocationId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Lists every location of a finished-goods stock together with its active condition.
        /// </summary>
        /// <summary>
        /// 库位当前启用（'Y'）的条件及库位名称。
        /// </summary>
        public List<dynamic> QueryLocationCondictionValue(int LocationId)
        {
            // The inner join drops conditions whose location row is missing. A location with more
            // than one active condition gives more than one row.
            return QueryMes(@"select c.*, a.locationname from wh.dbo.tlocationcondition c
inner join wh.dbo.tstoragelocation a on a.id = c.storagelocationid
where c.storagelocationid = @location and c.status = 'Y'", new Dictionary<string, object> { { "@location", LocationId } });
        }

        /// <summary>
        /// 净片率：碎片导入记录中投入的电池片与各类碎片，按班次日期、车间、班次、电池片类型与厂家汇总；
        /// 净片率 = (投入 - 碎片合计) / 投入。CodeFront 按机台编号的前缀筛选，materialCode 按电池片厂家筛选。
        /// </summary>
        public List<dynamic> GetStockInLossRateList(string begTime, string endTime, string areaCode, string shiftId, string codeFront, string cellTypecode, string materialCode)
        {
            var ps = new Dictionary<string, object>();
            // The six ps.And calls build the conditions for the date range, area, shift, cell type
            // and supplier, with their values collected in ps. The combined string follows "where
            // 1=1".
            var where = ps.And("f.ShiftDate", ">=", "begin", begTime) + ps.And("f.ShiftDate", "<=", "end", endTime) + ps.And("f.AreaCode", "=", "area", areaCode)
                + ps.And("f.ShiftType", "=", "shift", shiftId) + ps.And("f.celltype", "=", "celltype", cellTypecode) + ps.And("f.cellsupplier", "=", "supplier", materialCode);
            // The machine prefix is matched with LIKE; for example, " A1 " is trimmed and bound as
            // "A1%".
            if (!string.IsNullOrEmpty(codeFront)) { where += " and f.WksId like @front"; ps["@front"] = codeFront.Trim() + "%"; }
            // NetRate example: CellInput 1000 and TotalDefect 25 give (1000 - 25) * 100.0 / 1000 =
            // 97.50. A group whose input sums to 0 gets 0 instead of a division by zero.
            return QueryMes(@"select f.ShiftDate, f.AreaCode, f.ShiftType, s.descriptions as ShiftName, f.celltype, f.cellsupplier,
  sum(f.CellInput) as CellInput, sum(f.PurchaseDefect) as PurchaseDefect, sum(f.MachineDefect) as MachineDefect, sum(f.ArtificialDefect) as ArtificialDefect,
  sum(f.TotalDefect) as TotalDefect,
  case when sum(f.CellInput) > 0 then cast(round((sum(f.CellInput) - sum(f.TotalDefect)) * 100.0 / sum(f.CellInput), 2) as numeric(20,2)) else 0 end as NetRate
from mes_main.dbo.defect_fragment_import f
left join mes_main.dbo.df_shift_type s on s.shift_type = f.ShiftType
where 1=1 " + where + @"
group by f.ShiftDate, f.AreaCode, f.ShiftType, s.descriptions, f.celltype, f.cellsupplier
order by f.ShiftDate, f.AreaCode, f.ShiftType", ps);
        }

        public List<dynamic> QueryAllLocationCondction()
        {
            using (var Context = new whMSModel())
            {
                // The query starts from every location of a finished-goods stock. The left join
                // keeps locations that have no active condition, with the condition columns null.
                // A location with several active conditions appears once per condition.
                string sql = @"select a.*,[storagelocationid]
      ,[powergrade]
      ,[color]
      ,[igrade]
      ,[celltype]
      ,[finalgrade]
      ,[cellqty]
      ,[frame]
      ,[jbox]
      ,[bartype]
      ,[modulespec]
      ,[status]
      ,[createuser]
      ,[createtime] from tstoragelocation a 
inner join tstock b on a.stockid = b.id  and b.type = '成品仓'
left join tlocationcondition c on c.storagelocationid = a.id and c.status='Y'";
                var data = Context.DynamicListFromSql(sql, null);

                // When DynamicListFromSql gives null, the method returns null rather than an empty
                // list.
                if(data != null)
                {
                    return data.ToList<dynamic>();
                }

                return null;

            }
        }

        public pack_pallets QueryPallet(string Pallet)
        {
            using (var Context = new mesModel())
            {
                // Returns null when no pallet has this number.
                return Context.pack_pallets.Where(a => a.pallet_nbr == Pallet).FirstOrDefault();
            }
        }
        public config_products QueryProduct(string product)
        {
            using (var Context = new mesModel())
            {
                return Context.config_products.Where(a => a.product_code == product).FirstOrDefault();
            }
        }
        public int StockIn(tstockinlog Obj)
        {
            using (var Context = new whMSModel())
            {
                Context.tstockinlogs.Add(Obj);
                // Returns the number of entries SaveChanges wrote for the new record.
                return Context.SaveChanges();
            }
        }
        public int UpdatePalletStatus(int Status, string Pallet)
        {
            using (var Context = new mesModel())
            {
                // Sets pallet_status on the matching pallet rows through the Update extension and
                // returns its result. Convert.ToByte throws OverflowException for a Status outside
                // 0 to 255.
                return Context.pack_pallets.Where(a => a.pallet_nbr == Pallet).Update(x => new pack_pallets() { pallet_status = Convert.ToByte(Status) });
            }
        }

        public tlocationcondition AddLocationCondiction(tlocationcondition Obj)
        {
            using (var Context = new whMSModel())
            {
                Context.tlocationconditions.Add(Obj);
                Context.SaveChanges();
                // Returns the same instance that was added, after SaveChanges has run.
                return Obj;
            }
        }

        List<tstockinlog> GetAllPallets(string Container,int LocationId,long CondictionId,string useridByCookie)
        {
            using (var Context = new whMSModel())
            {

                // Builds one unsaved stock-in record per pallet in the container. Each record has
                // status 2, the given location, condition and user, and the current time. The
                // query is enumerated inside the using block, before the context is disposed.
                var pallets = Context.tcontainerpallets.Where(a => a.containerno == Container);
                List<tstockinlog> list = new List<tstockinlog>();
                foreach(var item in pallets)
                {
                    tstockinlog temp = new tstockinlog();

                    temp.palletno = item.palletno;
                    temp.status = 2;
                    temp.storagelocationid = LocationId;
                    temp.storagelocationconditionid = CondictionId;
                    temp.createtime = DateTime.Now;
                    temp.createuser = useridByCookie;

                    list.Add(temp);
                }

                return list;
            }
        }

        public object PalletIsQC(string Pallet)
        {
            using (var Context = new whMSModel())
            {
                // The EXISTS test ties the result to QC being enabled. If no tqcisenable row has
                // isenable 'Y', no row comes back and the method returns null, as it also does for
                // an unknown pallet. When a row does come back, checkstatus is null if the pallet
                // has no matching check.
                var sql = @"select a.pallet_nbr as pallet,a.check_nbr as checknbr,b.check_status as checkstatus from mes_main.dbo.pack_pallets a left join mes_main.dbo.pallets_check b on  a.check_nbr = b.check_nbr where a.pallet_nbr=@pallet and exists(select * from  wh.dbo.tqcisenable a where a.isenable='Y') ";


                return Context.DynamicListFromSql(sql, new Dictionary<string,object>() { { "pallet", Pallet } }).FirstOrDefault();

            }
        }

        public List<object> judgeContainerStatus(string Containerno)
        {
            using (var Context = new whMSModel())
            {
                var sql = @"select * from [wh].[dbo].[tcontainer] where containerno = @containerno";


                // Returns every container row with this number; an empty list means the number is
                // unknown.
                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "containerno", Containerno ?? "" } }).ToList<dynamic>();

            }
        }

        public List<object> judgePalletStatus(string Palletno)
        {
            using (var Context = new whMSModel())
            {
                // ISNULL returns an empty string for a pallet with no oba_spot_check value.
                var sql = @"select pallet_nbr,isnull(oba_spot_check,'') oba_spot_check from [mes_main].[dbo].[pack_pallets] where pallet_nbr = @palletno";


                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "palletno", Palletno ?? "" } }).ToList<dynamic>();

            }
        }


        public List<object> serialInfo(string Palletno)
        {
            using (var Context = new whMSModel())
            {
                // Lists each serial on the pallet with its final grade.
                var sql = @"select serial_nbr,final_grade from [mes_main].[dbo].[assembly_status] where pallet_nbr = @palletno";


                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "palletno", Palletno ?? "" } }).ToList<dynamic>();

            }
        }

        public List<dynamic> GetAllShiftList()
        {
            // Only shift types with active_flag '1' are listed.
            return QueryMes("select * from [mes_main].[dbo].[df_shift_type] WHERE active_flag='1' ").ToList<dynamic>();
        }
        public List<dynamic> GetAllCellTypeList()
        {
            // Returns one row per distinct cell_type attribute value across CELL parts.
            return QueryMes("select distinct attr_value from mes_main.dbo.config_mat_attr where  part_type = 'CELL' and attr_code = 'cell_type'").ToList<dynamic>();
        }

    }
}
