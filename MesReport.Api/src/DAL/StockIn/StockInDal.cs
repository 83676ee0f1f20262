/*
 * Reads warehouse master data (finished-goods stocks, their storage locations and a location's
 * active condition) and MES pallet and product records. It also writes stock-in log rows, location
 * conditions and pallet status. Warehouse tables go through whModel and MES tables through
 * mesModel. Every method opens its own context and disposes it before returning, so each write
 * commits on its own. A stock-in and the matching pallet status change are two separate commits,
 * and one is not undone if the other fails.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;

namespace Warehouse.DAL.StockIn
{
    public class StockInDal
    {        
        /// <summary>
        /// 查询仓库信息
        /// </summary>
        /// <returns></returns>
        public List<tstock> QueryStock()
        {
            using (whModel warehouseDB = new whModel())
            {
                // Only stocks whose Type equals the fixed finished-goods label are returned; when
                // nothing matches, the result is an empty list, not null.
                return warehouseDB.tstocks.Where(a => a.Type == "成品仓").ToList();
            }
        }

        /// <summary>
        /// 查询库位信息
        /// </summary>
        /// <param name="StockId"></param>
        /// <returns></returns>
        public List<tstoragelocation> QueryLocationByStock(int StockId)
        {
            using (whModel warehouseDB = new whModel())
            {
                return warehouseDB.tstoragelocations.Where(a=>a.stockid==StockId).ToList();
            }
        }

        /// <summary>
        /// 查询库区信息
        /// </summary>
        /// <param name="LocationId"></param>
        /// <returns></returns>
        public tlocationcondition QueryLocationCondiction(int LocationId)
        {
            using (whModel warehouseDB = new whModel())
            {
                // Only condition rows with status "Y" count; returns null when the location has
                // none.
                return warehouseDB.tlocationconditions.Where(a=>a.status=="Y"&&a.storagelocationid==LocationId).FirstOrDefault();
            }
        }
        /// <summary>
        /// 查询栈板编码信息
        /// </summary>
        /// <param name="Pallet"></param>
        /// <returns></returns>
        public pack_pallets QueryPallet(string Pallet)
        {
            using (mesModel mesdb = new mesModel())
            {
                return mesdb.pack_pallets.Where(a => a.pallet_nbr == Pallet).FirstOrDefault();
            }
        }

        /// <summary>
        /// 查询产品
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public config_products QueryProduct(string product)
        {
            using (mesModel mesdb = new mesModel())
            {
                return mesdb.config_products.Where(a => a.product_code == product).FirstOrDefault();
            }
        }
        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="Obj"></param>
        /// <returns></returns>
        public int StockIn(tstockinlog Obj)
        {
            using (whModel whdb = new whModel())
            {
                whdb.tstockinlogs.Add(Obj);
                // Returns the number of rows SaveChanges wrote, normally 1 for the added log row.
                return whdb.SaveChanges();
            }
        }
        /// <summary>
        /// 更改栈板状态
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="Pallet"></param>
        public int UpdatePalletStatus(int Status, string Pallet)
        {
            using (mesModel mesdb = new mesModel())
            {
                // Runs as a set-based update on every pallet row with this number and returns the
                // affected count, which is 0 for an unknown number. The (byte) cast keeps only the
                // low 8 bits in the default unchecked context, so a Status of 256 would be stored
                // as 0.
                return mesdb.pack_pallets.Where(a => a.pallet_nbr == Pallet).Update(x => new pack_pallets()
                {
                    pallet_status = (byte)Status
                });
            }
        }
        /// <summary>
        /// 添加库位属性
        /// </summary>
        /// <param name="Obj"></param>
        /// <returns></returns>
        public tlocationcondition AddLocationCondiction(tlocationcondition Obj)
        {
            using (whModel whdb = new whModel())
            {
                whdb.tlocationconditions.Add(Obj);
                whdb.SaveChanges();
                // The same instance is returned after SaveChanges, so any store-generated values
                // that SaveChanges writes back are already set on it.
                return Obj;
            }
        }

    }
}
