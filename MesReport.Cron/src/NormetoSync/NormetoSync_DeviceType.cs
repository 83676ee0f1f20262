/*
 * Copies equipment types from the GalvevexSCADA database into the MES Report device_type table,
 * and all of the work runs in the constructor. The constructor opens both sources with the
 * non-throwing option, stops if either is missing or the cron is breaking, then calls Fetch and
 * passes its rows to Save. Save keys each record by the MD5 of its code and updates rows whose key
 * already exists with _flag = 1, inserting the rest.
 */
using System;
using One.GalvevexSCADA;
using Apewer;
using System.Linq;
using Apewer.Source;

namespace One.MesReport.Cron.NormetoSync
{
    [Cron(60)]
    public class 设备类型
    {
        public 设备类型()
        {

            using (var mes = OneSources.GalvevexScada(false))
            {
                if (mes == null) return; // MES 数据库没有配置，不执行操作。

                if (Program.CronBreaking) return;

                using (var report = OneSources.MesReport(false))
                {
                    if (report == null) return; // Report 数据库没有配置，不执行操作。

                    {
                        // 获取设备类型信息。
                        var eqtypes = this.Fetch();

                        // 将获取到的数据保存到 MES Report 中。
                        Save(eqtypes);
                    }
                }
            }

        }

        private FMM_EquipmentType[] Fetch()
        {
            if (!OneProgram.ContainsSource("GalvevexSCADA")) return null;
            using (var client = OneSources.GalvevexScada(true))
            using (var query = client.Query("select * from FMM_EquipmentType"))
            {
                // A failed query throws out of Fetch and so out of the constructor, and nothing is
                // saved.
                if (!query.Success) throw new SqlException(query);
                return query.Fill<FMM_EquipmentType>();
            }
        }

        private void Save(FMM_EquipmentType[] records)
        {
            if (Program.CronBreaking) return;
            if (records.IsEmpty()) return;

            // 把 MES 设备类型信息转换成 MES_Report 设备类型信息。
            var source = records.Select(x => new DeviceType
            {
                Key = x.Code.MD5(),
                Source = "FMM_EquipmentType",
                Caption = x.Name,
                ID = x.Id,
                Code = x.Code,
            }).ToArray();

            using (var mes = OneSources.MesReport(true))
            {
                // Only keys of rows with _flag = 1 count as existing, so a code whose row has
                // another flag is inserted as a new row.
                var existed = mes.Column("select _key from device_type where _flag = 1", true).ToList();
                var inserted = 0;
                var changed = 0;
                foreach (var s in source)
                {
                    // Breaking stops the loop part way, and the summary below is still written.
                    if (Program.CronBreaking) break;

                    if (existed.Contains(s.Key))
                    {
                        var res = mes.Update(s); // 数据库中已有此记录，更新此一行。
                        // Update and Insert return an error text, and an empty result means
                        // success; a failure is logged and the loop goes on with the next record.
                        if (res.IsEmpty()) changed++;
                        else Logger.Write(this, "更新设备类型记录失败。", res, s.Caption, s.ID, s.Code);
                    }
                    else
                    {
                        var res = mes.Insert(s); // 数据库中没有此记录，新建一行。
                        if (res.IsEmpty()) inserted++;
                        else Logger.Write(this, "新增设备类型记录失败。", res, s.Caption, s.ID, s.Code);
                    }
                }
                // The first number is the count of converted records, not of successful writes;
                // for example, 10 records with 7 inserts and 2 updates report 10, 7 and 2.
                Logger.Write(this, $"已保存 {source.Length} 行记录，新增 {inserted} 行，更新 {changed} 行。");
            }
        }
    }
}
