/*
 * Builds the weld dashboard figures. Most of them come from Rate, which counts the distinct
 * components that visited stations of one process in the half-open window [bt, et) and those among
 * them with a matching defect record. Each public yield method only chooses the process, the
 * defect condition and the grouping column. Power distribution is taken from PowerDistributionDal
 * and filtered in memory. Capacity counts visits per hour of the day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesReport;
using Warehouse.DAL.Report;

namespace Warehouse
{
    /// <summary>
    /// 焊接综合看板（api/WeldSynthesizeNew）：各工序良率、直通率、功率分布与工位瞬时产能。
    /// 良率 = 窗口内过该工序站点的组件中，没有计入不良的 defects 记录的比例（%，两位小数）；
    /// workshop、line、station（工站 wks_id）为空时不筛选。
    /// </summary>
    public class WeldSynthesizeDal
    {
        /// <summary>
        /// 良率查询：process 为过站工序，bad 为 defects（d）计入不良的条件，group 为分组列（name）。
        /// 每组一行：name、total（过站组件数）、bad（不良组件数）、rate。
        /// </summary>
        private List<dynamic> Rate(string process, string bad, string group, string workshop, string line, string station, object bt, object et)
        {
            // bad and group are SQL text, and every caller passes a constant. The defects join has
            // no date limit, so a defect recorded outside the window still counts. For example,
            // 200 visited components with 6 matching gives (200-6)*100/200 = 97.00. Every group
            // has at least one visit, so the divisor is never 0.
            var sql = @"select " + group + @" as name, count(distinct v.serial_nbr) as total, count(distinct d.serial_nbr) as bad,
    cast(round((count(distinct v.serial_nbr) - count(distinct d.serial_nbr)) * 100.0 / count(distinct v.serial_nbr), 2) as float) as rate
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
left join mes_main.dbo.defects d on d.serial_nbr = v.serial_nbr and " + bad + @"
where c.process_code = @process and v.wks_visit_date >= @bt and v.wks_visit_date < @et
    and (@area = '' or c.area_code = @area) and (@line = '' or c.line_id = @line) and (@station = '' or c.wks_id = @station)
group by " + group + @"
order by " + group;
            // A null workshop, line or station becomes '', which the SQL reads as "no filter". bt
            // and et are bound as passed, either strings or DateTime values.
            var parameters = new Dictionary<string, object> {
                { "@process", process }, { "@bt", bt }, { "@et", et },
                { "@area", workshop ?? "" }, { "@line", line ?? "" }, { "@station", station ?? "" }
            };
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, parameters);
            }
        }

        /// <summary>焊接良率：M10 过站组件中没有 M10 不良的比例，无过站时为 0。</summary>
        public double WeldYieldRate(string workshop, string bt, string et, string station)
        {
            var rows = Rate("M10", "d.process_code = 'M10'", "c.process_code", workshop, null, station, bt, et);
            // There is one process and one process group, so there is at most one row. No visits
            // in the window returns 0.
            return rows.Count > 0 ? Convert.ToDouble(rows[0].rate) : 0;
        }

        /// <summary>EL 良率（层压前 QEL）。</summary>
        public List<dynamic> ELYield(string workshop, string bt, string et, string station)
        {
            return Rate("QEL", "d.process_code = 'QEL'", "c.process_code", workshop, null, station, bt, et);
        }

        /// <summary>HEL 良率（层压后 EL）。</summary>
        public List<dynamic> ELYieldHS(string workshop, string bt, string et, string station)
        {
            return Rate("HEL", "d.process_code = 'HEL'", "c.process_code", workshop, null, station, bt, et);
        }

        /// <summary>层压良率（N30）。</summary>
        public List<dynamic> LaminationYield(string workshop, string bt, string et, string station)
        {
            return Rate("N30", "d.process_code = 'N30'", "c.process_code", workshop, null, station, bt, et);
        }

        /// <summary>层压工序良率：层压后检验（N40）各工站的良率。</summary>
        public List<dynamic> LaminationcheckoutInfo(string workshop, string bt, string et, string station)
        {
            // Grouping by c.wks_id gives one row per N40 station, and name is the station id.
            return Rate("N40", "d.process_code = 'N40'", "c.wks_id", workshop, null, station, bt, et);
        }

        /// <summary>
        /// 层压直通率，按班次对齐：timeBegin 为班次起点（08:30:00 或 07:30:00），窗口取 bt 当日该时刻到 et 当日该时刻；
        /// 过层压后检验（N40）的组件有任一 defects 记录即不直通。
        /// </summary>
        public List<dynamic> LaminationCheckoutRate(string workshop, string bt, string et, string station, string timeBegin)
        {
            // The time part of bt and et is dropped and replaced by timeBegin. With "08:30:00",
            // the window runs from 08:30 on bt's date to 08:30 on et's date. So bt and et on the
            // same day give an empty window. A string that cannot be parsed throws.
            var begin = DateTime.Parse(bt).Date + TimeSpan.Parse(timeBegin);
            var end = DateTime.Parse(et).Date + TimeSpan.Parse(timeBegin);
            // "1 = 1" counts a component as bad if it has any defect record, at any process.
            return Rate("N40", "1 = 1", "c.process_code", workshop, null, station, begin, end);
        }

        /// <summary>层压直通率，窗口即 bt 到 et（不按班次对齐）。</summary>
        public List<dynamic> LaminationCheckoutRate2(string workshop, string bt, string et, string station, string timeBegin)
        {
            return Rate("N40", "1 = 1", "c.process_code", workshop, null, station, bt, et);
        }

        /// <summary>层压直通率（不含其他工序的不良）：只计 N40 记下的 defects。</summary>
        public List<dynamic> LaminationCheckoutRate4(string workshop, string bt, string et, string station, string timeBegin)
        {
            return Rate("N40", "d.process_code = 'N40'", "c.process_code", workshop, null, station, bt, et);
        }

        /// <summary>层压抑损良率：过层压后检验（N40）的组件中没有层压（N30）不良的比例。</summary>
        public List<dynamic> LaminationCheckoutYLRate(string workshop, string bt, string et, string station, string timeBegin)
        {
            // A component counts as bad here only if it has a defect recorded at N30.
            return Rate("N40", "d.process_code = 'N30'", "c.process_code", workshop, null, station, bt, et);
        }

        /// <summary>功率分布：车间 IV 测试功率档位的数量与占比，见 PowerDistributionDal.PowerDistributionNew。</summary>
        public List<dynamic> PowerDistribute(string workshop, string bt, string et)
        {
            return new PowerDistributionDal().PowerDistributionNew(bt, et, workshop);
        }

        /// <summary>某产线的功率分布。</summary>
        public List<dynamic> PowerDistributeLine(string workshop, string line, string bt, string et)
        {
            // The whole workshop result is fetched and then filtered in memory. line_id is
            // compared as a string, and an empty line keeps every row.
            return PowerDistribute(workshop, bt, et).Where(x => string.IsNullOrEmpty(line) || Convert.ToString(x.line_id) == line).ToList();
        }

        /// <summary>各个产线层压良率（N30），每线一行。</summary>
        public List<dynamic> LaminationYieldLine(string workshop, string bt, string et, string station, string line)
        {
            return Rate("N30", "d.process_code = 'N30'", "c.line_id", workshop, line, station, bt, et);
        }

        /// <summary>各个产线 IV 良率趋势：每线每小时一行，name 为“线别 小时”。</summary>
        public List<dynamic> IVLaminationYieldLine(string workshop, string bt, string et, string station, string line)
        {
            // name joins line and hour, for example "L1 9". Over a window of several days, the
            // same hour on different days falls into one group.
            return Rate("IV", "d.process_code = 'IV'", "concat(c.line_id, ' ', datepart(hour, v.wks_visit_date))", workshop, line, station, bt, et);
        }

        /// <summary>焊接良率按产线（M10），不分车间。</summary>
        public List<dynamic> LineWeldingYield(DateTime bt, DateTime et)
        {
            // Null workshop, line and station mean no filter. The DateTime values are bound
            // directly.
            return Rate("M10", "d.process_code = 'M10'", "c.line_id", null, null, null, bt, et);
        }

        /// <summary>工位瞬时产能趋势：窗口内工站每小时的过站组件数（times 为小时，qty 为数量）。</summary>
        public List<dynamic> StationInstantCapacity(string workshop, string line, string station, string bt, string et)
        {
            // Grouping is by hour of the day, so the same hour on different days is merged.
            // Sorting by the earliest visit in each hour lists a window that crosses midnight in
            // time order, for example 22, 23, 0, 1.
            var sql = @"select datepart(hour, v.wks_visit_date) as times, count(distinct v.serial_nbr) as qty
from mes_main.dbo.trace_workstation_visit v
join mes_main.dbo.config_workstation c on c.wks_id = v.wks_id
where v.wks_visit_date >= @bt and v.wks_visit_date < @et
    and (@area = '' or c.area_code = @area) and (@line = '' or c.line_id = @line) and (@station = '' or c.wks_id = @station)
group by datepart(hour, v.wks_visit_date)
order by min(v.wks_visit_date)";
            var parameters = new Dictionary<string, object> {
                { "@bt", bt }, { "@et", et }, { "@area", workshop ?? "" }, { "@line", line ?? "" }, { "@station", station ?? "" }
            };
            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql, parameters);
            }
        }

        /// <summary>工位瞬时产能趋势（班长）：当前班次内。</summary>
        public List<dynamic> StationInstantCapacityBZ(string workshop, string line, string station)
        {
            // The window is the bounds of the shift that Period.Shift returns.
            var shift = Period.Shift();
            return StationInstantCapacity(workshop, line, station, shift.BeginLucid, shift.EndLucid);
        }
    }
}
