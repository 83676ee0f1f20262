/*
 * Formats Unix stamps and dates as display text, fills the first sheet of an XSSF workbook with a
 * header row and data rows, and runs the standard report flow. In that flow the task condition is
 * parsed, each selected factory database is queried, and the merged rows are saved as an xlsx
 * file. The Fill overloads all lead into either the dictionary version or the generic array
 * version. Both first build a row matrix and then write the header, the column widths and the
 * rows, in that order. Standard ends in SaveFile, which reflects columns from the row type,
 * localizes their titles and hands the workbook bytes to the template. A rate-format check and
 * in-place rounding of double properties complete the set.
 */
using System.Linq;

namespace One.MesGroup.Report
{
    /// <summary>
    /// 为本项目提供扩展方法的静态集合。
    /// </summary>
    public static class _Extensions
    {
        /// <summary>
        /// 将 Unix 时间戳转换为 <see cref="System.DateTime"/>，并转换为字符串。
        /// </summary>
        /// <param name="stamp">Unix 时间戳。</param>
        public static string Lucid(this long stamp)
        {
            // A zero stamp counts as no value and yields an empty string; any other stamp is
            // converted and formatted without seconds or milliseconds.
            if (stamp == 0) return "";
            return Apewer.DateTimeUtility.DateTime(stamp).Lucid(secondHidden: true, millisecondHidden: true);
        }

        /// <summary>
        /// 将当前 DateTime 转换为可视字符串。
        /// </summary>
        /// <param name="dateTime">当前 DateTime。</param>
        public static string Sql(this System.DateTime dateTime)
        {
            // Uses the same formatting flags as the stamp overload, so stamps and dates render
            // alike in reports.
            return dateTime.Lucid(secondHidden: true, millisecondHidden: true);
        }

        /// <summary>
        /// 将当前 DateTime? 转换为可视字符串。
        /// </summary>
        /// <param name="dateTime">当前 DateTime?。</param>
        public static string Sql(this System.DateTime? dateTime)
        {
            // Null gives an empty string, so an optional date leaves a blank cell instead of
            // throwing.
            if (dateTime == null) return "";
            return Sql(dateTime.Value);
        }

        /// <summary>
        /// 将当前 Class<DateTime> 转换为可视字符串。
        /// </summary>
        /// <param name="dateTime">当前 Class<DateTime>。</param>
        public static string Sql(this Apewer.Class<System.DateTime> dateTime)
        {
            // A null wrapper gives an empty string; otherwise the wrapped value is formatted like
            // a plain DateTime.
            if (dateTime == null) return "";
            return Sql(dateTime.Value);
        }

        /// <summary>
        /// 填充表格数据。
        /// </summary>
        /// <typeparam name="T">表格数据的类型。</typeparam>
        /// <param name="xlsx">当前表格文档对象。</param>
        /// <param name="columns">指定要填充的字段。记录字段未列出的字段将不会被填充。</param>
        /// <param name="rows">表格数据。记录必须为表格行。</param>
        public static NPOI.XSSF.UserModel.XSSFWorkbook Fill<T>(this NPOI.XSSF.UserModel.XSSFWorkbook xlsx, Column[] columns, System.Collections.Generic.List<T> rows)
        {
            // Inside this generic method rows.ToArray() is a T[], so the call binds to the generic
            // property-reading overload even when T is a dictionary type.
            return Fill(xlsx, columns, rows.ToArray());
        }

        /// <summary>
        /// 填充表格数据。
        /// </summary>
        /// <param name="xlsx">当前表格文档对象。</param>
        /// <param name="columns">指定要填充的字段。记录字段未列出的字段将不会被填充。</param>
        /// <param name="rows">表格数据。记录必须为表格行。</param>
        public static NPOI.XSSF.UserModel.XSSFWorkbook Fill(this NPOI.XSSF.UserModel.XSSFWorkbook xlsx, System.Collections.Generic.List<Column> columns, System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> rows)
        {
            // Both lists must be non-null here, because they are converted to arrays before the
            // dictionary overload and its null-rows check run.
            return Fill(xlsx, columns.ToArray(), rows.ToArray());
        }

