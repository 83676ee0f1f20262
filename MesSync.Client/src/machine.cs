/*
 * Copies MES workstations, along with their line, area and process descriptions, into the Poly
 * workstation table. The constructor runs Fetch, which fills the wkss field from the MES query,
 * and then Save. Save updates the rows whose wks_id already exists in Poly and inserts the rest.
 */
namespace One.MesSync
{
    using Apewer;
    using Apewer.Source;
    using One;
    using One.MesFactory;
    using One.MesSync;
    using System;
    using System.Collections.Generic;
    using System.Linq;


    [Cron(300)]
    public class 机台 : Base
    {

        Workstation[] wkss;

        public 机台()
        {
            Connect(() =>
            {
                Fetch();
                Save();
            });
        }

        /// <summary>
        /// Each row becomes a Workstation with trimmed text fields, Key set to the MD5 of wks_id,
        /// Flag set to 1 and Profile taken from this instance. The left joins keep workstations
        /// even when their line, area or process has no matching row.
        /// </summary>
        void Fetch()
        {
            var areaCode = "";
            var sql = $@"
select
    wks.active_flag, wks.wks_id, wks.wks_desc, wks.process_code, p.descriptions as process_desc,
    l.line_id, l.descriptions as line_desc, a.area_code, a.descriptions as area_desc
from config_workstation wks
left join df_lines l on wks.line_id = l.line_id
left join df_areas a on wks.area_code = a.area_code
left join df_processes p on wks.process_code = p.process_code
" + areaCode;

            var wksList = new List<Workstation>();
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                var rows = q.Rows;
                // When there are no rows, Fetch logs and returns before wkss is assigned.
                if (rows < 1) { Logger.Write(this, "没有查询到车间。"); return; }
                wksList.Capacity = rows;
                for (var r = 0; r < rows; r++)
                {
                    var wks = new Workstation();
                    wks.wks_id = q.Text(r, "wks_id").ToTrim();
                    wks.wks_desc = q.Text(r, "wks_desc").ToTrim();
                    wks.process_code = q.Text(r, "process_code").ToTrim();
                    wks.process_desc = q.Text(r, "process_desc").ToTrim();
                    wks.area_code = q.Text(r, "area_code").ToTrim();
                    wks.area_desc = q.Text(r, "area_desc").ToTrim();
                    wks.line_id = q.Text(r, "line_id").ToTrim();
                    wks.line_desc = q.Text(r, "line_desc").ToTrim();
                    wks.active_flag = q.Int64(r, "active_flag");
                    wks.Key = One.OneExtensions.MD5(wks.wks_id);
                    wks.Flag = 1;
                    wks.Profile = Profile;
                    wksList.Add(wks);
                }
            }

            this.wkss = wksList.ToArray();
        }

        void Save()
        {
            if (wkss.IsEmpty()) return;
            // The existing ids are read once up front. Each workstation is then updated when its
            // wks_id is in that list and inserted otherwise.
            var idList = PolyDB.Column("select wks_id from workstation", true).ToList();
            for (int i = wkss.Length, x = 0; x < i; x++)
            {
                var item = wkss[x];
                if (idList.Contains(item.wks_id))
                {
                    var t = PolyDB.Update(item);
                    // Update and Insert return error text, which is empty on success. The first
                    // error throws SqlException, and the remaining workstations are not saved in
                    // this run.
                    if (t.NotEmpty()) throw new SqlException(t);
                }
                else
                {
                    var t = PolyDB.Insert(item);
                    if (t.NotEmpty()) throw new SqlException(t);
                }
            }
        }

    }
}
