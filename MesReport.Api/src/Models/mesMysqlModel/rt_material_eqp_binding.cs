/*
 * Maps rows of js_mes.rt_material_eqp_binding, which pair an EqpID with a ProduceNotice and a
 * material barcode and name. ID is the key by naming convention, and no column here is marked
 * Required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel {
    [Table("js_mes.rt_material_eqp_binding")]
    public class rt_material_eqp_binding
    {
        public long ID { get; set; }

        [StringLength(45)]
        public string EqpID { get; set; }

        [StringLength(45)]
        public string ProduceNotice { get; set; }

        [StringLength(45)]
        public string MaterialBarcode { get; set; }

        [StringLength(45)]
        public string MaterialName { get; set; }

        [StringLength(15)]
        public string UserID { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(5)]
        public string Flg { get; set; }

        /// <summary>
        /// TimingControl is a nullable int, while TimingControlFlg and Flg are capped at 1 and 5
        /// characters, so longer values fail validation.
        /// </summary>
        public int? TimingControl { get; set; }

        [StringLength(1)]
        public string TimingControlFlg { get; set; }
    }
}
