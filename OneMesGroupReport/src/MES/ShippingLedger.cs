/*
 * Builds the shipping ledger for one factory. The warehouse database yields pairs of shipped
 * container and pallet. For each container, the aggregation database then counts the modules on
 * its pallets, grouped by work order, product and material attributes. Execute goes through the
 * generic base Standard, which hands the Condition and Factory to the private Standard. Factory
 * aliases, container numbers, pallet numbers and work orders are written into the SQL text as
 * quoted literals after Escape.
 */
using System;
using System.Collections.Generic;
using Apewer.Source;
using System.Linq;
using Apewer;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 出货台账
    /// </summary>
    [TemplateAttribute("出货台账", "/report/mes/lp/ShippingLedger")]
    public sealed class 出货台账 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The connector yields no connection when either database name is empty. Otherwise it
        /// connects to the warehouse source, but the callback ignores that db and opens its own
        /// connections through Poly.GetSource.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(f, x), f => f.WhDB.IsEmpty() || f.PolyDB.IsEmpty() ? null : Poly.GetSource(f.WhDB).Connect());

        /// <summary>
        /// 从成品仓库取已出货的柜与托盘，再按柜从聚合库汇总各柜托盘内的组件。
        /// </summary>
        private List<Row> Standard(Factory factory, Condition condition)
        {
            // Rows from all containers are appended in container order. Containers with no
            // matching pallets contribute nothing.
            var rows = new List<Row>();
            var containers = GetContainerList(factory, Poly.GetSource(factory.WhDB), condition);
            foreach (var container in containers.GroupBy(x => x.container_nbr))
            {
                // A container holding pallets P1 and P2 gives "P1,P2". GetSerials splits this
                // string again with SplitValues and quotes each value, which gives in ('P1','P2').
                var pallets = string.Join(",", container.Select(x => x.pallet_nbr));
                // One aggregation query is run per container, so the query count grows with the
                // number of shipped containers.
                rows.AddRange(GetSerials(factory, container.Key, pallets, Poly.GetSource(factory.PolyDB), condition));
            }
            return rows;
        }

        /// <summary>
        /// Returns one ContainerModel per pallet and container pair found in the warehouse
        /// database. Each pair carries the factory alias as a literal column.
        /// </summary>
        private List<ContainerModel> GetContainerList(Factory factory, Source source, Condition condition)
        {
            List<ContainerModel> list = new List<ContainerModel>();
            // Only containers with status 3 whose combined pallets have status 9 are returned; the
            // group by removes duplicate pallet and container pairs produced by the log join.
            string commandText = @"
                    select '" + Escape(factory.Alias) + @"' as factory_alias,
                    d.pallet_nbr,
                    b.code as container_nbr
                    FROM wh_container b
                    inner join wh_model_log a on b.code = a._head
                    left join wh_combine c on c.container_key = b._key and c._flag = 1
                    left join wh_pack_pallets d on d._key = c.pallet_key and d._flag = 1
                    left join wh_delivery_batch f on b.batch_key = f._key
                    where a._model='container' --and a._action ='柜设置状态' and a._status=3
                    and b.status = 3 and d.status = 9 group by d.pallet_nbr,b.code ";


            // The connection is disposed when the block ends, after the rows have been copied into
            // the list.
            using (var client = source.Connect())
            {
                var rows = client.Query<ContainerModel>(commandText);
                list.AddRange(rows);
            }
            return list;
        }

        /// <summary>
        /// Counts the modules on the given pallets and labels every result row with the container
        /// number and factory alias. When WorkOrders is set, it also restricts the count to those
        /// work orders.
        /// </summary>
        private List<Row> GetSerials(Factory factory, string contain, string strpalletlist, Source source, Condition condition)
        {
            var strwork = string.Empty;
            // WorkOrders is a single delimited string; it is split into values that are escaped
            // and quoted one by one.
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                // Values W1 and O'K become " and a.wo_code IN ('W1','O''K')". An empty or null
                // WorkOrders adds no filter.
                strwork += " and a.wo_code  IN (" + string.Format("'{0}'", string.Join("','", condition.WorkOrders.SplitValues().Select(v => Escape(v)))) + ")";

            }

            List<Row> list = new List<Row>();
            // Modules are counted per distinct combination of work order, product and material
            // attributes, so one container can give several rows.
            string commandText = @"select  
              '" + Escape(factory.Alias) + @"' as factory_alias, --基地
               '" + Escape(contain) + @"' as container_nbr, --柜号
          Count(a.serial_nbr)  as serialnum, --数量
               a.wo_code,  --工单号
               a.prd_code, --产品编码
              a.serial_power, --功率档位
              a.cell_supdesc, --电池片厂家 
              a.cell_eff, --电池片效率
              a.glass2_spec, --背板规格
              a.eva_spec, --eva
             a.glass_supdesc, --玻璃厂商
             a.abglue_supdesc, --ab胶厂商
             a.lframe_supdesc, --型材(长)厂商
             a.hulian_supdesc, --焊带厂商
             a.jbox_spec, --接线盒规格
             b.prd_busbar, --栏线
             b.prd_spec --组件规格
             from serial  a
