/*
 * Syncs laminator records from each EAP source into the Laminate table, keeping only the newest
 * record per lot number. For each area, Sync detects the source table name, takes the
 * destination's MaxID as a cursor, and fetches each lot's latest row within a capped id range. It
 * then drops junk lot numbers and saves the rest. Finally it deletes older destination rows
 * carrying the same lot numbers. When a whole range yields only junk, the cursor row's ID is
 * rewritten to the range end so the next run moves past it.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesReport.Cron.Level2 {
    /// <summary>层压视图。</summary>
    [Cron(30)]
    public sealed class 层压记录 : LaminatorDataSync<MesLevel2.Laminate> {
        /// <summary>
        /// Profiles "selvetia" and "sylerex" preset the source table name, but Sync clears
        /// srcTable on every call, so the name is always re-detected from the source database
        /// before use.
        /// </summary>
        public 层压记录() {
            switch (OneProgram.ProfileName) {
                case "selvetia":
                case "sylerex":
                    srcTable = "LaminationData";
                    break;
            }
            PerSrc(Sync);
        }

        /// <summary>
        /// Matches table names case-insensitively against the two known names; the first match in
        /// the listed order wins. Sources that aren't a SqlClient, or have neither table, throw.
        /// </summary>
        private void EnsureTableName(IDbClient eapSource) {
            if (srcTable.NotEmpty()) {
                return;
            }
            var sql = eapSource as SqlClient;
            if (sql != null) {
                var names = sql.TableNames().Select(x => x.Lower()).Distinct().ToArray();
                foreach (var name in names) {
                    switch (name) {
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

        /// <summary>
        /// top caps each fetch range at 3000 source ids; days is the recency window used in Fetch.
        /// </summary>
        private const int top = 3000;
        private const int days = 30;
        private static string srcTable = null;
        private static string dstTable = TableAttribute.Parse<MesLevel2.Laminate>().Name;

        /// <summary>
        /// Returns true only when records were saved and old duplicates removed; false means
        /// nothing new or only junk in the range.
        /// </summary>
        private bool Sync(int areaNo, IDbClient src, IDbClient dst) {
            srcTable = null;
            EnsureTableName(src);

            var begin = MaxID(dst, dstTable, areaNo);
            // Fetch returns null when the range is empty; the empty array keeps the logging and
            // the check below safe.
            var records = Fetch(src, areaNo, begin) ?? new One.Laminator.LaminatorData[0];
            Logger.Write(this, "搜索源记录。", $"AreaNo = {areaNo}", $"ID > {begin}", $"找到 {records.Length} 条新记录。");
            if (records.IsEmpty()) {
                return false;
            }

            // Recomputes the same range end Fetch used, because the cursor reset below needs it.
            var maxId = GetRange(src, begin);
            if (maxId == 0 || maxId <= begin) {
                return false;
            }

            records = records.Where(Check).ToArray();
            if (records.Length < 1) {
                // Moves the cursor across a junk-only range: e.g. begin 1200 and maxId 4200 turn
                // the row with ID 1200 into 4200, so the next MaxID starts from 4200.
                string resetSql = $"update laminate set ID = {maxId} where ID = {begin} and areano = {areaNo}";
                dst.Execute(resetSql);
                Logger.Write(this, $"从id{begin}-{maxId}查不到数据，已将id{begin}在数据库中更新为id{maxId}");
                return false;
            } else {
                Save(dst, records, areaNo, true, false);
            }

            // 根据 LotNumber 删除旧记录。
            var lotNumbers = records.Select(x => x.LotNumber.Replace("'", "''")).ToArray();
            // Single quotes in lot numbers are doubled before being embedded in this SQL. Only
            // rows at or below the old cursor are deleted, so the rows just saved (ids above
            // begin) survive.
            string sql = $"delete laminate where id <= {begin} and lotnumber in ('{string.Join("','", lotNumbers)}') and areano = {areaNo}";
            var deleted = dst.Execute(sql);
            // A failed delete throws rather than returning false, after the new rows are already
            // saved.
            if (!deleted.Success) {
                throw new SqlException(deleted);
            }
            if (deleted.Rows > 0) {
                Logger.Write(this, $"已删除 {deleted.Rows} 条旧记录。", $"AreaNo = {areaNo}", $"ID <= {begin}");
            }

            return true;
        }

        /// <summary>
        /// Rejects null records and lot numbers that are empty, shorter than 5 characters, or
        /// contain '@', ':' or '#'.
        /// </summary>
        private static bool Check(One.Laminator.LaminatorData record) {
            if (record == null) {
                return false;
            }

            var lot = record.LotNumber;
            if (lot.IsEmpty()) {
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

        /// <summary>
        /// Returns null when no qualifying source id lies above begin; otherwise returns one row
        /// per lot number: the row with that lot's largest id in (begin, maxId].
        /// </summary>
        private Laminator.LaminatorData[] Fetch(IDbClient src, int areaNo, long begin) {
            long maxId = GetRange(src, begin);
            if (maxId == 0 || maxId <= begin) {
                return null;
            }
            Logger.Write(this, "开始查询记录。", $"AreaNo = {areaNo}", $"Begin = {begin}", $"Last = {maxId}");

            // The filter applies only inside the grouping subquery, so it decides which id is each
            // lot's latest.
            string cavityCondition = "";
            // For the "valritra" profile only cavity 1 rows count when picking each lot's latest
            // ID.
            if (OneProgram.ProfileName == "valritra") {
                cavityCondition = "and CavityNo = 1";
            }

            // The inner query picks each lot's max id in range; the left join pulls that full row
            // back; results come out in id order, so the last element has the largest id.
            var sql = $@"
select y.*
from (
    select lotnumber, max(id) as id
    from {srcTable}
    where id > {begin} and id <= {maxId} and LaminatePhase <> 'IN' and LotNumber != '' and len(Position) > 0 {cavityCondition}
    group by lotnumber
) x
left join {srcTable} y on x.lotnumber = y.lotnumber and x.id = y.id
order by x.id
"; // 要取每个片子最后一个层压记录，而不是最新的层压记录
            var records = src.Query<Laminator.LaminatorData>(sql);
            foreach (var record in records) {
                // Trimmed before the WKS lookup and before Check, so padded codes and lots still
                // match.
                record.EquipmentCode = record.EquipmentCode.ToTrim();
                record.LotNumber = record.LotNumber.ToTrim();
                if (!String.IsNullOrEmpty(record.CavityNo))
                    record.Cavity = record.CavityNo;
            }

            // 防止无效片子影响程序向后执行，只获取最近30天的数据
            var dt = DateTime.Now.AddDays(-days).Date;
            // Keeps rows whose PhaseTime falls on or after midnight 30 days ago; rows with no
            // PhaseTime are dropped.
            var daysagoNotList = records.FindAll(x=>x.PhaseTime.HasValue && x.PhaseTime.Value >= dt);
            // If every row is older, only the last (highest-id) row is kept, so saving it still
            // advances the destination cursor past the stale range.
            if (daysagoNotList.IsEmpty() && records.Count() > 0) {
                var record = records.Last();
                records = new Laminator.LaminatorData[] { record };
            }
            else {
                records = daysagoNotList;
            }

            // When the lookup returns entries, any equipment code with a non-empty mapped value is
            // replaced by it; unmapped codes stay as they are.
            var hash = new GalvevexEAP(src).QueryWksId();
            if (hash != null && hash.Origin().Count > 0) {
                foreach (var x in records) {
                    var wks = hash[x.EquipmentCode];
                    if (!wks.IsEmpty()) {
                        x.EquipmentCode = wks;
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// Returns the largest id among the next 3000 qualifying source rows above begin; e.g. with
        /// begin 100 and ids 101, 111, 791, 1801 the result is 1801. A result of 0 or one not above
        /// begin means there is no new range.
        /// </summary>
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
    }
}
