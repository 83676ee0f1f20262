/*
 * Copies defect records from the MES database into the aggregate defect table, and later refreshes
 * the ones still waiting for repair. 不良项 appends new defects in aiid order, resuming after the
 * highest aiid already stored for this profile, and reads workstation, line, defect type and the
 * latest MEND visit in the same query. 不良项更新 lists stored defects from the last seven days that
 * are still marked MENDING, asks MES which of them are now MENDED, and rewrites their process code
 * and repair operator fields.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;

namespace One.MesSync {
    [Cron(60)]
    public class 不良项 : MesSync.Base {

        public 不良项() {

            Connect(() => {

                int _rows;
                // Append is called until it returns fewer than one row or Program.Breaking is set.
                // With 2500 new defects the calls copy 1000, 1000 and 500 rows, and a fourth call
                // returns 0 and ends the loop.
                while (true) { if (Program.Breaking) return; _rows = this.Append(); if (_rows < 1) break; }

            });

        }

        const int Limit = 1000;

        /// <summary>
        /// 添加新的记录。
        /// </summary>
        private int Append() {

            // The highest aiid stored for this profile is the resume point. This works because
            // rows are read and inserted in ascending aiid order.
            var exist = PolyDB.Cell($"select max(aiid) from defect where _profile = '{Profile}'").Int64();
            // Rows whose order has no factory profile are kept as well as the matched profiles.
            // Only the latest MEND qc_visit row is taken per defect, so each aiid appears once.
            var SQL = $@"
select top {Limit}
    def.aiid, def.serial_nbr, def.wks_id, def.create_date, def.defect_type_id, def.remark, def.defect_position, def.operator, 
    def.process_code, def.process_code_desc as process_desc, def.uniqueid,
    wks.wks_desc, wks.area_code as area_code, a.descriptions as area_desc, wks.line_id as line_id, l.descriptions as line_desc,
    type.defect_type_desc,
    grop.defect_group_desc, grop.defect_group_id,
    u.nickname, s.descriptions as shift_desc,
    qc.exterior_grade as ex_grade, qc.el_grade as el_grade, qc.operator as mendoperator, u2.nickname as mendnick, s2.descriptions as mendshift
from defects def
left join config_workstation wks on def.wks_id = wks.wks_id
left join config_defect_type type on def.defect_type_id = type.defect_type_id
left join config_defect_group grop on type.defect_group_id = grop.defect_group_id
left join df_areas a on wks.area_code = a.area_code
left join df_lines l on wks.line_id = l.line_id
left join mes_auth.dbo.df_user u on def.operator = u.username
left join df_shift_type s on s.shift_type = u.shift_code
left join qc_visit qc on qc.aiid = (select max(q.aiid) from qc_visit q where def.UniqueId = q.UniqueId and def.serial_nbr = q.serial_nbr and q.wks_id = 'MEND')
left join mes_auth.dbo.df_user u2 on qc.operator = u2.username
left join df_shift_type s2 on s2.shift_type = u2.shift_code
left join assembly_status asm on asm.serial_nbr = def.serial_nbr
left join wo_mfg wo on wo.workorder = asm.workorder
left join OrderData on OrderData.saleorder = wo.sale_order
where def.aiid > {exist} and (OrderData.FactoryProfile in ('{MatchedProfiles.Join("', '")}') or OrderData.FactoryProfile is null)
order by def.aiid
";
            using (var rs = MesDB.Query(SQL)) {

                int rows = rs.Rows, success = 0;
                Logger.Write(this, $"找到 {rows} 个新的不良项。");
                // Returning 0 here ends the loop in the constructor.
                if (rows < 1) return success;

                for (int i = 0; i < rows; i++) {

                    var it = new One.MesFactory.Defect();
                    it.aiid = rs.Int64(i, "aiid");
                    it.def_create = rs.DateTime(i, "create_date");
                    it.serial_nbr = rs.Text(i, "serial_nbr").ToTrim();
                    it.def_wks_id = rs.Text(i, "wks_id").ToTrim();
                    it.def_wks_desc = rs.Text(i, "wks_desc").ToTrim();
                    it.def_area_code = rs.Text(i, "area_code").ToTrim();
                    it.def_area_desc = rs.Text(i, "area_desc").ToTrim();
                    it.def_line_id = rs.Text(i, "line_id").ToTrim();
                    it.def_line_desc = rs.Text(i, "line_desc").ToTrim();
                    it.def_unique_id = rs.Text(i, "uniqueid").ToTrim();
                    it.def_process_code = rs.Text(i, "process_code").ToTrim();
                    it.def_process_desc = rs.Text(i, "process_desc").ToTrim();
                    it.def_group_id = rs.Text(i, "defect_group_id");
                    it.def_group_desc = rs.Text(i, "defect_group_desc").ToTrim();
                    it.def_type_id = rs.Text(i, "defect_type_id").ToTrim();
                    it.def_type_desc = rs.Text(i, "defect_type_desc").ToTrim();
                    it.def_position = rs.Text(i, "defect_position").ToTrim();
                    it.def_remark = rs.Text(i, "remark").ToTrim();

                    it.def_ex_grade = rs.Text(i, "ex_grade").ToTrim();
                    it.def_el_grade = rs.Text(i, "el_grade").ToTrim();

                    it.def_username = rs.Text(i, "operator").ToTrim();
                    it.def_nickname = rs.Text(i, "nickname");
                    it.def_shift_desc = rs.Text(i, "shift_desc");

                    it.def_mend_username = rs.Text(i, "mendoperator");
                    it.def_mend_nickname = rs.Text(i, "mendnick");
                    it.def_mend_shift_desc = rs.Text(i, "mendshift");

                    // def_stamp and def_lucid stay unset when the defect has no create date.
                    if (it.def_create.HasValue) {
                        it.def_stamp = it.def_create.Value.Stamp();
                        it.def_lucid = it.def_create.Value.Lucid();
                    }

                    it.Flag = 1;
                    // The key is the aiid alone, so the profile takes no part in it.
                    it.Key = it.aiid.ToString();
                    it.Profile = this.Profile;
                    // This check runs after the record is built but before the insert, so an
                    // unreadable aiid stops the batch while the earlier rows of this call stay
                    // stored.
                    if (it.aiid < 1) throw new Exception($"未能解析第 {i} 行的 aiid 值。");

                    // Rows are only inserted, never updated. The aiid > exist filter keeps an
                    // already copied defect from being read again.
                    var e = PolyDB.Insert(it);
                    if (e.NotEmpty()) throw new Exception(e);

                    success += 1;
                    // Stopping in the middle of a batch returns the count so far, and the next run
                    // resumes after the highest aiid that was stored.
                    if (Program.Breaking) break;
                }

                return success;

            }

        }

    }


    [Cron(60)]
    public class 不良项更新 : MesSync.Base {

        public 不良项更新() {

            // ListMending returns null when nothing qualifies, and the IsEmpty check catches that.
            // Otherwise the ids go to Changed in arrays, with 500 as the limit.
            Connect(() => { var ids = ListMending(); if (ids.IsEmpty()) return; int limit = 500; ids.ForEach(limit, Changed); });

        }

        /// <summary>
        /// 列举不良项中的待返的记录。
        /// </summary>
        private long[] ListMending() {

            DateTime now = DateTime.Now;
            // Only defects created in the last seven days are rechecked, so a defect still MENDING
            // after that window is no longer looked up.
            var stamp = now.AddDays(-7).Stamp();
            var SQL = $@"select aiid from Defect where def_process_code = 'MENDING' and def_stamp > {stamp} and _profile = '{Profile}'";

            using (var rs = PolyDB.Query(SQL)) {

                int rows = rs.Rows;
                Logger.Write($"在聚合库中找到 {rows} 条 Mending 待返记录");
                if (rows < 1) return null;

                long[] ids = new long[rows];
                // Int64(i) reads the first column, which is the aiid.
                for (int i = 0; i < rows; i++) ids[i] = rs.Int64(i);
                return ids;

            }

        }

        /// <summary>
        /// 获取 MES 中返修的记录，与聚合库中数据比对并更新。
        /// </summary>
        private void Changed(long[] aiids) {

            // The ids are numbers, so they are joined into the IN list without quotes.
            var aiid = string.Join(",", aiids.Select(x => x.ToString()));
            // Unlike the query in 不良项, this qc_visit join takes every MEND visit. A defect with
            // several visits comes back once per visit and Update runs for each one, so the last
            // row read decides the stored operator.
            var SQL = $@"
select def.aiid, qc.operator as mendoperator, u2.nickname as mendnick, s2.descriptions as mendshift
from defects def
left join qc_visit qc on def.UniqueId = qc.UniqueId and def.serial_nbr = qc.serial_nbr and qc.wks_id = 'MEND'
left join mes_auth.dbo.df_user u2 on qc.operator = u2.username
left join df_shift_type s2 on s2.shift_type = u2.shift_code
where process_code = 'MENDED' and def.aiid in ({aiid})";

            //获取 MES 中的返修包含返修者
            using (var rs = MesDB.Query(SQL)) {

                if (!rs.Success) throw new SqlException(rs);

                int rows = rs.Rows;
                if (rows < 1) return;
                Logger.Write($"在 MES 库中找到 {rows} 条新的返修记录");

                for (int i = 0; i < rows; i++) {

                    long aiid2 = rs.Int64(i, "aiid");
                    string username = rs.Text(i, "mendoperator").ToTrim();
                    string nickname = rs.Text(i, "mendnick").ToTrim();
                    string shiftdesc = rs.Text(i, "mendshift").ToTrim();

                    // Rows with an aiid below 1 are skipped.
                    if (aiid2 >= 1)
                        Update(aiid2, username, nickname, shiftdesc);

                }

            }

        }

        /// <summary>
        /// Each value is escaped, and a null result becomes an empty string before it goes into the
        /// SQL. Setting def_process_code to MENDED takes the row out of the next ListMending. A
        /// failed execute is only logged, so the rest of the batch still runs.
        /// </summary>
        private void Update(long aiid, string username, string nickname, string shiftdesc) {

            if (aiid < 1) return;
            var a = SourceUtility.Escape(username) ?? "";
            var b = SourceUtility.Escape(nickname) ?? "";
            var c = SourceUtility.Escape(shiftdesc) ?? "";
            string sql = $"update defect set def_process_code = 'MENDED', def_mend_username = '{a}', def_mend_nickname = '{b}', def_mend_shift_desc = '{c}' where aiid = {aiid}";
            var e = PolyDB.Execute(sql);
            if (!e.Success) Logger.Write($"更新 {aiid} 错误。", e.Message);
            // This check is separate from the failure message, so an update that matched no row is
            // reported even when Execute succeeded.
            if (e.Rows < 1) Logger.Write($"更新 {aiid} 未成功，已更新 {e.Rows} 行。");

        }

    }


}
