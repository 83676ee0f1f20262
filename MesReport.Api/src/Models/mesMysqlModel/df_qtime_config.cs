/*
 * Maps one row of js_mes.df_qtime_config. Each row links a FromStep to a ToStep with a JudgeFlg
 * and an integer LimitTime, plus audit columns for creation and last update.
 */
using System;
using System.Web;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.df_qtime_config")]
    public class df_qtime_config
    {
        /// <summary>
        /// There is no Key attribute here. By naming convention this ID becomes the key, and as an
        /// int key it is treated as database-generated unless configured elsewhere.
        /// </summary>
        public int ID { get; set; }

        [StringLength(45)]
        public string QtimeName { get; set; }

        [StringLength(45)]
        public string FlowID { get; set; }

        [StringLength(45)]
        public string WorkShop { get; set; }

        [StringLength(45)]
        public string WorkOrder { get; set; }

        [StringLength(45)]
        [Required]
        public string FromStep { get; set; }

        [StringLength(45)]
        [Required]
        public string ToStep { get; set; }

        [StringLength(45)]
        [Required]
        public string JudgeFlg { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value is saved as 0.
        /// </summary>
        public int LimitTime { get; set; }

        [StringLength(1)]
        public string Status { get; set; }

        [StringLength(45)]
        public string CreateUserID { get; set; }

        public DateTime? CreateTime { get; set; }

        [StringLength(45)]
        public string LastUpdateUserID { get; set; }

        public DateTime? LastUpdateTime { get; set; }

        [StringLength(145)]
        public string Remark { get; set; }
    }
}
