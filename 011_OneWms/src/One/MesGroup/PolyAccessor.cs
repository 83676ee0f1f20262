using Apewer;
using Apewer.Source;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup
{
    /// <summary>
    /// Reads work orders, their BOM and the workshop areas from the MES database of a factory
    /// (the factory's MesDB in mes_group), for the raw-material issues.
    /// </summary>
    public class PolyAccessor : IDisposable
    {
        public IDbClient Source { get; private set; }

        public PolyAccessor(string profile)
        {
            using (var poly = new Poly.Service())
            {
                var source = poly.GetFactoryDB(profile, "_mesdb");
                if (source == null) throw new ArgumentException("厂区 " + profile + " 没有 MES 数据库。");
                Source = source.Connect();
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

        public WoInfo GetWorkOrderBaseInfo(string workorder)
        {
            return Query<WoInfo>("select workorder, product_code, plan_qty, sale_order from wo_mfg where workorder = @workorder", new { workorder }).FirstOrDefault();
        }

        public List<WoInfo> GetWorkOrdersInfo(string[] workorders)
        {
            if (workorders == null || workorders.Length < 1) return new List<WoInfo>();
            var list = new List<WoInfo>();
            foreach (var workorder in workorders) list.AddRange(Query<WoInfo>("select workorder, product_code, plan_qty, sale_order from wo_mfg where workorder = @workorder", new { workorder }));
            return list;
        }

        /// <summary>The BOM lines of the work order's product.</summary>
        public List<BomInfo> GetWoEBom(string productCode, string workorder)
        {
            return Query<BomInfo>("select bom_part_nbr, part_type, serial_requirement, uom from wo_ebom where product_code = @productCode and workorder = @workorder", new { productCode, workorder }).ToList();
        }

        public List<RDfAreasModel> GetDfAreasList(string search)
        {
            return Query<RDfAreasModel>("select area_code, area_desc from df_areas where area_code like @search or area_desc like @search order by area_code", new { search = "%" + (search ?? "") + "%" }).ToList();
        }

        public List<object> GetWorkorderList(string areaCode, string search)
        {
            var sql = "select workorder, product_code from wo_mfg where area_code = @areaCode and workorder like @search order by workorder";
            using (var query = Source.Query(sql, new { areaCode, search = "%" + (search ?? "") + "%" }))
            {
                if (!query.Success) throw new SqlException(query);
                return query.Fill<WoInfo>().Cast<object>().ToList();
            }
        }
    }
}
