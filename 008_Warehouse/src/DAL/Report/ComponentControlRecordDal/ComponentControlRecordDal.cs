using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.Report.ComponentControlRecordDal
{
    public class ComponentControlRecordDal
    {
        public List<dynamic> QueryOperator()
        {
            using (var db = new mesModel())
            {
                // Lists each operator name once, taken from the inspection visits.
                string sql = $@"select distinct operator from qc_visit";
                return db.DynamicListFromSql(sql).ToList();
            }
        }
    }
}
