/*
 * Mirrors sales orders from MES into the local ord table. Fetch reads every order for the matched
 * profiles, or with no profile, together with a module description. It trims the text fields, keys
 * each order by the MD5 of its order code and stores the batch in orders. Save then updates orders
 * whose key already exists locally and inserts the rest, so Fetch must run before Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesFactory;
using One.MesMain;

namespace One.MesSync
{
    [Apewer.Cron(300)]
    public class 订单 : Base
    {
        /// <summary>
        /// Holds the batch from Fetch for Save; it stays unset when Fetch finds no rows.
        /// </summary>
        private Order[] orders;

        public 订单()
        {
            Connect(() =>
            {
                Fetch();
                Save();
            });
        }

        void Fetch()
        {
            var sql = $@"
select ord.saleorder, mp.descriptions as module_desc, ord.customer, ord.totalnum, ord.offlinenum, ord.onlinenum, ord.inboundnum, ord.salenum, ord.powergear
from orderdata ord
left join config_products prd on prd.product_code = ord.productcode
left join mes_level4_iface.dbo.master_part mp on ord.productcode = mp.bom_part_nbr and mp.part_type = 'MODULE'
where (ord.factoryProfile in ('{this.MatchedProfiles.Join("', '")}') or ord.factoryProfile is null)
order by ord.saleorder
";
            var list = new List<Order>();
            using (var data = MesDB.Query(sql))
            {
                // A failed query throws, so Save is never reached with a partial result.
                if (!data.Success) throw new SqlException(data);

                var count = data.Rows;
                if (count < 1)
                {
                   Logger.Write(this, "没有查询到订单。");
                   return;
                }

                // Capacity matches the row count, though rows with an empty code are dropped
                // below.
                list.Capacity = count;
                for (var i = 0; i < count; i++)
                {
                    var item = new Order();
                    item.ord_code = data.Text(i, "saleorder").ToTrim();
                    item.ord_desc = data.Text(i, "module_desc").ToTrim();
                    item.ord_customer = data.Text(i, "customer").ToTrim();
                    item.ord_total = data.Int64(i, "totalnum");
                    item.ord_offline = data.Int64(i, "offlinenum");
                    item.ord_online = data.Int64(i, "onlinenum");
                    item.ord_inbound = data.Int64(i, "inboundnum");
                    item.ord_salenum = data.Int64(i, "salenum");
                    item.ord_powergear = data.Text(i, "powergear").ToTrim();
                    {
                        // Rows whose trimmed order code is empty are dropped, since the code is
                        // the source of the key.
                        if (item.ord_code.IsEmpty()) continue;
                        // Hashing the code gives a stable key, so an order seen in an earlier run
                        // is updated instead of duplicated.
                        item.Key = MD5(item.ord_code);
                        item.Flag = 1;
                        item.Profile = Profile;
                        list.Add(item);
                    }
                }
            }
            this.orders = list.ToArray();
        }

        void Save()
        {
            if (this.orders.IsEmpty()) return;
            // All existing keys are loaded once, so each membership check is done in memory. The
            // first failed write throws, and earlier writes stay in place.
            var olds = PolyDB.Column("select _key from ord").ToList();
            var count_o = this.orders.Length;
            for (var i = 0; i < count_o; i++)
            {
                var item = this.orders[i];
                if (olds.Contains(item.Key))
                {
                    var error = PolyDB.Update(item);
                    if (error.NotEmpty()) throw new SqlException(error);
                }
                else
                {
                    var error = PolyDB.Insert(item);
                    if (error.NotEmpty()) throw new SqlException(error);
                }
            }
        }

    }
}
