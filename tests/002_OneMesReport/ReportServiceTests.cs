using One;
using One.MesReport.Table;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The site report services (002) as 008's web API and 005's templates call them, on rows put into MariaDB.</summary>
    [Collection("OneProgram")]
    public class ReportServiceTests
    {
        public ReportServiceTests()
        {
            OneProgram.Initialize("008_Warehouse/One.json");
            foreach (var store in new[] { "mes_auth", "mes_main", "mes_level2_iface", "mes_level4_iface" })
            {
                var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", store + ".sql"));
                foreach (var sql in text.Split(";\n").Select(x => string.Join("\n", x.Split('\n').Where(l => !l.TrimStart().StartsWith("--")))).Where(x => x.Trim().Length > 0)) Run(store, sql);
            }
        }

        static void Run(string store, string sql)
        {
            using (var db = OneProgram.GetSource(store)) Assert.True(db.Execute(sql).Success, sql);
        }

        [Fact]
        public void DataQueryGivesOneRowWithTheLatestTestOfAModuleTestedTwice()
        {
            Run("mes_main", "delete from assembly_status where serial_nbr = 'RT-S1'");
            Run("mes_level2_iface", "delete from iv where serial_nbr = 'RT-S1'");
            Run("mes_main", "insert into assembly_status (serial_nbr, create_date) values ('RT-S1', '2031-07-01 08:00')");
            Run("mes_level2_iface", "insert into iv (serial_nbr, pmax, wks_visit_date) values ('RT-S1', 548.1, '2031-07-01 10:00'), ('RT-S1', 551.3, '2031-07-01 11:00')");

            // No process code: the modules are chosen by their own filters, as 005's 数据查询 does.
            using (var query = new 数据查询(OneSources.MesMain(true)))
            {
                var sets = query.Query(query.Serials(null, new[] { "RT-S1" }, null, null, null, null, null, null));
                Assert.Equal("551.3", Convert.ToString(Assert.Single(sets)["测试功率"]));
            }
        }

        [Fact]
        public void LaminationBoardLeavesOutAMachineOfNoActiveArea()
        {
            Run("mes_main", "delete from config_workstation where wks_id = 'RT-N30'");
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, process_code, area_code, line_id, active_flag) values ('RT-N30', 'RT层压机', 'N30', 'RT-NONE', 'RT-NONE', 1)");

            Assert.DoesNotContain(组件层压.LaminationReportRD(), x => x.机台 == "RT层压机");
        }

        [Fact]
        public void FirstPassYieldCountsAModuleWithADefectButNoHoldAsBad()
        {
            Run("mes_main", "delete from trace_workstation_visit where serial_nbr like 'RT-F%'");
            Run("mes_main", "delete from defects where serial_nbr like 'RT-F%'");
            Run("mes_main", "delete from qc_visit where serial_nbr like 'RT-F%'");
            Run("mes_main", "delete from config_workstation where wks_id = 'RT-N50'");
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('RT-N50', 'N50')");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('RT-F1', 'RT-N50', '2031-07-02 08:10'), ('RT-F2', 'RT-N50', '2031-07-02 08:20')");
            Run("mes_main", "insert into defects (serial_nbr, defect_type_id) values ('RT-F1', 1)");

            var rate = Assert.Single(new One.MesReport.Home.Service().FirstPassYield(new DateTime(2031, 7, 2, 8, 0, 0), new DateTime(2031, 7, 2, 9, 0, 0), 0, 0));
            Assert.Equal((1.0, 2.0), (rate.Numerator, rate.Denominator));
        }
    }
}
