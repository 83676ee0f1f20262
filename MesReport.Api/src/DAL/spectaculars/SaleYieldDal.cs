/*
 * Returns the capacity proportion rows for a workshop as dynamic rows. It takes the SQL from
 * SaleYieldCheckDal and runs it on a mesModel context without parameters.
 */
using System.Linq;
using System.Collections.Generic;
using System.Web;
using Warehouse.Models;

namespace Warehouse.DAL.spectaculars
{
    public class SaleYieldDal
    {

            public List<dynamic> SearchCapacityProportion(string WorkShop)
            {
                using (var Context = new mesModel())
                {
                SaleYieldCheckDal SC = new SaleYieldCheckDal();

                    string sql;
                    sql = SC.SearchCapacityProportionSql(WorkShop);
                    return Context.DynamicListFromSql(sql, null).ToList<dynamic>();
                }
            }
    }
}
