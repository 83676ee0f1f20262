/*
 * Integration tests that rebuild four MariaDB stores from SQL scripts, seed rows marked with an
 * RT- prefix, and check what the report services return for those rows. xUnit builds a new
 * instance for each test, so the constructor replays every script before each test. Each test
 * first deletes its own RT- rows and then inserts fresh ones, so a rerun against the same database
 * starts from the same state. The "OneProgram" collection keeps these tests from running in
 * parallel with other classes in that collection.
 */
using One;
using One.MesReport.Table;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The site report services (OneMesReport) as MesReport.Api's web API and OneMesGroupReport's templates call them, on rows put into MariaDB.</summary>
    [Collection("OneProgram")]
    public class ReportServiceTests
    {
        /// <summary>
        /// Loads the configuration first, then runs db/&lt;store&gt;.sql from the test output
        /// folder for each of the four stores in turn.
        /// </summary>
        public ReportServiceTests()
        {
            OneProgram.Initialize("MesReportApi/One.json");
            foreach (var store in new[] { "mes_auth", "mes_main", "mes_level2_iface", "mes_level4_iface" })
            {
                var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", store + ".sql"));
                // Splits on a semicolon followed by a newline, drops lines that begin with "--"
                // after trimming, and skips blank pieces. For example, "-- head\ncreate table t (a
                // int);\n" yields only "create table t (a int)", because the trailing empty piece
                // is skipped.
                foreach (var sql in text.Split(";\n").Select(x => string.Join("\n", x.Split('\n').Where(l => !l.TrimStart().StartsWith("--")))).Where(x => x.Trim().Length > 0)) Run(store, sql);
            }
        }

        static void Run(string store, string sql)
        {
            // Opens a new source for each statement and disposes it afterwards; the statement text
            // is the assertion message, so a failure shows which SQL did not succeed.
            using (var db = OneProgram.GetSource(store)) Assert.True(db.Execute(sql).Success, sql);
        }

        [Fact]
        public void DataQueryGivesOneRowWithTheLatestTestOfAModuleTestedTwice()
        {
            Run("mes_main", "delete from assembly_status where serial_nbr = 'RT-S1'");
            Run("mes_level2_iface", "delete from iv where serial_nbr = 'RT-S1'");
            Run("mes_main", "insert into assembly_status (serial_nbr, create_date) values ('RT-S1', '2031-07-01 08:00')");
            // Two tests of one serial, one hour apart: 548.1 at 10:00 and 551.3 at 11:00.
            Run("mes_level2_iface", "insert into iv (serial_nbr, pmax, wks_visit_date) values ('RT-S1', 548.1, '2031-07-01 10:00'), ('RT-S1', 551.3, '2031-07-01 11:00')");

            // No process code: the modules are chosen by their own filters, as OneMesGroupReport's 数据查询 does.
            using (var query = new 数据查询(OneSources.MesMain(true)))
            {
                // Only the serial list is filled; every other selection argument is null.
                var sets = query.Query(query.Serials(null, new[] { "RT-S1" }, null, null, null, null, null, null));
                // Expects exactly one row, carrying the 11:00 value.
                Assert.Equal("551.3", Convert.ToString(Assert.Single(sets)["测试功率"]));
            }
        }

        [Fact]
        public void LaminationBoardLeavesOutAMachineOfNoActiveArea()
        {
            Run("mes_main", "delete from config_workstation where wks_id = 'RT-N30'");
            // The workstation itself is active, but it points at area and line 'RT-NONE', which
            // this test never seeds, so only the area can exclude it.
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, process_code, area_code, line_id, active_flag) values ('RT-N30', 'RT层压机', 'N30', 'RT-NONE', 'RT-NONE', 1)");

            // The board is called with no arguments, and the machine is matched by its wks_desc.
            Assert.DoesNotContain(组件层压.LaminationReportRD(), x => x.机台 == "RT层压机");
        }

        [Fact]
        public void LaminationListKeepsTheDownVacuumOfEachCavity()
        {
            OneSources.InitMesLevel2();
            Run("mes_main", "delete from config_workstation where wks_id = 'RT-L01'");
            Run("mes_main", "delete from df_areas where area_code = 'RT-LA'");
            Run("mes_main", "delete from df_lines where line_id = 'RT-LL'");
            Run("mes_level2_iface", "delete from laminate where LotNumber = 'RT-LOT1'");
            Run("mes_level2_iface", "delete from laminate_hist where LotNumber = 'RT-LOT1'");
            // Links the equipment to an area and a line that are both active.
            Run("mes_main", "insert into config_workstation (wks_id, area_code, line_id) values ('RT-L01', 'RT-LA', 'RT-LL')");
            Run("mes_main", "insert into df_areas (area_code, active_flag) values ('RT-LA', 1)");
            Run("mes_main", "insert into df_lines (line_id, area_code, active_flag) values ('RT-LL', 'RT-LA', 1)");
            // md5(uuid()) gives each inserted row its own _key.
            Run("mes_level2_iface", "insert into laminate (_key, LotNumber, EquipmentCode, PhaseTime) values (md5(uuid()), 'RT-LOT1', 'RT-L01', '2031-07-05 08:00')");
            // Cavity 1 holds -95 and cavity 2 holds -90, for the same lot and equipment.
            Run("mes_level2_iface", "insert into laminate_hist (_key, id, LotNumber, EquipmentCode, Cavity, DownVacuumValue) values (md5(uuid()), 980001, 'RT-LOT1', 'RT-L01', '1', '-95'), (md5(uuid()), 980002, 'RT-LOT1', 'RT-L01', '2', '-90')");

            // The period from 5 to 6 July covers the 08:00 PhaseTime on the 5th.
            var record = Assert.Single(组件层压.QueryLaminationJX(new One.MesReport.Period(new DateTime(2031, 7, 5), new DateTime(2031, 7, 6)), serials: new[] { "RT-LOT1" }));
            // Both cavities land in one record: cavity 1 in DownVacuumValue and cavity 2 in
            // DownVacuumValue2.
            Assert.Equal(("-95", "-90"), (record.DownVacuumValue, record.DownVacuumValue2));
        }

        [Fact]
        public void FirstPassYieldCountsAModuleWithADefectButNoHoldAsBad()
        {
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'RT-F%'");
            Run("mes_main", "delete from defects where serial_nbr like 'RT-F%'");
            Run("mes_main", "delete from qc_visit where serial_nbr like 'RT-F%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'RT-N50'");
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('RT-N50', 'N50')");
            // Both visits, at 08:10 and 08:20, fall inside the 08:00 to 09:00 window queried
            // below.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('RT-F1', 'RT-N50', '2031-07-02 08:10'), ('RT-F2', 'RT-N50', '2031-07-02 08:20')");
            // Only RT-F1 gets a defect, and no qc_visit row is inserted for either serial.
            Run("mes_main", "insert into defects (serial_nbr, defect_type_id) values ('RT-F1', 1)");

            var rate = Assert.Single(new One.MesReport.Home.Service().FirstPassYield(new DateTime(2031, 7, 2, 8, 0, 0), new DateTime(2031, 7, 2, 9, 0, 0), 0, 0));
            // RT-F2 passes and RT-F1 does not, so the result is 1 over 2.
            Assert.Equal((1.0, 2.0), (rate.Numerator, rate.Denominator));
        }

        [Fact]
        public void WorkInProgressAtAStationCountsTheModulesWaitingForIt()
        {
            Run("mes_main", "delete from config_workstation where wks_id in ('RT-M10', 'RT-M15')");
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'RT-W%'");
            Run("mes_main", "delete from assembly_status where serial_nbr like 'RT-W%'");
            Run("mes_main", "delete from New_WorkOrder_info where workorder = 'RT-WO'");
            Run("mes_main", "delete from config_process where process_group_id = 9801");
            Run("mes_main", "insert into config_workstation (wks_id, process_code, area_code) values ('RT-M10', 'M10', 'RT1'), ('RT-M15', 'M15', 'RT1')");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('RT-W1', 'RT-M10', '2031-07-04 09:00'), ('RT-W2', 'RT-M15', '2031-07-04 09:10')");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder, process_idx) values ('RT-W1', 'RT-WO', 1), ('RT-W2', 'RT-WO', 2)");
            Run("mes_main", "insert into New_WorkOrder_info (workorder, ProcessGroupId) values ('RT-WO', 9801)");
            // Process group 9801 orders M10, M15 and M45 as steps 1, 2 and 3; the process_idx
            // values above place RT-W1 at step 1 and RT-W2 at step 2.
            Run("mes_main", "insert into config_process (process_group_id, process_code, process_idx) values (9801, 'M10', 1), (9801, 'M15', 2), (9801, 'M45', 3)");

            // RT-W2 passed M15, and RT-W1, past M10, waits for it.
            using (var report = new 生产在制报表())
            {
                // Rows are read through IDictionary; the query asks for area RT1 and station M15
                // over 4 to 5 July.
                var row = (System.Collections.Generic.IDictionary<string, object>)Assert.Single(report.Count("2031-07-04", "2031-07-05", "RT1", null, "M15", null, null, null));
                // Convert.ToInt64 makes the comparison independent of which integer type each
                // count comes back as.
                Assert.Equal((1L, 1L), (Convert.ToInt64(row["station_nbr"]), Convert.ToInt64(row["going_nbr"])));
            }
        }
    }
}
