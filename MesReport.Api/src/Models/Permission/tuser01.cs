/*
 * Maps the same wh.tusers table as tuser, with three differences: there is no role collection,
 * CreateUserId is nullable, and Createtime is generated only when a row is inserted.
 */
namespace Warehouse.Models.Permission {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tusers")]
    public class tuser01 {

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
        /// Identity means the database sets Createtime on insert and Entity Framework reads it
        /// back. Later updates do not send it, so it keeps its first value.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime Createtime { get; set; }

        /// <summary>
        /// Nullable here, unlike the int in tuser, so a null column value maps without error.
        /// </summary>
        public int? CreateUserId { get; set; }

        public DateTime? UpdateDate { get; set; }

        public int? UpdateUserId { get; set; }

        public short IsActive { get; set; }

    }
}
