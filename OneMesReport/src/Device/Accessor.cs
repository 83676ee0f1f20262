/*
 * Reads and clears device report tables through the inherited Query, Execute and Store members and
 * turns result rows into record arrays. A "latest shift" method finds the newest shift key, and
 * the matching "shiftly info" overload takes that key to fetch that shift's rows. Queries that
 * differ between SQL Server and other engines branch on IsSqlClient to choose TOP or LIMIT. Text
 * put into SQL is escaped with SourceUtility.Escape and quoted.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport.Device
{
    public class Accessor : One.MesReport.Accessor
    {
        /// <summary>
        /// Deletes every row of T's table. It throws ArgumentException if the table cannot be
        /// parsed, if it belongs to a Store other than this accessor's, or if its name is empty, so
        /// the delete never runs against another store or an unnamed table.
        /// </summary>
        public int Clear<T>() where T : OneRecord, new()
        {
            var name = typeof(T).Name;
            var table = TableAttribute.Parse<T>();
            if (table == null) throw new ArgumentException("无法解析 <" + name + "> 的表结构。");
            if (table.Store != base.Store) throw new ArgumentException("类型 <" + name + "> 的 Store 不符合删除要求。");
            var tableName = table.Name;
            if (tableName.IsEmpty()) throw new ArgumentException("无法获取 <" + name + "> 表名称。");
            var sql = "delete from " + tableName;
            return this.Execute(sql);
        }


        /// <summary>
        /// A null shift returns an empty array without a query; otherwise the shift's date parts
        /// and value go to the overload below.
        /// </summary>
        public LaminatorShiftlyInfo[] LaminatorShiftlyInfo(LaminatorShift shift) => shift == null ? new LaminatorShiftlyInfo[0] : LaminatorShiftlyInfo(shift.Year, shift.Month, shift.Day, shift.Value);


        /// <summary>
        /// Empty shift text returns an empty array before querying. Rows must match all four key
        /// parts and are sorted highest yield first, then by device.
        /// </summary>
        public LaminatorShiftlyInfo[] LaminatorShiftlyInfo(int year, int month, int day, string shift)
        {
            if (shift.IsEmpty())
                return new LaminatorShiftlyInfo[0];
            var table = TableAttribute.Parse<LaminatorShiftlyInfo>().Name;
            var sql = string.Format("select * from {0} where _year = {1} and _month = {2} and _day = {3} and _shift = '{4}' order by _yield desc, _device; ", table, year, month, day, SourceUtility.Escape(shift));
            return Query<LaminatorShiftlyInfo>(sql);
        }



        /// <summary>
        /// 获取叠片机最新班次。
        /// </summary>
        public LaminatorShift LaminatorLatestShift()
        {
            /* 获取最新班次时间（年、月、日）。*/
            var shift = new LaminatorShift();
            // Sorting the distinct dates year, month and day descending puts the newest date in
            // row 0; no rows means no shift, so null is returned.
            var getYMD = "select distinct _year, _month, _day from laminator_shiftly_info order by _year desc, _month desc, _day desc; ";
            using (var query = Query(getYMD))
            {
                if (query.Rows < 1)
                    return null;
                shift.Year = query.Int32(0, 0);
                shift.Month = query.Int32(0, 1);
                shift.Day = query.Int32(0, 2);
            }
            /* 获取最新班次。*/
            string sql = null;
            // The shift value comes from a separate query, taken from the most recently updated
            // row with no filter on the date found above; no row or an empty value returns null.
            if (IsSqlClient)
                sql = "select top 1 _shift from laminator_shiftly_info order by _updated desc; ";
            else
                sql = "select _shift from laminator_shiftly_info order by _updated desc limit 1; ";
            using (var query = Query(sql))
            {
                if (query.Rows < 1)
                    return null;
                shift.Value = query.Text();
                if (shift.Value.IsEmpty())
                    return null;
            }
            return shift;
        }

        /// <summary>
        /// Returns at most count alarms stamped strictly after the given stamp, newest first; a
        /// count below 1 becomes 100.
        /// </summary>
        public LaminatorAlarm[] LaminatorAlarm(long after, int count = 100)
        {
            if (count < 1)
                count = 100;
            string sql = null;
            if (IsSqlClient)
                sql = string.Format("select top {0} * from laminator_alarm where _stamp > {1} order by _stamp desc; ", count, after);
            else
                sql = string.Format("select * from laminator_alarm where _stamp > {0} order by _stamp desc limit {1}; ", after, count);
            return Query<LaminatorAlarm>(sql);
        }


        /// <summary>
        /// Sorting by _shift_end descending makes row 0 the latest shift, whose columns are read by
        /// name; an empty table gives null.
        /// </summary>
        public WeldingShift WeldingLatestShift()
        {
            var table = TableAttribute.Parse<WeldingShiftlyInfo>().Name;
            var sql = "select distinct _year, _month, _day, _shift, _shift_begin, _shift_end from " + table + " order by _shift_end desc; ";
            using (var query = Query(sql))
            {
                if (query.Rows < 1)
                    return null;
                return new WeldingShift()
                {
                    Year = query.Int32(0, "_year"),
                    Month = query.Int32(0, "_month"),
                    Day = query.Int32(0, "_day"),
                    Value = query.Text(0, "_shift"),
                    Begin = query.Int64(0, "_shift_begin"),
                    End = query.Int64(0, "_shift_end"),
                };
            }
        }



        public WeldingShiftlyInfo[] WeldingShiftlyInfo(WeldingShift shift) => shift == null ? new WeldingShiftlyInfo[0] : WeldingShiftlyInfo(shift.Year, shift.Month, shift.Day, shift.Value);


        /// <summary>
        /// Empty shift text returns an empty array; matching rows are ordered by device code.
        /// </summary>
        public WeldingShiftlyInfo[] WeldingShiftlyInfo(int year, int month, int day, string shift)
        {
            if (shift.IsEmpty())
                return new WeldingShiftlyInfo[0];
            var table = TableAttribute.Parse<WeldingShiftlyInfo>().Name;
            var sql = string.Format("select * from {0} where _year = {1} and _month = {2} and _day = {3} and _shift = '{4}' order by _device_code; ", table, year, month, day, SourceUtility.Escape(shift));
            return Query<WeldingShiftlyInfo>(sql);
        }



        /// <summary>
        /// Throws ArgumentNullException on a null shift; selects flagged rows in the half-open
        /// range [Begin, End), so a row stamped exactly at End is not included.
        /// </summary>
        public OeeWeldingMachine[] QueryOeeWeldingMachine(OeeShift shift)
        {
            if (shift == null)
                throw new ArgumentNullException(nameof(shift));
            var tableName = TableStructure.Parse<OeeWeldingMachine>().TableName;
            var begin = shift.Begin;
            var end = shift.End;
            var sql = $"select * from {tableName} where _flag = 1 and _moment >= {begin} and _moment < {end} order by _code";
            return Query<OeeWeldingMachine>(sql);
        }


        /// <summary>
        /// The code is lowercased before escaping, and empty input returns null without a query.
        /// The result is the first matching flagged row; SetOeeWeldingCapacity inserts a new config
        /// when this is null.
        /// </summary>
        public OeeWeldingConfig GetOeeWeldingConfig(string code)
        {
            var c = SourceUtility.Escape(code.Lower());
            if (c.IsEmpty()) return null;
            var sql = "select * from oee_welding_config where _flag = 1 and _code = '" + c + "'";
            var records = Query<OeeWeldingConfig>(sql);
            return records.First();
        }
    }
}
