/*
 * Runs MesReport.Api report queries whose SQL batches hold several statements, each test putting
 * rows with 'WT-' keys into the MariaDB stores and then calling a DAL class directly. Every test
 * first deletes its own keys and then inserts, so a rerun starts from the same rows. The
 * constructor borrows the set-up of WarehouseTests, and the shared "OneProgram" collection keeps
 * xUnit from running these tests in parallel with that class. The asserted figures are worked from
 * the inserted rows, as the comments beside them show.
 */
using One;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.Report;
using Warehouse.DAL.Report.TalneLinDal;
using Warehouse.DAL.spectaculars;
using Warehouse.WebApi.Model;
using Xunit;

namespace Tests
{
    /// <summary>Reports of MesReport.Api whose T-SQL batch runs several statements (blocks, DECLARE, IF .. ELSE) without ";".</summary>
    [Collection("OneProgram")]
    public class TSqlBatchTests
    {
        public TSqlBatchTests() { new WarehouseTests(); }

        /// <summary>
        /// Runs one statement on the named store and fails the test with the store's message
        /// followed by the SQL. Unlike WarehouseTests.Run it binds no parameters, so every value is
        /// written into the text.
        /// </summary>
        static void Run(string store, string sql)
        {
            using (var db = OneProgram.GetSource(store))
            {
                var execute = db.Execute(sql);
                Assert.True(execute.Success, execute.Message + "\n" + sql);
            }
        }

        [Fact]
        public void DowngradeRateSharesTheDefectiveModulesOfTheVisitsAtN60()
        {
            // Clears the WT-M modules from all three tables before the work order and the station
            // are replaced, so no row of an earlier run is counted.
            foreach (var table in new[] { "defects", "trace_workstation_visit", "assembly_status" }) Run("mes_main", $"delete from {table} where serial_nbr like 'WT-M%'");
            Run("mes_main", "delete from wo_mfg where workorder = 'WT-MD1'");
            Run("mes_main", "delete from config_workstation where wks_id = 'WT-Q60'");
            Run("mes_main", "insert into wo_mfg (workorder, sale_order, product_code) values ('WT-MD1', 'WT-SO2', 'P1')");
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('WT-Q60', 'N60')");
            // Four modules of WT-MD1 each pass WT-Q60 once (process N60, shift_type 9). WT-M1
            // alone gets defects there: two rows for one module.
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WT-M1', 'WT-MD1'), ('WT-M2', 'WT-MD1'), ('WT-M3', 'WT-MD1'), ('WT-M4', 'WT-MD1')");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date, shift_type) values ('WT-M1', 'WT-Q60', '2031-07-01 10:00', 9), ('WT-M2', 'WT-Q60', '2031-07-01 10:01', 9), ('WT-M3', 'WT-Q60', '2031-07-01 10:02', 9), ('WT-M4', 'WT-Q60', '2031-07-01 10:03', 9)");
            Run("mes_main", "insert into defects (serial_nbr, wks_id, create_date) values ('WT-M1', 'WT-Q60', '2031-07-01 10:05'), ('WT-M1', 'WT-Q60', '2031-07-01 10:06')");

            var rows = new MalDistributionDal().GetDowngrade(new MalDistributionModel { BeginTime = "2031-07-01", EndTime = "2031-07-02", WorkOrder = new List<string> { "WT-MD1" } });

            dynamic row = Assert.Single(rows);
            // The expected VisitTotal is 4 and QcTotal is 1, because WT-M1 is counted once despite
            // its two defect rows. The expected rate of 0.75 equals (4 − 1) / 4.
            Assert.Equal((4, 1, 0.75), ((int)row.VisitTotal, (int)row.QcTotal, (double)row.rate));
        }

