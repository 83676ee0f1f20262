/*
 * Serves line-position, defect-position, product cell-quantity and product-list reports. Most
 * methods get their SQL from ReportDal and return its rows unchanged. GetDefectPosition2 and both
 * cell-quantity methods build their own SQL. GetDefectPosition2 passes its filter values through a
 * parameter dictionary, while the cell-quantity methods write dates or the product code into the
 * SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL;
using Warehouse.Models;
using Warehouse.Models.SearchModel;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// Runs report queries whose SQL text comes from SelvaNor.DAL.ReportDal. Each call opens and
    /// disposes its own mesModel context.
    /// </summary>
    public class LinePositionsDal
    {
        /// <summary>
        /// The sale order and work order go to LinePositionsSql, and the resulting rows are
        /// returned unchanged.
        /// </summary>
        public List<object> LinePositions(string sale_order, string workorder)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = dal.LinePositionsSql(sale_order, workorder);
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }

        public List<string> GetDefectPosition(SearchModel search)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = dal.GetDefectPositions(search);
                // Only defect_position is kept from each row. OfType<string> drops values that are
                // not strings, such as DBNull for a NULL position.
                return db.DynamicListFromSql(sql).Select(x => ((dynamic)x).defect_position).OfType<string>().ToList();
            }
        }

        /// <summary>
        /// Returns the largest cell_qty among products that have defects in the optional date
        /// range.
        /// </summary>
        /// <summary>
        /// 不良位置：按不良时间、不良分组、不良类型、工序与车间筛选的不良的位置。
        /// </summary>
        public List<string> GetDefectPosition2(DefSearchModel2 search)
        {
            using (var db = new mesModel())
            {
                var ps = new Dictionary<string, object>();
                // The same ps dictionary that the And/AndIn helpers fill goes with the query
                // below, so these fragments must stay in the SQL that is run with this ps.
                var where = ps.And("a.create_date", ">=", "bt", search.startDate) + ps.And("a.create_date", "<=", "et", search.endDate)
                    + ps.AndIn("t.defect_group_id", "grp", search.defectGroupId) + ps.AndIn("a.defect_type_id", "type", search.defectTypeId)
                    + ps.AndIn("c.process_code", "proc", search.processCode) + ps.And("c.area_code", "=", "area", search.areaCode);
                // Rows with a NULL or empty defect_position are excluded before any filter
                // applies. The left joins keep defects that have no type or workstation row, but a
                // filter on a t or c column then drops them.
                string sql = @"select a.defect_position from mes_main.dbo.defects a
left join mes_main.dbo.config_defect_type t on t.defect_type_id = a.defect_type_id
left join mes_main.dbo.config_workstation c on c.wks_id = a.wks_id
where isnull(a.defect_position, '') <> ''" + where;
                return db.DynamicListFromSql(sql, ps).Select(x => ((dynamic)x).defect_position).OfType<string>().ToList();
            }
        }

        public int GetProductCellQty2(DefSearchModel2 search)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string sql = "SELECT max(c.cell_qty) as cell_qty FROM mes_main.dbo.defects a\r\n                            INNER JOIN mes_main.dbo.assembly_status b on b.serial_nbr = a.serial_nbr\r\n                            INNER JOIN mes_main.dbo.config_products c on c.product_code = b.product_code\r\n                            where 1=1";
                if (!string.IsNullOrEmpty(search.startDate))
                {
                    // Convert.ToDateTime parses the date using the current culture and rewrites it
                    // as yyyy-MM-dd HH:mm:ss. Text that cannot be parsed throws FormatException
                    // before any query runs.
                    sql = sql + " AND a.create_date >= '" + Convert.ToDateTime(search.startDate).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
                if (!string.IsNullOrEmpty(search.endDate))
                {
                    sql = sql + " AND a.create_date <= '" + Convert.ToDateTime(search.endDate).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
                var defPos = db.DynamicListFromSql(sql);
                int count = 0;
                // MAX over no matching rows still returns one row, holding NULL. That row also
                // falls back to the 144 default.
                object qty = defPos.Count() > 0 ? (object)((dynamic)defPos[0]).cell_qty : null;
                if (qty != null && !(qty is DBNull))
                {
                    // The dynamic value is assigned straight to int, so cell_qty has to come back
                    // as an integer type.
                    count = ((dynamic)defPos[0]).cell_qty;
                }
                else
                {
                    count = 144;
                }

                return count;
            }
        }

        public int GetProductCellQty(string productCode)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // Single quotes in the code are doubled so that the code stays one quoted literal.
                string sql = "select * from mes_main.dbo.config_products where product_code = '"+ (productCode == null ? productCode : productCode.Replace("'", "''")) +"'";
                var defPos = db.DynamicListFromSql(sql);
                int count = 0;
                // Only the first matching row is read. If no product matches, 0 is returned,
                // whereas GetProductCellQty2 falls back to 144.
                if (defPos.Count() > 0)
                {
                    count = ((dynamic)defPos[0]).cell_qty;
                }
                return count;
            }
        }
        public List<object> GetProductList()
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // The product-list SQL comes entirely from ReportDal, and its rows are returned
                // unchanged.
                string sql = dal.GetProductList();
                var a = db.DynamicListFromSql(sql);
                return a.ToList();
            }
        }
    }
}
