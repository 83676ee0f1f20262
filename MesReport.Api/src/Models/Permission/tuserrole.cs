/*
 * Maps a user-to-role link row of wh.tuserroles, identified by its own long UserRoleId.
 */
namespace Warehouse.Models.Permission {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tuserroles")]
    public class tuserrole {

        [Key]
        public long UserRoleId { get; set; }

        /// <summary>
        /// Named like tuser's key, so Entity Framework convention pairs it with the tuser
        /// navigation as its foreign key.
        /// </summary>
        public int UserId { get; set; }

        public int RoleId { get; set; }

        public virtual trole trole { get; set; }

        public virtual tuser tuser { get; set; }
    }
}
