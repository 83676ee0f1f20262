/*
 * Builds the delivery-notice report: a first query reads the notice headers into Row objects, and
 * a second query fills their child arrays. Execute sends profiles containing 英利 to YLStandard and
 * every other profile to Standard. YLStandard queries the central OA tables through Poly.Source
 * for each selected factory and attaches detail lines. Standard passes a per-factory query and a
 * warehouse connection to the generic Standard helper, and that query attaches batch lines to
 * wh_delivery_ord rows. Both private query methods match child records to a Row by its BatchKey
 * and throw SqlException when a query fails.
 */
namespace One.MesGroup.Report.WH
{
    using Apewer;
    using Apewer.Source;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using One;
    using One.MesGroup;
    using One.MesGroup.Account;
    using One.Wms;

    /// <summary>
    /// 报表：发货通知单
    /// </summary>
    [Template("发货通知单")]
    public partial class 发货通知单 : TemplateBase
    {
        #region - 条件行 -

        /// <summary>
        /// 查询条件。
        /// </summary>
        public sealed class Condition
        {
            /// <summary>指定生产基地。</summary>
            public string[] Factories { get; set; }
            
            /// <summary>发货通知单号（完整或部分）。</summary>
            public string DeliveryNoteNo { get; set; }
        }

        #endregion

        #region - 数据行 -

        /// <summary>
        /// 包装表行。
        /// </summary>
        public class Row
        {
            /// <summary>发货通知单单据 Key（wh_delivery_ord._key）。</summary>
            public string BatchKey { get; set; }

            /// <summary>配置名称。</summary>
            public string Profile { get; set; }

            /// <summary>生产基地简称。</summary>
            public string FactoryAlias { get; set; }

            /// <summary>通知单号。</summary>
            public string DeliveryNoteNo { get; set; }

            /// <summary>通知日期（Stamp）。</summary>
            public long NoticeStamp { get; set; }

            /// <summary>通知日期（Text）。</summary>
            public string NoticeDate => NoticeStamp <= 0 ? "-" : NoticeStamp.DateTime().Lucid(date: true, time: false, second: false, millsecond: false);

            /// <summary>通知时间（Text）。</summary>
            public string NoticeTime => NoticeStamp <= 0 ? "-" : NoticeStamp.DateTime().Lucid(date: true, time: true, second: true, millsecond: false);

            /// <summary>客户名称。</summary>
            public string Customer { get; set; }

            /// <summary>客户代码。</summary>
            public string CustomerCode { get; set; }

            /// <summary>物料代码。</summary>
            public string MaterialCode { get; set; }

            /// <summary>商品描述。</summary>
            public string GoodsDesc { get; set; }
            
            /// <summary>合同号。</summary>
            public string ContractNo { get; set; }

            /// <summary>功率。</summary>
            public string PowerGrade { get; set; }

            /// <summary>数量。</summary>
            public long Number { get; set; }

            /// <summary>发货通知单状态。</summary>
            public string Status { get; set; }

            /// <summary>预出货时间</summary>
            public string PredictDeliveryTime { get; set; }

            /// <summary>数据来源</summary>
            public string Source { get; set; }

            /// <summary>分公司名称。</summary>
            public string BranchName { get; set; }

            /// <summary>交货类型: 1-国内, 2-国外。</summary>
            public int DeliveryType { get; set; }

            /// <summary>交货类型文本。</summary>
            public string DeliveryTypeText => DeliveryType == 1 ? "国内" : DeliveryType == 2 ? "国外" : "-";

            /// <summary>发货时间（Stamp）。</summary>
            public long DeliveryTimeStamp { get; set; }

            /// <summary>发货时间（Text）。</summary>
            public string DeliveryTimeStr => DeliveryTimeStamp <= 0 ? "-" : DeliveryTimeStamp.DateTime().Lucid(date: true, time: true, second: true, millsecond: false);

            /// <summary>批次明细（每个通知单包含多个批次，每个批次一个符柜）。</summary>
            public WhDeliveryBatch[] Batches { get; set; }

