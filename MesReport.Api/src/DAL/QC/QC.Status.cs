/*
 * Reads visit-type rows for four fixed codes from the main database with raw SQL and returns them
 * as untyped objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.QC
{
    public partial class QC
    {
        public List<Object> QueryStatus()
        {
            using (mesModel DB = new mesModel())
            {
                string sql = "select * from [mes_main].[dbo].[df_wks_visit_type] vt\r\nwhere vt.visit_type in ('M','H','RL','S')";
                // ToList reads every row inside the using block, before the context is disposed.
                return DB.DynamicListFromSql(sql, null).ToList();
            }
        }
    }

}
