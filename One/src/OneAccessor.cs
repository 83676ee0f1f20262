/*
 * Wraps an IDbClient for one named store and forwards queries, inserts and updates to it. On first
 * use of Source it opens the connection lazily through the replaceable SourceGetter. Dispose
 * closes only a connection this instance opened itself; a client passed to the constructor stays
 * open for its owner.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One
{
    /// <summary>通用的数据访问器：持有到一个数据源的连接。</summary>
    public class OneAccessor : IDisposable
    {
        /// <summary>按数据源名称获取连接，默认取自 One.json。</summary>
        public static Func<string, IDbClient> SourceGetter { get; set; } = store => OneProgram.GetSource(store, true);

        /// <summary>
        /// Null until first access when no client was supplied.
        /// </summary>
        IDbClient _source;
        /// <summary>
        /// True only when Source opened the connection itself; Dispose uses it to decide whether to
        /// close.
        /// </summary>
        bool _owned;

        /// <summary>访问指定名称的数据源，连接在首次使用时打开。</summary>
        public OneAccessor(string store) : this(store, null) { }

        /// <summary>使用已有的连接访问数据源，释放时不关闭该连接。</summary>
        public OneAccessor(string store, IDbClient source)
        {
            Store = store;
            _source = source;
        }

        /// <summary>数据源的名称。</summary>
        public string Store { get; private set; }

        /// <summary>数据源的连接。</summary>
        public IDbClient Source
        {
            get
            {
                // With a supplied client this branch never runs, so _owned stays false.
                if (_source == null)
                {
                    _source = SourceGetter(Store);
                    _owned = true;
                }
                return _source;
            }
        }

        public IQuery Query(string sql, object parameters = null) => Source.Query(sql, parameters);

        public T[] Query<T>(string sql, object parameters = null) => Source.Query<T>(sql, parameters);

        public string Insert(object record, bool resetKey = false)
        {
            // ResetKey is called only for IRecord instances when resetKey is set; other objects
            // are inserted as they are.
            if (resetKey && record is IRecord r) r.ResetKey();
            return Source.Insert(record);
        }

        public string Update(object record) => Source.Update(record);

        public object[] Dynamic(string sql, Dictionary<string, object> parameters = null) => Source.Dynamic(sql, parameters);

        public string[] Column(string sql, bool trim = true) => Source.Column(sql, trim);

        public Dictionary<TKey, TValue> Dictionary<TKey, TValue>(string sql, Func<object, TKey> key, Func<object, TValue> value) => Source.Dictionary(sql, key, value);

        /// <summary>关闭由此实例打开的连接。</summary>
        public void Dispose()
        {
            if (_owned) RuntimeUtility.Dispose(_source);
            // Clearing the field means a later access to Source opens a fresh owned connection
            // instead of reusing the closed one.
            _source = null;
            _owned = false;
        }
    }
}
