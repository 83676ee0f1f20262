/*
 * Fills device_status_hourly with one row per device per completed clock hour, taken from
 * device_status in each factory's poly database. Source and destination are the same client.
 * Hourly resumes one hour before the latest saved _begin, so the last saved hour is computed
 * again. With no saved rows it starts at the earliest status hour. It then advances hour by hour
 * until the next window would end in the future. Each hour's rows are inserted under a shared
 * batch stamp, and older batches for that profile and hour are deleted in one transaction.
 * CronAttribute.Breaking is checked between factories and between hours so a stop request ends the
 * run early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using Logger = Apewer.Logger;
using Device = One.MesReport.Device.Service.Device;
using One.MesFactory;
using Service = One.MesGroup.Poly.Service;

namespace One.MesGroup.Cron
{
    [Cron(60)]
    public class 设备状态时长
    {
        private List<string> Initialized = new List<string>();

        public 设备状态时长()
        {
            Hourly();
        }

        private void Hourly()
        {
            using (var poly = new Service())
            {
                foreach (var factory in poly.ListFactory())
                {
                    if (CronAttribute.Breaking) return;
                    var source = poly.GetSource(factory.PolyDB);
                    if (!source) continue;
                    using (var client = source.Connect())
                    {
                        // An exception is logged with the factory's profile, and the loop
                        // continues with the next factory.
                        try
                        {
                            Hourly(factory.Profile, client, client);
                        }
                        catch (Exception E)
                        {
                            Logger.Write(this, factory.Profile, E.GetType().Name, E.Message);
                        }
                    }
                }
            }
        }

        private void Hourly(string profile, IDbClient src, IDbClient dst)
        {
            long stamp = dst.Query("select max(_begin) from device_status_hourly", null).Int64();
            // Stamps are millisecond values. Stepping back one hour means the last stored hour is
            // always rebuilt, which picks up data that arrived after it was first saved.
            if (stamp > 0L) stamp = stamp.DateTime().AddHours(-1).Stamp();
            else
            {
                stamp = src.Query("select min(_begin) from device_status", null).Int64();
                if (stamp < 1L) return;
                DateTime time = stamp.DateTime();
                // Floors the earliest status time to the whole hour, for example 09:47:12 becomes
                // 09:00:00.
                time = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, 0);
                stamp = time.Stamp();
            }
            while (true)
            {
                if (CronAttribute.Breaking) return;
                long stampEnd = stamp + 3600000L;
                // Example: latest saved _begin is 10:00 and now is 12:20, so the start is 09:00.
                // Windows 09–10, 10–11 and 11–12 are processed, and 12–13 stops the loop.
                if (stampEnd > DateTime.Now.Stamp()) break;
                int inserted = Hourly(profile, src, dst, stamp, stampEnd);
                if (inserted > 0) Logger.Write(this, profile, string.Format("Saved {0} rows", inserted));
                stamp = stampEnd;
            }
        }

        private int Hourly(string profile, IDbClient src, IDbClient dst, long begin, long end)
        {
            DateTime beginTime = begin.DateTime();
            DateTime endTime = end.DateTime();
            Tuple<Device, double[]>[] items = Device.StatusDuration(src, beginTime, endTime, 6);
            int count = items.Length;
            // With no devices in the window nothing is written, and any earlier rows for that hour
            // stay in place.
            if (count < 1) return 0;
            var list = new List<DeviceStatusHourly>(count);
            // One stamp shared by every row of this run; the delete below keeps only rows carrying
            // it.
            var batch = DateTime.Now.Stamp();
            foreach (var item in items)
            {
                var db = new DeviceStatusHourly();
                db.Profile = profile ?? "";
                db.Batch = batch;
                db.Begin = begin;
                db.End = end;
                db.Lucid = begin.DateTime().Lucid(true, true, true, true);
                db.Store = item.Item1.Store;
                db.Code = item.Item1.Code;
                db.Side = item.Item1.Side;
                db.Type = item.Item1.Eqtype;


                db.Status0 = item.Item2[0];//初始化
                db.Status1 = item.Item2[1];//生产
                db.Status2 = item.Item2[2];//保养
                db.Status3 = item.Item2[3];//故障
                db.Status4 = item.Item2[4];//等待
                db.Status5 = item.Item2[5];//空闲

                // Running and Fault repeat Status1 and Status3, and Total is the sum of all six
                // durations.
                db.Running = db.Status1;
                db.Fault = db.Status3;
                db.Total = item.Item2.Sum();

                list.Add(db);
            }
            // Inserts run first, and the delete of other batches for the same profile and hour
            // runs after them. Any failure is reported by throwing out of the delegate.
            SourceUtility.InTransaction(dst, () =>
            {
                string message;
                foreach (var item in list)
                {
                    message = dst.Insert(item, null, true);
                    if (message.NotEmpty())
                    {
                        Logger.Write(this, profile, "Insert", message);
                        throw new SqlException(profile + " | Insert | " + message, null);
                    }
                }
                string sqlDelete = string.Format("delete device_status_hourly where _profile = '{0}' and _begin = {1} and batch <> {2}", (profile ?? "").Replace("'", "''"), begin, batch);
                var execDelete = dst.Execute(sqlDelete, null, false);
                if (!execDelete.Success)
                {
                    string message1 = execDelete.Message;
                    if (message1.IsEmpty()) message1 = string.Format("删除旧记录失败，batch = {0}。", batch);
                    message1 = profile + " | Delete | " + message1;
                    throw new SqlException(message1, null);
                }
            });
            // This is the device count, which equals the rows inserted, because a failed insert
            // throws instead of returning.
            return count;
        }
    }
}
