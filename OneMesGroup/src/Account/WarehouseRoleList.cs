/*
 * A plain class without table attributes that pairs a user key and a profile with one warehouse
 * key.
 */
namespace One.MesGroup.Account
{

    /// <summary>用户可盘点的仓库。</summary>
    public class WarehouseRoleList
    {
        public string userKey { get; set; }

        public string profile { get; set; }

        public string warehouseKey { get; set; }
    }

}
