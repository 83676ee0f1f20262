/*
 * Serializable cloud member record that holds keys for the user, organization, department and
 * class, plus int marker fields. SyncService fills only Alias, taking it from the user's Nick.
 */
namespace One.MesGroup.GalvevexCloud
{
    [System.Serializable]
    public sealed class Member
    {
        public string Key { get; set; }
        public long Flag { get; set; }
        public string OrgKey { get; set; }
        public string UserKey { get; set; }
        public string Alias { get; set; }
        public string OnboardDate { get; set; }
        public string LogisticsName { get; set; }
        public string DepartmentKey { get; set; }
        public string ClassKey { get; set; }
        public int ClassLeader { get; set; }
        public int IsEquipment { get; set; }
        public int IsWarehouse { get; set; }
        public int IsLogistics { get; set; }
        public string Pcc { get; set; }
        public string Address { get; set; }
        public int DepartAdmin { get; set; }
    }
}
