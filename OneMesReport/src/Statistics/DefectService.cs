/*
 * Builds defect reports from the MES tables. Each method writes T-SQL text holding the caller's
 * time range and area or line filters, runs it through a new Accessor and maps each result row
 * into Defect, DefectSerial, LPDefect or LPELHist objects. The filters share one pattern:
 * EscapeSql doubles any quotes in the area or line value, and a filter that fails NotEmpty leaves
 * its clause out. Every method except LPELHist looks up process descriptions by calling
 * QueryProcessDesc after its query succeeds, so each call reads the process table again. A failed
 * query throws a bare Exception before any array is returned.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Linq;


namespace One.MesReport.Statistics
{
    /// <summary>
    /// 不良品统计服务。
    /// </summary>
    public sealed class DefectService : IDisposable
    {

        /// <summary>
        /// 指定 MES 的访问器。
        /// </summary>
        private OneAccessor mes;

        /// <summary>
        /// 创建 DefectService 实例。
        /// </summary>
        public DefectService(OneAccessor mes = null)
        {
            this.mes = mes ?? OneDaos.MesMain();
        }

        /// <summary>
        /// 释放所有资源。
        /// </summary>
        public void Dispose()
        {
            RuntimeUtility.Dispose(mes, false);
        }

        /// <summary>
        /// 转义 SQL 文本中的单引号。
        /// </summary>
        private static string EscapeSql(string text)
        {
            // Doubling each single quote keeps the value inside its quoted SQL literal: area A'1
            // becomes A''1, which the server reads back as A'1. A null input returns null, and
            // interpolating null into the filter string gives an empty literal.
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Counts defect records, not distinct serials, for each defect type, defect group and
        /// process, with create_date in the half-open range begin &lt;= create_date &lt; end. A
        /// serial logged twice with the same type at one process adds 2 to that row's Count.
        /// </summary>
        public Defect[] Count(DateTime begin, DateTime end, string area_code = null, string line_id = null)
        {
            // The Lucid text of each bound is placed between quotes in the where clause, so the
            // range is compared as whatever the server parses from that text.
            var _begin = begin.Lucid();
            var _end = end.Lucid();
            var _area_sql = "";
            // When NotEmpty is false the clause stays an empty string and the query is not
            // narrowed by area; line_id follows the same rule on the next two lines.
            if (area_code.NotEmpty()) _area_sql = $"and e.area_code = '{EscapeSql(area_code)}'";
            var _line_sql = "";
            if (line_id.NotEmpty()) _line_sql = $"and e.line_id = '{EscapeSql(line_id)}'";

            // The inner select yields one row per defect with its process and descriptions,
            // putting '其它' where a type or group description is null. The inner join drops defects
            // whose wks_id has no workstation row. The outer select then turns each distinct type,
            // group and process triple into one result row.
            var _sql = $@"
select count(a.serial_nbr) as qty, a.defect_type_desc, a.defect_group_desc, a.process_code
from
(
    select
        b.serial_nbr,
        e.process_code,
        isnull(c.defect_type_desc, '其它') as defect_type_desc,
        isnull(d.defect_group_desc, '其它') as defect_group_desc
    from mes_main.dbo.defects b
    left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
    left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
    inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
    where d.active_flag = 1
        and b.create_date >= '{_begin}'
        and b.create_date < '{_end}'
        {_area_sql}
        {_line_sql}
) a
group by a.defect_type_desc, a.defect_group_desc, a.process_code
";

            var _list = new List<Defect>();
            // The Accessor and the query result are both in using blocks, so they are disposed
            // when the block ends, including when the Exception below is thrown.
            using (Accessor _mes = new Accessor())
            using (var _query = _mes.Query(_sql))
            {
                // A failed query throws before any row is read, so the caller gets no partial
                // array.
                if (!_query.Success) throw new Exception();
                var _rows = _query.Rows;
                // The loop adds exactly one Defect per row, so presizing to the row count avoids
                // regrowth.
                _list.Capacity = _rows;
                // The description map is built once per call, after the query has succeeded, and
                // every row below is looked up in it.
                var _p = QueryProcessDesc();
                for (var i = 0; i < _rows; i++)
                {
                    var _x = new Defect();
                    _x.TypeDesc = _query.Text(i, "defect_type_desc");
                    _x.GroupDesc = _query.Text(i, "defect_group_desc");
                    // qty is the count() column of the outer select and is read with Int64.
                    _x.Count = _query.Int64(i, "qty");
                    _x.ProcCode = _query.Text(i, "process_code");
                    // ProcCode is the lookup key, so rows for the same process share one
                    // description.
                    _x.ProcDesc = _p[_x.ProcCode];
                    _list.Add(_x);
                }
            }
            return _list.ToArray();
        }


        /// <summary>
        /// EL外观工序不良统计
        /// </summary>
        public Defect[] CountEL(DateTime begin, DateTime end, string area_code = null, string line_id = null)
        {
            var _begin = begin.Lucid();
            var _end = end.Lucid();
            var _area_sql = "";
            if (area_code.NotEmpty()) _area_sql = $"and e.area_code = '{EscapeSql(area_code)}'";
            var _line_sql = "";
            if (line_id.NotEmpty()) _line_sql = $"and e.line_id = '{EscapeSql(line_id)}'";

            // This is the same query as Count plus process_code = 'QEL', so every returned row has
            // ProcCode QEL and rows differ only by type and group.
            var _sql = $@"
select count(a.serial_nbr) as qty, a.defect_type_desc, a.defect_group_desc, a.process_code
from
(
    select
        b.serial_nbr,
        e.process_code,
        isnull(c.defect_type_desc, '其它') as defect_type_desc,
        isnull(d.defect_group_desc, '其它') as defect_group_desc
    from mes_main.dbo.defects b
    left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
    left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
    inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id 
    where d.active_flag = 1
        and e.process_code = 'QEL'
        and b.create_date >= '{_begin}'
        and b.create_date < '{_end}'
        {_area_sql}
        {_line_sql}
) a
group by a.defect_type_desc, a.defect_group_desc, a.process_code
";

            var _list = new List<Defect>();
            using (Accessor _mes = new Accessor())
            using (var _query = _mes.Query(_sql))
            {
                // Row mapping matches Count; only the QEL filter in the SQL differs.
                if (!_query.Success) throw new Exception();
                var _rows = _query.Rows;
                _list.Capacity = _rows;
                var _p = QueryProcessDesc();
                for (var i = 0; i < _rows; i++)
                {
                    var _x = new Defect();
                    _x.TypeDesc = _query.Text(i, "defect_type_desc");
                    _x.GroupDesc = _query.Text(i, "defect_group_desc");
                    _x.Count = _query.Int64(i, "qty");
                    _x.ProcCode = _query.Text(i, "process_code");
                    _x.ProcDesc = _p[_x.ProcCode];
                    _list.Add(_x);
                }
            }
            return _list.ToArray();
        }


        /// <summary>
        /// 根据工序查询需要返工的产品 根据产品去重
        /// </summary>
        public DefectSerial[] SerialCount(DateTime begin, DateTime end, string area_code = null, string line_id = null)
        {

            var _begin = begin.Lucid();
            var _end = end.Lucid();
            var _area_sql = "";
            if (area_code.NotEmpty()) _area_sql = $"and e.area_code = '{EscapeSql(area_code)}'";
            var _line_sql = "";
            if (line_id.NotEmpty()) _line_sql = $"and e.line_id = '{EscapeSql(line_id)}'";

            var _list = new List<DefectSerial>();
            // Only the "sytatia" profile takes the three-query branch below. Every other profile
            // uses one query over all processes.
            if (OneProgram.ProfileName != "sytatia")
            { 
                // count(DISTINCT serial_nbr) for each process: a serial with three defect records
                // at one process counts once there, while a serial with defects at two processes
                // counts once at each.
                var _sql = $@"select 
                    count(DISTINCT a.serial_nbr) as qty, a.process_code
                    from
                    (
                        select
                            b.serial_nbr,
                            e.process_code,
                            isnull(c.defect_type_desc, '其它') as defect_type_desc,
                            isnull(d.defect_group_desc, '其它') as defect_group_desc
                        from mes_main.dbo.defects b
                        left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
                        inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
                        where d.active_flag = 1
                            and b.create_date >= '{_begin}' and b.create_date < '{_end}' {_area_sql} {_line_sql}
                    ) a
                    group by a.process_code";
                using (Accessor _mes = new Accessor())
                using (var _query = _mes.Query(_sql))
                {
                    if (!_query.Success) throw new Exception();
                    // Grouping gives one DefectSerial for each process that has defects in range;
                    // a process with none produces no row rather than a zero count.
                    var _rows = _query.Rows;
                    _list.Capacity = _rows;
                    var _p = QueryProcessDesc();
                    for (var i = 0; i < _rows; i++)
                    {
                        var _x = new DefectSerial();
                        _x.Count = _query.Int64(i, "qty");
                        _x.ProcCode = _query.Text(i, "process_code");
                        _x.ProcDesc = _p[_x.ProcCode];
                        _list.Add(_x);
                    }
                }

            }
            else
            {
                // Together the three queries below add at most four rows: one for HEL, one for QEL
                // and up to two for N40 and N60.
                _list.Capacity = 5;
                // HEL serials count only when their assembly_status el_grade is outside Q1 and Q2.
                // A serial with no assembly_status row, or with a null grade, fails the not in
                // test and is left out.
                var _sql = $@"select 
                    count(DISTINCT a.serial_nbr) as qty, a.process_code
                    from
                    (
                        select
                            b.serial_nbr,
                            e.process_code,
                            isnull(c.defect_type_desc, '其它') as defect_type_desc,
                            isnull(d.defect_group_desc, '其它') as defect_group_desc
                        from mes_main.dbo.defects b
                        left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
                        inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
                        left join mes_main.dbo.assembly_status ab
						on ab.serial_nbr = b.serial_nbr
                        where d.active_flag = 1 and e.process_code = 'HEL' and ab.el_grade not in ('Q1','Q2')
                            and b.create_date >= '{_begin}' and b.create_date < '{_end}' {_area_sql} {_line_sql}
                    ) a
                    group by a.process_code";
                using (Accessor _mes = new Accessor())
                using (var _query = _mes.Query(_sql))
                {
                    if (!_query.Success) throw new Exception();
                    var _rows = _query.Rows;
                    // Each of the three blocks rebuilds the process map, so this branch reads the
                    // process table three times per call.
                    var _p = QueryProcessDesc();
                    for (var i = 0; i < _rows; i++)
                    {
                        var _x = new DefectSerial();
                        _x.Count = _query.Int64(i, "qty");
                        _x.ProcCode = _query.Text(i, "process_code");
                        _x.ProcDesc = _p[_x.ProcCode];
                        _list.Add(_x);
                    }
                }

                // QEL serials are counted without any grade filter; this is the same query that
                // ELSerialCount runs.
                var _qelsql = $@"select 
                    count(DISTINCT a.serial_nbr) as qty, a.process_code
                    from
                    (
                        select
                            b.serial_nbr,
                            e.process_code,
                            isnull(c.defect_type_desc, '其它') as defect_type_desc,
                            isnull(d.defect_group_desc, '其它') as defect_group_desc
                        from mes_main.dbo.defects b
                        left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
                        inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
                        where d.active_flag = 1 and e.process_code = 'QEL'
                            and b.create_date >= '{_begin}' and b.create_date < '{_end}' {_area_sql} {_line_sql}
                    ) a
                    group by a.process_code";
                using (Accessor _mes = new Accessor())
                using (var _query = _mes.Query(_qelsql))
                {
                    if (!_query.Success) throw new Exception();
                    var _rows = _query.Rows;
                    var _p = QueryProcessDesc();
                    for (var i = 0; i < _rows; i++)
                    {
                        var _x = new DefectSerial();
                        _x.Count = _query.Int64(i, "qty");
                        _x.ProcCode = _query.Text(i, "process_code");
                        _x.ProcDesc = _p[_x.ProcCode];
                        _list.Add(_x);
                    }
                }

                // N40 and N60 are filtered on exterior_grade instead of el_grade, and grouping
                // gives each of the two codes its own row when it has defects.
                var _rewsql = $@"select 
                    count(DISTINCT a.serial_nbr) as qty, a.process_code
                    from
                    (
                        select
                            b.serial_nbr,
                            e.process_code,
                            isnull(c.defect_type_desc, '其它') as defect_type_desc,
                            isnull(d.defect_group_desc, '其它') as defect_group_desc
                        from mes_main.dbo.defects b
                        left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
                        inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
                        left join mes_main.dbo.assembly_status ab
						on ab.serial_nbr = b.serial_nbr
                        where d.active_flag = 1 and e.process_code in ('N40','N60') and ab.exterior_grade not in ('Q1','Q2')
                            and b.create_date >= '{_begin}' and b.create_date < '{_end}' {_area_sql} {_line_sql}
                    ) a
                    group by a.process_code";
                using (Accessor _mes = new Accessor())
                using (var _query = _mes.Query(_rewsql))
                {
                    if (!_query.Success) throw new Exception();
                    var _rows = _query.Rows;
                    var _p = QueryProcessDesc();
                    for (var i = 0; i < _rows; i++)
                    {
                        var _x = new DefectSerial();
                        _x.Count = _query.Int64(i, "qty");
                        _x.ProcCode = _query.Text(i, "process_code");
                        _x.ProcDesc = _p[_x.ProcCode];
                        _list.Add(_x);
                    }
                }
            }
            // In the sytatia branch the rows come in the order HEL, QEL, then N40/N60. Each process
            // appears at most once, because every query groups by process_code and filters on
            // disjoint codes.
            return _list.ToArray();
        }

        /// <summary>
        /// 查询EL不良情况
        /// </summary>
        public DefectSerial[] ELSerialCount(DateTime begin, DateTime end, string area_code = null, string line_id = null)
        {
            var _begin = begin.Lucid();
            var _end = end.Lucid();
            var _area_sql = "";
            if (area_code.NotEmpty()) _area_sql = $"and e.area_code = '{EscapeSql(area_code)}'";
            var _line_sql = "";
            if (line_id.NotEmpty()) _line_sql = $"and e.line_id = '{EscapeSql(line_id)}'";
            var _list = new List<DefectSerial>();
            // Returns zero or one row, because QEL is the only process allowed and the result is
            // grouped by process_code; with no QEL defects in range the array is empty.
            var _qelsql = $@"select 
                    count(DISTINCT a.serial_nbr) as qty, a.process_code
                    from
                    (
                        select
                            b.serial_nbr,
                            e.process_code,
                            isnull(c.defect_type_desc, '其它') as defect_type_desc,
                            isnull(d.defect_group_desc, '其它') as defect_group_desc
                        from mes_main.dbo.defects b
                        left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
                        left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
                        inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
                        where d.active_flag = 1 and e.process_code = 'QEL'
                            and b.create_date >= '{_begin}' and b.create_date < '{_end}' {_area_sql} {_line_sql}
                    ) a
                    group by a.process_code";
            using (Accessor _mes = new Accessor())
            using (var _query = _mes.Query(_qelsql))
            {
                if (!_query.Success) throw new Exception();
                var _rows = _query.Rows;
                var _p = QueryProcessDesc();
                for (var i = 0; i < _rows; i++)
                {
                    var _x = new DefectSerial();
                    _x.Count = _query.Int64(i, "qty");
                    _x.ProcCode = _query.Text(i, "process_code");
                    _x.ProcDesc = _p[_x.ProcCode];
                    _list.Add(_x);
                }
            }

            return _list.ToArray();
        }

        /// <summary>
        /// 查询工序代码与名称映射
        /// </summary>
        private static TextSet QueryProcessDesc()
        {
            // Reads every df_processes row on each call and stores its descriptions under
            // process_code; callers index the result with codes taken from their own query rows.
            var _setc = new TextSet(false);
            foreach (var i in One.MesMain.Service.QueryAll<df_processes>())
            {
                _setc[i.process_code] = i.descriptions;
            }
            return _setc;
        }

        /// <summary>
        /// 查询QEL工序不良明细
        /// </summary>
        public LPDefect[] LPQELCount(System.DateTime begin, System.DateTime end, string area_code)
        {
            // area_code is always applied here, with no NotEmpty check: a null value passes
            // through EscapeSql as null and interpolates as an empty literal, so the filter
            // becomes e.area_code = ''.
            var _begin = begin.Lucid();
            var _end = end.Lucid();

            // Unlike the counting methods, this returns one row per defect record with no
            // grouping. date_reg is an empty literal column that is copied into the result but
            // never filled here.
            var _sql = $@"
    select
        b.serial_nbr,
        e.process_code,
        isnull(c.defect_type_desc, '其它') as defect_type_desc,
        isnull(d.defect_group_desc, '其它') as defect_group_desc,
        b.create_date, --时间节点
        '' as date_reg, --时间区间
        e.line_id,  --产线
        f.workorder  --工单
    from mes_main.dbo.defects b
    left join mes_main.dbo.config_defect_type c on c.defect_type_id = b.defect_type_id
    left join mes_main.dbo.config_defect_group d on c.defect_group_id = d.defect_group_id
    inner join mes_main.dbo.config_workstation e on e.wks_id = b.wks_id
    LEFT JOIN mes_main.dbo.assembly_status f ON f.serial_nbr = b.serial_nbr --获取工单
    
    where d.active_flag = 1
        and e.process_code='QEL'
        and b.create_date >= '{_begin}'
        and b.create_date < '{_end}' 
        and e.area_code = '{EscapeSql(area_code)}' 
";

            var _list = new List<LPDefect>();
            using (Accessor _mes = new Accessor())
            using (var _query = _mes.Query(_sql))
            {
                if (!_query.Success) throw new Exception();
                var _rows = _query.Rows;
                _list.Capacity = _rows;
                var _p = QueryProcessDesc();
                for (var i = 0; i < _rows; i++)
                {
                    var _x = new LPDefect();
                    _x.serial_nbr = _query.Text(i, "serial_nbr");
                    _x.process_code = _query.Text(i, "process_code");
                    _x.defect_type_desc = _query.Text(i, "defect_type_desc");
                    _x.defect_group_desc = _query.Text(i, "defect_group_desc");
                    // create_date is copied as text, so callers receive the text form from Text
                    // rather than a DateTime.
                    _x.create_date = _query.Text(i, "create_date");
                    _x.date_reg = _query.Text(i, "date_reg");
                    _x.line_id = _query.Text(i, "line_id");
                    // workorder comes from the left-joined assembly_status, so a defect whose
                    // serial has no row there is still returned.
                    _x.workorder = _query.Text(i, "workorder");
                    _x.ProcDesc = _p[_x.process_code];
                    _list.Add(_x);
                }
            }
            return _list.ToArray();
        }

        /// <summary>
        /// 查询EL过站时间,单位及线别
        /// </summary>
        public LPELHist[] LPELHist(DateTime begin, DateTime end, string area_code)
        {
            var _begin = begin.Lucid();
            var _end = end.Lucid();

            // The inner select scans all QEL history with no date limit and keeps, for each
            // serial, the row with the smallest aiid. The date and area filters then test only
            // that row. For example, a serial whose smallest-aiid QEL row falls before begin is
            // excluded even if a later QEL visit is inside the range. A null area_code again turns
            // into an empty literal.
            var _sql = $@" 
select 
b.serial_nbr,  --序列号
b.wks_visit_date, --过站时间
'' as date_reg, --过站时间段
c.area_code, --车间
c.line_id, --线别
d.workorder  --工单
 from	(select  MIN(aiid) as id,serial_nbr from mes_level2_iface.dbo.el_hist 	
where process_code='QEL'  GROUP BY serial_nbr)a
LEFT JOIN mes_level2_iface.dbo.el_hist b on a.id = b.aiid --过站表
  inner join mes_main.dbo.config_workstation c on c.wks_id = b.wks_id
	 LEFT JOIN mes_main.dbo.assembly_status d ON d.serial_nbr = b.serial_nbr --获取工单
	where b.process_code='QEL' 
	and b.wks_visit_date >= '{_begin}' 
	and b.wks_visit_date < '{_end}'
    and c.area_code = '{EscapeSql(area_code)}' 

";

            var _list = new List<LPELHist>();
            using (Accessor _mes = new Accessor())
            using (var _query = _mes.Query(_sql))
            {
                if (!_query.Success) throw new Exception();
                var _rows = _query.Rows;
                _list.Capacity = _rows;
                // No process description lookup happens here. Every field is copied as text, and
                // wks_visit_date is the visit time of the row chosen by the inner select.
                for (var i = 0; i < _rows; i++)
                {
                    var _x = new LPELHist();
                    _x.serial_nbr = _query.Text(i, "serial_nbr");
                    _x.area_code = _query.Text(i, "area_code");
                    _x.wks_visit_date = _query.Text(i, "wks_visit_date");
                    _x.date_reg = _query.Text(i, "date_reg");
                    _x.line_id = _query.Text(i, "line_id");
                    _x.workorder = _query.Text(i, "workorder");
                    _list.Add(_x);
                }
            }
            return _list.ToArray();
        }
    }
}
