/*
 * Computes how long each device spent in each status over a time range, using the MES report
 * database. QueryDSD first reads stored DeviceStatusDuration rows for the range. If there are
 * none, it sums device_status rows per device through EveryDevice, attaches workstation, area and
 * line data through AddWks, filters and adjusts the records, and can store them.
 * QueryDsdFromHourlyInfo builds the same kind of records by merging device_hourly_info rows per
 * device. The service disposes its database client only when it created that client itself.
 */
using Apewer;
using Apewer.Source;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using One;

namespace One.MesReport.Device
{
    public sealed class Service : IDisposable
    {

        // SOURCE

        /// <summary>
        /// Gets MES 报工系统的数据库客户端。
        /// </summary>
        public IDbClient Source { get; private set; }

        /// <summary>
        /// True only when the constructor created the client itself. Dispose releases the client
        /// only then, so a client passed in by the caller stays the caller's to dispose.
        /// </summary>
        private bool _ownsSource;


        // CONSTRUCTOR

        /// <summary>
        /// 初始化 <see cref="Service"/> 类的新实例。
        /// </summary>
        /// <param name="mesReport">要用到的 MES 报工系统的数据库客户端。默认是连接报工系统的客户端。</param>
        public Service(IDbClient mesReport = null)
        {
            this._ownsSource = mesReport == null;
            this.Source = mesReport ?? One.OneSources.MesReport(true);
        }

        public void Dispose()
        {
            if (_ownsSource) RuntimeUtility.Dispose(Source);
        }


        /// <summary>
        /// 读取设备类型列表。
        /// </summary>
        public DeviceType[] ListType()
        {
            // QueryDSD makes the same call when it builds the type captions.
            return Source.List<DeviceType>(1);
        }


        // HISTORICAL RECORDS

        /// <summary>
        /// 查询历史设备状态持续时间。
        /// </summary>
        /// <param name="allowCache">是否允许读取/写入缓存。</param>
        public DeviceStatusDuration[] QueryDSD(DateTime begin, DateTime end, bool allowCache = false)
        {
            // Converts both times with Stamp(). The long overload treats begin as inclusive and
            // end as exclusive.
            return this.QueryDSD(begin.Stamp(), end.Stamp(), allowCache);
        }

