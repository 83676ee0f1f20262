/*
 * Reads and writes account data, which covers users, login proofs, tickets, messages, variables,
 * menus, roles, permissions, departments and warehouse audit rows, through the AccessorBase
 * helpers over a single database source. Most reads filter on _flag = 1, the normal state. Most
 * deletes set the flag to a deleted value instead of removing the row. Writers either return an
 * error string that is empty or null on success, or they throw SqlException. Some callers chain
 * methods: SetVariable goes through GetVariable, and DeleteWmsUser runs its two updates inside one
 * InTransaction call.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Menu;
using One.MesGroup.Open.Models.WmsDepart;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Account {

    /// <summary>
    /// A sealed accessor with no instance state of its own; every method builds SQL and hands it to
    /// the inherited query, cell, column, insert, update or execute helpers.
    /// </summary>
    public sealed class Accessor : AccessorBase {


        /// <summary>
        /// Creates the accessor without a source, leaving the source to whatever AccessorBase sets
        /// up by default.
        /// </summary>
        public Accessor() { }
        /// <summary>
        /// Passes the given client to the base, so every query in this class runs on that source.
        /// </summary>
        public Accessor(IDbClient source) : base(source) { }

        // 用户。

        public User[] AllUser() => Query<User>(OneAccount.FLAG_NORMAL);
        /// <summary>
        /// Looks the user up by key, and only matches rows whose flag is FLAG_NORMAL.
        /// </summary>
        public User GetUser(string key) => Get<User>(key, OneAccount.FLAG_NORMAL);
        /// <summary>
        /// Deletes softly by setting the flag to FLAG_DELETED, so the row stays in the table and
        /// drops out of the normal-flag reads below.
        /// </summary>
        public string DeleteUser(string key) { return SetFlag<User>(key, OneAccount.FLAG_DELETED); }
        /// <summary>修改用户昵称。</summary>
        public string SetUserNick(string key, string value) => SetColumn<User>("_nick", key, value);
        /// <summary>修改用户头像。</summary>
        public string SetUserIcon(string key, string value) => SetColumn<User>("_icon", key, value);
        /// <summary>修改用户性别。</summary>
        public string SetUserGender(string key, long value) => SetColumn<User>("_gender", key, value);
        /// <summary>修改用户姓名。</summary>
        public string SetUserName(string key, string value) => SetColumn<User>("_name", key, value);
        /// <summary>修改公司。</summary>
        public string SetUserCompany(string key, string value) => SetColumn<User>("_company", key, value);

        /// <summary>
        /// Writes the wms_profile column, which CheckUserAboutIsExist later matches to scope its
        /// uniqueness checks.
        /// </summary>
        public string SetUserWmsProfile(string key, string wmsProfile) => SetColumn<User>("wms_profile", key, wmsProfile);

        /// <summary>
        /// Stores the value in portal_key for the user with the given key, and returns the
        /// SetColumn result.
        /// </summary>
        public string SetUserPortalKey(string key, string value) => SetColumn<User>("portal_key", key, value);

        /// <summary>修改用户超管标识。</summary>
        public string SetUserAdmin(string key, long value) => SetColumn<User>("_admin", key, value);
        /// <summary>搜索部门下的用户。</summary>
        public User[] SearchUserByDepartmentId(string departmentId) {
            // An empty department id returns an empty array instead of querying for blank
            // departments.
            if (departmentId.IsEmpty()) return new User[0];
            // Matches the user's own _department column, not the account_department_member table
            // that GetUsersByDepartment joins.
            string sql = $"select * from _account_user where _flag = 1 and _department = '{ Escape(departmentId) }'";
            return Query<User>(sql);
        }
        //修改用户状态（1启用，2禁用）
        public string SetUserStatus(string key, long value) => SetColumn<User>("[status]", key, value);


        /// <summary>修改凭据标识。</summary>
        public string SetProofFlag(string key, long flag) => SetFlag<Proof>(key, flag);

        /// <summary>列出用户密码凭据。</summary><param name="userKey">用户主键。</param>
        public Proof[] ListProof(string userKey) {
            // The key is normalized by SafeKey but not checked for emptiness, so an empty key
            // still runs the query against _user = ''.
            userKey = userKey.SafeKey();
            string sql = $"select * from _account_proof where _flag = 1 and _user ='{ userKey }'; ";
            return Query<Proof>(sql);
        }

        /// <summary>统计账号名称的数量。</summary>
        public int CountProofName(string name) {
            name = Escape(name);
            string sql = $"select count(_key) from _account_proof where " +
                $" _flag = 1 and _type = { OneAccount.PROOF_TYPE_ACCESS } and _name ='{ name }'; ";
            return Cell(sql).Int32();
        }

        /// <summary>删除用户账号凭据。</summary>
        public void DeleteProofUser(string key) {
            // Unlike the flag-based deletes, this removes the row physically, and only if it is
            // still active.
            string sql = $"delete from _account_proof where " +
                $" _flag = 1 and _key = '{ Escape(key) }'; ";
            var e = Execute(sql);
            // A failed execute becomes a SqlException rather than a returned message.
            if (!e.Success) throw new SqlException(e);
        }

        /// <summary>获取指定用户名称、密码的凭据。</summary>
        public Proof GetProofByUserPass(string user, string pass) => GetProof(OneAccount.PROOF_TYPE_ACCESS, user, pass);


        /// <summary>获取指定用户名称、密码的凭据。</summary>
        public Proof GetProofByMesAccount(string user, string pass) => GetProof(OneAccount.PROOF_TYPE_MESACCOUT, user, pass);

        /// <summary>获取指定用户名、密码的凭据。</summary>
        /// <param name="type">凭据类型。</param>
        public Proof GetProof(long type, string name, string value) {
            // Both values go through Escape before they are bound as @n and @v, so a stored name
            // or value matches only when it equals the escaped form.
            string nm = AccessorBase.Escape(name);
            string vm = AccessorBase.Escape(value);
            string sql = $"select * from _account_proof where " +
                            $"_flag = 1 and " +
                            $"_type = { type } and " +
                            $"_name = @n and " +
                            $"_value = @v "
                            + "order by _updated desc; ";
            // The anonymous object's property names n and v supply the @n and @v parameters.
            var pm = new { n = nm, v = vm };
            using (var query = Source.Query(sql, pm)) {
                if (!query.Success) throw new SqlException(query);
                // Newest first, because of the order by _updated desc, so the most recently
                // updated active proof wins; no match yields null.
                return query.Fill<Proof>().First(null);
            }
        }
        /// <summary>获取指定名称的凭据。</summary>
        public Proof[] QueryProofByName(string name) {
            // An empty name returns null, not an empty array, so callers must check for null.
            if (name.IsEmpty()) return null;
            string sql = $"select * from _account_proof where _flag = 1 and _name = @n " + "order by _updated desc; ";
            var pm = new { n = name };
            using (var q = Source.Query(sql, pm)) {
                if (!q.Success) throw new SqlException(q);
                return q.Fill<Proof>();
            }
        }
        // MES角色列表
        public List<UserRoleList> roleList() {
            // The where clause on both _flag columns drops rows the left join leaves unmatched, so
            // only contacts whose role is also active come back.
            string sql = @"select role._key , role.id Id,role.role_name  RoleName,role.menu_group_id MenuGroupId ,contact.user_key UserKey ,contact._profile Profile
                          from user_role_contact contact
                          left
                          join role role  on role.id = contact.role_id
                          where role._flag = 1 and contact._flag = 1";
            return Query<UserRoleList>(sql).ToList();
        }

        public List<WarehouseRoleList> WarehouseRole() {
            // The aliases map the columns onto WarehouseRoleList, and rows with a blank stock_key
            // are left out.
            string sql = $"select user_key userKey,profile,stock_key warehouseKey from _poly_stockaudit where " +
                $"_flag = 1 and stock_key <> ''; ";
            return Query<WarehouseRoleList>(sql).ToList();
        }
        /// <summary>
        /// 通过角色列出用户角色
        /// </summary>
        public List<UserRoleList> roleListByRoleId() {
            // Joins from role to contact, but the _flag filter on both sides again keeps only
            // matched, active pairs; unlike roleList, no profile column is selected.
            string sql = @"select role._key, role.id Id,role.role_name  RoleName,role.menu_group_id MenuGroupId ,contact.user_key UserKey from role role left join user_role_contact contact on role.id=contact.role_id  where role._flag=1 and contact._flag=1";
            return Query<UserRoleList>(sql).ToList();
        }

        /// <summary>添加用户密码凭据。</summary>
        /// <returns>错误信息。</returns>
        public string AddProofForUserPass(string user, string name, string value, long expires = 0) {
            // ge:用户
            var uk = user.SafeKey();
            // The name and the value are escaped, and the user key is normalized, so each can be
            // compared with the raw input below.
            var ge = AccessorBase.Escape(name);
            var va = AccessorBase.Escape(value);
            // Input that any of these transformations would change is rejected. For example, a
            // name whose escaped form differs from the original fails here, so only values that
            // are already unchanged by escaping get stored.
            if (uk.IsEmpty() || ge.IsEmpty() || uk != user || ge != name || va != value) return "未指定有效参数。";
            // 检查用户是否已存在。
            var sql_proof = "select * from _account_proof where _flag = " + OneAccount.FLAG_NORMAL + " and _type = " + OneAccount.PROOF_TYPE_ACCESS + " and _name = '" + ge + "'; ";

            // The existing-row check runs before the insert, and only active access-type proofs
            // with the same name count as duplicates.
            using (var p = Query(sql_proof)) {
                // Rows is tested before Success, so a failed query with no rows falls through to
                // the second message.
                if (p.Rows > 0) return "无法新增已存在的凭据。";
                if (!p.Success) return "无法检查凭据的存在状态。";
            }
            // 创建为凭据。
            var proof = new Proof();
            // The proof is owned by the user key and always typed as an access proof, whatever
            // type the caller later queries by.
            proof.User = uk;
            proof.Type = OneAccount.PROOF_TYPE_ACCESS;
            proof.Expires = expires;
            proof.Name = ge;
            proof.Value = va;
            // Returns the Insert result, the error text described in the summary.
            return Insert<Proof>(proof);

        }

        // 查看用户的角色
        public List<UserRoleContact> GetUserRoleContact(string userId) {
            // Returns every active role contact of the user as a list.
            string sql = "select * from user_role_contact where   user_key  ='" + Escape(userId) + "' and _flag = 1; ";
            return Query<UserRoleContact>(sql).ToList();
        }

        //获取用户拥有的仓库权限
        public List<StockAudit> GetWareRole(string userId, string profile) {
            // No _flag condition is applied, so rows of every flag for that user and profile are
            // returned.
            string sql = "select * from _poly_stockaudit where   user_key  ='" + Escape(userId) + "'  and profile = '" + Escape(profile) + "'; ";
            return Query<StockAudit>(sql).ToList();
        }

        /// <summary>删除用户密码凭据。</summary>
        public string DeleteProof(string key) {
            // Same soft delete as DeleteUser, applied to the proof table.
            return SetFlag<Proof>(key, OneAccount.FLAG_DELETED);
        }
        /// <summary>检索用户名称相关的用户 Key。忽略大小写。</summary>
        public string SearchUserKeyByProofUser(string user, int type = OneAccount.PROOF_TYPE_ACCESS) {
            // Escapes the name with SourceUtility.Escape before it is embedded in the literal.
            var u = SourceUtility.Escape(user, 0);
            string q = $"select _user from _account_proof where _name = '{ u }' and _flag = 1 and _type = {type}";
            // Returns the first cell, the _user key of a matching active proof of the requested
            // type.
            return Source.Cell(q, false);
        }
        /// <summary>获取类型为 type 的凭据列表。</summary>
        public Proof[] ListProofByType(int type) {
            // Lists every active proof of the given type, with no owner filter.
            string s = $"select * from _account_proof where _flag = 1 and _type = { type }";
            return Source.Query<Proof>(s);
        }

        /// <summary>获取票据。</summary>
        public Ticket GetTicket(string key) => Get<Ticket>(key, OneAccount.FLAG_NORMAL);

        /// <summary>修改票据的过期时间。</summary>
        public string SetTicketExpires(string key, long value) => SetColumn<Ticket>("_expires", key, value);

        /// <summary>删除票据。</summary>
        public string DeleteTicket(string key) => SetFlag<Ticket>(key, OneAccount.FLAG_DELETED);

        /// <summary>删除指定账号下的全部票据。</summary>
        /// <param name="userkey"></param><returns>为空表示操作成功完成，非空表示错误信息。</returns>
        public string DeleteAllTickets(string userkey) {
            // An invalid key returns an error message instead of updating rows with a blank owner.
            string uk = userkey.SafeKey();
            if (uk.IsEmpty()) return "参数 User Key 无效。";
            // The table name is read from the Ticket type's table attribute, so the statement
            // follows any rename of that mapping.
            string t = Apewer.Source.TableAttribute.Parse(typeof(Ticket)).Name;
            string n = Now;
            long f = OneAccount.FLAG_DELETED;
            // Every active ticket of the user is flagged deleted and stamped with the current time
            // in one statement.
            string od = $"update {t} set _updated = '{n}', _flag = {f} where _flag = 1 and _user = '{uk}'; ";
            // Returns Update's string result, while DeleteTicketsByProofKey turns an Execute
            // result into null or the message.
            return Update(od);
        }

        /// <summary>删除指定凭据关联的全部票据。</summary>
        /// <param name="proofkey"></param><returns>为空表示操作成功完成，非空表示错误信息。</returns>
        public string DeleteTicketsByProofKey(string proofkey) {
            string pf = proofkey.SafeKey();
            if (pf.IsEmpty()) return "参数 Proof Key 无效。";
            string t = Apewer.Source.TableAttribute.Parse(typeof(Ticket)).Name;
            string n = Now;
            long f = OneAccount.FLAG_DELETED;
            // Same soft delete as DeleteAllTickets, but selected by the owning proof instead of
            // the user.
            string od = $"update {t} set _updated = '{n}', _flag = {f} where _flag = 1 and _proof = '{pf}'; ";
            var e = Execute(od);
            // Success maps to null; failure maps to the execute message.
            return e.Success ? null : e.Message;
        }

        /// <summary>列出用户权限。</summary>
        public string[] ListPermission(string user) {
            string uk = user.SafeKey();
            // An invalid key yields an empty array without touching the database.
            if (uk.IsEmpty()) return new string[0];
            string sql = $"select _id from _account_permission where _flag = 1 and _user = '{ uk }' ";
            // Returns the _id column of every active direct permission row for the user.
            return Column(sql);
        }

        /// <summary>列出用户角色权限。</summary>
        /// <param name="userKey">用户主键。</param>
        public string[] ListRolePermission(string userKey) {
            string uk = userKey.SafeKey();
            if (uk.IsEmpty()) return new string[0];
            // Walks permission, role, membership and user; the flag filters on every joined table
            // make the left joins act as inner joins, so only permissions reachable through active
            // rows all along the chain are returned.
            string sql = @"
select p.permission_id
from account_role_permission p
left join account_role r on r._key = p.role_key
left join account_role_member m on m.role_key = r._key
left join _account_user u on u._key = m.user_key
where p._flag =1 and r._flag = 1 and m._flag = 1 and u._flag = 1
and u._key = '" + uk + @"'
";
            // Duplicate permission ids are possible when the user holds several roles that grant
            // the same permission, because no distinct is applied.
            return Column(sql);
        }


        /// <summary>列出用户的消息。</summary>
        /// <param name="userkey">用户主键。</param>
        /// <param name="created">消息在什么时间后创建。</param>
        public Message[] ListMessage(string userkey, long created = 0) {
            string uk = userkey.SafeKey();
            // An invalid key returns an empty array.
            if (uk.IsEmpty()) return new Message[0];
            string sql = "select * from _account_message where _flag = 1 and _userkey = '" + uk + "'";
            // The bound is inclusive, and zero or less disables it. For example, created = 100
            // keeps messages created at 100 or later.
            if (created > 0) sql = sql + string.Format(" and _created >= {0}", created);
            // Newest messages come first.
            sql = sql + " order by _created desc";
            return Query<Message>(sql);
        }

        /// <summary>统计用户未读消息数量。</summary>
        public long CountUnreadMessage(string userkey) {
            string uk = userkey.SafeKey();
            if (uk.IsEmpty()) return 0;
            // Unread means _read = 0; SetMessageRead writes that column.
            string sql = "select count(*) from _account_message where _flag = 1 and _userkey = '" + uk + "' and _read = 0";
            // Returns zero when the key is invalid.
            return Cell(sql).Int64();
        }

        /// <summary>设置消息为已读状态。</summary>
        public string SetMessageRead(string key, long value) => SetColumn<Message>("_read", key, value);

        /// <summary>获取一条账号变量。</summary>
        /// <param name="userKey">账号主键。</param>
        /// <param name="name">变量名称。</param>
        public Variable GetVariable(string userKey, string name) {
            // Both an invalid key and an empty name return null, which SetVariable treats as "not
            // present".
            string uk = userKey.SafeKey();
            if (uk.IsEmpty()) return null;
            if (name.IsEmpty()) return null;
            // The user key and the name are bound as parameters here, not embedded in the text.
            string sql = "select * from account_variable where _flag = 1 and user_key = @uk and name = @name";
            var parameter = new { uk = uk, name = name };
            using (var query = Source.Query(sql, parameter)) {
                // Query failures throw, unlike the message-returning writers.
                if (!query.Success) throw new SqlException(query);
                return query.Fill<Variable>().First();
            }
        }

        /// <summary>设置一条账号变量。</summary>
        /// <param name="userKey">账号主键。</param>
        /// <param name="name">变量名称。</param>
        /// <param name="value">变量值。</param>
        public Variable SetVariable(string userKey, string name, string value) {
            // Unlike GetVariable, missing arguments throw ArgumentException instead of returning
            // null.
            string uk = userKey.SafeKey();
            if (uk.IsEmpty()) throw new ArgumentException($"未指定账号主键。");
            if (name.IsEmpty()) throw new ArgumentException($"未指定变量名称。");
            // The raw key is passed on, and GetVariable normalizes it again with SafeKey.
            var c = GetVariable(userKey, name);
            // Absent: a new row is inserted with the normalized key. Present: only Value changes
            // on the loaded row, which is then updated.
            if (c is null) {
                c = new Variable();
                c.UserKey = uk;
                c.Name = name;
                c.Value = value;
                var e = Insert(c);
                // A non-empty error string from Insert is raised as a SqlException.
                if (e.NotEmpty()) throw new SqlException(e);
            }
            else {
                c.Value = value;
                var e = Update(c);
                if (e.NotEmpty()) throw new SqlException(e);
            }
            // Returns the inserted or updated entity, so the caller sees the stored state.
            return c;
        }

        /// <summary>设置存储在此账户下的菜单项是否可用。</summary>
        public string SetMenuEnabled(string menuKey, int enabled) => SetColumn<Menu>("enabled", menuKey, (long)enabled);

        /// <summary>查找一个用户主键对应的菜单。</summary>
        /// <param name="userKey">必须的用户主键。</param>
        public Menu[] QueryUserMenu(string userKey) {
            userKey = userKey.SafeKey();
            // An invalid key returns an empty menu array.
            if (userKey.IsEmpty()) return new Menu[0];
            // The inner query collects distinct menu keys reachable through active role-menu, role
            // and membership rows; the outer join then reloads full menu rows, so a menu granted
            // by two roles appears once.
            string s = @"
select y.*
from (
  select distinct menu._key
  from account_menu menu
  left join account_role_menu rmenu on rmenu._flag = 1 and rmenu.menu_key = menu._key
  left join account_role role on role._flag = 1 and role._key = rmenu.role_key
  left join account_role_member rmember on rmember._flag = 1 and rmember.role_key = role._key
  where menu._flag = 1 and rmember.user_key = '" + userKey + @"'
) x
left join account_menu y on x._key = y._key
";
            return Source.Query<Menu>(s);
        }

        /// <summary>
        /// Stores the new caption in the caption column of the role with the given key.
        /// </summary>
        public string SetRoleCaption(string key, string caption) => SetColumn<Role>("caption", key, caption);

        /// <summary>查找指定角色和账户对应的角色成员。</summary>
        /// <param name="roleKey">必须的角色主键。</param>
        /// <param name="userKey">必须的用户主键。</param>
        public RoleMember[] QueryRoleMember(string roleKey, string userKey) {
            roleKey = roleKey.SafeKey();
            userKey = userKey.SafeKey();
            // Both keys are required, and either one empty returns an empty array.
            if (roleKey.IsEmpty() || userKey.IsEmpty()) return new RoleMember[0];
            // The table name comes from the RoleMember mapping, and only active rows with both
            // keys matching are returned.
            string s = "select * from " + Table<RoleMember>() + " where _flag = 1 and role_key = '" + roleKey + "' and user_key = '" + userKey + "'";
            return Source.Query<RoleMember>(s);
        }
        /// <summary>查找指定角色和菜单对应的角色菜单。</summary>
        /// <param name="roleKey">必须的角色主键。</param>
        /// <param name="menuKey">必须的菜单主键。</param>
        public RoleMenu[] QueryRoleMenu(string roleKey, string menuKey) {
            roleKey = roleKey.SafeKey();
            menuKey = menuKey.SafeKey();
            // Either key empty returns an empty array before any query.
            if (roleKey.IsEmpty() || menuKey.IsEmpty()) return new RoleMenu[0];
            string s = "select * from " + Table<RoleMenu>() + " where _flag = 1 and role_key = '" + roleKey + "' and menu_key = '" + menuKey + "'";
            return Source.Query<RoleMenu>(s);
        }

        /// <summary>查询某个角色拥有的权限。</summary>
        /// <param name="roleKey">角色 Key</param>
        public RolePermission[] QueryRolePermission(string roleKey) {
            roleKey = roleKey.SafeKey();
            if (roleKey.IsEmpty()) return new RolePermission[0];
            // Returns every active permission row of the role.
            string s = "select * from " + Table<RolePermission>() + " where _flag = 1 and role_key = '" + roleKey + "'";
            return Source.Query<RolePermission>(s);
        }

        /// <summary>查询某个角色拥有的权限。</summary>
        /// <param name="roleKey">角色 Key</param>
        public RolePermission[] QueryRolePermission(string roleKey, string permissionID) {
            roleKey = roleKey.SafeKey();
            if (roleKey.IsEmpty()) return new RolePermission[0];
            // This overload also requires a permission id, and binds it as @permId.
            if (permissionID.IsEmpty()) return new RolePermission[0];
            string s = "select * from " + Table<RolePermission>() + " where _flag = 1 and role_key = '" + roleKey + "' and permission_id = @permId ";
            return Source.Query<RolePermission>(s, new { permId = permissionID });
        }

        /// <summary>获取部门的角色。</summary>
        /// <param name="depKey">部门的主键。</param>
        public DepartmentRole[] QueryDepartmentRoles(string depKey) {
            depKey = depKey.SafeKey();
            // An invalid department key returns an empty array.
            if (depKey.IsEmpty()) return new DepartmentRole[0];
            string s = "select * from " + Table<DepartmentRole>() + " where _flag = 1 and department_key = '" + depKey + "'";
            return Query<DepartmentRole>(s);
        }

        /// <summary>根据用户名称删除账户角色关系。</summary>
        public string DeleteRoleMember(User user) {

            // Soft-deletes every active role membership of the user; user.Key is dereferenced, so
            // a null user throws.
            string q = "update account_role_member set _flag = 2,_updated = '" + Now + "' where _flag = 1 and user_key = '" + user.Key + "'";
            var e = Execute(q);
            // Returns e.Message whether or not the execute succeeded, so callers cannot tell
            // success from the value alone.
            return e.Message;
        }

        /// <summary>保存盘点人</summary>
        public string SaveStockAudit(StockAudit req) {

            // Inserts the audit row as given and returns the Insert result.
            return Insert(req);
        }

        #region 用户与组织
        /// <summary>读取一条用户。</summary>
        public User GetUserByName(string name) {
            // The name is escaped first, and an empty result returns null.
            name = SourceUtility.Escape(name, 0);
            if (name.IsEmpty()) return null;
            // One input is matched against _name, _nick and _key, and the first matching active
            // user is returned.
            string sql = $"select * from _account_user where (_name = '{name}' or _nick = '{name}' or _key = '{name}') and _flag = 1";
            return Query<User>(sql).First();
        }

        /// <summary>读取一条用户。</summary>
        public User GetUserById(string id) {
            id = SourceUtility.Escape(id, 0);
            if (id.IsEmpty()) return null;
            // Matches the id column, which is separate from _key.
            string sql = $"select * from _account_user where id = '{id}' and _flag = 1";
            return Query<User>(sql).First();
        }

        /// <summary>通过 workcode 读取一条用户。</summary>
        public User GetUserByCode(string code) {
            code = SourceUtility.Escape(code, 0);
            if (code.IsEmpty()) return null;
            // Matches the workcode column, which GetUserInfoWithDepart exposes as ErpCode.
            string sql = $"select * from _account_user where workcode = '{code}' and _flag = 1";
            return Query<User>(sql).First();
        }

        // 通过 Key 获取用户
        public User GetUserByKey(string Key) {
            // The key is normalized by SafeKey, and an empty result returns null.
            Key = Key.SafeKey();
            if (Key.IsEmpty()) return null;
            string sql = $"select * from _account_user where _key = '{Key}' and _flag = 1";
            return Query<User>(sql).First();
        }


        /// <summary>通过name获取用户</summary>
        public User GetUserByUserName(string userName) {
            // Finds the user through an active proof with that name. No type filter is applied, so
            // proofs of any type can match.
            string sql = $"select b.* from _account_proof a left join _account_user  b on a._user = b._key where a._flag = 1 and b._flag = 1 and a._name = '{Escape(userName)}'";
            return Query<User>(sql).First();
        }

        public User[] GetUsersByDepartment(IEnumerable<string> depKeys) {
            string conditionSql = string.Empty;//搜索条件
            // With no keys, no department filter is added, and every active user is returned.
            if (depKeys.Any()) {
                // Each key is escaped and joined into an in list. For example, keys A and B
                // produce in ('A','B').
                conditionSql = $" and m.department_key in ('{string.Join("','", depKeys.Select(k => Escape(k)))}')";
            }
            // The left join yields one row per active membership, so a user in two departments
            // appears twice; when unfiltered, a user with no membership appears once with a null
            // DepKey.
            string sql =
                $@"SELECT u.*,m.department_key as 'DepKey' from _account_user u
left join account_department_member m on m.user_key = u._key and m._flag = 1
where u._flag = 1{conditionSql}";

            return Query<User>(sql);
        }

        /// <summary>获取部门信息</summary>
        public Department GetDepartment(string userKey) {
            string sql = $@"select d.* from account_department_member m 
left join account_department d on m.department_key = d._key
where m.user_key = '{Escape(userKey)}' and m._flag =1 and d._flag = 1";

            // A user with several memberships gets whichever department row comes first.
            return Query<Department>(sql).FirstOrDefault();
        }



        /// <summary>组织是否存在</summary>
        public bool CheckDepartmentSame(string code = "", string caption = "", string key = "") {
            string sql = string.Empty;
            // Each non-empty argument adds an AND condition, so code and caption must both match
            // the same department when both are given.
            if (code.NotEmpty()) sql += $" and code = '{Escape(code)}'";
            if (caption.NotEmpty()) sql += $" and caption = '{Escape(caption)}'";
            // The key excludes that department, so an edit does not count itself as a duplicate.
            // With no arguments at all, the result is true whenever any active department exists.
            if (key.NotEmpty()) sql += $" and _key <> '{Escape(key)}'";

            string countSql = $"select count(*) from account_department where _flag = 1 {sql}";
            return Cell(countSql).Int64() > 0;
        }

        //删除该用户与部门的关系
        public string DeleteDepartmentMember(User user) {
            // Soft-deletes every active department membership of the user, and returns e.Message
            // whether or not the execute succeeded.
            string q = "update account_department_member set _flag = 2,_updated = '" + Now + "' where user_key = '" + user.Key + "' and _flag = 1";
            var e = Execute(q);
            return e.Message;
        }

        //删除组织
        public string BatchDeleteDepartment(string[] keys) {
            // Flags all listed departments deleted in one statement, with each key escaped; a null
            // array throws in Select.
            string q = "update account_department set _flag = 2,_updated = '" + Now + "' where _flag = 1 and _key in ('" + string.Join("','", keys.Select(k => Escape(k))) + "')";
            var e = Execute(q);
            return e.Message;
        }

        //获取用户信息
        public List<DepUserInfo> GetUserInfoWithDepart(string depCode, string userKey) {
            string conditionSql = "";
            // Filters on the user's _department code, which is joined to
            // oa_department.departmentcode.
            if (depCode.NotEmpty()) {
                conditionSql += $" and b._department = '{Escape(depCode)}'";
            }
            if (userKey.NotEmpty()) {
                conditionSql += $" and b._key = '{Escape(userKey)}'";
            }

            // The group by on every selected column removes duplicate rows, but a user with
            // several active proofs still appears once per account name.
            string sql = $@"SELECT
	b._key as [Key],
	c._key as [DepKey],
	c.departmentname as [DepName],
	c.departmentcode as [DepCode],
	a._name as [AccountName],
	b._name as [Name],
	b.workcode as [ErpCode],
	b.status as [Status]
FROM
	_account_proof a
	LEFT JOIN _account_user b ON a._user = b._key
	LEFT JOIN oa_department c ON b._department = c.departmentcode 
WHERE
	a._flag = 1 
	AND b._flag = 1 {conditionSql}
GROUP BY
	b._key,
	c._key,
	c.departmentname,
	c.departmentcode,
	a._name,
	b._name,
	b.workcode,
	b.status";

            return Query<DepUserInfo>(sql).ToList();
        }

        //当删除用户时需要将该用户的账号密码一起删除
        public string DeleteWmsUser(string key) {
            // The key is escaped once and reused in all three statements.
            key = Escape(key);
            string userDel = $" update _account_user set _flag = 2 where _key = '{key}'";
            string proofSql = "";
            // The proof update is prepared only if the user has active proofs, so the transaction
            // skips it otherwise.
            string sqlProof = $"select _key from _account_proof where _flag = 1 and _user = '{key}'";
            if (Query<Proof>(sqlProof).Length != 0) {
                proofSql = $" update _account_proof set _flag = 2 where _flag = 1 and _user = '{key}'";
            }
            // Inside the transaction the user is flagged first and the proofs second; a failed
            // execute throws, which aborts the function before the second update.
            Func<string> transFunc = () => {
                if (!Execute(userDel).Success)
                    throw new Exception("删除失败");
                if (proofSql.NotEmpty() && !Execute(proofSql).Success)
                    throw new Exception("删除失败");
                return null;
            };
            // Returns InTransaction's result, and the function itself returns null when both
            // updates succeed.
            return InTransaction(transFunc);

        }

        //检查wms用户信息中用户账号、ERP编码、WMS账号(在手机端需要使用的账号)是否已存在
        public bool CheckUserAboutIsExist(string userName, string erpCode, string profile, string key = "") {
            // A missing profile reports "exists", so callers are blocked rather than allowed to
            // save without a profile.
            if (profile.IsEmpty()) return true;
            string conditionSql = "";
            // The name and ERP code conditions are combined with AND. For example, given both, a
            // row matches only if a single account has that name and that workcode.
            if (userName.NotEmpty()) {
                conditionSql += $" and a._name = '{Escape(userName)}'";
            }
            if (erpCode.NotEmpty()) {
                conditionSql += $" and b.workcode = '{Escape(erpCode)}'";
            }
            // A non-empty key excludes that user's own rows, so re-saving an unchanged user does
            // not report a conflict.
            if (key.NotEmpty())
                conditionSql += $" and b._key <> '{Escape(key)}'";
            string sql =
                $@"SELECT 
a._key
FROM
	_account_proof a
	LEFT JOIN _account_user b ON a._user = b._key
	WHERE a._flag = 1 and b._flag = 1 and  b.wms_profile = '{Escape(profile)}' {conditionSql}";
            // True when any active proof of an active user under that profile meets every
            // condition.
            return Query<Proof>(sql).Any() ? true : false;
        }

        #endregion
    }
}
