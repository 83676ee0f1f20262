/*
 * Copies rows from the iv_hist table into a remote service in batches of up to 1000, in aiid
 * order. The constructor hands Work to Connect; Work loads the workstation lookup once, then calls
 * Fetch until it returns zero or Program.Breaking is set. Each Fetch asks the service for the
 * highest aiid it already holds and reads the rows above it whose order profile matches or is
 * null. It then adds workstation, area and line details from Infos and saves the batch. Progress
 * is kept by the service, not by this class.
 */
using Apewer;
using Apewer.Source;
using Newtonsoft.Json.Linq;
using One;
using One.MesFactory;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Log = Apewer.Logger;

namespace One.MesSync
{
    public class IV : Base
    {
        /// <summary>
        /// Workstation fills this and Fetch reads it, so Workstation must run before any Fetch.
        /// </summary>
        private workstationInfo[] Infos;

        public IV() : base() => Connect(Work);

        void Work()
        {
            if (Program.Breaking) return;
            Workstation();

            while (true)
            {
                if (Program.Breaking) return;
                // An empty batch and a failed save both return 0 and end the loop; a partial batch
                // of 400 rows still triggers one more query, which then returns 0.
                if (Fetch() <= 0) break;
            }
        }

        void Workstation()
        {
            if (Program.Breaking) return;
            // The left joins keep workstations that have no matching area or line, with those
            // descriptions left null.
            var q = @"
select w.wks_id, w.wks_desc, w.area_code, a.descriptions as area_desc, w.line_id, l.descriptions as line_desc
from config_workstation w
left join df_areas a on w.area_code = a.area_code
left join df_lines l on w.line_id = l.line_id
";
            using (var query = MesDB.Query(q))
            {
                // Throwing here ends Work before any Fetch runs.
                if (!query.Success) throw new SqlException(query, null);
                Infos = query.Fill<workstationInfo>();
            }
        }

        int Fetch()
        {
            var segment = 1000L;
            // The resume point: only rows with a larger aiid are read, so rows the service already
            // holds are not read again.
            var aiid = Api.Poly.GetIvMaxAiid();
            // Single quotes are doubled so each profile stays one literal in the IN list: profiles
            // A and B'C give ('A', 'B''C').
            var profiles = MatchedProfiles == null ? "" : string.Join("', '", MatchedProfiles.Select(p => p?.Replace("'", "''")));
            var q = $@"
select top {segment} iv.*
from mes_level2_iface.dbo.iv_hist iv
left join assembly_status asm on asm.serial_nbr = iv.serial_nbr
left join wo_mfg wo on wo.workorder = asm.workorder
left join OrderData on OrderData.saleorder = wo.sale_order
where aiid > {aiid} and asm.serial_nbr is not null and (OrderData.FactoryProfile in ('{profiles}') or OrderData.factoryProfile is null)
ORDER BY iv.aiid";

            var list = new List<Iv>();
            var rows = 0;
            using (var q1 = MesDB.Query(q))
            {
                if (!q1.Success) throw new SqlException(q1, null);

                // 已经全部接收完。
                rows = q1.Rows;
                if (rows < 1)
                {
                    Log.Write(this, $"没有查询新的iv数据。");
                    return rows;
                }

                // Sizing the list to the row count avoids regrowth while filling it.
                list.Capacity = rows;
                for (var r = 0; r < rows; r++)
                {
                    var item = new Iv();
                    item.aiid = q1.Int64(r, "aiid");
                    item.serial_nbr = q1.Text(r, "serial_nbr");

                    item.iv_visit = q1.DateTime(r, "wks_visit_date");
                    item.iv_wks_id = q1.Text(r, "wks_id");

                    item.iv_pmax = q1.Double(r, "pmax");
                    item.iv_voc = q1.Double(r, "voc");
                    item.iv_isc = q1.Double(r, "isc");
                    item.iv_ipm = q1.Double(r, "ipm");
                    item.iv_vpm = q1.Double(r, "vpm");
                    item.iv_ff = q1.Double(r, "ff");
                    item.iv_eff = q1.Double(r, "eff");
                    item.iv_rs = q1.Double(r, "rs");
                    item.iv_rsh = q1.Double(r, "rsh");
                    item.iv_sun_ref = q1.Double(r, "sun_ref");
                    item.iv_std_isc = q1.Double(r, "std_isc");
                    item.iv_env_temp = q1.Double(r, "env_temp");
                    item.iv_surf_temp = q1.Double(r, "surf_temp");
                    item.Profile = Profile;
                    item.iv_username = q1.Text(r, "operator").Lower();
                    item.iv_create_type = q1.Text(r, "createtype") ?? "";
                    // The stamp and lucid fields stay unset when the visit date is null.
                    if (item.iv_visit != null)
                    {
                        item.iv_stamp = item.iv_visit.Value.Stamp();
                        item.iv_lucid = item.iv_visit.Value.Lucid(true, true, true, false);
                    }
                    if (item.iv_wks_id != null)
                    {
                        // Takes the first workstation with this id; when none matches, all five
                        // location fields stay null.
                        var info = Infos.FindAll(s => s.wks_id == item.iv_wks_id).FirstOrDefault();
                        item.iv_wks_desc = info?.wks_desc;
                        item.iv_area_code = info?.area_code;
                        item.iv_area_desc = info?.area_desc;
                        item.iv_line_desc = info?.line_desc;
                        item.iv_line_id = info?.line_id;
                    }
                    list.Add(item);
                }
            }

            // A save error is logged and ends this run; the next run re-reads the service's
            // maximum aiid.
            var msg = Api.Poly.SaveIvData(list.ToArray());
            if (!string.IsNullOrEmpty(msg))
            {
                Log.Write(this, msg);
                // Returning 0 stops Work's loop even though rows were read.
                return 0;
            }
            return rows;
        }
    }
}