        /// <summary>
        /// 填充表格数据。
        /// </summary>
        /// <param name="xlsx">当前表格文档对象。</param>
        /// <param name="columns">指定要填充的字段。记录字段未列出的字段将不会被填充。</param>
        /// <param name="rows">表格数据。记录必须为表格行。</param>
        public static NPOI.XSSF.UserModel.XSSFWorkbook Fill(this NPOI.XSSF.UserModel.XSSFWorkbook xlsx, Column[] columns, System.Collections.Generic.Dictionary<string, object>[] rows)
        {
            // The column count fixes the length of every body row; null rows count as zero height
            // and produce a header-only sheet.
            var width = columns.Length;
            var height = rows == null ? 0 : rows.Length;
            // Dictionary keys are matched against these field names exactly, using the
            // dictionary's own comparer.
            var fields = columns.Select(x => x.Field).ToArray();
            // 获取数据。
            var body = new System.Collections.Generic.List<object[]>(height);
            // The first timed phase only builds the value matrix; its elapsed time is logged below
            // as the value-reading time.
            var time0 = Apewer.RuntimeUtility.Evaluate(() =>
            {
                for (var i = 0; i < height; i++)
                {
                    var item = new object[width];
                    for (var f = 0; f < width; f++)
                    {
                        // A row that lacks a field leaves that cell null, so sparse rows still
                        // line up with the header. Example: columns [a, b] and row {b: 1} give
                        // [null, 1].
                        if (rows[i].TryGetValue(fields[f], out var value))
                        {
                            item[f] = value;
                        }
                    }
                    body.Add(item);
                }
            });
            // The second timed phase writes the workbook. The header has to exist before sheet 0
            // is fetched and before the rows are appended after it.
            var time1 = Apewer.RuntimeUtility.Evaluate(() =>
            {
                var head = columns.Select(x => x.Title).ToArray();
                One.Excel.ReportExcel.AddHead(xlsx, head);
                var sheet = xlsx.GetSheetAt(0);
                for (var i = 0; i < width; i++)
                {
                    // Widths below 1 keep the sheet default; other widths are multiplied by 16
                    // before being set, e.g. Width 100 sets 1600.
                    if (columns[i].Width >= 1)
                    {
                        sheet.SetColumnWidth(i, columns[i].Width * 16);
                    }
                }
                // A null style is passed, so data cells are written without a style.
                NPOI.SS.UserModel.ICellStyle style = null;
                xlsx.AddRows(body, style);
            });
            // Logs the sheet size and both phase timings in milliseconds.
            Apewer.Logger.Write("Excel.Fill", $"表格 {width} 列 {height} 行", $"共耗时 {time0 + time1} ms", $"取值用时 {time0} ms", $"写表格用时 {time1} ms");
            return xlsx;
        }

        /// <summary>
        /// 填充表格数据。
        /// </summary>
        /// <typeparam name="T">表格数据的类型。</typeparam>
        /// <param name="xlsx">当前表格文档对象。</param>
        /// <param name="columns">指定要填充的字段。记录字段未列出的字段将不会被填充。</param>
        /// <param name="rows">表格数据。记录必须为表格行。</param>
        public static NPOI.XSSF.UserModel.XSSFWorkbook Fill<T>(this NPOI.XSSF.UserModel.XSSFWorkbook xlsx, Column[] columns, T[] rows)
        {
            // 获取属性。
            var properties = typeof(T).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty);
            // 列项。
            var width = columns.Length;
            // 行项。
            var height = rows == null ? 0 : rows.Length;
            // 字段。
            var fields = columns.Select(x => x.Field.Lower()).ToArray();
            // 取值器。
            var getters = new System.Reflection.MethodInfo[width];
            // Field and property names are both lowercased, so matching ignores case, e.g. field
            // "Name" matches property "NAME". The first match wins, and a field with no property
            // or no public getter gets a null getter.
            for (var i = 0; i < width; i++) getters[i] = properties.Find(p => p.Name.Lower() == fields[i])?.GetGetMethod();
            // 获取数据。
            var body = new System.Collections.Generic.List<object[]>(height);
            var time0 = Apewer.RuntimeUtility.Evaluate(() =>
            {
                for (var i = 0; i < height; i++)
                {
                    var item = new object[width];
                    for (var f = 0; f < width; f++)
                    {
                        // A column without a getter stays null in every row; it is kept in the
                        // sheet but left empty.
                        if (getters[f] != null)
                        {
                            // Each cell is read through a reflected getter call on the row object.
                            item[f] = getters[f].Invoke(rows[i], null);
                        }
                    }
                    body.Add(item);
                }
            });
            // Same write phase as the dictionary overload: header first, then widths, then rows.
            var time1 = Apewer.RuntimeUtility.Evaluate(() =>
            {
                var head = columns.Select(x => x.Title).ToArray();
                One.Excel.ReportExcel.AddHead(xlsx, head);
                var sheet = xlsx.GetSheetAt(0);
                for (var i = 0; i < width; i++)
                {
                    if (columns[i].Width >= 1)
                    {
                        sheet.SetColumnWidth(i, columns[i].Width * 16);
                    }
                }
                NPOI.SS.UserModel.ICellStyle style = null;
                xlsx.AddRows(body, style);
            });
            Apewer.Logger.Write("Excel.Fill", $"表格 {width} 列 {height} 行", $"共耗时 {time0 + time1} ms", $"取值用时 {time0} ms", $"写表格用时 {time1} ms");
            return xlsx;
        }

