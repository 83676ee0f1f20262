/*
 * Maps rows of js_mes.barcode_rework, each holding a pallet number, module id, operator, workshop,
 * banci and template.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.barcode_rework")]
    public class barcode_rework {

        [StringLength(40)]
        public string pallet_no { get; set; }

        [StringLength(20)]
        public string OP { get; set; }

        [StringLength(10)]
        public string workshop { get; set; }

        [StringLength(10)]
        public string banci { get; set; }

        /// <summary>
        /// Create_Date alone is the key, so Entity Framework identifies and tracks each row only by
        /// this timestamp.
        /// </summary>
        [Key]
        public System.DateTime Create_Date { get; set; }

        [StringLength(20)]
        public string template { get; set; }

        [StringLength(40)]
        public string module_id { get; set; }
    }
}
