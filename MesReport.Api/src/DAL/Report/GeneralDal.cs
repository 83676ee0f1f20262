/*
 * Supplies option lists for report filters: work orders, cell suppliers, module specifications,
 * production lines, defect groups, defect types and IV test return values. Each method builds one
 * SQL string, opens a mesModel for that call and returns the rows as dynamic objects. Only the
 * work order and line lists take a filter, an area code that is skipped when null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Warehouse.DAL.Report
{
    public class GeneralDal
    {
        /// <summary>
        /// 工单下拉列表
        /// </summary>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public List<object> GetWoList(string areaCode)
        {
            string sql = $"select * from mes_main.dbo.wo_mfg where 1 = 1";
            if (!string.IsNullOrEmpty(areaCode))
            {
                // Quotes in areaCode are doubled before it goes into the literal.
                sql += $" and area_code = '{areaCode.Replace("'", "''")}'";
            }
            // The newest work orders come first, by create_date.
            sql = sql + "order by create_date desc";
            using (mesModel dao = new mesModel())
            {
                return dao.DynamicListFromSql(sql).ToList();
            }                       
        }

        /// <summary>
        /// 原材料的来料厂家
        /// </summary>
        /// <returns></returns>
        public List<object> GetSupplierList ()
        {
            // Lists each distinct supplier code of CELL parts, with its description left-joined
            // from master_supplier, so a code missing there still appears with a null description.
            // trace_componnet_lot has no database prefix, so it resolves in the connection's
            // default database.
            string sql = $@"select distinct A.supplier_code, B.descriptions from trace_componnet_lot A 
                    left join mes_level4_iface.dbo.master_supplier B on A.supplier_code = B.supplier_code where A.part_type = 'CELL'";
            using(mesModel dao = new mesModel())
            {
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 组件规格
        /// </summary>
        /// <returns></returns>
        public List<object> GetSizeList()
        {
            // Reads module specification names from the df_source rows whose group is 组件规格.
            string sql = $"select source_desc from df_source where source_group_desc = '组件规格'";
            using (mesModel dao = new mesModel())
            {
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 产线下拉列表
        /// </summary>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public List<object> GetLines (string areaCode)
        {
            string sql = $"select * from mes_main.dbo.df_lines where active_flag = 1";
            if (!string.IsNullOrEmpty(areaCode))
            {
                // Only active lines are listed, narrowed to one area when one is given; quotes are
                // doubled here as well.
                sql = sql + $" and area_code = '{areaCode.Replace("'", "''")}'";
            }
            using (mesModel dao = new mesModel())
            {
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 失效分类
        /// </summary>
        /// <returns></returns>
        public List<object> GetDefectGroup()
        {
            // Only active defect groups are returned, with every column.
            string sql = $"select * from mes_main.dbo.config_defect_group where active_flag = 1";
            using (mesModel dao = new mesModel())
            {
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 原因分类
        /// </summary>
        /// <returns></returns>
        public List<object> GetDefectType()
        {
            // Only active defect types are returned, with every column.
            string sql = $"select * from mes_main.dbo.config_defect_type where active_flag = 1";
            using(mesModel dao = new mesModel())
            {
                return dao.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// 返回值（IV测试）
        /// </summary>
        /// <returns></returns>
        public List<object> GetReturnvalueList()
        {
            // Lists each distinct return_value from separator_request_log once, leaving out null,
            // empty and -1.
            string sql = $@"
                    SELECT DISTINCT
                    [return_value]
                    FROM[mes_level2_iface].[dbo].[separator_request_log]
                    WHERE return_value IS NOT NULL AND return_value <> '' AND return_value <> -1
                    ";
            using (mesModel dao = new mesModel())
            {
                return dao.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
