/*
 * Reads region allocation documents, their line items and stock locations, and writes receipt
 * results back as status updates on the document and as new material batch and sub-batch rows.
 * Each query is built as SQL text, and every string argument is passed through Escape before it is
 * placed inside single quotes. Every read, and the update in UpdateRegionAllocationStatus, filters
 * on _flag = 1; UpdateRegionAllocation does not. The methods share no state beyond the profile and
 * database client held by the base class. Values such as a material type id, today's highest
 * WaterCode or a batch key are read by one method and must be handed by the caller into
 * InsertReceiving or InsertMaterialSubBatch.
 */
using Apewer;
using Apewer.Source;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One.Wms.Rm
{
    public class RmRegionAllocationAccessor : RmAccessorBase
    {
        public RmRegionAllocationAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {
        }

        public RmRegionAllocationAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
        {
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, and concatenating null into the text yields an empty
        /// literal ''.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="no">订单号</param>
        /// <param name="status">状态：1为待入库，0为已入库</param>
        /// <param name="page"></param>
        /// <returns></returns>
        public List<RRegionAllocation> GetList(string no, int status, int page, ref int total)
        {
            // Builds one query, reads every matching row and pages in memory. total receives the
            // full row count before paging; page 3 then skips 40 rows and returns rows 41 to 60. A
            // page of 0 or less gives a negative skip, which LINQ treats as zero.
            var sql = new StringBuilder();
            sql.Append("select A._key as Id, A.AllocationNo, A.AllocationArea, A.AllocationPerson, ");
            sql.Append("A.ReceivingArea, A._created,A.ReceivingId, ");
            sql.Append("A.Status, A.ReceivingTime ");
            sql.Append("from rm_region_allocation A ");
            // A status of 1 shows documents with Status 1 or 0. Any other value shows all
            // documents whose Status is not 1, so Status 0 documents appear in both lists.
            if (status == 1)
            {
                sql.Append("where (A.Status = 1 or A.Status = 0) ");
            }
            else
            {
                // No trailing space is needed here because every later clause starts with a space.
                sql.Append("where A.Status <> 1");
            }
            if (!string.IsNullOrEmpty(no))
            {
                // The number filter is an exact match, unlike the LIKE filters used for material
                // codes and order numbers.
                sql.Append(" and A.AllocationNo = '" + Escape(no) + "' ");
            }
            // Ordered by creation time so the in-memory pages follow creation order.
            sql.Append(" and A._flag = 1 order by A._created");
            using (var q = Query(sql.ToString()))
            {
                total = q.Rows;
                return q.Fill<RRegionAllocation>().Skip((page - 1) * 20).Take(20).ToList();
            }
        }

        /// <summary>
        /// 获取单据的物料信息
        /// </summary>
        /// <param name="no">订单号</param>
        /// <returns></returns>
        public List<RRegionAllocation> GetBatchPage(string no)
        {
            // Returns one row per edit line of the document, with each line's _key as Id and
            // ParentBatchNo as BatchNo. Because of the left join, a document without edit lines
            // still yields one row whose line columns are null, while an unknown or deleted number
            // yields an empty list.
            var sql = new StringBuilder();
            sql.Append("select A.AllocationNo, D._key as Id, D.ParentBatchNo  BatchNo, D.MaterialName, D.MaterialNo, D.MaterialDescribe, ");
            sql.Append("D.Num, D.SupplierBatchNumber, D.SupplierName, D.FromStock, D.FromLocation ");
            sql.Append("from rm_region_allocation A ");
            sql.Append("left join rm_region_allocation_edit D on A.AllocationNo = D.AllocationNo ");
            sql.Append("where A.AllocationNo =  '" + Escape(no) + "' and A._flag = 1 ");
            return Query<RRegionAllocation>(sql.ToString()).ToList();
        }

        /// <summary>
        /// 获取库位
        /// </summary>
        /// <param name="typeId">仓库Id</param>
        /// <returns></returns>
        public List<RLocationPageModel> GetLocationList(string typeId)
        {
            // Only active locations (Status 1 and _flag 1) of the given stock id are returned.
            var sql = new StringBuilder();
            sql.Append("select _key as Id, StockId, LocationName ");
            sql.Append("from rm_stock_location ");
            sql.Append("where _flag = 1 and  Status = 1 and StockId = '" + Escape(typeId) + "'");
            return Query<RLocationPageModel>(sql.ToString()).ToList();
        }

        /// <summary>
        /// 获取批次信息
        /// </summary>
        /// <param name="no">订单号</param>
        /// <returns></returns>
        public List<RRegionAllocation> GetBatch(string no)
        {
            // Merges edit lines into one row per batch, material, supplier and source stock and
            // location, summing Num: two lines of the same batch from the same location with Num 5
            // and 3 become one row with Num 8. FromStock and FromLocation are grouped on but not
            // selected, so lines from different locations stay separate rows that look identical.
            var sql = new StringBuilder();
            sql.Append("select A.AllocationNo, D.ParentBatchNo, D.MaterialName, D.MaterialNo, D.MaterialDescribe, ");
            sql.Append("D.SupplierBatchNumber, D.SupplierName, sum(D.Num) Num ");
            sql.Append("from rm_region_allocation A ");
            sql.Append("left join rm_region_allocation_edit D on A.AllocationNo = D.AllocationNo ");
            sql.Append("where A.AllocationNo =  '" + Escape(no) + "' and A._flag = 1 ");
            sql.Append("group by D.ParentBatchNo,D.MaterialName, MaterialNo, D.MaterialDescribe, D.SupplierBatchNumber, ");
            sql.Append("D.SupplierName, D.FromStock, D.FromLocation, A.AllocationNo ");
            return Query<RRegionAllocation>(sql.ToString()).ToList();
        }

        /// <summary>
        /// 修改接收状态
        /// </summary>
        /// <param name="allocationNo">单据编号</param>
        /// <param name="type">状态</param>
        /// <returns></returns>
        public bool UpdateRegionAllocation(string allocationNo, string stockId,string locationId, string userid, int type)
        {
            // Sets status, destination stock and location, receiver and receiving time on every
            // row with this AllocationNo. ReceivingTime is written quoted and _updated unquoted,
            // each from its own DateTime.Now call, so the two can differ by a few milliseconds.
            // The result is true when the string returned by Update is empty.
            var sql = new StringBuilder();
            sql.Append("update rm_region_allocation ");
            // type is an int, so it is written unquoted and needs no escaping.
            sql.Append("set Status = " + type);
            sql.Append(", StockId = '" + Escape(stockId) + "'");
            sql.Append(", LocationId = '" + Escape(locationId) + "'");
            sql.Append(", ReceivingTime = '" + DateTime.Now.Stamp() + "' ");
            sql.Append(", ReceivingId = '" + Escape(userid) + "'");
            sql.Append(", _updated = " + DateTime.Now.Stamp());
            sql.Append(" where AllocationNo = '" + Escape(allocationNo) + "'");
            return Update(sql.ToString()).IsEmpty();
        }

        /// <summary>
        /// 获取物料种类Id
        /// </summary>
        /// <param name="name">种类名称</param>
        /// <returns></returns>
        public List<RMaterial> GetMaterialTypeId(string name)
        {
            // Returns Code and MaterialTypeId for each active material of the named type, matched
            // exactly. Because B.Name is tested in WHERE, materials without an active matching
            // type drop out even though the join is a left join.
            var sql = new StringBuilder();
            sql.Append("select  A.Code, A.MaterialTypeId ");
            sql.Append("from rm_material A ");
            sql.Append("left join rm_material_type B ");
            sql.Append("on A.MaterialTypeId = B._key and B.Status = 1 ");
            sql.Append("where A._flag = 1 and  A.Status = 1 and B.Name =  '" + Escape(name) + "' ");
            using (var q = Query(sql.ToString()))
            {
                return q.Table.DataTableToModels<RMaterial>();
            }
        }

        /// <summary>
        /// 获取在物料种类获取最大批次号
        /// </summary>
        /// <param name="id">物料种类ID</param>
        /// <returns></returns>
        public List<RMaterialBatch> GetBatchNo(string id)
        {
            // Finds the highest WaterCode among batches of this material type created on the
            // current server day, where the day difference is 0. As an aggregate without GROUP BY
            // it returns one row even when no batch exists today, with WaterCode null.
            var sql = new StringBuilder();
            sql.Append("select max(WaterCode) WaterCode ");
            sql.Append("from rm_material_batch ");
            sql.Append("where MaterialTypeId = '" + Escape(id) + "' and _flag = 1 ");
            sql.Append("and DateDiff(dd, CreateTime, getdate()) = 0");
            using (var q = Query(sql.ToString()))
            {
                return q.Table.DataTableToModels<RMaterialBatch>();
            }
        }

        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="userid">用户Id</param>
        /// <param name="po">下订单Id</param>
        /// <param name="materialTypeId">物料种类Id</param>
        /// <returns></returns>
        public bool InsertReceiving(RRegionAllocation mode, string stockId, string locationId, string userid, string po, string materialTypeId, string id, int all, string time, int type)
        {
            // A single timestamp t feeds both ReceiveTime and CreateTime, so the two are equal.
            var t = DateTime.Now;
            // mode.Num is parsed with the current culture, and a null or non-numeric Num throws
            // before anything is inserted. Status is stored as type minus one, e.g. type 2 gives
            // 1. DateStr and WaterCode are taken as passed in time and all; nothing here checks
            // them against GetBatchNo.
            var model = new RMaterialBatch()
            {
                Profile = this.RmProfile,
                Number = po,                               //订单Id
                MaterialTypeId = materialTypeId,           //物料类型
                MaterialCode = mode.MaterialNo,               //物料编号
                ReceiveNum = double.Parse(mode.Num),       //批次数量
                FormerReceiveNum = double.Parse(mode.Num), //期初数量
                SupplierBatchNumber = mode.SupplierBatchNumber, //供应商批次
                SupplierId = id,
                StockId = stockId,       //仓库
                LocationId = locationId ,   //库位
                Status = type - 1,                             //状态
                ReceiveUserId = userid,                        //接收人
                ReceiveTime = t.Lucid(),                       //接收时间
                CreateTime = t.Lucid(),                   //创建时间
                NeedCheck = 1,                 //是否质检
                DateStr = time,       //带日期批次号
                WaterCode = Convert.ToInt32(all),    //水流号
                StockNum = double.Parse(mode.Num),    //成品库存
                OriginalBatchNo = mode.ParentBatchNo,      //原始批次号
                AllocationNo = mode.AllocationNo,          //单据编号
            };
            // The result is true when the string returned by Insert is empty.
            return Insert(model, false).IsEmpty();
        }

        public List<RRegionAllocation> GetBatch1(string no)
        {
            // Reads the document's edit lines directly, without joining the header, so the
            // header's _flag is not checked. _key is aliased as [Key] in brackets because KEY is a
            // reserved word in SQL Server.
            var sql = new StringBuilder();
            sql.Append("select _key as [Key],BatchNo, MaterialNo, Num, ParentBatchNo ");
            sql.Append("from rm_region_allocation_edit ");
            sql.Append("where AllocationNo =  '" + Escape(no) + "' and _flag = 1");
            using (var q = Query(sql.ToString()))
            {
                return q.Table.DataTableToModels<RRegionAllocation>();
            }
        }

        /// <summary>
        /// Lists material batches already created from this document, giving each batch key with
        /// its material code and original batch number.
        /// </summary>
        public List<RMaterialBatch> GetAllocation(string no)
        {
            var sql = new StringBuilder();
            sql.Append("select _key as [Key],MaterialCode, OriginalBatchNo ");
            sql.Append("from rm_material_batch ");
            sql.Append("where AllocationNo =  '" + Escape(no) + "' and _flag = 1");
            using (var q = Query(sql.ToString()))
            {
                return q.Table.DataTableToModels<RMaterialBatch>();
            }
        }

        public bool InsertMaterialSubBatch(string id, string batchNo, double num, DateTime dt)
        {
            // Records one sub-batch under the batch whose key is id, stamped with the caller's dt
            // rather than the current time.
            var model = new RMaterialSubBatch()
            {
                Profile = this.RmProfile,
                BatchId = id,
                SubNumber = batchNo,
                Num = num,
                CreateTime = dt.Lucid(),
            };
            return Insert(model, false).IsEmpty();
        }

        /// <summary>
        /// 修改接收状态
        /// </summary>
        /// <param name="allocationNo">单据编号</param>
        /// <param name="type">状态</param>
        /// <returns></returns>
        public string UpdateRegionAllocationStatus(string allocationNo, int type)
        {
            // Changes only the status and _updated of active rows with this number. It returns
            // Update's string as is, instead of converting it to a bool as UpdateRegionAllocation
            // does.
            var sql = new StringBuilder();
            sql.Append("update rm_region_allocation ");
            sql.Append("set Status = " + type + " , _updated = " + DateTime.Now.Stamp());
            sql.Append(" where AllocationNo = '" + Escape(allocationNo) + "' and _flag = 1");
            return Update(sql.ToString());
        }
    }
}
