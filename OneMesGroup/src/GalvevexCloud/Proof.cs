/*
 * Cloud proof record; SyncService fills it only from local proofs of type 1 or 3.
 */
namespace One.MesGroup.GalvevexCloud
{
    [System.Serializable]
    public sealed class Proof
    {
        public string UserKey { get; set; }
        public long Type { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
