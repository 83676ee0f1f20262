/*
 * Builds a device fault-rate report. For each production base it totals how long each device spent
 * in each of six status codes within the requested window, then derives running and fault rates
 * from those totals. Execute passes Standard a profile list, a per-base query and a connection
 * factory. Query parses the window and filters by area, line and device type. QueryDSD turns
 * EveryDevice's per-device totals into rows, matches them to active workstations, removes unwanted
 * stores and types, sorts by area and applies per-base renaming. EveryDevice clips each
 * device_status interval to the window and adds milliseconds per status into two dictionaries that
 * share one key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesFactory;
using One.MesGroup.Poly;

namespace One.MesGroup.Report
{
	// 设备故障率
	[ Template("设备故障率", null) ]
	public class 设备故障率 : TemplateBase
    {
        #region Device

        // 设备（生产环节 + 编码 + 侧面）
        class Device
        {
            /// <summary>
            /// Store, Factory and Area come from the _store, _factory and _area columns; together
            /// with Eqtype, Code and Side they make up the GenKey dictionary key.
            /// </summary>
            public string Store { get; set; }

            // 工厂
            public string Factory { get; set; }

            public string Area { get; set; }

            // 类型
            public string Eqtype { get; set; }
            
            // 编码
            public string Code { get; set; }
            
            // 侧面
            public string Side { get; set; }

            // 字典键
            internal string GenKey() => string.Join("\t", new string[] { Store ?? "", Factory ?? "", Area ?? "", Eqtype ?? "", Code ?? "", Side ?? "" });

            // 解析侧面
            internal void SetSide()
            {
                // Splits a "code#side" value only when no side is stored and '#' is not the first
                // character; e.g. "L01#A" becomes Code "L01" and Side "A", and any text after a
                // second '#' is dropped. EveryDevice calls this before GenKey, so a split code and
                // an explicit side produce the same key.
                if (Side.IsEmpty() && Code.NotEmpty() && Code.IndexOf("#") > 0)
                {
                    var spt = Code.Split('#');
                    Code = spt[0];
                    Side = spt[1];
                }
            }
        }

        #endregion

        #region DeviceStatusDuration

        // 设备状态持续时长
        class DeviceStatusDuration
        {
            // 基地（短名称，可以在服务设置里面修改）
            public string Profile { get; set; }

            // 工厂（调查表頭显示的工厂长名称）
            public string FactoryAlias { get; set; }
            
            // 起始 LUCID
            public long Begin { get; set; }

            // 终止 LUCID
            public long End { get; set; }

            // 数据表名
            public string Store { get; set; }

            // 编码
            public string Code { get; set; }
            
            // 侧面
            public string Side { get; set; }

            // 类型
            public string Type { get; set; }

            // 类型标题
            public string TypeCaption { get; set; }

            // 发行点 ID
            public string WksId { get; set; }
            /// <summary>
            /// Stays null until QueryDSD matches a workstation, and it reflects QueryDSD trimming a
            /// 上层/下层 suffix from the shared Workstation object.
            /// </summary>
            public string WksDesc { get => Wks?.wks_desc; }
            // 表格中只列出 WksDesc。
            [Hidden]
            public Workstation Wks { get; set; }

            // 区域编码
            public string AreaCode { get; set; }

            // 区域名称
            public string AreaDesc { get; set; }

            // 工序编号
            public string LineId { get; set; }

            // 工序简称
            public string LineDesc { get; set; }

            // 状态 0 的持续时长（单位：秒）
            public double Status0 { get; set; }

            // 状态 1 的持续时长（单位：秒）
            public double Status1 { get; set; }

            // 状态 2 的持续时长（单位：秒）
            public double Status2 { get; set; }

            // 状态 3 的持续时长（单位：秒）
            public double Status3 { get; set; }

            // 状态 4 的持续时长（单位：秒）
            public double Status4 { get; set; }

            // 状态 5 的持续时长（单位：秒）
            public double Status5 { get; set; }

            // 时间跨度（单位：秒）
            public double Total { get => (this.End - this.Begin) / 1000.0; }

            // 开机率
            public double RunningRate { get => Total <= 0 ? 0 : Status1 / Total; }
            /// <summary>
            /// Total converts the millisecond span to seconds; e.g. Begin 0 and End 3,600,000 give
            /// 3600 s, and Status1 = 1800 gives RunningRate 0.5 and the text "50%", rounded to two
            /// decimals before '%' is appended.
            /// </summary>
            public string RunningRatePercent { get => Math.Round(RunningRate * 100, 2) + "%"; }

            // 故障率
            public double FaultRate { get => Total <= 0 ? 0 : Math.Min(Status3 / Total, 1); }
            /// <summary>
            /// Capped at 1, so status-3 time that exceeds the span still shows at most "100%".
            /// </summary>
            public string FaultRatePercent { get => Math.Round(FaultRate * 100, 2) + "%"; }
        }

        #endregion

        #region Condition

        /// <summary>
        /// Report filter read by Standard. Begin and End are text for ClockUtility.Parse, and an
        /// empty Areas, Lines or DeviceType turns off that filter.
        /// </summary>
        class Condition
        {
            public string Begin { get; set; }
            public string End { get; set; }
            public string[] Profiles { get; set; }
            public string Profile { get; set; }
            public string[] Areas { get; set; }
            public string[] Lines { get; set; }
            public string DeviceType { get; set; }
        }

        #endregion

        /// <summary>
        /// The first lambda gives the profile list, joining Profiles with commas when it is
        /// non-empty and otherwise using Profile. The second runs Query for a base, and the third
        /// connects to the base's Poly database or yields null when the base has no PolyDB.
        /// </summary>
        public override string Execute() => this.Standard<Condition, DeviceStatusDuration>(x => x.Profiles.IsEmpty() ? x.Profile : string.Join(",", x.Profiles), (db, x, f) => Query(f, db, x), f => f.PolyDB.IsEmpty() ? null : Poly.GetSource(f.PolyDB).Connect());

        // 一个基地在条件时段内的设备状态持续时间，按条件的区域、工序和设备类型筛选。
        DeviceStatusDuration[] Query(Factory factory, Apewer.Source.IDbClient mesFactory, Condition condition)
        {
            // If either bound fails to parse, this base returns no rows rather than throwing.
            var begin = ClockUtility.Parse(condition.Begin);
            var end = ClockUtility.Parse(condition.End);
            if (begin == null || end == null)
                return new DeviceStatusDuration[0];
            // The stamps are compared with _begin/_end in device_status, and Total later divides
            // their difference by 1000 to get seconds.
            var durations = QueryDSD(factory, mesFactory, begin.Value.Stamp(), end.Value.Stamp());
            foreach (var dur in durations)
            {
                // Profile and alias are per base and the same on every row; QueryDSD does not fill
                // them.
                dur.Profile = factory.Profile;
                dur.FactoryAlias = factory.Alias;
            }
            // Each filter applies only when its condition is non-empty; e.g. Areas ["1"] with
            // empty Lines and DeviceType keeps every line and type in area 1.
            return durations.FindAll(x => (condition.Areas.IsEmpty() || condition.Areas.Contains(x.AreaCode))
                && (condition.Lines.IsEmpty() || condition.Lines.Contains(x.LineId))
                && (condition.DeviceType.IsEmpty() || x.Type == condition.DeviceType));
        }
        
        DeviceStatusDuration[] QueryDSD(Factory factory, Apewer.Source.IDbClient mesFactory, long begin, long end)
		{
            // An empty or reversed window returns nothing before any database work.
            if (begin >= end)
				return new DeviceStatusDuration[0];

            var mesReport = new One.MesFactory.Service(mesFactory);
			var stamp = DateTime.Now;

            // 段时间内的设备状态持续时间
            var devs = EveryDevice(mesFactory, begin, end, 6);
            // Six slots map to Status0..Status5; no matching device rows means no output for this
            // base.
            if (devs.IsEmpty() == true)
				return new DeviceStatusDuration[0];
			
            // 设备类型
            var types = new Apewer.TextSet(false);
            // Captions start with the Laminator entry. DeviceType rows with a non-empty Code
            // override it, and a missing Caption falls back to the code. Later steps test these
            // captions for 层压机 and VID.
            types["Laminator"] = "层压机";
			foreach (var dt in mesFactory.List<DeviceType>(1))
			{
				if(dt.Code.NotEmpty() == false)
					continue;
				if (dt.Caption.IsEmpty() == false)
					types[dt.Code] = dt.Caption;
				else
					types[dt.Code] = dt.Code;
			}

            // 一个设备的值转为类
            var durations = devs.Select(x => new DeviceStatusDuration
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
			}).
            ToArray();

			// 设备状态数据补充工序信息
			using (var command = mesFactory.Query("select * from workstation where _flag = 1"))
			{
				// A failed workstation query throws SqlException, which aborts this base.
				if (command.Success == false)
					throw new One.SqlException(command, null);
				var arrayOfWorkstation = command.Fill<Workstation>();
                // Each duration takes the first workstation whose wks_id equals its device Code.
                // Durations with an empty Code, or with no match, keep Wks null and are dropped by
                // the next filter.
                foreach (var dur in durations)
                {
                    if (dur.Code.IsEmpty())
                        continue;
                    foreach (var wks in arrayOfWorkstation)
                    {
                        if (wks == null)
                            continue;
                        if (dur.Code == wks.wks_id)
						{
							// The same Workstation object is shared by every duration that matches
							// it, so the suffix trim further down affects all of them.
							dur.Wks = wks;
							dur.AreaCode = wks.area_code;								// 工序表的区域
							dur.AreaDesc = wks.area_desc;                               // 工序表的区域
							dur.LineId = wks.line_id;                                   // 工序表的工艺
							dur.LineDesc = wks.line_desc;                               // 工序表的工艺
                            break;
						}
                    }
                }
            }
            // 只需要设备状态中设备
            durations = durations.FindAll(x => x.Wks != null);

            // 只需要各生产环节
            durations = durations.FindAll(x => x.Store.In("GalvevexSCADA", "EAP"));

            // 过滤层压机不需要的数据
            durations = durations.FindAll(x => x.Wks == null || (x.Wks.wks_desc.Contains("层压机") == false || (x.Wks.wks_desc.Contains("层压机") == true && x.Side != "2")));

            // 数据库没有侧面设置，从工序名称中判断
            foreach (var dur in durations)
            {
                // Laminator devices with no side get one from a trailing 上层 or 下层 in the
                // workstation description, and those two characters are cut off; e.g. "层压机01上层"
                // gives Side "上层" and description "层压机01". The Side "2" filter above runs before
                // this step, so these derived sides never reach it.
                if (dur.TypeCaption.Contains("层压机") && dur.Wks != null && dur.Side.IsEmpty())
                {
                    var wksDesc = dur.Wks.wks_desc;
                    if (wksDesc.EndsWith("上层"))
                    {
                        dur.Side = "上层";
                        dur.Wks.wks_desc = wksDesc.Left(wksDesc.Length - 2);
                    }
                    else if (dur.Wks.wks_desc.EndsWith("下层"))
                    {
                        dur.Side = "下层";
                        dur.Wks.wks_desc = wksDesc.Left(wksDesc.Length - 2);
                    }
                }
            }

            // 去掉不需要的设备类型
            durations = durations.Where(x => x.TypeCaption != "VID").ToArray();

            // 排序数据
            durations.Sort(
                    (a, b) => a.AreaCode.IsEmpty() == true ? (b.AreaCode.IsEmpty() == true ? 0 : 1) : (b.AreaCode.IsEmpty() == true ? -1 : a.AreaCode.CompareTo(b.AreaCode))
                );

            // 不同基地数据库特殊处理
            foreach (var aa in durations)
            {
                // Per-base overrides keyed by the profile map area codes to fixed workshop names
                // and replace laminator captions. Profiles or area codes that match no case keep
                // the values taken from the workstation.
                var supplier = factory.Profile;
                switch (supplier)
                {
                    case "telratra":
                        // Removes every "0部" through "9部" from the line description; e.g. "3部层压"
                        // becomes "层压".
                        if (aa.LineDesc.NotEmpty())
                            for (var i = 0; i < 10; i++)    //去除工序描述中的X部前缀
                                aa.LineDesc = aa.LineDesc.Replace($"{i}部", "");

                        switch (aa.AreaCode)
                        {
                            case "1":
                                aa.AreaDesc = "组件一车间";
                                if (aa.Type == "Laminator")
                                    aa.TypeCaption = "申科层压机";
                                break;
                            case "2":
                                aa.AreaDesc = "组件二车间";
                                if (aa.Type == "Laminator")
                                    aa.TypeCaption = "金辰层压机";
                                break;
                            case "3":
                                aa.AreaDesc = "组件三车间";
                                if (aa.Type == "Laminator")
                                    aa.TypeCaption = "金辰层压机";
                                break;
                        }
                        break;
                    case "tordedor":
                        switch (aa.AreaCode)
                        {
                            case "1":
                                aa.AreaDesc = "组件一车间";
                                if (aa.Type == "Laminator")
                                    aa.TypeCaption = "金辰层压机";
                                break;
                            case "2":
                                aa.AreaDesc = "组件二车间";
                                if (aa.Type == "Laminator")
                                    aa.TypeCaption = "金辰层压机";
                                break;
                        }
                        break;
                    // 仅组件一车间
                    // 接线盒焊接设备为库瑞奇焊盒机
                    // 层压设备为金辰层压机
                    case "蠡县英利":

                        // For this profile only area "1" is renamed, and the junction-box welding
                        // caption is replaced as well.
                        if (aa.AreaCode =="1")
                        {
                            aa.AreaDesc = "组件一车间";
                            if (aa.Type == "Laminator")
                                aa.TypeCaption = "金辰层压机";
                            if (aa.TypeCaption == "接线盒焊接机")
                                aa.TypeCaption = "库瑞奇焊盒机";
                        }
                        break;
                }
            }

            // Rows come back ordered by AreaCode, with rows that have no AreaCode last.
            return durations;
        }

        /// <summary>
        /// 统计每个生产环节设备类型的状态持续时间。
        /// </summary>
        /// <param name="mesReport">包含设备状态数据的连接</param>
        /// <param name="begin">起始 LUCID</param>
        /// <param name="end">终止 LUCID</param>
        /// <param name="types">状态类型的数量。</param>
        private static System.Tuple<Device, double[]>[] EveryDevice(Apewer.Source.IDbClient mesReport, long begin, long end, int types = 6)
        {
            // 无效的参数
            if (mesReport == null)
                throw new ArgumentNullException("mesReport", "数据库 mes_report 的客户端无效。");
            // A negative count throws and zero returns an empty array, so the long[types] buffers
            // below always have at least one slot.
            if (types < 0)
                throw new ArgumentOutOfRangeException("types", "状态类型的数量不能为负数。");
            if (types < 1)
                return new Tuple<Device, double[]>[0];

            // 计时
            DateTime.Now.Stamp();

            // 查询的范围
            long range_begin = begin;
            long range_end = end;
            // Open rows (_end = 0) that started before the window are included only if they began
            // within the 7 days before it. The other clauses pick rows that start in the window,
            // end in it or span it.
            long range_earlest_zero = begin - (168 * 60 * 60 * 1000L);	// 168 小时  = 7 天

            // SQL 命令
            // 1. 第一个筛选区间，起始时间或终止时间或起始、终止时间在范围内的
            // 2. 第二个筛选区间，起始时间小于起始时间，终止时间大于起始时间但是小于终止时间的
            // 3. 第三个筛选区间，起始时间小于起始时间，终止时间大于终止时间的
            string command = $@"
select _eqtype, _factory, _area, _store, _code, _side, _status, _begin, _end -- , _begin_lucid, _end_lucid
from device_status
where (_begin >= {range_begin} and _begin < {range_end}) or (_end > {range_begin} and _end <= {range_end}) or (_begin <= {range_begin} and _end >= {range_end}) or (_end = 0 and _begin < {range_begin} and _begin >= {range_earlest_zero})
order by _eqtype, _code, _side
";

            // 字典的键是设备键，值是每个状态下的持续时间
            var dictOfDevice = new Dictionary<string, Device>();
            // Both dictionaries use the GenKey string. The first Device read for a key is kept,
            // and its long[] collects milliseconds per status code.
            var dicOfDuration = new Dictionary<string, long[]>();

            // 查询数据库并统计持续时间
            using (var rows = mesReport.Query(command))
            {
                if (rows.Success == false)
                    throw new One.SqlException(rows, null);
                int count = rows.Rows;
                for (int i = 0; i < count; i++)
                {
                    var device = new Device();
                    device.Store = rows.Text(i, "_store");
                    device.Factory = rows.Text(i, "_factory");
                    device.Area = rows.Text(i, "_area");
                    device.Eqtype = rows.Text(i, "_eqtype");
                    device.Code = rows.Text(i, "_code");
                    device.Side = rows.Text(i, "_side");
                    device.SetSide();
                    string key = device.GenKey();
                    int status = rows.Int32(i, "_status");
                    long device_begin = rows.Int64(i, "_begin");
                    long device_end = rows.Int64(i, "_end");
                    // A zero begin counts from the window start, and a zero end means the status
                    // is still open and is counted up to the window end.
                    if(device_begin == 0)
                    {
                        device_begin = range_begin;
                    }
                    if(device_end == 0)
                    {
                        device_end = range_end;
                    }

                    // 查询区间要大于等于状态时间区间
                    if (device_begin < range_begin)
                        device_begin = range_begin;
                    // Clips to the window; e.g. window 1000–5000 and a row 500–0 count as
                    // 1000–5000, so 4000 ms.
                    if (device_end > range_end)
                        device_end = range_end;

                    // Status codes outside 0..types-1 are skipped. Zero-length intervals pass the
                    // test, so a device can appear with all-zero totals.
                    if (device_begin <= device_end && status >= 0 && status < types)
                    {
                        // 设备对象
                        Device device_key = null;

                        // 其他状态的持续时间
                        long[] other_dura = null;
                        if (dictOfDevice.ContainsKey(key))
                        {
                            device_key = dictOfDevice[key];
                            other_dura = dicOfDuration[key];
                        }
                        else
                        {
                            device_key = device;
                            other_dura = new long[types];
                            dictOfDevice.Add(key, device_key);
                            dicOfDuration.Add(key, other_dura);
                        }

                        // Repeated intervals with the same key and status add up, so one device's
                        // totals span all its rows.
                        other_dura[status] += device_end - device_begin;
                    }
                }
            }

            // 转为数组并补零
            var results = new List<Tuple<Device, double[]>>(dictOfDevice.Count);
            // Milliseconds become seconds, e.g. 4000 becomes 4.0. Statuses never seen stay 0
            // because each array has exactly `types` entries.
            foreach (var kv in dictOfDevice)
            {
                string key = kv.Key;
                var device = kv.Value;
                long[] other_dura = dicOfDuration[key];
                var double_dura = new double[other_dura.Length];
                for (int i = 0; i < other_dura.Length; i++)
                {
                    double_dura[i] = other_dura[i] / 1000.0;	// 转换为秒
                }
                results.Add(new Tuple<Device, double[]>(device, double_dura));
            }
            return results.ToArray();
		}
	}
}
