/*
 * Maps a wms_InBound row whose primary key spans nine columns, from id through wks_id. Only
 * current_grade lies outside the key. Because so many columns form the key, EF identifies and
 * tracks a row by all nine values, and changing any of them means a different entity.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class wms_InBound
    {
        /// <summary>
        /// The first key column; with nine key members, id alone does not identify a row to EF.
        /// </summary>
        [Key]
        [Column(Order=0)]
        public int id { get; set; }
        [Key]
        [Column(Order=1)]
        [StringLength(30)]
        public string pallet_nbr { get; set; }
        /// <summary>
        /// DatabaseGeneratedOption.None makes EF send this value itself instead of expecting the
        /// database to create it.
        /// </summary>
        [Key]
        [Column(Order=2)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short power_grade { get; set; }
        /// <summary>
        /// The only member outside the key, so it can be updated without changing the row's
        /// identity.
        /// </summary>
        [StringLength(10)]
        public string current_grade { get; set; }
        [Key]
        [Column(Order=3)]
        [StringLength(10)]
        public string final_grade { get; set; }
        [Key]
        [Column(Order=4)]
        [StringLength(20)]
        public string pack_wks_id { get; set; }
        [Key]
        [Column(Order=5)]
        [StringLength(20)]
        public string pallet_status { get; set; }
        /// <summary>
        /// A DateTime key column, so two rows that differ only in the time component count as
        /// separate entities.
        /// </summary>
        [Key]
        [Column(Order=6)]
        public System.DateTime inboundDate { get; set; }
        [Key]
        [Column(Order=7)]
        [StringLength(50)]
        public string inboundID { get; set; }
        [Key]
        [Column(Order=8)]
        [StringLength(20)]
        public string wks_id { get; set; }
    }
}
