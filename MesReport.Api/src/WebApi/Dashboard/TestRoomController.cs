/*
 * Defines the per-module record for the 目检 worksheet. Its derived read-only properties turn the
 * raw EL grade, nameplate flag and 三证 type into display text and pass flags; the controller itself
 * holds only an empty constructor here.
 */
using One;
using One.MesMain;
using One.MesReport.Mes;
using Apewer.Web;
using System;

namespace Warehouse.WebApi.Dashboard
{
    /// <summary>
    /// 目检工段工作表
    /// </summary>
    public class TestRoomController : BaseController
    {
        public TestRoomController() { }


        #region 类型定义
        [Serializable]
        class ModuleInfo
        {
            public string time { get; set; }
            public string serial_nbr { get; set; }
            public string workorder { get; set; }
            public string el_grade { get; set; }
            public int nameplate_success { get; set; }
            public string three_valitype { get; set; }
            public string three_message { get; set; }
            public string cell_supplier_desc { get; set; }
            public string cell_eff { get; set; }
            public string cell_uop { get; set; }


            public bool el_ok => el_grade.In("A", "A1", "Q1");
            /// <summary>
            /// Only exactly 1 counts as pasted; 0, negatives or any other value give the 未粘贴 text.
            /// </summary>
            public string nameplate_result => nameplate_success != 1 ? "未粘贴" : "已粘贴";
            public bool nameplate_ok => nameplate_success == 1;

            #region 三证
            public string three_result
            {
                get
                {
                    // OK and NG get their texts; null or any other value, including success,
                    // yields an empty string.
                    switch (three_valitype)
                    {
                        case "OK": return "成功";
                        case "NG": return "失败";
                        default: return "";
                    }
                }
            }
            /// <summary>
            /// True only for the exact, case-sensitive string success.
            /// </summary>
            public bool three_ok => three_valitype == "success";
            #endregion
        }
        #endregion

        #region 外观不良代码TOP7

        #endregion
    }
}
