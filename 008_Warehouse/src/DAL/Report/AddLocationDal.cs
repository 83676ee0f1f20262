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
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());

        public void insert_sql1(string sql)
        {
            dbhelp.ExecuteDataTable(sql, null);
        }

        public void insert_sql2(string sql)
        {
            dbhelp.ExecuteDataTable(sql, null);
        }
    }
}