        [Fact]
        public void SaleOrderFullInspectionOfAShiftCountsTheHelReadingsOfThatShift()
        {
            // This fixture spans three stores: mes_main, mes_level2_iface (el_hist) and mes_auth
            // (df_user). Each one is cleared by the WT-MV keys.
            foreach (var table in new[] { "defects", "assembly_status" }) Run("mes_main", $"delete from {table} where serial_nbr like 'WT-MV%'");
            Run("mes_level2_iface", "delete from el_hist where serial_nbr like 'WT-MV%'");
            Run("mes_main", "delete from wo_mfg where workorder = 'WT-MVW'");
            Run("mes_main", "delete from config_workstation where wks_id in ('WT-MV60', 'WT-MVEL')");
            Run("mes_main", "delete from df_lines where line_id = 'WT-MVL'");
            Run("mes_auth", "delete from df_user where username in ('wt-mv1', 'wt-mv2')");
            Run("mes_main", "insert into wo_mfg (workorder, sale_order, product_code) values ('WT-MVW', 'WT-MVSO', 'P1')");
            Run("mes_main", "insert into config_workstation (wks_id, process_code, line_id) values ('WT-MV60', 'N60', 'WT-MVL'), ('WT-MVEL', 'HEL', 'WT-MVL')");
            Run("mes_main", "insert into df_lines (line_id, descriptions) values ('WT-MVL', 'L1')");
            // The two operators carry shift codes 1 and 2 in mes_auth. The HEL readings below name
            // them in their operator column.
            Run("mes_auth", "insert into df_user (username, shift_code) values ('wt-mv1', '1'), ('wt-mv2', '2')");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WT-MV1', 'WT-MVW'), ('WT-MV2', 'WT-MVW'), ('WT-MV3', 'WT-MVW')");
            // WT-MV1 and WT-MV2 are read by wt-mv1 (shift 1). WT-MV3 is read later by wt-mv2
            // (shift 2).
            Run("mes_level2_iface", "insert into el_hist (serial_nbr, wks_id, wks_visit_date, operator) values ('WT-MV1', 'WT-MVEL', '2032-03-01 10:00', 'wt-mv1'), ('WT-MV2', 'WT-MVEL', '2032-03-01 10:01', 'wt-mv1'), ('WT-MV3', 'WT-MVEL', '2032-03-01 22:00', 'wt-mv2')");
            Run("mes_main", "insert into defects (serial_nbr, wks_id, create_date) values ('WT-MV1', 'WT-MV60', '2032-03-01 10:05')");

            var rows = new MalDistributionDal().GetFullInspectionBadMITEVAN(new MalDistributionMITEVANModel { BeginTime = "2032-03-01", EndTime = "2032-03-02", ShiftCode = "1" });

            dynamic row = Assert.Single(rows);
            // Of the 2 readings by the shift-1 operator, 1 module (WT-MV1) has a defect at
            // WT-MV60, giving (2 − 1) / 2 = 0.5. WT-MV3, read by the shift-2 operator, is left
            // out.
            Assert.Equal((2, 1, 0.5), ((int)row.VisitTotal, (int)row.QcTotal, (double)row.rate));
        }

        [Fact]
        public void OnceMoldingRateRunsTheDayColumnsItBuiltForEachMachineAndShift()
        {
            // The el rows sit in mes_level2_iface and the others in mes_main, so each store is
            // cleared on its own.
            foreach (var table in new[] { "trace_workstation_visit", "assembly_status", "qc_visit" }) Run("mes_main", $"delete from {table} where serial_nbr like 'WT-OM%'");
            Run("mes_level2_iface", "delete from el where serial_nbr like 'WT-OM%'");
            Run("mes_main", "delete from config_workstation where wks_id like 'WT-OM%'");
            Run("mes_main", "delete from df_shift_type where shift_type = 97");
            // There are two M10 machines. Their wks_desc values L1 and L2 are not asserted; the
            // rows are identified by wks_id under 机台.
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, process_code) values ('WT-OM1', 'L1', 'M10'), ('WT-OM2', 'L2', 'M10')");
            Run("mes_main", "insert into df_shift_type (shift_type, descriptions) values (97, 'Day')");
            // WT-OM1 gets two visits on the first day and one on the second. WT-OM2 gets one visit
            // on each day.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date, shift_type) values ('WT-OM1', 'WT-OM1', '2031-08-01 09:00', 97), ('WT-OM2', 'WT-OM1', '2031-08-01 10:00', 97), ('WT-OM3', 'WT-OM1', '2031-08-02 09:00', 97), ('WT-OM4', 'WT-OM2', '2031-08-01 09:00', 97), ('WT-OM5', 'WT-OM2', '2031-08-02 09:00', 97)");
            Run("mes_main", "insert into assembly_status (serial_nbr) values ('WT-OM1'), ('WT-OM2'), ('WT-OM3'), ('WT-OM4'), ('WT-OM5')");
            Run("mes_level2_iface", "insert into el (serial_nbr, process_code) values ('WT-OM1', 'QEL'), ('WT-OM2', 'QEL'), ('WT-OM3', 'QEL'), ('WT-OM4', 'QEL'), ('WT-OM5', 'QEL')");
            // Only WT-OM2 gets a qc_visit row. Every module has a QEL el row.
            Run("mes_main", "insert into qc_visit (serial_nbr, wks_id) values ('WT-OM2', 'WT-Q1')");

