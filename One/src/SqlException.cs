/*
 * Exception carrying a database error message. Every constructor ends in the string one, which
 * stores the SQL, when given, in Data under "sql".
 */
using Apewer.Source;
using System;

namespace One
{
    /// <summary>数据库操作失败时抛出的异常，消息取自查询或执行的结果。</summary>
    public class SqlException : Exception
    {
        public SqlException(IQuery query, string sql = null) : this(query?.Message, sql) { }

        public SqlException(IExecute execute, string sql = null) : this(execute?.Message, sql) { }

        public SqlException(string message, string sql = null) : base(message)
        {
            if (sql != null) Data["sql"] = sql;
        }
    }
}
