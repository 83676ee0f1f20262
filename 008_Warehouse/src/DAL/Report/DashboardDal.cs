using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.mesMysqlModel;

namespace Warehouse.DAL.Report
{
    public class DashboardDal
    {
        /// <summary>
        /// 查询车间
        /// </summary>
        /// <returns></returns>
        public List<df_config_condition_linkage> QueryWorkshop()
        {
            using (mymesModel dao = new mymesModel())
            {
                return dao.df_config_condition_linkage.Where(link => link.LINKDESCRIPTION == "workshop").ToList();
            }
        }
    }
}
