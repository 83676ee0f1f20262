/*
 * Maps js_mes.permission_usergroup, one row per user per group. Each row holds the user's
 * nickname, state flag, password field, domain flag, factory, workshop, banci_id, op, dept,
 * creation date and phone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.permission_usergroup")]
    public class permission_usergroup
    {
        /// <summary>
        /// USERNAME and GROUPNAME form the composite key in that order, so a user in several groups
        /// has several rows, and each row repeats the per-user columns.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(40)]
        public string USERNAME { get; set; }

        [StringLength(40)]
        public string NICKNAME { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(255)]
        public string GROUPNAME { get; set; }

        /// <summary>
        /// STATE is a required one-character char column; IsDomainUser below has the same type but
        /// may be null.
        /// </summary>
        [Required]
        [StringLength(1)]
        [Column(TypeName = "char")]
        public string STATE { get; set; }

        [StringLength(255)]
        public string PWD { get; set; }

        [StringLength(45)]
        public string permission_usergroupcol { get; set; }

        [StringLength(1)]
        [Column(TypeName = "char")]
        public string IsDomainUser { get; set; }

        [StringLength(45)]
        public string factory { get; set; }

        [StringLength(45)]
        public string workshop { get; set; }

        [StringLength(20)]
        public string banci_id { get; set; }

        [StringLength(20)]
        public string op { get; set; }

        [StringLength(20)]
        public string dept { get; set; }

        public DateTime? create_date { get; set; }

        [StringLength(12)]
        public string Phone { get; set; }
    }
}
