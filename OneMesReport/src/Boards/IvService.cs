/*
 * Reads IV test records for the current shift and counts serial numbers per area, line and power
 * gear. The counts cover either all tested modules or only those with defect records, or compare
 * each line and work order against the top power gear's range. Every query uses the shift computed
 * from the time captured when the instance was created, so one instance keeps reporting the same
 * shift. Area and line filters are bound as SQL parameters, and the single database client opened
 * at construction is released by Dispose.
 */
using Apewer.Source;
using One;
using One.MesReport.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace One.MesReport.Boards {

    public class IvService : IDisposable {

        /// <summary>
        /// Captured once at construction; every query of this instance uses the shift that contains
        /// this moment.
        /// </summary>
        private DateTime now = DateTime.Now;

        /// <summary>
        /// Opened when the instance is created and shared by all queries; Dispose releases it, so
        /// the instance must not be queried afterwards.
        /// </summary>
        private IDbClient mes = OneSources.MesMain(true);

        public void Dispose() {
            mes.Dispose();
        }

        public AreaIVInfo[] GetAreaIVInfo(string areaCode) {
            var period = Period.Shift(now);
            var SQLcode = "";
            var parameters = new List<IDataParameter>();
            // An empty area code adds no filter, so every row with a known workstation area is
            // counted.
            if (areaCode.NotEmpty()) {
                SQLcode += " and e.area_code = @area_code";
                parameters.Add(new SqlParameter("@area_code", areaCode));
            }
            // The inner query gives one row per area, line and serial, where power_grade is the
            // highest gear whose range holds pmax, with Min inclusive and Max exclusive, or 0 when
            // none matches; for example pmax 405 against a gear 3 range of [400, 410) yields 3.
            // The outer query then counts serials per grade.
            var SQL = $@" select a.area_code,a.line_id,a.power_grade,count(1) num from ( 
                         select e.area_code,e.line_id,a.serial_nbr,
						  max(case when b.pmax >= d.Min AND b.pmax < d.Max then d.Gear else 0 end) power_grade
                          from[mes_level2_iface].[dbo].[iv] b
                          left join[mes_main].[dbo].[assembly_status] a on a.serial_nbr = b.serial_nbr
                          left join mes_main.dbo.config_workstation e on b.wks_id = e.wks_id
                          left join mes_main.dbo.NormalGear d on a.workorder = d.workorder and d.Type = 'NormalPowerGear'
                          where e.area_code is not null and b.wks_visit_date >= '{period.BeginLucid}' and b.wks_visit_date < '{period.EndLucid}'
                            {SQLcode} and a.serial_nbr is not null
							group by e.area_code,e.line_id,a.serial_nbr
							) a group by a.area_code,a.line_id,a.power_grade";
            return mes.Query<AreaIVInfo>(SQL, parameters);
        }

        public AreaIVInfo[] GetAreaIVDefectInfo(string areaCode) {
            var period = Period.Shift(now);
            var SQLcode = "";
            var parameters = new List<IDataParameter>();
            if (areaCode.NotEmpty()) {
                SQLcode += " and e.area_code = @area_code";
                parameters.Add(new SqlParameter("@area_code", areaCode));
            }
            // Same grading as the IV query, but the right join to defects keeps only serials that
            // have defect rows, and the area condition then drops defect rows with no matching IV
            // record; unlike the IV query, nothing requires the assembly serial to exist.
            var SQL = $@" select a.area_code,a.line_id,a.power_grade,count(1) num from ( 
                          select e.area_code,e.line_id,a.serial_nbr,
						  max(case  when b.pmax >= d.Min AND b.pmax < d.Max then d.Gear else 0 end) power_grade
                          from[mes_level2_iface].[dbo].[iv] b
                          left join[mes_main].[dbo].[assembly_status] a on a.serial_nbr = b.serial_nbr
                          left join mes_main.dbo.config_workstation e on b.wks_id = e.wks_id
                          left join mes_main.dbo.NormalGear d on a.workorder = d.workorder and d.Type = 'NormalPowerGear'
                          right join mes_main.dbo.defects def on def.serial_nbr = b.serial_nbr
                          where e.area_code is not null and b.wks_visit_date >= '{period.BeginLucid}' and b.wks_visit_date < '{period.EndLucid}'
                           {SQLcode} GROUP BY e.area_code,e.line_id,a.serial_nbr
							) a group by a.area_code,a.line_id,a.power_grade";
            return mes.Query<AreaIVInfo>(SQL, parameters);
        }

        /// <summary>
        /// Adds its parameters to the caller's list and returns the matching SQL fragment, so that
        /// list must be passed to the same query that receives the fragment.
        /// </summary>
        private static string LineCondition(string areaCode, string lineId, List<IDataParameter> parameters) {
            var SQLcode = "";
            if (areaCode.NotEmpty()) {
                SQLcode += " AND c.area_code = @area_code";
                parameters.Add(new SqlParameter("@area_code", areaCode));
            }

            if (lineId.NotEmpty()) {
                // A pipe-separated list gets one numbered parameter per item: "L1|L2" binds
                // @line_id0 and @line_id1 and yields IN (@line_id0,@line_id1).
                if (lineId.IndexOf("|") > -1) {
                    var lids = lineId.Split('|');
                    var names = new List<string>();
                    for (var i = 0; i < lids.Length; i++) {
                        var name = "@line_id" + i.ToString();
                        names.Add(name);
                        parameters.Add(new SqlParameter(name, lids[i]));
                    }
                    SQLcode += " AND c.line_id IN (" + string.Join(",", names) + ") ";
                } else {
                    SQLcode += " AND c.line_id = @line_id";
                    parameters.Add(new SqlParameter("@line_id", lineId));
                }
            }
            return SQLcode;
        }

        public IVTestModel[] GetIVStandard(string areaCode,string lineId) {
            var period = Period.Shift(now);
            var parameters = new List<IDataParameter>();
            var SQLcode = LineCondition(areaCode, lineId, parameters);
            // Each work order is matched only to its highest NormalPowerGear gear, and a serial
            // counts when pmax lies within that gear's Min and Max, both inclusive; rows with no
            // such gear fail the comparison and drop out.
            var SQL = @"SELECT COUNT(DISTINCT i.serial_nbr) as production,
c.line_id as lineId,a.workorder AS workorder,n.Gear AS gear
FROM [mes_level2_iface].[dbo].[iv] i
LEFT JOIN [mes_main].[dbo].[config_workstation] c ON c.wks_id = i.wks_id
LEFT JOIN [mes_main].[dbo].[assembly_status] a ON a.serial_nbr = i.serial_nbr
LEFT JOIN [mes_main].[dbo].[NormalGear] n ON n.WorkOrder = a.workorder AND n.Gear = (SELECT  MAX(Gear) FROM [mes_main].[dbo].[NormalGear]  WHERE WorkOrder = a.workorder AND Type = 'NormalPowerGear')
where i.wks_visit_date >= '" + period.BeginLucid + @"' AND i.wks_visit_date < '" + period.EndLucid + @"' AND a.workorder IS NOT NULL AND i.pmax >= n.[Min] AND i.pmax <= n.[Max] " + SQLcode + @" 
GROUP BY c.line_id,a.workorder,n.Gear ORDER BY c.line_id ";
            return mes.Query<IVTestModel>(SQL, parameters);
        }

        public IVTestModel[] GetIVLow(string areaCode, string lineId) {
            var period = Period.Shift(now);
            var parameters = new List<IDataParameter>();
            var SQLcode = LineCondition(areaCode, lineId, parameters);
            // Identical to the standard query except that it counts serials whose pmax is below
            // the Min of the work order's highest gear.
            var SQL = @"SELECT COUNT(DISTINCT i.serial_nbr) as production,
c.line_id as lineId,a.workorder AS workorder,n.Gear AS gear
FROM [mes_level2_iface].[dbo].[iv] i
LEFT JOIN [mes_main].[dbo].[config_workstation] c ON c.wks_id = i.wks_id
LEFT JOIN [mes_main].[dbo].[assembly_status] a ON a.serial_nbr = i.serial_nbr
LEFT JOIN [mes_main].[dbo].[NormalGear] n ON n.WorkOrder = a.workorder AND n.Gear = (SELECT  MAX(Gear) FROM [mes_main].[dbo].[NormalGear]  WHERE WorkOrder = a.workorder AND Type = 'NormalPowerGear')
where i.wks_visit_date >= '" + period.BeginLucid + @"' AND i.wks_visit_date < '" + period.EndLucid + @"' AND a.workorder IS NOT NULL AND i.pmax < n.[Min] " + SQLcode + @" 
GROUP BY c.line_id,a.workorder,n.Gear ORDER BY c.line_id ";
            return mes.Query<IVTestModel>(SQL, parameters);
        }
    }
}
