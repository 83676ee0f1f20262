/*
 * Manages user accounts, login credentials ("proofs"), login tickets, MES tokens, roles, menus,
 * permissions, messages, variables and departments, with every database call going through the Dao
 * accessor. Passwords are trimmed with Security.TrimUser and masked with that trimmed name as
 * salt. Registration and password changes store the masked value as a proof, and login looks it up
 * the same way before issuing a ticket with an expiry stamp. Multi-step writes run inside
 * Dao.InTransaction lambdas, where the first non-empty error string ends the lambda. Most methods
 * report failure as an error string; some throw SqlException or ArgumentException instead.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup.Open.Models.WmsDepart;
using One.MesGroup.Poly;
using One.SoldeVel.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace One.MesGroup.Account
{

    /// <summary>
    /// 账号服务：用户、凭据（用户名与加盐的密码）、票据、角色、菜单、权限与组织。密码以 <see cref="Security.MaskPass"/> 按用户名加盐后保存。
    /// </summary>
    public sealed class Service : IDisposable
    {

        /// <summary>票据的默认有效期（秒）。</summary>
        const long TicketSeconds = 7 * 24 * 3600;

        /// <summary>
        /// Created by either constructor and released by Dispose; every query in this class goes
        /// through it, so the service owns its lifetime.
        /// </summary>
        internal Accessor Dao { get; private set; }

        /// <summary>数据库连接。</summary>
        public IDbClient Source => Dao.Source;

        /// <summary>连接 mes_group。</summary>
        public Service() { Dao = new Accessor(); }

        /// <summary>使用指定的连接。</summary>
        public Service(IDbClient source) { Dao = new Accessor(source); }

        /// <summary>
        /// Disposes the accessor the constructor created, including one built around a
        /// caller-supplied connection.
        /// </summary>
        public void Dispose() => Dao.Dispose();

        T[] ListWhere<T>(string where, object parameters = null) where T : class, new()
        {
            return Dao.Query<T>("select * from " + AccessorBase.Table<T>() + " where _flag = 1" + (where.IsEmpty() ? "" : " and " + where), parameters);
        }

        #region 用户

        /// <summary>列出正常状态的用户；onlyLoginable 时只列出有用户名、密码凭据的用户。每次都从数据库读取。</summary>
        public User[] AllUser(bool fresh = false, bool onlyLoginable = false)
        {
            // Reads the users from the database on every call; without onlyLoginable they are
            // returned unfiltered.
            var users = Dao.AllUser();
            if (!onlyLoginable) return users;
            // Collects the key of every user that owns at least one user-name/password proof. A
            // user with several such proofs appears once in the set, and lookups in the set are
            // constant-time.
            var owners = new HashSet<string>(ListGroupProof().Select(x => x.User));
            // Keeps the accessor's order and drops users without a login proof.
            return users.FindAll(x => owners.Contains(x.Key));
        }

        /// <summary>获取正常状态的用户。每次都从数据库读取。</summary>
        public User GetUser(string key, bool fresh = false)
        {
            // The key is normalised first, and an empty result returns null without touching the
            // database.
            var uk = key.SafeKey();
            if (uk.IsEmpty()) return null;
            return Dao.GetUser(uk);
        }

        public User[] GetUsers(string[] keys)
        {
            // Null or empty input gives an empty array and no query.
            if (keys == null || keys.Length < 1) return new User[0];
            // Loads all users and filters in memory. Duplicate input keys collapse, each found
            // user appears once in the accessor's order, and unknown keys are skipped.
            var set = new HashSet<string>(keys);
            return Dao.AllUser().FindAll(x => set.Contains(x.Key));
        }

        public User GetUserByName(string name) => Dao.GetUserByName(name);

        public User GetUserById(string id) => Dao.GetUserById(id);

        public User GetUserByCode(string code) => Dao.GetUserByCode(code);

        public User GetUserByKey(string key) => Dao.GetUserByKey(key);

        public User GetUserByUserName(string userName) => Dao.GetUserByUserName(userName);

        public User[] SearchUserByDepartmentId(string departmentId) => Dao.SearchUserByDepartmentId(departmentId);

        public List<DepUserInfo> GetUserInfoWithDepart(string depCode = "", string key = "") => Dao.GetUserInfoWithDepart(depCode, key);

        public bool CheckUserAboutIsExist(string userName, string erpCode, string profile, string key = "") => Dao.CheckUserAboutIsExist(userName, erpCode, profile, key);

        /// <summary>保存用户记录，返回错误信息。</summary>
        public string UpdateUser(User user) => Dao.Update(user);

        public string DeleteUser(string key) => Dao.DeleteUser(key);

        public string DeleteWmsUser(string key) => Dao.DeleteWmsUser(key);

        public string SetUserNick(string key, string value) => Dao.SetUserNick(key, value);

        public string SetUserIcon(string key, string value) => Dao.SetUserIcon(key, value);

        public string SetUserGender(string key, long value) => Dao.SetUserGender(key, value);

        public string SetUserName(string key, string value) => Dao.SetUserName(key, value);

        public string SetUserCompany(string key, string value) => Dao.SetUserCompany(key, value);

        public string SetUserWmsProfile(string key, string value) => Dao.SetUserWmsProfile(key, value);

        public string SetUserPortalKey(string key, string value) => Dao.SetUserPortalKey(key, value);

        public string SetUserAdmin(string key, long value) => Dao.SetUserAdmin(key, value);

        /// <summary>设置用户状态（1 启用，2 禁用，3 注销）；keys 可以用逗号分隔多个用户。</summary>
        public string SetUserStatus(string keys, long value)
        {
            // Each comma-separated key is updated separately with no transaction. For "a,b,c", a
            // failure on b leaves a already changed and c untouched.
            foreach (var key in keys.SplitValues())
            {
                var error = Dao.SetUserStatus(key, value);
                if (error.NotEmpty()) return error;
            }
            // Also reached when keys yields no values, so an empty list counts as success.
            return null;
        }

        public string SaveStockAudit(StockAudit req) => Dao.SaveStockAudit(req);

        /// <summary>创建用户，没有凭据。</summary>
        public User CreateUser(string nick, string name)
        {
            // ResetKey assigns a fresh key, and status 1 marks the user enabled. No proof is
            // created, so this user cannot log in by password.
            var record = new User();
            record.ResetKey();
            record.Nick = nick;
            record.Name = name;
            record.status = 1;
            var error = Dao.Insert(record);
            // The insert error text is discarded, and the caller only sees null.
            return error.IsEmpty() ? record : null;
        }

        /// <summary>注册用户，并为其创建用户名、密码凭据。失败时抛出异常。</summary>
        public User RegisterByUserPass(string user, string pass, int gender, string company, string name, string workcode, string id, string profile)
        {
            // The trimmed name is what gets validated, stored as Nick and proof name, and used as
            // the password salt. GetProofByUserPass trims the same way, so login matches.
            var nick = Security.TrimUser(user ?? "");
            if (!Security.CheckUserFormat(nick)) throw new ArgumentException(Security.InvalidUser);
            if (!Security.CheckPassFormat(pass)) throw new ArgumentException(Security.InvalidPass);
            // Uniqueness is checked against proof names, not user records, before anything is
            // written.
            if (Dao.CountProofName(nick) > 0) throw new ArgumentException("用户名已存在。");

            var record = new User();
            record.ResetKey();
            record.Nick = nick;
            record.Gender = gender;
            record.Company = company;
            record.Name = name;
            record.workcode = workcode;
            record.id = id;
            record.profile = profile;
            record.status = 1;

            // The user row and its proof are written in one InTransaction call. An insert error is
            // returned before the proof is attempted.
            var error = Dao.InTransaction(() =>
            {
                var insert = Dao.Insert(record);
                if (insert.NotEmpty()) return insert;
                return Dao.AddProofForUserPass(record.Key, nick, Security.MaskPass(pass, nick));
            });
            // Unlike most methods here, a failure is thrown as SqlException rather than returned.
            if (error.NotEmpty()) throw new SqlException(error);
            return record;
        }

        /// <summary>添加门户账号（没有凭据），返回错误信息。</summary>
        public string AddPortalUser(User user)
        {
            // Negating a record is how this code tests for a missing record.
            if (!user) return "没有指定账号。";
            // Any key the caller set is replaced, and the flag is forced to normal.
            user.ResetKey();
            user.Flag = OneAccount.FLAG_NORMAL;
            return Dao.Insert(user);
        }

        /// <summary>修改门户账号的资料，返回错误信息。</summary>
        public string EditPortalUser(User user)
        {
            if (!user) return "没有指定账号。";
            // Only the fields copied below change; every other stored field, such as status or
            // profile, keeps its saved value.
            var record = GetUser(user.Key);
            if (!record) return "账号不存在。";
            record.Nick = user.Nick;
            record.Name = user.Name;
            record.Gender = user.Gender;
            record.Icon = user.Icon;
            record.Company = user.Company;
            record.department = user.department;
            record.workcode = user.workcode;
            record.id = user.id;
            record.IdCard = user.IdCard;
            record.TelPhone = user.TelPhone;
            record.OnboardDate = user.OnboardDate;
            return Dao.Update(record);
        }

        /// <summary>新增 WMS 员工及其用户名、密码凭据，返回错误信息。</summary>
        public string AddWmsUser(Open.Models.WmsUser.WmsUserAddOrUpdateRequest request, string profile)
        {
            // Trimmed so the proof name and salt match what GetProofByUserPass will compute at
            // login.
            var nick = Security.TrimUser(request.UserName ?? "");
            var record = new User();
            record.ResetKey();
            record.Nick = nick;
            record.Name = request.Name;
            record.workcode = request.ErpCode;
            record.department = request.DepartmentCode;
            record.status = request.Status;
            record.profile = profile;
            // Same user-plus-proof transaction as RegisterByUserPass, but the error is returned
            // instead of thrown.
            return Dao.InTransaction(() =>
            {
                var insert = Dao.Insert(record);
                if (insert.NotEmpty()) return insert;
                return Dao.AddProofForUserPass(record.Key, nick, Security.MaskPass(request.PassWord, nick));
            });
        }

        /// <summary>修改 WMS 员工，并重置其密码，返回错误信息。</summary>
        public string UpdateWmsUser(Open.Models.WmsUser.WmsUserAddOrUpdateRequest request, string profile)
        {
            // Found by the request's UserName through GetUserByName; a missing user returns a
            // message rather than creating one.
            var record = Dao.GetUserByName(request.UserName);
            if (!record) return "员工信息未找到";
            record.Name = request.Name;
            record.workcode = request.ErpCode;
            record.department = request.DepartmentCode;
            record.status = request.Status;
            record.profile = profile;
            // The profile update is saved before the password reset and outside its transaction.
            // If ResetPassword then fails, for example on password format, these changes stay.
            var error = Dao.Update(record);
            if (error.NotEmpty()) return error;
            return ResetPassword(record.Key, request.PassWord);
        }

        /// <summary>修改密码，返回错误信息。</summary>
        public string ChangePassword(string user, string oldPass, string newPass)
        {
            // The old password is verified by finding its proof. The reset then applies to every
            // user-name/password proof of that user, not only the matched one.
            var proof = GetProofByUserPass(user, oldPass);
            if (!proof) return "用户名或密码无效。";
            return ResetPassword(proof.User, newPass);
        }

        /// <summary>重置用户的密码（替换用户名、密码凭据，并删除由这些凭据签发的票据），返回错误信息。</summary>
        public string ResetPassword(string userKey, string newPass)
        {
            // Format is checked before any database work.
            if (!Security.CheckPassFormat(newPass)) return Security.InvalidPass;
            // Only user-name/password proofs are replaced; MES proofs keep their values.
            var proofs = Dao.ListProof(userKey).FindAll(x => x.Type == OneAccount.PROOF_TYPE_ACCESS);
            if (proofs.Length < 1) return "用户没有可重置的凭据。";
            return Dao.InTransaction(() =>
            {
                // Each proof is deleted and re-added with the same owner, name and expiry. The new
                // password is salted with that proof's own name, and the tickets issued from the
                // old proof key are deleted, which ends sessions opened with the old password.
                foreach (var proof in proofs)
                {
                    var delete = Dao.DeleteProof(proof.Key);
                    if (delete.NotEmpty()) return delete;
                    var add = Dao.AddProofForUserPass(proof.User, proof.Name, Security.MaskPass(newPass, proof.Name), proof.Expires);
                    if (add.NotEmpty()) return add;
                    var tickets = Dao.DeleteTicketsByProofKey(proof.Key);
                    if (tickets.NotEmpty()) return tickets;
                }
                return null;
            });
        }

        /// <summary>把用户的密码重置为统一的初始密码，返回错误信息。</summary>
        public string ResetUserPwd(string userKey) => ResetPassword(userKey, Security.GenUniPass());

        /// <summary>上传头像文件，url 得到文件地址，返回错误信息。</summary>
        public string UploadIconFile(string contentType, string name, string extension, byte[] bytes, out string url)
        {
            // url stays null on every failure path.
            url = null;
            if (bytes == null || bytes.Length < 1) return "没有文件内容。";
            // Only when no extension was given, the text after the last dot of the name is used,
            // so "a.b.png" gives "png".
            if (extension.IsEmpty() && name.NotEmpty() && name.Contains(".")) extension = name.Substring(name.LastIndexOf('.') + 1);
            try
            {
                // An empty address counts as failure, and any exception from the upload becomes
                // its message string.
                url = OneFiles.Upload(bytes, extension);
                return url.IsEmpty() ? "上传文件失败。" : null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>设置用户的 MES 菜单角色（roleIds 为集团角色，factoryRoles 为各厂区的角色）与仓库权限，返回错误信息。</summary>
        public string EditUserInfo(string userKey, string roleIds, List<FactoryRole> factoryRoles, string[] warehouseKeys)
        {
            // GetUser normalises the key and returns only normal-state users.
            var user = GetUser(userKey);
            if (!user) return "账号不存在。";
            return Dao.InTransaction(() =>
            {
                // Existing role links are not removed but flagged 2 with an update time, and the
                // user key goes in as a parameter.
                var delete = Dao.Execute("update user_role_contact set _flag = 2, _updated = " + Dao.Now + " where _flag = 1 and user_key = @user", new { user = user.Key });
                if (!delete.Success) return delete.Message;
                // Group roles carry an empty Profile and factory roles carry the factory name. For
                // roleIds "3,5" and factory A with role ["7"], this gives (3, ""), (5, "") and (7,
                // "A").
                var contacts = roleIds.SplitValues().Select(x => new UserRoleContact { UserKey = user.Key, RoleId = x.Int32(), Profile = "" }).ToList();
                if (factoryRoles != null)
                {
                    foreach (var factory in factoryRoles)
                    {
                        // Null factory entries and entries without a role list are skipped.
                        if (factory?.role == null) continue;
                        contacts.AddRange(factory.role.Select(x => new UserRoleContact { UserKey = user.Key, RoleId = x.Int32(), Profile = factory.factory }));
                    }
                }
                foreach (var contact in contacts)
                {
                    var insert = Dao.Insert(contact, true);
                    if (insert.NotEmpty()) return insert;
                }
                // Null warehouseKeys leaves stock-audit rights untouched, while an empty array
                // clears them for each profile below.
                if (warehouseKeys == null) return null;
                // The same warehouse list is saved once per distinct non-empty factory profile
                // among the new links. Profiles no longer linked keep their old warehouse rows.
                foreach (var profile in contacts.Select(x => x.Profile).Where(x => x.NotEmpty()).Distinct())
                {
                    var error = SaveWareRole(user.Key, profile, warehouseKeys);
                    if (error.NotEmpty()) return error;
                }
                return null;
            });
        }

        /// <summary>设置用户在厂区可盘点的仓库（逗号分隔），返回错误信息。</summary>
        public string SetUserWareRole(string userKey, string profile, string warehouseKeys)
        {
            var user = GetUser(userKey);
            if (!user) return "账号不存在。";
            if (profile.IsEmpty()) return "没有指定厂区。";
            // Runs SaveWareRole inside its own transaction on the comma-split warehouse list.
            return Dao.InTransaction(() => SaveWareRole(user.Key, profile, warehouseKeys.SplitValues()));
        }

        /// <summary>
        /// Flags the user's current warehouse rows for this profile as 2, then inserts one row per
        /// non-empty key. It opens no transaction itself, so both callers wrap it in one.
        /// </summary>
        string SaveWareRole(string userKey, string profile, string[] warehouseKeys)
        {
            var delete = Dao.Execute("update _poly_stockaudit set _flag = 2, _updated = " + Dao.Now + " where _flag = 1 and user_key = @user and profile = @profile", new { user = userKey, profile });
            if (!delete.Success) return delete.Message;
            foreach (var stock in warehouseKeys.Where(x => x.NotEmpty()))
            {
                var insert = Dao.Insert(new StockAudit { UserKey = userKey, Profile = profile, StockKey = stock }, true);
                if (insert.NotEmpty()) return insert;
            }
            return null;
        }

        /// <summary>用户在 MES 菜单中的角色 ID。</summary>
        public List<int> GetUserRoleInfo(string userKey) => Dao.GetUserRoleContact(userKey).Select(x => x.RoleId).Distinct().ToList();

        #endregion

        #region 凭据与票据

        /// <summary>
        /// Returns only proofs in normal state.
        /// </summary>
        public Proof GetProof(string key) => Dao.Get<Proof>(key, OneAccount.FLAG_NORMAL);

        /// <summary>按用户名与明文密码查找凭据；不匹配时返回 null。</summary>
        public Proof GetProofByUserPass(string user, string pass)
        {
            var nick = Security.TrimUser(user ?? "");
            // A malformed name or password returns null with no query, just as a wrong password
            // does.
            if (!Security.CheckUserFormat(nick) || !Security.CheckPassFormat(pass)) return null;
            return Dao.GetProofByUserPass(nick, Security.MaskPass(pass, nick));
        }

        /// <summary>用户名、密码凭据中保存的密码值。</summary>
        public string CreateUserPass(string user, string pass) => Security.MaskPass(pass, Security.TrimUser(user ?? ""));

        public Proof[] ListUserProof(string userKey) => Dao.ListProof(userKey);

        public Proof[] ListUserProof(User user) => Dao.ListProof(user?.Key);

        /// <summary>全部用户名、密码凭据。</summary>
        public Proof[] ListGroupProof() => Dao.ListProofByType(OneAccount.PROOF_TYPE_ACCESS);

        /// <summary>全部 MES 凭据。</summary>
        public Proof[] ListMesProof() => Dao.ListProofByType(OneAccount.PROOF_TYPE_MESACCOUT);

        /// <summary>创建凭据，失败时返回 null。</summary>
        public Proof CreateProof(string userKey, long type, string name, string value, string profile)
        {
            // Value is stored exactly as passed. A user-name/password proof therefore needs the
            // masked value from CreateUserPass to be found by GetProofByUserPass.
            var proof = new Proof();
            proof.ResetKey();
            proof.User = userKey;
            proof.Type = type;
            proof.Name = name;
            proof.Value = value;
            proof.Profile = profile;
            var error = Dao.Insert(proof);
            return error.IsEmpty() ? proof : null;
        }

        public string DeleteProof(string key) => Dao.DeleteProof(key);

        public string DeleteProof(Proof proof) => Dao.DeleteProof(proof?.Key);

        /// <summary>用户可用于登录 MES 的凭据，以及凭据所属的厂区。</summary>
        public MesProof[] QueryAvailableMesProof(User user)
        {
            // A missing user gives an empty array.
            if (!user) return new MesProof[0];
            // Factories are read through the Poly accessor on this service's own connection.
            var factories = new Poly.Accessor(Source).Query<Factory>(1);
            var proofs = Dao.ListProof(user.Key).FindAll(x => x.Type == OneAccount.PROOF_TYPE_MESACCOUT);
            // Each MES proof is paired with the first factory whose Profile equals the proof's
            // Profile, and proofs with no such factory are dropped.
            return proofs.Map(x => new MesProof { Proof = x, Factory = factories.Find(f => f.Profile == x.Profile) }).FindAll(x => x.Factory != null);
        }

        public Ticket GetTicket(string key)
        {
            // Reads through the accessor, then applies expiry here.
            var ticket = Dao.GetTicket(key);
            if (!ticket) return null;
            // Expires of 0 or less means no expiry. An expired ticket yields null but is not
            // deleted.
            if (ticket.Expires > 0 && ticket.Expires < DateTime.Now.Stamp()) return null;
            return ticket;
        }

        /// <summary>为凭据创建票据。</summary>
        /// <param name="proof">凭据。</param>
        /// <param name="request">请求，用于记录客户端信息，可为 null。</param>
        /// <param name="seconds">有效期（秒），不大于 0 时使用默认有效期。</param>
        public Ticket CreateTicket(Proof proof, ApiRequest request, long seconds = 0)
        {
            // Zero or negative seconds fall back to the default of 604800 seconds (7 days).
            if (seconds <= 0) seconds = TicketSeconds;
            return CreateTicket(proof, request, DateTime.Now.AddSeconds(seconds));
        }

        /// <summary>为凭据创建在 expires 失效的票据。</summary>
        public Ticket CreateTicket(Proof proof, ApiRequest request, DateTime expires)
        {
            // A missing proof is a caller error and is thrown, not returned.
            if (!proof) throw new ArgumentNullException(nameof(proof));
            var ticket = new Ticket();
            ticket.ResetKey();
            ticket.User = proof.User;
            ticket.Proof = proof.Key;
            // Stored with the same Stamp conversion that GetTicket and Login compare against.
            ticket.Expires = expires.Stamp();
            if (request != null)
            {
                ticket.ClientIP = request.IP;
                // Client details are recorded only when a request is given; the header lookup is
                // null-conditional.
                ticket.ClientUA = request.Headers?["User-Agent"];
            }
            var error = Dao.Insert(ticket);
            if (error.NotEmpty()) throw new SqlException(error);
            return ticket;
        }

        /// <summary>以用户名、密码登录，返回票据；用户名或密码无效时抛出异常。</summary>
        public Ticket Login(string user, string pass, ApiRequest request, MfaRequest mfa)
        {
            var proof = GetProofByUserPass(user, pass);
            if (!proof) throw new Exception("用户名或密码无效。");
            // Same expiry rule as tickets: a positive Expires in the past rejects the login.
            if (proof.Expires > 0 && proof.Expires < DateTime.Now.Stamp()) throw new Exception("凭据已过期。");
            // A proof whose owner is not a normal user throws MissingUserException instead of
            // issuing a ticket.
            var owner = Dao.GetUser(proof.User);
            if (!owner) throw new MissingUserException();
            return CreateTicket(proof, request);
        }

        /// <summary>
        /// 以 MES 签发的令牌登录，返回票据。令牌为 HS256 的 JWT，载荷含 user（MES 用户名）与 exp（秒），
        /// 以该用户的 MES 凭据的值为密钥签名。
        /// </summary>
        public Ticket LoginByMesJwt(string jwt)
        {
            // Expects header, payload and signature separated by dots; any other count is invalid.
            var parts = (jwt ?? "").Split('.');
            if (parts.Length != 3) throw new ArgumentException("MES 令牌无效。");
            // Only the payload is decoded and parsed; the header part is used only as part of the
            // signed text.
            var payload = Json.From(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            var name = payload?["user"];
            if (name.IsEmpty()) throw new ArgumentException("MES 令牌无效。");
            // A missing or zero exp skips the expiry check; otherwise it is compared with the
            // current UTC time in Unix seconds.
            var exp = payload["exp"].Int64();
            if (exp > 0 && exp < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) throw new ArgumentException("MES 令牌已过期。");
            // Candidates are looked up by the lower-cased name, and a null result is treated as
            // none.
            foreach (var proof in Dao.QueryProofByName(name.Lower()) ?? new Proof[0])
            {
                // Only MES proofs with a non-empty value can serve as the signing key.
                if (proof.Type != OneAccount.PROOF_TYPE_MESACCOUT || proof.Value.IsEmpty()) continue;
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(proof.Value)))
                {
                    // Recomputes HMAC-SHA256 over "header.payload" keyed by the proof value,
                    // encodes it as unpadded base64url, and compares it with the token's
                    // signature. A mismatch moves on to the next proof, so the first proof whose
                    // key verifies wins.
                    var sign = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                    if (sign != parts[2]) continue;
                }
                if (!Dao.GetUser(proof.User)) throw new MissingUserException();
                // Issued with the default 7-day lifetime and no client details.
                return CreateTicket(proof, null);
            }
            // Reached when no candidate proof verified the signature.
            throw new ArgumentException("MES 令牌无效。");
        }

        static byte[] FromBase64Url(string text)
        {
            // Converts base64url to base64 and pads to a multiple of 4. Length 10 gets (4 - 10 %
            // 4) % 4 = 2 '=', and length 8 gets none.
            text = text.Replace('-', '+').Replace('_', '/');
            // Malformed input yields an empty array instead of throwing, which leaves the token
            // without a payload.
            try { return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=')); }
            catch (FormatException) { return new byte[0]; }
        }

        /// <summary>删除票据；all 为 true 时删除该用户的全部票据。</summary>
        public string DeleteTicket(string key, bool all = false)
        {
            // Without all, only this ticket is deleted.
            if (!all) return Dao.DeleteTicket(key);
            // Read directly from the accessor, so an expired ticket can still be used to find its
            // owner and delete all of that user's tickets.
            var ticket = Dao.GetTicket(key);
            if (!ticket) return "票据不存在。";
            return Dao.DeleteAllTickets(ticket.User);
        }

        /// <summary>WMS 的单点登录地址（服务器配置 WMS/SsoUrl），附带一张 30 秒有效的新票据。</summary>
        public string GetWmsSsoUrl(Ticket ticket, ApiRequest request)
        {
            // The setting is read on every call; no setting or no ticket gives null.
            var url = Server.Service.GetConfig("WMS", "SsoUrl");
            if (url.IsEmpty() || !ticket) return null;
            var proof = GetProof(ticket.Proof);
            if (!proof) return null;
            // A separate 30-second ticket from the same proof goes into the address, so the
            // caller's own ticket key is not exposed. "/sso" becomes "/sso?ticket=KEY" and
            // "/sso?a=1" becomes "/sso?a=1&ticket=KEY".
            var sso = CreateTicket(proof, request, DateTime.Now.AddSeconds(30));
            return url + (url.Contains("?") ? "&" : "?") + "ticket=" + sso.Key;
        }

        #endregion

        #region 权限与消息

        public string[] ListPermission(string userKey) => Dao.ListPermission(userKey);

        /// <summary>用户拥有的权限：直接授予的与角色授予的。</summary>
        public string[] ListPermission(User user)
        {
            if (!user) return new string[0];
            // Combines direct and role-granted permission IDs with duplicates removed.
            return Dao.ListPermission(user.Key).Concat(Dao.ListRolePermission(user.Key)).Distinct().ToArray();
        }

        /// <summary>用户是否拥有权限；超级管理员拥有全部权限。</summary>
        public bool HasPermission(User user, Permission permission)
        {
            // A missing user or permission denies, and an admin user is granted without querying.
            if (!user || permission == null) return false;
            if (user.IsAdmin) return true;
            return ListPermission(user).Contains(permission.ID);
        }

        public string[] ListRolePermission(string userKey) => Dao.ListRolePermission(userKey);

        public Message[] ListMessage(string userKey, long created = 0) => Dao.ListMessage(userKey, created);

        public Message GetMessage(string key) => Dao.Get<Message>(key, OneAccount.FLAG_NORMAL);

        public string DeleteMessage(string key) => Dao.Delete<Message>(key);

        public long CountUnreadMessage(string userKey) => Dao.CountUnreadMessage(userKey);

        public string SetMessageRead(string key, long value) => Dao.SetMessageRead(key, value);

        public Variable GetVariable(User user, string name) => Dao.GetVariable(user?.Key, name);

        public Variable SetVariable(User user, string name, string value) => Dao.SetVariable(user?.Key, name, value);

        #endregion

        #region 菜单

        public Menu[] ListMenu() => Dao.List<Menu>();

        public Menu GetMenu(string key) => Dao.Get<Menu>(key, OneAccount.FLAG_NORMAL);

        /// <summary>
        /// The flag is stored as 1 for enabled and 0 for disabled.
        /// </summary>
        public string SetMenuEnabled(Menu menu, bool enabled) => Dao.SetMenuEnabled(menu?.Key, enabled ? 1 : 0);

        public Menu[] QueryUserMenu(User user) => Dao.QueryUserMenu(user?.Key);

        /// <summary>保存前端上传的菜单：按 Domain 与 Id 新增或更新标题、名称与路径，返回错误信息。</summary>
        public string AutoSaveMenu(Menu[] menus)
        {
            // A null or empty list writes nothing and reports success.
            if (menus.IsEmpty()) return null;
            // Existing menus are loaded once before the transaction and matched by Domain plus Id.
            var olds = ListMenu();
            return Dao.InTransaction(() =>
            {
                foreach (var menu in menus)
                {
                    var old = olds.Find(x => x.Domain == menu.Domain && x.Id == menu.Id);
                    string error;
                    if (old == null)
                    {
                        // A new menu gets a fresh key, normal state and is enabled.
                        menu.ResetKey();
                        menu.Flag = OneAccount.FLAG_NORMAL;
                        menu.Enabled = 1;
                        error = Dao.Insert(menu);
                    }
                    else
                    {
                        // An existing menu keeps its key, Enabled value and other fields; only
                        // caption, name and path change.
                        old.Caption = menu.Caption;
                        old.Name = menu.Name;
                        old.Path = menu.Path;
                        error = Dao.Update(old);
                    }
                    if (error.NotEmpty()) return error;
                }
                return null;
            });
        }

        #endregion

        #region 角色

        public Role[] ListRole(bool fresh = false) => Dao.List<Role>();

        /// <summary>
        /// The key is normalised before the lookup.
        /// </summary>
        public Role GetRole(string key) => Dao.Get<Role>(key.SafeKey(), OneAccount.FLAG_NORMAL);

        /// <summary>添加角色，失败时抛出异常。</summary>
        public Role AddRole(string caption)
        {
            var role = new Role();
            role.ResetKey();
            role.Caption = caption;
            var error = Dao.Insert(role);
            if (error.NotEmpty()) throw new SqlException(error);
            return role;
        }

        public string DeleteRole(Role role) => Dao.Delete<Role>(role?.Key);

        public string SetRoleCaption(string key, string caption) => Dao.SetRoleCaption(key, caption);

        public string SetRoleCaption(Role role, string caption) => Dao.SetRoleCaption(role?.Key, caption);

        /// <summary>把用户加入角色；已是成员时返回已有的记录。</summary>
        public RoleMember AddRoleMember(Role role, User user)
        {
            // Idempotent: an existing membership is returned instead of inserting a duplicate.
            // Role and user must not be null.
            var old = Dao.QueryRoleMember(role.Key, user.Key).First(null);
            if (old != null) return old;
            var member = new RoleMember { RoleKey = role.Key, UserKey = user.Key };
            member.ResetKey();
            var error = Dao.Insert(member);
            if (error.NotEmpty()) throw new SqlException(error);
            return member;
        }

        public RoleMember GetRoleMember(string key) => Dao.Get<RoleMember>(key.SafeKey(), OneAccount.FLAG_NORMAL);

        public string DeleteRoleMember(RoleMember member) => Dao.Delete<RoleMember>(member?.Key);

        public string DeleteRoleMember(Role role, User user)
        {
            // Removes every matching membership and stops at the first error, with no transaction.
            foreach (var member in Dao.QueryRoleMember(role.Key, user.Key))
            {
                var error = DeleteRoleMember(member);
                if (error.NotEmpty()) return error;
            }
            return null;
        }

        public RoleMember[] ListRoleMember() => Dao.List<RoleMember>();

        /// <summary>
        /// Null role queries with a null key parameter.
        /// </summary>
        public RoleMember[] ListRoleMember(Role role) => ListWhere<RoleMember>("role_key = @key", new { key = role?.Key });

        public RoleMember[] ListRoleMember(User user) => ListWhere<RoleMember>("user_key = @key", new { key = user?.Key });

        /// <summary>把菜单加入角色；已加入时返回已有的记录。</summary>
        public RoleMenu AddRoleMenu(Role role, Menu menu)
        {
            // Same idempotent pattern as AddRoleMember, matched on role key and menu key.
            var old = Dao.QueryRoleMenu(role.Key, menu.Key).First(null);
            if (old != null) return old;
            var roleMenu = new RoleMenu { RoleKey = role.Key, Menukey = menu.Key };
            roleMenu.ResetKey();
            var error = Dao.Insert(roleMenu);
            if (error.NotEmpty()) throw new SqlException(error);
            return roleMenu;
        }

        public RoleMenu GetRoleMenu(string key) => Dao.Get<RoleMenu>(key.SafeKey(), OneAccount.FLAG_NORMAL);

        public string DeleteRoleMenu(RoleMenu roleMenu) => Dao.Delete<RoleMenu>(roleMenu?.Key);

        public RoleMenu[] ListRoleMenu(Role role) => ListWhere<RoleMenu>("role_key = @key", new { key = role?.Key });

        public RolePermission[] ListRolePermission() => Dao.List<RolePermission>();

        public RolePermission[] ListRolePermission(Role role) => Dao.QueryRolePermission(role?.Key);

        /// <summary>对角色添加权限；已有时返回已有的记录。</summary>
        public RolePermission AddRolePermission(Role role, Permission permission)
        {
            // Matched on role key and permission ID; an insert failure throws SqlException.
            var old = Dao.QueryRolePermission(role.Key, permission.ID).First(null);
            if (old != null) return old;
            var record = new RolePermission { RoleKey = role.Key, PermissionID = permission.ID };
            record.ResetKey();
            var error = Dao.Insert(record);
            if (error.NotEmpty()) throw new SqlException(error);
            return record;
        }

        /// <summary>对角色添加多项权限，忽略无效的权限 ID。</summary>
        public void AddRolePermission(Role role, string[] permissionIds)
        {
            // IDs are trimmed, and unknown ones are skipped. An exception from one insert stops
            // the loop, leaving earlier permissions added.
            foreach (var id in permissionIds)
            {
                var permission = Permission.Get(id.ToTrim());
                if (permission) AddRolePermission(role, permission);
            }
        }

        public RolePermission GetRolePermission(string key) => Dao.Get<RolePermission>(key.SafeKey(), OneAccount.FLAG_NORMAL);

        public string DeleteRolePermission(RolePermission record) => Dao.Delete<RolePermission>(record?.Key);

        public string DeleteRolePermission(Role role, Permission permission)
        {
            foreach (var record in Dao.QueryRolePermission(role.Key, permission.ID))
            {
                var error = DeleteRolePermission(record);
                if (error.NotEmpty()) return error;
            }
            return null;
        }

        #endregion

        #region 组织

        public Department[] ListDepartment() => Dao.List<Department>();

        /// <summary>本组织之下的部门（部门不分上下级，即全部正常的部门）。</summary>
        public Department[] QueryLowerDepartment() => ListDepartment();

        /// <summary>获取组织；normal 为 false 时也获取已删除的组织。</summary>
        public Department GetDepartment(string key, out string error, bool normal)
        {
            // With normal false, the record is read regardless of its flag, so deleted departments
            // are found too.
            var record = normal ? Dao.Get<Department>(key, OneAccount.FLAG_NORMAL) : ListWhereAny<Department>(key);
            error = record ? null : "部门不存在。";
            return record;
        }

        /// <summary>
        /// Returns the first row with this key whatever its flag, or null when none.
        /// </summary>
        T ListWhereAny<T>(string key) where T : class, new() => Dao.Query<T>("select * from " + AccessorBase.Table<T>() + " where _key = @key", new { key }).First(null);

        public string AddDepartment(Department department)
        {
            // Code is checked before caption, so a clash on both reports the code.
            if (Dao.CheckDepartmentSame(code: department.Code)) return "部门编号已存在。";
            if (Dao.CheckDepartmentSame(caption: department.Caption)) return "部门名称已存在。";
            department.ResetKey();
            department.Flag = OneAccount.FLAG_NORMAL;
            return Dao.Insert(department);
        }

        public string EditDepartment(Department department)
        {
            var record = Dao.Get<Department>(department.Key, OneAccount.FLAG_NORMAL);
            if (!record) return "部门不存在。";
            // Passing the record's key excludes it from the check, so keeping the same code or
            // caption is not a clash.
            if (Dao.CheckDepartmentSame(code: department.Code, key: record.Key)) return "部门编号已存在。";
            if (Dao.CheckDepartmentSame(caption: department.Caption, key: record.Key)) return "部门名称已存在。";
            record.Code = department.Code;
            record.Caption = department.Caption;
            return Dao.Update(record);
        }

        /// <summary>
        /// A single key is sent through the batch delete.
        /// </summary>
        public string DeleteDepartment(string key) => Dao.BatchDeleteDepartment(new[] { key });

        /// <summary>以 roleKeys 替换部门绑定的角色，返回错误信息。</summary>
        public string BindDepartmentRole(string departmentKey, string[] roleKeys)
        {
            // Only departments in normal state can have roles bound.
            if (!Dao.Get<Department>(departmentKey, OneAccount.FLAG_NORMAL)) return "部门不存在。";
            return Dao.InTransaction(() =>
            {
                // All current bindings are deleted before the new set is inserted in the same
                // transaction. ["r1", "", "r1", "r2"] ends with r1 and r2 bound.
                foreach (var old in Dao.QueryDepartmentRoles(departmentKey))
                {
                    var error = Dao.Delete<DepartmentRole>(old.Key);
                    if (error.NotEmpty()) return error;
                }
                foreach (var roleKey in roleKeys.Where(x => x.NotEmpty()).Distinct())
                {
                    var record = new DepartmentRole { DepartmentKey = departmentKey, RoleKey = roleKey };
                    var error = Dao.Insert(record, true);
                    if (error.NotEmpty()) return error;
                }
                return null;
            });
        }

        /// <summary>部门下的员工。</summary>
        public User[] GetDepartmentMemberInfo(string departmentKey) => Dao.GetUsersByDepartment(new[] { departmentKey });

        public DepartmentMember[] ListDepartmentMembers() => Dao.List<DepartmentMember>();

        #endregion

    }

}
