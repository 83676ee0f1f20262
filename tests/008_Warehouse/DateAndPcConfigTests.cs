using One;
using System.Linq;
using Warehouse.DAL.Report;
using Warehouse.WebApi.NewFrame;
using Xunit;

namespace Tests
{
    /// <summary>The report web API (008): a hipot query with a begin date and no end, and a PC configuration whose new rows fail.</summary>
    [Collection("OneProgram")]
    public class DateAndPcConfigTests
    {
        public DateAndPcConfigTests() => OneProgram.Initialize("008_Warehouse/One.json");

        static void Run(string store, string sql)
        {
            using (var db = OneProgram.GetSource(store)) Assert.True(db.Execute(sql).Success, sql);
        }

        [Fact]
        public void HipotDataWithABeginDateAndNoEndKeepsTheTestsSince()
        {
            TemplateTests.Schema("mes_level2_iface", "PVM_Data");
            Run("mes_level2_iface", "delete from PVM_Data where barcode like 'DT-S%'");
            Run("mes_level2_iface", "insert into PVM_Data (id, barcode, result1, finish) values (980301, 'DT-S1', 'PASS', '2031-05-01 13:00')");

            Assert.Equal("DT-S1", (string)new PressureResistantnew().QueryDatanew("'DT-S1'", "2031-05-01", "").Single().barcode);
        }

        [Fact]
        public void PcConfigIsKeptWhenANewRowFails()
        {
            TemplateTests.Schema("mes_report", "pc_config");
            Run("mes_report", "delete from pc_config where WorkShop = 'DT1'");
            Run("mes_report", "insert into pc_config (WorkShop, Line, Working, value) values ('DT1', 'L1', '白班', 100)");

            new WorkshopSiteCapacityNewController().SavePcConfiguration("[{\"a\":\"DT1\",\"b\":\"L1\",\"c\":\"白班\",\"d\":\"abc\"}]");
            using (var db = OneProgram.GetSource("mes_report")) Assert.Equal("100", db.Cell("select value from pc_config where WorkShop = 'DT1'"));
        }
    }
}
