/*
 * Builds SQL Server report queries over module test data and returns the rows as dynamic lists
 * through mesModel.DynamicListFromSql. Two methods return IV test history joined with the module's
 * status, work order, material lots and cell power and efficiency. The other two return sample
 * retests set against IV results, and per-module EL pass and fail counts. Each method opens its
 * own mesModel in a using block and starts from a fixed query ending in "where 1=1", so any
 * optional filter can be appended as " and ...". Only QueryStockInfoByPalletNew passes values as
 * parameters; the others place filter text inline after EscapeSql.
 */
using One;
using One.MesMain;
using One.MesReport;
using System;
using System.Collections.Generic;

using System.Linq;
using Warehouse.WebApi.Model;

namespace Warehouse.DAL.MultipleTest
{
    public class MultipleTest
    {
        /// <summary>
        /// Reads begintime, endtime, workshop, workorder and serialno from a dynamic object through
        /// late binding, so each member must exist and be non-null before its ToString() check
        /// runs.
        /// </summary>
        public List<object> QueryStockInfoByPallet(dynamic para)
        {
            using (var db = new mesModel())
            {
                // iv_hist drives the query, and the left joins keep a test row even when the
                // module has no status, work order or basis record; those columns then come back
                // null. Cell power and efficiency are found through the cell part number in
                // assembly_basis.
                var sql = @"select 
      CONVERT(varchar(100),iv.[wks_visit_date], 120) as wks_visit_date/*测试时间*/
      ,iv.[serial_nbr] /*组件序列号*/
      ,iv.[wks_id]/*机台号*/
      ,ab.[workorder] as workorder/*工单号*/
      ,cmc.cell_uop/*电池片功率*/
      ,cmc.cell_eff/*电池片效率*/
      ,iv.[pmax]
      ,iv.[voc]
      ,iv.[isc]
      ,iv.[ff]
      ,iv.[vpm]
      ,iv.[ipm]
      ,iv.[rs]
      ,iv.[rsh]
      ,iv.[eff]
      ,iv.[env_temp]
      ,iv.[surf_temp]
      ,iv.[temp]
      ,iv.[ivfile_path] 
      ,ab.[product_code]/*组件类型*/
      ,ab.[cell_part_nbr]/*电池料号*/
      ,ab.[cell_lot_nbr]/*电池批号*/
      ,ab.[cell_supplier_code]/*电池供应商*/
      ,ab.[glass_part_nbr]/*玻璃料号*/
      ,ab.[glass_supplier_code]/*玻璃供应商*/
      ,ab.[glass_lot_nbr]/*电池批号*/
      ,ab.[eva_part_nbr]/*EVA料号*/
      ,ab.[eva_supplier_code]/*EVA供应商*/
      ,ab.[eva_lot_nbr]/*EVA批号*/
      ,ab.[bks_part_nbr]/*背板料号*/
      ,ab.[bks_supplier_code]/*背板供应商*/
      ,ab.[bks_lot_nbr]/*背板批号*/
      ,ab.[frame_part_nbr]/*型材料号*/
      ,ab.[frame_supplier_code]/*型材供应商*/
      ,ab.[frame_lot_nbr]/*型材批号*/
      ,ab.[jbox_part_nbr]/*接线盒料号*/
      ,ab.[jbox_supplier_code]/*接线盒供应商*/
      ,ab.[jbox_lot_nbr]/*接线盒批号*/
      ,ab.[huiliu_part_nbr]
      ,ab.[huiliu_supplier_code]
      ,ab.[huiliu_lot_nbr]
      ,ab.[hulian_part_nbr]
      ,ab.[hulian_supplier_code]
      ,ab.[hulian_lot_nbr]
      ,sm.el_grade

	  from mes_level2_iface.dbo.iv_hist iv 
	  left join  [mes_main].[dbo].[assembly_status] sm on iv.serial_nbr = sm.serial_nbr
	  left join mes_main.dbo.wo_mfg wm on sm.workorder = wm.workorder
	  left join [mes_main].[dbo].[assembly_basis] ab on ab.serial_nbr=sm.serial_nbr
	  left join [mes_main].[dbo].[config_mat_cell]cmc on ab.cell_part_nbr=cmc.[part_nbr]
	  where 1=1 ";
                // Only begintime decides whether the range is added; endtime is then appended with
                // it, so callers must send both together.
                if (!string.IsNullOrEmpty(para.begintime.ToString()))  // 过滤时间区间 start
                {
                    sql += "and iv.wks_visit_date >= '" + EscapeSql(Convert.ToString(para.begintime)) + "'";
                    sql += "and iv.wks_visit_date <= '" + EscapeSql(Convert.ToString(para.endtime)) + "'";
                }
                // The workshop matches as a substring, so "W1" becomes LIKE '%W1%'. A filter on a
                // wm column drops test rows that found no work order through the left join.
                sql += string.IsNullOrEmpty(para.workshop.ToString()) ? "" : " and wm.area_code LIKE '%" + EscapeSql(Convert.ToString(para.workshop)) + "%'";
                sql += string.IsNullOrEmpty(para.workorder.ToString()) ? "" : " AND wm.workorder = '" + EscapeSql(Convert.ToString(para.workorder)) + "'";
                sql += string.IsNullOrEmpty(para.serialno.ToString()) ? "" : " AND iv.serial_nbr = '" + EscapeSql(Convert.ToString(para.serialno)) + "'";

                // No parameter set is passed, because every filter value is already written into
                // the SQL text.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 组件检测明细（条件来自页面的模型）：IV 历史测试记录及组件的工单、产品与电池片功率、效率，
        /// 按测试时间、车间、工单、组件（每行一个）、订单与机台筛选。
        /// </summary>
        public List<dynamic> QueryStockInfoByPalletNew(MultipleTestDetailReportSeerchModel para)
        {
            // Unlike QueryStockInfoByPallet, the page model supplies typed criteria and the values
            // travel in ps instead of the SQL text.
            using (var db = new mesModel())
            {
                // Holds parameter values keyed by placeholder name, as the "@area" entry shows,
                // and goes to DynamicListFromSql together with the SQL.
                var ps = new Dictionary<string, object>();
                // The And and AndIn fragments are concatenated into where, each passing ps, the
                // column, the operator where there is one, a parameter name and a value. SerialNum
                // is split on both Windows and Unix line breaks with empty lines removed, and a
                // null SerialNum becomes an empty string first.
                var where = ps.And("iv.wks_visit_date", ">=", "bt", para.TestTimeBegin) + ps.And("iv.wks_visit_date", "<=", "et", para.TestTimeEnd)
                    + ps.AndIn("wm.workorder", "wo", para.WorkOrder) + ps.And("wm.sale_order", "=", "so", para.orderdata) + ps.And("iv.wks_id", "=", "wks", para.WksId)
                    + ps.AndIn("iv.serial_nbr", "sn", (para.SerialNum ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                // The % wildcards go into the parameter value rather than the SQL text, so "W1" is
                // sent as "%W1%".
                if (!string.IsNullOrEmpty(para.WorkShop)) { where += " and wm.area_code like @area"; ps["@area"] = "%" + para.WorkShop + "%"; }
                // Returns the same columns as QueryStockInfoByPallet, plus surf_temp repeated
                // under the alias tmod, with the newest test first.
                var sql = @"select convert(varchar(100), iv.wks_visit_date, 120) as wks_visit_date, iv.serial_nbr, iv.wks_id, sm.workorder, cmc.cell_uop, cmc.cell_eff,
  iv.pmax, iv.voc, iv.isc, iv.ff, iv.vpm, iv.ipm, iv.rs, iv.rsh, iv.eff, iv.env_temp, iv.surf_temp, iv.surf_temp as tmod, iv.temp, iv.ivfile_path,
  ab.product_code, ab.cell_part_nbr, ab.cell_lot_nbr, ab.cell_supplier_code, ab.glass_part_nbr, ab.glass_supplier_code, ab.glass_lot_nbr,
  ab.eva_part_nbr, ab.eva_supplier_code, ab.eva_lot_nbr, ab.bks_part_nbr, ab.bks_supplier_code, ab.bks_lot_nbr, ab.frame_part_nbr, ab.frame_supplier_code, ab.frame_lot_nbr,
  ab.jbox_part_nbr, ab.jbox_supplier_code, ab.jbox_lot_nbr, ab.huiliu_part_nbr, ab.huiliu_supplier_code, ab.huiliu_lot_nbr, ab.hulian_part_nbr, ab.hulian_supplier_code, ab.hulian_lot_nbr,
  sm.el_grade
from mes_level2_iface.dbo.iv_hist iv
left join mes_main.dbo.assembly_status sm on iv.serial_nbr = sm.serial_nbr
left join mes_main.dbo.wo_mfg wm on sm.workorder = wm.workorder
left join mes_main.dbo.assembly_basis ab on ab.serial_nbr = sm.serial_nbr
left join mes_main.dbo.config_mat_cell cmc on ab.cell_part_nbr = cmc.part_nbr
where 1=1" + where + @"
order by iv.wks_visit_date desc";
                return db.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>
        /// 组件检测明细表检测费用
        /// </summary>
        /// <returns></returns>
        public  List<object> QuerySampletNew(MultipleTestDetailReportSeerchModel para)
        {

            // Covers only modules that have a row in the sample table, and compares the sample
            // readings with the module's IV history.
            using (var db = new mesModel())
            {
                // sample drives the query, so a sample with several IV history rows yields one
                // output row per IV row. Columns prefixed with s hold the sample's own readings.
                var sql = @" 
        select a.serial_nbr,c.sale_order,c.workorder,CONVERT(varchar(100),b.wks_visit_date,120) wks_visit_date,b.wks_id,b.pmax,b.isc,b.voc,b.ipm,b.vpm,b.rs,b.rsh,b.temp,b.ff,b.surf_temp 
,d.pmax spmax,d.isc sisc,d.voc svoc,d.vpm svpm,d.ipm simp,d.tmod stemp,d.productiontype,d.endtime endtime,d.moduletype,d.ff sff
from mes_main.dbo.sample d
left join mes_level2_iface.dbo.iv_hist b
on d.sn = b.serial_nbr
left join mes_main.dbo.assembly_status a
on a.serial_nbr = d.sn
left join mes_main.dbo.wo_mfg c
on c.workorder = a.workorder
	  where 1=1 ";
                // The date range applies to the sample's _created time, not the IV test time.
                if (!string.IsNullOrEmpty(para.TestTimeBegin.ToString()))  // 过滤时间区间 start
                {
                    sql += "and d._created >= '" + EscapeSql(Convert.ToString(para.TestTimeBegin)) + "'";
                    sql += "and d._created <= '" + EscapeSql(Convert.ToString(para.TestTimeEnd)) + "'";
                }
                if (!string.IsNullOrEmpty(para.orderdata.ToString()))
                {
                    sql += "and c.sale_order = '" + EscapeSql(Convert.ToString(para.orderdata)) + "'";
                }
                if (!string.IsNullOrEmpty(para.WksId.ToString()))
                {
                    sql += "and b.wks_id = '" + EscapeSql(Convert.ToString(para.WksId)) + "'";
                }
                sql += string.IsNullOrEmpty(para.WorkShop.ToString()) ? "" : " and c.area_code LIKE '%" + EscapeSql(Convert.ToString(para.WorkShop)) + "%'";
                // WorkOrder must be a non-null sequence; an example list WO1 and WO'2 becomes IN
                // ('WO1','WO''2').
                if (para.WorkOrder.Any())
                {
                    var workorderString = string.Join("','", para.WorkOrder.Select(EscapeSql));
                    sql += " AND c.workorder IN ('" + workorderString + "')";
                }
                if (!string.IsNullOrEmpty(para.SerialNum))
                {
                    // An example input "A1\r\n A1 \n\nB2" splits to "A1", " A1 " and "B2", then
                    // trims and de-duplicates to A1 and B2. If the input holds only whitespace
                    // lines, the list is empty and the filter becomes IN (''), which matches no
                    // serial.
                    List<string> serialNumberArray = para.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .ToList()
                        .Select(x => x.Trim())
                        .Distinct()
                        .Where(s => !string.IsNullOrEmpty(s))
                        .ToList();
                    var serialNumString = string.Join("','", serialNumberArray.Select(EscapeSql));
                    sql += " AND a.serial_nbr IN ('" + serialNumString + "')";
                }
                // Samples without IV history have a null visit date and, sorted descending, come
                // last.
                sql += "order by b.wks_visit_date desc";
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }


        /// <summary>
        /// 组件EL测试检测费用
        /// </summary>
        /// <returns></returns>
        public List<object> QueryeldataNew(MultipleTestDetailReportSeerchModel para)
        {

            // Gives one row per module status record, with counts of QEL and MEL EL history
            // records split into grade 'A' and other grades, and the visit time of the grade 'A'
            // EL record for each process.
            using (var db = new mesModel())
            {
                // Each derived table groups el_hist by serial number, so b, f, d and g add at most
                // one count per module, and a null count means no matching history. The c and e
                // joins to the el table can add rows when a module has more than one grade 'A'
                // record.
                var sql = @" 
     select a.serial_nbr,mfg.sale_order,mfg.workorder,pro.descriptions as wks_desc,b.cun as qeluacount,f.cun as qelacount,CONVERT(varchar(100),c.wks_visit_date,120) as eltime
,d.cun as meluacount,g.cun as melacount,CONVERT(varchar(100),e.wks_visit_date,120) as meltime
from mes_main.dbo.assembly_status a
left join mes_main.dbo.wo_mfg mfg
on a.workorder = mfg.workorder
left join mes_main.dbo.df_processes pro
on a.process_code = pro.process_code
left join ( select serial_nbr,COUNT(serial_nbr) as cun from  mes_level2_iface.dbo.el_hist  
  where process_code = 'QEL' and el_grade != 'A' group by serial_nbr) b
on a.serial_nbr = b.serial_nbr
left join mes_level2_iface.dbo.el c
on c.serial_nbr = a.serial_nbr and c.process_code = 'QEL' and c.el_grade = 'A'
left join ( select serial_nbr,COUNT(serial_nbr) as cun from  mes_level2_iface.dbo.el_hist
  where process_code = 'QEL' and el_grade = 'A' group by serial_nbr) f
on a.serial_nbr = f.serial_nbr
left join ( select serial_nbr,COUNT(serial_nbr) as cun from  mes_level2_iface.dbo.el_hist
  where process_code = 'MEL' and el_grade != 'A' group by serial_nbr) d
on d.serial_nbr = a.serial_nbr
left join ( select serial_nbr,COUNT(serial_nbr) as cun from  mes_level2_iface.dbo.el_hist
  where process_code = 'MEL' and el_grade = 'A' group by serial_nbr)  g
on g.serial_nbr = a.serial_nbr
left join mes_level2_iface.dbo.el e
on a.serial_nbr = e.serial_nbr and e.process_code = 'MEL' and e.el_grade = 'A'
where 1=1 
";
                // The range tests e.wks_visit_date, the MEL grade 'A' record, so a module without
                // such a record is left out whenever a range is given.
                if (!string.IsNullOrEmpty(para.TestTimeBegin.ToString()))  // 过滤时间区间 start
                {
                    sql += "and e.wks_visit_date >= '" + EscapeSql(Convert.ToString(para.TestTimeBegin)) + "'";
                    sql += "and e.wks_visit_date <= '" + EscapeSql(Convert.ToString(para.TestTimeEnd)) + "'";
                }
                if (!string.IsNullOrEmpty(para.orderdata.ToString()))
                {
                    sql += "and a.sale_order = '" + EscapeSql(Convert.ToString(para.orderdata)) + "'";
                }
                sql += string.IsNullOrEmpty(para.WorkShop.ToString()) ? "" : " and mfg.area_code LIKE '%" + EscapeSql(Convert.ToString(para.WorkShop)) + "%'";
                if (para.WorkOrder.Any())
                {
                    var workorderString = string.Join("','", para.WorkOrder.Select(EscapeSql));
                    sql += " AND mfg.workorder IN ('" + workorderString + "')";
                }
                if (!string.IsNullOrEmpty(para.SerialNum))
                {
                    List<string> serialNumberArray = para.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .ToList()
                        .Select(x => x.Trim())
                        .Distinct()
                        .Where(s => !string.IsNullOrEmpty(s))
                        .ToList();
                    var serialNumString = string.Join("','", serialNumberArray.Select(EscapeSql));
                    sql += " AND a.serial_nbr IN ('" + serialNumString + "')";
                }
                // Grouping on every selected column merges identical rows that the joins repeat.
                // Rows that differ only in an EL visit time stay separate.
                sql +="    group by a.serial_nbr,mfg.sale_order,mfg.workorder,pro.descriptions,c.wks_visit_date,e.wks_visit_date,b.cun,f.cun,g.cun,d.cun";
                sql += "   order by e.wks_visit_date desc";
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its quoted SQL literal, turning O'Neil
        /// into O''Neil. A null value is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
