/*
 * Integration tests that run one job from each group of the MesReport cron program against MariaDB
 * and check the rows it leaves in the report or Level2 tables. Use must come first in each test:
 * it writes a copy of One.json with the site profile, initializes OneProgram from it and creates
 * the tables, so later GetSource calls reach the configured databases. Each test then clears the
 * rows it owns, seeds source rows through Run, constructs the job so that it runs, and reads the
 * result back through Read. The tests share the databases, the per-profile config files, the
 * static Now, and process-wide settings (the TZ variable and the Variables store), which is why
 * the class sits in the OneProgram collection.
 */
using Apewer.Source;
using One;
using One.MesLevel2;
using One.MesReport;
using One.MesReport.Cron;
using One.MesReport.Cron.Device;
using One.MesReport.Cron.EapSync;
using One.MesReport.Cron.Level2;
using One.MesReport.Cron.NormetoSync;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace Tests
{
    /// <summary>One job of each MesReport.Cron job group, run through its constructor on rows put into MariaDB.</summary>
    [Collection("OneProgram")]
    public class CronJobTests
    {
        /// <summary>
        /// Taken once for the whole class, so seeded timestamps and the expected shift or date in a
        /// test all come from the same instant.
        /// </summary>
        static readonly DateTime Now = DateTime.Now;

        /// <summary>Loads the tests' One.json under a profile (many jobs run only for their site) and creates the tables.</summary>
        static void Use(string profile)
        {
            // One config file per profile, so switching profiles between tests never edits the
            // shared One.json.
            var file = "MesReport.Cron." + profile + ".json";
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "One/One.json"));
            // The replacement matches the exact text "profile": "test"; if One.json spells it with
            // other spacing, the copy keeps the test profile.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, file), json.Replace("\"profile\": \"test\"", "\"profile\": \"" + profile + "\""));
            // Must run before any GetSource call, because the sources come from this config.
            OneProgram.Initialize(file);
            // Keys are the source names passed to GetSource; values name the SQL script under db,
            // so the eap source is built from eap_app.sql.
            var schemas = new Dictionary<string, string> { { "mes_main", "mes_main" }, { "mes_level2_iface", "mes_level2_iface" }, { "eap", "eap_app" }, { "GalvevexSCADA", "GalvevexSCADA" }, { "GalvevexLaminator", "GalvevexLaminator" } };
            foreach (var schema in schemas)
            {
                using (var db = OneProgram.GetSource(schema.Key))
                {
                    var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", schema.Value + ".sql"));
                    // The scripts are split on a semicolon followed by a newline, and only chunks
                    // containing CREATE TABLE are executed, so other statements in the scripts
                    // never run. A failing statement is reported with its own text.
                    foreach (var statement in text.Split(";\n").Where(x => x.Contains("CREATE TABLE"))) Assert.True(db.Execute(statement).Success, statement);
                }
            }
            // Runs after the tables exist, and with the profile just initialized.
            OneSources.InitMesReport();
            OneSources.InitMesLevel2();
        }

        static void Run(string source, string sql, params object[] values)
        {
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < values.Length; i++) parameters.Add("@p" + i, values[i]);
            using (var db = OneProgram.GetSource(source))
            {
                var execute = db.Execute(sql, parameters);
                Assert.True(execute.Success, execute.Message);
            }
        }

        /// <summary>
        /// Maps every row of the query to T on its own connection and returns them as an array.
        /// </summary>
        static T[] Read<T>(string source, string sql) where T : class, new()
        {
            using (var db = OneProgram.GetSource(source)) return db.Query<T>(sql);
        }

        /// <summary>
        /// Tordedor welder board: one real-time stringer row must become one shift row for the
        /// current shift.
        /// </summary>
        [Fact]
        public void WelderBoardSumsTheShiftOfEachStringer()
        {
            // The tordedor profile is needed because this board runs only for that site.
            Use("tordedor");
            Run("GalvevexSCADA", "delete from XNStringer_IIoT_RealData");
            // Run is 1, output 120 with 3 bad, front heating 180 and back heating 195.
            Run("GalvevexSCADA", "insert into XNStringer_IIoT_RealData (EquipmentCode, EquipmentName, LastModificationTime, A_Front_Heating_Temp, A_Back_Heating_Temp, Run, TotalNumber, BadNumber) values ('XN01', '串焊机 01', @p0, 180, 195, 1, 120, 3)", Now);
            // Clearing the report row first lets Single below fail if the job writes a duplicate.
            Run("mes_report", "delete from welding_shiftly_info where _device_code = 'XN01'");

            // The job does its work in the constructor; the instance itself is not used.
            new 焊接机看板_tordedor();

            var info = Read<WeldingShiftlyInfo>("mes_report", "select * from welding_shiftly_info where _device_code = 'XN01'").Single();
            // The expected heating temperature is 195, the back value of the seeded row, and Run =
            // 1 is expected to give the status colour green.
            Assert.Equal((Period.Shift(Now).shiftName, 120L, 3L, 195d, "green"), (info.Shift, info.Yield, info.Bad, info.AHeatingTemp, info.StatusColor));
        }

        /// <summary>
        /// Telratra board in the night shift, with the local clock moved through TZ.
        /// </summary>
        [Fact]
        public void TelratraWelderBoardSumsTheNightShiftBeforeMidnight()
        {
            // The local clock is set (through TZ) to 22:00-22:59, in the night shift (20:00 to 08:00).
            var offset = (22 - DateTime.UtcNow.Hour + 36) % 24 - 12;
            // The current TZ is kept so the finally block can put it back.
            var tz = Environment.GetEnvironmentVariable("TZ");
            // Etc/GMT names carry the inverted POSIX sign: an offset of +8 gives Etc/GMT-8, which
            // is UTC+8. Example: at UTC 14:xx the offset is (22-14+36)%24-12 = 8, so local time is
            // 22:xx; at UTC 02:xx it is (56%24)-12 = -4, giving Etc/GMT+4. The offset always lies
            // between -12 and +11.
            Environment.SetEnvironmentVariable("TZ", offset == 0 ? "Etc/GMT" : offset > 0 ? "Etc/GMT-" + offset : "Etc/GMT+" + -offset);
            // Cached zone data is dropped so the next local-time conversion reads the new TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                Use("telratra");
                // Taken after the TZ change, so it falls between 22:00 and 22:59 local time.
                var now = DateTime.Now;
                Run("GalvevexSCADA", "delete from Scada2_CommonHistoryData where EquipmentCode = 'TL01'");
                // Hourly output of hours 19, 20 and 21 (ZR700+h and ZR724+h) and the production time of hour 20 (ZR871) in the latest snapshot.
                Run("GalvevexSCADA", "insert into Scada2_CommonHistoryData (EquipmentCode, CreationTime, ReadTime, Timestamp, Address, Data) values ('TL01', @p0, @p0, @p1, 'ZR719', '77'), ('TL01', @p0, @p0, @p1, 'ZR720', '30'), ('TL01', @p0, @p0, @p1, 'ZR744', '5'), ('TL01', @p0, @p0, @p1, 'ZR721', '40'), ('TL01', @p0, @p0, @p1, 'ZR871', '600')", now.AddSeconds(-1), now.AddSeconds(-1).ToString("yyyyMMddHHmmssfff"));
                // The expected yield of 75 is 30 + 5 + 40, the hour-20 and hour-21 outputs; the 77
                // of hour 19 lies before the 20:00 shift start and is not counted. The row is
                // stamped one second before now in yyyyMMddHHmmssfff form.
                Run("mes_report", "delete from welding_shiftly_info where _device_code = 'TL01'");

                new 焊接机看板_telratra();

                var info = Read<WeldingShiftlyInfo>("mes_report", "select * from welding_shiftly_info where _device_code = 'TL01'").Single();
                Assert.Equal(("夜班", 75L, 600d), (info.Shift, info.Yield, info.DurationShengchan));
            }
            finally
            {
                // Restored in finally so later tests see the original clock even when an assertion
                // here fails.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>
        /// Defects are counted per production day, not per calendar day.
        /// </summary>
        [Fact]
        public void DailyDefectsCountEachProductionDay()
        {
            Use("test");
            // Yesterday at midnight; the seeded defects are placed relative to it.
            var day = Now.AddDays(-1).Date;
            // Each fixture row is deleted by its fixed key before being inserted, so the test can
            // run again against the same database.
            Run("mes_main", "delete from defects where serial_nbr like 'DD-%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'DD-N60'");
            Run("mes_main", "delete from config_defect_type where defect_type_id = 9901");
            Run("mes_main", "delete from config_defect_group where defect_group_id = 9901");
            Run("mes_main", "delete from df_processes where process_code = 'N60'");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, process_code, area_code, line_id) values ('DD-N60', 'N60 全检', 'N60', '1', '101')");
            Run("mes_main", "insert into config_defect_group (defect_group_id, defect_group_desc, active_flag) values (9901, '外观', 1)");
            Run("mes_main", "insert into config_defect_type (defect_type_id, defect_type_desc, defect_group_id) values (9901, '隐裂', 9901)");
            Run("mes_main", "insert into df_processes (process_code, descriptions) values ('N60', '全检')");
            // 10:00 on the previous day and 07:00 today both fall in the previous production day.
            Run("mes_main", "insert into defects (serial_nbr, wks_id, defect_type_id, create_date) values ('DD-1', 'DD-N60', 9901, @p0), ('DD-2', 'DD-N60', 9901, @p1)", day.AddHours(10), day.AddHours(31));
            Run("mes_report", "delete from daily_defects_record where _defect_type_desc = '隐裂'");

            new 每日各不良数量统计();

            var records = Read<DailyDefectsRecord>("mes_report", "select * from daily_defects_record where _defect_type_desc = '隐裂'");
            // The record is found by its date written as yyyy-MM-dd.
            var record = records.Single(x => x.Date == day.ToString("yyyy-MM-dd"));
            Assert.Equal(("N60", 2L, "外观"), (record.ProcessCode, record.Qty, record.DefectGroupDesc));
        }

        /// <summary>
        /// Workshop board: station visits of a work order's modules are counted per process under
        /// its sale order.
        /// </summary>
        [Fact]
        public void WorkshopBoardCountsTheSaleOrderPerProcess()
        {
            Use("test");
            // The visits are dated five minutes after this shift's start, so they fall inside the
            // current shift.
            var shift = Period.Shift(Now);
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'WB-%'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'WB-%'");
            Run("mes_main", "delete from wo_mfg where workorder = 'WB-WO'");
            Run("mes_main", "delete from config_workstation where wks_id = 'WB-M10'");
            Run("mes_main", "delete from df_areas where area_code = '77'");
            Run("mes_main", "delete from df_lines where line_id = '7701'");
            // An area and a line of its own give the expected line code and description.
            Run("mes_main", "insert into df_areas (area_code, descriptions, active_flag) values ('77', '七车间', 1)");
            Run("mes_main", "insert into df_lines (line_id, area_code, descriptions) values ('7701', '77', '7701 线')");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, process_code, area_code, line_id) values ('WB-M10', '串焊', 'M10', '77', '7701')");
            Run("mes_main", "insert into wo_mfg (workorder, sale_order, create_date) values ('WB-WO', 'WB-SO', @p0)", Now);
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WB-1', 'WB-WO'), ('WB-2', 'WB-WO')");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('WB-1', 'WB-M10', @p0), ('WB-2', 'WB-M10', @p0)", shift.BeginDateTime.AddMinutes(5));
            Run("mes_report", "delete from salesOrderInfo where saleOrder = 'WB-SO'");

            new 车间作业实时看板();

            var info = Read<salesOrderInfo>("mes_report", "select * from salesOrderInfo where saleOrder = 'WB-SO'").Single();
            // Both modules visit the M10 station in this shift, so the process total and the shift
            // count are both 2.
            Assert.Equal(("7701", "7701 线", 2L, 2L), (info.lineCode, info.lineDesc, info.M10All, info.M10));
        }

        /// <summary>
        /// Valbenex CTM summary for January 2022, built from two IV tests of one work order.
        /// </summary>
        [Fact]
        public void CtmMonthlyTheoryPowerIsTheCellPowerOfHalfTheCells()
        {
            // The theory power is half of cell_qty times the cell power attribute: 144 / 2 * 8 =
            // 576.
            Use("valbenex");
            Run("mes_main", "delete from wo_mfg where workorder = 'CT-WO'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'CT-%'");
            Run("mes_level2_iface", "delete from iv where serial_nbr like 'CT-%'");
            Run("mes_main", "delete from trace_componnet_lot where serial_nbr like 'CT-%'");
            Run("mes_main", "delete from config_mat_cell_attr where part_nbr = 'CT-CELL'");
            Run("mes_main", "insert into wo_mfg (workorder, sale_order, cell_qty) values ('CT-WO', 'CT-SO', '144')");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder, power_grade) values ('CT-1', 'CT-WO', '570'), ('CT-2', 'CT-WO', '570')");
            // Both tests fall in January 2022, which selects the summary row read below.
            Run("mes_level2_iface", "insert into iv (serial_nbr, pmax, wks_visit_date) values ('CT-1', 570.2, '2022-01-10 10:00'), ('CT-2', 574.6, '2022-01-11 10:00')");
            Run("mes_main", "insert into trace_componnet_lot (serial_nbr, part_type, part_nbr, lot_nbr) values ('CT-1', 'CELL', 'CT-CELL', 'CT-LOT'), ('CT-2', 'CELL', 'CT-CELL', 'CT-LOT')");
            Run("mes_main", "insert into config_mat_cell_attr (part_nbr, lot_nbr, attr_code, attr_value) values ('CT-CELL', 'CT-LOT', 'cell_uop', '8')");

            new CTM月度汇总_瞩日();

            var summary = Read<CtmMonthly>("mes_report", "select * from ctm_monthly where _year = 2022 and _month = 1 and WoCode = 'CT-WO'").Single();
            // CTM is the mean pmax over the theory power: (570.2 + 574.6) / 2 = 572.4, and 572.4 /
            // 576 = 0.99375, expected as 0.9938.
            Assert.Equal((576d, 0.9938), (summary.TheoryPower, summary.CTM));
        }

        /// <summary>
        /// Stacked welder sync from EAP readings, where ProductionRate is a running count.
        /// </summary>
        [Fact]
        public void OverWelderSyncWalksPastAStopAndEndsOnceCaughtUp()
        {
            Use("test");
            // A fixed hour makes the hourly buckets independent of the clock.
            var hour = new DateTime(2031, 1, 1, 10, 0, 0);
            Run("eap", "delete from OverWelder");
            Run("mes_report", "delete from atwdhj");
            // The machine stands still at 12:00 and 13:00. The last reading counts nothing (rate 0), so it is never copied and the next run starts from its hour again.
            Run("eap", "insert into OverWelder (Id, EquipmentCode, CreateTime, MachineState, ProductionRate) values (1, 'ATW-01', @p0, 1, 100), (2, 'ATW-01', @p1, 1, 160), (3, 'ATW-01', @p2, 1, 250), (4, 'ATW-01', @p3, 1, 400), (5, 'ATW-01', @p4, 2, 0)", hour.AddMinutes(10), hour.AddMinutes(50), hour.AddMinutes(110), hour.AddMinutes(250), hour.AddMinutes(255));

            // Run on a task so that a sync that keeps looping fails the test after 30 seconds
            // instead of hanging it.
            var sync = System.Threading.Tasks.Task.Run(() => new 奥特维叠焊机());

            Assert.True(sync.Wait(TimeSpan.FromSeconds(30)), "奥特维叠焊机 still syncing after 30 s.");
            // Hour 10 takes its last reading, 160; hour 11 takes 250 - 160 = 90; hours 12 and 13
            // have no rows and add nothing; hour 14 takes 400 - 250 = 150.
            Assert.Equal(new[] { (10, 160L), (11, 90L), (14, 150L) }, Read<ATWDHJ>("mes_report", "select * from atwdhj").Select(x => (x.Hour, x.Yield)).OrderBy(x => x).ToArray());
        }

        /// <summary>
        /// SCADA equipment types are copied into device_type with their source table name.
        /// </summary>
        [Fact]
        public void ScadaDeviceTypesAreKeptInTheReport()
        {
            Use("test");
            Run("GalvevexSCADA", "delete from FMM_EquipmentType where Code = 'ST-ATW'");
            Run("GalvevexSCADA", "insert into FMM_EquipmentType (Id, Code, Name) values (71, 'ST-ATW', '奥特维串焊机')");
            Run("mes_report", "delete from device_type where code = 'ST-ATW'");

            new 设备类型();

            var type = Read<DeviceType>("mes_report", "select * from device_type where code = 'ST-ATW'").Single();
            // The report ID is the Id of the SCADA row, 71.
            Assert.Equal(("FMM_EquipmentType", "奥特维串焊机", 71L), (type.Source, type.Caption, type.ID));
        }

        /// <summary>
        /// EAP device types: a second run after the caption changes must update the row, not add
        /// one.
        /// </summary>
        [Fact]
        public void EapDeviceTypesAreAddedThenUpdated()
        {
            Use("test");
            Run("eap", "delete from devicetype where code = 'ET-LAM'");
            Run("eap", "insert into devicetype (id, code, caption, company) values (72, 'ET-LAM', '层压机', '甲')");
            Run("mes_report", "delete from device_type where code = 'ET-LAM'");

            new EapDeviceType();
            Run("eap", "update devicetype set caption = '层压机二' where code = 'ET-LAM'");
            new EapDeviceType();

            // Single proves the second run wrote no second row for the code.
            var type = Read<DeviceType>("mes_report", "select * from device_type where code = 'ET-LAM'").Single();
            Assert.Equal(("EAP", "层压机二", "甲"), (type.Source, type.Caption, type.Company));
        }

        /// <summary>
        /// Meter readings within one clock hour are reduced to a minimum and a maximum.
        /// </summary>
        [Fact]
        public void MeterReadingsAreSummedPerHour()
        {
            Use("test");
            var hour = Now.Date.AddHours(Now.Hour);
            Run("eap", "delete from Power where EquipmentCode = 'EM-01'");
            // Two readings at :50 are 130 and 0; the expected minimum of 100 shows that the zero
            // reading is not taken as the minimum.
            Run("eap", "insert into Power (EquipmentCode, CreateTime, PowerVal, PowerUnit) values ('EM-01', @p0, 100, 'kWh'), ('EM-01', @p1, 130, 'kWh'), ('EM-01', @p1, 0, 'kWh')", hour.AddMinutes(5), hour.AddMinutes(50));
            Run("mes_report", "delete from energy_power where equipmentcode = 'EM-01'");

            new 电表数据();

            var power = Read<EnergyPower>("mes_report", "select * from energy_power where equipmentcode = 'EM-01'").Single();
            // The date is yyyy-MM-dd and the hour is written without padding, such as "9" for
            // 09:00.
            Assert.Equal((hour.ToString("yyyy-MM-dd"), hour.Hour.ToString(), 100d, 130d), (power.Date1, power.Time1, power.MinPower, power.MaxPower));
        }

        /// <summary>
        /// Curing scans and fixture resistance values are copied from EAP into Level2.
        /// </summary>
        [Fact]
        public void CuringAndResistanceRecordsAreCopiedToLevel2()
        {
            Use("test");
            // All four tables are emptied, so each read below can use Single.
            Run("eap", "delete from BarcodeTcp");
            Run("eap", "delete from ResistanceData");
            Run("mes_level2_iface", "delete from gh_trace");
            Run("mes_level2_iface", "delete from resistance");
            // Rows without equipment code or with an empty barcode are left out.
            Run("eap", "insert into BarcodeTcp (ID, Barcode, Line, EquipmentCode, CreateTime) values (5, ' GH-SN1 ', 'L1', 'GH01', @p0), (6, 'GH-SN2', 'L1', '', @p0), (7, '', 'L1', 'GH01', @p0)", Now);
            Run("eap", "insert into ResistanceData (ID, Barcode, ResistanceVal, EquipmentCode, CreateTime) values (5, 'RS-SN1', '0.8', 'RS01', @p0), (6, '', '0.9', 'RS01', @p0)", Now);

            new 固化记录();
            new 工装电阻数据记录();

            var trace = Read<GHTrace>("mes_level2_iface", "select * from gh_trace").Single();
            // The barcode is expected trimmed of its spaces, and the EAP ID 5 is kept.
            Assert.Equal(("GH-SN1", 5L, "GH01"), (trace.Barcode, trace.ID, trace.EquipmentCode));
            Assert.Equal("RS-SN1", Read<Resistance>("mes_level2_iface", "select * from resistance").Single().Barcode);
        }

        /// <summary>
        /// Laminator board: the real-time row of each cavity fills its own half of the shift row.
        /// </summary>
        [Fact]
        public void LaminatorBoardFillsBothCavities()
        {
            Use("tordedor");
            Run("GalvevexLaminator", "delete from Shift");
            Run("GalvevexLaminator", "delete from LaminatorRealData");
            // One shift from 00:00 to 00:00 that crosses midnight, so any seeded time falls in it.
            Run("GalvevexLaminator", "insert into Shift (ShiftValue, StartTime, EndTime, IsOverday) values ('全天', '00:00', '00:00', '1')");
            Run("GalvevexLaminator", "insert into LaminatorRealData (EquipmentCode, Cavity, Status, PhaseTime, TemperatureSettingValue) values ('LB01', '1', '2', @p0, '140'), ('LB01', '2', '3', @p0, '150')", Now.AddMinutes(30));
            Run("mes_report", "delete from laminator_shiftly_info where _device = 'LB01'");

            new 层压机看板();

            var info = Read<LaminatorShiftlyInfo>("mes_report", "select * from laminator_shiftly_info where _device = 'LB01'").Single();
            // Cavity 1 is expected in the B1 fields and cavity 2 in the B2 fields.
            Assert.Equal(("2", 140d, "3", 150d), (info.B1Status, info.B1Temp, info.B2Status, info.B2Temp));
        }

        /// <summary>
        /// With no EL record at all, the yearly first-pass rate job writes nothing.
        /// </summary>
        [Fact]
        public void OnceARateWaitsForTheFirstElRecord()
        {
            Use("test");
            Run("mes_report", "delete from once_arate_record");
            Run("mes_level2_iface", "delete from el");

            new RunOnceARateAllyear();

            Assert.Empty(Read<OnceARateRecord>("mes_report", "select * from once_arate_record"));
        }

        /// <summary>
        /// With no stored status for the laminator store, the job builds the timeline from the
        /// history rows.
        /// </summary>
        [Fact]
        public void LaminatorStatusOfANewSiteStartsItsTimeline()
        {
            Use("test");
            var hour = Now.Date.AddHours(Now.Hour);
            Run("mes_report", "delete from device_status where _store = 'GalvevexLaminator'");
            Run("GalvevexLaminator", "delete from LaminatorHistoryData");
            // Run two hours ago and Stop one hour ago, both on cavity 1.
            Run("GalvevexLaminator", "insert into LaminatorHistoryData (EquipmentCode, Cavity, Status, CreateTime) values ('LS01', '1', 'Run', @p0), ('LS01', '1', 'Stop', @p1)", hour.AddHours(-2), hour.AddHours(-1));

            new 设备状态_一车间层压机();

            var statuses = Read<DeviceStatus>("mes_report", "select * from device_status where _store = 'GalvevexLaminator' order by _begin");
            // Read in _begin order, the rows must follow the history, with the cavity as the side.
            Assert.Equal(new[] { ("LS01", "1", "Run"), ("LS01", "1", "Stop") }, statuses.Select(x => (x.Code, x.Side, x.Status)).ToArray());
        }

        // One contact and one module of a work order, in process for 30 hours, for the WIP mail jobs.
        static void AddWipContactAndModule()
        {
            Run("mes_report", "delete from email_contact");
            // Insert returns an error text; null or empty means the contact was stored.
            using (var report = OneProgram.GetSource("mes_report")) Assert.True(string.IsNullOrEmpty(report.Insert(new EmailContact { Address = "wip@127.0.0.1", Nick = "车间" })));
            Run("mes_main", "delete from wo_mfg where workorder = 'WP-WO'");
            Run("mes_main", "delete from assembly_status where serial_nbr = 'WP-1'");
            Run("mes_main", "insert into wo_mfg (workorder, create_date) values ('WP-WO', @p0)", Now);
            // Serial status P and a create date 30 hours back.
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder, serial_status, create_date) values ('WP-1', 'WP-WO', 'P', @p0)", Now.AddHours(-30));
        }

        /// <summary>
        /// The day-shift WIP job mails its report to each stored contact through a local SMTP
        /// server.
        /// </summary>
        [Fact]
        public void WipReportIsMailedToTheContacts()
        {
            Use("test");
            // Port 0 lets the server take a free port, read back through smtp.Port, and each run
            // stores its mail under a new folder.
            using (var smtp = SmtpServer.Program.Start(0, Path.Combine(AppContext.BaseDirectory, "mail-" + Guid.NewGuid().ToString("n"))))
            {
                // Only this first Set is checked; a null result is what the test expects back.
                Assert.Null(Variables.Set("email-push-sender-address", "report@127.0.0.1"));
                Variables.Set("email-push-sender-nick", "报表");
                Variables.Set("email-push-smtp-address", "127.0.0.1:" + smtp.Port);
                AddWipContactAndModule();

                // The job type is looked up by name and created with nonPublic set to true, so its
                // constructor runs even when it is not public.
                Activator.CreateInstance(typeof(One.MesReport.Cron.Program).Assembly.GetType("One.MesReport.Cron.Push.车间生产在制明细推送_白班"), true);

                // Exactly one message must arrive, addressed to the contact and carrying an
                // application/octet-stream part.
                var mail = smtp.Messages.Single();
                Assert.Contains("X-Envelope-To: wip@127.0.0.1", mail);
                Assert.Contains("application/octet-stream", mail);
            }
        }

        /// <summary>
        /// Selvetia sends through a host and a separate port variable, not host:port.
        /// </summary>
        [Fact]
        public void WipReportIsMailedThroughTheSmtpPortVariable()
        {
            Use("selvetia");
            using (var smtp = SmtpServer.Program.Start(0, Path.Combine(AppContext.BaseDirectory, "mail-" + Guid.NewGuid().ToString("n"))))
            {
                try
                {
                    Variables.Set("email-push-sender-address", "report@127.0.0.1");
                    // The host is given without a port, so the port can only come from
                    // email-push-smtp-port.
                    Variables.Set("email-push-smtp-address", "127.0.0.1");
                    Variables.Set("email-push-smtp-port", smtp.Port.ToString());
                    AddWipContactAndModule();

                    foreach (var job in new[] { "车间生产在制明细推送_白班", "车间生产在制明细推送_夜班" })
                        Activator.CreateInstance(typeof(One.MesReport.Cron.Program).Assembly.GetType("One.MesReport.Cron.Push." + job), true);

                    // The day and night jobs each send one message.
                    Assert.Equal(2, smtp.Messages.Length);
                }
                finally { Variables.Set("email-push-smtp-port", ""); }
            }
        }

        /// <summary>
        /// Laminator records are copied into Level2 history with the lot number trimmed.
        /// </summary>
        [Fact]
        public void LaminatorRecordsAreCopiedToTheHistory()
        {
            Use("test");
            Run("GalvevexLaminator", "delete from LaminatorData");
            Run("mes_level2_iface", "delete from laminate_hist");
            // Record 11 has a padded lot number; record 12 has the lot A:1.
            Run("GalvevexLaminator", "insert into LaminatorData (ID, LotNumber, EquipmentCode, CavityNo, LaminatePhase, PhaseTime, Position, TemperatureSettingValue) values (11, ' LH-SN001 ', 'LAM01', '2', 'OUT', @p0, '3', '145'), (12, 'A:1', 'LAM01', '1', 'OUT', @p0, '1', '145')", Now);

            new 层压记录历史();

            var history = Read<LaminateHistory>("mes_level2_iface", "select * from laminate_hist").Single();
            // Only record 11 is expected, with AreaNo 1 for position 3, cavity "2", and its source
            // ID.
            Assert.Equal(("LH-SN001", 1, "2", "145", 11L), (history.LotNumber, history.AreaNo, history.Cavity, history.TemperatureSettingValue, history.ID));
        }

        // A bulk copy of 30 lots that the server refuses one of keeps the lots' old rows: the row-by-row pass (ignoreError) updates them and skips the refused one.
        [Fact]
        public void LaminatorLotsKeepTheirOldRowWhenTheBulkCopyFails()
        {
            Use("test");
            // A constraint left behind by an interrupted run is dropped before the fixture is set
            // up.
            Run("mes_level2_iface", "alter table laminate drop constraint if exists lb_refused");
            Run("mes_level2_iface", "delete from laminate where lotnumber like 'LB-%'");
            // The existing row for LB-00 has the key lb-old and id 5.
            Run("mes_level2_iface", "insert into laminate (_key, _flag, id, areano, lotnumber) values ('lb-old', 1, 5, 1, 'LB-00')");
            // IDs 100 to 129; lots LB-00 to LB-28, and LB-BAD for the last one.
            var records = Enumerable.Range(0, 30).Select(i => new One.Laminator.LaminatorData { ID = 100 + i, LotNumber = i < 29 ? "LB-" + i.ToString("00") : "LB-BAD" }).ToArray();
            // The check constraint makes the server refuse the LB-BAD row and so fail the bulk
            // copy.
            Run("mes_level2_iface", "alter table laminate add constraint lb_refused check (lotnumber <> 'LB-BAD')");
            try
            {
                using (var level2 = OneProgram.GetSource("mes_level2_iface"))
                    typeof(LaminatorDataSync<Laminate>).GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(RuntimeHelpers.GetUninitializedObject(typeof(层压记录)), new object[] { level2, records, 1, true, true });
            }
            finally { Run("mes_level2_iface", "alter table laminate drop constraint lb_refused"); }

            var rows = Read<Laminate>("mes_level2_iface", "select * from laminate where lotnumber like 'LB-%' order by id");
            // 29 rows: every lot except LB-BAD. Ordered by id, the first is LB-00, now id 100,
            // still under its old key lb-old.
            Assert.Equal((29, "lb-old", 100L), (rows.Length, rows[0].Key, rows[0].ID));
        }

        /// <summary>
        /// SCADA state log entries are summed into hourly running seconds.
        /// </summary>
        [Fact]
        public void ScadaStatesAreSummedPerHour()
        {
            Use("test");
            // The start of the clock hour two hours back.
            var hour = Now.Date.AddHours(Now.Hour).AddHours(-2);
            Run("GalvevexSCADA", "delete from scada2_equipmentstatelog");
            Run("GalvevexSCADA", "delete from FMM_EquipmentState where Id = 92");
            Run("GalvevexSCADA", "delete from FMM_Equipment where Code = 'NS-01'");
            Run("GalvevexSCADA", "insert into FMM_Equipment (Id, Code, Name) values (91, 'NS-01', '串焊机 NS-01')");
            Run("GalvevexSCADA", "insert into FMM_EquipmentState (Id, StateType, Code, Name) values (92, 1, 'Run', '运行')");
            // Running from :10 to :40 is 30 minutes, or 1800 seconds, in that hour.
            Run("GalvevexSCADA", "insert into scada2_equipmentstatelog (Id, EquipmentId, FromEquipmentStateId, StartTime, EndTime) values (1, 91, 92, @p0, @p1)", hour.AddMinutes(10), hour.AddMinutes(40));
            Run("mes_report", "delete from device_status_hourly");

            new 每小时设备状态();

            var status = Read<DeviceStatusHourly>("mes_report", "select * from device_status_hourly where code = 'NS-01'").Single();
            // Begin is the hour start converted by ClockUtility.Stamp.
            Assert.Equal((Apewer.ClockUtility.Stamp(hour), 1800d), (status.Begin, status.Running));
        }

        /// <summary>
        /// Lianpeng stacked welder: each hour reads its own counter column.
        /// </summary>
        [Fact]
        public void StackWelderHoursTakeTheLastReadingOfTheHour()
        {
            Use("test");
            var hour = Now.Date.AddHours(Now.Hour);
            // The column is D followed by 26000 + hour * 10; at 14:00 it is D26140.
            var counter = "D" + (26000 + hour.Hour * 10);
            Run("GalvevexSCADA", "delete from Scada2_LBHLH_Data");
            Run("GalvevexSCADA", "delete from FMM_Equipment where Code = 'LP-01'");
            Run("GalvevexSCADA", "insert into FMM_Equipment (Id, Code, Name) values (81, 'LP-01', '叠焊机 01')");
            // D19300 = 1 is expected to show as 自动; the counter is read at :05 as 40 and at :30 as
            // 55.
            Run("GalvevexSCADA", "insert into Scada2_LBHLH_Data (EquipmentCode, ReadTime, D19300, " + counter + ") values ('LP-01', @p0, 1, 40), ('LP-01', @p1, 1, 55)", hour.AddMinutes(5), hour.AddMinutes(30));
            Run("mes_report", "delete from lbhlh");

            new 联鹏叠焊机();

            var record = Read<LBHLH>("mes_report", "select * from lbhlh where _code = 'LP-01'").Single();
            // The hour takes its later reading, 55, and the name from FMM_Equipment.
            Assert.Equal(("叠焊机 01", "自动", 55), (record.Name, record.StatusName, record.Yield));
        }

        /// <summary>
        /// The same job must continue past an hour with no readings.
        /// </summary>
        [Fact]
        public void StackWelderSyncWalksPastAnEmptyHour()
        {
            Use("test");
            var hour = new DateTime(2031, 1, 1, 10, 0, 0);
            Run("GalvevexSCADA", "delete from Scada2_LBHLH_Data");
            Run("mes_report", "delete from lbhlh");
            // Nothing is read at 11:00.
            Run("GalvevexSCADA", "insert into Scada2_LBHLH_Data (EquipmentCode, ReadTime, D19300, D26100, D26120) values ('LP-02', @p0, 1, 40, 0), ('LP-02', @p1, 1, 40, 25)", hour.AddMinutes(5), hour.AddMinutes(125));

            new 联鹏叠焊机();

            // The missing hour 11 yields no row and does not stop the walk to hour 12.
            Assert.Equal(new[] { (10, 40), (12, 25) }, Read<LBHLH>("mes_report", "select * from lbhlh").Select(x => (x.Hour, x.Yield)).OrderBy(x => x).ToArray());
        }

        /// <summary>
        /// Telvofen stacked welder: hourly yield from a running count with an idle hour in between.
        /// </summary>
        [Fact]
        public void OverlapHourTakesTheLastStoredReadingBeforeAnIdleHour()
        {
            Use("telvofen");
            // Three hours back; when the current hour is below 3, AddHours steps back into the
            // previous day.
            var hour = Now.Date.AddHours(Now.Hour - 3);
            Run("eap", "delete from OverWelder");
            Run("mes_report", "delete from overlap_hourly_yield");
            // The machine stands still the hour after the first.
            Run("eap", "insert into OverWelder (Id, EquipmentCode, CreateTime, ProductionRate) values (1, 'OW-01', @p0, 100), (2, 'OW-01', @p1, 130), (3, 'OW-01', @p2, 150), (4, 'OW-01', @p3, 170)", hour.AddMinutes(10), hour.AddMinutes(40), hour.AddMinutes(130), hour.AddMinutes(160));

            new 晶旭叠焊机();

            // The first hour yields 130; the third yields 170 - 130 = 40, measured from the last
            // reading stored before the idle hour.
            Assert.Equal(new[] { 130L, 40L }, Read<OverlapHourlyYield>("mes_report", "select * from overlap_hourly_yield order by latest_create_time").Select(x => x.YieldOk).ToArray());
        }

        /// <summary>
        /// Stringer hourly info from a running-time counter that counts on through the shift.
        /// </summary>
        [Fact]
        public void StringerHourTakesTheRunningTimeOfThatHour()
        {
            Use("valbenex");
            // The previous clock hour; the readings lie 30 minutes before and after its start.
            var hour = Now.Date.AddHours(Now.Hour - 1);
            Run("GalvevexSCADA", "delete from FMM_Equipment where Code = 'XD-01'");
            Run("GalvevexSCADA", "delete from FMM_EquipmentType where Id = 61");
            Run("GalvevexSCADA", "delete from Scada2_CommonHistoryData where EquipmentCode = 'XD-01'");
            Run("GalvevexSCADA", "insert into FMM_EquipmentType (Id, Code, Name) values (61, 'XDStringer', '串焊机')");
            Run("GalvevexSCADA", "insert into FMM_Equipment (Id, Code, Name, EquipmentTypeId) values (62, 'XD-01', '串焊机 01', 61)");
            // The running time counts on through the shift: 1000 s an hour before, 2800 s now.
            Run("GalvevexSCADA", "insert into Scada2_CommonHistoryData (EquipmentCode, ReadTime, Address, Data) values ('XD-01', @p0, 'D6068', '1000'), ('XD-01', @p1, 'D6068', '2800')", hour.AddMinutes(-30), hour.AddMinutes(30));
            Run("mes_report", "delete from device_hourly_info where device_code = 'XD-01'");

            new 每小时信息();

            var info = Read<DeviceHourlyInfo>("mes_report", "select * from device_hourly_info where device_code = 'XD-01'").Single(x => x.Begin == Apewer.ClockUtility.Stamp(hour));
            // Running is 2800 - 1000 = 1800 and the accumulated value is the latest reading, 2800;
            // the row is chosen by its Begin stamp.
            Assert.Equal((1800d, 2800d), (info.Running, info.RunningAccum));
        }

        /// <summary>
        /// Scanner sync must read on past a page in which no row is kept.
        /// </summary>
        [Fact]
        public void ScannerSyncReadsPastAPageWithoutEquipment()
        {
            Use("test");
            Run("eap", "delete from DataBarcode");
            Run("mes_level2_iface", "delete from data_barcode");
            // A whole page (200 rows) without an equipment code, then one scan.
            Run("eap", "insert into DataBarcode (Id, Barcode1, EquipmentCode, CreateTime) select seq, 'B0', '', @p0 from seq_1_to_200", Now);
            Run("eap", "insert into DataBarcode (Id, Barcode1, EquipmentCode, CreateTime) values (201, 'KJ-SN1', 'KJ01', @p0)", Now);

            new 装框机扫码枪();

            // Only the scan with equipment KJ01 reaches Level2.
            Assert.Equal("KJ-SN1", Read<DataBarCode>("mes_level2_iface", "select * from data_barcode").Single().Barcode1);
        }

        /// <summary>
        /// Defects of the same process in two areas stay in separate records, and a second run adds
        /// none.
        /// </summary>
        [Fact]
        public void DailyDefectsKeepEachArea()
        {
            Use("test");
            var day = Now.AddDays(-1).Date;
            Run("mes_main", "delete from defects where serial_nbr like 'DA-%'");
            Run("mes_main", "delete from config_workstation where wks_id like 'DA-%'");
            Run("mes_main", "delete from config_defect_type where defect_type_id = 9902");
            Run("mes_main", "delete from config_defect_group where defect_group_id = 9902");
            Run("mes_main", "delete from df_processes where process_code = 'N60'");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, process_code, area_code, line_id) values ('DA-1', 'N60 一车间', 'N60', '1', '101'), ('DA-2', 'N60 二车间', 'N60', '2', '201')");
            Run("mes_main", "insert into config_defect_group (defect_group_id, defect_group_desc, active_flag) values (9902, '外观', 1)");
            Run("mes_main", "insert into config_defect_type (defect_type_id, defect_type_desc, defect_group_id) values (9902, '气泡', 9902)");
            Run("mes_main", "insert into df_processes (process_code, descriptions) values ('N60', '全检')");
            // Two defects at station DA-1 in area 1 and one at DA-2 in area 2.
            Run("mes_main", "insert into defects (serial_nbr, wks_id, defect_type_id, create_date) values ('DA-1', 'DA-1', 9902, @p0), ('DA-2', 'DA-1', 9902, @p0), ('DA-3', 'DA-2', 9902, @p0)", day.AddHours(10));
            Run("mes_report", "delete from daily_defects_record where _defect_type_desc = '气泡'");

            // The job runs twice; the expected result is still one record per area.
            new 每日各不良数量统计();
            new 每日各不良数量统计();

            var records = Read<DailyDefectsRecord>("mes_report", "select * from daily_defects_record where _defect_type_desc = '气泡'");
            // Area 1 counts 2 and area 2 counts 1.
            Assert.Equal(new[] { ("1", 2L), ("2", 1L) }, records.Select(x => (x.AreaCode, x.Qty)).OrderBy(x => x).ToArray());
        }

        /// <summary>
        /// An open EAP status is closed by the begin of the next status of the same device.
        /// </summary>
        [Fact]
        public void EapStatusIsClosedAtTheNextBegin()
        {
            Use("test");
            // Three hours back, written as a ClockUtility stamp.
            var begin = Apewer.ClockUtility.Stamp(Now.AddHours(-3));
            Run("mes_report", "delete from device_status where _store = 'EAP'");
            // As EapDeviceStatus stores them: no area and no side. Id 0 leaves them to the self-close.
            Run("mes_report", "insert into device_status (_key, _flag, _store, _factory, _code, _id, _status, _begin, _end) values ('ES-1', 1, 'EAP', 'test', 'ES-01', 0, '1', @p0, 0), ('ES-2', 1, 'EAP', 'test', 'ES-01', 0, '2', @p1, 0)", begin, begin + 600000);

            // Runs the closing job only; the statuses are seeded straight into the report.
            new EapDeviceStatusClose();

            var statuses = Read<DeviceStatus>("mes_report", "select * from device_status where _store = 'EAP' order by _begin");
            // The first row ends where the second begins; the second stays open.
            Assert.Equal(new[] { begin + 600000, 0L }, statuses.Select(x => x.End).ToArray());
        }

        /// <summary>
        /// One EL record leads to exactly one record, even after two runs.
        /// </summary>
        [Fact]
        public void OnceARateKeepsOnePlaceholderForAnEmptyPeriod()
        {
            Use("test");
            Run("mes_report", "delete from once_arate_record");
            Run("mes_level2_iface", "delete from el");
            // Adds el_grade to el_hist when the column does not exist yet.
            Run("mes_level2_iface", "alter table el_hist add column if not exists el_grade varchar(191)");
            Run("mes_level2_iface", "insert into el (serial_nbr, wks_visit_date) values ('OR-1', @p0)", Now);

            new RunOnceARateAllyear();
            // The second run must not add a second placeholder for the same period.
            new RunOnceARateAllyear();

            Assert.Single(Read<OnceARateRecord>("mes_report", "select * from once_arate_record"));
        }

        // A batch of states the report refuses ends the run and is copied whole at the next run; a later run adds none of them again.
        [Fact]
        public void ScadaStatesOfARefusedBatchAreCopiedAtTheNextRun()
        {
            Use("test");
            // A constraint left by an interrupted run is dropped first.
            Run("mes_report", "alter table device_status drop constraint if exists ss_refused");
            Run("mes_report", "delete from device_status where _store = 'GalvevexSCADA'");
            Run("GalvevexSCADA", "delete from scada2_equipmentstatelog");
            // 1001 log rows with Ids 1 to 1001.
            Run("GalvevexSCADA", "insert into scada2_equipmentstatelog (Id, StartTime, EndTime) select seq, @p0, @p0 from seq_1_to_1001", Now);
            // The report refuses the status whose _id is 5, so the batch holding it fails.
            Run("mes_report", "alter table device_status add constraint ss_refused check (_id <> '5')");
            // The run is limited to 30 seconds so a sync that keeps retrying fails the test
            // instead of hanging it, and the constraint is dropped whatever happens.
            try { Assert.True(System.Threading.Tasks.Task.Run(() => new ScadaStatus()).Wait(TimeSpan.FromSeconds(30)), "ScadaStatus still syncing after 30 s."); }
            finally { Run("mes_report", "alter table device_status drop constraint ss_refused"); }

            // Two runs without the constraint: the first copies the refused batch, the second must
            // copy nothing again.
            new ScadaStatus();
            new ScadaStatus();

            // Each of the 1001 log rows must appear once.
            Assert.Equal(1001, Read<DeviceStatus>("mes_report", "select * from device_status where _store = 'GalvevexSCADA'").Length);
        }
    }
}
