/*
 * Cloud link between one user key and one role key.
 */
namespace One.MesGroup.GalvevexCloud
{
    [System.Serializable]
    public sealed class RoleMember
    {
        public string RoleKey { get; set; }
        public string UserKey { get; set; }

    }
}
