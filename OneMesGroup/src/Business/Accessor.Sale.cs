/*
 * Reads sales, delivery, arrival-notice, inspection and warehouse records from the database
 * through the Accessor's Source. Each method works the same way. It escapes its string input with
 * SourceUtility.Escape and builds a select against the table that Table<T>() gives for the record
 * type. It runs the select and fills typed objects from the rows. Most methods check query.Success
 * and throw SqlException on failure. Single-record lookups return the first row or null, and some
 * of them throw when more than one row matches. List lookups return every match. The paged readers
 * take a branch or key, a long time value and a row count, and return rows updated after that time
 * in _updated order, so a caller can resume from the last row it saw. EscapeInList is shared by
 * the two queries that build in lists, and nothing but Source is shared between calls.
 */
using Apewer.Source;
using One.MesGroup.Account;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Business
{
    using Wms = One.Wms;
    public partial class Accessor : AccessorBase
    {

        /// <summary>
        /// 根据订单编号获取订单数据
        /// </summary>
        /// <param name="saleorder"></param>
        /// <returns></returns>
        public SaleOrder GetSaleOrderByOrder(string saleorder)
        {
            // An empty order number returns null before any query runs, so callers get the same
            // null for no input and for no matching order.
            if (saleorder.IsEmpty())
            {
                return null;
            }
            // The escaped value replaces saleorder and is placed inside the quoted literal; only
            // rows with _flag = 1 are selected.
            saleorder = SourceUtility.Escape(saleorder);
            var sql = $"select * from {Table<SaleOrder>()} where _flag = 1 and sale_nbr = '{saleorder}'";
            // The using block disposes the query result, so Fill must run inside it; the rows are
            // materialized before disposal.
            using (var query = Source.Query(sql))
            {
                // A failed query raises SqlException built from the query result instead of
                // returning null, so null from this method means only empty input or no matching
                // row.
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                // Fill yields an array of SaleOrder objects; for an empty array FirstOrDefault
                // gives null.
                var contracts = query.Fill<SaleOrder>();

                // No duplicate check here; with several matching orders the first row the database
                // returns wins.
                return contracts.FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据Id获取用户数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public User GetUserById(string id)
        {
            // Same empty-input rule as the other lookups: null without touching the database.
            if (id.IsEmpty())
            {
                return null;
            }
            id = SourceUtility.Escape(id);
            // Matches on the _id column, not _key, and only among _flag = 1 rows.
            var sql = $"select * from {Table<User>()} where _flag = 1 and _id = '{id}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<User>();
                // More than one match is treated as bad data: two live users with the same _id
                // throw instead of returning either one. The message shows the escaped id.
                if (contracts.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 id =【{id}】，请检查。");
                }

                // Only reached with zero or one row, so this is that user or null.
                return contracts.FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据company名称获取对应的工厂
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Poly.Factory GetFactory(string name)
        {
            // Empty names return null without a query.
            if (name.IsEmpty())
            {
                return null;
            }
            name = SourceUtility.Escape(name);
            // The factory name is matched against the _profile column.
            var sql = $"select * from {Table<Poly.Factory>()} where _flag = 1 and _profile = '{name}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Poly.Factory>();
                // Two factories sharing one _profile value throw, so the caller never gets an
                // arbitrary pick; one match is returned and none gives null.
                if (contracts.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 name =【{name}】，请检查。");
                }

                return contracts.FirstOrDefault();
            }
        }
        /// <summary>
        /// 根据合同号获取合同数据
        /// </summary>
        /// <param name="contractNo"></param>
        /// <returns></returns>
        public Contract GetContractByContractNo(string contractNo)
        {
            // An empty contract number returns null without a query.
            if (contractNo.IsEmpty())
            {
                return null;
            }
            contractNo = SourceUtility.Escape(contractNo);
            var sql = $"select * from {Table<Contract>()} where _flag = 1 and contract_no = '{contractNo}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Contract>();

                // No duplicate check: several rows with one contract_no yield whichever comes
                // first, and the select has no order by to fix which one that is.
                return contracts.FirstOrDefault();
            }
        }
        /// <summary>
        /// 根据NCCPK获取数据
        /// </summary>
        /// <returns>对应记录</returns>
        public T GetDataByNccPk<T>(string nccPk) where T : class, INccRecord, new()
        {
            // The class constraint lets this generic method return null, and Table<T>() picks the
            // table, so one method serves every INccRecord type whose table has an nccpk column.
            if (nccPk.IsEmpty())
            {
                return null;
            }
            nccPk = SourceUtility.Escape(nccPk);
            var sql = $"select * from {Table<T>()} where _flag = 1 and nccpk = '{nccPk}'";
            using(var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<T>();
                // Duplicate nccpk values throw, as in the user and factory lookups; the message
                // names the escaped value.
                if (contracts.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 NccPk =【{nccPk}】，请检查。");
                }

                return contracts.FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据发货通知单号获取数据
        /// </summary>
        /// <param name="ordNo"></param>
        /// <returns></returns>
        public OADeliveryOrd GetDeliveryOrdByOrdNo(string ordNo)
        {
            // An empty order number returns null without a query.
            if (ordNo.IsEmpty())
            {
                return null;
            }
            ordNo = SourceUtility.Escape(ordNo);
            // Looks up the delivery notice header by ord_no; GetDeliveryOrdByKey reads the same
            // table by _key.
            var sql = $"select * from {Table<OADeliveryOrd>()} where _flag = 1 and ord_no = '{ordNo}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<OADeliveryOrd>();
                // Duplicate order numbers throw here, whereas the _key lookup below returns the
                // first match.
                if (contracts.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 发货通知单号 =【{ordNo}】，请检查。");
                }

                return contracts.FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据Key获取数据
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public OADeliveryOrd GetDeliveryOrdByKey(string Key)
        {
            if (Key.IsEmpty())
            {
                return null;
            }
            Key = SourceUtility.Escape(Key);
            // Same table and _flag filter as GetDeliveryOrdByOrdNo, keyed on _key instead.
            var sql = $"select * from {Table<OADeliveryOrd>()} where _flag = 1 and _key = '{Key}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                // No duplicate check: the first filled row is returned, or null when nothing
                // matches.
                return query.Fill<OADeliveryOrd>().FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据Key获取数据
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public OAMaterialSale GetMaterialSaleByKey(string Key)
        {
            if (Key.IsEmpty())
            {
                return null;
            }
            Key = SourceUtility.Escape(Key);
            // Reads material sales by _key; GetMaterialSaleBySale reads the same table by sale_no
            // and adds a duplicate check.
            var sql = $"select * from {Table<OAMaterialSale>()} where _flag = 1 and _key = '{Key}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                // The first filled row is returned, or null when nothing matches.
                return query.Fill<OAMaterialSale>().FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据发货通知单号获取数据
        /// </summary>
        /// <param name="ordNo"></param>
        /// <returns></returns>
        public List<OADeliveryOrdDetail> GetDeliveryOrdDetailByOrdNo(string ordNo)
        {
            // Empty input returns null, not an empty list, so callers must handle both null and an
            // empty list.
            if (ordNo.IsEmpty())
            {
                return null;
            }
            ordNo = SourceUtility.Escape(ordNo);
            // Detail rows are found by comparing ord_no_key with the order number given; every
            // matching _flag = 1 row is returned in database order.
            var sql = $"select * from {Table<OADeliveryOrdDetail>()} where _flag = 1 and ord_no_key = '{ordNo}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<OADeliveryOrdDetail>();

                // ToList copies the filled array into a new list before the query is disposed.
                return contracts.ToList();
            }
        }

        /// <summary>
        /// 获取OA发货单号 
        /// </summary>
        /// <param name="contract_party_branch"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<OADeliveryOrdDetail> GetDeliveryOrdDetailByAddress(string contract_party_branch, long temp, int number)
        {
            // temp is converted to a timestamp string used as an exclusive lower bound on
            // _updated. Callers page by passing the last _updated they saw, up to number rows at a
            // time in ascending order.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            // The branch is escaped but not checked for empty, so the query always runs.
            contract_party_branch = SourceUtility.Escape(contract_party_branch);
            // number is inlined as an int; zero yields an empty page. A page also takes the rows
            // that share its last _updated (WITH TIES), so the strict '>' skips none of them.
            string sql = $"select top {number} with ties * from {Table<OADeliveryOrdDetail>()} where _flag = 1 and contract_party_branch = '{contract_party_branch}' and _updated > '{time}' order by _updated";
            // Worked example: with number = 2 and rows after the bound updated at t1 < t2 = t2 <
            // t3, the page holds t1, t2 and t2. The next call with temp set to t2 starts at t3.
            using (var query = Source.Query(sql))
            {
                // A negative number makes the database reject the TOP clause, which surfaces here
                // as SqlException.
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                // Each page comes back as a list in ascending _updated order, empty when nothing
                // is newer than the bound.
                return query.Fill<OADeliveryOrdDetail>().ToList();
            }
        }
        /// <summary>
        /// 获取OA材料发货物料明细
        /// </summary>
        /// <param name="contract_party_branch"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<OAMaterialSaleDetail> GetMaterialSaleDetailByAddress(string contract_party_branch, long temp, int number)
        {
            // Uses the same paging scheme as GetDeliveryOrdDetailByAddress, over material sale
            // details, and keeps the _flag = 1 filter.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            contract_party_branch = SourceUtility.Escape(contract_party_branch);
            // The _updated comparison is strict, so passing the _updated of the last row already
            // seen resumes just after it.
            string sql = $"select top {number} with ties * from {Table<OAMaterialSaleDetail>()} where _flag = 1 and contract_party_branch = '{contract_party_branch}' and _updated > '{time}' order by _updated";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<OAMaterialSaleDetail>().ToList();
            }
        }

        /// <summary>
        /// 获取OADeliveryOrd发货单号 
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<OADeliveryOrd> GetDeliveryOrdByAddress(string profile, long temp, int number)
        {
            // Pages delivery notice headers, comparing branch_id with profile instead of
            // contract_party_branch.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            profile = SourceUtility.Escape(profile);
            // No _flag filter, so soft-deleted orders are also returned and can reach sync
            // consumers.
            string sql = $"select top {number} with ties * from {Table<OADeliveryOrd>()} where branch_id = '{profile}' and _updated > '{time}' order by _updated";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                // Returns the page as a list in _updated order.
                return query.Fill<OADeliveryOrd>().ToList();
            }
        }
        /// <summary>
        /// 获取OA到货通知单号 
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<NoticeOfArrival> GetNoticeOfArrival(string profile, long temp, int number)
        {
            // Arrival notices page the same way, by branch_id and _updated, and like the order
            // headers carry no _flag filter.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            profile = SourceUtility.Escape(profile);
            // Rows tied with the last returned _updated are all included, so resuming from that
            // value does not lose them.
            string sql = $"select top {number} with ties * from {Table<NoticeOfArrival>()} where branch_id = '{profile}' and _updated > '{time}' order by _updated";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<NoticeOfArrival>().ToList();
            }
        }
        /// <summary>
        /// 获取IQC单据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="documentNo"></param>
        /// <returns></returns>
        public List<NoticeOfArrival> GetNoticeOfArrival2(string key, string documentNo)
        {
            // Both values are escaped separately before being placed in their own quoted literals.
            key = SourceUtility.Escape(key);
            documentNo = SourceUtility.Escape(documentNo);
            // Both key and document number must match; neither is checked for empty.
            string sql = $"select * from {Table<NoticeOfArrival>()} where _key = '{key}' and document_no = '{documentNo}'";
            // Returns every row matching both values, of any _flag, possibly an empty list but not
            // null when the query succeeds.
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<NoticeOfArrival>().ToList();
            }
        }

        /// <summary>
        /// 获取OA到货通知单明细
        /// </summary>
        /// <param name="contract_party_branch"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<NoticeOfArrivalDetail> GetNoticeOfArrivalDetail2(string contract_party_branch, long temp, int number)
        {
            // Pages arrival notice details by contract_party_branch, with the same strict _updated
            // bound.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            contract_party_branch = SourceUtility.Escape(contract_party_branch);
            // Unlike the delivery detail variant, soft-deleted rows are included here.
            string sql = $"select top {number} with ties * from {Table<NoticeOfArrivalDetail>()} where contract_party_branch = '{contract_party_branch}' and _updated > '{time}' order by _updated";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<NoticeOfArrivalDetail>().ToList();
            }
        }


        /// <summary>
        /// 获取OA到货通知单明细
        /// </summary>
        /// <param name="key"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<NoticeOfArrivalDetail> GetNoticeOfArrivalDetail(string key, long temp, int number)
        {
            // Pages the details of one arrival notice, selected by document_key instead of by
            // branch; there is no _flag filter here either.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            key = SourceUtility.Escape(key);
            // Rows are ordered by _updated with ties kept, so a caller can pass the last _updated
            // it saw as the next temp.
            string sql = $"select top {number} with ties * from {Table<NoticeOfArrivalDetail>()} where document_key = '{key}' and _updated > '{time}' order by _updated";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<NoticeOfArrivalDetail>().ToList();
            }
        }

        /// <summary>
        /// OA材料发货单号 
        /// </summary>
        /// <param name="contract_party_branch"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<OAMaterialSaleDetail> GetOaMaterialSaleDetail(string contract_party_branch, long temp, int number)
        {
            // Same query shape as GetMaterialSaleDetailByAddress minus the _flag filter, so rows
            // of any _flag come back.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            contract_party_branch = SourceUtility.Escape(contract_party_branch);
            string sql = $"select top {number} with ties * from {Table<OAMaterialSaleDetail>()} where contract_party_branch = '{contract_party_branch}' and  _updated > '{time}' order by _updated";
            // Uses the generic Query<T> overload and turns its result straight into a list; this
            // method has no Success check or SqlException of its own.
            return Source.Query<OAMaterialSaleDetail>(sql).ToList();
        }
        /// <summary>
        /// OA材料发货单号 
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public List<OAMaterialSale> GetOaMaterialSale(string keys)
        {
            // keys is expected as values already joined by "','" without the outer quotes, for
            // example a','b, which becomes in ('a','b').
            string sql = $"select  * from {Table<OAMaterialSale>()} where  _key in ('{EscapeInList(keys)}')";
            // Also uses the generic Query<T> overload; rows of any _flag are returned in no
            // specified order.
            return Source.Query<OAMaterialSale>(sql).ToList();
        }

        /// <summary>
        /// 转义以 ',' 分隔的多个值，用于 in 子句
        /// </summary>
        private static string EscapeInList(string values)
        {
            // Null yields in (''), which matches no ordinary key rather than failing.
            if (values == null) return "";
            // Each piece is escaped separately so that the separators themselves survive escaping.
            var parts = values.Split(new string[] { "','" }, StringSplitOptions.None);
            // Example: a','b splits into a and b, each piece is escaped, and the pieces are joined
            // back with the same separator; a string without the separator is a single piece.
            return string.Join("','", parts.Select(x => SourceUtility.Escape(x)));
        }
        /// <summary>
        /// Pages IQC rows whose contract_party_branch equals profile and whose _updated is later
        /// than temp, in _updated order with ties kept and with no _flag filter.
        /// </summary>
        public List<One.MesGroup.IQC> GetIQC(string profile, long temp, int number)
        {
            // temp goes through the same Lucid conversion as in the other paged readers, so all of
            // them compare _updated against the same timestamp format.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            profile = SourceUtility.Escape(profile);
            string sql = $"select top {number} with ties * from {Table<One.MesGroup.IQC>()} where contract_party_branch = '{profile}' and _updated > '{time}' order by _updated";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<One.MesGroup.IQC>().ToList();
            }
        }
        /// <summary>
        /// 根据容器代码获取容器数据
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public List<Wms.WhContainer> GetContainerByCode(string code)
        {
            // An empty code returns null rather than an empty list.
            if (code.IsEmpty())
            {
                return null;
            }
            code = SourceUtility.Escape(code);
            var table = Table<Wms.WhContainer>();
            // All _flag = 1 containers with that code are returned, so duplicates appear as
            // several list entries rather than as an error.
            var sql = $"select * from {table} where _flag = 1 and code = '{code}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Wms.WhContainer>();

                return contracts.ToList();
            }
        }
        /// <summary>
        /// 批次数据获取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<Wms.WhDeliveryBatch> GetBatchBykey(string key)
        {
            // An empty key returns null rather than an empty list.
            if (key.IsEmpty())
            {
                return null;
            }
            key = SourceUtility.Escape(key);
            var table = Table<Wms.WhDeliveryBatch>();
            // Filters on a column literally named key, not _key as the other lookups do.
            var sql = $"select * from {table} where _flag = 1 and key = '{key}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Wms.WhDeliveryBatch>();

                return contracts.ToList();
            }
        }
        /// <summary>
        /// 批次详情获取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<Wms.WhDeliveryBatchDetail> GetBatchDetailBykey(string key)
        {
            if (key.IsEmpty())
            {
                return null;
            }
            key = SourceUtility.Escape(key);
            var table = Table<Wms.WhDeliveryBatchDetail>();
            // Details are matched by batch_key against the given key, and every _flag = 1 match is
            // returned.
            var sql = $"select * from {table} where _flag = 1 and batch_key = '{key}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Wms.WhDeliveryBatchDetail>();

                return contracts.ToList();
            }
        }
        /// <summary>
        /// 发货单数据获取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<Wms.WhDeliveryOrder> GetDeliverOrderBykey(string key)
        {
            if (key.IsEmpty())
            {
                return null;
            }
            key = SourceUtility.Escape(key);
            var table = Table<Wms.WhDeliveryOrder>();
            // Uses the same literal key column as the batch lookup, again limited to _flag = 1
            // rows.
            var sql = $"select * from {table} where _flag = 1 and key = '{key}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Wms.WhDeliveryOrder>();

                return contracts.ToList();
            }
        }
        /// <summary>
        /// 物流单数据获取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<Wms.WhTransport> GetTransportBykey(string key)
        {
            // An empty key returns null rather than an empty list.
            if (key.IsEmpty())
            {
                return null;
            }
            key = SourceUtility.Escape(key);
            var table = Table<Wms.WhTransport>();
            // The key given is matched as a container key, so a container can return several
            // transport rows.
            var sql = $"select * from {table} where _flag = 1 and container_key = '{key}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Wms.WhTransport>();

                return contracts.ToList();
            }
        }
        /// <summary>
        /// 托盘数据获取
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<Wms.WhPackPallets> GetPalletByCon(string key, string palletstring)
        {
            // Only key is checked for empty; palletstring goes straight to EscapeInList.
            if (key.IsEmpty())
            {
                return null;
            }
            key = SourceUtility.Escape(key);
            var table = Table<Wms.WhPackPallets>();
            // The pallets must belong to the combine key and also be among the listed pallet keys.
            var sql = $"select * from {table} where _flag = 1 and combine_key = '{key}' and _key in ('{EscapeInList(palletstring)}')";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                // Returns the pallets that pass both filters, possibly none.
                var contracts = query.Fill<Wms.WhPackPallets>();

                return contracts.ToList();
            }
        }
        /// <summary>
        /// serial_nbr的组件数据返回
        /// </summary>
        /// <param name="pallet"></param>
        /// <returns></returns>
        public List<Wms.PalletMaterialCodeData> GetserialByPallet(string pallet)
        {
            // An empty pallet number returns null without a query.
            if (pallet.IsEmpty())
            {
                return null;
            }
            pallet = SourceUtility.Escape(pallet);
            // Counts rows of the assembly_status table per materialCode for this pallet, and fills
            // PalletMaterialCodeData from the qty and materialCode columns.
            var table = Table<Wms.assembly_status>();
            // pallet is escaped as a single value, so only one pallet number can match. The top
            // clause exists only so that order by is accepted in this form.
            var sql = $"select top(10000000) count(materialCode) as qty,materialCode from {table} where _flag = 1 and pallet_nbr in ('{pallet}') group by materialCode order by materialCode ";
            // Worked example: a pallet with _flag = 1 rows for codes A, A and B yields (qty 2, A)
            // then (qty 1, B), sorted by code.
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Wms.PalletMaterialCodeData>();

                return contracts.ToList();
            }
        }

        /// <summary>
        /// 材料发货对象
        /// </summary>
        /// <param name="ordNo"></param>
        /// <returns></returns>
        public OAMaterialSale GetMaterialSaleBySale(string ordNo)
        {
            // An empty sale number returns null without a query.
            if (ordNo.IsEmpty())
            {
                return null;
            }
            ordNo = SourceUtility.Escape(ordNo);
            // Matches sale_no, a different column from the sale_nbr used by GetSaleOrderByOrder.
            var sql = $"select * from {Table<OAMaterialSale>()} where _flag = 1 and sale_no = '{ordNo}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<OAMaterialSale>();
                // Several material sales with one sale number throw, reported as an already
                // existing number.
                if (contracts.Length > 1)
                {
                    throw new Exception($"材料发货通知单号 =【{ordNo}】已存在，请检查。");
                }

                // Zero rows give null; one row is returned as is.
                return contracts.FirstOrDefault();
            }
        }

        /// <summary>
        /// 到货单
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="temp"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public List<One.MesGroup.BoxIQC> GetBOXIQC(string profile, long temp, int number)
        {
            // Pages BoxIQC rows the same way as GetIQC, by contract_party_branch and _updated with
            // ties kept, and with no _flag filter.
            string time = Extensions.Lucid(temp.DateTime(), true, true, true);
            profile = SourceUtility.Escape(profile);
            string sql = $"select top {number} with ties * from {Table<One.MesGroup.BoxIQC>()} where contract_party_branch = '{profile}' and _updated > '{time}' order by _updated";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<One.MesGroup.BoxIQC>().ToList();
            }
        }

    }
}
