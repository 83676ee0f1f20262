/*
 * Fills in end times for open EAP device_status rows in the report database, in two stages run
 * under one static lock. First it takes up to 500 open rows, looks up their ids in EAP's
 * devicestatechangerecord, and copies any stateendtime found back as _end and _end_lucid. Then it
 * closes the remaining open rows itself: for each device, identified by factory, area, code and
 * side, every open row that begins before the device's newest begin gets the next later begin as
 * its end. Each stage repeats until a pass updates nothing or Program.CronBreaking is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;

namespace One.MesReport.Cron.EapSync
{
    [Cron(60)]
    public class EapDeviceStatusClose
    {

        /// <summary>
        /// Interpolated as the _store value into the self-closing queries; the other queries write
        /// out the same 'EAP' literal.
        /// </summary>
        public const string Store = "EAP";

        /// <summary>
        /// Caps both the number of open rows sent to EAP per pass and the number of devices taken
        /// per self-closing pass.
        /// </summary>
        const int Limit = 500;

        public EapDeviceStatusClose()
        {
            // If either source gives null, the run ends without logging anything.
            using (var report = OneSources.MesReport(false))
            {
                if (report == null) return;
                using (var eap = OneSources.EAP(false))
                {
                    if (eap == null) return;
                    RunClose(eap, report);
                }
            }
        }

        public EapDeviceStatusClose(IDbClient eap, IDbClient report)
        {
            // This overload lets a caller supply its own clients, and it fails fast on a missing
            // one instead of skipping.
            if (eap == null) throw new ArgumentNullException(nameof(eap));
            if (report == null) throw new ArgumentNullException(nameof(report));
            RunClose(eap, report);
        }

        public void RunClose(IDbClient eap, IDbClient report)
        {
            if (Program.CronBreaking) return;

            // Both stages are switched on here; setting a flag to false skips that stage.
            bool isFromEap = true;
            bool isFromSelf = true;

            // 防止连续触发任务内的多个异步操作。
            lock (Locker)
            {

                // Each pass writes an end into some rows, so the next pass's query for _end = 0
                // returns the next batch; a pass that updates nothing ends the stage.
                if (isFromEap) while (true)
                    {
                        if (Program.CronBreaking) return;
                        int updated = CloseFromEap(eap, report);
                        if (updated < 1) break;
                    }

                if (isFromSelf) while (true)
                    {
                        if (Program.CronBreaking) return;
                        var updated = CloseFromSelf(report);
                        if (updated < 1) break;
                    }
            }
        }


        string SetEnd(IDbClient report, string key, long end) // 设置结束时间。
        {
            // Zero is the _end value of an open row, so it is refused with a message rather than
            // written.
            if (end == 0) return "要设置的 End 值为零。";
            var date = Extensions.DateTime(end);
            return SetEnd(report, key, date);
        }


        string SetEnd(IDbClient report, string key, DateTime end) // 设置结束时间。
        {
            var updated2 = new DeviceStatus().GenerateStamp();   // 工序更新时间。
            var endStamp = end.Stamp();   // 设备结束时间。
            var endLucid = end.Lucid();   // 设备结束时间。
            // The _end = 0 condition keeps an end that is already written from being overwritten.
            // The method returns null on success and a message on failure or when no row matched.
            var sqlI = $"update device_status set _updated = {updated2}, _end = {endStamp}, _end_lucid = '{endLucid}' where _key = '{key?.Replace("'", "''")}' and _end = 0";
            var executed = report.Execute(sqlI);
            if (!executed.Success) return executed.Message;
            if (executed.Rows < 1) return "已执行更新语句，但为影响任何行。";
            return null;
        }

        #region EAP

        int CloseFromEap(IDbClient eap, IDbClient report)
        {
            if (Program.CronBreaking) return 0;

            // 从报表库查询未闭合的行。
            var analyzedList = QueryReport(report, Limit);
            if (analyzedList.IsEmpty()) return 0; // 已经全部闭合。
            if (Program.CronBreaking) return 0;

            // 从 EAP 查询已闭合的行及 EndTime。
            var ids = analyzedList.Map(x => x.Item2).ToArray();
            var eqSelected = QueryEap(eap, ids);
            if (eqSelected.IsEmpty()) return 0;

            // 循环将 EndTime 保存到报表库。
            int updated = 0;
            var ds = new DeviceStatus();    // 用于生成时间戳。
            foreach (var tuple in eqSelected)
            {
                if (Program.CronBreaking) break;
                // Each EAP row is paired back to its report row by the EAP id held in
                // device_status._id; rows with no match are skipped.
                var analyzed = analyzedList.Find(x => x.Item2 == tuple.Item1);
                if (analyzed != null)
                {
                    var key = analyzed.Item1;               // 设备状态主键。
                    var endStamp = tuple.Item2.Stamp();     // 设备结束时间。
                    var endLucid = tuple.Item2.Lucid();     // 设备结束时间。
                    var updated2 = ds.GenerateStamp();      // 工序更新时间。
                    // Unlike SetEnd, this update has no _end = 0 condition, and a failed row is
                    // only logged, not counted.
                    var sqlU = $"update device_status set _updated = {updated2}, _end = {endStamp}, _end_lucid = '{endLucid}' where _key = '{key?.Replace("'", "''")}'";
                    var executed = report.Execute(sqlU);
                    if (executed.Success)
                    {
                        updated++;
                    }
                    else
                    {
                        Logger.Write(this, "保存闭合失败。", "key = " + key, executed);
                    }
                }
            }
            Logger.Write(this, $"已闭合 {updated} 行记录。");
            return updated;
        }


        /// <summary>
        /// Reads every open EAP row ordered by _id but keeps at most limit of them, skipping rows
        /// with an empty key or an id below 1. It returns null when there are no open rows and
        /// throws SqlException when the query fails.
        /// </summary>
        Tuple<string, long>[] QueryReport(IDbClient report, int limit = Limit)
        {
            var list = new List<Tuple<string, long>>();
            var sql = $@"select _key, _id from device_status where _flag = 1 and _store = 'EAP' and _end = 0 order by _id";
            using (var query = report.Query(sql))
            {
                if (!query.Success)
                {
                    Logger.Write(this, "从报表库查询未闭合记录失败。");
                    throw new SqlException(query);
                }
                var rows = query.Rows;
                Logger.Write(this, $"报表库中存在 {rows} 行未闭合的记录。");

                if (rows < 1) return null;
                for (int i = 0; i < rows; i++)
                {
                    string key = query.Text(i, 0);
                    long id = query.Int64(i, 1);
                    if (!key.IsEmpty() && id >= 1)
                    {
                        list.Add(new Tuple<string, long>(key, id));
                        if (list.Count >= limit)
                        {
                            Logger.Write(this, $"本次更新限制为 {limit} 行。");
                            break;
                        }
                    }
                }
                return list.ToArray();
            }
        }

        Tuple<long, DateTime>[] QueryEap(IDbClient eap, long[] ids)
        {
            var list = new List<Tuple<long, DateTime>>();
            // Ids are joined as "12, 15, 20" into the IN list; they are longs, so they need no
            // quoting.
            var idsString = ids.Map(id => id.ToString()).Join(", ");
            var sql = $@"select id, stateendtime from devicestatechangerecord where stateendtime is not null and id in ({idsString})";
            using (var query = eap.Query(sql))
            {
                if (!query.Success)
                {
                    Logger.Write(this, "查询 EAP 失败。", query.Message);
                    return null;
                }
                var rows = query.Rows;
                Logger.Write(this, $"在 EAP 中查询到 {rows} 行已闭合的记录。");
                for (int i = 0; i < rows; i++)
                {
                    var id = query.Int64(i, 0);
                    var endTime = query.DateTime(i, 1);
                    if (endTime) list.Add(new Tuple<long, DateTime>(id, endTime.Value)); // 取出 Value。
                }
            }
            return list.ToArray();
        }

        #endregion

        #region Self

        // 由 MES-Report 推算 EndTime。
        int CloseFromSelf(IDbClient report)
        {
            var tops = QueryLatestBegin(report);                // 查询指定范围内的顶层状态。
            if (tops.IsEmpty()) return 0;
            // Keys are the MD5 of factory, area, code and side, the same hash the QueryEnd0 rows
            // get below, so each open row finds its device's newest begin in one lookup.
            var tops0 = tops.ToDictionary(x => MD5(x.Item1, x.Item2, x.Item3, x.Item4));    // 转换为字典。

            var eqs = QueryEnd0(report);    // 查询最新的、未闭合的状态。
            int updated = 0;
            foreach (var eq in eqs)
            {
                var MD5 = this.MD5(eq.Item2, eq.Item3, eq.Item4, eq.Item5);
                Tuple<string, string, string, string, long> top;
                if (tops0.TryGetValue(MD5, out top))
                {
                    var topBegin = top.Item5;
                    // Worked case: a device with open rows beginning at 100, 200 and 300 has
                    // newest begin 300. Row 100 gets end 200 and row 200 gets end 300, while row
                    // 300 stays open as the current state.
                    if (eq.Item6 < topBegin)
                    {
                        // The end written here is the device's next begin after this row's own begin.
                        var end = QueryNextBegin(report, eq.Item2, eq.Item3, eq.Item4, eq.Item5, eq.Item6);
                        var current = SetEnd(report, eq.Item1, end);
                        // SetEnd returns null or empty text on success, so only then is the row
                        // counted.
                        if (current.IsEmpty()) updated++;
                        else Logger.Write(this, "自行闭合", "保存 End 失败。", eq.Item1, current);
                    }
                }
            }

            return updated;
        }

        #endregion

        #region Common

        string MD5(params string[] strings)
        {
            // EAP-Reader 的数据可能为 null，防止 Join 时抛出异常。
            if (strings == null) strings = new string[0];
            // Null becomes empty, so a null area hashes the same as an empty one, matching the
            // isnull comparisons in QueryNextBegin.
            strings = strings.Map(x => x ?? "");
            // The newline separator keeps ("ab", "c") and ("a", "bc") from hashing alike.
            var text = strings.Join("\n");
            var bytes = text.Bytes();
            var md5b = bytes.MD5();
            return md5b.X2();
        }

        Tuple<string, string, string, string, string, long>[] QueryEnd0(IDbClient report)
        {
            var list = new List<Tuple<string, string, string, string, string, long>>();
            // There is no row limit here: all open rows are read, and those whose device is not in
            // the current QueryLatestBegin batch are passed over.
            var sql = $@"
select _key, _factory, _area, _code, _side, _begin, _end
from device_status
where _flag = 1 and _begin > 0 and _end = 0 and _store = 'EAP'
order by _factory, _area, _code, _side, _begin
";
            using (var query = report.Query(sql))
            {
                if (!query.Success)
                {
                    Logger.Write(this, "自行闭合", "从报表库查询设备最大 Begin 失败。");
                    throw new SqlException(query);
                }
                var rows = query.Rows;
                Logger.Write(this, "自行闭合", $"找到 {rows} 行未闭合的记录。");
                for (int i = 0; i < rows; i++)
                {
                    string key = query.Text(i, "_key");
                    string factory = query.Text(i, "_factory");
                    string area = query.Text(i, "_area");
                    string code = query.Text(i, "_code");
                    string side = query.Text(i, "_side");
                    long begin = query.Int64(i, "_begin");
                    var tuple = new Tuple<string, string, string, string, string, long>(key, factory, area, code, side, begin);
                    list.Add(tuple);
                }
                return list.ToArray();
            }
        }


        /// <summary>
        /// Takes the newest begin per device for at most Limit devices in field order that still
        /// hold an open row older than their newest begin; the rest follow in later batches.
        /// </summary>
        Tuple<string, string, string, string, long>[] QueryLatestBegin(IDbClient report)
        {
            var list = new List<Tuple<string, string, string, string, long>>();
            // The having clause takes the earliest open begin for each device and keeps the device
            // only if that begin precedes the newest begin. A device with no open row yields null
            // there and drops out.
            var sql = $@"
select top {Limit}
    _factory, _area, _code, _side, max(_begin) as _begin
from device_status
where _flag = 1 and _store = '{Store}'
group by _factory, _area, _code, _side
having min(case when _end = 0 and _begin > 0 then _begin end) < max(_begin)
order by _factory, _area, _code, _side
";
            using (var query = report.Query(sql))
            {
                if (!query.Success)
                {
                    Logger.Write(this, "自行闭合", "从报表库查询设备最大 Begin 失败。");
                    throw new SqlException(query);
                }
                var rows = query.Rows;
                Logger.Write(this, "自行闭合", $"找到 {rows} 行未闭合的记录。");
                for (int i = 0; i < rows; i++)
                {
                    string factory = query.Text(i, "_factory");
                    string area = query.Text(i, "_area");
                    string code = query.Text(i, "_code");
                    string side = query.Text(i, "_side");
                    long begin = query.Int64(i, "_begin");
                    var tuple = new Tuple<string, string, string, string, long>(factory, area, code, side, begin);
                    list.Add(tuple);
                }
                return list.ToArray();
            }
        }


        long QueryNextBegin(IDbClient report, string factory, string area, string code, string side, long begin)
        {
            // Returns the smallest begin after the given one for the same device. The strings go
            // in as parameters, while begin is a long interpolated directly.
            var sql = $@"
select top 1 _begin from device_status where _flag = 1 and _store = '{Store}' and _factory = @factory and isnull(_area, '') = isnull(@area, '') and _code = @code and isnull(_side, '') = isnull(@side, '') and _begin > {begin} order by _begin
";
            var par = new { factory, area, code, side };
            using (var query = report.Query(sql, par))
            {
                if (!query.Success) throw new SqlException("查询后续 Begin 失败：" + query.Message);
                return query.Text(0, 0).Int64();
            }
        }

        #endregion

        /// <summary>
        /// Static, so it is shared by all instances, and every RunClose call in the process waits
        /// for the one before it.
        /// </summary>
        static object Locker = new object();

    }

}