        /// <summary>
        /// 查询历史设备状态持续时间。
        /// </summary>
        /// <param name="begin">开始时间戳（包含）。</param>
        /// <param name="end">结束时间戳（不含）。</param>
        /// <param name="allowCache">是否允许读取/写入缓存。</param>
        public DeviceStatusDuration[] QueryDSD(long begin, long end, bool allowCache = false)
        {
            // An empty or reversed range returns an empty array before any query runs.
            if (begin >= end) return new DeviceStatusDuration[0];

            // 读缓存。

            var tableName = TableAttribute.Parse<DeviceStatusDuration>(true).Name;
            // Cached rows are read only inside [begin, end]. Any cached row for the range counts
            // as a hit, so a partial cache is returned as it stands.
            var sql = string.Format("select * from {0} where _flag = {1} and _begin >= {2} and _end <= {3} order by _type, _code, _side", tableName, 1, begin, end);
            // A failed query throws SqlException instead of falling through to regeneration.
            using (var query = Source.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var dsds = query.Fill<DeviceStatusDuration>();
                // The stored rows were written by this method after its filtering, so a hit
                // returns them without regenerating.
                if (dsds.NotEmpty()) return dsds;
            }

            // 从 device_status 生成。

            var time = DateTime.Now;
            // EveryDevice uses its default of six status types, so each Item2 array has indexes 0
            // to 5, which the mapping below reads.
            var tuples = EveryDevice(Source, begin, end);
            if (tuples.IsEmpty()) return new DeviceStatusDuration[0];

            // Maps a type code to its caption. Laminator is added here, and DeviceType rows with a
            // complete source, code and caption add the rest.
            TextSet types = new TextSet();
            types["Laminator"] = "层压机";
            foreach (var x in Source.List<DeviceType>(1))
            {
                if (x.Source.IsEmpty()) continue;
                if (x.Source == "Laminator") continue; // DeviceType 表中不要配 Laminator。
                if (x.Code.IsEmpty()) continue;
                if (x.Caption.IsEmpty()) continue;
                types[x.Code] = x.Caption;
            }
            // Each device becomes one record that covers the whole requested range and holds that
            // device's six status totals in seconds.
            var dsds2 = tuples.Select(x => new DeviceStatusDuration()
            {
                Begin = begin,
                End = end,
                Store = x.Item1.Store,
                Code = x.Item1.Code,
                Side = x.Item1.Side,
                Type = x.Item1.Eqtype,
                TypeCaption = types[x.Item1.Eqtype],
                Status0 = x.Item2[0],
                Status1 = x.Item2[1],
                Status2 = x.Item2[2],
                Status3 = x.Item2[3],
                Status4 = x.Item2[4],
                Status5 = x.Item2[5]
            }).ToArray();
            // AddWks leaves Wks null on records with no matching workstation. The next filter
            // removes those records.
            AddWks(dsds2);
            // 剔除 WKS 为空者。
            dsds2 = dsds2.FindAll(x => x.Wks != null);
            // 剔除 GalvevexSCADA, EAP 之外的数据源。
            dsds2 = dsds2.FindAll(x => x.Store.In("GalvevexSCADA", "EAP"));
            // 层压机去掉 #2 设备。
            dsds2 = dsds2.FindAll((x) => x.Wks == null || !x.Wks.wks_desc.Contains("层压机") || x.Wks.wks_desc.Contains("层压机") && x.Side != "2");
            // 修正层压机的工作中心。
            foreach (var dsd in dsds2)
            {
                // A laminator record with no side takes its side from the workstation description.
                // For example, a description of "层压机上层" becomes "层压机", and the side becomes "上层".
                // The last two characters are cut off.
                if (dsd.TypeCaption.Contains("层压机"))
                {
                    if (dsd.Wks != null && dsd.Side.IsEmpty())
                    {
                        var wks = dsd.Wks.wks_desc;
                        if (wks.EndsWith("上层"))
                        {
                            dsd.Side = "上层";
                            dsd.Wks.wks_desc = wks.Left(wks.Length - 2);
                        }
                        else if (dsd.Wks.wks_desc.EndsWith("下层"))
                        {
                            dsd.Side = "下层";
                            dsd.Wks.wks_desc = wks.Left(wks.Length - 2);
                        }
                    }
                }
            }

            // 保存缓存。
            if (allowCache && end <= time.Stamp())
            {
                // Each record is inserted on its own. A failed insert is logged and the loop goes
                // on, so the stored set can be partial, and the read path above then returns it as
                // it stands.
                foreach (var dsd2 in dsds2)
                {
                    var error = Source.Insert(dsd2);
                    if (error.NotEmpty()) Apewer.Logger.Write(this, "保存记录失败。", error);
                }
            }

            // 返回数据。
            return dsds2;
        }

        /// <summary>
        /// 加载工序。
        /// </summary>
        public void AddWks(DeviceStatusDuration[] dsds)
        {
            // Opens a MesMain service only to load the workstation, area and line tables. The
            // service is disposed after the overload below runs.
            using (var service = new One.MesMain.Service())
            {
                var cws = service.ConfigWorkstation(false);
                var areas = service.DefinedAreas(false);
                var lines = service.DefinedLines(null, false);
                AddWks(dsds, cws, areas, lines);
            }
        }

