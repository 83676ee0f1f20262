/*
 * Records one reprint event per row: the serial number that was printed, the PrintTemplate used,
 * the process_name, the create_date, and the op_id and pc_id values.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
  

    public class assembly_Reprintlog
    {
        /// <summary>
        /// ID carries no [Key] attribute, so which property is the key is left to the mapping
        /// convention.
        /// </summary>
        public int ID { get; set; }

        [Required]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        [Required]
        [StringLength(50)]
        public string PrintTemplate { get; set; }

        [Required]
        [StringLength(30)]
        public string process_name { get; set; }

        public DateTime create_date { get; set; }

        [Required]
        [StringLength(20)]
        public string op_id { get; set; }

        [Required]
        [StringLength(50)]
        public string pc_id { get; set; }
    }
}
