/*
 * Response shape holding sixteen lists of untyped objects, so each list serializes whatever row
 * objects are added to it with their own properties.
 */
using System.Collections.Generic;

namespace Warehouse.WebApi.Model
{
    /// <summary>
    /// No list has an initializer, so each stays null until assigned, and code adding items must
    /// create the list first.
    /// </summary>
    public class BatchRateReturnModel
    {
        public List<object> MainList { get; set; }
        public List<object> TotalList { get; set; }
        public List<object> RkList { get; set; }
        public List<object> ZjList { get; set; }
        public List<object> TmList { get; set; }
        public List<object> SmList { get; set; }
        public List<object> HjList { get; set; }
        public List<object> DcList { get; set; }
        public List<object> QelList { get; set; }
        public List<object> CyList { get; set; }
        public List<object> CyHjList { get; set; }
        public List<object> ZkList { get; set; }
        public List<object> IvList { get; set; }
        public List<object> HelList { get; set; }
        public List<object> QjList { get; set; }
        public List<object> BzList { get; set; }
    }
}
