/*
 * Pushes MES account data from the local database to a cloud open API: roles with their
 * permissions, users, selected proofs and role memberships, each sent as one batch through
 * OpenPost. CanSync reads the cloud settings (API URL, org key and token) once into static fields,
 * and all instances share them. Both constructors refuse to build a service when any of the three
 * settings is empty. Each public Sync method lists local rows, maps them to the GalvevexCloud
 * shapes with the Convert overloads, and posts them. A response other than ok is logged and then
 * raised as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesGroup.Account;
using Apewer;
using Apewer.Source;
using One.MesGroup.Server;
using One.MesGroup.Poly;

namespace One.MesGroup.GalvevexCloud
{
    [Cron(60)]
    public sealed class SyncService : System.IDisposable
    {
        /// <summary>
        /// Writes one log line under the GalvevexCloud category, with the parts joined by " | ".
        /// </summary>
        static void Log(params string[] strings) => Logger.Write("GalvevexCloud", TextUtility.Join(" | ", strings));

        public SyncService(IDbClient mesGroup)
        {
            if (mesGroup == null) throw new ArgumentNullException(nameof(mesGroup));
            // The settings are checked at construction, so no instance exists without a configured
            // client.
            if (!CanSync) throw new InvalidOperationException("当前组织不支持同步。");
            _source = mesGroup;
            _service = new Poly.Service(_source);
        }

        public SyncService(Poly.Service mesGroup)
        {
            if (mesGroup == null) throw new ArgumentNullException(nameof(mesGroup));
            if (!CanSync) throw new InvalidOperationException("当前组织不支持同步。");
            // Reuses the service's own Source, so both objects query through the same client.
            _source = mesGroup.Source;
            _service = mesGroup;
        }


        /// <summary>
        /// Disposes the database client, including when it was taken from a passed Poly.Service.
        /// </summary>
        public void Dispose()
        {
            _source.Dispose();
        }

        Poly.Service _service;
        IDbClient _source;

        /// <summary>
        /// These are static, so the settings load once per process. _client is created on the first
        /// CanSync call that finds all three values present.
        /// </summary>
        static bool _org_loaded = false;
        static string _api_url, _org_key, _org_token;
        static ApiClient _client = null;

        public static bool CanSync
        {
            get
            {
                // Loading happens only on the first call, and later calls do not read the settings
                // again.
                if (!_org_loaded)
                {
                    _api_url = Server.Service.GetCloudApiUrl();
                    _org_token = Server.Service.GetCloudApiToken();
                    _org_key = Server.Service.GetCloudOrgKey();
                    _org_loaded = true;
                }
                // If any of the three values is empty, sync is disabled and _client is left unset.
                if (!_api_url.NotEmpty() || !_org_key.NotEmpty() || !_org_token.NotEmpty()) return false;
                if (_client == null) _client = new ApiClient(_api_url);
                return true;
            }
        }

        /// <summary>
        /// Every open call sends the org key and token as headers and passes 60000 as the timeout.
        /// The response is logged before its status is checked, so failures are logged too.
        /// </summary>
        Json OpenPost(string function, object data)
        {
            var headers = new StringPairs();
            headers.Add("org-key", _org_key);
            headers.Add("token", _org_token);
            var response = _client.Post("open", function, data, headers, 60000);
            Log("OpenPost", function, "Status = " + response.Status, "Message = " + response.Message);
            // Any status other than "ok" throws with the server's message, which ends the calling
            // Sync method.
            if (response.Status != "ok") throw new Exception(response.Message);
            return response.Data;
        }

        /// <summary>同步 MES 角色。</summary>
        public void SyncRoles()
        {
            var roles = _source.List<Account.Role>(0);
            // With no local roles nothing is posted, so no empty role list is sent to the cloud.
            if (roles.IsEmpty())
            {
                Log("SyncRoles", "没有本地角色。");
                return;
            }
            // All role permissions are loaded once here and then filtered per role in
            // ConvertPermissions.
            var permissions = _service.Account.ListRolePermission();
            var cloudRoles = ConvertRoles(roles, permissions);
            OpenPost("SaveMesGroupRoles", new { roles = cloudRoles });
        }

        One.MesGroup.GalvevexCloud.Role[] ConvertRoles(Account.Role[] roles, Account.RolePermission[] permissions)
        {
            return roles.Map(r => ConvertRole(r, permissions));
        }

        One.MesGroup.GalvevexCloud.Role ConvertRole(Account.Role role, Account.RolePermission[] permissions)
        {
            var converted = new One.MesGroup.GalvevexCloud.Role();
            converted.Key = role.Key;
            converted.Flag = role.Flag;
            // The cloud Name comes from the local Caption, and Type is fixed to 1 for every role.
            converted.Name = role.Caption;
            converted.Type = 1;
            converted.Permissions = ConvertPermissions(role, permissions);
            return converted;
        }

        One.MesGroup.GalvevexCloud.RolePermission[] ConvertPermissions(Account.Role role, Account.RolePermission[] permissions)
        {
            // A role with no matching permissions gets an empty array.
            return permissions.FindAll(p => p.RoleKey == role.Key).Map(p => ConvertPermission(p));
        }

        One.MesGroup.GalvevexCloud.RolePermission ConvertPermission(Account.RolePermission permission)
        {
            var converted = new One.MesGroup.GalvevexCloud.RolePermission();
            converted.RoleKey = permission.RoleKey;
            converted.PermissionID = permission.PermissionID;
            return converted;
        }

        public void SyncUsers()
        {
            var users = _source.List<Account.User>(0);
            var cloudUsers = Convert(users);
            OpenPost("SaveMesGroupUsers", new { users = cloudUsers });
        }

        One.MesGroup.GalvevexCloud.User[] Convert(Account.User[] users)
        {
            return users.Map(user => Convert(user));
        }

        One.MesGroup.GalvevexCloud.User Convert(Account.User user)
        {
            var item = new One.MesGroup.GalvevexCloud.User();
            item.Key = user.Key;
            item.Flag = user.Flag;
            item.Nick = user.Nick;
            item.Gender = user.Gender;
            item.Icon = user.Icon;
            item.Phone = user.TelPhone;
            item.IdCard = user.IdCard;
            // Enabled is 1 only when Flag is 1 and PortalKey is empty. Flag 1 with no PortalKey
            // gives 1, Flag 1 with a PortalKey gives 0, and Flag 2 gives 0.
            item.Enabled = user.Flag == 1 ? 1 : 0;
            if (user.PortalKey.NotEmpty()) item.Enabled = 0;
            return item;
        }

        /// <summary>同步密码。</summary>
        public void SyncProofs()
        {
            var proofs = _source.List<Account.Proof>(1);
            var items = Convert(proofs);
            OpenPost("SaveMesGroupProofs", new { proofs = items });
        }

        One.MesGroup.GalvevexCloud.Proof[] Convert(Account.Proof[] proofs)
        {
            // Proofs of unsupported types convert to null and are dropped before posting.
            return proofs.Map(proof => Convert(proof)).FindAll(proof => proof != null);
        }

        One.MesGroup.GalvevexCloud.Proof Convert(Account.Proof proof)
        {
            // Only proofs of type 1 or 3 are copied, field by field.
            switch (proof.Type)
            {
                case 1:
                case 3:
                    var item = new One.MesGroup.GalvevexCloud.Proof();
                    item.UserKey = proof.User;
                    item.Type = proof.Type;
                    item.Name = proof.Name;
                    item.Value = proof.Value;
                    return item;
            }
            return null;
        }

        void SyncMembers()
        {
            var roleMembers = _source.List<Account.RoleMember>(1);
            var users = _source.List<Account.User>(1);
            var permissions = _service.Account.ListRolePermission();
            Convert(roleMembers, users, permissions);
        }

        One.MesGroup.GalvevexCloud.Member[] Convert(Account.RoleMember[] members, Account.User[] users, Account.RolePermission[] permissions)
        {
            // Each member is paired with the user whose Key equals its UserKey and with all
            // permissions of its role.
            return members.Map(member =>
            {
                var u = users.Find(user => user.Key == member.UserKey);
                var p = permissions.FindAll(e => e.RoleKey == member.RoleKey);
                return Convert(member, u, p);
            }).FindAll(item => item != null);
        }

        One.MesGroup.GalvevexCloud.Member Convert(Account.RoleMember member, Account.User user, Account.RolePermission[] permissions)
        {
            var item = new One.MesGroup.GalvevexCloud.Member();
            item.Alias = user.Nick;
            return item;
        }

        /// <summary>同步用户角色。</summary>
        public void SyncRoleMembers()
        {
            var roleMembers = _source.List<Account.RoleMember>(1);
            var items = Convert(roleMembers);
            OpenPost("SaveMesGroupRoleMembers", new { roleMembers = items });
        }

        One.MesGroup.GalvevexCloud.RoleMember[] Convert(Account.RoleMember[] roleMembers)
        {
            // Produces one cloud role member per local row, copying both keys.
            return roleMembers.Map(member => Convert(member));
        }

        One.MesGroup.GalvevexCloud.RoleMember Convert(Account.RoleMember roleMember)
        {
            var converted = new One.MesGroup.GalvevexCloud.RoleMember();
            converted.RoleKey = roleMember.RoleKey;
            converted.UserKey = roleMember.UserKey;
            return converted;
        }
    }
}
