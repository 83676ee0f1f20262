/*
 * Maps one row of js_mes.df_nameplate_data, keyed by Product_Type and NAMEPLATE_Type in that
 * order. Electrical values such as PMAX, VMP, VOC and ISC are held as strings of up to 20
 * characters, so any numeric use must parse them first. IMP, by contrast, is not Required.
 */
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_nameplate_data")]
    public class df_nameplate_data
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string Product_Type { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string NAMEPLATE_Type { get; set; }

        /// <summary>
        /// A Required string must be non-null and non-empty for validation to pass. This holds for
        /// STANDARD_PWR, PMAX, VMP, VOC, ISC and MAX_SYS_VOLTAGE.
        /// </summary>
        [StringLength(20)]
        [Required]
        public string STANDARD_PWR { get; set; }

        [StringLength(20)]
        [Required]
        public string PMAX { get; set; }

        [StringLength(20)]
        [Required]
        public string VMP { get; set; }

        [StringLength(20)]
        public string IMP { get; set; }

        [StringLength(20)]
        [Required]
        public string VOC { get; set; }

        [StringLength(20)]
        [Required]
        public string ISC { get; set; }

        [StringLength(20)]
        [Required]
        public string MAX_SYS_VOLTAGE { get; set; }

        [StringLength(20)]
        public string MAX_SERIES_FUSE { get; set; }

        [StringLength(20)]
        public string MIN_BYPASS_DIODE { get; set; }

        [StringLength(20)]
        public string MODULE_APP { get; set; }

        [StringLength(20)]
        public string FIRE_RATING { get; set; }

        [StringLength(255)]
        public string ParameterString { get; set; }
    }
}
