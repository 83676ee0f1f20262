/*
 * Returns WhTaskRecord rows for one handler, filtered to _flag 1 and _stage 2, through a raw SQL
 * query on the inherited Source.
 */
using System;
using System.Linq;
using Apewer.Source;
using Apewer;

namespace One.Wms.Wh
{
    public class WhTaskService : TaskService<WhTaskRecord>
    {
        public WhTaskService(IDbClient source, bool throwException = true) : base(source, throwException)
        {
        }

        public WhTaskRecord[] GetWhTasksByHandler(string handler)
        {
            // Null becomes empty, and each single quote is doubled to stay inside the quoted SQL
            // literal.
            string safeHandler = (handler ?? string.Empty).Replace("'", "''");
            string sql = string.Format("select * from wh_task_record where _handler='{0}' and _flag = 1 and _stage = 2", safeHandler);
            return Source.Query(sql).Fill<WhTaskRecord>();
        }
    }
}
