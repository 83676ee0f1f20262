/*
 * Cloud role record with its permissions embedded. SyncService sets Type to 1 and takes Name from
 * the local Caption, and ToString never returns null.
 */
namespace One.MesGroup.GalvevexCloud
{
    public class Role
    {
        public string Key { get; set; }
        public long Flag { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string Description { get; set; }
        public string Remark { get; set; }
        public RolePermission[] Permissions { get; set; }

        public override string ToString() => Name ?? "";
    }
}
