/*
 * Holds one row of yd9860 data for a barcode on a line_no. Each row has four numbered groups of
 * para, set1, test1, set2hi, set2lo, test2 and result fields, followed by start, finish,
 * total_sec, an overall result and create_time. Every field except id and create_time is a
 * required string, capped at 50 characters except barcode at 100. Numeric or time values in these
 * fields are therefore held as text, and any code that compares or sums them must parse them
 * first. The Table attribute maps the class to js_mes.yd9860_data.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.yd9860_data")]
    public class yd9860_data
    {
        /// <summary>
        /// id has no [Key] attribute, so which property is the key is left to the mapping
        /// convention.
        /// </summary>
        public int id { get; set; }

        [Required]
        [StringLength(100)]
        public string barcode { get; set; }

        [Required]
        [StringLength(50)]
        public string line_no { get; set; }

        /// <summary>
        /// Group 1: each field name ends with the group number 1, so set11 and test11 are set1 and
        /// test1 with that suffix, and set2hi1 is set2hi of group 1.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string para1 { get; set; }

        [Required]
        [StringLength(50)]
        public string set11 { get; set; }

        [Required]
        [StringLength(50)]
        public string test11 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2hi1 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2lo1 { get; set; }

        [Required]
        [StringLength(50)]
        public string test21 { get; set; }

        [Required]
        [StringLength(50)]
        public string result1 { get; set; }

        /// <summary>
        /// Group 2 repeats the seven fields of group 1 with suffix 2, and groups 3 and 4 follow the
        /// same pattern, so a fifth group would mean seven new required fields ending in 5.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string para2 { get; set; }

        [Required]
        [StringLength(50)]
        public string set12 { get; set; }

        [Required]
        [StringLength(50)]
        public string test12 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2hi2 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2lo2 { get; set; }

        [Required]
        [StringLength(50)]
        public string test22 { get; set; }

        [Required]
        [StringLength(50)]
        public string result2 { get; set; }

        [Required]
        [StringLength(50)]
        public string para3 { get; set; }

        [Required]
        [StringLength(50)]
        public string set13 { get; set; }

        [Required]
        [StringLength(50)]
        public string test13 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2hi3 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2lo3 { get; set; }

        [Required]
        [StringLength(50)]
        public string test23 { get; set; }

        [Required]
        [StringLength(50)]
        public string result3 { get; set; }

        [Required]
        [StringLength(50)]
        public string para4 { get; set; }

        [Required]
        [StringLength(50)]
        public string set14 { get; set; }

        [Required]
        [StringLength(50)]
        public string test14 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2hi4 { get; set; }

        [Required]
        [StringLength(50)]
        public string set2lo4 { get; set; }

        [Required]
        [StringLength(50)]
        public string test24 { get; set; }

        [Required]
        [StringLength(50)]
        public string result4 { get; set; }

        /// <summary>
        /// start and finish are strings, not DateTime like create_time, so comparing them as times
        /// requires parsing first.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string start { get; set; }

        [Required]
        [StringLength(50)]
        public string finish { get; set; }

        /// <summary>
        /// total_sec is also text; this class stores it alongside start and finish rather than
        /// computing it from them.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string total_sec { get; set; }

        /// <summary>
        /// result is separate from result1 to result4, and nothing in this class derives it from
        /// them.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string result { get; set; }

        /// <summary>
        /// create_time is the only DateTime field, and apart from id it is the only field that is
        /// not a string.
        /// </summary>
        public DateTime create_time { get; set; }
    }
}
