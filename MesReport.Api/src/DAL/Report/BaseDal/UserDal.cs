/*
 * Reads a user's record, roles, allowed menu ids and menu paths from the mes_auth database, and
 * hashes passwords with SHA-256. The lookups form a chain: role ids from GetRoleList feed
 * GetRoleMenu, and the menu ids it returns feed GetPathList. Each query opens its own mesModel
 * context and returns dynamic rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Warehouse.DAL.Report.BaseDal
{
    public class UserDal
    {
        /// <summary>
        /// 获取用户权限
        /// </summary>
        /// <returns></returns>
        public dynamic GetUserInfo(string name)
        {
            // Single quotes in the name are doubled so the name stays inside the string literal. A
            // null name concatenates as empty text, which gives username = ''. The method returns
            // the first matching row, or null when there is none.
            string sql = @"select * from mes_auth.dbo.df_user where username = '" + name?.Replace("'", "''") + "'";

            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql).FirstOrDefault();
            }
        }
        /// <summary>
        /// 获取用户角色
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetRoleList(string name)
        {
            string sql = @"select * from mes_auth.dbo.config_userrole where username = '" + name?.Replace("'", "''") + "'";

            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql).ToList();
            }
        }
        /// <summary>
        /// 获取用户菜单栏
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetRoleMenu(List<int>roleIdList)
        {

            // The ids are integers, so they are joined without quotes; for example, [3, 7] gives
            // IN (3,7). The list needs at least one id for the IN clause to be valid SQL. DISTINCT
            // drops menu ids that more than one role grants.
            string roleIds = string.Join(",", roleIdList);
            string sql = @"SELECT DISTINCT(MenuId) FROM mes_auth.dbo.ReportRoleMenu WHERE RoleId IN ("+ roleIds + ")";

            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql).ToList();
            }
        }
        /// <summary>
        /// 获取用户菜单栏
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetPathList(List<int>menuIdList)
        {

            string menuIds = string.Join(",", menuIdList);
            // A path is returned only for menus with Status = 1.
            string sql = @"SELECT Path FROM mes_auth.dbo.ReportMenu WHERE Id IN (" + menuIds + ") and Status = 1";

            using (var db = new mesModel())
            {
                return db.DynamicListFromSql(sql).ToList();
            }
        }




        /// <summary>
        /// 计算哈希值
        /// </summary>
        /// <param name="pwd">要计算的密码字符串</param>
        /// <returns></returns>
        public string CalculateHashedPassword(string pwd)
        {
            // The input is hashed as UTF-16 bytes (Encoding.Unicode), so the same text hashed as
            // UTF-8 would give a different value.
            string hashedPassword = string.Empty;

            //1. 使用SHA256对输入的字符串进行hash加密
            using (SHA256 mySHA256 = SHA256.Create())
            {
                //1.1. 对输入的密码加盐（盐 = 输入的密码 + 指定的字符串，可以随机）
                byte[] hashValue = mySHA256.ComputeHash(Encoding.Unicode.GetBytes(pwd + "YOUR_PASSWORD_SALT"));

                //1.2. 加密后的所有字节进行拼接
                for (int i = 0; i < hashValue.Length; i++)
                {
                    // SHA-256 always gives 32 bytes, and each byte is written as two uppercase hex
                    // digits, so the result is a 64-character string. For example, byte 0x0A
                    // becomes "0A".
                    string x2 = string.Format("{0:X2}", hashValue[i]);
                    hashedPassword += x2;
                }
                return hashedPassword;
            }
        }
    }
}
