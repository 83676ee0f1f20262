/*
 * Copies material binding log rows from MES into the Poly mat_bind_log table for this profile, in
 * batches of Limit. Execute starts after the largest _created already saved for the profile. It
 * reads the next rows in Created order, with their work order, product, process, area, line and
 * shift details, and inserts them one at a time. The constructor keeps calling Execute while it
 * returns at least Limit rows and Program.Breaking is not set.
 */
namespace One.MesSync
{
    using Apewer;
    using Apewer.Source;
    using One;
    using One.MesFactory;
    using System;
    using System.Linq;


    [Cron(300)]
    public class 材料绑定日志 : Base
    {
        const int Limit = 1000;

        /// <summary>
        /// 材料绑定日志。
        /// </summary>
        public 材料绑定日志()
        {
            Connect(() =>
            {
                do
                {
                    // Fewer than Limit rows means the source has nothing more for now.
                    if (Execute() < Limit) return;
                } while (!Program.Breaking);
            });
        }

        int Execute()
        {
            var maxCreated = MaxCreated();
            // WITH TIES also takes the rows that share the last Created, so the strict
            // greater-than skips none of them. Work orders with no order data are accepted for
            // every profile.
            var sql = $@"
SELECT top {Limit} with ties mbl.Id,mbl.Created,mbl.Updated,wo.workorder,prd.product_code,prd.process_type,prd.process_type_value
,mbl.LotNbr,mbl.PartType,mbl.PartDetail,mbl.ProcessCode,pro.descriptions as processDesc,mbl.LogStamp,mbl.LogDate,mbl.LogTime
,mbl.AreaCode,area.descriptions as areaDesc,mbl.Line,li.descriptions as lineDesc,mbl.ShiftType,shift.descriptions as shiftDesc
,mbl.ChangeType
from material_binding_log mbl
left join wo_mfg wo on mbl.WorkOrder=wo.workorder
left join config_products prd on wo.product_code=prd.product_code
left join df_processes pro on mbl.ProcessCode=pro.process_code
left join df_areas area on mbl.AreaCode=area.area_code
left join df_lines li on mbl.Line= li.line_id 
left join df_shift_type shift on mbl.ShiftType=shift.shift_type
left join OrderData on OrderData.saleorder = wo.sale_order
where mbl.Created > {maxCreated} and (OrderData.FactoryProfile in ('{MatchedProfiles.Select(x => Escape(x)).ToArray().Join("', '")}') or OrderData.FactoryProfile is null)
order by mbl.Created 
";
            // The IN list is built from MatchedProfiles with quotes doubled; for example, profiles
            // A and B'C give ('A', 'B''C').
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new Exception(q.Message);
                var rows = q.Rows;
                var stop = rows;
                // When exactly Limit rows come back, the trailing rows that share the last Created
                // value are held back. The next MaxCreated then stays below that value, so those
                // rows are read again. For example, if rows 997 to 999 share Created 500, stop
                // becomes 997. If every row shares one Created value, stop is reset so the whole
                // batch is still saved.
                if (rows == Limit)
                {
                    var last = q.Int64(rows - 1, "Created");
                    while (stop > 0 && q.Int64(stop - 1, "Created") == last) stop--;
                    if (stop == 0) stop = rows;
                }
                // 查询车间工序信息
                for (var r = 0; r < stop; r++)
                {
                    var m = new MatBindLog();
                    m.Profile = this.Profile;
                    m.Created = q.Int64(r, "Created"); ;
                    m.Updated = q.Int64(r, "Updated"); ;
                    m.ID = q.Int64(r, "Id");
                    m.id = q.Int64(r, "Id");
                    m.wo_code = q.Text(r, "workorder");
                    m.prd_code = q.Text(r, "product_code");
                    m.prd_process = q.Text(r, "process_type_value");
                    m.lot_nbr = q.Text(r, "LotNbr");
                    m.part_type = q.Text(r, "PartType");
                    m.part_detail = q.Text(r, "PartDetail");
                    m.process_code = q.Text(r, "ProcessCode");
                    m.process_desc = q.Text(r, "processDesc");
                    m.log_stamp = q.Int64(r, "LogStamp");
                    m.log_date = q.Text(r, "LogDate");
                    m.log_time = q.Text(r, "LogTime");
                    m.area_code = q.Text(r, "AreaCode");
                    m.area_desc = q.Text(r, "areaDesc");
                    m.line_id = q.Text(r, "Line");
                    m.line_desc = q.Text(r, "lineDesc");
                    m.shift_type = q.Int64(r, "ShiftType");
                    m.shift_desc = q.Text(r, "shiftDesc");
                    m.change_type = q.Int64(r, "ChangeType");
                    // The first failed insert throws. Rows already inserted stay, and the next run
                    // resumes after their largest Created.
                    var e = PolyDB.Insert(m);
                    if (e.NotEmpty()) throw new Exception(e);
                }
                // The full row count is returned rather than stop, so a batch with held-back rows
                // still counts as full.
                return rows;
            }
        }

        long MaxCreated()
        {
            var sql = $"select max(_created) from mat_bind_log where _profile = '{Escape(this.Profile)}'";
            return PolyDB.Cell(sql, false).Int64();
        }

        static string Escape(string value) => value?.Replace("'", "''");
    }
}
