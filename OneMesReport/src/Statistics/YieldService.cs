/*
 * Computes production, defect and capacity figures from a manufacturing database. Each method
 * builds SQL text, runs it through an IDbClient and folds the rows into dictionaries, lists or
 * small result classes. One client is kept in a private field; it is either opened by default or
 * taken from the caller, and Dispose releases it. Aggregators such as Sites, NewRDSites and
 * RDSites call the per-process readers (Trace, IV, EL, Pack and the welder readers) in a fixed
 * order, so later sources overwrite earlier values for the same process key. List readers feed
 * Listrage or ListrageTM, which cut a window into fixed-hour buckets. The shift methods take the
 * current shift and its time sections from Period.
 */
using System;
using Apewer;
using Apewer.Source;
using One;
using One.MesReport;
using One.MesReport.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using One.Excel;
using One.MesReport.Statistics;

namespace One.MesReport.Statistics
{
    /// <summary>
    /// DHJYield, LiWelder, OvWelder and HourlyTraceInShift open and dispose their own connections.
    /// Every other query runs on the client held in source, so the instance must not be used after
    /// Dispose.
    /// </summary>
    public class YieldService : IDisposable
    {
        /// <summary>
        /// 数据源。
        /// </summary>
        private IDbClient source;

        /// <summary>
        /// 获取当前实例使用的连接到 mes_main 的数据库连接客户端。
        /// </summary>
        public IDbClient Source
        {
            get
            {
                return this.source;
            }
        }
        /// <summary>
        /// 初始化 One.MesReport.YieldService 类的新实例。
        /// </summary>
        public YieldService()
        {
            // Opens the default mes_main client through OneSources.MesMain(true). The instance
            // owns that client from here on, and Dispose releases it.
            this.source = One.OneSources.MesMain(true);
        }

        /// <summary>
        /// 使用指定的数据源连接初始化 One.MesReport.YieldService 类的新实例。
        /// </summary>
        /// <param name="mes_main">指定数据源。</param>
        public YieldService(IDbClient mes_main)
        {
            // A null client is rejected at once with ArgumentException, so later methods can use
            // source without checking for null.
            if (mes_main == null) throw new ArgumentException("mes_main");
            this.source = mes_main;
        }

        /// <summary>
        /// 使用指定的数据源连接初始化 One.MesReport.YieldService 类的新实例。
        /// </summary>
        /// <param name="mes_main">指定数据源。</param>
        public YieldService(OneAccessor mes_main)
        {
            // Unlike the IDbClient overload, a null accessor does not throw; it falls back to a
            // newly opened default client. Otherwise the accessor's Source is reused as is, which
            // means disposing this service also disposes the client the accessor exposes.
            this.source = mes_main == null ? One.OneSources.MesMain(true) : mes_main.Source;
        }

        /// <summary>
        /// 关闭当前实例占用的资源。
        /// </summary>
        public void Dispose()
        {
            // Disposes whatever client the field holds, including one passed in by the caller. A
            // caller that shares its client with this service must therefore finish with the
            // client before disposing the service.
            this.source?.Dispose();
        }

