/*
 * Builds and runs read-only SQL Server report queries for a production line: IV and EL test
 * counts, post-lamination defect counts, active lines of a workshop, CELL parts, two-hour
 * throughput slots, and a one-row daily summary with ratios against given targets. Each public
 * method opens its own mesModel and, in most cases, appends optional filter text to a fixed SQL
 * string. It runs the result through DynamicListFromSql and returns the rows as a list, or null
 * when that call yields null. Text values go through EscapeSqlText before being placed between
 * quotes. FourHours sends each target through ToSqlNumber, so only a numeric literal or NULL
 * reaches a divisor. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Apewer;
using Warehouse.Models;

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
        /// <summary>
        /// Doubles each single quote so the value stays one T-SQL string literal, so O'Neil becomes
        /// O''Neil. Null stays null, and C# concatenation turns null into nothing, so a null
        /// argument ends up as the empty literal ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses with the invariant culture, so only '.' is a decimal point. Thousands separators
        /// are not allowed, so "1,500" fails. "1e3" becomes "1000". Unparsable text and any zero,
        /// such as "0.0" or "00", become the SQL literal NULL, which makes the divided ratio NULL.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            decimal number;
            // NumberStyles.Float also accepts surrounding whitespace and a leading sign, so " -2.5
            // " yields "-2.5". Decimal keeps the written scale, so "2.50" is emitted as "2.50".
            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number != 0)
                return number.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }

        public List<object> IVtest(string bt, string et, string workshop, string line)
        {
            using (var db = new mesModel())
            {
                // Each fragment starts with "and " and ends with a space, so any subset of the
                // four filters can follow "WHERE 1=1 ". bt and et are inclusive bounds passed as
                // quoted literals, and SQL Server does the conversion.
                string wh  = string.Empty;
                 if( !string.IsNullOrEmpty(bt)){
                    wh += "and a.wks_visit_date >= '"+ EscapeSqlText(bt) +"' ";
                }
                if( !string.IsNullOrEmpty(et)){
                    wh += "and a.wks_visit_date <= '"+ EscapeSqlText(et) +"' ";
                }
                if( !string.IsNullOrEmpty(workshop)){
                    // The filter reads b, which comes from a left join. Rows whose wks_id has no
                    // config_workstation row have a NULL area_code and line_id, so they drop out
                    // once workshop or line is given.
                    wh += "and b.area_code = '"+ EscapeSqlText(workshop) +"' ";
                }
                if( !string.IsNullOrEmpty(line)){
                    wh += "and b.line_id = '"+ EscapeSqlText(line) +"' ";
                }
                // Returns one row per workstation id. number counts the non-null serial numbers in
                // range, because COUNT of a column skips NULLs.
                string sql = @"SELECT count(a.serial_nbr) number,a.wks_id
  FROM [mes_level2_iface].[dbo].[iv] a
  left join mes_main.dbo.config_workstation b
  on a.wks_id = b.wks_id
  WHERE 1=1 "+wh+@"
  GROUP BY a.wks_id";
                // When DynamicListFromSql returns null, the method returns null rather than an
                // empty list, so callers must handle both. ToList runs inside the using block,
                // before the context is disposed.
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;
            }
        }

        /// <summary>
        /// Takes the same optional filters as IVtest but reads the el table, keeps only process
        /// HEL, and counts per el_grade across all workstations instead of per workstation.
        /// </summary>
        public List<object> ELtest(string bt, string et, string workshop, string line)
        {
            using (var db = new mesModel())
            {
                string wh  = string.Empty;
                 if( !string.IsNullOrEmpty(bt)){
                    wh += "and a.wks_visit_date >= '"+ EscapeSqlText(bt) +"' ";
                }
                if( !string.IsNullOrEmpty(et)){
                    wh += "and a.wks_visit_date <= '"+ EscapeSqlText(et) +"' ";
                }
                if( !string.IsNullOrEmpty(workshop)){
                    wh += "and b.area_code = '"+ EscapeSqlText(workshop) +"' ";
                }
                if( !string.IsNullOrEmpty(line)){
                    wh += "and b.line_id = '"+ EscapeSqlText(line) +"' ";
                }
                string sql = @"SELECT count(a.serial_nbr) number,
--a.wks_id,
a.el_grade
  FROM [mes_level2_iface].[dbo].[el] a
  left join mes_main.dbo.config_workstation b
  on a.wks_id = b.wks_id
  WHERE a.process_code = 'HEL'"+wh+@"
  GROUP BY 
  --a.wks_id,
  a.el_grade";
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;
            }
        }

        /// <summary>
        /// Counts defects recorded at process N40 per defect type description. It filters on the
        /// defect's create_date rather than a visit date, and on workstation alias c.
        /// </summary>
        public List<object> Inspection(string bt, string et, string workshop, string line)
        {
            using (var db = new mesModel())
            {
                string wh  = string.Empty;
                 if( !string.IsNullOrEmpty(bt)){
                    wh += "and a.create_date >= '"+ EscapeSqlText(bt) +"' ";
                }
                if( !string.IsNullOrEmpty(et)){
                    wh += "and a.create_date <= '"+ EscapeSqlText(et) +"' ";
                }
                if( !string.IsNullOrEmpty(workshop)){
                    wh += "and c.area_code = '"+ EscapeSqlText(workshop) +"' ";
                }
                if( !string.IsNullOrEmpty(line)){
                    wh += "and c.line_id = '"+ EscapeSqlText(line) +"' ";
                }
                // The left join to qc_visit adds one row for each matching H visit of the same
                // serial number, and every such row is counted. Defects whose type id has no
                // config_defect_type row are grouped under a NULL description.
                string sql = @"SELECT d.defect_type_desc,COUNT(a.serial_nbr) number
  FROM [mes_main].[dbo].[defects] a
  left join mes_main.dbo.qc_visit b
  on a.serial_nbr = b.serial_nbr and  b.visit_type = 'H'
  left join mes_main.dbo.config_workstation c
  on a.wks_id=c.wks_id
  left join mes_main.dbo.config_defect_type d
  on d.defect_type_id = a.defect_type_id
  WHERE a.process_code = 'N40' "+wh+@"
  -- and a.create_date>='' 
   group by d.defect_type_desc
  --ORDER BY a.create_date desc";
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;
            }
        }

        /// <summary>
        /// Lists the active lines (active_flag '1') of one workshop. A null or empty workshop still
        /// produces the filter, as area_code = '', instead of removing it.
        /// </summary>
        public List<object> SearchLine(string workshop)
        {
            using (var db = new mesModel())
            {
                string sql = @"SELECT [line_id]
      ,[descriptions]
      ,[area_code]
      ,[active_flag]
  FROM [mes_main].[dbo].[df_lines]
  where active_flag = '1' and area_code = '"+EscapeSqlText(workshop)+"'";
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;

            }
        }

        /// <summary>
        /// Returns the description and BOM part number of every master part whose part_type is
        /// CELL.
        /// </summary>
        public List<object> QueryProvider()
        {
            using (var db = new mesModel())
            {
                string sql = @"SELECT descriptions
  ,bom_part_nbr
  FROM [mes_level4_iface].[dbo].[master_part] 
  WHERE part_type='CELL'";
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;

            }
        }

         /// <summary>
         /// Counts visits at M15 workstations per two-hour slot of the day. No date filter applies,
         /// so it covers every date in the table.
         /// </summary>
         public List<object> TwohoursDC()
        {
            using (var db = new mesModel())
            {
                // The CASE maps hour h to its slot's end hour as two digits. A visit at 13:45 has
                // DATEPART 13, falls in 12–14, and gets '14'; hours 0 and 1 give '02', and 22 and
                // 23 give '24'. Literals such as '2' convert to int because int outranks varchar,
                // so the comparisons are numeric. The GROUP BY repeats the same CASE because T-SQL
                // cannot group by the alias times. COUNT of a CASE without ELSE counts only M15
                // rows, so a slot with visits only at other stations still appears with sl = 0.
                string sql = @"
SELECT case
			when DATEPART(HH,a.wks_visit_date)>='0' and DATEPART(HH,a.wks_visit_date) <'2'  then '02'  
			when DATEPART(HH,a.wks_visit_date)>='2' and DATEPART(HH,a.wks_visit_date) <'4'  then '04' 
			when DATEPART(HH,a.wks_visit_date)>='4' and DATEPART(HH,a.wks_visit_date) <'6'  then '06' 
			when DATEPART(HH,a.wks_visit_date)>='6' and DATEPART(HH,a.wks_visit_date) <'8'  then '08'
			when DATEPART(HH,a.wks_visit_date)>='8' and DATEPART(HH,a.wks_visit_date) <'10'  then '10'  
			when DATEPART(HH,a.wks_visit_date)>='10' and DATEPART(HH,a.wks_visit_date) <'12'  then '12' 
			when DATEPART(HH,a.wks_visit_date)>='12' and DATEPART(HH,a.wks_visit_date) <'14'  then '14' 
			when DATEPART(HH,a.wks_visit_date)>='14' and DATEPART(HH,a.wks_visit_date) <'16'  then '16'
			when DATEPART(HH,a.wks_visit_date)>='16' and DATEPART(HH,a.wks_visit_date) <'18'  then '18'  
			when DATEPART(HH,a.wks_visit_date)>='18' and DATEPART(HH,a.wks_visit_date) <'20'  then '20' 
			when DATEPART(HH,a.wks_visit_date)>='20' and DATEPART(HH,a.wks_visit_date) <'22'  then '22' 
			when DATEPART(HH,a.wks_visit_date)>='22' and DATEPART(HH,a.wks_visit_date) <'24'  then '24' 
			end times,
			--COUNT( CASE WHEN b.process_code='M10' THEN 1 END) AS sl
			COUNT( CASE WHEN b.process_code='M15' THEN 1 END) AS sl
			--COUNT( CASE WHEN b.process_code='N30' THEN 1 END) AS 层压,
			--COUNT( CASE WHEN b.process_code='N40' THEN 1 END) AS 层压后检验,
			--COUNT( CASE WHEN b.process_code='M45' THEN 1 END) AS 装框,
			--COUNT( CASE WHEN b.process_code='N50' THEN 1 END) AS 清洗,
			--COUNT( CASE WHEN b.process_code='N60' THEN 1 END) AS 全检
			FROM [mes_main].[dbo].[trace_workstation_visit] a
			join mes_main.dbo.config_workstation b
			on a.wks_id = b.wks_id 
			--where YEAR(a.wks_visit_date)=YEAR(GETDATE()) and month(a.wks_visit_date)=month(GETDATE()) and day(a.wks_visit_date)=day(GETDATE())
			group by 
			case  
			when DATEPART(HH,a.wks_visit_date)>='0' and DATEPART(HH,a.wks_visit_date) <'2'  then '02'  
			when DATEPART(HH,a.wks_visit_date)>='2' and DATEPART(HH,a.wks_visit_date) <'4'  then '04' 
			when DATEPART(HH,a.wks_visit_date)>='4' and DATEPART(HH,a.wks_visit_date) <'6'  then '06' 
			when DATEPART(HH,a.wks_visit_date)>='6' and DATEPART(HH,a.wks_visit_date) <'8'  then '08'
			when DATEPART(HH,a.wks_visit_date)>='8' and DATEPART(HH,a.wks_visit_date) <'10'  then '10'  
			when DATEPART(HH,a.wks_visit_date)>='10' and DATEPART(HH,a.wks_visit_date) <'12'  then '12' 
			when DATEPART(HH,a.wks_visit_date)>='12' and DATEPART(HH,a.wks_visit_date) <'14'  then '14' 
			when DATEPART(HH,a.wks_visit_date)>='14' and DATEPART(HH,a.wks_visit_date) <'16'  then '16'
			when DATEPART(HH,a.wks_visit_date)>='16' and DATEPART(HH,a.wks_visit_date) <'18'  then '18'  
			when DATEPART(HH,a.wks_visit_date)>='18' and DATEPART(HH,a.wks_visit_date) <'20'  then '20' 
			when DATEPART(HH,a.wks_visit_date)>='20' and DATEPART(HH,a.wks_visit_date) <'22'  then '22' 
			when DATEPART(HH,a.wks_visit_date)>='22' and DATEPART(HH,a.wks_visit_date) <'24'  then '24' 
			end";
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;

            }
        }
        
         /// <summary>
         /// Uses the same slots and grouping as TwohoursDC, but counts visits at N30 workstations.
         /// </summary>
         public List<object> TwohoursCY()
        {
            using (var db = new mesModel())
            {
                string sql = @"
SELECT case
			when DATEPART(HH,a.wks_visit_date)>='0' and DATEPART(HH,a.wks_visit_date) <'2'  then '02'  
			when DATEPART(HH,a.wks_visit_date)>='2' and DATEPART(HH,a.wks_visit_date) <'4'  then '04' 
			when DATEPART(HH,a.wks_visit_date)>='4' and DATEPART(HH,a.wks_visit_date) <'6'  then '06' 
			when DATEPART(HH,a.wks_visit_date)>='6' and DATEPART(HH,a.wks_visit_date) <'8'  then '08'
			when DATEPART(HH,a.wks_visit_date)>='8' and DATEPART(HH,a.wks_visit_date) <'10'  then '10'  
			when DATEPART(HH,a.wks_visit_date)>='10' and DATEPART(HH,a.wks_visit_date) <'12'  then '12' 
			when DATEPART(HH,a.wks_visit_date)>='12' and DATEPART(HH,a.wks_visit_date) <'14'  then '14' 
			when DATEPART(HH,a.wks_visit_date)>='14' and DATEPART(HH,a.wks_visit_date) <'16'  then '16'
			when DATEPART(HH,a.wks_visit_date)>='16' and DATEPART(HH,a.wks_visit_date) <'18'  then '18'  
			when DATEPART(HH,a.wks_visit_date)>='18' and DATEPART(HH,a.wks_visit_date) <'20'  then '20' 
			when DATEPART(HH,a.wks_visit_date)>='20' and DATEPART(HH,a.wks_visit_date) <'22'  then '22' 
			when DATEPART(HH,a.wks_visit_date)>='22' and DATEPART(HH,a.wks_visit_date) <'24'  then '24' 
			end times,
			--COUNT( CASE WHEN b.process_code='M10' THEN 1 END) AS sl
			--COUNT( CASE WHEN b.process_code='M15' THEN 1 END) AS 叠层,
			COUNT( CASE WHEN b.process_code='N30' THEN 1 END) AS sl
			--COUNT( CASE WHEN b.process_code='N40' THEN 1 END) AS 层压后检验,
			--COUNT( CASE WHEN b.process_code='M45' THEN 1 END) AS 装框,
			--COUNT( CASE WHEN b.process_code='N50' THEN 1 END) AS 清洗,
			--COUNT( CASE WHEN b.process_code='N60' THEN 1 END) AS 全检
			FROM [mes_main].[dbo].[trace_workstation_visit] a
			join mes_main.dbo.config_workstation b
			on a.wks_id = b.wks_id 
			--where YEAR(a.wks_visit_date)=YEAR(GETDATE()) and month(a.wks_visit_date)=month(GETDATE()) and day(a.wks_visit_date)=day(GETDATE())
			group by 
			case  
			when DATEPART(HH,a.wks_visit_date)>='0' and DATEPART(HH,a.wks_visit_date) <'2'  then '02'  
			when DATEPART(HH,a.wks_visit_date)>='2' and DATEPART(HH,a.wks_visit_date) <'4'  then '04' 
			when DATEPART(HH,a.wks_visit_date)>='4' and DATEPART(HH,a.wks_visit_date) <'6'  then '06' 
			when DATEPART(HH,a.wks_visit_date)>='6' and DATEPART(HH,a.wks_visit_date) <'8'  then '08'
			when DATEPART(HH,a.wks_visit_date)>='8' and DATEPART(HH,a.wks_visit_date) <'10'  then '10'  
			when DATEPART(HH,a.wks_visit_date)>='10' and DATEPART(HH,a.wks_visit_date) <'12'  then '12' 
			when DATEPART(HH,a.wks_visit_date)>='12' and DATEPART(HH,a.wks_visit_date) <'14'  then '14' 
			when DATEPART(HH,a.wks_visit_date)>='14' and DATEPART(HH,a.wks_visit_date) <'16'  then '16'
			when DATEPART(HH,a.wks_visit_date)>='16' and DATEPART(HH,a.wks_visit_date) <'18'  then '18'  
			when DATEPART(HH,a.wks_visit_date)>='18' and DATEPART(HH,a.wks_visit_date) <'20'  then '20' 
			when DATEPART(HH,a.wks_visit_date)>='20' and DATEPART(HH,a.wks_visit_date) <'22'  then '22' 
			when DATEPART(HH,a.wks_visit_date)>='22' and DATEPART(HH,a.wks_visit_date) <'24'  then '24' 
			end";
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;

            }
        }  
        
         /// <summary>
         /// Returns the given process code, as column station, when at least one workstation has
         /// that code. DISTINCT on a column filtered to one value leaves either one row or none, so
         /// this acts as an existence check.
         /// </summary>
         public List<object> TwohoursZD(string pallet)
        {
            using (var db = new mesModel())
            {
                string sql = @"
SELECT distinct process_code as 'station' 
from mes_main.dbo.config_workstation 
			where process_code='"+EscapeSqlText(pallet)+"'";
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;

            }
        }
        
                 /// <summary>
                 /// Builds a single summary row for the database server's current date. It holds
                 /// today's count per process plus IV, EL and packing counts, each paired with a
                 /// percentage against the matching target argument. workshop optionally narrows
                 /// every count.
                 /// </summary>
                 public List<object> FourHours(string workshop,string Weld,string Lamin,string Lamination,string LaminationQC,string Frame,string Clean,string IV,string EL,string Complete,string Pack)
        {
            using (var db = new mesModel())
            {
               // wh uses alias b and whzd uses alias ZD, matching the aliases inside the
               // subqueries. wh also goes into the BZ subquery, where b is wo_mfg, so there the
               // workshop is matched against the work order's area_code.
               string  wh = string.Empty;
               string whzd = string.Empty;
               string qjweld = string.Empty;
               string qjlamin =string.Empty;
               string qjlaminations = string.Empty;
               string qjlaminationsqc =string.Empty;
               string qjframe = string.Empty;
               string qjclean= string.Empty;
               string qjiv = string.Empty;
               string qjel = string.Empty;
               string qjcomplete = string.Empty;
               string qjpack = string.Empty;


                 if( !string.IsNullOrEmpty(workshop)){
                    wh = "and b.area_code = '"+ EscapeSqlText(workshop) +"' ";
                    whzd = "and ZD.area_code = '"+ EscapeSqlText(workshop) +"' ";
                }
                 // Each target selects one of three ratio items. If it is non-empty and not "0",
                 // the item divides count*100 by the target. Exactly "0" gives the text '100', and
                 // null or empty gives '0'. For example, 45 welds with Weld "60" give
                 // 45*100.00/60, which rounds and casts to numeric(20,2) and returns "75.00".
                 // "0.0" or "abc" take the first branch, and ToSqlNumber turns them into NULL, so
                 // the ratio is NULL.
                 if(!string.IsNullOrEmpty(Weld) && Weld !="0"){
                     qjweld = @" GZ.焊接,convert(varchar(50),cast(ROUND((GZ.焊接 *100.00/"+ToSqlNumber(Weld)+@"),2) as numeric(20,2))) as 焊接比例,";                     
                }else if(Weld =="0"){
                    qjweld =@" GZ.焊接,'100' as 焊接比例,";
                }else {
                    qjweld =@" GZ.焊接,'0' as 焊接比例,";
                }
                if( !string.IsNullOrEmpty(Lamin)&& Lamin!="0"){
                    qjlamin = @"GZ.叠层,convert(varchar(50),cast(ROUND((GZ.叠层 *100.00/"+ToSqlNumber(Lamin)+@"),2) as numeric(20,2))) as 叠层比例,";
                }else if(Lamin=="0"){
                    qjlamin =@"GZ.叠层,'100' as 叠层比例,";
                }else {
                    qjlamin =@"GZ.叠层,'0' as 叠层比例,";
                }
                if(!string.IsNullOrEmpty(Lamination) && Lamination!="0"){
                    qjlaminations =@"GZ.层压,convert(varchar(50),cast(ROUND((GZ.层压 *100.00/"+ToSqlNumber(Lamination)+@"),2) as numeric(20,2))) as 层压比例,";
                }else if(Lamination=="0"){
                    qjlaminations =@"GZ.层压,'100' as 层压比例,";
                }else {
                    qjlaminations =@"GZ.层压,'0' as 层压比例,";
                }
                if( !string.IsNullOrEmpty(LaminationQC) && LaminationQC!="0"){
                    qjlaminationsqc =@"GZ.层压后检验,convert(varchar(50),cast(ROUND((GZ.层压后检验 *100.00/"+ToSqlNumber(LaminationQC)+@"),2) as numeric(20,2))) as 层压后检验比例,";
                }else if(LaminationQC=="0"){
                    qjlaminationsqc =@"GZ.层压后检验,'100' as 层压后检验比例,";
                }else {
                    qjlaminationsqc =@"GZ.层压后检验,'0' as 层压后检验比例,";
                }
                if( !string.IsNullOrEmpty(Frame) && Frame!="0"){
                    qjframe =@"GZ.装框,convert(varchar(50),cast(ROUND((GZ.装框 *100.00/"+ToSqlNumber(Frame)+@"),2) as numeric(20,2))) as 装框比例,";
                }else if(Frame=="0"){
                    qjframe =@"GZ.装框,'100' as 装框比例,";
                }else {
                    qjframe =@"GZ.装框,'0' as 装框比例,";
                }
                if(!string.IsNullOrEmpty(Clean) && Clean!="0"){
                    qjclean = @"GZ.清洗,convert(varchar(50),cast(ROUND((GZ.清洗 *100.00/"+ToSqlNumber(Clean)+@"),2) as numeric(20,2))) as 清洗比例,";
                }else if(Clean=="0"){
                    qjclean =@"GZ.清洗,'100' as 清洗比例,";
                }else {
                    qjclean = @"GZ.清洗,'0' as 清洗比例,";
                }    
                if(!string.IsNullOrEmpty(IV) && IV!="0"){
                    // IV and EL come from left-joined subqueries rather than from GZ. The ratio
                    // reads the bare iv column, and the IV subquery is an ungrouped COUNT, so it
                    // always supplies one row.
                    qjiv =@"isnull(IV.iv,0)as IV测试,convert(varchar(50),cast(ROUND((iv *100.00/"+ToSqlNumber(IV)+@"),2) as numeric(20,2))) as IV比例,";
                }else if(IV=="0"){
                    qjiv =@"isnull(IV.iv,0)as IV测试,'100' as IV比例,";
                }else {
                    qjiv =@"isnull(IV.iv,0)as IV测试,'0' as IV比例,";
                }
                if(!string.IsNullOrEmpty(EL) && EL!="0"){
                    qjel =@"isnull(EL.el,0)as EL测试,convert(varchar(50),cast(ROUND((el *100.00/"+ToSqlNumber(EL)+@"),2) as numeric(20,2))) as EL比例,";
                }else if(EL=="0"){
                    qjel =@"isnull(EL.el,0)as EL测试,'100' as EL比例,";
                }else {
                    qjel =@"isnull(EL.el,0)as EL测试,'0' as EL比例,";
                }
                if(!string.IsNullOrEmpty(Complete) && Complete!="0"){
                    qjcomplete = @"GZ.全检,convert(varchar(50),cast(ROUND((GZ.全检 *100.00/"+ToSqlNumber(Complete)+@"),2) as numeric(20,2))) as 全检比例,";
                }else if(Complete=="0"){
                    qjcomplete = @"GZ.全检,'100' as 全检比例,";
                }else {
                    qjcomplete = @"GZ.全检,'0' as 全检比例,";
                }
                // qjpack is the only fragment without a trailing comma. It must stay last in the
                // select list that is concatenated below.
                if( !string.IsNullOrEmpty(Pack) && Pack!="0"){
                    qjpack = @"BZ.BZ as 包装,convert(varchar(50),cast(ROUND((BZ.BZ *100.00/"+ToSqlNumber(Pack)+@"),2) as numeric(20,2))) as 包装比例";
                }else if(Pack=="0"){
                    qjpack =@"BZ.BZ as 包装,'100' as 包装比例";
                }else {
                    qjpack = @"BZ.BZ as 包装,'0' as 包装比例";
                }
                // Each subquery is an ungrouped aggregate with the constant N = 1, so it yields
                // exactly one row even when nothing matches. The joins on N place these rows side
                // by side as one result row. Every date filter compares year, month and day with
                // GETDATE(), so "today" follows the database server's clock. BZ counts serials
                // packed today by pack_date and is joined through EL.N.
                string sql = @"select"+qjweld+qjlamin+qjlaminations+qjlaminationsqc+qjframe+qjclean+qjiv+qjel+qjcomplete+qjpack+@"   
from (
SELECT
      COUNT( CASE WHEN b.process_code='M10' THEN 1 END) AS 焊接,
      COUNT( CASE WHEN b.process_code='M15' THEN 1 END) AS 叠层,
      COUNT( CASE WHEN b.process_code='N30' THEN 1 END) AS 层压,
      COUNT( CASE WHEN b.process_code='N40' THEN 1 END) AS 层压后检验,
      COUNT( CASE WHEN b.process_code='M45' THEN 1 END) AS 装框,
      COUNT( CASE WHEN b.process_code='N50' THEN 1 END) AS 清洗,
      COUNT( CASE WHEN b.process_code='N60' THEN 1 END) AS 全检,
      1 AS N
      FROM [mes_main].[dbo].[trace_workstation_visit] a
      join mes_main.dbo.config_workstation b
      on a.wks_id = b.wks_id 
      where YEAR(a.wks_visit_date)=YEAR(GETDATE()) and month(a.wks_visit_date)=month(GETDATE()) and day(a.wks_visit_date)=day(GETDATE())
            "+wh+@"
      --WHERE b.area_code =1
      )GZ
left join ( SELECT count(serial_nbr) as iv,1 AS N
      FROM [mes_level2_iface].[dbo].[iv] a
      left join mes_main.dbo.config_workstation ZD
      on a.wks_id=ZD.wks_id
       where YEAR(a.wks_visit_date)=YEAR(GETDATE()) and month(a.wks_visit_date)=month(GETDATE()) and day(a.wks_visit_date)=day(GETDATE())
            "+whzd+@"
      --WHERE ZD.area_code =1 and a.wks_visit_date >= '2018-04-27 22:57:38.507' and a.wks_visit_date < '2019-04-27 22:57:38.507'
      )IV
on GZ.N=IV.N
left join ( SELECT count(serial_nbr) as el,1 AS N
      FROM [mes_level2_iface].[dbo].[el] a
      left join mes_main.dbo.config_workstation ZD
      on a.wks_id=ZD.wks_id
      where YEAR(a.wks_visit_date)=YEAR(GETDATE()) and month(a.wks_visit_date)=month(GETDATE()) and day(a.wks_visit_date)=day(GETDATE())
      and a.process_code = 'HEL' "+whzd+@"
      --WHERE ZD.area_code =1 and a.wks_visit_date >= '2018-04-27 22:57:38.507' and a.wks_visit_date < '2019-04-27 22:57:38.507'
      )EL
on GZ.N=EL.N
left join ( SELECT count(serial_nbr) as qel,1 AS N
      FROM [mes_level2_iface].[dbo].[el] a
      left join mes_main.dbo.config_workstation ZD
      on a.wks_id=ZD.wks_id
      where YEAR(a.wks_visit_date)=YEAR(GETDATE()) and month(a.wks_visit_date)=month(GETDATE()) and day(a.wks_visit_date)=day(GETDATE())
      and a.process_code = 'QEL' and ZD.area_code = '1' and a.wks_id != 'QEL003'
      --WHERE ZD.area_code =1 and a.wks_visit_date >= '2018-04-27 22:57:38.507' and a.wks_visit_date < '2019-04-27 22:57:38.507'
      )QEL
on GZ.N=QEL.N
left join ( SELECT count(serial_nbr) as BZ,1 AS N
      FROM mes_main.dbo.assembly_status a
      left join mes_main.dbo.wo_mfg b
      on a.workorder = b.workorder
      where YEAR(a.pack_date)=YEAR(GETDATE()) and month(a.pack_date)=month(GETDATE()) and day(a.pack_date)=day(GETDATE())
      "+wh+@"
            --and b.area_code =1 
      )BZ
on BZ.N = EL.N
";
                // The query returns at most one row, so the returned list holds one element unless
                // DynamicListFromSql returns null.
                var o = db.DynamicListFromSql(sql);
                if (o != null)
                    return o.ToList();
                return null;

            }
        }

      
    }
}
