using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>
    /// 创造栈板请求参数
    /// </summary>
    public class MESApplyRequest
    {
        public string factoryId { get; set; }

        public string userName { get; set; }

        /// <summary>
        /// Here Areacode is a string and CreateUser is a string, while the detail model uses int
        /// for both.
        /// </summary>
        public InsertApplyIdModel applyMode { get; set; }

        /// <summary>
        /// Each detail row carries its own ApplyId. The list may be null if the caller omits it.
        /// </summary>
        public List<InsertApplyStorageModel> palletApplyMode { get; set; }

    }

    /// <summary>
    /// 栈板Apply主表模型
    /// </summary>
    public class InsertApplyIdModel
    {
        /// <summary>
        /// ApplyId
        /// </summary>
        public string ApplyId { get; set; }

        /// <summary>
        /// 区域代码
        /// </summary>
        public string Areacode { get; set; }

        /// <summary>
        /// 工站
        /// </summary>
        public string Workstation { get; set; }

        /// <summary>
        /// 班次
        /// </summary>
        public int Shift { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string CreateUser { get; set; }


    }

    /// <summary>
    /// 栈板Apply子表模型
    /// </summary>
    public class InsertApplyStorageModel
    {
        /// <summary>
        /// ApplyId
        /// </summary>
        public string ApplyId { get; set; }

        /// <summary>
        /// 栈板号
        /// </summary>
        public string Pallet { get; set; }

        /// <summary>
        /// 区码
        /// </summary>
        public int Areacode { get; set; }

        /// <summary>
        /// 工站
        /// </summary>
        public string Workstation { get; set; }

        /// <summary>
        /// 班次
        /// </summary>
        public int Shift { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 功率档位
        /// </summary>
        public string PowerGrade { get; set; }

        /// <summary>
        /// I等级
        /// </summary>
        public string IGrade { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// 最终等级
        /// </summary>
        public string FinalGrade { get; set; }

        /// <summary>
        /// 电芯数量
        /// </summary>
        public string CellQty { get; set; }

        /// <summary>
        /// 条码类型
        /// </summary>
        public string BarType { get; set; }

        /// <summary>
        /// 组件规格
        /// </summary>
        public string ModuleSpec { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateUser { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateData { get; set; }

        /// <summary>
        /// 胶框号
        /// </summary>
        public string PalletAssembly { get; set; }

        /// <summary>
        /// 包装机
        /// </summary>
        public int PackNumber { get; set; }

        /// <summary>
        /// 栈板功率档位
        /// </summary>
        public string PalletPowerGrade { get; set; }


        /// <summary>
        /// 胶框电流档位
        /// </summary>
        public string PalletCurrentGrade { get; set; }

        /// <summary>
        /// 栈板颜色等级
        /// </summary>
        public string PalletFinalGrade { get; set; }

        /// <summary>
        /// 栈板电芯数量
        /// </summary>
        public long PalletCellQuantity { get; set; }

        /// <summary>
        /// 栈板晶体类型
        /// </summary>
        public string PalletCrystalType { get; set; }

        /// <summary>
        /// 栈板电芯尺寸
        /// </summary>
        public string PalletCellSize { get; set; }

        /// <summary>
        /// 栈板花篮颜色
        /// </summary>
        public string PalletSerialColor { get; set; }
    }
}
