/*
 * Uploads device status rows from the local report database to the server in two stages. First,
 * Continue asks the server for its newest records and reads local rows created at or after that
 * time. It drops rows whose keys the server already has, uploads the rest, and repeats until a
 * pass adds nothing. Next, Close fetches the keys the server still holds open, looks them up
 * locally and sends back those that now have a non-zero end. The run is skipped for one named
 * profile and when Program.ToReport is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesFactory;
using One.MesReport;

namespace One.MesSync
{
    [Apewer.Cron(300)]
    public class 设备状态 : Base
    {
        const int Limit = 1000;

        public 设备状态()
        {
            if (OneProgram.ProfileName == "英利集团_蠡县")
                return;

            if (Program.ToReport)
                return;

            Connect(() =>
            {

            });

            // 查询本地。
            UseReportDB(report =>
            {
                // 增加。
                var androw = 0L;
                while (true)
                {
                    // Each call moves forward on its own, because the server's newest Created
                    // value rises after every upload.
                    var affectedRows = Continue(report);
                    if (affectedRows < 1) break;
                    androw += affectedRows;
                }

                // 闭合。
                var andrw = Close(report);

                if (androw > 0 || andrw > 0)
                {
                    Logger.Write(this, "同步完毕。");
                }
            });
        }

        int Continue(IDbClient report)
        {
            if (Program.Breaking) return 0;

            // 获取现有 Created 最大的记录。
            var allStat = this.Api.Poly.MaxDeviceStatus();
            // maxStat is the largest Created among the records the server returns, or 0 when there
            // are none, which reads from the start.
            var maxStat = allStat.IsEmpty() ? 0 : allStat.Select(x => x.Created).Max();

            // 查询
            var sql = $"select top {Limit} * from device_status where _id > 0 and _created >= {maxStat} order by _created";
            var stats = Query(report, sql);
            if (stats.IsEmpty()) return 0;

            // 排除部分重复内容
            if (maxStat != 0)
            {
                var maxKeys = allStat.Select(x => x.Key).ToList();
                stats = stats.Where(x => !maxKeys.Contains(x.Key)).ToArray();
                if (stats.IsEmpty()) return 0;
            }

            // 上报
            var itemError = this.Api.Poly.AddDeviceStatus(stats);
            // A rejected upload throws, which stops both stages for this run.
            if (itemError.NotEmpty()) throw new Exception(itemError);
            Logger.Write(this, $"已增加 {stats.Length} 行记录。");
            return stats.Length;
        }

        int Close(IDbClient report)
        {
            if (Program.Breaking) return 0;

            var closedTotal = 0;
            while (true)
            {
                if (Program.Breaking) break;

                // 查询所有未闭合行键。
                var allKeys = this.Api.Poly.LastDeviceStatus();
                if (allKeys.IsEmpty()) break;
                Logger.Write(this, $"从服务器获取到 {allKeys.Length} 行需要闭合的记录。");

                // 闭合的数量。
                var closed = 0;
                // Each callback builds one IN query from its keys. Returning from the callback
                // skips only that group.
                allKeys.ForEach(100, keys =>
                {
                    if (Program.Breaking) return;
                    // Once more than Limit rows have closed in this pass, the remaining groups are
                    // skipped, and the outer loop asks the server again.
                    if (closed > Limit) return;

                    // 本地查询符合条件的记录。
                    string sql = "select * from device_status where _key in ('" + string.Join("','", keys.Select(x => x.Escape())) + "') and _end <> 0";
                    var sources = Query(report, sql);
                    // The SQL already requires _end <> 0; this filter repeats the test on the
                    // filled End value.
                    sources = sources.FindAll(x => x.End != 0);
                    if (sources.NotEmpty())
                    {
                        if (Program.Breaking) return;

                        // 更新
                        var closeError = this.Api.Poly.UpdateDeviceStatus(sources);
                        if (closeError.NotEmpty()) throw new Exception(closeError);
                        Logger.Write(this, $"已闭合 {sources.Length} / {allKeys.Length} 行记录。");
                        closed += sources.Length;
                    }
                });
                closedTotal += closed;
                // A pass that closes nothing ends the loop, so keys that stay open locally do not
                // cause endless requests.
                if (closed < 1) break;
            }

            // 显示日志
            if (closedTotal < 0)
            {
                Logger.Write(this, "没有闭合记录。");
            }

            return closedTotal;
        }

        /// <summary>
        /// Runs the SQL on the report client, throws SqlException on failure and fills DeviceStatus
        /// objects from the rows.
        /// </summary>
        One.MesReport.DeviceStatus[] Query(IDbClient report, string sql)
        {
            using (var query = report.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                return query.Fill<One.MesReport.DeviceStatus>();
            }
        }


        /// <summary>
        /// 获取符合条件的wksId
        /// </summary>
        /// <param name="allWksId"></param>
        /// <param name="queryWksId"></param>
        /// <returns></returns>
        List<string> GetValidWksId(List<string> allWksId, List<string> queryWksId)
        {
            // Keeps each query id that contains any entry of allWksId as a substring. The return
            // inside the lambda moves on to the next query id, so each id is added at most once.
            // For example, allWksId [A1] with queries [XA1Y, B2] gives [XA1Y].
            var validStr = new List<string>();
            queryWksId.ForEach((item) =>
            {
                foreach (var id in allWksId)
                {
                    if (item.Contains(id))
                    {
                        validStr.Add(item);
                        return;
                    }
                }
            });

            return validStr;
        }

    }
}
