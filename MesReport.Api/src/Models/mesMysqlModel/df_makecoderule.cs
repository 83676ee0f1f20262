/*
 * Maps one row of js_mes.df_makecoderule, keyed by the pair RuleID and SubID. The ParaName and
 * ParaValue text columns are each capped at 45 characters.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_makecoderule")]
    public class df_makecoderule
    {
        /// <summary>
        /// First part of the composite key. DatabaseGenerated None means the caller must set it
        /// before insert, because the database supplies no value.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int RuleID { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int SubID { get; set; }

        [StringLength(45)]
        public string ParaName { get; set; }

        [StringLength(45)]
        public string ParaValue { get; set; }

        public DateTime? CreateDate { get; set; }

        [StringLength(45)]
        public string Remark { get; set; }

        [StringLength(45)]
        public string SampleCode { get; set; }

        [StringLength(5)]
        public string Flg { get; set; }
    }
}
