/*
 * Pushes this site's departments, users and roles to a cloud API on a Cron(60) schedule. The
 * constructor returns when the cloud-api setting is empty, and Sync returns when no cloud org key
 * is found. Sync reads all records through one Account.Service and posts departments, then users,
 * then roles. The two Handle methods turn the local records into the serializable models below.
 * Each Sync* method posts one batch with the org key in an orgKey header and logs the reply.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Account;
using One.MesGroup.Server;
using One.MesGroup.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Cron.Server
{
    /// <summary>
    /// 将本云的部门、用户信息，同步到云端。
    /// </summary>
    [Cron(60)]
    public class SyncPortalInfoToCloud
    {
        /// <summary>
        /// Read through OneProgram.Settings on each access; an empty value switches the job off in
        /// the constructor.
        /// </summary>
        public static string CloudApi { get {  return One.OneProgram.Settings("cloud-api"); } }
        public SyncPortalInfoToCloud()
        {
            if (CloudApi.IsEmpty())
                return;

            Sync();
        }
        public void Sync()
        {

            // Without an org key nothing is read or posted.
            string orgKey = One.MesGroup.Server.Service.GetCloudOrgKey();
            if(orgKey.IsEmpty())
                return;
            using (Account.Service service = new Account.Service())
            {
                var deps = service.QueryLowerDepartment();
                SyncDepartment(deps, orgKey);
                User[] users = service.AllUser(fresh: true, onlyLoginable: false);
                // ToDictionary throws if a user has two proofs or two department memberships; then
                // neither users nor roles are posted, though departments already were.
                var proofs = service.ListGroupProof().ToDictionary(a => a.User);
                var depMembers = service.ListDepartmentMembers().ToDictionary(a => a.UserKey);
                var roleMembers = service.ListRoleMember();
                var userModels = HandleUserSyncModels(users, depMembers, proofs, roleMembers);
                SyncUser(userModels, orgKey);

                Role[] roles = service.ListRole(fresh: false); // 角色不需要刷新。
                var rolePermissions = service.ListRolePermission().ToLookup(a => a.RoleKey); // 每个角色拥有的权限。
                var roleModels = HandleRoleSyncModels(roles, rolePermissions);
                SyncRole(roleModels, orgKey);

                
            }
        }

        /// <summary>
        /// Builds one model per user that passes the proof check below, copying the profile fields
        /// straight from User.
        /// </summary>
        public IEnumerable<UserSyncModel> HandleUserSyncModels(User[] users,Dictionary<string, DepartmentMember> depMembers,
            Dictionary<string,Proof> proofs,RoleMember[] roleMembers)
        {
            var userModels = new List<UserSyncModel>();
            foreach (var user in users)
            {
                var model = new UserSyncModel();
                model.Key = user.Key;
                model.Admin = user.Admin;
                model.Nick = user.Nick;
                model.Gender = user.Gender;
                model.Icon = user.Icon;
                model.Name = user.Name;
                model.OnboardDate = user.OnboardDate;
                model.IdCard = user.IdCard;
                model.TelPhone = user.TelPhone;
                // DepKey stays null for a user with no department membership.
                if (depMembers.ContainsKey(model.Key))
                {
                    model.DepKey = depMembers[model.Key].DepartmentKey;
                }
                // The proof copy, the role keys and the Add all sit inside this check, so a user
                // without a proof record is not sent at all.
                if(proofs.ContainsKey(model.Key))
                {
                    var proof = proofs[model.Key];
                    model.Proof = new ProofSycModel()
                    {
                        Key = proof.Key,
                        UserKey = model.Key,
                        Type = proof.Type,
                        Expires = proof.Expires,
                        Name = proof.Name,
                        Value = proof.Value,
                    };
                    // Scans every role member row for each included user: three rows for the user
                    // give three keys, and none gives an empty array.
                    model.RoleKeys = roleMembers.Where(a => a.UserKey == model.Key).Select(a=>a.RoleKey).ToArray();
                    userModels.Add(model);
                }    
                
            }
            return userModels;
        }

        /// <summary>
        /// Returns one model per role in input order, each carrying all of that role's permission
        /// rows with RoleKey repeated.
        /// </summary>
        public IEnumerable<RoleSyncModel> HandleRoleSyncModels(Role[] roles,ILookup<string,RolePermission> rolePermissions)
        {
            var roleModels = new List<RoleSyncModel>();
            foreach (var role in roles)
            {
                var roleModel = new RoleSyncModel();
                roleModel.Key = role.Key;
                roleModel.Caption = role.Caption;
                // Because the array starts empty, a role with no permission rows is sent with an
                // empty array rather than null.
                roleModel.Permissions = new RolePermissionSyncModel[] { };
                if(rolePermissions.Contains(roleModel.Key))
                {
                    foreach (RolePermission rolePermission in rolePermissions[roleModel.Key])
                    {
                        // The result of Push is assigned back, so each permission row adds one
                        // entry.
                        roleModel.Permissions = roleModel.Permissions.Push(new RolePermissionSyncModel() 
                        { 
                            RoleKey = roleModel.Key, 
                            PermissionId = rolePermission.PermissionID 
                        });
                    }
                }


                roleModels.Add(roleModel);
            }
            return roleModels;
        }



        /// <summary>
        /// Posts the departments as QueryLowerDepartment returned them and logs the reply as JSON;
        /// the reply is not checked, so Sync goes on to users whatever it says.
        /// </summary>
        public void SyncDepartment(IEnumerable<Department> deps,string companyKey)
        {
            var client = new ApiClient(CloudApi, null);
            client.Headers.Add("orgKey", companyKey);
            var result = client.Post("Open", "SyncDepartment", deps);
            Logger.Write(this, "部门信息同步业务", Json.From(result));
        }

        /// <summary>
        /// Same request and logging pattern as SyncDepartment, for user models.
        /// </summary>
        public void SyncUser(IEnumerable<UserSyncModel> users, string companyKey)
        {
            var client = new ApiClient(CloudApi, null);
            client.Headers.Add("orgKey", companyKey);
            var result = client.Post("Open", "SyncUser", users);
            Logger.Write(this, "用户信息同步业务", Json.From(result));
        }

        /// <summary>
        /// Same pattern again, for role models.
        /// </summary>
        public void SyncRole(IEnumerable<RoleSyncModel> roles, string companyKey)
        {
            var client = new ApiClient(CloudApi, null);
            client.Headers.Add("orgKey", companyKey);
            var result = client.Post("Open", "SyncRole", roles);
            Logger.Write(this, "角色信息同步业务", Json.From(result));
        }
    }

    /// <summary>
    /// 部门同步实体模型
    /// </summary>
    [Serializable]
    public class DepartmentSyncModel
    {
        public string Key { get; set; }

        public string OrgKey { get; set; }

        public string ParentKey { get; set; }

        public string Code { get; set; }

        public string Caption { get; set; }    
    }

    /// <summary>
    /// 用户同步实体模型
    /// </summary>
    [Serializable]
    public class UserSyncModel
    {
        public string Key { get; set; }

        public long Admin { get; set; }

        public string Nick { get; set; }

        public long Gender { get; set; }

        public string Icon { get; set; }

        public string Name { get; set; }

        public string OnboardDate { get; set; }

        public string IdCard { get; set; }

        public string TelPhone { get; set; }

        public string DepKey { get; set; }

        /// <summary>
        /// Always set on models from HandleUserSyncModels, which only keeps users that have a
        /// proof.
        /// </summary>
        public ProofSycModel Proof { get; set; }

        public string[] RoleKeys { get; set; }
    }

    /// <summary>
    /// 凭证同步模型
    /// </summary>
    [Serializable]
    public class ProofSycModel
    {
        public string Key { get; set; }

        /// <summary>
        /// Filled with the owning user's key rather than read from the proof.
        /// </summary>
        public string UserKey { get; set; }

        public long Type { get; set; }

        public long Expires { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// 角色同步模型
    /// </summary>
    [Serializable]
    public class RoleSyncModel
    {
        public string Key { get; set; }

        public string Caption { get; set; }

        public RolePermissionSyncModel[] Permissions { get; set; }
    }

    [Serializable]
    public class RolePermissionSyncModel
    {
        public string RoleKey { get; set; }

        public string PermissionId { get; set; }
    }
}
