/*
 * Runs report queries against the MES database and returns rows as dynamic objects. Query2 fetches
 * one serial number's base report row through SQL built by ReportDal, then adds lamination and
 * withstand-voltage test data from secondary tables, trying a fallback table whenever the first
 * lookup returns false. Query3 runs a KPI stored procedure and QueryImage runs an image query. The
 * private helpers pivot per-part material attributes for cell, EVA, glass, backsheet, busbar and
 * frame parts.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using SelvaNor.DAL;
using System.Data.SqlClient;
using One;
using Warehouse.Models;
using Apewer;

namespace Warehouse.DAL.YL
{
    public partial class DataQueryDal
    {
        public List<dynamic> Query2(string serialnum)
        {
            var context = new mesModel();
            return context.UseSource(source=> {
                var _reportdal = new ReportDal();
                var s = "";
                // When the profile name equals the literal compared here, the QuerySql2forZR
                // variant of the base query is used; any other profile uses QuerySql2.
                if (OneProgram.ProfileName == "瞩日")
                {
                    s = _reportdal.QuerySql2forZR(serialnum);
                }
                else
                {
                    s = _reportdal.QuerySql2(serialnum);
                }
                var li = context.DynamicListFromSql(s);
                // With no rows, the empty list is returned as is and no secondary lookups run.
                if (li.Count < 1)
                {
                    return li;
                }
                var data = li[0];
                // Doubling single quotes lets the serial sit inside the quoted SQL literals below,
                // e.g. AB'12 becomes AB''12; a null serial stays null and concatenates as an empty
                // string.
                var safeSerial = serialnum?.Replace("'", "''");
                if (data == null)
                {
                    return new List<dynamic>();
                }
                else
                {
                    // Only the first row is enriched; if SetLaminate returns false, the same
                    // lookup runs against the LaminatorData table.
                    var se = "select top 1 * from mes_level2_iface.dbo.laminate where lotnumber = '" + safeSerial + "'";
                    if (!SetLaminate(data, source, se))
                    {
                        var se2 = "select top(1) * FROM [EAPinformation].[dbo].[LaminatorData] where LotNumber = '" + safeSerial + "'";
                        SetLaminate(data, source, se2);
                    }
                }

                    // An exception from these test lookups is caught and discarded, so the row is
                    // still returned with whatever was set before it.
                    try
                {
                    // ROW_NUMBER partitioned by barcode and ordered by create_time descending
                    // numbers each barcode's newest test as 1, so this picks only the latest
                    // withstand-voltage result for the serial.
                    var se2 = @"SELECT top 1 * FROM (
                                      SELECT  barcode 组件编号, create_time 耐压测试时间,line_no 耐压测试机台名称, result 耐压测试结果,
	                                  ROW_NUMBER() OVER(PARTITION BY barcode ORDER BY create_time desc) AS rowNum
                                      FROM mes_level2_iface.dbo.YD9860_Data) kk
                                      where kk.rowNum = 1 AND kk.组件编号 = '" + safeSerial + "'";
                    // If the YD9860_Data lookup returns false, the same latest-result query runs
                    // against PVM_Data.
                    if (!SetCompression(data, source, se2))
                    {
                        var se3 = @"SELECT top 1 * FROM (
                                      SELECT  barcode 组件编号, create_time 耐压测试时间,line_no 耐压测试机台名称, result 耐压测试结果,
	                                  ROW_NUMBER() OVER(PARTITION BY barcode ORDER BY create_time desc) AS rowNum
                                      FROM mes_level2_iface.dbo.PVM_Data) kk
                                      where kk.rowNum = 1 AND kk.组件编号 = '" + safeSerial + "'";
                        SetCompression(data, source, se3);
                    }
                }
                catch (Exception)
                {
                }
               
                return li;
            });
        }

        public List<dynamic> Query3(string bt)
        {
            using (var context = new mesModel())
            {
                var _reportdal = new ReportDal();
             

                string s = "exec mes_main.[dbo].[sp_report_productKPI]";
                // A null or empty bt passes N''; otherwise bt becomes a Unicode literal with its
                // quotes doubled, e.g. x'y gives @v_time =N'x''y'.
                s += string.IsNullOrEmpty(bt) ? " @v_time=N''" : string.Format(" @v_time ={0}", "N'" + bt.Replace("'", "''") + "'");


                return context.DynamicListFromSql(s).ToList();

            }
        }


        public List<dynamic> QueryImage(string serialnum, string processcode)
        {
            using (mesModel context = new mesModel())
            {
              
                ReportDal _reportdal = new ReportDal();
                string sql = _reportdal.QueryImageSql(serialnum, processcode);
                return context.DynamicListFromSql(sql).ToList();
            }
        }

        /// <summary>
        /// Pivots config_mat_attr into one row per CELL part number: each MAX(CASE ...) picks that
        /// attribute's value, and a part lacking the attribute gets '' because every non-matching
        /// row contributes ''.
        /// </summary>
        private static Dictionary<string, TextSet> CellAttrs()
        {
            return Attrs(@"
SELECT part_nbr,
    MAX(CASE WHEN attr_code = 'crys_type' THEN attr_value ELSE '' END) AS 电池种类,
    MAX(CASE WHEN attr_code = 'cell_eff' THEN attr_value ELSE '' END) AS 电池片效率,
    MAX(CASE WHEN attr_code = 'cell_grade' THEN attr_value ELSE '' END) AS 片源档位,
	MAX(CASE WHEN attr_code = 'cell_color' THEN attr_value ELSE '' END) AS 片源颜色,
	MAX(CASE WHEN attr_code = 'cell_size' THEN attr_value ELSE '' END) AS 电池尺寸,
	MAX(CASE WHEN attr_code = 'cell_uop' THEN attr_value ELSE '' END) AS 单片功率
FROM mes_main.dbo.config_mat_attr 
WHERE part_type = 'CELL' 
GROUP BY part_nbr
");
        }

        /// <summary>
        /// Same pivot as CellAttrs, but with one column: EVA length here, and glass, backsheet,
        /// busbar and frame size in the helpers that follow.
        /// </summary>
        private static Dictionary<string, TextSet> EvaAttrs()
        {
            return Attrs(@"
SELECT part_nbr, MAX(CASE WHEN attr_code = 'eva_length' THEN attr_value ELSE '' END) AS 普通EVA规格
FROM mes_main.dbo.config_mat_attr
WHERE part_type = 'EVA' 
GROUP BY part_nbr
");
        }
        private static Dictionary<string, TextSet> GlassAttrs()
        {
            return Attrs(@"
SELECT part_nbr, MAX(CASE WHEN attr_code = 'glass_size' THEN attr_value ELSE '' END) AS 玻璃规格
FROM mes_main.dbo.config_mat_attr 
WHERE part_type = 'GLASS' 
GROUP BY part_nbr
");
        }
        private static Dictionary<string, TextSet> BksheetAttrs()
        {
            return Attrs(@"
SELECT part_nbr, MAX(CASE WHEN attr_code = 'bks_size' THEN attr_value ELSE '' END) AS 背板规格
FROM mes_main.dbo.config_mat_attr
WHERE part_type = 'BKSHEET'
GROUP BY part_nbr
");
        }
        private static Dictionary<string, TextSet> HuiliuAttrs()
        {
            return Attrs(@"
SELECT part_nbr, MAX(CASE WHEN attr_code = 'huiliu_type' THEN attr_value ELSE '' END) AS 汇流条规格
FROM mes_main.dbo.config_mat_attr
WHERE part_type = 'HUILIU'
GROUP BY part_nbr
            ");
        }
        private static Dictionary<string, TextSet> LframeAttrs()
        {
            return Attrs(@"
SELECT part_nbr, MAX(CASE WHEN attr_code = 'frame_size' THEN attr_value ELSE '' END) AS 型材规格
FROM mes_main.dbo.config_mat_attr
WHERE part_type = 'LFRAME'
GROUP BY part_nbr
");
        }
    }


}
