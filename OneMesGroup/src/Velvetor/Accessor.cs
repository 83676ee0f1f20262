/*
 * Reads and updates delivery plans and their lines for PLC-driven automatic shipping, using the
 * table names, database source, Execute, SetColumn and Now that AccessorBase provides. Rows with
 * _flag 1 are live. Deletions are soft: they set _flag to 2 along with timestamps, so deleted rows
 * stay in the tables. An empty profile, key or bill code makes the queries return empty arrays.
 */
using System;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Velvetor
{
    public class Accessor : AccessorBase
    {
        // 创建实例.
        public Accessor()
        {

        }

        public Accessor(IDbClient source) : base(source)
        {

        }

        // 查询所有的出货计划头信息（仅用于PLC自动出货）-20201020
        public DeliveryPlan[] ListDeliveryPlanHead(string profile)
        {
            if (profile.IsEmpty()) return new DeliveryPlan[0];

            // 构造 SQL 语句.
            var sql = "select * from " + Table<DeliveryPlan>() + " where _flag = 1 and profile = '" + SourceUtility.Escape(profile) + "'";
            return Source.Query<DeliveryPlan>(sql);
        }
        // 查询所有的出货明细（仅用于PLC自动出货）-20201020
        public DeliveryPlanLine[] ListDeliveryPlanLine(string headKey)
        {
            // The key passes through SafeKey before it is pasted into the SQL, and if nothing
            // remains an empty array is returned.
            headKey = headKey.SafeKey();
            if (headKey.IsEmpty()) return new DeliveryPlanLine[0];

            // 构造 SQL 语句.
            var sql = "select * from " + Table<DeliveryPlanLine>() + " where head_key = '" + headKey + "' and _flag = 1";
            return Source.Query<DeliveryPlanLine>(sql);
        }

        // 删除出货计划（仅用于PLC自动出货）-20201020
        public void DeleteDeliveryPlan(string headKey)
        {
            headKey = headKey.SafeKey();
            if (headKey.IsEmpty()) throw new ArgumentException("参数无效。");

            // Only a live plan is marked deleted, so calling this again or with an unknown key
            // changes no row. The plan's lines are not touched here.
            var sql = "update " + Table<DeliveryPlan>() + " set _flag = 2, _updated = '" + Now + "', _deleted = '" + Now + "' where _key = '" + headKey + "' and _flag = 1";
            var exec = Execute(sql);
            if (!exec.Success) throw new SqlException(exec);
        }

        // 删除出货明细（仅用于PLC自动出货）-20201020
        public int DeleteDeliveryPlanLine(string[] keys)
        {
            if (keys == null) throw new ArgumentNullException("keys");
            // Keys are normalized with SafeKey and deduplicated before the check, so ["a", "a"]
            // becomes one key. If no usable key is left, the method throws.
            keys = TextUtility.Distinct(CollectionUtility.Map(keys, x => x.SafeKey()));
            if (keys.IsEmpty()) throw new ArgumentException("没有指定有效的主键。");

            var sql = "update " + Table<DeliveryPlanLine>() + " set _flag = 2, _updated = '" + Now + "' where _key in ('" + keys.Join("', '") + "') and _flag = 1";
            var exec = Execute(sql);
            if (!exec.Success) throw new SqlException(exec);

            // The affected row count can be lower than the number of keys when some lines are
            // missing or already deleted.
            return exec.Rows;
        }

        //Update DeliveryPlan Set Dispatched By DeliveryPlanH _Key - 20201020
        public void SetDeliveryPlanDispatched(string planKey, Int64 dispatched)
        {
            var err = SetColumn<DeliveryPlan>("dispatched", planKey, dispatched);
            if (err.NotEmpty()) throw new SqlException(err);
        }

        //20210503 - 数据刷新，出货计划头表数据回刷
        public void SetDeliveryPlanDeliveryOrderKey(string planKey, string deliveryOrderKey)
        {
            var err = SetColumn<DeliveryPlan>("delivery_order_key", planKey, deliveryOrderKey);
            if (err.NotEmpty()) throw new SqlException(err);
        }

        //重新拉取送货计划 2021_07_06
        public DeliveryPlan[] QueryDeliveryPlanByBillCode(string billCode)
        {
            if (billCode.IsEmpty()) return new DeliveryPlan[0];
            // Unlike the other queries, this one sends the bill code as the parameter @BillCode.
            // The query result is disposed after Fill copies the rows out.
            var sql = "select * from velvetor_delivery_plan where _flag = 1 and bill_code = @BillCode";
            using (var query = Source.Query(sql, new { BillCode = billCode }))
            {
                if (!query.Success) throw new SqlException(query);
                return query.Fill<DeliveryPlan>();
            }
        }
    }
}
