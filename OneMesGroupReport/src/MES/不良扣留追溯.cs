/*
 * Traces defects back to the equipment, materials and process history of each serial. Execute runs
 * Standard for each production base chosen by Profile. The inner Standard turns the Condition into
 * extra AND clauses and runs one grouped query that yields a single row per serial. It then maps
 * each result row to a Row stamped with the factory alias and a day or night shift label from
 * GetClassShift.
 */
using Apewer;
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.Source;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 不良扣留追溯
    /// </summary>
    [Template("不良扣留追溯", "/mes/report/DefectHold")]
    public partial class 不良扣留追溯 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }
        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The generic helper picks the database from Profile and passes the factory whose Alias
        /// tags every row; Execute returns the string it produces.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));
        private List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // Every clause starts with " and", and the text is placed after "where 1=1" in the
            // SQL, so any mix of filters, or none, still forms a valid condition.
            var where = " ";
            // AreaCodes, LineIds, WorkOrders and Serials are single strings split into values by
            // SplitValues, with quotes doubled before they enter the IN list.
            if (condition.AreaCodes.NotEmpty())
            {
                where += $" and f.area_code in ('{string.Join("','", condition.AreaCodes.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }

            if (condition.LineIds.NotEmpty())
            {
                where += $" and f.line_id in ('{string.Join("','", condition.LineIds.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }
            // Work orders are matched on assembly_status, so serials without an assembly record
            // drop out whenever this filter is set.
            if (condition.WorkOrders.NotEmpty())
            {
                where += $" and g.workorder in ('{string.Join("','", condition.WorkOrders.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }
            // A given ProcessCode narrows defects to that one code; otherwise only N40 and N60
            // defects are read.
            if (condition.ProcessCode.NotEmpty() )
            {
                
                where += $" and a.process_code = '{condition.ProcessCode.Replace("'", "''")}'";
            }else
            {
                where += $" and a.process_code in ('N40','N60')";

            }
            // This filters on the defect record's own serial, so only those serials are traced.
            if (condition.Serials.NotEmpty())// 限制条码，条码界面会用到
            {
                where += $" and  a.serial_nbr in ('{string.Join("','", condition.Serials.SplitValues().Select(x => x?.Replace("'", "''")))}')";
            }
            // Both time bounds are inclusive and reach SQL Server as text with only quotes
            // doubled, so the server must be able to read them as dates.
            if (condition.BeginTime.NotEmpty())
            {
                where += $" and a.create_date >= '{condition.BeginTime.Replace("'", "''")}'";
            }
            if (condition.EndTime.NotEmpty())
            {
                where += $" and a.create_date <= '{condition.EndTime.Replace("'", "''")}'";

            }
            List<Row> list = new List<Row>();

            // Grouping by serial gives one row per serial even when the left joins multiply rows,
            // and max picks one value per column. The stuff(... for xml path('')) subqueries join
            // all positions and defect names of the serial, not only the filtered ones. Positions
            // A1 and B2 give ",A1,B2", and stuff drops the first comma. Style 120 dates are
            // fixed-width text, so max picks the latest. ghTime is the hours from the M45 visit to
            // the HEL record, or 无 without one. pos keeps return_value up to its first '|', and
            // the appended '|' keeps a value that has none whole.
            var sql = @$"
select a.serial_nbr,
stuff( (select ',' + aa.defect_position from mes_main.dbo.defects aa where aa.serial_nbr = a.serial_nbr for xml path('')),1,1,'') position,
stuff( (select ',' + dd.defect_type_desc from mes_main.dbo.defects aa left join mes_main.dbo.config_defect_type dd on aa.defect_type_id = dd.defect_type_id where aa.serial_nbr = a.serial_nbr for xml path('')),1,1,'') defectName,
max(b.wks_id) wksId,
max(CONVERT( varchar(100),b.wks_visit_date,120)) elTime, -- CONVERT( varchar(100),a.create_date,120)
max(c.supplier_code) cellName,
max(d.attr_value) cellEff,
max(c1.supplier_code) glassName,
max(c2.supplier_code) glass2Name,
max(c3.supplier_code) evaName,
max(c4.supplier_code) eva3Name,
max(c5.supplier_code) frameName,
max(c6.supplier_code) aglueName,
max(c7.supplier_code) bglueName,
max(c8.supplier_code) jboxName,
max(c9.supplier_code) hlName,
max(c10.supplier_code) hl2Name,
max(c11.supplier_code) solderName,
max(c12.supplier_code) hulianName,
max(e.wks_id) m45WksId,
max(CONVERT( varchar(100),a.create_date,120)) create_date,
max(h.wks_id) hjWksId,
max(CONVERT( varchar(100),m.lucid,120)) hjTime,
max(case when isNull(p.serial_nbr, '') = '' then '否'
else '是' end) isRepair,
max(k.EquipmentCode) N30WksId,
max(k.LaminatePhase) N30Pos,
'' N301Time,
'' N302Time,
max(case when isNull(b1.serial_nbr, '') = '' then '无'
else cast(DATEDIFF(HH, e.wks_visit_date, b1.wks_visit_date) as nvarchar) end) ghTime,
max(substring(n.return_value,1,charindex('|',n.return_value + '|')-1)) pos
from mes_main.dbo.defects a 
left join mes_main.dbo.assembly_status g on a.serial_nbr = g.serial_nbr
left join mes_main.dbo.config_workstation f on a.wks_id = f.wks_id
left join mes_level2_iface.dbo.el b on a.serial_nbr = b.serial_nbr and b.process_code = 'QEL'
left join mes_level2_iface.dbo.el b1 on a.serial_nbr = b1.serial_nbr and b1.process_code = 'HEL'
left join mes_main.dbo.trace_componnet_lot c on a.serial_nbr = c.serial_nbr and c.part_type = 'CELL'
left join mes_main.dbo.config_mat_cell_attr d on c.lot_nbr = d.lot_nbr and d.attr_code = 'cell_eff'
left join mes_main.dbo.trace_componnet_lot c1 on a.serial_nbr = c1.serial_nbr and c1.part_type = 'GLASS'
left join mes_main.dbo.trace_componnet_lot c2 on a.serial_nbr = c2.serial_nbr and c2.part_type = 'GLASS2'
left join mes_main.dbo.trace_componnet_lot c3 on a.serial_nbr = c3.serial_nbr and c3.part_type = 'EVA'
left join mes_main.dbo.trace_componnet_lot c4 on a.serial_nbr = c4.serial_nbr and c4.part_type = 'EVA3'
left join mes_main.dbo.trace_componnet_lot c5 on a.serial_nbr = c5.serial_nbr and c5.part_type = 'LFRAME'
left join mes_main.dbo.trace_componnet_lot c6 on a.serial_nbr = c6.serial_nbr and c6.part_type = 'AGLUE'
left join mes_main.dbo.trace_componnet_lot c7 on a.serial_nbr = c7.serial_nbr and c7.part_type = 'BGLUE'
left join mes_main.dbo.trace_componnet_lot c8 on a.serial_nbr = c8.serial_nbr and c8.part_type = 'JBOX'
left join mes_main.dbo.trace_componnet_lot c9 on a.serial_nbr = c9.serial_nbr and c9.part_type = 'HUILIU'
left join mes_main.dbo.trace_componnet_lot c10 on a.serial_nbr = c10.serial_nbr and c10.part_type = 'HUILIU2'
left join mes_main.dbo.trace_componnet_lot c11 on a.serial_nbr = c11.serial_nbr and c11.part_type = 'Solder'
left join mes_main.dbo.trace_componnet_lot c12 on a.serial_nbr = c12.serial_nbr and c12.part_type = 'HULIAN'
left join mes_main.dbo.trace_workstation_visit e on a.serial_nbr = e.serial_nbr and e.ProcessCode = 'M45'
left join mes_main.dbo.trace_workstation_visit h on a.serial_nbr = h.serial_nbr and h.ProcessCode = 'M10'
left join mes_level2_iface.dbo.compose m on a.serial_nbr = m.virtual_id
-- left join mes_main.dbo.trace_workstation_visit k on a.serial_nbr = k.serial_nbr -- and k.ProcessCode = 'N30'
left join mes_level2_iface.dbo.laminate k on a.serial_nbr = k.LotNumber
left join mes_level2_iface.dbo.separator_request_log n on a.serial_nbr = n.serial_nbr
left join mes_main.dbo.defects p on a.serial_nbr = p.serial_nbr and p.process_code = 'MENDING'
where 1=1  {where}-- and a.create_date >= '2025-01-08' and a.serial_nbr = '24M2200001000644'
group by a.serial_nbr
";
            // The result is disposed when the method returns; a failed query throws SqlException
            // carrying it instead of returning a partial list.
            using var query = mesMain.Query(sql);
            if (!query.Success) { throw new SqlException(query); }
            for (var i = 0; i < query.Rows; i++)
            {
                // A row without create_date gets an empty shift instead of reaching GetClassShift,
                // where Convert.ToDateTime would throw on empty text.
                var ca = query.Text(i, "create_date").IsEmpty() ? "" : GetClassShift(query.Text(i, "create_date"));
                // Each property reads the SQL alias of the same name; N301Time and N302Time come
                // back empty because the SQL selects them as ''.
                list.Add(new Row
                {
                    FactoryAlias = factoryAlias,
                    ShiftType = ca,
                    Serial = query.Text(i, "serial_nbr"),
                    DefectName = query.Text(i, "defectName"),
                    Position = query.Text(i, "position"),
                    WksId = query.Text(i, "wksId"),
                    ElTime = query.Text(i, "elTime"),
                    CellName = query.Text(i, "cellName"),
                    CellEff = query.Text(i, "cellEff"),
                    GlassName = query.Text(i, "glassName"),
                    Glass2Name = query.Text(i, "glass2Name"),
                    EvaName = query.Text(i, "evaName"),
                    Eva3Name = query.Text(i, "eva3Name"),
                    FrameName = query.Text(i, "frameName"),
                    AglueName = query.Text(i, "aglueName"),
                    BglueName = query.Text(i, "bglueName"),
                    JboxName = query.Text(i, "jboxName"),
                    HlName = query.Text(i, "hlName"),
                    Hl2Name = query.Text(i, "hl2Name"),
                    SolderName = query.Text(i, "solderName"),
                    HulianName = query.Text(i, "hulianName"),
                    M45WksId = query.Text(i, "m45WksId"),
                    HjWksId = query.Text(i, "hjWksId"),
                    HjTime = query.Text(i, "hjTime"),
                    IsRepair = query.Text(i, "isRepair"),
                    N30WksId = query.Text(i, "N30WksId"),
                    N30Pos = query.Text(i, "N30Pos"),
                    N301Time = query.Text(i, "N301Time"),
                    N302Time = query.Text(i, "N302Time"),
                    GhTime = query.Text(i, "ghTime"),
                    Pos = query.Text(i, "pos"),
                });
            }
            return list;
        }

        /// <summary>
        /// Times from 08:30 inclusive to 20:30 exclusive are 白班 and all others are 晚班, judged on
        /// time of day alone. So 08:30:00 is 白班, while 20:30:00 and 02:00 are 晚班. Text that
        /// Convert.ToDateTime cannot parse throws.
        /// </summary>
        private string GetClassShift(string date)
        {
            // 早班的时间范围
            string morningStart = "08:30";
            string morningEnd = "20:30";

            // 将时间字符串转换为 TimeSpan 类型
            TimeSpan morningStartTime = DateTime.Parse(morningStart).TimeOfDay;
            // Only the time of day of each bound is kept; the date that Parse supplies is dropped.
            TimeSpan morningEndTime = DateTime.Parse(morningEnd).TimeOfDay;

            // 将输入的时间字符串转换为 DateTime 类型
            DateTime time = Convert.ToDateTime(date);

            // 获取时间部分
            TimeSpan timeOfDay = time.TimeOfDay;

            if (timeOfDay >= morningStartTime && timeOfDay < morningEndTime)
            {
                return "白班";
            }
            else
            {
                return "晚班";
            }
        }

        /// <summary>
        /// Filters read by the inner Standard; an empty value adds no clause.
        /// </summary>
        private sealed class Condition
        {
            /// <summary>
            /// 生产基地
            /// </summary>
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            /// <summary>
            /// 产线
            /// </summary>
            public string AreaCodes { get; set; }
            public string ShiftType { get; set; }
            /// <summary>
            /// 车间
            /// </summary>
            public string LineIds { get; set; }
            public string WorkOrders { get; set; }
            /// <summary>
            /// 序列号
            /// </summary>
            public string Serials { get; set; }
            public string ProcessCode { get; set; }
            public string DefectGroup { get; set; }
            public string DefectType { get; set; }
        }

        /// <summary>
        /// One record per serial, filled from the grouped query's columns and handed back to the
        /// generic Standard.
        /// </summary>
        private class Row
        {
            /// <summary>
            /// Set from the factory passed in by the generic Standard, not from the query.
            /// </summary>
            public string FactoryAlias { get; set; }
            public string ShiftType { get; set; }
            public string Serial { get; set; }
            public string DefectName { get; set; }
            public string Position { get; set; }
            public string WksId { get; set; }
            public string ElTime { get; set; }
            public string CellName { get; set; }
            public string CellEff { get; set; }
            public string GlassName { get; set; }
            public string Glass2Name { get; set; }
            public string EvaName { get; set; }
            public string Eva3Name { get; set; }
            public string FrameName { get; set; }
            public string AglueName { get; set; }
            public string BglueName { get; set; }
            public string JboxName { get; set; }
            public string HlName { get; set; }
            public string Hl2Name { get; set; }
            public string SolderName { get; set; }
            public string HulianName { get; set; }
            public string M45WksId { get; set; }
            public string HjWksId { get; set; }
            public string HjTime { get; set; }
            public string IsRepair { get; set; }
            public string N30WksId { get; set; }
            public string N30Pos { get; set; }
            public string N301Time { get; set; }
            public string N302Time { get; set; }
            public string GhTime { get; set; }
            public string Pos { get; set; }
        }
    }
}
