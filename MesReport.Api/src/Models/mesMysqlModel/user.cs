/*
 * Maps a user account in js_mes.users. It holds identity fields, a password hash and salt, audit
 * dates with user ids, an IsActive value, and the collections of the user's permissions and roles.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.users")]
    public class user
    {
        /// <summary>
        /// The constructor sets both collections to empty HashSets, so permissions and roles can be
        /// added to a new user without a null check.
        /// </summary>
        public user()
        {
            userpermissions = new HashSet<userpermission>();
            userroles = new HashSet<userrole>();
        }

        public int UserId { get; set; }

        [Required]
        [StringLength(100)]
        public string Username { get; set; }

        [Required]
        [StringLength(100)]
        public string DisplayName { get; set; }

        [StringLength(100)]
        public string Email { get; set; }

        [Required]
        [StringLength(4)]
        public string Source { get; set; }

        /// <summary>
        /// PasswordHash and PasswordSalt are both required and have fixed maximum lengths, so a
        /// longer hash or salt fails validation.
        /// </summary>
        [Required]
        [StringLength(86)]
        public string PasswordHash { get; set; }

        [Required]
        [StringLength(10)]
        public string PasswordSalt { get; set; }

        public DateTime? LastDirectoryUpdate { get; set; }

        [StringLength(100)]
        public string UserImage { get; set; }

        /// <summary>
        /// InsertDate and InsertUserId are required value types, while the UpdateDate and
        /// UpdateUserId pair may be null.
        /// </summary>
        public DateTime InsertDate { get; set; }

        public int InsertUserId { get; set; }

        public DateTime? UpdateDate { get; set; }

        public int? UpdateUserId { get; set; }

        /// <summary>
        /// IsActive is a short, not a bool.
        /// </summary>
        public short IsActive { get; set; }

        /// <summary>
        /// Both collections are virtual, which lets an ORM proxy subclass override them so they
        /// load on access.
        /// </summary>
        public virtual ICollection<userpermission> userpermissions { get; set; }

        public virtual ICollection<userrole> userroles { get; set; }
    }
}
