/*
 * Pushes orders handed down by the business API into the MES OrderData table. The constructor
 * lists pending orders before connecting and skips the run when there are none. Each order is
 * looked up by sale number. A missing one is inserted with its detail rows inside a transaction,
 * and one stored with type 1 is overwritten by an UPDATE. Any other existing one is cancelled
 * through the API with a message. Add and Update check the product first, cancel the order on
 * failure, and report success only when FinishDistOrder returns no error.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesMain;

namespace One.MesSync
{
    [Apewer.Cron(60)]
    public class 订单下发 : Base
    {
        public 订单下发()
        {
            // An empty list returns here, so Connect is not called.
            var orders = this.Api.Business.ListDistOrder();
            if (orders.IsEmpty()) return;
            Connect(() =>
            {
                Save(orders);
            });
        }

        /// <summary>
        /// 保存订单。
        /// </summary>
        void Save(BizDistOrder[] orders)
        {
            if (orders == null || orders.Length < 1) return;

            Logger.Write(this, "获取到 {0} 项下发的订单，准备保存到 MES。".Fill(orders.Length));

            var okCount = 0;
            foreach (var item in orders)
            {
                if (Save(item)) okCount++;
            }

            // okCount counts only orders whose Save returned true, including the final finish
            // mark.
            if (okCount == orders.Length)
            {
                Logger.Write(this, "执行完毕，全部成功。");
                return;
            }

            Logger.Write(this, "执行完毕，成功 {0} / {1} 个订单。".Fill(okCount, orders.Length));
        }

        bool Save(BizDistOrder order)
        {
            if (order == null) return false;
            if (order.sale_nbr.IsEmpty()) return false;
            // The sale number is escaped because it is concatenated into the SQL text.
            var saleOrder = order.sale_nbr.Escape();
            var sql = "select id, type from OrderData where SaleOrder = '" + saleOrder + "'";
            using (var data = MesDB.Query(sql))
            {
                if (!data.Success)
                {
                    Logger.Write(this, "查询订单信息 " + order.sale_nbr + " 失败。", data.Message);
                    return false;
                }

                // An id of 0 is treated as no existing order. Only the first row is read if the
                // sale number occurs more than once.
                var oid = data.Int64(0, 0);
                var otype = data.Int32(0, 1);

                // 新订单
                if (oid == 0) return Add(order);

                // 工厂自动创建订单
                if (otype == 1) return Update(oid, order);

                // 表示已通过其他方式下发订单
                var cancel = "基地 MES 中已经存在订单号【" + order.sale_nbr + "】，请修改订单号后重试下发。";
                // Cancelling tells the API why this order was refused, and the order counts as a
                // failure.
                this.Api.Business.CancelDistOrder(order._key, cancel);
                Logger.Write(this, cancel);
                return false;
            }
        }

        /// <summary>
        /// 新增订单。
        /// </summary>
        bool Add(BizDistOrder order)
        {
            // An unknown product cancels the order before anything is written to MES.
            if (!IsValidProduct(order.product_code))
            {
                var warn = "基地 MES 中未配置产品【" + order.product_code + "】。";
                Logger.Write(this, "新增订单 " + order.sale_nbr + " 失败。", warn);
                this.Api.Business.CancelDistOrder(order._key, warn);
                return false;
            }

            // 功率区间
            var pr1 = "";
            var pr2 = "";
            // A range such as 540~550 gives pr1 = 540 and pr2 = 550. A value with no tilde fills
            // only pr1, and any part after a second tilde is ignored.
            if (order.power_range.NotEmpty())
            {
                var narr = order.power_range.Split('~');
                if (narr.Length > 0) pr1 = narr[0];
                if (narr.Length > 1) pr2 = narr[1];
            }

            // 新增订单
            var now = DateTime.Now;
            var od = new OrderData();
            od.SaleOrder = order.sale_nbr;
            od.ProductCode = order.product_code;
            od.TotalNum = order.product_num.Int32();
            od.CreateTime = now;
            od.BeginTime = now;
            od.EndTime = order.product_endtime.AsDateTime();
            od.CreateUser = order.publisher_name;
            // product_num fills both TotalNum and InboundNum.
            od.InboundNum = order.product_num.Int64();
            od.SaleNum = order.sale_num.Int32();
            od.PowerGear = order.nominal_power;
            od.PowerGearRange1 = pr1;
            od.PowerGearRange2 = pr2;
            // Type 1 is the value Save checks, so a later resend of the same sale number takes the
            // Update branch instead of being cancelled.
            od.Type = 1;
            od.HeadquartersKey = order._key;
            od.Customer = order.customer;
            od.FactoryProfile = Profile;
            od.FactoryAlias = Alias;
            // The order row and all its detail rows commit together. Any insert failure rolls
            // back, cancels the order through the API and returns false.
            MesDB.Begin();
            var newError = MesDB.Insert(od);
            if (newError.NotEmpty())
            {
                MesDB.Rollback();
                Logger.Write(this, "新增订单 " + order.sale_nbr + " 失败。", newError);
                this.Api.Business.CancelDistOrder(order._key, newError);
                return false;
            }

            if ( order.sale_order_detail.Count > 0)
            {
                foreach (SaleOrderDetail item in  order.sale_order_detail)
                {
                    OrderDataDetail detail = new OrderDataDetail();
                    detail.SaleOrder = item.sale_order;
                    detail.OnlyNumber = item.id;
                    detail.pro_req_num = item.pro_req_num;
                    detail.sales_area = item.sales_area;
                    detail.product_num = item.product_num;
                    detail.CreateTime = now;
                    // A failed detail row takes back the order row and stops the order from being
                    // marked finished, so the next run adds the order again.
                    var result = MesDB.Insert(detail);
                    if (result.NotEmpty())
                    {
                        MesDB.Rollback();
                        Logger.Write(this, "新增订单明细 " + order.sale_nbr + " 失败。", result);
                        this.Api.Business.CancelDistOrder(order._key, result);
                        return false;
                    }
                }
            }
            // FinishDistOrder runs only after the commit. If it fails, the MES rows stay committed
            // and the order is still counted as failed.
            MesDB.Commit();

            // 标记完成
            var markError = this.Api.Business.FinishDistOrder(order._key);
            if (markError.IsEmpty())
            {
                Logger.Write(this, "新增下发订单 " + order.sale_nbr + " 成功。");
                return true;
            }

            {
                Logger.Write(this, "新增下发订单 " + order.sale_nbr + " 失败。", markError);
                return false;
            }
        }

        /// <summary>
        /// 产品编码是否有效。
        /// </summary>
        bool IsValidProduct(string productCode)
        {
            // Counts config_products rows for the code that join to a MODULE master part. Because
            // the where clause tests mp, rows without a part drop out, so the left join acts as an
            // inner join here.
            if (productCode.IsEmpty()) return false;
            var escaped = productCode.Escape();
            var sql = @"
select count(*)
from config_products prd
left join mes_level4_iface.dbo.master_part mp on prd.product_code = mp.bom_part_nbr
where mp.part_type = 'MODULE' and prd.product_code = '{0}'
".Fill(escaped);
            var count = MesDB.Cell(sql, false).Int64();
            return count > 0;
        }

        /// <summary>
        /// 更新订单。
        /// </summary>
        bool Update(long id, BizDistOrder order)
        {
            // The same product check as Add; a failure cancels the order and leaves the existing
            // row unchanged.
            if (!IsValidProduct(order.product_code))
            {
                var warn = "基地 MES 中未配置产品【" + order.product_code + "】。";
                Logger.Write(this, "新增订单 " + order.sale_nbr + " 失败。", warn);
                this.Api.Business.CancelDistOrder(order._key, warn);
                return false;
            }

            // 功率区间
            var pr1 = "";
            var pr2 = "";
            if (order.power_range.NotEmpty())
            {
                // Here the parts are escaped, since they are formatted straight into the UPDATE
                // text.
                var narr = order.power_range.Split('~');
                if (narr.Length > 0) pr1 = narr[0].Escape();
                if (narr.Length > 1) pr2 = narr[1].Escape();
            }

            // 缺少客户
            var updateTime = DateTime.Now.Lucid(true, true, true, true);
            // Fill substitutes arguments 0 to 11 by position. Numbers go in unquoted and escaped
            // text goes in quoted. EndTime is passed as escaped text rather than being converted
            // as in Add. id selects the row found in Save.
            var uodSql = @"
UPDATE OrderData
SET 
    ProductCode = '{0}',
    TotalNum = {1},
    CreateTime = '{2}', 
    BeginTime = '{3}', 
    EndTime =  '{4}', 
    InboundNum = {5}, 
    SaleNum = {6}, 
    PowerGear = '{7}', 
    PowerGearRange1 = '{8}', 
    PowerGearRange2 = '{9}',
    HeadquartersKey='{10}'
WHERE Id = {11}
"
.Fill(order.product_code.Escape(), order.product_num.Int32(), updateTime, updateTime, order.product_endtime.Escape(), order.product_num.Int64(), order.sale_num.Int32(), order.nominal_power.Escape(), pr1, pr2, order._key.Escape(), id);
            // This single statement runs without a transaction, unlike the inserts in Add.
            var data = MesDB.Execute(uodSql);
            if (!data.Success)
            {
                var error = data.Message;
                Logger.Write(this, "修改订单 {0}（ID = {1}） 失败。".Fill(order.sale_nbr, id), error);
                this.Api.Business.CancelDistOrder(order._key, error);
                return false;
            }

            // 标记完成
            var finishError = this.Api.Business.FinishDistOrder(order._key);
            if (finishError.IsEmpty())
            {
                Logger.Write(this, "更新下发订单 " + order.sale_nbr + " 成功。");
                return true;
            }

            {
                Logger.Write(this, "更新下发订单 " + order.sale_nbr + " 失败。", finishError);
                return false;
            }
        }

    }
}
