/*
 * Copies layup-station component records into the level-2 MES database on a cron schedule. With a
 * level-2 connection open, it reads either a SCADA table or one of three EAP tables in id order,
 * starting after the highest compose_hist id that has a virtual id, and turns each batch of rows
 * into ComposeHistory objects. For each batch it first upserts one compose row per virtual id and
 * then appends every record to the history table, after which the cursor moves to the batch's last
 * kept id. The fetch methods and the loops share _lastScanned, so a batch whose rows were all
 * filtered out can still be stepped over. The SCADA loop only ever leaves through return, so the
 * EAP branch runs only when the SCADA branch is not entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One;
using One.MesLevel2;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Cron.Device
{
    [Cron(10)]
    public class 小牛排版机
    {
        public 小牛排版机()
        {
            // 检查连接。
            if (OneSources.ContainsLevel2)
            {
                // The level-2 connection serves both branches and is disposed when the constructor
                // returns, including on every early return inside the loops.
                using (IDbClient level2 = OneSources.MesLevel2())
                {
                    // The SCADA path needs a SCADA source and is skipped for three profile names;
                    // those profiles fall through to the EAP check below.
                    if(OneSources.ContainsSCADA && One.OneProgram.ProfileName != "蠡县英利" && One.OneProgram.ProfileName != "tordedor"&& One.OneProgram.ProfileName != "telratra")
                    {
                        using (IDbClient scada = OneSources.GalvevexScada())
                        {
                            // 检查表格。
                            string[] tableNames = scada.TableNames();
                            // Returning here leaves the constructor, so a SCADA database without
                            // this table also keeps the EAP branch from running.
                            if (tableNames.IndexOf("Scada2_XNPBJ_Data") < 0) return;

                            // 获取最近记录 ID。
                            long latest = MaxID(level2);

                            // 逐一拉取数据。
                            const int limit = 500;
                            // Each pass reads at most 500 rows with id above latest. The loop ends
                            // only through a return: when stopping is requested, when nothing new
                            // was scanned, or when the history save wrote nothing.
                            while (true)
                            {
                                // 已经停止。
                                if (Program.CronBreaking) return;

                                // 从履历获取数据。
                                ComposeHistory[] records = Fetch(scada, latest, limit);
                                // An empty batch whose rows were all filtered moves latest past the
                                // scanned rows and reads the next batch.
                                if (records is null) return;

                                // 读取结果数量。
                                int count = records.Length;
                                if (count < 1)
                                {
                                    // Worked case: latest = 100 and rows 101..600 are all filtered
                                    // out gives _lastScanned = 600, so the cursor jumps to 600 and
                                    // the loop reads on. With no rows at all, _lastScanned equals
                                    // latest (100) and the pass ends.
                                    if (_lastScanned <= latest) return;
                                    latest = _lastScanned;
                                    continue;
                                }

                                // 保存组件唯一记录。
                                SaveUnique(level2, records, count);

                                // 保存组件履历记录。
                                if (SaveHistory(level2, records, count) < 1) return;

                                // 标记最近记录 ID。
                                latest = records[records.Length - 1].Id;
                            }
                        }
                    }
                    // This is reached only when the SCADA branch above was not entered, since that
                    // branch leaves the constructor through return.
                    if (OneSources.ContainsEAP)
                    {
                        using (IDbClient scada = OneSources.EAP())
                        {
                            // 检查表格。
                            string[] tableNames = scada.TableNames();
                            // The check passes when any one of the three EAP tables exists.
                            // daliFetch picks the table by profile name, not by which one exists.
                            if (tableNames.IndexOf("Layup") < 0 && tableNames.IndexOf("LayupVir") < 0 && tableNames.IndexOf("DataLayupVirId") < 0) return;

                            // 获取最近记录 ID。
                            long latest = MaxID(level2);

                            // 逐一拉取数据。
                            const int limit = 200;
                            // This is the same loop as the SCADA one, but with batches of 200 and
                            // the EAP fetch and save methods.
                            while (true)
                            {
                                // 已经停止。
                                if (Program.CronBreaking) return;

                                // 从履历获取数据。
                                ComposeHistory[] records = daliFetch(scada, latest, limit);
                                if (records is null) return;

                                // 读取结果数量。
                                int count = records.Length;
                                if (count < 1)
                                {
                                    if (_lastScanned <= latest) return;
                                    latest = _lastScanned;
                                    continue;
                                }

                                // 保存组件唯一记录。
                                DaLiSaveUnique(level2, records, count);

                                // 保存组件履历记录。
                                if (DaLiSaveHistory(level2, records, count) < 1) return;

                                // 标记最近记录 ID。
                                latest = records[records.Length - 1].Id;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Id of the last row returned by the most recent fetch query, counted before any row is
        /// filtered. Fetch and daliFetch set it, and the constructor's loops read it to step past
        /// batches that yielded no records.
        /// </summary>
        private long _lastScanned;

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b; null stays null.
        /// </summary>
        private static string Escape(string text) => text == null ? null : text.Replace("'", "''");

        /// <summary>
        /// This resume point is shared by both sources: the highest compose_hist id among rows with
        /// a non-empty virtual id, so history rows without one do not move the cursor.
        /// </summary>
        private long MaxID(IDbClient level2)
        {
            // 原始数据的提交记录不作为来源。
            string sql = (@"select max(id) from compose_hist where virtual_id !='' and virtual_id is not null");
            return level2.Cell(sql).Int64();
        }

        /// <summary>
        /// Reads the next batch from the SCADA table. The SQL keeps only rows whose ZR1520 is set
        /// and orders them by id, so the last returned row carries the largest id.
        /// </summary>
        private ComposeHistory[] Fetch(IDbClient scada, long latest, long limit)
        {
            string sql = $"select top {limit} * from Scada2_XNPBJ_Data where id > {latest} and zr1520 !='' and zr1520 is not null order by id";
            using (IQuery query = scada.Query(sql))
            {
                if(query.Success == false)
                {
                    throw new SqlException(query);
                }
                int count = query.Rows;
                // This is taken from the last raw row before filtering, so the caller can advance
                // past rows dropped in the loop below.
                _lastScanned = count > 0 ? query.Int64(count - 1, "id") : latest;

                // 结果列表。
                List<ComposeHistory> list = new List<ComposeHistory>(count);

                // 逐行判断。
                for (int index = 0; index < count; index += 1)
                {
                    long id = query.Int64(index, "id");
                    string code = query.Text(index, "EquipmentCode");
                    Class<System.DateTime> readTime = query.DateTime(index, "ReadTime");
                    int status = query.Int32(index, "Status");
                    int zr1800 = query.Int32(index, "ZR1800");
                    string zr1801 = query.Text(index, "ZR1801");
                    string zr1000 = query.Text(index, "ZR1000");
                    string zr1020 = query.Text(index, "ZR1020");
                    string zr1500 = query.Text(index, "ZR1500");
                    string zr1520 = query.Text(index, "ZR1520");
                    string zr1540 = query.Text(index, "ZR1540");
                    string stringId = query.Text(index, "ZR21000");
                    // The loop keeps rows with a positive id past the cursor, a device code and a
                    // read time. ZR1520 becomes the virtual id, ZR21000 also serves as StringId,
                    // and EquipmentCode fills both DeviceCode and EquipmentCode.
                    if (id >= 1 && id > latest && code.NotEmpty() && readTime != null)
                    {
                        ComposeHistory comp = new ComposeHistory
                        {
                            DeviceCode = code,
                            VirtualId = zr1520,
                            Id = id,
                            EquipmentCode = code,
                            ReadTimeStamp = readTime.Value.Stamp(),
                            ReadTimeLucid = readTime.Value.Lucid(),
                            Status = status,
                            ZR1800 = zr1800,
                            ZR1801 = zr1801,
                            ZR1000 = zr1000,
                            ZR1020 = zr1020,
                            ZR1500 = zr1500,
                            ZR1520 = zr1520,
                            ZR1540 = zr1540,
                            ZR21000 = stringId,
                            StringId = stringId,
                        };
                        list.Add(comp);
                    }
                }

                // 返回数组。
                return list.ToArray();
            }
        }

        /// <summary>
        /// Reads up to limit rows past latest, in id order, from one EAP table chosen by profile
        /// name: Layup by default, LayupVir for four profiles, and DataLayupVirId, which also
        /// requires CreateTime, for five. The second check runs after the first, so a profile in
        /// both lists would use DataLayupVirId.
        /// </summary>
        private ComposeHistory[] daliFetch(IDbClient scada, long latest, long limit)
        {
            string sql1 = $"select top {limit} * from Layup where id > {latest} order by id";
            string sql2 = $"select top {limit} * from LayupVir where id > {latest} order by id";
            string sql3 = $"select top {limit} * from DataLayupVirId where id > {latest} and CreateTime is not null order by id";
            string sql = sql1;
            if (One.OneProgram.ProfileName == "telvofen" || One.OneProgram.ProfileName == "alralor" || One.OneProgram.ProfileName == "calsatro" || One.OneProgram.ProfileName == "宁夏英利")
            {
                sql = sql2;
            }

            if (One.OneProgram.ProfileName == "alvimex" || One.OneProgram.ProfileName == "selrenex" || One.OneProgram.ProfileName == "norvanix" || One.OneProgram.ProfileName == "jalvirio"|| One.OneProgram.ProfileName == "telratra")
            {
                sql = sql3;
            }

            using (IQuery query = scada.Query(sql))
            {
                if (query.Success == false)
                {
                    throw new SqlException(query);
                }
                int count = query.Rows;
                // As in Fetch, the cursor candidate comes from the last raw row, before the filter
                // below.
                _lastScanned = count > 0 ? query.Int64(count - 1, "id") : latest;

                // 结果列表。
                List<ComposeHistory> list = new List<ComposeHistory>(count);


                // 逐行判断。
                for (int index = 0; index < count; index += 1)
                {
                    long id = query.Int64(index, "id");
                    string code = query.Text(index, "EquipmentCode");
                    string virtualId = query.Text(index, "VirtualId");
                    Class<System.DateTime> timedate = query.DateTime(index, "CreateTime");
                    // IsActive becomes the record's Status.
                    int status = query.Int32(index, "IsActive");
                    string updateUserid = query.Text(index, "UpdateUserId");
                    if (virtualId.NotEmpty())
                    {
                        // Control characters such as CR, LF or tab are removed, so "AB\r\n" is
                        // stored as "AB".
                        virtualId = new string(virtualId.ToCharArray().FindAll((c) => c.IsControl() == false));

                    }

                    //和光伏虚拟创建处理板框
                    string[] clusterIds = new string[20];


                    // Columns ClusterId1 to ClusterId20 fill slots 0 to 19. An empty value leaves
                    // its slot null, and a one-character value is kept whole unless it is "0".
                    for(int i = 0; i < 20; i = i + 1)
                    {
                        string clusterId = query.Text(index, $"ClusterId{i + 1}");
                        if (clusterId.NotEmpty() && clusterId.NotNull())
                        {
                            if (clusterId.Length > 1)
                            {

                                if (One.OneProgram.ProfileName == "telvofen" || One.OneProgram.ProfileName == "alvimex" || One.OneProgram.ProfileName == "norvanix")
                                {
                                    // For these three profiles the cluster code is the second
                                    // character, e.g. "A7K9" gives "7".
                                    clusterIds[i] = clusterId[1].ToString();

                                }
                                else if (One.OneProgram.ProfileName == "alralor")

                                {
                                    // Reading index 5 needs at least six characters. A shorter
                                    // value is kept whole, as in the default rule.
                                    clusterIds[i] = clusterId.Length > 5 ? clusterId[5].ToString() : clusterId;

                                }
                                else if (One.OneProgram.ProfileName == "selvetia" )
                                {
                                    // Keeps the first two characters, or the first three when the
                                    // third is A or B, e.g. "12A9" gives "12A" and "1299" gives
                                    // "12". Index 2 is read only when there are at least three
                                    // characters.
                                    clusterIds[i] = clusterId[0].ToString() + clusterId[1].ToString();
                                    if (clusterId.Length > 2 && (clusterId[2].ToString() == "A" || clusterId[2].ToString() == "B"))
                                    {
                                        clusterIds[i] = clusterId[0].ToString() + clusterId[1].ToString() + clusterId[2].ToString();
                                    }
                                        


                                }
                                else
                                {
                                    // The default rule takes the fifth character when there are at
                                    // least five, e.g. "ABCD3X" gives "3". Values of two to four
                                    // characters are kept whole.
                                    if(clusterId.Length > 4)
                                    {
                                        clusterIds[i] = clusterId[4].ToString();
                                    }
                                    else
                                    {
                                        clusterIds[i] = clusterId.ToString();
                                    }
                                    
                                }
                            }
                            else
                            {
                                if(clusterId != "0")
                                    clusterIds[i] = clusterId.ToString();
                            }
                        }

                    }
                    string clusterId1 = "";

                    // For seven profiles, StringId is the comma-joined list of extracted cluster
                    // codes. Every other profile stores the raw ClusterId1 column, and the
                    // extracted slots go unused.
                    if (One.OneProgram.ProfileName != "大理英利" && One.OneProgram.ProfileName != "selvetia" && One.OneProgram.ProfileName != "telvofen" && One.OneProgram.ProfileName != "alralor" && One.OneProgram.ProfileName != "calsatro" && One.OneProgram.ProfileName != "alvimex" && One.OneProgram.ProfileName != "norvanix")
                    {
                        clusterId1 = query.Text(index, $"ClusterId1");
                    }
                    else
                    {
                        clusterId1 = clusterIds.Join(",");

                    }

                    // Rows with no device code or no time are skipped. A batch made only of such
                    // rows returns empty, and the caller moves latest past the scanned rows.
                    if (id >= 1 && id > latest && code.NotEmpty() && timedate != null)
                    {
                        // EAP rows carry no ZR readings, so the numeric field is 0 and the text
                        // fields are empty. A null virtual id is stored as "-", which is non-empty
                        // and so is grouped as an ordinary key when saving unique records.
                        ComposeHistory comp = new ComposeHistory
                        {
                            DeviceCode = code,
                            VirtualId = virtualId == null ? "-" : virtualId,
                            Status = status,
                            ZR1800 = 0,
                            ZR1801 = "",
                            ZR1000 = "",
                            ZR1020 = "",
                            ZR1500 ="",
                            ZR1520 = "",
                            ZR1540 = "",
                            ZR21000 = clusterId1,
                            Id = id,
                            EquipmentCode = code,
                            ReadTimeStamp = timedate.Value.Stamp(),
                            ReadTimeLucid = timedate.Value.Lucid(),
                            StringId = clusterId1,
                            UpdateUserId = updateUserid,
                        };
                        list.Add(comp);
                    }
                }

                // 返回数组。
                return list.ToArray();
            }
        }

        /// <summary>
        /// Upserts one compose row with _flag = 1 for each distinct virtual id in the batch.
        /// Records lacking a virtual id or a device code are left out. For a repeated id the later
        /// record wins, which is the higher id because batches are ordered by id: two records for
        /// V1 with ids 5 and 9 save the values of id 9.
        /// </summary>
        private void SaveUnique(IDbClient level2, ComposeHistory[] records, int count)
        {
            // 组件历史记录。
            Dictionary<string, ComposeHistory> getter = new Dictionary<string, ComposeHistory>();

            // 填充。
            for (int i = 0; i < count; i++)
            {
                ComposeHistory comp = records[i];
                string vid = comp.VirtualId;
                string device = comp.DeviceCode;
                if (!vid.IsEmpty() && !device.IsEmpty())
                {
                    if(getter.ContainsKey(vid))
                    {
                        getter[vid] = comp;
                    }
                    else
                    {
                        getter.Add(vid, comp);
                    }
                }
            }

            // 逐条保存。
            int insert = 0, update = 0;
            // One select per virtual id decides between insert and update. Any failed query,
            // insert or update throws, and the history for that batch is then not written.
            foreach (var item in getter)
            {
                string vid = item.Key;
                ComposeHistory comp = item.Value;
                using (IQuery query = level2.Query("select * from compose where virtual_id = '" + Escape(vid) + "' and _flag = 1"))
                {
                    if(query.Success == false)
                    {
                        throw new SqlException("查询 " + vid + " 的唯一记录失败：" + query.Message);
                    }

                    // With no flagged row yet, a new one is inserted carrying the record's time,
                    // virtual id and device code.
                    if (query.Rows < 1)
                    {
                        Compose item_new = new Compose();
                        item_new.Flag = 1;
                        item_new.Stamp = comp.ReadTimeStamp;
                        item_new.Lucid = comp.ReadTimeLucid;
                        item_new.VirtualId = comp.VirtualId;
                        item_new.DeviceCode = comp.DeviceCode;
                        string er = level2.Insert(item_new);
                        if (er.NotEmpty())
                        {
                            throw new SqlException(er);
                        }
                        else
                        {
                            insert += 1;
                        }
                    } 
                    else
                    {
                        // An existing flagged row gets the latest time and device code; the stamp
                        // is written unquoted, as a number.
                        string sql = "update compose "; 
                        sql += $"set stamp = {comp.ReadTimeStamp}, lucid = '{Escape(comp.ReadTimeLucid)}', device_code = '{Escape(comp.DeviceCode)}' ";
                        sql += "where virtual_id = '" + Escape(comp.VirtualId) + "' and _flag = 1";
                        IExecute exec = level2.Execute(sql);
                        if (!exec.Success)
                        {
                            throw new SqlException(exec.Message);
                        }
                        // The closing log gives the batch length as the total, while the insert
                        // and update counts cover only distinct virtual ids.
                        update += 1;
                    }
                }
            }

            // 记录。
            Logger.Write(this, $"已保存 {records.Length} 行唯一记录。", $"插入 {insert} 行。", $"更新 {update} 行。");
        }

        /// <summary>
        /// Uses the same grouping and upsert as SaveUnique, but decides insert or update from a
        /// single select that lists every virtual id in the batch.
        /// </summary>
        private void DaLiSaveUnique(IDbClient level2, ComposeHistory[] records, int count)
        {
            // 组件历史记录。
            Dictionary<string, ComposeHistory> getter = new Dictionary<string, ComposeHistory>();

            // 填充。
            for (int i = 0; i < count; i++)
            {
                ComposeHistory comp = records[i];
                string vid = comp.VirtualId;
                string device = comp.DeviceCode;
                if (!vid.IsEmpty() && !device.IsEmpty())
                {
                    if (getter.ContainsKey(vid))
                    {
                        getter[vid] = comp;
                    }
                    else
                    {
                        getter.Add(vid, comp);
                    }
                }
            }

            // With no usable virtual id there is nothing to save, and returning here also avoids
            // building an empty IN list.
            if(getter.Count < 1)
            {
                return;
            }

            // select
            string selectVids ="select virtual_id from compose where virtual_id in ('" + getter.Select((x) => Escape(x.Key)).ToArray().Join("', '") + "')";
            // Holds the virtual ids already present in compose. Each key is then checked against
            // it with an exact string match.
            string[] virtualIds = level2.Column(selectVids);

            // 逐条保存。
            int insert = 0, update = 0;
            foreach (var item in getter)
            {
                string vid = item.Key;
                ComposeHistory comp = item.Value;
                if (virtualIds.Contains(vid))
                {

                    string sql = "update compose ";
                    sql += $"set stamp = {comp.ReadTimeStamp}, lucid = '{Escape(comp.ReadTimeLucid)}', device_code = '{Escape(comp.DeviceCode)}' ";
                    sql += "where virtual_id = '" + Escape(comp.VirtualId) + "' and _flag = 1";
                    IExecute exec = level2.Execute(sql);
                    if (!exec.Success)
                    {
                        throw new SqlException(exec.Message);
                    }
                    update += 1;


                }
                else
                {
                    // 没有记录，插入新的。
                    Compose newItem = new Compose();
                    newItem.Flag = 1;
                    newItem.Stamp = comp.ReadTimeStamp;
                    newItem.Lucid = comp.ReadTimeLucid;
                    newItem.VirtualId = comp.VirtualId;
                    newItem.DeviceCode = comp.DeviceCode;

                    string err = level2.Insert(newItem);
                    if (err.NotEmpty())
                    {
                        throw new SqlException(err);
                    }
                    else
                    {
                        insert += 1;
                    }

                }
            }

            // 记录。
            Logger.Write(this, $"已保存 {records.Length} 行唯一记录。", $"插入 {insert} 行。", $"更新 {update} 行。");
        }

        /// <summary>
        /// Appends every record of the batch to the history store and returns how many were
        /// written; the caller stops when this is below 1. A SqlClient source gets one bulk copy
        /// and returns the full array length. Any other source inserts row by row.
        /// </summary>
        private int SaveHistory(IDbClient level2, ComposeHistory[] records, int count)
        {
            if (level2 is SqlClient)
            {
                // 只 SQL 数据源支持批量插入。
                SqlClient client = (SqlClient)level2;

                // 批量插入。
                client.BulkCopy(records);

                // 获取最新记录并输出日志。
                ComposeHistory latestRecord = records[count - 1];
                // count - 1 is a valid index because the constructor calls this only after
                // checking that count is at least 1.
                Logger.Write(this, $"已批量插入 {count} 行历史记录。", $"最新记录时间为 {latestRecord.ReadTimeLucid}（ID = {latestRecord.Id}）。");

                return records.Length;
            }
            else
            {
                int inserted = 0;
                for (int i = 0; i < count; i++)
                {
                    // A stop request returns the rows inserted so far. At the first row that count
                    // is 0, which ends the constructor's loop.
                    if (Program.CronBreaking) return inserted;
                    ComposeHistory comp = records[i];
                    if (!(comp is null))
                    {
                        string error = level2.Insert(comp);
                        if (error.IsEmpty())
                        {
                            inserted += 1;
                            continue;
                        }
                        else
                        {
                            // 插入记录失败。
                            Logger.Write(this, "插入记录失败。", $"ID = {comp.Id}", $"VID = {comp.VirtualId}", error, $"已逐条插入 {records.Length} 行历史记录。");
                            // A failed insert is logged with its id and virtual id and then
                            // thrown, so later rows in the batch are not attempted.
                            throw new Exception(error);
                        }
                    }
                }
                Logger.Write(this, $"已逐条插入 {records.Length} 行历史记录。");
                return inserted;
            }
        }

        /// <summary>
        /// Works the same way as SaveHistory and is called from the EAP loop.
        /// </summary>
        private int DaLiSaveHistory(IDbClient level2, ComposeHistory[] records, int count)
        {
            if (level2 is SqlClient)
            {
                // 只 SQL 数据源支持批量插入。
                SqlClient client = (SqlClient)level2;

                // 批量插入。
                client.BulkCopy(records);

                // 获取最新记录并输出日志。
                ComposeHistory latestRecord = records[count - 1];
                Logger.Write(this, $"已批量插入 {count} 行历史记录。", $"最新记录时间为 {latestRecord.ReadTimeLucid}（ID = {latestRecord.Id}）。");

                return records.Length;
            }
            else
            {
                int inserted = 0;
                for (int i = 0; i < count; i++)
                {
                    if (Program.CronBreaking) return inserted;
                    ComposeHistory comp = records[i];
                    if (!(comp is null))
                    {
                        string error = level2.Insert(comp);
                        if (error.IsEmpty())
                        {
                            inserted += 1;
                            continue;
                        }
                        else
                        {
                            // 插入记录失败。
                            Logger.Write(this, "插入记录失败。", $"ID = {comp.Id}", $"VID = {comp.VirtualId}", error, $"已逐条插入 {records.Length} 行历史记录。");
                            throw new Exception(error);
                        }
                    }
                }
                Logger.Write(this, $"已逐条插入 {records.Length} 行历史记录。");
                return inserted;
            }
        }
    }
}
