/*
 * Aggregates the pallets currently in stock into inventory rows and passes them to DataSync as
 * JSON under "库存（时点）表". The constructor does nothing when Program.ToReport is set. Otherwise it
 * runs only when the first 13 characters of the current Lucid timestamp differ from Latest. Latest
 * is assigned only after Fetch returns, so an exception leaves it unchanged and a later run
 * retries, while a run that found no rows still counts as done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Apewer;

using One;
using One.MesGroup.View;

namespace One.MesSync
{
    [Cron(5 * 60)]
    public class 库存时点表 : Base
    {
        /// <summary>
        /// Static, so it is shared by every instance. It starts null, so the first run always
        /// proceeds.
        /// </summary>
        private static string Latest;

        public 库存时点表()
        {
            if (Program.ToReport) return;
            string current = DateTime.Now.Lucid(true, true, true, true).Substring(0, 13);
            bool timeout = current != Latest;
            if (!timeout)
            {
                return;
            }
            Connect(() =>
            {
                Fetch();
                Latest = current;
            });
        }
        public void Fetch()
        {
            // Alias is placed directly into the SQL as the base_name literal for every row.
            string fac = Alias;
            // Pallets count as in stock when their newest tstockinlog row (highest id per
            // palletno) has status '2'. mw is pallet_qty × power_grade / 1,000,000; for example,
            // 30 modules at 550 give 0.0165. Any type description other than 代工工单, including null,
            // is labelled 自产工单. Pallets are then summed per customer, product, grade, crystal type
            // and workorder type.
            string sql = $@"SELECT a.base_name,CONVERT(varchar(100), GETDATE(), 23) as date_now,a.customer_name,a.product_code,a.product_desc,a.final_grade,a.crys_type_desc
						,sum(a.serial_qty) as qty,Convert(decimal(18,6),sum(a.mw)) as mw,a.workorder_type
						from (
						SELECT '{ fac }' as base_name,pp.pallet_nbr,pp.workorder,ISNULL(f.customer, '') as customer_name,pp.product_code,ISNULL(mp.descriptions, '') as product_desc, pp.final_grade,cp.crys_type_desc,pp.power_grade,pp.pallet_qty as serial_qty,pp.pallet_qty*pp.power_grade*1.0/1000000.0 as mw,case wt.descriptions when '代工工单' then '代工工单' else '自产工单' end as workorder_type
						from mes_main.dbo.pack_pallets pp
						left join mes_main.dbo.config_products cp on pp.product_code=cp.product_code
						left join  mes_level4_iface.dbo.master_part mp on pp.product_code=mp.bom_part_nbr and mp.part_type = 'MODULE'
						left join  mes_main.dbo.wo_mfg wm on pp.workorder=wm.workorder
						left join mes_main.dbo.orderdata f on f.saleorder = wm.sale_order
						left join mes_main.dbo.df_wo_type wt on wm.workorder_type=wt.workorder_type
						where pp.pallet_nbr in (select ins.palletno from (select palletno, max(id) as id from wh.dbo.tstockinlog  group by palletno) ids 
						left join wh.dbo.tstockinlog ins on ins.id = ids.id
						WHERE ins.status = '2')-- 获取未出货但入库的托盘号
						) a
						GROUP BY a.base_name,a.customer_name,a.product_code,a.product_desc,a.final_grade,a.crys_type_desc,a.workorder_type";
            List<InventoryModel> list = new List<InventoryModel>();
            using (var query = MesDB.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                int rows = query.Rows;
                if (rows < 1)
                {
                    Logger.Write(this, "没有查询到库存数据");
                    return;
                }
                list.Capacity = rows;
                for (int row = 0; row < rows; row++)
                {
                    InventoryModel model = new InventoryModel();
                    model.FactoryName = query.Text(row, "base_name").ToTrim(false);
                    model.QueryDate = query.Text(row, "date_now");
                    model.CustomerName = query.Text(row, "customer_name");
                    model.ProductCode = query.Text(row, "product_code");
                    model.ProdectDesc = query.Text(row, "product_desc");
                    model.FinalGrade = query.Text(row, "final_grade");
                    model.CrysTypeDesc = query.Text(row, "crys_type_desc");
                    // qty and mw are read as text and converted, so a null sum from the query
                    // becomes 0 through Convert.
                    model.Quantity = Convert.ToInt64(query.Text(row, "qty"));
                    model.Megawatt = Convert.ToDecimal(query.Text(row, "mw"));
                    model.WoType = query.Text(row, "workorder_type");
                    list.Add(model);
                }
            }
            // The time passed to DataSync is taken after the query, separately from the date_now
            // column that the database computed.
            DateTime time = DateTime.Now;
            DataSync("库存（时点）表", time, list.Json());
        }
    }
}