            /// <summary>发货通知详情（每个通知单包含多个序号）。</summary>
            public OADeliveryOrdDetail[] Details { get; set; }
        }

        #endregion

        /// <summary>
        /// This is a plain substring test, so any profile name that contains 英利 takes the OA path.
        /// </summary>
        public override string Execute()
        {
            // 检测数据源
            return Profile.Contains("英利") ? YLStandard() : Standard();
        }

        /// <summary>
        /// The three lambdas give the helper a text form of the selected factories, the per-factory
        /// query that calls the private Standard with the factory's alias and profile, and a
        /// connection opened from the factory's WhDB, or null when WhDB is empty.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => string.Join(",", x.Factories ?? new string[0]), (db, x, f) => Standard(db, x, f.Alias, f.Profile), f => f.WhDB.IsEmpty() ? null : Poly.GetSource(f.WhDB).Connect());

        /// <summary>
        /// Unlike the warehouse path, every factory here is queried against the same central source
        /// and is told apart only by its oa_companycode.
        /// </summary>
        string YLStandard()
        {
            var condition = ParseCondition<Condition>();
            var rows = new List<Row>();
            var factories = SelectFactories(condition.Factories);
            // With no usable factory, the run returns the text from Lang.First and writes no file.
            if (factories.Length < 1) return Lang.First(300042, "没有指定有效的生产基地。");
            // Rows are added one factory at a time, and each factory's block is already sorted by
            // ord_no.
            foreach (var f in factories) rows.AddRange(YLStandard(f.Alias, f.Profile, f.oa_companycode, condition));
            this.SaveFile(rows.ToArray(), "发货通知单.xlsx");
            return null;
        }

