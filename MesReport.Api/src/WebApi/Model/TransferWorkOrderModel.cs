/*
 * Unvalidated filters: a work-order list plus pallet, serial, workshop and time-window strings,
 * any of which may be null.
 */
using System.Collections.Generic;


namespace Warehouse.WebApi.Model
{
    public class TransferWorkOrderModel
    {
        public List<string> WorkOrder { get; set; }
        public string PalletNum { get; set; }
        public string SerialNum { get; set; }
        public string TestTimeBegin { get; set; }
        public string TestTimeEnd { get; set; }
        public string  WorkShop { get; set; }
    }
}
