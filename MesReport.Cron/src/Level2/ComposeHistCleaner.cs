/*
 * Deletes old rows from the Level2 compose_hist table in batches. The constructor runs only when a
 * Level2 source is configured, and it opens and disposes the client. Each pass reads the 500
 * lowest ids with their readtime_stamp and deletes that id range when the newest stamp in the
 * batch is more than a month old. It repeats until too few rows remain, a check or delete fails,
 * or Program.CronBreaking is set.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesReport.Cron.Level2
{
    public class ComposeHistCleaner
    {
        public ComposeHistCleaner()
        {
            if (OneSources.ContainsLevel2)
            {
                using (var l2 = OneSources.MesLevel2())
                {
                    // If the client is not a SqlClient, the as-cast yields null and
                    // ClearComposeHist returns at once.
                    ClearComposeHist(l2 as Apewer.Source.SqlClient);
                }
            }
        }

        /// <summary>
        /// 清理 compose_hist 表。2023-03-13
        /// </summary>
        /// <param name="level2">Level2 数据库客户端。</param>
        private void ClearComposeHist(Apewer.Source.SqlClient level2)
        {

            // 客户端无效。

            if (level2 == null)
            {
                return;
            }

            // 数据库中无 <code>compose_hist</code> 表。

            if (!(level2 as IDbClient).TableNames().Contains("compose_hist"))
            {
                return;
            }

            // 每次清理 500 项。
            
            while (true)
            {
                // 用户中断。
                if (Program.CronBreaking)
                {
                    break;
                }

                // Ordered by id, the last row holds both the largest id and the stamp that gates
                // deletion. With unique ids, every id from minId to maxId belongs to this batch.
                using (var query = (level2 as DbClient).Query("select top 500 id, readtime_stamp from compose_hist order by id"))
                {
                    if (!query.Success)
                    {
                        Logger.Write("ComposeHistCleaner", "查询 ID 范围失败。", query.Message);
                        break; // Exit Loop.
                    }

                    var rows = query.Rows;

                    // 不足 100 行则全部保留。
                    if (rows < 100)
                    {
                        // The loop stops once fewer than 100 rows are left, but a final batch of
                        // 100 to 499 rows can still be deleted.
                        break; // Exit Loop.
                    }

                    var minId = OneExtensions.Int64(query.Text(0, 0));
                    var maxId = OneExtensions.Int64(query.Text(rows - 1, 0));
                    var maxStamp = OneExtensions.Int64(query.Text(rows - 1, 1));

                    if (maxStamp < 1)
                    {
                        Logger.Write("ComposeHistCleaner", "MAX 时间戳无效，取消清理。", $"MinID = {minId}", $"MaxID = {maxId}", $"maxStamp = {maxStamp}");
                        break; // Exit Loop.
                    }

                    var maxTime = maxStamp.DateTime();

                    // 最新数据存在 1 个月以内则继续保留。

                    if (maxTime > DateTime.Now.AddMonths(-1))
                    {
                        Logger.Write("ComposeHistCleaner", "MAX 时间较近，取消清理。", $"MinID = {minId}", $"MaxID = {maxId}", $"MaxTime = {maxTime.Lucid(true, true, true, true)}");
                        break; // Exit Loop.
                    }

                    // Checked again just before the delete, so a stop request raised during the
                    // query skips it.
                    if (Program.CronBreaking)
                    {
                        break;
                    }

                    var time = DateTime.Now;
                    var delete = (level2 as DbClient).Execute($"delete compose_hist where id >= {minId} and id <= {maxId}");
                    if (!delete.Success)
                    {
                        Logger.Write("ComposeHistCleaner", "删除失败。", delete.Message, $"MinID = {minId}", $"MaxID = {maxId}", $"MaxTime = {maxTime.Lucid(true, true, true, true)}");
                        break; // Exit Loop.
                    }

                    var span = DateTime.Now - time;
                    // Each batch is logged, and the loop then queries the next lowest 500 ids.
                    Logger.Write("ComposeHistCleaner", $"已删除 {delete.Rows} 行。", $"MinID = {minId}", $"MaxID = {maxId}", $"MaxTime = {maxTime.Lucid(true, true, true, true)}");

                }
            }

        }

    }

}
