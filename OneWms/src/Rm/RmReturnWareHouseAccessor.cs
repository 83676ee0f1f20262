/*
 * Lists material batches with Status 5 whose stock quantity still equals their original received
 * quantity, joined with material, type, stock, location and unit names for paged display. Optional
 * filters on stock, location, material code and order number are appended to the SQL text. The
 * whole result is read, then sorted and paged in memory, with the total taken before paging.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmReturnWareHouseAccessor : RmAccessorBase
    {
        public RmReturnWareHouseAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {
        }
        public RmReturnWareHouseAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
        {
        }

        /// <summary>
        /// Besides doubling single quotes, this strips carriage returns and line feeds, so an
        /// escaped value always stays on one line of the query.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''").Replace("\r", "").Replace("\n", "");
        }

        public PageItem<RReturnWareHouseModel> GetReturnWareHousePage(string whName, string location, string code, string po, int page, int size)
        {
            // distinct removes the duplicate rows that the u1 and u2 joins produce when several
            // rm_options rows share one Code. SuppliersName is always returned as an empty string.
            var sql = @"select distinct  A._key Id, A.Number, A.MaterialTypeId, A.ReceiveNum, A.SupplierBatchNumber, A.SupplierId,A.AgentSupplierId, A.FormerReceiveNum, A.Status, A.StockId, A.LocationId, B.Code, B.Description, C.Name MaterialTypeName, '' SuppliersName, E.Name StockName, F.LocationName, H.Name UnitName, 
                           a.WarehousingTime  EnterTime, B.vchangerate,u1.Remark as cunit,u2.Remark as castunit,c.Code as mCode
                            from rm_material_batch A
                            left join rm_material B on A.MaterialCode = B.Code and B.Status = 1
                            left join rm_material_type C on A.MaterialTypeId = C._key and C.Status = 1
                            left join rm_stock E on A.StockId = E._key and E.Status = 1
                            left join rm_stock_location F on A.LocationId = F._key and F.Status = 1
                            left join rm_options G on B.Unit = G._key and G.Status = 1
                            left join [rm_options] u1 on u1.Code = B.cunitid
                            left join [rm_options] u2 on u2.Code = B.castunitid
                            left join rm_options_type H on G.Type = H._key and H._flag = 1
                            --left join [rm_material_process_log] mpl on  A.Number = mpl.Number and mpl.Status = 0
                            --left join(select DISTINCT Number, CreateTime from [rm_material_process_log] where Status = 0) mpl on A.Number = mpl.Number
                            where A.Status = 5 
                            and A.StockNum=A.FormerReceiveNum  --批次数量完整
                            ";
            // The literal text "undefined" is treated like an empty filter for stock, location and
            // code, but not for po.
            if (!string.IsNullOrEmpty(whName) && !whName.Equals("undefined"))
            {
                sql += "and A.StockId = '" + Escape(whName) + "'";
            }
            if (!string.IsNullOrEmpty(location) && !location.Equals("undefined"))
            {
                sql += "and A.LocationId = '" + Escape(location) + "'";
            }
            if (!string.IsNullOrEmpty(code) && !code.Equals("undefined"))
            {
                // code and po match anywhere in the value, e.g. code 12 finds 0012 and 1234.
                sql += "and A.MaterialCode like '%" + Escape(code) + "%' ";
            }
            if (!string.IsNullOrEmpty(po))
            {
                sql += "and A.Number like '%" + Escape(po) + "%' ";
            }
            sql += "--order by mpl.CreateTime desc ";
            var results = new PageItem<RReturnWareHouseModel>();
            using (var q = Query(sql.ToString()))
            {
                // Rows are sorted by Id before paging so each page is a fixed slice: page 2 with
                // size 10 returns rows 11 to 20. Total is the count of all matching rows, not of
                // the page.
                var reaults = q.Fill<RReturnWareHouseModel>().OrderBy(s => s.Id).Skip((page - 1) * size).Take(size).OrderBy(s => s.Id).ToList();
                results.Total = q.Rows;
                results.DataList = reaults;
                results.Page = page;
                results.PageSize = size;
                return results;
            }
        }
    }
}
