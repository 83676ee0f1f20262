/*
 * Pulls IV test records of standard sample modules from MES into the Poly sample_iv table,
 * resuming after the largest iv_aiid already saved for this profile. Each pass asks PolyLast for
 * that aiid, has Fetch read up to Limit newer records in aiid order, and passes them to
 * SaveToPoly. Passes repeat until Fetch returns nothing or Program.Breaking is set. Because
 * records are inserted in aiid order, the stored maximum marks how far the copy has got, and a
 * stopped or failed pass resumes at the first unsaved record.
 */
namespace One.MesSync
{
    using Apewer;
    using Apewer.Source;
    using One;
    using One.MesFactory;
    using One.MesMain;
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// 拉取类型标准组件测试记录。
    /// </summary>
    [Cron(300)]
    public class 标准组件 : Base
    {
        /// <summary>
        /// Limit caps each pass. A short pass still counts as progress and leads to one more pass,
        /// which then finds nothing.
        /// </summary>
        const int Limit = 1000;

        public 标准组件()
        {
            Connect(() =>
            {
                SampleIV[] records;
                // SaveToPoly returns the batch length even when it stops early on
                // Program.Breaking. The loop therefore goes round once more and exits at the check
                // at the top.
                do
                {
                    if (Program.Breaking) return;
                    var maxAiid = PolyLast();
                    records = Fetch(maxAiid);
                } while (SaveToPoly(records) >= 1);
            });
        }

        long PolyLast()
        {
            var sql = $"select max(iv_aiid) from sample_iv where _profile = '{Escape(Profile)}'";
            return PolyDB.Cell(sql, true).Int64();
        }

        /// <summary>
        /// The aiid filter in the WHERE clause also drops samples with no matching iv_hist row,
        /// because a null aiid never compares greater. Only samples with _flag 1 are read.
        /// </summary>
        SampleIV[] Fetch(long maxAiid)
        {
            var sql = $@"
select top {Limit}
    sample.id as sample_id,
    sample.sn as sample_sn,
    sample.pmax as sample_pmax,
    sample.voc as sample_voc,
    sample.isc as sample_isc,
    sample.vpm as sample_vpm,
    sample.ipm as sample_ipm,
    sample.ff as sample_ff,
    wks.wks_desc,
    wks.line_id,
    wks.area_code,
    l.descriptions as line_desc,
    a.descriptions as area_desc,
    u.nickname,
    s.shift_type,
    s.descriptions as shift_desc,
    iv.*
from sample
left join mes_level2_iface.dbo.iv_hist iv on sample.sn = iv.serial_nbr
left join config_workstation wks on iv.wks_id = wks.wks_id
left join df_areas a on wks.area_code = a.area_code
left join df_lines l on wks.line_id = l.line_id
left join mes_auth.dbo.df_user u on iv.operator = u.username
left join mes_main.dbo.df_shift_type s on u.shift_code = s.shift_type
where sample._flag = 1 and iv.aiid > {maxAiid}
order by iv.aiid
";
            var result = new List<SampleIV>();
            using (var query = MesDB.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var rows = query.Rows;
                // When there are no new records, an empty array is returned, which ends the
                // constructor's loop.
                if (rows < 1) return new SampleIV[] { };
                Logger.Write(this, $"找到 {rows} 行新增的 IV 记录。", "LastAiid=" + maxAiid);
                result.Capacity = rows;
                for (int r = 0; r < rows; r++)
                {
                    var item = new SampleIV();
                    item.Profile = this.Profile;
                    item.sample_id = query.Int64(r, "sample_id");
                    item.sample_sn = query.Text(r, "sample_sn").ToTrim();
                    item.sample_pmax = query.Double(r, "sample_pmax");
                    item.sample_voc = query.Double(r, "sample_voc");
                    item.sample_isc = query.Double(r, "sample_isc");
                    item.sample_vpm = query.Double(r, "sample_vpm");
                    item.sample_ipm = query.Double(r, "sample_ipm");
                    item.sample_ff = query.Double(r, "sample_ff");
                    // iv_aiid is the value PolyLast reads back later to find where to resume.
                    item.iv_aiid = query.Int64(r, "aiid");
                    item.iv_serial_nbr = query.Text(r, "serial_nbr");
                    item.iv_visit = query.DateTime(r, "wks_visit_date");
                    item.iv_wks_id = query.Text(r, "wks_id");
                    item.iv_wks_desc = query.Text(r, "wks_desc");
                    item.iv_area_code = query.Text(r, "area_code");
                    item.iv_area_desc = query.Text(r, "area_desc");
                    item.iv_line_id = query.Text(r, "line_id");
                    item.iv_line_desc = query.Text(r, "line_desc");
                    item.iv_username = query.Text(r, "operator").ToTrim();
                    item.iv_nickname = query.Text(r, "nickname").ToTrim();
                    item.iv_shift_type = query.Text(r, "shift_type").ToTrim();
                    item.iv_shift_desc = query.Text(r, "shift_desc").ToTrim();
                    item.iv_pmax = query.Double(r, "pmax");
                    item.iv_voc = query.Double(r, "voc");
                    item.iv_isc = query.Double(r, "isc");
                    item.iv_vpm = query.Double(r, "vpm");
                    item.iv_ipm = query.Double(r, "ipm");
                    item.iv_ff = query.Double(r, "ff");
                    item.iv_eff = query.Double(r, "eff");
                    item.iv_rs = query.Double(r, "rs");
                    item.iv_rsh = query.Double(r, "rsh");
                    item.iv_sun_ref = query.Double(r, "sun_ref");
                    item.iv_std_isc = query.Double(r, "std_isc");
                    item.iv_surf_temp = query.Double(r, "sunf_temp");
                    item.iv_env_temp = query.Double(r, "env_temp");
                    // iv_stamp and iv_lucid are derived from the visit date and are left unset
                    // when the row has none.
                    if (item.iv_visit.HasValue)
                    {
                        if (item.iv_visit.HasValue)
                        {
                            item.iv_stamp = item.iv_visit.Value.Stamp();
                            item.iv_lucid = item.iv_visit.Value.Lucid();
                        }
                    }
                    result.Add(item);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Inserts the records one by one. The first error throws SqlException, and
        /// Program.Breaking stops the loop after the current row. The log reports how many rows
        /// were actually inserted, while the return value is the full batch length.
        /// </summary>
        int SaveToPoly(SampleIV[] records)
        {
            if (records.IsEmpty()) return 0;
            var rows = records.Length;
            var index = 0;
            for (var r = 0; r < rows; r++)
            {
                var m = records[r];
                var e = PolyDB.Insert(m);
                if (e.NotEmpty()) throw new SqlException(e);
                index++;
                if (Program.Breaking) break;
            }
            Logger.Write(this, $"已保存 {index} 行记录。");
            return rows;
        }

        static string Escape(string value) => value?.Replace("'", "''");

    }
}
