/*
 * Wraps an IDbClient so warehouse code gets transaction handling, query helpers, record reads and
 * writes, and flag-based deletion. Most members forward to the wrapped client or to extension
 * helpers. Failures are mostly reported as a returned message string, where null or empty means
 * success; the typed SQL Query methods throw instead. InTransaction begins a transaction, runs a
 * callback, and then commits or rolls back depending on the message the callback returns.
 * Hand-built UPDATE statements go through the protected Update, which turns a zero row count into
 * a record-not-found message.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    public class WhAccessor : IDisposable
    {
        /// <summary>
        /// Flag value written by both Delete overloads, so deleting marks a row through SetFlag
        /// rather than issuing a DELETE statement.
        /// </summary>
        public const long Deleted = 2;

        public IDbClient Source { get; private set; }

        public OneLanguage Lang { get; private set; }

        /// <summary>
        /// Only source is checked; lang is stored as given, including null.
        /// </summary>
        public WhAccessor(IDbClient source, OneLanguage lang)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            Source = source;
            Lang = lang;
        }

        /// <summary>
        /// Disposing the accessor disposes the wrapped client, so the client must not be used after
        /// this.
        /// </summary>
        public void Dispose() { Source.Dispose(); }

        public string InTransaction(Func<string> func)
        {
            if (func is null) throw new ArgumentNullException(nameof(func));

            // Used only to tag this transaction's log entries so a failed rollback or commit can
            // be matched to its transaction.
            int hash = Guid.NewGuid().GetHashCode();

            // If Begin reports a message, it is returned as-is and func is never invoked.
            var begin = Source.Begin(false);
            if (begin.NotEmpty()) return begin;

            string info = null;
            try
            {
                info = func.Invoke();
            }
            catch (Exception ex)
            {
                // On an exception the transaction is rolled back and the exception is rethrown;
                // the rollback's own result is ignored.
                Source.Rollback();
                throw ex;
            }

            // A non-empty message from the callback counts as failure. The callback's message is
            // returned even when the rollback also fails, and that rollback failure is only
            // logged. An empty result commits, and a commit failure message is both logged and
            // returned.
            if (info.NotEmpty())
            {
                var rollback = Source.Rollback();
                if (rollback.NotEmpty()) Logger.Default.Error(this, $"回滚事务 {hash} 失败。", info, rollback);
                return info;
            }
            else
            {
                var commit = Source.Commit();
                if (commit.NotEmpty())
                {
                    Logger.Default.Error(this, $"提交事务 {hash} 失败。", commit);
                    return commit;
                }
                return null;
            }
        }

        #region ADO

        #region 事务

        public System.Data.IDbTransaction Transaction => Source.Transaction;

        public string Begin(bool commit = false) => Source.Begin(commit);

        public string Commit() => Source.Commit();

        public string Rollback() => Source.Rollback();

        #endregion

        #region 查询

        public IQuery Query(string sql, Dictionary<string, object> @params = null)
        {
            return Source.Query(sql, @params);
        }

        /// <summary>
        /// 按 SQL 语句和 <see cref="Dictionary{TKey, TValue}"/> 参数列表查询，并返回 <typeparamref name="T"/> 类型的泛型数组。SQL 语句中的参数须指定参数名，例如 @key。参数名区分大小写。
        /// </summary>
        public T[] Query<T>(string sql, Dictionary<string, object> @params) where T : class, new()
        {
            // The query is disposed after Fill copies the rows out. A failed query throws with its
            // message instead of returning an empty array.
            using (var query = Source.Query(sql, @params))
            {
                if (!query.Success) throw new Exception(query.Message);

                return query.Fill<T>();
            }
        }

        /// <summary>
        /// 按 SQL 语句和对象参数列表查询，并返回 <typeparamref name="T"/> 类型的泛型数组。SQL 语句中的参数须指定参数名，例如 @key。参数名区分大小写。
        /// </summary>
        public T[] Query<T>(string sql, object parameters = null) where T : class, new()
        {
            using (var query = Source.Query(sql, parameters))
            {
                if (!query.Success) throw new Exception(query.Message);

                return query.Fill<T>();
            }
        }

        #endregion

        #region 读取

        public T[] Query<T>(long flag = 1) where T : Record, new() => Source.List<T>(flag);

        public T Get<T>(string key, long flag = 1) where T : Record, new() => Source.Get<T>(key, flag);

        public T[] Get<T>(string[] keys, long flag = 1) where T : Record, new() => OneExtensions.Get<T>(Source, keys, flag);

        public string Cell(string sql) => OneExtensions.Cell(Source, sql, false);

        public string[] Column(string sql) => OneExtensions.Column(Source, sql, true);

        public IExecute Execute(string sql, Dictionary<string, object> param = null) => Source.Execute(sql, param);

        #endregion

        #region 写入

        /// <summary>
        /// With resetKey, the record gets a fresh key before inserting. A null record skips the
        /// reset and is passed straight to Source.Insert.
        /// </summary>
        public string Insert<T>(T record, bool resetKey = true) where T : IRecord
        {
            if (record is object && resetKey) record.ResetKey();
            return Source.Insert(record);
        }

        /// <summary>
        /// Stops at the first failing record and returns its message. Earlier inserts are not
        /// undone here: with 3 records where the second fails, the first stays written unless the
        /// call runs inside InTransaction. A null list throws in the foreach.
        /// </summary>
        public Execute Insert<T>(List<T> list) where T : IRecord
        {
            var total = 0;
            foreach (var record in list)
            {
                var result = Source.Insert(record);
                if (string.IsNullOrEmpty(result)) total++;
                else return new Execute(false, result);
            }
            return new Execute(true, total);
        }

        public string Update<T>(T record) where T : IRecord => Source.Update(record);

        /// <summary>
        /// Same stop-at-first-failure behaviour as the list Insert. Updates already applied stay
        /// applied unless the caller wraps the call in a transaction.
        /// </summary>
        public Execute Update<T>(List<T> list) where T : IRecord
        {
            var total = 0;
            foreach (var record in list)
            {
                var result = Source.Update(record);
                if (string.IsNullOrEmpty(result)) total++;
                else return new Execute(false, result);
            }
            return new Execute(true, total);
        }

        /// <summary>
        /// Maps an execute result to a message. Any affected row gives null. A successful statement
        /// that matched no row, such as an unknown _key, gives the record-not-found text. A failure
        /// gives the driver message or, when that is empty, an unknown-error text.
        /// </summary>
        protected virtual string Update(string sql)
        {
            if (sql.IsEmpty()) return $"Update 语句无效。".Text();

            var execute = Execute(sql);

            if (execute.Rows > 0) return null;

            if (execute.Success) return $"记录不存在，未执行更新。".Text();

            string message = execute.Message;
            if (message.IsEmpty()) message = $"未知错误。".Text();
            return message;
        }

        /// <summary>
        /// Parameter order here is key, column; the public overloads take column, key. The row's
        /// _updated column is refreshed along with the target column. For example,
        /// SetColumn&lt;T&gt;("qty", "k1", 5) produces "update &lt;table&gt; set _updated =
        /// &lt;stamp&gt;, qty = 5 where _key = 'k1'; ".
        /// </summary>
        private string SetColumn<T>(string key, string column, string value, bool quote) where T : WhRecord
        {
            var uniqueKey = key.SafeKey();
            var tableName = SafeName(TableStructure.Parse(typeof(T)).TableName);
            var columnName = SafeName(column);
            // A null escape result becomes an empty string, so a null string value is written as
            // ''.
            var columnValue = Escape(value) ?? "";

            if (quote) columnValue = "'" + columnValue + "'";

            if (tableName.IsEmpty()) return "参数 Table 无效。";
            if (uniqueKey.IsEmpty()) return "参数 Key 无效。";
            if (columnName.IsEmpty()) return "参数 Column 无效。";
            // The _flag column is refused so flag changes go only through SetFlag.
            if (columnName == "_flag") return "无法设置 Flag 列。";

            var sql = $"update {tableName} set _updated = {Stamp}, {columnName} = {columnValue} where _key = '{uniqueKey}'; ";
            return Update(sql);
        }

        public string SetColumn<T>(string column, string key, string value) where T : WhRecord => SetColumn<T>(key, column, value, true);

        /// <summary>
        /// Numbers are written with ToString; a double uses the invariant culture, so its decimal
        /// separator is always a dot.
        /// </summary>
        public string SetColumn<T>(string column, string key, long value) where T : WhRecord => SetColumn<T>(key, column, value.ToString(), false);

        public string SetColumn<T>(string column, string key, double value) where T : WhRecord => SetColumn<T>(key, column, value.ToString(System.Globalization.CultureInfo.InvariantCulture), false);

        /// <summary>
        /// The table name is passed through Restrict but, unlike SafeName, is not lower-cased.
        /// _updated gets the current local-time stamp, the same value source as the Stamp property.
        /// </summary>
        protected string SetFlag(string table, string key, long flag)
        {
            var tableName = table.Restrict();
            if (tableName.IsEmpty()) return "表名无效。";

            var uniqueKey = SafetyKey(key);
            if (uniqueKey.IsEmpty()) return "Key 无效。";

            var stamp = DateTime.Now;
            var sql = $"update {tableName} set _flag = {flag}, _updated = {stamp.Stamp()} where _key = '{uniqueKey}'; ";

            return Update(sql);
        }

        /// <summary>
        /// The in-memory Flag changes only after the database update succeeds, so record and row
        /// stay in step.
        /// </summary>
        public virtual string SetFlag(Record record, long flag)
        {
            if (record is null) return "记录无效。";

            var structure = TableStructure.Parse(record.GetType());
            if (structure is null) return "无法解析记录模型。";
            if (structure.TableName.IsEmpty()) return "类型无效。";

            var message = SetFlag(structure.TableName, record.Key, flag);
            if (message.IsEmpty()) record.Flag = flag;
            return message;
        }

        public virtual string SetFlag<T>(string key, long flag) where T : Record
        {
            var structure = TableStructure.Parse(typeof(T));
            if (structure.TableName.IsEmpty()) return "类型无效。";

            return SetFlag(structure.TableName, key, flag);
        }

        public virtual string Delete<T>(string key) where T : Record => SetFlag<T>(key, Deleted);

        public virtual string Delete<T>(T record) where T : Record
        {
            // Unlike SetFlag(Record, long), a null record throws here instead of returning a
            // message.
            if (record is null) throw new ArgumentNullException(nameof(record));
            return SetFlag<T>(record.Key, Deleted);
        }

        #endregion

        #endregion

        public static string Escape(string text) => SourceUtility.Escape(text);

        private static string SafeName(string table) => table.Restrict().Lower();

        private static string SafetyKey(string key) => key.SafeKey();

        public static string Now => DateTime.Now.Lucid();

        public static long Stamp => DateTime.Now.Stamp();

        /// <summary>
        /// Returns null when the type carries no table attribute.
        /// </summary>
        public static string Table<T>() where T : class, new()
        {
            var tableAttribute = TableAttribute.Parse(typeof(T));
            if (tableAttribute is null) return null;
            return tableAttribute.Name;
        }

        /// <summary>
        /// Forwards to the shared log helper with this accessor's client. Both overloads pass null
        /// as the second argument.
        /// </summary>
        public string Log(string model, string action, string head, string headKey, long status = 0, string value = null, string userKey = null) => Extensions.Log(Source, null, model, action, head, headKey, status, value, userKey);

        public static string Log(IDbClient source, string model, string action, string head, string headKey, long status = 0, string value = null, string userKey = null) => Extensions.Log(source, null, model, action, head, headKey, status, value, userKey);
    }
}
