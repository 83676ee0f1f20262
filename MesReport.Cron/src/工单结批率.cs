/*
 * Builds an hourly snapshot of work order progress in the report database. Unless the profile is
 * one of the two listed in the constructor, it loads the rows already stored for the current
 * server hour. It then merges every work order from the main MES database into them and fills
 * process, IV, packing, stock and delivery counts in place on the same array, then inserts new
 * rows and updates stored ones. Rows are keyed by year, month, day and hour, so repeated runs
 * within one hour rewrite the same rows, and the first run of a new hour starts a fresh set.
 */
using Apewer;
using Apewer.Source;
using One.MesMain;
using System;
using System.Linq;

namespace One.MesReport.Cron
{
    /// <summary>
    /// [briberex] 工单结批率。
    /// </summary>
    public class 工单结批率
    {
        /// <summary>
        /// 计算工单完成情况并保存。
        /// </summary>
        public 工单结批率()
        {
            // 其他厂区需要更换查询。

            var profile = OneProgram.ProfileName;
            // These two profiles do no work at all; every other profile runs the same queries.
            switch (profile)
            {
                case "bravotec":
                case "zalsatra": return;
                default:
                    using (var report = OneSources.MesReport(true))
                    {
                        // One timestamp is taken here and passed on, so the rows read back and the
                        // rows created share the same date and hour.
                        var now = DateTime.Now;                                     // 服务器时间
                        var records = Previous(report, now);               // 查询记录中的前次数据。

                        using (var main = OneSources.MesMain(true))
                        {
                            // An exception from Fetch, such as no work orders, no areas or no
                            // process rows, leaves the constructor before Save, so nothing is
                            // written in that run.
                            records = Fetch(main, records, now);                    // 合并、汇总、计算单次记录
                            Save(report, records);                                  // 保存记录
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// 自数据源获取数据并合并到记录集中。
        /// </summary>
        private BatchRateRecord[] Fetch(IDbClient main, BatchRateRecord[] records, DateTime now)
        {
            // Prepare returns null when it built no records; the check below turns that into an
            // empty array, leaving Save nothing to write.
            records = Prepare(main, records, now);

            if (records.IsEmpty()) { return new BatchRateRecord[0]; }

            // All the counting steps change the same array in place. This first step calls
            // ResetCount on every record before adding process counts, so it has to come first.
            CountWks(main, records);

            CountIv(main, records);

            CountPack(main, records);

            CountStock(main, records);

            CountDelivery(main, records);

            return records;
        }

        /// <summary>
        /// 将记录集更新入库。
        /// </summary>
        private void Save(IDbClient report, BatchRateRecord[] records)
        {
            int ins = 0;
            int upd = 0;

            foreach (var record in records)
            {
                // Saved is set by Prepare for rows matched to stored rows, so those are updated
                // while new work orders are inserted.
                if (record.Saved)
                {
                    var msg = report.Update(record);
                    // A failed write is logged and left out of the counts, but the total in the
                    // summary still includes it.
                    if (msg.IsEmpty()) { upd++; }
                    else
                    {
                        Logger.Write("更新工单 " + record.Workorder + " 失败。", msg);
                    }
                }
                else
                {
                    var msg = report.Insert(record);
                    if (msg.IsEmpty()) { ins++; }
                    else
                    {
                        Logger.Write("插入工单 " + record.Workorder + " 失败。", msg);
                    }
                }
            }

            this.Write($"保存记录完毕，共 {records.Length} 条，更新 {upd} 条，新增 {ins} 条。");
        }

        /// <summary>
        /// 读取数据库中已存在的记录集。
        /// </summary>
        private BatchRateRecord[] Previous(IDbClient report, DateTime now)
        {
            var year = now.Year;
            var month = now.Month;
            var day = now.Day;
            var hour = now.Hour;
            // Example: runs at 14:05 and 14:40 both read and rewrite the hour-14 rows, while a run
            // at 15:02 finds none and inserts a new set.
            var query = $"select * from batch_rate where _flag = 1 and _year = {year} and _month = {month} and _day = {day} and _hour = {hour}";
            return report.Query<BatchRateRecord>(query);
        }

        /// <summary>
        /// 补全、返回记录集。
        /// </summary>
        private BatchRateRecord[] Prepare(IDbClient main, BatchRateRecord[] records, DateTime now)
        {
            var year = now.Year;
            var month = now.Month;
            var day = now.Day;
            var hour = now.Hour;

            // 拉取所有工单。
            var workorders = main.Query<wo_mfg>("select * from wo_mfg");  
            // These exceptions pass up through Fetch and the constructor, so a main database with
            // no work orders or no areas writes nothing.
            if (workorders.IsEmpty()) { throw new Exception("MES 库中不包含工单。"); }  // 有工单才需要统计结批率

            // 获取 MES 库中的厂区。
            var areas = main.Query<df_areas>("select * from df_areas");  
            if (areas.IsEmpty()) { throw new Exception("MES 库中不包含厂区。"); }

            // The dictionary is keyed by work order and holds stored rows plus new ones, so stored
            // rows whose work order is no longer listed are kept and saved again.
            var dict = records.Dictify(x => x.Workorder);

            foreach (var wo in workorders)
            {
                if (wo.workorder.IsEmpty() || wo.area_code.IsEmpty()) { continue; }

                // 是否记录
                BatchRateRecord record = null;
                // Matching is by exact work order text, and a match marks the stored row for
                // update.
                foreach (var r in records)
                {
                    if (r.Workorder == wo.workorder)
                    {
                        record = r;
                        record.Saved = true;
                        break;
                    }
                }
                if (record == null)
                {
                    // 添加新记录。
                    record = new BatchRateRecord();
                    record.Year = year;
                    record.Month = month;
                    record.Day = day;
                    record.Hour = hour;
                    record.Workorder = wo.workorder;
                    dict.Add(wo.workorder, record);
                }

                // 确定车间和状态

                foreach (var a in areas)
                {
                    // The first area with the same code supplies the name; when none matches, the
                    // record keeps whatever Area it already had.
                    if (wo.area_code == a.area_code)
                    {
                        record.Area = a.descriptions;
                        break;
                    }
                }

                // Work orders with status "O" get 1, and every other status gets 0.
                record.Status = wo.wo_status == "O" ? 1 : 0;

                record.Begin = wo.plan_date.Stamp();
                record.End = wo.finish_time.Stamp();

                // Total comes from plan_qty and Plan from target_qty.
                record.Total = wo.plan_qty.Int64();
                record.Plan = wo.target_qty.Int64();
            }

            if (dict.Count > 0)
            {
                return dict.Values.ToArray();    
            }

            return null;
        }

        /// <summary>
        /// [briberex]MES 主库：统计过站记录。
        /// </summary>
        private void CountWks(IDbClient main, BatchRateRecord[] records)
        {
            // Counts distinct serial numbers per work order and process code. The left joins keep
            // serials with no visit under an empty process code, and the loop below skips those
            // rows.
            var query =
@"
select x.*
from (
    select
        a.workorder, c.process_code, count(distinct a.serial_nbr) as count
    from mes_main.dbo.assembly_status a
    left join mes_main.dbo.trace_workstation_visit b on a.serial_nbr = b.serial_nbr
    left join mes_main.dbo.config_workstation c on c.wks_id = b.wks_id
    group by a.workorder, c.process_code
) x
order by x.workorder, x.process_code
";

            using (var query1 = main.Query(query))
            {
                if (!query1.Success) { throw new Exception(query1.Message); }

                var rows = query1.Rows;
                if (rows < 1) { throw new Exception("未获取到过站记录。"); }
                // Stored rows still carry the counts from the previous run in this hour; without
                // this reset the additions below would pile up on every run.
                foreach (var record in records) { record.ResetCount(); }

                for (int i = 0; i < rows; i++)
                {
                    var workorder = query1.Text(i, 0);
                    var code = query1.Text(i, 1);
                    var count = query1.Int64(i, 2);

                    if (workorder.NotEmpty() && code.NotEmpty() && count >= 1)
                    {
                        foreach (var record in records)
                        {
                            if (workorder == record.Workorder)
                            {
                                // Only these four process codes feed a counter; every other code
                                // is ignored.
                                switch (code)
                                {
                                    case "M10": record.Welding += count; break;
                                    case "M15": record.Overlay += count; break;
                                    case "N30": record.Extrusion += count; break;
                                    case "M45": record.Surround += count; break;
                                    default: break;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// [briberex]统计 IV 数量。
        /// </summary>
        private void CountIv(IDbClient main, BatchRateRecord[] records)
        {
            // Counts units of each work order whose serial appears in the IV table, each serial
            // counted once.
            var query = 
@"
select a.workorder, count(*) 
from mes_main.dbo.assembly_status a 
inner join (select distinct serial_nbr from mes_level2_iface.dbo.iv) b on b.serial_nbr = a.serial_nbr 
group by a.workorder
";

            using (var query1 = main.Query(query))
            {
                // Unlike the process and packing counts, a failure here is only logged, so the run
                // still saves with the other counts.
                if (!query1.Success) { this.Write("查询 IV 数量出错。", query1.Message); return; }

                var rows = query1.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var workorder = query1.Text(i, 0);
                    var count = query1.Int64(i, 1);

                    if (workorder.IsEmpty() || count < 1) { continue; }

                    foreach (var record in records)
                    {
                        if (workorder == record.Workorder)
                        {
                            record.Iv += count;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// [briberex]统计封装量。
        /// </summary>
        private void CountPack(IDbClient main, BatchRateRecord[] records)
        {
            // Keys are unique because Prepare built the array from a dictionary keyed by work
            // order.
            var dict = records.ToDictionary(x => x.Workorder);
            var query = "select workorder, count(*) from assembly_status where pallet_nbr is not null and pallet_nbr <> '' group by workorder";
            using (var query1 = main.Query(query))
            {
                if (!query1.Success) { throw new Exception(query1.Message); }

                var rows = query1.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var workorder = query1.Text(i, 0);
                    var count = query1.Int64(i, 1);
                    // A matched work order has its Pack replaced, not added to; work orders
                    // missing from the result keep their earlier value.
                    if (workorder.NotEmpty() && count >= 0 && dict.TryGetValue(workorder, out BatchRateRecord record))
                    {
                        record.Pack = count;
                    }
                }
            }
        }

        /// <summary>
        /// [briberex]统计库存量。
        /// </summary>
        private void CountStock(IDbClient main, BatchRateRecord[] records)
        {
            // Counts units of each work order that sit on a pallet whose status is above 1.
            var query =
@"
select a.workorder, count(*) 
from mes_main.dbo.assembly_status a 
left join mes_main.dbo.pack_pallets b on b.pallet_nbr = a.pallet_nbr
where b.pallet_status > 1
group by a.workorder
"; 

            using (var query1 = main.Query(query))
            {
                if (!query1.Success) { this.Write("查询入库数量出错。", query1.Message); return; }

                var rows = query1.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var workorder = query1.Text(i, 0);
                    var count = query1.Int64(i, 1);

                    if (workorder.IsEmpty() || count < 1) { continue; }

                    foreach (var record in records)
                    {
                        if (workorder == record.Workorder)
                        {
                            // The count replaces the stored value; a work order missing from the
                            // result keeps its earlier stock.
                            record.Stock = count;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// [briberex]统计出货量。
        /// </summary>
        private void CountDelivery(IDbClient main, BatchRateRecord[] records)
        {
            // Counts units on pallets that appear in the stock-out log with type 1; selecting
            // distinct pallets keeps a pallet logged twice from counting its units twice.
            var query =
@"
select a.workorder, count(*)
from mes_main.dbo.assembly_status a 
inner join mes_main.dbo.pack_pallets b on a.pallet_nbr = b.pallet_nbr
inner join (select distinct palletno from wh.dbo.tstockoutlog where stockouttype = 1) c on c.palletno = b.pallet_nbr
group by a.workorder
"; 

            using (var query1 = main.Query(query))
            {
                if (!query1.Success) { this.Write("查询出货数量出错。", query1.Message); return; }

                var rows = query1.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var workorder = query1.Text(i, 0);
                    var count = query1.Int64(i, 1);

                    if (workorder.IsEmpty() || count < 1) { continue; }

                    foreach (var record in records)
                    {
                        if (workorder == record.Workorder)
                        {
                            record.Delivery = count;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取工站代号和名称的键值对集合。
        /// </summary>
        private TextSet WksCodes(IDbClient main)
        {
            var text = "select wks_id, process_code from mes_main.dbo.config_workstation";
            using (var query = main.Query(text))
            {
                // On failure the exception carries the query text rather than the driver message.
                if (!query.Success) { throw new Exception(text); }
                var set = new TextSet(false);

                var rows = query.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var id = query.Text(i, 0);
                    var code = query.Text(i, 1);
                    // Rows with an empty id or an empty process code are left out of the set.
                    if (id.NotEmpty() && code.NotEmpty()) { set[id] = code; }
                }

                return set;
            }

        }
    }
}
