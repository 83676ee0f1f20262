/*
 * Builds the packing-information report by turning a filter object into one SQL query over packed
 * pallets, their modules, IV test data and material attributes, and returning the rows. Execute
 * picks one of two paths from Profile, and each goes through the inherited generic Standard
 * helper, which hands a database client and the filled Condition to a private query method. Both
 * query methods build the same WHERE fragments from the filters and differ mainly in the columns
 * they select and the extra tables they join. Row and LPRow receive the results of the two paths.
 */
using Apewer;
using Apewer.Source;
using One.MesFactory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    [Template("包装信息查询表", "/report/mes/GetPackOutput")]
    public sealed partial class 包装信息查询表 : TemplateBase
    {

        /// <summary>
        /// Filter values for both queries, all as text; a null or empty field adds no condition, so
        /// an empty Condition returns every packed pallet row.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string AreaCodes { get; set; }
            public string WorkOrders { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string Grade { get; set; }
            public string Serials { get; set; }
            public string Pallets { get; set; }
            public string CheckNo { get; set; }
        }

        /// <summary>
        /// The report is offered unconditionally.
        /// </summary>
        public override bool Available()
        {
            return true;
        }

        /// <summary>
        /// Picks the LPRow query when Profile contains "telvofen" (case-sensitive, anywhere in the
        /// text) and the Row query otherwise.
        /// </summary>
        public override string Execute()
        {
            if (Profile.Contains("telvofen"))
            {
                return LPStandard();
            }
            return Standard();
        }

        /// <summary>
        /// Passes the Profile selector and a delegate to the generic helper; the delegate ignores
        /// its third argument and runs the Row query with the client and condition it receives.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Same wiring as the wrapper above, but the result type is LPRow and the LPStandard query
        /// runs.
        /// </summary>
        string LPStandard() => this.Standard<Condition, LPRow>(x => x.Profile, (db, x, f) => LPStandard(db, x));

        /// <summary>
        /// Result of the standard query; most property names match the column aliases in Standard's
        /// SELECT, such as palletNbr and workOrder.
        /// </summary>
        public class Row
        {
            public string factory_alias { get; set; }
            public string classShift { get; set; }
            public string workOrder { get; set; }
            public string serialNbr { get; set; }
            public string palletNbr { get; set; }
            public string powerGrade { get; set; }
            public string currentGrade { get; set; }
            public string finalGrade { get; set; }
            public string moduleColor { get; set; }
            public string pmax { get; set; }
            public string voc { get; set; }
            public string isc { get; set; }
            public string vpm { get; set; }
            public string ipm { get; set; }
            public string ff { get; set; }

            /// <summary>
            /// Filled from the IV module surface temperature, which the query aliases as tmod.
            /// </summary>
            public string tmod { get; set; }

            /// <summary>
            /// 电池片效率
            /// </summary>
            public string cell_eff { get; set; }
            public string packDate { get; set; }
            public string palletCreateTime { get; set; }
            public string palletFinishTime { get; set; }
            public string wksDesc { get; set; }
        }
        /// <summary>
        /// Result of the LPStandard query; each property name matches a column alias there, and
        /// many of them receive an empty string from that query.
        /// </summary>
        public class LPRow
        {
            /*工厂*/
            public string factory_alias { get; set; }
            /*生产线*/
            public string line { get; set; }
            /*栅线*/
            public string busbar_type_desc { get; set; }
            /*产品规格*/
            public string mod_spec_desc { get; set; }
            /*电池片数*/
            public long cell_qty { get; set; }
            /*托盘编号*/
            public string palletNbr { get; set; }
            /*包装顺序*/
            public string serial_pack_seq { get; set; }
            /*工单号*/
            public string workOrder { get; set; }
            /*条码*/
            public string serialNbr { get; set; }
            /*包装人员*/
            public string pack_name { get; set; }
            /*包装时间*/
            public string pack_date { get; set; }
            /*TEST_DATETIME时间*/
            public string TEST_DATETIME { get; set; }
            /*IV机台编号*/
            public string iv_wks_id { get; set; }
            /*功率档*/
            public string powerGrade { get; set; }
            /*电流档*/
            public string currentGrade { get; set; }
            /*外观等级*/
            public string serial_exterior { get; set; }
            /*EL等级*/
            public string serial_el { get; set; }
            /*最终等级*/
            public string finalGrade { get; set; }
            /*Pmax值*/
            public string pmax { get; set; }
            /*FF值*/
            public string ff { get; set; }
            /*Voc值*/
            public string voc { get; set; }
            /*Isc值*/
            public string isc { get; set; }
            /*Vpm值*/
            public string vpm { get; set; }
            /*Ipm值*/
            public string ipm { get; set; }
            /*Rs值*/
            public string Rs { get; set; }
            /*Rsh值*/
            public string Rsh { get; set; }
            /*packIndex*/
            public string packIndex { get; set; }
            /*CTM*/
            public string CTM { get; set; }
            /*EnvTemp*/
            public string EnvTemp { get; set; }
            /*SurfTemp*/
            public string SurfTemp { get; set; }
            /*电池片厂家*/
            public string cell_supdesc { get; set; }
            /*电池片效率*/
            public string cell_eff { get; set; }
            /*组件颜色*/
            public string moduleColor { get; set; }
            /*电池片等级*/
            public string cell_grade { get; set; }
            /*电池片类型*/
            public string cell_type { get; set; }
            /*电池片面积*/
            public string cell_large { get; set; }
            /*母批号*/
            public string lot_nbr { get; set; }
            /*托盘状态*/
            public string pallet_status { get; set; }
            /*晶体类型*/
            public string crys_type_desc { get; set; }
            /// <summary>
            /// These material columns are selected as '' in LPStandard, so they only reach the
            /// report as empty text.
            /// </summary>
            public string cell_spec { get; set; }
            public string cell_uop { get; set; }
            public string hulian_supdesc { get; set; }
            public string huiliu_supdesc { get; set; }
            public string eva_supdesc { get; set; }
            public string eva_spec { get; set; }
            public string eva2_supdesc { get; set; }
            public string eva2_spec { get; set; }
            public string eva3_supdesc { get; set; }
            public string eva3_spec { get; set; }
            public string eva4_supdesc { get; set; }
            public string eva4_spec { get; set; }
            public string eva5_supdesc { get; set; }
            public string eva5_spec { get; set; }
            public string glass_supdesc { get; set; }
            public string glass_spec { get; set; }
            public string bksheet_supdesc { get; set; }
            public string bksheet_spec { get; set; }
            public string lframe_supdesc { get; set; }
            public string lframe_spec { get; set; }
            public string frameglue_supdesc { get; set; }
            public string abglue_supdesc { get; set; }
            public string aglue_supdesc { get; set; }
            public string bglue_supdesc { get; set; }
            public string jbox_spec { get; set; }
            public string jbox_supdesc { get; set; }
            public string bl { get; set; }
            public string cell_size_ID { get; set; }
            public string cell_kind { get; set; }
        }

        /// <summary>
        /// Doubles every single quote so each value can sit inside a quoted SQL literal, e.g. A'1
        /// becomes A''1; null values pass through unchanged.
        /// </summary>
        private static IEnumerable<string> Escape(IEnumerable<string> values)
        {
            return values.Select(v => v == null ? v : v.Replace("'", "''"));
        }

        /// <summary>
        /// Builds the WHERE fragment from the filters, runs one query, and throws SqlException when
        /// the client reports failure.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {

            // Each fragment starts with " and" because the query ends with "where 1=1", so any
            // subset of filters can be appended in any order.
            string whereSql = string.Empty;
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                // Area codes match the workstation joined through the pallet's wks_id, not the
                // module itself.
                whereSql += " and d.area_code  IN ('" + string.Join("','", Escape(condition.AreaCodes.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                whereSql += " and b.workorder  IN ('" + string.Join("','", Escape(condition.WorkOrders.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.Serials))
            {
                whereSql += " and b.serial_nbr IN ('" + string.Join("','", Escape(condition.Serials.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.Pallets))
            {
                whereSql += " and a.pallet_nbr  IN ('" + string.Join("','", Escape(condition.Pallets.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                // A time that cannot be parsed stops the report with a localized message instead
                // of dropping the filter.
                var d = ClockUtility.Parse(condition.BeginTime);
                if (d == null) throw new Exception(this.Lang.First(300087, "时间不存在"));
                // Time filters apply to the pallet's end_time (its finish time), not to each
                // module's pack date.
                whereSql += " and a.end_time >= '" + d.Sql() + "' ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var d = ClockUtility.Parse(condition.EndTime);
                if (d == null) throw new Exception(this.Lang.First(300087, "时间不存在"));
                // The end bound is inclusive here (<=).
                whereSql += " and a.end_time <= '" + d.Sql() + "' ";
            }
            if (!string.IsNullOrEmpty(condition.Grade))
            {
                // "0" selects pallets whose status is 0; any other non-empty value, such as "1" or
                // "A", selects status greater than 0.
                if (condition.Grade == "0") whereSql += " and a.pallet_status = 0 ";
                else whereSql += " and a.pallet_status > 0 ";
            }
            if (!string.IsNullOrEmpty(condition.CheckNo))
            {
                // Check number is one exact value, not a list, and is escaped inline the same way
                // Escape does.
                whereSql += " and a.check_nbr = '" + condition.CheckNo.Replace("'", "''") + "' ";
            }
            // cell_eff prefers the lot-level attribute h and falls back to the part-level
            // attribute g when h has no value; DISTINCT collapses duplicate rows the joins can
            // produce, and results sort by pallet, then newest module pack date first.
            string sql = $@"
select DISTINCT a.pallet_nbr as palletNbr, a.power_grade as powerGrade, b.current_grade as currentGrade, a.final_grade as finalGrade,b.Module_Color as moduleColor,a.pack_date palletCreateTime, a.end_time palletFinishTime,
b.workorder as workOrder, b.serial_nbr as serialNbr, b.pack_date as packDate,
c.pallet_status_desc, 
d.wks_desc as wksDesc,
e.pmax, e.voc, e.isc, e.vpm, e.ipm, e.ff,e.surf_temp tmod,
case when h.attr_value is null then g.attr_value else h.attr_value  end as cell_eff
from mes_main.dbo.pack_pallets a
left join mes_main.dbo.assembly_status b on a.pallet_nbr = b.pallet_nbr
left join mes_main.dbo.df_pallet_status c on a.pallet_status = c.pallet_status
left join mes_main.dbo.config_workstation d on a.wks_id = d.wks_id
left join mes_level2_iface.dbo.iv e on b.serial_nbr = e.serial_nbr
left join (select  * from  trace_componnet_lot where part_type='CELL') f on b.serial_nbr = f.serial_nbr
left join (select * from mes_main.dbo.config_mat_attr where attr_code='cell_eff') g on f.part_nbr = g.part_nbr--母批属性表
left join (select * from mes_main.dbo.config_mat_cell_attr where attr_code='cell_eff') h on f.lot_nbr = h.lot_nbr
where 1=1 {whereSql} order by a.pallet_nbr, b.pack_date desc
    ";
            // The query result is disposed after Fill copies it into Row objects.
            using (var q = mesMain.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                return q.Fill<Row>().ToArray();
            }
        }

        /// <summary>
        /// Customer variant chosen in Execute when the profile contains "telvofen". It uses the
        /// same filters, but many columns are returned as empty strings, and it adds product data
        /// and a defect flag.
        /// </summary>
        private LPRow[] LPStandard(IDbClient mesMain, Condition condition)
        {

            // Filter building matches Standard line for line except the end-time bound and the
            // unlocalized error text.
            string whereSql = string.Empty;
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                whereSql += " and d.area_code  IN ('" + string.Join("','", Escape(condition.AreaCodes.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                whereSql += " and b.workorder  IN ('" + string.Join("','", Escape(condition.WorkOrders.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.Serials))
            {
                whereSql += " and b.serial_nbr IN ('" + string.Join("','", Escape(condition.Serials.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.Pallets))
            {
                whereSql += " and a.pallet_nbr  IN ('" + string.Join("','", Escape(condition.Pallets.SplitValues())) + "')";
            }
            if (!string.IsNullOrEmpty(condition.BeginTime))
            {
                var d = ClockUtility.Parse(condition.BeginTime);
                if (d == null) throw new Exception("时间不存在");
                whereSql += " and a.end_time >= '" + d.Sql() + "' ";
            }
            if (!string.IsNullOrEmpty(condition.EndTime))
            {
                var d = ClockUtility.Parse(condition.EndTime);
                if (d == null) throw new Exception("时间不存在");
                // Unlike Standard, the end bound is exclusive (<), so a pallet finished exactly at
                // EndTime is left out.
                whereSql += " and a.end_time < '" + d.Sql() + "' ";
            }
            if (!string.IsNullOrEmpty(condition.Grade))
            {
                if (condition.Grade == "0") whereSql += " and a.pallet_status = 0 ";
                else whereSql += " and a.pallet_status > 0 ";
            }
            if (!string.IsNullOrEmpty(condition.CheckNo))
            {
                whereSql += " and a.check_nbr = '" + condition.CheckNo.Replace("'", "''") + "' ";
            }
            // Adds config_products by product_code for busbar, spec, cell count and crystal type,
            // and a defects subquery grouped by serial_nbr so each module matches at most one
            // defect row; bl becomes 有不良 when any defect exists and 无不良 otherwise.
            string sql = $@"
           select DISTINCT 
             '' as line, --线别 
             i.busbar_type_desc, --栅线 
             i.mod_spec_desc, --产品规格 
             i.cell_qty, --电池片数
             a.pallet_nbr as palletNbr, --托盘号     
             b.workorder as workOrder, --工单号 
             b.serial_nbr as serialNbr, --组件序列号 
			 '' as serial_pack_seq, --包装顺序  
			 '' as packIndex, --包装序号
             a.operators as pack_name,  --包装员工
             b.pack_date,  --包装时间 
             '' as TEST_DATETIME, --TEST_DATETIME 
             '' as iv_wks_id, --IV机台编号  
             a.power_grade as powerGrade, --功率档 
             b.current_grade as currentGrade,  --电流档  
             '' as serial_exterior,--外观等级   
             '' as serial_el,--EL等级   
             a.final_grade as finalGrade, --最终等级
             e.pmax, --pmax 
             e.ff, --ff 
             e.voc, --voc 
             e.isc, --isc 
             e.vpm, --vpm 
             e.ipm, --ipm 
             e.rs as Rs, --Rs 
             e.rsh as Rsh, --Rsh 
             '' as  CTM, --CTM    
             e.env_temp as EnvTemp, --EnvTemp 
             e.surf_temp as SurfTemp, --SurfTemp 
	           b.Module_Color as moduleColor, --组件颜色 
             f.lot_nbr, --批次号 
             a.pallet_status, --托盘状态
             i.crys_type_desc,  --晶体类型 

             '' as cell_supdesc, --电池片厂家 
             '' as cell_grade,--电池片等级  
             '' as cell_type, --电池片类型 
             '' as cell_eff, --电池片效率 
			 '' as cell_spec, --电池片规格 
             '' as cell_uop,--电池片效率档
             '' as cell_large,--电池片面积
             '' as  hulian_supdesc,--互联条厂商  
             '' as  huiliu_supdesc,--汇流条厂商  
             '' as  eva_supdesc,--eva厂商  
             '' as  eva_spec,--eva规格  
             '' as  eva2_supdesc,--高透eva厂商  
             '' as  eva2_spec,--高透eva规格 
             '' as  eva3_supdesc,--POE厂商  
             '' as  eva3_spec,--POE规格 
             '' as  eva4_supdesc,--EPE厂商  
             '' as  eva4_spec,--EPE规格 
             '' as  eva5_supdesc,--高透EPE厂商  
             '' as  eva5_spec,--高透EPE规格 
             '' as  glass_supdesc, --玻璃厂商 
             '' as  glass_spec,--玻璃规格  
             '' as  bksheet_supdesc,--背板厂商  
             '' as  bksheet_spec,--背板规格  
             '' as  lframe_supdesc ,--型材厂商 lframe_supdesc+ sframe_supdesc
             '' as  lframe_spec, --型材规格   lframe_spec+ sframe_spec
             '' as  frameglue_supdesc,--型材胶厂商  
             '' as  abglue_supdesc,--AB胶厂商     
             '' as  aglue_supdesc,--A胶厂商     
             '' as  bglue_supdesc,--B胶厂商     
             '' as  jbox_spec,-- 接线盒规格
             '' as  jbox_supdesc,-- 接线盒厂商
             CASE WHEN j.aiid is null THEN '无不良'	ELSE '有不良' END  as bl,--不良记录  
             '' as  cell_size_ID,--cell_size_ID 
             '' as  cell_kind--cell_kind  
from mes_main.dbo.pack_pallets a
left join mes_main.dbo.assembly_status b on a.pallet_nbr = b.pallet_nbr
left join mes_main.dbo.df_pallet_status c on a.pallet_status = c.pallet_status
left join mes_main.dbo.config_workstation d on a.wks_id = d.wks_id
left join mes_level2_iface.dbo.iv e on b.serial_nbr = e.serial_nbr
left join (select  * from  trace_componnet_lot where part_type='CELL') f on b.serial_nbr = f.serial_nbr
left join (select * from mes_main.dbo.config_mat_attr where attr_code='cell_eff') g on f.part_nbr = g.part_nbr--母批属性表
left join (select * from mes_main.dbo.config_mat_cell_attr where attr_code='cell_eff') h on f.lot_nbr = h.lot_nbr
left join mes_main.dbo.config_products i on a.product_code = i.product_code  --产品
left join (select MIN(aiid) as aiid ,serial_nbr from mes_main.dbo.defects GROUP BY serial_nbr) j on b.serial_nbr = j.serial_nbr --不良
where 1=1 {whereSql} order by a.pallet_nbr, b.pack_date desc
    ";
            // Same failure handling as Standard, filling LPRow instead.
            using (var q = mesMain.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                return q.Fill<LPRow>().ToArray();
            }
        }

        /// <summary>
        /// Loads every column of the serial table for the given serial numbers through its own
        /// connection, which is disposed after the query; the list values are escaped before being
        /// quoted into the IN clause.
        /// </summary>
        private List<Serial> GetSerials(string strseriallist, Poly.Source source, Condition condition)
        {
            List<Serial> lis = new List<Serial>();
            string sql = $@"select  *  from serial  a
      where 1=1  and a.serial_nbr  in ('" + string.Join("','", Escape(strseriallist.SplitValues())) + @"')       
";
            using (var mes = source.Connect())
            {
                var mesdata = mes.Query<Serial>(sql);
                lis.AddRange(mesdata);
            }
            return lis;
        }
        /// <summary>
        /// Classifies a time of day as day shift from 08:30 up to but not including 20:30, and
        /// night shift otherwise; only the time part of the parsed date counts.
        /// </summary>
        private string GetClassShift(string date)
        {
            string dayBeginTime = "08:30";
            string dayEndTime = "20:30";
            TimeSpan dayBegin = DateTime.Parse(dayBeginTime).TimeOfDay;
            TimeSpan dayEnd = DateTime.Parse(dayEndTime).TimeOfDay;
            // Convert.ToDateTime throws FormatException on unparsable text, while a null string
            // becomes DateTime.MinValue, whose 00:00 time falls in the night shift.
            DateTime handleTime = Convert.ToDateTime(date);
            TimeSpan handle = handleTime.TimeOfDay;
            // For example 08:30 gives the day shift, and both 20:30 and 07:59 give the night
            // shift.
            if (handle >= dayBegin && handle < dayEnd)
            {
                return this.Lang.First(40116, "白班");
            }
            else
            {
                return this.Lang.First(40118, "晚班");
            }

        }
    }
}
