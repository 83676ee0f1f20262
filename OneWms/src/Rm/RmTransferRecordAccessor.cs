/*
 * Reads and changes raw-material transfer records and region allocations by building SQL text and
 * running it through the base accessor's Query, Update, Execute and Delete helpers. Transfer and
 * allocation numbers go through EscapeSql before they are placed inside quoted literals. The
 * status methods turn an incoming action code into a stored Status value. The handle and delete
 * methods run several steps in order, return a message string at the first step that fails, and
 * return null on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Apewer;
using Apewer.Source;

namespace One.Wms.Rm 
{
    /// <summary>
    /// Accessor for transfer and allocation tables; both constructors pass the profile, the
    /// language and, optionally, an IDbClient to RmAccessorBase.
    /// </summary>
    public class RmTransferRecordAccessor : RmAccessorBase
    {
        public RmTransferRecordAccessor(string profile, OneLanguage lang) : base(profile, lang) { }

        public RmTransferRecordAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang) { }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, which C# string interpolation renders as an empty
        /// string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The left join to sub-batches repeats a batch row once per matching sub-batch, and
        /// FormerReceiveNum is also a grouping column, so the sum counts the value once per
        /// sub-batch row: a batch with 100 and three sub-batches yields 300, and one with none
        /// yields 100.
        /// </summary>
        public List<MaterialDetailResponse> GetBatchEdit(string transferNo)
        {
             var sql = $@"select A.TransferNo, A.BatchNo, B.MaterialTypeId, sum(B.FormerReceiveNum) FormerReceiveNum, 
                                B.SupplierId, B.StockId, B.LocationId, B.AllocationNo, B.OriginalBatchNo 
                                from rm_transfer_record A 
                                left join rm_material_batch B on A.BatchNo = B.Number 
                                left join rm_material_sub_batch C on B._key = C.BatchId 
                                where A.TransferNo='{EscapeSql(transferNo)}' and A._flag =1 ";
            sql += " group by A.TransferNo, A.BatchNo, B.MaterialTypeId, B.FormerReceiveNum, B.SupplierId, B.StockId, B.LocationId, B.AllocationNo, B.OriginalBatchNo";
            return this.Query<MaterialDetailResponse>(sql).ToList();
        }
        /// <summary>
        /// Aliases allocation columns into the MaterialDetailResponse shape, returning AllocationNo
        /// as TransferNo too; the left join gives one row per edit line, or one row with null edit
        /// columns when the allocation has none, and no _flag filter is applied.
        /// </summary>
        public List<MaterialDetailResponse> GetRegionAllocation(string transferNo)
        {
            var sql = $@"select A.AllocationNo,B.BatchNo,B.MaterialNo MaterialTypeId,
                                                                B.Num FormerReceiveNum, A.StockId ,A.LocationId, B.SupplierBatchNumber OriginalBatchNo,
                                                                A.AllocationNo TransferNo,A.AllocationArea
                                                                from rm_region_allocation A
                                                                left  join rm_region_allocation_edit B on A.AllocationNo = B.AllocationNo
                                                                where A.AllocationNo='{EscapeSql(transferNo)}'";
            return this.Query<MaterialDetailResponse>(sql).ToList();
        }

        /// <summary>
        /// Action code to rm_region_allocation.Status: 1 becomes 2, 2 becomes 4, 3 becomes 3, and
        /// any other code, including 0, writes 1; the result string of Update is returned
        /// unchanged.
        /// </summary>
        public string ChangeTransferRecordStatus(string transferNo, int status)
        {
            int state = 1;
            if (status == 1) 
            {
                state = 2;
            }
            if (status == 2)
            {
                //确认入库==已入库
                state = 4;
            }
            if (status == 3)
            {
                //确认应调拨==已调拨
                state = 3;
            }
            var updateSql = $@" UPDATE [rm_region_allocation] set Status={state},_updated = {DateTime.Now.Stamp()} where AllocationNo = '{EscapeSql(transferNo)}'; ";
            return Update(updateSql);
        }

        /// <summary>
        /// Uses the same code-to-Status mapping as ChangeTransferRecordStatus and also stores
        /// noticekey on the allocation row.
        /// </summary>
        public string ChangeTransferRecordStatus2(string transferNo, int status, string noticekey)
        {
            int state = 1;
            if (status == 1)
            {
                state = 2;
            }
            if (status == 2)
            {
                //确认入库==已入库
                state = 4;
            }
            if (status == 3)
            {
                //确认应调拨==已调拨
                state = 3;
            }
            var updateSql = $@" UPDATE [rm_region_allocation] set Status={state},_updated = {DateTime.Now.Stamp()},NoticeKey='{EscapeSql(noticekey)}' where AllocationNo = '{EscapeSql(transferNo)}'; ";
            return Update(updateSql);
        }

        /// <summary>
        /// Builds one rm_material_batch INSERT per active edit line of the allocation, with a fresh
        /// key from TextUtility.Key, ParentBatchNo as Number, Num as ReceiveNum and
        /// FormerReceiveNum 0; status is placed unquoted, so it must be numeric SQL text.
        /// </summary>
        public string InsertWarHouse(string transferNo, string status, string userId)
        {
            var sql = "select * from rm_region_allocation_edit where AllocationNo='" + EscapeSql(transferNo) + "' and _flag=1  ";

            var materialList = Query<RRegionAllocationEdit>(sql).ToList();

            StringBuilder stringBuilder = new StringBuilder();

            foreach (var material in materialList)
            {
                string addSql = "INSERT INTO [rm_material_batch]([_key], [_flag], [Number], [MaterialTypeId], [MaterialCode], [ReceiveNum], [FormerReceiveNum], [SupplierBatchNumber], [SupplierId], [AgentSupplierId], " +
                                " [Status], [ReceiveUserId], [ReceiveTime], [ProductionTime], [TimeType], [ValidTime], [CreateTime], [NeedCheck], [IsValid], " +
                                " [AllocationNo], [OriginalBatchNo],[_created]) VALUES (" +
                                $"N'{TextUtility.Key()}', 1, N'{material.ParentBatchNo}', N'{material.MaterialTypeId}', N'{material.MaterialNo}', {material.Num}, 0, N'{material.SupplierBatchNumber}', " +
                                $" N'{material.SupplierId}', N'{material.AgentSupplierId}',{status}, N'{userId}', N'{DateTime.Now}', N'{material.ProductionTime}', N'{material.TimeType}', N'{material.ValidTime}', N'{DateTime.Now.Lucid(true, true, true, true)}', 0, 0, " +
                                $" N'{material.AllocationNo}', N'{material.OriginalBatchNo}', {DateTime.Now.Stamp()});";

                stringBuilder.Append(addSql);
            }

            return null;
        }

        /// <summary>
        /// Selects active type-1 transfer records whose WarehousePeo equals userkey, sorted by
        /// status; total gets the full row count before paging.
        /// </summary>
        public List<MoveRrecordResponse> GetBatch(int page, int pageSize, string selectItem, string userkey, ref int total)
        {
            total = 0;

            string sql = $@"select record._key as Id,record.*,'默认厂区' Name from  rm_transfer_record record
                        where record.Type = '1' and record._flag = 1 and WarehousePeo = '{EscapeSql(userkey)}'";

            if (!string.IsNullOrEmpty(selectItem))
            {
                // Quotes are escaped, but % and _ in selectItem still act as LIKE wildcards.
                sql += $"  and record.TransferNo like '%{EscapeSql(selectItem)}%'";
            }

            sql += "  ORDER BY status";

            using (var query = Query(sql))
            {
                total = query.Rows;

                // Fixed pages of 20 rows: page 3 skips 40 rows and returns rows 41 to 60; page 0
                // or below gives a negative skip, which LINQ treats as zero, so the first 20 rows
                // come back.
                return query.Fill<MoveRrecordResponse>().Skip((page - 1) * 20).Take(20).ToList();
            }
        }

        /// <summary>
        /// Lookup joins keep their Status = 1 tests in the ON clause, so an inactive material,
        /// type, stock or location leaves null columns instead of dropping the transfer row; the
        /// record itself has no _flag filter.
        /// </summary>
        public List<RecordDetailResponse> GetBatchDetail(string transferNo)
        {
            string sql = $@"select record._key as Id,record.BatchNo,type.Name,record.ItemNo,rm.Description,record.num,batch.SupplierBatchNumber,batch.SupplierId supName,sto.Name stockName , location.LocationName,record.PlantArea
                                from rm_transfer_record  record
                                left join rm_material rm on record.ItemNo = rm.code and rm.Status = 1
                                left join rm_material_type type on type._key = rm.MaterialTypeId and type.Status = 1
                                left join rm_material_batch batch on batch.Number = record.BatchNo
                                left join rm_stock sto on sto._key = batch.StockId and sto.Status = 1
                                left join rm_stock_location location on Location._key = batch.LocationId and location.Status = 1
                                where TransferNo='{EscapeSql(transferNo)}'";

            return Query<RecordDetailResponse>(sql).ToList();
        }

        /// <summary>
        /// Undoes the receiving-side allocation only while its active headers are still at Status
        /// 1: edit lines are deleted first, then headers. Each Delete's result string is appended
        /// to a buffer, and any non-empty text counts as failure.
        /// </summary>
        public string HandleReceivingFactoryData(string transferNo)
        {
            var sql = "Select * from [rm_region_allocation] where AllocationNo='" + EscapeSql(transferNo) + "' and Status=1 and _flag = 1";

            var oldRRegionAllocationList = Query<RRegionAllocations>(sql).ToList();

            // No active header at Status 1, so nothing is deleted.
            if (oldRRegionAllocationList.Count() == 0)
            {
                return "未找到收货厂区调拨单信息或者收货厂区物料状态非待审核(1)";
            }

            var sql2 = "Select * from [rm_region_allocation_edit] where AllocationNo='" + EscapeSql(transferNo) + "' and _flag = 1";

            var RRegionAllocationEdits2 = Query<RRegionAllocationEdit>(sql2).ToList();

            // Because edit lines go first, a failure here returns before any header is touched.
            if (RRegionAllocationEdits2.Count() != 0)
            {
                var msg = string.Empty;

                RRegionAllocationEdits2.ForEach(a => msg += Delete<RRegionAllocationEdit>(a.Key));

                if (msg.NotEmpty())
                {
                    return "删除收货厂区子批次失败";
                }
            }

            string err = string.Empty;

            oldRRegionAllocationList.ForEach(a =>
            {
                err += Delete<RRegionAllocations>(a.Key);
            });

            if (err.NotEmpty())
            {
                return "删除收货厂区批次失败";
            }

            return null;
        }

        public List<RRegionAllocations> GetRegionAllocations(string allocationNo)
        {
            var sql = "Select * from [rm_region_allocation] where AllocationNo='" + EscapeSql(allocationNo) + "' and _flag = 1";

            return Query<RRegionAllocations>(sql).ToList();
        }

        /// <summary>
        /// Three steps in order: listed batches at Status 8 move to 5, the transfer record moves to
        /// 3, and cross-factory stock-out rows move to 0. Only the first two check their Update
        /// result.
        /// </summary>
        public string HandleCalloutFactoryData(List<string> batchList, string transferNo)
        {
            // Join plus the outer quotes turns ["B1","B2"] into ('B1','B2'); an empty list gives
            // (''), which matches only an empty Number.
            string handleUpdateSql = $@" update rm_material_batch set status = 5,_updated = {DateTime.Now.Stamp()} where Number in ('{string.Join("','", batchList.Select(b => EscapeSql(b)))}')" +
                                       $" and Status=8";
            if (Update(handleUpdateSql).NotEmpty())
            {
                return "修改调拨厂区物料状态失败";
            }

            string handleUpdateSql2 = $@" update rm_transfer_record set status = 3,_updated = {DateTime.Now.Stamp()} where TransferNo = '{EscapeSql(transferNo)}' ";
            if (Update(handleUpdateSql2).NotEmpty())
            {
                return "修改调拨单状态失败";
            }

            string handleUpdateSql3 = $@" update rm_stockOut_crossFactory set status = 0,_updated = {DateTime.Now.Stamp()} where TransferNo = '{EscapeSql(transferNo)}' ";
            // The Execute result is ignored, so this step never changes the return value.
            Execute(handleUpdateSql3, null);

            return null;
        }

        /// <summary>
        /// Deletes active edit lines of the allocation whose ParentBatchNo is in the list, and
        /// returns a message when the query yields null or no rows.
        /// </summary>
        public string DeleteRegionAllocationEditRecord(string allocationNo, List<string> parentBatchNo)
        {
            string sql = "select * from rm_region_allocation_edit where _flag = 1 and AllocationNo='" + EscapeSql(allocationNo) + "' and ParentBatchNo in ('" + string.Join("','", parentBatchNo.Select(p => EscapeSql(p))) + "')";
            var list = Query<RRegionAllocationEdit>(sql);
            if (list == null || list.Length == 0)
                return "查询调拨单信息失败";

            foreach (var item in list)
                Delete<RRegionAllocationEdit>(item.Key);
            return null;
        }
    }
}
