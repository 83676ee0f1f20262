/*
 * Copies laminator records from each EAP source into the LaminateHistory table as a full history,
 * not only the newest row per lot. Per area, Sync resumes from an in-memory cursor, falling back
 * to the destination's MaxID, and reads the next 3000 source rows in id order. It keeps the 30-day
 * rows, saves those that pass the lot-number check, and then moves the cursor to the last fetched
 * id.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesReport.Cron.Level2 {
    [Cron(30)]
    public sealed class 层压记录历史 : LaminatorDataSync<MesLevel2.LaminateHistory> {
        public 层压记录历史() {
            switch (OneProgram.ProfileName) {
                case "selvetia":
                case "sylerex":
                    srcTable = "LaminationData";
                    break;
            }
            PerSrc(Sync);
        }

        /// <summary>
        /// Uses the same table-name detection as the laminate sync, with its own static srcTable.
        /// </summary>
        private void EnsureTableName(IDbClient eapSource) {
            if(srcTable.NotEmpty()) {
                return;
            }
            var sql = eapSource as SqlClient;
            if(sql != null) {
                var names = sql.TableNames().Select(x => x.Lower()).Distinct().ToArray();
                foreach(var name in names) {
                    switch(name) {
                        case "laminationdata":
                            srcTable = "LaminationData";
                            return;
                        case "laminatordata":
                            srcTable = "LaminatorData";
                            return;
                    }
                }
            }
            throw new Exception("无法确定层压数据的表名。");
        }

        private const int top = 3000;
        private const int days = 30;
        private static string srcTable = null;
        private static string dstTable = TableAttribute.Parse<MesLevel2.LaminateHistory>().Name;
        /// <summary>
        /// Per-area cursors held only in memory and indexed by areaNo, so areaNo must stay within
        /// 0–9; after a restart each area starts again from MaxID.
        /// </summary>
        private static long[] latestId = new long[10];

        private bool Sync(int areaNo, IDbClient src, IDbClient dst) {
            srcTable = null;
            EnsureTableName(src);

            // A zero entry means no run has advanced this area yet, so the destination's highest
            // stored ID is used.
            var begin = latestId[areaNo] > 0 ? latestId[areaNo] : MaxID(dst, dstTable, areaNo);
            var records = Fetch(src, areaNo, begin);
            Logger.Write(this, "搜索源记录。", $"AreaNo = {areaNo}", $"ID > {begin}", $"找到 {records?.Length} 条新记录。");
            if(records.IsEmpty()) {
                return false;
            }

            // GetRange filters more strictly than Fetch, so a batch made only of 'IN' rows or rows
            // without a Position returns false here, and the cursor stays put.
            var maxId = GetRange(src, begin);
            if (maxId == 0 || maxId <= begin) {
                return false;
            }

            // Records that fail Check are skipped but still count toward the cursor, so junk rows
            // are not re-read next run.
            var valid = records.Where(Check).ToArray();
            if(valid.Length >= 1) {
                // A failed save returns without moving the cursor, so the same batch is fetched
                // again next run.
                if(!Save(dst, valid, areaNo, false, false)) {
                    return false;
                }
            }

            // Uses the last record after the 30-day filter, which in id order is the highest id
            // kept.
            latestId[areaNo] = records.Last().ID;
            return true;
        }

        private Laminator.LaminatorData[] Fetch(IDbClient src, int areaNo, long begin) {
            Logger.Write(this, "开始查询记录。", $"AreaNo = {areaNo}", $"Begin = {begin}");
            // Unlike the laminate sync, 'IN' rows and rows without a Position are not excluded,
            // and lots are not grouped.
            var sql = $"select top {top} * from {srcTable} where id > {begin} and LotNumber != '' order by id";
            var records = src.Query<Laminator.LaminatorData>(sql);
            if(records.IsEmpty()) {
                return records;
            }

            foreach (var record in records) {
                record.EquipmentCode = record.EquipmentCode.ToTrim();
                record.LotNumber = record.LotNumber.ToTrim();
                if (!String.IsNullOrEmpty(record.CavityNo))
                    record.Cavity = record.CavityNo;
            }

            // 防止无效片子影响程序向后执行，只获取最近30天的数据
            var dt = DateTime.Now.AddDays(-days).Date;
            var daysagoNotList = records.FindAll(x => x.PhaseTime.HasValue && x.PhaseTime.Value >= dt);
            // When all rows are older than 30 days, the highest-id row alone is kept so the cursor
            // can still move forward.
            if (daysagoNotList.IsEmpty()) {
                var record = records.Last();
                records = new Laminator.LaminatorData[] { record };
            }
            else {
                records = daysagoNotList;
            }

            // Equipment codes that have a non-empty mapped value are replaced by it, as in the
            // laminate sync.
            var hash = new GalvevexEAP(src).QueryWksId();
            if(hash != null && hash.Origin().Count > 0) {
                foreach(var x in records) {
                    var wks = hash[x.EquipmentCode];
                    if(!wks.IsEmpty()) {
                        x.EquipmentCode = wks;
                    }
                }
            }

            return records;
        }
        
        private long GetRange(IDbClient src, long begin) {
            var sql = $@"
select max(x.id) as id
from (
    select top {top} id
    from {srcTable}
    where id > {begin} and LaminatePhase <> 'IN' and LotNumber != '' and len(Position) > 0
    order by id
) x
";
            // 解释上面的 SQL 语句：
            //  · 个别客户的层压数据的 ID 不是连贯的，比如 101、111、791、1801。
            //    「id > begin」、「top 3000」、「order by id」 这几个条件用于保证范围的准确性。
            //    不设置 id > begin 条件的话，那么「top 3000」的范围会有可能回退到 begin。
            //  · 层压机有写测试数据的习惯，只要 LaminatePhase 是 IN 就是测试数据。
            //    因此有必要也把 LaminatePhase <> 'IN' 作为 MaxID 的筛选条件。
            return src.Cell(sql).Int64();
        }

        private static bool Check(Laminator.LaminatorData record) {
            if(record == null) {
                return false;
            }

            var lot = record.LotNumber;
            if(lot.IsEmpty()) {
                return false;
            }

            // 紫外激光打标机器因为标签数据太差导致混入垃圾数据
            if (lot.Length < 5) {
                return false;
            }
            if (lot.Contains("@")) {
                return false;
            }
            if (lot.Contains(":")) {
                return false;
            }
            if (lot.Contains("#")) {
                return false;
            }
            return true;
        }
    }
}
