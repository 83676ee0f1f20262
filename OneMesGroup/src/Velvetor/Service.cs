/*
 * Manages delivery plans, each a header with ordered lines, stored through the Accessor-backed Dao
 * and kept in step with the delivery orders and batches in each factory's WMS database. Adding a
 * plan validates the header, gives the header and lines fresh keys, links each line to its header,
 * and saves them all in one InTransaction call. Listing and getting read headers sorted by
 * creation time and lines sorted by LineIndex. Deleting depends on the dispatched state, because a
 * dispatched plan also has WMS orders and batches that must be checked and flagged before the ERP
 * rows are removed.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.Wms;

using static Extensions;

namespace One.MesGroup.Velvetor {

    public class Service : ServiceBase<Accessor> {

        
        public Service() {}
        /// <summary>
        /// Builds an Accessor over the given database client and passes it to the base class.
        /// </summary>
        public Service(IDbClient source) : base(new Accessor(source)) {}
        

        /// <summary>
        /// 添加出货计划。
        /// </summary>
        /// <param name="plan"> 出货计划表头。列单元 <see cref="DeliveryPlan.Profile"/> 指向的厂区必须存在。
        /// 表体 <see cref="DeliveryPlan.Lines"/> 必须存在，且必须有至少一行。</param>
        public void AddDeliveryPlan(DeliveryPlan plan) {
            if (plan == null) throw new Exception("plan");
            // The factory lookup runs before BillCode and the lines are checked, so a missing
            // factory is reported first.
            if (!new Poly.Service(Source).GetFactory(plan.Profile)) throw new ArgumentException("Profile 对应的厂区不存在。");

            // 同一个厂区中，单据号相同的出货计划只能添加一次。
            var billCode = plan.BillCode.Trim();
            if (billCode.IsEmpty()) throw new ArgumentException("参数【BillCode】无效。");
            // Duplicates are found by querying existing plans with the trimmed BillCode, and any
            // match rejects the new plan.
            if (Dao.QueryDeliveryPlanByBillCode(billCode).NotEmpty()) throw new ArgumentException("单据号【" + billCode + "】已存在，无法再次添加。");

            // head is the same object as plan, so the key reset and cleared timestamps below also
            // change the caller's plan.
            var head = plan;
            if (head.Profile.IsEmpty()) throw new ArgumentException("当前请求未指定厂区。");
            // ResetKey must run before the loop, because each line copies head.Key into its
            // HeadKey.
            head.ResetKey();
            head.Flag = 1;
            head.Created = null;
            head.Updated = null;
            head.Deleted = null;

            var lines = plan.Lines; if (lines.IsEmpty()) throw new ArgumentException("此出货计划没有任何行。");
            // Every line gets a new key and a zero-based LineIndex equal to its array position,
            // which ListDeliveryPlanLine later sorts by. A null line stops the whole add before
            // anything is written.
            for (var index = 0; index < lines.Length; ++index) {
                var line = lines[index];
                if (line == null) throw new ArgumentException($"表体第 {index} 行无效。");
                line.ResetKey();
                line.Flag = 1;
                line.Created = null;
                line.Updated = null;
                line.HeadKey = head.Key;
                line.LineIndex = index;
            }

            InTransaction(() => {
                // An empty message from Insert means success. Any text throws SqlException before
                // any line is written.
                var createHeader = Dao.Insert(head);
                if (createHeader.NotEmpty()) throw new SqlException("保存表头失败：" + createHeader);
                for (var index = 0; index < lines.Length; ++index) {
                    var line = lines[index];
                    // Lines are inserted in array order. The first failure throws with its index
                    // and skips the remaining lines.
                    var message = Dao.Insert(line, true);
                    if (message.NotEmpty()) throw new SqlException($"保存表体第 {index} 行失败：" + message);
                }
                return null;
            });
        }
        

        /// <summary>
        /// 设为已派发。
        /// </summary>
        public void SetDeliveryPlanDispatched(DeliveryPlan plan, System.DateTime time, string deliveryOrderKey) {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            if (deliveryOrderKey == null) throw new ArgumentNullException(nameof(deliveryOrderKey));
            
            // The two Dao updates run one after another outside InTransaction, so the dispatch
            // stamp and the delivery-order key are written separately.
            var stamp = time.Stamp(); // 施加时间戳。
            Dao.SetDeliveryPlanDispatched(plan.Key, stamp);
            Dao.SetDeliveryPlanDeliveryOrderKey(plan.Key, deliveryOrderKey);
        }


        /// <summary>
        /// 列出所有的出货计划表头。
        /// </summary>
        public DeliveryPlan[] ListDeliveryPlanHead() {
            var list = Source.List<DeliveryPlan>();
            // Sorts the array by Created in ascending order before returning it, so the oldest
            // header comes first.
            list.Ascend(x => x.Created);
            return list;
        }


        /// <summary>
        /// 列出指定厂区的所有出货计划表头。
        /// </summary>
        public DeliveryPlan[] ListDeliveryPlanHead(Poly.Factory factory) {
            // The factory's own truth test stands in for a null check here.
            if (!factory) throw new ArgumentNullException(nameof(factory));
            // Filtering happens in memory over every header, matching on Profile.
            return ListDeliveryPlanHead().FindAll(x => x.Profile == factory.Profile);
        }


        /// <summary>
        /// 列出出货计划的所有表体。
        /// </summary>
        public DeliveryPlanLine[] ListDeliveryPlanLine(DeliveryPlan plan) {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            var list = Dao.ListDeliveryPlanLine(plan.Key);
            // Ordering by LineIndex returns the lines in the positions AddDeliveryPlan gave them.
            list.Ascend(x => x.LineIndex);
            return list;
        }


        /// <summary>
        /// 获取出货计划。
        /// </summary>
        /// <param name="withLines"> 同时获取表体。</param>
        public DeliveryPlan GetDeliveryPlan(string key, bool withLines = false) {
            var plan = Get<DeliveryPlan>(key);
            // The plan is returned whether or not it passes this test. Lines are loaded only when
            // the plan passes and withLines is set.
            if (plan) {
                if (withLines) plan.Lines = ListDeliveryPlanLine(plan);
            }
            return plan;
        }

        
        /// <summary>
        /// 删除出货计划。
        /// </summary>
        public void DeleteDeliveryPlan(DeliveryPlan plan) {
            if (plan == null) throw new ArgumentNullException(nameof(plan));

            // 确保单据号中不含可用于 SQL 注入的字符。
            if (plan.BillCode.AntiInject() != plan.BillCode) throw new ArgumentException("参数【BillCode】中含有无效字符。");

            // 删除这张出货计划的表头和所有表体。

            var lines = ListDeliveryPlanLine(plan);
            // Keys are gathered first so the number of deleted lines can be checked. For example,
            // with three lines, a delete that reports two makes the transaction return a message,
            // which is then thrown as SqlException.
            var linesKey = lines.Select(x => x.Key).ToArray();

            // 删出货计划，但仅在这张出货计划尚未派发给 WMS 时执行，否则在前面失败后 WMS 可能残留出货单和批次，而此方法马上中止，导致 ERP 和 WMS 的出货数据不一致。
            // 若是已经派发的出货计划，则不能直接删它。
            if (plan.Dispatched == 0) {
                // An undispatched plan exists only in the ERP tables, so its header and lines are
                // removed with no WMS step.
                var message = InTransaction(() => {
                    Dao.DeleteDeliveryPlan(plan.Key);
                    if (Dao.DeleteDeliveryPlanLine(linesKey) != linesKey.Length) return "无法删除所有行。";
                    return null;
                });
                if (message.NotEmpty()) throw new SqlException(message);
                return;
            }

            // 处理出货计划已经派发的情况。

            // 为了兼容旧方式派发出货计划的情况，允许通过发货计划的单据号取对应的出货单和出货批次。
            var poly = new Poly.Service(Source);
            // The WMS client for the plan's factory is disposed when this block ends. WMS orders
            // are linked to the plan only by an ord_no equal to BillCode, which is placed into the
            // SQL text below after the AntiInject check above.
            using (var wh = poly.WhDB(plan.Profile)) {
                // —— 假如当前厂区的出货单中发现这个出货计划的行对应的单据号指向的出货单已经开始执行，那么就不能删除这个出货计划了。不能在 ERP 删除但还有出货单在 WMS 执行。
                // 把出货批次的详细信息用 join 取出来，条件为出货单的单据号等于这张出货计划的单据号。如果找到了任何批次详细信息，即出货批次已经开始执行了。
                if (wh.Query<WhDeliveryBatchDetail>("\r\nselect d.*\r\nfrom wh_delivery_batch_detail d\r\nleft join wh_delivery_batch b on d.batch_key = b._key and b._flag = 1\r\n" + "left join wh_delivery_ord o on b.ord_key = o._key and o._flag = 1\r\nwhere d._flag = 1 and o.ord_no = '" + plan.BillCode + "'\r\n").Length != 0) {
                    throw new Exception("发货计划【" + plan.BillCode + "】已经开始执行，无法删除。");
                }

                // 取单据号等于这张出货计划表头的单据号的批次。
                var batches = wh.Query<WhDeliveryBatch>("\r\nselect b.*\r\nfrom wh_delivery_batch b\r\nleft join wh_delivery_ord o on b.ord_key = o._key and o._flag = 1\r\n" + "where b._flag = 1 and o.ord_no = '" + plan.BillCode + "'\r\n");

                // 取单据号等于这张出货计划表头的单据号的出货单。
                var orders = wh.Query<WhDeliveryOrder>("\r\nselect *\r\nfrom wh_delivery_ord\r\n" + "where _flag = 1 and ord_no = '" + plan.BillCode + "'\r\n");

                // Orders and batches are not deleted but set to Flag 2, which takes them out of
                // the _flag = 1 filters these queries use. The ERP header and lines are removed
                // last.
                var message = InTransaction(() => {
                    foreach (var x in orders) {
                        x.Flag = 2;
                        var error = wh.Update(x);
                        // The first failed WMS update throws, which skips the remaining updates
                        // and the ERP deletes.
                        if (error.NotEmpty()) throw new SqlException(error);
                    }
                    foreach (var x in batches) {
                        x.Flag = 2;
                        var error = wh.Update(x);
                        if (error.NotEmpty()) throw new SqlException(error);
                    }
                    Dao.DeleteDeliveryPlan(plan.Key);
                    if (Dao.DeleteDeliveryPlanLine(linesKey) != linesKey.Length) return "无法删除所有行。";
                    return null;
                });
                // A line-count mismatch from the dispatched path is raised here the same way as in
                // the undispatched path.
                if (message.NotEmpty()) throw new SqlException(message);
            }
        }
    }
}
