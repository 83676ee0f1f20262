/*
 * Maps one row of js_mes.df_userbasic, keyed by a UserID of up to 25 characters. Each row holds
 * profile, workshop, group and department fields, account dates and a one-character State.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_userbasic")]
    public class df_userbasic
    {
        [Key]
        [StringLength(25)]
        public string UserID { get; set; }

        [StringLength(55)]
        public string NickName { get; set; }

        /// <summary>
        /// Up to 255 characters. Apart from UserID, every column here is nullable or an unrequired
        /// string, so a row can be saved with only its key.
        /// </summary>
        [StringLength(255)]
        public string PassWord { get; set; }

        [StringLength(15)]
        public string WorkShop { get; set; }

        [StringLength(5)]
        public string banci_id { get; set; }

        [StringLength(45)]
        public string MainGroupName { get; set; }

        public int? DepID { get; set; }

        [StringLength(45)]
        public string Dept { get; set; }

        public DateTime? CreateDate { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? LastChangePWDTime { get; set; }

        [StringLength(1)]
        public string State { get; set; }

        [StringLength(15)]
        public string Phone { get; set; }
    }
}
