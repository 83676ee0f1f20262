/*
 * Handles account login and lookups. GetProofByUserPass normalizes the account with TrimUser,
 * checks it with CheckUserFormat, masks the password with MaskPass salted by the normalized
 * account, and asks a new Accessor for a Proof. CreateTicket then turns that Proof into a stored
 * Ticket. GetPathList and GetUserInfoByprofile run SQL through their own Accessor inside a using
 * block. ListFactory, ListUser, GetFactory and GetUser go through the inherited Dao instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using Apewer;
using Apewer.Source;
using One.MesGroup.Business;
using Accessor = One.MesGroup.Account.Accessor;
using Department = One.MesGroup.Business.Department;
using Service = One.MesGroup.Business.Service;
using One.Wms.model;

namespace One.Wms
{
    public class LoginService : ServiceBase<Accessor>
    {
        /// <summary>
        /// 获取工厂数据列表。
        /// </summary>
        /// <returns></returns>
        public Factory[] ListFactory()
        {
            return Dao.Query<Factory>(1);
        }

        public Department[] ListDepartment()
        {
            // A new Business Service is created on each call, and its department list is copied
            // into an array.
            return new Service().GetDepartment().ToArray();
        }

        public User[] ListUser() {
            return Dao.Query<User>(1);
        }

        /// <summary>
        /// 根据工厂编码获取工厂信息
        /// </summary>
        /// <returns></returns>
        public Factory GetFactory(string profile)
        {
            // A null profile becomes an empty string, so the parameter is always bound. Only rows
            // with _flag = 1 count, and a missing match or a null query result yields null.
            var parameters = new Dictionary<string, object> { { "@profile", profile ?? "" } };
            return Dao.Query<Factory>("select * from _poly_fectory where _profile = @profile and _flag=1", parameters)?.FirstOrDefault();
        }

        /// <summary>
        /// 根据用户账号查询用户信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public User GetUser(string key)
        {
            return Dao.Get<User>(key, 1);
        }

        /// <summary>
        /// 验证凭证。
        /// <para>
        /// 若账号或密码无效则返回 null。
        /// </para>
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        public Proof GetProofByUserPass(string user, string pass)
        {
            // The normalized account is what gets hashed and sent to the accessor. CheckUserFormat
            // normalizes again by itself, so passing it the raw value gives the same verdict.
            var trim = TrimUser(user);
            // An account that fails the format check returns null before any hashing or database
            // call, which is the same result the caller sees for a wrong password.
            if (!CheckUserFormat(user))
                return null;

            // MaskPass joins the plain text and the salt, encodes them as UTF-8, takes the MD5 and
            // renders it with X2(true). For example, pass "p" with account "u" hashes the string
            // "pu". Because the salt is the normalized account, any change to TrimUser changes
            // every mask, and stored values would stop matching.
            var mask = MaskPass(pass, trim);
            using (var accessor = new Accessor())
            {
                return accessor.GetProofByUserPass(trim, mask);
            }
        }

        /// <summary>
        /// 规范化账号。
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string TrimUser(string user) => user.ToTrim().Lower();

        /// <summary>
        /// 验证输入的账号是否只包含允许的字符。
        /// <para>
        /// 需先规范化输入的账号。
        /// </para>
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool CheckUserFormat(string user)
        {
            // chars is the only set allowed for the first character, and charsnd is the set for
            // the rest. Both contain only lowercase letters, so an uppercase letter that survives
            // normalization is rejected.
            const string chars = "abcdefghijklmnopqrstuvwxyz";
            const string charsnd = "abcdefghijklmnopqrstuvwxyz0123456789";

            // Example: "admin1" passes, since it has length 6, starts with 'a', and the rest are
            // in charsnd. "1admin" fails at the first character, and a 33-character name fails the
            // length check.
            var trim = TrimUser(user);

            // 空数据或超长数据。
            if (trim.Length < 1 || trim.Length > 32)
                return false;

            // 首单元必须以英文字母开头。
            if (chars.IndexOf(trim[0]) < 0)
                return false;

            // 所有单元，只能是英文字母和数字。
            for (int i = 1; i < trim.Length; i++)
                if (charsnd.IndexOf(trim[i]) < 0)
                    return false;

            // 通过
            return true;
        }

        /// <summary>
        /// 掩盖密码。
        /// </summary>
        /// <param name="plain"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static string MaskPass(string plain, string salt) => (plain + salt).Bytes(System.Text.Encoding.UTF8).MD5().X2(true);

        /// <summary>
        /// 创建新的票据。
        /// <para>
        /// P.S. 必须先从用户密码成功登录后，使用此方法生成 Ticket
        /// </para>
        /// </summary>
        /// <param name="proof"></param>
        /// <param name="ip"></param>
        /// <param name="ua"></param>
        /// <param name="session"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public Ticket CreateTicket(Proof proof, string ip = null, string ua = null, string session = null, string page = null)
        {
            if (proof == null)
                return null;

            // A ticket needs both the proof key and its user; if either is missing, the method
            // returns null and writes nothing.
            if (proof.Key == null || proof.User == null)
                return null;

            var record = new Ticket();
            record.User = proof.User;
            record.Proof = proof.Key;
            // The expiry is one year from local now, converted with Stamp() before it is stored.
            record.Expires = DateTime.Now.AddYears(1).Stamp();
            record.ClientIP = ip;
            record.ClientUA = ua;
            record.ClientSession = session;
            record.ClientPage = page;

            // 保存到数据库。
            using (var accessor = new Accessor()) 
            {
                // The record is returned only when the result of Insert is empty; any other result
                // gives null, so callers must treat null as failure.
                return accessor.Insert(record).IsEmpty() ? record : null;
            }
        }

        public string[] GetPathList(string userkey,ref string profile)
        {

            // The subquery picks a single profile (top 1 of the user's grouped non-empty contact
            // profiles), and the outer query returns menu paths only for that profile. The _flag =
            // 1 conditions keep only flagged rows of role, contact, authship and permission.
            string sql = @"select b.path,contact._profile   from user_role_contact contact
                          left join role role  on role.id = contact.role_id
                          left join menu_group_authship a on a.menu_group_id = role.menu_group_id
                          left join menu_permission b on b.component = a.component
                          where role._flag = 1 and contact._flag = 1 and contact._flag = 1 and a._flag = 1 and b._flag = 1  
                           and contact.user_key = @userkey and contact._profile = (

                 select  top 1 contact._profile   from user_role_contact contact
                          left join role role  on role.id = contact.role_id
                          left join menu_group_authship a on a.menu_group_id = role.menu_group_id
                          left join menu_permission b on b.component = a.component
                          where role._flag = 1 and contact._flag = 1 and contact._flag = 1 and a._flag = 1 and b._flag = 1  
                           and contact.user_key = @userkey and contact._profile is not null and  contact._profile!=''  group  by contact._profile)    ";
            var parameters = new Dictionary<string, object> { { "@userkey", userkey ?? "" } };
            using (var accessor = new Accessor())
            {
                var tmp = accessor.Query(sql, parameters).Fill<PathList>();
                var pathlist = tmp.Select(x => x.path).ToArray();
                // The ref profile is overwritten with the first non-empty _profile among the rows;
                // when there are no rows it becomes null.
                profile = tmp.FindAll(s => s._profile != null && s._profile != "").FirstOrDefault()?._profile;
                // Left joins can produce empty paths. These are dropped before the sort, which
                // orders the rest ascending with string CompareTo.
                pathlist = pathlist.FindAll(s => s.NotEmpty());
                pathlist.Sort((a, b) => a.CompareTo(b));
                return pathlist;
            }
        }
        /// <summary>
        /// 根据工厂查询相关用户信息
        /// </summary>
        /// <param name="profile"></param>
        public List<User> GetUserInfoByprofile(string profile)
        {
            // EXISTS returns each flagged user once, even when that user has several role contacts
            // in the profile. A null profile is bound as an empty string.
            string sql = @"SELECT * from _account_user users 
where users._flag = 1 
and EXISTS(SELECT * from user_role_contact urc where users._key= urc.user_key and urc._profile = @profile )";
            var parameters = new Dictionary<string, object> { { "@profile", profile ?? "" } };
            using (var accessor = new Accessor())
            {
                return accessor.Query<User>(sql, parameters).ToList();
            }
        }
    }
}
