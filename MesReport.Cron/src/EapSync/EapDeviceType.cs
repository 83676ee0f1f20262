/*
 * Copies EAP device types into the report database's DeviceType records during construction, under
 * Cron(60). Fetch reads every devicetype row from EAP and keeps those with an id of at least 1 and
 * a non-empty code and caption. Save then loads the stored types whose Source is EAP and matches
 * each fetched row by Code. It inserts the ones not found and updates the ID, Caption and Company
 * of the rest. Counts of successful inserts and updates are logged at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;

namespace One.MesReport.Cron.EapSync
{
    [Cron(60)]
    public class EapDeviceType
    {

        const string Store = "EAP";

        public EapDeviceType()
        {
            using (var report = OneSources.MesReport(false))
            {
                if (report == null) return;
                using (var eap = OneSources.EAP(false))
                {
                    if (eap == null) return;
                    // A failed EAP query throws SqlException, which is not caught here.
                    var fetched = Fetch(eap);
                    Save(report, fetched);
                }
            }
        }


        /// <summary>从 EAP-Reader 中获取设备类型。</summary>
        Tuple<long, string, string, string>[] Fetch(IDbClient eap)
        {
            if (Program.CronBreaking) return null;

            var list = new List<Tuple<long, string, string, string>>();
            using (var query = eap.Query("select id, code, caption, company from devicetype"))
            {
                if (!query.Success) throw new SqlException(query);

                var rows = query.Rows;
                for (int i = 0; i < rows; i++)
                {
                    var id = query.Int64(i, "id");
                    var code = query.Text(i, "code");
                    var caption = query.Text(i, "caption");
                    var company = query.Text(i, "company");
                    if (id >= 1 && !code.IsEmpty() && !caption.IsEmpty()) list.Add(new Tuple<long, string, string, string>(id, code, caption, company));
                }
            }
            return list.ToArray();
        }


        void Save(IDbClient report, Tuple<long, string, string, string>[] tuples)
        {
            if (Program.CronBreaking) return;
            if (tuples.IsEmpty()) return;

            var saved = report.List<DeviceType>(1);
            // Only EAP-sourced types are matched, so a type with the same code from another source
            // is left alone and a separate EAP record is inserted.
            saved = saved.FindAll(x => x.Source == Store);

            int addedOk = 0;
            int updatedOk = 0;
            foreach (var tuple in tuples)
            {
                if (Program.CronBreaking) break;

                // Code is the match key; on update, the stored ID is overwritten with the EAP id.
                var item = saved.Find(x => x.Code == tuple.Item2);
                if (item == null)
                {
                    item = new DeviceType();
                    item.Source = Store;
                    item.ID = tuple.Item1;
                    item.Code = tuple.Item2;
                    item.Caption = tuple.Item3;
                    item.Company = tuple.Item4;
                    var added = report.Insert(item, null, true);
                    // Insert and Update return error text, which is empty on success.
                    if (added.IsEmpty()) addedOk++;
                    else Logger.Write(this, $"新增设备类型 {item.Code} 失败。", added);
                }
                else
                {
                    item.ID = tuple.Item1;
                    item.Caption = tuple.Item3;
                    item.Company = tuple.Item4;
                    var updated = report.Update(item, null, true);
                    if (updated.IsEmpty()) updatedOk++;
                    else Logger.Write(this, $"更新设备类型 {item.Code} 失败。", updated);
                }
            }

            Logger.Write(this, $"已保存设备类型，新增 {addedOk} 种，更新 {updatedOk} 种");
        }


    }

}