left join product b on  a.prd_code=b.prd_code 
      where 1=1  and a.pallet_nbr  in (" + string.Format("'{0}'", string.Join("','", strpalletlist.SplitValues().Select(v => Escape(v)))) + @")  " + strwork + @"
        group by 
               a.wo_code,  --工单号
               a.prd_code, --产品编码
              a.serial_power, --功率档位
              a.cell_supdesc, --电池片厂家 
              a.cell_eff, --电池片效率
              a.glass2_spec, --背板规格
              a.eva_spec, --eva
             a.glass_supdesc, --玻璃厂商
             a.abglue_supdesc, --ab胶厂商
             a.lframe_supdesc, --型材(长)厂商
             a.hulian_supdesc, --焊带厂商
             a.jbox_spec, --接线盒规格
             b.prd_busbar, --栏线
             b.prd_spec --组件规格
";
            // Query maps result columns to Row properties by name, so the SQL aliases must keep
            // matching the property names.
            using (var client = source.Connect())
            {
                var rows = client.Query<Row>(commandText);
                list.AddRange(rows);
            }


            return list;
        }

        /// <summary>
        /// Doubles single quotes for SQL literals; null passes through unchanged.
        /// </summary>
        private static string Escape(string text)
        {
            // "O'K" becomes "O''K", so the value stays inside its quoted SQL literal.
            if (text == null)
                return null;
            return text.Replace("'", "''");
        }

        /// <summary>
        /// The base Standard reads Profile through the selector. GetSerials reads WorkOrders as one
        /// delimited string.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string AreaCodes { get; set; }
            public string LineIds { get; set; }
            public string WorkOrders { get; set; }
        }

        /// <summary>
        /// Property names match the column aliases of the warehouse query, and rows are grouped by
        /// container_nbr.
        /// </summary>
        public class ContainerModel
        {
            public string factory_alias { get; set; }
            public string pallet_nbr { get; set; }
            public string container_nbr { get; set; }
        }

        public class SerialModel
        {
        }

        /// <summary>
        /// Each row is one container and attribute combination from the aggregation query. Its
        /// properties are filled by column name.
        /// </summary>
        public class Row
        {
            public string factory_alias { get; set; }
            public string wo_code { get; set; }
            public string prd_code { get; set; }
            public string container_nbr { get; set; }
            public string prd_spec { get; set; }
            public string prd_busbar { get; set; }
            public string serialnum { get; set; }
            public string serial_power { get; set; }
            public string serial_power_avg { get; set; }
            public string cell_supdesc { get; set; }
            public string cell_eff { get; set; }
            public string glass2_spec { get; set; }
            public string eva_spec { get; set; }
            public string glass_supdesc { get; set; }
            public string hulian_supdesc { get; set; }
            public string jbox_spec { get; set; }
            public string lframe_supdesc { get; set; }
            public string abglue_supdesc { get; set; }
        }
    }
}
