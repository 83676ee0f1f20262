/*
 * Copies new fragment-import defect records from the MES database into the local store in batches,
 * using the Created timestamp as a watermark. Each pass reads the highest _created already stored
 * for this profile. It queries MES rows that are newer, limited to the sync workstations and
 * joined to their descriptions. Each row is mapped to a FragmentImport and inserted, and the first
 * failure throws. The constructor repeats passes until one returns fewer than Limit rows or
 * Program.Breaking is set.
 */
using System;
using Apewer;
using System.Data;
using Apewer.Source;
using System.Linq;
using System.Collections.Generic;

namespace One.MesSync
{
    [Cron(300)]
    public class 碎片录入 : Base
    {

        /// <summary>
        /// Batch size for the TOP clause, and the row count that marks a full batch.
        /// </summary>
        const int Limit = 1000;

        /// <summary>The joins that give a fragment row its descriptions; 碎片录入更新 reads its rows with them too.</summary>
        internal const string DescriptionJoins = @"left join mes_main.dbo.config_workstation ws on fi.wksId=ws.wks_id
left join mes_main.dbo.df_areas area on fi.AreaCode=area.area_code
left join mes_main.dbo.df_lines li on fi.LineCode= li.line_id 
left join mes_main.dbo.df_shift_type shift on fi.ShiftType=shift.shift_type
left join mes_main.dbo.df_source source on fi.modSize=source.source_id
left join mes_level4_iface.dbo.master_supplier sup on fi.cellsupplier=sup.supplier_code and v_flag_cell=1
";

        public 碎片录入()
        {
            Connect(() =>
            {
                do
                {
                    var read = Execute();
                    // A short batch means MES has nothing newer, so the loop ends. With WITH TIES,
                    // rowcount can also exceed Limit, and the loop then goes on.
                    if (read < Limit)
                    {
                        return;
                    }
                } while (!Program.Breaking);
            });
        }

        private int Execute()
        {
            if (new MesFactory.FragmentImport() is IRecordMoment) throw new Exception("");

            // The watermark comes from the local store rather than from MES, so the next pass
            // resumes after whatever was actually inserted.
            long maxCreated = MaxCreated();

            var syncWksIdList = GetSyncWksId();
            string syncWksId = string.Empty;

            // Single quotes in each id are doubled before the ids are joined into an IN list. For
            // example, the ids A and B'C give " and ws.wks_id in ('A','B''C')".
            syncWksId = " and ws.wks_id in ('" + string.Join("','", syncWksIdList.Select(x => x == null ? null : x.Replace("'", "''"))) + "')";
            // Rows are ordered by Created with strict greater-than; WITH TIES also takes the rows
            // that share the last Created, so a full batch ends on a whole Created group.
            string syncSQL = string.Format(
@"SELECT top {0} with ties fi._key,fi.Id,fi.Created,fi.Updated,ws.wks_id,ws.wks_desc
,fi.AreaCode,area.descriptions as areaDesc,fi.linecode,li.descriptions as lineDesc,fi.ShiftType,shift.descriptions as shiftDesc,fi.ShiftDate
,fi.modSize,source.source_desc,fi.cellSize,fi.celltype,fi.cellsupplier,sup.descriptions as supDesc
,fi.CellInput,fi.PurchaseDefect,fi.MachineDefect,fi.ArtificialDefect,fi.WeldBefore,fi.BunchBackDefect,fi.LaminateDefect,fi.WeldAfter,fi.TotalDefect
from mes_main.dbo.defect_fragment_import fi
" + DescriptionJoins + @"where fi.Created > {1} {2}
order by fi.Created 
", Limit, maxCreated, syncWksId);

            using (var table = MesDB.Query(syncSQL))
            {
                if (!table.Success) throw new Exception(table.Message);

                int rowcount = table.Rows;
                var stop = rowcount;
                // Applies only when exactly Limit rows came back. The rows that share the last
                // Created value are left out of this pass.
                if (rowcount == Limit)
                {
                    var last = table.Int64(rowcount - 1, "created");
                    while (stop > 0 && table.Int64(stop - 1, "created") == last) stop--;
                    // If every row shares one Created value, trimming would leave nothing. The
                    // whole batch is inserted instead, so the watermark can still advance.
                    if (stop == 0) stop = rowcount;
                }
                for (int r = 0; r < stop; r++)
                {
                    var item = new MesFactory.FragmentImport();
                    item.Profile = Profile;
                    item.Key = table.Text(r, "_key");
                    // Throwing here aborts the batch. Rows already inserted in this pass stay in
                    // the store.
                    if (item.Key.IsEmpty()) throw new Exception("记录的 Key 无效。");

                    item.Created = table.Int64(r, "created");
                    item.Updated = table.Int64(r, "updated");
                    item.ID = table.Int64(r, "Id");
                    item.wks_id = table.Text(r, "wks_id");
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
                    string result = PolyDB.Insert(item, insertUid: true);

                    if (result.NotEmpty())
                    {
                        throw new Exception(result);
                    }
                }
                // Returns rowcount rather than stop, so a trimmed full batch still counts as full
                // and the constructor runs another pass.
                return rowcount;
            }
        }
        /// <summary>
        /// Highest stored creation time for this profile. It sets the lower bound of the next MES
        /// query.
        /// </summary>
        private long MaxCreated()
        {
            // Only this profile's rows count, since other profiles may share the store.
            var sql = @"select max(_created) from frag_import where _profile = @profile";
            using (var value = PolyDB.Query(sql, new Dictionary<string, object> { { "@profile", Profile } })) return value.Int64(0, 0);
        }

    }
}
