/*
 * Returns the latest site capacity standard for the given workshop and line as dynamic rows. It
 * takes the SQL text from SiteCapacityStandCheckDal and runs it on a mesModel context without
 * parameters.
 */
using System.Linq;
using System.Collections.Generic;
using Apewer.Database;
using System.Web;
using Warehouse.Models;
using Apewer.Text;
using Apewer;

namespace Warehouse.DAL.SiteCapacityStand
{
    public class SiteCapacityStandDal 
    {
            public List<dynamic> SiteCapacityStandSearch(string workshop, string line)
            {
                using (var Context = new mesModel())
                {
                Warehouse.DAL.SiteCapacityStandCheck.SiteCapacityStandCheckDal SC = new Warehouse.DAL.SiteCapacityStandCheck.SiteCapacityStandCheckDal();

                    string sql;
                    sql = SC.SiteCapacityStandSql(workshop, line);
                    return Context.DynamicListFromSql(sql, null).ToList<dynamic>();
                }
            }
    }
}
