/*
 * Offers warehouse maintenance helpers. Two methods run caller-supplied SQL through one static
 * DbUtility on the MesMain connection. Two pre-checks query the warehouse database with
 * parameterized counts to decide whether a new stock or storage location may be added, returning
 * either a message or success. First normalizes the values the page sends, which may arrive as
 * JSON arrays.
 */
using System.Data.SqlClient;
using System.Web;
using System.Data.Entity;
using Newtonsoft.Json;
using One;
using System.Data.SqlClient;
using System.Data.Entity.Validation;
using One.MesReport;



namespace Warehouse.DAL.Report
{
    public class AddLocationDal
    {
        /// <summary>
        /// Created once and shared by every instance of this class.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        public void insert_sql1(string sql)
        {
            // Runs the text as given, without parameters; the returned table is discarded.
            dbhelp.ExecuteDataTable(sql, null);
        }

        public void insert_sql2(string sql)
        {
            dbhelp.ExecuteDataTable(sql, null);
        }

        /// <summary>
        /// 新增仓库前的检查：名称不能为空，也不能与已有的仓库重名；可以新增时返回 success。
        /// </summary>
        public string AddStock(object stand)
        {
            var name = First(stand);
            if (string.IsNullOrEmpty(name)) return "仓库名称不能为空";
            using (var dao = Dao.Wh())
            {
                var count = dao.Dynamic("select count(1) as qty from tstock where name = @name", new System.Collections.Generic.Dictionary<string, object> { { "@name", name } });
                return count.Length > 0 && System.Convert.ToInt64(((dynamic)count[0]).qty) > 0 ? "仓库已存在" : "success";
            }
        }

        /// <summary>
        /// 新增库位前的检查：仓库（编号）要存在，库位名称不能为空，也不能与该仓库已有的库位重名；可以新增时返回 success。
        /// </summary>
        public string AddLocation(object stand, object location)
        {
            var stock = First(stand);
            var name = First(location);
            if (string.IsNullOrEmpty(name)) return "库位名称不能为空";
            using (var dao = Dao.Wh())
            {
                // A missing stock id becomes an empty string so the query still binds; the same
                // parameters serve both count queries.
                var parameters = new System.Collections.Generic.Dictionary<string, object> { { "@stock", stock ?? "" }, { "@name", name } };
                var stocks = dao.Dynamic("select count(1) as qty from tstock where id = @stock", parameters);
                if (stocks.Length < 1 || System.Convert.ToInt64(((dynamic)stocks[0]).qty) < 1) return "仓库不存在";
                var locations = dao.Dynamic("select count(1) as qty from tstoragelocation where stockid = @stock and locationname = @name", parameters);
                return locations.Length > 0 && System.Convert.ToInt64(((dynamic)locations[0]).qty) > 0 ? "库位已存在" : "success";
            }
        }

        /// <summary>页面传来的值，或数组的第一项。</summary>
        static string First(object value)
        {
            // An array yields its first element, or null when it is empty; for example, [" A1 ",
            // "B"] gives A1 after trimming, and null input returns null.
            if (value is Newtonsoft.Json.Linq.JArray array) value = array.Count > 0 ? array[0] : null;
            return value?.ToString().Trim();
        }
    }
}
