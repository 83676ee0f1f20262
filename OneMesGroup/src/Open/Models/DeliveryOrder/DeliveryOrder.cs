using System;
namespace One.MesGroup.Open.Models.DeliveryOrder
{
    /// <summary>
    /// A delivery header with its batches. The header repeats fields that each batch also carries.
    /// </summary>
    [Serializable]
    public class Request : RequestBase
    {
        /// <summary>
        /// 订单号。
        /// </summary>
        public string OrdNo { get; set; }


        /// <summary>
        /// 业务类型（整数数值）
        /// </summary>
        public long BusinessType { get; set; }

        /// <summary>
        /// A backing field is needed so the setter can normalise the value.
        /// </summary>
        private double _power;

        /// <summary>
        /// 功率。
        /// </summary>
        public Double Power
        {
            get { return _power; }
            // Every assignment, including one made by deserialization, stores the result of
            // OneExtensions.Round with 6 digits, so the getter never returns the raw input.
            set { _power = OneExtensions.Round(value, 6); }
        }

        /// <summary>
        /// 当前档。
        /// </summary>
        public string CurrentGrade { get; set; }

        /// <summary>
        /// 最终档。
        /// </summary>
        public string FinalGrade { get; set; }

        /// <summary>
        /// 颜色档。
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// 客户代码。
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// 客户。
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// 数量。
        /// </summary>
        public Int64 Number { get; set; }

        /// <summary>
        /// 交货时间。
        /// </summary>
        public string DeliveryTime { get; set; }

        /// <summary>
        /// 合同编号。
        /// </summary>
        public string ContractNo { get; set; }

        /// <summary>
        /// （整数数值）:
        /// 1 发货。
        /// 0 退货。
        /// （默认值:1）
        /// </summary>
        public int DeliveryType { get; set; } = 1;

        /// <summary>
        /// 传1是保存提交，接口会更新状态为朱已发浆，传0为暂时保存，不会更新订单状态.
        /// </summary>
        public int Status { get; set; } = 1;

        /// <summary>
        /// 0 未完成.
        /// 1 完成.
        /// </summary>
        public int ERP_Status { get; set; }

        /// <summary>
        /// 订单唯一性编号.
        /// </summary>
        public string OnlyNumber { get; set; }

        /// <summary>
        /// 物料代码.
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 物料描述.
        /// </summary>
        public string GoodsDesc { get; set; }

        /// <summary>
        /// Ship-to is sent both here and on each batch. Nothing keeps the two equal.
        /// </summary>
        public string ERP_ShipTo { get; set; }

        /// <summary>
        /// Batch lines of the delivery. Null and empty are both representable.
        /// </summary>
        public DeliveryOrderBatch[] Batches { get; set; }
    }

    [Serializable()]
    public class DeliveryOrderBatch
    {
        public string BatchNo { get; set; }    //条码
        /// <summary>
        /// Same rounding rule as the header Power, applied per batch.
        /// </summary>
        private double _power;

        /// <summary>
        /// 功率。
        /// </summary>
        public double Power
        {
            get { return _power; }
            // Rounded on set to 6 digits through OneExtensions.Round, so header and batch powers
            // compare on the same precision.
            set { _power = OneExtensions.Round(value, 6); }
        }    //功率
        public string CurrentGrade { get; set; }    //当前档
        public string FinalGrade { get; set; }       //最终档
        public string Color { get; set; }           //颜色
        public string CustomerCode { get; set; }    //客户编号
        public string Customer { get; set; }        //客户
        /// <summary>
        /// The batch count is long, the same as the header Number.
        /// </summary>
        public long Number { get; set; }           //发货数量（pcs）
        public string DeliveryTime { get; set; }    //发货时间
        public string SalesMan { get; set; }        //销售员工
        public string[] Pallets { get; set; }       //托号
        public string ERP_ShipTo { get; set; }
        public string OrderNo { get; set; }    //订单号
        public string MaterialCode { get; set; }    //物料代码
        /// <summary>
        /// DeliveryNeed is text, although its values are flags.
        /// </summary>
        public string DeliveryNeed { get; set; }    //发货需求（1.良品;0,非良品）
        public string ContractNo { get; set; }   //合同编号
        public string BillNo { get; set; }  //出货单号
        public string GoodsDesc { get; set; }  //物料描述
        /// <summary>
        /// The gift flag is long, matching MaterialDeliveryDetail.IsGift.
        /// </summary>
        public long IsGift { get; set; }
        public string Htlx { get; set; }        
    }

}
