/*
 * Looks up rows in the department table by id, code or _key, and answers two yes/no questions
 * about departments: whether active users still reference a department code, and whether an active
 * department with a given code or name already exists. Each method escapes its input with
 * SourceUtility.Escape and splices it into a quoted SQL literal. It then runs the query through
 * Query and either takes the first row or counts the rows.
 */
using Apewer.Source;
using One.MesGroup.Account;
using One.MesGroup.Open.Models.WmsDepart;
using System.Linq;

namespace One.MesGroup.Business
{
    public partial class Accessor : AccessorBase
    {
        public Department GetDepartmentById(string id)
        {
            // Empty input returns null before any SQL is built or run.
            if(id.IsEmpty())
            {
                return null;
            }
            id = SourceUtility.Escape(id);
            var sql = $"select * from {Table<Department>()} where id = '{id}'";
            // FirstOrDefault returns null when no row matches, and takes the first row without
            // complaint when several match.
            return Query<Department>(sql).FirstOrDefault();
        }
        /// <summary>
        /// 通过部门代码获取对应信息
        /// </summary>
        /// <param name="code">部门代码</param>
        /// <returns></returns>
        public Department GetDepartmentByCode(string code)
        {
            if (code.IsEmpty())
            {
                return null;
            }
            code = SourceUtility.Escape(code);
            string sql = $"select * from {Table<Department>()} where departmentcode = '{code}'";
            return Query<Department>(sql).FirstOrDefault();
        }
        /// <summary>
        /// 通过部门key获取对应信息
        /// </summary>
        /// <param name="key">部门key</param>
        /// <returns></returns>
        public Department GetDepartmentByKey(string key)
        {
            if (key.IsEmpty())
            {
                return null;
            }
            key = SourceUtility.Escape(key);
            string sql = $"select * from {Table<Department>()} where _key = '{key}'";
            return Query<Department>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 是否已经绑定员工
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool CheckDepartmentHavingUser(WmsDeletedepartmentRequset request)
        {
            // Users are matched by department code, not by department key: _department is compared
            // with request.Code, and only users with _flag = 1 are counted.
            string sql = $"select _key from _account_user where  _flag = 1 and _department = '{SourceUtility.Escape(request.Code)}'";
            return Query<User>(sql).Length > 0;
        }

        /// <summary>
        /// 检查部门是否已存在
        /// </summary>
        /// <param name="code">编号</param>
        /// <param name="name">名称</param>
        /// <param name="key"></param>
        /// <returns>bool</returns>
        public bool CheckDepartmentIsExist(string code, string name, string key)
        {
            // Each non-empty argument adds one AND clause. A non-empty key excludes the row with
            // that key, so a department being edited does not count as a duplicate of itself. With
            // all three arguments empty, the query asks whether any active department exists at
            // all.
            string where = "";
            if (code.NotEmpty())
            {
                where += " and departmentCode = '" + SourceUtility.Escape(code) + "'";
            }
            if (name.NotEmpty())
            {
                where += " and departmentName = '" + SourceUtility.Escape(name) + "'";
            }
            if (key.NotEmpty())
            {
                where += $" and _key<> '{SourceUtility.Escape(key)}'";
            }
            string sql = "select _key from oa_department where _flag = 1 " + where;
            return Query<Department>(sql).Length > 0;
        }

    }
}
