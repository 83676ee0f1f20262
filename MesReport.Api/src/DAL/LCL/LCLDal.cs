/*
 * Reads and writes container-packing data. Pallet and product rows come from the mesModel context,
 * while containers, pallet-to-container bindings and stock-in logs come from whModel. Every method
 * opens and disposes its own context, so returned entities are no longer tracked, and changes to
 * them need another context. Creating a container, binding a pallet and changing status are
 * separate calls, each with its own SaveChanges.
 */
using System;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;
using System.Data.Entity;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Warehouse.DAL.LCL
{
    public class LCLDal
    {
        /// <summary>
        /// 查询栈板信息
        /// </summary>
        /// <param name="Pallet"></param>
        /// <returns></returns>
        public pack_pallets QueryPallet(string Pallet)
        {
            using (mesModel mesEntities = new mesModel())
            {
                // Returns null when no pallet has that number. If there are duplicates, the first
                // row the database returns is used.
                return mesEntities.pack_pallets.Where(a => a.pallet_nbr == Pallet).FirstOrDefault();
            }
        }

        /// <summary>
        /// 查询产品等级
        /// </summary>
        /// <param name="ProductCode"></param>
        /// <returns></returns>
        public config_products QueryProduct(string ProductCode)
        {
            using (mesModel mesEntities = new mesModel())
            {
                return mesEntities.config_products.Where(a => a.product_code == ProductCode).FirstOrDefault();
            }
        }

        public tcontainerpallet QueryContainerBindPallet( string pallet)
        {
            using (whModel whEntities = new whModel())
            {
                return whEntities.tcontainerpallets.Where(a => a.palletno == pallet).FirstOrDefault();
            }
        }

        public List<object> QueryStockInfoByPallet(string pallet)
        {
            using (whModel whEntities = new whModel())
            {
                // Takes only the stock-in log row with the highest id for the pallet, which is its
                // latest entry. A left join adds the storage location name, so a log with no
                // location still appears.
                string sql = "select a.palletno,a.storagelocationid ,createtime,b.locationname from wh.tstockinlog a left join wh.tstoragelocation b on a.storagelocationid = b.id\r\n" +
                "where a.id = (select max(id) from tstockinlog where palletno = '"+EscapeSql(pallet)+"' )";
                List<object> stocks = whEntities.DynamicListFromSql(sql,null);
                if (stocks != null)
                {
                    return stocks.ToList();
                }
                return null;
            }
        }
      
        public List<tcontainerpallet> QueryAllPalletOfConatiner(string container)
        {
            using (whModel whEntities = new whModel())
            {
                var pallets = whEntities.tcontainerpallets.Where(a => a.ContainerNo == container);
                if (pallets != null)
                {
                    return pallets.ToList();
                }
                return null;
            }
        }

        public bool UpdateContainerStatus(string container,string status)
        {
            using (whModel whEntities = new whModel())
            {
                // The container's State and every bound pallet's status get the same value. The
                // single SaveChanges below writes them together and returns true when at least one
                // row changed.
                whEntities.tcontainers.Where(a => a.ContainerNo == container).FirstOrDefault().State = status;
                foreach (var item in whEntities.tcontainerpallets.Where(a => a.ContainerNo == container))
                {
                    item.status = status;
                }
                if (whEntities.SaveChanges() > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public tcontainer QueryContainer(string container)
        {
            using (whModel whEntities = new whModel())
            {
                return  whEntities.tcontainers.Where(a => a.ContainerNo == container).FirstOrDefault();
               
            }
        }

        public bool CreateContainer(tcontainer container)
        {
            try
            {
                using (whModel whEntities = new whModel())
                {
                    // Validation failures are caught and reported as false instead of being
                    // thrown; any other exception still reaches the caller.
                    whEntities.tcontainers.Add(container);
                    if (whEntities.SaveChanges() > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                var err= e.EntityValidationErrors;
                return false;
            }
        }

        public bool CreateContainerBindPallet(tcontainerpallet containpallet)
        {
            using (whModel whEntities = new whModel())
            {
                whEntities.tcontainerpallets.Add(containpallet);
                if (whEntities.SaveChanges() > 0)
                {
                    return true;
                }
                return false;
            }

        }

        private static string EscapeSql(string value)
        {
            // For example, O'Neil becomes O''Neil, and null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
