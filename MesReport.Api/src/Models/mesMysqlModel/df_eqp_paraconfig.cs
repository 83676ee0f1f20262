/*
 * Maps js_mes.df_eqp_paraconfig, one row per (EqpID, ParaName) with standard and current values, a
 * flag, a spare part id and a last update time.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_eqp_paraconfig")]
    public class df_eqp_paraconfig {

        [Key]
        [Column(Order = 0)]
        [StringLength(45)]
        public string EqpID { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(45)]
        public string ParaName { get; set; }

        /// <summary>
        /// Both values are strings of up to 45 characters, so comparing them is textual unless they
        /// are parsed first.
        /// </summary>
        [StringLength(45)]
        public string StandardValues { get; set; }

        [StringLength(45)]
        public string CurrentValues { get; set; }

        [StringLength(2)]
        public string Flg { get; set; }

        [StringLength(45)]
        public string SparePartID { get; set; }

        public DateTime? LastUpDateTime { get; set; }
    }
}
