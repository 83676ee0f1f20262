using System;
using System.Collections.Generic;
using System.Linq;
using One;
using One.MesMain;
using Warehouse.Models;
using Warehouse.Models.DTO;
using Warehouse.Models.mesMysqlModel;
using Warehouse.WebApi.Model;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    class DepotReportDal
    {
        /// <summary>
        /// 运行 SQL，将非空结果类型转换为最简单的结构，并返回。
        /// </summary>
        static List<object> QueryMes(string sql)
        {
            // Check sql.
            if(string.IsNullOrEmpty(sql)) { return new List<object>(); }
            using(Dao dao = Dao.MesMain())
            {
                // Query...
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        #region 托盘详情
        public object ListPalletDetail(string pallet)
        {
            pallet = pallet.Escape();
            string line1 = "select serial_nbr, pack_seq, workorder, power_grade, current_grade, Module_Color, final_grade, pack_date";
            string line2 = "from assembly_status";
            string line3 = $"where pallet_nbr = '{pallet}'";
            string line4 = "order by pack_seq";

            string sql = string.Join("\n", line1, line2, line3, line4);
            return QueryMes(sql);
        }

        #endregion
        #region 储位管理
        public List<object> StorageLocationSls()
        {
            List<object> query = QueryMes(@"
select a.id as slid, a.locationname as slname, a.stockid as sid, b.name as sname, a.*
from wh.dbo.tstoragelocation a
left join wh.dbo.tstock b on a.stockid = b. id
where b.type = '成品仓'  and a.Status!=9
order by sname, slname
");
            var list = new List<object>(query.Count);
            foreach(dynamic x in query)
            {
                if(!(x.deleted is long && x.deleted == 1)) { list.Add(x); }
            }
            return list;
        }
        #endregion

        #region 仓库管理
        public List<object> ListTStock()
        {
            return QueryMes("select * from wh.dbo.tstock where Status = '1' order by name asc");
        }
        #endregion

        /// <summary>
        /// 叫车时间查询，组成 packno → deliverytime 的哈希表。
        /// </summary>
        public Dictionary<string, object> AllDeliveryTime()
        {
            List<object> query = QueryMes("select palletno, createtime, convert(varchar(100), createtime, 20) as deliverytime from wh.dbo.tstockoutlog where stockouttype = 1");
            Dictionary<string, object> dictionary = new Dictionary<string, object>(query.Count);
            foreach(dynamic q in query)
            {
                var packno = q.palletno;
                var deliverytime = q.deliverytime;
                if(!string.IsNullOrEmpty(packno) && !dictionary.ContainsKey(packno)) { dictionary.Add(packno, deliverytime); }
            }
            return dictionary;
        }

        /// <summary>
        /// 应出库单查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public List<object> StorageApplied(WarehouseOutModel input)
        {
            string where = string.Empty;
            if (!string.IsNullOrEmpty(input.palletno))
            {
                where += " and pallet like '%" + input.palletno.Escape() + "%' ";
            }
            if (!string.IsNullOrEmpty(input.inboundDate) && !string.IsNullOrEmpty(input.outboundDate))
            {
                where += "  and a.createtime >= '" + input.inboundDate.Escape() + "' and a.createtime <= '" + input.outboundDate.Escape() + "'";
            }
            return QueryMes(@"
select
  b.status as _apply, c.status as _in, d.stockouttype as _out,
  a.applyid, a.status, a.createuser, CONVERT(varchar(120),a.createtime, 20) as createtime, a.shift_type,
  b.pallet, 
  e.pallet_nbr, e.pallet_qty, e.product_code, e.workorder, e.power_grade, e.final_grade, e.current_grade, e.final_grade,
  f.nickname, g.mod_spec_value,ds.source_desc as oemCustomer,
  h.Customer,g.family_code
from wh.dbo.tapplyidinfo a
left join (select applyid,pallet,status, max(id) as id from wh.dbo.tapplystoragein group by pallet,status,applyid) b on b.applyid = a.applyid
left join (select ins.* from(select palletno, max(id) as id from wh.dbo.tstockinlog group by palletno) ids left join wh.dbo.tstockinlog ins on ins.id = ids.id) c on b.pallet = c.palletno
left join wh.dbo.tstockoutlog d on d.stockinlogid = c.id
left join mes_main.dbo.pack_pallets e on b.pallet = e.pallet_nbr
left join mes_auth.dbo.df_user f on a.createuser = f.username
LEFT JOIN mes_main.dbo.wo_mfg wm ON e.workorder=wm.workorder
LEFT JOIN mes_main.dbo.df_source ds ON wm.OEMcustomer=ds.source_value
left join mes_main.dbo.config_products g on e.product_code = g.product_code
--LEFT JOIN (select distinct Customer,ProductCode from mes_main.dbo.OrderData) h on h.ProductCode = g.product_code
LEFT JOIN (select distinct Customer,SaleOrder from mes_main.dbo.OrderData) h on h.SaleOrder = wm.sale_order

where --b.status = 1 and 
(c.status is null or c.status < 0 or c.status > 4)
and (d.stockouttype is null or d.stockouttype = 2)
and e.pallet_nbr is not null " + where + @" order by a.createtime desc, b.id desc ");
        }

        /// <summary>
        /// 按柜号统计托盘组件数量
        /// </summary>
        /// <returns></returns>
        public WorkOrderContainerno[] NumByContainer()
        {
            var sql = @"
select c.containerno,sum(p.pallet_qty) counts  from wh.[dbo].[tcontainerpallet]  c
left join mes_main.dbo.pack_pallets p on c.palletno=p.pallet_nbr
group by c.containerno
";
            using (var dao = Dao.MesMain())
            {
                return dao.Query<WorkOrderContainerno>(sql);
            }
        }
    }
}
