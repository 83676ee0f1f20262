/*
 * Maps one row of wh.tusers for Entity Framework: login name, display name, workshop, stored
 * password and salt, image, audit fields, an active flag and the user's role links. The
 * constructor starts the role collection empty, so tuserrole entries can be added to a new user
 * right away.
 */
namespace Warehouse.Models.Permission {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tusers")]
    public class tuser {

        /// <summary>
        /// Gives every newly constructed user a non-null, empty role set, so callers can add links
        /// without checking for null first.
        /// </summary>
        public tuser() {
            this.tuserroles = new HashSet<tuserrole>();
        }

        [Key]
        public int UserId { get; set; }

        [Required]
        [StringLength(100)]
        public string Username { get; set; }

        [Required]
        [StringLength(100)]
        public string DisplayName { get; set; }

        [StringLength(100)]
        public string workshop { get; set; }

        [Required]
        [StringLength(86)]
        public string Password { get; set; }

        [StringLength(10)]
        public string PasswordSalt { get; set; }

        public DateTime? LastDirectoryUpdate { get; set; }

        [StringLength(100)]
        public string UserImage { get; set; }

        /// <summary>
        /// Computed means the database fills this column on insert and update. Entity Framework
        /// never sends a value for it and reads the stored one back after saving.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime Createtime { get; set; }

        public int CreateUserId { get; set; }

        public DateTime? UpdateDate { get; set; }

        public int? UpdateUserId { get; set; }

        public short IsActive { get; set; }

        public virtual ICollection<tuserrole> tuserroles { get; set; }
    }
}
