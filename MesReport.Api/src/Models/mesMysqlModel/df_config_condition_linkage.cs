/*
 * Maps js_mes.df_config_condition_linkage: pairs of primary and secondary source names, with
 * display names, sequences, a family remark and a state.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_config_condition_linkage")]
    public class df_config_condition_linkage {

        
        /// <summary>
        /// The key is (LINKDESCRIPTION, PRISOURCENAME, SECSOURCENAME) in that order. The order
        /// comes from the Column Order values, not from the order in which the properties are
        /// declared.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(255)]
        public string LINKDESCRIPTION { get; set; }

        [StringLength(255)]
        public string PRIDISPLAYNAME { get; set; }

        
        [Key]
        [Column(Order = 1)]
        [StringLength(50)]
        public string PRISOURCENAME { get; set; }

        [StringLength(255)]
        public string SECDISPLAYNAME { get; set; }

        [Key]
        [Column(Order = 2)]
        [StringLength(50)]
        public string SECSOURCENAME { get; set; }

        /// <summary>
        /// Sequences are strings of up to 3 characters, so ordering by them is textual; for
        /// example, "10" sorts before "9".
        /// </summary>
        [StringLength(3)]
        public string PRISEQUENCE { get; set; }

        [StringLength(3)]
        public string SECSEQUENCE { get; set; }

        [StringLength(45)]
        public string family_remark { get; set; }

        [StringLength(45)]
        public string sourceName { get; set; }

        [StringLength(5)]
        public string State { get; set; }
    }
}
