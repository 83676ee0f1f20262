/*
 * Two serializable data models: a flat detail row describing one returned pallet, and a return
 * record whose only logic is RealTime, a text form derived on demand from the raw _updated value.
 * Neither type validates its values or refers to the other, so callers fill and read them
 * directly.
 */
using Apewer;
using System;

namespace One.Wms.Wh
{
    [Serializable]
    public class StockReturnDetailModel
    {
        public string PalletNo { get; set; }

        public string PowerGrade { get; set; }

        public string CurrentGrade { get; set; }

        public string FinalGrade { get; set; }

        /// <summary>
        /// Plain int, so an unset quantity reads as 0 rather than null.
        /// </summary>
        public int PalletQty { get; set; }

        public string StockName { get; set; }

       public string LocationName { get; set; }

       public string BackTime { get; set; }

        public string ReturnType { get; set; }

        public string Remark { get; set; }

        public string NccReturnNo { get; set; }
    }

    [Serializable]
    public class StockReturnModel
    {
        public string code { get; set; }

        /// <summary>
        /// 功率等级
        /// </summary>
        public string PowerGrade { get; set; }
        /// <summary>
        /// 等级
        /// </summary>
        public string FinalGrade { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public int SerialNumber { get; set; }

        /// <summary>
        /// Raw update value stored as text; RealTime parses it again each time it is read.
        /// </summary>
        public string _updated { get; set; }

        /// <summary>
        /// Computed on every read and has no setter: _updated goes through ClockUtility.DateTime
        /// and the result through OneExtensions.Lucid with all four flags true, so changing
        /// _updated changes this value.
        /// </summary>
        public string RealTime => OneExtensions.Lucid(ClockUtility.DateTime(_updated), true, true, true, true);

        /// <summary>
        /// 退货时间
        /// </summary>
        public string BackTime { get; set; }
        /// <summary>
        /// 退货类型
        /// </summary>
        public string ReturnType { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// NCC退货编号
        /// </summary>
        public string NccReturnNo { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string StockName { get; set; }
        /// <summary>
        /// 库位名称
        /// </summary>
        public string LocationName { get; set; }
    }
}
