/*
 * Copies new rows from the EAP table ResistanceData into the Level2 table mapped by Resistance, at
 * most 500 per batch. The constructor keeps both connections in fields and repeats Sync until it
 * reports nothing new or a break is requested. The next batch begins after the greater of the
 * destination's highest id and the highest source ID this instance has read. That way filtered-out
 * rows do not bring the same batch back. A row is written only with a non-blank EquipmentCode and
 * a CreateTime; failed queries or inserts throw SqlException.
 */
using Apewer;
using Apewer.Source;
using One.MesLevel2;
using System;
using System.Linq;
using One;

namespace One.MesReport.Cron.Device
{
    /// <summary> 工装电阻记录。 </summary>
    [Cron(60)]
    public class 工装电阻数据记录
    {
        private IDbClient Level2DB;
        private IDbClient eapDB;
        /// <summary>
        /// Becomes the TOP count of each source query.
        /// </summary>
        private int limit = 500;
        /// <summary>
        /// Running maximum of source IDs read, skipped rows included; 0 at start.
        /// </summary>
        private long scanned;

        /// <summary> 工装电阻记录。  </summary>
        public 工装电阻数据记录()
        {
            // Without an EAP source the job does nothing.
            if (!OneSources.ContainsEAP) return;
            using (var level2 = OneSources.MesLevel2())// 输出库
            using (var eap = OneSources.EAP())// 数据源
            {
                Level2DB = level2;
                eapDB = eap;
                // The loop repeats while a batch read new rows and no break is requested.
                do
                {
                    if (Program.CronBreaking)
                        return;
                }
                while (Sync());
            }
        }

        private bool Sync()
        {
            string srcTable = "ResistanceData";
            string dstTable = TableAttribute.Parse<One.MesLevel2.Resistance>(true).Name;
            long maxid = Math.Max(MaxID(Level2DB, dstTable), scanned);
            int sync = Sync(srcTable, limit, maxid);
            Logger.Write(this, string.Format("从最大Id:{0}已同步 {1} 行记录。", maxid, sync), DateTime.Now.Lucid(true, true, true, false));
            // A batch in which every row was skipped returns 0; the next batch starts after its
            // rows, and the run ends only when nothing new was read.
            if (sync == 0 && scanned <= maxid)
                return false;
            return true;
        }

        private int Sync(string srcTable, int limit, long maxid)
        {
            if (Program.CronBreaking)
                return 0;
            string srcSql = $@"
            select top {limit} * from {srcTable} where Id > '{maxid}' and (Barcode != '' and Barcode is not null)
            ";
            using (var eapq = eapDB.Query(srcSql))
            {
                if (!eapq.Success) throw new SqlException(eapq);
                int c = eapq.Rows;
                // Runs before the filter below, so a batch of only skipped rows still advances
                // past them.
                for (int n = 0; n < c; n++) scanned = Math.Max(scanned, eapq.Int64(n, "ID"));
                if (c < 1)
                {
                    return 0;
                }
                else
                {
                    int i = 0;
                    for (int n = 0; n < c; n++)
                    {
                        if (Program.CronBreaking)
                            break;
                        // Rows failing this test are not inserted but are still counted in
                        // scanned.
                        if (!eapq.Text(n, "EquipmentCode").ToTrim().IsEmpty() && eapq.DateTime(n, "CreateTime") != null)
                        {
                            Resistance resistance = new Resistance();
                            resistance.Barcode = eapq.Text(n, "Barcode").ToTrim();
                            resistance.ToolVal = eapq.Text(n, "ToolNoVal");
                            resistance.ID = eapq.Int64(n, "ID");
                            resistance.EquipmentCode = eapq.Text(n, "EquipmentCode");
                            // The cast relies on the null check above.
                            resistance.CreateTime = (DateTime)eapq.DateTime(n, "CreateTime");
                            resistance.ResistanceVal = eapq.Text(n, "ResistanceVal");
                            i++;
                            var ne = Level2DB.Insert(resistance);
                            // A non-empty result from Insert is taken as an error and thrown.
                            if (ne.NotEmpty()) throw new SqlException(ne);
                            /* 更新成功log。 */
                            Logger.Write(this, $"找到{c}条记录,已插入{i}条记录", DateTime.Now.Lucid(true, true, true, false));
                        }
                    }
                    return i;
                }
            }
        }

        protected static Int64 MaxID(IDbClient level2, String table)
        {
            if (level2 == null) throw new ArgumentNullException(nameof(level2));
            if (table == null) throw new ArgumentNullException(nameof(table));
            // Reads max(id) of the destination table as a single cell converted to Int64.
            string sql = "select max(id) from " + table;
            return level2.Cell(sql).Int64();
        }

    }
}