        /// <summary>
        /// 加载工序。
        /// </summary>
        public void AddWks(DeviceStatusDuration[] dsds, config_workstation[] cws, df_areas[] areas, df_lines[] lines)
        {
            // Without records or workstations, no record is changed.
            if (dsds.IsEmpty() || cws.IsEmpty()) return;
            foreach (var dsd in dsds)
            {
                if (dsd == null || dsd.Code.IsEmpty()) continue; // 无效记录。
                // Matches the device code to wks_id first. If that fails, it tries the code and
                // side joined with "#".
                var cw = cws.Find(x => x.wks_id == dsd.Code);
                if (cw == null)
                {
                    var merged = TextUtility.Join("#", dsd.Code, dsd.Side);
                    cw = cws.Find(x => x.wks_id == merged);
                }
                if (cw == null) continue; // 找不到工作中心。
                dsd.Wks = cw;
                // Area and line fields are set only when a match is found. Otherwise they keep the
                // values they already had.
                var area = areas.Find(x => x.area_code == cw.area_code);
                if (area != null)
                {
                    dsd.AreaCode = area.area_code;
                    dsd.AreaDesc = area.descriptions;
                }
                var line = lines.Find(x => x.line_id == cw.line_id);
                if (line != null)
                {
                    dsd.LineId = line.line_id;
                    dsd.LineDesc = line.descriptions;
                }
            }
        }

        #region device_status

        /// <summary>
        /// Identifies one device by the columns of a device_status row. GenKey groups rows by
        /// device, and SetSide splits a combined code.
        /// </summary>
        public class Device
        {

            public string Store { get; set; }

            public string Factory { get; set; }

            public string Area { get; set; }

            public string Eqtype { get; set; }

            public string Code { get; set; }

            public string Side { get; set; }

            /// <summary>
            /// Joins all six fields with tabs, with null treated as empty. A null field and an
            /// empty field give the same key, and two rows that differ in any field are counted as
            /// separate devices.
            /// </summary>
            internal string GenKey()
            {
                return string.Join("\t", Store ?? "", Factory ?? "", Area ?? "", Eqtype ?? "", Code ?? "", Side ?? "");
            }

            internal void SetSide()
            {
                // Splits the code only when the side is empty and "#" appears after the first
                // character. For example, "LM01#2" gives code "LM01" and side "2". In "A#B#C",
                // only "A" and "B" are kept.
                if (Side.IsEmpty()) if (Code.NotEmpty()) if (Code.IndexOf("#") > 0)
                        {
                            var array = Code.Split('#');
                            Code = array[0];
                            Side = array[1];
                        }
            }

            /// <summary>查询每个设备在这一时间内各个状态的累计秒数。</summary>
            public static Tuple<Device, double[]>[] StatusDuration(IDbClient mesReport, DateTime begin, DateTime end, int types = 6)
            {
                // Converts both times with Stamp() and passes them to EveryDevice unchanged.
                return EveryDevice(mesReport, begin.Stamp(), end.Stamp(), types);
            }

            /// <summary>设备类型的名称：Laminator 为层压机，其它类型用其编码。</summary>
            public static string ExplainType(string eqtype)
            {
                // Only "Laminator" gets a caption. Any other code, null included, is returned as
                // it is.
                return eqtype == "Laminator" ? "层压机" : eqtype;
            }

        }