        /// <summary>
        /// 转义 SQL 字符串字面量中的单引号。
        /// </summary>
        private static string Escape(string text)
        {
            // Doubles each single quote, so a value such as a'b becomes a''b inside a quoted SQL
            // literal; null comes back as null. The query methods below pass caller-supplied area,
            // line, process and workstation text through this before splicing it into SQL.
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// 获取指定日期范围内指定时间间隔值的产量情况。
        /// </summary>
        /// <param name="begin">开始时间。</param>
        /// <param name="end">结束时间（不包含）。</param>
        /// <param name="spanSeconds">时间间隔值，单位：秒。</param>
        /// <param name="area_code">车间 ID。</param>
        /// <param name="line_id">线体 ID。</param>
        public Range[] SitesPerRange(DateTime begin, DateTime end, long spanSeconds = 2 * 60 * 60, string area_code = null, string line_id = null)
        {
            // A span below one second would divide by zero when the range count is computed, so it
            // is rejected before any query runs.
            if (spanSeconds < 1) throw new ArgumentOutOfRangeException("spanSeconds", "时长无效。");

            // Equal endpoints give an empty array and run no query at all. Reversed endpoints are
            // swapped below, so the caller may pass them in either order.
            if (end == begin) return new Range[0];
            if (end < begin)
            {
                var tempDate = begin;
                begin = end;
                end = tempDate;
            }

            // Convert.ToInt64 rounds the double to the nearest whole number, so a window shorter
            // than half a second becomes 0 and returns an empty array on the next line.
            var seconds = Convert.ToInt64((end - begin).TotalSeconds);
            if (seconds < 1) return new Range[0];
            // This is ceiling division. For example, begin 08:00, end 13:00 and the default
            // 7200-second span give 18000 seconds: 18000 / 7200 is 2 with remainder 3600, so count
            // becomes 3.
            var count = seconds / spanSeconds;
            if (seconds % spanSeconds > 0) count++;
            if (count < 1) return new Range[0];
            var ranges = new Range[count];
            for (int i = 0; i < count; i++)
            {
                // Because spanSeconds is long, i * spanSeconds is computed in long arithmetic.
                // Continuing the example, the ranges start at 08:00, 10:00 and 12:00.
                var rangeBegin = begin.AddSeconds(i * spanSeconds);
                var rangeEnd = rangeBegin.AddSeconds(spanSeconds);
                // The last range is clipped to end, so in the example the third range is 12:00 to
                // 13:00, not 12:00 to 14:00.
                if (rangeEnd > end) rangeEnd = end;
                var range = new Range();
                range.Begin = rangeBegin;
                range.End = rangeEnd;
                // Every range runs a full Sites call with all of its queries, so the number of
                // database round trips grows linearly with count.
                range.Sites = Sites(rangeBegin, rangeEnd, area_code, line_id);
                ranges[i] = range;
            }
            return ranges;

        }

        /// <summary>
        /// 获取指定日期范围内的产量情况。
        /// </summary>
        /// <param name="begin">开始时间。</param>
        /// <param name="end">结束时间（不包含）。</param>
        /// <param name="area_code">车间 ID。</param>
        /// <param name="line_id">线体 ID。</param>
        public Dictionary<string, long> Sites(DateTime begin, DateTime end, string area_code, string line_id)
        {
            Dictionary<string, long> sites = new Dictionary<string, long>();

            // Returns every process code ordered by process_seq. It is used below only to find
            // process codes ending in EL, in that sequence order, when merging the EL counts.
            var process_all = OneExtensions.Column(this.source, "select process_code from df_processes order by process_seq", true);

            // 一次性查询工序产量并合并到站点字典
            var traces = this.Trace(begin, end, area_code, line_id);

            // Trace counts each serial once per process, by its latest visit in the window. These
            // counts seed the dictionary; the later blocks overwrite selected keys with figures
            // from other tables.
            foreach (var item in traces)
            {
                var key = item.Key;
                var value = item.Value;
                // A row whose workstation has no process code yields an empty key. Such rows are
                // dropped so they cannot collide in the dictionary.
                if (key.IsEmpty()) continue;
                if (sites.ContainsKey(key))
                    sites[key] = value;
                else
                    sites.Add(key, value);
            }

            // 查询 IV 工序的产量，并合并到站点字典
            long IVQty = IV(begin, end, area_code, line_id);
            // IV is written only when positive. A zero IV count therefore leaves in place any IV
            // value the trace counts already supplied.
            if (IVQty > 0)
            {
                if (sites.ContainsKey("IV"))
                    sites["IV"] = IVQty;
                else
                    sites.Add("IV", IVQty);
            }

            // 一次性查询全部 EL 工序的 A-B 级产量，并合并到站点字典
            var EL_dic = EL(begin, end, area_code, line_id);
            // Takes only processes whose code ends in EL and that EL returned. The value written
            // is the sum over every grade key in that process's inner dictionary, and it replaces
            // any trace count for the same code.
            foreach (var item in process_all)
            {
                if (item.IsEmpty() || !item.EndsWith("EL") || !EL_dic.ContainsKey(item))
                    continue;
                long Value = 0;
                foreach (var grade in EL_dic[item])
                {
                    Value = Value + grade.Value;
                }
                if (sites.ContainsKey(item))
                    sites[item] = Value;
                else
                    sites.Add(item, Value);
            }

            // 查询 Pack 工序的产量以及检验入库的产量,并合并到站点字典
            var pack_dic = Pack(begin, end, area_code, line_id);
            // Adds the counts of every pack process code into one figure. For example, 120 under
            // P100 and 80 under P101 give 200.
            long packqty = 0;
            foreach (var item in pack_dic)
            {
                var key = item.Key;
                var value = item.Value;
                packqty = packqty + value;
            }
            // Unlike IV, PACK is written even when it is zero, so the key is always present in the
            // result.
            if (sites.ContainsKey("PACK"))
                sites["PACK"] = packqty;
            else
                sites.Add("PACK", packqty);
            // DHJYield turns running counter readings into per-process increments. Those
            // increments are added together and stored under M13, but only when the total is
            // positive.
            var dhjyield = DHJYield(begin, end, area_code, line_id);
            long dhjyieldqty = 0;
            foreach (var item in dhjyield)
            {
                var value = item.Value;
                dhjyieldqty = dhjyieldqty + value;
            }
            if (dhjyieldqty > 0)
            {
                if (sites.ContainsKey("M13"))
                    sites["M13"] = dhjyieldqty;
                else
                    sites.Add("M13", dhjyieldqty);
            }
            // 取出晶旭的选中车间的数据根据时间过滤
            if (OneProgram.ProfileName == "alralor")
            {
                // Under the alralor profile, the hourly welding yield replaces the M10 figure. Its
                // total is written even when it is 0, overriding any trace count for M10.
                var Licom = LiWelder(begin, end, area_code, line_id);
                var LWTotal = 0L;
                foreach (var item in Licom)
                {
                    var num = item.Value;
                    LWTotal += num;
                }
                if (sites.ContainsKey("M10"))
                    sites["M10"] = LWTotal;
                else
                    sites.Add("M10", LWTotal);

                // Under the same profile, the overlap hourly yield is summed and written to M15 in
                // the same way as M10. Both overrides run last, so they win over every earlier
                // source.
                var OVLMonitor = OvWelder(begin, end, area_code, line_id);
                var OVLTotal = 0L;
                foreach (var item in OVLMonitor)
                {
                    var num = item.Value;
                    OVLTotal += num;
                }
                if (sites.ContainsKey("M15"))
                    sites["M15"] = OVLTotal;
                else
                    sites.Add("M15", OVLTotal);
            }
            return sites;
        }

        /// <summary>
        /// 获取指定时间段的新的产量统计通用方案
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="area_code"></param>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public Dictionary<string, long> NewRDSites(DateTime begin, DateTime end, string area_code, string line_id)
        {
            Dictionary<string, long> sites = new Dictionary<string, long>();

            // The process list is read here so that the EL merge below can walk the EL processes
            // in process_seq order.
            var process_all = OneExtensions.Column(this.source, "select process_code from df_processes order by process_seq", true);

            // 一次性查询工序产量并合并到站点字典
            var traces = this.NewRDTrace(begin, end, area_code, line_id);

            // NewRDTrace leaves out M10, M15 and M45, so those keys come only from the equipment
            // tables merged below.
            foreach (var item in traces)
            {
                var key = item.Key;
                var value = item.Value;
                if (key.IsEmpty()) continue;
                if (sites.ContainsKey(key))
                    sites[key] = value;
                else
                    sites.Add(key, value);
            }

            //焊接
            var welder = linewelder(begin, end, area_code, line_id);
            // M10 comes from the line-welder readings. OkQty is summed over every row linewelder
            // returns (one per equipment, hour and distinct OkQty value), and the total is divided
            // by 12.
            if (welder.Count != 0)
            {
                double value = 0;
                foreach (var item in welder)
                {
                    value += item.OkQty;
                }
                //除以12杆
                value = Math.Round(value / 12);
                // Math.Round uses banker's rounding. A sum of 1250 gives 104.17 and rounds to 104;
                // a sum of 1254 gives exactly 104.5, which also rounds to 104, the even neighbour.
                if (sites.ContainsKey("M10"))
                    sites["M10"] = value.Int64();
                else
                    sites.Add("M10", value.Int64());
            }
            else
            {
                // With no welder rows, M10 is still written as 0. This way M10, M15 and M45 are
                // always present in the result of this method.
                if (sites.ContainsKey("M10"))
                    sites["M10"] = 0;
                else
                    sites.Add("M10", 0);
            }

            //串焊
            var over = overwelder(begin, end, area_code, line_id);
            // M15 is the plain sum of the overlap-welder OkQty values, with no divisor.
            if (over.Count != 0)
            {
                long ovlqty = 0;
                foreach (var item in over)
                {
                    ovlqty = ovlqty + item.OkQty;
                }

                if (sites.ContainsKey("M15"))
                    sites["M15"] = ovlqty;
                else
                    sites.Add("M15", ovlqty);
            }
            else
            {
                if (sites.ContainsKey("M15"))
                    sites["M15"] = 0;
                else
                    sites.Add("M15", 0);
            }

            //层压
            var frame = frameing(begin, end, area_code, line_id);
            // M45 is the sum of the framing readings' OkQty, following the same pattern as M15.
            if (frame.Count != 0)
            {
                long frameqty = 0;
                foreach (var item in frame)
                {
                    frameqty = frameqty + item.OkQty;
                }
                if (sites.ContainsKey("M45"))
                    sites["M45"] = frameqty;
                else
                    sites.Add("M45", frameqty);
            }
            else
            {
                if (sites.ContainsKey("M45"))
                    sites["M45"] = 0;
                else
                    sites.Add("M45", 0);
            }

            // 查询 IV 工序的产量，并合并到站点字典
            long IVQty = IV(begin, end, area_code, line_id);
            // As in Sites, IV overwrites only when positive; NewRDTrace may already have supplied
            // an IV count.
            if (IVQty > 0)
            {
                if (sites.ContainsKey("IV"))
                    sites["IV"] = IVQty;
                else
                    sites.Add("IV", IVQty);
            }

            // 一次性查询全部 EL 工序的 A-B 级产量，并合并到站点字典
            var EL_dic = EL(begin, end, area_code, line_id);
            // Each EL process present in both the process list and the EL result gets the sum of
            // all its grades.
            foreach (var item in process_all)
            {
                if (item.IsEmpty() || !item.EndsWith("EL") || !EL_dic.ContainsKey(item))
                    continue;
                long Value = 0;
                foreach (var grade in EL_dic[item])
                {
                    Value = Value + grade.Value;
                }
                if (sites.ContainsKey(item))
                    sites[item] = Value;
                else
                    sites.Add(item, Value);
            }

            // 查询 Pack 工序的产量以及检验入库的产量,并合并到站点字典
            var pack_dic = Pack(begin, end, area_code, line_id);
            // PACK totals every pack process code and is always written, even when 0.
            long packqty = 0;
            foreach (var item in pack_dic)
            {
                var key = item.Key;
                var value = item.Value;
                packqty = packqty + value;
            }
            if (sites.ContainsKey("PACK"))
                sites["PACK"] = packqty;
            else
                sites.Add("PACK", packqty);

            return sites;
        }

        /// <summary>
        /// 获取指定线体在指定时间段的产量
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="area_code"></param>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public Dictionary<string, string> LineWelderYield(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var areawhere = "";
            // Only the line filter is optional. It is appended after string.Format, so it lands
            // after the fixed process_code = 'CHJ' condition and before GROUP BY.
            if (line_id.NotEmpty()) areawhere += "AND b.line_id = '" + Escape(line_id) + "'";

            // The area code is always applied as a filter. begin and end are formatted by
            // string.Format with the DateTime default text form, not through the Sql extension
            // used by the other methods.
            var sql = string.Format(@"SELECT b.wks_desc,SUM(a.OkQty) AS OkQty FROM [dbo].[LineWelderRD] a
            LEFT JOIN [mes_main].[dbo].[config_workstation] b ON a._code = b.wks_id
            WHERE a._read_dt >= '{0}' AND a._read_dt < '{1}' 
            AND b.area_code = '{2}' AND b.process_code = 'CHJ' ", begin, end, Escape(area_code)) + areawhere + @"
            GROUP BY b.wks_desc";

            using (var query = this.source.Query(sql))
            {
                var rows = query.Rows;
                // The result maps each workstation description to its summed OkQty, kept as the
                // text the query returned. Grouping by wks_desc gives one row per description.
                var dic = new Dictionary<string, string>(rows);
                for (int i = 0; i < rows; i++)
                {
                    var wks_id = query.Text(i, 0);
                    var OkQty = query.Text(i, 1);
                    dic.Add(wks_id, OkQty);
                }
                return dic;
            }
        }
        /// <summary>
        /// 新的RD站点
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="area_code"></param>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public Dictionary<string, long> RDSites(DateTime begin, DateTime end, string area_code, string line_id)
        {
            Dictionary<string, long> sites = new Dictionary<string, long>();

            // Only QEL, N40, HEL, IV and N60 are selected here.
            var process_all = OneExtensions.Column(this.source, "select process_code from df_processes where process_code in ('QEL','N40','HEL','IV','N60') order by process_seq", true);

            // 一次性查询工序产量并合并到站点字典
            var traces = this.RDTrace(begin, end, area_code, line_id);

            // RDTrace counts only N40 and N60, so these are the only trace-derived keys in this
            // result.
            foreach (var item in traces)
            {
                var key = item.Key;
                var value = item.Value;
                if (key.IsEmpty()) continue;
                if (sites.ContainsKey(key))
                    sites[key] = value;
                else
                    sites.Add(key, value);
            }

            // 查询 IV 工序的产量，并合并到站点字典
            long IVQty = IV(begin, end, area_code, line_id);
            // IV is written only when positive, as in the other aggregators.
            if (IVQty > 0)
            {
                if (sites.ContainsKey("IV"))
                    sites["IV"] = IVQty;
                else
                    sites.Add("IV", IVQty);
            }

            // 查询 QHEL 的产量
            var traces2 = this.QHEL(begin, end, area_code, line_id);

            // QHEL counts each serial by its first EL record per process in the window. Its QEL
            // and HEL figures are merged last and replace any earlier value for those keys.
            foreach (var item in traces2)
            {
                var key = item.Key;
                var value = item.Value;
                if (key.IsEmpty()) continue;
                if (sites.ContainsKey(key))
                    sites[key] = value;
                else
                    sites.Add(key, value);
            }
            return sites;
        }

        public List<SerialProductTime> SiteList(DateTime begin, DateTime end, string area_code, string line_id)
        {
            // Concatenates per-serial records from four sources without removing duplicates. A
            // serial that passed IV, EL, pack and traced workstations appears once per source (and
            // once per EL process and grade from ELList).
            var list = new List<SerialProductTime>();
            //IV
            var ivlist = this.IVList(begin, end, area_code, line_id);
            list.AddRange(ivlist);
            //EL所有等级
            var ellist = this.ELList(begin, end, area_code, line_id);
            list.AddRange(ellist);
            //P100
            var pacelist = this.PackList(begin, end, area_code, line_id);
            list.AddRange(pacelist);
            //Trace
            var tracelist = this.Trace(begin, end, area_code, line_id, null, 0);
            list.AddRange(tracelist);

            return list;
        }

        public List<YieldRange> Sites(DateTime begin, DateTime end, string area_code, string line_id, string process, int num)
        {
            var list = new List<YieldRange>();
            // Lower() makes the dispatch case-insensitive: IV, any code ending in el, P100/P101,
            // or anything else, which falls to the trace tables.
            if (process.Lower() == "iv")
            {
                var ivlist = this.IVList(begin, end, area_code, line_id);
                list.AddRange(Listrage(begin, end, ivlist, process, num));
            }
            else if (process.Lower().EndsWith("el"))
            {
                // The EL filter compares process_code with the caller's process exactly, so the
                // casing must match the stored code even though the dispatch above ignored case.
                var ellist = this.ELList(begin, end, area_code, line_id).FindAll(s => s.process_code == process);
                list.AddRange(Listrage(begin, end, ellist, process, num));
            }
            else if (process.Lower() == "p100" || process.Lower() == "p101")
            {
                // Both P100 and P101 bucket the entire PackList result; no pack process code
                // filter is applied here.
                var pacelist = this.PackList(begin, end, area_code, line_id);
                list.AddRange(Listrage(begin, end, pacelist, process, num));
            }
            else
            {
                // Trace with timeAdd 0 restricts visits to the window itself. Listrage then
                // buckets each serial by its latest visit time.
                var tracelist = this.Trace(begin, end, area_code, line_id, process, 0);
                list.AddRange(Listrage(begin, end, tracelist, process, num));
            }
            return list;
        }


        public List<YieldRange> SitesTM(DateTime begin, DateTime end, string area_code, string line_id, string process, int num)
        {
            var list = new List<YieldRange>();
            if (process.Lower() == "iv")
            {
                var ivlist = this.IVList(begin, end, area_code, line_id);
                list.AddRange(Listrage(begin, end, ivlist, process, num));
            }
            else if (process.Lower().EndsWith("el"))
            {
                var ellist = this.ELList(begin, end, area_code, line_id).FindAll(s => s.process_code == process);
                list.AddRange(Listrage(begin, end, ellist, process, num));
            }
            else if (process.Lower() == "p100" || process.Lower() == "p101")
            {
                var pacelist = this.PackList(begin, end, area_code, line_id);
                list.AddRange(Listrage(begin, end, pacelist, process, num));
            }
            else
            {

                // Only this branch differs from Sites: TraceTM ignores line_id and filters by
                // process and area only, and ListrageTM does the bucketing.
                var tracelist = this.TraceTM(begin, end, area_code, line_id, process, 0);
                list.AddRange(ListrageTM(begin, end, tracelist, process, num));

            }
            return list;
        }

        public List<YieldRange> SitesTMN40(DateTime begin, DateTime end, string area_code, string line_id, string process, int num)
        {
            var list = new List<YieldRange>();
            // Rows come from the defects table for process N40, filtered by area. process only
            // labels the buckets built by ListrageTM.
            var tracelist = this.TraceTMN40(begin, end, area_code, line_id, process, 0);
            list.AddRange(ListrageTM(begin, end, tracelist, process, num));
            return list;
        }

        public List<YieldRange> SitesTM2(DateTime begin, DateTime end, string area_code, string line_id, string process, int num)
        {
            var list = new List<YieldRange>();
            // Keeps HEL EL records whose grade is anything but A. process is used only as the
            // label of each bucket.
            var elelist = this.ELList(begin, end, area_code, line_id).FindAll(s => s.process_code == "HEL" && s.el_grade != "A");
            list.AddRange(Listrage(begin, end, elelist, process, num));
            return list;
        }
        public Dictionary<string, long> Trace(DateTime begin, DateTime end, string area_code, string line_id)
        {
            // Each optional filter starts with and, so the fixed where 1=1 lets any mix of filters
            // be appended, or none at all.
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";

            // The inner query reads visits from begin up to two days after end and keeps each
            // serial's latest visit per process. The outer query counts serials whose latest visit
            // falls in [begin, end). For a window from 08:00 to 10:00, a serial seen at 09:00 and
            // again at 14:00 on the same process is not counted, because its latest visit lies
            // outside the window.
            var sql = @"
select v.process_code, count(v.serial_nbr)
from (
    select wks.process_code, a.serial_nbr, max(a.wks_visit_date) as visit
    from (
        select serial_nbr, wks_visit_date, wks_id
        from mes_main.dbo.trace_workstation_visit
        where wks_visit_date >= '" + begin.Sql() + @"' and wks_visit_date < '" + end.AddDays(2).Sql() + @"'
    ) a
    left join mes_main.dbo.config_workstation wks on wks.wks_id = a.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 and a.wks_id != '' " + " " + area + " " + line + @"
    group by wks.process_code, a.serial_nbr
) v
where v.visit >= '" + begin.Sql() + @"' and v.visit < '" + end.Sql() + @"'
group by v.process_code
";
            // 数据有效性, 源数据为 2 天内, 太大则被判定为匹配错误
            using (var query = source.Query(sql, null))
            {
                // The grouping by process code makes keys unique, so Add cannot meet a duplicate
                // key.
                var rows = query.Rows;
                var dic = new Dictionary<string, long>(rows);
                for (int i = 0; i < rows; i++)
                {
                    var proc = query.Text(i, 0);
                    // Visits whose workstation has no configured process produce an empty code and
                    // are skipped.
                    if (proc.IsEmpty()) continue;
                    var num = query.Int64(i, 1);
                    dic.Add(proc, num);
                }
                return dic;
            }

        }

        public Dictionary<string, long> NewRDTrace(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";

            // This is the same latest-visit count as Trace. The extra not in condition drops M10,
            // M15 and M45, so NewRDSites can take those figures from equipment readings instead.
            var sql = @"
select v.process_code, count(v.serial_nbr)
from (
    select wks.process_code, a.serial_nbr, max(a.wks_visit_date) as visit
    from (
        select serial_nbr, wks_visit_date, wks_id
        from mes_main.dbo.trace_workstation_visit
        where wks_visit_date >= '" + begin.Sql() + @"' and wks_visit_date < '" + end.AddDays(2).Sql() + @"'
    ) a
    left join mes_main.dbo.config_workstation wks on wks.wks_id = a.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 and a.wks_id != '' " + " " + area + " " + line + @" and wks.process_code not in ('M10','M15','M45')
    group by wks.process_code, a.serial_nbr
) v
where v.visit >= '" + begin.Sql() + @"' and v.visit < '" + end.Sql() + @"'
group by v.process_code
";
            // 数据有效性, 源数据为 2 天内, 太大则被判定为匹配错误
            using (var query = source.Query(sql, null))
            {
                var rows = query.Rows;
                var dic = new Dictionary<string, long>(rows);
                for (int i = 0; i < rows; i++)
                {
                    var proc = query.Text(i, 0);
                    if (proc.IsEmpty()) continue;
                    var num = query.Int64(i, 1);
                    dic.Add(proc, num);
                }
                return dic;
            }

        }

        public Dictionary<string, long> RDTrace(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";

            // This is the same latest-visit count as Trace, limited to processes N40 and N60.
            var sql = @"
select v.process_code, count(v.serial_nbr)
from (
    select wks.process_code, a.serial_nbr, max(a.wks_visit_date) as visit
    from (
        select serial_nbr, wks_visit_date, wks_id
        from mes_main.dbo.trace_workstation_visit
        where wks_visit_date >= '" + begin.Sql() + @"' and wks_visit_date < '" + end.AddDays(2).Sql() + @"'
    ) a
    left join mes_main.dbo.config_workstation wks on wks.wks_id = a.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 and wks.process_code in ('N40','N60') and a.wks_id != '' " + " " + area + " " + line + @"
    group by wks.process_code, a.serial_nbr
) v
where v.visit >= '" + begin.Sql() + @"' and v.visit < '" + end.Sql() + @"'
group by v.process_code
";
            // 数据有效性, 源数据为 2 天内, 太大则被判定为匹配错误
            using (var query = source.Query(sql, null))
            {
                var rows = query.Rows;
                var dic = new Dictionary<string, long>(rows);
                for (int i = 0; i < rows; i++)
                {
                    var proc = query.Text(i, 0);
                    if (proc.IsEmpty()) continue;
                    var num = query.Int64(i, 1);
                    dic.Add(proc, num);
                }
                return dic;
            }

        }

        public List<SerialProductTime> Trace(DateTime begin, DateTime end, string area_code, string line_id, string proc_code, int timeAdd)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            var proc = proc_code.IsEmpty() ? "" : " and wks.process_code = '" + Escape(proc_code) + "'";

            // Unlike the counting Trace, the window here is only [begin, end + timeAdd days), with
            // no second filter on the latest visit. Each row carries a process code, a serial and
            // dt, the latest visit in that window. There is no wks_id != '' condition, so rows
            // whose workstation is not configured come back with a null process code.
            var sql = @"
    select wks.process_code, a.serial_nbr, max(a.wks_visit_date) as dt
    from (
        select serial_nbr, wks_visit_date, wks_id
        from mes_main.dbo.trace_workstation_visit
        where wks_visit_date >= '" + begin.Sql() + @"' and wks_visit_date < '" + end.AddDays(timeAdd).Sql() + @"'
    ) a
    left join mes_main.dbo.config_workstation wks on wks.wks_id = a.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 " + " " + area + " " + line + " " + proc + @"
    group by wks.process_code, a.serial_nbr
 
";

            return this.source.Query<SerialProductTime>(sql).ToList();
        }
        public List<SerialProductTime> TraceTM(DateTime begin, DateTime end, string area_code, string line_id, string proc_code, int timeAdd)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var proc = proc_code.IsEmpty() ? "" : " and wks.process_code = '" + Escape(proc_code) + "'";
            // This is the same per-serial latest visit as the list Trace, but the only filters are
            // process and area.
            var sql = @"
    select wks.process_code, a.serial_nbr, max(a.wks_visit_date) as dt
    from (
        select serial_nbr, wks_visit_date, wks_id
        from mes_main.dbo.trace_workstation_visit
        where wks_visit_date >= '" + begin.Sql() + @"' and wks_visit_date < '" + end.AddDays(timeAdd).Sql() + @"'
    ) a
    left join mes_main.dbo.config_workstation wks on wks.wks_id = a.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1  " + proc + @" " + area + @"
    group by wks.process_code, a.serial_nbr
 
";

            return this.source.Query<SerialProductTime>(sql).ToList();
        }

