/*
 * Maps js_mes.rt_cell_distribute: one cell batch keyed by batch number, with its cell_erp_lot,
 * counts, workshop, colour, efficiency range, power, grade and creator.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.rt_cell_distribute")]
    public class rt_cell_distribute
    {
        [Key]
        [StringLength(45)]
        public string cell_batch_no { get; set; }

        [Required]
        [StringLength(45)]
        public string cell_erp_lot { get; set; }

        /// <summary>
        /// batch_count and cell_count_remain are non-nullable ints and are 0 on a new instance.
        /// </summary>
        public int batch_count { get; set; }

        public int cell_count_remain { get; set; }

        [Required]
        [StringLength(20)]
        public string workshop_id { get; set; }

        [Required]
        [StringLength(20)]
        public string cell_color { get; set; }

        /// <summary>
        /// cell_eff_low, cell_eff_up and cell_eff are strings, so comparing them as numbers needs
        /// parsing first; compared as text, "9.5" sorts after "18.2".
        /// </summary>
        [StringLength(20)]
        public string cell_eff_low { get; set; }

        [StringLength(20)]
        public string cell_eff_up { get; set; }

        [StringLength(45)]
        public string cell_eff { get; set; }

        /// <summary>
        /// cell_power is a single-precision float, which keeps about 7 significant digits.
        /// </summary>
        public float cell_power { get; set; }

        [Required]
        [StringLength(20)]
        public string cell_grade { get; set; }

        public DateTime create_date { get; set; }

        [Required]
        [StringLength(45)]
        public string op { get; set; }

        [StringLength(45)]
        public string cell_comp { get; set; }

        [StringLength(45)]
        public string cell_TypeDesc { get; set; }
    }
}
