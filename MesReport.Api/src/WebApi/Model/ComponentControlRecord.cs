/*
 * Query input with work orders and operators as lists plus pallet, serial, time-window and
 * workshop strings; nothing is required, so any property may arrive null.
 */
using System.Collections.Generic;


namespace Warehouse.WebApi.Model
{
    public class ComponentControlRecord
    {
        public List<string> WorkOrder{ get; set; }
        public string PalletNum { get; set; }
        public string SerialNum { get; set; }
        public string TestTimeBegin { get; set; }
        public string TestTimeEnd { get; set; }
        public string WorkShop { get; set; }

        public List<string> Operator { get; set; }
    }
}
