/*
 * Defines a dashboard controller for grading data that holds a private, serializable row type,
 * Module, whose properties carry one finished module's grading fields as text.
 */
using System;
using One;
using One.MesMain;
using One.MesReport;
using One.MesReport.Mes;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Apewer.Web;
using Warehouse.WebApi;


namespace Warehouse.WebApi.Dashboard
{
    public class GradeController : BaseController
    {
        /// <summary>
        /// Unlike the DapingController constructor, this one does not call OneProgram.Initialize,
        /// so creating this controller loads no configuration.
        /// </summary>
        public GradeController()
        {
        }
        #region AWT_模块版成品

        #region 类型定义

        /// <summary>
        /// Flat row shape for finished-module grading; all values are kept as strings.
        /// </summary>
        [Serializable]
        private class Module
        {
            /// <summary>
            /// Because time is a string and not a DateTime, sorting or comparing rows by it follows
            /// text order, not date order, unless the text uses a fixed sortable format.
            /// </summary>
            public string time { get; set; }
            public string serial_nbr { get; set; }
            public string grade_position { get; set; }
            public string grade_message { get; set; }
            public string workorder { get; set; }
            public string power_grade { get; set; }
            public string current_grade { get; set; }
            public string final_grade { get; set; }
            public string wo_plan { get; set; }
            public string wo_power { get; set; }
            public string cell_supplier { get; set; }
            public string cell_eff { get; set; }
            public string cell_uop { get; set; }
        }
        #endregion

        #region 功率段订单达成率

        #endregion

        #region 功率等级占比(详细)
        #endregion

        #region 功率拉动趋势
        #endregion

        #region 生产订单达成状况
        #endregion

        #region 备料统计
        #endregion

        #region 产能趋势分析
        #endregion

        #region 直通率
        #endregion

        #region 实时数据
        #endregion

        #endregion
    }
}
