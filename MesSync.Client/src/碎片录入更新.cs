using System;
using Apewer;
using System.Data;
using Apewer.Source;
using System.Linq;
using System.Collections.Generic;

namespace One.MesSync
{
    /// <summary>
    /// Runs every 300 seconds and copies MES records whose Updated differs from Created, meaning
    /// rows edited after entry, over the stored copies.
    /// </summary>
    [Cron(300)]
    public class 碎片录入更新 : Base
    {

        const int Limit = 1000;

        public 碎片录入更新()
        {
            Connect(() =>
            {
                // Repeats until a pass finds nothing, reading the watermark fresh each time so
                // that every pass continues after the rows just written.
                while (true)
                {
                    if (Program.Breaking) return;
                    var max = PolyMaxUpdated();
                    var rows = Sync(max);
                    if (rows < 1) break;
                    Logger.Write(this, $"已更新 {rows} 行记录。");
                }
            });
        }

        private long PolyMaxUpdated()
        {
            // Only edited rows of this profile count here, so the time a row was first inserted,
            // or rows of other profiles sharing the store, do not move the update watermark forward.
            string sql = "select max(_updated) from frag_import where _created <> _updated and _profile = @profile";
            using (var value = PolyDB.Query(sql, new Dictionary<string, object> { { "@profile", Profile } })) return value.Int64(0, 0);
        }

        private int Sync(long maxUpdated)
        {
            var syncWksIdList = GetSyncWksId();
            string syncWksId = string.Empty;

            // Same quoting as the insert job. The filter uses the table's own WksId column.
            syncWksId = " and fi.WksId in ('" + string.Join("','", syncWksIdList.Select(x => x == null ? null : x.Replace("'", "''"))) + "')";

            // The update writes every column of the stored record, so the description columns
            // (wks_desc, areaDesc, source_desc, ...) come from the same joins as the insert job.
            // WITH TIES also takes the rows that share the last Updated, so the strict
            // greater-than skips none of them.
            var syncSQL = $@"select top {Limit} with ties fi.*,ws.wks_desc,area.descriptions as areaDesc,li.descriptions as lineDesc,shift.descriptions as shiftDesc,source.source_desc,sup.descriptions as supDesc
from defect_fragment_import fi
{碎片录入.DescriptionJoins}where fi.created <> fi.updated and fi.updated > {maxUpdated} {syncWksId} order by fi.updated";
            using (var table = MesDB.Query(syncSQL))
            {
                if (!table.Success) throw new SqlException(table);

                int rowcount = table.Rows;
                if (rowcount < 1) return 0;
                

                Logger.Write(this, $"在 MES 中找到 {rowcount} 行已变更的记录。");
                for (int r = 0; r < rowcount; r++)
                {
                    var item = new MesFactory.FragmentImport();
                    item.Profile = Profile;
                    item.Key = table.Text(r, "_key");
                    if (item.Key.IsEmpty()) throw new Exception("记录的 Key 无效。");

                    item.Created = table.Int64(r, "created");
                    item.Updated = table.Int64(r, "updated");
                    item.ID = table.Int64(r, "Id");
                    item.wks_id = table.Text(r, "WksId");
                    item.wks_desc = table.Text(r, "wks_desc");
                    item.area_code = table.Text(r, "AreaCode");
                    item.area_desc = table.Text(r, "areaDesc");
                    item.line_id = table.Text(r, "linecode");
                    item.line_desc = table.Text(r, "lineDesc");
                    item.shift_type = table.Text(r, "ShiftType");
                    item.shift_desc = table.Text(r, "shiftDesc");
                    item.shift_date = table.Text(r, "ShiftDate");
                    item.prd_spec = table.Text(r, "source_desc");
                    item.cell_size = table.Text(r, "cellSize");
                    item.cell_type = table.Text(r, "celltype");
                    item.cell_supcode = table.Text(r, "cellsupplier");
                    item.cell_supdesc = table.Text(r, "supDesc");
                    item.cell_input = table.Int64(r, "CellInput");
                    item.purchase_defect = table.Int64(r, "PurchaseDefect");
                    item.machine_defect = table.Int64(r, "MachineDefect");
                    item.artificial_defect = table.Int64(r, "ArtificialDefect");
                    item.weld_before = table.Int64(r, "WeldBefore");
                    item.bunchBack_defect = table.Int64(r, "BunchBackDefect");
                    item.laminate_defect = table.Int64(r, "LaminateDefect"); ;
                    item.weld_after = table.Int64(r, "WeldAfter");
                    item.total_defect = table.Int64(r, "TotalDefect");
                    // updateUid: true matches the stored record by the MES key taken from _key;
                    // the inserted copy was written under that same key.
                    string result = PolyDB.Update(item, updateUid: true);
                    if (result.NotEmpty()) throw new Exception(result);
                }
                return rowcount;
            }
        }

    }
}