        /// <summary>
        /// 查询每个设备各个状态的累计时间。
        /// </summary>
        /// <param name="mesReport">MES 报工系统的数据库客户端。</param>
        public static Tuple<Device, double[]>[] EveryDevice(IDbClient mesReport, long begin, long end, int types = 6)
        {
            // A null client throws, and a negative count throws. A count of zero returns an empty
            // array without querying.
            if (mesReport == null) throw new ArgumentNullException("mesReport", "数据库 mes_report 的客户端无效。");
            if (types < 0) throw new ArgumentOutOfRangeException("types", "状态类型的数量不能为负数。");
            if (types < 1) return new Tuple<Device, double[]>[0];

            var _begin = begin;
            var _end = end;
            // 604,800,000 milliseconds is seven days. Open rows, whose _end is 0, are included
            // only when they began within the seven days before begin.
            var _start = begin - 604_800_000;
            // A row qualifies if it begins inside the range, ends inside it, spans all of it, or
            // is still open and began recently. The bounds are numbers formatted into the SQL
            // text.
            var sqlText = $"\r\nselect _eqtype, _factory, _area, _store, _code, _side, _status, _begin, _end -- , _begin_lucid, _end_lucid\r\nfrom device_status\r\nwhere (_begin >= {_begin} and _begin < {_end}) or (_end > {_begin} and _end <= {_end}) or (_begin <= {_begin} and _end >= {_end}) or (_end = 0 and _begin < {_begin} and _begin >= {_start})\r\norder by _eqtype, _code, _side\r\n";

            var devices = new Dictionary<string, Device>();
            var durations = new Dictionary<string, long[]>();

            // 这个 SQL 会查出 device_status 的很多行。
            using (var query = mesReport.Query(sqlText))
            {
                if (!query.Success) throw new SqlException(query);
                var rows = query.Rows;

                for (int i = 0; i < rows; i++)
                {
                    // 从数据库返回的数据里提取设备信息。
                    Device device = new Device();
                    device.Store = query.Text(i, "_store");
                    device.Factory = query.Text(i, "_factory");
                    device.Area = query.Text(i, "_area");
                    device.Eqtype = query.Text(i, "_eqtype");
                    device.Code = query.Text(i, "_code");
                    device.Side = query.Text(i, "_side");
                    // 检查设备编码是否带上下层，如有，置单独的 side 属性中。
                    device.SetSide();

                    // 根据设备信息生成键。
                    var devKey = device.GenKey();

                    // 数据库状态。
                    var status = query.Int32(i, "_status");

                    // 起止时间。
                    var e = query.Int64(i, "_begin");
                    var o = query.Int64(i, "_end");
                    // A zero begin or end is replaced by the range bound. Then the times are
                    // clipped to the range. Example: for a range of 1000 to 5000, a row with
                    // _begin 500 and _end 0 becomes 1000 to 5000 and adds 4000 ms.
                    if (e == 0) e = _begin;
                    if (o == 0) o = _end;
                    if (e < _begin) e = _begin;
                    if (o > _end) o = _end;

                    // 筛选有效记录。 [_begin <= _o]
                    if (e <= o && status >= 0 && status < types)
                    {
                        // Rows with a status outside 0 to types−1 are skipped, and so are rows
                        // whose clipped end comes before their begin. A row of zero length is kept
                        // but adds nothing.
                        Device oostDevice = null;
                        long[] oostDuration = null;
                        // The first row seen for a key supplies the Device object. Later rows for
                        // that key only add to its totals.
                        if (devices.ContainsKey(devKey))
                        {
                            oostDevice = devices[devKey];
                            oostDuration = durations[devKey];
                        }
                        else
                        {
                            oostDevice = device;
                            oostDuration = new long[types];
                            devices.Add(devKey, oostDevice);
                            durations.Add(devKey, oostDuration);
                        }
                        // Clipped milliseconds are added to the slot for that status.
                        oostDuration[status] += o - e;
                    }
                }
            }

            // Builds one tuple per device key, in the dictionary's enumeration order.
            var tuples = new List<Tuple<Device, double[]>>(devices.Count);
            foreach (var item in devices)
            {
                var itemKey = item.Key;
                var itemDevice = item.Value;
                var itemDuration = durations[itemKey];
                var itemStatus = new double[itemDuration.Length];
                for (int i = 0; i < itemDuration.Length; i++)
                {
                    // Converts milliseconds to seconds, so 4000 becomes 4.0.
                    itemStatus[i] = itemDuration[i] / 1000.0;
                }
                tuples.Add(new Tuple<Device, double[]>(itemDevice, itemStatus));
            }
            return tuples.ToArray();
        }

