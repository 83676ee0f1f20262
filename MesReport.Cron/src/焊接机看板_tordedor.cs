/*
 * Copies live welding-machine readings from the SCADA real-time table into per-shift rows of the
 * MES report database. Run fixes the current shift, then Sync loads that shift's existing report
 * rows keyed by device code and creates a blank row for each SCADA device that has none. It copies
 * readings onto every row that has a SCADA match and writes only those rows: existing ones by
 * Update, new ones by Insert. Report rows with no SCADA match are left untouched, and the counts
 * of successful writes are logged at the end.
 */
using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.GalvevexSCADA;
using One.GalvevexSCADA.LorriVex;


namespace One.MesReport.Cron
{
    /// <summary>
    /// 焊接机看板。
    /// </summary>
    [Cron(10)]
    public class 焊接机看板_tordedor
    {
        /// <summary>
        /// Assigned by Run before Sync reads it, so Sync must only be reached through Run.
        /// </summary>
        private WeldingShift shift = null;

        public 焊接机看板_tordedor()
        {
            // Only the "tordedor" profile runs this job. All work happens in the constructor, so
            // constructing an instance performs one full sync and disposes both connections.
            if (OneProgram.ProfileName != "tordedor") return;
            using (var scada = OneSources.Get("GalvevexSCADA", true))
            using (var report = OneSources.MesReport(true))
            {
                this.Run(scada, report);
            }
        }

        private void Run(IDbClient scada, IDbClient report)
        {
            // Computed once per run so the query filter and every new row share the same year,
            // month, day and shift key.
            shift = WeldingShift.Now();
            Sync(scada, report);
        }

        private void Sync(IDbClient scada, IDbClient report)
        {
            // Only rows with _flag = 1 for the current shift are loaded; Dictify keys them by
            // DeviceCode so SCADA equipment codes can be matched directly.
            string sql = string.Format("select * from {0} where _flag = 1 and _year = {1} and _month = {2} and _day = {3} and _shift = '{4}' ",
                typeof(WeldingShiftlyInfo).Table(), shift.Year, shift.Month, shift.Day, shift.Value);
            var exists = report.Query<WeldingShiftlyInfo>(sql).Dictify(x => x.DeviceCode);

            // Saved marks rows that already exist in the table, which later selects Update over
            // Insert; rows added below keep the default and are inserted.
            foreach (var e in exists.Values) e.Saved = true;

            // The whole real-time table is read; EquipmentCode here is the same key as DeviceCode
            // in the report rows.
            var realdatas = scada.Query<XNStringer_IIoT_RealData>("select * from XNStringer_IIoT_RealData").Dictify(x => x.EquipmentCode);

            // Fill nonexistent.
            foreach (var rd in realdatas)
            {
                if (!exists.ContainsKey(rd.Key))
                {
                    exists.Add(rd.Key, new WeldingShiftlyInfo
                    {
                        Year = shift.Year,
                        Month = shift.Month,
                        Day = shift.Day,
                        Shift = shift.Value,
                        ShiftBegin = shift.Begin,
                        ShiftEnd = shift.End,
                        DeviceCode = rd.Key,
                    });
                }
            }

            // Update existents.
            foreach (var exists_ in exists)
            {
                if (realdatas.ContainsKey(exists_.Key))
                {
                    var rd = realdatas[exists_.Key];
                    var info = exists_.Value;
                    // Setted marks a row as matched to SCADA data; the write loop skips unmatched
                    // rows, so a report row for a device missing from SCADA is not rewritten.
                    info.Setted = true;
                    info.Modified = rd.LastModificationTime.Stamp();
                    info.DeviceName = rd.EquipmentName;
                    info.AWeldingTemp = rd.A_WeldingTemp;
                    info.BWeldingTemp = rd.B_WeldingTemp;
                    // Each side's heating temperature is the hotter of its two heaters, e.g. front
                    // 180 and back 185 gives 185.
                    info.AHeatingTemp = Math.Max(rd.A_Front_Heating_Temp, rd.A_Back_Heating_Temp);
                    info.BHeatingTemp = Math.Max(rd.B_Front_Heating_Temp, rd.B_Back_Heating_Temp);
                    info.ARunDuration = rd.A_RunTimes;
                    info.BRunDuration = rd.B_RunTimes;
                    info.Status = rd.Status;
                    info.StatusWaitting = rd.Waitting ? 1 : 0;
                    info.StatusRun = rd.Run ? 1 : 0;
                    info.StatusDown = rd.Down ? 1 : 0;
                    // Colour priority is Run, then Waitting, then Down, so a device flagged both
                    // Run and Down shows green; with no flag set the colour is an empty string.
                    if (rd.Run) info.StatusColor = "green";
                    else if (rd.Waitting) info.StatusColor = "yellow";
                    else if (rd.Down) info.StatusColor = "red";
                    else info.StatusColor = "";
                    info.Yield = rd.TotalNumber;
                    info.AYield = rd.A_TotalNumber;
                    info.BYield = rd.B_TotalNumber;
                    info.Bad = rd.BadNumber;
                    info.ABad = rd.A_BadNumber;
                    info.BBad = rd.B_BadNumber;
                }
            }

            int insert = 0;
            int update = 0;
            foreach (var dt in exists.Values)
            {
                // A failed write is logged and the loop continues, so the logged counts include
                // only writes whose returned error text was empty.
                if (dt.Setted)
                {
                    if (dt.Saved)
                    {
                        var e = report.Update(dt);
                        if (e.IsEmpty()) update++;
                        else Logger.Write(this, "更新记录失败", e);
                    }
                    else
                    {
                        var e = report.Insert(dt);
                        if (e.IsEmpty()) insert++;
                        else Logger.Write(this, "插入记录失败", e);
                    }
                }
            }
            Logger.Write(this, "同步完毕", string.Format("跟新 {0} 行", update), string.Format("新增 {0} 行", insert));
        }

    }
}
