/*
 * Opens a plant's MES database through Poly.Service and runs read-only queries for raw material
 * issuing: work orders, work order BOM lines, active workshops and original batches. The
 * constructor resolves the connection for a profile and throws ArgumentException if none is
 * configured. Every query goes through the private Query helper, which throws SqlException on
 * failure instead of returning an empty result. Dispose releases the connection.
 */
using Apewer;
using Apewer.Source;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup
{
    /// <summary>
    /// 读取厂区 MES 数据库（mes_group 中厂区的 MesDB）：工单（wo_mfg）、工单 BOM（config_bom_mfg）、车间（df_areas）和原始批次（batches_OriginBatches），供原材料发料使用。
    /// </summary>
    public class PolyAccessor : IDisposable
    {
        public IDbClient Source { get; private set; }

        public PolyAccessor(string profile)
        {
            // The Poly service is disposed right after the lookup. The returned client is kept,
            // and only Dispose releases it.
            using (var poly = new Poly.Service())
            {
                Source = poly.MesDB(profile);
                if (Source == null) throw new ArgumentException("厂区【" + profile + "】未配置 MES 数据库。");
            }
        }

        public void Dispose() => RuntimeUtility.Dispose(Source);

        T[] Query<T>(string sql, object parameters) where T : class, new()
        {
            using (var query = Source.Query(sql, parameters))
            {
                if (!query.Success) throw new SqlException(query);
                return query.Fill<T>();
            }
        }

        /// <summary>工单的产品、订单和计划数量；工单不存在时为 null。</summary>
        public WoInfo GetWorkOrderBaseInfo(string workorder)
        {
            return Query<WoInfo>("select workorder, product_code, sale_order, plan_qty from wo_mfg where workorder = @workorder", new { workorder }).FirstOrDefault();
        }

        public List<WoInfo> GetWorkOrdersInfo(string[] workorders)
        {
            var list = new List<WoInfo>();
            // A null array yields an empty list rather than an error.
            if (workorders == null) return list;
            // Distinct drops repeated order numbers, so ["W1","W1","W2"] runs two queries. An
            // order that does not exist simply adds no row.
            foreach (var workorder in workorders.Distinct()) list.AddRange(Query<WoInfo>("select workorder, product_code, sale_order, plan_qty from wo_mfg where workorder = @workorder", new { workorder }));
            return list;
        }

        /// <summary>工单 BOM 的物料行，物料描述取自主数据。</summary>
        public List<BomInfo> GetWoEBom(string productCode, string workorder)
        {
            // The left join reaches into the mes_level4_iface database. A line whose part has no
            // master row keeps a null bom_part_desc.
            var sql = @"select b.*, mp.descriptions as bom_part_desc from config_bom_mfg b
left join mes_level4_iface.dbo.master_part mp on b.bom_part_nbr = mp.bom_part_nbr
where b.product_code = @productCode and b.workorder = @workorder";
            return Query<BomInfo>(sql, new { productCode, workorder }).ToList();
        }

        /// <summary>启用的车间，按编码或描述模糊查找。</summary>
        public List<RDfAreasModel> GetDfAreasList(string search)
        {
            var sql = "select area_code, descriptions from df_areas where active_flag = 1 and (area_code like @search or descriptions like @search) order by area_code";
            // A null search becomes "%%", which matches any non-null code or description.
            return Query<RDfAreasModel>(sql, new { search = "%" + (search ?? "") + "%" }).ToList();
        }

        /// <summary>车间的工单，按工单号模糊查找。</summary>
        public List<object> GetWorkorderList(string areaCode, string search)
        {
            var sql = "select workorder, product_code, sale_order, plan_qty from wo_mfg where area_code = @areaCode and workorder like @search order by workorder";
            // The rows are cast to object, so callers receive WoInfo instances typed as object.
            return Query<WoInfo>(sql, new { areaCode, search = "%" + (search ?? "") + "%" }).Cast<object>().ToList();
        }

        /// <summary>MES 中的原始批次（母批）。</summary>
        public List<RMaterialBatch> getBtchInfo(string batchNo)
        {
            // The aliases rename MES columns to the RMaterialBatch property names Number,
            // MaterialCode and StockNum.
            var sql = "select orig_batch_nbr as Number, part_nbr as MaterialCode, surplus_qty as StockNum from batches_OriginBatches where orig_batch_nbr = @batchNo";
            return Query<RMaterialBatch>(sql, new { batchNo }).ToList();
        }
    }
}