        /// <summary>
        /// 标准版本
        /// </summary>
        private List<Row> Standard(IDbClient wh, Condition condition, string factoryAlias, string profile)
        {
            // 封装结果集
            var rows = new List<Row>();

            // 生成查询SQL
            var sql = $@"
SELECT o._key, o._created, o._updated,
       o.ord_no, o.customer, o.customer_code,
       o.contract_no, o.goodsDesc,
       o.power, o.number, o.status,
       o.predict_delivery_time, o.delivery_time, o.source
FROM wh_delivery_ord o
WHERE o._flag = 1";
            // 追加条件：发货通知单号
            if(condition.DeliveryNoteNo.NotEmpty())
            {
                // The note number must match exactly with =, not as a partial pattern, and single
                // quotes are doubled so they stay inside the literal.
                sql += $" AND o.ord_no = '{condition.DeliveryNoteNo.Replace("'", "''")}'";
            }
            // 追加排序条件
            sql += $" ORDER BY o.ord_no";

            // 查询发货通知单
            using (var reader = wh.Query(sql, null))
            {
                // A failed query ends the whole report through SqlException; this factory is not
                // just skipped.
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                for (int i = 0; i < reader.Rows; i++)
                {
                    // NoticeStamp comes from the record's _created time. Status 9 becomes 已发货 and
                    // 10 becomes 已删除; any other value, such as 3, shows 未执行完成.
                    var row = new Row
                    {
                        FactoryAlias = factoryAlias,
                        DeliveryNoteNo = reader.Text(i, "ord_no"),
                        Customer = reader.Text(i, "customer"),
                        CustomerCode = reader.Text(i, "customer_code"),
                        GoodsDesc = reader.Text(i, "goodsDesc"),
                        ContractNo = reader.Text(i, "contract_no"),
                        NoticeStamp = reader.Int64(i, "_created"),
                        DeliveryTimeStamp = reader.Int64(i, "delivery_time"),
                        PowerGrade = reader.Text(i, "power"),
                        Number = reader.Int64(i, "number"),
                        Status = reader.Int32(i, "status") == 9 ? "已发货" : reader.Int32(i, "status") == 10 ? "已删除" : "未执行完成",
                        PredictDeliveryTime = reader.Text(i, "predict_delivery_time"),
                        Source = reader.Text(i, "source"),
                    };
                    // BatchKey holds the notice's own _key, which the batch query below compares
                    // with wh_delivery_batch.ord_key.
                    row.BatchKey = reader.Text(i, "_key");
                    row.Profile = profile;

                    rows.Add(row);
                }
            }

            // 检索到发货通知单进行下一步操作
            if (rows.Count > 0)
            {
                // 查询每个发货通知单的批次明细（每个通知单包含多个批次）
                var keys = TextUtility.Distinct(rows.Select(r => r.BatchKey)).ToList();
                // The keys are de-duplicated and put into one IN list, so a single round trip
                // fetches the batches for all of this factory's notices.
                var sqlb = $@"
SELECT ord_key, batch_no, material_code, discrip_tionOf_goods, fpqty
FROM wh_delivery_batch
WHERE _flag = 1 AND ord_key IN ('{string.Join("','", keys)}')
ORDER BY batch_no";
                
                using (var reader = wh.Query(sqlb, null))
                {
                    if (!reader.Success)
                    {
                        throw new SqlException(reader);
                    }
                    var batches = new List<WhDeliveryBatch>();
                    for (int i = 0; i < reader.Rows; i++)
                    {
                        var box = new WhDeliveryBatch
                        {
                            ord_key = reader.Text(i, "ord_key"),
                            batch_no = reader.Text(i, "batch_no"),
                            MaterialCode = reader.Text(i, "material_code"),
                            DiscripTionOfGoods = reader.Text(i, "discrip_tionOf_goods"),
                            // 产品数量
                            fpqty = reader.Int64(i, "fpqty"),
                        };

                        batches.Add(box);
                    }

                // GroupBy keeps the batch_no order of the query inside each group, so every
                // Batches array stays sorted by batch number.
                var byOrd = batches
                    .GroupBy(b => b.ord_key)
                    .ToDictionary(g => g.Key, g => g.ToArray());

                    // A notice with no active batch keeps Batches as null, not an empty array.
                    foreach (var r in rows)
                    {
                        // 检查是否存在当前发货通知单的批次记录
                        if (byOrd.TryGetValue(r.BatchKey, out var arr))
                        {
                            r.Batches = arr;
                        }
                    }
                }
            }

            // 返回数据体
            return rows;
        }

