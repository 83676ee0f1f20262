/*
 * Reads and writes raw-material sub-batch rows in rm_material_sub_batch, and also reads their
 * parent rows in rm_material_batch, stock-in logs, arrival notices and sub-batch check records.
 * Most reads bind their arguments as named parameters and turn a null argument into an empty
 * string, so a null never reaches the query. UpdateSubBatch and InBatch instead build SQL text and
 * pass every string value through SqlText to double its single quotes. Inserts stamp RmProfile
 * onto each entity before handing the list to the base Insert and return its Message.
 */
using Apewer;
using Apewer.Source;
using Newtonsoft.Json;
using One;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One.Wms.Rm
{
    /// <summary>
    /// Every method here goes through the Query, Insert, Update and Delete helpers of
    /// RmAccessorBase.
    /// </summary>
    public class RmMaterialSubBatchAccessor : RmAccessorBase
    {

        /// <summary>
        /// Uses the profile and language only and takes the data source from the base class; the
        /// other overload takes an explicit IDbClient.
        /// </summary>
        public RmMaterialSubBatchAccessor(string profile, OneLanguage lang)
            : base(profile, lang)
        {

        }

        /// <summary>
        /// Wms数据库访问对象。
        /// </summary>
        public RmMaterialSubBatchAccessor(string profile, IDbClient source, OneLanguage lang)
            : base(profile, source, lang)
        {

        }

        /// <summary>
        /// 新增日志
        /// </summary>
        /// <param name="addLog"></param>
        /// <returns></returns>
        public string AddSubBatchLog(List<RReceivingLog> addLog)
        {
            // Sets Profile on the caller's own log objects before the insert, so the caller sees
            // the change too.
            addLog.ForEach(i =>
            {
                i.Profile = RmProfile;
            });
            return Insert(addLog).Message;
        }



        /// <summary>
        /// 根据批次号查到子批信息
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public List<RMaterialSubBatchInfo> GetSubBatchByBatchId(string batchId)
        {
            // Keeps only active rows (_flag = 1) and orders them oldest first by _created, so
            // callers get the sub-batches in the order they were created.
            string sql = @"select _key as Id , SubNumber, Num from rm_material_sub_batch where BatchId = @batchId   and _flag = 1 order by _created asc";
            var parameters = new Dictionary<string, object> { { "@batchId", batchId ?? "" } };

            using (var q = Query(sql, parameters))
            {
                // Fill may return null, and the null-conditional then makes the whole method
                // return null instead of an empty list.
                return q.Fill<RMaterialSubBatchInfo>()?.ToList();
            }
        }

        /// <summary>
        /// 根据批次号查到子批信息
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public List<RMaterialSubBatch> GetByBatchId(string batchId)
        {
            // Has no ORDER BY, unlike GetSubBatchByBatchId, so row order is up to the database.
            string sql = @"select * from rm_material_sub_batch where BatchId = @batchId   and _flag = 1";
            var parameters = new Dictionary<string, object> { { "@batchId", batchId ?? "" } };
            return Query<RMaterialSubBatch>(sql, parameters).ToList();
        }

        /// <summary>
        /// 查询子批次是否存在
        /// </summary>
        /// <returns></returns>
        public bool CheckSubbatchrepeat(string subbatchno)
        {
            // Matches on SubNumber across all batches, so a sub-batch number counts as taken if
            // any active row anywhere uses it.
            var sql = @"select * from rm_material_sub_batch where SubNumber = @subbatchno   and _flag = 1";
            var parameters = new Dictionary<string, object> { { "@subbatchno", subbatchno ?? "" } };
            var t = Query<RMaterialSubBatch>(sql, parameters).ToList();
            if (t.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public bool CheckSubBatchStatus(string subBatchNo, int batchStatus)
        {
            // Returns true only when an active sub-batch with this number belongs to an active
            // parent batch whose Status equals batchStatus. The int status is written into the
            // text with string.Format, while the sub-batch number is bound as a parameter.
            var sql = string.Format(@"select sub.*
                from rm_material_sub_batch sub
                where sub.SubNumber = @subBatchNo and sub._flag = 1 
                and EXISTS(SELECT * from rm_material_batch p where p._key = sub.batchId and p._flag = 1 and p.Status = {0} )", batchStatus);
            var parameters = new Dictionary<string, object> { { "@subBatchNo", subBatchNo ?? "" } };
            var list = Query<RMaterialSubBatch>(sql, parameters);
            return list.Length > 0 ? true : false;
        }

        /// <summary>
        /// 添加子批次
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public string AddSubBatch(List<RMaterialSubBatchInfo> list, string batchId, DateTime dt)
        {
            List<RMaterialSubBatch> subBatches = new List<RMaterialSubBatch>();
            list.ForEach(a =>
            {
                // Each new row starts with StockNum equal to Num, IsValid 1 and StockOutStatus 0,
                // and all rows share the same batchId and the CreateTime taken from dt. For
                // example, an item with Num 20 is stored with StockNum 20.
                subBatches.Add(new RMaterialSubBatch() { BatchId = batchId, SubNumber = a.SubNumber, Num = a.Num, CreateTime = dt.Lucid(), IsValid = 1, StockNum = a.Num, StockOutStatus = 0, Profile = this.RmProfile});
            });
            return Insert(subBatches).Message;
        }

        /// <summary>
        /// 修改子批次
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public string UpdateSubBatch(List<RMaterialSubBatchInfo> list)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            list.ForEach(x =>
            {
                // Appends one UPDATE statement per item, ended by a semicolon, so the whole list
                // goes to Update as a single batch. StockNum is reset to the new Num, which means
                // any earlier difference between the two is lost. The WHERE clause matches on _key
                // alone and does not check _flag.
                sqlBuilder.Append(string.Format(@"
                update rm_material_sub_batch
                set SubNumber='{0}', Num={1}, StockNum={2}, _updated='{3}' 
                where _key = '{4}';", SqlText(x.SubNumber), x.Num, x.Num, DateTime.Now.Stamp(), SqlText(x.Id)));
            });

            return Update(sqlBuilder.ToString());
        }



        /// <summary>
        /// 根据id获取子批次数据
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public RMaterialSubBatch GetSubBatch(string Id)
        {
            // Looks up the row by _key without the _flag = 1 filter, so inactive rows can be
            // returned too. FirstOrDefault yields null when nothing matches.
            string sql = @"select top 1 *  from  rm_material_sub_batch where _key = @id";
            var parameters = new Dictionary<string, object> { { "@id", Id ?? "" } };
            var data = Query<RMaterialSubBatch>(sql, parameters).ToList();
            if (data == null)
            {
                return null;
            }
            return data.FirstOrDefault();
        }

        /// <summary>
        /// 删除子批次
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public string DelSubBatch(string batchId)
        {
            // Passes the argument straight to the base Delete for the sub-batch entity and returns
            // its result string.
            return Delete<RMaterialSubBatch>(batchId);
        }

        /// <summary>
        /// 批次入库
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public string InBatch(string batchId, string ReceiptDocNo)
        {

            // Accepts several batch keys separated by commas and turns them into an OR chain.
            // Quotes are doubled first, then the commas are replaced. For example, "A,B" becomes
            // A' OR _key = 'B, and the WHERE clause below then reads _key = 'A' OR _key = 'B'.
            string batchs = SqlText(batchId).Replace(",", "' OR _key = '");

            // Every matched batch gets Status 5, the same receipt number and the same times.
            // StockNum is recomputed per row as FormerReceiveNum minus ReceiveNum, so 100 and 30
            // give 70. _updated is written as an unquoted Stamp value, while WarehousingTime is a
            // quoted Lucid string.
            var sql = $@"update rm_material_batch set Status=5,StockNum=(FormerReceiveNum-ReceiveNum) ,_updated={DateTime.Now.Stamp()} ,WarehousingTime='{DateTime.Now.Lucid()}', ReceiptDocNo='{SqlText(ReceiptDocNo)}' where _key = '{batchs}'";

            return Update(sql);
        }

        /// <summary>
        /// Turns any value into text and doubles each single quote, so O'Neil becomes O''Neil
        /// inside a quoted SQL literal. A null value gives null.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        /// <summary>
        /// 根据ID获取批次信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public RMaterialBatch GetById(string id)
        {
            // Returns the active parent batch with this key, or null when none exists.
            string sql = "select * from rm_material_batch where _key = @id   and _flag = 1";
            var parameters = new Dictionary<string, object> { { "@id", id ?? "" } };
            return Query<RMaterialBatch>(sql, parameters).FirstOrDefault();
        }


        public List<RStockInLog> GetStockInLog(string batchnumber)
        {
            // Filters on BatchNumber with no _flag condition, so every stock-in log row for that
            // batch number is returned.
            string sqlMaterialBatch = @"select * from [rm_stock_in_log] 
                        where BatchNumber = @batchnumber";
            var parameters = new Dictionary<string, object> { { "@batchnumber", batchnumber ?? "" } };
            return Query<RStockInLog>(sqlMaterialBatch, parameters).ToList();
        }

        public List<RMNoticeOfArrival> GetNoticeMessage(string document_no)
        {
            // Returns all arrival-notice rows with this document number as a list, which can be
            // empty.
            string sqlMaterialBatch = @"select * from [rm_notice_of_arrival] 
                        where document_no = @document_no";
            var parameters = new Dictionary<string, object> { { "@document_no", document_no ?? "" } };
            return Query<RMNoticeOfArrival>(sqlMaterialBatch, parameters).ToList();
        }

        public List<RmNoticeOfArrivalDetail> GetNoticeDetailMessage(string key)
        {
            // Matches the detail table on _key, so the list holds at most the rows that share that
            // key.
            string sqlMaterialBatch = @"select * from [rm_notice_of_arrival_detail] 
                        where _key = @key";
            var parameters = new Dictionary<string, object> { { "@key", key ?? "" } };
            return Query<RmNoticeOfArrivalDetail>(sqlMaterialBatch, parameters).ToList();
        }

        /// <summary>
        /// 获取子批次数量
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PageItem<ReturnHouse> GetSubBatchNum(string id)
        {
            // Fills a PageItem without paging: Total is simply the number of rows returned.
            PageItem<ReturnHouse> data = new PageItem<ReturnHouse>();
            // Has no _flag filter, so inactive sub-batches are counted and listed too.
            var sql = @"select _key Id, BatchId, SubNumber, Num, IsValid  from rm_material_sub_batch where BatchId = @id";
            var parameters = new Dictionary<string, object> { { "@id", id ?? "" } };

            using (var q = Query(sql, parameters))
            {
                var s = q.Fill<ReturnHouse>();
                data.Total = s.Length;
                data.DataList = s.ToList();
                return data;
            }
        }




        /// <summary>
        /// 获取子批次
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<RMaterialSubBatchList> GetMaterialSubBatch(string number)
        {
            // The inner join drops any sub-batch that has no row in rm_material_sub_batch_check,
            // and DISTINCT collapses the several check rows a sub-batch may have into one result.
            var sql = @"select distinct BatchId, ba.SubNumber, IsValid from rm_material_sub_batch ba
                            INNER JOIN rm_material_sub_batch_check ch on ba.SubNumber = ch.SubNumber
                            where BatchId = @number ";
            var parameters = new Dictionary<string, object> { { "@number", number ?? "" } };
            using (var q = Query(sql, parameters))
            {
                return q.Fill<RMaterialSubBatchList>()?.ToList();
            }
        }

        /// <summary>
        /// 获取子批次记录选项
        /// </summary>
        /// <param name="materialTypeId"></param>
        /// <returns></returns>
        public List<SubBatchCheckList> GetMaterialSubBatchCheck(string materialTypeId)
        {
            StringBuilder builder = new StringBuilder();
            // Compares SubBatchId with the argument named materialTypeId. Because _key is one of
            // the grouped columns, rows with different _key values are never merged; the grouping
            // mainly fixes the column set and the sort order.
            builder.Append(@"select SubBatchId, SubNumber, RuleName, RuleValue,_key Id ");
            builder.Append(@"from rm_material_sub_batch_check ");
            builder.Append("where SubBatchId = @materialTypeId ");
            builder.Append("group by SubBatchId, SubNumber, _key, RuleValue, RuleName ");
            builder.Append("order by SubBatchId, SubNumber, _key, RuleValue, RuleName");
            var parameters = new Dictionary<string, object> { { "@materialTypeId", materialTypeId ?? "" } };
            using (var q = Query(builder.ToString(), parameters))
            {
                return q.Fill<SubBatchCheckList>()?.ToList();
            }
        }

        /// <summary>
        /// 通过子批次号获取批次信息status:5,7
        /// </summary>
        /// <param name="subbatchNo"></param>
        /// <returns></returns>
        public List<PDAReturnStockModel> GetMaterialSubBatchInfoByNumber(string subbatchNo, string status)
        {
            // The inner join needs the parent batch to exist and to have the given status. The
            // left joins keep a sub-batch even when its material, stock, location, type or unit is
            // missing or has Status other than 1, and those columns are then null. The unit is
            // reached through the material row, so with no material row Unit is null as well.
            var sql = @"select DISTINCT a._key as SubId,
                                a.BatchId,
                                a.SubNumber,
                                a.Num as Qty,
                                a.IsValid,
                                b.Number as BatchNo,
                                c.Code as MaterialCode,
                                c.Description AS MaterialDesc,
                                g.Name AS MaterialTypeName,
                                g.Code as MaterialTypeCode,
                                g._key as MaterialTypeId,
                                b.SupplierId,
                                h.Code as Unit,
                                e.Name AS StockName,
                                f.LocationName AS StockLocName,
                                e._key AS StockId
                            from rm_material_sub_batch a
                            inner join rm_material_batch b on b._key=a.BatchId
                            left join rm_material c on c.Code= b.MaterialCode and c.Status = 1
                            left join rm_stock e on e._key =b.StockId and e.Status = 1
                            left join rm_stock_location f on f._key = b.LocationId and f.Status = 1
                            left join rm_material_type g on g._key = b.MaterialTypeId and g.Status = 1
                            left join rm_options h on h._key = c.Unit and h.Status = 1
	                        where b.Status= @status and  a.SubNumber = @subbatchNo";
            // The status is bound as a string parameter, and a null status becomes "" instead of a
            // number.
            var parameters = new Dictionary<string, object>
            {
                { "@status", status ?? "" },
                { "@subbatchNo", subbatchNo ?? "" }
            };

            using (var q = Query(sql, parameters))
            {
                // As in the other Fill calls, a null Fill result makes the method return null.
                return q.Fill<PDAReturnStockModel>()?.ToList();
            }
        }


    }
}
