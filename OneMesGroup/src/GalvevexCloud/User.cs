/*
 * Cloud-side user record posted by SyncService.SyncUsers, which sets Enabled from Flag and
 * PortalKey. ToString shows the nick, or an empty string when the nick is null.
 */
namespace One.MesGroup.GalvevexCloud
{
    [System.Serializable]
    public sealed class User
    {
        public string Key { get; set; }
        public long Flag { get; set; }
        public long Admin { get; set; }
        public string Nick { get; set; }
        public long Gender { get; set; }
        public string Icon { get; set; }
        public string Phone { get; set; }
        public string IdCard { get; set; }
        public int Enabled { get; set; }

        public override string ToString() => Nick ?? "";
    }
}
