/*
 * Once a day's window has closed, this code records each device's status durations in the kanban
 * utilization table. Windows run from 08:00 to 08:00 the next day. The constructor runs on every
 * cron tick but skips work when the current minute, cut to 16 characters of Lucid text, equals the
 * static Latest. Latest is set only after every factory has been processed. SyncFactory reads the
 * report database of three named profiles. It then walks back day by day, inserting one row per
 * device per day until it reaches a day already saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using MesFactory = One.MesFactory;
using Logger = Apewer.Logger;
using Service = One.MesGroup.Poly.Service;
using Device = One.MesReport.Device.Service.Device;

namespace One.MesGroup.Cron
{
    [Cron(60)]
    public class 设备数据同步
    {

        // 同步时间
        private const int hour = 8, minute = 0;
        /// <summary>
        /// Static, so the once-per-minute guard holds across every instance the scheduler creates;
        /// an exception before the end leaves it unchanged and the next tick retries.
        /// </summary>
        private static string Latest;

        private DateTime now = DateTime.Now;

        public 设备数据同步()
        {
            now = DateTime.Now;
            // 计算「年月日时分」作为参数：
            var lucid = now.Lucid(true, true, true, true).Substring(0, 16);
            // 判断是否已计算：
            if (lucid == Latest) return;

            using (var poly = new Service())
            {
                foreach (Factory factory in poly.ListFactory()) SyncFactory(poly, factory);
            }

            Latest = lucid;
        }

        private void SyncFactory(Service poly, Factory factory)
        {
            if (factory.ReportDB.IsEmpty()) return;
            string profile = factory.Profile;
            if (profile != "telratra" && profile != "蠡县英利" && profile != "alralor") return;
            if (factory.ReportDB.IsEmpty()) return;
            Logger.Write(this, profile, "开始读取报表库。");
            var reportSource = poly.GetSource(factory.ReportDB);
            if (!reportSource) return;
            // The saved start times come from poly.Dao, not from the report client opened here, so
            // both databases must be reachable.
            using (var client = reportSource.Connect())
            {
                // 读取了已经保存的时间。
                List<string> savedLucids = poly.Dao.Source.Column("select distinct _start_time from _utilization_kanban where _flag = 1 and _factory = '" + profile.Replace("'", "''") + "'", true).ToList();
                // Example: at 07:30 on the 9th, dayCount 1 gives 8th 08:00 to 9th 08:00, which is
                // skipped because end is past now. dayCount 2 gives 7th to 8th and is processed.
                // At most nine days back are examined.
                for (int dayCount = 1; dayCount < 10; dayCount++)
                {
                    // 开始和结束时间结构严格，否则第二天 0 点的状态数据不是完整数据。
                    DateTime begin = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0).AddDays(0 - dayCount);
                    DateTime end = begin.AddDays(1);
                    if (end >= now) continue;
                    // This text must match the format written to starttime below, otherwise the
                    // break never fires and saved days are inserted again.
                    string lucid = begin.Lucid(true, true, true, false);
                    if (savedLucids.Contains(lucid)) break;
                    Logger.Write(this, profile, "准备更新。", lucid);
                    // 查询每台机台，在这一时间要出现的六种状态的时间。
                    foreach (Tuple<Device, double[]> device in Device.StatusDuration(client, begin, end, 6))
                    {
                        // 底层数据中，单台机台的编号可能存在左右面置分层的情况（STE04#L、STE04#R）。
                        string name = device.Item1.Code;
                        if (device.Item1.Side.NotEmpty()) name = TextUtility.Merge(name, "#", device.Item1.Side);
                        // Despite its name, this record is inserted, not deleted.
                        EquipmentUtilization delete = new EquipmentUtilization();
                        delete.code = name;
                        delete.EquName = name;
                        delete.equType = Device.ExplainType(device.Item1.Eqtype);
                        delete.factory = profile;
                        delete.factoryKey = factory.Key;
                        delete.starttime = begin.Lucid(true, true, true, false);
                        delete.endtime = end.Lucid(true, true, true, false);
                        double[] status = device.Item2;
                        // Indexes 0 to 5 of the duration array map in order to init, run, pm,
                        // down, stop and idle. Convert.ToInt64 rounds each double to the nearest
                        // integer.
                        delete.initTime = Convert.ToInt64(status[0]);
                        delete.runTime = Convert.ToInt64(status[1]);
                        delete.pmTime = Convert.ToInt64(status[2]);
                        delete.downTime = Convert.ToInt64(status[3]);
                        delete.stopTime = Convert.ToInt64(status[4]);
                        delete.idleTime = Convert.ToInt64(status[5]);
                        // A failed insert is logged and the loop moves on, so one device's error
                        // does not stop the others.
                        string message = poly.Dao.Insert(delete, true);
                        if (message.IsEmpty()) Logger.Write(this, profile, "已保存【" + name + "】。", lucid);
                        else Logger.Write(this, profile, "保存【" + name + "】失败。", lucid, message);
                    }
                }
            }
        }
    }
}
