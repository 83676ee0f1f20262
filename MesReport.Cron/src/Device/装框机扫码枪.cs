/*
 * Copies barcode-scanner records from the EAP DataBarcode table into the Level2 data_barcode
 * table. The constructor runs only when Level2 and EAP are configured and the EAP database has a
 * DataBarcode table. It starts after the largest Level2 id with a non-empty barcode1 and pages
 * through the source by id. daliFetch reads and filters one page and advances _lastFetched, and
 * SaveUnique collapses the page to one record per Barcode1, then updates or inserts each one.
 * DaLiSaveHistory inserts whole pages, either in bulk or row by row.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesLevel2;
using One.MesReport.Device;
using System;
using System.Collections.Generic;

namespace One.MesReport.Cron.Device
{
    [Cron(10)]
    public class 装框机扫码枪
    {
        //  最近一次读取到的源记录最大 ID（包括被过滤的记录）。
        private long _lastFetched;

        public 装框机扫码枪()
        {
            if (!OneSources.ContainsLevel2)
                return;

            using (var level2 = OneSources.MesLevel2())
            {
                if (!OneSources.ContainsEAP)
                    return;

                using (var scada = OneSources.EAP())
                {
                    // The EAP client is cast to SqlClient to list its tables, so any other client
                    // type makes this cast throw.
                    var tables = ((SqlClient)scada).TableNames();
                    if (tables.IndexOf("DataBarcode") < 0)
                        return;

                    //  在 Level2 数据库中查找最大值。必须设置成这个 ID，否则会造成大量无用数据。
                    var latest = MaxID(level2);

                    //  分次从装框机中获取扫码枪记录。
                    const int limit = 200;
                    // Pages through the source in id order, 200 rows at a time, until a page is
                    // empty or the service asks to stop.
                    while (true)
                    {
                        //  程序要求中止。
                        if (Program.CronBreaking)
                            return;

                        //  读取未读取的记录。
                        var records = daliFetch(scada, latest, limit);

                        //  本次没有读取到记录，退出循环。
                        if (records == null)
                            return;

                        //  记录数量小于 1，退出循环。
                        var count = records.Length;
                        // Stops only when the page kept no records and _lastFetched did not move
                        // past latest, that is, when the page was empty. A page whose rows were
                        // all filtered out still advances _lastFetched, so the loop goes on and
                        // those rows are not read again.
                        if (count < 1 && _lastFetched <= latest)
                            return;

                        //  保存到 Level2。
                        SaveUnique(level2, records, count);

                        //  更新最新的 Id。
                        latest = _lastFetched;
                    }
                }
            }
        }

        //  从 Level2 库 data_barcode 表中，获取扫码枪记录表的最大 ID 数值。
        private long MaxID(IDbClient level2)
        {
            string cmd = "select max(id) from data_barcode where barcode1 !='' and barcode1 is not null";
            return level2.Cell(cmd).Int64();
        }

        //  从大框架扫码枪记录表中，读取记录。
        private DataBarCode[] daliFetch(IDbClient scada, long latest, long limit)
        {
            //  获取记录中指定的列。
            var cmd = $"select top {limit} a.*,b.Wks from DataBarcode a left join Device b on a.EquipmentCode = b.code where a.id > {latest} order by a.id";
            // Rows arrive in id order, at most limit per page, each with the Wks value from Device
            // joined on equipment code.
            using (var q = scada.Query(cmd))
            {
                //  发送失败，返回错误。
                if (!q.Success)
                    throw new SqlException(q);

                //  记录总数。
                int rows = q.Rows;

                //  创建记录列表。
                var records = new List<DataBarCode>(rows);
                // Starts at latest, so an empty page leaves it unchanged. Every id read, kept or
                // filtered, can raise it.
                _lastFetched = latest;

                //  提取满足要求的记录。
                for (int n = 0; n < rows; n++)
                {
                    //  读取记录中指定的列。
                    var id = q.Int64(n, "id");
                    if (id > _lastFetched) _lastFetched = id;
                    // Null barcodes are stored as "-" further down; an empty string is kept as it
                    // is.
                    var barcode1 = q.Text(n, "Barcode1");
                    var barcode2 = q.Text(n, "Barcode2");
                    var barcode3 = q.Text(n, "Barcode3");
                    var barcode4 = q.Text(n, "Barcode4");
                    var barcode5 = q.Text(n, "Barcode5");
                    var equipmentcode = q.Text(n, "EquipmentCode");
                    var wksid = q.Text(n, "Wks");
                    var barcodetime = q.DateTime(n, "CreateTime");
                    var barcodestatus= q.Int32(n, "MachineState");

                    //  去除尾部乱码字符。
                    if (barcode1.NotEmpty()) barcode1 = new string(barcode1.ToCharArray().FindAll(c => char.IsControl(c) == false));

                    //  ID 有值。
                    //  记录 ID 大于指定的 ID（用于优化）。
                    //  设备编码有值（很重要，没有设备编码无法对应到工位和设备）。
                    //  更新时间有值。
                    if (id >= 1 && id > latest && equipmentcode.NotEmpty() && barcodetime != null)
                    {
                        //  18-04-04 没有扫描到时，内容为空的记录，也需要记录下来带回
                        var r = new DataBarCode
                        {
                            //  设备编码。
                            EquipmentCode = equipmentcode,

                            //  工位 ID。
                            WksId = wksid,

                            //  条码 1 至 5，值不可为空。
                            Barcode1 = barcode1 == null ? "-" : barcode1,
                            Barcode2 = barcode2 == null ? "-" : barcode2,
                            Barcode3 = barcode3 == null ? "-" : barcode3,
                            Barcode4 = barcode4 == null ? "-" : barcode4,
                            Barcode5 = barcode5 == null ? "-" : barcode5,

                            //  机器状态。
                            Status = barcodestatus,

                            //  扫码枪记录 ID。
                            Id = id,

                            //  扫码时间。
                            ReadTimeStamp = barcodetime.Value.Stamp(),
                            ReadTimeLucid = barcodetime.Value.Lucid(true, true, true, true),
                        };

                        //  增加记录到列表。
                        records.Add(r);
                    }
                }

                //  返回记录。
                return records.ToArray();
            }
        }

        //  转义 SQL 字符串中的单引号。
        private static string Escape(string text)
        {
            // Doubles single quotes so values can sit inside quoted SQL literals; null stays null.
            // SaveUnique uses it for every string it puts into SQL text.
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Keeps one row per Barcode1, the last one in the page winning, then updates existing rows
        /// or inserts new ones. Returns only the insert count.
        /// </summary>
        private int SaveUnique(IDbClient level2, DataBarCode[] records, int count)
        {
            //  获取不重名的记录。
            var unique = new Dictionary<string, DataBarCode>();
            // Records without Barcode1 or an equipment code are dropped. For a repeated Barcode1
            // the later record replaces the earlier one. Example: a page A1, B1, A2 leaves A2 and
            // B1.
            for (int i = 0; i < count; i++)
            {
                var record = records[i];
                var name = record.Barcode1;
                var equipmentcode = record.EquipmentCode;
                if (name.NotEmpty() && equipmentcode.NotEmpty())
                {
                    if (unique.ContainsKey(name)) unique[name] = record;
                    else unique.Add(name, record);
                }
            }

            //  去重后一条记录都没有，提前返回。
            if (unique.Count < 1)
                return 0;

            //  在 SQL Server 中检索所有要保存的记录名称。
            var findname = "select barcode1 from data_barcode where barcode1 in ('" + new List<string>(unique.Keys).ConvertAll(Escape).ToArray().Join("', '") + "')";
            // These are the Barcode1 values that already exist in data_barcode, used below to
            // choose between update and insert.
            var names = level2.Column(findname);

            //  遍历记录，保存到数据库中。
            int inserted = 0, updated = 0;
            foreach (var x in unique)
            {
                var value = x.Value;
                // Known barcodes are updated only where _flag = 1. The update is counted whenever
                // the statement succeeds, even if it matched no row.
                if (names.Contains(x.Key))
                {
                    var cmd = $@"update data_barcode 
                                set readtime_stamp = {value.ReadTimeStamp}, readtime_lucid = '{Escape(value.ReadTimeLucid)}', equipmentcode = '{Escape(value.EquipmentCode)}', wks_id = '{Escape(value.WksId)}', id = '{value.Id}'
                                where barcode1 = '{Escape(value.Barcode1)}' and _flag = 1";
                    var d = level2.Execute(cmd);
                    if (!d.Success)
                        throw new SqlException(d.Message);
                    updated++;
                }
                else
                {
                    var e = level2.Insert(value);
                    if (e.NotEmpty())
                        throw new SqlException(e);
                    inserted++;
                }
            }

            //  记录日志。
            Logger.Write(this, $"已保存 {records.Length} 行唯一记录。", $"插入 {inserted} 行。", $"更新 {updated} 行。");

            //  返回结果。
            return inserted;
        }

        /// <summary>
        /// With a SQL Server client, the whole array is bulk-copied, the record at count - 1 is
        /// logged as the latest, and records.Length is returned. Otherwise the first count records
        /// are inserted one at a time, null entries are skipped, and the insert count so far is
        /// returned if the service asks to stop. The first failed insert is logged and thrown.
        /// </summary>
        private int DaLiSaveHistory(IDbClient level2, DataBarCode[] records, int count)
        {
            //  SQL Server 数据库支持批量添加，优先使用这种方式，避免多次连接。
            var mssql = level2 as SqlClient;
            if (mssql != null)
            {
                mssql.BulkCopy(records);

                //  记录日志。
                var last = records[count - 1];
                Logger.Write(this, $"已批量插入 {count} 行历史记录。", $"最新记录时间为 {last.ReadTimeLucid}（ID = {last.Id}）。");

                //  返回成功保存的记录数。
                return records.Length;
            }

            //  非 SQL Server 数据时，循环操作。
            var success = 0;
            for (int i = 0; i < count; i++)
            {
                //  程序要求中止。
                if (Program.CronBreaking)
                    return success;

                //  添加记录。
                var record = records[i];
                if (record != null)
                {
                    var error = level2.Insert(record);
                    if (error.IsEmpty())
                    {
                        success++;
                    }
                    else
                    {
                        Logger.Write(this, "插入记录失败。", $"ID = {record.Id}", "Barcode = " + record.Barcode1, error, $"已逐条插入 {records.Length} 行历史记录。");
                        //  若 Level2 插入记录失败，立即返回错误。
                        throw new Exception(error);
                    }
                }
            }

            //  添加成功。
            Logger.Write(this, $"已逐条插入 {records.Length} 行历史记录。");
            return success;
        }
    }
}