            // Index [0] takes the first result set of the answer. Its rows are read as
            // dictionaries because the day columns carry the date in their names.
            var rows = new OnceMoldingRateDal().TwohoursHJ(null, null, null, "2031-08-01", "2031-08-03")[0].Cast<IDictionary<string, object>>().ToList();

            Assert.Equal(new[] { "WT-OM1", "WT-OM2" }, rows.Select(x => x["机台"].ToString()));
            // For WT-OM1, the first day has 2 visits and 1 good module, which gives 50%; this
            // matches WT-OM2 being the one with a qc_visit row. The second day has 1 of 1, which
            // gives 100%.
            Assert.Equal(new[] { "2", "1", "50%", "1", "1", "100%" }, new[] { "2031-08-01过站数", "2031-08-01良品数", "2031-08-01良品率", "2031-08-02过站数", "2031-08-02良品数", "2031-08-02良品率" }.Select(x => rows[0][x].ToString()));
        }

        [Fact]
        public void SubstringFromBelowOneCountsTheMissingPositionsAgainstTheLength()
        {
            // SUBSTRING is run straight on the mes_main source with start positions 0 and −1. It
            // also covers a length that runs past the end.
            using (var db = OneProgram.GetSource("mes_main"))
            using (var query = db.Query("SELECT SUBSTRING('2031-07-01 10:00:00', 0, 11), SUBSTRING('abc', -1, 3), SUBSTRING('abc', -1, 2), SUBSTRING('abc', 2, 5)"))
            {
                // Positions before 1 still use up the length. Start 0 with length 11 yields 10
                // characters, and ('abc', −1, 3) covers −1, 0 and 1, which yields 'a'. ('abc', −1,
                // 2) ends at 0 and yields '', while ('abc', 2, 5) stops at the end and yields
                // 'bc'.
                Assert.Equal(("2031-07-01", "a", "", "bc"), (query.Text(0, 0), query.Text(0, 1), query.Text(0, 2), query.Text(0, 3)));
            }
        }

        [Fact]
        public void CapacityProportionTakesTheNewestStandardOrZeros()
        {
            Run("mes_report", "delete from SiteCapacityStand where workshop = 'WT-WS'");
            // WT-WS gets two standards. The later createtime carries weld 20, laminatedInspection
            // 3 and complete 4.
            Run("mes_report", "insert into SiteCapacityStand (workshop, weld, laminatedInspection, complete, createtime) values ('WT-WS', 10, 1, 2, '2031-07-01'), ('WT-WS', 20, 3, 4, '2031-07-02')");

            dynamic row = Assert.Single(new SaleYieldDal().SearchCapacityProportion("WT-WS"));
            // The answer carries the newer standard only. The complete column holds
            // laminatedInspection's 3, and back holds complete's 4.
            Assert.Equal((20, 3, 4), ((int)row.weld, (int)row.complete, (int)row.back));
            // A workshop with no standard still yields exactly one row, and its figures are zeros.
            dynamic none = Assert.Single(new SaleYieldDal().SearchCapacityProportion("WT-NONE"));
            Assert.Equal((0, 0), ((int)none.weld, (int)none.back));
        }
    }
}
