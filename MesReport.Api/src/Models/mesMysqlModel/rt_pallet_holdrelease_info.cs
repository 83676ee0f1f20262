/*
 * Maps one row of js_mes.rt_pallet_holdrelease_info for Entity Framework, with reason, time and
 * user fields kept for both the hold side and the release side.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_pallet_holdrelease_info")]
    public class rt_pallet_holdrelease_info
    {
        /// <summary>
        /// By EF convention the int property named ID is the key and is generated by the database,
        /// so it needs no value before insert.
        /// </summary>
        public int ID { get; set; }

        [StringLength(45)]
        public string BatchNo { get; set; }

        [StringLength(45)]
        public string PalletNo { get; set; }

        [StringLength(45)]
        public string State { get; set; }

        [StringLength(145)]
        public string HoldReason { get; set; }

        public DateTime? HoldTime { get; set; }

        [StringLength(45)]
        public string HoldUserID { get; set; }

        [StringLength(145)]
        public string ReleaseReason { get; set; }

        public DateTime? ReleaseTime { get; set; }

        [StringLength(45)]
        public string ReleaseUserID { get; set; }
    }
}
