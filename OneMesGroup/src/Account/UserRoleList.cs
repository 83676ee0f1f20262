/*
 * A plain class without table attributes that holds a role's id and name together with its menu
 * group, user key and profile.
 */
namespace One.MesGroup.Account
{

    /// <summary>用户的 MES 菜单角色。</summary>
    public class UserRoleList
    {
        public string Key { get; set; }

        public int Id { get; set; }

        public string RoleName { get; set; }

        public int MenuGroupId { get; set; }

        public string UserKey { get; set; }

        public string Profile { get; set; }
    }

}
