/*
 * Defines plain data shapes for delivery imports and stock work: pallet, batch and container links
 * for inspection import, stock-out quantity rows, a material change request, and two flat
 * per-module layouts of container pallet data. No class here holds logic.
 */
using System.Collections.Generic;

namespace One.Wms.WhDelivery
{

    [System.Serializable]
    public class importInspectPalletModel
    {
        public string pallet { get; set; }
        public string batch { get; set; }
        public string container { get; set; }
        public string deliver_order { get; set; }
    }
    /// <summary>
    /// Both quantities are long and default to 0 if never set.
    /// </summary>
    [System.Serializable]
    public class queryOtherStockoutQty
    {
        public string _key { get; set; }
        public long pallet_qty { get; set; }
        public long serial_qty { get; set; }

        public string final_grade { get; set; }

        public string materialCode { get; set; }

    }
    /// <summary>
    /// Only noRetrueassembly starts as an empty list, while palletKeys, pallets and detailLogs stay
    /// null until assigned. Unlike the two classes above, it has no [Serializable] attribute.
    /// </summary>
    public class MaterialChangeModel
    {
        public string stockId { get; set; }
        public string materialCode { get; set; }
        public string date { get; set; }
        public List<string> palletKeys { get; set; }
        public List<string> pallets { get; set; }
        public int lockqty { get; set; }
        public List<assembly_status> noRetrueassembly { get; set; } = new List<assembly_status>();
        public List<WhMaterialChangeDetailLog> detailLogs { get; set; }
        public object result { get; set; }
    }

    /// <summary>
    /// These fields match serialPalletImportInfo below one to one, and that class adds schedule_nbr
    /// and profile. Here every value, power included, is text.
    /// </summary>
    public class ContainerPalletInfo
    {
        public string 组件序列号 { get; set; }
        public string 防伪码 { get; set; }
        public string 托盘号 { get; set; }
        public string 物料编码 { get; set; }
        public string 外观等级 { get; set; }
        public string EL等级 { get; set; }
        public string 最终等级 { get; set; }
        public string 功率档 { get; set; }
        public string 电流档 { get; set; }
        public string PMAX { get; set; }
        public string VOC { get; set; }
        public string ISC { get; set; }
        public string VPM { get; set; }
        public string IPM { get; set; }
        public string FF { get; set; }
        public string EFF { get; set; }


    }

    /// <summary>
    /// Every string defaults to empty rather than null, so an unset field serializes as an empty
    /// string.
    /// </summary>
    public class serialPalletImportInfo
    {
        public string serial_nbr { get; set; } = "";
        public string security_code { get; set; } = "";
        public string pallet_nbr { get; set; } = "";
        public string product_code { get; set; } = "";
        public string schedule_nbr { get; set; } = "";
        public string exterior_grade { get; set; } = "";
        public string el_grade { get; set; } = "";
        public string final_grade { get; set; } = "";
        /// <summary>
        /// Unlike the text power field in ContainerPalletInfo, this is a long, so a power value
        /// must be a whole number to fit. If unset, it is 0.
        /// </summary>
        public long power_grade { get; set; }
        public string current_grade { get; set; } = "";
        public string profile { get; set; } = "";
        public string pmax { get; set; } = "";
        public string voc { get; set; } = "";
        public string isc { get; set; } = "";
        public string vpm { get; set; } = "";
        public string ipm { get; set; } = "";
        public string ff { get; set; } = "";
        public string eff { get; set; } = "";
}

}