        /// <summary>
        /// 将记录导出为 xlsx 表格，保存为当前任务的报表文件。列取自记录类型的属性（Width、Lang、Caption）。
        /// </summary>
        /// <typeparam name="T">记录类型。</typeparam>
        /// <param name="template">当前报表模板。</param>
        /// <param name="rows">表格数据。</param>
        /// <param name="name">文件名。</param>
        public static void SaveFile<T>(this TemplateBase template, T[] rows, string name) where T : class, new()
        {
            // Column fields, titles and widths come from the row type by reflection.
            var columns = Column.Reflect<T>();
            foreach (var column in columns)
            {
                // A column with a positive language ID gets a title looked up by that ID, with the
                // reflected title passed as the default.
                if (column.LangID > 0) column.Title = template.Lang.First(column.LangID, column.Title);
            }
            var xlsx = new NPOI.XSSF.UserModel.XSSFWorkbook();
            xlsx.Fill(columns, rows);
            // The workbook is serialized to bytes and stored under the given name through the
            // template.
            template.SaveFile(name, xlsx.ToBytes());
        }

        /// <summary>
        /// 报表的标准流程：将任务条件解析为 TCondition，逐个连接条件所选生产基地（Profile，可多个）的数据库，
        /// 以 query 查询每个基地，将全部记录导出为以模板名称命名的 xlsx 报表文件。
        /// </summary>
        /// <param name="template">当前报表模板。</param>
        /// <param name="profile">从条件中取出生产基地。</param>
        /// <param name="query">查询一个基地：数据库连接、条件、基地。</param>
        /// <param name="connect">连接一个基地的数据库；为 null 时连接 MES 订阅库。</param>
        public static string Standard<TCondition, TRow>(this TemplateBase template, System.Func<TCondition, string> profile, System.Func<Apewer.Source.IDbClient, TCondition, Poly.Factory, System.Collections.Generic.IEnumerable<TRow>> query, System.Func<Poly.Factory, Apewer.Source.IDbClient> connect = null) where TCondition : class, new() where TRow : class, new()
        {
            // The task condition is JSON; a parse that yields null becomes an error message, not
            // an exception.
            var condition = Apewer.Json.From(template.Task.Condition).Object<TCondition>();
            // A non-null string is an error message for the task; the null returned at the end
            // means the report was saved.
            if (condition == null) return template.Lang.First(300040, "查询条件无效。");
            var keys = profile(condition);
            if (string.IsNullOrEmpty(keys)) return template.Lang.First(300041, "未指定生产基地。");
            // The profile string is split into separate keys before factories are resolved, so one
            // condition can select several factories.
            var factories = template.SelectFactories(keys.SplitValues());
            if (factories.Length < 1) return template.Lang.First(300042, "没有指定有效的生产基地。");
            var rows = new System.Collections.Generic.List<TRow>();
            foreach (var factory in factories)
            {
                // 没有数据库的基地不查询。
                using (var db = connect == null ? template.Poly.MesSubscribedDB(factory.Key) : connect(factory))
                {
                    // A null client means the factory has no database; it is skipped and adds no
                    // rows.
                    if (db == null) continue;
                    // Rows from all factories are concatenated in factory order into one export.
                    rows.AddRange(query(db, condition, factory));
                }
            }
            // The file name comes from the template's TemplateAttribute, e.g. a template marked
            // [Template("X")] saves "X.xlsx".
            var name = ((TemplateAttribute)System.Attribute.GetCustomAttribute(template.GetType(), typeof(TemplateAttribute))).Name;
            template.SaveFile(rows.ToArray(), name + ".xlsx");
            return null;
        }

