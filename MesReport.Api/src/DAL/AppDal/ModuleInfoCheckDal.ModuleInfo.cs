/*
 * Looks up one module by serial number in mes_main and returns it as a DataTable. Each *Sql method
 * builds the query text, and the matching *DT method runs that text through dbhelp. ModuleInfo
 * gives the status text, OEM customer, grades and work order. ModuleInfoTwo gives Chinese-labelled
 * columns that add the workshop, sale order, pallet and current station.
 */
using Apewer;
using One;
using System;
using System.Data;
using System.Linq;

namespace Warehouse.DAL.AppDal
{
    public partial class ModuleInfoCheckDal
    {
        public DataTable ModuleInfoDT(string serial)
        {
            return dbhelp.ExecuteDataTable(SeachModuleSql(serial));
        }
       /// <summary>
       /// Single quotes in serial are doubled and null becomes empty, so for example O'1 is written
       /// as 'O''1'.
       /// </summary>
       public string SeachModuleSql(string serial)
        {
            // Status codes G, H, P, R and S map to text; the CASE has no ELSE, so any other code
            // yields NULL.
            return @"
                        select 
                        case
                        when a.serial_status = 'G' then '合格'
                        when a.serial_status = 'H' then '扣留'
                        when a.serial_status = 'P' then '待返'
                        when a.serial_status = 'R' then '已返'
                        when a.serial_status = 'S' then '报废'
                        end descriptions
                        ,c.OEMcustomer
                        ,a.exterior_grade,a.el_grade,a.final_grade
                        ,a.workorder,a.serial_nbr
                        from [mes_main].[dbo].[assembly_status] a
                        left join [mes_main].[dbo].[df_serial_status] b
                        on a.serial_status = b.serial_status
                        left join [mes_main].[dbo].[wo_mfg] c
                        on a.workorder = c.workorder
                        where serial_nbr = '" + (serial ?? "").Replace("'", "''") + "'";
        }

        public DataTable ModuleInfoTwoDT(string serial)
        {
            return dbhelp.ExecuteDataTable(SeachModuleTwoSql(serial));
        }
        public string SeachModuleTwoSql(string serial)
        {
            // The pallet number is wrapped in ISNULL so that a module not yet packed shows an
            // empty string.
            return @"
                        select a.serial_nbr 组件序列号,c.descriptions 车间, b.sale_order 订单号,b.workorder 工单号
                        ,ISNULL(a.pallet_nbr,'') 托盘号
                        ,case
                        when a.serial_status = 'G' then '合格'
                        when a.serial_status = 'H' then '扣留'
                        when a.serial_status = 'P' then '待返'
                        when a.serial_status = 'R' then '已返'
                        when a.serial_status = 'S' then '报废'
                        end 组件状态
                        ,d.descriptions 当前站点
                        ,a.exterior_grade 组件等级
                        ,a.el_grade EL等级
                        ,a.final_grade 最终等级
                        FROM [mes_main].[dbo].[assembly_status] a
                        left join mes_main.dbo.wo_mfg b
                        on a.workorder = b.workorder
                        left join mes_main.dbo.df_areas c
                        on b.area_code = c.area_code
                        left join mes_main.dbo.df_processes d
                        on a.process_code = d.process_code
                        where serial_nbr = '" + (serial ?? "").Replace("'", "''") + "'";
        }

        public DataTable HoldsDT(string serial, dynamic info)
        {
            // Because info is dynamic, the call to HoldsSql is bound at run time.
            return dbhelp.ExecuteDataTable(HoldsSql(serial, info), null);
        }
    }
}
