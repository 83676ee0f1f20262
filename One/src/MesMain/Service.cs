/*
 * Reads base data from the MES main database through one OneAccessor: workstations, areas, lines,
 * processes, shifts and system variables. Each public query builds its SQL and passes it to the
 * private Query helper, which throws SqlException on failure and otherwise fills typed rows.
 * Dispose releases the accessor, and QueryAll creates and disposes its own instance on each call.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{
    /// <summary>MES 主库（mes_main）的基础数据。</summary>
    public class Service : IDisposable
    {
        /// <summary>连接 One.json 中的 mes_main。</summary>
        public Service()
        {
            Dao = new OneAccessor("mes_main");
        }

        /// <summary>使用指定的 MES 主库连接，释放时不关闭该连接。</summary>
        public Service(IDbClient mes_main)
        {
            Dao = new OneAccessor("mes_main", mes_main);
        }

        /// <summary>MES 主库的访问器。</summary>
        public OneAccessor Dao { get; private set; }

        /// <summary>列出表中所有记录，表名为类型的名称。</summary>
        public T[] List<T>()
        {
            // The table name comes from T's TableAttribute, so T must map to a real table.
            return Query<T>("select * from " + TableAttribute.Parse(typeof(T), true, true).Name);
        }

        /// <summary>工位。</summary>
        public config_workstation[] ConfigWorkstation(bool onlyActive = false)
        {
            return Query<config_workstation>("select * from config_workstation" + (onlyActive ? " where active_flag = 1" : ""));
        }

        /// <summary>车间。</summary>
        public df_areas[] DefinedAreas(bool onlyActive)
        {
            return Query<df_areas>("select * from df_areas" + (onlyActive ? " where active_flag = 1" : ""));
        }

        /// <summary>线别；指定车间时只列出该车间的线别。</summary>
        public df_lines[] DefinedLines(string areaCode = null, bool enabledOnly = false)
        {
            var sql = "select * from df_lines where 1 = 1";
            // The area filter is added only for a non-empty code, yet the parameter is always
            // supplied, as "" when null.
            if (areaCode.NotEmpty()) sql += " and area_code = @area_code";
            if (enabledOnly) sql += " and active_flag = 1";
            return Query<df_lines>(sql, new Dictionary<string, object> { { "@area_code", areaCode ?? "" } });
        }

        /// <summary>工序，按工序顺序排列。</summary>
        public df_processes[] DefinedProcesses(bool onlyActive)
        {
            return Query<df_processes>("select * from df_processes" + (onlyActive ? " where active_flag = 1" : "") + " order by process_seq");
        }

        /// <summary>指定时刻所在的班次及其所属的日期；不在任何班次内时返回 NULL。</summary>
        public Tuple<DateTime, df_shift_type> SelectShift(DateTime moment)
        {
            foreach (var shift in Query<df_shift_type>("select * from df_shift_type where active_flag = 1"))
            {
                // A shift whose start or end time cannot be parsed is skipped, not reported.
                if (!TimeSpan.TryParse(shift.shift_time, out var start) || !TimeSpan.TryParse(shift.end_time, out var end)) continue;
                // 跨天的班次属于开始的那一天。
                foreach (var day in new DateTime[] { moment.Date, moment.Date.AddDays(-1) })
                {
                    // The previous day is tried too, so an overnight shift is found after
                    // midnight. Example: shift 20:00–08:00 with is_nextday and moment D 03:00; day
                    // D gives 20:00 D to 08:00 D+1, so no match; day D-1 gives 20:00 D-1 to 08:00
                    // D, so it matches and returns D-1.
                    var begin = day.Add(start);
                    var finish = day.Add(end);
                    if (shift.is_nextday) finish = finish.AddDays(1);
                    // The end is exclusive, and the first matching shift in query order wins.
                    if (moment >= begin && moment < finish) return new Tuple<DateTime, df_shift_type>(day, shift);
                }
            }
            return null;
        }

        /// <summary>MES 的系统配置参数。</summary>
        public SystemVariable[] SystemVariables()
        {
            return Query<SystemVariable>("select name, value from system_variables");
        }

        T[] Query<T>(string sql, object parameters = null)
        {
            using (var query = Dao.Query(sql, parameters))
            {
                if (!query.Success) throw new SqlException(query, sql);
                return query.Fill<T>();
            }
        }

        public void Dispose()
        {
            Dao.Dispose();
        }

        /// <summary>连接 mes_main，列出表中所有记录。</summary>
        public static T[] QueryAll<T>()
        {
            // Each call opens its own connection and closes it before returning.
            using (var service = new Service())
            {
                return service.List<T>();
            }
        }
    }
}