        public List<SerialProductTime> TraceTMN40(DateTime begin, DateTime end, string area_code, string line_id, string proc_code, int timeAdd)
        {
            var area = area_code.IsEmpty() ? "" : "and b.area_code = '" + Escape(area_code) + "'";
            // Reads defect records rather than visits: one row per N40 defect in the area.
            // create_date becomes dt, and the upper bound here includes end itself.
            var sql = @"
 select a.process_code,serial_nbr,create_date as dt from defects  a 
 left join config_workstation b on a.wks_id = b.wks_id
 where a.process_code='N40' " + " " + area + @" and a.create_date>= '" + begin.Sql() + @"'  and a.create_date<= '" + end.Sql() + @"' 
 
";

            return this.source.Query<SerialProductTime>(sql).ToList();
        }


        public MachineOutput[] WksTrace(string area_code, string process)
        {
            // Always uses the shift containing the current clock time, whatever the caller passes.
            var period = Period.Shift(DateTime.Now);
            var area = area_code.IsEmpty() ? "" : "  and  c.area_code =  '" + Escape(area_code) + "'";
            var proc = process.IsEmpty() ? "" : " and c.process_code =   '" + Escape(process) + "'";
            // count(serial_nbr) counts visit rows, not distinct serials, so a module passing one
            // workstation twice counts twice for that workstation.
            var sql = @"SELECT count([serial_nbr]) num,a.[wks_id] ,c.wks_desc
				  FROM [mes_main].[dbo].[trace_workstation_visit] a 
				  left join mes_main.dbo.config_workstation c on a.wks_id = c.wks_id
				  where a.wks_visit_date >= '" + period.BeginLucid + @"'   and a.wks_visit_date <= '" + period.EndLucid + @"'  " + area + " " + proc + @"  
				  group by a.wks_id ,c.wks_desc";
            return this.source.Query<MachineOutput>(sql);
        }

        public long Trace(DateTime begin, DateTime end, string proc_code, string area_code, string line_id)
        {
            // An empty process code becomes 1=1. The where clause then reads 1=1 and 1=1, and the
            // remaining filters follow.
            var proc = (proc_code.IsEmpty()) ? "1=1" : "wks.process_code = '" + Escape(proc_code) + "'";
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // Counts serials, across all processes that match, whose latest visit in the
            // two-day-extended window falls inside [begin, end). The grouping is by serial only,
            // so a serial that visited several matching processes counts once.
            var sql = @"
select count(*)
from (
    select max(a.wks_visit_date) as visit, a.serial_nbr
    from (
        select serial_nbr, wks_visit_date, wks_id
        from mes_main.dbo.trace_workstation_visit
        where wks_visit_date >= '" + begin.Sql() + @"' and wks_visit_date < '" + end.AddDays(2).Sql() + @"'
    ) a
    left join mes_main.dbo.config_workstation wks on wks.wks_id = a.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 and " + proc + " " + area + " " + line + @"
    group by a.serial_nbr
) c
where c.visit >= '" + begin.Sql() + @"' and c.visit < '" + end.Sql() + @"'
";
            // 数据有效性, 源数据为 2 天内, 太大则被判定为匹配错误
            return source.Cell(sql).Int64();

        }


        /// <summary>
        /// 统计指定日期范围内的不良条码数。
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="area_code"></param>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public long DefectsByAllProcs(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // The inner query has no date bound: it takes each serial's latest defect over the
            // whole table (within the area and line). A serial counts only if that latest defect
            // falls in [begin, end).
            var sql = @"
select count(*)
from (
    select max(a.create_date) as dt, a.serial_nbr
    from mes_main.dbo.defects a
    left join mes_main.dbo.config_workstation wks on wks.wks_id = a.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 " + area + " " + line + @"
    group by a.serial_nbr
) b
where b.dt >= '" + begin.Sql() + @"' and b.dt < '" + end.Sql() + @"'
";
            return source.Cell(sql).Int64();
        }

        /// <summary>
        /// 计算指定日期范围内不同工序的不良数
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="area_code">车间ID，若为空则全选</param>
        /// <param name="line_id">线体ID，若为空则全选</param>
        /// <returns>不良数字典（key:工序名称/M10, value:不良数）</returns>
        public Dictionary<string, long> Defects(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // Counts serials per process by their latest defect on that process. A serial with its
            // latest defect outside the window is not counted, even if it had an earlier defect
            // inside it.
            var sql = @"
select v.process_code, count(*) as count
from (
    select wks.process_code, d.serial_nbr, max(d.create_date) as visit
    from mes_main.dbo.defects d
    left join mes_main.dbo.config_workstation wks on wks.wks_id = d.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 " + " " + area + " " + line + @"
    group by wks.process_code, d.serial_nbr
) v
where v.visit >= '" + begin.Sql() + @"' and v.visit < '" + end.Sql() + @"'
group by v.process_code
";
            var dic = new Dictionary<string, long>();
            using (var query = source.Query(sql))
            {
                for (int i = 0; i < query.Rows; i++)
                {
                    // A null process code becomes an empty key, so defects on unconfigured
                    // workstations are gathered under that key instead of being dropped.
                    var processCode = query.Text(i, 0) ?? "";
                    var num = query.Int64(i, 1);
                    // 工序可能重复, 累加到字典
                    if (dic.ContainsKey(processCode)) dic[processCode] += num;
                    else dic.Add(processCode, num);
                }
            }
            // Under the alralor profile, M10 is replaced by the summed yield_ng of the hourly
            // welding table. This read uses the same client and cross-database table names, and
            // its time bound includes end.
            if (OneProgram.ProfileName == "alralor")
            {
                var area_my = area_code.IsEmpty() ? "" : " AND b.area_code = '" + Escape(area_code) + "'";
                var line_my = line_id.IsEmpty() ? "" : " AND b.line_id = '" + Escape(line_id) + "'";
                sql = @"SELECT equipment_code,SUM(yield_ng) 
                        FROM mes_report.dbo.welding_hourly_yield a 
                        LEFT JOIN mes_main.dbo.config_workstation b ON a.equipment_code = b.wks_id
                        WHERE latest_create_time >= '" + begin.Sql() + "' AND latest_create_time <= '" + end.Sql() + @"'
                            " + area_my + " " + line_my + @"
                        GROUP BY equipment_code";
                using (var query = source.Query(sql))
                {
                    // Each row is one equipment's NG total; all equipment totals are added up.
                    // With no rows, M10 is set to 0.
                    var total = 0L;
                    for (int i = 0; i < query.Rows; i++)
                    {
                        var num = query.Int64(i, 1);
                        total = total + num;
                    }
                    if (dic.ContainsKey("M10")) dic["M10"] = total;
                    else dic.Add("M10", total);
                }


            }
            return dic;
        }


        /// <summary>
        /// 当班数量统计
        /// </summary>
        /// <param name="area_code"></param>
        /// <param name="processCode"></param>
        /// <returns></returns>
        public QualitySiteQty QualitySiteQty(string area_code, string processCode)
        {
            // The figures cover the shift containing the current clock time. normalQty is derived
            // as total minus rejects.
            QualitySiteQty qualitySiteQty = new QualitySiteQty();
            //按照班次计算
            var period = Period.Shift(DateTime.Now);


            // Counts distinct serials that have a defect in the shift on the given process and
            // area. The upper bound includes the shift end.
            var sql1 = @" SELECT count(DISTINCT a.serial_nbr) num FROM [mes_main].[dbo].[defects] a
                            left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id
                             where a.create_date >= '" + period.BeginLucid + @"'   and a.create_date <= '" + period.EndLucid + @"'   and d.process_code = '" + Escape(processCode) + @"' and d.area_code = '" + Escape(area_code) + @"'";
            // Under the alternate report profile, rejects are counted on N40 whatever process was
            // requested.
            if (OneProgram.ProfileName == "泰明报表")
            {
                sql1 = @" SELECT count(DISTINCT a.serial_nbr) num FROM [mes_main].[dbo].[defects] a
                            left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id
                             where a.create_date >= '" + period.BeginLucid + @"'   and a.create_date <= '" + period.EndLucid + @"'   and d.process_code in ('N40') and d.area_code = '" + Escape(area_code) + @"'";
            }
            using (Apewer.Source.IQuery theQuery1 = this.source.Query(sql1))
            {
                qualitySiteQty.rejectsQty = theQuery1.Int64(0, 0);
            }
            // The swap happens after the rejects query was built. A QEL request therefore counts
            // rejects on QEL but takes its total from M15 passes.
            if (processCode == "QEL")
            {
                processCode = "M15";
            }
            // The total counts distinct serials that visited the (possibly remapped) process in
            // the area during the shift.
            var sql2 = @"SELECT count(distinct a.[serial_nbr]) num FROM [mes_main].[dbo].[trace_workstation_visit] a 
               left join mes_main.dbo.config_workstation c on a.wks_id = c.wks_id
               where a.wks_visit_date >= '" + period.BeginLucid + @"'   and a.wks_visit_date <= '" + period.EndLucid + @"'   and c.process_code = '" + Escape(processCode) + @"'  and c.area_code = '" + Escape(area_code) + @"'";

            using (Apewer.Source.IQuery theQuery2 = this.source.Query(sql2))
            {
                qualitySiteQty.total = theQuery2.Int64(0, 0);
            }
            // For example, 500 passing serials and 12 rejected serials give normalQty 488. Because
            // the two figures come from different queries, the result is not clamped and can be
            // negative.
            qualitySiteQty.normalQty = qualitySiteQty.total - qualitySiteQty.rejectsQty;
            return qualitySiteQty;
        }

        /// <summary>
        /// 当班不良柏拉图统计
        /// </summary>
        /// <param name="area_code"></param>
        /// <param name="processCode"></param>
        /// <returns></returns>
        public List<Plato> BadPlato(string area_code, string processCode)
        {
            //按照班次计算
            var period = Period.Shift(DateTime.Now);

            // Groups the shift's defects on the process and area by defect type name and
            // description, giving one count per type.
            var sql1 = @"
SELECT
    c.defect_type_name,
    c.defect_type_desc,
    count(1) num
FROM [mes_main].[dbo].[defects] a
left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id
left join mes_main.dbo.config_defect_type c on a.defect_type_id =c.defect_type_id
where a.create_date >= '" + period.BeginLucid + @"' and a.create_date <= '" + period.EndLucid + @"' and d.process_code = '" + Escape(processCode) + @"' and d.area_code = '" + Escape(area_code) + @"'
GROUP BY c.defect_type_name, c.defect_type_desc
";
            // Under the alternate report profile, defects from N40 and N60 are grouped together
            // instead of the requested process.
            if (OneProgram.ProfileName == "泰明报表")
            {
                sql1 = @"
SELECT
    c.defect_type_name,
    c.defect_type_desc,
    count(1) num
FROM [mes_main].[dbo].[defects] a
left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id
left join mes_main.dbo.config_defect_type c on a.defect_type_id =c.defect_type_id
where a.create_date >= '" + period.BeginLucid + @"' and a.create_date <= '" + period.EndLucid + @"' and d.process_code in('N40','N60') and d.area_code = '" + Escape(area_code) + @"'
GROUP BY c.defect_type_name, c.defect_type_desc
";
            }
            var platos = this.source.Query<Plato>(sql1);
            // The total is the sum of all type counts and is the denominator for every share
            // below. With no rows the loop body never runs.
            var total = platos.Sum(s => s.num);
            double totalProp = 0;
            // Shares and running totals follow the order in which the query returned rows; the
            // rows are not sorted by count here. For example, counts 6, 3 and 1 give shares 60, 30
            // and 10 and running totals 60, 90 and 100.
            foreach (var plato in platos)
            {
                var prop = (double)plato.num * 100 / (double)total;
                plato.prop = prop.ToString();
                totalProp = totalProp + prop;
                plato.totalprop = totalProp.ToString();
            }
            return platos.ToList();
        }


