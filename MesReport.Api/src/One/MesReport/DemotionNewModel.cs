using System.Collections.Generic;
using Apewer;
using One;
using System.ComponentModel.DataAnnotations;

namespace One.MesReport {
    /// <summary>
    /// No field is required, so every filter may be null, lists included. SerialNbrList and
    /// PalletNbrList are single strings. WorkOrder, DefectGroup and DefectType are lists.
    /// </summary>
    public class DemotionNewModel {

        /// <summary>
        /// 车间代码
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 及联查询-生产线
        /// </summary>
        public string LineId { get; set; }
        /// <summary>
        /// 工单集合
        /// </summary>
        public List<string> WorkOrder { get; set; }
        /// <summary>
        /// 销售订单
        /// </summary>
        public string OrderNbr { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string PartNbr { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNbrList { get; set; }
        /// <summary>
        /// 栈板号集合
        /// </summary>
        public string PalletNbrList { get; set; }
        /// <summary>
        /// 降档等级
        /// </summary>
        public string Grade { get; set; }
        /// <summary>
        /// 起始结批时间
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 结束打印时间/结批时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// SAP日期
        /// </summary>
        public string WorkTime { get; set; }
        /// <summary>
        /// SAP班次
        /// </summary>
        public string ShiftType { get; set; }
        //缺陷类别(不良类别)
        public List<string> DefectGroup { get; set; }
        //缺陷代码(不良代码)
        public List<string> DefectType { get; set; }
        /// <summary>
        /// 检查机编号/工位
        /// </summary>
        public string CheckNo { get; set; }
    }
}
