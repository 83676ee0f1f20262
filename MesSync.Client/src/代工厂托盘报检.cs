/*
 * Copies pallet inspection records from the MES database to a remote service and writes audit
 * results back. The constructor's loop gets the latest synced creation time from the service and
 * selects up to 1000 check numbers created at or after it. If the batch ends on a new number,
 * Fetch loads their headers and pallet details and the loop saves them, repeating until a batch
 * brings nothing new. Then Processed pulls audit statuses from the service, updates both MES
 * tables, and moves the remote sync time forward only when every row updated. The static
 * LastPallet carries the progress marker between loop passes.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace One.MesSync
{
    public class 代工厂托盘报检 : Base
    {
        /// <summary>
        /// Caps both the number of check numbers read per pass and the header query in Fetch, so
        /// one pass handles at most 1000 inspections.
        /// </summary>
        const int Limit = 1000;

        /// <summary>
        /// Last check number of the most recently saved batch. It is static, so every instance
        /// shares it, and it is null until the first save.
        /// </summary>
        static string LastPallet;

        public 代工厂托盘报检()
        {
            Connect(() =>
            {
                while (true)
                {
                    // Checked before any remote call and again before the audit write-back, so a
                    // shutdown request stops the loop between steps.
                    if (Program.Breaking) return;

                    var factory = Api.Poly.GetPalletCheckMaxTime();

                    //线程会任务中进行工厂profile的匹配过滤，所以这里就不过滤了

                    var max = factory.DateTime();

                    var pallets = PackPallets(max);
                    if (HasNewPallets(pallets))
                    {
                        Logger.Write(this, $"已找到 {pallets.Length} 个新增加的数据。");
                        var list = Fetch(pallets);
                        Api.Poly.SaveCheckPallet(list);
                        // Remembering the batch's last number lets HasNewPallets tell when the
                        // inclusive time query returns only rows that were already saved.
                        LastPallet = pallets[pallets.Length - 1];
                        // Loops straight back so another batch is read before audits are
                        // processed.
                        continue;
                    }

                    if (Program.Breaking) return;

                    var process_qty = Processed();

                    // Processed returns 0 in every path, so the loop ends after the first audit
                    // write-back.
                    if (process_qty < 1)
                    {
                        break;
                    }

                }
            });

        }

        /// <summary>
        /// Doubles single quotes so values can sit inside the quoted SQL literals built below. Null
        /// passes through as null.
        /// </summary>
        static string Escape(string text) => text?.Replace("'", "''");

        bool HasNewPallets(string[] pallets)
        {
            if (pallets is null) return false;
            if (pallets.Length < 1) return false;
            // The time query is inclusive (>=), so when nothing newer exists, the batch ends
            // again with the last number saved. A repeated last number means no progress.
            if (pallets[pallets.Length - 1] == LastPallet) return false;
            return true;
        }

        string[] PackPallets(DateTime dt)
        {
            var sql = $@"
select top {Limit} check_nbr
from pallets_check
where  create_date >= '{dt.Lucid(true, true, true, true)}'
order by create_date
";
            // Rows come oldest first, so the last element is the newest check in the batch.
            return MesDB.Column(sql);
        }


        int Processed()
        {
            var request = Json.DeserializeObject<One.MesFactory.PackCheckRequest>(Api.Poly.GetPalletCheck());

            var checks = request.checks;

            StringBuilder command = new StringBuilder();
            StringBuilder command1 = new StringBuilder();
            foreach (var check in checks)
            {
                command.Append("update mes_main.dbo.pallets_check set check_status='" + Escape(Convert.ToString(check.audit_status)) + "'" + " ");
                command.Append(" where check_nbr = '" + Escape(check.check_nbr) + "';");
            }

            var details = request.details;
            foreach (var detail in details)
            {
                command1.Append("update mes_main.dbo.pack_pallets set check_status='" + Escape(Convert.ToString(detail.audit_status)) + "'" + " ");
                command1.Append(" where pallet_nbr = '" + Escape(detail.pack_pallet) + "' and check_nbr = '" + Escape(detail.check_nbr) + "';");
            }

            // Detail rows are updated before the check headers. Both results are kept so the check
            // below can compare each with its input count.
            var cm_detail = MesDB.Execute(command1.ToString());

            var cm_pallet = MesDB.Execute(command.ToString());

            // The sync time advances only when both statements succeed and the affected rows equal
            // the counts sent. For example, 3 checks and 5 details need exactly 3 and 5 rows. Any
            // shortfall is logged and the time is left unchanged.
            if (cm_detail.Success && cm_detail.Rows == details.Count && cm_pallet.Success && cm_pallet.Rows == checks.Count)
            {
                Api.Poly.SetFactoryVariable("SyncCheckPalletTime", checks.Max(c => c.audit_time).ToString());
            }
            else
            {
                Logger.Write(this, "更新审核数据(" + cm_detail.Rows + "/" + details.Count + ")" + "(" + cm_pallet.Rows + "/" + checks.Count + ")" + "报错：" + cm_detail.Message + ";" + cm_pallet.Message);
            }
            return 0;
        }

        MesFactory.PackCheckRequest Fetch(string[] arr)
        {
            var request = new MesFactory.PackCheckRequest();
            // Joins the escaped numbers with quote-comma-quote, so wrapping the result in ('...')
            // gives the IN list ('a','b','c').
            var nbrs = string.Join("','", arr.Select(Escape));
            string sql = $@" select top {Limit}  a.check_nbr,b.nickname,a.create_date from  mes_main.dbo.pallets_check a
left join mes_auth.dbo.df_user b on a.operator=b.username
where a.check_nbr in ('{nbrs}')
order by a.create_date";

            var checks = new List<MesFactory.PalletCheck>(Limit);
            var details = new List<MesFactory.PalletCheckDetail>();
            // Pallets whose order has no factory profile are kept along with those in
            // MatchedProfiles, because the left joins leave the profile null when the work order
            // or sale order is missing.
            string sql1 = $@"SELECT  pp.pallet_nbr,pp.check_nbr FROM [dbo].[pack_pallets] pp 
                                        left join wo_mfg wo on pp.workorder = wo.workorder
                                        left join OrderData ord on ord.SaleOrder = wo.sale_order
                                        WHERE pp.check_nbr in ('{nbrs}') and (ord.factoryProfile in ('{MatchedProfiles.Join("', '")}') or ord.factoryProfile is null)
                                        ";
            var pallets = MesDB.Query<CheckPallet>(sql1)?.ToList();

            using (var cursor = MesDB.Query(sql, null))
            {
                if (cursor.Success is false) throw new SqlException(cursor);

                var rows = cursor.Rows;

                // An empty header result gives null instead of an empty request.
                if (rows < 1) return null;

                for (var i = 0; i < rows; i++)
                {

                    var pallet = new MesFactory.PalletCheck
                    {
                        check_nbr = cursor.Text(i, "check_nbr"),
                        applicant = cursor.Text(i, "nickname").ToTrim()
                    };
                    var create_date = cursor.Text(i, "create_date").ToTrim();
                    if (create_date != null)
                    {
                        pallet.create_time = Convert.ToDateTime(create_date).Stamp();
                    }
                    if (pallet.check_nbr.IsEmpty())
                    {
                        continue;
                    }

                    // The MD5 of the check number is the key that each detail carries in
                    // check_nbr_key to link back to its header.
                    pallet.Key = MD5(pallet.check_nbr);
                    pallet.Profile = Profile;
                    pallet.Flag = 1;

                    var co_pallets = pallets.FindAll(s => s.check_nbr == pallet.check_nbr);
                    // A check with no pallets that pass the profile filter is dropped from the
                    // request entirely, header included.
                    if (co_pallets.Count == 0) continue;
                    foreach (var tp_pallet in co_pallets)
                    {
                        var detail = new MesFactory.PalletCheckDetail
                        {
                            check_nbr = pallet.check_nbr,
                            check_nbr_key = pallet.Key,
                            pack_pallet = tp_pallet.pallet_nbr,
                            Flag = 1,
                            Profile = Profile
                        };
                        details.Add(detail);
                    }

                    checks.Add(pallet);
                }
            }
            request.checks = checks;
            request.details = details;
            return request;
        }
    }

    public class CheckData
    {
        public string check_nbr { get; set; }
        public string nickname { get; set; }
        public string create_date { get; set; }
    }

    /// <summary>
    /// Property names match the two columns selected by the pallet query in Fetch.
    /// </summary>
    public class CheckPallet
    {
        public string pallet_nbr { get; set; }
        public string check_nbr { get; set; }
    }
}
