/*
 * Cleans DeviceStateChangeRecord with a 60-day window. It feeds CleanerBase the first 10,000 rows
 * by id and deletes by id span.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Cron.EapApp
{
    public class DeviceStateChangeRecordCleaner : CleanerBase
    {

        protected override TimeSpan Reserved => new TimeSpan(60, 0, 0, 0);

        protected override string TableName => "DeviceStateChangeRecord";


        protected override Tuple<long, DateTime>[] Query(IDbClient eap)
        {
            using (var query = eap.Query("select top 10000 id, createtime from DeviceStateChangeRecord order by id"))
            {
                if (!query.Success) throw new SqlException(query);
                var list = new List<Tuple<long, DateTime>>();
                for (int i = 0; i < query.Rows; i++)
                {
                    long min = query.Int64(i, 0);
                    object createTime = query.Value(i, 1);
                    // Rows with a null or non-DateTime createtime are left out, so they never
                    // count toward the 100-row minimum.
                    if (!createTime.IsNull() && createTime is DateTime)
                    {
                        DateTime time = (DateTime)createTime;
                        list.Add(new Tuple<long, DateTime>(min, time));
                    }
                }
                return list.ToArray();
            }
        }

        protected override int Delete(IDbClient eap, long[] ids)
        {
            long min = ids.Min();
            long max = ids.Max();
            // Removes every row whose id lies between the smallest and largest id passed in, not
            // only the listed ids; for example, ids 5, 9 and 12 delete ids 5 through 12.
            var executed = eap.Execute($"delete DeviceStateChangeRecord where id >= {min} and id <= {max}");
            if (!executed.Success) throw new SqlException(executed);
            return executed.Rows;
        }

    }

}
