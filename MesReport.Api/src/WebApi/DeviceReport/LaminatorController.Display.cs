/*
 * Builds the laminator worksheet's JSON. Json_Columns lists display labels paired with field keys,
 * Json_Rows turns each Lamination from Aggregator.Laminator into a row keyed by the same labels,
 * and Json_PowerGrade2h pairs power-grade columns with two-hour grading rows. The public Columns,
 * PowerGrade2h and Rows only forward to these static builders, which read the static AreaCode,
 * Date and ProcessCode rather than taking arguments.
 */
using One;
using One.MesReport;
using One.MesReport.Device;

using Warehouse.WebApi;

using Lamination = One.MesReport.Device.Lamination;

using static One.MesReport.Device.DisplayTags;
using Apewer.Web;


namespace Warehouse.WebApi.DeviceReport
{
    /// <summary>
    /// 层压机工作表
    /// </summary>
    public partial class LaminatorController : BaseController
    {
        public dd Columns() { return Json_Columns(); }
        public a2hD PowerGrade2h() { return Json_PowerGrade2h(); }
        public dd Rows() { return Json_Rows(); }
        #region 分割线

        /// <summary>
        /// 表格列数据
        /// </summary>
        static dd Json_Columns()
        {
            var cells = new dd();
            cells.Add("别称", "alias");
            cells.Add("批次", "wo");
            cells.Add("选型功率", "scheduled_power");
            cells.Add("实际功率", "power");
            cells.Add("功率等级偏差", "power_grade_diff");
            // The tray count column appears only when U.IsNullOrWhiteSpace(ProcessCode) holds; row
            // applies the same test, so the column and its cells come and go together.
            if (U.IsNullOrWhiteSpace(ProcessCode)) cells.Add("过站组件数量", "tray_cnt");
            cells.Add("白班产能", "output_day");
            cells.Add("夜班产能", "output_night");
            cells.Add("合计产能", "output_total");
            cells.Add("IV不良组件", "defect_iv");
            cells.Add("外观不良组件", "defect_visual");
            cells.Add("EL不良组件", "defect_el");
            cells.Add("EL功率等级偏差组件", "defect_el_grade");
            cells.Add("层压效率", "efficiency");
            cells.Add("不良修复率", "repair_rate");
            cells.Add("IV超时", "timeout_iv");

            return Json_Columns(null, cells);
        }
        static a2hD Json_PowerGrade2h()
        {
            var columns = SummaryInfoService.PowerGradesJsonArrayColumns();
            // Date is passed as both start and end, so the grading covers a single day; the
            // filter, range and merge options come from DisplayControl.PowerGrade2h.
            var rows = HourlyInfoService.GetPowerGrading2H(AreaCode, Date, Date,
                DisplayControl.PowerGrade2h.GetFilter(),
                DisplayControl.PowerGrade2h.GradingRange,
                DisplayControl.PowerGrade2h.MergeResult(),
                new int[0],
                ProcessCode);
            return new a2hD { columns = columns, rows = rows };
        }
        #region 数据行

        /// <summary>
        /// 表格数据行
        /// </summary>
        static dd Json_Rows()
        {
            dd json = new dd();

            foreach (var items in Aggregator.Laminator())
            {
                var line = row(items);
                json.Add(line);
            }

            // The subtitle carries only the Date string, and the title is left empty.
            string summary = Date;
            return new dd
            {
                { "title", "" },
                { "subtitle1", summary },
                { "rows", json }
            };
        }
        static dd row(Lamination item)
        {
            dd row = new dd();
            // Each key repeats a label from Json_Columns, where that same label is paired with a
            // field key; the order of adds here differs from the column order.
            row.Add("别称", trimAreaName(item.AreaName));
            row.Add("批次", item.WO);
            row.Add("选型功率", AddUnit(item.PowerNameplate, W));
            row.Add("实际功率", toDecimal(item.PowerMax));
            row.Add("功率等级偏差", item.PowerGradeDeviation);

            row.Add("IV不良组件", toInt(item.Defect_IV));
            row.Add("外观不良组件", toInt(item.Defect_VI));
            row.Add("EL不良组件", toInt(item.Defect_EL));
            row.Add("EL功率等级偏差组件", toInt(item.Defect_WP));

            // Output figures go through toInt and gain the 块 unit, while the defect counts above
            // stay bare numbers.
            row.Add("合计产能", AddUnit(toInt(item.OutputTotal), "块"));
            row.Add("白班产能", AddUnit(toInt(item.OutputDay), "块"));
            row.Add("夜班产能", AddUnit(toInt(item.OutputNight), "块"));
            row.Add("层压效率", item.EfficiencyText);

            row.Add("不良修复率", PercentageHumanized(item.RepairRate));
            row.Add("IV超时", AddUnit(toInt(item.IV_Timeout), "块"));

            if (U.IsNullOrWhiteSpace(ProcessCode)) row.Add("过站组件数量", toInt(item.TrayCount));
            return row;
        }

        #endregion
        #endregion
    }
}
