/*
 * Maps js_mes.rt_worksite_common with a three-part key of module_id, lotserial and create_time.
 * One module and lot can therefore have many rows, as long as their times differ.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_worksite_common")]
    public class rt_worksite_common
    {
        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 0)]
        [StringLength(80)]
        public string module_id { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 1)]
        [StringLength(80)]
        public string lotserial { get; set; }

        /// <summary>
        /// Required and two characters at most, so EF validation rejects a null, empty or longer
        /// value.
        /// </summary>
        [Required]
        [StringLength(2)]
        public string active_type { get; set; }

        [Required]
        [StringLength(20)]
        public string eqp_id { get; set; }

        /// <summary>
        /// Key order 2, after module_id and lotserial. A DateTime key part must match exactly for
        /// Find to locate the row.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [Column(Order = 2)]
        public DateTime create_time { get; set; }

        [Required]
        [StringLength(20)]
        public string op { get; set; }

        [StringLength(45)]
        public string workshop { get; set; }

        [StringLength(45)]
        public string worksite { get; set; }

        [StringLength(20)]
        public string banci { get; set; }

        [StringLength(45)]
        public string rt_worksite_commoncol { get; set; }
    }
}
