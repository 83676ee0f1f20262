/*
 * Reads inspection data for one product serial. Each DataTable method gets its query text from the
 * matching SQL builder and runs it through dbhelp.ExecuteDataTable with no parameters. The serial
 * is therefore written into the SQL string itself, after EscapeSqlLiteral has doubled its single
 * quotes. The builders are public, so a caller can get the same query text without running it.
 */
using System;
using System.Data;
using System.Linq;

namespace Warehouse.DAL.AppDal
{
    /// <summary>
    /// 外观工序数据操作类
    /// </summary>
    public partial class ModuleInfoCheckDal
    {
        /// <summary>
        /// 获取QC记录数据
        /// </summary>
        /// <param name="serial">序列号</param>
        public DataTable QCrecordDT(string serial)
        {
            return dbhelp.ExecuteDataTable(SeachQCrecordSql(serial), null);
        }

        /// <summary>
        /// 获取QC记录数据
        /// </summary>
        /// <param name="serial">序列号</param>
        public string SeachQCrecordSql(string serial)
        {
            // ROW_NUMBER ordered by create_date numbers the rows 1, 2, 3 in time order, matching
            // the outer ORDER BY, so id is each visit's position in the serial's history.
            string sql = @"
                          select ROW_NUMBER() OVER(ORDER BY create_date) id,create_date,serial_status,operator
                          from [mes_main].[dbo].[qc_visit]
                          where serial_nbr = '" + EscapeSqlLiteral(serial) + "' order by create_date";
            return sql;
        }

        /// <summary>
        /// 获取缺陷记录
        /// </summary>
        /// <param name="serial">序列号</param>
        /// <returns>缺陷记录结果集</returns>
        public DataTable DefectRecordDT(string serial)
        {
            return dbhelp.ExecuteDataTable(SeachDefectRecordSql(serial), null);
        }

        /// <summary>
        /// 获取缺陷记录
        /// </summary>
        /// <param name="serial">序列号</param>
        /// <returns>缺陷记录sql</returns>
        public string SeachDefectRecordSql(string serial)
        {
            // The left joins keep a defect whose type or group is missing from configuration. That
            // defect still comes back, with null description columns, instead of being dropped.
            string sql = @"
                      select ROW_NUMBER() OVER(ORDER BY create_date) id,a.wks_id,c.defect_group_desc,b.defect_type_desc,a.defect_position
                      from [mes_main].[dbo].[defects] a
                      left join mes_main.dbo.config_defect_type b
                      on a.defect_type_id = b.defect_type_id
                      left join mes_main.dbo.config_defect_group c
                      on b.defect_group_id = c.defect_group_id
                      where serial_nbr = '" + EscapeSqlLiteral(serial) + "' order by a.create_date";
            return sql;
        }

        /// <summary>
        /// 获取外观等级(用于外观判定)
        /// </summary>
        /// <param name="serial">产品序列号</param>
        /// <returns>外观等级结果集</returns>
        public DataTable exteriorGradeSqlDT(string serial)
        {
            return dbhelp.ExecuteDataTable(ExteriorGradeSql(serial), null);
        }


        /// <summary>
        /// 获取外观等级(用于外观判定)
        /// </summary>
        /// <param name="serial">产品序列号</param>
        /// <returns>外观等级sql</returns>
        public string ExteriorGradeSql(string serial)
        {
            // Grades come from the customer on the serial's work order. DISTINCT keeps one row per
            // grade, and the same grade fills both the text and value columns. If the serial is in
            // assembly_status but no work order or grade configuration matches, the left joins
            // yield a single row with a null grade.
            string sql = @"
                  select distinct c.exterior_grade text,c.exterior_grade value
                  from [mes_main].[dbo].[assembly_status] a
                  left join mes_main.dbo.wo_mfg b
                  on a.workorder = b.workorder
                  left join mes_main.dbo.config_finalgrade c
                  on b.customer = c.customer
                  where a.serial_nbr = '" + EscapeSqlLiteral(serial) + "'";
            return sql;
        }

        /// <summary>
        /// 获取放行记录
        /// </summary>
        /// <param name="serial">产品序列号</param>
        /// <param name="info">查询条件</param>
        public DataTable ReleaseDT(string serial, dynamic info)
        {
            // ReleaseSql builds the query from both the serial and the dynamic info conditions.
            return dbhelp.ExecuteDataTable(ReleaseSql(serial, info), null);
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Null becomes an empty string, and each single quote is doubled so the value stays
            // inside its SQL literal; for example, AB'12 becomes AB''12.
            return (value ?? string.Empty).Replace("'", "''");
        }
    }
}
