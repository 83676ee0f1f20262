/*
 * Deletes LaminatorDataHistory rows in id-ordered batches of up to 1,000 during construction,
 * under Cron(3600). Each pass reads the oldest 1,000 rows by id. If at least 100 exist and the
 * last one's createtime is more than a month old, it deletes the id span from the first row to the
 * last. The loop stops on a failed query or delete, on a missing or recent time, on fewer than 100
 * rows, or when Program.CronBreaking is set.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Cron.EapApp
{
    [Cron(3600)]
    public class LaminatorDataHistoryCleaner
    {


        public LaminatorDataHistoryCleaner()
        {
            if (OneSources.ContainsEAP)
            {
                // A connection that is not a SqlClient becomes null, and the method returns at
                // once.
                using (var eap = OneSources.EAP(true)) ClearLaminatorDataHistory(eap as SqlClient);
            }
        }

        void ClearLaminatorDataHistory(SqlClient eap)
        {
            if (eap == null) return;
            if (!eap.TableNames().Contains("LaminatorDataHistory")) return;

            while (true)
            {
                if (Program.CronBreaking) break;

                // 查询最老的记录，以及它的时间。
                using (var query = eap.Query("select top 1000 id, createtime from LaminatorDataHistory order by id"))
                {
                    if (!query.Success)
                    {
                        Logger.Write(nameof(LaminatorDataHistoryCleaner), "查询 ID 范围失败。", query.Message);
                        break;
                    }
                    var rows = query.Rows;
                    if (rows < 100) break;  // 记录较少，终止清理。

                    // 基于最老的记录，计算可以删除的记录范围。
                    var min = query.Text(0, 0).Int64();     // ID
                    // Only the last row's createtime is tested, so the whole span is judged by the
                    // row with the highest id.
                    var max = query.Text(rows - 1, 0).Int64();
                    var maxTime = query.DateTime(rows - 1, 1);
                    if (maxTime == null)
                    {
                        // 无法获取时间，取消删除操作。
                        Logger.Write(nameof(LaminatorDataHistoryCleaner), "MAX 时间无效，取消清理。", $"MinID = {min}", $"MaxID = {max}");
                        break;
                    }
                    DateTime dateTime = maxTime.Value;
                    // A last row 20 days old stops the cleanup; one 40 days old lets the span be
                    // deleted.
                    if (dateTime > DateTime.Now.AddMonths(-1))
                    {
                        // 时间太近，取消删除操作。
                        Logger.Write(nameof(LaminatorDataHistoryCleaner), $"MAX 时间较近，取消清理。", $"MinID = {min}", $"MaxID = {max}", $"MaxTime = {dateTime.Lucid()}");
                        break;
                    }

                    // 执行删除。
                    if (Program.CronBreaking) break;
                    var beginTime = DateTime.Now;
                    // The span includes every id between the first and last row read, with no
                    // further age check per row.
                    string sql = $"delete LaminatorDataHistory where id >= {min} and id <= {max}";
                    var del = eap.Execute(sql);
                    if (!del.Success)
                    {
                        Logger.Write(nameof(LaminatorDataHistoryCleaner), $"删除失败。", del.Message,
                            $"MinID = {min}",
                            $"MaxID = {max}",
                            $"MaxTime = {dateTime.Lucid()}");
                        break;
                    }
                    var cost = DateTime.Now - beginTime;
                    Logger.Write(nameof(LaminatorDataHistoryCleaner), $"已删除 {del.Rows} 行。",
                        $"MinID = {min}",
                        $"MaxID = {max}",
                        $"MaxTime = {dateTime.Lucid()}");
                }
            }
        }

    }

}
