/*
 * Gives module accessors a base bound to the mes_report store: Execute raises a SqlException when
 * a statement fails and otherwise returns the affected rows, List passes through to the source,
 * and SetColumn updates one column by _key and returns failures as text.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesReport
{
    /// <summary>
    /// mes_report 的访问器，各模块的 Accessor 由此派生。
    /// </summary>
    public class Accessor : OneAccessor
    {
        public Accessor() : base("mes_report") { }

        /// <summary>连接是否为 SQL Server。</summary>
        public bool IsSqlClient => Source is SqlClient;

        /// <summary>执行 SQL 语句，返回受影响的行数；执行失败时抛出 SqlException。</summary>
        public int Execute(string sql)
        {
            var execute = Source.Execute(sql);
            if (!execute.Success) throw new SqlException(execute);
            return execute.Rows;
        }

        /// <summary>列出指定标记的记录。</summary>
        public T[] List<T>(long flag = 0) => Source.List<T>(flag);

        /// <summary>按主键设置一列的值，返回错误信息。</summary>
        public string SetColumn<T>(string column, string key, object value)
        {
            var table = TableAttribute.Parse<T>();
            if (table == null) return "无法解析 <" + typeof(T).Name + "> 的表结构。";
            if (column.IsEmpty()) return "未指定列。";
            if (key.IsEmpty()) return "未指定主键。";
            // Value and key are passed as parameters, while the table and column names go directly
            // into the SQL text.
            var sql = "update " + table.Name + " set " + column + " = @value where _key = @key";
            var parameters = new Dictionary<string, object> { { "@value", value }, { "@key", key } };
            var execute = Source.Execute(sql, parameters);
            // Null means success, so a non-null result is the error message.
            return execute.Success ? null : execute.Message;
        }
    }
}