        /// <summary>
        /// 当前班的理论产能数据
        /// </summary>
        /// <param name="area_code"></param>
        /// <param name="processCode"></param>
        /// <returns></returns>
        public List<PeriodCapacity> PeriodCapacity(string area_code, string processCode)
        {
            // TimeSection returns strings with at least three parts separated by semicolons:
            // section start, section end and a label. The loops below split every section this
            // way.
            var period = Period.Shift(DateTime.Now);
            var timeSectionList = Period.TimeSection();

            // Takes the latest standard row for the workshop. Each process code maps to one column
            // of that row.
            var sql = @"select top 1 weld,lamination,eltest,laminate,laminatedInspection,frame,rinse,complete FROM [mes_report].[dbo].[SiteCapacityStand] where workshop = '" + Escape(area_code) + "' ORDER BY id desc";
            long standardYield = 0;
            using (var itr = source.Query(sql, null))
            {
                // Each column holds a standard for 24 hours, and integer division gives the
                // per-section figure. For example, 2400 in the weld column gives 100, and 2410
                // also gives 100.
                if (processCode == "M10")
                {
                    standardYield = itr.Int64(0, 0) / 24;
                }
                else if (processCode == "N30")
                {
                    standardYield = itr.Int64(0, 1) / 24;
                }
                else if (processCode == "QEL")
                {
                    standardYield = itr.Int64(0, 2) / 24;
                }
                else if (processCode == "M15")
                {
                    standardYield = itr.Int64(0, 3) / 24;
                }
                else if (processCode == "N40")
                {
                    standardYield = itr.Int64(0, 4) / 24;
                }
                else if (processCode == "M45")
                {
                    standardYield = itr.Int64(0, 5) / 24;
                }
                else if (processCode == "N50")
                {
                    standardYield = itr.Int64(0, 6) / 24;
                }
                else if (processCode == "N60")
                {
                    standardYield = itr.Int64(0, 7) / 24;
                }
                else
                {
                    // Only the eight listed process codes are supported. Any other code throws
                    // after the standard row has been read.
                    throw new Exception("尚不支持流程" + processCode + "需要进一步完善");
                }
            }

            // Grouping by wks_visit_date collapses visits that share a timestamp. Each distinct
            // timestamp is therefore one unit of yield.
            var sql1 = @"select   a.wks_visit_date  FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b  ON a.wks_id = b.wks_id
             WHERE a.wks_visit_date >= '" + period.BeginLucid + @"' and a.wks_visit_date < '" + period.EndLucid + @"' and b.area_code = '" + Escape(area_code) + @"' and b.process_code = '" + Escape(processCode) + @"' group by a.wks_visit_date ";
            var PassTimes = source.Query<PassTime>(sql1);
            var order_by_timeYield = new List<PeriodCapacity>();
            var dateTime = DateTime.Now;
            foreach (var item in timeSectionList)
            {
                var times = item.Split(';');
                var start = Convert.ToDateTime(times[0]);
                var end = Convert.ToDateTime(times[1]);
                var periodCapacity = new PeriodCapacity();
                periodCapacity.time = times[2];
                periodCapacity.standardYield = standardYield;
                // Counts the timestamps inside [start, end) of the section.
                periodCapacity.timeYield = PassTimes.FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count();
                // cumYield counts every timestamp from the shift start up to the section end. It
                // is filled only when the section itself has output; otherwise it keeps the
                // default value of the PeriodCapacity object.
                if (periodCapacity.timeYield != 0)
                {
                    periodCapacity.cumYield = PassTimes.FindAll(s => s.wks_visit_date < end).Count();
                }
                // Marks the section containing the moment this method runs.
                periodCapacity.currentPeriod = dateTime >= start && dateTime < end;
                order_by_timeYield.Add(periodCapacity);
            }
            return order_by_timeYield;
        }

        /// <summary>
        /// 当前班和前班的理论产能数据
        /// </summary>
        /// <param name="area_code"></param>
        /// <param name="processCode"></param>
        /// <returns></returns>
        public PeriodCapacityDay PeriodCapacityByShift(string area_code, string processCode)
        {
            // Builds the day and night lists for the current moment. It then builds them again for
            // the same moment one day earlier and stores those as the last-day and last-night
            // lists.
            var lastDayCapacity = this.GetPeriodCapacity(area_code, processCode, DateTime.Now);
            lastDayCapacity.listByDay = lastDayCapacity.listByDay;
            lastDayCapacity.listByNight = lastDayCapacity.listByNight;

            var nextDayPeriodCapacity = this.GetPeriodCapacity(area_code, processCode, DateTime.Now.AddDays(-1));

            lastDayCapacity.listByLastDay = nextDayPeriodCapacity.listByDay;
            lastDayCapacity.listByLastNight = nextDayPeriodCapacity.listByNight;
            return lastDayCapacity;
        }

