/*
 * Syncs device status timelines into the report database, and the whole sync runs inside the
 * constructor. The constructor reads the profile and calls Init and Allow before reading Store,
 * Factory, Area and Eqtype. It then opens an OneAccessor for the store and runs Fetch. Fetch loads
 * the latest span per store, code and side, and matches it against devices listed by EnumDevice,
 * inserting rows for unknown devices. For each device it walks the samples from FetchStatus,
 * extending the open span while the status stays the same and closing it and inserting a new span
 * when the status changes.
 */
using Apewer;
using Apewer.Source;
using One.GalvevexSCADA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Cron.NormetoSync
{
    /// <summary>
    /// 解析和保存一个会显示在「MES」的设备及其隶属的同步操作。
    /// </summary>
    /// <remarks>
    /// 若同步设备不隶属「MES」，其子类继承类也相应的要继承自此类。
    /// </remarks>
    public abstract class 设备状态_GalvevexBase
    {

        /// <summary>
        /// Set inside the constructor's using block, so the accessor is disposed as soon as
        /// construction finishes; it is usable only while Fetch runs.
        /// </summary>
        private Accessor ReportDao;

        protected Logger Logger;
        /// <summary>
        /// Assigned only while Fetch runs and disposed right after, so subclass overrides called
        /// from Fetch can use it.
        /// </summary>
        protected OneAccessor DeviceDao;

        /// <summary>
        /// 取得同步数据库配置。
        /// </summary>
        /// <remarks>
        /// Store 应为一个唯一且始终不变的字符串。
        /// </remarks>
        protected abstract string Store { get; }

        /// <summary>
        /// 判断当前配置是否允许执行同步。
        /// </summary>
        protected abstract bool Allow(string profile);

        /// <summary>
        /// 调用现有 API，获取指定工厂、区域、设备区间的时间轴
        /// </summary>
        protected abstract Tuple<DateTime[], string[]> FetchStatus(string factory, string area, string code, string side, DateTime begin, DateTime end);
        /// <summary>
        /// Returns parallel arrays of codes, sides and equipment types; Fetch reads the third array
        /// at the same index as the first, so it must be at least as long.
        /// </summary>
        protected abstract Tuple<string[], string[], string[]> EnumDevice(string factory, string area);

        protected virtual string Factory { get { return null; } }
        protected virtual string Area { get { return null; } }
        /// <summary>
        /// When non-empty, limits the loaded spans to rows with this _eqtype.
        /// </summary>
        protected virtual string Eqtype { get; }

        /// <summary>
        /// 在引擎开始工作之后，访问该对象所属的数据表集前，被调用。
        /// </summary>
        protected virtual void Init() { }

        /// <summary>
        /// Running the constructor performs a full sync, and it can only be called from this
        /// assembly.
        /// </summary>
        internal 设备状态_GalvevexBase()
        {
            using (var dao = new Accessor())
            {
                ReportDao = dao;

                // 配置命名。
                var profile = OneProgram.ProfileName;
                // Without a profile it returns before a Logger is created, so Logger stays null.
                if (profile.IsEmpty()) return;

                // 临时 Logger。
                this.Logger = new Logger { UseFile = true };
                // The retention is set on the shared default logger, not on the instance created
                // above.
                Logger.Default.FileReserved = 7;
                this.Logger.SetCache(100);

                try
                {
                    // 重写初始化方法。
                    Init();
                    // 判断是否允许执行同步。
                    if (Allow(profile) == false) return;

                    // 获取数据库配置。
                    var store = Store;
                    if (store.IsEmpty())
                    {
                        this.Logger.Text(this, "未获取有效的 Store 属性。");
                        return;
                    }

                    // 筛选的工厂、区域。
                    var factory = Factory ?? "";
                    // Null factory or area becomes an empty string, and that value is written into
                    // any new rows.
                    var area = Area ?? "";

                    // 设备类型。
                    var eqtype = Eqtype ?? "";

                    using (var hulidao = new OneAccessor(store))
                    {
                        DeviceDao = hulidao;
                        Fetch(factory, area, store, eqtype);
                    }

                }
                catch (Exception e)
                {
                    // Flushes the cached log lines so that they are not lost before the exception
                    // is rethrown.
                    this.Logger.Flush();
                    throw e;
                }
            }
        }

        /// <summary>
        /// 获取设备状态记录集。
        /// </summary>
        private void Fetch(string factory, string area, string store, string eqtype)
        {
            if (Program.CronBreaking) return;

            var list = new List<DeviceStatus>();

            var table = Apewer.Source.TableAttribute.Parse<DeviceStatus>(true).Name;
            // For each store, code and side, the subquery picks the largest _begin among flagged
            // rows, and the join brings back that full row, the open span; for example, spans
            // beginning at 100 and 200 yield the one at 200. Quotes in store are doubled to stay
            // inside the SQL literal.
            var sql = $@"
select b.*
from (select _store, _code, _side, max(_begin) as _begin from {table} where _flag = 1 and _store = '{store.Replace("'", "''")}' group by _store, _code, _side) a
left join {table} b on b._flag = 1 and a._code = b._code and a._side = b._side and a._begin = b._begin and a._store = b._store
";
            if (eqtype.NotEmpty())
            {
                // The filter applies to the joined row b, so groups with no matching row are
                // dropped.
                sql += $"where b._eqtype = '{eqtype.Replace("'", "''")}'";
            }

            // 获取数据库中已保存的设备（最后一行记录）。
            var devices = this.ReportDao.Query<DeviceStatus>(sql); // 结果不会为 null。

            if (Program.CronBreaking) return;

            // 从指定的 MES URL 获取设备集。
            var device_list = this.EnumDevice(factory, area); // 获取当前有效的设备
            if (device_list == null) return;
            var device_codes = device_list.Item1;
            var device_sides = device_list.Item2;
            var device_eqtypes = device_list.Item3;
            if (device_codes.IsEmpty() || device_sides.IsEmpty()) return;
            // Code and side lists of different lengths abort the whole sync.
            if (device_codes.Length != device_sides.Length) return;
            var device_length = device_codes.Length;

            for (var d = 0; d < device_length; d++)
            {
                var code = device_codes[d];
                var side = device_sides[d];
                var eqtype_value = device_eqtypes[d];
                if (code.IsEmpty()) continue;

                // 配对，没有则创建（目的是赋值 Eqtype）…
                var foundRecord = false;
                // Matching uses only code and side; the equipment type is overwritten in memory
                // and is stored only if the row is later updated.
                foreach (var r in devices)
                {
                    if (r.Code == code && r.Side == side)
                    {
                        r.Eqtype = eqtype_value;
                        list.Add(r);
                        foundRecord = true;
                        break;
                    }
                }
                if (foundRecord) continue; // 数据库中已有此设备，继续循环。

                {
                    // 数据库中没有此设备，新建一行…
                    var d2 = new DeviceStatus();
                    d2.Factory = factory;
                    d2.Area = area;
                    d2.Store = store;
                    d2.Code = code;
                    d2.Side = side;
                    d2.Eqtype = eqtype_value;
                    // One failed insert stops the sync for every device, including those already
                    // matched.
                    var i = ReportDao.Insert(d2, true);
                    if (i.NotEmpty())
                    {
                        this.Logger.Text(this, $"无法保存设备 {d2.Code}*{d2.Side} 的新记录。");
                        return;
                    }
                    else list.Add(d2);
                } // …新建一行
            }

            if (list.Count < 1) return;

            var deviceStatuses = list.ToArray();
            var deviceStatusLength = deviceStatuses.Length;
            for (var s = 0; s < deviceStatusLength; s++)
            {
                if (Program.CronBreaking) return;

                var now = DateTime.Now;

                var status = deviceStatuses[s];
                // Rows carrying a Changed value of -1 are skipped.
                if (status.Changed == -1) continue; // 出错的 device
                // A row with no End reads the last 31 days, and any other row reads from its
                // span's Begin. A span inserted on a status change has no End until it is
                // extended, so the next run also reads 31 days back, and the Begin check below
                // drops the older samples.
                var status_beginDate = status.End < 1 ? DateTime.Now.AddDays(-31) : status.Begin.DateTime();
                var status_endDate = now;
                var res6 = FetchStatus(factory, area, status.Code, status.Side, status_beginDate, status_endDate);
                if (res6 == null) continue;
                var res6_dates = res6.Item1;
                var res6_stats = res6.Item2;
                if (res6_dates == null || res6_stats == null) continue;
                // Samples are used only when both arrays are present, non-empty and equal in
                // length.
                if (res6_dates.Length < 1 || res6_dates.Length != res6_stats.Length) continue;
                var statusLength = res6_dates.Length;
                for (var t = 0; t < statusLength; t++)
                {
                    if (Program.CronBreaking) return;
                    var dateTime = res6_dates[t];
                    var lucid = dateTime.Lucid(true);
                    var stamp = dateTime.Stamp();

                    // Samples at or before the open span's start were already applied and are
                    // ignored.
                    if (stamp <= status.Begin) continue;
                    var newStatus = res6_stats[t];
                    if (newStatus.IsEmpty()) continue;

                    // 设备时间线的初始化。
                    if (status.Begin == 0)
                    {
                        // The first sample for a new device starts its timeline, and Changed = 1
                        // makes sure it is saved after the loop.
                        status.Begin = stamp;
                        status.BeginLucid = lucid;
                        status.End = stamp;
                        status.EndLucid = lucid;
                        status.Status = newStatus;
                        status.Changed = 1;
                        continue;
                    }

                    // 状态延长。
                    if (status.Status == newStatus)
                    {
                        // The same status only moves the span's end; it is written once after the
                        // loop rather than once per sample.
                        status.End = stamp;
                        status.EndLucid = lucid;
                        status.Changed = 1;
                        continue;
                    }

                    // 状态变更，要求以下代码必须成功，否则会出现数据混乱。
                    status.End = stamp;
                    status.EndLucid = lucid;
                    // On a change, the open span is closed at the new sample's time and saved
                    // right away. For example, Run from 100 to 150 followed by Stop at 200 saves
                    // Run ending at 200 and starts Stop at 200 with Previous Run. If the save
                    // fails, the device is marked -1 and its remaining samples are left
                    // unprocessed.
                    var res9 = ReportDao.Update(status);
                    if (res9.NotEmpty())
                    {
                        this.Logger.Text(this, $"保存设备 {status.Code}*{status.Side} 记录失败。Key = {status.Key}", res9);
                        status.Changed = -1; // 设备状态时间线存在错误。
                        break;
                    }

                    // 添加设备状态变化轨迹。
                    var newSpan = new DeviceStatus();
                    newSpan.Factory = factory;
                    newSpan.Area = area;
                    newSpan.Store = store;
                    newSpan.Code = status.Code;
                    newSpan.Eqtype = status.Eqtype;
                    newSpan.Side = status.Side;
                    newSpan.Begin = stamp;
                    newSpan.BeginLucid = lucid;
                    newSpan.Status = newStatus;
                    newSpan.Previous = status.Status;
                    // If the new span cannot be inserted, the already closed span stays as it is
                    // and this device's remaining samples are skipped.
                    var result8 = ReportDao.Insert(newSpan, true);
                    if (result8.NotEmpty())
                    {
                        this.Logger.Text(this, $"无法保存设备 {status.Code}*{status.Side} 的新记录。CreateTime = {lucid}", result8);
                        break;
                    }
                    else
                    {
                        this.Logger.Text(this, $"设备 {status.Code}*{status.Side} 状态已变更，{status.Status} -> {newSpan.Status}, {lucid}。");
                        // Later samples now extend the new span, whose Changed is set only when a
                        // matching status follows.
                        status = newSpan; // 新的设备状态记录。
                    }

                } // 遍历、添加设备状态记录。

                // 实体中对时间轴结尾的更新。
                if (Program.CronBreaking) return;
                // Saves the extended end of whichever span is open, either the loaded row or the
                // newest inserted one.
                if (status.Changed == 1)
                {
                    var result10 = ReportDao.Update(status);
                    if (result10.NotEmpty()) this.Logger.Text(this, $"保存设备 {status.Code}*{status.Side} 记录失败。Key = {status.Key}", result10);
                }
            }
        }
    }
}
