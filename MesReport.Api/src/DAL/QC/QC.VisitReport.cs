/*
 * Builds a QC patrol-inspection report by assembling one SQL query and returning its rows as a
 * list of objects. Optional area, line and work-order filters, plus a required time range, are
 * taken from the dynamic model and appended as extra WHERE conditions. The query lists each
 * re-inspected module with its current and original EL and exterior grades, its reviewer and time,
 * and its defects. Each grade pair is then mapped to a final grade through the grade configuration
 * table.
 */
using One;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.QC
{
    public partial class QC
    {


        //获取QC巡检报表
        public List<object> QCVisitReport(dynamic model)
        {
            // The context is disposed when this block ends, so the rows are materialised with
            // ToList before returning.
            using (var context = new mesModel())
            {
                // Collects the optional conditions, each starting with AND, for insertion after
                // the fixed WHERE clauses of the inner query.
                var ssql = string.Empty;

                // Area
                if (!string.IsNullOrEmpty(model.WorkShop))
                {
                    // Single quotes in the input are doubled so the value stays inside its SQL
                    // string literal.
                    ssql += string.Format(" AND b.area_code = '{0}'", ((string)model.WorkShop).Replace("'", "''"));
                }

                // 线别筛选
                if (!string.IsNullOrEmpty(model.Line))
                {
                    ssql += string.Format(" AND b.line_id = '{0}'", ((string)model.Line).Replace("'", "''"));
                }

                // WO筛选
                if (!string.IsNullOrEmpty(model.WorkOrder))
                {
                    ssql += string.Format(" AND a.schedule_nbr = '{0}'", ((string)model.WorkOrder).Replace("'", "''"));
                }

                // Both bounds must be non-empty; if either is missing, no query is run.
                if (!string.IsNullOrEmpty(model.TestTimeBegin) && !string.IsNullOrEmpty(model.TestTimeEnd))
                {
                    // The range is half-open: rows created exactly at the end time are left out,
                    // so a full day needs the next day's start as its end.
                    ssql += string.Format(@"AND a.create_date >= '{0}' 
                                AND a.create_date < '{1}' ", ((string)model.TestTimeBegin).Replace("'", "''"), ((string)model.TestTimeEnd).Replace("'", "''"));
                }
                else
                {
                    throw new Exception("请输入时间范围！");
                }


                // Inner query: 'RL' visits outside 'QEL' workstations, with one row per defect.
                // Grades missing on the visit fall back to the assembly status. Original grades
                // come from the 'H' visit with the same UniqueId. The outer joins i and k give the
                // final grade for the current and the original pair; the result is null when a
                // pair has no configured match.
                var mysql = $@"SELECT 
                                x.*, 
                                i.final_grade AS final_grade_en, 
                                k.final_grade AS final_grade_be 
                            FROM 
                            (
                                SELECT DISTINCT 
                                    a.serial_nbr AS 组件序列号, 
                                    ISNULL(a.el_grade, e.el_grade) AS el_grade,
                                    ISNULL(a.exterior_grade, e.exterior_grade) AS exterior_grade,
                                    ISNULL(aa.original_el_grade, e.el_grade) AS original_el_grade,
                                    ISNULL(aa.original_exterior_grade, e.exterior_grade) AS original_exterior_grade,
                                    a.operator AS 评审人,
                                    a.create_date AS 评审时间,
                                    h.defect_group_desc AS 不良大类,
                                    g.defect_type_desc AS 不良项,
                                    f.defect_position AS 不良位置,
                                    a.UniqueId
                                FROM 
                                    qc_visit a
                                LEFT JOIN 
                                    config_workstation b ON a.wks_id = b.wks_id
                                LEFT JOIN 
                                    assembly_status e ON a.serial_nbr = e.serial_nbr
                                LEFT JOIN 
                                    defects f ON a.UniqueId = f.UniqueId
                                LEFT JOIN 
                                    config_defect_type g ON f.defect_type_id = g.defect_type_id
                                LEFT JOIN 
                                    config_defect_group h ON g.defect_group_id = h.defect_group_id
                                LEFT JOIN 
                                    qc_visit aa ON aa.UniqueId = a.UniqueId AND aa.visit_type IN ('H')
                                WHERE 
                                    a.visit_type IN ('RL')
                                    AND b.process_code != 'QEL'
                                    {ssql}
                            ) x 
                            LEFT JOIN 
                                qc_visit c ON x.UniqueId = c.UniqueId AND c.visit_type IN ('H')
                            LEFT JOIN 
                                config_finalgrade i ON i.el_grade = x.el_grade AND i.exterior_grade = x.exterior_grade
                            LEFT JOIN 
                                config_finalgrade k ON k.el_grade = x.original_el_grade AND k.exterior_grade = x.original_exterior_grade;
                            ";



                return context.DynamicListFromSql(mysql, null).ToList();
            }
        }
    }


}