        /// <summary>
        /// 扬州工厂的标准
        /// </summary>
        /// <param name="factoryAlias"></param>
        /// <param name="profile"></param>
        /// <param name="oa_companycode"></param>
        /// <param name="condition"></param>
        private List<Row> YLStandard(string factoryAlias, string profile, string oa_companycode, Condition condition)
        {
            // 封装结果集
            var rows = new List<Row>();

            // 从 _oa_delivery_ord 表查询，需要通过子表判断属于哪个生产基地
            var sql = $@"
SELECT o._key, o._created, o._updated,
       o.ord_no,
       o.delivery_type, o.predict_delivery_time, o.delivery_time,
       o.enable, o.source,
       f._alias as branch_name,
       f._profile as factory_profile
FROM _oa_delivery_ord o
LEFT JOIN (
    SELECT DISTINCT ord_no_key, contract_party_branch
    FROM _oa_delivery_ord_detail
    WHERE _flag = 1
) d ON d.ord_no_key = o._key
LEFT JOIN _poly_fectory f ON f.oa_code = d.contract_party_branch AND f._flag = 1
WHERE o._flag = 1 AND d.contract_party_branch IN (
    SELECT oa_code FROM _poly_fectory 
    WHERE oa_companycode = '{oa_companycode?.Replace("'", "''")}' 
      AND _flag = 1 
      AND oa_code IS NOT NULL 
      AND oa_code != ''
)";

            //追加查询条件
            //查询条件：发货通知单号
            if (condition.DeliveryNoteNo.NotEmpty())
            {
                // Like the warehouse path, this is an exact match on ord_no.
                sql += $" AND o.ord_no = '{condition.DeliveryNoteNo.Replace("'", "''")}'";
            }
            // 追加排序条件
            sql += $" ORDER BY o.ord_no";

            // 查询发货通知单
            using (var reader = Poly.Source.Query(sql, null))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                // The join uses distinct (order, branch) pairs, so an order whose detail lines
                // name two branches of this company comes back twice, once per branch, each with
                // its own BranchName. Orders with no active detail line are removed by the IN
                // filter on the branch.
                for (int i = 0; i < reader.Rows; i++)
                {
                    // FactoryAlias is the factory being looped over, while BranchName is the alias
                    // of the factory matched through the detail's contract_party_branch. Status
                    // reads the enable column: 9 is 已发货 and any other value is 未执行完成.
                    var row = new Row
                    {
                        FactoryAlias = factoryAlias,
                        DeliveryNoteNo = reader.Text(i, "ord_no"),
                        BranchName = reader.Text(i, "branch_name"),
                        DeliveryType = reader.Int32(i, "delivery_type"),
                        NoticeStamp = reader.Int64(i, "_created"),
                        DeliveryTimeStamp = reader.Int64(i, "delivery_time"),
                        Status = reader.Int64(i, "enable") == 9 ? "已发货" : "未执行完成",
                        PredictDeliveryTime = reader.Text(i, "predict_delivery_time"),
                        Source = reader.Text(i, "source"),
                    };
                    row.BatchKey = reader.Text(i, "_key");
                    // The matched branch factory's profile takes priority, and the caller's
                    // profile is used only when that column reads as null.
                    row.Profile = reader.Text(i, "factory_profile") ?? profile;
                    rows.Add(row);
                }
            }

            // 检索到发货通知单进行下一步操作
            if (rows.Count > 0)
            {
                // 查询每个发货通知单的明细（每个通知单包含多个序号）
                var keys = TextUtility.Distinct(rows.Select(r => r.BatchKey)).ToList();
                // Detail lines for all distinct order keys come back in one query, sorted by
                // onlynumber, so each Details array keeps that order.
                var sqlb = $@"
SELECT ord_no_key, onlynumber, material_code, discrip_tionOf_goods,
       number, contract_no, bill_no, customer
FROM _oa_delivery_ord_detail
WHERE _flag = 1 AND ord_no_key IN ('{string.Join("','", keys)}')
ORDER BY onlynumber";
                
                // Like the header query, this runs on Poly.Source and not on a warehouse database.
                using (var reader = Poly.Source.Query(sqlb, null))
                {
                    if (!reader.Success)
                    {
                        throw new SqlException(reader);
                    }
                    var details = new List<OADeliveryOrdDetail>();
                    for (int i = 0; i < reader.Rows; i++)
                    {
                        var detail = new OADeliveryOrdDetail
                        {
                            OrdNoKey = reader.Text(i, "ord_no_key"),
                            OnlyNumber = reader.Text(i, "onlynumber"),
                            MaterialCode = reader.Text(i, "material_code"),
                            DiscripTionOfGoods = reader.Text(i, "discrip_tionOf_goods"),
                            Number = reader.Int64(i, "number"),
                            ContractNo = reader.Text(i, "contract_no"),
                            BillNo = reader.Text(i, "bill_no"),
                            Customer = reader.Text(i, "customer"),
                        };

                        details.Add(detail);
                    }

                    // Rows that share an order key, such as the per-branch duplicates above,
                    // receive the same Details array instance.
                    var byOrd = details
                        .GroupBy(d => d.OrdNoKey)
                        .ToDictionary(g => g.Key, g => g.ToArray());

                    foreach (var r in rows)
                    {
                        // 检查是否存在当前发货通知单的明细记录
                        if (byOrd.TryGetValue(r.BatchKey, out var arr))
                        {
                            // An order with no active detail line keeps Details as null.
                            r.Details = arr;
                        }
                    }
                }
            }

            // 返回数据体
            return rows;
        }
    }
}
