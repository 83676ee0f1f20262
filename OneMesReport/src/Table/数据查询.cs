/*
 * Builds a per-module traceability report from the MES databases. Serials turns filter arguments
 * into a SELECT INTO a session-local temporary table and returns the chosen serial numbers. Query
 * or Query2 then read that table through one main query and several pivoting sub-queries, and
 * Append merges each sub-query's columns into the main rows by serial. Three passes follow: the
 * first copies values into new rows under Chinese report labels, the second adds names, shifts,
 * suppliers, material attributes and laminator positions from lookup tables, and the third derives
 * rated power and power loss. Every statement shares the one client in dao and the table name in
 * TempTable, so Serials must run first on the same instance, and Dispose drops the table before it
 * releases the client.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesAuth;
using One.MesMain;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesReport.Table
{
    #region 声明

    /// <summary>
    /// Each instance holds one client and at most one remembered temp table name. A second call to
    /// Serials replaces the name, so Dispose drops only the table created by the last call. Query
    /// and Query2 also read OneProgram.ProfileName to decide which report columns to fill.
    /// </summary>
    public sealed class 数据查询 : IDisposable
    {
        #region 构造

        /// <summary>
        /// This is the only client in the class, and every statement, including the temp table's
        /// creation and drop, runs through it. The '#' table exists only on this client's session,
        /// so no other client can read it.
        /// </summary>
        IDbClient dao;

        public 数据查询(IDbClient mes_main = null)
        {
            // When no client is passed, the instance opens its own MES main connection. A client
            // that is passed in is also disposed by Dispose, so the caller hands over ownership.
            if (!mes_main.NotNull())
            {
                // MesMain(true) provides the client when the caller supplies none, and this
                // instance then releases it in Dispose.
                dao = OneSources.MesMain(true);
                return;
            }
            dao = mes_main;
        }

        public void Dispose()
        {
            // The table is dropped before the client is disposed because the drop needs the same
            // session that created it.
            DropTempTable();
            // RuntimeUtility.Dispose is given dao whether the constructor created it or received
            // it from the caller.
            RuntimeUtility.Dispose(dao);
        }

         /// <summary>
         /// This is null until Serials runs, and afterwards holds the current temporary table name.
         /// Every SQL string in Query and Query2 concatenates this field, so they read whichever
         /// table Serials created last.
         /// </summary>
         string TempTable;
        string GenTempTable()
        {
           
            // The '#' prefix makes this a SQL Server session-local temporary table, so it exists
            // only on the connection held by dao. Serials must run before Query or Query2 on the
            // same instance, because every later statement reads this table by name.
            var table = "#dataquery_" + Apewer.TextUtility.Key().Substring(0, 8);
            // The name is remembered as soon as it is generated, before any statement has created
            // the table, so DropTempTable will issue a drop for it even if the SELECT INTO never
            // ran.
            TempTable = table;
            return table;
        }

        void DropTempTable()
        {
            // Nothing is dropped if Serials was never called, so disposing an instance that only
            // ran lookups issues no DDL.
            if (TempTable.IsEmpty()) return;
            // The name is plain concatenation with no quoting. It is safe to embed because it is
            // built only from the fixed prefix and a generated key.
            var ddl = "drop table " + TempTable;
            // The return value of Execute is not examined, so Dispose goes on to release the
            // client whatever the drop returns.
            dao.Execute(ddl);
        }

        #endregion

        #region 查询

        /// <summary>根据筛选条件填充临时表。</summary>
        public string[] Serials(string[] workorders, string[] serials, string serialBegin, string serialEnd, string serialStatus, string traceProcessCode, Class<DateTime> traceBegin, Class<DateTime> traceEnd, string[] pallets = null)
        {
            // 拆分工单、组件编号。
            var wos = "";
            // Each of the three lists goes through the same steps: trim, escape, quote and join.
            // For example, work orders W1 and O'K become 'W1', 'O''K', and the whole string is
            // placed inside an IN list below.
            var trim_workorder = workorders.Trim(true);
            // Quotes are doubled by Escape before the values are joined into an IN list. An empty
            // list leaves wos empty, so no work order filter is added.
            if (trim_workorder.Length > 0) wos = "'" + string.Join("', '", trim_workorder.Select(x => Escape(x))) + "'";
            // ses follows the same pattern for explicit serial numbers. It is left empty when no
            // serials survive the trim.
            var ses = "";
            var trim_serial = serials.Trim(true);
            // Serial numbers given here filter asm.serial_nbr exactly. Range bounds are handled
            // separately through serialBegin and serialEnd.
            if (trim_serial.Length > 0 ) ses = "'" + string.Join("', '", trim_serial.Select(x => Escape(x))) + "'";
            // pas holds quoted pallet numbers. pallets is optional, and the same empty check
            // decides whether the pallet filter is added.
            var pas = "";
            var trim_pallet = pallets.Trim(true);
            // Pallet numbers filter asm.pallet_nbr, the pallet recorded on the module itself
            // rather than one found through pack_pallets.
            if (trim_pallet.Length > 0) pas = "'" + string.Join("', '", trim_pallet.Select(x => Escape(x))) + "'";
            // The temp table name is fixed here, before any of the SQL text that embeds it is
            // built, so TempTable is already set when the branches below concatenate it.
            GenTempTable();

            // This stays empty only until one of the four branches below assigns the SELECT INTO
            // statement, and each branch assigns it.
            string insert = "";

            // Conditions gathered here are joined with AND. The three trace branches join them
            // without a count check, but they are entered only when a time bound exists, and that
            // bound always adds at least one condition first.
            var where = new List<string>();
            // Work order filter on assembly_status. An empty wos means no work orders were
            // supplied after trimming.
            if (wos.NotEmpty()) where.Add("asm.workorder in (" + wos + ")");
            if (ses.NotEmpty()) where.Add("asm.serial_nbr in (" + ses + ")"  );
            // Range bounds compare serial numbers as strings, so they follow the database's text
            // ordering. For example, 'A100' sorts before 'A99' because '1' precedes '9'.
            if (serialBegin.NotEmpty()) where.Add("asm.serial_nbr >= '" + Escape(serialBegin) + "'");
            // The upper bound is inclusive, like the lower one. Either bound may be given alone to
            // get an open-ended range.
            if (serialEnd.NotEmpty()) where.Add("asm.serial_nbr <= '" + Escape(serialEnd) + "'"  );
            // A single status code such as 'G' or 'H' must match asm.serial_status exactly.
            // main_sql maps the same codes to readable descriptions.
            if (serialStatus.NotEmpty()) where.Add("asm.serial_status = '" + Escape(serialStatus) + "'");
            // The pallet filter joins the others with AND, so combining it with work orders
            // narrows the selection further rather than widening it.
            if (pas.NotEmpty()) where.Add("asm.pallet_nbr in (" + pas + ")");

            // 关联组件过站信息。
            if (traceProcessCode == "IV" && (traceBegin || traceEnd))
            {
                // traceBegin and traceEnd are tested directly as conditions, and a bound is added
                // only when its test passes. Its value is written with date, time, milliseconds
                // and separators so that SQL Server can compare it with the visit column.
                if (traceBegin) where.Add("iv.visit >= '" + traceBegin.Value.Lucid(date: true, time: true, mill: true, split: true) + "'"  );
                // The end bound is inclusive and uses the same literal format as the begin bound.
                if (traceEnd) where.Add("iv.visit <= '" + traceEnd.Value.Lucid(date: true, time: true, mill: true, split: true) + "'"  );
// The inner query reduces iv to each serial's latest visit, and the outer group by keeps one row
// per module with columns serial_nbr and visit. The time condition tests iv.visit in the outer
// WHERE, so a module with no IV record has a null visit and is excluded despite the left join.
insert = @"
select asm.serial_nbr, max(iv.visit)as visit
into " + TempTable + @"
from assembly_status asm
left join (
    select serial_nbr, max(wks_visit_date) as visit
    from mes_level2_iface.dbo.iv
    group by serial_nbr
) iv on iv.serial_nbr = asm.serial_nbr
where " + string.Join(" and ", where) + @"
group by asm.serial_nbr";
            }
            else if (traceProcessCode != null && traceProcessCode.EndsWith("EL") && (traceBegin || traceEnd))
            {
                // The code must end in EL, for example QEL, MEL or HEL. It is checked after "IV",
                // and "IV" cannot reach this branch.
                if (traceBegin) where.Add("el.visit >= '" + traceBegin.Value.Lucid(date: true, time: true, mill: true, split: true) + "'"  );
                // As in the IV branch, the bound tests the pivoted visit column, so modules
                // without a matching EL record are excluded.
                if (traceEnd) where.Add("el.visit <= '" + traceEnd.Value.Lucid(date: true, time: true, mill: true, split: true) + "'"  );
// The same process code, escaped, filters el.process_code inside the sub-query. The bound
// therefore applies to the latest visit of that one EL stage, not to any EL stage.
insert = @"
select asm.serial_nbr, max(el.visit)as visit
into " + TempTable + @"
from assembly_status asm
left join (
    select serial_nbr, max(wks_visit_date) as visit
    from mes_level2_iface.dbo.el
    where process_code = '" + Escape(traceProcessCode) + @"'
    group by serial_nbr
) el on el.serial_nbr = asm.serial_nbr
where " + string.Join(" and ", where) + @"
group by asm.serial_nbr";
            }
            // 关联托盘包装信息。
            else if (traceProcessCode == "PACK" && (traceBegin || traceEnd))
            {
                // The bound applies to pack_pallets.end_time, which is reached through the
                // module's pallet number.
                if (traceBegin) where.Add("pack.end_time >= '" + traceBegin.Value.Lucid(date: true, time: true, mill: true, split: true) + "'"  );
                // A module with no pallet, or whose pallet has no pack_pallets row, has a null
                // end_time and fails the bound.
                if (traceEnd) where.Add("pack.end_time <= '" + traceEnd.Value.Lucid(date: true, time: true, mill: true, split: true) + "'"   );
// Only serial_nbr goes into this table, and the group by removes repeats if one pallet number
// matches several pack rows.
insert = @"
select asm.serial_nbr 
into " + TempTable + @"
from assembly_status asm
left join pack_pallets pack on asm.pallet_nbr = pack.pallet_nbr
where " + string.Join(" and ", where) + @"
group by asm.serial_nbr";
            }
            // 其它情况按组件创建时间筛选。
            else
            {
                // Any other process code, or none, filters on the module's creation time.
                if (traceBegin || traceEnd)
                {
                    // Creation time is compared on assembly_status directly, with no join, so this
                    // statement carries no group by.
                    if (traceBegin) where.Add("asm.create_date >= '" + traceBegin.Value.Lucid(date: true, time: true, mill: true, split: true) + "'");
                    // Both bounds may be combined with the list and status filters gathered
                    // earlier, which are already in where.
                    if (traceEnd) where.Add("asm.create_date <= '" + traceEnd.Value.Lucid(date: true, time: true, mill: true, split: true) + "'");
                    // The temp table created here has the single column serial_nbr, which is the
                    // only column Query and Query2 read from it.
                    insert = "select asm.serial_nbr into " + TempTable + " from assembly_status asm where " + string.Join(" and ", where);
                }
                else
                {
                    // With no filter at all, every module in assembly_status goes into the temp
                    // table.
                    insert = "select asm.serial_nbr into " + TempTable + " from assembly_status asm";
                    // List, range and status filters still apply in this branch when no time bound
                    // is set. Only when none of them was given does the statement run with no
                    // WHERE clause.
                    if (where.Count > 0) insert += " where " + string.Join(" and ", where);
                }
            }
            // The second statement returns the selected serials, and the table stays in place for
            // Query or Query2.
            insert += ";\r\n select serial_nbr from " + TempTable;
            // dao.Column receives the two-statement batch on the session that owns the temp table.
            // Its string array is what callers should pass to Query or Query2 as serials.
            return dao.Column(insert, true);
        }


        /// <summary>
        /// Rows come from the temp table filled by Serials. The serials argument is used only for
        /// the laminator position and the solidify log lookup, so it should match what Serials
        /// returned.
        /// </summary>
        public ObjectSet[] Query(string[] serials)
        {

            // The trimmed list only decides whether the method runs at all. The report rows
            // themselves come from the temp table, not from this list.
            var code_array = serials.Trim(true);
            // An empty or blank list returns an empty array before any statement runs, so nothing
            // here touches TempTable in that case.
            if (code_array.IsEmpty()) return new ObjectSet[0];
            var _in = "('" + string.Join("', '", code_array) + "')";

            // This builds one row per module from trace_componnet_lot. The inner query keeps the
            // highest aiid for each serial and part_type, that is one record per material type.
            // The CASE columns then spread that record into type-specific columns, and max() folds
            // them into a single row per serial. Because of the right join, serials in the temp
            // table with no material records still produce a row, but its serial column is null.
            var cost_sql = @"
select
        cost.serial_nbr as cost_serial,
        max(cost.cell_lot) as cell_lot, max(cost.cell_part) as cell_part, max(cost.cell_visit) as cell_visit, max(cost.cell_supcode) as cell_supcode,
        max(cost.glass_lot) as glass_lot, max(cost.glass_part) as glass_part, max(cost.glass_visit) as glass_visit, max(cost.glass_supcode) as glass_supcode,
        max(cost.bksheet_lot) as bksheet_lot, max(cost.bksheet_part) as bksheet_part, max(cost.bksheet_visit) as bksheet_visit, max(cost.bksheet_supcode) as bksheet_supcode,
        max(cost.huiliu_lot) as huiliu_lot, max(cost.huiliu_part) as huiliu_part, max(cost.huiliu_visit) as huiliu_visit, max(cost.huiliu_supcode) as huiliu_supcode,
        max(cost.lframe_lot) as lframe_lot, max(cost.lframe_part) as lframe_part, max(cost.lframe_visit) as lframe_visit, max(cost.lframe_supcode) as lframe_supcode,
        max(cost.eva_lot) as eva_lot, max(cost.eva_part) as eva_part, max(cost.eva_visit) as eva_visit, max(cost.eva_supcode) as eva_supcode,
        max(cost.eva2_lot) as eva2_lot, max(cost.eva2_part) as eva2_part, max(cost.eva2_visit) as eva2_visit, max(cost.eva2_supcode) as eva2_supcode,
        max(cost.jbox_lot) as jbox_lot, max(cost.jbox_part) as jbox_part, max(cost.jbox_visit) as jbox_visit, max(cost.jbox_supcode) as jbox_supcode,
        max(cost.jboxglue_lot) as jboxglue_lot, max(cost.jboxglue_part) as jboxglue_part, max(cost.jboxglue_visit) as jboxglue_visit, max(cost.jboxglue_supcode) as jboxglue_supcode,
        max(cost.glue_lot) as glue_lot, max(cost.glue_supcode) as glue_supcode,
        max(cost.frameglue_lot) as frameglue_lot, max(cost.frameglue_part) as frameglue_part, max(cost.frameglue_visit) as frameglue_visit, max(cost.frameglue_supcode) as frameglue_supcode,

	max( cost.abglue_lot) as abglue_lot, max( cost. abglue_desc) as abglue_desc,  max( cost.abglue_supcode) as abglue_supcode,
	max( cost.aglue_lot) as aglue_lot, max( cost. aglue_desc) as aglue_desc,  max( cost.aglue_supcode) as aglue_supcode,
	max( cost.bglue_lot) as bglue_lot, max( cost. bglue_desc) as bglue_desc,  max( cost.bglue_supcode) as bglue_supcode,
    max( cost.solder_lot) as solder_lot, max( cost.solder_desc) as solder_desc, max( cost.solder_supcode) as solder_supcode, 
  max( cost.eva1_lot) as eva1_lot,   max( cost.eva1_desc) as eva1_desc,  max( cost. eva1_supcode) as eva1_supcode,
  --max( cost.eva2_lot) as eva2_lot,   max( cost.eva2_part) as eva2_part,	max( cost. eva2_supcode) as eva2_supcode,
	max( cost. eva3_lot) as eva3_lot,   max( cost.eva3_desc) as eva3_desc,	max( cost. eva3_supcode) as eva3_supcode,
	max( cost. eva4_lot) as eva4_lot,  max( cost. eva4_desc) as eva4_desc,	max( cost. eva4_supcode) as eva4_supcode,
	max( cost. eva5_lot) as eva5_lot,   max( cost.eva5_desc) as eva5_desc,	max( cost. eva5_supcode) as eva5_supcode,
	 max( cost.glass1_lot) as glass1_lot,  max( cost. glass1_desc) as glass1_desc,	 max( cost.glass1_supcode) as glass1_supcode,
	 max( cost.glass2_lot) as glass2_lot,   max( cost.glass2_desc) as glass2_desc,	 max( cost.glass2_supcode) as glass2_supcode,
	 max( cost.insulat_lot) as insulat_lot,   max( cost.insulat_desc) as insulat_desc,	 max( cost.insulat_supcode) as insulat_supcode,
	 max( cost.sframe_lot) as sframe_lot,   max( cost.sframe_desc) as sframe_desc,	 max( cost.sframe_supcode) as sframe_supcode,
	 max( cost.connector_lot) as connector_lot,   max( cost.connector_desc) as connector_desc,   max( cost.connector_supcode) as connector_supcode,
	 max( cost.hulian_lot) as hulian_lot,   max( cost.hulian_desc) as hulian_desc,max( cost.hulian_supcode) as hulian_supcode,
	 max( cost.potting_lot) as potting_lot,   max( cost.potting_desc) as potting_desc,	 max( cost.potting_supcode) as potting_supcode,
  	max( cost. sealant_lot) as sealant_lot,  max( cost. sealant_desc) as sealant_desc,	 max( cost.sealant_supcode) as sealant_supcode,

max( cost.jboxglue_desc) as jboxglue_desc,
max( cost.jbox_desc) as jbox_desc,
max( cost.eva_desc) as eva_desc,
max( cost.eva2_desc) as eva2_desc,
max( cost.lframe_desc) as lframe_desc,
max( cost.huiliu_desc) as huiliu_desc,
max( cost.glass_desc) as glass_desc,
max( cost.bksheet_desc) as bksheet_desc,
max( cost.frameglue_desc) as frameglue_desc 
    from(
        select
              a.serial_nbr,
            case when a.part_type = 'CELL' then b.lot_nbr else null end as cell_lot,
            case when a.part_type = 'CELL' then b.part_nbr else null end as cell_part,
            case when a.part_type = 'CELL' then b.wks_visit_date else null end as cell_visit,
            case when a.part_type = 'CELL' then b.supplier_code else null end as cell_supcode,
            case when a.part_type = 'GLASS' then b.lot_nbr else null end as glass_lot,
            case when a.part_type = 'GLASS' then b.part_nbr else null end as glass_part,
            case when a.part_type = 'GLASS' then b.wks_visit_date else null end as glass_visit,
            case when a.part_type = 'GLASS' then b.supplier_code else null end as glass_supcode,
            case when a.part_type = 'BKSHEET' then b.lot_nbr else null end as bksheet_lot,
            case when a.part_type = 'BKSHEET' then b.part_nbr else null end as bksheet_part,
            case when a.part_type = 'BKSHEET' then b.wks_visit_date else null end as bksheet_visit,
            case when a.part_type = 'BKSHEET' then b.supplier_code else null end as bksheet_supcode,
            case when a.part_type = 'HUILIU' then b.lot_nbr else null end as huiliu_lot,
            case when a.part_type = 'HUILIU' then b.part_nbr else null end as huiliu_part,
            case when a.part_type = 'HUILIU' then b.wks_visit_date else null end as huiliu_visit,
            case when a.part_type = 'HUILIU' then b.supplier_code else null end as huiliu_supcode,
            case when a.part_type = 'LFRAME' then b.lot_nbr else null end as lframe_lot,
            case when a.part_type = 'LFRAME' then b.part_nbr else null end as lframe_part,
            case when a.part_type = 'LFRAME' then b.wks_visit_date else null end as lframe_visit,
            case when a.part_type = 'LFRAME' then b.supplier_code else null end as lframe_supcode,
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

case when a.part_type = 'JBOXGLUE' then c.descriptions else null end as  jboxglue_desc,
case when a.part_type = 'JBOX' then c.descriptions else null end as jbox_desc,
case when a.part_type = 'EVA' then c.descriptions else null end as eva_desc,
case when a.part_type = 'EVA2' then c.descriptions else null end as eva2_desc,
case when a.part_type = 'LFRAME' then c.descriptions else null end as   lframe_desc,
case when a.part_type = 'HUILIU' then c.descriptions else null end as huiliu_desc,
case when a.part_type = 'GLASS' then c.descriptions else null end as glass_desc,
case when a.part_type = 'BKSHEET' then c.descriptions else null end as  bksheet_desc,
            case when a.part_type = 'FRAMEGLUE' then c.descriptions else null end as frameglue_desc,
			--AB胶
						case when a.part_type = 'ABGLUE' then b.lot_nbr else null end as abglue_lot,
            case when a.part_type = 'ABGLUE' then c.descriptions else null end as abglue_desc,
						case when a.part_type = 'ABGLUE' then b.supplier_code else null end as abglue_supcode,
			--A胶
						case when a.part_type = 'AGLUE' then b.lot_nbr else null end as aglue_lot,
            case when a.part_type = 'AGLUE' then c.descriptions else null end as aglue_desc,
						case when a.part_type = 'AGLUE' then b.supplier_code else null end as aglue_supcode,
			--B胶
						case when a.part_type = 'BGLUE' then b.lot_nbr else null end as bglue_lot,
            case when a.part_type = 'BGLUE' then c.descriptions else null end as bglue_desc,
						case when a.part_type = 'BGLUE' then b.supplier_code else null end as bglue_supcode,
            --胶
                        case when a.part_type = 'GLUE' then b.lot_nbr else null end as glue_lot,
                        case when a.part_type = 'GLUE' then c.descriptions else null end as glue_desc,
						case when a.part_type = 'GLUE' then b.supplier_code else null end as glue_supcode,
                        --助焊剂
                        case when a.part_type = 'Solder' then b.lot_nbr else null end as solder_lot,
                        case when a.part_type = 'Solder' then c.descriptions else null end as solder_desc,
                        case when a.part_type = 'Solder' then b.supplier_code else null end as solder_supcode,
						--白色EVA
						case when a.part_type = 'EVA1' then b.lot_nbr else null end as eva1_lot,
            case when a.part_type = 'EVA1' then c.descriptions else null end as eva1_desc,
						case when a.part_type = 'EVA1' then b.supplier_code else null end as eva1_supcode,
						--高透POE
						--case when a.part_type = 'EVA2' then b.lot_nbr else null end as eva2_lot,
            --case when a.part_type = 'EVA2' then b.part_nbr else null end as eva2_part,
						--case when a.part_type = 'EVA2' then b.supplier_code else null end as eva2_supcode,
						--高截止POE
						case when a.part_type = 'EVA3' then b.lot_nbr else null end as eva3_lot,
            case when a.part_type = 'EVA3' then c.descriptions else null end as eva3_desc,
						case when a.part_type = 'EVA3' then b.supplier_code else null end as eva3_supcode,
						--高截止EVA
						case when a.part_type = 'EVA4' then b.lot_nbr else null end as eva4_lot,
            case when a.part_type = 'EVA4' then c.descriptions else null end as eva4_desc,
						case when a.part_type = 'EVA4' then b.supplier_code else null end as eva4_supcode,
						--高透EVA
						case when a.part_type = 'EVA5' then b.lot_nbr else null end as eva5_lot,
            case when a.part_type = 'EVA5' then c.descriptions else null end as eva5_desc,
						case when a.part_type = 'EVA5' then b.supplier_code else null end as eva5_supcode,
						--正面玻璃
						case when a.part_type = 'GLASS1' then b.lot_nbr else null end as glass1_lot,
            case when a.part_type = 'GLASS1' then c.descriptions else null end as glass1_desc,
						case when a.part_type = 'GLASS1' then b.supplier_code else null end as glass1_supcode,
						--背面玻璃
						case when a.part_type = 'GLASS2' then b.lot_nbr else null end as glass2_lot,
            case when a.part_type = 'GLASS2' then c.descriptions else null end as glass2_desc,
						case when a.part_type = 'GLASS2' then b.supplier_code else null end as glass2_supcode,
						--绝缘条
						case when a.part_type = 'InsulatingStrip' then b.lot_nbr else null end as insulat_lot,
            case when a.part_type = 'InsulatingStrip' then c.descriptions else null end as insulat_desc,
						case when a.part_type = 'InsulatingStrip' then b.supplier_code else null end as insulat_supcode,
						--短边框
						case when a.part_type = 'SFRAME' then b.lot_nbr else null end as sframe_lot,
            case when a.part_type = 'SFRAME' then c.descriptions else null end as sframe_desc,
						case when a.part_type = 'SFRAME' then b.supplier_code else null end as sframe_supcode,
						--连接器
						case when a.part_type = 'Connector' then b.lot_nbr else null end as connector_lot,
            case when a.part_type = 'Connector' then c.descriptions else null end as connector_desc,
						case when a.part_type = 'Connector' then b.supplier_code else null end as connector_supcode,
						--焊带互联条
						case when a.part_type = 'HULIAN' then b.lot_nbr else null end as hulian_lot,
            case when a.part_type = 'HULIAN' then c.descriptions else null end as hulian_desc,
						case when a.part_type = 'HULIAN' then b.supplier_code else null end as hulian_supcode,
						
						--灌封胶
						case when a.part_type = 'PottingAdhesive' then b.lot_nbr else null end as potting_lot,
            case when a.part_type = 'PottingAdhesive' then c.descriptions else null end as potting_desc,
						case when a.part_type = 'PottingAdhesive' then b.supplier_code else null end as potting_supcode,
						
						--密封胶
						case when a.part_type = 'Sealant' then b.lot_nbr else null end as sealant_lot,
            case when a.part_type = 'Sealant' then c.descriptions else null end as sealant_desc,
						case when a.part_type = 'Sealant' then b.supplier_code else null end as sealant_supcode
        from(
            select cost.serial_nbr, cost.part_type, max(cost.aiid) as aiid
            from trace_componnet_lot cost
            right join " + TempTable + @" temp on cost.serial_nbr = temp.serial_nbr
            group by cost.serial_nbr, cost.part_type
        ) a
        left join trace_componnet_lot b on a.aiid = b.aiid
        left join mes_level4_iface.dbo. master_part c on c.bom_part_nbr=b.part_nbr
    ) cost
    group by cost.serial_nbr
";
            
            // Uses the same pivot pattern as the material query, keyed by the process_code of the
            // visited workstation. It takes the highest-aiid visit per process, so a repeated
            // station visit reports only its latest record.
            var trace_sql = @"
select
    d.serial_nbr as trace_serial,
    max(d.m10_wks_id) as m10_wks_id, max(d.m10_wks_desc) as m10_wks_desc, max(d.m10_wks_visit) as m10_wks_visit, max(d.m10_operator) as m10_operator, max(d.m10_shift_type) as m10_shift_type,
    max(d.m15_wks_id) as m15_wks_id, max(d.m15_wks_desc) as m15_wks_desc, max(d.m15_wks_visit) as m15_wks_visit, max(d.m15_operator) as m15_operator, max(d.m15_shift_type) as m15_shift_type,
    max(d.m45_wks_id) as m45_wks_id, max(d.m45_wks_desc) as m45_wks_desc, max(d.m45_wks_visit) as m45_wks_visit, max(d.m45_operator) as m45_operator, max(d.m45_shift_type) as m45_shift_type,
    max(d.n30_wks_id) as n30_wks_id, max(d.n30_wks_desc) as n30_wks_desc, max(d.n30_wks_visit) as n30_wks_visit, max(d.n30_operator) as n30_operator, max(d.n30_shift_type) as n30_shift_type,
    max(d.n40_wks_id) as n40_wks_id, max(d.n40_wks_desc) as n40_wks_desc, max(d.n40_wks_visit) as n40_wks_visit, max(d.n40_operator) as n40_operator, max(d.n40_shift_type) as n40_shift_type,
    max(d.n50_wks_id) as n50_wks_id, max(d.n50_wks_desc) as n50_wks_desc, max(d.n50_wks_visit) as n50_wks_visit, max(d.n50_operator) as n50_operator, max(d.n50_shift_type) as n50_shift_type,
    max(d.n60_wks_id) as n60_wks_id, max(d.n60_wks_desc) as n60_wks_desc, max(d.n60_wks_visit) as n60_wks_visit, max(d.n60_operator) as n60_operator, max(d.n60_shift_type) as n60_shift_type
from (
    select
        c.serial_nbr,
        case when c.process_code = 'M10' then c.wks_id else null end as m10_wks_id,
        case when c.process_code = 'M10' then c.wks_desc else null end as m10_wks_desc,
        case when c.process_code = 'M10' then c.wks_visit_date else null end as m10_wks_visit,
        case when c.process_code = 'M10' then c.operator else null end as m10_operator,
        case when c.process_code = 'M10' then c.shift_type else null end as m10_shift_type,
        case when c.process_code = 'M15' then c.wks_id else null end as m15_wks_id,
        case when c.process_code = 'M15' then c.wks_desc else null end as m15_wks_desc,
        case when c.process_code = 'M15' then c.wks_visit_date else null end as m15_wks_visit,
        case when c.process_code = 'M15' then c.operator else null end as m15_operator,
        case when c.process_code = 'M15' then c.shift_type else null end as m15_shift_type,
        case when c.process_code = 'M45' then c.wks_id else null end as m45_wks_id,
        case when c.process_code = 'M45' then c.wks_desc else null end as m45_wks_desc,
        case when c.process_code = 'M45' then c.wks_visit_date else null end as m45_wks_visit,
        case when c.process_code = 'M45' then c.operator else null end as m45_operator,
        case when c.process_code = 'M45' then c.shift_type else null end as m45_shift_type,
        case when c.process_code = 'N30' then c.wks_id else null end as n30_wks_id,
        case when c.process_code = 'N30' then c.wks_desc else null end as n30_wks_desc,
        case when c.process_code = 'N30' then c.wks_visit_date else null end as n30_wks_visit,
        case when c.process_code = 'N30' then c.operator else null end as n30_operator,
        case when c.process_code = 'N30' then c.shift_type else null end as n30_shift_type,
        case when c.process_code = 'N40' then c.wks_id else null end as n40_wks_id,
        case when c.process_code = 'N40' then c.wks_desc else null end as n40_wks_desc,
        case when c.process_code = 'N40' then c.wks_visit_date else null end as n40_wks_visit,
        case when c.process_code = 'N40' then c.operator else null end as n40_operator,
        case when c.process_code = 'N40' then c.shift_type else null end as n40_shift_type,
        case when c.process_code = 'N50' then c.wks_id else null end as n50_wks_id,
        case when c.process_code = 'N50' then c.wks_desc else null end as n50_wks_desc,
        case when c.process_code = 'N50' then c.wks_visit_date else null end as n50_wks_visit,
        case when c.process_code = 'N50' then c.operator else null end as n50_operator,
        case when c.process_code = 'N50' then c.shift_type else null end as n50_shift_type,
        case when c.process_code = 'N60' then c.wks_id else null end as n60_wks_id,
        case when c.process_code = 'N60' then c.wks_desc else null end as n60_wks_desc,
        case when c.process_code = 'N60' then c.wks_visit_date else null end as n60_wks_visit,
        case when c.process_code = 'N60' then c.operator else null end as n60_operator,
        case when c.process_code = 'N60' then c.shift_type else null end as n60_shift_type
    from (
        select a.serial_nbr, a.process_code, w.wks_id, w.wks_desc, b.wks_visit_date, b.operator ,b.shift_type
        from (
            select t.serial_nbr, w.process_code, max(t.aiid) as aiid
            from trace_workstation_visit t
            left join config_workstation w on t.wks_id = w.wks_id
            right join " + TempTable + @" temp on t.serial_nbr = temp.serial_nbr
            group by t.serial_nbr, w.process_code
        ) a
        left join trace_workstation_visit b on a.aiid = b.aiid
        left join config_workstation w on b.wks_id = w.wks_id
        -- where b.wks_visit_date > '2022-03-20' and b.wks_visit_date < '2022-03-24'
    ) c
) d
group by d.serial_nbr
";

            // For each EL process, the inner query takes the latest wks_visit_date and joins back
            // on serial, process and date. Two records with the same latest timestamp give two
            // rows, and max() then mixes their columns. Only the QEL operator is RTRIM'd.
            var el_sql = @"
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
        case when a.process_code = 'QEL' then RTRIM(b.operator) else null end as qel_operator,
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
        right join " + TempTable + @" temp on el.serial_nbr = temp.serial_nbr
        group by el.serial_nbr, el.process_code
    ) a
    left join mes_level2_iface.dbo.el b on a.serial_nbr = b.serial_nbr and a.process_code = b.process_code and a.wks_visit_date = b.wks_visit_date
) c group by c.serial_nbr
";

            // The filter on el.process_code in WHERE drops serials that have no JXH record, so
            // those modules get no jxh_visit column and DateTime() returns null for them.
            var jxh_sql = @"
select temp.serial_nbr as jxh_serial, max(el.wks_visit_date) as jxh_visit
from " + TempTable + @" temp
left join mes_level2_iface.dbo.el el on el.serial_nbr = temp.serial_nbr
where el.process_code = 'JXH'
group by temp.serial_nbr
";

            // DATEDIFF gives whole seconds between the latest infeed and outfeed scan. When either
            // end is missing, '0' is implicitly converted to the integer 0. Both sub-queries group
            // by barcode only and report the highest Line, so each barcode yields one row.
            var solidify_sql = @"
select temp.serial_nbr as solidify_serial,c.进料时间,d.出料时间,c.Line as '固化线别', 
case when c.进料时间 is not null and d.出料时间 is not null then DATEDIFF(Second, c.进料时间, d.出料时间) 
else '0' end solidify_time
from " + TempTable + @" temp
LEFT JOIN (
SELECT Barcode, MAX(GhTime) as '进料时间',MAX(Line) as Line
FROM [mes_level2_iface].[dbo].[ghtrace] a
left join mes_main.dbo.config_workstation b
on a.EquipmentCode = b.wks_id
where b.process_code = 'barcode-tcp'
GROUP BY BarCode
)c 
on temp.serial_nbr = c.Barcode
left JOIN(
SELECT Barcode, MAX(GhTime) as '出料时间',MAX(Line) as Line
FROM [mes_level2_iface].[dbo].[ghtrace] a
left join mes_main.dbo.config_workstation b
on a.EquipmentCode = b.wks_id
where b.process_code = 'barcodeout-tcp'
GROUP BY BarCode
)d
on temp.serial_nbr = d.Barcode
--where 1=1 and c.Line = d.Line
";


            // Every selected serial comes from the temp table. The left joins keep serials that
            // are missing from assembly_status or the work order tables, and their columns stay
            // null.
            var main_sql = @"
select
    asm.serial_nbr, asm.create_date,  asm.ny_result, asm.serial_status,asm.vid,asm.power_grade,pp.pallet_nbr as 托盘号,pp.container_nbr as 柜号,
    case when asm.serial_status = 'G'then '正常' when asm.serial_status = 'H' then '扣留' when asm.serial_status = 'P' then '待返'when asm.serial_status = 'RW' then '已返' when asm.serial_status = 'S' then '报废' else '其它' end as serial_status_desc,
    wo.workorder, wo.customer as wo_customer, wot.descriptions as wo_type_desc, wo.cell_qty as wo_cell_qty, area.descriptions as wo_area_desc,
    iv.wks_id as iv_wks_id, iv.wks_visit_date as iv_visit, iv.pmax, iv.ipm, iv.voc, iv.isc, iv.vpm, iv.ff, iv.eff, iv.rs, iv.rsh, iv.env_temp, iv.surf_temp
from " + TempTable + @" temp
left join assembly_status asm on asm.serial_nbr = temp.serial_nbr
--包装
left join pack_pallets pp on asm.pallet_nbr = pp.pallet_nbr
-- 组件、工单、车间、订单
left join wo_mfg wo on wo.workorder = asm.workorder
left join df_wo_type wot on wot.workorder_type = wo.workorder_type
left join df_areas area on area.area_code = wo.area_code

-- IV
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = asm.serial_nbr
    and iv.wks_visit_date = (select max(latest_iv.wks_visit_date) from mes_level2_iface.dbo.iv latest_iv where latest_iv.serial_nbr = asm.serial_nbr)
left join config_workstation ivwks on iv.wks_id = ivwks.wks_id
";
           
            // The inner join to tcontainer limits this to modules whose pallet is assigned to a
            // container. Other modules get no tp_* columns, so the shipping fields read null.
            var taishan_sql = @"select asm.serial_nbr as tp_serial,tc.containerno as container_nbr,tc.customno as tp_customer,tcp.palletno as tp_pallet_nbr
                                    FROM " + TempTable + @" temp 
                                    LEFT JOIN assembly_status asm ON asm.serial_nbr = temp.serial_nbr
                                    LEFT JOIN wh.dbo.tcontainerpallet tcp on tcp.palletno = asm.pallet_nbr
                                    INNER JOIN wh.dbo.tcontainer tc on tc.containerno = tcp.containerno";

                                    // The ticker records the elapsed time of each stage under the
                                    // label passed to Tick.
                                    var ticker = new Ticker("数据查询");

            // main_table holds one ObjectSet per row of the main query and is the row source for
            // all three passes below.
            ObjectSet[] main_table = null;
            using (var main_results = dao.Query(main_sql))
            {
                // A failed main query is raised as a plain Exception that carries the client's
                // message, and nothing is merged.
                if (!main_results.Success) throw new Exception(main_results.Message);
                // ObjectSet() turns the result into row objects keyed by column name. Later code
                // indexes these rows with the aliases used in main_sql.
                main_table = main_results.ObjectSet();
            }
            
            // An empty selection throws instead of returning an empty array. Only an empty serials
            // argument returns an empty array without touching the database.
            if (main_table.IsEmpty()) throw new Exception("查询结果为空。");
            // The count is fixed here, and the result array and every pass below use it.
            var main_table_count = main_table.Length;

            // Tick is called once after each stage with a stage label. Stop ends the timing after
            // the last pass.
            ticker.Tick("主查询。", true);

            // ToDictionary throws ArgumentException on a repeated serial. main_sql takes only the
            // latest IV row of each module, so every serial appears once.
            var sets = main_table.ToDictionary(x => x["serial_nbr"] as string);
            // Each Append runs its sub-query over the whole temp table and writes columns into the
            // ObjectSets held by sets. Those are the same objects as in main_table, so the first
            // pass below reads the merged values through main_table[index].
            Append(sets, cost_sql, "cost_serial"); ticker.Tick("材料", true);
            // Station columns such as m10_wks_visit and m10_operator come into the rows through
            // this call.
            Append(sets, trace_sql, "trace_serial"); ticker.Tick("过站", true);
            // The qel_, mel_ and hel_ columns come from the EL pivot merged here.
            Append(sets, el_sql, "el_serial"); ticker.Tick("EL", true);
            // jxh_visit is added only for modules that have a JXH record, so a missing column
            // reads as null below.
            Append(sets, jxh_sql, "jxh_serial"); ticker.Tick("接线盒拍照时间", true);
            // The solidify columns exist only for this profile. The output block at 624 uses the
            // same condition, so the two must change together.
            if (OneProgram.ProfileName == "蠡县英利")
            {
                // solidify_time, 进料时间, 出料时间 and 固化线别 enter the rows only through this call.
                Append(sets, solidify_sql, "solidify_serial"); ticker.Tick("固化时间", true);
            }
            // The warehouse container query runs only for these profiles, and only the first of
            // them reads its columns at 758.
            if (OneProgram.ProfileName == "tordedor" || OneProgram.ProfileName == "测试")
            {
                // container_nbr, tp_customer and tp_pallet_nbr enter the rows only through this
                // call.
                Append(sets, taishan_sql, "tp_serial");
            }

            // result[i] always corresponds to main_table[i]. The later passes rely on this index
            // pairing instead of looking rows up by serial.
            var result = new ObjectSet[main_table_count];
            // 先创建结果 ObjectSet，把值填入到这个 ObjectSet 中。
            for (int index = 0; index < main_table_count; index++)
            {
                // input is the merged row, with main, material, station, EL and optional columns
                // all under their SQL aliases.
                var input = main_table[index];
                // Each output row is a fresh ObjectSet that holds only report columns keyed by
                // Chinese labels, so SQL aliases never reach the caller.
                var output = new ObjectSet(false, true);
                // The output is stored at the same index as its input, which the second and third
                // passes depend on.
                result[index] = output;

                // Most values are copied as the database returned them. Timestamps pass through
                // Date, Time and DateTime, and IV figures pass through Float.
                output["组件编号"] = input["serial_nbr"];
                // This is the CASE description from main_sql, so an unknown or null status shows
                // as 其它.
                output["组件状态"] = input["serial_status_desc"];
                output["绝缘耐压"] = input["ny_result"];
                output["功率挡位"] = input["power_grade"];
                output["虚拟id"] = input["vid"];
                output["工单号"] = input["workorder"];
                output["工单类型"] = input["wo_type_desc"];
                output["客户名称"] = input["wo_customer"];
                // Converted to an integer so the rated power calculation reads a number.
                output["片源用量"] = input["wo_cell_qty"].Int32();
                // This is the area description of the work order, not of the module's own area.
                output["车间编号"] = input["wo_area_desc"];

                // Lots of the base material types come from the material pivot, with one lot per
                // type per module.
                output["电池片批号"] = input["cell_lot"];
                output["普通EVA批号"] = input["eva_lot"];
                output["玻璃批号"] = input["glass_lot"];
                // The glass spec is the master_part description of the GLASS part. Query2 does not
                // write this label.
                output["玻璃规格"] = input["glass_desc"];
                output["背板批号"] = input["bksheet_lot"];
                // The back sheet spec is likewise a master_part description, and is written only
                // by Query.
                output["背板规格"] = input["bksheet_desc"];
                output["汇流条批号"] = input["huiliu_lot"];
                output["型材批号"] = input["lframe_lot"];

                // Station id and name come from config_workstation through trace_sql, joined on
                // the visit's workstation.
                output["焊接机台编号"] = input["m10_wks_id"];
                output["焊接机台名称"] = input["m10_wks_desc"];
                // Each station's single visit timestamp yields three strings: a date, a time with
                // milliseconds, and both together. A null or non-DateTime visit gives null in all
                // three.
                output["焊接日期"] = Date(input["m10_wks_visit"]);
                output["焊接时间short"] = Time(input["m10_wks_visit"]);
                output["焊接时间"] = DateTime(input["m10_wks_visit"]);
                // This is the raw operator code. The second pass maps the same code to a nickname
                // under a separate label.
                output["焊接人员编号"] = input["m10_operator"];

                // M15 supplies the 叠层 columns in the same shape as M10.
                output["叠层机台编号"] = input["m15_wks_id"];
                output["叠层机台名称"] = input["m15_wks_desc"];
                output["叠层日期"] = Date(input["m15_wks_visit"]);
                output["叠层时间short"] = Time(input["m15_wks_visit"]);
                output["叠层时间"] = DateTime(input["m15_wks_visit"]);
                output["叠层人员编号"] = input["m15_operator"];

                // N30 supplies the 层压 columns. The laminator position is added later from a
                // separate lookup keyed by serial.
                output["层压机台编号"] = input["n30_wks_id"];
                output["层压机台名称"] = input["n30_wks_desc"];
                output["层压日期"] = Date(input["n30_wks_visit"]);
                output["层压时间short"] = Time(input["n30_wks_visit"]);
                output["层压时间"] = DateTime(input["n30_wks_visit"]);
                output["层压人员编号"] = input["n30_operator"];

                // For N40, Query writes no station id or name, while Query2 adds both.
                output["层压后检验日期"] = Date(input["n40_wks_visit"]);
                output["层压后检验时间short"] = Time(input["n40_wks_visit"]);
                output["层压后检验时间"] = DateTime(input["n40_wks_visit"]);
                output["层压后检验人员编号"] = input["n40_operator"];

                // M45 supplies the 装框 columns.
                output["装框机台编号"] = input["m45_wks_id"];
                output["装框机台名称"] = input["m45_wks_desc"];
                output["装框日期"] = Date(input["m45_wks_visit"]);
                output["装框时间short"] = Time(input["m45_wks_visit"]);
                output["装框时间"] = DateTime(input["m45_wks_visit"]);
                output["装框人员编号"] = input["m45_operator"];

                // N50 supplies the 清洗 columns.
                output["清洗机台编号"] = input["n50_wks_id"];
                output["清洗机台名称"] = input["n50_wks_desc"];
                output["清洗日期"] = Date(input["n50_wks_visit"]);
                output["清洗时间short"] = Time(input["n50_wks_visit"]);
                output["清洗时间"] = DateTime(input["n50_wks_visit"]);
                output["清洗人员编号"] = input["n50_operator"];

                // N60 supplies the 全检 columns. Here the time columns come before the station
                // columns, but the values are the same kind.
                output["全检日期"] = Date(input["n60_wks_visit"]);
                output["全检时间short"] = Time(input["n60_wks_visit"]);
                output["全检时间"] = DateTime(input["n60_wks_visit"]);
                output["全检机台编号"] = input["n60_wks_id"];
                output["全检机台名称"] = input["n60_wks_desc"];
                output["全检人员编号"] = input["n60_operator"];

                // The front EL values come from el_sql. Its operator is the RTRIM'd one, so the
                // nickname lookup sees no trailing spaces.
                output["前EL测试日期"] = Date(input["qel_visit"]);
                output["前EL测试时间short"] = Time(input["qel_visit"]);
                output["前EL测试时间"] = DateTime(input["qel_visit"]);
                // The grade is the el_grade of the latest QEL record.
                output["前EL测试结果"] = input["qel_grade"];
                // This is only the EL station id. The station name is added in the second pass
                // from config_workstation.
                output["前EL机台编号"] = input["qel_wks"];
                output["前EL人员编号"] = input["qel_operator"];

                // Middle EL columns, with the same shape as the front EL ones.
                output["中EL测试日期"] = Date(input["mel_visit"]);
                output["中EL测试时间short"] = Time(input["mel_visit"]);
                output["中EL测试时间"] = DateTime(input["mel_visit"]);
                output["中EL测试结果"] = input["mel_grade"];
                output["中EL机台编号"] = input["mel_wks"];
                output["中EL人员编号"] = input["mel_operator"];

                // Back EL columns, with the same shape as the front EL ones.
                output["后EL测试日期"] = Date(input["hel_visit"]);
                output["后EL测试时间short"] = Time(input["hel_visit"]);
                output["后EL测试时间"] = DateTime(input["hel_visit"]);
                output["后EL测试结果"] = input["hel_grade"];
                output["后EL机台编号"] = input["hel_wks"];
                output["后EL人员编号"] = input["hel_operator"];
                // Only the full date-time form is written for the junction box photo time.
                output["接线盒拍照时间"] = DateTime(input["jxh_visit"]);
                
                if(OneProgram.ProfileName == "蠡县英利")
                {
                    // solidify_time is copied as the query gave it, either whole seconds or 0,
                    // while the two timestamps are formatted like the station times.
                    output["固化时间"] = input["solidify_time"];
                    output["进料时间"] = DateTime(input["进料时间"]);
                    output["出料时间"] = DateTime(input["出料时间"]);
                    // The line label is the highest Line value among the barcode's infeed records.
                    output["固化线别"] = input["固化线别"];
                }
                // The IV station comes from the latest IV row that main_sql joined. Its name is
                // added in the second pass.
                output["IV机台编号"] = input["iv_wks_id"];
                output["IV测试日期"] = Date(input["iv_visit"]);
                output["IV测试时间short"] = Time(input["iv_visit"]);
                output["IV测试时间"] = DateTime(input["iv_visit"]);
                // Every IV figure goes through Float. The power pass below reads pmax again from
                // main_table rather than from this column.
                output["测试功率"] = input["pmax"].Float();
                output["测试电流"] = input["ipm"].Float();
                output["短路电压"] = input["voc"].Float();
                output["短路电流"] = input["isc"].Float();
                output["工作电压"] = input["vpm"].Float();
                output["FF"] = input["ff"].Float();
                output["EFF"] = input["eff"].Float();
                output["RS"] = input["rs"].Float();
                output["RSH"] = input["rsh"].Float();
                output["环境温度"] = input["env_temp"].Float();
                output["组件温度"] = input["surf_temp"].Float();



                //电池片材料
                output["片源批号"] = input["cell_lot"];

                // The clear EVA lot comes from the EVA2 material type.
                output["高透EVA批号"] = input["eva2_lot"];

                // Junction box lot. The spec is written later, either from jbox_desc or from the
                // JBOX diode-type attribute, depending on the profile.
                output["线盒批号"] = input["jbox_lot"];

                output["线盒胶批号"] = input["jboxglue_lot"];

                output["型材胶批号"] = input["frameglue_lot"];

                //普通胶
                output["胶批号"] = input["glue_lot"];
                // Descriptions for these material types come from master_part through the material
                // query's join on bom_part_nbr.
                output["胶型号"] = input["glue_desc"];

                //AB胶
                output["AB胶批号"] = input["abglue_lot"];
                // Each glue type has its own part_type in trace_componnet_lot, so AB, A and B glue
                // lots never mix.
                output["AB胶型号"] = input["abglue_desc"];
                
                //A胶
                output["A胶批号"] = input["aglue_lot"];
                output["A胶型号"] = input["aglue_desc"];

                //B胶
                output["B胶批号"] = input["bglue_lot"];
                output["B胶型号"] = input["bglue_desc"];

                //助焊剂
                output["助焊剂批号"] = input["solder_lot"];
                // The flux columns come from part_type 'Solder', matched with that exact casing in
                // the material query.
                output["助焊剂型号"] = input["solder_desc"];

                //白色EVA
                output["白色EVA批号"] = input["eva1_lot"];
                // The white EVA columns come from part_type EVA1.
                output["白色EVA型号"] = input["eva1_desc"];

                //高截止POE
                output["高截止POE批号"] = input["eva3_lot"];
                // EVA3 is labelled as POE here, while EVA4 below is labelled as EVA.
                output["高截止POE型号"] = input["eva3_desc"];

                //高截止EVA
                output["高截止EVA批号"] = input["eva4_lot"];
                output["高截止EVA型号"] = input["eva4_desc"];

                // In the second pass this may be replaced by the EVA2 eva_length attribute, which
                // is null when no attribute row matches.
                output["高透EVA规格"] = input["eva2_desc"];

                //正面玻璃
                output["正面玻璃批号"] = input["glass1_lot"];
                // GLASS1 and GLASS2 are separate part types from the base GLASS type written
                // above.
                output["正面玻璃型号"] = input["glass1_desc"];

                //背面玻璃
                output["背面玻璃批号"] = input["glass2_lot"];
                output["背面玻璃型号"] = input["glass2_desc"];

                //绝缘条
                output["绝缘条批号"] = input["insulat_lot"];
                // InsulatingStrip is matched with mixed case in the material query.
                output["绝缘条型号"] = input["insulat_desc"];

                //短边框
                output["短边框批号"] = input["sframe_lot"];
                output["短边框型号"] = input["sframe_desc"];

                //连接器
                output["连接器批号"] = input["connector_lot"];
                // Connector is matched with mixed case in the material query.
                output["连接器型号"] = input["connector_desc"];

                //焊带互联条
                output["焊带互联条批号"] = input["hulian_lot"];
                output["焊带互联条型号"] = input["hulian_desc"];

                //灌封胶
                output["灌封胶批号"] = input["potting_lot"];
                // PottingAdhesive supplies the potting columns.
                output["灌封胶型号"] = input["potting_desc"];

                //密封胶
                output["密封胶批号"] = input["sealant_lot"];
                // Sealant supplies the last material pair written for every profile.
                output["密封胶型号"] = input["sealant_desc"];

                if (OneProgram.ProfileName == "talbenix")
                {
                    // This junction box spec survives because the second pass skips the diode-type
                    // lookup for this profile.
                    output["线盒规格"] = input["jbox_desc"];
                    // This repeats the value assigned at 692 for every profile. The block is kept
                    // together with the other fields of this profile.
                    output["高透EVA规格"] = input["eva2_desc"];
                    // The bus bar and frame specs are master_part descriptions.
                    output["汇流条规格"] = input["huiliu_desc"];
                    output["型材规格"] = input["lframe_desc"];
                }

                if (OneProgram.ProfileName == "taltevel")
                {
                    // This profile reuses the EVA2 columns under POE labels. The supplier written
                    // here is the raw supplier code, not the description that ReadTS gives
                    // elsewhere.
                    output["高透POE型号"] = input["eva2_desc"];
                    output["高透POE批号"] = input["eva2_lot"];
                    output["高透POE厂商"] = input["eva2_supcode"];
                }

                if (OneProgram.ProfileName == "selrenex")
                {
                    // This profile is also excluded from the second-pass diode lookup, so
                    // jbox_desc stays.
                    output["线盒规格"] = input["jbox_desc"];
                    // eva_desc exists only in Query's material query, so this label can be filled
                    // only here.
                    output["普通EVA规格"] = input["eva_desc"];
                    output["汇流条规格"] = input["huiliu_desc"];
                }

                if (OneProgram.ProfileName == "prinoren")
                {
                    // Films 1 and 2 map to the EVA and EVA2 material types. Their suppliers are
                    // raw codes.
                    output["胶膜1批号"] = input["eva_lot"];
                    output["胶膜1规格"] = input["eva_desc"];
                    output["胶膜1厂商"] = input["eva_supcode"];
                    output["胶膜2批号"] = input["eva2_lot"];
                    output["胶膜2规格"] = input["eva2_desc"];
                    output["胶膜2厂商"] = input["eva2_supcode"];
                }

                // For this profile, container and pallet come from the warehouse query appended
                // from taishan_sql. All other profiles use pack_pallets through main_sql and leave
                // the shipping customer empty.
                if (OneProgram.ProfileName == "tordedor")
                {
                    // The warehouse container number is used in place of
                    // pack_pallets.container_nbr.
                    output["柜号"] = input["container_nbr"];
                    output["托盘号"] = input["tp_pallet_nbr"];
                    output["发货客户"] = input["tp_customer"];
                    // This profile also gets the bus bar, plain EVA and frame specs from
                    // master_part descriptions.
                    output["汇流条规格"] = input["huiliu_desc"];
                    output["普通EVA规格"] = input["eva_desc"];
                    output["型材规格"] = input["lframe_desc"];
                }
                else
                {
                    // 柜号 and 托盘号 here are the aliases main_sql gave the pack_pallets columns, read
                    // back under the same names.
                    output["柜号"] = input["柜号"];
                    output["托盘号"] = input["托盘号"];
                    output["发货客户"] = "";
                }



            }

            // Lookup tables are loaded once, after the first pass, and reused for every row in the
            // second pass.
            var users = LoadUsers();
            // This maps a workstation id to its description and is used for the IV and EL station
            // names.
            var ws = LoadTS("select wks_id, wks_desc from config_workstation");
            // The part-level attribute rows are loaded in full and scanned linearly by ReadAttr
            // for each lookup.
            var cpa = dao.Query<config_mat_attr>("select * from config_mat_attr");
            // This maps a supplier code to its description from the level-4 supplier master.
            var ts = LoadTS("select supplier_code, descriptions from mes_level4_iface.dbo.master_supplier");
            // Laminator positions are keyed by the serials argument rather than by the temp table,
            // so a module missing from serials gets "" for its position.
            var n30pos = N30Pos(serials);
            // All lot-level cell attributes are loaded once and scanned per module by
            // ReadMatCellAttr.
            var cpc = dao.Query<config_mat_cell_attr>("select * from config_mat_cell_attr ");
            // Only active shift types are loaded, so a visit with an inactive shift gets a null
            // shift description.
            var shiftDesc = dao.Query<df_shift_type>("select * from df_shift_type where active_flag = 1");
            // 再单独处理已经填充好的 ObjectSet。
            for (int index = 0; index < main_table_count; index++)
            {
                // The index pairing from the first pass lets output and input be fetched without
                // any lookup by serial.
                var output = result[index];
                var input = main_table[index];
                
                // Operator codes become nicknames through the lower-cased user index. An unknown
                // operator gives null, not the code.
                output["层压后检验操作人员"] = GetNick(users, input, "n40_operator");
                output["焊接操作人员"] = GetNick(users, input, "m10_operator");
                output["叠层操作人员"] = GetNick(users, input, "m15_operator");
                output["层压操作人员"] = GetNick(users, input, "n30_operator");
                output["装框操作人员"] = GetNick(users, input, "m45_operator");
                output["清洗操作人员"] = GetNick(users, input, "n50_operator");
                output["全检操作人员"] = GetNick(users, input, "n60_operator");
                // The EL stages get operator names but no shift columns, because el_sql selects no
                // shift_type.
                output["前EL操作人员"] = GetNick(users, input, "qel_operator");
                output["中EL操作人员"] = GetNick(users, input, "mel_operator");
                output["后EL操作人员"] = GetNick(users, input, "hel_operator");

                // Shift descriptions come from the shift_type stored on the visit itself and are
                // matched against active shift types.
                output["层压后检验操作班次"] = GetShift(users, input, "n40_shift_type", shiftDesc);
                output["焊接操作班次"] = GetShift(users, input, "m10_shift_type", shiftDesc);
                output["叠层操作班次"] = GetShift(users, input, "m15_shift_type", shiftDesc);
                output["层压操作班次"] = GetShift(users, input, "n30_shift_type", shiftDesc);
                output["装框操作班次"] = GetShift(users, input, "m45_shift_type", shiftDesc);
                output["清洗操作班次"] = GetShift(users, input, "n50_shift_type", shiftDesc);
                output["全检操作班次"] = GetShift(users, input, "n60_shift_type", shiftDesc);

                // Cell attributes are read only when config_mat_attr has rows, and the lot-level
                // lookup below sits inside the same check. With an empty config_mat_attr, the
                // lot-level values are never applied.
                if (cpa != null && cpa.Length > 0)
                {
                    // cell_part and cell_lot come from the material query. A module without a CELL
                    // record has both set to null.
                    var part_nbr = input["cell_part"] as string;
                    var lot_nbr = input["cell_lot"] as string;
                    // Without a cell part, the part-level labels are not written at all. The
                    // lot-level block below still runs, with a null part.
                    if (part_nbr.NotEmpty())
                    {
                        //电池片基础属性
                        output["电池片效率"] = ReadAttr(part_nbr, "CELL", "cell_eff", cpa);
                        output["片源规格"] = ReadAttr(part_nbr, "CELL", "cell_size", cpa);
                        output["片源规格"] = ReadAttr(part_nbr, "CELL", "cell_size", cpa);
                        // The cell grade, colour and size share the CELL part number and differ
                        // only by attribute code.
                        output["片源档位"]= ReadAttr(part_nbr, "CELL", "cell_grade", cpa);
                        output["片源颜色"] = ReadAttr(part_nbr, "CELL", "cell_color", cpa);
                        // cell_size is written under this label as well as under 片源规格.
                        output["电池尺寸"] = ReadAttr(part_nbr, "CELL", "cell_size", cpa);
                        // 单片功率 is the per-cell power that the rated power pass reads back from
                        // this output row.
                        output["单片功率"] = ReadAttr(part_nbr, "CELL", "cell_uop", cpa);
                    }
                    

                    //电池片批次属性
                    if (cpc.Length > 0)
                    {
                        // ?? keeps the part-level value when no lot-level row matches. A lot-level
                        // row wins whenever it exists, even with an empty value, because only null
                        // falls through.
                        output["电池片效率"] = ReadMatCellAttr(part_nbr, lot_nbr, "cell_eff", cpc) ?? output["电池片效率"];
                        // A lot-level per-cell power changes the rated power computed below. For
                        // example, 2.5 W at part level and 2.6 W for the lot gives 2.6 W.
                        output["单片功率"] = ReadMatCellAttr(part_nbr, lot_nbr, "cell_uop", cpc) ?? output["单片功率"];
                        output["片源规格"] = ReadMatCellAttr(part_nbr, lot_nbr, "cell_size", cpc) ?? output["片源规格"];
                        output["片源档位"] = ReadMatCellAttr(part_nbr, lot_nbr, "cell_grade", cpc) ?? output["片源档位"];
                        // The lot-level size, grade and colour are read here. Query2 overrides
                        // only efficiency and per-cell power.
                        output["片源颜色"] = ReadMatCellAttr(part_nbr, lot_nbr, "cell_color", cpc) ?? output["片源颜色"];
                    }

                    
                    var eva2_part_nbr = input["eva2_part"] as string;
                    // This profile already set the clear EVA spec from the part description at
                    // 729. It is excluded here so that value is not replaced by the attribute
                    // lookup.
                    if (eva2_part_nbr.NotEmpty() && OneProgram.ProfileName != "talbenix")
                    {
                        output["高透EVA规格"] = ReadAttr(eva2_part_nbr, "EVA2", "eva_length", cpa);
                    }

                    var jbox_part_nbr = input["jbox_part"] as string;
                    // These two profiles set the junction box spec from the part description, so
                    // the diode-type attribute must not overwrite it.
                    if (jbox_part_nbr.NotEmpty() && OneProgram.ProfileName != "talbenix" && OneProgram.ProfileName != "selrenex")
                    {
                        output["线盒规格"] = ReadAttr(jbox_part_nbr, "JBOX", "jbox_diodetype", cpa);
                    }
                }

                // Station names for IV and EL come from the workstation table by id. The process
                // stations already have names from trace_sql.
                output["IV机台名称"] = ReadTS(ws, input["iv_wks_id"]);
                // ReadTS uses as string, so a workstation id that arrives as a number gives null
                // here.
                output["前EL机台名称"] = ReadTS(ws, input["qel_wks"]);
                output["中EL机台名称"] = ReadTS(ws, input["mel_wks"]);
                output["后EL机台名称"] = ReadTS(ws, input["hel_wks"]);

                // The cell supplier description is written under this label as well as under
                // 电池片厂商.
                output["片源厂商"] = ReadTS(ts, input["cell_supcode"]);
                output["电池片厂商"] = ReadTS(ts, input["cell_supcode"]);
                output["普通EVA厂商"] = ReadTS(ts, input["eva_supcode"]);
                output["玻璃厂商"] = ReadTS(ts, input["glass_supcode"]);
                output["背板厂商"] = ReadTS(ts, input["bksheet_supcode"]);
                output["汇流条厂商"] = ReadTS(ts, input["huiliu_supcode"]);
                output["型材厂商"] = ReadTS(ts, input["lframe_supcode"]);
                output["型材胶厂商"] = ReadTS(ts, input["frameglue_supcode"]);
                output["线盒厂商"] = ReadTS(ts, input["jbox_supcode"]);
                output["线盒胶厂商"] = ReadTS(ts, input["jboxglue_supcode"]);
                // In Query this stays the EVA2 supplier. Query2 later replaces it with the EVA5
                // supplier.
                output["高透EVA厂商"] = ReadTS(ts, input["eva2_supcode"]);

                output["AB胶厂商"] = ReadTS(ts, input["abglue_supcode"]);
                output["胶厂商"] = ReadTS(ts, input["glue_supcode"]);
                output["A胶厂商"] = ReadTS(ts, input["aglue_supcode"]);
                output["B胶厂商"] = ReadTS(ts, input["bglue_supcode"]);
                output["助焊剂厂商"] = ReadTS(ts, input["solder_supcode"]);

                output["白色EVA厂商"] = ReadTS(ts, input["eva1_supcode"]);
                output["高截止POE厂商"] = ReadTS(ts, input["eva3_supcode"]);
                output["高截止EVA厂商"] = ReadTS(ts, input["eva4_supcode"]);
                output["正面玻璃厂商"] = ReadTS(ts, input["glass1_supcode"]);
                output["背面玻璃厂商"] = ReadTS(ts, input["glass2_supcode"]);
                output["绝缘条厂商"] = ReadTS(ts, input["insulat_supcode"]);
                output["短边框厂商"] = ReadTS(ts, input["sframe_supcode"]);
                output["连接器厂商"] = ReadTS(ts, input["connector_supcode"]);
                output["焊带互联条厂商"] = ReadTS(ts, input["hulian_supcode"]);
                output["灌封胶厂商"] = ReadTS(ts, input["potting_supcode"]);
                // Every supplier label follows the same rule: null for a missing code and "" for
                // an unknown one.
                output["密封胶厂商"] = ReadTS(ts, input["sealant_supcode"]);

                // n30pos is null when both laminator sources failed or returned nothing, and then
                // no position column is written at all.
                if (n30pos != null) output["层压机位置"] = ReadTS(n30pos, input["serial_nbr"]);
            }

            #region 额定功率_功率损失计算

            // This third pass runs after the attribute pass, because it reads 单片功率, which only
            // that pass sets.
            for (int index = 0; index < main_table_count; index++)
            {
                var origin = main_table[index];
                var result_ = result[index];

                // 片源用量 was stored as an Int32 in the first pass and is read back here as a float.
                var _cell_qty = result_["片源用量"].Float();
                var _cell_uop = result_["单片功率"].Float();
                // pmax is read from the raw main row, not from the 测试功率 output column.
                var _pmax = origin["pmax"].Float();
                
                // Both inputs are read back from the output row. 单片功率 may be null or a text
                // attribute here, and then no rated power is written.
                if(_cell_qty > 0 && _cell_uop > 0 )
                {
                    // Rated power is half the work order cell quantity times the per-cell power,
                    // calculated in float. Example: 144 cells at 2.5 W gives 144 / 2 × 2.5 = 180.
                    var 额定功率 = _cell_qty / 2 * _cell_uop;
                    // The same figure is written under two labels.
                    result_["额定功率"] = 额定功率;
                    result_["标准功率"] = 额定功率;
                    // A module with no positive pmax gets a rated power but no power loss column.
                    if (额定功率 > 0 && _pmax > 0 )
                    {
                        // Power loss is the fraction by which the measured pmax falls short of the
                        // rated power. Example: (180 − 178.2) / 180 = 0.01, which is written as
                        // "1%". A pmax above the rating gives a negative percentage.
                        var 功率损失 = (额定功率 - _pmax) / 额定功率;
                        // This guards against a non-finite result so that the formatting below
                        // always receives a number.
                        if (float.IsNaN(功率损失) || float.IsInfinity(功率损失)) 功率损失 = 0;
                        // An exact zero is written as "0" without a percent sign. Any other value
                        // is rounded to two decimals and suffixed with "%".
                        if (功率损失.IsZero()) result_["功率损失"] = "0"; else
                            result_["功率损失"] = Math.Round(功率损失 * 100, 2) + "%";
                    }
                }
            }

         

            #endregion


            // For this profile, the infeed, outfeed and solidify time columns come from the
            // solidify log instead of ghtrace. Only modules found in that log get them.
            if (OneProgram.ProfileName == "telratra")
            {
                
                // The raw serials are used here, not the trimmed list, and quotes are doubled by
                // Escape.
                var code_array1 = $"('{string.Join("','", serials.Select(x => Escape(x)))}')";
                // ROW_NUMBER ordered by id DESC keeps only the newest solidify log per serial.
                var sql = $@"WITH ranked_logs AS (
                                SELECT *,ROW_NUMBER() OVER (PARTITION BY serial_nbr ORDER BY id DESC ) AS rn
                                FROM mes_main.dbo.wks_Solidify_Log
                                WHERE serial_nbr IN {code_array1})
                            SELECT * FROM ranked_logs WHERE rn = 1;";
                // This statement runs on dao, the same session used for the rest of the report.
                using (var solidify_result = dao.Query(sql))
                {
                    // When no log rows come back, every output row is left unchanged.
                    if (solidify_result.Rows > 0)
                    {
                        
                        // Each log row is matched to at most one report row by its 组件编号.
                        // FirstOrDefault takes the first row if two share a serial.
                        for (int i = 0; i < solidify_result.Rows; i++)
                        {
                            // Both timestamps are read as text and stored as text, unlike the
                            // formatted DateTime strings written elsewhere.
                            var create_date = solidify_result.Text(i, "create_date");
                            var end_date = solidify_result.Text(i, "end_date");
                            // The log's serial is compared exactly, including case, with the
                            // serial stored in the report.
                            var code = solidify_result.Text(i, "serial_nbr");
                            // This is a linear search over all result rows for each log row. It
                            // overwrites the infeed and outfeed fields with the log's text values.
                            var output = result.FirstOrDefault(x => x["组件编号"] as string == code);
                            // A log for a serial that is not in the report is ignored.
                            if (output  != null)
                            {
                                // The raw log texts are written before the duration is worked out,
                                // so they remain even when the duration becomes "0".
                                output["进料时间"] = create_date;
                                output["出料时间"] = end_date;
                                // A missing timestamp, a negative duration and a parse failure all
                                // give "0". The cast to int drops fractional seconds.
                                if (string.IsNullOrEmpty(create_date) || string.IsNullOrEmpty(end_date))
                                {
                                    output["固化时间"] = "0";
                                }
                                else
                                {
                                    // The try covers both parses and the subtraction, so any
                                    // exception there sets the duration to "0" and leaves the two
                                    // raw texts in place.
                                    try
                                    {
                                        var createTime = Apewer.ClockUtility.Parse(create_date);
                                        var endTime = Apewer.ClockUtility.Parse(end_date);
                                        // If Parse returns no value, .Value throws
                                        // InvalidOperationException, and the catch below handles
                                        // it.
                                        var timeSpan = endTime.Value - createTime.Value;

                                        // Example: infeed 08:00:00 and outfeed 08:12:30.5 give
                                        // 750.5 seconds, which is stored as "750".
                                        int totalSeconds = (int)timeSpan.TotalSeconds;


                                        // An outfeed earlier than the infeed gives a negative
                                        // span, which is reported as "0" rather than as a negative
                                        // number.
                                        if (totalSeconds < 0)
                                        {
                                            output["固化时间"] = "0";
                                        }
                                        else
                                        {
                                            // The duration is stored as a string here, while
                                            // solidify_sql supplies a number under the same label.
                                            output["固化时间"] = totalSeconds.ToString();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        output["固化时间"] = "0";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Stop ends the timing that started before the main query.
            ticker.Stop();
            // result has exactly as many rows as the main query returned, in the same order.
            return result;
        }

/// <summary>查询组件电池、玻璃、EVA 批次等并填充表格。</summary>
        private void Append(Dictionary<string, ObjectSet> main, string sql, string key)
        {
            // The empty dictionary is replaced inside the using block once the sub-query succeeds.
            Dictionary<string, ObjectSet> results = new Dictionary<string, ObjectSet>();
            // The sub-query runs on dao because it reads the session's temp table.
            using (var page = dao.Query(sql))
            {
                // A failed sub-query aborts the whole report with the client's message, and later
                // Append calls do not run.
                if (!page.Success) throw new Exception(page.Message);
                // Each sub-query must return at most one row per key column, because ToDictionary
                // throws on duplicates. Rows with a null key are skipped.
                results = page.ObjectSet().Where(x => x[key] as string != null).ToDictionary(x => x[key] as string);
            }
            // Only sub-query rows are iterated, so a main row that a sub-query did not return
            // keeps no columns from it and reads them as null.
            foreach (var item in results)
            {
                // The sub-query key is upper-cased before lookup, but the keys in sets come from
                // serial_nbr exactly as stored. A row matches only when the stored serial is
                // already upper case. Keys with no matching main row are skipped.
                var key_origin = item.Key.ToUpper();
                // The upper-cased key must also exist in main, so for example a stored serial
                // "ab1" never receives sub-query columns.
                if(!main.ContainsKey(key_origin)) continue;
                var main_output = main[key_origin];
                // Every column of the sub-query row is copied into the main row, including the key
                // column itself. A column name that already exists is overwritten, so the order of
                // the Append calls decides which source wins.
                foreach (var section in (Dictionary<string, object>)item.Value.Origin())
                {
                    // Values are copied by reference into the existing main row. No new row is
                    // created.
                    main_output[section.Key] = section.Value;
                }
            }
        }
        
        /// <summary>
        /// The first laminator source is tried first. The second is queried only when the first
        /// returns null, meaning the query failed or returned no rows.
        /// </summary>
        TextSet N30Pos(string[] serials)
        {
            
            // This stays null when the input is empty, and null tells the caller to write no
            // position column.
            TextSet  result =null;
            // A null or empty array returns before any query runs.
            if(serials.IsEmpty()) return null;
            var code_array = serials.Trim(true);
            if (code_array.IsEmpty()) return null;
            // Serials are escaped and quoted here. For example, A1 and B'2 become ('A1', 'B''2').
            string lotNumbers = $@"('{string.Join("', '", code_array.Select(x => Escape(x)))}')";

            // Because of the left join, serials without a position still return rows. Those rows
            // are skipped when building the set, so the result can be an empty but non-null set,
            // and then the fallback query is not run.
            var sql = $@"select a.serial_nbr, b.Position from mes_main.dbo.assembly_status a
left join mes_level2_iface.dbo.laminate b on a.serial_nbr = b.LotNumber
where a.serial_nbr in {lotNumbers}";
            // The first source is the laminate table in the level-2 interface database.
            result = N30Pos(sql);
            if (result != null) return result;
// The fallback reads LaminatorData from another database, with the same shape of query.
sql = $@"select a.serial_nbr, b.Position from mes_main.dbo.assembly_status a
left join EAPinformation.dbo.LaminatorData b on a.serial_nbr = b.LotNumber
where a.serial_nbr in {lotNumbers}";
            // If the second source also fails or returns no rows, null goes back to the caller.
            result = N30Pos(sql);

            return result;
        }
        TextSet N30Pos(string sql)
        {
             // This remains null on failure or on zero rows, and both cases make the caller try
             // the next source.
             TextSet result = null;
            using (var query = dao.Query(sql))
            {
                // A failed query returns null instead of throwing. This lets the caller fall back
                // to the second source.
                if (!query.Success) return null;
                  var rows = query.Rows;
                  // Zero rows count the same as a failed query, which is what triggers the
                  // fallback.
                  if (rows < 1) return null;
                  // The set is created only once the query has returned rows, so an empty but
                  // non-null set means rows came back without usable positions.
                  result = new TextSet(false);
                  for (int i = 0; i < rows; i++)
                  {
                      var key = query.Text(i, 0);
                      var value = query.Text(i, 1);
                      // Rows with no serial or no position are left out, so a lookup for them
                      // returns "" from ReadTS.
                      if (key.IsEmpty() || value.IsEmpty()) continue;
                      // A serial with several laminate rows keeps the position of the last row
                      // read.
                      result[key] = value;
                  }
            }

            return result;

        }
        /// <summary>加载所有用户并建立索引。</summary>
        ObjectSet<df_user> LoadUsers()
        {
            // Users are keyed by their lower-cased username, and GetNick lower-cases before
            // lookup, so the match ignores case. Users with an empty name are skipped, and a
            // repeated name keeps the last row.
            var results = new ObjectSet<df_user>(false, false);
            // The user query also brings in shift_desc from the user's own shift code. The
            // report's shift columns instead use the visit's shift through GetShift.
            var sql = @"select a.*, b.descriptions as shift_desc from mes_auth.dbo.df_user a left join mes_main.dbo.df_shift_type b on a.shift_code = b.shift_type";
            // Query<df_user> maps rows to typed users, and its result is checked for null before
            // use.
            var users = dao.Query<df_user>(sql);
            if (users != null)
            {
                foreach (var item in users)
                {
                    // Lower-casing here and in GetNick makes an operator "ABC" match a user stored
                    // as "abc".
                    var key = item.username.Lower();
                    // Skipping blank names loses nothing, because GetNick returns null for an
                    // empty operator before it looks anything up.
                    if (key.IsEmpty()) continue;
                    results[key] = item;
                }
            }
            // When the query gives null, an empty set is returned, and every GetNick lookup then
            // gives null.
            return results;
        }

        /// <summary>加载资料表并建立索引。</summary>
        TextSet LoadTS(string sql)
        {
            // Unlike N30Pos, a failed query throws here. Rows with an empty key are skipped, and a
            // duplicate key keeps the last value.
            var results = new TextSet(false);
            using (var page = dao.Query(sql))
            {
                // A failure here aborts the report, which protects the workstation and supplier
                // lookups from silently returning nothing.
                if (!page.Success) throw new Exception(page.Message);

                var rows = page.Rows;
                for (int i = 0; i < rows; i++)
                {
                    // Column 0 is the key and column 1 the value, so the SQL passed in must select
                    // them in that order.
                    var key = page.Text(i, 0);
                    var value = page.Text(i, 1);
                    if (key.IsEmpty()) continue;
                    // Values may be empty. ReadTS turns an empty value into "".
                    results[key] = value;
                }
            }
            return results;

        }

        static string GetNick(ObjectSet<df_user> users, ObjectSet input, string property)
        {
            // as string means a non-string column value is treated as missing, and the method
            // returns null.
            var username = input[property] as string;
            // A missing or empty operator gives null. An operator not found in the user set also
            // gives null.
            if (username.IsEmpty()) return null;
            // The lower-cased code indexes the set built by LoadUsers, and the result is checked
            // for null before nickname is read.
            var user = users[username.Lower()];
            if (user == null) return null;
            return user.nickname;
        }

        static string GetShift(ObjectSet<df_user> users, ObjectSet input, string property , df_shift_type[] shiftDesc) 
        {
            // The shift code is compared as text against each shift type's ToString(), and only
            // active shift types were loaded. An unknown code gives null.
            string shift = input[property]?.ToString()??"";
            if (shift.IsEmpty()) return null;
            // Find takes the first active shift whose code text matches, and ?. turns no match
            // into null.
            return shiftDesc.Find(x => x.shift_type.ToString() == shift)?.descriptions;
        }

        static string ReadTS(TextSet ts, object key)
        {
            // as string means a key that arrives as a number or another non-string type becomes
            // null and is returned as null.
            var _key = key as string;
            // A null or empty key is returned unchanged. A key with no entry, or with an empty
            // value, gives "".
            if (_key.IsEmpty()) return _key;
            // The set is indexed twice, once for the test and once for the value.
            if (ts[_key].NotEmpty()) return ts[_key];
            return "";
        }


        /// <summary>
        /// This scans the whole array and returns the first exact, case-sensitive match on part,
        /// type and attribute code. It returns null when nothing matches.
        /// </summary>
        static string ReadAttr(string part_nbr, string part_type, string attr_code, config_mat_attr[] attrs)
        {
            // The order of the array decides which row wins when several rows share part, type and
            // code.
            foreach (var attr in attrs)
            {
                if (attr.part_nbr != part_nbr) continue;
                if (attr.part_type != part_type) continue;
                if (attr.attr_code != attr_code) continue;
                return attr.attr_value;
            }
            return null;
        }

        /// <summary>
        /// Matches on part and lot together, so an attribute defined for another lot of the same
        /// part is not used.
        /// </summary>
        static string ReadMatCellAttr(string part_nbr, string lot_nbr, string attr_code, config_mat_cell_attr[] attrs)
        {
            // The first row whose part, lot and code all match wins. A null part or lot matches
            // only rows that hold null in that column.
            foreach (var attr in attrs)
            {
                if (attr.part_nbr != part_nbr) continue;
                if (attr.lot_nbr != lot_nbr) continue;
                if (attr.attr_code != attr_code) continue;
                return attr.attr_value;
            }
            return null;
        }
        /// <summary>
        /// Matches part and attribute code but not lot, and returns the first row in array order,
        /// or null.
        /// </summary>
        static string ReadAttr_cell(string part_nbr, string attr_code, config_mat_cell_attr[] attrs)
        {
            foreach (var attr in attrs)
            {
                if (attr.part_nbr != part_nbr) continue;
                if (attr.attr_code != attr_code) continue;
                return attr.attr_value;
            }
            return null;
        }

        /// <summary>
        /// Only boxed DateTime values are formatted. A date that arrives as text gives null.
        /// </summary>
        static string Date(object value)
        {
            // A null value returns null before the type test.
            if (value.IsNull()) return null;
            if (value is DateTime)
            {
                var _value = (DateTime)value;
                // Only the date part is kept, with split off, unlike the filter literals in
                // Serials, which turn split on.
                return _value.Lucid(date: true, time: false, mill: false, split: false);
            }
            return null;
        }

        static string Time(object value)
        {
            if (value.IsNull()) return null;
            if (value is DateTime)
            {
                var _value = (DateTime)value;
                // Only the time of day with milliseconds is kept, with split off.
                return _value.Lucid(date: false, time: true, mill: true, split: false);
            }
            return null;
        }

        /// <summary>
        /// Inside this class, DateTime(...) calls resolve to this method, while `value is DateTime`
        /// and the cast still name the System type, because only types are looked up in those
        /// positions.
        /// </summary>
        static string DateTime(object value)
        {
            if (value.IsNull()) return null;
            if (value is DateTime)
            {
                var _value = (DateTime)value;
                // Date, time and milliseconds together, with split off.
                return _value.Lucid(date: true, time: true, mill: true, split: false);
            }
            return null;
        }

        /// <summary>转义 SQL 字符串中的单引号。</summary>
        static string Escape(string text)
        {
            // Only single quotes are doubled. The value is meant to sit inside a quoted SQL
            // literal, and null passes through.
            if (text == null) return null;
            // For example, O'K becomes O''K, which SQL Server reads as O'K inside single quotes.
            return text.Replace("'", "''");
        }
        #endregion

        
        #endregion
        /// <summary>
        /// Same output as Query without the solidify fields. Lot-level cell attributes are queried
        /// per module instead of being preloaded.
        /// </summary>
        public ObjectSet[] Query2(string[] serials)
        {
            // As in Query, the trimmed list only decides whether the method runs, and the rows
            // come from the temp table.
            var code_array = serials.Trim(true);
            if (code_array.IsEmpty()) return new ObjectSet[0];
            var _in = "('" + string.Join("', '", code_array) + "')";

            // Unlike Query's material query, this one has no AGLUE, BGLUE, GLUE or Solder columns
            // and no eva_desc, so those labels are never written by Query2.
            var cost_sql = @"
select
        cost.serial_nbr as cost_serial,
        max(cost.cell_lot) as cell_lot, max(cost.cell_part) as cell_part, max(cost.cell_visit) as cell_visit, max(cost.cell_supcode) as cell_supcode,
        max(cost.glass_lot) as glass_lot, max(cost.glass_part) as glass_part, max(cost.glass_visit) as glass_visit, max(cost.glass_supcode) as glass_supcode,
        max(cost.bksheet_lot) as bksheet_lot, max(cost.bksheet_part) as bksheet_part, max(cost.bksheet_visit) as bksheet_visit, max(cost.bksheet_supcode) as bksheet_supcode,
        max(cost.huiliu_lot) as huiliu_lot, max(cost.huiliu_part) as huiliu_part, max(cost.huiliu_visit) as huiliu_visit, max(cost.huiliu_supcode) as huiliu_supcode,
        max(cost.lframe_lot) as lframe_lot, max(cost.lframe_part) as lframe_part, max(cost.lframe_visit) as lframe_visit, max(cost.lframe_supcode) as lframe_supcode,
        max(cost.eva_lot) as eva_lot, max(cost.eva_part) as eva_part, max(cost.eva_visit) as eva_visit, max(cost.eva_supcode) as eva_supcode,
        max(cost.eva2_lot) as eva2_lot, max(cost.eva2_part) as eva2_part, max(cost.eva2_visit) as eva2_visit, max(cost.eva2_supcode) as eva2_supcode,
        max(cost.jbox_lot) as jbox_lot, max(cost.jbox_part) as jbox_part, max(cost.jbox_visit) as jbox_visit, max(cost.jbox_supcode) as jbox_supcode,
        max(cost.jboxglue_lot) as jboxglue_lot, max(cost.jboxglue_part) as jboxglue_part, max(cost.jboxglue_visit) as jboxglue_visit, max(cost.jboxglue_supcode) as jboxglue_supcode,
        max(cost.frameglue_lot) as frameglue_lot, max(cost.frameglue_part) as frameglue_part, max(cost.frameglue_visit) as frameglue_visit, max(cost.frameglue_supcode) as frameglue_supcode,

	max( cost.abglue_lot) as abglue_lot, max( cost. abglue_desc) as abglue_desc,  max( cost.abglue_supcode) as abglue_supcode,
  max( cost.eva1_lot) as eva1_lot,   max( cost.eva1_desc) as eva1_desc,  max( cost. eva1_supcode) as eva1_supcode,
  --max( cost.eva2_lot) as eva2_lot,   max( cost.eva2_part) as eva2_part,	max( cost. eva2_supcode) as eva2_supcode,
	max( cost. eva3_lot) as eva3_lot,   max( cost.eva3_desc) as eva3_desc,	max( cost. eva3_supcode) as eva3_supcode,
	max( cost. eva4_lot) as eva4_lot,  max( cost. eva4_desc) as eva4_desc,	max( cost. eva4_supcode) as eva4_supcode,
	max( cost. eva5_lot) as eva5_lot,   max( cost.eva5_desc) as eva5_desc,	max( cost. eva5_supcode) as eva5_supcode,
	 max( cost.glass1_lot) as glass1_lot,  max( cost. glass1_desc) as glass1_desc,	 max( cost.glass1_supcode) as glass1_supcode,
	 max( cost.glass2_lot) as glass2_lot,   max( cost.glass2_desc) as glass2_desc,	 max( cost.glass2_supcode) as glass2_supcode,
	 max( cost.insulat_lot) as insulat_lot,   max( cost.insulat_desc) as insulat_desc,	 max( cost.insulat_supcode) as insulat_supcode,
	 max( cost.sframe_lot) as sframe_lot,   max( cost.sframe_desc) as sframe_desc,	 max( cost.sframe_supcode) as sframe_supcode,
	 max( cost.connector_lot) as connector_lot,   max( cost.connector_desc) as connector_desc,   max( cost.connector_supcode) as connector_supcode,
	 max( cost.hulian_lot) as hulian_lot,   max( cost.hulian_desc) as hulian_desc,max( cost.hulian_supcode) as hulian_supcode,
	 max( cost.potting_lot) as potting_lot,   max( cost.potting_desc) as potting_desc,	 max( cost.potting_supcode) as potting_supcode,
  	max( cost. sealant_lot) as sealant_lot,  max( cost. sealant_desc) as sealant_desc,	 max( cost.sealant_supcode) as sealant_supcode,

max( cost.jboxglue_desc) as jboxglue_desc,
max( cost.jbox_desc) as jbox_desc,
max( cost.eva2_desc) as eva2_desc,
max( cost.lframe_desc) as lframe_desc,
max( cost.huiliu_desc) as huiliu_desc,
max( cost.glass_desc) as glass_desc,
max( cost.bksheet_desc) as bksheet_desc,
max( cost.frameglue_desc) as frameglue_desc 
    from(
        select
              a.serial_nbr,
            case when a.part_type = 'CELL' then b.lot_nbr else null end as cell_lot,
            case when a.part_type = 'CELL' then b.part_nbr else null end as cell_part,
            case when a.part_type = 'CELL' then b.wks_visit_date else null end as cell_visit,
            case when a.part_type = 'CELL' then b.supplier_code else null end as cell_supcode,
            case when a.part_type = 'GLASS' then b.lot_nbr else null end as glass_lot,
            case when a.part_type = 'GLASS' then b.part_nbr else null end as glass_part,
            case when a.part_type = 'GLASS' then b.wks_visit_date else null end as glass_visit,
            case when a.part_type = 'GLASS' then b.supplier_code else null end as glass_supcode,
            case when a.part_type = 'BKSHEET' then b.lot_nbr else null end as bksheet_lot,
            case when a.part_type = 'BKSHEET' then b.part_nbr else null end as bksheet_part,
            case when a.part_type = 'BKSHEET' then b.wks_visit_date else null end as bksheet_visit,
            case when a.part_type = 'BKSHEET' then b.supplier_code else null end as bksheet_supcode,
            case when a.part_type = 'HUILIU' then b.lot_nbr else null end as huiliu_lot,
            case when a.part_type = 'HUILIU' then b.part_nbr else null end as huiliu_part,
            case when a.part_type = 'HUILIU' then b.wks_visit_date else null end as huiliu_visit,
            case when a.part_type = 'HUILIU' then b.supplier_code else null end as huiliu_supcode,
            case when a.part_type = 'LFRAME' then b.lot_nbr else null end as lframe_lot,
            case when a.part_type = 'LFRAME' then b.part_nbr else null end as lframe_part,
            case when a.part_type = 'LFRAME' then b.wks_visit_date else null end as lframe_visit,
            case when a.part_type = 'LFRAME' then b.supplier_code else null end as lframe_supcode,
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

case when a.part_type = 'JBOXGLUE' then c.descriptions else null end as  jboxglue_desc,
case when a.part_type = 'JBOX' then c.descriptions else null end as jbox_desc,
case when a.part_type = 'EVA2' then c.descriptions else null end as eva2_desc,
case when a.part_type = 'LFRAME' then c.descriptions else null end as   lframe_desc,
case when a.part_type = 'HUILIU' then c.descriptions else null end as huiliu_desc,
case when a.part_type = 'GLASS' then c.descriptions else null end as glass_desc,
case when a.part_type = 'BKSHEET' then c.descriptions else null end as  bksheet_desc,
            case when a.part_type = 'FRAMEGLUE' then c.descriptions else null end as frameglue_desc,
			--AB胶
						case when a.part_type = 'ABGLUE' then b.lot_nbr else null end as abglue_lot,
            case when a.part_type = 'ABGLUE' then c.descriptions else null end as abglue_desc,
						case when a.part_type = 'ABGLUE' then b.supplier_code else null end as abglue_supcode,
						--白色EVA
						case when a.part_type = 'EVA1' then b.lot_nbr else null end as eva1_lot,
            case when a.part_type = 'EVA1' then c.descriptions else null end as eva1_desc,
						case when a.part_type = 'EVA1' then b.supplier_code else null end as eva1_supcode,
						--高透POE
						--case when a.part_type = 'EVA2' then b.lot_nbr else null end as eva2_lot,
            --case when a.part_type = 'EVA2' then b.part_nbr else null end as eva2_part,
						--case when a.part_type = 'EVA2' then b.supplier_code else null end as eva2_supcode,
						--高截止POE
						case when a.part_type = 'EVA3' then b.lot_nbr else null end as eva3_lot,
            case when a.part_type = 'EVA3' then c.descriptions else null end as eva3_desc,
						case when a.part_type = 'EVA3' then b.supplier_code else null end as eva3_supcode,
						--高截止EVA
						case when a.part_type = 'EVA4' then b.lot_nbr else null end as eva4_lot,
            case when a.part_type = 'EVA4' then c.descriptions else null end as eva4_desc,
						case when a.part_type = 'EVA4' then b.supplier_code else null end as eva4_supcode,
						--高透EVA
						case when a.part_type = 'EVA5' then b.lot_nbr else null end as eva5_lot,
            case when a.part_type = 'EVA5' then c.descriptions else null end as eva5_desc,
						case when a.part_type = 'EVA5' then b.supplier_code else null end as eva5_supcode,
						--正面玻璃
						case when a.part_type = 'GLASS1' then b.lot_nbr else null end as glass1_lot,
            case when a.part_type = 'GLASS1' then c.descriptions else null end as glass1_desc,
						case when a.part_type = 'GLASS1' then b.supplier_code else null end as glass1_supcode,
						--背面玻璃
						case when a.part_type = 'GLASS2' then b.lot_nbr else null end as glass2_lot,
            case when a.part_type = 'GLASS2' then c.descriptions else null end as glass2_desc,
						case when a.part_type = 'GLASS2' then b.supplier_code else null end as glass2_supcode,
						--绝缘条
						case when a.part_type = 'InsulatingStrip' then b.lot_nbr else null end as insulat_lot,
            case when a.part_type = 'InsulatingStrip' then c.descriptions else null end as insulat_desc,
						case when a.part_type = 'InsulatingStrip' then b.supplier_code else null end as insulat_supcode,
						--短边框
						case when a.part_type = 'SFRAME' then b.lot_nbr else null end as sframe_lot,
            case when a.part_type = 'SFRAME' then c.descriptions else null end as sframe_desc,
						case when a.part_type = 'SFRAME' then b.supplier_code else null end as sframe_supcode,
						--连接器
						case when a.part_type = 'Connector' then b.lot_nbr else null end as connector_lot,
            case when a.part_type = 'Connector' then c.descriptions else null end as connector_desc,
						case when a.part_type = 'Connector' then b.supplier_code else null end as connector_supcode,
						--焊带互联条
						case when a.part_type = 'HULIAN' then b.lot_nbr else null end as hulian_lot,
            case when a.part_type = 'HULIAN' then c.descriptions else null end as hulian_desc,
						case when a.part_type = 'HULIAN' then b.supplier_code else null end as hulian_supcode,
						
						--灌封胶
						case when a.part_type = 'PottingAdhesive' then b.lot_nbr else null end as potting_lot,
            case when a.part_type = 'PottingAdhesive' then c.descriptions else null end as potting_desc,
						case when a.part_type = 'PottingAdhesive' then b.supplier_code else null end as potting_supcode,
						
						--密封胶
						case when a.part_type = 'Sealant' then b.lot_nbr else null end as sealant_lot,
            case when a.part_type = 'Sealant' then c.descriptions else null end as sealant_desc,
						case when a.part_type = 'Sealant' then b.supplier_code else null end as sealant_supcode
        from(
            select cost.serial_nbr, cost.part_type, max(cost.aiid) as aiid
            from trace_componnet_lot cost
            right join " + TempTable + @" temp on cost.serial_nbr = temp.serial_nbr
            group by cost.serial_nbr, cost.part_type
        ) a
        left join trace_componnet_lot b on a.aiid = b.aiid
        left join mes_level4_iface.dbo. master_part c on c.bom_part_nbr=b.part_nbr
    ) cost
    group by cost.serial_nbr
";

            // This is the same station pivot as in Query, with shift_type included for the shift
            // columns.
            var trace_sql = @"
select
    d.serial_nbr as trace_serial,
    max(d.m10_wks_id) as m10_wks_id, max(d.m10_wks_desc) as m10_wks_desc, max(d.m10_wks_visit) as m10_wks_visit, max(d.m10_operator) as m10_operator,max(d.m10_shift_type) as m10_shift_type,
    max(d.m15_wks_id) as m15_wks_id, max(d.m15_wks_desc) as m15_wks_desc, max(d.m15_wks_visit) as m15_wks_visit, max(d.m15_operator) as m15_operator,max(d.m15_shift_type) as m15_shift_type,
    max(d.m45_wks_id) as m45_wks_id, max(d.m45_wks_desc) as m45_wks_desc, max(d.m45_wks_visit) as m45_wks_visit, max(d.m45_operator) as m45_operator,max(d.m45_shift_type) as m45_shift_type,
    max(d.n30_wks_id) as n30_wks_id, max(d.n30_wks_desc) as n30_wks_desc, max(d.n30_wks_visit) as n30_wks_visit, max(d.n30_operator) as n30_operator,max(d.n30_shift_type) as n30_shift_type,
    max(d.n40_wks_id) as n40_wks_id, max(d.n40_wks_desc) as n40_wks_desc, max(d.n40_wks_visit) as n40_wks_visit, max(d.n40_operator) as n40_operator,max(d.n40_shift_type) as n40_shift_type,
    max(d.n50_wks_id) as n50_wks_id, max(d.n50_wks_desc) as n50_wks_desc, max(d.n50_wks_visit) as n50_wks_visit, max(d.n50_operator) as n50_operator,max(d.n50_shift_type) as n50_shift_type,
    max(d.n60_wks_id) as n60_wks_id, max(d.n60_wks_desc) as n60_wks_desc, max(d.n60_wks_visit) as n60_wks_visit, max(d.n60_operator) as n60_operator,max(d.n60_shift_type) as n60_shift_type
from (
    select
        c.serial_nbr,
        case when c.process_code = 'M10' then c.wks_id else null end as m10_wks_id,
        case when c.process_code = 'M10' then c.wks_desc else null end as m10_wks_desc,
        case when c.process_code = 'M10' then c.wks_visit_date else null end as m10_wks_visit,
        case when c.process_code = 'M10' then c.operator else null end as m10_operator,
        case when c.process_code = 'M10' then c.shift_type else null end as m10_shift_type,
        case when c.process_code = 'M15' then c.wks_id else null end as m15_wks_id,
        case when c.process_code = 'M15' then c.wks_desc else null end as m15_wks_desc,
        case when c.process_code = 'M15' then c.wks_visit_date else null end as m15_wks_visit,
        case when c.process_code = 'M15' then c.operator else null end as m15_operator,
        case when c.process_code = 'M15' then c.shift_type else null end as m15_shift_type,
        case when c.process_code = 'M45' then c.wks_id else null end as m45_wks_id,
        case when c.process_code = 'M45' then c.wks_desc else null end as m45_wks_desc,
        case when c.process_code = 'M45' then c.wks_visit_date else null end as m45_wks_visit,
        case when c.process_code = 'M45' then c.operator else null end as m45_operator,
        case when c.process_code = 'M45' then c.shift_type else null end as m45_shift_type,
        case when c.process_code = 'N30' then c.wks_id else null end as n30_wks_id,
        case when c.process_code = 'N30' then c.wks_desc else null end as n30_wks_desc,
        case when c.process_code = 'N30' then c.wks_visit_date else null end as n30_wks_visit,
        case when c.process_code = 'N30' then c.operator else null end as n30_operator,
        case when c.process_code = 'N30' then c.shift_type else null end as n30_shift_type,
        case when c.process_code = 'N40' then c.wks_id else null end as n40_wks_id,
        case when c.process_code = 'N40' then c.wks_desc else null end as n40_wks_desc,
        case when c.process_code = 'N40' then c.wks_visit_date else null end as n40_wks_visit,
        case when c.process_code = 'N40' then c.operator else null end as n40_operator,
        case when c.process_code = 'N40' then c.shift_type else null end as n40_shift_type,
        case when c.process_code = 'N50' then c.wks_id else null end as n50_wks_id,
        case when c.process_code = 'N50' then c.wks_desc else null end as n50_wks_desc,
        case when c.process_code = 'N50' then c.wks_visit_date else null end as n50_wks_visit,
        case when c.process_code = 'N50' then c.operator else null end as n50_operator,
        case when c.process_code = 'N50' then c.shift_type else null end as n50_shift_type,
        case when c.process_code = 'N60' then c.wks_id else null end as n60_wks_id,
        case when c.process_code = 'N60' then c.wks_desc else null end as n60_wks_desc,
        case when c.process_code = 'N60' then c.wks_visit_date else null end as n60_wks_visit,
        case when c.process_code = 'N60' then c.operator else null end as n60_operator,
        case when c.process_code = 'N60' then c.shift_type else null end as n60_shift_type
    from (
        select a.serial_nbr, a.process_code, w.wks_id, w.wks_desc, b.wks_visit_date, b.operator ,b.shift_type
        from (
            select t.serial_nbr, w.process_code, max(t.aiid) as aiid
            from trace_workstation_visit t
            left join config_workstation w on t.wks_id = w.wks_id
            right join " + TempTable + @" temp on t.serial_nbr = temp.serial_nbr
            group by t.serial_nbr, w.process_code
        ) a
        left join trace_workstation_visit b on a.aiid = b.aiid
        left join config_workstation w on b.wks_id = w.wks_id
        -- where b.wks_visit_date > '2022-03-20' and b.wks_visit_date < '2022-03-24'
    ) c
) d
group by d.serial_nbr
";

            // This is the same EL pivot as in Query. Equal latest timestamps can again mix columns
            // through max().
            var el_sql = @"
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
        case when a.process_code = 'QEL' then RTRIM(b.operator) else null end as qel_operator,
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
        right join " + TempTable + @" temp on el.serial_nbr = temp.serial_nbr
        group by el.serial_nbr, el.process_code
    ) a
    left join mes_level2_iface.dbo.el b on a.serial_nbr = b.serial_nbr and a.process_code = b.process_code and a.wks_visit_date = b.wks_visit_date
) c group by c.serial_nbr
";

            // As in Query, the WHERE on process_code drops serials without a JXH record.
            var jxh_sql = @"
select temp.serial_nbr as jxh_serial, max(el.wks_visit_date) as jxh_visit
from " + TempTable + @" temp
left join mes_level2_iface.dbo.el el on el.serial_nbr = temp.serial_nbr
where el.process_code = 'JXH'
group by temp.serial_nbr
";


            // This differs from Query's main query only by selecting final_grade, which becomes
            // 最终等级.
            var main_sql = @"
select
    asm.serial_nbr, asm.create_date,asm.final_grade,  asm.ny_result, asm.serial_status,asm.vid,asm.power_grade,pp.pallet_nbr as 托盘号,pp.container_nbr as 柜号,
    case when asm.serial_status = 'G'then '正常' when asm.serial_status = 'H' then '扣留' when asm.serial_status = 'P' then '待返'when asm.serial_status = 'RW' then '已返' when asm.serial_status = 'S' then '报废' else '其它' end as serial_status_desc,
    wo.workorder, wo.customer as wo_customer, wot.descriptions as wo_type_desc, wo.cell_qty as wo_cell_qty, area.descriptions as wo_area_desc,
    iv.wks_id as iv_wks_id, iv.wks_visit_date as iv_visit, iv.pmax, iv.ipm, iv.voc, iv.isc, iv.vpm, iv.ff, iv.eff, iv.rs, iv.rsh, iv.env_temp, iv.surf_temp
from " + TempTable + @" temp
left join assembly_status asm on asm.serial_nbr = temp.serial_nbr
--包装
left join pack_pallets pp on asm.pallet_nbr = pp.pallet_nbr
-- 组件、工单、车间、订单
left join wo_mfg wo on wo.workorder = asm.workorder
left join df_wo_type wot on wot.workorder_type = wo.workorder_type
left join df_areas area on area.area_code = wo.area_code

-- IV
left join mes_level2_iface.dbo.iv iv on iv.serial_nbr = asm.serial_nbr
    and iv.wks_visit_date = (select max(latest_iv.wks_visit_date) from mes_level2_iface.dbo.iv latest_iv where latest_iv.serial_nbr = asm.serial_nbr)
left join config_workstation ivwks on iv.wks_id = ivwks.wks_id
";
           
            // This is the same warehouse container query as in Query, with its inner join limiting
            // it to pallets assigned to a container.
            var taishan_sql = @"select asm.serial_nbr as tp_serial,tc.containerno as container_nbr,tc.customno as tp_customer,tcp.palletno as tp_pallet_nbr
                                    FROM " + TempTable + @" temp 
                                    LEFT JOIN assembly_status asm ON asm.serial_nbr = temp.serial_nbr
                                    LEFT JOIN wh.dbo.tcontainerpallet tcp on tcp.palletno = asm.pallet_nbr
                                    INNER JOIN wh.dbo.tcontainer tc on tc.containerno = tcp.containerno";

                                    var ticker = new Ticker("数据查询");

            // main_table is the row source for all three passes, exactly as in Query.
            ObjectSet[] main_table = null;
            using (var main_results = dao.Query(main_sql))
            {
                if (!main_results.Success) throw new Exception(main_results.Message);
                // The main rows are read into objects before any sub-query runs.
                main_table = main_results.ObjectSet();
            }

            // As in Query, an empty selection throws.
            if (main_table.IsEmpty()) throw new Exception("查询结果为空。");
            var main_table_count = main_table.Length;

            // The timing labels match those used in Query.
            ticker.Tick("主查询。", true);

            // As in Query, main_sql takes only the latest IV row of each module.
            var sets = main_table.ToDictionary(x => x["serial_nbr"] as string);
            // Append merges into the same row objects that main_table holds. No solidify sub-query
            // runs in this variant.
            Append(sets, cost_sql, "cost_serial"); ticker.Tick("材料", true);
            Append(sets, trace_sql, "trace_serial"); ticker.Tick("过站", true);
            Append(sets, el_sql, "el_serial"); ticker.Tick("EL", true);
            Append(sets, jxh_sql, "jxh_serial"); ticker.Tick("接线盒拍照时间", true);
            // The warehouse query runs for the same two profiles as in Query.
            if (OneProgram.ProfileName == "tordedor" || OneProgram.ProfileName == "测试")
            {
                Append(sets, taishan_sql, "tp_serial");
            }

            // result[i] pairs with main_table[i], as in Query.
            var result = new ObjectSet[main_table_count];
            // 先创建结果 ObjectSet，把值填入到这个 ObjectSet 中。
            for (int index = 0; index < main_table_count; index++)
            {
                var input = main_table[index];
                var output = new ObjectSet(false, true);
                result[index] = output;

                output["组件编号"] = input["serial_nbr"];
                // The final grade is written only by this variant.
                output["最终等级"] = input["final_grade"];
                output["组件状态"] = input["serial_status_desc"];
                output["绝缘耐压"] = input["ny_result"];
                output["功率挡位"] = input["power_grade"];
                // In this variant, the virtual id is written only for these profiles.
                if (OneProgram.ProfileName == "telratra" || OneProgram.ProfileName == "测试")
                {
                    output["虚拟id"] = input["vid"];
                }
                output["工单号"] = input["workorder"];
                output["工单类型"] = input["wo_type_desc"];
                output["客户名称"] = input["wo_customer"];
                // The cell quantity is stored as an Int32 so the power pass can read it as a
                // number.
                output["片源用量"] = input["wo_cell_qty"].Int32();
                output["车间编号"] = input["wo_area_desc"];

                // Glass and back sheet specs are not written in this first pass, unlike Query.
                output["电池片批号"] = input["cell_lot"];
                output["普通EVA批号"] = input["eva_lot"];
                output["玻璃批号"] = input["glass_lot"];
                output["背板批号"] = input["bksheet_lot"];
                output["汇流条批号"] = input["huiliu_lot"];
                output["型材批号"] = input["lframe_lot"];

                output["焊接机台编号"] = input["m10_wks_id"];
                output["焊接机台名称"] = input["m10_wks_desc"];
                output["焊接日期"] = Date(input["m10_wks_visit"]);
                output["焊接时间short"] = Time(input["m10_wks_visit"]);
                output["焊接时间"] = DateTime(input["m10_wks_visit"]);
                output["焊接人员编号"] = input["m10_operator"];

                output["叠层机台编号"] = input["m15_wks_id"];
                output["叠层机台名称"] = input["m15_wks_desc"];
                output["叠层日期"] = Date(input["m15_wks_visit"]);
                output["叠层时间short"] = Time(input["m15_wks_visit"]);
                output["叠层时间"] = DateTime(input["m15_wks_visit"]);
                output["叠层人员编号"] = input["m15_operator"];

                output["层压机台编号"] = input["n30_wks_id"];
                output["层压机台名称"] = input["n30_wks_desc"];
                output["层压日期"] = Date(input["n30_wks_visit"]);
                output["层压时间short"] = Time(input["n30_wks_visit"]);
                output["层压时间"] = DateTime(input["n30_wks_visit"]);
                output["层压人员编号"] = input["n30_operator"];

                output["层压后检验日期"] = Date(input["n40_wks_visit"]);
                output["层压后检验时间short"] = Time(input["n40_wks_visit"]);
                output["层压后检验时间"] = DateTime(input["n40_wks_visit"]);
                output["层压后检验人员编号"] = input["n40_operator"];
               
                // The N40 station id and name are included here, while Query writes only N40 times
                // and operator.
                output["层压后检验机台编号"] = input["n40_wks_id"];
                output["层压后检验机台名称"] = input["n40_wks_desc"];

                output["装框机台编号"] = input["m45_wks_id"];
                output["装框机台名称"] = input["m45_wks_desc"];
                output["装框日期"] = Date(input["m45_wks_visit"]);
                output["装框时间short"] = Time(input["m45_wks_visit"]);
                output["装框时间"] = DateTime(input["m45_wks_visit"]);
                output["装框人员编号"] = input["m45_operator"];

                output["清洗机台编号"] = input["n50_wks_id"];
                output["清洗机台名称"] = input["n50_wks_desc"];
                output["清洗日期"] = Date(input["n50_wks_visit"]);
                output["清洗时间short"] = Time(input["n50_wks_visit"]);
                output["清洗时间"] = DateTime(input["n50_wks_visit"]);
                output["清洗人员编号"] = input["n50_operator"];

                output["全检日期"] = Date(input["n60_wks_visit"]);
                output["全检时间short"] = Time(input["n60_wks_visit"]);
                output["全检时间"] = DateTime(input["n60_wks_visit"]);
                output["全检机台编号"] = input["n60_wks_id"];
                output["全检机台名称"] = input["n60_wks_desc"];
                output["全检人员编号"] = input["n60_operator"];

                output["前EL测试日期"] = Date(input["qel_visit"]);
                output["前EL测试时间short"] = Time(input["qel_visit"]);
                output["前EL测试时间"] = DateTime(input["qel_visit"]);
                output["前EL测试结果"] = input["qel_grade"];
                output["前EL机台编号"] = input["qel_wks"];
                output["前EL人员编号"] = input["qel_operator"];

                output["中EL测试日期"] = Date(input["mel_visit"]);
                output["中EL测试时间short"] = Time(input["mel_visit"]);
                output["中EL测试时间"] = DateTime(input["mel_visit"]);
                output["中EL测试结果"] = input["mel_grade"];
                output["中EL机台编号"] = input["mel_wks"];
                output["中EL人员编号"] = input["mel_operator"];

                output["后EL测试日期"] = Date(input["hel_visit"]);
                output["后EL测试时间short"] = Time(input["hel_visit"]);
                output["后EL测试时间"] = DateTime(input["hel_visit"]);
                output["后EL测试结果"] = input["hel_grade"];
                output["后EL机台编号"] = input["hel_wks"];
                output["后EL人员编号"] = input["hel_operator"];
                // The JXH photo time is null for modules that jxh_sql did not return.
                output["接线盒拍照时间"] = DateTime(input["jxh_visit"]);
                
                // The IV columns come from the latest IV row joined in main_sql.
                output["IV机台编号"] = input["iv_wks_id"];
                output["IV测试日期"] = Date(input["iv_visit"]);
                output["IV测试时间short"] = Time(input["iv_visit"]);
                output["IV测试时间"] = DateTime(input["iv_visit"]);
                output["测试功率"] = input["pmax"].Float();
                output["测试电流"] = input["ipm"].Float();
                output["短路电压"] = input["voc"].Float();
                output["短路电流"] = input["isc"].Float();
                output["工作电压"] = input["vpm"].Float();
                output["FF"] = input["ff"].Float();
                output["EFF"] = input["eff"].Float();
                output["RS"] = input["rs"].Float();
                output["RSH"] = input["rsh"].Float();
                output["环境温度"] = input["env_temp"].Float();
                output["组件温度"] = input["surf_temp"].Float();



                //电池片材料
                output["片源批号"] = input["cell_lot"];

                // This EVA2 lot is later replaced by the EVA5 lot under the same label, so the
                // report shows the EVA5 value, which is null when the module has none.
                output["高透EVA批号"] = input["eva2_lot"];

                output["线盒批号"] = input["jbox_lot"];

                output["线盒胶批号"] = input["jboxglue_lot"];

                output["型材胶批号"] = input["frameglue_lot"];

                //AB胶
                output["AB胶批号"] = input["abglue_lot"];
                output["AB胶型号"] = input["abglue_desc"];

                //白色EVA
                output["白色EVA批号"] = input["eva1_lot"];
                output["白色EVA型号"] = input["eva1_desc"];

                //高截止POE
                output["高截止POE批号"] = input["eva3_lot"];
                output["高截止POE型号"] = input["eva3_desc"];

                //高截止EVA
                output["高截止EVA批号"] = input["eva4_lot"];
                output["高截止EVA型号"] = input["eva4_desc"];

                //高透EVA
                output["高透EVA批号"] = input["eva5_lot"];
                // The clear EVA model comes from EVA5, while 高透EVA规格 is still taken from EVA2 or
                // its attribute.
                output["高透EVA型号"] = input["eva5_desc"];

                //正面玻璃
                output["正面玻璃批号"] = input["glass1_lot"];
                output["正面玻璃型号"] = input["glass1_desc"];

                //背面玻璃
                output["背面玻璃批号"] = input["glass2_lot"];
                output["背面玻璃型号"] = input["glass2_desc"];

                //绝缘条
                output["绝缘条批号"] = input["insulat_lot"];
                output["绝缘条型号"] = input["insulat_desc"];

                //短边框
                output["短边框批号"] = input["sframe_lot"];
                output["短边框型号"] = input["sframe_desc"];

                //连接器
                output["连接器批号"] = input["connector_lot"];
                output["连接器型号"] = input["connector_desc"];

                //焊带互联条
                output["焊带互联条批号"] = input["hulian_lot"];
                output["焊带互联条型号"] = input["hulian_desc"];

                //灌封胶
                output["灌封胶批号"] = input["potting_lot"];
                output["灌封胶型号"] = input["potting_desc"];

                //密封胶
                output["密封胶批号"] = input["sealant_lot"];
                output["密封胶型号"] = input["sealant_desc"];



                // This profile gets the same four spec columns as in Query.
                if (OneProgram.ProfileName == "talbenix")
                {
                    output["线盒规格"] = input["jbox_desc"];
                    output["高透EVA规格"] = input["eva2_desc"];
                    output["汇流条规格"] = input["huiliu_desc"];
                    output["型材规格"] = input["lframe_desc"];
                }

                // In this variant the profile gets only the warehouse container, pallet and
                // customer, without the extra spec columns that Query adds.
                if (OneProgram.ProfileName == "tordedor")
                {
                    output["柜号"] = input["container_nbr"];
                    output["托盘号"] = input["tp_pallet_nbr"];
                    output["发货客户"] = input["tp_customer"];
                }
                else
                {
                    // These are pack_pallets values through main_sql's Chinese aliases.
                    output["柜号"] = input["柜号"];
                    output["托盘号"] = input["托盘号"];
                    output["发货客户"] = "";
                }

            }

            // The lookups are the same as in Query, except that lot-level cell attributes are not
            // preloaded.
            var users = LoadUsers();
            var ws = LoadTS("select wks_id, wks_desc from config_workstation");
            var cpa = dao.Query<config_mat_attr>("select * from config_mat_attr");
            var ts = LoadTS("select supplier_code, descriptions from mes_level4_iface.dbo.master_supplier");
            var n30pos = N30Pos(serials);
            // Only active shift types are loaded.
            var shiftDesc = dao.Query<df_shift_type>("select * from df_shift_type where active_flag = 1");
            // 再单独处理已经填充好的 ObjectSet。
            for (int index = 0; index < main_table_count; index++)
            {
                var output = result[index];
                var input = main_table[index];

                // Operator nicknames are looked up as in Query.
                output["层压后检验操作人员"] = GetNick(users, input, "n40_operator");
                output["焊接操作人员"] = GetNick(users, input, "m10_operator");
                output["叠层操作人员"] = GetNick(users, input, "m15_operator");
                output["层压操作人员"] = GetNick(users, input, "n30_operator");
                output["装框操作人员"] = GetNick(users, input, "m45_operator");
                output["清洗操作人员"] = GetNick(users, input, "n50_operator");
                output["全检操作人员"] = GetNick(users, input, "n60_operator");
                output["前EL操作人员"] = GetNick(users, input, "qel_operator");
                output["中EL操作人员"] = GetNick(users, input, "mel_operator");
                output["后EL操作人员"] = GetNick(users, input, "hel_operator");
                
                // Shift descriptions come from the visit's shift_type.
                output["层压后检验操作班次"] = GetShift(users, input, "n40_shift_type", shiftDesc);
                output["焊接操作班次"] = GetShift(users, input, "m10_shift_type", shiftDesc);
                output["叠层操作班次"] = GetShift(users, input, "m15_shift_type", shiftDesc);
                output["层压操作班次"] = GetShift(users, input, "n30_shift_type", shiftDesc);
                output["装框操作班次"] = GetShift(users, input, "m45_shift_type", shiftDesc);
                output["清洗操作班次"] = GetShift(users, input, "n50_shift_type", shiftDesc);
                output["全检操作班次"] = GetShift(users, input, "n60_shift_type", shiftDesc);

                if (cpa != null && cpa.Length > 0)
                {
                    var part_nbr = input["cell_part"] as string;
                    var lot_nbr = input["cell_lot"] as string;
                    // This runs two queries per module, one for efficiency and one for per-cell
                    // power. Each uses the first match, or null when none is found, and a non-null
                    // match replaces the part-level value below.
                    var cell_eff_info = global::Extensions.First(dao.Query<config_mat_cell_attr>("select * from config_mat_cell_attr where part_nbr='" + Escape(part_nbr) + "'and lot_nbr='" + Escape(lot_nbr) + "' and attr_code='cell_eff'  "), null);
                    var cell_eff_uop = global::Extensions.First(dao.Query<config_mat_cell_attr>("select * from config_mat_cell_attr where part_nbr='" + Escape(part_nbr) + "'and lot_nbr='" + Escape(lot_nbr) + "' and attr_code='cell_uop'  "), null);
                    // The part-level attributes are written only when the module has a cell part.
                    if (part_nbr.NotEmpty())
                    {
                        //电池片基础属性
                        output["电池片效率"] = ReadAttr(part_nbr, "CELL", "cell_eff", cpa);
                        output["片源规格"] = ReadAttr(part_nbr, "CELL", "cell_size", cpa);
                        output["片源规格"] = ReadAttr(part_nbr, "CELL", "cell_size", cpa);
                        output["片源档位"]= ReadAttr(part_nbr, "CELL", "cell_grade", cpa);
                        output["片源颜色"] = ReadAttr(part_nbr, "CELL", "cell_color", cpa);
                        output["电池尺寸"] = ReadAttr(part_nbr, "CELL", "cell_size", cpa);
                        output["单片功率"] = ReadAttr(part_nbr, "CELL", "cell_uop", cpa);
                    }

                    //电池片批次属性
                    if (cell_eff_info != null)
                    {
                        // Only efficiency and per-cell power get lot-level overrides here. Size,
                        // grade and colour keep their part-level values.
                        output["电池片效率"] = cell_eff_info.attr_value;
                        
                    }
                    if (cell_eff_uop != null)
                    {
                        // A lot-level per-cell power replaces the part-level one and feeds the
                        // rated power below.
                        output["单片功率"] = cell_eff_uop.attr_value;
                    }  
                    var eva2_part_nbr = input["eva2_part"] as string;
                    // For other profiles, the EVA2 length attribute replaces the spec, with null
                    // when no attribute row matches.
                    if (eva2_part_nbr.NotEmpty() && OneProgram.ProfileName != "talbenix")
                    {
                        output["高透EVA规格"] = ReadAttr(eva2_part_nbr, "EVA2", "eva_length", cpa);
                    }

                    var jbox_part_nbr = input["jbox_part"] as string;
                    // Unlike Query, only one profile is excluded from the diode-type lookup here.
                    if (jbox_part_nbr.NotEmpty() && OneProgram.ProfileName != "talbenix")
                    {
                        output["线盒规格"] = ReadAttr(jbox_part_nbr, "JBOX", "jbox_diodetype", cpa);
                    }
                }

                // The IV and EL station names come from the workstation lookup, as in Query.
                output["IV机台名称"] = ReadTS(ws, input["iv_wks_id"]);
                output["前EL机台名称"] = ReadTS(ws, input["qel_wks"]);
                output["中EL机台名称"] = ReadTS(ws, input["mel_wks"]);
                output["后EL机台名称"] = ReadTS(ws, input["hel_wks"]);

                // The cell supplier is written under two labels.
                output["片源厂商"] = ReadTS(ts, input["cell_supcode"]);
                output["电池片厂商"] = ReadTS(ts, input["cell_supcode"]);
                output["普通EVA厂商"] = ReadTS(ts, input["eva_supcode"]);
                output["玻璃厂商"] = ReadTS(ts, input["glass_supcode"]);
                output["背板厂商"] = ReadTS(ts, input["bksheet_supcode"]);
                output["汇流条厂商"] = ReadTS(ts, input["huiliu_supcode"]);
                output["型材厂商"] = ReadTS(ts, input["lframe_supcode"]);
                output["型材胶厂商"] = ReadTS(ts, input["frameglue_supcode"]);
                output["线盒厂商"] = ReadTS(ts, input["jbox_supcode"]);
                output["线盒胶厂商"] = ReadTS(ts, input["jboxglue_supcode"]);
                output["高透EVA厂商"] = ReadTS(ts, input["eva2_supcode"]);

                // AB glue is the only glue type whose supplier this variant writes.
                output["AB胶厂商"] = ReadTS(ts, input["abglue_supcode"]);

                output["白色EVA厂商"] = ReadTS(ts, input["eva1_supcode"]);
                output["高截止POE厂商"] = ReadTS(ts, input["eva3_supcode"]);
                output["高截止EVA厂商"] = ReadTS(ts, input["eva4_supcode"]);
                // This replaces the eva2 supplier assigned at 1801 with the eva5 supplier.
                output["高透EVA厂商"] = ReadTS(ts, input["eva5_supcode"]);
                output["正面玻璃厂商"] = ReadTS(ts, input["glass1_supcode"]);
                output["背面玻璃厂商"] = ReadTS(ts, input["glass2_supcode"]);
                output["绝缘条厂商"] = ReadTS(ts, input["insulat_supcode"]);
                output["短边框厂商"] = ReadTS(ts, input["sframe_supcode"]);
                output["连接器厂商"] = ReadTS(ts, input["connector_supcode"]);
                output["焊带互联条厂商"] = ReadTS(ts, input["hulian_supcode"]);
                output["灌封胶厂商"] = ReadTS(ts, input["potting_supcode"]);
                output["密封胶厂商"] = ReadTS(ts, input["sealant_supcode"]);
                

                // No position column is written when both laminator sources gave null.
                if (n30pos != null) output["层压机位置"] = ReadTS(n30pos, input["serial_nbr"]);
            }

            #region 额定功率_功率损失计算

            // This third pass runs after the attribute pass, because it reads 单片功率.
            for (int index = 0; index < main_table_count; index++)
            {
                var origin = main_table[index];
                var result_ = result[index];

                // 片源用量 is read back as a float, and a module whose work order has no cell quantity
                // gets no rated power.
                var _cell_qty = result_["片源用量"].Float();
                var _cell_uop = result_["单片功率"].Float();
                var _pmax = origin["pmax"].Float();
                
                if(_cell_qty > 0 && _cell_uop > 0 )
                {
                    // Example: 120 cells at 5.5 W gives 120 / 2 × 5.5 = 330.
                    var 额定功率 = _cell_qty / 2 * _cell_uop;
                    // The same figure is written under two labels.
                    result_["额定功率"] = 额定功率;
                    result_["标准功率"] = 额定功率;
                    if (额定功率 > 0 && _pmax > 0 )
                    {
                        // Example: pmax 333.3 against a rated 330 gives (330 − 333.3) / 330 =
                        // −0.01.
                        var 功率损失 = (额定功率 - _pmax) / 额定功率;
                        if (float.IsNaN(功率损失) || float.IsInfinity(功率损失)) 功率损失 = 0;
                        // The −0.01 from the example becomes Math.Round(−1.0, 2), which is written
                        // as "-1%".
                        if (功率损失.IsZero()) result_["功率损失"] = "0"; else
                            result_["功率损失"] = Math.Round(功率损失 * 100, 2) + "%";
                    }
                }
            }

         

            #endregion
            // Stop ends the timing for this call.
            ticker.Stop();
            // The rows come back in main query order, one output row per main row.
            return result;
        }
    }
}
