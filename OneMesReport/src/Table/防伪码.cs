/*
 * Reads serial security-code log rows from one database and records downloaded serials in another.
 * The constructor opens both accessors, and Dispose releases them, so callers construct, query,
 * then dispose. Query and QuerySecurityCode turn optional serials, work orders and a time range
 * into quote-escaped SQL filters and run them on the main accessor. SaveDownload trims and
 * deduplicates serials, drops those already recorded, and bulk-copies the rest, all with one
 * timestamp, into the report database.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Table
{
    public class 防伪码 : IDisposable
    {
        public 防伪码()
        {
            try
            {
                main = OneDaos.MesMain();
                report = OneDaos.MesReport();
            }
            catch (Exception e)
            {
                // If the second accessor fails to open, this releases the first before the
                // exception propagates.
                Dispose();
                throw e;
            }
        }
        private OneAccessor main;
        private OneAccessor report;

        public void Dispose()
        {
            RuntimeUtility.Dispose(main);
            RuntimeUtility.Dispose(report);
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null array returns null and null entries stay null.
        /// </summary>
        private static string[] Escape(string[] values)
        {
            if (values == null) return null;
            string[] escaped = new string[values.Length];
            for (int i = 0; i < values.Length; i++) escaped[i] = values[i] == null ? null : values[i].Replace("'", "''");
            return escaped;
        }

        public object[] Query(string workshop, string[] serials, string[] wos, string begin, string end, bool withDownloaded = true)
        {
            // An unparsable begin or end gives null and adds no bound; the range is half-open,
            // with begin inclusive and end exclusive.
            Class<DateTime> _begin = ClockUtility.Parse(begin);
            Class<DateTime> _end = ClockUtility.Parse(end);
            List<string> wheres = new List<string>();
            if (serials.NotEmpty()) wheres.Add($"log.serial_nbr in ('{Escape(serials).Join("','")}')");
            if (wos.NotEmpty()) wheres.Add($"asm.workorder in ('{Escape(wos).Join("','")}')");
            if (_begin != null) wheres.Add($"log.create_date >= '{_begin.Value.Lucid()}'");
            if (_end != null) wheres.Add($"log.create_date < '{_end.Value.Lucid()}'");
            // Each filter is joined with "and" and prefixed with " and " so it appends to the
            // query's existing where clause, for example " and log.serial_nbr in ('A','B') and
            // log.create_date >= '…' ".
            string _where = wheres.Count < 1 ? "" : $" and {wheres.ToArray().Join(" and ")} ";

            string sql = "";
            if (!withDownloaded)
            {
                // ROW_NUMBER ranks each serial's non-fail log rows newest first, and RowNum = 1
                // keeps only the latest one per serial.
                sql =
$@"select *from(
	select ROW_NUMBER() over (partition by serial_nbr order by create_date desc) RowNum, wks_SerialSecurityCode_Log.* from  wks_SerialSecurityCode_Log where isnull(valiType,'') <> 'fail'
) as log
						left join assembly_status asm on log.serial_nbr = asm.serial_nbr
                        left join mes_report.dbo.serial_security_code_down down on down.serial_nbr = log.serial_nbr
                        where RowNum = 1
                       -- and down.serial_nbr is null 
                       {_where}";
            }
            else
            {
                // Starts from the download table and keeps, per serial, the log row with the
                // largest id, returning at most 1,000,000 rows ordered by id.
                sql =
$@"select top 1000000 log.id,down.serial_nbr,log.create_date,log.SecurityCode,log.qrCode
                        from mes_report.dbo.serial_security_code_down down
                        left join wks_SerialSecurityCode_Log log on down.serial_nbr = log.serial_nbr
                        left join assembly_status asm on log.serial_nbr = asm.serial_nbr
                        where log.id = (select max(b.id) from wks_SerialSecurityCode_Log b where log.serial_nbr = b.serial_nbr) and isnull(valiType,'') <> 'fail' {_where}
                        order by log.id";


            }
            return main.Dynamic(sql);
        }

        public object[] QuerySecurityCode(string[] SerialNum, string TestTimeBegin, string TestTimeEnd, bool withDownloaded)
        {
            Class<DateTime> _begin = ClockUtility.Parse(TestTimeBegin);
            Class<DateTime> _end = ClockUtility.Parse(TestTimeEnd);
            List<string> wheres = new List<string>();
            if (SerialNum.NotEmpty()) wheres.Add($"log.serial_nbr in ('{Escape(SerialNum).Join("','")}')");
            if (_begin != null) wheres.Add($"log.create_date >= '{_begin.Value.Lucid()}'");
            if (_end != null) wheres.Add($"log.create_date < '{_end.Value.Lucid()}'");
            string _where = wheres.Count < 1 ? "" : $" and {wheres.ToArray().Join(" and ")} ";

            // Unlike Query, this returns every non-fail log row that matches, not only the latest
            // per serial, with columns renamed to Id, SerialNbr and CreateDate.
            string sql =
            $@"select log.id Id,log.serial_nbr SerialNbr,log.create_date CreateDate,log.SecurityCode,log.qrCode
                        from  wks_SerialSecurityCode_Log log
						left join assembly_status asm on log.serial_nbr = asm.serial_nbr
                        --left join mes_report.dbo.serial_security_code_down down on down.serial_nbr = log.serial_nbr
                        where isnull(valiType,'') <> 'fail' --and down.serial_nbr is null 
                        {_where}
                        order by log.id";
            return main.Dynamic(sql);
        }

        /// <summary>
        /// Returns null on success, or a message text when no serials are given or bulk saving is
        /// not possible.
        /// </summary>
        public String SaveDownload(string[] serials)
        {
            if (serials.IsEmpty()) return "未指定组件序列号。";
            string[] trimmed = new string[serials.Length];
            for (int t = 0; t < serials.Length; t++) trimmed[t] = serials[t].ToTrim();
            string sql = $"select serial_nbr from serial_security_code_down where serial_nbr in ('{Escape(trimmed).Join("', '")}')";
            string[] exists = report.Column(sql);
            // Keeps only non-empty serials that are not yet stored and not seen before in this
            // call, so [" A", "A", "B"] with B already stored yields [A].
            List<string> distincts = new List<string>(serials.Length);
            foreach (var item in serials)
            {
                string i = item.ToTrim();
                if (!i.IsEmpty() && !i.In(exists) && !distincts.Contains(i)) distincts.Add(i);
            }
            // One timestamp is shared by every row saved in this call.
            string created = DateTime.Now.Lucid();
            List<SerialSecurityCodeDown> down = new List<SerialSecurityCodeDown>(distincts.Count);
            foreach (var item in distincts)
            {
                down.Add(new SerialSecurityCodeDown()
                {
                    created = created,
                    serial_nbr = item,
                });
            }

            // Only a SqlClient source can bulk copy; any other source saves nothing and returns
            // the message.
            var mssql = report.Source as SqlClient;
            if (mssql != null)
            {
                using (var table = SourceUtility.DataTable(down, "serial_security_code_down"))
                    mssql.BulkCopy(table, "serial_security_code_down");
                return null;
            }
            return "暂不支持批量保存。";
        }
    }
}
