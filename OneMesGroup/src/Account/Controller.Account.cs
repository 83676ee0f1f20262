/*
 * Serves the account web API: sign-in and sign-out by ticket, registration, passwords, user
 * records, roles, permissions, menus, messages, departments and single sign-on links. GetTicket
 * finds a ticket key in the request, and GetOwner resolves it to a user through the per-client-IP
 * checks in Security, setting the controller's Ticket on the way. Most actions hand their body to
 * Online, Admin or Require as a callback that receives a User. Each action either returns a text
 * message for a rejected request, or fills Response and returns null or the result of
 * Response.Set. Shared state is the ClientDenied flag, which callers read only after GetOwner, the
 * instance Service, and the static per-domain upload timestamps.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Web;
using Apewer.Network;
using One.MesGroup.Menu;
using One.SoldeVel.Menu;


namespace One.MesGroup.Account {

    [Api("Account", "账号")]
    public sealed class Controller : ControllerBase, System.IDisposable {

        /// <summary>
        /// Set to true only by GetOwner, when the client IP is refused. Callers check it after
        /// GetOwner returns null, to tell a refused client from one that is simply not signed in.
        /// </summary>
        bool ClientDenied;

        /// <summary>
        /// Each controller instance has one Service, released in Dispose. The static GetOwner
        /// creates its own instead, because it has no instance to use.
        /// </summary>
        Service Service = new Service();

        /// <summary>
        /// Releases the instance Service before the base controller, so the service is gone by the
        /// time base cleanup runs.
        /// </summary>
        public override void Dispose() {
            Service.Dispose();
            base.Dispose();
        }

        [Caption("获取用户列表")]
        public string GetUserList() {
            return Online((User user) => {
                // Both flags passed to AllUser are true here. AllUser further down passes true,
                // false for its own listing.
                var userList = Service.AllUser(true, true);
                Response.Data.SetProperty("list", Json.From(userList));
                return null;
            });
        }

        [Caption("新增用户")]
        public string AddUser() {
            return Require(Permission.AccountAdd, (User admin) => {
                // The nick is trimmed and lower-cased before registration, so "  Alice " is stored
                // as "alice".
                var nick = Request.Parameter("nick").ToTrim().Lower();
                var pass = Request.Parameter("pass");
                // A missing gender defaults to "0". Convert.ToInt32 still throws FormatException
                // on text that is not a number.
                var gender = Request.Parameter("gender") ?? "0";
                var company = Request.Parameter("company");
                var name = Request.Parameter("name");
                var workcode = Request.Parameter("workcode");
                var id = Request.Parameter("id");
                // The current Profile is passed so the new account is registered under the running
                // profile.
                User newRecord = Service.RegisterByUserPass(nick, pass, Convert.ToInt32(gender), company, name, workcode, id, Profile);
                Response.Data = Json.From(newRecord);
                return null;
            });
        }

        [Caption("删除用户")]
        public string DeleteUser() {
            return Require(Permission.AccountAdmin, (User admin) => {
                // The key may arrive as "key" or as "userkey".
                var userKey = Request.Parameter("key", "userkey");
                Service.DeleteUser(userKey);
                return null;
            });
        }

        [Caption("修改用户")]
        public string EditUser() {
            return Require(Permission.AccountEdit, (User admin) => {
                var key = Request.Parameter("key").ToTrim();
                var nick = Request.Parameter("nick").ToTrim().Lower();
                var gender = Request.Parameter("gender");
                var company = Request.Parameter("company");
                var name = Request.Parameter("name");
                var workcode = Request.Parameter("workcode");
                var id = Request.Parameter("id");
                var password = Request.Parameter("pass");
                // Looks up the existing record first. Only fields that arrive non-empty overwrite
                // it further down, so omitted fields keep their stored values.
                var user = Service.GetUser(key, false);
                if (!user) {
                    return "账号不存在。";
                }
                // Snapshot taken before any change, so the log line can show the record before and
                // after the edit.
                string before = Json.From(user)?.ToString();
                // The work code is ignored under one specific profile name. Under every other
                // profile a non-empty value replaces it.
                if (Profile != "英利集团" && workcode.NotEmpty()) {
                    user.workcode = workcode;
                }
                if (nick.NotEmpty()) {
                    user.Nick = nick;
                }
                if (gender.NotEmpty()) {
                    // Gender arrives as text and is stored through Int64 conversion.
                    user.Gender = gender.Int64();
                }
                if (company.NotEmpty()) {
                    user.Company = company;
                }
                if (name.NotEmpty()) {
                    user.Name = name;
                }
                if (id.NotEmpty()) {
                    user.id = id;
                }
                // The record update runs before the password reset. If the update fails, the
                // password is left alone. If the reset fails, the record changes have already been
                // saved.
                var editError = Service.UpdateUser(user);
                if (editError.NotEmpty()) {
                    return editError;
                }
                if (password.NotEmpty()) {
                    // 重置密码
                    var resetError = Service.ResetPassword(user.Key, password);
                    if (resetError.NotEmpty()) {
                        return resetError;
                    }
                }
                string after = Json.From(user)?.ToString();
                // Logs the operator's key along with the JSON of the record after and before the
                // edit.
                Logger.Write("AccountController", nameof(EditUser), $"operator={admin.Key}", $"after={after}", $"before={before}");
                Response.Data = Json.From(user);
                return null;
            });
        }

        [Caption("绑定用户角色")]
        public string BindUserRole() {
            return Require(Permission.AccountRole, (User admin) => {
                var userKey = Request.Parameter("key").ToTrim();
                var roleId = Request.Parameter("roleId").ToTrim();
                var warRole = Request.Parameter("warRole");

                // The service receives the key, role id and role list from the request body, and
                // the comma-separated warRole parameter split into ids.
                var param = Request.Data.Object<RoleList>();
                var ids = warRole.Split(',');

                return Service.EditUserInfo(param.key, param.roleId, param.rolelist, ids);
            });
        }

        [Caption("设置用户仓库访问权限")]
        public string SetUserWareRole() {
            return Require(Permission.AccountRole, (User admin) => {
                var userKey = Request.Parameter("userKey").ToTrim();
                var profile = Request.Parameter("profile").ToTrim();
                var warRole = Request.Parameter("warRole");

                // Passes the user key, profile and raw warRole text to the service and returns its
                // message as the result.
                return Service.SetUserWareRole(userKey, profile, warRole);
            });
        }

        /// <summary>
        /// Looks in five places in a fixed order and returns the first non-empty value: the
        /// request's Ticket, the "ticket" parameter, the "ticket" cookie, the Authorization header,
        /// then the Access-Token header. The first three go through SafeKey. The two header values
        /// are returned as they came. Returns null for a null request or when nothing is found.
        /// </summary>
        static string GetTicket(Apewer.Web.ApiRequest request) {
            if (request == null) return null;

            var paramTicket = request.Ticket.SafeKey();
            if (paramTicket.NotEmpty()) return paramTicket;

            var urlTicket = request.Parameters["ticket"].SafeKey();
            if (urlTicket.NotEmpty()) return urlTicket;

            if (request.Cookies != null) {
                var cookieTicketText = request.Cookies.GetValue("ticket");
                var cookieTicket = cookieTicketText.SafeKey();
                if (cookieTicket.NotEmpty()) return cookieTicket;
            }

            var headerTicketText = request.Headers["Authorization"];
            if (headerTicketText.NotEmpty()) return headerTicketText;

            var accessToken = request.Headers["Access-Token"];
            if (accessToken.NotEmpty()) return accessToken;

            return null;
        }

        /// <summary>
        /// Resolves the signed-in user. Returns null when there is no controller, no request or no
        /// ticket key, and in these cases the IP check is not reached.
        /// </summary>
        internal static User GetOwner(ControllerBase controller, string clientIP) {
            if (controller == null) return null;
            if (controller.Request == null) return null;

            string ticketKey = GetTicket(controller.Request);
            if (ticketKey.IsEmpty()) return null;

            // The client IP is checked before any ticket lookup. A refused client marks
            // ClientDenied, but only when the controller is this Controller class, and writes the
            // Refused error to the response.
            if (!Security.ClientCanDo(clientIP)) {
                var c = controller as Controller;
                if (c != null) {
                    c.ClientDenied = true;
                }
                controller.Response.Error(Refused);
                return null;
            }

            // Uses a short-lived Service that the using block disposes, because this static method
            // cannot reach the instance field.
            using (var service = new Service()) {
                Ticket ticket = service.GetTicket(ticketKey);
                if (ticket == null) {
                    // An unknown ticket key is reported against the client IP through
                    // ClientDenyTicket before returning null.
                    Security.ClientDenyTicket(clientIP);
                    return null;
                }

                // The found Ticket is stored on the controller as a side effect. ParseTicket reads
                // Ticket.Proof after calling this method.
                controller.Ticket = ticket;
                return service.GetUser(ticket.User, false);
            }
        }

        [Caption("获取用户主记录")]
        public string GetUser() {
            // Requires a signed-in owner, but the requested key may name any user.
            if (!Owner) return NotOnline;
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) {
                return "参数 Key 无效。";
            }
            var user = Service.GetUser(key, false);
            if (user == null) {
                return "无法获取用户记录。";
            }
            var real = Request.Parameter("real").Boolean();
            if (real) {
                var self = Owner;
                if (self) {
                    return Response.Set(user);
                }
            }
            return Response.Set(user);
        }

        [Caption("注册新账号")]
        public string Register() {
            // A ticket is resolved only when one is present. A valid ticket blocks registration,
            // and a refused client is reported as Refused.
            var existedTicket = GetTicket(Request);
            if (existedTicket.NotEmpty()) {
                var ownerUser = GetOwner(this, ClientIP);
                if (ownerUser != null) return "已登录账号无法注册。";
                if (ClientDenied) return Refused;
            }

            // The user name may come as "user" or "nick" and is trimmed and lower-cased, as in
            // AddUser.
            var user = Request.Parameter("user", "nick").ToTrim().Lower();
            var pass = Request.Parameter("pass");
            var gender = Request.Parameter("gender");
            var company = Request.Parameter("company");
            var name = Request.Parameter("name");

            // Format checks come before the IP check. A malformed name or password is rejected
            // without consulting Security.
            if (Security.CheckUserFormat(user) == false) return "用户名格式无效。";
            if (Security.CheckPassFormat(pass) == false) return "密码格式无效。";

            if (Security.ClientCanDo(ClientIP) == false) return Refused;

            // A missing gender is passed to Convert.ToInt32 as null, which yields 0. Work code and
            // id are passed as empty strings.
            var newRecord = Service.RegisterByUserPass(user, pass, Convert.ToInt32(gender), company, name, "", "", Profile);
            Response.Data = Json.From(newRecord);

            return null;
        }

        [Caption("验证用户登录状态")]
        public string CheckOnlineStatus() {
            return CheckOnline();
        }

        [Caption("使用用户名和密码登录")]
        public string LogIn() {
            // Signing in again while a valid ticket is present is refused with message 210075,
            // falling back to the given text.
            var owner = GetOwner(this, ClientIP);
            if (owner != null) return OneLanguageExtensions.First(Lang, 210075L, "已登录账号，无法重复登录。");
            if (ClientDenied == true) return Refused;

            if (Security.ClientCanDo(ClientIP) == false) return Refused;

            var user = Request.Parameter("user", "username").ToTrim().Lower();
            var pass = Request.Parameter("pass", "password");
            // The MFA key and token are empty on the first attempt. After an "mfa" reply the
            // client sends them back with the same credentials.
            var mfaRequest = new MfaRequest() {
                Info = "您的 MES 账号正在登录。",
                Key = Request.Parameter("mfakey"),
                Token = Request.Parameter("mfatoken"),
            };

            try {
                var ticket = Service.Login(user, pass, Request, mfaRequest);
                // A falsy ticket counts as a failed password attempt against the client IP.
                if (!ticket) {
                    Security.ClientDenyPass(ClientIP);
                }
                var json = Json.NewObject();
                json.SetProperty("user", ticket.User);
                json.SetProperty("ticket", ticket.Key);
                // The ticket cookie is written only for POST requests. Other methods get the
                // ticket only in the JSON body.
                if (Request.Method == HttpMethod.POST) {
                    var keep = Request.Parameter("keep").Boolean();
                    // With keep=true the cookie expires one month from now. Otherwise it is added
                    // without an expiry time.
                    if (keep) {
                        Response.Cookies.Add("ticket", ticket.Key, DateTime.Now.AddMonths(1), "/"); // 持久化的时间宽松限制。
                    }
                    else {
                        Response.Cookies.Add("ticket", ticket.Key, "/"); // 短暂性的时间严格限制。
                    }
                }
                return Response.Set(json);
            }
            catch (RequireMfaException e) {
                Response.Data["mfakey"] = e.Key;
                Response.Status = "mfa";
                Response.Message = e.Message;
                return null;
            }
            catch (Exception ex) {
                // Any other exception from Login becomes the returned error message.
                return ex.Message;
            }
        }

        [Caption("使用 MES 令牌登录")]
        public string LogInByMesJwt() {
            // Applies the same checks for an existing sign-in and a refused client as LogIn, then
            // signs in from the "jwt" parameter.
            var owner = GetOwner(this, ClientIP);
            if (owner != null) return OneLanguageExtensions.First(Lang, 210075L, "已登录账号，无法重复登录。");
            if (ClientDenied == true) return Refused;

            if (Security.ClientCanDo(ClientIP) == false) return Refused;

            var jwt = Request.Parameter("jwt");

            var ticket = Service.LoginByMesJwt(jwt);

            var json = Json.NewObject();
            json.SetProperty("user", ticket.User);
            json.SetProperty("ticket", ticket.Key);
            return Response.Set(json);
        }

        [Caption("注销已登录的状态")]
        public string LogOut() {
            // Signing out takes the ticket straight from GetTicket and Service rather than through
            // GetOwner, so it works without loading the user.
            string ticketKey = GetTicket(Request);
            if (ticketKey.IsEmpty()) return "Ticket 无效。";
            if (Security.ClientCanDo(ClientIP) == false) return Refused;

            Ticket ticket = Service.GetTicket(ticketKey);
            if (ticket == null) {
                // An unknown ticket counts against the client IP, as in GetOwner.
                Security.ClientDenyTicket(ClientIP);
                return "获取 Ticket 失败。";
            }

            // The "all" flag is passed to DeleteTicket together with the ticket key.
            var all = Request.Parameter("all").Boolean();
            var error = Service.DeleteTicket(ticket.Key, all);
            if (error.NotEmpty()) return error;

            // Overwrites the ticket cookie on path "/" with "*", so the browser no longer holds
            // the old key.
            Response.Cookies.Add("ticket", "*", "/"); // 构造一个空的 Cookie 删除最初的错误。

            return null;
        }

        [Caption("设置密码")]
        public string Password() {
            // Changing a password needs no sign-in. The old password stands as proof of the
            // account.
            var user = Request.Parameter("user").ToTrim().Lower();
            if (Security.CheckUserFormat(user) == false) return "用户名格式无效。";

            var oldPass = Request.Parameter("old");
            if (Security.CheckPassFormat(oldPass) == false) return "旧密码格式无效。";

            var newPass = Request.Parameter("new");
            if (Security.CheckPassFormat(newPass) == false) return "新密码格式无效。";

            // All three formats are checked and identical passwords are rejected before the IP
            // check.
            if (newPass == oldPass) return "新旧密码一致，无需修改。";
            if (Security.ClientCanDo(ClientIP) == false) return Refused;

            var error = Service.ChangePassword(user, oldPass, newPass);
            // A failed change counts as a failed password attempt for the client IP, and the
            // service message is returned.
            if (error.NotEmpty()) Security.ClientDenyPass(ClientIP);
            return error;
        }

        [Caption("重置密码")]
        public string ResetPassword() {
            return Admin((User admin) => {
                // The target key may come as "key" or "userKey" and is trimmed and lower-cased.
                var userKey = Request.Parameter("key", "userKey").ToTrim().Lower();
                var newPass = Request.Parameter("new", "password");
                if (Security.CheckPassFormat(newPass) == false) return "新密码格式无效。";
                var error = Service.ResetPassword(userKey, newPass);
                // A failed reset is also counted against the client IP through ClientDenyPass.
                if (error.NotEmpty()) Security.ClientDenyPass(ClientIP);
                return error;
            });
        }

        [Caption("解析 Ticket 并获取主记录")]
        public string ParseTicket() {
            string ticketKey = GetTicket(Request);
            // A missing ticket key is rejected before GetOwner runs.
            if (ticketKey.IsEmpty()) return "Ticket 无效。";

            User ownerUser = GetOwner(this, ClientIP);
            // The refusal check comes first, because GetOwner returns null both for a refused
            // client and for an unknown ticket.
            if (ClientDenied) return Refused;
            if (ownerUser == null) {
                // When the ticket does not resolve, the key is echoed back in the data alongside
                // NotOnline.
                Response.Data["ticket"] = ticketKey;
                return NotOnline;
            }

            Response.Data = Json.From(ownerUser);
            if (ticketKey != null) {
                // Ticket here was set by GetOwner above, so proofKey is the proof behind the
                // resolved ticket.
                Response.Data.SetProperty("proofKey", Ticket.Proof);
            }

            return null;
        }

        [Caption("审计指定的用户名和密码")]
        public string Audit() {
            // Checks a name and password pair without creating a ticket. The IP check comes first,
            // before the format checks.
            if (Security.ClientCanDo(ClientIP) == false) return Refused;

            var user = Request.Parameter("user").ToTrim().Lower();
            if (Security.CheckUserFormat(user) == false) return "用户名格式无效。";

            var password = Request.Parameter("pass");
            if (Security.CheckPassFormat(password) == false) return "密码格式无效。";

            var proof = Service.GetProofByUserPass(user, password);
            if (!proof) {
                // Wrong credentials are counted as a failed password attempt before the error is
                // returned.
                Security.ClientDenyPass(ClientIP);
                return "用户名或密码无效。";
            }

            var userRecord = Service.GetUser(proof.User, false);
            if (!userRecord) return "账号不存在。";

            Response.Set(userRecord);

            return null;
        }

        // MES 账号登录 SSO
        [Caption("查询可用的 MES 凭据")]
        public string QueryAvailableMesProof() {
            // Returns the signed-in user together with the MES proofs the service finds for that
            // user, with camel-cased property names.
            return Online((User user) => {
                var mesProofs = Service.QueryAvailableMesProof(user);
                Response.Data = Json.From(new {
                    user = user,
                    proofs = mesProofs,
                }).Camel();
                return null;
            });
        }

        [Caption("创建 SSO 令牌")]
        public string CreateSsoTicket() {
            return Online((User user) => {
                var proofKey = Request.Parameter("proofKey");
                if (proofKey.IsEmpty()) return "没有指定凭据。";
                // "*" stands for the proof behind the caller's current ticket.
                if (proofKey == "*") proofKey = Ticket.Proof;
                var proof = Service.GetProof(proofKey);
                if (proof == null) return "凭据不存在。";
                // The new ticket gets a lifetime of 30 seconds from now, so it has to be used
                // almost at once.
                var lifeTime = DateTime.Now.AddSeconds(30);
                var ticket = Service.CreateTicket(proof, Request, lifeTime);
                var result = new {
                    user = user.Key,
                    proof = proof.Key,
                    ticket = ticket.Key,
                };
                Response.Data = Json.From(result).Camel();
                return null;
            });
        }

        [Caption("获取 MES 凭据信息")]
        public string GetMesProof() {
            // Needs no sign-in. The key may come as "key" or "proofKey" and goes through SafeKey.
            var key = Request.Parameter("key", "proofKey").SafeKey();
            if (key.IsEmpty()) return "未指定凭据主键。";
            var proof = Service.GetProof(key);
            if (proof == null) return "凭据不存在。";
            // An expired proof is rejected before the type check, and only proofs whose Type is 3
            // are accepted.
            if (proof.Expired) return "凭据已过期。";
            if (proof.Type != 3) return "指定的凭据不是 MES 凭据。";
            // Only the profile and the user name from the proof are returned.
            var result = new {
                profile = proof.Profile,
                username = proof.Name,
            };
            Response.Data = Json.From(result).Camel();
            return null;
        }

        [Caption("获取WMS单点登陆地址")]
        public string GetWmsSsoUrl() {
            return Online((User user) => {
                var result = new {
                    data = Service.GetWmsSsoUrl(Ticket, Request),
                };
                Response.Data = Json.From(result).Camel();
                return null;
            });
        }

        [Caption("获取物流系统单点登陆地址")]
        public string GetCloudSsoUrl() {
            return Online((User user) => {
                string ssoUrl = MesGroup.Server.Service.GetCloudSsoUrl();
                string orgKey = MesGroup.Server.Service.GetCloudOrgKey();
                var userKey = user.Key;
                // Example: with ssoUrl "X", orgKey "o1" and userKey "u1" the result is
                // "X?org-key=o1&user-key=u1".
                var result = new {
                    data = ssoUrl + "?org-key=" + orgKey + "&user-key=" + userKey,
                };
                Response.Data = Json.From(result).Camel();
                return null;
            });
        }

        [Caption("设置昵称")]
        public string SetNick() {
            var owner = GetOwner(this, ClientIP);
            if (owner == null) return "需要登录。";
            // Takes the first of "value", "text" or "nick" and trims it.
            var nick = Request.Parameter("value", "text", "nick").ToTrim(true);
            if (nick.IsEmpty()) {
                // An empty nick falls back to the first eight characters of the owner's key in
                // upper case, so the key must be at least eight characters long.
                nick = owner.Key.Substring(0, 8).Upper();
            }
            return Service.SetUserNick(owner.Key, nick);
        }

        [Caption("设置头像")]
        public string SetIcon() {
            var owner = GetOwner(this, ClientIP);
            if (owner == null) return "需要登录。";
            // Takes the first of "value", "text", "icon" or "url". An empty value is passed on as
            // it is.
            var icon = Request.Parameter("value", "text", "icon", "url").ToTrim(true);
            return Service.SetUserIcon(owner.Key, icon);
        }

        [Caption("设置性别")]
        public string SetGender() {
            var owner = GetOwner(this, ClientIP);
            if (owner == null) return "需要登录。";
            var param = Request.Parameter("value", "gender").Int32();
            // Only 1 and 2 are accepted. For example, 0 or 3 returns the "invalid value" message.
            if (param < 1 || param > 2) {
                return "值无效。";
            }
            return Service.SetUserGender(owner.Key, param);
        }

        [Caption("设置姓名")]
        public string SetName() {
            return Online((User owner) => {
                var key = Request.Parameter("key");
                var name = Request.Parameter("name", "value");
                if (key.IsEmpty()) return "未指定用户。";
                // Callers may change their own name. Changing another user's name requires an
                // admin.
                if (key != owner.Key && owner.NotAdmin) return Refused;
                return Service.SetUserName(key, name);
            });
        }

        [Caption("设置公司")]
        public string SetCompany() {
            return Online((User owner) => {
                var key = Request.Parameter("key");
                var company = Request.Parameter("company", "value");
                if (key.IsEmpty()) return "未指定用户。";
                // The same rule as SetName: the caller's own record, or any record for an admin.
                if (key != owner.Key && owner.NotAdmin) return Refused;
                return Service.SetUserCompany(key, company);
            });
        }

        [Caption("设置 WMS 厂区")]
        public string SetWmsProfile() {
            return Admin((User admin) => {
                var userKey = Request.Parameter("userKey").SafeKey();
                var profile = Request.Parameter("profile");
                if (userKey.IsEmpty()) return "未指定账号。";
                // The target is looked up first, and its stored Key is passed to the service
                // rather than the raw parameter.
                var target = Service.GetUser(userKey, false);
                if (!target) return "账号不存在。";
                return Service.SetUserWmsProfile(target.Key, profile);
            });
        }

        [Caption("注销用户")]
        public string RevokeUser() {
            return Admin((User admin) => {
                var userKeys = Request.Parameter("keys", "userKeys");
                // All keys given in "keys" or "userKeys" go to SetUserStatus with status value 3.
                return Service.SetUserStatus(userKeys, 3);
            });
        }

        [Caption("重置用户密码")]
        public string ResetUserPwd() {
            return Admin((User admin) => {
                var userKey = Request.Parameter("userKey");
                return Service.ResetUserPwd(userKey);
            });
        }

        [Caption("编辑用户资料")]
        public string EditPortalUser() {
            return Admin((User admin) => {
                // The request body is read as a User and passed to the service, which does all
                // validation.
                var portalUser = Request.Data.Object<User>();
                return Service.EditPortalUser(portalUser);
            });
        }

        [Caption("添加门户账号")]
        public string AddPortalUser() {
            return Admin((User admin) => {
                var portalUser = Request.Data.Object<User>();
                return Service.AddPortalUser(portalUser);
            });
        }

        [Caption("上传用户头像文件")]
        public string UploadIconFile() {
            return Admin((User admin) => {
                var filename = Request.Parameters.GetValue("name");
                var extension = Request.Parameters.GetValue("ext");
                var filedata = Request.PostData;
                string url;
                // The content-type header, the "name" and "ext" parameters and the raw posted body
                // go to the service, which returns the address of the stored file through url.
                var error = Service.UploadIconFile(Request.Headers.GetValue("content-type"), filename, extension, filedata, out url);
                if (error.NotEmpty()) return error;
                return Response.CamelSet(Json.From(new { url }));
            });
        }

        [Caption("设置超级管理员")]
        public string SetSuperAdmin() {
            return Admin((User admin) => {
                var userKey = Request.Parameter("userKey").SafeKey();
                // The admin flag is read as Int64 and passed to the service as it is.
                long isAdmin = Request.Parameter("admin").Int64();
                if (userKey.IsEmpty()) return "未指定账号。";
                return Service.SetUserAdmin(userKey, isAdmin);
            });
        }

        /// <summary>
        /// Reads a per-user variable. An empty name argument falls back to the "name" request
        /// parameter.
        /// </summary>
        string GetVariable(string name) {
            return Online((User owner) => {
                if (name.IsEmpty()) {
                    name = Request.Parameter("name");
                    if (name.IsEmpty()) return "没有指定变量名称。";
                }
                Variable variable = Service.GetVariable(owner, name);
                Response.Data = Json.From(variable);
                return null;
            });
        }

        /// <summary>
        /// Writes a per-user variable from the "value" parameter, resolving the name the same way
        /// as GetVariable.
        /// </summary>
        string SetVariable(string name) {
            return Online((User owner) => {
                if (name.IsEmpty()) {
                    name = Request.Parameter("name");
                    if (name.IsEmpty()) return "没有指定变量名称。";
                }
                var value = Request.Parameter("value");
                Variable variable = Service.SetVariable(owner, name, value);
                Response.Data = Json.From(variable);
                return null;
            });
        }

        [Caption("获取报表星标菜单")]
        public string GetReportStarRoutes() {
            // Uses the fixed variable name "report-star-routes", which SetReportStarRoutes writes.
            return GetVariable("report-star-routes");
        }

        [Caption("设置报表星标菜单")]
        public string SetReportStarRoutes() {
            return SetVariable("report-star-routes");
        }

        public string ListMessage() {
            var owner = Owner;
            if (owner == null) {
                return "需要登录。";
            }
            var messages = Service.ListMessage(owner.Key);
            return Response.Set(messages);
        }

        public string DeleteMessage() {
            var owner = Owner;
            if (owner == null) {
                return "需要登录。";
            }
            var key = Request.Parameter("msgkey", "key", "message").SafeKey();
            if (key.IsEmpty()) return "未指定消息。";
            var message = Service.GetMessage(key);
            if (message == null) return "指定的消息不存在。";
            // A message can be deleted only by the user it belongs to. Any other caller gets
            // Refused.
            if (message.Userkey != owner.Key) {
                return Refused;
            }
            return Service.DeleteMessage(message.Key);
        }

        public string CountUnread() {
            var owner = Owner;
            if (owner == null) {
                return "需要登录。";
            }
            var count = Service.CountUnreadMessage(owner.Key);
            // The count goes into the data under "count".
            Response.Data.SetProperty("count", count);
            return null;
        }

        [Caption("设置消息的已读时间")]
        public string SetRead() {
            var owner = Owner;
            if (owner == null) {
                return "需要登录。";
            }
            var key = Request.Parameter("msgkey", "key", "message").SafeKey();
            if (key.IsEmpty()) {
                return "未指定消息。";
            }
            var message = Service.GetMessage(key);
            if (message == null) {
                return "指定的消息不存在。";
            }
            // Only the owner of a message can mark it read.
            if (message.Userkey != owner.Key) {
                return Refused;
            }
            // The stamp and the lucid text both come from one DateTime, so the two returned values
            // describe the same moment.
            var time = DateTime.Now;
            var stamp = time.Stamp();
            var error = Service.SetMessageRead(message.Key, stamp);
            if (error.NotEmpty()) {
                return error;
            }
            Response.Data.SetProperty("stamp", stamp);
            Response.Data.SetProperty("lucid", time.Lucid());
            return null;
        }

        [Caption("列出所有用户")]
        public string AllUser() {
            return Admin((User admin) => {
                // The second flag is false here, unlike the true, true used by GetUserList.
                var list = Service.AllUser(true, false);
                var all = list.Length;
                var result = Json.NewArray();
                list.ForEach((x) => {
                    result.AddItem(Json.From(x));
                });
                // The reply carries the total count as "all" and the users as "result".
                var json = new { all, result };
                return Response.CamelSet(Json.From(json));
            });
        }

        [Caption("列出用户拥有的权限")]
        public string ListPermission() {
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) {
                // Without a key the caller's own permissions are listed. A missing sign-in returns
                // message 320138, falling back to NotOnline.
                if (!Owner) return OneLanguageExtensions.First(Lang, 320138L, NotOnline);
                var permissions = Service.ListPermission(Owner);
                return Response.Set(permissions);
            }
            else {
                if (!Owner) return OneLanguageExtensions.First(Lang, 320138L, NotOnline);
                // With a key, force=true skips the admin check. Otherwise only an admin may list
                // another user's permissions.
                var force = Request.Parameter("force").Boolean();
                if (!force) {
                    if (!Owner || Owner.NotAdmin) return Refused;
                }
                var permissions = Service.ListPermission(key);
                return Response.Set(permissions);
            }
        }

        [Caption("枚举所有权限")]
        public void EnumPermission() {
            Permission[] all = Permission.Enumerate();
            var groupFlag = Request.Parameter("byGroup").Boolean();
            // With byGroup=true the permissions are returned grouped through Permission.ByGroup.
            // Otherwise the flat list is returned.
            if (groupFlag) {
                Response.Set(Permission.ByGroup(all));
            }
            else {
                Response.Set(all);
            }
        }

        [Caption("列出 MES 门户的账号")]
        public string ListPortalUsers() {
            return Require(Permission.AccountEdit, (User admin) => {
                // The remote portal is queried only when the running profile name contains a given
                // substring. Any other profile gets an empty array.
                if (OneProgram.ProfileName.Contains("英利")) {
                    var client = new ApiClient(OneProgram.Settings("portal-url") ?? "https://portal-api.example/");
                    var param = new { user = "" };
                    var response = client.Post("Account", "ListMeltezaUsers", param, null, 30000);
                    // Any status other than "ok" from the portal returns its message as the error.
                    if (response.Status != "ok") {
                        return response.Message;
                    }
                    Response.Data = response.Data;
                }
                else {
                    Response.Data.Reset(Json.NewArray());
                }
                return null;
            });
        }

        [Caption("关联门户账号")]
        public string SetPortalKey(string userKey, string portalKey) {
            // A portal key that is not empty must be unchanged by SafeKey. This check runs before
            // the permission check. An empty key passes on to the service.
            if (portalKey.NotEmpty() && portalKey.SafeKey() != portalKey) return "门户账号无效。";
            return Require(Permission.AccountEdit, (User admin) => {
                var user = Service.GetUser(userKey, false);
                if (!user) return "账号无效。";
                var error = Service.SetUserPortalKey(user.Key, portalKey);
                if (error.NotEmpty()) return error;
                // The user is read again after the update, so the reply shows the stored record.
                user = Service.GetUser(userKey, false);
                if (!user) return "系统异常。";
                Response.Data = Json.From(user).Camel();
                return null;
            });
        }

        [Caption("列出指定域的菜单记录")]
        public string ListMenu() {
            var domain = Request.Parameter("domain");
            if (domain.IsEmpty()) return "没有指定域。";
            var all = Service.ListMenu();
            // Filters by exact domain. A "sort" value of caption, id or path sorts ascending. Any
            // other value keeps the order from the service.
            all = Array.FindAll(all, x => x.Domain == domain);
            switch (Request.Parameter("sort")) {
                case "caption":
                    all.Ascend(x => x.Caption);
                    break;
                case "id":
                    all.Ascend(x => x.Id);
                    break;
                case "path":
                    all.Ascend(x => x.Path);
                    break;
            }
            return Response.CamelSet(all);
        }

        /// <summary>
        /// Holds the time of the last accepted upload for each domain. It is static, so all
        /// controller instances share it, and access goes through a lock on the dictionary.
        /// </summary>
        static Dictionary<string, DateTime> LatestAutoUploadMenu = new Dictionary<string, DateTime>();

        [Caption("自动上传菜单项")]
        public string AutoUploadMenu() {
            Menu[] menus = Request.Data.Array<Menu>();
            // Entries without a domain or id are dropped, and every remaining entry must share one
            // domain.
            menus = Array.FindAll<Menu>(menus, x => x != null && x.Domain.NotEmpty() && x.Id.NotEmpty());
            if (menus.IsEmpty()) return "无内容。";
            string[] domains = menus.Map(x => x.Domain).Distinct();
            if (domains.Length != 1) return "域无效。";
            var now = DateTime.Now;
            var domain = domains.First();
            // Uploads for a domain within 60 seconds of the last accepted one are ignored, and an
            // ignored upload does not move the timestamp. Example: accepted at 10:00:00, ignored
            // at 10:00:45, accepted at 10:01:05.
            lock (LatestAutoUploadMenu) {
                if (LatestAutoUploadMenu.TryGetValue(domain, out var prev)) {
                    if ((now - prev).TotalSeconds < 60) {
                        return "已忽略。";
                    }
                    LatestAutoUploadMenu[domain] = now;
                }
                else {
                    LatestAutoUploadMenu.Add(domain, now);
                }
            }
            // The timestamp is recorded before saving, so a failed save still starts the 60-second
            // window.
            return Service.AutoSaveMenu(menus);
        }

        [Caption("设置菜单的启用状态")]
        public string SetMenuEnabled() {
            return Admin((User admin) => {
                var key = Request.Parameter("key");
                // The value may come as "value" or "enabled" and is converted with Boolean when
                // passed to the service.
                var param = Request.Parameter("value", "enabled");
                if (key.IsEmpty()) return "未指定菜单。";
                if (param.IsEmpty()) {
                    return "未指定值。";
                }
                User user = GetOwner(this, ClientIP);
                if (user == null) {
                    return "需要登录。";
                }
                if (!user.IsAdmin) {
                    return "需要以管理员身份登录。";
                }
                var menu = Service.GetMenu(key);
                if (!menu) return "菜单不存在。";
                var error = Service.SetMenuEnabled(menu, param.Boolean());
                if (error.NotEmpty()) return error;
                // The menu is read again after the change, so the reply shows the stored state.
                menu = Service.GetMenu(key);
                return Response.CamelSet(menu);
            });
        }

        [Caption("获取用户菜单权限")]
        public string GetUserMenuAuth() {
            User user = GetOwner(this, ClientIP);
            if (user == null) return NotOnline;
            // The "type" parameter must be integer text, because int.Parse throws on a missing or
            // non-numeric value.
            string type = Request.Parameter("type");
            var idList = Service.GetUserRoleInfo(user.Key);
            MenuService menuService = new MenuService();
            // Admin == 1 is passed as the admin flag, together with the role ids the service found
            // for the user.
            List<MenuResponse> menu = menuService.GetMenuByRoleId(user.Admin == 1, int.Parse(type), idList);
            Response.SetData(menu, true);
            return null;
        }
        
        [Caption("列出用户菜单")]
        public string ListMyMenu() {
            return Online((User user) => {
                var domain = Request.Parameter("domain");
                // Lists menus for the caller, optionally filtered by exact domain.
                var list = Service.QueryUserMenu(user);
                if (domain.NotEmpty()) {
                    list = Array.FindAll(list, x => x.Domain == domain);
                }
                return Response.CamelSet(list);
            });
        }

        [Caption("列出用户菜单")]
        public string ListUserMenu() {
            // Does the same as ListMyMenu, but an admin chooses the user through "userKey".
            return Admin((User admin) => {
                var domain = Request.Parameter("domain");
                var userKey = Request.Parameter("userKey").SafeKey();
                if (userKey.IsEmpty()) {
                    return "未指定账号。";
                }
                var user = Service.GetUser(userKey, false);
                if (!user) {
                    return "指定的账号不存在。";
                }
                var list = Service.QueryUserMenu(user);
                if (domain.NotEmpty()) {
                    list = Array.FindAll(list, x => x.Domain == domain);
                }
                return Response.CamelSet(list);
            });
        }

        [Caption("列出角色")]
        public string ListRole() {
            return Online((User user) => {
                var withBindings = false;
                // Bindings are included only when the caller is an admin and sets "withBindinds"
                // or "with-bindinds".
                if (Owner && Owner.IsAdmin) {
                    withBindings = Request.Parameter("withBindinds", "with-bindinds").Boolean();
                }
                var list = Service.ListRole(withBindings);
                return Response.CamelSet(list);
            });
        }

        [Caption("添加角色")]
        public string AddRole() {
            return Admin((User user) => {
                var caption = Request.Parameter("caption");
                if (caption.IsEmpty()) return "没有指定角色的名称。";
                var role = Service.AddRole(caption);
                return Response.CamelSet(role);
            });
        }

        [Caption("删除角色")]
        public string DeleteRole() {
            return Admin((User admin) => {
                var role = Service.GetRole(Request.Parameter("rolekey"));
                if (!role) return "角色无效。";
                Service.DeleteRole(role);
                return null;
            });
        }

        [Caption("设置角色的名称")]
        public string SetRoleCaption() {
            return Admin((User admin) => {
                var caption = Request.Parameter("caption");
                if (caption.IsEmpty()) return "没有指定角色的名称。";
                var role = Service.GetRole(Request.Parameter("rolekey"));
                if (!role) return "角色无效。";
                // The service is called only when the caption actually changes. The local role is
                // updated so the reply shows the new name.
                if (role.Caption != caption) {
                    Service.SetRoleCaption(role, caption);
                    role.Caption = caption;
                }
                return Response.CamelSet(role);
            });
        }

        [Caption("添加成员")]
        public string AddRoleMember() {
            return Admin((User admin) => {
                var role = Service.GetRole(Request.Parameter("rolekey"));
                if (!role) return "角色无效。";
                var user = Service.GetUser(Request.Parameter("userkey"), false);
                if (!user) return "账号无效。";
                var roleMember = Service.AddRoleMember(role, user);
                return Response.CamelSet(roleMember);
            });
        }

        [Caption("删除成员")]
        public string DeleteRoleMember() {
            return Admin((User admin) => {
                // A member is found either by its own "key", or else by the "rolekey" and
                // "userkey" pair. The member key is tried first.
                var roleMember = Service.GetRoleMember(Request.Parameter("key"));
                if (roleMember) {
                    Service.DeleteRoleMember(roleMember);
                    return null;
                }
                var role = Service.GetRole(Request.Parameter("rolekey"));
                if (role) {
                    var user = Service.GetUser(Request.Parameter("userkey"), false);
                    if (user) {
                        Service.DeleteRoleMember(role, user);
                        return null;
                    }
                }
                return "成员无效。";
            });
        }

        [Caption("列出成员")]
        public string ListRoleMember() {
            return Admin((User user) => {
                var role = Service.GetRole(Request.Parameter("rolekey"));
                if (!role) return "角色无效。";
                var list = Service.ListRoleMember(role);
                return Response.CamelSet(list);
            });
        }

        [Caption("列出账号的成员")]
        public string ListUserMember() {
            return Admin((User admin) => {
                var user = Service.GetUser(Request.Parameter("userKey"), false);
                if (!user) return "账号无效。";
                var list = Service.ListRoleMember(user);
                return Response.CamelSet(list);
            });
        }

        [Caption("添加角色菜单")]
        public string AddRoleMenu() {
            return Admin((User admin) => {
                var role = Service.GetRole(Request.Parameter("rolekey"));
                if (!role) return "角色无效。";
                var menu = Service.GetMenu(Request.Parameter("menukey"));
                if (!menu) return "菜单无效。";
                var roleMenu = Service.AddRoleMenu(role, menu);
                return Response.CamelSet(roleMenu);
            });
        }

        [Caption("删除角色菜单")]
        public string DeleteRoleMenu() {
            return Admin((User user) => {
                var roleMenu = Service.GetRoleMenu(Request.Parameter("key"));
                if (!roleMenu) return "记录无效。";
                Service.DeleteRoleMenu(roleMenu);
                return null;
            });
        }

        [Caption("列出角色权限")]
        public string ListRolePermission() {
            return Online((User user) => {
                var roleKey = Request.Parameter("roleKey").SafeKey();
                if (roleKey.IsEmpty()) {
                    return "没有指定角色。";
                }
                var role = Service.GetRole(roleKey);
                if (!role) {
                    return "角色不存在。";
                }
                var list = Service.ListRolePermission(role);
                return Response.CamelSet(list);
            });
        }

        [Caption("对角色添加权限（管理员）")]
        public string AddRolePermission() {
            return Admin((User admin) => {
                var roleKey = Request.Parameter("roleKey").SafeKey();
                var permissionId = Request.Parameter("id", "permissionID", "permission");

                var role = Service.GetRole(roleKey);
                if (!role) return "角色不存在。";
                // The permission id may come as "id", "permissionID" or "permission" and must
                // resolve through Permission.Get.
                var permission = Permission.Get(permissionId);
                if (!permission) return "权限无效。";

                var result = Service.AddRolePermission(role, permission);
                return Response.CamelSet(result);
            });
        }

        [Caption("删除角色的权限（管理员）")]
        public string DeleteRolePermission() {
            return Admin((User admin) => {
                var key = Request.Parameter("key").SafeKey();
                var roleKey = Request.Parameter("roleKey").SafeKey();
                var permissionId = Request.Parameter("id", "permissionID", "permission");

                // Deletes either by record key, or else by role and permission. Giving a role key
                // or a permission id alone still tries the role and permission route.
                if (key.NotEmpty()) {
                    var rolePermission = Service.GetRolePermission(key);
                    if (!rolePermission) return "权限不存在。";
                    Service.DeleteRolePermission(rolePermission);
                    return null;
                }

                if (roleKey.NotEmpty() || permissionId.NotEmpty()) {
                    var role = Service.GetRole(roleKey);
                    if (!role) return "角色不存在。";
                    var permission = Permission.Get(permissionId);
                    if (!permission) return "权限无效。";
                    Service.DeleteRolePermission(role, permission);
                    return null;
                }

                return "未指定要删除的权限。";
            });
        }

        [Caption("列出指定角色的菜单")]
        public string ListRoleMenu() {
            return Online((User user) => {
                var role = Service.GetRole(Request.Parameter("roleKey"));
                if (!role) return "角色无效。";
                var roleMenu = Service.ListRoleMenu(role);
                return Response.CamelSet(roleMenu);
            });
        }

        [Caption("批量处理角色权限（管理员）")]
        public string AddRolePermissions() {
            return Admin((User admin) => {
                var roleKey = Request.Parameter("roleKey").SafeKey();
                var permissionIds = Request.Parameter("ids", "permissionIDs", "permissions");

                var role = Service.GetRole(roleKey);
                if (!role) return "角色不存在。";

                // The ids are split on commas, so "a,b" becomes ["a","b"]. The "ids" parameter
                // must therefore be present.
                Service.AddRolePermission(role, permissionIds.Split(','));
                return null;
            });
        }

        [Caption("查询用户基本信息")]
        public string Online() {
            return Online((User user) => {
                // Reads the caller again with the second flag true, instead of returning the user
                // passed to the callback.
                user = Service.GetUser(user.Key, true);
                return Response.CamelSet(user);
            });
        }

        [Caption("添加组织")]
        public string AddDepartment() {
            return Admin((User admin) => {
                var data = Request.Data.Object<Department>();
                // Both the department code and the caption must be filled in before the service is
                // called, for adding and for editing alike.
                if (data.Code.IsEmpty()) return "请填写部门的编号";
                if (data.Caption.IsEmpty()) return "请填写部门名称";
                return Service.AddDepartment(data);
            });
        }

        [Caption("编辑组织")]
        public string EditDepartment() {
            return Admin((User admin) => {
                var data = Request.Data.Object<Department>();
                if (data.Code.IsEmpty()) return "请填写部门的编号";
                if (data.Caption.IsEmpty()) return "请填写部门名称";
                return Service.EditDepartment(data);
            });
        }


        [Caption("删除组织")]
        public string DeleteDepartment() {
            return Admin((User admin) => {
                var depKey = Request.Parameter("key").SafeKey();
                return Service.DeleteDepartment(depKey);
            });
        }

        [Caption("加载组织列表")]
        public string ListDepartment() {
            return Online((User User) => {
                var result = Service.ListDepartment();
                return Response.CamelSet(result);
            });
        }

        [Caption("查询部门信息")]
        public string GetDepartment() {
            return Online((User user) => {
                var departmentKey = Request.Parameter("depKey").SafeKey();
                if (departmentKey.IsEmpty()) {
                    return "请选择部门";
                }
                // The service reports failure through the out error, which is returned in place of
                // the result.
                var result = Service.GetDepartment(departmentKey,out var error, true);
                if (error.NotEmpty()) {
                    return error;
                }

                return Response.CamelSet(result);
            });
        }

        [Caption("绑定部门角色关系")]
        public string BindDepartmentRole() {
            return Admin((User admin) => {
                var departmentKey = Request.Parameter("depKey").SafeKey();
                var roleKeys = Request.Parameter("roleKeys");
                if (departmentKey.IsEmpty()) {
                    return "请选择部门";
                }

                // The role keys are split on commas, so the "roleKeys" parameter must be present.
                var bindkeys = roleKeys.Split(',');
                return Service.BindDepartmentRole(departmentKey, bindkeys);
            });
        }

        [Caption("获取部门下员工")]
        public string GetDepartmentMember() {
            return Online((User admin) => {
                var departmentKey = Request.Parameter("departmentKey").SafeKey();
                var result = Service.GetDepartmentMemberInfo(departmentKey);
                return Response.CamelSet(result);
            });
        }

        [Caption("获取部门员工信息")]
        public string GetPortalUser() {
            return Online((User admin) => {
                string key = Request.Parameter("key","userKey");
                // Any signed-in user may read any user's record here, by "key" or "userKey".
                var result = Service.GetUser(key, true);
                return Response.CamelSet(result);
            });
        }
    }
}
