/*
 * Query input with pallet, serial and lowercase begin and end times as required non-blank strings
 * and a work-order list that must only be non-null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class PackDelHistoryModel
    {
        [Required]
        public string PalletNum { get; set; }

        [Required]
        public List<string> WorkOrder { get; set; }

        [Required]
        public string SerialNum { get; set; }

        [Required]
        public string begintime { get; set; }


        [Required]
        public string endtime { get; set; }
    }
}
