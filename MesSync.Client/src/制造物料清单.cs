/*
 * Copies manufacturing bill-of-material rows from the MES database to the cloud side reached
 * through Api.Poly, one workorder at a time. The constructor runs the whole sync in the callback
 * passed to Connect. SearchWorkorder fills the searchWorkorder field with workorders created in
 * the last two months plus those visited at a workstation today. FetchSrc then reads BOM rows for
 * those workorders and the matched factory profiles, and SaveDst reconciles each workorder's rows
 * with what the cloud holds: it deletes cloud rows whose key no longer appears and saves changed
 * rows in batches. Query and API failures surface as exceptions, and Program.Breaking is polled so
 * a stop request ends the run between workorders and batches.
 */
using Apewer;
using Apewer.Source;
using One.MesFactory;
using System.Collections.Generic;
using System.Linq;

namespace One.MesSync
{
    [Apewer.Cron(600)]
    public class 制造物料清单 : Base
    {

        #region 不强制覆盖旧数据的工单

        /// <summary>
        /// Starts empty; if it stays empty, FetchSrc adds no workorder filter and reads rows for
        /// every workorder that passes the profile condition.
        /// </summary>
        private string[] searchWorkorder = new string[0];

        #endregion

        /// <summary>
        /// Largest number of rows sent in one SaveMBom call; for example, 1,200 changed rows go out
        /// as 500, 500 and 200.
        /// </summary>
        const int SaveLimit = 500;

        public 制造物料清单()
        {
            Connect(() =>
            {
                // The return value is ignored; the list reaches FetchSrc through the
                // searchWorkorder field, so this call must come first.
                SearchWorkorder();
        
                // 读取源数据。
                var src = FetchSrc(searchWorkorder);
                // Distinct workorder codes present in the fetched rows; a searched workorder with
                // no BOM rows is never visited, so its cloud rows are left as they are.
                var workorders = src.Map(x => x.wo_code).Distinct().Trim(true);
                if (workorders.IsEmpty()) return;
                Logger.Write(this, "Fetch", $"读取到 {workorders.Length} 个工单 {src.Length} 行 MBOM。");

                // 遍历源数据上涉及的工单编号。
                foreach (var workorder in workorders)
                {
                    if (Program.Breaking) return;
                    // Gives SaveDst the full set of this workorder's rows, which it needs because
                    // any cloud key missing from this set gets deleted.
                    var records = src.FindAll(x => x.wo_code == workorder);
                    SaveDst(workorder, records);
                }
            });
        }

        /// <summary>
        /// 查询工单列表。
        /// </summary>
        private string[] SearchWorkorder()
        {
            //查询两个月之内的工单号，去重后作为 searchWorkorder 值。
            var time = System.DateTime.Now;
            // The lower bound is the date two months before now, formatted yyyy-MM-dd, so whole
            // days are compared.
            var sql = $"select workorder from wo_mfg where create_date >= '{time.AddMonths(-2).ToString("yyyy-MM-dd")}'";

            using (var result = MesDB.Query(sql))
            {
                if (result.Success == false) throw new SqlException(result, null);
                int count = result.Rows;
                if (count < 1)
                {
                    Logger.Write(this, "没有查询到两个月内的工单。");
                    // With no recent workorders the method returns early, so today's visited
                    // workorders are not added either.
                    return searchWorkorder;
                }
                // Replaces the field outright, so nothing from an earlier value survives.
                searchWorkorder = new string[count];

                // 取两个月内的工单
                for (int i = 0; i < count; i++) { searchWorkorder[i] = result.Text(i, "workorder").ToTrim(); }
            }
            // 并取并集
            var now = $@"SELECT distinct schedule_nbr
              FROM [mes_main].[dbo].[trace_workstation_visit]
              where CONVERT(varchar(100), wks_visit_date, 23) = '{time.ToString("yyyy-MM-dd")}'";
            using (var result = MesDB.Query(now))
            {
                if (result.Success == false) throw new SqlException(result, null);
                int now_count = result.Rows;
                if (now_count < 1)
                {
                    Logger.Write(this, "没有查询到今天在生产的工单。");
                    // When nothing was visited today, the two-month list is returned unchanged.
                    return searchWorkorder;
                }

                string[] whores = new string[now_count];

                // 取今天生产的工单
                for (int i = 0; i < now_count; i++) { whores[i] = result.Text(i, "schedule_nbr").ToTrim(); }
                // Union without duplicates; for example, recent ["A","B"] plus today's ["B","C"]
                // gives ["A","B","C"].
                searchWorkorder = searchWorkorder.Concat(whores).Distinct().ToArray();
            }
            return searchWorkorder;
        }

