/*
 * Obsolete helper bound to the mes_main store. Its private constructor allows instances only
 * through OpenSqlConnection. Query logs each call, then runs the SQL as dynamic rows with no
 * parameters on a newly opened client that is disposed afterwards.
 */
using System;
using System.Data.SqlClient;
using Apewer;
using Apewer.Source;
using One;

namespace One.MesReport {
    [Obsolete]
    class Dpperhelper : IDisposable {

        public string Store { get; private set; }

        private Dpperhelper(Dao dao) {
            Store = dao.Store;
        }

        [Obsolete]
        public object[] Query(string sql) {
            Logger.Write("Dpperhelper", "Query", "当前正在执行不应存在的方法。");
            using (var source = OneAccessor.SourceGetter(Store)) {
                return source.Dynamic(sql, null, false);
            }
        }

        [Obsolete]
        public static Dpperhelper OpenSqlConnection() {
            return new Dpperhelper(Dao.MesMain());
        }

        public void Dispose() {
        }
    }
}
