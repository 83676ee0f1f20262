using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    /// <summary>
    /// 账号服务：用户、凭据（用户名与加盐的密码）、票据与权限。密码以 <see cref="Security.MaskPass"/> 按用户名加盐后保存。
    /// </summary>
    public sealed class Service : IDisposable
    {

        /// <summary>票据的默认有效期（秒）。</summary>
        const long TicketSeconds = 7 * 24 * 3600;

        internal Accessor Dao { get; private set; }

        /// <summary>数据库连接。</summary>
        public IDbClient Source => Dao.Source;

        /// <summary>连接 mes_group。</summary>
        public Service() { Dao = new Accessor(); }

        /// <summary>使用指定的连接。</summary>
        public Service(IDbClient source) { Dao = new Accessor(source); }

        public void Dispose() => Dao.Dispose();

        #region 用户

        public User[] AllUser() => Dao.AllUser();

        /// <summary>获取用户；deleted 为 true 时也返回已删除的用户。</summary>
        public User GetUser(string key, bool deleted = false)
        {
            var uk = key.SafeKey();
            if (uk.IsEmpty()) return null;
            return deleted ? Dao.Source.Get<User>(uk, OneAccount.FLAG_DELETED) ?? Dao.GetUser(uk) : Dao.GetUser(uk);
        }

        public User GetUserByName(string name) => Dao.GetUserByName(name);

        public User GetUserById(string id) => Dao.GetUserById(id);

        public User GetUserByCode(string code) => Dao.GetUserByCode(code);

        public User GetUserByKey(string key) => Dao.GetUserByKey(key);

        public User GetUserByUserName(string userName) => Dao.GetUserByUserName(userName);

        public User[] SearchUserByDepartmentId(string departmentId) => Dao.SearchUserByDepartmentId(departmentId);

        public string DeleteUser(string key) => Dao.DeleteUser(key);

        public string SetUserNick(string key, string value) => Dao.SetUserNick(key, value);

        public string SetUserIcon(string key, string value) => Dao.SetUserIcon(key, value);

        public string SetUserGender(string key, long value) => Dao.SetUserGender(key, value);

        public string SetUserName(string key, string value) => Dao.SetUserName(key, value);

        public string SetUserCompany(string key, string value) => Dao.SetUserCompany(key, value);

        public string SetUserWmsProfile(string key, string value) => Dao.SetUserWmsProfile(key, value);

        public string SetUserPortalKey(string key, string value) => Dao.SetUserPortalKey(key, value);

        public string SetUserAdmin(string key, long value) => Dao.SetUserAdmin(key, value);

        public string SetUserStatus(string key, long value) => Dao.SetUserStatus(key, value);

        public bool CheckUserAboutIsExist(string userName, string erpCode, string profile, string key = "") => Dao.CheckUserAboutIsExist(userName, erpCode, profile, key);

        public string DeleteWmsUser(string key) => Dao.DeleteWmsUser(key);

        public string SaveStockAudit(StockAudit req) => Dao.SaveStockAudit(req);

        /// <summary>注册用户，并为其创建用户名、密码凭据。失败时抛出异常。</summary>
        public User RegisterByUserPass(string user, string pass, int gender, string company, string name, string workcode, string id, string profile)
        {
            var nick = Security.TrimUser(user ?? "");
            if (!Security.CheckUserFormat(nick)) throw new ArgumentException(Security.InvalidUser);
            if (!Security.CheckPassFormat(pass)) throw new ArgumentException(Security.InvalidPass);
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

            var error = Dao.InTransaction(() =>
            {
                var insert = Dao.Insert(record);
                if (insert.NotEmpty()) return insert;
                return Dao.AddProofForUserPass(record.Key, nick, Security.MaskPass(pass, nick));
            });
            if (error.NotEmpty()) throw new SqlException(error);
            return record;
        }

        /// <summary>修改密码，返回错误信息。</summary>
        public string ChangePassword(string user, string oldPass, string newPass)
        {
            var proof = GetProofByUserPass(user, oldPass);
            if (!proof) return "用户名或密码无效。";
            return ResetPassword(proof.User, newPass);
        }

        /// <summary>重置用户的密码（替换用户名、密码凭据），返回错误信息。</summary>
        public string ResetPassword(string userKey, string newPass)
        {
            if (!Security.CheckPassFormat(newPass)) return Security.InvalidPass;
            var proofs = Dao.ListProof(userKey).FindAll(x => x.Type == OneAccount.PROOF_TYPE_ACCESS);
            if (proofs.Length < 1) return "用户没有可重置的凭据。";
            return Dao.InTransaction(() =>
            {
                foreach (var proof in proofs)
                {
                    var delete = Dao.DeleteProof(proof.Key);
                    if (delete.NotEmpty()) return delete;
                    var add = Dao.AddProofForUserPass(proof.User, proof.Name, Security.MaskPass(newPass, proof.Name), proof.Expires);
                    if (add.NotEmpty()) return add;
                    Dao.DeleteTicketsByProofKey(proof.Key);
                }
                return null;
            });
        }

        #endregion

        #region 凭据与票据

        public Proof GetProof(string key) => Dao.Get<Proof>(key, OneAccount.FLAG_NORMAL);

        /// <summary>按用户名与明文密码查找凭据；不匹配时返回 null。</summary>
        public Proof GetProofByUserPass(string user, string pass)
        {
            var nick = Security.TrimUser(user ?? "");
            if (!Security.CheckUserFormat(nick) || !Security.CheckPassFormat(pass)) return null;
            return Dao.GetProofByUserPass(nick, Security.MaskPass(pass, nick));
        }

        public Proof[] ListUserProof(string userKey) => Dao.ListProof(userKey);

        public string DeleteProof(string key) => Dao.DeleteProof(key);

        public Ticket GetTicket(string key)
        {
            var ticket = Dao.GetTicket(key);
            if (!ticket) return null;
            if (ticket.Expires > 0 && ticket.Expires < DateTime.Now.Stamp()) return null;
            return ticket;
        }

        /// <summary>为凭据创建票据。</summary>
        /// <param name="proof">凭据。</param>
        /// <param name="request">请求，用于记录客户端信息，可为 null。</param>
        /// <param name="seconds">有效期（秒），不大于 0 时使用默认有效期。</param>
        public Ticket CreateTicket(Proof proof, ApiRequest request, long seconds = 0)
        {
            if (!proof) throw new ArgumentNullException(nameof(proof));
            if (seconds <= 0) seconds = TicketSeconds;
            var ticket = new Ticket();
            ticket.ResetKey();
            ticket.User = proof.User;
            ticket.Proof = proof.Key;
            ticket.Expires = DateTime.Now.AddSeconds(seconds).Stamp();
            if (request != null)
            {
                ticket.ClientIP = request.IP;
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
            if (proof.Expires > 0 && proof.Expires < DateTime.Now.Stamp()) throw new Exception("凭据已过期。");
            var owner = Dao.GetUser(proof.User);
            if (!owner) throw new MissingUserException();
            return CreateTicket(proof, request);
        }

        /// <summary>删除票据；all 为 true 时删除该用户的全部票据。</summary>
        public string DeleteTicket(string key, bool all = false)
        {
            if (!all) return Dao.DeleteTicket(key);
            var ticket = Dao.GetTicket(key);
            if (!ticket) return "票据不存在。";
            return Dao.DeleteAllTickets(ticket.User);
        }

        #endregion

        #region 权限与消息

        public string[] ListPermission(string userKey) => Dao.ListPermission(userKey);

        public string[] ListRolePermission(string userKey) => Dao.ListRolePermission(userKey);

        public Message[] ListMessage(string userKey, long created = 0) => Dao.ListMessage(userKey, created);

        public long CountUnreadMessage(string userKey) => Dao.CountUnreadMessage(userKey);

        public string SetMessageRead(string key, long value) => Dao.SetMessageRead(key, value);

        public Variable GetVariable(string userKey, string name) => Dao.GetVariable(userKey, name);

        public Variable SetVariable(string userKey, string name, string value) => Dao.SetVariable(userKey, name, value);

        public string SetMenuEnabled(string menuKey, int enabled) => Dao.SetMenuEnabled(menuKey, enabled);

        public Menu[] QueryUserMenu(string userKey) => Dao.QueryUserMenu(userKey);

        public string SetRoleCaption(string key, string caption) => Dao.SetRoleCaption(key, caption);

        #endregion

    }

}
