/*
 * Cloud permission entry for a role; ToString shows the permission ID, or an empty string when the
 * ID is null.
 */
namespace One.MesGroup.GalvevexCloud
{
    public sealed class RolePermission
    {
        [Apewer.Caption("角色主键")]
        public string RoleKey { get; set; }

        [Apewer.Caption("权限 ID")]
        public string PermissionID { get; set; }

        public override string ToString() => PermissionID ?? "";
    }
}
