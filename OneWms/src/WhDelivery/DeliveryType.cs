using System.ComponentModel;

namespace One.Wms
{
    /// <summary>Kind of a delivery order (wh_delivery_ord.delivery_type).</summary>
    public enum DeliveryType
    {
        [Description("国内")] Domestic = 1,
        [Description("国外")] Abroad = 2,
    }
}
