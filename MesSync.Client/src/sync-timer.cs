/*
 * Copies production serial records from the MES database to the Poly service in batches, driven by
 * a loop the constructor passes to Connect. Each pass reads the largest serial_trace the service
 * holds and picks up newer workstation visits; when that batch is small, it also picks up serials
 * on pallets that ended at or after the stored LastPalletEndTime. Both paths hand serial numbers
 * to Execute, which builds Serial objects, fills them through a fixed order of Append steps, and
 * sends them with SaveSerial. The static LastPacked remembers the previous packed batch so that a
 * repeat of it ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Apewer;
using Apewer.Source;

using One;
using One.MesFactory;

namespace One.MesSync
{
    /// <summary>
    /// All work starts from the constructor. Execute fills each Serial in two stages: the first
    /// Append steps query the MES tables for the listed serials, and the later steps read values
    /// those first steps wrote.
    /// </summary>
    sealed class 代工厂组件同步 : Base
    {
        /// <summary>
        /// Row cap for the TOP clauses in the trace, pack and Test queries. A trace batch therefore
        /// covers at most 5000 visits, and since it is grouped by serial it yields at most 5000
        /// serials. A pack batch holds at most 5000 serials.
        /// </summary>
        private const int Limit = 5000;
        /// <summary>
        /// Serial numbers of the last batch Pack actually sent. It is static, so it is shared by
        /// every instance and lasts between passes. It starts null, so the first Pack call is never
        /// treated as a repeat.
        /// </summary>
        static string[] LastPacked;

        /// <summary>
        /// Builds the worker and hands Connect the sync loop as a delegate. Each pass runs Trace
        /// and possibly Pack, and the loop repeats while either of them reports work.
        /// </summary>
        public 代工厂组件同步()
        {
            // The delegate holds no state between calls; everything it needs comes from the
            // service and the database on each pass.
            Connect(() =>
            {
                // rows is the number of serials Trace sent and pack the number Pack sent. The loop
                // stops only when both are 0 in the same pass.
                int rows, pack;
                // Each pass reads its starting point again from the service, so a pass that threw
                // part way resumes from whatever the service last stored.
                do
                {
                    // Checked at the top of every pass, so a stop request ends the loop between
                    // batches rather than in the middle of one.
                    if (Program.Breaking) return;
                    // The resume point. Trace stores each serial's largest visit aiid as
                    // serial_trace, so the service's maximum equals the last aiid already sent,
                    // and visits up to it are not read again.
                    var max = Api.Poly.GetMaxSerialTrace();
                    // Trace throws on a failed query or on an error from SaveSerial, which leaves
                    // the loop at once instead of counting as an empty batch.
                    rows = Trace(max);
                    // Packing is looked at only when the trace batch had fewer than 500 serials,
                    // so a large backlog of visits is drained first. Example: rows 4800 gives pack
                    // 0, and the loop goes on to the next trace batch; rows 120 runs Pack in the
                    // same pass.
                    pack = rows < 500 ? Pack() : 0;
                } while (rows > 0 || pack > 0);
            });
        }


        /// <summary>
        /// Reads the next batch of visits after max and reduces it to one row per serial, carrying
        /// that serial's largest aiid within the batch. It then sends those serials through Execute
        /// and returns how many it sent, or 0 when none are found. Example: visits 101 (A), 102 (B)
        /// and 103 (A) give rows (102, B) and (103, A), so A is stored with serial_trace 103 and
        /// the next max becomes 103.
        /// </summary>
        int Trace(long max)
        {
            // sql
            string sql = $@"
select max(x.aiid) as aiid, x.serial_nbr
from (
    select top {Limit} t.aiid, asm.serial_nbr
    from trace_workstation_visit t
    left join assembly_status asm on asm.serial_nbr = t.serial_nbr
    left join wo_mfg wo on asm.workorder = wo.workorder
    left join OrderData ord on ord.SaleOrder = wo.sale_order
    where asm.serial_nbr is not null and t.aiid > {max} and (ord.factoryProfile in ('{MatchedProfiles.Join("', '")}') or ord.factoryProfile is null)
    order by t.aiid 
) x
group by x.serial_nbr order by aiid
";

            // 查询
            var ids = new long[0];
            // ids and sns stay index-aligned: position n of each comes from result row n.
            var sns = new string[0];
            // The query takes the first Limit visits above max whose serial exists in
            // assembly_status and whose sale order has a factoryProfile in MatchedProfiles, or no
            // profile. Because the joins to wo_mfg and OrderData are left joins, a serial with no
            // work order or no sale order sees a null profile and passes the filter.
            using (var reader = MesDB.Query(sql))
            {
                // A failed query throws SqlException instead of returning 0, so a database error
                // is never mistaken for having caught up.
                if (!reader.Success) throw new SqlException(reader);
                // Rows is the number of grouped serials, not the number of visits read; 5000
                // visits may collapse into far fewer serials.
                var rows = reader.Rows;
                // The logged count is the grouped serial count.
                Logger.Write(this, $"找到 {rows} 条新增过站记录。");
                // Returning 0 here is what lets the constructor's loop see that no visits remain.
                if (rows < 1) return rows;

                // The arrays are sized exactly to the row count, so Execute receives no empty
                // slots.
                ids = new long[rows];
                sns = new string[rows];
                // Rows are read in the query's aiid order, so the last element holds the batch's
                // largest aiid.
                for (int row = 0; row < rows; row++)
                {
                    // Column 0 is max(aiid) for the serial. It becomes serial_trace in Execute,
                    // and the service's maximum of it later returns here as the next max.
                    ids[row] = reader.Int64(row, 0);
                    // Trimmed so that the serial matches the trimmed dictionary keys built in
                    // Execute.
                    sns[row] = reader.Text(row, 1).ToTrim();
                }
            }
            // Timestamp 0 is passed because this path carries no pallet end time.
            Execute(sns, ids, 0);
            // The count of sent serials drives the constructor's loop condition.
            return sns.Length;
        }

        /// <summary>
        /// Sends serials whose pallet ended at or after the stored LastPalletEndTime, and passes
        /// the latest end time in the batch as the new LastPalletEndTime. Because the comparison is
        /// inclusive, the newest pallets come back on the next call; the LastPacked check turns an
        /// exact repeat into a 0 result. It returns the number of serials sent.
        /// </summary>
        int Pack()
        {
            // Checked again because Pack runs after Trace in the same pass, and Trace may have
            // taken a long time.
            if (Program.Breaking) return 0;

            // Variables held by the service. LastPalletEndTime is read from them as a stamp.
            var last = Api.Poly.ListFactoryVariable();
            // The stamp is turned back into a DateTime and then into Lucid text, which is placed
            // directly inside the end_time comparison in the query.
            var 上次开始 = last["LastPalletEndTime"].Int64().DateTime().Lucid(true, true, true, true);

            // sql
            string sql = $@"
select top {Limit} a.serial_nbr, p.end_time
from assembly_status a
left join pack_pallets p on a.pallet_nbr = p.pallet_nbr
left join wo_mfg wo on a.workorder = wo.workorder
left join OrderData ord on ord.SaleOrder = wo.sale_order
where p.pallet_nbr is not null and p.end_time >= '{上次开始}' and (ord.factoryProfile in ('{MatchedProfiles.Join("', '")}') or ord.factoryProfile is null)
order by p.end_time
";

            // 查询
            var rows = 0;
            // Start empty; they are replaced only when the query returns rows.
            var sns = new string[] { };
            var ends = new DateTime[] { };
            // The query returns up to Limit serials whose pallet has an end time at or after 上次开始,
            // with the same profile filter as Trace, ordered by end time.
            using (var reader = MesDB.Query(sql))
            {
                // A failed query throws, so the stored end time and LastPacked stay as they were.
                if (!reader.Success) throw new SqlException(reader);
                rows = reader.Rows;
                // When no pallet ended at or after the stored time, there is nothing to send, and
                // 0 tells the loop that Pack found no work.
                if (rows < 1) return 0;
                // sns and ends are index-aligned with the result rows.
                sns = new string[rows];
                ends = new DateTime[rows];
                for (int row = 0; row < rows; row++)
                {
                    // Trimmed so that the serial matches the dictionary keys in Execute and the
                    // strings kept in LastPacked.
                    sns[row] = reader.Text(row, 0).ToTrim();
                    // .Value relies on end_time being present. The query's end_time >= filter
                    // already drops rows where it is null, because a comparison with null is not
                    // true in SQL.
                    ends[row] = reader.DateTime(row, 1).Value;
                }
            }

            // 判定是否重复
            if (LastPacked != null && LastPacked.Length == rows)
            {
                // Same-batch test. It counts how many current serials appear anywhere in
                // LastPacked, and only when the lengths are equal and every serial is found is the
                // batch treated as already sent. Example: LastPacked [A, B] and current [B, A]
                // give 2 matches of 2, so it returns 0; current [A, C] gives 1 match, so the batch
                // is sent.
                int matched = 0;
                // The nested scan is quadratic in the batch size, up to 5000 by 5000 comparisons.
                for (int x = 0; x < rows; x++)
                {
                    for (int y = 0; y < rows; y++)
                    {
                        // break stops at the first hit, so each current serial adds at most one
                        // match.
                        if (sns[x] == LastPacked[y]) { matched++; break; }
                    }
                }
                // Returning 0 without sending leaves LastPacked and the stored end time unchanged,
                // so the next call meets the same batch and returns 0 again until new pallets
                // appear.
                if (matched == rows) return 0;
            }

            // Logged only for batches that are actually sent.
            Logger.Write(this, $"找到 {rows} 个已完成包装的组件。");
            // The latest end time in the batch, converted with Stamp, becomes LastPalletEndTime.
            // Because rows are ordered by end_time, it equals the last row's value.
            var timestap = ends.Max().Stamp();
            // No ids are passed, so Execute sets no serial_trace on these serials.
            Execute(sns, null, timestap);
            // Recorded only after Execute returns. If SaveSerial reports an error, the exception
            // skips this line, so a batch that failed to send is not later mistaken for a repeat.
            LastPacked = sns;
            // A positive result keeps the constructor's loop going even when Trace found nothing.
            return sns.Length;
        }

        /// <summary>
        /// Builds one Serial per serial number, fills it through the Append steps and saves the
        /// whole array with one SaveSerial call. When ids is given it must match sns index by
        /// index; timestap is passed through unchanged as LastPalletEndTime.
        /// </summary>
        void Execute(string[] sns, long[] ids, long timestap)
        {
            // A stop request skips both the lookups and the save for this batch.
            if (Program.Breaking) return;
            // An empty list returns before any query, so the IN list built below never has to
            // represent zero serials.
            if (sns.IsEmpty()) return;
            // Checked because ids[x] is read with the same index as sns[x]; a shorter ids array
            // would otherwise fail part way through the loop.
            if (ids != null && ids.Length != sns.Length) throw new ArgumentException("参数 sns 和 ids 数量不符。");
            // Every Append step below works on this same set of serials.
            int length = sns.Length;

            // Each new Serial starts with default fields; the Append steps set only the fields
            // they find data for.
            var serials = new Serial[length];
            for (int x = 0; x < length; x++)
            {
                // Trimmed here as well, so the key, the dictionary lookup and the stored
                // serial_nbr all use the same text.
                var sn = sns[x].ToTrim();
                serials[x] = new Serial();
                // Key is the MD5 of the trimmed serial's bytes, written with X2, so the same
                // serial always yields the same key.
                serials[x].Key = sn.Bytes().MD5().X2();
                // Flag 1 matches the _flag = 1 filter that QueryPolySerials uses on the Poly side.
                serials[x].Flag = 1;
                // Profile is copied onto every record in the batch.
                serials[x].Profile = Profile;
                serials[x].serial_nbr = sn;
                if (ids != null) serials[x].serial_trace = ids[x]; // 组件的其中一个 Trace 的 AIID
            }

            // Lookup by serial number for the steps that match query rows back to serials.
            // ToDictionary throws if two entries share a serial number.
            var sd = serials.ToDictionary(x => x.serial_nbr);
            // IN-list text shared by the query-based steps, with each single quote doubled.
            // Example: ["A1", "B'2"] becomes ('A1', 'B''2'). It is built from the values in sns as
            // given, not the trimmed ones.
            var ss = "('" + string.Join("', '", sns.Select(x => x?.Replace("'", "''"))) + "')";
            // Order matters. AppendMatAttr and AppendCellAttr read part and lot numbers set by
            // AppendCost, and AppendSpec reads the attributes they set. AppendSupplier uses
            // AppendCost's supplier codes, and AppendWks the workstation ids from AppendTrace,
            // AppendEL and AppendIV. AppendUser and AppendShift read the usernames and shift types
            // set by those same steps.
            AppendStatus(sd, ss);
            AppendTrace(sd, ss);
            AppendN30(sd, ss);
            AppendEL(sd, ss);
            AppendIV(sd, ss);
            AppendCost(sd, ss);
            // AppendCellAttr runs after AppendMatAttr, so lot-specific cell values overwrite the
            // part-level ones.
            AppendMatAttr(serials);
            AppendCellAttr(serials);
            AppendSpec(serials);
            AppendSupplier(serials);
            AppendWks(serials);
            AppendUser(serials);
            AppendShift(serials);

            // 派发
            var info = Api.Poly.SaveSerial(new SerialSync() { serials = serials, LastPalletEndTime = timestap });
            // An error text returned by the service ends this run; the next run resumes from the
            // service's largest serial_trace.
            if (!info.IsEmpty()) throw new Exception("组件更新出错，原因：" + info);
        }

        /// <summary>
        /// Copies assembly_status columns, plus the work order's sale order and product code, onto
        /// each serial. The creation and pack stamps and lucid texts are filled only when the
        /// matching date is present, so they keep their defaults otherwise.
        /// </summary>
        void AppendStatus(Dictionary<string, Serial> sd, string ss)
        {
            // SQL
            string sql = $@"
select
    asm.serial_nbr,
    asm.pallet_nbr, asm.workorder, asm.ex_workorder, asm.module_color,
    asm.prefix, asm.suffix, asm.watercode,
    asm.serial_status, asm.ny_result, asm.exterior_grade, asm.el_grade, asm.final_grade, asm.power_grade, asm.current_grade,
    asm.create_date, asm.process_code, asm.pack_date, asm.pack_seq,
    wo.sale_order, wo.product_code
from assembly_status asm
left join wo_mfg wo on asm.workorder = wo.workorder
where asm.serial_nbr in {ss}
";

            // 查询
            using (var reader = MesDB.Query(sql))
            {
                // When a serial appears in more than one row, each row overwrites the previous one
                // and the last row read wins.
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // Trimmed to match the trimmed keys; rows for serials outside this batch are
                    // skipped.
                    var sn = reader.Text(row, "serial_nbr").ToTrim();
                    if (sn.IsEmpty() || !sd.ContainsKey(sn)) continue;

                    var s = sd[sn];
                    s.pallet_nbr = reader.Text(row, "pallet_nbr");
                    s.wo_code = reader.Text(row, "workorder");
                    s.wo_code_ex = reader.Text(row, "ex_workorder");
                    s.ord_code = reader.Text(row, "sale_order");
                    s.prd_code = reader.Text(row, "product_code");
                    s.serial_prefix = reader.Text(row, "prefix");
                    s.serial_suffix = reader.Text(row, "suffix");
                    s.serial_watercode = reader.Text(row, "watercode");
                    s.serial_status = reader.Text(row, "serial_status");
                    s.serial_color = reader.Text(row, "module_color");
                    s.serial_ny = reader.Text(row, "ny_result");
                    s.serial_exterior = reader.Text(row, "exterior_grade");
                    s.serial_el = reader.Text(row, "el_grade");
                    s.serial_final = reader.Text(row, "final_grade");
                    s.serial_power = reader.Text(row, "power_grade");
                    s.serial_current = reader.Text(row, "current_grade");
                    // Kept as a nullable DateTime; the stamp and lucid fields below depend on
                    // whether it has a value.
                    s.serial_create = reader.DateTime(row, "create_date");
                    s.serial_proccode = reader.Text(row, "process_code");
                    s.serial_pack_date = reader.DateTime(row, "pack_date");
                    // pack_seq is read as a number, unlike the text grade columns.
                    s.serial_pack_seq = reader.Int64(row, "pack_seq");
                    // Stamp and lucid text are derived from the same date, so both are either set
                    // or left at their defaults.
                    if (s.serial_create.HasValue)
                    {
                        s.serial_stamp = s.serial_create.Value.Stamp();
                        s.serial_lucid = s.serial_create.Value.Lucid(true, true, true);
                    }
                    if (s.serial_pack_date.HasValue)
                    {
                        s.serial_pack_stamp = s.serial_pack_date.Value.Stamp();
                        s.serial_pack_lucid = s.serial_pack_date.Value.Lucid(true, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Fills, for each of the process codes M10, M15, N30, N40, M45, N50 and N60, the
        /// workstation, visit time, operator and shift type of the serial's latest visit at that
        /// process. Visits at other process codes, or at workstations missing from
        /// config_workstation, produce only null columns and so leave nothing behind.
        /// </summary>
        void AppendTrace(Dictionary<string, Serial> sd, string ss)
        {
            // SQL
            string sql = $@"
select
	x.serial_nbr, max(v.aiid) as max_aiid,
	max(x.m10_wks_id) as m10_wks_id, max(x.m10_wks_visit) as m10_wks_visit, max(x.m10_operator) as m10_operator, max(x.m10_shift_type) as m10_shift_type,
	max(x.m15_wks_id) as m15_wks_id, max(x.m15_wks_visit) as m15_wks_visit, max(x.m15_operator) as m15_operator, max(x.m15_shift_type) as m15_shift_type,
	max(x.n30_wks_id) as n30_wks_id, max(x.n30_wks_visit) as n30_wks_visit, max(x.n30_operator) as n30_operator, max(x.n30_shift_type) as n30_shift_type,
	max(x.n40_wks_id) as n40_wks_id, max(x.n40_wks_visit) as n40_wks_visit, max(x.n40_operator) as n40_operator, max(x.n40_shift_type) as n40_shift_type,
	max(x.m45_wks_id) as m45_wks_id, max(x.m45_wks_visit) as m45_wks_visit, max(x.m45_operator) as m45_operator, max(x.m45_shift_type) as m45_shift_type,
	max(x.n50_wks_id) as n50_wks_id, max(x.n50_wks_visit) as n50_wks_visit, max(x.n50_operator) as n50_operator, max(x.n50_shift_type) as n50_shift_type,
	max(x.n60_wks_id) as n60_wks_id, max(x.n60_wks_visit) as n60_wks_visit, max(x.n60_operator) as n60_operator, max(x.n60_shift_type) as n60_shift_type
from (
	select 
		x.serial_nbr,
		case when x.process_code = 'M10' then x.wks_id else null end as m10_wks_id,
		case when x.process_code = 'M10' then x.wks_visit_date else null end as m10_wks_visit,
		case when x.process_code = 'M10' then x.operator else null end as m10_operator,
		case when x.process_code = 'M10' then x.shift_type else null end as m10_shift_type,
		case when x.process_code = 'M15' then x.wks_id else null end as m15_wks_id,
		case when x.process_code = 'M15' then x.wks_visit_date else null end as m15_wks_visit,
		case when x.process_code = 'M15' then x.operator else null end as m15_operator,
		case when x.process_code = 'M15' then x.shift_type else null end as m15_shift_type,
		case when x.process_code = 'N30' then x.wks_id else null end as n30_wks_id,
		case when x.process_code = 'N30' then x.wks_visit_date else null end as n30_wks_visit,
		case when x.process_code = 'N30' then x.operator else null end as n30_operator,
		case when x.process_code = 'N30' then x.shift_type else null end as n30_shift_type,
		case when x.process_code = 'N40' then x.wks_id else null end as n40_wks_id,
		case when x.process_code = 'N40' then x.wks_visit_date else null end as n40_wks_visit,
		case when x.process_code = 'N40' then x.operator else null end as n40_operator,
		case when x.process_code = 'N40' then x.shift_type else null end as n40_shift_type,
		case when x.process_code = 'M45' then x.wks_id else null end as m45_wks_id,
		case when x.process_code = 'M45' then x.wks_visit_date else null end as m45_wks_visit,
		case when x.process_code = 'M45' then x.operator else null end as m45_operator,
		case when x.process_code = 'M45' then x.shift_type else null end as m45_shift_type,
		case when x.process_code = 'N50' then x.wks_id else null end as n50_wks_id,
		case when x.process_code = 'N50' then x.wks_visit_date else null end as n50_wks_visit,
		case when x.process_code = 'N50' then x.operator else null end as n50_operator,
		case when x.process_code = 'N50' then x.shift_type else null end as n50_shift_type,
		case when x.process_code = 'N60' then x.wks_id else null end as n60_wks_id,
		case when x.process_code = 'N60' then x.wks_visit_date else null end as n60_wks_visit,
		case when x.process_code = 'N60' then x.operator else null end as n60_operator,
		case when x.process_code = 'N60' then x.shift_type else null end as n60_shift_type
	from (
		select
			x.serial_nbr, x.process_code, v.wks_id, v.wks_visit_date, v.operator, v.shift_type
		from (
			select v.serial_nbr, w.process_code, max(v.aiid) as aiid
			from trace_workstation_visit v
			left join config_workstation w on w.wks_id = v.wks_id
			where v.serial_nbr in {ss}
			group by v.serial_nbr, w.process_code
		) x
		left join trace_workstation_visit v on x.aiid = v.aiid
	) x
) x
left join trace_workstation_visit v on x.serial_nbr = v.serial_nbr
group by x.serial_nbr
order by max_aiid
";

            // 查询
            using (var reader = MesDB.Query(sql))
            {
                // The innermost query keeps the largest aiid per serial and process code, and the
                // join back fetches that visit's row. The CASE layer spreads it into per-process
                // columns, and the outer max collapses them into one row per serial. Example: M10
                // visits at aiid 5 and 9 plus an N30 visit at 12 give M10 columns from aiid 9 and
                // N30 columns from 12. The last join feeds only max_aiid, which orders the rows.
                if (!reader.Success) throw new SqlException(reader);
                // At most one row per serial, because the outer query groups by serial_nbr.
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // Trimmed to match the dictionary keys; serials with no visits simply produce
                    // no row.
                    var sn = reader.Text(row, "serial_nbr").ToTrim();
                    if (sn.IsEmpty() || !sd.ContainsKey(sn)) continue;

                    var s = sd[sn];
                    // A process the serial never visited yields null here, and the matching stamp
                    // is skipped below.
                    s.m10_visit = reader.DateTime(row, "m10_wks_visit");
                    s.m10_wks_id = reader.Text(row, "m10_wks_id");
                    // Operators are lowercased so they match the lowercased keys that AppendUser
                    // builds.
                    s.m10_username = reader.Text(row, "m10_operator").Lower();
                    // The shift type comes from the visit row itself; AppendShift later turns it
                    // into a description.
                    s.m10_shift_type = reader.Text(row, "m10_shift_type");

                    s.m15_visit = reader.DateTime(row, "m15_wks_visit");
                    s.m15_wks_id = reader.Text(row, "m15_wks_id");
                    s.m15_username = reader.Text(row, "m15_operator").Lower();
                    s.m15_shift_type = reader.Text(row, "m15_shift_type");

                    s.n30_visit = reader.DateTime(row, "n30_wks_visit");
                    s.n30_wks_id = reader.Text(row, "n30_wks_id");
                    s.n30_username = reader.Text(row, "n30_operator").Lower();
                    s.n30_shift_type = reader.Text(row, "n30_shift_type");

                    s.n40_visit = reader.DateTime(row, "n40_wks_visit");
                    s.n40_wks_id = reader.Text(row, "n40_wks_id");
                    s.n40_username = reader.Text(row, "n40_operator").Lower();
                    s.n40_shift_type = reader.Text(row, "n40_shift_type");

                    s.m45_visit = reader.DateTime(row, "m45_wks_visit");
                    s.m45_wks_id = reader.Text(row, "m45_wks_id");
                    s.m45_username = reader.Text(row, "m45_operator").Lower();
                    s.m45_shift_type = reader.Text(row, "m45_shift_type");

                    s.n50_visit = reader.DateTime(row, "n50_wks_visit");
                    s.n50_wks_id = reader.Text(row, "n50_wks_id");
                    s.n50_username = reader.Text(row, "n50_operator").Lower();
                    s.n50_shift_type = reader.Text(row, "n50_shift_type");

                    s.n60_visit = reader.DateTime(row, "n60_wks_visit");
                    s.n60_wks_id = reader.Text(row, "n60_wks_id");
                    s.n60_username = reader.Text(row, "n60_operator").Lower();
                    s.n60_shift_type = reader.Text(row, "n60_shift_type");

                    // 附加
                    if (s.m10_visit.HasValue) { s.m10_stamp = s.m10_visit.Value.Stamp(); s.m10_lucid = s.m10_visit.Value.Lucid(true, true, true); }
                    // Stamp and lucid text are set only for processes the serial actually visited;
                    // the rest keep their defaults.
                    if (s.m15_visit.HasValue) { s.m15_stamp = s.m15_visit.Value.Stamp(); s.m15_lucid = s.m15_visit.Value.Lucid(true, true, true); }
                    if (s.n30_visit.HasValue) { s.n30_stamp = s.n30_visit.Value.Stamp(); s.n30_lucid = s.n30_visit.Value.Lucid(true, true, true); }
                    if (s.n40_visit.HasValue) { s.n40_stamp = s.n40_visit.Value.Stamp(); s.n40_lucid = s.n40_visit.Value.Lucid(true, true, true); }
                    if (s.m45_visit.HasValue) { s.m45_stamp = s.m45_visit.Value.Stamp(); s.m45_lucid = s.m45_visit.Value.Lucid(true, true, true); }
                    if (s.n50_visit.HasValue) { s.n50_stamp = s.n50_visit.Value.Stamp(); s.n50_lucid = s.n50_visit.Value.Lucid(true, true, true); }
                    if (s.n60_visit.HasValue)
                    { s.n60_stamp = s.n60_visit.Value.Stamp(); s.n60_lucid = s.n60_visit.Value.Lucid(true, true, true); }
                }
            }
        }

        /// <summary>
        /// Looks up lamination parameters by LotNumber against the serial list. The laminate table
        /// is tried first, and LaminatorData is queried only when the first table returns no rows
        /// at all. A single SQL template is used for both, with &lt;store&gt; replaced by each
        /// table name.
        /// </summary>
        void AppendN30(Dictionary<string, Serial> sd, string ss)
        {
            var sql = $@"
select
    LotNumber, 
    [position], TemperatureSettingValue,
    LaminateTimeValue, AerationTimeValue,
    VacuumTimeValue, UpVacuumDelayTime,
    Pressure1DelayValue, Pressure1SettingValue,
    Pressure2DelayValue, Pressure2SettingValue,
    Pressure3DelayValue, Pressure3SettingValue
from <store>
where LotNumber in {ss}
";
            // mes_level2_iface.dbo.laminate
            var sql1 = sql.Replace("<store>", "mes_level2_iface.dbo.laminate");
            // Any returned row counts, even one for a serial outside sd, because AppendN30_Try
            // returns the raw row count.
            if (AppendN30_Try(sd, sql1) > 0) return;

            // EAPinformation.dbo.LaminatorData
            var sql2 = sql.Replace("<store>", "EAPinformation.dbo.LaminatorData");
            // The result of the second table is not checked; serials it does not cover keep no N30
            // parameters.
            AppendN30_Try(sd, sql2);
        }

        /// <summary>
        /// Runs one lamination query and copies its thirteen columns by position, so the select
        /// order in AppendN30 must stay as written. It returns the number of rows the query
        /// produced, 0 when none.
        /// </summary>
        int AppendN30_Try(Dictionary<string, Serial> sd, string sql)
        {
            // Both arguments are required; a null throws before any query runs.
            if (sd == null) throw new ArgumentNullException(nameof(sd));
            if (sql == null) throw new ArgumentNullException(nameof(sql));

            using (var reader = MesDB.Query(sql))
            {
                // A zero count makes AppendN30 fall back to the next table.
                var rows = reader.Rows;
                if (rows < 1) return 0;
                for (int row = 0; row < rows; row++)
                {
                    // LotNumber is compared without trimming, so it must equal the trimmed serial
                    // key exactly. When a serial has several rows, each overwrites the previous
                    // one and the last row read wins.
                    var sn = reader.Text(row, 0);
                    if (sn.IsEmpty() || !sd.ContainsKey(sn)) continue;
                    // Columns 1 to 12 follow the select list: position, temperature, laminate
                    // time, aeration, vacuum, up-vacuum delay, then delay and setting pairs for
                    // pressures 1, 2 and 3.
                    var position = reader.Text(row, 1);
                    var temp = reader.Text(row, 2);
                    var time = reader.Text(row, 3);
                    var aeratio_time = reader.Text(row, 4);
                    var vacuum_time = reader.Text(row, 5);
                    var up_vacuum_time = reader.Text(row, 6);
                    var pressure1_delay = reader.Text(row, 7);
                    var pressure1_value = reader.Text(row, 8);
                    var pressure2_delay = reader.Text(row, 9);
                    var pressure2_value = reader.Text(row, 10);
                    var pressure3_delay = reader.Text(row, 11);
                    var pressure3_value = reader.Text(row, 12);
                    // The values are stored as text, just as they were read.
                    var s = sd[sn];
                    s.n30_position = position;
                    s.n30_temp = temp;
                    s.n30_time = time;
                    s.n30_aeratio_time = aeratio_time;
                    s.n30_vacuum_time = vacuum_time;
                    s.n30_up_vacuum_time = up_vacuum_time;
                    s.n30_pressure1_delay = pressure1_delay;
                    s.n30_pressure1_value = pressure1_value;
                    s.n30_pressure2_delay = pressure2_delay;
                    s.n30_pressure2_value = pressure2_value;
                    s.n30_pressure3_delay = pressure3_delay;
                    s.n30_pressure3_value = pressure3_value;
                }
                // The full row count is returned, including rows that matched no serial.
                return rows;
            }
        }

        /// <summary>
        /// Fills lot, part number, visit time and supplier code for each of fifteen material types,
        /// taking the latest trace_componnet_lot row per serial and part type. The part numbers and
        /// supplier codes it sets are the inputs of AppendMatAttr, AppendCellAttr and
        /// AppendSupplier.
        /// </summary>
        void AppendCost(Dictionary<string, Serial> sd, string ss)
        {
            // SQL
            string sql = $@"
select
    cost.serial_nbr as cost_serial,
    max(cost.abglue_lot) as abglue_lot, max(cost.abglue_part) as abglue_part, max(cost.abglue_visit) as abglue_visit, max(cost.abglue_supcode) as abglue_supcode,
    max(cost.cell_lot) as cell_lot, max(cost.cell_part) as cell_part, max(cost.cell_visit) as cell_visit, max(cost.cell_supcode) as cell_supcode,
    max(cost.glass_lot) as glass_lot, max(cost.glass_part) as glass_part, max(cost.glass_visit) as glass_visit, max(cost.glass_supcode) as glass_supcode,
    max(cost.glass2_lot) as glass2_lot, max(cost.glass2_part) as glass2_part, max(cost.glass2_visit) as glass2_visit, max(cost.glass2_supcode) as glass2_supcode,
    max(cost.bksheet_lot) as bksheet_lot, max(cost.bksheet_part) as bksheet_part, max(cost.bksheet_visit) as bksheet_visit, max(cost.bksheet_supcode) as bksheet_supcode,
    max(cost.huiliu_lot) as huiliu_lot, max(cost.huiliu_part) as huiliu_part, max(cost.huiliu_visit) as huiliu_visit, max(cost.huiliu_supcode) as huiliu_supcode,
    max(cost.hulian_lot) as hulian_lot, max(cost.hulian_part) as hulian_part, max(cost.hulian_visit) as hulian_visit, max(cost.hulian_supcode) as hulian_supcode,
    max(cost.lframe_lot) as lframe_lot, max(cost.lframe_part) as lframe_part, max(cost.lframe_visit) as lframe_visit, max(cost.lframe_supcode) as lframe_supcode,
    max(cost.sframe_lot) as sframe_lot, max(cost.sframe_part) as sframe_part, max(cost.sframe_visit) as sframe_visit, max(cost.sframe_supcode) as sframe_supcode,
    max(cost.eva_lot) as eva_lot, max(cost.eva_part) as eva_part, max(cost.eva_visit) as eva_visit, max(cost.eva_supcode) as eva_supcode,
    max(cost.eva2_lot) as eva2_lot, max(cost.eva2_part) as eva2_part, max(cost.eva2_visit) as eva2_visit, max(cost.eva2_supcode) as eva2_supcode,
    max(cost.jbox_lot) as jbox_lot, max(cost.jbox_part) as jbox_part, max(cost.jbox_visit) as jbox_visit, max(cost.jbox_supcode) as jbox_supcode,
    max(cost.jboxglue_lot) as jboxglue_lot, max(cost.jboxglue_part) as jboxglue_part, max(cost.jboxglue_visit) as jboxglue_visit, max(cost.jboxglue_supcode) as jboxglue_supcode,
    max(cost.frameglue_lot) as frameglue_lot, max(cost.frameglue_part) as frameglue_part, max(cost.frameglue_visit) as frameglue_visit, max(cost.frameglue_supcode) as frameglue_supcode,
    max(cost.solder_lot) as solder_lot, max(cost.solder_part) as solder_part, max(cost.solder_visit) as solder_visit, max(cost.solder_supcode) as solder_supcode
from(
    select
        a.serial_nbr,
        case when a.part_type = 'ABGLUE' then b.lot_nbr else null end as abglue_lot,
        case when a.part_type = 'ABGLUE' then b.part_nbr else null end as abglue_part,
        case when a.part_type = 'ABGLUE' then b.wks_visit_date else null end as abglue_visit,
        case when a.part_type = 'ABGLUE' then b.supplier_code else null end as abglue_supcode,
        case when a.part_type = 'CELL' then b.lot_nbr else null end as cell_lot,
        case when a.part_type = 'CELL' then b.part_nbr else null end as cell_part,
        case when a.part_type = 'CELL' then b.wks_visit_date else null end as cell_visit,
        case when a.part_type = 'CELL' then b.supplier_code else null end as cell_supcode,
        case when a.part_type = 'GLASS' then b.lot_nbr else null end as glass_lot,
        case when a.part_type = 'GLASS' then b.part_nbr else null end as glass_part,
        case when a.part_type = 'GLASS' then b.wks_visit_date else null end as glass_visit,
        case when a.part_type = 'GLASS' then b.supplier_code else null end as glass_supcode,
        case when a.part_type = 'GLASS2' then b.lot_nbr else null end as glass2_lot,
        case when a.part_type = 'GLASS2' then b.part_nbr else null end as glass2_part,
        case when a.part_type = 'GLASS2' then b.wks_visit_date else null end as glass2_visit,
        case when a.part_type = 'GLASS2' then b.supplier_code else null end as glass2_supcode,
        case when a.part_type = 'BKSHEET' then b.lot_nbr else null end as bksheet_lot,
        case when a.part_type = 'BKSHEET' then b.part_nbr else null end as bksheet_part,
        case when a.part_type = 'BKSHEET' then b.wks_visit_date else null end as bksheet_visit,
        case when a.part_type = 'BKSHEET' then b.supplier_code else null end as bksheet_supcode,
        case when a.part_type = 'HUILIU' then b.lot_nbr else null end as huiliu_lot,
        case when a.part_type = 'HUILIU' then b.part_nbr else null end as huiliu_part,
        case when a.part_type = 'HUILIU' then b.wks_visit_date else null end as huiliu_visit,
        case when a.part_type = 'HUILIU' then b.supplier_code else null end as huiliu_supcode,
        case when a.part_type = 'HULIAN' then b.lot_nbr else null end as hulian_lot,
        case when a.part_type = 'HULIAN' then b.part_nbr else null end as hulian_part,
        case when a.part_type = 'HULIAN' then b.wks_visit_date else null end as hulian_visit,
        case when a.part_type = 'HULIAN' then b.supplier_code else null end as hulian_supcode,
        case when a.part_type = 'LFRAME' then b.lot_nbr else null end as lframe_lot,
        case when a.part_type = 'LFRAME' then b.part_nbr else null end as lframe_part,
        case when a.part_type = 'LFRAME' then b.wks_visit_date else null end as lframe_visit,
        case when a.part_type = 'LFRAME' then b.supplier_code else null end as lframe_supcode,
        case when a.part_type = 'SFRAME' then b.lot_nbr else null end as sframe_lot,
        case when a.part_type = 'SFRAME' then b.part_nbr else null end as sframe_part,
        case when a.part_type = 'SFRAME' then b.wks_visit_date else null end as sframe_visit,
        case when a.part_type = 'SFRAME' then b.supplier_code else null end as sframe_supcode,
        case when a.part_type = 'EVA' then b.lot_nbr else null end as eva_lot,
        case when a.part_type = 'EVA' then b.part_nbr else null end as eva_part,
        case when a.part_type = 'EVA' then b.wks_visit_date else null end as eva_visit,
        case when a.part_type = 'EVA' then b.supplier_code else null end as eva_supcode,
        case when a.part_type = 'EVA2' then b.lot_nbr else null end as eva2_lot,
        case when a.part_type = 'EVA2' then b.part_nbr else null end as eva2_part,
        case when a.part_type = 'EVA2' then b.wks_visit_date else null end as eva2_visit,
        case when a.part_type = 'EVA2' then b.supplier_code else null end as eva2_supcode,
        case when a.part_type = 'JBOX' then b.lot_nbr else null end as jbox_lot,
        case when a.part_type = 'JBOX' then b.part_nbr else null end as jbox_part,
        case when a.part_type = 'JBOX' then b.wks_visit_date else null end as jbox_visit,
        case when a.part_type = 'JBOX' then b.supplier_code else null end as jbox_supcode,
        case when a.part_type = 'JBOXGLUE' then b.lot_nbr else null end as jboxglue_lot,
        case when a.part_type = 'JBOXGLUE' then b.part_nbr else null end as jboxglue_part,
        case when a.part_type = 'JBOXGLUE' then b.wks_visit_date else null end as jboxglue_visit,
        case when a.part_type = 'JBOXGLUE' then b.supplier_code else null end as jboxglue_supcode,
        case when a.part_type = 'FRAMEGLUE' then b.lot_nbr else null end as frameglue_lot,
        case when a.part_type = 'FRAMEGLUE' then b.part_nbr else null end as frameglue_part,
        case when a.part_type = 'FRAMEGLUE' then b.wks_visit_date else null end as frameglue_visit,
        case when a.part_type = 'FRAMEGLUE' then b.supplier_code else null end as frameglue_supcode,
        case when a.part_type = 'Solder' then b.lot_nbr else null end as solder_lot,
        case when a.part_type = 'Solder' then b.part_nbr else null end as solder_part,
        case when a.part_type = 'Solder' then b.wks_visit_date else null end as solder_visit,
        case when a.part_type = 'Solder' then b.supplier_code else null end as solder_supcode
    from(
        select cost.serial_nbr, cost.part_type, max(cost.aiid) as aiid
        from trace_componnet_lot cost
        where cost.serial_nbr in {ss}
        group by cost.serial_nbr, cost.part_type
    ) a
    left join trace_componnet_lot b on a.aiid = b.aiid
) cost
group by cost.serial_nbr
";

            // 查询
            using (var reader = MesDB.Query(sql))
            {
                // Same shape as the trace query. The inner query keeps the largest aiid per serial
                // and part_type, joins that row back, spreads it into per-material columns with
                // CASE, and then takes max per serial. Example: CELL rows at aiid 40 and 55 leave
                // the cell columns from row 55. Part types outside the listed ones produce no
                // columns.
                if (!reader.Success) throw new SqlException(reader);
                // At most one row per serial, grouped by serial_nbr.
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // 索引
                    var sn = reader.Text(row, "cost_serial").ToTrim();
                    // cost_serial is the alias given to serial_nbr in the select.
                    if (sn.IsEmpty() || !sd.ContainsKey(sn)) continue;

                    var s = sd[sn];
                    s.abglue_lot = reader.Text(row, "abglue_lot");
                    s.abglue_part = reader.Text(row, "abglue_part");
                    // Visit times are nullable; the stamp block below checks each one.
                    s.abglue_visit = reader.DateTime(row, "abglue_visit");
                    s.abglue_supcode = reader.Text(row, "abglue_supcode");
                    // cell_part and cell_lot together drive the lot-specific lookup in
                    // AppendCellAttr.
                    s.cell_lot = reader.Text(row, "cell_lot");
                    s.cell_part = reader.Text(row, "cell_part");
                    s.cell_visit = reader.DateTime(row, "cell_visit");
                    s.cell_supcode = reader.Text(row, "cell_supcode");
                    s.glass_lot = reader.Text(row, "glass_lot");
                    s.glass_part = reader.Text(row, "glass_part");
                    s.glass_visit = reader.DateTime(row, "glass_visit");
                    s.glass_supcode = reader.Text(row, "glass_supcode");
                    s.glass2_lot = reader.Text(row, "glass2_lot");
                    s.glass2_part = reader.Text(row, "glass2_part");
                    s.glass2_visit = reader.DateTime(row, "glass2_visit");
                    s.glass2_supcode = reader.Text(row, "glass2_supcode");
                    s.bksheet_lot = reader.Text(row, "bksheet_lot");
                    s.bksheet_part = reader.Text(row, "bksheet_part");
                    s.bksheet_visit = reader.DateTime(row, "bksheet_visit");
                    s.bksheet_supcode = reader.Text(row, "bksheet_supcode");
                    s.huiliu_lot = reader.Text(row, "huiliu_lot");
                    s.huiliu_part = reader.Text(row, "huiliu_part");
                    s.huiliu_visit = reader.DateTime(row, "huiliu_visit");
                    s.huiliu_supcode = reader.Text(row, "huiliu_supcode");
                    s.hulian_lot = reader.Text(row, "hulian_lot");
                    s.hulian_part = reader.Text(row, "hulian_part");
                    s.hulian_visit = reader.DateTime(row, "hulian_visit");
                    s.hulian_supcode = reader.Text(row, "hulian_supcode");
                    s.lframe_lot = reader.Text(row, "lframe_lot");
                    s.lframe_part = reader.Text(row, "lframe_part");
                    s.lframe_visit = reader.DateTime(row, "lframe_visit");
                    s.lframe_supcode = reader.Text(row, "lframe_supcode");
                    s.sframe_lot = reader.Text(row, "sframe_lot");
                    s.sframe_part = reader.Text(row, "sframe_part");
                    s.sframe_visit = reader.DateTime(row, "sframe_visit");
                    s.sframe_supcode = reader.Text(row, "sframe_supcode");
                    s.eva_lot = reader.Text(row, "eva_lot");
                    s.eva_part = reader.Text(row, "eva_part");
                    s.eva_visit = reader.DateTime(row, "eva_visit");
                    s.eva_supcode = reader.Text(row, "eva_supcode");
                    s.eva2_lot = reader.Text(row, "eva2_lot");
                    s.eva2_part = reader.Text(row, "eva2_part");
                    s.eva2_visit = reader.DateTime(row, "eva2_visit");
                    s.eva2_supcode = reader.Text(row, "eva2_supcode");
                    s.jbox_lot = reader.Text(row, "jbox_lot");
                    s.jbox_part = reader.Text(row, "jbox_part");
                    s.jbox_visit = reader.DateTime(row, "jbox_visit");
                    s.jbox_supcode = reader.Text(row, "jbox_supcode");
                    s.jboxglue_lot = reader.Text(row, "jboxglue_lot");
                    s.jboxglue_part = reader.Text(row, "jboxglue_part");
                    s.jboxglue_visit = reader.DateTime(row, "jboxglue_visit");
                    s.jboxglue_supcode = reader.Text(row, "jboxglue_supcode");
                    s.frameglue_lot = reader.Text(row, "frameglue_lot");
                    s.frameglue_part = reader.Text(row, "frameglue_part");
                    s.frameglue_visit = reader.DateTime(row, "frameglue_visit");
                    s.frameglue_supcode = reader.Text(row, "frameglue_supcode");
                    s.solder_lot = reader.Text(row, "solder_lot");
                    s.solder_part = reader.Text(row, "solder_part");
                    s.solder_visit = reader.DateTime(row, "solder_visit");
                    s.solder_supcode = reader.Text(row, "solder_supcode");

                    // 附加
                    if (s.abglue_visit.HasValue) { s.abglue_stamp = s.abglue_visit.Value.Stamp(); s.abglue_lucid = s.abglue_visit.Value.Lucid(true, true, true); }
                    // As in AppendTrace, stamp and lucid text are set only for materials that have
                    // a visit time.
                    if (s.cell_visit.HasValue) { s.cell_stamp = s.cell_visit.Value.Stamp(); s.cell_lucid = s.cell_visit.Value.Lucid(true, true, true); }
                    if (s.glass_visit.HasValue) { s.glass_stamp = s.glass_visit.Value.Stamp(); s.glass_lucid = s.glass_visit.Value.Lucid(true, true, true); }
                    if (s.glass2_visit.HasValue) { s.glass2_stamp = s.glass2_visit.Value.Stamp(); s.glass2_lucid = s.glass2_visit.Value.Lucid(true, true, true); }
                    if (s.bksheet_visit.HasValue) { s.bksheet_stamp = s.bksheet_visit.Value.Stamp(); s.bksheet_lucid = s.bksheet_visit.Value.Lucid(true, true, true); }
                    if (s.huiliu_visit.HasValue) { s.huiliu_stamp = s.huiliu_visit.Value.Stamp(); s.huiliu_lucid = s.huiliu_visit.Value.Lucid(true, true, true); }
                    if (s.hulian_visit.HasValue) { s.hulian_stamp = s.hulian_visit.Value.Stamp(); s.hulian_lucid = s.hulian_visit.Value.Lucid(true, true, true); }
                    if (s.lframe_visit.HasValue) { s.lframe_stamp = s.lframe_visit.Value.Stamp(); s.lframe_lucid = s.lframe_visit.Value.Lucid(true, true, true); }
                    if (s.sframe_visit.HasValue) { s.sframe_stamp = s.sframe_visit.Value.Stamp(); s.sframe_lucid = s.sframe_visit.Value.Lucid(true, true, true); }
                    if (s.eva_visit.HasValue) { s.eva_stamp = s.eva_visit.Value.Stamp(); s.eva_lucid = s.eva_visit.Value.Lucid(true, true, true); }
                    if (s.eva2_visit.HasValue) { s.eva2_stamp = s.eva2_visit.Value.Stamp(); s.eva2_lucid = s.eva2_visit.Value.Lucid(true, true, true); }
                    if (s.jbox_visit.HasValue) { s.jbox_stamp = s.jbox_visit.Value.Stamp(); s.jbox_lucid = s.jbox_visit.Value.Lucid(true, true, true); }
                    if (s.jboxglue_visit.HasValue) { s.jboxglue_stamp = s.jboxglue_visit.Value.Stamp(); s.jboxglue_lucid = s.jboxglue_visit.Value.Lucid(true, true, true); }
                    if (s.frameglue_visit.HasValue) { s.frameglue_stamp = s.frameglue_visit.Value.Stamp(); s.frameglue_lucid = s.frameglue_visit.Value.Lucid(true, true, true); }
                    if (s.solder_visit.HasValue) { s.solder_stamp = s.solder_visit.Value.Stamp(); s.solder_lucid = s.solder_visit.Value.Lucid(true, true, true); }
                }
            }
        }

        /// <summary>
        /// Fills workstation, operator, grade and visit time for the QEL, MEL and HEL processes
        /// from mes_level2_iface.dbo.el. For each process it picks the row with the latest
        /// wks_visit_date rather than the largest id.
        /// </summary>
        void AppendEL(Dictionary<string, Serial> sd, string ss)
        {
            // SQL
            string sql = $@"
select
    c.serial_nbr as el_serial,
    max(c.qel_visit) as qel_visit, max(c.qel_wks) as qel_wks, max(c.qel_operator) as qel_operator, max(c.qel_grade) as qel_grade,
    max(c.mel_visit) as mel_visit, max(c.mel_wks) as mel_wks, max(c.mel_operator) as mel_operator, max(c.mel_grade) as mel_grade,
    max(c.hel_visit) as hel_visit, max(c.hel_wks) as hel_wks, max(c.hel_operator) as hel_operator, max(c.hel_grade) as hel_grade
from(
    select
        a.serial_nbr,
        case when a.process_code = 'QEL' then a.wks_visit_date else null end as qel_visit,
        case when a.process_code = 'QEL' then b.wks_id else null end as qel_wks,
        case when a.process_code = 'QEL' then b.operator else null end as qel_operator,
        case when a.process_code = 'QEL' then b.el_grade else null end as qel_grade,
        case when a.process_code = 'MEL' then a.wks_visit_date else null end as mel_visit,
        case when a.process_code = 'MEL' then b.wks_id else null end as mel_wks,
        case when a.process_code = 'MEL' then b.operator else null end as mel_operator,
        case when a.process_code = 'MEL' then b.el_grade else null end as mel_grade,
        case when a.process_code = 'HEL' then a.wks_visit_date else null end as hel_visit,
        case when a.process_code = 'HEL' then b.wks_id else null end as hel_wks,
        case when a.process_code = 'HEL' then b.operator else null end as hel_operator,
        case when a.process_code = 'HEL' then b.el_grade else null end as hel_grade
    from (
        select el.serial_nbr, el.process_code, max(el.wks_visit_date) as wks_visit_date
        from mes_level2_iface.dbo.el el
        where el.serial_nbr in {ss}
        group by el.serial_nbr, el.process_code
    ) a
    left join mes_level2_iface.dbo.el b on a.serial_nbr = b.serial_nbr and a.process_code = b.process_code and a.wks_visit_date = b.wks_visit_date
) c group by c.serial_nbr
";

            // 查询
            using (var reader = MesDB.Query(sql))
            {
                // The join back matches on serial, process and that latest date. When two rows
                // share the date, the outer max is taken per column, so each column holds the
                // larger of their values.
                if (!reader.Success) throw new SqlException(reader);
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // el_serial is the alias given to serial_nbr in the select.
                    var sn = reader.Text(row, "el_serial").ToTrim();
                    if (sn.IsEmpty() || !sd.ContainsKey(sn)) continue;
                    var s = sd[sn];
                    s.qel_visit = reader.DateTime(row, "qel_visit");
                    s.qel_wks_id = reader.Text(row, "qel_wks");
                    // Lowercased so it matches the keys AppendUser builds.
                    s.qel_username = reader.Text(row, "qel_operator").Lower();
                    // The grade comes from the row joined at the latest visit date of that
                    // process.
                    s.qel_grade = reader.Text(row, "qel_grade");
                    s.mel_visit = reader.DateTime(row, "mel_visit");
                    s.mel_wks_id = reader.Text(row, "mel_wks");
                    s.mel_username = reader.Text(row, "mel_operator").Lower();
                    s.mel_grade = reader.Text(row, "mel_grade");
                    s.hel_visit = reader.DateTime(row, "hel_visit");
                    s.hel_wks_id = reader.Text(row, "hel_wks");
                    s.hel_username = reader.Text(row, "hel_operator").Lower();
                    s.hel_grade = reader.Text(row, "hel_grade");

                    // 附加
                    if (s.qel_visit.HasValue) { s.qel_stamp = s.qel_visit.Value.Stamp(); s.qel_lucid = s.qel_visit.Value.Lucid(true, true, true); }
                    // Stamps are set only for EL processes the serial went through.
                    if (s.mel_visit.HasValue) { s.mel_stamp = s.mel_visit.Value.Stamp(); s.mel_lucid = s.mel_visit.Value.Lucid(true, true, true); }
                    if (s.hel_visit.HasValue) { s.hel_stamp = s.hel_visit.Value.Stamp(); s.hel_lucid = s.hel_visit.Value.Lucid(true, true, true); }
                }
            }
        }

        /// <summary>
        /// Copies the IV test row's measurements, workstation, visit time and operator onto each
        /// serial. Every column is selected but only the named ones are read. When a serial has
        /// several rows, each overwrites the previous one; the query sets no order, so which one
        /// remains depends on the database.
        /// </summary>
        void AppendIV(Dictionary<string, Serial> sd, string ss)
        {
            // SQL
            string sql = $"select * from mes_level2_iface.dbo.iv where serial_nbr in {ss}";

            // 查询
            using (var reader = MesDB.Query(sql))
            {
                if (!reader.Success) throw new SqlException(reader);
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // Trimmed to match the dictionary keys.
                    var sn = reader.Text(row, "serial_nbr").ToTrim();
                    if (sn.IsEmpty() || !sd.ContainsKey(sn)) continue;
                    var s = sd[sn];
                    s.iv_visit = reader.DateTime(row, "wks_visit_date");
                    s.iv_wks_id = reader.Text(row, "wks_id");
                    // Measurements are read as doubles by column name, so renaming a column in the
                    // table breaks only the matching field.
                    s.iv_pmax = reader.Double(row, "pmax");
                    s.iv_voc = reader.Double(row, "voc");
                    s.iv_isc = reader.Double(row, "isc");
                    s.iv_ipm = reader.Double(row, "ipm");
                    s.iv_vpm = reader.Double(row, "vpm");
                    s.iv_ff = reader.Double(row, "ff");
                    s.iv_eff = reader.Double(row, "eff");
                    s.iv_rs = reader.Double(row, "rs");
                    s.iv_rsh = reader.Double(row, "rsh");
                    s.iv_sun_ref = reader.Double(row, "sun_ref");
                    s.iv_std_isc = reader.Double(row, "std_isc");
                    s.iv_env_temp = reader.Double(row, "env_temp");
                    s.iv_surf_temp = reader.Double(row, "surf_temp");
                    // Lowercased for AppendUser, which also gives IV its shift fields.
                    s.iv_username = reader.Text(row, "operator").Lower();

                    // 附加
                    if (s.iv_visit.HasValue) { s.iv_stamp = s.iv_visit.Value.Stamp(); s.iv_lucid = s.iv_visit.Value.Lucid(true, true, true); }
                }
            }
        }

        /// <summary>
        /// Applies part-level attributes from the whole config_mat_attr table to every serial whose
        /// material slot holds that part number. It loops over every attribute row for every
        /// serial, and a row with any empty field is skipped.
        /// </summary>
        void AppendMatAttr(Serial[] serials)
        {
            string sql = $@"select * from config_mat_attr";
            using (var reader = MesDB.Query(sql))
            {
                if (!reader.Success) throw new SqlException(reader);
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    var part_nbr = reader.Text(row, "part_nbr");
                    var part_type = reader.Text(row, "part_type");
                    // Lowercased so the lowercase case labels match however the table stores the
                    // code.
                    var attr_code = reader.Text(row, "attr_code").Lower();
                    var attr_value = reader.Text(row, "attr_value");
                    if (part_nbr.IsEmpty() || part_type.IsEmpty() || attr_code.IsEmpty() || attr_value.IsEmpty()) continue;

                    // Inside this loop, every continue, including those within the switch, moves
                    // on to the next serial. So an attribute row applies to at most one slot per
                    // serial: the first slot, in the order below, whose part number equals
                    // part_nbr. A code that does not belong to that slot is ignored, even if a
                    // later slot would use it.
                    for (int x = 0; x < serials.Length; x++)
                    {
                        var s = serials[x];
                        // Cell is checked first, so a part number held in the cell slot is never
                        // applied to any other slot.
                        if (s.cell_part == part_nbr) switch (attr_code)
                            {
                                case "cell_color": s.cell_color = attr_value; continue;
                                case "cell_eff": s.cell_eff = attr_value; continue;
                                case "cell_grade": s.cell_grade = attr_value; continue;
                                case "cell_large": s.cell_large = attr_value; continue;
                                case "cell_size": s.cell_size = attr_value; continue;
                                case "cell_type": s.cell_type = attr_value; continue;
                                case "cell_uop": s.cell_uop = attr_value; continue;
                                case "cell_crys_type": s.cell_crys_type = attr_value; continue;
                                default: continue;
                            }
                        // Materials with a single attribute use an if and then always continue, so
                        // a non-matching code still ends the search for this serial.
                        if (s.abglue_part == part_nbr) { if (attr_code == "abglue_type") s.abglue_type = attr_value; continue; }
                        if (s.bksheet_part == part_nbr) switch (attr_code)
                            {
                                case "bks_color": s.bksheet_color = attr_value; continue;
                                case "bks_length": s.bksheet_length = attr_value; continue;
                                case "bks_width": s.bksheet_width = attr_value; continue;
                                case "bks_thickness": s.bksheet_thickness = attr_value; continue;
                                case "bks_larghezza": s.bksheet_larghezza = attr_value; continue;
                                default: continue;
                            }
                        if (s.eva_part == part_nbr) switch (attr_code)
                            {
                                case "eva_larghezza": s.eva_larghezza = attr_value; continue;
                                case "eva_length": s.eva_length = attr_value; continue;
                                case "eva_thickness": s.eva_thickness = attr_value; continue;
                                case "eva_width": s.eva_width = attr_value; continue;
                                default: continue;
                            }
                        if (s.eva2_part == part_nbr) switch (attr_code)
                            {
                                case "eva2_larghezza": s.eva2_larghezza = attr_value; continue;
                                case "eva2_length": s.eva2_length = attr_value; continue;
                                case "eva2_thickness": s.eva2_thickness = attr_value; continue;
                                case "eva2_width": s.eva2_width = attr_value; continue;
                                default: continue;
                            }
                        if (s.frameglue_part == part_nbr) { if (attr_code == "frameglue_type") s.frameglue_type = attr_value; continue; }
                        if (s.glass_part == part_nbr) switch (attr_code)
                            {
                                case "glass_length": s.glass_length = attr_value; continue;
                                case "glass_size": s.glass_size = attr_value; continue;
                                case "glass_thickness": s.glass_thickness = attr_value; continue;
                                case "glass_type": s.glass_type = attr_value; continue;
                                case "glass_width": s.glass_width = attr_value; continue;
                                default: continue;
                            }
                        // GLASS2 uses the same glass_* codes as GLASS, so one attribute row for a
                        // part fits either slot; it reaches this slot only when glass_part
                        // differs.
                        if (s.glass2_part == part_nbr) switch (attr_code)
                            {
                                case "glass_length": s.glass2_length = attr_value; continue;
                                case "glass_size": s.glass2_size = attr_value; continue;
                                case "glass_thickness": s.glass2_thickness = attr_value; continue;
                                case "glass_type": s.glass2_type = attr_value; continue;
                                case "glass_width": s.glass2_width = attr_value; continue;
                                default: continue;
                            }
                        if (s.huiliu_part == part_nbr) { if (attr_code == "huiliu_type") s.huiliu_type = attr_value; continue; }
                        if (s.hulian_part == part_nbr) { if (attr_code == "hulian_type") s.hulian_type = attr_value; continue; }
                        // LFRAME and SFRAME share the frame_* codes; a part held in both slots is
                        // filled only in the long-frame slot.
                        if (s.lframe_part == part_nbr) switch (attr_code)
                            {
                                case "frame_color": s.lframe_color = attr_value; continue;
                                case "frame_length": s.lframe_length = attr_value; continue;
                                case "frame_thickness": s.lframe_thickness = attr_value; continue;
                                case "frame_type": s.lframe_type = attr_value; continue;
                                default: continue;
                            }
                        if (s.jbox_part == part_nbr) switch (attr_code)
                            {
                                case "jbox_type": s.jbox_type = attr_value; continue;
                                case "jbox_diodetype": s.jbox_diodetype = attr_value; continue;
                                case "jbox_wirelength": s.jbox_wirelength = attr_value; continue;
                                default: continue;
                            }
                        if (s.jboxglue_part == part_nbr) { if (attr_code == "jboxglue_type") s.jboxglue_type = attr_value; continue; }
                        if (s.sframe_part == part_nbr) switch (attr_code)
                            {
                                case "frame_color": s.sframe_color = attr_value; continue;
                                case "frame_length": s.sframe_length = attr_value; continue;
                                case "frame_thickness": s.sframe_thickness = attr_value; continue;
                                case "frame_type": s.sframe_type = attr_value; continue;
                                default: continue;
                            }
                        // Solder is the last slot, so no continue is needed after it.
                        if (s.solder_part == part_nbr) if (attr_code == "solder_type") s.solder_type = attr_value;
                    }
                }
            }
        }

        /// <summary>
        /// Applies lot-specific cell attributes: a row applies only when both part and lot match
        /// the serial's cell part and cell lot. It uses the same codes as the cell branch of
        /// AppendMatAttr, so running after it lets these values replace the part-level ones. A
        /// failed query returns and leaves the serials unchanged.
        /// </summary>
        void AppendCellAttr(Serial[] serials)
        {
            string sql = $@"select * from config_mat_cell_attr";
            using (var reader = MesDB.Query(sql))
            {
                if (!reader.Success) return;
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    var lot_nbr = reader.Text(row, "lot_nbr");
                    var part_nbr = reader.Text(row, "part_nbr");
                    // Lowercased to match the case labels, as in AppendMatAttr.
                    var attr_code = reader.Text(row, "attr_code").Lower();
                    var attr_value = reader.Text(row, "attr_value");
                    if (lot_nbr.IsEmpty() || part_nbr.IsEmpty() || attr_code.IsEmpty() || attr_value.IsEmpty()) continue;

                    for (int x = 0; x < serials.Length; x++)
                    {
                        var s = serials[x];
                        // Both part and lot must match; serials with another cell lot keep their
                        // part-level values.
                        if (s.cell_part != part_nbr || s.cell_lot != lot_nbr) continue;

                        switch (attr_code)
                        {
                            case "cell_color": s.cell_color = attr_value; continue;
                            case "cell_eff": s.cell_eff = attr_value; continue;
                            case "cell_grade": s.cell_grade = attr_value; continue;
                            case "cell_large": s.cell_large = attr_value; continue;
                            case "cell_size": s.cell_size = attr_value; continue;
                            case "cell_type": s.cell_type = attr_value; continue;
                            case "cell_uop": s.cell_uop = attr_value; continue;
                            case "cell_crys_type": s.cell_crys_type = attr_value; continue;
                            default: continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives each material's spec field from one attribute set earlier. It uses the type for
        /// abglue, frameglue, huiliu, hulian, jbox and jboxglue, the length for bksheet, eva, eva2,
        /// lframe and sframe, and the size for cell, glass and glass2. It must run after
        /// AppendMatAttr and AppendCellAttr, or the specs copy unset values.
        /// </summary>
        void AppendSpec(Serial[] serials)
        {
            int length = serials.Length;
            for (int x = 0; x < length; x++)
            {
                var s = serials[x];
                s.abglue_spec = s.abglue_type;
                s.bksheet_spec = s.bksheet_length;
                s.cell_spec = s.cell_size;
                s.eva_spec = s.eva_length;
                s.eva2_spec = s.eva2_length;
                s.frameglue_spec = s.frameglue_type;
                s.glass_spec = s.glass_size;
                s.glass2_spec = s.glass2_size;
                s.huiliu_spec = s.huiliu_type;
                s.hulian_spec = s.hulian_type;
                s.jbox_spec = s.jbox_type;
                s.jboxglue_spec = s.jboxglue_type;
                s.lframe_spec = s.lframe_length;
                s.sframe_spec = s.sframe_length;
                s.solder_type = s.solder_type;
            }
        }

        /// <summary>
        /// Maps each material's supplier code, set by AppendCost, to its description from
        /// master_supplier. Entries with an empty code or description are not added to the map.
        /// </summary>
        void AppendSupplier(Serial[] serials)
        {
            // SQL
            string sql = $@"select supplier_code, descriptions from mes_level4_iface.dbo.master_supplier";

            // 数据
            var sd = new TextSet(false);
            // The supplier table is loaded in full once per batch and shared by every serial.
            using (var reader = MesDB.Query(sql))
            {
                var rows = reader.Rows;
                // An empty supplier table returns before any serial is touched, leaving every
                // supdesc unset.
                if (rows < 1) return;
                for (int row = 0; row < rows; row++)
                {
                    var code = reader.Text(row, 0);
                    var desc = reader.Text(row, 1);
                    if (code.IsEmpty() || desc.IsEmpty()) continue;
                    // A repeated code keeps the last description read.
                    sd[code] = desc;
                }
            }

            // 附加
            int length = serials.Length;
            // Each material looks up its own supplier code, so materials of one serial can map to
            // different suppliers.
            for (int index = 0; index < length; index++)
            {
                var s = serials[index];
                s.abglue_supdesc = sd[s.abglue_supcode];
                s.bksheet_supdesc = sd[s.bksheet_supcode];
                s.cell_supdesc = sd[s.cell_supcode];
                s.eva_supdesc = sd[s.eva_supcode];
                s.eva2_supdesc = sd[s.eva2_supcode];
                s.eva3_supdesc = sd[s.eva3_supcode];
                s.frameglue_supdesc = sd[s.frameglue_supcode];
                s.glass_supdesc = sd[s.glass_supcode];
                s.glass2_supdesc = sd[s.glass2_supcode];
                s.huiliu_supdesc = sd[s.huiliu_supcode];
                s.hulian_supdesc = sd[s.hulian_supcode];
                s.jbox_supdesc = sd[s.jbox_supcode];
                s.jboxglue_supdesc = sd[s.jboxglue_supcode];
                s.lframe_supdesc = sd[s.lframe_supcode];
                s.sframe_supdesc = sd[s.sframe_supcode];
                s.solder_supdesc = sd[s.solder_supcode];
            }
        }

        /// <summary>
        /// Loads config_workstation, with its area and line descriptions, into five maps keyed by
        /// wks_id. It then fills description, area and line fields for the seven trace processes
        /// and for IV, QEL, MEL and HEL, using the ids those earlier steps set.
        /// </summary>
        void AppendWks(Serial[] serials)
        {
            var 工站描述 = new TextSet(false);
            var 线体编码 = new TextSet(false);
            var 线体描述 = new TextSet(false);
            var 区域编码 = new TextSet(false);
            var 区域描述 = new TextSet(false);

            // SQL
            string sql = $@"
select w.wks_id, w.wks_desc, w.area_code, a.descriptions as area_desc, w.line_id, l.descriptions as line_desc
from config_workstation w
left join df_areas a on w.area_code = a.area_code
left join df_lines l on w.line_id = l.line_id
";
            // The whole workstation table is read once per batch; the left joins keep workstations
            // that lack an area or a line.
            using (var reader = MesDB.Query(sql))
            {
                if (!reader.Success) throw new SqlException(reader);
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // Positions follow the select: 0 id, 1 description, 2 area code, 3 area
                    // description, 4 line id, 5 line description.
                    var id = reader.Text(row, 0);
                    // Rows without an id are skipped; when an id repeats, the last row read wins
                    // in all five maps.
                    if (id.IsEmpty()) continue;
                    工站描述[id] = reader.Text(row, 1);
                    区域编码[id] = reader.Text(row, 2);
                    区域描述[id] = reader.Text(row, 3);
                    线体编码[id] = reader.Text(row, 4);
                    线体描述[id] = reader.Text(row, 5);
                }
            }

            // Every serial in the batch gets the same lookups, whatever stations it actually
            // visited.
            int length = serials.Length;
            for (int index = 0; index < length; index++)
            {
                var s = serials[index];
                s.m10_wks_desc = 工站描述[s.m10_wks_id];
                s.m15_wks_desc = 工站描述[s.m15_wks_id];
                s.n30_wks_desc = 工站描述[s.n30_wks_id];
                s.n40_wks_desc = 工站描述[s.n40_wks_id];
                s.m45_wks_desc = 工站描述[s.m45_wks_id];
                s.n50_wks_desc = 工站描述[s.n50_wks_id];
                s.n60_wks_desc = 工站描述[s.n60_wks_id];

                s.m10_area_code = 区域编码[s.m10_wks_id];
                s.m15_area_code = 区域编码[s.m15_wks_id];
                s.n30_area_code = 区域编码[s.n30_wks_id];
                s.n40_area_code = 区域编码[s.n40_wks_id];
                s.m45_area_code = 区域编码[s.m45_wks_id];
                s.n50_area_code = 区域编码[s.n50_wks_id];
                s.n60_area_code = 区域编码[s.n60_wks_id];

                s.m10_area_desc = 区域描述[s.m10_wks_id];
                s.m15_area_desc = 区域描述[s.m15_wks_id];
                s.n30_area_desc = 区域描述[s.n30_wks_id];
                s.n40_area_desc = 区域描述[s.n40_wks_id];
                s.m45_area_desc = 区域描述[s.m45_wks_id];
                s.n50_area_desc = 区域描述[s.n50_wks_id];
                s.n60_area_desc = 区域描述[s.n60_wks_id];

                s.m10_line_id = 线体编码[s.m10_wks_id];
                s.m15_line_id = 线体编码[s.m15_wks_id];
                s.n30_line_id = 线体编码[s.n30_wks_id];
                s.n40_line_id = 线体编码[s.n40_wks_id];
                s.m45_line_id = 线体编码[s.m45_wks_id];
                s.n50_line_id = 线体编码[s.n50_wks_id];
                s.n60_line_id = 线体编码[s.n60_wks_id];

                s.m10_line_desc = 线体描述[s.m10_wks_id];
                s.m15_line_desc = 线体描述[s.m15_wks_id];
                s.n30_line_desc = 线体描述[s.n30_wks_id];
                s.n40_line_desc = 线体描述[s.n40_wks_id];
                s.m45_line_desc = 线体描述[s.m45_wks_id];
                s.n50_line_desc = 线体描述[s.n50_wks_id];
                s.n60_line_desc = 线体描述[s.n60_wks_id];

                // The IV workstation comes from AppendIV, not from the trace visits.
                s.iv_wks_desc = 工站描述[s.iv_wks_id];
                s.iv_area_code = 区域编码[s.iv_wks_id];
                s.iv_area_desc = 区域描述[s.iv_wks_id];
                s.iv_line_id = 线体编码[s.iv_wks_id];
                s.iv_line_desc = 线体描述[s.iv_wks_id];

                // QEL, MEL and HEL use the workstation ids set by AppendEL.
                s.qel_wks_desc = 工站描述[s.qel_wks_id];
                s.qel_area_code = 区域编码[s.qel_wks_id];
                s.qel_area_desc = 区域描述[s.qel_wks_id];
                s.qel_line_id = 线体编码[s.qel_wks_id];
                s.qel_line_desc = 线体描述[s.qel_wks_id];

                s.mel_wks_desc = 工站描述[s.mel_wks_id];
                s.mel_area_code = 区域编码[s.mel_wks_id];
                s.mel_area_desc = 区域描述[s.mel_wks_id];
                s.mel_line_id = 线体编码[s.mel_wks_id];
                s.mel_line_desc = 线体描述[s.mel_wks_id];

                s.hel_wks_desc = 工站描述[s.hel_wks_id];
                s.hel_area_code = 区域编码[s.hel_wks_id];
                s.hel_area_desc = 区域描述[s.hel_wks_id];
                s.hel_line_id = 线体编码[s.hel_wks_id];
                s.hel_line_desc = 线体描述[s.hel_wks_id];
            }
        }

        /// <summary>
        /// Loads every user's nickname and shift from df_user, keyed by lowercased username so they
        /// match the lowercased operators set by AppendTrace, AppendEL and AppendIV. The trace
        /// processes get only a nickname, because their shift type came from the visit row; IV and
        /// the EL processes also get a shift code and description from the user's record.
        /// </summary>
        void AppendUser(Serial[] serials)
        {
            // SQL
            string sql = $@"
select a.username, a.nickname, b.descriptions as shift_desc, a.shift_code
from mes_auth.dbo.df_user a 
left join df_shift_type b on a.shift_code = b.shift_type
";

            // 数据
            var 用户昵称 = new TextSet(false);
            var 班制描述 = new TextSet(false);
            var 班制编码 = new TextSet(false);
            // The user table is read in full once per batch.
            using (var reader = MesDB.Query(sql))
            {
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // Lowercased on this side as well, so the match does not depend on case.
                    var username = reader.Text(row, 0).Lower();
                    var nickname = reader.Text(row, 1);
                    var shift_desc = reader.Text(row, 2);
                    var shift_type = reader.Text(row, 3);
                    // Rows without a username are skipped; a repeated username keeps the last row
                    // read.
                    if (username.IsEmpty()) continue;
                    用户昵称[username] = nickname;
                    班制描述[username] = shift_desc;
                    班制编码[username] = shift_type;
                }
            }

            // 附加
            int length = serials.Length;
            for (int index = 0; index < length; index++)
            {
                var s = serials[index];
                s.m10_nickname = 用户昵称[s.m10_username];
                s.m15_nickname = 用户昵称[s.m15_username];
                s.n30_nickname = 用户昵称[s.n30_username];
                s.n40_nickname = 用户昵称[s.n40_username];
                s.m45_nickname = 用户昵称[s.m45_username];
                s.n50_nickname = 用户昵称[s.n50_username];
                s.n60_nickname = 用户昵称[s.n60_username];
                // IV's shift comes from the operator's record, not from the test row.
                s.iv_nickname = 用户昵称[s.iv_username];
                s.iv_shift_type = 班制编码[s.iv_username];
                s.iv_shift_desc = 班制描述[s.iv_username];
                s.qel_nickname = 用户昵称[s.qel_username];
                s.qel_shift_type = 班制编码[s.qel_username];
                s.qel_shift_desc = 班制描述[s.qel_username];
                s.mel_nickname = 用户昵称[s.mel_username];
                s.mel_shift_type = 班制编码[s.mel_username];
                s.mel_shift_desc = 班制描述[s.mel_username];
                s.hel_nickname = 用户昵称[s.hel_username];
                s.hel_shift_type = 班制编码[s.hel_username];
                s.hel_shift_desc = 班制描述[s.hel_username];
            }
        }


        /// <summary>
        /// Turns the shift type recorded on each trace visit into a description from df_shift_type,
        /// for the seven trace processes only.
        /// </summary>
        void AppendShift(Serial[] serials)
        {
            // SQL
            string sql = $@"select shift_type, descriptions from df_shift_type";

            // 数据
            var 班制描述 = new TextSet(false);
            using (var reader = MesDB.Query(sql))
            {
                var rows = reader.Rows;
                for (int row = 0; row < rows; row++)
                {
                    // Every row is stored as read; a repeated shift_type keeps the last
                    // description.
                    var st = reader.Text(row, 0);
                    var sd = reader.Text(row, 1);
                    班制描述[st] = sd;
                }
            }

            // 附加
            int length = serials.Length;
            // Each process uses the shift type that AppendTrace copied from its latest visit.
            for (int index = 0; index < length; index++)
            {
                var s = serials[index];
                s.m10_shift_desc = 班制描述[s.m10_shift_type];
                s.m15_shift_desc = 班制描述[s.m15_shift_type];
                s.n30_shift_desc = 班制描述[s.n30_shift_type];
                s.n40_shift_desc = 班制描述[s.n40_shift_type];
                s.m45_shift_desc = 班制描述[s.m45_shift_type];
                s.n50_shift_desc = 班制描述[s.n50_shift_type];
                s.n60_shift_desc = 班制描述[s.n60_shift_type];
            }
        }

        /// <summary>
        /// Returns the serial numbers from the given IN list that the Poly database holds with
        /// _flag = 1, the Flag value Execute sets on every Serial it sends.
        /// </summary>
        string[] QueryPolySerials(string ss)
        {
            // ss must already be a quoted IN list like the one Execute builds.
            string sql = $"select serial_nbr from serial where _flag = 1 and serial_nbr in {ss}";
            return PolyDB.Column(sql);
        }

        /// <summary>
        /// Walks trace_workstation_visit from the start in batches of Limit visits, without the
        /// profile filter. For each batch it logs the first and last grouped aiid and the span
        /// between them. It sends nothing and stops at the first empty batch.
        /// </summary>
        void Test()
        {
            // Starting at 0 reads from the lowest aiid onward.
            long max = 0;
            // There is no Breaking check, so the loop ends only on an empty batch or a failed
            // query.
            while (true)
            {
                // sql
                string sql = $@"
select max(x.aiid) as aiid, x.serial_nbr
from (
    select top {Limit} aiid, serial_nbr from trace_workstation_visit where aiid > {max} order by aiid
) x
group by x.serial_nbr order by aiid
";

                // 查询
                long sid = 0;
                long eid = 0;
                using (var reader = MesDB.Query(sql))
                {
                    // A failed query throws with the reader's message and ends the walk.
                    if (!reader.Success) throw new Exception(reader.Message);
                    var rows = reader.Rows;
                    // An empty batch leaves the loop before eid is used.
                    if (rows < 1) break;

                    for (int row = 0; row < rows; row++)
                    {
                        // Rows come ordered by aiid, so the first row sets sid and the last leaves
                        // the largest value in eid.
                        var aiid = reader.Int64(row, 0);
                        if (sid == 0) sid = aiid;
                        eid = aiid;
                    }

                    // The span counts ids from sid to eid inclusive. Example: begin 10 and end
                    // 5009 give span 5000.
                    var rngid = eid - sid + 1;
                    Logger.Write($"previous={max}，rows={rows}，begin={sid}，end={eid}，span={rngid}");
                }
                // The next batch starts after the largest aiid seen, the same resume rule Trace
                // follows through serial_trace.
                max = eid;
            }
            // Logged once, after an empty batch ends the walk.
            Logger.Write("finished");
        }
    }
}
