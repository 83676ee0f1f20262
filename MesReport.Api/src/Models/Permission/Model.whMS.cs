/*
 * Maps three permission tables in the wh schema through data annotations: trole owns its
 * trolepermission rows by RoleId, while tpermission here has no navigation back to those rows.
 * Inside this namespace the local trole and trolepermission take precedence over the same names in
 * Warehouse.Models.whMS, and tuserrole resolves to the imported one.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Warehouse.Models.whMS;

namespace Warehouse.Models.Permission
{
    #region whMS
    [Table("wh.tpermission")]
    public class tpermission
    {
        [Key]
        public int PermissionId { get; set; }

        [Required]
        [StringLength(100)]
        public string PermissionName { get; set; }

        [StringLength(500)]
        public string Remark { get; set; }
    }


    [Table("wh.troles")]
    public class trole
    {
        public trole()
        {
            trolepermissions = new HashSet<trolepermission>();
            // Both collections start empty so callers can add links without a null check.
            tuserroles = new HashSet<tuserrole>();
        }

        [Key]
        public int RoleId { get; set; }

        [Required]
        [StringLength(100)]
        public string RoleName { get; set; }

        public virtual ICollection<trolepermission> trolepermissions { get; set; }

        public virtual ICollection<tuserrole> tuserroles { get; set; }
    }

    [Table("wh.trolepermissions")]
    public class trolepermission
    {
        [Key]
        public long RolePermissionId { get; set; }

        public int RoleId { get; set; }

        [Required]
        public int PermissionId { get; set; }
        public virtual trole trole { get; set; }
    }
    #endregion

}
