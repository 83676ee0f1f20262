/*
 * Copies role, role-membership, role-permission and role-menu rows from older tables into the
 * Account entities, and applies per-user WMS profiles through Account.Service, all through the one
 * IDbClient passed in. Each of the four role methods first lists its target entity and returns at
 * once if anything comes back. So each copies only while its target is empty, and a rerun after a
 * partial copy adds nothing. WmsProfile has no such check and repeats its updates on every call.
 */
using Apewer.Source;

namespace One.MesGroup
{
    public static class Migrate
    {
        /// <summary>转移 Menu/__MenuRole 至 Account/__AccountRole。</summary>
        public static void Roles(IDbClient mesGroup)
        {
            // 未导入过。
            var done = !mesGroup.List<Account.Role>(0).IsEmpty();
            if (done) return;

            // 转移。
            var olds = mesGroup.List<Menu.Role>(1);
            // Each old menu role becomes an account role that keeps its key and creation time.
            // RoleName becomes Caption, and Flag is set to 1 whatever the old row held.
            foreach (var old in olds)
            {
                var role = new Account.Role();
                role.Created = old.Created;
                role.Key = old.Key;
                role.Flag = 1;
                role.Caption = old.RoleName;
                mesGroup.Insert(role, null, true);
            }
        }

        /// <summary>转移 account/user_role_contact 至 _account_role_member。</summary>
        public static void RoleMembers(IDbClient mesGroup)
        {
            // 未导入过。
            var done = mesGroup.List<Account.RoleMember>(0).Length > 0;
            if (done) return;

            // 转移。
            var sql = @"
select b._created, b.user_key, r._key as role_key
from user_role_contact b
left join role r on b.role_id = r.id
where b._flag = 1 and r._flag = 1
";
            // The where clause tests r._flag, so rows whose role_id matches no role drop out
            // despite the left join. Each remaining row yields one member with Flag 1.
            using (var q = mesGroup.Query(sql))
            {
                int count = q.Rows;
                for (int i = 0; i < count; i++)
                {
                    // Values are read as text by column name, so the aliases in the query must
                    // match these names.
                    var _created = q.Text(i, "_created");
                    var userKey = q.Text(i, "user_key");
                    var roleKey = q.Text(i, "role_key");
                    var member = new Account.RoleMember();
                    member.Flag = 1;
                    member.Created = _created;
                    member.UserKey = userKey;
                    member.RoleKey = roleKey;
                    mesGroup.Insert(member, null, true);
                }
            }
        }

        /// <summary>转移 Menu.RolePermission 至 Account.RolePermission。</summary>
        public static void RolePermissions(IDbClient mesGroup)
        {
            // 未导入过。
            var done = mesGroup.List<Account.RolePermission>(0).Length > 0;
            if (done) return;

            // 转移。
            var olds = mesGroup.List<Menu.RolePermission>(1);
            foreach (var old in olds)
            {
                // Unlike Roles, Flag is copied from the old row, and the old row's ID is stored as
                // PermissionID.
                var permission = new Account.RolePermission
                {
                    Key = old.Key,
                    Flag = old.Flag,
                    RoleKey = old.RoleKey,
                    PermissionID = old.ID
                };
                mesGroup.Insert(permission, null, true);
            }
        }

        /// <summary>转移 _account_role_menu。</summary>
        public static void RoleMenus(IDbClient mesGroup)
        {
            // 未导入过。
            var done = !mesGroup.List<Account.RoleMenu>(0).IsEmpty();
            if (done) return;

            // 转移。
            var sql = @"
select
    role._key as role_key, m._key as menu_key
    , m.name, m.path, role_name, g.group_name, a.component, p.path, p.name, p.title
from role
left join menu_group g on g.id = role.menu_group_id
left join menu_group_authship a on a.menu_group_id = g.id
left join menu_permission p on p.component = a.component
left join account_menu m on m.name = p.name
where role._flag = 1 and g._flag = 1 and a._flag = 1 and p._flag = 1 and p._key is not null
order by role._key
";
            // The query follows role, then menu group, then authship, then menu_permission by
            // component, then account_menu by name. Only role_key and menu_key are read from each
            // row.
            using (var q = mesGroup.Query(sql))
            {
                int count = q.Rows;
                for (int i = 0; i < count; i++)
                {
                    var roleKey = q.Text(i, "role_key");
                    var menuKey = q.Text(i, "menu_key");
                    // account_menu is left joined and not filtered, so menu_key can be empty when
                    // no menu has the permission's name. Such rows, and rows without a role key,
                    // are skipped rather than inserted.
                    if (!roleKey.IsEmpty() && !menuKey.IsEmpty())
                    {
                        var roleMenu = new Account.RoleMenu();
                        roleMenu.RoleKey = roleKey;
                        roleMenu.Menukey = menuKey;
                        mesGroup.Insert(roleMenu, null, true);
                    }
                }
            }
        }

        /// <summary>转移 user_role_contact_bak@WmsProfile 至 _account_user.Profile。</summary>
        public static void WmsProfile(IDbClient mesGroup)
        {
            // Groups active factory-role memberships by user and keeps the largest _profile, so a
            // user with several factory roles gets a single profile value.
            var sql = @"
select u._key, max(c._profile)
from user_role_contact c
left join _account_user u on u._key = c.user_key
left join role r on r.id  = c.role_id
where c._flag = 1 and u._flag = 1 and r._flag = 1 and r.isFactory = 1
group by u._key
";
            // Keys and values come back as strings from the two selected columns; pairs missing
            // either one are skipped below.
            var groups = mesGroup.Dictionary<string, string>(sql, x => (x as string), x => (x as string), true);
            foreach (var group in groups)
            {
                var userKey = group.Key;
                var profile = group.Value;
                if (userKey.NotEmpty() && profile.NotEmpty())
                {
                    // The first error from SetUserWmsProfile is raised as SqlException and stops
                    // the loop. Profiles already set for earlier users stay set.
                    var accountManager = new Account.Service(mesGroup);
                    var error = accountManager.SetUserWmsProfile(userKey, profile);
                    if (error.NotEmpty())
                        throw new SqlException(error);
                }
            }
        }
    }
}
