/*
 * Serves per-serial module lookups. Each method opens its own mesModel context, runs one SQL
 * statement, and returns the result rows as a list of dynamic objects. Every method except
 * IvElInfo gets its SQL text from a new ModuleInfoCheckDal; IvElInfo builds one large query
 * inline. The methods that record holds, defects or releases use the same row-returning call as
 * the lookups, so their result is whatever rows that statement produces. No state is kept between
 * calls, so they can be invoked in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Warehouse.DAL.AppDal
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls and each call stands alone.
    /// </summary>
    public class ModuleInfoDal
    {
        /// <summary>
        /// 组件信息
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public List<dynamic> ModuleInfo(string serial)
        {
            // A fresh context for each call; the using block disposes it once the rows have been
            // listed.
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // Builds the SQL text for the serial. ModuleInfoTwo differs only in calling
                // SeachModuleTwoSql.
                var moduleInfo = sql.SeachModuleSql(serial);
                // ToList collects the rows inside the using block, so nothing is read from db
                // after it is disposed.
                return db.DynamicListFromSql(moduleInfo).ToList();
            }
            
        }
        /// <summary>
        /// 组件信息1
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public List<dynamic> ModuleInfoTwo(string serial)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // Same flow as ModuleInfo, but the SQL comes from SeachModuleTwoSql.
                var moduleInfo = sql.SeachModuleTwoSql(serial);
                return db.DynamicListFromSql(moduleInfo).ToList();
            }

        }
        /// <summary>
        /// IV和EL数据
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public List<dynamic> IvElInfo(string serial)
        {
            using (var db = new mesModel())
            {
                // Doubles each single quote so a quote in the serial stays inside the SQL string
                // literals it is pasted into; for example, AB'12 becomes AB''12. A null serial
                // stays null and interpolates as an empty string, so the query then looks for
                // serial_nbr = ''.
                var safeSerial = serial?.Replace("'", "''");
                // Starts from the iv rows for the serial. It left-joins grades from
                // assembly_status and every FTPSetting row whose Sort is 'HEL', so each such
                // settings row yields its own result row. The QEL and HEL subqueries take the
                // latest el record for that process code. The CY and QJ subqueries take the latest
                // trace_workstation_visit for N40 and N60. Each uses TOP 1 ordered by visit date
                // descending, formats dates with style 120 as yyyy-mm-dd hh:mi:ss, and turns
                // operator user names into nicknames.
                var sql1 = $@"select a.serial_nbr,a.wks_id as ivwks,a.wks_visit_date as ivtime,a.pmax,a.voc,a.isc,a.ff,a.vpm,a.ipm,a.operator as ivop
		                        ,ab.power_grade,ab.current_grade,ab.final_grade
		                        ,QEL.wks_visit_date as QELtime,QEL.operator as QELoperator,QEL.wks_desc as QELwks
		                        ,HEL.wks_visit_date as eltime,HEL.el_grade,HEL.el_path,HEL.operator as HELoperator,HEL.wks_desc as HELwks
		                        ,CY.wks_visit_date as CYtime,CY.operator as CYoperator,CY.wks_desc as CYwks
		                        ,QJ.wks_visit_date as QJtime,QJ.operator as QJoperator,QJ.wks_desc as QJwks
		                        ,c.Address,c.Account,c.Password,c.Port,c.Sort
                                ,(SELECT STUFF((SELECT  '[' + a.defect_type_desc + '];' 
	                    FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
	                left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
	                left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                where t.defect_type_id is not null and  serial_nbr='{safeSerial}' and w.process_code='HEL') a  FOR  XML PATH('')  ), 1,0, '')) AS HELBad,
	            (SELECT STUFF((SELECT  '[' + a.defect_position + '];' 
		            FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
			        left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
			        left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                 where t.defect_type_id is not null and  serial_nbr= '{safeSerial}' and w.process_code='HEL') a  FOR  XML PATH('')  ), 1,0, '')) AS HELBadPosition,
                                (SELECT STUFF((SELECT  '[' + a.defect_type_desc + '];' 
	                    FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
	                left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
	                left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                where t.defect_type_id is not null and  serial_nbr='{safeSerial}' and w.process_code='QEL') a  FOR  XML PATH('')  ), 1,0, '')) AS QELBad,
	            (SELECT STUFF((SELECT  '[' + a.defect_position + '];' 
		            FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
			        left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
			        left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                where t.defect_type_id is not null and  serial_nbr= '{safeSerial}' and w.process_code='QEL') a  FOR  XML PATH('')  ), 1,0, '')) AS QELBadPosition,
	            (SELECT STUFF((SELECT  '[' + a.defect_type_desc + '];' 
	                    FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
	                left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
	                left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                where t.defect_type_id is not null and  serial_nbr='{safeSerial}' and w.process_code='N60') a  FOR  XML PATH('')  ), 1,0, '')) AS QJBad,
	            (SELECT STUFF((SELECT  '[' + a.defect_position + '];' 
		            FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
			        left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
			        left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                where t.defect_type_id is not null and  serial_nbr= '{safeSerial}' and w.process_code='N60') a  FOR  XML PATH('')  ), 1,0, '')) AS QJBadPosition,
	            (SELECT STUFF((SELECT  '[' + a.defect_type_desc + '];' 
	                    FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
	                left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
	                left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                where t.defect_type_id is not null and  serial_nbr='{safeSerial}' and w.process_code='N40') a  FOR  XML PATH('')  ), 1,0, '')) AS CYBad,
	            (SELECT STUFF((SELECT  '[' + a.defect_position + '];' 
		            FROM(select  def.defect_position,t.defect_type_desc from [mes_main].[dbo].defects def
			        left join [mes_main].[dbo].config_defect_type t on t.defect_type_id=def.defect_type_id
			        left join [mes_main].[dbo].config_workstation w on w.wks_id=def.wks_id
	                where t.defect_type_id is not null and  serial_nbr= '{safeSerial}' and w.process_code='N40') a  FOR  XML PATH('')  ), 1,0, '')) AS CYBadPosition
                                from mes_level2_iface.dbo.iv a
				                left join mes_main.dbo.assembly_status ab on ab.serial_nbr = a.serial_nbr
				                left join mes_main.dbo.FTPSetting c on c.Sort = 'HEL'
				                LEFT JOIN
				                (
					                SELECT top 1 a.serial_nbr,CONVERT(varchar(100),a.wks_visit_date, 120) as wks_visit_date,a.wks_id,b.wks_desc,a.el_grade,wo.nickname as operator
					                FROM mes_level2_iface.dbo.el a
					                LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id=b.wks_id
					                left join [mes_auth].[dbo].[df_user] wo on a.operator=wo.username
					                WHERE b.process_code='QEL' and a.serial_nbr='{safeSerial}'
					                ORDER BY a.wks_visit_date desc
				                ) QEL ON a.serial_nbr=QEL.serial_nbr
				                LEFT JOIN
				                (
					                SELECT top 1 a.serial_nbr,a.el_path,CONVERT(varchar(100),a.wks_visit_date, 120) as wks_visit_date,a.wks_id,b.wks_desc,a.el_grade,wo.nickname as operator
					                FROM mes_level2_iface.dbo.el a
					                LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id=b.wks_id
					                left join [mes_auth].[dbo].[df_user] wo on a.operator=wo.username
					                WHERE b.process_code='HEL' and a.serial_nbr='{safeSerial}'
					                ORDER BY a.wks_visit_date desc
				                ) HEL ON a.serial_nbr=HEL.serial_nbr
				                LEFT JOIN 
				                (
					                SELECT top 1 a.serial_nbr,CONVERT(varchar(100),a.wks_visit_date, 120) as wks_visit_date,wo.nickname as operator,a.wks_id,b.wks_desc 
					                FROM mes_main.dbo.trace_workstation_visit a
					                LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id=b.wks_id
					                left join [mes_auth].[dbo].[df_user] wo on a.operator=wo.username
					                WHERE b.process_code='N40'  AND a.serial_nbr='{safeSerial}'
					                ORDER BY a.wks_visit_date desc
				                ) CY ON A.serial_nbr=CY.serial_nbr
				                LEFT JOIN 
				                (
					                SELECT top 1 a.serial_nbr,CONVERT(varchar(100),a.wks_visit_date, 120) as wks_visit_date,wo.nickname as operator,a.wks_id,b.wks_desc 
					                FROM mes_main.dbo.trace_workstation_visit a
					                LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id=b.wks_id
					                left join [mes_auth].[dbo].[df_user] wo on a.operator=wo.username
					                WHERE b.process_code='N60'  AND a.serial_nbr='{safeSerial}'
					                ORDER BY a.wks_visit_date desc
				                ) QJ ON A.serial_nbr=QJ.serial_nbr
                                where a.serial_nbr = '{safeSerial}' ";

                // Returns one row per matching iv record, and none if the serial has no iv record,
                // since iv drives every join. In each ...Bad and ...BadPosition column, FOR XML
                // PATH('') joins the HEL, QEL, N60 or N40 defect texts as '[text];' pieces; for
                // example, defects A and B give '[A];[B];'. STUFF with length 0 removes nothing.
                // With no defects for that process the column is NULL, and characters such as &
                // come back XML-escaped.
                return db.DynamicListFromSql(sql1).ToList();
            }
        }

        /// <summary>
        /// 记录hold
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<dynamic> holds(string serial, dynamic info)
        {
            ModuleInfoCheckDal sql = new ModuleInfoCheckDal();
            using (var db = new mesModel())
            {

                // Because info is dynamic, this call is bound at runtime, so a missing overload or
                // member shows up as a runtime binder exception, not a compile error. Declaring
                // hld as string converts the dynamic result, so the DynamicListFromSql call below
                // is bound statically.
                string hld = sql.HoldsSql(serial, info);
                // The statement built from the hold info runs through the same row-returning call
                // as the lookups, so the caller gets whatever rows it yields, possibly none.
                return db.DynamicListFromSql(hld).ToList();
            }
        }
        /// <summary>
        /// 查询所有不良表大类
        /// </summary>
        /// <returns></returns>
        public List<dynamic> searchBigBad()
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // No filter is passed, so the result depends only on the SQL that searchBigBadSql
                // returns.
                var BigBad = sql.searchBigBadSql();
                return db.DynamicListFromSql(BigBad).ToList();
            }
        }
        /// <summary>
        /// 查询所有小类不良项
        /// </summary>
        /// <param name="BigBad">大类名</param>
        /// <returns></returns>
        public List<dynamic> searchSmallBad(string BigBad)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // BigBad is handed to the builder unchanged; the builder decides how it appears in
                // the SQL.
                var SmallBad = sql.searchSmallBadSql(BigBad);
                return db.DynamicListFromSql(SmallBad).ToList();
            }
        }
        /// <summary>
        /// 新增不良存储
        /// </summary>
        /// <returns></returns>
        public List<dynamic> addBadnesss(dynamic defectInfo)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // defectInfo is dynamic, so as in holds the builder call is resolved at runtime,
                // and the explicit string type keeps the following call statically bound.
                string addBadnesss = sql.addBadnesssSql(defectInfo);
                // Runs through the same list-returning call as the lookups, so the caller sees
                // only the rows the statement selects.
                return db.DynamicListFromSql(addBadnesss).ToList();
            }
        }

        /// <summary>
        /// 首检及过程抽检查询
        /// </summary>
        /// <returns></returns>
        public List<dynamic> QCrecord(string serial)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // A serial-keyed lookup; SeachQCrecordSql sets the shape of the rows.
                var QCrecord = sql.SeachQCrecordSql(serial);
                return db.DynamicListFromSql(QCrecord).ToList();
            }
        }
        /// <summary>
        /// 工站不良查询
        /// </summary>
        /// <returns></returns>
        public List<dynamic> DefectRecord(string serial)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // Same per-call context and ToList pattern, with the SQL from
                // SeachDefectRecordSql.
                var DefectRecord = sql.SeachDefectRecordSql(serial);
                return db.DynamicListFromSql(DefectRecord).ToList();
            }
        }

        /// <summary>
        /// 查询组件外观等级
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public List<dynamic> ExteriorGrade(string serial)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // Returns the rows from ExteriorGradeSql for the serial as they are.
                var ExteriorGrade = sql.ExteriorGradeSql(serial);
                return db.DynamicListFromSql(ExteriorGrade).ToList();
            }

        }

        /// <summary>
        /// 写放行表
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public List<dynamic> Release(string serial, dynamic info)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // info is dynamic here too, so ReleaseSql is bound at runtime; the string
                // declaration turns the result back into a statically typed value.
                string ReleaseModule = sql.ReleaseSql(serial, info);
                return db.DynamicListFromSql(ReleaseModule).ToList();
            }

        }
        /// <summary>
        /// 判定最终成品等级，AB:A级降级为B级
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="exteriorGrade"></param>
        /// <returns></returns>
        public List<dynamic> JudgeFinalGrade(string serial,string exteriorGrade)
        {
            using (var db = new mesModel())
            {
                ModuleInfoCheckDal sql = new ModuleInfoCheckDal();

                // Both arguments are strings, so unlike in holds, addBadnesss and Release, this
                // call is bound at compile time and var takes the builder's declared return type.
                var JudgeFinalGrade = sql.JudgeFinalGradeSql(serial, exteriorGrade);
                // The exteriorGrade value goes only into the SQL text; no grading logic runs in
                // C#.
                return db.DynamicListFromSql(JudgeFinalGrade).ToList();
            }
        }

    }
}
