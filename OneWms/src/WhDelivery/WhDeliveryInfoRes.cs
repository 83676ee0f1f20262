using System;
using System.Collections.Generic;

namespace One.Wms.WhDelivery
{
    /// <summary>
    /// Status values 10, 15, 20, 25 and 30 step from creation through pallet link, container link
    /// and delivered quantity to sent; StatusDesc carries the display text.
    /// </summary>
    [System.Serializable]
    public class WhDeliveryInfoRes: WhDeliveryOptionRes
    {
        /// <summary>
        /// 功率档 
        /// </summary>
        public double Power { get; set; }
        /// <summary>
        /// 电流档
        /// </summary>
        public string Current { get; set; }
        /// <summary>
        /// 等级要求
        /// </summary>
        public string FinalGrade { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        public String Customer { get; set; }
        /// <summary>
        /// 需送数量
        /// </summary>
        public long NeedNumber { get; set; }
        /// <summary>
        /// 已并柜数量
        /// </summary>
        public long MergedNumber { get; set; }
        /// <summary>
        /// 未并柜数量
        /// </summary>
        public long UnmergeNumber { get; set; }
        /// <summary>
        /// 已送数量
        /// </summary>
        public long DeliveredNumber { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        public string DeliveryType { get; set; }
        /// <summary>
        /// 送达时间
        /// </summary>
        public string DeliveryTime { get; set; }
        /// <summary>
        /// 订单状态     10 创建  15 托盘关联 20 装柜关联 25 完成送交量 30 发送
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Text form of Status for display; it is set separately, so it can disagree with Status if
        /// only one is changed.
        /// </summary>
        public string StatusDesc { get; set; }
        /// <summary>
        /// 送检数量
        /// </summary>
        public long InspectLoadNumber { get; set; }
        /// <summary>
        /// 送货批次个数
        /// </summary>
        public long BatchNumberSum { get; set; }
        /// <summary>
        /// 订单批次
        /// </summary>
        public List<WhDeliveryBatchInfoRes> BatchInfos { get; set; } =
            new List<WhDeliveryBatchInfoRes>();
	}

    /// <summary>
    /// DeliveryType is an int here but a string in the response types, so callers must convert
    /// between the two forms.
    /// </summary>
    [System.Serializable]
    public class WhDeliveryInfoAddReq
    {
        public string OrderNo { get; set; }
        /// <summary>
        /// 功率档
        /// </summary>
        public double Power { get; set; }
        /// <summary>
        /// 电流档
        /// </summary>
        public string Current { get; set; }
        /// <summary>
        /// 等级要求
        /// </summary>
        public string FinalGrade { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerCode { get; set; } = "";
        /// <summary>
        /// 创建时需（送数量）
        /// </summary>
        public long NeedNumber { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        public int DeliveryType { get; set; }
        /// <summary>
        /// 送达时间
        /// </summary>
        public string DeliveryTime { get; set; }
        /// <summary>
        /// 来源          MES     OA   WMS
        /// </summary>
        public string Source { get; set; } = "WMS";
        /// <summary>
        /// 签名
        /// </summary>
        public string UserKey { get; set; }
        /// <summary>
        /// 来源
        /// </summary>
        public string Profile { get; set; } = "";
    }


    /// <summary>
    /// Identifies a delivery batch by its order key and number plus the batch number and the
    /// quantity it carries.
    /// </summary>
    [System.Serializable]
    public class WhDeliveryBatchAddReq
    {
        public string OrderKey { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// 送货批次号
        /// </summary>
        public string BatchNo { get; set; }
        /// <summary>
        /// 送货批次数量
        /// </summary>
        public long BatchNumber { get; set; }
    }

    /// <summary>
    /// Power is a string here while the order response holds it as a double, so comparisons across
    /// the two need a conversion.
    /// </summary>
    [System.Serializable]
    public class WhDeliveryBatchInfoRes
    {
        /// <summary>
        /// 唯一标示
        /// </summary>
        public string OrderKey { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 送货批次唯一标示
        /// </summary>
        public string BatchKey { get; set; }
        /// <summary>
        /// 送货批次号
        /// </summary>
        public string BatchNo { get; set; }
        /// <summary>
        /// 送货批次数据情况
        /// </summary>
        public long Number { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Lower-case names such as rule, htlx and kjddjmid are kept as they stand, since
        /// serialized names follow the property names.
        /// </summary>
        public string rule { get; set; }
        public string StatusStr { get; set; }
        /// <summary>
        /// 送货批次已送数量
        /// </summary>
        public long FpQty { get; set; }
        /// <summary>
        /// 客户
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// 组件型号
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 总单类型
        /// </summary>
        public string htlx { get; set; }

        public string kjddjmid { get; set; }
        /// <summary>
        /// 功率档 
        /// </summary>
        public string Power { get; set; }
        /// <summary>
        /// 电流档
        /// </summary>
        public string Current { get; set; }
        /// <summary>
        /// 等级要求
        /// </summary>
        public string FinalGrade { get; set; }
    }


    /// <summary>
    /// 创建容器托盘
    /// </summary>
    [System.Serializable]
    public class WhDeliveryPalletCreateReq: WhDeliveryBatchAddReq
    {
        /// <summary>
        /// Each entry holds a pallet key, number and quantity to attach to the batch described by
        /// the inherited fields.
        /// </summary>
        public List<PalletBaseInfo> Pallets { get; set; }
    }


    /// <summary>
    /// Adds the batch key and a container key to the create request, so one shape covers both
    /// attaching to an existing batch and to a container.
    /// </summary>
    [System.Serializable]
    public class WhDeliveryPalletAddReq: WhDeliveryPalletCreateReq
    {
        /// <summary>
        /// 送货批次唯一标识
        /// </summary>
        public string BatchKey { get; set; }
        /// <summary>
        /// 集装箱
        /// </summary>
        public string backcontainerkey { get; set; }
    }


    [System.Serializable]
    public class PalletBaseInfo
    {
        /// <summary>
        /// 托盘唯一标示
        /// </summary>
        public string PalletKey { get; set; }
        /// <summary>
        /// 托盘号
        /// </summary>
        public string PalletNo { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public long Number { get; set; }
    }


    /// <summary>
    /// Optional descriptive fields default to empty strings, so unset values serialize as "" rather
    /// than null; warehouse and location fields stay null when unset.
    /// </summary>
    [System.Serializable]
    public class BatchPalletInfoRes: PalletBaseInfo
    {
        public string Key { get; set; } = "";
        /// <summary>
        /// 芯片颜色
        /// </summary>
        public string ModColor { get; set; }
        public string WorkOrder { get; set; } = "";
        public string Order { get; set; } = "";
        /// <summary>
        /// 客户
        /// </summary>
        public string Customer { get; set; } = "";
        /// <summary>
        /// 功率档
        /// </summary>
        public string Power { get; set; } = "";
        /// <summary>
        /// 电流档
        /// </summary>
        public string Current { get; set; } = "";
        /// <summary>
        /// 等级要求
        /// </summary>
        public string FinalGrade { get; set; } = "";

        public string warehouse_name { get; set; }

        public string warehouse_key { get; set; }

        public string location_name { get; set; }

        public string location_key { get; set; }

    }

    /// <summary>
    /// Grade limits a batch checks pallets against: power, current, final grade and module color.
    /// </summary>
    public class BatchControl
    {
        public string power_grade { get; set; }
        public string current_grade { get; set; }
        public string final_grade { get; set; }
        public string mod_color { get; set; }
    }

    /// <summary>
    /// FinaGrade is spelled as it stands; renaming it changes the serialized field name callers
    /// send.
    /// </summary>
    public class PendingPalletReq
    {
        public string PalletNo { get; set; }
        public string Workorder { get; set; }
        public string OrderNo { get; set; }
        public string Customer { get; set; }
        public string Power { get; set; }
        public string Current { get; set; }
        /// <summary>
        /// 等级要求
        /// </summary>
        public string FinaGrade { get; set; }
        /// <summary>
        /// 仓库id
        /// </summary>
        public string warehouse_key { get; set; }
        /// <summary>
        /// 库位id
        /// </summary>
        public string location_key { get; set; }
        /// <summary>
        /// 集装箱标识
        /// </summary>
        public string backcontainer_key { get; set; }

    }

    /// <summary>
    /// Created is a numeric timestamp; CreatedDate is computed from it on every read and is never
    /// stored.
    /// </summary>
    public class WhOADeliveryInfo
    {
        public string Key { get; set; }
        public string OrdNo { get; set; }
        public long Created { get; set; }
        public string CreatedDate { get { return Created.DateTime().Lucid(true, true, true, false); } }
        public string profile { get; set; }
        public List<WhOADeliveryOrdDetail> BatchInfos { get; set; } =
            new List<WhOADeliveryOrdDetail>();
    }
}
