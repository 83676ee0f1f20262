/*
 * Builds the SQL Server queries behind a CTM report and returns their rows as dynamic objects.
 * GetCTMEditReport first reads the distinct power gears to generate a pivot subquery, then joins
 * it into a large work-order query narrowed by the optional search filters. The remaining methods
 * read the gear list or pre-stored monthly rows. Each query opens its own database context inside
 * a using block, so nothing is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.ReportModel;
using One.MesReport;

namespace Warehouse.DAL.Report
{
    public partial class RateDal
    {
        /// <summary>
        /// CTM测试表
        /// field:各个档位用电---max(case when Gear = 500 then countGear end)
        /// </summary>
        public List<object> GetCTMEditReport(CTMEditSearchModel model)
        {
            // Each filter below appends a fragment that begins with " and", which the fixed "where
            // 0 = 0" clause at the end of the main query accepts.
            string sqlWhere = "";

            #region 搜索条件
            if (!string.IsNullOrEmpty(model.AreaCode))
            {
                // Doubling single quotes keeps the value inside its SQL literal: O'Neil becomes
                // 'O''Neil'.
                sqlWhere += " and A.area_code = '" + model.AreaCode.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(model.LineId))
            {
                sqlWhere += " and G.line_id = '" + model.LineId.Replace("'", "''") + "'";
            }
            // WorkOrder must not be null here. An empty list adds no work-order filter.
            if (model.WorkOrder.Any())
            {
                // Entries are joined with "','" and then wrapped in quotes, so ["W1","W2"] becomes
                // IN ('W1','W2'). Null entries become empty strings.
                string workOrderStr = string.Join("','", model.WorkOrder.Select(w => (w ?? "").Replace("'", "''"))); //多选用逗号隔开
                sqlWhere += " and A.workorder IN ('" + workOrderStr + "')";
            }
            if (!string.IsNullOrEmpty(model.BeginTime.ToString()))
            {
                // The value is written in its default .NET string form, so SQL Server must be able
                // to parse that text as a date.
                sqlWhere += " and A.create_date >= '" + model.BeginTime + "'";
            }
            if (!string.IsNullOrEmpty(model.EndTime.ToString()))
            {
                sqlWhere += " and A.create_date <= '" + model.EndTime + "'";
            }

            #endregion

            #region 动态生成档位与用电量
            // Only gears of type NormalPowerGear become columns. GetNormalGearOption reads gears
            // of every type.
            string optionSql = "SELECT distinct Gear FROM mes_main.dbo.NormalGear where Type ='NormalPowerGear' ";
            // Gears 500 and 550 would produce "select WorkOrder, max(case when Gear = 500 then
            // countGear end) as W500, max(case when Gear = 550 then countGear end) as W550 from
            // (...) Y group by WorkOrder". This gives one row per work order and one count column
            // per gear.
            string galsskWHSql = "select WorkOrder, ";
            using (mesModel db = new mesModel())
            {
                // Each row is read dynamically through its Gear property. That value is spliced
                // into the SQL without quotes, so it is used as a literal number and also forms
                // part of the column alias.
                List<dynamic> gridOptin = db.DynamicListFromSql(optionSql) as List<dynamic>;
                for (int i = 0; i < gridOptin.ToList<dynamic>().Count; i++)
                {
                    if (i == gridOptin.ToList<dynamic>().Count - 1)
                    {
                        //一张卡片最后面没有逗号
                        galsskWHSql += "max(case when Gear = " + gridOptin.ToList<dynamic>()[i].Gear + " then countGear end) as W" + gridOptin.ToList<dynamic>()[i].Gear;
                    }
                    else
                    {
                        // Every column except the last ends with ", ", so the "from" clause
                        // appended below follows the final column directly.
                        galsskWHSql += "max(case when Gear = " + gridOptin.ToList<dynamic>()[i].Gear + " then countGear end) as W" + gridOptin.ToList<dynamic>()[i].Gear + ", ";
                    }
                }
                //加上from去掉重新group by workorder
                galsskWHSql += " from (SELECT WorkOrder, Gear, count(Gear) countGear FROM mes_main.dbo.NormalGear where Type ='NormalPowerGear' group by WorkOrder, Gear)Y group by WorkOrder";

                #endregion
            }

            // theoryPower is cell_uop times half of cell_qty_desc, and ctm is pmax divided by
            // that. For example, cell_uop 5.00 and cell_qty_desc 144 give 5.00 × 72 = 360, and a
            // pmax of 350 gives a ctm of about 0.972. Every join is a left join, so work orders
            // with no matching rows still appear, with nulls in those columns. The gear pivot K
            // supplies the W-prefixed columns through K.*.
            string sql = @"
                select A.workorder, A.area_code, G.descriptions, A.create_date, A.finish_time, C.galssSuppler, D.glassSize, C.bksSuppler, D.bkssSize,
	            C.hulianSuppler, D.hulianSize, C.eva2Suppler, D.eva2Size, C.evaSuppler, D.evaSize, C.cellSuppler, E.cell_size, E.cell_eff,
	            E.cell_uop, H.source_desc + A.cell_qty featureName, I.pmax, CONVERT(decimal(18,2), E.cell_uop) * (F.cell_qty_desc / 2) theoryPower,
	            J.pallet_qty, K.*, I.pmax / (CONVERT(decimal(18,2), E.cell_uop) * (F.cell_qty_desc / 2)) ctm, A.mark
	            from mes_main.dbo.wo_mfg A left join mes_main.dbo.assembly_status B
	            on A.workorder = B.workorder and A.product_code = B.product_code
	            left join mes_main.dbo.df_lines G on G.area_code = A.area_code
	            left join (select X.serial_nbr, X.part_nbr, X.descriptions,
						            max(case when part_type = 'CELL' then descriptions else null end) as cellSuppler,
						            max(case when part_type = 'EVA' then descriptions else null end) as evaSuppler,
						            max(case when part_type = 'EVA2' then descriptions else null end) as eva2Suppler,
						            max(case when part_type = 'BKSHEET' then descriptions else null end) as bksSuppler,
						            max(case when part_type = 'GLASS' then descriptions else null end) as galssSuppler,
						            max(case when part_type = 'LFRAME' then descriptions else null end) as lframeSuppler,
						            max(case when part_type = 'JBOX' then descriptions else null end) as jboxSuppler,
						            max(case when part_type = 'HULIAN' then descriptions else null end) as hulianSuppler
						            from (select a.serial_nbr, a.part_type, a.part_nbr, b.descriptions from mes_main.dbo.trace_componnet_lot a 
						            left join mes_level4_iface.dbo.master_supplier b on a.supplier_code = b.supplier_code) X
						            group by serial_nbr, part_nbr, descriptions) C on B.serial_nbr = C.serial_nbr
	            left join (select bom_part_nbr,
					            max(case part_type when 'GLASS' then descriptions end) as glassSize,
					            max(case part_type when 'BKSHEET' then descriptions end) as bkssSize,
					            max(case part_type when 'HULIAN' then descriptions end) as hulianSize,
					            max(case part_type when 'EVA2' then descriptions end) as eva2Size,
					            max(case part_type when 'EVA' then descriptions end) as evaSize
				            from mes_level4_iface.dbo.master_part
				            group by bom_part_nbr) D on C.part_nbr = D.bom_part_nbr
	            left join (select
					            part_nbr,
					            max(case attr_code when 'cell_uop' then attr_value end) as cell_uop, -- 单片功率
					            max(case attr_code when 'cell_eff' then attr_value end) as cell_eff, -- 电池效率
					            max(case attr_code when 'cell_size' then attr_value end) as cell_size -- 电池规格
				            from mes_main.dbo.config_mat_attr
				            group by part_nbr) E on C.part_nbr = E.part_nbr
	            left join mes_main.dbo.config_products F on A.product_code = F.product_code 
	            left join mes_main.dbo.df_source H on F.feature_code = H.source_id 
	            --left join (select serial_nbr, avg(pmax) pmax from mes_level2_iface.dbo.iv group by serial_nbr) I on I.serial_nbr = B.serial_nbr
	            left join (select serial_nbr, avg(pmax) pmax from mes_level2_iface.dbo.iv group by serial_nbr) I on B.serial_nbr = I.serial_nbr
	            left join mes_main.dbo.pack_pallets J on J.pallet_nbr = B.pallet_nbr
                left join (" + galsskWHSql + @") K on K.WorkOrder = A.workorder
                where 0 = 0  " + sqlWhere;

            // This is a fresh context, because the one that read the gears was disposed when its
            // using block ended.
            using (mesModel db = new mesModel())
            {
                List<object> data = db.DynamicListFromSql(sql) as List<object>;
                return data.ToList();
            }
        }

        public List<object> GetNormalGearOption()
        {
            using (mesModel db = new mesModel())
            {
                // Gears are not filtered by Type here, unlike the gear query in GetCTMEditReport.
                string sql = @" select distinct Gear from mes_main.dbo.NormalGear";
                List<object> op = db.DynamicListFromSql(sql) as List<object>;
                return op.ToList();
            }
        }
        //CTM直熔月合并报表
        public List<object> GetCTMDetailReportZRByMonth(string monthdate)
        {
            // Only the year and month of monthdate are used. A string that cannot be parsed throws
            // a FormatException. A null string converts to DateTime.MinValue, which gives year 1
            // and month 1.
            int _year = Convert.ToDateTime(monthdate).Year;
            int _month = Convert.ToDateTime(monthdate).Month;
            // Both values are integers, so they are placed in the SQL without quotes.
            string sql = string.Format("select * from mes_report.dbo.ctm_monthly where _year={0} and _month={1}", _year, _month);
            // Monthly data is read through Dao.MesReport rather than mesModel.
            using (Dao db = Dao.MesReport())
            {
                return db.DynamicListFromSql(sql);
            }
        }
        //CTM直熔月合并报表明细
        public List<object> GetCTMDetailReportZRDetailByMonth(string key)
        {
            // A null key is treated as an empty string, and quotes are doubled as in the search
            // filters. Returns every ctm_monthly_data row whose ParentKey equals the key.
            string sql = "select * from mes_report.dbo.ctm_monthly_data where ParentKey='" + (key ?? "").Replace("'", "''") + "'";
            using (Dao db = Dao.MesReport())
            {
                return db.DynamicListFromSql(sql);
            }
        }
    }
}
