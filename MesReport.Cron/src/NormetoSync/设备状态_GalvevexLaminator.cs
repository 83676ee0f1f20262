/*
 * Reads laminator status history from the device source for one workshop area, chosen by each
 * subclass's AreaNo. Init picks the source by trying HLLaminator and GalvevexLaminator with the
 * area number appended; for area 1 it also tries both plain names. The first source found becomes
 * Store and turns on Allow. EnumDevice lists the equipment seen in the last 30 days. FetchStatus
 * returns the time-ordered status samples of one equipment and cavity within a time range.
 */
using Apewer;
using Apewer.Source;
using One.MesReport.Device;
using System;

namespace One.MesReport.Cron.NormetoSync
{
    public abstract class 设备状态_GalvevexLaminator : 设备状态_GalvevexBase
    {
        protected abstract int AreaNo { get; }

        private bool _allow;
        private string _store;

        /// <summary>
        /// Allow ignores the profile and only reflects whether Init found a source.
        /// </summary>
        protected override bool Allow(string profile) => _allow;
        protected override string Store => _store;
        protected override string Eqtype => "Laminator";

        protected override Tuple<string[], string[], string[]> EnumDevice(string factory, string area)
        {
            // 近 30 天
            var time = DateTime.Now.Date;
            // The 30 days count back from today's midnight, not from the current time.
            var b = time.AddDays(-30).Lucid(true, true, true, true);
            var sql = $"select distinct EquipmentCode, Cavity from LaminatorHistoryData where CreateTime >= '{b}'";
            using (var query = DeviceDao.Query(sql))
            {
                if (query.Rows > 0)
                {
                    Logger.Text(this, $"从设备对接库中找到了 {query.Rows} 项设备。");
                }
                else
                {
                    Logger.Text(this, "设备对接库中没有近 30 天的设备数据。");
                    return null;
                }

                var rows = query.Rows;
                var codes = new ArrayBuilder<string>(256);
                var names = new ArrayBuilder<string>(256);
                var types = new ArrayBuilder<string>(256);

                for (var r = 0; r < rows; r++)
                {
                    // Rows with an empty code are skipped. The second column, Cavity, is what goes
                    // into the names array, and every type is Laminator.
                    var code = query.Text(r, 0);
                    if (!code.IsEmpty())
                    {
                        var name = query.Text(r, 1);
                        codes.Add(code);
                        names.Add(name);
                        types.Add("Laminator");
                    }
                }

                return Tuple.Create((string[])codes, (string[])names, (string[])types);
            }
        }

        protected override Tuple<DateTime[], string[]> FetchStatus(string factory, string area, string code, string side, DateTime begin, DateTime end)
        {
            // Single quotes are doubled so the code and side can sit inside the quoted SQL
            // literals.
            var safeCode = code?.Replace("'", "''");
            var safeSide = side?.Replace("'", "''");
            // Both time bounds are exclusive, so a sample stamped exactly at begin or end is left
            // out.
            var sql = $@"
select CreateTime, Status from LaminatorHistoryData 
where EquipmentCode = '{safeCode}' and Cavity = '{safeSide}'
and CreateTime > '{begin.Lucid(true, true, true, true)}' and CreateTime < '{end.Lucid(true, true, true, true)}'
order by CreateTime
";
            using (var query = DeviceDao.Query(sql))
            {
                // 拍平数据。
                var rows = query.Rows;
                var moments = new DateTime[rows];
                var statuses = new string[rows];
                for (var r = 0; r < rows; r++)
                {
                    var moment = query.DateTime(r, 0);
                    var status = query.Text(r, 1);
                    moments[r] = moment.Value;
                    statuses[r] = status;
                }
                return Tuple.Create(moments, statuses);
            }
        }

        protected override void Init()
        {
            var no = AreaNo;
            if (Check("HLLaminator" + no)) return;
            if (Check("GalvevexLaminator" + no)) return;
            if (no == 1)
            {
                if (Check("HLLaminator")) return;
                if (Check("GalvevexLaminator")) return;
            }
        }

        private bool Check(string store)
        {
            // Once a store is chosen, later checks return true at once and keep the first store.
            if (_allow) return true;
            var a = OneProgram.ContainsSource(store);
            if (a)
            {
                _allow = true;
                _store = store;
            }
            return a;
        }
    }
}
