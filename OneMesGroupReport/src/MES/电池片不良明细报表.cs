/*
 * Produces the cell defect detail report. Execute hands off to the shared Standard helper, which
 * picks a database by the condition's profile and calls Query with that client, the condition and
 * the profile alias. Query builds one SQL string from the condition. It always filters by area
 * codes and an inclusive belong_date range, and adds line, shift and supplier filters only when
 * those fields are non-blank. Every text value goes through Escape before being placed inside
 * quotes. The result set is copied column by column into Row objects, each stamped with the
 * profile alias, and returned as an array.
 */
using Apewer;
using Apewer.Excel;
using Apewer.Source;
using One.MesGroup;
using System;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// The attribute gives this template its report name and route path; Available below returns
    /// true with no check of its own.
    /// </summary>
    [Template("电池片不良明细报表", "/mes/report/CellDefectDetail")]
    class 电池片不良明细报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// Passes the profile selector and a callback to the base Standard helper; the callback
        /// receives a database client, the parsed condition and an object whose Alias becomes every
        /// row's profile value.
        /// </summary>
        string Standard() => this.Standard<ParamCondition, Row>(x => x.profile, (db, x, f) => Query(db, x, f.Alias));

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal in the SQL text,
        /// e.g. ab'c becomes ab''c; null is returned as null.
        /// </summary>
        static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Needs a non-null client and a non-null areaCode, since Escape passes null through and
        /// the split then has nothing to act on. Example: areaCode "A1,B2" splits into A1 and B2
        /// and joins as in ('A1','B2'). beginTime and endTime are pasted as text, so belong_date is
        /// bounded inclusively at both ends. Only rows with _flag = 1 are read, and names come from
        /// LEFT JOINs to the area, line and shift tables.
        /// </summary>
        public static Row[] Query(IDbClient mes_main, ParamCondition condition, string profileName)
        {
            if (mes_main == null) throw new ArgumentNullException(nameof(mes_main));

            // 解析参数 
            var areaCodes = Escape(condition.areaCode).Split(",");

            // SQL 语句。
            var sql = $@"SELECT
	a.area_code,
	b.descriptions as area_name,
	a.line_id,
	c.descriptions as line_name,
	a.belong_date,
	a.shift_type,
	d.descriptions as shift_name,
	a.supplier_name,
	a.input_num,
	a.material_bbtj_num,
	a.material_qj_num,
	a.material_yh_num,
	a.materia_other_num,
	a.scribing_xf_num,
	a.scribing_hp_num,
	a.weld_fragment_num1,
	a.weld_fragment_num2,
	a.weld_fragment_num3,
	a.weld_fragment_num4,
	a.weld_fragment_num5,
	a.weld_fragment_num6,
	a.weld_fragment_num7,
	a.weld_fragment_num8,
	a.weld_fragment_num9,
	a.weldp_bd_num1,
	a.weldp_fragment_num1,
	a.weldp_bd_num2,
	a.weldp_fragment_num2,
	a.weldp_bd_num3,
	a.weldp_fragment_num3,
	a.weldp_bd_num4,
	a.weldp_fragment_num4,
	a.weldp_bd_num5,
	a.weldp_fragment_num5,
	a.weldp_bd_num6,
	a.weldp_fragment_num6,
	a.weldp_bd_num7,
	a.weldp_fragment_num7,
	a.weldp_bd_num8,
	a.weldp_fragment_num8,
	a.weldp_bd_num9,
	a.weldp_fragment_num9,
	a.lab_back_num1,
	a.lab_fragment_num1,
	a.lab_back_num2,
	a.lab_fragment_num2,
	a.lab_back_num3,
	a.lab_fragment_num3,
	a.lab_back_num4,
	a.lab_fragment_num4,
	a.lab_back_num5,
	a.lab_fragment_num5,
	a.lab_back_num6,
	a.lab_fragment_num6,
	a.lab_back_num7,
	a.lab_fragment_num7,
	a.lab_back_num8,
	a.lab_fragment_num8,
	a.lab_back_num9,
	a.lab_fragment_num9,
	a.other_fragment_num,
	a.total_count,
	a.total_fragment_rate,
    a.llremark,
    a.hpremark,
    a.hjxfremark,
    a.hjcremark,
    a.dfremark
FROM
	mes_level2_iface.dbo.cell_defect_detail a
	LEFT JOIN mes_main.dbo.df_areas b ON a.area_code = b.area_code
	LEFT JOIN mes_main.dbo.df_lines c ON a.line_id = c.line_id
	LEFT JOIN mes_main.dbo.df_shift_type d on a.shift_type = d.shift_type
	WHERE a._flag = 1 and a.area_code in ('{string.Join("','", areaCodes)}') and a.belong_date >= '{Escape(condition.beginTime)}' and a.belong_date <= '{Escape(condition.endTime)}'"; 


            // The base statement ends inside its WHERE clause, so each optional filter appends
            // with a leading and; a null, empty or whitespace-only value skips that filter.
            if (!string.IsNullOrWhiteSpace(condition.line))
            {
                // Same comma split and quote join as the area filter, e.g. "L1,L2" yields and
                // a.line_id in ('L1','L2').
                var lines = Escape(condition.line).Split(",");
                sql += $" and a.line_id in ('{string.Join("','", lines)}')";
            }

            // Shift types follow the same pattern, producing and a.shift_type in (...).
            if (!string.IsNullOrWhiteSpace(condition.shiftType))
            {
                var shiftTypes = Escape(condition.shiftType).Split(",");
                sql += $" and a.shift_type in ('{string.Join("','", shiftTypes)}')";
            }

            if (!string.IsNullOrWhiteSpace(condition.batteryName))
            {
                // Substring match on supplier_name: a batteryName of X becomes like '%X%'.
                sql += $" and a.supplier_name like '%{Escape(condition.batteryName)}%'";
            }

            Row[] rows = null;

            // The query result is disposed when this block ends, after every row has been copied
            // into the array.
            using (var q = mes_main.Query(sql))
            {
                // A failed query throws with both the result and the SQL text, so no partial array
                // is ever returned.
                if (!q.Success) throw new SqlException(q, sql);

                var rowCount = q.Rows;
                // The array is sized from the result's row count, so an empty result returns a
                // zero-length array rather than null.
                rows = new Row[rowCount];

                for (int i = 0; i < rowCount; i++)
                {
                    // Text columns are read with Text and counts with Double, looked up by the
                    // aliases in the SELECT; each remark is placed beside its defect group rather
                    // than at the end as in the SELECT.
                    rows[i] = new Row
                    {
                        profile = profileName,
                        area_code = q.Text(i, "area_code"),
                        area_name = q.Text(i, "area_name"),
                        line_id = q.Text(i, "line_id"),
                        line_name = q.Text(i, "line_name"),
                        belong_date = q.Text(i, "belong_date"),
                        shift_type = q.Text(i, "shift_type"),
                        shift_name = q.Text(i, "shift_name"),
                        supplier_name = q.Text(i, "supplier_name"),
                        input_num = q.Double(i, "input_num"),
                        material_bbtj_num = q.Double(i, "material_bbtj_num"),
                        material_qj_num = q.Double(i, "material_qj_num"),
                        material_yh_num = q.Double(i, "material_yh_num"),
                        materia_other_num = q.Double(i, "materia_other_num"),
                        llremark = q.Text(i, "llremark"),
                        scribing_hp_num = q.Double(i, "scribing_hp_num"),
                        scribing_xf_num = q.Double(i, "scribing_xf_num"),
                        hpremark = q.Text(i, "hpremark"),
                        weld_fragment_num1 = q.Double(i, "weld_fragment_num1"),
                        weld_fragment_num2 = q.Double(i, "weld_fragment_num2"),
                        weld_fragment_num3 = q.Double(i, "weld_fragment_num3"),
                        weld_fragment_num4 = q.Double(i, "weld_fragment_num4"),
                        weld_fragment_num5 = q.Double(i, "weld_fragment_num5"),
                        weld_fragment_num6 = q.Double(i, "weld_fragment_num6"),
                        weld_fragment_num7 = q.Double(i, "weld_fragment_num7"),
                        weld_fragment_num8 = q.Double(i, "weld_fragment_num8"),
                        weld_fragment_num9 = q.Double(i, "weld_fragment_num9"),
                        hjxfremark = q.Text(i, "hjxfremark"),
                        weldp_bd_num1 = q.Double(i, "weldp_bd_num1"),
                        weldp_fragment_num1 = q.Double(i, "weldp_fragment_num1"),
                        weldp_bd_num2 = q.Double(i, "weldp_bd_num2"),
                        weldp_fragment_num2 = q.Double(i, "weldp_fragment_num2"),
                        weldp_bd_num3 = q.Double(i, "weldp_bd_num3"),
                        weldp_fragment_num3 = q.Double(i, "weldp_fragment_num3"),
                        weldp_bd_num4 = q.Double(i, "weldp_bd_num4"),
                        weldp_fragment_num4 = q.Double(i, "weldp_fragment_num4"),
                        weldp_bd_num5 = q.Double(i, "weldp_bd_num5"),
                        weldp_fragment_num5 = q.Double(i, "weldp_fragment_num5"),
                        weldp_bd_num6 = q.Double(i, "weldp_bd_num6"),
                        weldp_fragment_num6 = q.Double(i, "weldp_fragment_num6"),
                        weldp_bd_num7 = q.Double(i, "weldp_bd_num7"),
                        weldp_fragment_num7 = q.Double(i, "weldp_fragment_num7"),
                        weldp_bd_num8 = q.Double(i, "weldp_bd_num8"),
                        weldp_fragment_num8 = q.Double(i, "weldp_fragment_num8"),
                        weldp_bd_num9 = q.Double(i, "weldp_bd_num9"),
                        weldp_fragment_num9 = q.Double(i, "weldp_fragment_num9"),
                        hjcremark = q.Text(i, "hjcremark"),
                        lab_back_num1 = q.Double(i, "lab_back_num1"),
                        lab_fragment_num1 = q.Double(i, "lab_fragment_num1"),
                        lab_back_num2 = q.Double(i, "lab_back_num2"),
                        lab_fragment_num2 = q.Double(i, "lab_fragment_num2"),
                        lab_back_num3 = q.Double(i, "lab_back_num3"),
                        lab_fragment_num3 = q.Double(i, "lab_fragment_num3"),
                        lab_back_num4 = q.Double(i, "lab_back_num4"),
                        lab_fragment_num4 = q.Double(i, "lab_fragment_num4"),
                        lab_back_num5 = q.Double(i, "lab_back_num5"),
                        lab_fragment_num5 = q.Double(i, "lab_fragment_num5"),
                        lab_back_num6 = q.Double(i, "lab_back_num6"),
                        lab_fragment_num6 = q.Double(i, "lab_fragment_num6"),
                        lab_back_num7 = q.Double(i, "lab_back_num7"),
                        lab_fragment_num7 = q.Double(i, "lab_fragment_num7"),
                        lab_back_num8 = q.Double(i, "lab_back_num8"),
                        lab_fragment_num8 = q.Double(i, "lab_fragment_num8"),
                        lab_back_num9 = q.Double(i, "lab_back_num9"),
                        lab_fragment_num9 = q.Double(i, "lab_fragment_num9"),
                        dfremark = q.Text(i,"dfremark"),
                        other_fragment_num = q.Double(i, "other_fragment_num"),
                        total_count = q.Double(i, "total_count"),
                        total_fragment_rate = q.Text(i, "total_fragment_rate")
                    };
                }
            }

            return rows;
        }
    }

    /// <summary>
    /// Holds the raw request values; areaCode, line and shiftType are comma-separated lists, and
    /// profile is what the Standard selector reads to choose the database.
    /// </summary>
    sealed class ParamCondition
    {
        // 查询参数
        public string profile { get; set; }
        /// <summary>
        /// Required, because Query splits it without a blank check.
        /// </summary>
        public string areaCode { get; set; }
        public string line { get; set; }
        /// <summary>
        /// Compared as text against belong_date, inclusive; endTime works the same way as the upper
        /// bound.
        /// </summary>
        public string beginTime { get; set; }
        public string endTime { get; set; }
        public string shiftType { get; set; }
        /// <summary>
        /// Matched as a substring of supplier_name.
        /// </summary>
        public string batteryName { get; set; }
    }

    /// <summary>
    /// One output line per cell_defect_detail record: counts are doubles read with Double, while
    /// names, dates, remarks and the rate are strings read with Text.
    /// </summary>
    class Row
    {
        /// <summary>
        /// Not read from the database: Query sets it to the profile alias on every row.
        /// </summary>
        public string profile { get; set; }

        public string area_code { get; set; }

        /// <summary>
        /// Null when the area code has no match in df_areas, because of the LEFT JOIN; line_name
        /// and shift_name behave the same way.
        /// </summary>
        public string area_name { get; set; }

        public string line_id { get; set; }

        public string line_name { get; set; }
        /// <summary>
        /// Kept as the text returned by Text, not parsed as a date.
        /// </summary>
        public string belong_date { get; set; }

        public string shift_type { get; set; }

        public string shift_name { get; set; }

        public string supplier_name { get; set; }

        public double input_num { get; set; }

        public double material_bbtj_num { get; set; }

        public double material_qj_num { get; set; }

        public double material_yh_num { get; set; }

        /// <summary>
        /// Must match the SQL column name exactly, since Double looks the column up by this string.
        /// </summary>
        public double materia_other_num { get; set; }

        public string llremark { get; set; }

        public double scribing_xf_num { get; set; }

        public double scribing_hp_num { get; set; }

        public string hpremark { get; set; }

        /// <summary>
        /// The nine numbered weld columns map one-to-one to weld_fragment_num1 to 9 in the SELECT;
        /// adding a tenth means changing the SELECT, the initializer and this class together.
        /// </summary>
        public double weld_fragment_num1 { get; set; }

        public double weld_fragment_num2 { get; set; }

        public double weld_fragment_num3 { get; set; }

        public double weld_fragment_num4 { get; set; }

        public double weld_fragment_num5 { get; set; }

        public double weld_fragment_num6 { get; set; }

        public double weld_fragment_num7 { get; set; }

        public double weld_fragment_num8 { get; set; }

        public double weld_fragment_num9 { get; set; }

        public string hjxfremark { get; set; }

        /// <summary>
        /// The weldp columns come in bd and fragment pairs for indexes 1 to 9, in the same order as
        /// the SELECT.
        /// </summary>
        public double weldp_bd_num1 { get; set; }

        public double weldp_fragment_num1 { get; set; }

        public double weldp_bd_num2 { get; set; }

        public double weldp_fragment_num2 { get; set; }

        public double weldp_bd_num3 { get; set; }

        public double weldp_fragment_num3 { get; set; }

        public double weldp_bd_num4 { get; set; }

        public double weldp_fragment_num4 { get; set; }

        public double weldp_bd_num5 { get; set; }

        public double weldp_fragment_num5 { get; set; }

        public double weldp_bd_num6 { get; set; }

        public double weldp_fragment_num6 { get; set; }

        public double weldp_bd_num7 { get; set; }

        public double weldp_fragment_num7 { get; set; }

        public double weldp_bd_num8 { get; set; }

        public double weldp_fragment_num8 { get; set; }

        public double weldp_bd_num9 { get; set; }

        public double weldp_fragment_num9 { get; set; }

        public string hjcremark { get; set; }

        /// <summary>
        /// The lab columns likewise come in back and fragment pairs for indexes 1 to 9.
        /// </summary>
        public double lab_back_num1 { get; set; }

        public double lab_fragment_num1 { get; set; }

        public double lab_back_num2 { get; set; }

        public double lab_fragment_num2 { get; set; }

        public double lab_back_num3 { get; set; }

        public double lab_fragment_num3 { get; set; }

        public double lab_back_num4 { get; set; }

        public double lab_fragment_num4 { get; set; }

        public double lab_back_num5 { get; set; }

        public double lab_fragment_num5 { get; set; }

        public double lab_back_num6 { get; set; }

        public double lab_fragment_num6 { get; set; }

        public double lab_back_num7 { get; set; }

        public double lab_fragment_num7 { get; set; }

        public double lab_back_num8 { get; set; }

        public double lab_fragment_num8 { get; set; }

        public double lab_back_num9 { get; set; }

        public double lab_fragment_num9 { get; set; }

        public string dfremark { get; set; }

        public double other_fragment_num { get; set; }

        public double total_count { get; set; }

        /// <summary>
        /// Read with Text, so the rate keeps whatever formatting the database returns instead of
        /// being converted to a number.
        /// </summary>
        public string total_fragment_rate { get; set; }
    }
}
