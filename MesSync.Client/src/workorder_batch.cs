/*
 * Copies the origin batches of each MES work order to Poly through Api.Poly.SaveBatch. The
 * constructor reads every wo_mfg row and asks Poly which work orders already have batches. For
 * each remaining work order it fetches the batches_OriginBatches rows, converts them to Batch
 * records and saves them, counting the rows for the final log line.
 */
namespace One.MesSync
{
    using Apewer;
    using Apewer.Source;
    using One;
    using One.MesFactory;
    using One.MesMain;
    using System.Linq;

    /// <summary>
    /// 拉取工单的母批信息。
    /// </summary>
    [Cron(60)]
    public sealed class 母批 : Base
    {
        public 母批()
        {
            if (Program.ToReport) return;
            Connect(() =>
            {
                var workorders = QueryWorkorder(MesDB);
                if (workorders.IsEmpty()) return;
                if (Program.Breaking) return;
                var pols = Api.Poly.QueryBatchWorkorders();
                var rows = 0;
                foreach (var workorder in workorders)
                {
                    var wo = workorder.workorder;
                    // For example, a work order finished 61 days ago is skipped only if Poly
                    // already lists it; one that Poly does not list is fetched whatever its age.
                    if (pols.Contains(wo))
                        if ((System.DateTime.Now - workorder.finish_time).TotalDays > 60)
                            continue;
                    if (Program.Breaking) break;
                    //判断该工单是否已经导入，已经导入且完工时间大于60天的不再更新
                    var batches = Fetch(MesDB, wo);
                    if (Program.Breaking) break;
                    if (batches.NotEmpty())
                    {
                        var items = Convert(batches);
                        Save(wo, items);
                        rows += items.Length;
                    }
                }
                Logger.Write(this, $"已保存 {rows} 行母批记录。");
            });
        }

        wo_mfg[] QueryWorkorder(IDbClient mes)
        {
            string sql = "select * from wo_mfg";
            return MesDB.Query<wo_mfg>(sql);
        }

        /// <summary>
        /// 拉取母批信息。
        /// </summary>
        /// <param name="mes">集团 MES 数据库。</param>
        /// <param name="workorder">工单号。</param>
        batches_OriginBatches[] Fetch(IDbClient mes, string workorder)
        {
            // Quotes in the work order number are doubled before it goes into the SQL literal.
            string sql = $"select * from batches_OriginBatches where workorder = '{workorder?.Replace("'", "''")}'";
            return MesDB.Query<batches_OriginBatches>(sql);
        }

        Batch[] Convert(batches_OriginBatches[] mesBatches)
        {
            // Stamp comes from CreateDate, and the remaining fields are copied one to one.
            return mesBatches.Select(x => new Batch
            {
                Profile = Profile,
                Id = x.id,
                Stamp = x.CreateDate.Stamp(),
                Code = x.orig_batch_nbr,
                Workorder = x.workorder,
                MatCode = x.part_nbr,
                MatType = x.part_type,
                MatUnit = x.uom
            }).ToArray();
        }

        void Save(string workorder, Batch[] batches)
        {
            // Each call carries the full batch list of one work order.
            Api.Poly.SaveBatch(workorder, batches);
        }
    }
}
