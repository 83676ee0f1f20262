/*
 * Reads outbound-stock log data: headers in rm_stock_out_log_main, their detail rows in
 * rm_stock_out_log linked by parent_key, and material batch and sub-batch records found by number.
 * Header lookups and the plain detail list use named parameters, while the enriched detail query
 * and the role filter build quoted values into the SQL text.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmStockOutLogAccessor : RmAccessorBase
    {
        public RmStockOutLogAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {

        }
        public RmStockOutLogAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
        {

        }


        public List<RStockOutLogMain> getStockOutLogMain(string profile)
        {

            // Returns every active header, newest CreateTime first.
            var json = @"select * from rm_stock_out_log_main 
                        where _flag = 1
                        order by CreateTime desc";

            return Query<RStockOutLogMain>(json).ToList();
        }

        public List<object> getStockOutLog(string profile, string mainKey)
        {
            // One row per active detail line of the header, joining batch as an inner join, so
            // lines without a batch row are dropped; material by code, warehouse, location and
            // material type join only when their Status is 1. Supplier name fields are always
            // empty, and mainKey is embedded with single quotes doubled, null becoming empty.
            var json = @"select a._key as Id,a.* ,b.SupplierBatchNumber,c.Description AS MaterialDesc,g.Name AS MaterialTypeName,b.SupplierId,b.AgentSupplierId,'' AS SupplierName
                    ,e.Name AS StockName2,f.LocationName AS StockLocName,'' as secondsupplier,'' as secondsupplier_name, g._key as MaterialTypeId,b.StockNum
                    ,c.cunitid cunitid2,c.castunitid castunitid2,c.vchangerate vchangerate2
	                from  rm_stock_out_log_main d
                    left join rm_stock_out_log a
                    on a.parent_key = d._key
	                inner join rm_material_batch b on b._key = a.BatchId
	                left join rm_material c on c.Code= a.MaterialCode and c.Status = 1
	                left join rm_stock e on e._key =b.StockId and e.Status = 1
	                left join rm_stock_location f on f._key = b.LocationId and f.Status = 1
	                left join rm_material_type g on g._key = b.MaterialTypeId and g.Status = 1
	                where d._key = '" + (mainKey ?? "").Replace("'", "''") + "' and a._flag = 1";

            return this.Dynamic(json).ToList();
        }

        public RStockOutLogMain GetSingleRStockOutLogMain(string profile, string mainKey)
        {
            var json = @"select * from rm_stock_out_log_main 
                        where _flag = 1 and _key = @mainKey
                        order by CreateTime desc";

            // Returns the first active header with this key, or null.
            var list = Query<RStockOutLogMain>(json, new Dictionary<string, object> { { "@mainKey", mainKey ?? "" } }).ToList();

            return list.FirstOrDefault();
        }

        public List<RStockOutLog> GetRStockOutLogListByMainKey(string profile, string mainKey)
        {
            // Typed detail rows with no joins, unlike getStockOutLog.
            var json = @"select * from rm_stock_out_log where _flag = 1 and parent_key = @mainKey";

            return Query<RStockOutLog>(json, new Dictionary<string, object> { { "@mainKey", mainKey ?? "" } }).ToList();
        }

        public Tuple<RMaterialBatch, RMaterialSubBatch> GetBatchInfoByNumber(string batchNumber, string subBatchNumber, string stockrole = "false")
        {
            RMaterialBatch materialBatch = null;
            RMaterialSubBatch materialSubBatch = null;
            // Same quoting as the warehouse role filter: "false" means no restriction, and a null
            // stockrole throws here.
            stockrole = stockrole.Replace("'", "''").Replace(",", "','");

            var subBatchSql = @"select a.* from rm_material_sub_batch  a left join rm_material_batch b on a.BatchId=b._key
                                  where a.SubNumber = @subNumber and a._flag = 1  ";
            var matActionSql = @"select * from rm_material_batch where Number = @number  and _flag = 1 ";

            // Both filters test the batch's StockId; for sub-batches it is read through the joined
            // parent batch.
            if (stockrole != "false")
            {
                matActionSql += " and StockId in('" + stockrole + "')";
                subBatchSql += " and b.StockId in('" + stockrole + "')";
            }

            // Each number is looked up only when non-empty, so a tuple item stays null when its
            // number is blank or matches no row under the role filter.
            if (batchNumber.NotEmpty())
            {
                materialBatch = Query<RMaterialBatch>(matActionSql, new Dictionary<string, object> { { "@number", batchNumber } }).FirstOrDefault();
            }

            if (subBatchNumber.NotEmpty())
            {
                materialSubBatch = Query<RMaterialSubBatch>(subBatchSql, new Dictionary<string, object> { { "@subNumber", subBatchNumber } }).FirstOrDefault();
            }

            return new Tuple<RMaterialBatch, RMaterialSubBatch>(materialBatch, materialSubBatch);
        }
    }
}
