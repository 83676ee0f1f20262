/*
 * Reads and writes report settings in mes_report's variable table. Each call opens its own
 * MesReport connection and disposes it on return. Only rows with _flag = 1 are listed, looked up
 * or updated. Set updates the first matching row or inserts a new one, returning the error text or
 * null on success.
 */
using Apewer;
using Apewer.Source;
using System.Collections.Generic;

namespace One.MesReport
{
    /// <summary>
    /// 报表的变量，保存在 mes_report 的 variable 表。
    /// </summary>
    public static class Variables
    {
        /// <summary>列出所有变量。</summary>
        public static Variable[] List()
        {
            using (var report = OneSources.MesReport(true))
            {
                return report.Query<Variable>("select * from variable where _flag = 1 order by _name");
            }
        }

        /// <summary>获取变量的值，变量不存在时返回 null。</summary>
        public static string Get(string name)
        {
            // An empty name returns null without opening a connection.
            if (name.IsEmpty()) return null;
            using (var report = OneSources.MesReport(true))
            {
                var parameters = new Dictionary<string, object> { { "@name", name } };
                var variables = report.Query<Variable>("select * from variable where _flag = 1 and _name = @name", parameters);
                // If several rows share a name, the first one returned wins, and the query sets no
                // order.
                return variables.Length > 0 ? variables[0].Value : null;
            }
        }

        /// <summary>设置变量的值，返回错误信息；成功时返回 null。</summary>
        public static string Set(string name, string value)
        {
            if (name.IsEmpty()) return "未指定变量名称。";
            using (var report = OneSources.MesReport(true))
            {
                var parameters = new Dictionary<string, object> { { "@name", name } };
                var variables = report.Query<Variable>("select * from variable where _flag = 1 and _name = @name", parameters);
                if (variables.Length > 0)
                {
                    variables[0].Value = value;
                    var error = report.Update(variables[0]);
                    // Update reports success with an empty error text, which is mapped to null
                    // here; Insert's result is handled the same way below.
                    return error.IsEmpty() ? null : error;
                }
                var variable = new Variable { Name = name, Value = value };
                var inserted = report.Insert(variable);
                return inserted.IsEmpty() ? null : inserted;
            }
        }
    }
}
