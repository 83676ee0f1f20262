/*
 * Checks MesReport.Api's report DAL methods against rows seeded in mes_main and mes_level2_iface.
 * All seeded keys start with WA, so the constructor can delete exactly those rows before each
 * test. It then inserts work order WA-WO in area WA with modules WA-S1 and WA-S2, which several
 * tests build on.
 */
using One;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.Report;
using Warehouse.Models.SearchModel;
using Xunit;

namespace Tests
{
    /// <summary>MesReport.Api's report DALs on rows put into MariaDB: station lists, defect grid size, lamination, power shares, EL defects, M15 counts.</summary>
    [Collection("OneProgram")]
    public class ReportDalTests
    {
        public ReportDalTests()
        {
            // Constructing WarehouseTests runs its constructor before this setup.
            new WarehouseTests();
            foreach (var table in new[] { "assembly_status", "trace_workstation_visit", "defects" }) Run("mes_main", $"delete from {table} where serial_nbr like 'WA-%'");
            Run("mes_level2_iface", "delete from laminate where LotNumber like 'WA-%'");
            Run("mes_level2_iface", "delete from iv where serial_nbr like 'WA-%'");
            Run("mes_main", "delete from config_workstation where wks_id like 'WA-%'");
            Run("mes_main", "delete from wo_mfg where workorder = 'WA-WO'");
            Run("mes_main", "delete from NormalGear where WorkOrder = 'WA-WO'");
            Run("mes_main", "delete from df_processes where process_code like 'WA%'");
            // The fixed ids 9461 and 9462 let the cleanup remove exactly the defect groups and
            // type inserted by ModulesWaitingShowOnlyTheirOwnDefectGroup.
            Run("mes_main", "delete from config_defect_group where defect_group_id in (9461, 9462)");
            Run("mes_main", "delete from config_defect_type where defect_type_id = 9461");
            Run("mes_main", "insert into wo_mfg (workorder, area_code) values ('WA-WO', 'WA')");
            Run("mes_main", "insert into assembly_status (serial_nbr, workorder) values ('WA-S1', 'WA-WO'), ('WA-S2', 'WA-WO')");
        }

        static void Run(string store, string sql)
        {
            using (var db = OneProgram.GetSource(store))
            {
                var execute = db.Execute(sql);
                Assert.True(execute.Success, execute.Message + "\n" + sql);
            }
        }

        [Fact]
        public void NewStationListGivesEachStationItsIdAndDescription()
        {
            Run("mes_main", "insert into config_workstation (wks_id, wks_desc, area_code) values ('WA-K1', '层压机1', 'WA-C')");

            dynamic row = Assert.Single(new ConfigWksDal().ConfigWksNew("WA-C"));

            Assert.Equal(("WA-K1", "层压机1"), ((string)row.wks_id, (string)row.wks_desc));
        }

        [Fact]
        public void DefectGridWithoutDefectsInTheRangeHas144Cells()
        {
            // No defects are dated in 1990, so this checks the size the DAL returns for an empty
            // range.
            Assert.Equal(144, new LinePositionsDal().GetProductCellQty2(new DefSearchModel2 { startDate = "1990-01-01", endDate = "1990-01-02" }));
        }

        [Fact]
        public void LaminationFromAStartTimeListsEachLotAsked()
        {
            Run("mes_level2_iface", "insert into laminate (LotNumber, EquipmentCode, PhaseTime) values ('WA-L1', 'WA-E1', '2030-01-02 10:00'), ('WA-L2', 'WA-E2', '2030-01-03 10:00')");

            // The lots are passed as one comma-separated string, with 2030-01-01 as start time.
            // The result is sorted before comparison, since the DAL's order is not checked.
            var rows = new LaminateDal().QueryLaminate("WA-L1,WA-L2", null, "2030-01-01", null);

            Assert.Equal(new[] { "WA-L1", "WA-L2" }, rows.Select(x => (string)((dynamic)x).LotNumber).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void PowerSharesCountAModuleTestedTwiceOnce()
        {
            Run("mes_main", "insert into config_workstation (wks_id, area_code, line_id) values ('WA-IV', 'WA', 'WA1')");
            Run("mes_main", "insert into NormalGear (WorkOrder, Type, Gear, Min, Max) values ('WA-WO', 'NormalPowerGear', '545', 545, 550), ('WA-WO', 'NormalPowerGear', '550', 550, 555)");
            // S1 is tested twice, at 551 and 552, both in gear 550–555. S2 is tested at 547, in
            // gear 545–550. Counting S1 once gives one module of two in each gear, so 50% and 50%.
            Run("mes_level2_iface", "insert into iv (serial_nbr, wks_id, pmax, wks_visit_date) values ('WA-S1', 'WA-IV', 551, '2030-06-01 10:00'), ('WA-S1', 'WA-IV', 552, '2030-06-01 11:00'), ('WA-S2', 'WA-IV', 547, '2030-06-01 10:30')");

            var rows = new PowerDistributionDal().PowerDistributionNew("2030-06-01", "2030-06-02", "WA");

            Assert.Equal(new[] { 50.0, 50.0 }, rows.Select(x => (double)x.rate).ToArray());
        }

        [Fact]
        public void ModulesWaitingShowOnlyTheirOwnDefectGroup()
        {
            Run("mes_main", "insert into df_processes (process_code, active_flag, process_seq) values ('WA1P', 1, 9461), ('WA2P', 1, 9462)");
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('WA-KF', 'WA1P')");
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id) values ('WA-S1', 'WA-KF')");
            Run("mes_main", "insert into config_defect_group (defect_group_id, defect_group_name) values (9461, '外观不良'), (9462, 'EL不良')");
            Run("mes_main", "insert into config_defect_type (defect_type_id, defect_type_name, defect_group_id) values (9461, '划伤', 9461)");
            // S1's only defect, 划伤, belongs to group 9461 (外观不良). No defect of group 9462 exists.
            Run("mes_main", "insert into defects (serial_nbr, defect_type_id, process_code_desc, aiid) values ('WA-S1', 9461, 'HEL', 1)");

            dynamic row = Assert.Single(new PopoutdataDal().ProduincnewZY(null, "WA-WO", null, "WA2P", null, null, null, null, null));

            // The 划伤 defect shows in wgdefct, and heldefct stays empty.
            Assert.Equal(("划伤", ""), ((string)row.wgdefct, (string)row.heldefct));
        }

        [Fact]
        public void MakingCountTotalsOnlyTheModulesAtM15()
        {
            Run("mes_main", "insert into config_workstation (wks_id, process_code) values ('WA-M15', 'M15'), ('WA-M45', 'M45')");
            // Both visits fall on the same day under WA-WO. Only WA-S1's is at an M15 workstation,
            // so the total is 1. The count comes back as a long.
            Run("mes_main", "insert into trace_workstation_visit (serial_nbr, wks_id, wks_visit_date, schedule_nbr) values ('WA-S1', 'WA-M15', '2030-07-01 09:00', 'WA-WO'), ('WA-S2', 'WA-M45', '2030-07-01 09:30', 'WA-WO')");

            var rows = new ProductionReportDal().GetAllMakingCapacity(new One.MesReport.Web.NewProductionCapacityModel { BeginTime = "2030-07-01 00:00:00", EndTime = "2030-07-01 23:59:59", AreaCode = "WA" });

            Assert.Equal(1L, ((IDictionary<string, object>)Assert.Single(rows))["allcunt"]);
        }
    }
}
