/*
 * Loads mes_main's schema and stored procedures from db/mes_main.sql before each test. The test
 * then seeds workshop HSP and calls two comprehensive-yield controller actions directly. Body runs
 * each action's result, reads the raw content bytes and parses them as JSON, so the test can
 * compare names, hourly points and totals.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json.Linq;
using One;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Warehouse.WebApi.NewFrame.spectaculars;
using Xunit;

namespace Tests
{
    /// <summary>The stored procedures of db/*.sql that MesReport.Api's reports EXEC, on rows put into MariaDB.</summary>
    [Collection("OneProgram")]
    public class ProcedureTests
    {
        public ProcedureTests()
        {
            OneProgram.Initialize("MesReportApi/One.json");
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "mes_main.sql"));
            // Splits the script at ";\n", drops lines starting with "--", and skips statements
            // that are empty after that. Each statement then runs through Run, which asserts its
            // success.
            foreach (var statement in text.Split(";\n").Select(x => string.Join("\n", x.Split('\n').Where(l => !l.TrimStart().StartsWith("--")))).Where(x => x.Trim().Length > 0)) Run(statement);
        }

        static void Run(string sql)
        {
            using (var db = OneProgram.GetSource("mes_main"))
            {
                var execute = db.Execute(sql, new Dictionary<string, object>());
                Assert.True(execute.Success, execute.Message + "\n" + sql);
            }
        }

        static JToken Body(IHttpActionResult result)
        {
            var content = result.ExecuteAsync(CancellationToken.None).Result.Content;
            // Reads the content through the non-public instance method ReadBytes of HttpContent,
            // found by reflection. The bytes are decoded as UTF-8.
            var bytes = (byte[])typeof(HttpContent).GetMethod("ReadBytes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(content, null);
            return JToken.Parse(System.Text.Encoding.UTF8.GetString(bytes));
        }

        [Fact]
        public void ComprehensiveYieldRatesTheReworkPerHourAndTheModulesWithoutDefects()
        {
            // The HSP prefixes confine the cleanup and seed rows to this test, so a rerun starts
            // from the same data.
            Run("delete from wo_mfg where workorder = 'HSP-WO'");
            Run("delete from assembly_status where serial_nbr like 'HSP-S%'");
            Run("delete from config_workstation where wks_id like 'HSP-K%'");
            Run("delete from trace_workstation_visit where serial_nbr like 'HSP-S%'");
            Run("delete from qc_visit where serial_nbr like 'HSP-S%'");
            Run("insert into wo_mfg (workorder, area_code) values ('HSP-WO', 'HSP')");
            Run("insert into assembly_status (serial_nbr, workorder, serial_status) values ('HSP-S1', 'HSP-WO', 'G'), ('HSP-S2', 'HSP-WO', 'G'), ('HSP-S3', 'HSP-WO', 'G'), ('HSP-S4', 'HSP-WO', 'G')");
            Run("insert into config_workstation (wks_id, area_code, process_code) values ('HSP-K1', 'HSP', 'N50'), ('HSP-K2', 'HSP', 'M10')");
            // All four modules visit K1 (N50) within hour 10. Only S1 and S2 visit K2 (M10), both
            // in hour 9. This matches the @10 and @9 hours in the expected series.
            Run("insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date) values ('HSP-S1', 'HSP-K1', '2031-07-01 10:05'), ('HSP-S2', 'HSP-K1', '2031-07-01 10:10'), ('HSP-S3', 'HSP-K1', '2031-07-01 10:15'), ('HSP-S4', 'HSP-K1', '2031-07-01 10:20'), ('HSP-S1', 'HSP-K2', '2031-07-01 09:10'), ('HSP-S2', 'HSP-K2', '2031-07-01 09:20')");
            // Only S1 has a rework record, at N50. The final yield therefore counts 3 good modules
            // out of 4, which is 75.00.
            Run("insert into qc_visit (serial_nbr, ReworkPorcessCode, create_date) values ('HSP-S1', 'N50', '2031-07-01 10:30')");
            var para = JObject.Parse("{ workshop: 'HSP', beginTime: '2031-07-01 00:00:00', endTime: '2031-07-01 23:59:59' }");

            var area = Assert.Single(Body(new ComprehensiveYieldNewController().ComprehensiveYieldNewWithTime(para)));
            var final = Assert.Single(Body(new ComprehensiveYieldNewController().ComprehensiveYieldFinalYieldWithTime(para)));

            Assert.Equal("HSP", (string)area["workshop"]);
            // The third series, 叠 返 率, is expected to have no points at all.
            Assert.Equal(new[] { "直 通 率:25.00@10", "串 返 率:0.00@9", "叠 返 率:" }, area["data"].Select(x => x["name"] + ":" + string.Join(",", x["data"].Select(p => ((decimal)p["propor"]).ToString("0.00") + "@" + p["hour"]))).ToArray());
            Assert.Equal((4, 3, 75.00m), ((int)final["qty"], (int)final["ok_qty"], (decimal)final["propor"]));
        }
    }
}