        public PeriodCapacityDay GetPeriodCapacity(string area_code, string processCode, DateTime now)
        {

            var periodCapacityDay = new PeriodCapacityDay();

            // The current shift and the other shift each get hourly sections; the last TimeSection
            // argument is 1 in both calls.
            var currentperiod = Period.Shift(now);
            var currentShift = Period.TimeSection(currentperiod.BeginDateTime, currentperiod.EndDateTime, 1);

            var theperiod = Period.OtherShift(now);
            var theShift = Period.TimeSection(theperiod.BeginDateTime, theperiod.EndDateTime, 1);

            // One row per serial and timestamp pair in the shift, for the process and area given.
            // sql covers the current shift and sql2 the other shift.
            var sql = @"select   a.serial_nbr,a.wks_visit_date  FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b  ON a.wks_id = b.wks_id
             WHERE a.wks_visit_date >= '" + currentperiod.BeginLucid + @"' and a.wks_visit_date < '" + currentperiod.EndLucid + @"' and b.area_code = '" + Escape(area_code) + @"' and b.process_code = '" + Escape(processCode) + @"' group by a.serial_nbr,a.wks_visit_date ";

            var sql2 = @"select   a.serial_nbr,a.wks_visit_date  FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b  ON a.wks_id = b.wks_id
             WHERE a.wks_visit_date >= '" + theperiod.BeginLucid + @"' and a.wks_visit_date < '" + theperiod.EndLucid + @"' and b.area_code = '" + Escape(area_code) + @"' and b.process_code = '" + Escape(processCode) + @"' group by a.serial_nbr,a.wks_visit_date ";

            var orderByToday = new List<PeriodCapacity>();
            var orderByTomorrow = new List<PeriodCapacity>();
            // When the current shift is named 白班, it fills listByDay and the other shift fills
            // listByNight. Otherwise the branch below swaps them: the other shift fills listByDay
            // and the current shift listByNight.
            if (currentperiod.shiftName == "白班")
            {
                var currentPeriodPassTimes = source.Query<PassTime>(sql).ToList();

                foreach (var item in currentShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    // Counts the pass records in [start, end) of this section.
                    periodCapacity.timeYield = currentPeriodPassTimes.FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count;
                    if (periodCapacity.timeYield != 0)
                    {
                        // Counts every record of the shift up to this section's end, giving a
                        // running total. It is set only when the section has output of its own.
                        periodCapacity.cumYield = currentPeriodPassTimes.FindAll(s => s.wks_visit_date < end).Count;
                    }
                    // now is the moment passed in, so when the method is called for the previous
                    // day no section is marked current unless now falls inside it.
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByToday.Add(periodCapacity);
                }
                var nextPeriodPassTimes = source.Query<PassTime>(sql2);
                foreach (var item in theShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    periodCapacity.timeYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count;
                    if (periodCapacity.timeYield != 0)
                    {
                        periodCapacity.cumYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date < end).Count;
                    }
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByTomorrow.Add(periodCapacity);
                }
            }
            else
            {
                var currentPeriodPassTimes = source.Query<PassTime>(sql2);
                foreach (var item in theShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    periodCapacity.timeYield = currentPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count;
                    if (periodCapacity.timeYield != 0)
                    {
                        periodCapacity.cumYield = currentPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date < end).Count;
                    }
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByToday.Add(periodCapacity);
                }
                var nextPeriodPassTimes = source.Query<PassTime>(sql);
                foreach (var item in currentShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    periodCapacity.timeYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count();
                    if (periodCapacity.timeYield != 0)
                    {
                        periodCapacity.cumYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date < end).Count();
                    }
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByTomorrow.Add(periodCapacity);
                }
            }
            periodCapacityDay.listByDay = orderByToday;
            periodCapacityDay.listByNight = orderByTomorrow;
            return periodCapacityDay;
        }

        /// <summary>
        /// 焊接 当前班和前班的理论产能数据
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public PeriodCapacityDay WeldCapacityByShift(string area_code)
        {
            // Follows the same pattern as PeriodCapacityByShift, but reads the serial distribution
            // log. It also adds a per-machine count for the current moment.
            var lastDayCapacity = this.GetWeldCapacity(area_code, DateTime.Now);
            lastDayCapacity.listByDay = lastDayCapacity.listByDay;
            lastDayCapacity.listByNight = lastDayCapacity.listByNight;

            var nextDayPeriodCapacity = this.GetWeldCapacity(area_code, DateTime.Now.AddDays(-1));

            lastDayCapacity.listByLastDay = nextDayPeriodCapacity.listByDay;
            lastDayCapacity.listByLastNight = nextDayPeriodCapacity.listByNight;
            lastDayCapacity.PassWordNum = this.GetWeldWksCapacity(area_code, DateTime.Now);
            return lastDayCapacity;
        }

        public PeriodCapacityDay GetWeldCapacity(string area_code, DateTime now)
        {

            var periodCapacityDay = new PeriodCapacityDay();

            var currentperiod = Period.Shift(now);
            var currentShift = Period.TimeSection(currentperiod.BeginDateTime, currentperiod.EndDateTime, 1);

            var theperiod = Period.OtherShift(now);
            var theShift = Period.TimeSection(theperiod.BeginDateTime, theperiod.EndDateTime, 1);

            // request_time is cast to datetime and returned as wks_visit_date, so the PassTime
            // rows can be bucketed exactly as the visit records are in GetPeriodCapacity. The
            // process is not filtered, only the area.
            var sql = @"select   a.serial_nbr,cast(a.request_time as datetime) wks_visit_date  FROM [mes_main].[dbo].[serial_Distribute_log] a
            LEFT JOIN mes_main.dbo.config_workstation b  ON a.wks_id = b.wks_id
             WHERE a.request_time >= '" + currentperiod.BeginLucid + @"' and a.request_time < '" + currentperiod.EndLucid + @"' and b.area_code = '" + Escape(area_code) + @"' group by a.serial_nbr,a.request_time ";

            var sql2 = @"select   a.serial_nbr,cast(a.request_time as datetime) wks_visit_date  FROM [mes_main].[dbo].[serial_Distribute_log] a
            LEFT JOIN mes_main.dbo.config_workstation b  ON a.wks_id = b.wks_id
             WHERE a.request_time >= '" + theperiod.BeginLucid + @"' and a.request_time < '" + theperiod.EndLucid + @"' and b.area_code = '" + Escape(area_code) + @"' group by a.serial_nbr,a.request_time ";

            var orderByToday = new List<PeriodCapacity>();
            var orderByTomorrow = new List<PeriodCapacity>();
            // As in GetPeriodCapacity, the list order depends on whether the current shift is
            // named 白班.
            if (currentperiod.shiftName == "白班")
            {
                var currentPeriodPassTimes = source.Query<PassTime>(sql).ToList();

                foreach (var item in currentShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    periodCapacity.timeYield = currentPeriodPassTimes.FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count;
                    if (periodCapacity.timeYield != 0)
                    {
                        periodCapacity.cumYield = currentPeriodPassTimes.FindAll(s => s.wks_visit_date < end).Count;
                    }
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByToday.Add(periodCapacity);
                }
                var nextPeriodPassTimes = source.Query<PassTime>(sql2);
                foreach (var item in theShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    periodCapacity.timeYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count;
                    if (periodCapacity.timeYield != 0)
                    {
                        periodCapacity.cumYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date < end).Count;
                    }
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByTomorrow.Add(periodCapacity);
                }
            }
            else
            {
                var currentPeriodPassTimes = source.Query<PassTime>(sql2);
                foreach (var item in theShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    periodCapacity.timeYield = currentPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count;
                    if (periodCapacity.timeYield != 0)
                    {
                        periodCapacity.cumYield = currentPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date < end).Count;
                    }
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByToday.Add(periodCapacity);
                }
                var nextPeriodPassTimes = source.Query<PassTime>(sql);
                foreach (var item in currentShift)
                {
                    var times = item.Split(';');
                    var start = Convert.ToDateTime(times[0]);
                    var end = Convert.ToDateTime(times[1]);
                    var periodCapacity = new PeriodCapacity();
                    periodCapacity.time = times[2];
                    periodCapacity.timeYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count();
                    if (periodCapacity.timeYield != 0)
                    {
                        periodCapacity.cumYield = nextPeriodPassTimes.ToList().FindAll(s => s.wks_visit_date < end).Count();
                    }
                    periodCapacity.currentPeriod = now >= start && now < end;
                    orderByTomorrow.Add(periodCapacity);
                }
            }
            periodCapacityDay.listByDay = orderByToday;
            periodCapacityDay.listByNight = orderByTomorrow;
            return periodCapacityDay;
        }
        public List<PassWordNum> GetWeldWksCapacity(string area_code, DateTime now)
        {
            var currentperiod = Period.Shift(now);
            var theperiod = Period.OtherShift(now);

            #region  哪台机上了多少
            string sql = string.Empty;
            // The window runs from the start of one shift to the end of the other: for the 白班
            // case, from the current shift's begin to the other shift's end, otherwise from the
            // other shift's begin to the current shift's end.
            if (currentperiod.shiftName == "白班")
            {
                // Every M10 workstation in the area gets one row. num counts the log entries whose
                // vid begins with that workstation's five-character M10_code, and isnull turns a
                // workstation with no matches into 0.
                sql = @"select a.descriptions,a.line_id,a.num from
                        (select a.wks_desc descriptions,a.line_id,isnull(sum(b.v), 0) as num
                            from config_workstation a
                            left join (
	                            select left(vid, 5) as prefix, 1 as v
	                            from serial_Distribute_log
	                            where cast(request_time as datetime) >=  '" + currentperiod.BeginLucid + @"'
	                            and cast(request_time as datetime) < '" + theperiod.EndLucid + @"'
                            ) b on a.M10_code = b.prefix
                            where a.process_code = 'M10' and a.area_code = '" + Escape(area_code) + @"'
                            group by a.wks_desc,a.line_id) a
                        order by a.line_id,a.descriptions";
            }
            else
            {
                sql = @"select a.descriptions,a.line_id,a.num from
                        (select a.wks_desc descriptions,a.line_id,isnull(sum(b.v), 0) as num
                            from config_workstation a
                            left join (
	                            select left(vid, 5) as prefix, 1 as v
	                            from serial_Distribute_log
	                            where cast(request_time as datetime) >=  '" + theperiod.BeginLucid + @"'
	                            and cast(request_time as datetime) < '" + currentperiod.EndLucid + @"'
                            ) b on a.M10_code = b.prefix
                            where a.process_code = 'M10' and a.area_code = '" + Escape(area_code) + @"'
                            group by a.wks_desc,a.line_id) a
                        order by a.line_id,a.descriptions";
            }

            var PassWordNum = source.Query<PassWordNum>(sql).ToList();
            #endregion

            #region 漏在哪台工装上面的
            var sql2 = string.Empty;
            if (currentperiod.shiftName == "白班")
            {
                // Counts, per line, the log entries in the same window whose vid prefix matches no
                // workstation's M10_code. The line comes from the workstation that made the
                // distribution request.
                sql2 = @"select a.line_id,count(a.prefix) as num
							from
							(select b.prefix,b.line_id
							from (select left(vid, 5) as prefix, serial_nbr,a.wks_id,b.line_id
	                            from serial_Distribute_log a
								left join config_workstation b on a.wks_id = b.wks_id
	                            where cast(request_time as datetime) >=  '" + currentperiod.BeginLucid + @"'
	                            and cast(request_time as datetime) < '" + theperiod.EndLucid + @"' and b.area_code = '" + Escape(area_code) + @"') b
								left join config_workstation a on a.M10_code = b.prefix
								where a.wks_id is null) a
								group by a.line_id";
            }
            else
            {
                sql2 = @"select a.line_id,count(a.prefix) as num
							from
							(select b.prefix,b.line_id
							from (select left(vid, 5) as prefix, serial_nbr,a.wks_id,b.line_id
	                            from serial_Distribute_log a
								left join config_workstation b on a.wks_id = b.wks_id
	                            where cast(request_time as datetime) >=  '" + theperiod.BeginLucid + @"'
	                            and cast(request_time as datetime) < '" + currentperiod.EndLucid + @"' and b.area_code = '" + Escape(area_code) + @"') b
								left join config_workstation a on a.M10_code = b.prefix
								where a.wks_id is null) a
								group by a.line_id";
            }

            var lisPassWordNum = source.Query<PassWordNum>(sql2).ToList();
            // Each line's unmatched count is added to the M10 workstation on that line with the
            // highest count. For example, stations at 40 and 55 with 5 unmatched entries become 40
            // and 60. A line with no M10 workstation in the list keeps its unmatched entries
            // uncounted.
            if (lisPassWordNum.Count > 0)
            {
                lisPassWordNum.ForEach(item =>
                {
                    // OrderByDescending is stable, so when counts tie, the first station in query
                    // order (by line, then description) receives the extra count.
                    var list = PassWordNum.FindAll(x => x.line_id == item.line_id).OrderByDescending(y => y.num).ToList();
                    if (list.Count > 0)
                    {
                        list.First().num = list.First().num + item.num;
                    }
                });
            }
            #endregion
            return PassWordNum;
        }


        /// <summary>
        /// 获取当天分时段理论产能
        /// </summary>
        /// <param name="area_code"></param>
        /// <param name="processCode"></param>
        /// <returns></returns>
        public List<DayPeriodCapacity> DayPeriodCapacity(string area_code, string processCode)
        {
            //按照班次计算
            var period = Period.Shift(DateTime.Now);

            //每小时的时间段,   2 一小时重叠
            var timeSectionList = Period.TimeSection(period.BeginDateTime, period.EndDateTime, 2);


            // The area filter is optional here, unlike in PeriodCapacity, so an empty area covers
            // every area for the process.
            var sql_area_code = string.Empty;
            if (area_code.NotEmpty())
            {
                sql_area_code += " and b.area_code = '" + Escape(area_code) + "'";
            }
            var sql = @"select   a.wks_visit_date  FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b  ON a.wks_id = b.wks_id
             WHERE a.wks_visit_date >= '" + period.BeginLucid + @"' and a.wks_visit_date < '" + period.EndLucid + @"' " + sql_area_code + @" and b.process_code = '" + Escape(processCode) + @"' group by a.wks_visit_date ";
            var passTimeList = source.Query<PassTime>(sql);

            //时间段产量
            var order_by_timeYield = new List<DayPeriodCapacity>();

            foreach (var item in timeSectionList)
            {
                var times = item.Split(';');
                var start = Convert.ToDateTime(times[0]);
                var end = Convert.ToDateTime(times[1]);
                var dayPeriodCapacity = new DayPeriodCapacity();
                dayPeriodCapacity.time = times[2];
                // Only the per-section count is filled. Since the sections come from TimeSection
                // with argument 2, one visit timestamp can fall into more than one section.
                dayPeriodCapacity.timeYield = passTimeList.FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count();
                order_by_timeYield.Add(dayPeriodCapacity);
            }
            return order_by_timeYield;

        }

        /// <summary>
        /// 获取本月累计机台数量
        /// </summary>
        /// <returns>机台名称与数量</returns>
        public PassWordNum[] WorkingPassNum()
        {
            // Moves back to the first day of the current month while keeping the time of day. For
            // example, the 17th at 10:30 minus 16 days gives the 1st at 10:30; the query bounds
            // then add 00:00:00 to the formatted date.
            var fistDay = DateTime.Now.AddDays(-1 * DateTime.Now.Day + 1);

            // Looks at serials created this month that have no pallet, whose status is not S and
            // whose process index is above 1. Each is labelled with the description of the next
            // process in its work order's process group.
            var sql = @" select z.descriptions ,count(1) num from (
 select  CASE WHEN d.descriptions='包装' and e.wks_visit_date is not null and f.wks_visit_date is null  THEN '后EL'
	          WHEN d.descriptions='包装' and e.wks_visit_date is  null and f.wks_visit_date is null  THEN 'IV'
	     else d.descriptions  END descriptions
from assembly_status a
left join New_WorkOrder_info b on a.workorder = b.workorder
left join config_process c on c.process_group_id = b.ProcessGroupId and c.process_idx = a.process_idx+1
left join df_processes d on d.process_code = c.process_code
left join mes_level2_iface.dbo.iv e  on e.serial_nbr = a.serial_nbr
left join mes_level2_iface.dbo.el f  on f.serial_nbr = a.serial_nbr and f.process_code='HEL'
where  (a.pallet_nbr is null or a.pallet_nbr='') and a.serial_status!='S' and a.process_idx>1 AND a.create_date>='" + fistDay.Lucid(true, false, false, false) + @" 00:00:00' AND a.create_date<'" + fistDay.AddMonths(1).Lucid(true, false, false, false) + @" 00:00:00' 
) z  GROUP BY z.descriptions  ";
            return this.source.Query<PassWordNum>(sql);

        }

        /// <summary>
        /// 获取MadeIn班次质量明细
        /// </summary>
        /// <returns></returns>
        public MadeInMode GetMadeInGroupByShift()
        {
            MadeInMode madeInMode = new MadeInMode();
            // The window runs from the current shift's start up to now. The DateTime values are
            // interpolated into the SQL in their default text form.
            var begin = Period.Shift(DateTime.Now).BeginDateTime;
            var end = DateTime.Now;

            // Each count uses a LEFT JOIN with IS NULL to keep only serials without a matching
            // later record. This one counts distinct serials seen at M15 in the window that have
            // no QEL EL record in the same window.
            var sql0 = $@"SELECT COUNT(DISTINCT t.serial_nbr) 
                        FROM mes_main.dbo.trace_workstation_visit t
                        LEFT JOIN mes_level2_iface.dbo.el e 
                            ON t.serial_nbr = e.serial_nbr 
                            AND e.process_code = 'QEL' 
                            AND e.wks_visit_date >= '{begin}' 
                            AND e.wks_visit_date < '{end}'
                        WHERE 
                            t.wks_visit_date >= '{begin}' 
                            AND t.wks_visit_date < '{end}' 
                            AND t.ProcessCode = 'M15' 
                            AND e.serial_nbr IS NULL";
            madeInMode.M15 = int.Parse(source.Query(sql0).Text(0, 0));

            // Counts distinct N30 serials in the window with no QEL EL record, matching process
            // through the workstation configuration rather than the visit's own column.
            string sql = $@"SELECT COUNT(DISTINCT t.serial_nbr) 
                        FROM mes_main.dbo.trace_workstation_visit t
                        LEFT JOIN mes_main.dbo.config_workstation c ON t.wks_id = c.wks_id
                        LEFT JOIN mes_level2_iface.dbo.el e 
                            ON t.serial_nbr = e.serial_nbr 
                            AND e.process_code = 'QEL' 
                            AND e.wks_visit_date >= '{begin}' 
                            AND e.wks_visit_date < '{end}'
                        WHERE 
                            t.wks_visit_date >= '{begin}' 
                            AND t.wks_visit_date < '{end}' 
                            AND c.process_code = 'N30' 
                            AND e.serial_nbr IS NULL";
            madeInMode.N30 = int.Parse(source.Query(sql).Text(0, 0));

            // Counts distinct N30 serials in the window that have no M45 visit in the same window.
            // The result is stored in M45.
            string sql2 = $@"SELECT COUNT(DISTINCT t1.serial_nbr)
                        FROM mes_main.dbo.trace_workstation_visit t1
                        LEFT JOIN mes_main.dbo.config_workstation c1 ON t1.wks_id = c1.wks_id
                        LEFT JOIN (
                            SELECT DISTINCT t2.serial_nbr
                            FROM mes_main.dbo.trace_workstation_visit t2
                            LEFT JOIN mes_main.dbo.config_workstation c2 ON t2.wks_id = c2.wks_id
                            WHERE t2.wks_visit_date >= '{begin}'
                            AND t2.wks_visit_date < '{end}'
                            AND c2.process_code = 'M45'
                        ) m45 ON t1.serial_nbr = m45.serial_nbr
                        WHERE t1.wks_visit_date >= '{begin}'
                        AND t1.wks_visit_date < '{end}'
                        AND c1.process_code = 'N30'
                        AND m45.serial_nbr IS NULL";
            madeInMode.M45 = int.Parse(source.Query(sql2).Text(0, 0));

            // Counts distinct M45 serials in the window that have no IV record in the same window.
            // The result is stored in N50.
            string sql3 = $@"SELECT COUNT(DISTINCT t.serial_nbr) 
                        FROM mes_main.dbo.trace_workstation_visit t
                        LEFT JOIN mes_main.dbo.config_workstation c ON t.wks_id = c.wks_id
                        LEFT JOIN mes_level2_iface.dbo.iv v 
                            ON t.serial_nbr = v.serial_nbr
                            AND v.wks_visit_date >= '{begin}'
							AND v.wks_visit_date < '{end}' 
                        WHERE 
                            t.wks_visit_date >= '{begin}' 
                            AND t.wks_visit_date < '{end}' 
                            AND c.process_code = 'M45' 
                            AND v.serial_nbr IS NULL";
            madeInMode.N50 = int.Parse(source.Query(sql3).Text(0, 0));

            // Counts N60 visit rows, without DISTINCT, whose serial has no P100 visit in the
            // window. A serial visiting N60 twice therefore counts twice.
            string sql4 = $@"SELECT COUNT(t1.serial_nbr)
                        FROM mes_main.dbo.trace_workstation_visit t1
                        LEFT JOIN mes_main.dbo.config_workstation c1 ON t1.wks_id = c1.wks_id
                        LEFT JOIN (
                            SELECT DISTINCT t2.serial_nbr
                            FROM mes_main.dbo.trace_workstation_visit t2
                            LEFT JOIN mes_main.dbo.config_workstation c2 ON t2.wks_id = c2.wks_id
                            WHERE t2.wks_visit_date >= '{begin}'
                            AND t2.wks_visit_date < '{end}'
                            AND c2.process_code = 'P100'
                        ) P100 ON t1.serial_nbr = P100.serial_nbr
                        WHERE t1.wks_visit_date >= '{begin}'
                        AND t1.wks_visit_date < '{end}'
                        AND c1.process_code = 'N60'
                        AND P100.serial_nbr IS NULL;";
            // int.Parse needs the count cell as text. Each of the five counts is a separate round
            // trip on the same client.
            madeInMode.P100 = int.Parse(source.Query(sql4).Text(0, 0));
            return madeInMode;
        }

        /// <summary>
        /// 当班叠串不良率
        /// </summary>
        /// <param name="area_code"></param>
        /// <returns></returns>
        public List<SuperRate> SuperimpositionRate(string area_code)
        {
            //按照班次计算
            var period = Period.Shift(DateTime.Now);
            // The shift is split into sections with TimeSection argument 1. Each section gets one
            // rate.
            var timeSectionList = Period.TimeSection(period.BeginDateTime, period.EndDateTime, 1);

            var sql0 = string.Empty;
            if (area_code.NotEmpty())
            {
                sql0 += " and b.area_code = '" + Escape(area_code) + "'";
            }
            // Grouping by wks_visit_date turns each distinct QEL EL timestamp in the shift into
            // one tested unit. These form the denominator of the rate.
            var sqlel = @"select  a.wks_visit_date  FROM [mes_level2_iface].[dbo].[el] a
            LEFT JOIN mes_main.dbo.config_workstation b  ON a.wks_id = b.wks_id
             WHERE a.wks_visit_date >= '" + period.BeginLucid + @"' and a.wks_visit_date < '" + period.EndLucid + @"' " + sql0 + @" and b.process_code = 'QEL' group by a.wks_visit_date ";
            var passTimeEL = source.Query<PassTime>(sqlel);



            // 不良数量,排除重复条码
            var sql = @"select  z.serial_nbr,max(z.create_date) time from (
                             SELECT DISTINCT(A.serial_nbr) , a.create_date FROM [mes_main].[dbo].[defects] a
                             left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id
                             left join mes_main.dbo.config_defect_type c on a.defect_type_id =c.defect_type_id				 
                             where a.create_date >= '" + period.BeginLucid + @"'   and a.create_date <= '" + period.EndLucid + @"'   and d.process_code = 'QEL' " + (area_code.NotEmpty() ? "and d.area_code = '" + Escape(area_code) + "'" : "") + @"
                       ) z  GROUP BY z.serial_nbr";
            // Under the alternate report profile, the numerator counts N40 and N60 defects, while
            // the denominator stays QEL EL timestamps.
            if (OneProgram.ProfileName == "泰明报表")
            {
                sql = @"select  z.serial_nbr,max(z.create_date) time from (
                             SELECT DISTINCT(A.serial_nbr) , a.create_date FROM [mes_main].[dbo].[defects] a
                             left join mes_main.dbo.config_workstation d on d.wks_id = a.wks_id
                             left join mes_main.dbo.config_defect_type c on a.defect_type_id =c.defect_type_id				 
                             where a.create_date >= '" + period.BeginLucid + @"'   and a.create_date <= '" + period.EndLucid + @"'   and d.process_code in ('N40','N60') " + (area_code.NotEmpty() ? "and d.area_code = '" + Escape(area_code) + "'" : "") + @"
                       ) z  GROUP BY z.serial_nbr";
            }
            var qcBadInfo = source.Query<QCBadInfo>(sql);
            var order_by_superRate = new List<SuperRate>();
            foreach (var item in timeSectionList)
            {
                var times = item.Split(';');
                var start = Convert.ToDateTime(times[0]);
                var end = Convert.ToDateTime(times[1]);
                var superRate = new SuperRate();
                superRate.time = times[2];
                var elCount = passTimeEL.FindAll(s => s.wks_visit_date >= start && s.wks_visit_date < end).Count();
                var qcBadCount = qcBadInfo.FindAll(s => s.time >= start && s.time < end).Count();
                // The rate is defects times 100 over EL units, formatted to two decimals. For
                // example, 3 defects over 150 units gives 2.00. A section with no EL units reports
                // 0.00 instead of dividing by zero.
                superRate.timeYield = elCount == 0 ? "0.00" : ((double)qcBadCount * 100 / (double)elCount).ToString("0.00");
                order_by_superRate.Add(superRate);
            }
            return order_by_superRate;
        }


        /// <summary>
        /// 获取机台的工单信息，产品功率，电池供应商
        /// </summary>
        /// <param name="areacode"></param>
        /// <param name="lineid"></param>
        /// <returns></returns>
        public WksWoInfo WksWoInfo(string areacode, string lineid)
        {
            var wksinfo = new WksWoInfo();
            var period = Period.Shift(DateTime.Now);
            // Picks the most recent M15 visit of the current shift on the given area and line.
            // From that visit it reads the work order, demand power gear, planned quantity, cell
            // supplier, cell efficiency and cell uop attributes, and the workstation id.
            var sql = string.Format(@"SELECT top 1 a.serial_nbr AS serial_nbr  ,b.workorder AS workorder , c.PowerGearRange2 AS demandpower , j.plan_qty AS planqty , e.descriptions , h.attr_value AS celleff , i.attr_value AS celluop , a.wks_id
            FROM mes_main.dbo.trace_workstation_visit a 
            LEFT JOIN mes_main.dbo.assembly_status b ON a.serial_nbr = b.serial_nbr
            LEFT JOIN mes_main.dbo.New_WorkOrder_info c ON c.workorder = b.workorder
            LEFT JOIN mes_main.dbo.trace_componnet_lot g ON g.serial_nbr = a.serial_nbr AND g.part_type = 'CELL'
            LEFT JOIN mes_level4_iface.dbo.master_supplier e ON e.supplier_code = g.supplier_code
            LEFT JOIN mes_main.dbo.config_mat_cell_attr h ON g.lot_nbr = h.lot_nbr AND h.attr_code = 'cell_eff'
            LEFT JOIN mes_main.dbo.config_mat_cell_attr i ON g.lot_nbr = i.lot_nbr AND i.attr_code = 'cell_uop'
            LEFT JOIN mes_main.dbo.wo_mfg j ON j.workorder = b.workorder
            LEFT JOIN mes_main.dbo.config_workstation k ON k.wks_id = a.wks_id
            WHERE a.ProcessCode = 'M15' AND k.area_code = '{0}' AND k.line_id = '{1}' 
            AND a.wks_visit_date >= '{2}' AND a.wks_visit_date < '{3}'
            ORDER BY a.wks_visit_date DESC
            ", Escape(areacode), Escape(lineid), period.BeginDateTime, period.EndDateTime);

            string wksid = "";
            string serial = "";
            // The local copy shadows the field. The block below uses it for all three queries.
            var source = this.source;
            {
                var query = source.Query(sql, null);
                serial = query.Text(0, 0) ?? "";
                wksinfo.workorder = query.Text(0, 1) ?? "";
                wksinfo.demandpower = query.Text(0, 2) ?? "";
                wksinfo.planqty = query.Text(0, 3) ?? "";
                wksinfo.cellfactory = query.Text(0, 4) ?? "";
                wksinfo.celleff = query.Text(0, 5) ?? "";
                wksinfo.celluop = query.Text(0, 6) ?? "";
                wksid = query.Text(0, 7);
                // Component suppliers are read only when the top row yielded both a workstation
                // and a serial. They are taken from the component lots that this workstation
                // recorded for that serial.
                if (wksid.NotEmpty() && serial.NotEmpty())
                {
                    var sql2 = @"SELECT d.part_type,e.descriptions
            FROM mes_main.dbo.trace_componnet_lot d
            LEFT JOIN mes_level4_iface.dbo.master_supplier e ON e.supplier_code = d.supplier_code
            WHERE d.wks_id = '" + Escape(wksid) + "' and d.serial_nbr = '" + Escape(serial) + "'";
                    var query2 = source.Query(sql2, null);
                    var rows = query2.Rows;
                    for (var a = 0; a < rows; a++)
                    {
                        var parttype = query2.Text(a, 0) ?? "";
                        if (!parttype.IsEmpty())
                        {
                            // Only the GLASS, EVA and BKSHEET part types are mapped; rows of other
                            // types are ignored. If a part type appears twice, the later row wins.
                            if (parttype == "GLASS") wksinfo.glassfactory = query2.Text(a, 1) ?? "";
                            if (parttype == "EVA") wksinfo.evafactory = query2.Text(a, 1) ?? "";
                            if (parttype == "BKSHEET") wksinfo.bksfactory = query2.Text(a, 1) ?? "";
                        }
                    }
                }
                // When the work order carries no demand power, the highest NormalPowerGear value
                // recorded for that work order is used instead.
                if (wksinfo.demandpower.IsEmpty())
                {
                    var sql3 = "SELECT MAX(Gear) FROM NormalGear WHERE WorkOrder = '" + Escape(wksinfo.workorder) + "' AND Type = 'NormalPowerGear'";
                    var query3 = source.Query(sql3, null);
                    var demand = query3.Text(0, 0) ?? "";
                    wksinfo.demandpower = demand;
                }
            }
            return wksinfo;

        }

        #region  IV、焊接、EL、包装等工序的数量
        public List<SerialProductTime> IVList(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";

            // Returns each serial once, with its latest IV record inside [begin, end).
            var sql = @"
   select iv.serial_nbr, max(iv.wks_visit_date) as dt
    from mes_level2_iface.dbo.iv iv
    left join mes_main.dbo.config_workstation wks on wks.wks_id = iv.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 " + area + " " + line + " and iv.wks_visit_date>='" + begin.Sql() + "' and iv.wks_visit_date<'" + end.Sql() + @"'
    group by iv.serial_nbr
";

            return source.Query<SerialProductTime>(sql).ToList();
        }

        public long IV(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";

            // The inner query has no date bound, so each serial's latest IV record over the whole
            // table is found first. A serial counts only if that latest record lies in [begin,
            // end). A module retested after end is therefore not counted for this window.
            var sql = @"
select count(DISTINCT v.serial_nbr)
from (
    select iv.serial_nbr, max(iv.wks_visit_date) as dt
    from mes_level2_iface.dbo.iv iv
    left join mes_main.dbo.config_workstation wks on wks.wks_id = iv.wks_id
    left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
    where 1=1 " + " " + area + " " + line + @"
    group by iv.serial_nbr
) v
where v.dt >= '" + begin.Sql() + @"' and v.dt < '" + end.Sql() + @"'
";
            return source.Cell(sql).Int64();
        }

        public List<EquipmentQty> linewelder(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // Returns one row per equipment, year, month, day, hour and distinct OkQty value, with
            // the latest read time of that group. Identical readings within an hour collapse into
            // one row, while different readings each stay as a row.
            var sql = @"
SELECT _code,_year,_month,_day,_hour,max(_read_lucid) as wkstime,OkQty from mes_report.dbo.LineWelderRD a
LEFT JOIN mes_main.dbo.config_workstation wks
on a._code = wks.wks_id
where _read_lucid >= '" + begin.Sql() + @"' and _read_lucid < '" + end.Sql() + @"'" + area + line + @"
group by _code,_year,_month,_day,_hour,OkQty
";

            return source.Query<EquipmentQty>(sql).ToList();
        }
        public List<EquipmentQty> overwelder(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // Uses the same row shape and grouping as linewelder, read from the overlap welder
            // table.
            var sql = @"
SELECT _code,_year,_month,_day,_hour,max(_read_lucid) as wkstime,OkQty from mes_report.dbo.OverlapWelderRD a
LEFT JOIN mes_main.dbo.config_workstation wks
on a._code = wks.wks_id
where _read_lucid >= '" + begin.Sql() + @"' and _read_lucid < '" + end.Sql() + @"'" + area + line + @"
group by _code,_year,_month,_day,_hour,OkQty
";

            return source.Query<EquipmentQty>(sql).ToList();
        }

        public List<EquipmentQty> frameing(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // Uses the same row shape and grouping as linewelder, read from the framing table.
            var sql = @"
SELECT _code,_year,_month,_day,_hour,max(_read_lucid) as wkstime,OkQty from mes_report.dbo.FramingRD a
LEFT JOIN mes_main.dbo.config_workstation wks
on a._code = wks.wks_id
where _read_lucid >= '" + begin.Sql() + @"' and _read_lucid < '" + end.Sql() + @"'" + area + line + @"
group by _code,_year,_month,_day,_hour,OkQty
";

            return source.Query<EquipmentQty>(sql).ToList();
        }

        /// <summary>
        /// 计算指定日期范围内的各个工位的各个等级的产量
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="area_code"></param>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, long>> EL(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = "";
            if (area_code.NotEmpty()) area += " and b.area_code = '" + Escape(area_code) + "' ";
            if (line_id.NotEmpty()) area += " and b.line_id = '" + Escape(line_id) + "' ";
            // First collects the workstations that have an FTP_SERVER attribute, limited by area
            // and line. Only EL records from those workstations are counted below.
            var sql0 = @"select
    distinct a.wks_id
from
    mes_level2_iface.dbo.config_wks_attribute a
    LEFT JOIN mes_main.dbo.config_workstation b ON a.wks_id = b.wks_id
where
    parm_name = 'FTP_SERVER'" + area;

            var wks_ids = "";
            using (var query = source.Query(sql0))
            {
                var left = query.Fill<queryWks>();
                if (left.NotEmpty())
                {
                    // Each id is escaped and the ids are joined with ',' so they fit between the
                    // quotes of the IN list. For example, W1 and W2 become W1','W2.
                    var wks_id_arr = left.Select(x => Escape(x.wks_id)).ToList();
                    wks_ids = string.Join("','", wks_id_arr);
                }
            }

            // Counts distinct serials per EL process and grade among the collected workstations
            // within [begin, end).
            var sql = @"SELECT el_grade,
                process_code,
                COUNT(DISTINCT el.serial_nbr) as count
            FROM mes_level2_iface.dbo.el
            where wks_id in ('" + wks_ids + @"')
                and wks_visit_date >= '" + begin.Sql() + @"'
                and wks_visit_date < '" + end.Sql() + @"'
            GROUP BY process_code,
                el_grade";
            var dic = new Dictionary<string, Dictionary<string, long>>();
            using (var query = source.Query(sql))
            {
                var rows = query.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var grade = query.Text(i, 0) ?? "";
                    var proc = query.Text(i, 1) ?? "";
                    var num = query.Int64(i, 2);
                    // Rows with an empty grade or process are skipped, so neither level of the
                    // nested dictionary has an empty key.
                    if (proc.IsEmpty() || grade.IsEmpty()) continue;// 过滤 etc
                    if (!dic.ContainsKey(proc))
                    {
                        // 工序加入字典
                        dic.Add(proc, new Dictionary<string, long>());
                    }
                    if (!dic[proc].ContainsKey(grade))
                    {
                        // 等级加入字典
                        dic[proc].Add(grade, 0);
                    }
                    // 累加数量
                    dic[proc][grade] += num;
                }
            }
            return dic;
        }


        public Dictionary<string, long> QHEL(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = "";
            if (area_code.NotEmpty()) area += " and wks.area_code = '" + Escape(area_code) + "' ";
            if (line_id.NotEmpty()) area += " and wks.line_id = '" + Escape(line_id) + "' ";
            // Finds each serial's first QEL or HEL record in el_hist within the window. It joins
            // back on serial and time to get the workstation, then counts distinct serials per
            // process among records with a configured workstation.
            var sql0 = @"
SELECT el.process_code, COUNT(DISTINCT el.serial_nbr) as count
FROM (SELECT serial_nbr,process_code ,Min(wks_visit_date) as wks_visit_date  
FROM mes_level2_iface.dbo.el_hist
where wks_visit_date >= '" + begin.Sql() + @"'
and wks_visit_date < '" + end.Sql() + @"' and process_code in ('QEL','HEL') 
GROUP BY serial_nbr,process_code) ab
LEFT JOIN mes_level2_iface.dbo.el_hist el on el.serial_nbr = ab.serial_nbr AND el.wks_visit_date = ab.wks_visit_date
left join mes_main.dbo.config_workstation wks on el.wks_id = wks.wks_id
where el.wks_visit_date >= '" + begin.Sql() + @"'
and el.wks_visit_date < '" + end.Sql() + @"'
and wks.wks_id is not null and el.process_code in ('QEL','HEL')
" + area + @"
group by el.process_code

";
            var dic = new Dictionary<string, long>();
            using (var query = source.Query(sql0))
            {
                var rows = query.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var proc = query.Text(i, 0);
                    var num = query.Int64(i, 1);
                    // Processes with no count are left out, so a missing key means zero first
                    // passes.
                    if (!proc.IsEmpty() && num >= 1)
                    {
                        dic.Add(proc, num);
                    }
                }
            }
            return dic;
        }


        public List<SerialProductTime> ELList(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var sql_wheres = new List<string>();
            if (area_code.NotEmpty()) sql_wheres.Add("wks.area_code = '" + Escape(area_code) + "'");
            if (line_id.NotEmpty()) sql_wheres.Add("wks.line_id = '" + Escape(line_id) + "'");
            var where = "";
            if (sql_wheres.Count > 0)
            {
                where = "where " + string.Join(" and ", sql_wheres);
            }


            // Takes each serial's latest record per EL process in the window and joins back to get
            // its grade and workstation. The result is filtered by area and line and grouped per
            // serial, process and grade. A serial whose latest records carry two grades at the
            // same timestamp yields one row per grade.
            var sql = @"
select c.serial_nbr,c.process_code, c.el_grade, max(wks_visit_date) dt
from (
    select distinct b.serial_nbr,b.process_code,b.el_grade,b.wks_visit_date,b.wks_id
    from (
        select process_code, serial_nbr, max(wks_visit_date) as wks_visit_date
        from mes_level2_iface.dbo.el
    where wks_visit_date >=  '" + begin.Sql() + @"'
        and wks_visit_date < '" + end.Sql() + @"'
        group by process_code, serial_nbr
    ) a
    left join mes_level2_iface.dbo.el b
        on a.process_code = b.process_code
        and a.serial_nbr = b.serial_nbr
        and a.wks_visit_date = b.wks_visit_date
) c
left join mes_main.dbo.config_workstation wks on wks.wks_id = c.wks_id
" + where + @"
group by c.serial_nbr, c.process_code, c.el_grade
";

            return source.Query<SerialProductTime>(sql).ToList();
        }

        public Dictionary<string, long> Pack(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // count(*) counts joined rows: one per module on each finished pallet (status above 0,
            // end_time in the window). A pallet with no matching module row still counts once
            // because of the left join.
            var sql = @"
select wks.process_code, count(*) as count
from mes_main.dbo.pack_pallets p
left join mes_main.dbo.assembly_status asm on asm.pallet_nbr = p.pallet_nbr
left join mes_main.dbo.config_workstation wks on wks.wks_id = p.wks_id
left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
where   p.pallet_status > 0
and p.end_time >= '" + begin.Sql() + @"' and p.end_time < '" + end.Sql() + @"'
" + area + " " + line + @"
group by wks.process_code
";

            var dic = new Dictionary<string, long>();
            using (var query = source.Query(sql))
            {
                var rows = query.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var proc = query.Text(i, 0);
                    var num = query.Int64(i, 1);
                    // Rows with an empty process code or a count below 1 are dropped.
                    if (!proc.IsEmpty() && num >= 1)
                    {
                        dic.Add(proc, num);
                    }
                }
            }
            return dic;
        }

        public Dictionary<string, long> DHJYield(DateTime begin, DateTime end, string area_code, string line_id)
        {
            Dictionary<string, long> dic = new Dictionary<string, long>();
            var area_my = area_code.IsEmpty() ? "" : " AND b.area_code = '" + Escape(area_code) + "'";
            var line_my = line_id.IsEmpty() ? "" : " AND b.line_id = '" + Escape(line_id) + "'";
            // Reads timestamped overlap counter readings in the window, newest first. Each
            // equipment's readings are turned into an increment below.
            var sql = @"SELECT
	                    b.process_code as ProcessCode,
	                    a.first_ok_qty as FirstOkQty,
	                    a.First_create_time as FirstCreateTime,
                        a.equipment_code as EquipmentCode
                    FROM
	                    mes_report.dbo.overlap_minute_yield a
	                    LEFT JOIN mes_main.dbo.config_workstation b ON b.wks_id = a.equipment_code
                    WHERE
	                    First_create_time >= '" + begin.Sql() + @"'
	                    AND First_create_time < '" + end.Sql() + @"'
                        " + area_my + " " + line_my + @"
                    order by
	                    a.First_create_time desc";
            // Opens its own report-database connection and disposes it on exit. The source field
            // is not used here.
            using (var source = OneSources.MesReport(true))
            {
                using (var query = source.Query(sql))
                {
                    var list = query.Fill<OverlapMinuteYieldmodel>().ToList();
                    var wksidlist = list.Select(x => x.EquipmentCode).Distinct().ToList();
                    foreach (var wksid in wksidlist)
                    {
                        // For each pair of neighbouring readings, newest first, the older value is
                        // subtracted from the newer one. Pairs whose newer reading is 0 are
                        // skipped. For example, readings 150, 120, 0 and 80 give 30 plus 120,
                        // while the pair (0, 80) is skipped, so the total is 150.
                        var wksdata = list.Where(x => x.EquipmentCode == wksid).OrderByDescending(x => x.FirstCreateTime).ToList();
                        var yield = 0;
                        if (wksdata.Any())
                        {
                            var rows = wksdata.Count;
                            for (int i = 1; i < rows; i++)
                            {
                                if (!(wksdata[i - 1].FirstOkQty == 0))
                                {
                                    yield = yield + wksdata[i - 1].FirstOkQty - wksdata[i].FirstOkQty;
                                }
                            }
                            // The increment is filed under the process code of the newest reading.
                            // Equipment sharing a process add into the same key.
                            var processCode = wksdata[0].ProcessCode ?? "";
                            if (dic.ContainsKey(processCode)) dic[processCode] += yield;
                            else dic.Add(processCode, yield);
                        }
                    }
                }
            }
            return dic;
        }

        public Dictionary<string, long> LiWelder(DateTime begin, DateTime end, string area_code, string line_id)
        {
            Dictionary<string, long> dic = new Dictionary<string, long>();
            var area_my = area_code.IsEmpty() ? "" : " AND b.area_code = '" + Escape(area_code) + "'";
            var line_my = line_id.IsEmpty() ? "" : " AND b.line_id = '" + Escape(line_id) + "'";
            // The SQL already sums yield_ok per equipment, so each equipment yields one row. Its
            // upper bound includes end.
            var sql = @"SELECT equipment_code as EquipmentCode,SUM(yield_ok) as OkQty
                        FROM mes_report.dbo.welding_hourly_yield a 
                        LEFT JOIN mes_main.dbo.config_workstation b ON a.equipment_code = b.wks_id
                        WHERE latest_create_time >= '" + begin.Sql() + "' AND latest_create_time <= '" + end.Sql() + @"'
                            " + area_my + " " + line_my + @"
                        GROUP BY equipment_code";
            using (var source = OneSources.MesReport(true))
            {
                using (var query = source.Query(sql))
                {

                    var list = query.Fill<LiWelderYieldmodel>().ToList();
                    var wksidlist = list.Select(x => x.EquipmentCode).Distinct().ToList();
                    foreach (var wksid in wksidlist)
                    {
                        var wksdata = list.Where(x => x.EquipmentCode == wksid).ToList();
                        var yield = 0;
                        if (wksdata.Any())
                        {
                            var rows = wksdata.Count;
                            for (int i = 0; i < rows; i++)
                            {
                                yield = yield + wksdata[i].OkQty;
                            }
                            // Every equipment total goes under the single key M10. The dictionary
                            // therefore holds at most one entry.
                            if (dic.ContainsKey("M10")) dic["M10"] += yield;
                            else dic.Add("M10", yield);
                        }
                    }
                }
            }
            return dic;
        }

        public Dictionary<string, long> OvWelder(DateTime begin, DateTime end, string area_code, string line_id)
        {
            Dictionary<string, long> dic = new Dictionary<string, long>();
            var area_my = area_code.IsEmpty() ? "" : " AND b.area_code = '" + Escape(area_code) + "'";
            var line_my = line_id.IsEmpty() ? "" : " AND b.line_id = '" + Escape(line_id) + "'";
            // The per-equipment sum is aliased as FirstOkQty so it fills OverlapMinuteYieldmodel.
            // All totals go under M15, and the upper bound excludes end.
            var sql = @"SELECT
                            SUM(a.yield_ok) as FirstOkQty,
                            a.equipment_code as EquipmentCode
                        FROM
                            mes_report.dbo.overlap_hourly_yield a
                            LEFT JOIN mes_main.dbo.config_workstation b ON b.wks_id = a.equipment_code
                        WHERE
                            latest_create_time >= '" + begin.Sql() + @"'
                            AND latest_create_time < '" + end.Sql() + @"'
                            " + area_my + " " + line_my + @"
                        GROUP BY a.equipment_code";
            using (var source = OneSources.MesReport(true))
            {
                using (var query = source.Query(sql))
                {
                    var list = query.Fill<OverlapMinuteYieldmodel>().ToList();
                    var wksidlist = list.Select(x => x.EquipmentCode).Distinct().ToList();
                    foreach (var wksid in wksidlist)
                    {
                        var wksdata = list.Where(x => x.EquipmentCode == wksid).ToList();
                        var yield = 0;
                        if (wksdata.Any())
                        {
                            var rows = wksdata.Count;
                            for (int i = 0; i < rows; i++)
                            {
                                yield = yield + wksdata[i].FirstOkQty;
                            }
                            if (dic.ContainsKey("M15")) dic["M15"] += yield;
                            else dic.Add("M15", yield);
                        }
                    }
                }
            }
            return dic;
        }
        #endregion

        /// <summary>
        /// 包装工序
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="area_code"></param>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public List<SerialProductTime> PackList(DateTime begin, DateTime end, string area_code, string line_id)
        {
            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // Returns one row per module and pack process, with the latest end time of the
            // finished pallets holding it in the window.
            var sql = @"
select asm.serial_nbr,wks.process_code, MAX(p.end_time) dt
from mes_main.dbo.pack_pallets p
left join mes_main.dbo.assembly_status asm on asm.pallet_nbr = p.pallet_nbr
left join mes_main.dbo.config_workstation wks on wks.wks_id = p.wks_id
left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
where   p.pallet_status > 0
and p.end_time >= '" + begin.Sql() + @"' and p.end_time < '" + end.Sql() + @"'
" + area + " " + line + @"
group by wks.process_code,asm.serial_nbr
";

            return source.Query<SerialProductTime>(sql).ToList();
        }

        public long Pack(DateTime begin, DateTime end, string proc_code, string area_code, string line_id)
        {
            // The pack process is required here; a missing one throws before any query runs.
            if (proc_code.IsEmpty()) throw new ArgumentNullException("proc_code");

            var area = area_code.IsEmpty() ? "" : "and wks.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and wks.line_id = '" + Escape(line_id) + "'";
            // Counts module rows on finished pallets of that single process within [begin, end),
            // using the same left-join rule as the dictionary Pack.
            var sql = @"
select count(*)
from mes_main.dbo.pack_pallets p
left join mes_main.dbo.assembly_status asm on asm.pallet_nbr = p.pallet_nbr
left join mes_main.dbo.config_workstation wks on wks.wks_id = p.wks_id
left join mes_main.dbo.df_lines lines on lines.line_id = wks.line_id
where   p.pallet_status > 0
and wks.process_code = '" + Escape(proc_code) + @"' 
and p.end_time >= '" + begin.Sql() + @"' and p.end_time < '" + end.Sql() + @"'
" + " " + area + " " + line + @"
";
            return source.Cell(sql).Int64();
        }




        public Tuple<DateTime, long>[] HourlyTrace(DateTime begin, DateTime end, string proc_code, string area_code, string line_id)
        {
            var proc = proc_code.IsEmpty() ? "" : "and w.process_code = '" + Escape(proc_code) + "'";
            var area = area_code.IsEmpty() ? "" : "and w.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and w.line_id = '" + Escape(line_id) + "'";
            // Returns every visit timestamp, not distinct serials, in ascending order. The
            // bucketing loop below relies on that order.
            var sql = @"
select v.wks_visit_date
from trace_workstation_visit v
left join config_workstation w on v.wks_id = w.wks_id
where v.wks_visit_date >= '" + begin.Sql() + @"' and v.wks_visit_date < '" + end.Sql() + @"'
" + proc + " " + area + " " + line + @"
order by v.wks_visit_date
";

            var traces = new Dictionary<DateTime, long>();
            // Buckets are Period objects that start at begin and advance with Next. The dictionary
            // is keyed by each bucket's begin time.
            var range = new Period(begin, begin.AddHours(1));
            using (var query = source.Query(sql, null))
            {
                // A failed query throws SqlException instead of returning an empty series.
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var rows = query.Rows;
                for (var i = 0; i < rows; i++)
                {
                    var dt = query.DateTime(i, 0);
                    // Rows without a date are skipped and do not move the current bucket.
                    if (dt == null) continue;
                    if (!traces.ContainsKey(range.BeginDateTime))
                    {
                        traces.Add(range.BeginDateTime, 0);
                    }
                    // Because the timestamps ascend, the bucket only ever moves forward. Each
                    // bucket skipped over is added with 0, so hours with no visits still appear in
                    // the series.
                    while (range.EndDateTime <= dt.Value)
                    {
                        range = range.Next();
                        if (!traces.ContainsKey(range.BeginDateTime))
                        {
                            traces.Add(range.BeginDateTime, 0);
                        }
                    }
                    traces[range.BeginDateTime] += 1;
                }
            }

            // After the last row, empty buckets are appended until a bucket ends at or after end,
            // so the series covers the whole window.
            while (range.EndDateTime < end)
            {
                range = range.Next();
                if (!traces.ContainsKey(range.BeginDateTime))
                {
                    traces.Add(range.BeginDateTime, 0);
                }
            }
            return traces.Select(x => new Tuple<DateTime, long>(x.Key, x.Value)).ToArray();
        }

        #region  获取班次里的数据
        /// <summary>
        /// 获取 某个时间所在班次的指定工序的分时产量
        /// </summary>
        /// <param name="now"></param>
        /// <param name="proc_code"></param>
        /// <param name="area_code"></param>
        /// <param name="line_id"></param>
        /// <returns></returns>
        public Range<long>[] HourlyTraceInShift(DateTime now, string proc_code, string area_code, string line_id)
        {
            // The method works on the shift containing now and returns exactly 12 hourly ranges
            // starting at the shift's begin time.
            var period = Period.Shift(now);
            var area = area_code.IsEmpty() ? "" : "and w.area_code = '" + Escape(area_code) + "'";
            var line = line_id.IsEmpty() ? "" : "and w.line_id = '" + Escape(line_id) + "'";
            // 按正序获取源数据
            var sql = @"
select x.wks_visit_date
from (
    select v.serial_nbr, max(v.wks_visit_date) as wks_visit_date
    from trace_workstation_visit v
    left join config_workstation w on v.wks_id = w.wks_id
    where v.wks_visit_date >= '" + period.BeginLucid + @"' and v.wks_visit_date < '" + period.EndLucid + @"'
    and w.process_code = '" + Escape(proc_code) + "' " + area + " " + line + @"
    group by v.serial_nbr
) x
order by x.wks_visit_date
";
            long[] stamps = null;
            using (var source = OneSources.MesMain(true))
            {
                stamps = source.Column(sql, x => { return ((DateTime)x).Stamp(); });
            }
            stamps.Ascend();

            var begins = new long[12];  // 每小时的开始时点
            var ends = new long[12]; // 每小时的结束时点
            for (int i = 0; i < 12; i++)
            {
                begins[i] = period.BeginDateTime.AddHours(i).Stamp();
                // Adding 3,600,000 to a begin stamp marks one hour later, so the stamps are
                // treated as milliseconds.
                ends[i] = begins[i] + 3600000L;
            }

            var len = stamps.Length;
            var index = 0;
            var counts = new long[12];
            // index only moves forward because the stamps are sorted. Each stamp goes into the
            // first hour, from index on, whose end it precedes. A stamp at or after the end of the
            // twelfth hour is not counted.
            for (int i = 0; i < len; i++)
            {
                var cur = stamps[i];
                for (int j = index; j < 12; j++)
                {
                    if (cur < ends[j])
                    {
                        counts[j]++;
                        index = j;
                        break;
                    }
                }
            }

            var ranges = new Range<long>[12];
            for (int i = 0; i < 12; i++)
            {
                // Each range carries its begin stamp, end stamp and the count for that hour.
                ranges[i] = new Range<long>(begins[i], ends[i], counts[i]);
            }

            return ranges;
        }

        #endregion

        /// <summary>
        /// 按指定的小时数将数据分段统计。
        /// </summary>
        public List<YieldRange> Listrage(DateTime begin, DateTime end, List<SerialProductTime> list, string process, int num)
        {
            // num must be positive; otherwise rangeBegin never moves past end. The last bucket is
            // not clipped. For example, begin 08:00, end 13:00 and num 2 give 08-10, 10-12 and
            // 12-14.
            var ranges = new List<YieldRange>();
            var rangeBegin = begin;
            var rangeEnd = rangeBegin.AddHours(num);
            while (rangeBegin < end)
            {
                var range = new YieldRange();
                range.Begin = rangeBegin.Lucid();
                range.End = rangeEnd.Lucid();
                long trace = 0;
                // For INS the bucket sums the num field of its records. Every other process counts
                // records. Either way a record falls in the bucket when dt lies in [rangeBegin,
                // rangeEnd).
                if (process == "INS")
                {
                    trace = list.FindAll(s => s.dt >= rangeBegin && s.dt < rangeEnd).Sum(s => s.num);
                }
                else
                {
                    trace = list.FindAll(s => s.dt >= rangeBegin && s.dt < rangeEnd).Count;
                }
                // Each bucket holds exactly one Site, whose code and process are both the process
                // argument.
                var site = new Site();
                site.Code = process;
                site.Process = process;
                site.Trace = trace;
                range.Sites.Add(site);
                ranges.Add(range);
                rangeBegin = rangeEnd;
                rangeEnd = rangeBegin.AddHours(num);
            }
            return ranges;
        }

        /// <summary>
        /// 按指定的小时数将数据分段统计。
        /// </summary>
        public List<YieldRange> ListrageTM(DateTime begin, DateTime end, List<SerialProductTime> list, string process, int num)
        {
            // Works exactly like Listrage: the same buckets, the same INS rule and one Site per
            // bucket.
            var ranges = new List<YieldRange>();
            var rangeBegin = begin;
            var rangeEnd = rangeBegin.AddHours(num);
            while (rangeBegin < end)
            {
                var range = new YieldRange();
                range.Begin = rangeBegin.Lucid();
                range.End = rangeEnd.Lucid();
                long trace = 0;
                if (process == "INS")
                {
                    trace = list.FindAll(s => s.dt >= rangeBegin && s.dt < rangeEnd).Sum(s => s.num);
                }
                else
                {
                    trace = list.FindAll(s => s.dt >= rangeBegin && s.dt < rangeEnd).Count;
                }
                var site = new Site();
                site.Code = process;
                site.Process = process;
                site.Trace = trace;
                range.Sites.Add(site);
                ranges.Add(range);
                rangeBegin = rangeEnd;
                rangeEnd = rangeBegin.AddHours(num);
            }
            return ranges;
        }

        /// <summary>
        /// 统计每天的包装产量。
        /// </summary>
        /// <param name="addSeconds">日期偏移的秒数。</param>
        public DailyYield[] CountDailyYield(int addSeconds = -28800)
        {
            // Shifts every end time by addSeconds before taking year, month and day. With the
            // default of -28800 seconds (minus 8 hours), a pallet finished at 07:30 is counted on
            // the previous day, and one finished at 08:30 on the same day.
            var sql = string.Format(@"
select x.[year], x.[month], x.[day], sum(x.pallet_qty) as [yield]
from (
    select
        datename(year, dateadd(second, {0}, end_time)) as [year],
        datepart(month, dateadd(second, {1}, end_time)) as [month],
        datename(day, dateadd(second, {2}, end_time)) as [day],
        pallet_qty
    from pack_pallets
    where pallet_status > 0 and end_time is not null
) x
group by x.[year], x.[month], x.[day]
order by x.[year], x.[month], x.[day]
", addSeconds, addSeconds, addSeconds);
            using (var query = source.Query(sql, null))
            {
                // A failed query throws SqlException rather than returning an empty array.
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var rows = query.Rows;
                var list = new List<DailyYield>(rows);
                for (int i = 0; i < rows; i++)
                {
                    var item = new DailyYield();
                    item.Year = query.Int32(i, 0);
                    item.Month = query.Int32(i, 1);
                    item.Day = query.Int32(i, 2);
                    // Yield is the sum of pallet_qty for that shifted day, read as a 32-bit value.
                    item.Yield = query.Int32(i, 3);
                    list.Add(item);
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// 统计包装总产量。
        /// </summary>
        public long TotalYieldOfPack()
        {
            // Sums pallet quantities over every finished pallet in the table, with no date limit.
            var sql = "select sum(pallet_qty) from pack_pallets where pallet_status > 0";
            return source.Cell(sql).Int64();
        }

        /// <summary>
        /// 统计指定工序的不良条码总数。
        /// </summary>
        public long TotalYieldOfDefect(string process_code = "HEL")
        {
            // Counts distinct serials with a defect on the process over the whole table. The
            // default process is HEL.
            var sql = "select count(distinct serial_nbr) from defects where process_code = '" + Escape(process_code) + "'";
            return source.Cell(sql).Int64();
        }

        /// <summary>
        /// SitesPerRange returns one of these per time slice. Sites holds that slice's per-process
        /// figures, as built by Sites.
        /// </summary>
        public class Range
        {
            /// <summary>
            /// 开始时间。
            /// </summary>
            public DateTime Begin { get; set; }

            /// <summary>
            /// The stamp and text forms are computed from Begin on every read, so they always match
            /// the current Begin.
            /// </summary>
            public long BeginStamp { get { return Begin.Stamp(); } }

            public string BeginLucid { get { return Begin.Lucid(); } }

            /// <summary>
            /// 结束时间。
            /// </summary>
            public DateTime End { get; set; }

            /// <summary>
            /// The stamp and text forms are computed from End on every read, in the same way as for
            /// Begin.
            /// </summary>
            public long EndStamp { get { return End.Stamp(); } }

            public string EndLucid { get { return End.Lucid(); } }
            /// <summary>
            /// 产量。
            /// </summary>
            public Dictionary<string, long> Sites { get; set; }
        }


        /// <summary>
        /// 表示时间值范围。
        /// </summary>
        [Serializable]
        public class YieldRange : IToJson
        {
            /// <summary>
            /// 开始时间。
            /// </summary>
            public string Begin { get; set; }

            /// <summary>
            /// 结束时间。
            /// </summary>
            public string End { get; set; }

            /// <summary>
            /// 站点集合，应对应需求数的工序先排序。
            /// </summary>

            public List<Site> Sites { get; set; }

            /// <summary>
            /// 初始化 One.MesReport.YieldService+YieldRange 类的新实例。
            /// </summary>
            public YieldRange()
            {
                // Sites starts as an empty list so Listrage can Add to it without a null check.
                this.Sites = new List<Site>();
            }
            /// <summary>
            /// 转换到 Json 对象。
            /// </summary>
            public Json ToJson()
            {
                // Writes begin, end and the site list converted with Json.From.
                var json = new Json();
                json.SetProperty("begin", Begin);
                json.SetProperty("end", End);
                json.SetProperty("sites", Json.From(this.Sites));
                return json;
            }
        }

        /// <summary>
        /// 表示工序站点。
        /// </summary>
        [Serializable]
        public class Site : IToJson
        {
            /// <summary>
            /// 代码。
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// 工序。
            /// </summary>
            public string Process { get; set; }

            /// <summary>
            /// 产量。
            /// </summary>
            public long Trace { get; set; }

            /// <summary>
            /// 转换到 Json 对象。
            /// </summary>
            public Json ToJson()
            {
                // Writes the code, process and trace figure under lowercase property names.
                var json = new Json();
                json.SetProperty("code", Code);
                json.SetProperty("process", Process);
                json.SetProperty("trace", Trace);
                return json;
            }
        }

        /// <summary>
        /// 代表 序列 ，工序，时间
        /// </summary>
        public class SerialProductTime
        {
            /// <summary>
            /// 序列
            /// </summary>
            public string serial_nbr { get; set; }
            /// <summary>
            /// 时间
            /// </summary>
            public DateTime dt { get; set; }

            /// <summary>
            /// 工序
            /// </summary>
            public string process_code { get; set; }

            /// <summary>
            /// 工序
            /// </summary>
            public string process_desc { get; set; }

            /// <summary>
            /// EL等级
            /// </summary>
            public string el_grade { get; set; }
            /// <summary>
            /// 托盘
            /// </summary>
            public string palletno { get; set; }

            /// <summary>
            /// Listrage and ListrageTM read this only for process INS, where they sum it. For every
            /// other process, each record counts as one regardless of its value.
            /// </summary>
            public int num { get; set; }
        }

        /// <summary>
        /// 叠串设备
        /// </summary>
        public class StackupHS
        {
            /// <summary>
            /// 合格品数
            /// </summary>
            public int qualify { get; set; }

            /// <summary>
            /// 不合格品数
            /// </summary>
            public int disqualify { get; set; }
        }

        /// <summary>
        /// LineWelder和OverlapWelder设备
        /// </summary>
        public class EquipmentQty
        {
            /// <summary>
            /// 设备id
            /// </summary>
            public string _code { get; set; }
            /// <summary>
            /// 年
            /// </summary>
            public string _year { get; set; }
            /// <summary>
            /// 月
            /// </summary>
            public string _month { get; set; }
            /// <summary>
            ///天
            /// </summary>
            public string _day { get; set; }
            /// <summary>
            /// 小时
            /// </summary>
            public string _hour { get; set; }
            /// <summary>
            /// 通过时间
            /// </summary>
            public string wkstime { get; set; }
            /// <summary>
            /// 数量
            /// </summary>
            public int OkQty { get; set; }
        }

        /// <summary>
        /// EL fills this from its workstation query and uses only wks_id to build the IN list.
        /// </summary>
        public class queryWks
        {
            public string wks_id { get; set; }
        }

        /// <summary>
        /// overlapminute model
        /// </summary>
        public class OverlapMinuteYieldmodel
        {
            /// <summary>
            /// DHJYield fills all four fields from minute readings. OvWelder fills only
            /// EquipmentCode and a per-equipment sum placed in FirstOkQty.
            /// </summary>
            public string ProcessCode { get; set; }
            public int FirstOkQty { get; set; }
            public DateTime FirstCreateTime { get; set; }
            public string EquipmentCode { get; set; }
        }

        /// <summary>
        /// 理论汇流焊接model
        /// </summary>
        public class LiWelderYieldmodel
        {
            /// <summary>
            /// LiWelder fills this with each equipment's summed yield_ok and adds all of them under
            /// M10.
            /// </summary>
            public int OkQty { get; set; }
            public string EquipmentCode { get; set; }
        }

    }
}