        MBom[] FetchSrc(string[] searchWorkorder)
        {
            Logger.Write(this, "Fetch", $"读取源 MBOM，工单数量：{searchWorkorder.Length}。");

            // 全部数据。
            var sql = $@"
select
    a.product_code, a.workorder,
    a.process_code, p.descriptions as process_desc,
    a.part_type, a.part_type_desc,
    a.is_primary, a.bom_part_nbr, a.primary_part, a.serial_requirement, a.lost_ratio, mp.descriptions, a.uom
from config_bom_mfg a
left join df_processes p on a.process_code = p.process_code
left join mes_level4_iface.dbo.master_part mp on a.bom_part_nbr = mp.bom_part_nbr
left join wo_mfg wm on wm.workorder = a.workorder
left join OrderData od on od.SaleOrder = wm.sale_order
where  (od.FactoryProfile in ('{MatchedProfiles.Select(x => x == null ? x : x.Replace("'", "''")).Join("', '")}') or od.FactoryProfile is null)
";

            // Without workorders, the query keeps only the profile condition and reads BOM rows
            // for all matching workorders.
            if (searchWorkorder.Count() > 0)
            {
                // Single quotes are doubled so each code stays inside its SQL string literal;
                // codes are joined as A', 'B to fill the ('...') list.
                var queryWo = searchWorkorder.Select(x => x == null ? x : x.Replace("'", "''")).Join("', '");
                sql += $" and wm.workorder in ('{queryWo}')";
            }

            using (var result = MesDB.Query(sql))
            {
                // 验证查询响应。
                if (result.Success == false) throw new SqlException("读取源 MBOM 失败：" + result.Message);

                // 构建列表。
                int count = result.Rows;
                // An empty result gives null, not an empty array.
                if (count < 1) return null;
                var list = new List<MBom>(count);

                for (int i = 0; i < count; i++)
                {
                    var row = new MBom();
                    row.prd_code = result.Text(i, "product_code");
                    row.wo_code = result.Text(i, "workorder");
                    row.proc_code = result.Text(i, "process_code");
                    row.proc_desc = result.Text(i, "process_desc");
                    row.type_code = result.Text(i, "part_type");
                    row.type_desc = result.Text(i, "part_type_desc");
                    row.mat_primary = result.Int64(i, "is_primary"); // 是否主料
                    row.mat_code = result.Text(i, "bom_part_nbr");
                    row.mat_parent = result.Text(i, "primary_part");
                    row.mat_require = result.Double(i, "serial_requirement");
                    row.mat_loss = result.Double(i, "lost_ratio"); // 损失率
                    row.mat_desc = result.Text(i, "descriptions");
                    row.mat_unit = result.Text(i, "uom");
                    row.Profile = Profile;
                    row.Flag = 1;
                    // The key depends on workorder, product, process, part type and material, since a
                    // BOM can list one material in several processes or types. Descriptions and
                    // quantities feed the MD5 comparison, not the identity.
                    row.Key = CalcKey(row.wo_code, row.prd_code, row.proc_code, row.type_code, row.mat_code);
                    list.Add(row);
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// polyRecords lets a caller pass cloud rows it already has; when it is null, they are read
        /// through GetMBom, whose error callback throws. Building the dictionary throws if two
        /// source rows share a Key.
        /// </summary>
        private void SaveDst(string workorder, MBom[] records, MBom[] polyRecords = null)
        {
            // Records are indexed by Key, which tells each BOM row of the workorder apart.
            if (records == null) return;
            // 要保存的记录。
            var srcDict = records.ToDictionary(x => x.Key);

            // 云端记录。
            MBom[] polyMBom = polyRecords ?? Api.Poly.GetMBom(workorder, null, x => throw new System.Exception(x));

            // 要删除的记录。
            var dstKeys = polyMBom.Map(x => x.Key);
            // Non-empty cloud keys that are absent from the source are stale; for example, cloud
            // {K1,K2,K3} against source {K1,K3} deletes K2.
            var dstExceptKeys = dstKeys.Where(x => x.NotEmpty() && srcDict.ContainsKey(x) == false).ToArray();
            if (dstExceptKeys.NotEmpty())
            {
                // 删除源中多余键值的记录。
                var message = Api.Poly.DeleteMBom(dstExceptKeys);
                // A failed delete stops the method before any row is saved.
                if (message.NotEmpty()) throw new System.Exception("删除 MBOM 项失败。 | " + message);
            }

            // 对比值。
            var dstValues = new HashSet<string>(polyMBom.Map(x => x.CalcMD5(true)));

            // 保存。
            var queue = new Queue<MBom>(records);
            var stack = new List<MBom>(SaveLimit);
            while (true)
            {
                if (Program.Breaking) return;

                if (queue.Count < 1) break;
                // A record is taken only while the batch has room; a row whose CalcMD5(true) hash
                // matches a cloud row is skipped, so unchanged rows are not sent again.
                if (stack.Count < SaveLimit)
                {
                    var record = queue.Dequeue();
                    if (record == null) continue;
                    var hash = record.CalcMD5(true);
                    if (dstValues.Contains(hash)) continue;
                    stack.Add(record);
                }
                // A full batch is sent at once and cleared, so no call ever carries more than
                // SaveLimit rows.
                if (stack.Count >= SaveLimit)
                {
                    var message = Api.Poly.SaveMBom(stack.ToArray());
                    if (message.NotEmpty()) throw new System.Exception("保存 MBOM 项失败。 | " + message);
                    stack.Clear();
                }
            }
            // Sends the last partial batch, for example the final 200 of 1,200 rows.
            if (stack.Count > 0)
            {
                // A stop request at this point leaves the partial batch unsaved; it is compared
                // again on the next run.
                if (Program.Breaking) return;
                var message = Api.Poly.SaveMBom(stack.ToArray());
                if (message.NotEmpty()) throw new System.Exception("保存 MBOM 项失败。 | " + message);
            }
        }

        static string CalcKey(string wo_code, string prd_code, string proc_code, string type_code, string mat_code)
        {
            // Hashes "wo|prd|proc|type|mat" as one string and returns hex text. For example,
            // "W1|P1|M10|EVA|M1" always maps to the same key, so deletes and saves line up across runs.
            var md5 = BytesUtility.MD5($"{wo_code}|{prd_code}|{proc_code}|{type_code}|{mat_code}".Bytes());
            return md5.X2();
        }

    }
}
