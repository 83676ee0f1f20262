/*
 * Queries cross-factory stock-out bills in rm_stockOut_crossFactory and their entries, and deletes
 * process-log rows tied to a bill number. Most queries keep only rows with Status 1 and _flag = 1.
 * The entry query joins batch, material and material-type data. Results come back either as
 * dynamic rows from Dynamic or as typed records from Query.
 */
using One;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmPhotovolTaicmaterialsAccessor : RmAccessorBase
    {
        public RmPhotovolTaicmaterialsAccessor(string profile, OneLanguage lang) : base(profile, lang) { }
        public RmPhotovolTaicmaterialsAccessor(string profile, Apewer.Source.IDbClient source, OneLanguage lang) : base(profile, source, lang) { }
        /// <summary>
        /// 光伏出库 - 外发跨工厂单据赛查询
        /// </summary>
        public List<object> GetRStockOutCrossFactoryList()
        {
            // Returns _key under the alias Id, ahead of all the bill's own columns.
            string sql = $@"select _key as Id,* from rm_stockOut_crossFactory where _flag = 1 and Status = 1";
            List<dynamic> list =  Dynamic(sql, null).ToList();
            return list;
        }
        /// <summary>
        /// 光伏出库 - 外发跨工厂获取单据的批次信息 
        /// </summary>
        public List<object> GetRStockOutCrossFactoryEntry(StockoutSearchModel model,List<RmSuppliers> suppliers)
        {
            // BillId has its single quotes doubled before it is placed inside the quoted literal.
            // SupplierName first holds the batch's SupplierId and is replaced in the loop below.
            string sql = $@"select x._key as EntryId,x.*,b.Description as MaterialDesc,c.Name as MaterialTypeName,a.SupplierId as SupplierName ,a.SupplierBatchNumber
                    from rm_stockOut_crossFactory_entry x 
                    left join rm_material_batch a on a._key = x.BatchId  
                    left join rm_material b on a.MaterialCode = b.Code and b.Status = 1
                    left join rm_material_type c on c._key = b.MaterialTypeId and c.Status = 1
                    where x.Status = '1' and x.ParentId = '{model.BillId?.Replace("'", "''")}' and x._flag = 1";
            
            List<dynamic> list =  Dynamic(sql, null).ToList();
            foreach (var item in list)
            {
                // Swaps each supplier id for the matching name from the given list. An id with no
                // match becomes null.
                item.SupplierName = suppliers.FirstOrDefault(a => a.Id == item.SupplierName)?.Name;
            }
            return list;
        }

        /// <summary>
        /// 是否存在外发跨厂单据
        /// </summary>
        public bool IsExistRStockOutCrossFactory(string billNo)
        {
            string sql = $@"select * from rm_stockOut_crossFactory where Status = '1' and BillNo = @billNo and _flag = 1";
            using (var query = this.Query(sql, new Dictionary<string, object> { { "@billNo", billNo ?? "" } }))
            {
                // True when at least one active bill with Status 1 has this number.
                return query.Rows > 0;
            }
            
        }
        /// <summary>
        /// 获取最近一个单据
        /// </summary>
        public RStockOutCrossFactory GetCrossFactoryBill(string info)
        {
            // A prefix search with no Status or _flag filter: it returns the newest bill of any
            // state whose BillNo starts with info.
            string sql = $"select top 1 * from rm_stockOut_crossFactory where BillNo like @info + '%'  order by _created desc";
            return Query<RStockOutCrossFactory>(sql, new Dictionary<string, object> { { "@info", info ?? "" } }).FirstOrDefault();
        }

        /// <summary>
        /// 获取跨工厂单据
        /// </summary>
        public RStockOutCrossFactory GetRStockOutCrossFactoryByBillNo(string billNo)
        {
            string sql = $"select * from rm_stockOut_crossFactory where Status = '1' and BillNo = @billNo and _flag = 1";
            var Listc = Query<RStockOutCrossFactory>(sql, new Dictionary<string, object> { { "@billNo", billNo ?? "" } });
            return Listc.FirstOrDefault();
        }

        /// <summary>
        /// 删除存在的出库日志
        /// </summary>
        /// <param name="billNo"></param>
        public void DeleteProcessLog(string billNo)
        {
            string cmdText = $"select * from rm_material_process_log where _flag = 1 and AllocationNo = @billNo";
            var logInfos = this.Query<RMaterialProcessLog>(cmdText, new Dictionary<string, object> { { "@billNo", billNo ?? "" } });
            foreach(var log in logInfos)
            {
                 // Each matching log row is deleted by its Key in turn, outside any transaction.
                 this.Delete<RMaterialProcessLog>(log.Key);
            }
        }
        /// <summary>
        /// 获取跨厂单据明细根据单据parentId
        /// </summary>
        /// <param name="billId"></param>
        public List<RStockOutCrossFactoryEntry> GetCrossFactoryEntryByParentId(string billId)
        {
            string sql = $"select * from rm_stockOut_crossFactory_entry where Status = '1' and  ParentId = @billId and _flag = 1";
            var Listc = Query<RStockOutCrossFactoryEntry>(sql, new Dictionary<string, object> { { "@billId", billId ?? "" } });
            return Listc.ToList();
        }
        /// <summary>
        /// 获取跨厂明细根据entryIds
        /// </summary>
        /// <param name="entryIds"></param>
        public List<RStockOutCrossFactoryEntry> GetCrossFactoryEntryByIds(string entryIds)
        {
            // Ids arrive as one string joined by quote-comma-quote. For example, "x','y" binds
            // @entryId0 to x and @entryId1 to y. A null string becomes a single empty id.
            string[] idList = (entryIds ?? "").Split(new[] { "','" }, StringSplitOptions.None);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<string> names = new List<string>();
            for (int i = 0; i < idList.Length; i++)
            {
                string name = "@entryId" + i;
                names.Add(name);
                parameters.Add(name, idList[i] ?? "");
            }
            string sql = $"select * from rm_stockOut_crossFactory_entry where _key in ({string.Join(", ", names)}) and _flag = 1";
            var Listc = Query<RStockOutCrossFactoryEntry>(sql, parameters);
            return Listc.ToList();
        }

    }
}
