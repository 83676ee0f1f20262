/*
 * Obsolete wrapper that runs raw SQL against the store of a given Dao. Every call writes a log
 * entry and then opens a client from OneAccessor.SourceGetter. Both methods throw an Exception
 * with the client message when the result is unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Apewer;
using Apewer.Source;
using One;

namespace One.MesReport {

    [Obsolete]
    class DbUtility : IDisposable {

        public string Store { get; private set; }

        [Obsolete]
        public DbUtility(Dao dao) {
            // dao must not be null; only its store name is kept.
            Store = dao.Store;
        }

        public void Dispose() {
        }

        [Obsolete]
        public DataTable ExecuteDataTable(string sql, IList<DbParameter> parameters = null) {
            Logger.Write("DbUtility", "ExecuteDataTable", "当前正在执行不应存在的方法。");
            var ie = new List<IDataParameter>();
            if (parameters != null) {
                // DbParameter implements IDataParameter, so items are copied into a list of that
                // type for Query; a null argument gives an empty list.
                foreach (var item in parameters) { ie.Add(item); }
            }
            using (var source = OneAccessor.SourceGetter(Store)) {
                var query = source.Query(sql, ie);
                if (!query.Success) throw new Exception(query.Message);
                return query.Table;
            }
        }

        [Obsolete]
        public int ExecuteNonQuery(string sql, IEnumerable<IDbDataParameter> parameters = null) {
            Logger.Write("DbUtility", "ExecuteNonQuery", "当前正在执行不应存在的方法。");
            using (var source = OneAccessor.SourceGetter(Store)) {
                var execute = source.Execute(sql, parameters, false);
                if (!execute.Success) throw new Exception(execute.Message);
                // Returns the affected row count.
                return execute.Rows;
            }
        }
    }
}
