/*
 * Trims an EAP history table from its oldest rows, one batch at a time. Each pass asks the
 * subclass for (id, time) pairs, keeps those older than the retention window, and hands their ids
 * to the subclass's Delete. The whole run happens inside the constructor, over a SqlClient opened
 * from OneSources, and only when the table named by TableName exists. The loop stops when
 * Program.CronBreaking is set, when a query fails, or when a batch has fewer than 100 rows before
 * or after the age filter. A failed delete is logged and the loop carries on.
 */
using Apewer;
using Apewer.Source;
using One;
using System;
using System.Linq;

namespace One.MesReport.Cron.EapApp
{
    public abstract  class CleanerBase
    {
        /// <summary>返回未删除的历史记录。</summary>
        protected abstract Tuple<long, DateTime>[] Query(IDbClient eap);

        /// <summary>删除历史记录。</summary>
        protected abstract int Delete(IDbClient eap, long[] ids);

        /// <summary>数据保留时间。</summary>
        protected virtual TimeSpan Reserved => new TimeSpan(30, 0, 0, 0);

        protected abstract string TableName { get; }

        /// <summary>
        /// Used as the log source, so each subclass logs under its own class name.
        /// </summary>
        public string CronName => GetType().Name;

        public CleanerBase()
        {
            if (OneSources.ContainsEAP)
            {
                // A client that is not a SqlClient becomes null through the as cast, and Execute
                // then returns without doing any work.
                using (var eap = OneSources.EAP(true)) Execute(eap as SqlClient);
            }
        }

        void Execute(SqlClient eap)
        {
            if (eap == null) return;
            if (!eap.TableNames().Contains(TableName)) return;

            while (true)
            {
                if (Program.CronBreaking) break;

                Tuple<long, DateTime>[] top = null;

                // 查询最老的记录，以及它的时间。
                try
                {
                    top = Query(eap);
                    if (Program.CronBreaking) break;
                }
                catch (Exception ex)
                {
                    Logger.Write(CronName, "查询 ID 范围失败。", ex.Message);
                    break;
                }
                if (top == null || top.Length < 100) break;

                // 基于最早创建的记录，计算可以删除的记录范围。
                var now = DateTime.Now;
                // The sign test always puts the threshold in the past: a 30-day window gives now
                // minus 30 days whether Reserved is positive or negative.
                var thre = now.Add(Reserved.Ticks > 0 ? -Reserved : Reserved);
                top = top.FindAll(x => x.Item2 < thre);       // 筛选保留时间之外的记录。
                if (top.IsEmpty() || top.Length < 100) break; // 记录数量太少，取消操作。
                var ids = top.Map(x => x.Item1).ToArray();

                ids = ids.Distinct().ToArray();
                ids.Ascend();

                long min = ids.Min();
                long max = ids.Max();
                var maxTime = top.Map(x => x.Item2).Max();

                try
                {
                    int rows = Delete(eap, ids);
                    Logger.Write(CronName,
                        $"已删除 {rows} / {ids.Length} 行。",
                        $"MinID = {min}",
                        $"MaxID = {max}",
                        $"Latest = {maxTime.Lucid()}"
                        );
                }
                catch (Exception ex)
                {
                    Logger.Write(CronName, $"删除 {ids.Length} 行失败。", ex.Message,
                        $"MinID = {min}",
                        $"MaxID = {max}",
                        $"Latest = {maxTime.Lucid()}"
                        );
                }

            }
        }

    }

}
