/*
 * For the telratra and dalnorix profiles only, rebuilds the current welding shift's per-device
 * summary rows in the report database from SCADA history. The constructor opens both database
 * clients and calls Run, which fixes the shift, connects both databases and then calls Sync. Sync
 * loads the shift's existing rows and adds one for each device that logged history during the
 * shift. It resets each row's figures and refills them from the latest history snapshots: hourly
 * counts and six hourly durations are summed over the shift's hours, while status and ratio values
 * are copied as read. Rows that got data are updated if they were loaded or inserted if new, and
 * the counts are logged.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport.Cron
{
    [Cron(10)]
    public class 焊接机看板_telratra
    {

        /// <summary>
        /// Current shift, assigned in Run before Sync reads its year, month, day, value and
        /// begin/end times; it stays null if the constructor returns early.
        /// </summary>
        WeldingShift shift;
        /// <summary>
        /// Captured once when the instance is built; Sync derives today's midnight from it, so the
        /// cross-midnight split follows construction time, not the moment each device is processed.
        /// </summary>
        DateTime now = DateTime.Now;

        /// <summary>
        /// The whole job runs inside the constructor: any other profile name returns at once, with
        /// no database opened.
        /// </summary>
        public 焊接机看板_telratra()
        {
            var profiling = OneProgram.ProfileName;
            var isProfiling = "telratra" == profiling || "dalnorix" == profiling;
            if (false == isProfiling) return;
            // Both clients are disposed when Run returns, on every path, including after a failed
            // connection.
            using (var left = OneSources.Get("GalvevexSCADA", true))
            using (var right = OneSources.MesReport(true))
            {
                Run(left, right);
                return;
            }
        }

        /// <summary>
        /// Connects SCADA first, then the report database; if either connection returns an error
        /// text, it is logged and nothing is read or written.
        /// </summary>
        void Run(IDbClient scada, IDbClient report)
        {
            // Set before Sync, which builds every query and every new row from this shift.
            shift = WeldingShift.Now();
            string error = null;
            error = scada.Connect();
            // 无法连接 scada 库。
            if (error.NotEmpty())
            {
                Apewer.Logger.Write(this, "无法连接 GalvevexSCADA 库。", error);
                return;
            }
            error = report.Connect();
            // 无法连接 mes_report 库。
            if (error.NotEmpty())
            {
                Apewer.Logger.Write(this, "无法连接 Mes_Report 库。", error);
                return;
            }
            Sync(scada, report);
        }

        /// <summary>
        /// Works in four passes: load the shift's saved rows, add rows for newly reporting devices,
        /// recompute the figures of each device seen in SCADA, then write back only the rows that
        /// got a snapshot.
        /// </summary>
        void Sync(IDbClient scada, IDbClient report)
        {
            var table = typeof(WeldingShiftlyInfo).Table();
            // Selects only rows with _flag = 1 for this shift's year, month, day and shift value;
            // the values are placed directly into the SQL text.
            var sql = $"select * from {table} where _flag = 1 and _year = {shift.Year} and _month = {shift.Month} and _day = {shift.Day} and _shift = '{shift.Value}' ";
            // Keyed by device code, so each device maps to one row and later lookups and adds go
            // through this key.
            var data = report.Query<WeldingShiftlyInfo>(sql).Dictify(x => x.DeviceCode);
            foreach (var item in data.Values)
                item.Saved = true;
            // Device codes that have SCADA history created within the shift; a device that is
            // absent here is not recomputed.
            var codes = ShiftCodes(scada, shift.BeginDateTime, shift.EndDateTime);
            foreach (var item in codes)
            {
                // A new row is made only for codes without a saved row; it starts with Saved
                // false, so it will be inserted.
                if (false == data.ContainsKey(item))
                {
                    var info = new WeldingShiftlyInfo();
                    info.Year = shift.Year;
                    info.Month = shift.Month;
                    info.Day = shift.Day;
                    info.Shift = shift.Value;
                    info.ShiftBegin = shift.Begin;
                    info.ShiftEnd = shift.End;
                    info.DeviceCode = item;
                    data.Add(item, info);
                }
            }
            // Code-to-name map from the equipment table; it is loaded once and used for every row.
            TextSet names = Names(scada);
            foreach (var item in data.Values)
            {
                var code = item.DeviceCode;
                // Saved rows whose device logged nothing in this shift keep Setted false, so they
                // are neither changed nor written back.
                if (codes.Contains(item.DeviceCode))
                {
                    // Latest snapshot timestamp for this device inside the shift; if none is
                    // found, the row is left as it is.
                    string timestamp = TimeStamp(scada, shift.BeginDateTime, shift.EndDateTime, code);
                    if (timestamp.NotEmpty())
                    {
                        item.Setted = true;
                        // Modified holds the parsed snapshot time, or 0 when the text is not a
                        // valid 17-character timestamp.
                        item.Modified = ParseTimeStamp(timestamp);
                        item.DeviceName = names[code];
                        // Every figure is zeroed first because the later loops add with +=; a row
                        // loaded from the database would otherwise pile its old totals onto the
                        // new ones on every run.
                        item.Status = 0;
                        item.Yield = 0;
                        item.AWeldingTemp = 0;
                        item.BWeldingTemp = 0;
                        item.AHeatingTemp = 0;
                        item.BHeatingTemp = 0;
                        item.ARunDuration = 0;
                        item.BRunDuration = 0;
                        item.DurationBaoyang = 0;
                        item.DurationWeixiu = 0;
                        item.DurationDaiji = 0;
                        item.DurationShengchan = 0;
                        item.DurationHuanliao = 0;
                        item.DurationZhunbei = 0;
                        // Midnight of the day of 'now'; hours before it belong to the previous
                        // calendar day and are read from an earlier snapshot.
                        var today00h00 = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0);
                        if (shift.BeginDateTime < today00h00) // 跨天
                        {
                            // The latest snapshot before midnight supplies the previous day's
                            // hours, since the final snapshot is used only for today's hours.
                            var before = TimeStamp(scada, shift.BeginDateTime, today00h00, code);
                            if (before.NotEmpty())
                            {
                                // Each pair is an address such as "ZR761" and its value as text.
                                var values = Values(scada, shift.BeginDateTime, today00h00, code, before).Origin();
                                var ctsumhour = new long[24];
                                var run_th = new double[24];
                                var run_cm = new double[24];
                                var t_hj = new double[24];
                                var t_sc = new double[24];
                                var t_hl = new double[24];
                                var t_zb = new double[24];
                                foreach (var vi in values)
                                {
                                    var address = vi.Key;
                                    var dvalue = vi.Value.Int64();
                                    // The register number is the address after its first two
                                    // characters, so "ZR761" gives 761; addresses shorter than
                                    // three characters get 0, which matches no range below.
                                    var freg = address.Length < 3 ? 0 : address.Substring(2).Int32();
                                    // Each hour has two count registers, ZR700+h and ZR724+h, and
                                    // both are added into hour h; for example, ZR705 and ZR729
                                    // both go to hour 5.
                                    switch (address)
                                    {
                                        case "ZR700":
                                        case "ZR724": ctsumhour[0] += dvalue; break;
                                        case "ZR701":
                                        case "ZR725": ctsumhour[1] += dvalue; break;
                                        case "ZR702":
                                        case "ZR726": ctsumhour[2] += dvalue; break;
                                        case "ZR703":
                                        case "ZR727": ctsumhour[3] += dvalue; break;
                                        case "ZR704":
                                        case "ZR728": ctsumhour[4] += dvalue; break;
                                        case "ZR705":
                                        case "ZR729": ctsumhour[5] += dvalue; break;
                                        case "ZR706":
                                        case "ZR730": ctsumhour[6] += dvalue; break;
                                        case "ZR707":
                                        case "ZR731": ctsumhour[7] += dvalue; break;
                                        case "ZR708":
                                        case "ZR732": ctsumhour[8] += dvalue; break;
                                        case "ZR709":
                                        case "ZR733": ctsumhour[9] += dvalue; break;
                                        case "ZR710":
                                        case "ZR734": ctsumhour[10] += dvalue; break;
                                        case "ZR711":
                                        case "ZR735": ctsumhour[11] += dvalue; break;
                                        case "ZR712":
                                        case "ZR736": ctsumhour[12] += dvalue; break;
                                        case "ZR713":
                                        case "ZR737": ctsumhour[13] += dvalue; break;
                                        case "ZR714":
                                        case "ZR738": ctsumhour[14] += dvalue; break;
                                        case "ZR715":
                                        case "ZR739": ctsumhour[15] += dvalue; break;
                                        case "ZR716":
                                        case "ZR740": ctsumhour[16] += dvalue; break;
                                        case "ZR717":
                                        case "ZR741": ctsumhour[17] += dvalue; break;
                                        case "ZR718":
                                        case "ZR742": ctsumhour[18] += dvalue; break;
                                        case "ZR719":
                                        case "ZR743": ctsumhour[19] += dvalue; break;
                                        case "ZR720":
                                        case "ZR744": ctsumhour[20] += dvalue; break;
                                        case "ZR721":
                                        case "ZR745": ctsumhour[21] += dvalue; break;
                                        case "ZR722":
                                        case "ZR746": ctsumhour[22] += dvalue; break;
                                        case "ZR723":
                                        case "ZR747": ctsumhour[23] += dvalue; break;
                                    }
                                    // Registers 748 to 890 hold six durations per hour, ordered by
                                    // hour and then by kind; for ZR761 the offset is 13, so hour =
                                    // 13 / 6 = 2 and kind = 13 % 6 = 1, which adds the value to
                                    // run_cm[2]; the upper bound keeps the hour at 23 or less.
                                    if (freg >= 748 && freg < 891)
                                    {
                                        var offset = freg - 748;
                                        var hour = offset / 6;
                                        var mod = offset % 6;
                                        switch (mod)
                                        {
                                            case 0: run_th[hour] += dvalue; break;
                                            case 1: run_cm[hour] += dvalue; break;
                                            case 2: t_hj[hour] += dvalue; break;
                                            case 3: t_sc[hour] += dvalue; break;
                                            case 4: t_hl[hour] += dvalue; break;
                                            case 5: t_zb[hour] += dvalue; break;
                                        }
                                    }
                                }
                                // Takes the hours from the shift's start hour through 23; for a
                                // shift starting at 20:00 the day before, hours 20, 21, 22 and 23
                                // come from this pre-midnight snapshot.
                                for (int i = this.shift.BeginDateTime.Hour; i <= 23; i++)
                                {
                                    item.Yield += ctsumhour[i];
                                    item.DurationBaoyang += run_th[i];
                                    item.DurationWeixiu += run_cm[i];
                                    item.DurationDaiji += t_hj[i];
                                    item.DurationShengchan += t_sc[i];
                                    item.DurationHuanliao += t_hl[i];
                                    item.DurationZhunbei += t_zb[i];
                                }
                            }
                        }
                        // Final snapshot of the whole shift, read at the timestamp found above; it
                        // supplies status, today's hours and the ratios.
                        var values_last = Values(scada, shift.BeginDateTime, shift.EndDateTime, item.DeviceCode, timestamp);
                        if (values_last != null)
                        {
                            // Status code from register ZR2000 picks the color: 1 is green, 2 is
                            // yellow, 3 and 4 are red, and any other value gives an empty color.
                            item.Status = values_last["ZR2000"].Int64();
                            switch (item.Status)
                            {
                                case 1: item.StatusColor = "green"; break;
                                case 2: item.StatusColor = "yellow"; break;
                                case 3: item.StatusColor = "red"; break;
                                case 4: item.StatusColor = "red"; break;
                                default: item.StatusColor = ""; break;
                            }
                            // Same two-bank sum per hour as in the pre-midnight pass, but assigned
                            // directly from fixed keys and read as Int32.
                            var ctsumhour = new long[24];
                            ctsumhour[0] = values_last["ZR700"].Int32() + values_last["ZR724"].Int32();
                            ctsumhour[1] = values_last["ZR701"].Int32() + values_last["ZR725"].Int32();
                            ctsumhour[2] = values_last["ZR702"].Int32() + values_last["ZR726"].Int32();
                            ctsumhour[3] = values_last["ZR703"].Int32() + values_last["ZR727"].Int32();
                            ctsumhour[4] = values_last["ZR704"].Int32() + values_last["ZR728"].Int32();
                            ctsumhour[5] = values_last["ZR705"].Int32() + values_last["ZR729"].Int32();
                            ctsumhour[6] = values_last["ZR706"].Int32() + values_last["ZR730"].Int32();
                            ctsumhour[7] = values_last["ZR707"].Int32() + values_last["ZR731"].Int32();
                            ctsumhour[8] = values_last["ZR708"].Int32() + values_last["ZR732"].Int32();
                            ctsumhour[9] = values_last["ZR709"].Int32() + values_last["ZR733"].Int32();
                            ctsumhour[10] = values_last["ZR710"].Int32() + values_last["ZR734"].Int32();
                            ctsumhour[11] = values_last["ZR711"].Int32() + values_last["ZR735"].Int32();
                            ctsumhour[12] = values_last["ZR712"].Int32() + values_last["ZR736"].Int32();
                            ctsumhour[13] = values_last["ZR713"].Int32() + values_last["ZR737"].Int32();
                            ctsumhour[14] = values_last["ZR714"].Int32() + values_last["ZR738"].Int32();
                            ctsumhour[15] = values_last["ZR715"].Int32() + values_last["ZR739"].Int32();
                            ctsumhour[16] = values_last["ZR716"].Int32() + values_last["ZR740"].Int32();
                            ctsumhour[17] = values_last["ZR717"].Int32() + values_last["ZR741"].Int32();
                            ctsumhour[18] = values_last["ZR718"].Int32() + values_last["ZR742"].Int32();
                            ctsumhour[19] = values_last["ZR719"].Int32() + values_last["ZR743"].Int32();
                            ctsumhour[20] = values_last["ZR720"].Int32() + values_last["ZR744"].Int32();
                            ctsumhour[21] = values_last["ZR721"].Int32() + values_last["ZR745"].Int32();
                            ctsumhour[22] = values_last["ZR722"].Int32() + values_last["ZR746"].Int32();
                            ctsumhour[23] = values_last["ZR723"].Int32() + values_last["ZR747"].Int32();
                            var run_th = new double[24];
                            var run_cm = new double[24];
                            var t_hj = new double[24];
                            var t_sc = new double[24];
                            var t_hl = new double[24];
                            var t_zb = new double[24];
                            foreach (var vi in values_last.Origin())
                            {
                                var address = vi.Key;
                                // Only addresses of at least five characters are parsed as
                                // register numbers; shorter ones are skipped without parsing.
                                if ((false == address.IsEmpty()) && (address.Length >= 5))
                                {
                                    var freg = address.Substring(2).Int32();
                                    // Same layout as above: offset / 6 selects the hour, and
                                    // offset % 6 selects one of the six duration arrays.
                                    if (freg >= 748 && freg < 891)
                                    {
                                        var dvalue = vi.Value.Int64();
                                        var offset = freg - 748;
                                        var hour = offset / 6;
                                        var mod = offset % 6;
                                        switch (mod)
                                        {
                                            case 0: run_th[hour] += dvalue; break;
                                            case 1: run_cm[hour] += dvalue; break;
                                            case 2: t_hj[hour] += dvalue; break;
                                            case 3: t_sc[hour] += dvalue; break;
                                            case 4: t_hl[hour] += dvalue; break;
                                            case 5: t_zb[hour] += dvalue; break;
                                        }
                                    }
                                }
                            }
                            // Today's hours of the shift are added: from its start hour (from
                            // midnight when it began the day before) up to its end hour (through
                            // 23 when it ends after today), beside the pre-midnight part above.
                            for (int i = shift.BeginDateTime < today00h00 ? 0 : shift.BeginDateTime.Hour; i < (shift.EndDateTime.Date > today00h00 ? 24 : shift.EndDateTime.Hour); i++)
                            {
                                item.Yield += ctsumhour[i];
                                item.DurationBaoyang += run_th[i];
                                item.DurationWeixiu += run_cm[i];
                                item.DurationDaiji += t_hj[i];
                                item.DurationShengchan += t_sc[i];
                                item.DurationHuanliao += t_hl[i];
                                item.DurationZhunbei += t_zb[i];
                            }
                            // The OEE and the other ratios are copied from the final snapshot as
                            // they are, not summed over hours, so a shift spanning midnight keeps
                            // only the latest values.
                            item.OEE = values_last["ZR892"].Double();
                            item.AV = values_last["ZR894"].Double();
                            item.LF = values_last["ZR896"].Double();
                            item.ME = values_last["ZR898"].Double();
                            item.SE = values_last["ZR900"].Double();
                            item.Utilization = values_last["ZR902"].Double();
                            item.PerformanceEfficiency = values_last["ZR904"].Double();
                        }
                    }
                }
            }
            // Counts only writes whose call returned empty text, which is taken as success; failed
            // writes are not counted.
            var insert = 0;
            var update = 0;
            foreach (var x in data.Values)
            {
                // Only rows that got a snapshot in this run are written; the Saved flag chooses
                // between update and insert.
                if (x.Setted)
                {
                    if (x.Saved)
                    {
                        if (report.Update(x).IsEmpty())
                        {
                            update++;
                        }
                    }
                    else
                    {
                        if (report.Insert(x).IsEmpty())
                        {
                            insert++;
                        }
                    }
                }
            }
            Apewer.Logger.Write(this, ("同步完毕"), ($"更新 { update } 行"), ($"新增 { insert } 行"));
        }

        /// <summary>
        /// Returns the distinct equipment codes whose history rows have a CreationTime from begin
        /// up to, but not including, end.
        /// </summary>
        string[] ShiftCodes(IDbClient scada, DateTime begin, DateTime end)
        {
            var lbegin = begin.Lucid(true, true, true, false);
            var lend = end.Lucid(true, true, true, false);
            var sql = $"select distinct EquipmentCode from Scada2_CommonHistoryData where CreationTime >= '{lbegin}' and CreationTime < '{lend}'";
            return scada.Column(sql, true);
        }

        /// <summary>
        /// Returns the newest [timestamp] text for one device whose readtime is strictly between
        /// begin and end, or null when the trimmed code is empty; this filters on readtime, while
        /// ShiftCodes filters on CreationTime.
        /// </summary>
        string TimeStamp(IDbClient scada, DateTime begin, DateTime end, string code)
        {
            var c = code.ToTrim();
            if (c.IsEmpty()) return null;
            var name1 = typeof(One.GalvevexSCADA.LorvoRio.Scada2_CommonHistoryData).Table();
            var lbegin = begin.Lucid(true, true, true, false);
            var lend = end.Lucid(true, true, true, false);
            // The code is escaped because it is placed inside a quoted SQL literal.
            var sql = $"select top 1 [timestamp] from {name1} where equipmentcode = '{Escape(c)}' and readtime > '{lbegin}' and readtime < '{lend}' order by [timestamp] desc";
            return scada.Cell(sql, false);
        }

        /// <summary>
        /// Expects 17 digits laid out as a four-digit year, then two digits each for month, day,
        /// hour, minute and second, then three for milliseconds; any other length returns 0.
        /// </summary>
        long ParseTimeStamp(string timestamp)
        {
            if (timestamp.IsEmpty()) return 0;
            if (timestamp.Length == 17)
            {
                var y = timestamp.Substring(0, 4).Int32();
                var M = timestamp.Substring(4, 2).Int32();
                var d = timestamp.Substring(6, 2).Int32();
                var h = timestamp.Substring(8, 2).Int32();
                var m = timestamp.Substring(10, 2).Int32();
                var s = timestamp.Substring(12, 2).Int32();
                var ms = timestamp.Substring(14, 3).Int32();
                try
                {
                    // A field out of range, such as month 13, makes the DateTime constructor
                    // throw; the catch then falls through and returns 0.
                    return new DateTime(y, M, d, h, m, s, ms).Stamp();
                }
                catch
                {
                }
            }
            return 0;
        }

        /// <summary>
        /// Gathers every address and data pair the device logged at exactly this timestamp; begin
        /// and end are not used in the query.
        /// </summary>
        TextSet Values(IDbClient scada, DateTime begin, DateTime end, string code, string timestamp)
        {
            // An empty code or timestamp gives an empty set without querying.
            if (code.IsEmpty() || timestamp.IsEmpty()) return new TextSet(false);
            var name1 = typeof(One.GalvevexSCADA.LorvoRio.Scada2_CommonHistoryData).Table();
            var values = new TextSet(false);
            var sql = $"select address, data from {name1} where equipmentcode = '{Escape(code)}' and [timestamp] = '{Escape(timestamp)}' ";
            using (var result = scada.Query(sql))
            {
                int rows = result.Rows;
                for (int row = 0; row < rows; row++)
                {
                    var address = result.Text(row, 0);
                    var data = result.Text(row, 1);
                    if (false == address.IsEmpty() && false == data.IsEmpty())
                    {
                        // Rows with an empty address or data are skipped, and if an address
                        // repeats, the later row overwrites the earlier one.
                        values[address] = data;
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Maps each equipment code to its name; a null query result gives an empty map, and a
        /// repeated code keeps the name read last.
        /// </summary>
        TextSet Names(IDbClient scada)
        {
            var sql = "select * from FMM_Equipment";
            var equipment = scada.Query<One.GalvevexSCADA.LorvoRio.FMM_Equipment>(sql);
            var names = new TextSet(false);
            if (equipment != null)
            {
                foreach (var item in equipment)
                {
                    names[item.Code] = item.Name;
                }
            }
            return names;
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL string; null is
        /// returned unchanged.
        /// </summary>
        static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
