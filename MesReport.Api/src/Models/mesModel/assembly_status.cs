/*
 * Tracks the current state of one serial number: its pallet, work order, grades, process position,
 * packing details and several result flags. serial_nbr is the key, so a serial has a single status
 * row, and create_date and last_update are both non-nullable DateTime values.
 */
namespace Warehouse.Models.mesModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class assembly_status
    {
        [Key]
        [StringLength(30)]
        public string serial_nbr { get; set; }

        /// <summary>
        /// pallet_nbr may be null, as may pack_date, power_grade, current_grade, packrule_string
        /// and pack_seq; every other string here is required.
        /// </summary>
        [StringLength(30)]
        public string pallet_nbr { get; set; }

        [Required]
        [StringLength(30)]
        public string workorder { get; set; }

        [Required]
        [StringLength(20)]
        public string product_code { get; set; }

        /// <summary>
        /// schedule_nbr allows 45 characters here but only 20 in assembly_basis, so a value longer
        /// than 20 fits this row but not the basis row.
        /// </summary>
        [Required]
        [StringLength(45)]
        public string schedule_nbr { get; set; }

        [Required]
        [StringLength(5)]
        public string serial_status { get; set; }

        [Required]
        [StringLength(10)]
        public string exterior_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string el_grade { get; set; }

        [Required]
        [StringLength(10)]
        public string final_grade { get; set; }

        /// <summary>
        /// process_idx is a byte, so it ranges from 0 to 255.
        /// </summary>
        public byte process_idx { get; set; }

        [Required]
        [StringLength(20)]
        public string process_code { get; set; }

        public DateTime create_date { get; set; }

        public DateTime last_update { get; set; }

        public DateTime? pack_date { get; set; }

        public short? power_grade { get; set; }

        [StringLength(10)]
        public string current_grade { get; set; }

        [StringLength(100)]
        public string packrule_string { get; set; }

        /// <summary>
        /// pack_seq is a nullable byte, so it is either null or a value from 0 to 255.
        /// </summary>
        public byte? pack_seq { get; set; }

        [Required]
        [StringLength(20)]
        public string jbox_status { get; set; }

        [Required]
        [StringLength(50)]
        public string ny_result { get; set; }

        [Required]
        [StringLength(20)]
        public string pass_flag { get; set; }
    }
}