        #endregion

        #region device_hourly_info

        /// <summary>
        /// 查询设备状态持续时间(Device_status_duration)对象。
        /// </summary>
        public DeviceStatusDuration[] QueryDsdFromHourlyInfo(DateTime begin, DateTime end)
        {
            // Like QueryDSD, this reads only rows that lie inside the range, but it never stores
            // its result.
            var b = begin.Stamp();
            var e = end.Stamp();
            // As in QueryDSD, period_end may equal the end of the range, but the result is never
            // cached.
            var sql = string.Format("select * from device_hourly_info where _flag = {0} and period_begin >= {1} and period_end <= {2}", 1, b, e);
            // Holds the first row seen for each device hash. Later rows with the same hash are
            // added into it.
            Dictionary<int, DeviceHourlyInfo> records = new Dictionary<int, DeviceHourlyInfo>();
            using (var query = Source.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                var rows = query.Fill<DeviceHourlyInfo>();
                foreach (var row in rows)
                {
                    // 以 # 分割设备编码和上下层。
                    if (row.DeviceSide.IsEmpty() && row.DeviceCode.IndexOf("#") > 0)
                    {
                        // Splits the code and side the same way Device.SetSide does.
                        string[] array = row.DeviceCode.Split('#');
                        row.DeviceCode = array[0];
                        row.DeviceSide = array[1];
                    }
                    // 把字段转换成状态和持续时间。
                    row.Status1 = row.Running;
                    // Fills the status columns from the named counters: running goes to 1, fault
                    // to 3, and preparing plus idle to 5. Warning is not mapped, and statuses 0, 2
                    // and 4 keep their loaded values.
                    row.Status3 = row.Fault;
                    row.Status5 = row.Preparing + row.Idle;
                    // 生成键。
                    var hash = Hash(row);
                    // 查重，并修改记录。
                    if (!records.ContainsKey(hash)) records.Add(hash, row);
                    else
                    {
                        // 从拆分出来的小时记录中读取数据。
                        var next = records[hash];
                        // The kept row already had its status values mapped before it was stored,
                        // so these sums include both rows' mapped values.
                        next.Yield += row.Yield;
                        next.NoGood += row.NoGood;
                        next.Running += row.Running;
                        next.Warning += row.Warning;
                        next.Fault += row.Fault;
                        next.Preparing += row.Preparing;
                        next.Idle += row.Idle;
                        next.Status0 += row.Status0;
                        next.Status1 += row.Status1;
                        next.Status2 += row.Status2;
                        next.Status3 += row.Status3;
                        next.Status4 += row.Status4;
                        next.Status5 += row.Status5;
                    }
                }
            }
            // Each merged device becomes one record that covers the whole requested range.
            var dsds = records.Values.Select(x => new DeviceStatusDuration()
            {
                Key = null,
                Begin = begin.Stamp(),
                End = end.Stamp(),
                Store = x.Store,
                Code = x.DeviceCode,
                Side = x.DeviceSide,
                Type = x.TypeCode,
                TypeCaption = x.TypeName,
                Status0 = x.Status0,
                Status1 = x.Status1,
                Status2 = x.Status2,
                Status3 = x.Status3,
                Status4 = x.Status4,
                Status5 = x.Status5
            }).ToArray();
            // Unlike QueryDSD, no record is dropped for a missing workstation or a store outside
            // the listed sources.
            AddWks(dsds);
            return dsds;
        }

        /// <summary>
        /// A null row hashes to 0. Otherwise the store, type code, device code and side are joined
        /// with "|", and the string hash of the result is used.
        /// </summary>
        private static int Hash(DeviceHourlyInfo dhi)
        {
            if (dhi == null) return 0;
            return TextUtility.Join("|", dhi.Store, dhi.TypeCode, dhi.DeviceCode, dhi.DeviceSide).GetHashCode();
        }

        #endregion

    }

}
