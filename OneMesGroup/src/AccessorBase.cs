/*
 * Wraps one IDbClient for mes_group models. It either opens mes_group itself or borrows a caller's
 * connection, and disposes only a connection it opened. Query helpers pass calls to the client or
 * turn failed queries into SqlException, while write helpers return error text. SetColumn, SetFlag
 * and Delete build update statements that also set _updated to Now. They run them through
 * Update(string), which treats an update touching no rows as a failure. InTransaction runs a
 * function between begin and commit or rollback on the same connection.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    /// <summary>
    /// 集团数据访问基类：默认连接 mes_group，也可以使用传入的连接。
    /// </summary>
    public class AccessorBase : IDisposable
    {

        /// <summary>由此实例打开的连接才由此实例释放。</summary>
        readonly bool _owned;

        /// <summary>数据库连接。</summary>
        public IDbClient Source { get; private set; }

        /// <summary>连接 mes_group。</summary>
        public AccessorBase()
        {
            // GetSource throws when One.json has no mes_group source, so construction fails
            // instead of leaving Source null.
            Source = OneProgram.GetSource("mes_group");
            _owned = true;
        }

        /// <summary>使用指定的连接。</summary>
        public AccessorBase(IDbClient source)
        {
            // A borrowed connection must not be null. _owned stays false, so Dispose leaves the
            // connection open for its owner.
            if (source is null) throw new ArgumentNullException(nameof(source));
            Source = source;
        }

        public void Dispose()
        {
            if (_owned) Source?.Dispose();
        }

        /// <summary>当前时间的时间戳文本，用于拼接 _updated 等列。</summary>
        public string Now => DateTime.Now.Stamp().ToString();

        /// <summary>获取记录类型的表名。</summary>
        public static string Table<T>() => TableAttribute.Parse(typeof(T)).Name;

        /// <summary>转义 SQL 文本。</summary>
        public static string Escape(string text) => SourceUtility.Escape(text);

        #region 事务

        /// <summary>在事务中执行，func 返回错误信息时回滚，返回 null 或空文本时提交。</summary>
        public string InTransaction(Func<string> func) => InTransaction<string>(func);

        /// <summary>在事务中执行，func 返回非空文本时回滚，异常时回滚并抛出。</summary>
        public T InTransaction<T>(Func<T> func)
        {
            if (func is null) throw new ArgumentNullException(nameof(func));

            // A non-empty result from Begin is an error message, and the method aborts before func
            // runs.
            var begin = Source.Begin(false);
            if (begin.NotEmpty()) throw new SqlException(begin);

            T result;
            try
            {
                result = func.Invoke();
            }
            catch
            {
                // The rollback result is ignored so that the exception from func is rethrown
                // unchanged.
                Source.Rollback();
                throw;
            }

            // Only string results are inspected, so for any other T every returned value commits.
            // Example: func returning "out of stock" rolls back and returns that text.
            if (result is string info && info.NotEmpty())
            {
                var rollback = Source.Rollback();
                if (rollback.NotEmpty()) Logger.Default.Error(this, "回滚事务失败。", info, rollback);
                return result;
            }

            var commit = Source.Commit();
            if (commit.NotEmpty())
            {
                Logger.Default.Error(this, "提交事务失败。", commit);
                // For string T the commit error becomes the result, following the
                // text-means-failure convention; for any other T it is thrown.
                if (typeof(T) == typeof(string)) return (T)(object)commit;
                throw new SqlException(commit);
            }
            return result;
        }

        #endregion

        #region 查询

        public IQuery Query(string sql, object parameters = null) => Source.Query(sql, parameters);

        /// <summary>按 SQL 语句查询记录，查询失败时抛出 <see cref="SqlException"/>。</summary>
        public T[] Query<T>(string sql, object parameters = null) where T : class, new()
        {
            using (var query = Source.Query(sql, parameters))
            {
                // Fill runs inside the using block, before the query is disposed.
                if (!query.Success) throw new SqlException(query);
                return query.Fill<T>();
            }
        }

        /// <summary>列出指定标记的全部记录。</summary>
        public T[] Query<T>(long flag) where T : class, IRecord, new() => Source.List<T>(flag);

        /// <summary>列出正常状态（标记为 1）的全部记录。</summary>
        public T[] Query<T>() where T : class, IRecord, new() => Source.List<T>(1);

        /// <summary>列出指定标记的全部记录。</summary>
        public T[] List<T>(long flag = 1) where T : class, IRecord, new() => Source.List<T>(flag);

        public T Get<T>(string key, long flag = 1) where T : class, IRecord, new() => Source.Get<T>(key, flag);

        public string Cell(string sql) => Source.Cell(sql);

        public string[] Column(string sql) => Source.Column(sql);

        public IExecute Execute(string sql, object parameters = null) => Source.Execute(sql, parameters);

        #endregion

        #region 写入

        /// <summary>插入记录，返回错误信息；resetKey 时先生成新的主键，主键为空时也会生成。</summary>
        public string Insert<T>(T record, bool resetKey = false) => Insert(record, null, resetKey);

        /// <summary>插入记录到指定的表，返回错误信息；resetKey 时先生成新的主键，主键为空时也会生成。</summary>
        public string Insert<T>(T record, string table, bool resetKey)
        {
            // The key is reset only when the record implements IRecord; for other types resetKey
            // has no effect here.
            if (resetKey && record is IRecord keyed) keyed.ResetKey();
            return Source.Insert(record, table);
        }

        /// <summary>逐条插入记录，遇到第一条失败即返回。</summary>
        public Execute Insert<T>(List<T> list) where T : IRecord
        {
            var total = 0;
            foreach (var record in list)
            {
                var result = Source.Insert(record);
                // Records inserted before the failing one stay written unless the call runs inside
                // InTransaction, and their count is not reported on failure.
                if (result.NotEmpty()) return new Execute(false, result);
                total++;
            }
            return new Execute(true, total);
        }

        /// <summary>更新记录，返回错误信息。</summary>
        public string Update<T>(T record) where T : IRecord => Source.Update(record);

        /// <summary>逐条更新记录，遇到第一条失败即返回。</summary>
        public Execute Update<T>(List<T> list) where T : IRecord
        {
            var total = 0;
            foreach (var record in list)
            {
                var result = Source.Update(record);
                if (result.NotEmpty()) return new Execute(false, result);
                total++;
            }
            return new Execute(true, total);
        }

        /// <summary>执行更新语句；未影响任何行时返回错误信息。</summary>
        public string Update(string sql)
        {
            if (sql.IsEmpty()) return "Update 语句无效。";

            var execute = Execute(sql);
            // Example: zero rows with Success true means no row matched. Zero rows with failure
            // returns the driver's message, or a generic text when that is empty.
            if (execute.Rows > 0) return null;
            if (execute.Success) return "记录不存在，未执行更新。";
            return execute.Message.IsEmpty() ? "未知错误。" : execute.Message;
        }

        string SetColumn<T>(string column, string key, string value, bool quote)
        {
            var uniqueKey = key.SafeKey();
            var tableName = Table<T>();
            // The ?? keeps a null result from Escape as an empty string, which text columns then
            // write as ''.
            var columnValue = Escape(value) ?? "";
            if (quote) columnValue = "'" + columnValue + "'";

            if (tableName.IsEmpty()) return "参数 Table 无效。";
            if (uniqueKey.IsEmpty()) return "参数 Key 无效。";
            if (column.IsEmpty()) return "参数 Column 无效。";
            // _flag is refused here so that flag changes go only through SetFlag.
            if (column == "_flag") return "无法设置 Flag 列。";

            // Text values arrive quoted and long values unquoted. Example: the long overload with
            // 1 for column enabled writes enabled = 1.
            var sql = $"update {tableName} set _updated = {Now}, {column} = {columnValue} where _key = '{uniqueKey}'; ";
            return Update(sql);
        }

        /// <summary>修改记录的一列，返回错误信息。</summary>
        public string SetColumn<T>(string column, string key, string value) => SetColumn<T>(column, key, value, true);

        /// <summary>修改记录的一列，返回错误信息。</summary>
        public string SetColumn<T>(string column, string key, long value) => SetColumn<T>(column, key, value.ToString(), false);

        /// <summary>修改记录的标记，返回错误信息。</summary>
        public string SetFlag<T>(string key, long flag)
        {
            var tableName = Table<T>();
            if (tableName.IsEmpty()) return "类型无效。";
            var uniqueKey = key.SafeKey();
            if (uniqueKey.IsEmpty()) return "Key 无效。";

            // The flag is a long, so it is written into the statement without quotes.
            var sql = $"update {tableName} set _flag = {flag}, _updated = {Now} where _key = '{uniqueKey}'; ";
            return Update(sql);
        }

        /// <summary>删除记录（标记为 2），返回错误信息。</summary>
        public string Delete<T>(string key) => SetFlag<T>(key, 2);

        /// <summary>删除记录（标记为 2），返回错误信息。</summary>
        public string Delete<T>(T record) where T : class, IRecord => SetFlag<T>(record.Key, 2);

        #endregion

    }

}
