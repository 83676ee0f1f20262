/*
 * Copies new quality-control visits from the MES database into the Qc table of PolyDB, in batches
 * of up to Limit rows. Append takes the highest aiid already in Qc as a high-water mark and reads
 * the next rows above it in aiid order, with their user, shift, workstation, line and area
 * descriptions. It then inserts each row. The constructor repeats Append until a batch adds
 * nothing or Program.Breaking is set. Because rows go in by ascending aiid, a stop or error midway
 * still leaves a consistent mark, and the next run resumes after the last inserted row.
 */
using Apewer;
using Apewer.Source;
using One.MesFactory;
using System;
using System.Linq;

namespace One.MesSync
{
    [Cron(60)]
    public class 品质管控 : Base
    {
        const int Limit = 1000;

        public 品质管控()
        {
            Connect(() =>
            {
                // 增量
                int count;
                // Worked example: with max aiid 5000 and 2300 newer visits, the passes add 1000,
                // 1000 and 300 rows, and a fourth pass returns 0 and ends the loop.
                do
                {
                    if (Program.Breaking) return;
                    count = Append();
                } while (count >= 1);
            });
        }

        private int Append()
        {
            long aiid = PolyDB.Cell("select max(aiid) from Qc").Int64();
            // Visits whose serial links to no order, or to an order with no factoryProfile, pass
            // the profile filter along with those from MatchedProfiles.
            var sql = $@"
select top {Limit} 
    qc.serial_nbr, qc.create_date, qc.aiid, qc.operator, qc.visit_type, qc.exterior_grade, qc.el_grade, 
    qc.changeNumber, qc.changeLot, qc.wks_id, qc.uniqueid, qc.mendingoperator,
    u.nickname, s.descriptions as shift_desc,
    wks.wks_desc, wks.line_id, l.descriptions as line_desc, wks.area_code, a.descriptions as area_desc
from qc_visit qc
left join mes_auth.dbo.df_user u on qc.operator = u.username
left join df_shift_type s on u.shift_code = s.shift_type
left join config_workstation wks on qc.wks_id = wks.wks_id
left join df_lines l on l.line_id = wks.line_id
left join df_areas a on a.area_code = wks.area_code
left join assembly_status asm on asm.serial_nbr = qc.serial_nbr
left join wo_mfg wo on asm.workorder = wo.workorder
left join OrderData ord on ord.SaleOrder = wo.sale_order
where qc.aiid > {aiid} and (ord.factoryProfile in ('{MatchedProfiles.Join("', '")}') or ord.factoryProfile is null)
order by qc.aiid
";
            using (var query = MesDB.Query(sql))
            {
                int count = query.Rows;
                Logger.Write(this, $"找到 {count} 个新的品管记录。");
                if (count < 1) return 0;

                int added = 0;
                for (int r = 0; r < count; r++)
                {
                    var item = new MesFactory.Qc();
                    item.aiid = query.Int64(r, "aiid");
                    item.serial_nbr = query.Text(r, "serial_nbr").ToTrim();
                    item.qc_unique_id = query.Text(r, "uniqueid").ToTrim();
                    item.qc_create = query.DateTime(r, "create_date");
                    item.qc_visit_type = query.Text(r, "visit_type").ToTrim();
                    item.qc_username = query.Text(r, "operator").ToTrim();
                    item.qc_wks_id = query.Text(r, "wks_id").ToTrim();
                    item.qc_ex_grade = query.Text(r, "exterior_grade").ToTrim();
                    item.qc_el_grade = query.Text(r, "el_grade").ToTrim();
                    item.qc_change_numer = query.Int64(r, "changeNumber");
                    item.qc_change_lot = query.Text(r, "changeLot").ToTrim();
                    item.qc_menders = query.Text(r, "mendingoperator").ToTrim();
                    item.qc_nickname = query.Text(r, "nickname").ToTrim();
                    item.qc_shift_desc = query.Text(r, "shift_desc").ToTrim();
                    item.qc_wks_desc = query.Text(r, "wks_desc").ToTrim();
                    item.qc_area_code = query.Text(r, "area_code").ToTrim();
                    item.qc_area_desc = query.Text(r, "area_desc").ToTrim();
                    item.qc_line_id = query.Text(r, "line_id").ToTrim();
                    item.qc_line_desc = query.Text(r, "line_desc").ToTrim();
                    // A visit type not listed here leaves qc_visit_type_desc unset.
                    switch (item.qc_visit_type)
                    {
                        case "P": item.qc_visit_type_desc = "正常过站"; break;
                        case "M": item.qc_visit_type_desc = "返修"; break;
                        case "RW": item.qc_visit_type_desc = "已返"; break;
                        case "H": item.qc_visit_type_desc = "扣留"; break;
                        case "RL": item.qc_visit_type_desc = "释放"; break;
                        case "S": item.qc_visit_type_desc = "报废"; break;
                        case "PENDING": item.qc_visit_type_desc = "待返"; break;
                    }

                    // Stamp and Lucid are set only when create_date has a value.
                    if (item.qc_create.HasValue) item.qc_stamp = item.qc_create.Value.Stamp();
                    if (item.qc_create.HasValue) item.qc_lucid = item.qc_create.Value.Lucid(true, true, true);
                    item.Flag = 1;
                    item.Key = item.aiid.ToString();
                    item.Profile = this.Profile;

                    // An aiid below 1 or a failed insert throws out of the loop; the rows inserted
                    // before it stay, and the next run restarts after the highest stored aiid.
                    if (item.aiid < 1)
                    {
                        throw new Exception($"未能解析第 {r} 行的 aiid 值。");
                    }

                    string failed = PolyDB.Insert(item);
                    if (failed.NotEmpty())
                    {
                        throw new Exception(failed);
                    }

                    added++;

                    // Stops after the current row and returns the partial count, so the
                    // constructor's Breaking check then ends the loop.
                    if (Program.Breaking) break; // 允许中断。
                }
                return added;
            }
        }
    }
}
