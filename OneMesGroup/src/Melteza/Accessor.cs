/*
 * Reads and writes ZlcpCache records keyed by material code, and lists daily factory plans in a
 * date range, through one MES database client. Service wraps Accessor. SaveZlcp looks a record up
 * by its Mat first, so saving updates the existing row instead of adding a second one.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Melteza
{
    public sealed class Accessor : MesGroup.AccessorBase
    {

        public Accessor() { }

        public Accessor(IDbClient source) : base(source) { }

        public ZlcpCache GetZlcp(string mat)
        {
            // An empty material code returns null without querying.
            if (mat.IsEmpty()) return null;
            // Only rows with _flag = 1 are considered; if several share the material code, the
            // first one returned is used.
            var sql = $@"select * from {Table<ZlcpCache>()} where _flag = 1 and mat = @mat";
            using (var query = Source.Query(sql, new { mat }))
            {
                var zlcps = query.Fill<ZlcpCache>();
                return zlcps.First(null);
            }
        }

        public List<DailyFactoryPlan> getPlanSum(string begin, string end)
        {
            // Both ends of the range are inclusive, and a null bound is sent as an empty string.
            var sql = $@"select * from melteza_daily_factory_plan where _flag = 1 and _date >= @begin and _date <= @end ";
            using (var query = Source.Query(sql, new { begin = begin ?? "", end = end ?? "" }))
            {
                var plans = query.Fill<DailyFactoryPlan>();
                return plans.ToList();
            }
        }
    }



    public class Service : MesGroup.ServiceBase<Accessor>
    {
        public Service()
        {
        }

        public Service(IDbClient source) : base(new Accessor(source))
        {
        }

        public string[] ListZlcpKeys() => Dao.Source.Keys<ZlcpCache>(1);

        public ZlcpCache GetZlcpByKey(string key) => Dao.Source.Get<ZlcpCache>(key, 1);

        public ZlcpCache GetZlcpByMat(string mat) => Dao.GetZlcp(mat);

        public string SaveZlcp(ZlcpCache record)
        {
            if (record.IsNull()) throw new ArgumentNullException(nameof(record));
            if (record.Mat.IsEmpty()) throw new ArgumentException(nameof(record));
            var exists = Dao.GetZlcp(record.Mat);
            // Copying the stored key onto the incoming record makes Update overwrite the existing
            // row; otherwise a new row is inserted.
            if (exists)
            {
                record.Key = exists.Key;
                return Dao.Update(record);
            }
            else return Dao.Insert(record, true);
        }

        public List<DailyFactoryPlan> getPlanSum(string begin, string end) => Dao.getPlanSum(begin, end);

    }

}
