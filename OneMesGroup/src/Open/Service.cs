/*
 * Registers client applications, authenticates their requests by token or by SHA-256 signature,
 * and exposes add, update, list, detail and delete operations for suppliers, employees, customers
 * and departments, plus intake of purchase orders as arrival notices. Most operations check
 * required fields first and then pass text through AntiInject before delegating. The Business,
 * Account, Poly and Velvetor properties build a fresh service over the shared Source on every
 * access. Application records are written through Dao by AddApp and AddApp3, and Check later finds
 * them by token. Depending on the method, failures are either thrown as exceptions or returned as
 * message strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Apewer;
using Apewer.Source;
using One.MesGroup.Open.Models.WmsSupplier;
using One.MesGroup.Open.Models.WmsUser;
using One.MesGroup.Open.Models.WmsCustomer;
using One.MesGroup.Open.Models.WmsDepart;


namespace One.MesGroup.Open {

    /// <summary>
    /// 提供终端应用连接至系统的各种应用编程接口。
    /// </summary>
    public class Service : ServiceBase<Accessor> {

        /// <summary>
        /// 初始化 Service 类的新实例。
        /// </summary>
        public Service() { }

        /// <summary>
        /// 使用指定的数据库客户端初始化 Service 类的新实例。
        /// </summary>
        /// <param name="source">数据库客户端。</param>
        public Service(IDbClient source) : base(new Accessor((source))) { }

        /// <summary>
        /// 获取 <see cref="One.MesGroup.Velvetor.Service"/>。
        /// </summary>
        public Velvetor.Service Velvetor { get => new Velvetor.Service(Source); }

        /// <summary>
        /// 获取 <see cref="One.MesGroup.Business.Service"/>。
        /// </summary>
        public Business.Service Business { get => new Business.Service(Source); }

        /// <summary>
        /// 获取 <see cref="One.MesGroup.Account.Service"/>。
        /// </summary>
        public Account.Service Account { get => new Account.Service(Source); }

        /// <summary>
        /// Like the properties above, each read constructs a new Poly.Service over the same Source,
        /// so nothing is cached between accesses.
        /// </summary>
        public Poly.Service Poly { get => new Poly.Service(Source); }

        /// <summary>
        /// Builds an App whose credentials depend on the authentication method, inserts it through
        /// Dao, and returns it with the generated Token and Secret so the caller can hand them to
        /// the client.
        /// </summary>
        public App AddApp(string name, int method) {

            // name
            if (name.IsEmpty()) throw new ArgumentNullException("name", "未指定应用的名称。");

            // Method is stored exactly as given; the switch below only decides which credentials
            // to generate, or rejects the value.
            App app = new App();
            app.Method = method;

            // METHOD_NONE stores no credentials, the two plain token methods get only a Token, and
            // the H256 and RSA methods get both a Token and a Secret.
            switch (method) {
                case AppExtensions.METHOD_NONE:
                    break;
                case AppExtensions.METHOD_TOKEN:
                case AppExtensions.METHOD_TOKEN_2:
                    // A single generated key serves as the lookup value that Check passes to
                    // Dao.GetAppByToken.
                    app.Token = TextUtility.Key();
                    break;
                // The Secret generated here is what the METHOD_TOKEN_H256 branch of Check mixes
                // into the expected signature.
                case AppExtensions.METHOD_TOKEN_H256:
                case AppExtensions.METHOD_RSA_H256:
                    app.Token = TextUtility.Key();
                    app.Secret = TextUtility.Key();
                    break;
                // The key-exchange method is refused here, so no record with that method can be
                // created through AddApp.
                case AppExtensions.METHOD_KEY_X25519_RAW_DEFLATE:
                    throw new ArgumentNullException("method", "指定的认证方式暂不支持。");
                // Any other value is refused, and the message includes the offending number.
                default:
                    throw new ArgumentNullException("method", "指定的认证方式【{0}】无效。".Format(method));
            }

            //插入应用。
            string br = Dao.Insert(app);
            // Dao.Insert reports failure as a non-empty text rather than an exception, so that
            // text is rethrown as a SqlException and the unsaved App is never returned.
            if (br.NotEmpty()) {
                throw new SqlException(br);
            }

            return app;
        }

        /// <summary>
        /// Registers an application whose token and secret are chosen by the caller instead of
        /// generated, which lets an existing client keep its credentials.
        /// </summary>
        public App AddApp3(string name, string token, string secret) {

            // name
            if (name.IsEmpty()) throw new ArgumentNullException("name", "未指定应用的名称。");

            // token
            if (token.IsEmpty()) throw new ArgumentNullException("token", "未指定令牌。");
            // Tokens are capped at 128 characters: a 129-character token throws here, while a
            // 128-character token passes.
            if (token.Length > 128) throw new ArgumentOutOfRangeException("token", "指定的令牌过长。");

            // secret
            if (secret.IsEmpty()) throw new ArgumentNullException("secret", "未指定密钥。");

            App application = new App();
            // The method is fixed to METHOD_TOKEN_H256, so every app added here is checked by
            // signature in Check.
            application.Method = AppExtensions.METHOD_TOKEN_H256;
            application.Token = token;
            application.Secret = secret;

            //插入应用。
            string br = Dao.Insert(application);
            if (br.NotEmpty()) {
                throw new SqlException(br);
            }

            return application;
        }

        /// <summary>
        /// Returns the SHA-256 of the bytes as 64 lowercase hex characters, and a null input is
        /// hashed as an empty array. Check compares these strings with ordinary case-sensitive
        /// equality, so clients must send lowercase hex.
        /// </summary>
        static string Sha256(byte[] bytes) {
            byte[] hashBytes;
            char[] text;
            #pragma warning disable CA1416
            // A new provider is created and disposed on each call, so concurrent calls share no
            // hashing state.
            using (var hash = new System.Security.Cryptography.SHA256CryptoServiceProvider()) {
                //SHA256CryptoServiceProvider不是线程安全的，为了保险起见，每次计算Hash时都new一次
                hashBytes = hash.ComputeHash(bytes ?? new byte[0]);
                // The digest has already been copied into hashBytes, so clearing the provider here
                // does not affect the result.
                hash.Clear();
                // Each byte becomes two characters, so the 32-byte digest yields a 64-character
                // string.
                text = new char[hashBytes.Length * 2];
                for (int i = 0; i < hashBytes.Length; i++) {
                    byte b = hashBytes[i];
                    int j = i * 2;
                    // The high nibble comes first: byte 171 gives 171 / 16 = 10 ('a') and 171 % 16
                    // = 11 ('b'), so the pair is "ab".
                    text[j] = "0123456789abcdef"[b / 16];
                    text[j + 1] = "0123456789abcdef"[b % 16];
                }
                return new string(text);
            }
            #pragma warning restore
        }

        /// <summary>
        /// Rejects a request stamp that differs from the current UTC stamp by more than 300 seconds
        /// in either direction.
        /// </summary>
        static void CheckStamp(string stamp) {
            int seconds = 60 * 5;
            // The difference is divided by 1000, so both stamps are treated as milliseconds. For
            // example, a gap of 400000 gives 400 seconds, which exceeds 300 and throws. Math.Abs
            // makes a client clock running ahead fail the same way as one running behind.
            long time = Math.Abs(Convert.ToInt64((Extensions.Stamp(DateTime.UtcNow) - stamp.Int64()) / 1000));
            if (time > seconds) {
                throw new ForbiddenException("时间戳相差【{0}】秒，超出了允许的范围，请检查系统时钟。".Format(time));
            }
        }

        /// <summary>
        /// Looks up the app by token and verifies the request according to the app's Method. With
        /// strict true, every failure throws ForbiddenException; with strict false, most failures
        /// return null. A signature or stamp failure under METHOD_TOKEN_H256 throws in either mode.
        /// </summary>
        public App Check(string token, string stamp, string signature, byte[] body, bool strict) {

            // 应用的令牌为必要参数。
            if (Extensions.IsEmpty(token)) {
                // The token is checked before any database lookup, so an empty token never reaches
                // Dao.
                if (strict) throw new ForbiddenException("未提供令牌。"); // 严格模式，直接抛出异常。
                return null;
            }

            // The `!` test on the result below decides whether the token matched a record.
            App application = Dao.GetAppByToken(token);
            if (!application) {
                if (strict) throw new ForbiddenException("令牌不存在。");
                return null;
            }

            if (application.Method == AppExtensions.METHOD_NONE) {
                if (strict) throw new ForbiddenException("指定的令牌暂不支持认证。");
                return null;
            }

            // METHOD_TOKEN trusts the token alone, so stamp, signature and body are ignored.
            if (application.Method == AppExtensions.METHOD_TOKEN) {
                return application;
            }

            if (application.Method == AppExtensions.METHOD_TOKEN_2) {
                if (strict) throw new ForbiddenException("暂不支持动态令牌认证。");
                return null;
            }

            // The stamp window is checked before any hashing, so a stale request is rejected
            // without hashing the body.
            if (application.Method == AppExtensions.METHOD_TOKEN_H256) {
                // timestamp
                CheckStamp(stamp);

                string hash = Sha256(body);
                // The signed text is the secret, the stamp and the lowercase hex hash of the body,
                // joined by single newline characters. The client must build exactly this text,
                // with the stamp exactly as sent, and send its SHA-256 hex as the signature.
                string sb = application.Secret + "\n" + stamp + "\n" + hash;

                // This comparison is ordinal, so a signature in uppercase hex does not match even
                // when its digest is correct.
                if (Sha256(Encoding.UTF8.GetBytes(sb)) != signature) {
                    throw new ForbiddenException("认证失败，签名不匹配。");
                } else {
                    return application;
                }
            }

            if (application.Method == AppExtensions.METHOD_RSA_H256) {
                if (strict) throw new ForbiddenException("暂不支持挑战签名认证。");
                return null;
            }

            if (application.Method == AppExtensions.METHOD_KEY_X25519_RAW_DEFLATE) {
                if (strict) throw new ForbiddenException("暂不支持密钥交换认证。");
                return null;
            }

            // Reached only for method values that none of the branches above handles; the message
            // includes the number.
            if (strict) throw new ForbiddenException("暂不支持认证方式【{0}】。".Format(application.Method));
            return null;
        }

        /// <summary>
        /// 获取供应商列表。
        /// </summary>
        public WmsSupplierOpen GetWmsSupplierList() {
            // Wraps the full supplier list from Business in the response object, with no filtering
            // here.
            return new WmsSupplierOpen() {
                Records = Business.GetWmsSupplierList(),
            };
        }

        /// <summary>
        /// 删除供应商
        /// </summary>
        public string DeleteWmsSupplier(DeleteWmsSupplierRequest request) {
            // Only the presence of Code is checked here; any further checks are left to
            // Business.DeleteWmsSupplier, whose message is returned as is.
            if (Extensions.IsEmpty(request.Code)) {
                throw new System.Exception("供应商编码不能为空");
            }
             return Business.DeleteWmsSupplier(request);
        }

        /// <summary>
        /// 供应商明细
        /// </summary>
        public WmsSupplierResponse GetWmsSupplierDetail(DeleteWmsSupplierRequest request) {
            // IsNullOrWhiteSpace rejects a code made only of spaces with the "empty" message,
            // before AntiInject can reject it for its untrimmed edges.
            if (string.IsNullOrWhiteSpace(request.Code)) {
                throw new System.Exception("供应商编码不能为空");
            }
            AntiInject(request.Code, "供应商编码");
            // The code is passed as the second filter with an empty first filter, and only the
            // first match is kept. An empty result throws below.
            WmsSupplierResponse response = Business.GetWmsSupplierList("", request.Code).FirstOrDefault();
            if (Extensions.IsNull(response)) {
                throw new System.Exception("供应商【" + request.Code + "】不存在或已删除");
            }

            return response;
        }

        /// <summary>
        /// 新增供应商
        /// </summary>
        public WmsSupplierResponse AddOrUpdateWmsSupplier(AddWmsSupplierRequest request) {
            // Both fields are checked for presence first, because AntiInject returns at once on
            // empty values and would let them through.
            var model = new WmsSupplierResponse();
            if (Extensions.IsEmpty(request.Code)) {
                throw new System.ArgumentException("供应商编码不能为空");
            }
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.ArgumentException("供应商名称不能为空");
            }
            AntiInject(request.Code, "供应商编码");
            AntiInject(request.Name, "供应商名称");

            // An existing code is refused here, so this method only ever adds; changes to an
            // existing supplier go through UpdateWmsSupplier.
            if (Business.CheckSupplierCodeIsExist(request.Code)) {
                throw new System.Exception("指定的 Code 已经存在，无法再次添加。");
            }

            return Business.AddWmsSupplier(request);

        }

        /// <summary>
        /// 更新供应商
        /// </summary>
        public WmsSupplierResponse UpdateWmsSupplier(AddWmsSupplierRequest request) {
            var model = new WmsSupplierResponse();
            if (Extensions.IsEmpty(request.Code)) {
                throw new System.ArgumentException("供应商编码不能为空");
            }
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.ArgumentException("供应商名称不能为空");
            }
            AntiInject(request.Code, "供应商编码");
            AntiInject(request.Name, "供应商名称");

            // No existence check on Code is made here, so what happens for an unknown code is
            // decided by Business.UpdateWmsSupplier.
            return Business.UpdateWmsSupplier(request);
        }

        //用户管理

        /// <summary>
        /// 员工列表
        /// </summary>
        public WmsListUserResponse GetWmsUserList() {
            // Each employee-with-department row is copied field by field into the response DTO,
            // keeping the order that Account returns.
            var response = Account.GetUserInfoWithDepart();
            return new WmsListUserResponse() {
                Records = response.Select(x => new Models.WmsUser.DepUserInfo {
                    Key = x.Key,
                    DepKey = x.DepKey,
                    DepName = x.DepName,
                    DepCode = x.DepCode,
                    AccountName = x.AccountName,
                    Name = x.Name,
                    ErpCode = x.ErpCode,
                    Status = x.Status
                }).ToList(),
            };
        }

        /// <summary>
        /// 员工详情
        /// </summary>
        public Models.WmsUser.DepUserInfo GetWmsUserDetail(WmsUserDetailRequset request) {
            // The user is first resolved by user name only to get its Key. The department-joined
            // data is then fetched by that key.
            var model = Account.GetUserByUserName(request.UserName);
            if (!model) {
                throw new System.Exception("员工不存在或已删除");
            }

            // If the key lookup returns no rows, the call fails even though the user itself was
            // found.
            var response = Account.GetUserInfoWithDepart(key: model.Key);
            if (response.Count <= 0) {
                throw new System.Exception("员工明细查找失败");
            }

            // Only the first joined row is used; any further rows returned for the same key are
            // ignored.
            var userModel = new Models.WmsUser.DepUserInfo() {
                Key = response.First().Key,
                DepKey = response.First().DepKey,
                DepName = response.First().DepName,
                DepCode = response.First().DepCode,
                AccountName = response.First().AccountName,
                Name = response.First().Name,
                ErpCode = response.First().ErpCode,
                Status = response.First().Status
            };

            return userModel;
        }

        /// <summary>
        /// 删除员工
        /// </summary>
        public string DeleteWmsUser(WmsUserDetailRequset request) {
            // Unlike the detail lookup, this checks for an empty user name before calling Account.
            if (Extensions.IsEmpty(request.UserName)) {
                throw new System.Exception("用户名不能为空");
            }

            var model = Account.GetUserByUserName(request.UserName);
            if (!model) {
                throw new System.Exception("员工信息不存在或已删除");
            }

            // The user is deleted by the Key found above, not by the name from the request, and
            // Account's result text is returned unchanged.
            return Account.DeleteWmsUser(model.Key);
        }

        /// <summary>
        /// 新增员工
        /// </summary>
        public string AddWmsUser(WmsUserAddOrUpdateRequest request, string profile) {
            // The three required fields are checked for presence before AntiInject, because
            // AntiInject returns early on empty values. ErpCode and DepartmentCode are optional
            // and pass AntiInject when empty.
            if (Extensions.IsEmpty(request.UserName)) {
                throw new System.Exception("用户名不能为空");
            }
            if (Extensions.IsEmpty(request.PassWord)) {
                throw new System.Exception("密码不能为空");
            }
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.Exception("姓名不能为空");
            }
            AntiInject(request.UserName, "用户名");
            AntiInject(request.PassWord, "密码");
            AntiInject(request.Name, "姓名");
            AntiInject(request.ErpCode, "ERP员工编号");
            AntiInject(request.DepartmentCode, "部门编号");

            // A department code is checked only when one is given, so an employee can be added
            // without a department.
            if (Extensions.NotEmpty(request.DepartmentCode) && !Business.CheckDepartmentIsExist(code: request.DepartmentCode)) {
                throw new System.Exception("部门不存在");
            }
            // Uniqueness is checked within the given profile. The user name is checked with an
            // empty ERP code, then the ERP code, if any, with an empty user name, so each clash
            // gets its own message.
            if (Account.CheckUserAboutIsExist(request.UserName, "", profile, "")) {
                throw new System.Exception("当前厂区下账号,【" + request.UserName + "】已存在");
            }
            if (Extensions.NotEmpty(request.ErpCode) && Account.CheckUserAboutIsExist("", request.ErpCode, profile, "")) {
                throw new System.Exception("当前厂区下ERP员工编号,【" + request.ErpCode + "】已存在");
            }

            // The profile is passed on so the new employee is stored under the same profile that
            // the uniqueness checks used.
            return Account.AddWmsUser(request, profile);
        }

        /// <summary>
        /// 更新员工
        /// </summary>
        public string UpdateWmsUser(WmsUserAddOrUpdateRequest request, string profile) {
            // The existing employee is looked up before any field checks, so when this lookup
            // fails the "not found" message wins over the "empty name" message below.
            var model = Account.GetUserByName(request.UserName);
            if (! model) {
                throw new System.Exception("员工信息未找到");
            }


            if (Extensions.IsEmpty(request.UserName)) {
                throw new System.Exception("用户名不能为空");
            }
            if (Extensions.IsEmpty(request.PassWord)) {
                throw new System.Exception("密码不能为空");
            }
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.Exception("姓名不能为空");
            }
            AntiInject(request.UserName, "用户名");
            AntiInject(request.PassWord, "密码");
            AntiInject(request.Name, "姓名");
            AntiInject(request.ErpCode, "ERP员工编号");
            AntiInject(request.DepartmentCode, "部门编号");

            if (Extensions.NotEmpty(request.DepartmentCode) && !Business.CheckDepartmentIsExist(code: request.DepartmentCode)) {
                throw new System.Exception("部门不存在");
            }
            // These are the same checks as in AddWmsUser, but the found employee's Key is passed
            // as the fourth argument where AddWmsUser passes an empty string.
            if (Account.CheckUserAboutIsExist(request.UserName, "", profile, model.Key)) {
                throw new System.Exception("当前厂区下账号,【" + request.UserName + "】已存在");
            }
            if (Extensions.NotEmpty(request.ErpCode) && Account.CheckUserAboutIsExist("", request.ErpCode, profile, model.Key)) {
                throw new System.Exception("当前厂区下ERP员工编号,【" + request.ErpCode + "】已存在");
            }

            // The update is driven by the request and profile; the Key found above is used only by
            // the uniqueness checks.
            return Account.UpdateWmsUser(request, profile);
        }

        /// <summary>
        /// 客户列表
        /// </summary>
        public WmsListCustomerResponse GetWmsCustomerList() {
            // Only customers whose Flag equals 1 are listed; records with any other Flag value are
            // left out.
            var records = Business.GetCustomerAll().Where(x => x.Flag == 1).ToArray();
            return new WmsListCustomerResponse() {
                Records = records
            };
        }

        /// <summary>
        /// 客户明细
        /// </summary>
        public Business.Customer GetWmsCustomerDetail(WmsCustomerDetailRequest request) {
            // Every customer is loaded and the code is matched in memory, taking the first match.
            // Codes are compared with exact, case-sensitive equality.
            Business.Customer record = Business.GetCustomerAll().Where(x => x.Code == request.Code).FirstOrDefault();
            if (!record) {
                throw new System.Exception("客户不存在或已删除");
            }

            return record;
        }

        /// <summary>
        /// 删除客户
        /// </summary>
        public string DeleteWmsCustomer(WmsCustomerDetailRequest request) {
            Business.Customer record = Business.GetCustomerAll().Where(x => x.Code == request.Code).FirstOrDefault();
            if (!record) {
                // A missing customer is reported as a returned message instead of an exception, so
                // callers must inspect the text.
                return "客户不存在或已删除。";
            }

            // The record is deleted by its Key; the returned text is whatever Business.Delete
            // produces.
            return Business.Delete<Business.Customer>(record.Key);
        }

        /// <summary>
        /// 新增客户
        /// </summary>
        public Business.Customer AddWmsCustomer(WmsAddorUpdateCustomerRequest request) {
            // Name and Code must be present before AntiInject, which returns early on empty
            // values. Checking that a code is unique is left to Business.AddWmsCustomer.
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.Exception("客户名称不能为空");
            }

            if (Extensions.IsEmpty(request.Code)) {
                throw new System.Exception("客户编码不能为空");
            }

            // Only Code and Name are screened; other request fields go to Business without this
            // check.
            AntiInject(request.Code, "客户编码");
            AntiInject(request.Name, "客户名称");

            return Business.AddWmsCustomer(request);
        }

        /// <summary>
        /// 编辑客户
        /// </summary>
        public Business.Customer UpdateWmsCustomer(WmsAddorUpdateCustomerRequest request) {
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.Exception("客户名称不能为空");
            }

            if (Extensions.IsEmpty(request.Code)) {
                throw new System.Exception("客户编码不能为空");
            }

            AntiInject(request.Code, "客户编码");
            AntiInject(request.Name, "客户名称");

            return Business.UpdateWmsCustomer(request);
        }


        //部门


        /// <summary>
        /// 部门列表
        /// </summary>
        public WmsDepartmentResponse GetWmsDepartmentList() {
            // Each department entity is mapped to a DepartPart, with the numeric status cast to
            // int and the parent code taken from supdepid.
            var records = Business.GetDepartment().ToList().ConvertAll<DepartPart>(x => new DepartPart {
                Key = x.Key,
                Code = x.departmentcode,
                Name = x.departmentname,
                Status = (int)x.status,
                CreateTime = x.Created,
                ParentCode = x.supdepid,
            });
            return new WmsDepartmentResponse() {
                Records = records
            };
        }

        /// <summary>
        /// 部门明细
        /// </summary>
        public DealDepartResponse GetWmsDepartmentList(WmsdepartmentDetailRequest request) {
            // This overload returns one department's detail; it shares its name with the list
            // method and differs only by parameter.
            if (Extensions.IsEmpty( request.Code)) {
                throw new System.Exception("部门编码不为空");
            }
            // The `!` test on the lookup result decides between "not found" and returning the
            // mapped response.
            var model = Business.GetDepartmentByCode(request.Code);
            if (! model) {
                throw new System.Exception("部门不存在或已删除");
            }

            return new DealDepartResponse {
                Key = model.Key,
                Flag = model.Flag,
                Departmentname = model.departmentname,
                Departmentmark = model.departmentmark,
                Departmentcode = model.departmentcode,
                Id = model.id,
                Supdepid = model.supdepid,
                Subcompanyid1 = model.subcompanyid1,
                Status = model.status,
                Created = model.Created,
                Updated = model.Updated
            };
        }

        /// <summary>
        /// 删除部门
        /// </summary>
        public string DeleteWmsDepartment(WmsDeletedepartmentRequset request) {
            // There is no presence check on Code here; an empty code passes AntiInject and the
            // lookup below then decides the outcome.
            AntiInject(request.Code, "部门编码");
            var model = Business.GetDepartmentByCode(request.Code);
            if (! model) {
                return "部门查找失败";
            }

            // A department that still has employees is not deleted, and, like the lookup failure,
            // this is reported as a returned message rather than an exception.
            if (Business.CheckDepartmentHavingUser(request)) {
                return "部门下有员工，请先删除员工";
            }

            // The department is deleted by the Key of the record found above.
            return Business.Delete<Business.Department>(model.Key);
        }


        /// <summary>
        /// 新增部门
        /// </summary>
        public DealDepartResponse AddWmsDepartment(WmsAddorUpdateDepartmentRequest request, string profile) {
            if (Extensions.IsEmpty(request.Code)) {
                throw new System.Exception("部门编码不能为空");
            }
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.Exception("部门名称不能为空");
            }
            AntiInject(request.Code, "部门编码");
            AntiInject(request.Name, "部门名称");
            // A new department's code must not match any existing department; the check uses the
            // code alone.
            if (Business.CheckDepartmentIsExist(code: request.Code)) {
                throw new System.Exception("部门编码已存在");
            }

            // A parent code is optional, but when it is given it must name an existing department.
            if (Extensions.NotEmpty(request.ParentCode) && !Business.GetDepartmentByCode(request.ParentCode)) {
                throw new System.Exception("上级部门不存在");
            }
            var model = Business.AddWmsDepartment(request, profile);

            // Status is reduced to 1 or 0: 1 stays 1, and any other value, such as 2, becomes 0.
            // Profile is filled only in this response, not in the detail or update responses.
            return new DealDepartResponse {
                Key = model.Key,
                Flag = model.Flag,
                Departmentname = model.departmentname,
                Departmentmark = model.departmentmark,
                Departmentcode = model.departmentcode,
                Id = model.id,
                Supdepid = model.supdepid,
                Subcompanyid1 = model.subcompanyid1,
                Status = model.status == 1 ? 1 : 0,
                Created = model.Created,
                Updated = model.Updated,
                Profile = model.WmsProfile,
            };
        }

        /// <summary>
        /// 编辑部门
        /// </summary>
        public DealDepartResponse UpdateWmsDepartment(WmsAddorUpdateDepartmentRequest request) {
            if (Extensions.IsEmpty(request.Code)) {
                throw new System.Exception("部门编码不能为空");
            }
            if (Extensions.IsEmpty(request.Name)) {
                throw new System.Exception("部门名称不能为空");
            }
            AntiInject(request.Code, "部门编码");
            AntiInject(request.Name, "部门名称");

            var model = Business.GetDepartmentByCode(request.Code);
            if (! model) {
                throw new System.Exception("部门不存在或已删除");
            }

            // The found department's Key is passed along with the code, so the update is refused
            // only if the checker reports a clash for that key.
            if (Business.CheckDepartmentIsExist(code: request.Code, key: model.Key)) {
                throw new System.Exception("部门编码已存在");
            }

            // As in AddWmsDepartment, an empty parent code is allowed, but a given one must exist.
            if (Extensions.NotEmpty(request.ParentCode) && ! Business.GetDepartmentByCode(request.ParentCode)) {
                throw new System.Exception("上级部门不存在");
            }

            // Both the request and the loaded record go to Business, and the response is built
            // from the record it returns.
            var record = Business.UpdateWmsDepartment(request, model);

            // Status is reduced to 1 or 0 in the same way as in AddWmsDepartment.
            return new DealDepartResponse {
                Key = record.Key,
                Flag = record.Flag,
                Departmentname = record.departmentname,
                Departmentmark = record.departmentmark,
                Departmentcode = record.departmentcode,
                Id = record.id,
                Supdepid = record.supdepid,
                Subcompanyid1 = record.subcompanyid1,
                Status = record.status == 1 ? 1 : 0,
                Created = record.Created,
                Updated = record.Updated
            };
        }

        /// <summary>
        /// 查看部门下的员工
        /// </summary>
        public DepartInfoWithUser GetWmsDepartmentWithUser(WmsDeletedepartmentRequset request) {
            // The department is resolved by code first, so Business receives the loaded record
            // rather than the raw request.
            var model = Business.GetDepartmentByCode(request.Code);
            if (! model) {
                throw new System.Exception("未找到部门");
            }
            return Business.GetWmsDepartmentWithUser(model);
        }

        //采购订单

        /// <summary>
        /// 新增采购订单
        /// </summary>
        public string AddPurChaseOrder(Open.Models.AddPurchaseOrderRequest request) {
            // br stays empty unless an insert is attempted, so an empty result is also what a
            // caller gets when the document number already exists.
            var br = string.Empty;
            if (Extensions.IsEmpty(request.DocumentNo)) {
                throw new System.Exception("到货通知单号不能为空");
            }
            // A null detail list and an empty one are both refused with the same message.
            if ( Extensions.IsNull(request.DocumentDetail )|| request.DocumentDetail.Count() <= 0) {
                throw new System.Exception("订单明细不能为空");
            }

            AntiInject(request.DocumentNo, "到货通知单号");
            AntiInject(request.DocumentId, "单据Id");

            // If a notice with this document number already exists, the whole block is skipped and
            // nothing is inserted.
            var exist = Poly.GetNoticeOfArrivalNo(document_no: request.DocumentNo);
            if ( ! exist) {
                // Companies, factories and materials are each loaded once, and every line is
                // matched against them in memory.
                var company = Business.ListCompany();
                var factory = Business.ListFactory();
                var bizMaterial = Business.List<Business.BizMaterial>();
                var noticeOfArrival = new NoticeOfArrival {
                    Flag = 1,
                    document_no = request.DocumentNo,
                };
                var errList1 = new List<string>();
                var errList2 = new List<string>();
                var errList3 = new List<string>();
                var errList4 = new List<string>();
                var errList5 = new List<string>();
                var errList6 = new List<string>();

                string info = string.Empty;
                var entityList = new List<NoticeOfArrivalDetail>();

                // Line ids are compared with their distinct list. For example, ids A, B, A give 3
                // against 2, so the request is refused before any per-line checks run.
                var docDetail = request.DocumentDetail.Select(x => x.LineId).ToList();
                var line = TextUtility.Distinct(docDetail).ToList();

                if (docDetail.Count != line.Count) {
                    return "明细中唯一行号存在重复或者空值，请检查";
                }

                foreach (var item in request.DocumentDetail) {
                    do {
                        if (Extensions.IsEmpty(item.LineId)) {
                            if (errList1.Where(x => x == "唯一行号").Count() == 0) {
                                errList1.Add("唯一行号");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.ContractNo)) {
                            if (errList1.Where(x => x == "合同号").Count() == 0) {
                                errList1.Add("合同号");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.PurchaseOrderNo)) {
                            if (errList1.Where(x => x == "采购订单号").Count() == 0) {
                                errList1.Add("采购订单号");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.MaterialCode)) {
                            if (errList1.Where(x => x == "物料编码").Count() == 0) {
                                errList1.Add("物料编码");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.SupplierCode)) {
                            if (errList1.Where(x => x == "原始供应商").Count() == 0) {
                                errList1.Add("原始供应商");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.PlanArrivalNumber)) {
                            if (errList1.Where(x => x == "计划到货数量").Count() == 0) {
                                errList1.Add("计划到货数量");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.PlanArrivalTime)) {
                            if (errList1.Where(x => x == "计划到货时间").Count() == 0) {
                                errList1.Add("计划到货时间");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.UnitId)) {
                            if (errList1.Where(x => x == "主单位").Count() == 0) {
                                errList1.Add("主单位");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.AstUnitId)) {
                            if (errList1.Where(x => x == "辅单位").Count() == 0) {
                                errList1.Add("辅单位");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.ChangeRate)) {
                            if (errList1.Where(x => x == "换算率").Count() == 0) {
                                errList1.Add("换算率");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.Profile)) {
                            if (errList1.Where(x => x == "组织").Count() == 0) {
                                errList1.Add("组织");
                                break;
                            }
                        }
                        if (Extensions.IsEmpty(item.BuyerCode)) {
                            if (errList1.Where(x => x == "采购员").Count() == 0) {
                                // This is the last check, so there is no break; the loop ends
                                // anyway.
                                errList1.Add("采购员");
                            }
                        }
                    } while (false);
                    // The reference lookups below run for every line, even one with missing
                    // fields. Each unknown code is recorded once per list.
                    var materials = bizMaterial.Where(x => x.Code == item.MaterialCode).ToList();
                    if (materials.Count() == 0 && errList3.Where(x => x == item.MaterialCode).Count() == 0) {
                        errList3.Add(item.MaterialCode);
                    }
                    //判断原始供应商
                    var sourceSuppliers = company.Where(x => x.Code == item.SupplierCode).ToList();
                    if (sourceSuppliers.Count() == 0 && errList2.Where(x => x == item.SupplierCode).Count() == 0) {
                        errList2.Add(item.SupplierCode);
                    }

                    // When AgencySupplierCode is given it must exist among the companies. When it
                    // is empty it is filled in from SupplierCode, which changes the request item
                    // itself.
                    if (Extensions.NotEmpty(item.AgencySupplierCode)) {
                        var agencySuppliers = company.Where(x => x.Code == item.AgencySupplierCode).ToList();
                        if (agencySuppliers.Count() == 0 && errList4.Where(x => x == item.AgencySupplierCode).Count() == 0) {
                            errList4.Add(item.AgencySupplierCode);
                        }
                    }
                    else {
                        item.AgencySupplierCode = item.SupplierCode;
                    }

                    // The line's Profile must match a factory's Profile. Unknown profiles are
                    // collected in errList5.
                    var profiles = factory.Where(x => x.Profile == item.Profile).ToList();
                    if (profiles.Count() == 0 && errList5.Where(x => x == item.Profile).Count() == 0) {
                        errList5.Add(item.Profile);
                    }

                    // The buyer is resolved by BuyerCode through GetUserByName. An unknown code is
                    // recorded once in errList6.
                    var buyerInfo = Account.GetUserByName(item.BuyerCode);
                    if (!buyerInfo && errList6.Where(x => x == item.BuyerCode).Count() == 0) {
                        errList6.Add(item.BuyerCode);
                    }
                    // The buyer's department is compared only when a buyer was found and a
                    // department code was given. info is overwritten by each mismatching line, so
                    // only the last mismatch is reported.
                    if (!Extensions.IsNull(buyerInfo) && Extensions.NotEmpty(item.BuyerDepartmentCode) && !object.Equals(buyerInfo.department, item.BuyerDepartmentCode)) {
                        info = "采购员："+item.BuyerCode+",不属于当前部门";
                    }



                    // The detail entity is built for every line before errors are examined.
                    // planArrivalTime is parsed with Convert.ToDateTime and then formatted with
                    // DateTime.ToString in the current culture.
                    var entity = new NoticeOfArrivalDetail {
                        document_key = noticeOfArrival.Key,
                        document_no = noticeOfArrival.document_no,
                        onlyNumber = item.LineId,
                        contract_no = item.ContractNo,
                        sale_order = item.PurchaseOrderNo,
                        material_code = item.MaterialCode,
                        supplier_code = item.SupplierCode,
                        agency_supplier_code = item.AgencySupplierCode,
                        planArrivalNumber = item.PlanArrivalNumber,
                        planArrivalTime = Convert.ToDateTime(item.PlanArrivalTime).ToString(),
                        cunitid = item.UnitId,
                        castunitid = item.AstUnitId,
                        vchangerate = item.ChangeRate,
                        profile = item.Profile,
                        csourcetype = item.OrderBillType,
                        csourcetranstype = item.OrderBusinessType,
                        cfirsttype = item.ContractBillType,
                        cfirsttranstype = item.ContractBusinessType,
                        ywy = item.BuyerCode,
                    };
                    entityList.Add(entity);
                }

                // Only the first non-empty error group is returned, in this order: empty fields,
                // source suppliers, agency suppliers, materials, buyers, organisations, then the
                // department mismatch. Items within a group are joined with "、".
                if (errList1.Count() > 0) {
                    return "单据明细中有" + String.Join("、", errList1) + "为空";
                }
                if (errList2.Count() > 0) {
                    return "原始供应商" + string.Join("、", errList2) + "不存在";
                }
                if (errList4.Count() > 0) {
                    return "入库供应商" + string.Join("、", errList4) + "不存在";
                }
                if (errList3.Count() > 0) {
                    return "物料" + string.Join("、", errList3) + "不存在";
                }
                if (errList6.Count() > 0) {
                    return "采购员" + string.Join("、", errList6) + "不存在";
                }
                if (errList5.Count() > 0) {
                    return "组织" + string.Join("、", errList5) + "不存在";
                }
                if (Extensions.NotEmpty(info)) {
                    return info;
                }

                // The header and all detail entities are passed together to Business, and its
                // returned text becomes the result.
                br = Business.AddPurChaseOrder(noticeOfArrival, entityList);
            }

            // The result is a message text, not an exception, for every failure inside the
            // new-document branch; only the two checks at the top and AntiInject throw.
            return br;
        }

        /// <summary>
        /// [注入处理]检查 value 值是否合法并抛出异常。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fieldName"></param>
        public static void AntiInject(string value, string fieldName = null) {
            // A missing field name falls back to a generic label so that the messages stay
            // readable.
            if (Extensions.IsEmpty(fieldName)) fieldName = "字段值";
            // Empty values are accepted without any check, so callers that need a value must test
            // for presence first.
            if (Extensions.IsEmpty(value)) return;
            {
                // Single quotes, backticks and double quotes are refused outright. For example,
                // "O'Neil" throws here before the escape check runs.
                if (value.Contains("'")) throw new SecurityException( fieldName +"【" + value + "】含有无效字符。");
                if (value.Contains("`")) throw new SecurityException(fieldName + "【" + value + "】含有无效字符。");
                if (value.Contains("\"")) throw new SecurityException(fieldName + "【" + value + "】含有无效字符。");
            }
            {
                // Any value that SourceUtility.Escape would change is refused rather than escaped,
                // so only values needing no escaping get through.
                string sql = SourceUtility.Escape(value);
                if (sql != value) throw new SecurityException(fieldName + "【" + value + "】含有需要 SQL 转义的字符。");
            }
            {
                // Leading or trailing blank characters are refused, so " abc" or "abc " throws
                // here and only exact, untrimmed-free values pass.
                string trim = TextUtility.Trim(value);
                if (trim != value) throw new SecurityException(fieldName + "【" + value + "】首尾含有多余的空字符。");
            }
        }

    }
}