        /// <summary>
        /// 在第一个工作表的末尾逐行添加数据。
        /// </summary>
        /// <param name="xlsx">当前表格文档对象。</param>
        /// <param name="rows">每行的单元格值。</param>
        /// <param name="style">单元格样式，为 null 时不设置。</param>
        public static void AddRows(this NPOI.XSSF.UserModel.XSSFWorkbook xlsx, System.Collections.Generic.List<object[]> rows, NPOI.SS.UserModel.ICellStyle style)
        {
            var sheet = xlsx.GetSheetAt(0);
            // Each value array becomes one appended row, and every cell gets the given style.
            foreach (var row in rows) sheet.AddCells(row, style);
        }

        /// <summary>
        /// 换算率（主/辅）由两个数组成，且主不为 0。
        /// </summary>
        public static bool IsRate(this string rate)
        {
            // Null input yields no parts and so returns false.
            var parts = rate == null ? new string[0] : rate.Split('/');
            // Needs at least two slash-separated parts, a non-zero number first and a number
            // second; any further parts are ignored. Examples: "2/1" true, "0/1" false, "2" false,
            // "2/x" false, "2/1/9" true.
            return parts.Length > 1 && double.TryParse(parts[0], out var main) && main != 0 && double.TryParse(parts[1], out _);
        }

        /// <summary>
        /// 对一个记录集内所有记录的小数值字段进行有效位数取舍。
        /// </summary>
        /// <typeparam name="T">记录类型。</typeparam>
        /// <param name="records">记录集。</param>
        /// <param name="digits">要保留的小数位数。</param>
        public static void Round<T>(this T[] records, int digits = 6) where T : class
        {
            // 没有记录的情况什么都不做。
            if (records == null || records.Length < 1) return;
            // 获取全部属性。
            var properties = typeof(T).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.SetProperty);
            // 筛选属性。
            properties = properties.FindAll((System.Reflection.PropertyInfo p) => p.PropertyType.Equals(typeof(double)) && p.GetGetMethod() != null && p.GetSetMethod() != null);
            // 没有属性的情况什么都不做。
            if (properties.Length < 1) return;
            // 获取取值器和赋值器。
            var getters = new System.Reflection.MethodInfo[properties.Length];
            // Getters and setters are cached once per property and reused for every record. Only
            // public double properties with both accessors get here, so double? and other numeric
            // types are left untouched.
            var setters = new System.Reflection.MethodInfo[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                getters[i] = properties[i].GetGetMethod();
                setters[i] = properties[i].GetSetMethod();
            }
            // 遍历并赋值。
            for (var i = 0; i < records.Length; i++)
            {
                // 对象为 null 的情况下不进行取舍。
                if (records[i] != null)
                {
                    // Every cached property of a non-null record is rounded; null entries in the
                    // array are skipped.
                    for (var p = 0; p < getters.Length; p++)
                    {
                        // The unboxing cast matches every time, because the filter kept only
                        // properties of type double.
                        var value = (double)getters[p].Invoke(records[i], null);
                        // Math.Round's default rounds exact midpoints to even. Example: 1.23456789
                        // with 6 digits becomes 1.234568.
                        value = System.Math.Round(value, digits);
                        // Writes the rounded value back into the same record, so the array's
                        // objects are changed in place.
                        setters[p].Invoke(records[i], new object[] { value });
                    }
                }
            }
        }
    }
}
