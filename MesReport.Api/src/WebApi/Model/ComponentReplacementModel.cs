/*
 * Unvalidated query input: a list of work orders, pallet and serial numbers, and lowercase begin
 * and end time strings.
 */
using System.Collections.Generic;


namespace Warehouse.WebApi.Model
{
    public class ComponentReplacementModel
    {
        public List<string>  WorkOrder { get; set; }
        public string PalletNum { get; set; }
        public string SerialNum { get; set; }
        public string begintime { get; set; }
        public string endtime { get; set; }
    }
}
