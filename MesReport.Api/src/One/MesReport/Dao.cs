/*
 * Gives report code access to named databases. Each factory returns a Dao bound to one store name,
 * and every query or command method goes through UseSource. UseSource opens a client for that
 * store from OneAccessor.SourceGetter, runs a delegate and disposes the client before returning.
 * No connection outlives a single call, so a Dao holds only its store name. SqlQuery and
 * ExecuteSqlCommand turn an unsuccessful result into an Exception carrying the result message,
 * while the other methods return whatever the client returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;

namespace One.MesReport {

    partial class Dao : IDisposable {

        /// <summary>
        /// Store name passed to OneAccessor.SourceGetter, for example mes_main for MesMain; the
        /// private setter keeps it fixed after construction.
        /// </summary>
        public string Store { get; private set; }

        [Obsolete]
        protected Dao(Dao dao = null): this(dao?.Store) { }

        /// <summary>
        /// Holds nothing to release, because each client is disposed inside UseSource.
        /// </summary>
        public void Dispose() { }

        public static Dao MesAuth() {
            return new Dao("mes_auth");
        }

        public static Dao MesMain() {
            return new Dao("mes_main");
        }

        public static Dao MesReport() {
            return new Dao("mes_report");
        }

        /// <summary>
        /// Obsolete factories still build working instances; each call site gets a compiler
        /// warning.
        /// </summary>
        [Obsolete]
        public static Dao MesLevel2() {
            return new Dao("mes_level2_iface");
        }

        [Obsolete]
        public static Dao MesLevel4() {
            return new Dao("mes_level4_iface");
        }

        [Obsolete]
        public static Dao Wh() {
            return new Dao("wh");
        }

        [Obsolete]
        public static Dao WhsBase() {
            return new Dao("whs_base");
        }

        [Obsolete]
        public static Dao EapInformation() {
            return new Dao("EAPInformation");
        }

        /// <summary>
        /// A null delegate returns default(T) without opening a client. The using block disposes
        /// the client even when func throws, and the exception then propagates to the caller.
        /// </summary>
        public T UseSource<T>(Func<IDbClient, T> func) {
            if (func == null) return default(T);
            using (var source = OneAccessor.SourceGetter(Store)) { return func(source); }
        }

        public void UseSource(Action<IDbClient> action) {
            if (action == null) return;
            using (var source = OneAccessor.SourceGetter(Store)) { action(source); }
        }

        public IQuery Query(string sql) {
            return UseSource(delegate (IDbClient source) {
                return source.Query(sql, null);
            });
        }

        public Dictionary<TKey, TValue> Dictionary<TKey, TValue>(string sql, Func<object, TKey> keyParser, Func<object, TValue> valueParser, bool throwException = false) {
            return UseSource(delegate (IDbClient source) {
                return source.Dictionary(sql, keyParser, valueParser, throwException);
            });
        }

        public T[] Query<T>(string sql, IEnumerable<IDataParameter> parameters = null, bool throwException = false) where T : class, new() {
            return UseSource(delegate (IDbClient source) {
                return source.Query<T>(sql, parameters);
            });
        }

        public string[] Column(string sql) {
            return UseSource(delegate (IDbClient source) {
                return source.Column(sql, true);
            });
        }

        public string Cell(string sql) {
            return UseSource(delegate (IDbClient source) {
                return source.Cell(sql, false);
            });
        }

        public string Insert(object record) {
            return UseSource(delegate (IDbClient source) {
                return source.Insert(record, null, true);
            });
        }

        public string Update<T>(T record) where T : IRecord, new() {
            return UseSource(delegate (IDbClient source) {
                return source.Update(record, null, true);
            });
        }

        public object[] Dynamic(string sql, Dictionary<string, object> @params = null, bool throwException = false) {
            return UseSource(delegate (IDbClient source) {
                return source.Dynamic(sql, @params, throwException);
            });
        }

        /// <summary>
        /// Turns the dynamic rows into a List while the client is still open.
        /// </summary>
        public List<dynamic> DynamicListFromSql(string sql, Dictionary<string, object> @params = null) {
            return UseSource(delegate (IDbClient source) {
                return source.Dynamic(sql, @params).ToList();
            });
        }

        /// <summary>
        /// Fills T objects from the query result; the query object is disposed within the same
        /// client scope.
        /// </summary>
        public T[] SqlQuery<T>(string sql, params IDbDataParameter[] parameters) where T : class, new() {
            return UseSource(delegate (IDbClient source) {
                using (var query = source.Query(sql, parameters)) {
                    // A failure becomes a plain Exception carrying query.Message instead of an
                    // empty array.
                    if (!query.Success) throw new Exception(query.Message);
                    return query.Fill<T>();
                }
            });
        }

        public int ExecuteSqlCommand(string sql, params IDataParameter[] parameters) {
            return UseSource(delegate (IDbClient source) {
                var execute = source.Execute(sql, parameters, false);
                if (!execute.Success) throw new Exception(execute.Message);
                // Returns the affected row count reported by the client.
                return execute.Rows;
            });
        }
    }
}
