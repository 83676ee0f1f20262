/*
 * Builds a work-in-process report for one or more production bases from their MES databases and
 * saves it as columns.json, rows.json and an .xlsx workbook. Execute picks one of two entry paths.
 * Each path parses the JSON query condition, opens each selected factory's database in turn and
 * calls a per-factory overload of the same name. That overload uses ProcessCode to decide which of
 * five main queries to run (latest station visits, current in-process position, IV, EL and
 * packing), merges their rows into one trace list, then groups it by area, process and, in one
 * path, shift into summary rows that also carry an in-process count. The Condition object is
 * shared by all factories and is briefly changed during the packing query, so the per-factory
 * calls must run one after another.
 */
using Apewer;
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace One.MesGroup.Report.MES
{
    /// <summary>
    /// 基本在制报表。
    /// </summary>
    [Template("生产在制报表", "/report/mes/GetMakingProduct")]
    public class 生产在制报表 : TemplateBase
    {
        /// <inheritdoc />
        public override bool Available()
        {
            // 可用性
            return true;
        }
        /// <inheritdoc />
        public override string Execute()
        {
            // Profiles containing "telvofen" use the summary without shifts; every other profile
            // groups by shift as well.
            if (Profile.Contains("telvofen"))
            {
                // LPStandard produces the same three files; its only difference is that the
                // summary rows are not split by shift.
                return LPStandard();
            }
            else
            {
                return Standard();
            }
        }

        // 一般基地执行规则。
        string Standard()
        {
            // The task condition is JSON deserialized into the private Condition class. Every
            // validation failure returns a localized message from Lang.First (message code plus
            // default text) instead of throwing, and no file is saved in that case.
            var condition = Apewer.Json.From(Task.Condition).Object<Condition>();
            if (condition == null) return Lang.First(300040, "查询条件无效。");
            if (Extensions.IsEmpty(condition.Profile)) return Lang.First(300041, "未指定生产基地。");
            // condition.Profile can name several bases; each one that SelectFactories resolves is
            // queried separately and the results are concatenated in the order returned.
            Poly.Factory[] factories = SelectFactories(condition.Profile.SplitValues());
            if (factories.IsEmpty()) return Lang.First(300042, "没有指定有效的生产基地。");
            // 要获取的数据。
            List<MainRow> mainTable = new List<MainRow>();
            List<Row> allTrace = new List<Row>();
            // No exception is caught in this loop. A failed query in any factory throws out of
            // Execute, so one bad database stops the whole report rather than producing a partial
            // one.
            foreach (Poly.Factory factory in factories)
            {
                // The client is disposed after each factory's queries. A factory whose database
                // client cannot be obtained is skipped without a message, so its rows are simply
                // missing from the output.
                using (Apewer.Source.IDbClient mesMain = Poly.MesSubscribedDB(factory.Key))
                {
                    if (mesMain == null) continue;
                    // The per-factory overload returns the grouped summary rows and, through the
                    // out parameter, the flat list of every trace row it fetched. Both are
                    // appended across factories.
                    var datas = Standard(mesMain, condition, factory.Alias, out List<Row> trace);
                    mainTable.AddRange(datas);
                    allTrace.AddRange(trace);
                }
            }

            // 列。
            Column[] columns = new[]
            {
                new Column("FactoryAlias", 0, Lang.First(300001, "生产基地"), 120),
                new Column("SerialNbr", 0240001, Lang.First(300068, "组件序列号"), 180),
                new Column("ProcessName", 0, Lang.First(300112, "站点"), 120),
                new Column("OperatorName", 0, Lang.First(300128, "操作人员"), 120),
                new Column("ShiftName", 0, Lang.First(300122, "班次"), 120),
                new Column("WksName", 0, Lang.First(300071, "机台"), 160),
                new Column("WorkOrder", 0240002, Lang.First(300003, "工单号"), 150),
                new Column("OrderCode", 0, Lang.First(300004, "订单号"), 180),
                new Column("VisitData", 0, Lang.First(300127, "过站时间"), 240),
                new Column("ExteriorGrade", 0, Lang.First(300074, "外观等级"), 120),
                new Column("ElGrade", 0, Lang.First(300075, "EL等级"), 120),
                new Column("FinalGrade", 0, Lang.First(300076, "最终等级"), 120),
                new Column("Eldef", 0, Lang.First(300125, "EL不良"), 120),
                new Column("Wgdef", 0, Lang.First(300126, "外观不良"), 120),
            };

            // Both JSON files are camel-cased. rows.json holds the MainRow summaries with their
            // Detail and ZJDetail arrays nested inside, so fields such as the laminate values
            // reach the client only through this file.
            SaveFile("columns.json", Encoding.UTF8.GetBytes(Json.From(columns).Camel().ToString()));
            SaveFile("rows.json", Encoding.UTF8.GetBytes(Json.From(mainTable).Camel().ToString()));
            // The workbook is built from the flat trace list, not the summaries. GenerateXlsx
            // takes only the titles from columns and writes cell values in its own hard-coded
            // order, so that order must match this array if a column is added or moved.
            SaveFile(Lang.First(300134, "生产在制报表") + ".xlsx", GenerateXlsx(columns, allTrace), true);
            // Returning null follows a successful run, in contrast to the message strings returned
            // above on invalid input.
            return null;
        }
        /// <summary>
        /// Runs the queries that ProcessCode calls for against one factory database and groups the
        /// results by area, process and shift. The return value is the summary, and allTrace
        /// receives every trace row used to build it.
        /// </summary>
        private List<MainRow> Standard(Apewer.Source.IDbClient mesMain, Condition condition, string factoryAlias, out List<Row> allTrace)
        {
            // The out list must be assigned before any query runs so that every branch below can
            // append to it.
            allTrace = new List<Row>();
            List<Row> makingInProductReportDetail = new List<Row>();
            // Routing by ProcessCode: an empty code runs all five queries; IV runs only the IV
            // query; QEL, HEL, MEL and JXH run only the EL query; P100 runs only packing; any
            // other code, for example N40, runs only the two visit-table queries, filtered to that
            // station code.
            if (!"IV".Equals(condition.ProcessCode) && !"QEL".Equals(condition.ProcessCode)
                && !"HEL".Equals(condition.ProcessCode) && !"MEL".Equals(condition.ProcessCode)
                && !"P100".Equals(condition.ProcessCode) && !"JXH".Equals(condition.ProcessCode))
            {
                // In-process rows go to a separate list and are never written to the workbook;
                // they only feed MadeIn and ZJDetail. Every other query's rows go into allTrace.
                makingInProductReportDetail.AddRange(GetMakingInProductReportDetail(mesMain, condition, factoryAlias));
                // This supplies each serial's latest visit per process, apart from the packing
                // codes, which the packing branch covers.
                allTrace.AddRange(GetMakingProductReportDetail(mesMain, condition, factoryAlias));
            }
            List<Row> ivReportDetail;
            // For IV the process filter is the workstation's process_code, so with an empty code
            // the query returns IV rows from every station in the time window.
            if (Extensions.IsEmpty(condition.ProcessCode) || "IV".Equals(condition.ProcessCode))
            {
                ivReportDetail = GetIvReportDetail(mesMain, condition, factoryAlias);
                if (ivReportDetail.Any())
                {
                    allTrace.AddRange(ivReportDetail);
                }
            }
            List<Row> elReportDetail;
            // JXH is sent to the EL table here, so it must also stay in the exclusion list above;
            // otherwise it would run both query sets.
            if (Extensions.IsEmpty(condition.ProcessCode) ||
                "QEL".Equals(condition.ProcessCode) || "HEL".Equals(condition.ProcessCode) || "MEL".Equals(condition.ProcessCode)
                || "JXH".Equals(condition.ProcessCode))
            {
                elReportDetail = GetElReportDetail(mesMain, condition, factoryAlias);
                if (elReportDetail.Any())
                {
                    allTrace.AddRange(elReportDetail);
                }
            }
            List<Row> pack;
            List<Row> pack1;
            // With an empty code the first packing query has no process filter and already covers
            // every packing station; only the explicit P100 case needs the second query below.
            if (Extensions.IsEmpty(condition.ProcessCode) || "P100".Equals(condition.ProcessCode))
            {
                pack = GetPackReportDetail(mesMain, condition, factoryAlias);
                string processCode = condition.ProcessCode;
                // For "P100", packing is queried twice, once as requested and once with the process
                // code forced to "P101", so both packing stations land in the trace. An empty code
                // already returns both stations in the first query. The caller's
                // condition object is shared by later factories in the loop, so the original code
                // must be restored right after the second query.
                condition.ProcessCode = "P101";
                pack1 = Extensions.IsEmpty(processCode) ? new List<Row>() : GetPackReportDetail(mesMain, condition, factoryAlias);
                condition.ProcessCode = processCode;
                if (pack.Any())
                {
                    allTrace.AddRange(pack);
                }
                if (pack1.Any())
                {
                    allTrace.AddRange(pack1);
                }
            }

            // The anonymous-type key compares its three strings by value, so rows group only when
            // area, process and shift descriptions match exactly. The queries turn missing joins
            // into '' rather than null, so unmatched rows share the empty key.
            var categories = allTrace.GroupBy(a => new { a.AreaName, a.ProcessName, a.ShiftName });
            // Uses the same key shape as the trace grouping, so the lookup below can match a
            // summary row to its in-process group field by field.
            var madeInCategories = makingInProductReportDetail.GroupBy(a => new { a.AreaName, a.ProcessName, a.ShiftName });

            //存放区域及基地中相同工段站点数据集合 主数据
            List<MainRow> mainTables = new List<MainRow>();
            // These are process description texts from df_processes, not process codes. They fix
            // the order of the summary rows, and any trace group whose description is missing from
            // this list, including the empty one, gets no summary row while its rows still appear
            // in the workbook.
            string[] arrProcess = new string[] { "焊接", "叠层", "前EL", "中EL", "层压", "层压后检验", "装框", "清洗", "IV", "后EL", "全检", "包装", "包装-固定托盘", "接线盒（灌胶前）" };
            for (int i = 0; i < arrProcess.Length; i++)
            {
                string type = arrProcess[i];
                // Skipping absent descriptions keeps the list order intact while adding no summary
                // row for a process that has no data.
                if (!categories.Any(a => a.Key.ProcessName == type)) continue;
                // Within one process, groups come out in the order their key first appears in
                // allTrace. That follows the query append order and then each query's ascending
                // visit or pack date.
                foreach (var group in categories)
                {
                    if (!type.Equals(group.Key.ProcessName)) continue;
                    MainRow row = new MainRow()
                    {
                        FactoryAlias = factoryAlias,
                        AreaName = group.Key.AreaName,
                        ProcessName = group.Key.ProcessName,
                        ShiftName = group.Key.ShiftName,
                        Count = group.Count(),
                        Detail = group.ToArray()
                    };
                    // At most one in-process group can match, because the keys are unique within
                    // the grouping. Example: a group of 5 trace rows at area A, process 层压, shift
                    // Day, with 3 in-process rows under the same key, gives Count 5 and MadeIn 3.
                    var find = madeInCategories.Where(v => v.Key.AreaName == group.Key.AreaName
                        && v.Key.ShiftName == group.Key.ShiftName && v.Key.ProcessName == group.Key.ProcessName).FirstOrDefault();
                    // When no group matches, find is null and the lifted comparison null > 0 is
                    // false, so MadeIn becomes 0 and ZJDetail stays null rather than an empty
                    // array.
                    row.MadeIn = find?.Count() > 0 ? find.Count() : 0;
                    row.ZJDetail = find?.Count() > 0 ? find.ToArray() : null;

                    mainTables.Add(row);
                }
            }
            // Each summary row belongs to exactly one factory, because this overload sees only one
            // database; factories are combined by the caller.
            return mainTables;
        }

        // 丽瀑执行规则。
        string LPStandard()
        {
            // Same parse, validation and factory loop as Standard; only the per-factory overload
            // called inside the loop differs.
            Apewer.Json json = Apewer.Json.From(Task.Condition);
            var condition = json.Object<Condition>();
            if (condition == null) return Lang.First(300040, "查询条件无效。");
            if (Extensions.IsEmpty(condition.Profile)) return Lang.First(300041, "未指定生产基地。");
            Poly.Factory[] factories = SelectFactories(condition.Profile.SplitValues());
            if (factories.IsEmpty()) return Lang.First(300042, "没有指定有效的生产基地。");
            // 要获取的数据。
            List<MainRow> mainTable = new List<MainRow>();
            List<Row> allTrace = new List<Row>();
            foreach (Poly.Factory factory in factories)
            {
                using (Apewer.Source.IDbClient mesMain = Poly.MesSubscribedDB(factory.Key))
                {
                    if (mesMain == null) continue;
                    // The condition instance is passed to each factory in turn, so the temporary
                    // process-code change in the packing step must be undone before the next
                    // iteration.
                    var datas = LPStandard(mesMain, condition, factory.Alias, out List<Row> trace);
                    mainTable.AddRange(datas);
                    allTrace.AddRange(trace);
                }
            }



            // 列。
            Column[] columns = new[]
            {
                new Column("FactoryAlias", 0, Lang.First(300001, "生产基地"), 120),
                new Column("SerialNbr", 0240001, Lang.First(300068, "组件序列号"), 180),
                new Column("ProcessName", 0, Lang.First(300112, "站点"), 120),
                new Column("OperatorName", 0, Lang.First(300128, "操作人员"), 120),
                new Column("ShiftName", 0, Lang.First(300122, "班次"), 120),
                new Column("WksName", 0, Lang.First(300071, "机台"), 160),
                new Column("WorkOrder", 0240002, Lang.First(300003, "工单号"), 150),
                new Column("OrderCode", 0, Lang.First(300004, "订单号"), 180),
                new Column("VisitData", 0, Lang.First(300127, "过站时间"), 240),
                new Column("ExteriorGrade", 0, Lang.First(300074, "外观等级"), 120),
                new Column("ElGrade", 0, Lang.First(300075, "EL等级"), 120),
                new Column("FinalGrade", 0, Lang.First(300076, "最终等级"), 120),
                new Column("Eldef", 0, Lang.First(300125, "EL不良"), 120),
                new Column("Wgdef", 0, Lang.First(300126, "外观不良"), 120),
            };

            SaveFile("columns.json", Encoding.UTF8.GetBytes(Json.From(columns).Camel().ToString()));
            SaveFile("rows.json", Encoding.UTF8.GetBytes(Json.From(mainTable).Camel().ToString()));
            SaveFile(Lang.First(300134, "生产在制报表") + ".xlsx", GenerateXlsx(columns, allTrace), true);
            return null;
        }
        /// <summary>
        /// Identical to the shift-aware overload except for the grouping key, which here leaves out
        /// ShiftName. Rows from different shifts at the same area and process therefore merge into
        /// one summary row.
        /// </summary>
        List<MainRow> LPStandard(Apewer.Source.IDbClient mesMain, Condition condition, string factoryAlias, out List<Row> allTrace)
        {
            allTrace = new List<Row>();
            List<Row> makingInProductReportDetail = new List<Row>();
            // Same routing by ProcessCode as the shift-aware overload: empty runs everything, IV,
            // EL and P100 codes run only their own query, and any other code runs the two
            // visit-table queries.
            if (!"IV".Equals(condition.ProcessCode) && !"QEL".Equals(condition.ProcessCode)
                && !"HEL".Equals(condition.ProcessCode) && !"MEL".Equals(condition.ProcessCode)
                && !"P100".Equals(condition.ProcessCode) && !"JXH".Equals(condition.ProcessCode))
            {
                makingInProductReportDetail.AddRange(GetMakingInProductReportDetail(mesMain, condition, factoryAlias));
                allTrace.AddRange(GetMakingProductReportDetail(mesMain, condition, factoryAlias));
            }
            List<Row> ivReportDetail;
            if (Extensions.IsEmpty(condition.ProcessCode) || "IV".Equals(condition.ProcessCode))
            {
                ivReportDetail = GetIvReportDetail(mesMain, condition, factoryAlias);
                if (ivReportDetail.Any())
                {
                    allTrace.AddRange(ivReportDetail);
                }
            }
            List<Row> elReportDetail;
            if (Extensions.IsEmpty(condition.ProcessCode) ||
                "QEL".Equals(condition.ProcessCode) || "HEL".Equals(condition.ProcessCode) || "MEL".Equals(condition.ProcessCode)
                || "JXH".Equals(condition.ProcessCode))
            {
                elReportDetail = GetElReportDetail(mesMain, condition, factoryAlias);
                if (elReportDetail.Any())
                {
                    allTrace.AddRange(elReportDetail);
                }
            }
            List<Row> pack;
            List<Row> pack1;
            if (Extensions.IsEmpty(condition.ProcessCode) || "P100".Equals(condition.ProcessCode))
            {
                pack = GetPackReportDetail(mesMain, condition, factoryAlias);
                string processCode = condition.ProcessCode;
                // Same temporary swap to P101 as in Standard; the assignment after the query must
                // remain so later factories see the requested code.
                condition.ProcessCode = "P101";
                pack1 = Extensions.IsEmpty(processCode) ? new List<Row>() : GetPackReportDetail(mesMain, condition, factoryAlias);
                condition.ProcessCode = processCode;
                if (pack.Any())
                {
                    allTrace.AddRange(pack);
                }
                if (pack1.Any())
                {
                    allTrace.AddRange(pack1);
                }
            }
            // Example: area A, process 装框 with 4 rows on one shift and 6 on another yields a
            // single summary row with Count 10.
            var categories = allTrace.GroupBy(a => new { a.AreaName, a.ProcessName });
            // The in-process rows use the same two-field key, so MadeIn also sums across shifts.
            var madeInCategories = makingInProductReportDetail.GroupBy(a => new { a.AreaName, a.ProcessName });

            //存放区域及基地中相同工段站点数据集合 主数据
            List<MainRow> mainTables = new List<MainRow>();
            string[] arrProcess = new string[] { "焊接", "叠层", "前EL", "中EL", "层压", "层压后检验", "装框", "清洗", "IV", "后EL", "全检", "包装", "包装-固定托盘", "接线盒（灌胶前）" };
            for (int i = 0; i < arrProcess.Length; i++)
            {
                string type = arrProcess[i];
                if (!categories.Any(a => a.Key.ProcessName == type)) continue;
                foreach (var group in categories)
                {
                    if (!type.Equals(group.Key.ProcessName)) continue;
                    // ShiftName is filled with the fixed text "--" because the group key carries
                    // no shift.
                    MainRow row = new MainRow()
                    {
                        FactoryAlias = factoryAlias,
                        AreaName = group.Key.AreaName,
                        ProcessName = group.Key.ProcessName,
                        ShiftName = "--",
                        Count = group.Count(),
                        Detail = group.ToArray()
                    };
                    // The match uses only area and process to stay consistent with the two-field
                    // grouping above.
                    var find = madeInCategories.Where(v => v.Key.AreaName == group.Key.AreaName
                        && v.Key.ProcessName == group.Key.ProcessName).FirstOrDefault();
                    row.MadeIn = find?.Count() > 0 ? find.Count() : 0;
                    row.ZJDetail = find?.Count() > 0 ? find.ToArray() : null;

                    mainTables.Add(row);
                }
            }
            return mainTables;
        }

        /// <summary>
        /// Writes one sheet in .xlsx format: a styled header row of column titles, then one row per
        /// trace record. The result is returned as bytes for SaveFile.
        /// </summary>
        byte[] GenerateXlsx(Column[] columns, List<Row> list)
        {
            // Book.
            XSSFWorkbook book = new XSSFWorkbook();
            // 样式。
            ICellStyle otherCell = book.CreateCellStyle();
            // The header style gets a solid sea-green fill and an 11-point bold font. Both styles
            // share thin borders on all sides and centered alignment.
            ICellStyle headerCell = book.CreateCellStyle();
            headerCell.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            headerCell.FillPattern = FillPattern.SolidForeground;
            XSSFFont headerFont = (XSSFFont)book.CreateFont();
            headerFont.FontHeightInPoints = 11;
            headerFont.IsBold = true;
            headerCell.SetFont(headerFont);
            // 边框
            headerCell.BorderTop = BorderStyle.Thin;
            headerCell.BorderBottom = BorderStyle.Thin;
            headerCell.BorderLeft = BorderStyle.Thin;
            headerCell.BorderRight = BorderStyle.Thin;
            otherCell.BorderTop = BorderStyle.Thin;
            otherCell.BorderBottom = BorderStyle.Thin;
            otherCell.BorderLeft = BorderStyle.Thin;
            otherCell.BorderRight = BorderStyle.Thin;
            // 对齐方式。
            otherCell.Alignment = headerCell.Alignment = HorizontalAlignment.Center;
            // 页面。
            ISheet sheet = book.CreateSheet("生产在制报表");

            // 数据行。
            IRow headerRow = sheet.CreateRow(0);
            // Header cells are created directly in row 0; only the Title of each column is used
            // here.
            for (int i = 0; i < columns.Length; i++)
            {
                // 创建单元格
                ICell cell = headerRow.CreateCell(i);
                cell.SetCellValue(columns[i].Title);
                cell.CellStyle = headerCell;
            }
            // The 14 values below are in the same order as the columns array in both entry
            // methods. Each data row uses the plain bordered style.
            foreach (Row item in list)
            {
                sheet.AddCells(new object[] { item.FactoryAlias, item.SerialNbr, item.ProcessName, item.OperatorName, item.ShiftName,
                    item.WksName, item.WorkOrder, item.OrderCode, item.VisitData, item.ExteriorGrade, item.ElGrade,
                    item.FinalGrade, item.Eldef, item.Wgdef }, otherCell);
            }
            // ToBytes is applied to the workbook only after every row has been added, so the bytes
            // contain the complete sheet.
            return book.ToBytes();
        }
        /// <summary>
        /// IV获取数据方法。
        /// </summary>
        /// <param name="mesMain">MES主库服务器。</param>
        /// <param name="condition">查询条件。</param>
        /// <param name="factoryAlias">基地别名。</param>
        /// <returns></returns>
        List<Row> GetIvReportDetail(Apewer.Source.IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // Filter clauses are built as text fragments starting with " and ", while values go
            // into parameters through Parameter and Parameters. The parameter names are numbered
            // in the order the clauses are added.
            string sqlWhere = string.Empty;
            List<IDataParameter> parameters = new List<IDataParameter>();
            // When serial numbers are given, they are the only filter. Time, area, process, line,
            // workstation, order and shift conditions are all ignored for the IV query in that
            // case.
            if (Extensions.NotEmpty(condition.Serials))
            {
                sqlWhere += " and iv.serial_nbr in (" + Parameters(parameters, condition.Serials.SplitValues()) + ")";
            }
            else
            {
                if (Extensions.NotEmpty(condition.BeginTime))
                {
                    // The time window is half-open: BeginTime is inclusive and EndTime exclusive,
                    // and both are passed as string parameters to compare with the datetime
                    // column.
                    sqlWhere += " and iv.wks_visit_date >= " + Parameter(parameters, condition.BeginTime) + " ";
                }
                if (Extensions.NotEmpty(condition.EndTime))
                {
                    sqlWhere += " and iv.wks_visit_date < " + Parameter(parameters, condition.EndTime) + " ";
                }
                if (Extensions.NotEmpty(condition.AreaCodes))
                {
                    sqlWhere += " and area.area_code in (" + Parameters(parameters, condition.AreaCodes.SplitValues()) + ") ";
                }
                if (!string.IsNullOrEmpty(condition.ProcessCode))
                {
                    sqlWhere += " and wks.process_code = " + Parameter(parameters, condition.ProcessCode) + " ";
                }
                if (Extensions.NotEmpty(condition.LineIds))
                {
                    sqlWhere += " and wks.line_id in (" + Parameters(parameters, condition.LineIds.SplitValues()) + ") ";
                }
                if (Extensions.NotEmpty(condition.WksIds))
                {
                    sqlWhere += " and iv.wks_id in (" + Parameters(parameters, condition.WksIds.SplitValues()) + ") ";
                }
                if (Extensions.NotEmpty(condition.WorkOrders))
                {
                    sqlWhere += " and wo.workorder in (" + Parameters(parameters, condition.WorkOrders.SplitValues()) + ") ";
                }
                if (Extensions.NotEmpty(condition.SaleOrders))
                {
                    sqlWhere += " and wo.sale_order in (" + Parameters(parameters, condition.SaleOrders.SplitValues()) + ") ";
                }
                // shift here is joined through the operator's user record (userData.shift_code),
                // so this filters by the shift assigned to the operator, not by a shift stored on
                // the IV record.
                if (Extensions.NotEmpty(condition.ShiftType))
                {
                    sqlWhere += "and shift.shift_type = " + Parameter(parameters, condition.ShiftType);
                }
            }
            //根据条件拼接sql语句
            string sql = @"select 
        " + Parameter(parameters, factoryAlias) + @" FactoryAlias,
        ISNULL(iv.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shift.descriptions, '') ShiftName,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(asData.el_grade, '') ElGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
       ISNULL(asData.current_grade, '') CurrentGrade,
	   ISNULL(asData.power_grade, '') PowerGrade,
	   ISNULL(wo.workorder, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(iv.serial_nbr, '') SerialNbr,
	   ISNULL(iv.operator, '') Operator,
	   ISNULL(userData.nickname, '') OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   '' OtherUser,
	   CONVERT(varchar(100), iv.wks_visit_date, 25) VisitData
from mes_level2_iface.dbo.iv iv 
left join mes_main.dbo.config_workstation wks ON iv.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_auth.dbo.df_user userData on iv.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.df_shift_type shift on userData.shift_code = shift.shift_type
left join mes_main.dbo.assembly_status asData on iv.serial_nbr = asData.serial_nbr
left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
where asData.serial_nbr is not null " + sqlWhere + @"
order by iv.wks_visit_date asc";
            //执行sql语句查询数据
            using (Apewer.Source.IQuery query = mesMain.Query(sql, parameters))
            {
                // The query keeps only IV rows whose serial has an assembly_status record, sorted
                // by visit time, with the time formatted by CONVERT style 25 as yyyy-mm-dd
                // hh:mi:ss.mmm. The factory alias is added last as its own parameter; for example,
                // with only Begin and End set it becomes @p2.
                if (!query.Success) throw new SqlException(query);
                //装数据返回
                return query.Fill<Row>().ToList();
            }
        }
        /// <summary>
        /// EL获取数据方法。
        /// </summary>
        /// <param name="mesMain">MES主库服务器。</param>
        /// <param name="condition">查询条件。</param>
        /// <param name="factoryAlias">基地别名。</param>
        /// <returns></returns>
        List<Row> GetElReportDetail(Apewer.Source.IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // Two filter strings are kept because the EL query has two levels. sqlWhere narrows
            // the raw EL rows inside the subquery, and sqlWhereAsm filters the joined result
            // outside it.
            var sqlWhere = string.Empty;
            var sqlWhereAsm = string.Empty;
            List<IDataParameter> parameters = new List<IDataParameter>();
            // Work orders are filtered twice: inside the subquery through assembly_status and
            // outside through wo_mfg. Each use adds its own set of parameters with different
            // numbers.
            if (Extensions.NotEmpty(condition.WorkOrders))
            {
                sqlWhere += " and asm.workorder in (" + Parameters(parameters, condition.WorkOrders.SplitValues()) + ") ";
            }
            if (Extensions.NotEmpty(condition.LineIds))
            {
                sqlWhere += " and b.line_id in (" + Parameters(parameters, condition.LineIds.SplitValues()) + ") ";
            }
            if (Extensions.NotEmpty(condition.WksIds))
            {
                sqlWhere += " and b.wks_id in (" +
                            Parameters(parameters, condition.WksIds.SplitValues()) + ") ";
            }
            // el.process_code is the EL table's own code, so QEL, HEL, MEL or JXH selects records
            // from that station type; an empty code keeps every EL record in the time window.
            if (Extensions.NotEmpty(condition.ProcessCode))
            {
                sqlWhere += " and el.process_code = " + Parameter(parameters, condition.ProcessCode) + " ";
            }
            if (Extensions.NotEmpty(condition.BeginTime))
            {
                sqlWhere += " and el.wks_visit_date >= " + Parameter(parameters, condition.BeginTime) + " ";
            }
            if (Extensions.NotEmpty(condition.EndTime))
            {
                sqlWhere += " and el.wks_visit_date < " + Parameter(parameters, condition.EndTime) + " ";
            }
            // Area, sale order and shift depend on joins that exist only in the outer query, which
            // is why they go into the second filter string.
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                sqlWhereAsm += " and area.area_code in (" + Parameters(parameters, condition.AreaCodes.SplitValues()) + ") ";
            }
            if (Extensions.NotEmpty(condition.WorkOrders))
            {
                sqlWhereAsm += " and  wo.workorder in (" +
                               Parameters(parameters, condition.WorkOrders.SplitValues()) + ") ";
            }
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                sqlWhereAsm += " and wo.sale_order in (" +
                               Parameters(parameters, condition.SaleOrders.SplitValues()) + ") ";
            }
            if (Extensions.NotEmpty(condition.ShiftType))
            {
                sqlWhereAsm += "and shift.shift_type = " + Parameter(parameters, condition.ShiftType);
            }
            //根据条件拼接sql语句
            string sql = @"select " + Parameter(parameters, factoryAlias) + @" FactoryAlias,ISNULL(el.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shift.descriptions, '') ShiftName,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(asData.el_grade, '') ElGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
       ISNULL(asData.current_grade, '') CurrentGrade,
	   ISNULL(asData.power_grade, '') PowerGrade,
	   ISNULL(wo.workorder, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(el.serial_nbr, '') SerialNbr,
	   ISNULL(el.operator, '') Operator,
	   ISNULL(userData.nickname, '') OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   '' OtherUser,
	  CONVERT(varchar(100), el.wks_visit_date, 25) VisitData
from (
    select el.process_code, el.wks_id, el.serial_nbr, el.wks_visit_date, el.operator
    from mes_level2_iface.dbo.el el
    left join assembly_status asm on asm.serial_nbr = el.serial_nbr
    LEFT JOIN mes_main.dbo.config_workstation b on el.wks_id = b.wks_id
    where 1=1 " + sqlWhere + @"
) el 
left join mes_main.dbo.config_workstation wks ON el.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_auth.dbo.df_user userData on el.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.df_shift_type shift on userData.shift_code = shift.shift_type
left join mes_main.dbo.assembly_status asData on el.serial_nbr = asData.serial_nbr
left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
where asData.serial_nbr is not null " + sqlWhereAsm + @"
order by el.wks_visit_date asc";
            //执行SQL语句
            using (Apewer.Source.IQuery query = mesMain.Query(sql, parameters))
            {
                // As with IV, only serials that have an assembly_status record are returned,
                // sorted by visit time. A failed query throws to the caller.
                if (!query.Success) throw new SqlException(query);
                //装数据返回结果
                return query.Fill<Row>().ToList();
            }
        }
        /// <summary>
        /// Reads packed modules from assembly_status, one row per serial that has a pack date and a
        /// non-empty pallet number. Workstation, shift and operator come from the pallet record.
        /// </summary>
        List<Row> GetPackReportDetail(Apewer.Source.IDbClient mesMain, Condition condition, string factoryAlias)
        {
            //这是查询数据的sql语言 挺长的 就不一句一句讲了
            var sqlWhere = string.Empty;
            List<IDataParameter> parameters = new List<IDataParameter>();
            // The time window applies to pack_date, not to a visit date, and it is half-open as in
            // the other queries.
            if (Extensions.NotEmpty(condition.BeginTime))
            {
                sqlWhere += " and asData.pack_date >= " + Parameter(parameters, condition.BeginTime) + " ";
            }
            if (Extensions.NotEmpty(condition.EndTime))
            {
                sqlWhere += " and asData.pack_date < " + Parameter(parameters, condition.EndTime) + " ";
            }
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                sqlWhere += " and area.area_code in (" + Parameters(parameters, condition.AreaCodes.SplitValues()) + ") ";
            }
            // The process filter applies to the pallet's workstation. That is why the caller's
            // P100 and P101 runs return disjoint sets, while an empty code returns both.
            if (!string.IsNullOrEmpty(condition.ProcessCode))
            {
                sqlWhere += " and wks.process_code = " + Parameter(parameters, condition.ProcessCode) + " ";
            }
            if (!string.IsNullOrEmpty(condition.LineIds))
            {
                sqlWhere += " and wks.line_id in (" + Parameters(parameters, condition.LineIds.SplitValues()) + ") ";

            }
            // shift is joined from pallet.shift_type, so this filter matches the shift recorded on
            // the pallet rather than the operator's own shift.
            if (Extensions.NotEmpty(condition.ShiftType))
            {
                sqlWhere += "and shift.shift_type = " + Parameter(parameters, condition.ShiftType);
            }
            if (Extensions.NotEmpty(condition.WorkOrders))
            {
                sqlWhere += " and  wo.workorder in (" +
                              Parameters(parameters, condition.WorkOrders.SplitValues()) + ") ";
            }
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                sqlWhere += " and wo.sale_order in (" +
                            Parameters(parameters, condition.SaleOrders.SplitValues()) + ") ";
            }
            // Workstation IDs are compared with the pallet's workstation; serial numbers are not
            // used by the packing query.
            if (!string.IsNullOrEmpty(condition.WksIds))
            {
                sqlWhere += " and pallet.wks_id in (" + Parameters(parameters, condition.WksIds.SplitValues()) + ") ";
            }
            // A packed serial whose pallet, workstation or user is missing still appears, with ''
            // in the unresolved fields, because all joins are left joins from assembly_status.
            string sql = @"select ISNULL(pallet.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(shift.descriptions, '') ShiftName,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(shift.descriptions, '') ShiftName,
	   ISNULL(asData.el_grade, '') ElGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
       ISNULL(asData.current_grade, '') CurrentGrade,
	   ISNULL(asData.power_grade, '') PowerGrade,
	   ISNULL(wo.workorder, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(asData.serial_nbr, '') SerialNbr,
	   ISNULL(userData.username, '') Operator,
	   ISNULL(userData.nickname, '') OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   '' OtherUser,
         ISNULL(process.descriptions, '') ProcessName,
       CONVERT(varchar(100), asData.pack_date, 25) VisitData
from mes_main.dbo.assembly_status asData
left join mes_main.dbo.pack_pallets pallet on pallet.pallet_nbr = asData.pallet_nbr
left join mes_main.dbo.config_workstation wks ON pallet.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
left join mes_main.dbo.ClassesTime class on pallet.shift_type = class.Id
left join mes_main.dbo.df_shift_type shift on pallet.shift_type = shift.shift_type
left join mes_auth.dbo.df_user userData on pallet.operators = userData.username and userData.IsActive = 1
where asData.pack_date IS NOT NULL and ISNULL(asData.pallet_nbr, '') <> '' " + sqlWhere + @"
order by asData.pack_date asc";
            //执行语句查询结果
            using (Apewer.Source.IQuery query = mesMain.Query(sql, parameters))
            {
                if (!query.Success) throw new SqlException(query);
                return query.Fill<Row>().ToList();
            }
        }
        /// <summary>
        /// 获取在制数据
        /// </summary>
        /// <param name="mesMain"></param>
        /// <param name="condition"></param>
        /// <param name="factoryAlias"></param>
        /// <returns></returns>
        List<Row> GetMakingProductReportDetail(Apewer.Source.IDbClient mesMain, Condition condition,
            string factoryAlias)
        {
            //查询在制数据的sql语言 查询出来 遍历一条一条添加 或者查出来直接再添加 我看这个更方便一点
            #region sql
            List<IDataParameter> parameters = new List<IDataParameter>();
            // The time filter goes into the innermost subquery, before the latest visit is picked.
            // All other filters use the separate sqlWhere applied after that pick.
            var strWhere65 = string.Empty;
            if (Extensions.NotEmpty(condition.BeginTime))
            {
                strWhere65 += " and v.wks_visit_date >= " + Parameter(parameters, condition.BeginTime) + " ";
            }

            if (Extensions.NotEmpty(condition.EndTime))
            {
                strWhere65 += " and v.wks_visit_date < " + Parameter(parameters, condition.EndTime) + " ";
            }
            var sqlWhere = string.Empty;
            if (Extensions.NotEmpty(condition.AreaCodes))
            {
                sqlWhere += " and area.area_code in (" +
                                Parameters(parameters, condition.AreaCodes.SplitValues()) + ")";
            }
            if (Extensions.NotEmpty(condition.ProcessCode))
            {
                sqlWhere += " and wks.process_code = " + Parameter(parameters, condition.ProcessCode);
            }
            if (Extensions.NotEmpty(condition.LineIds))
            {
                sqlWhere += " and wks.line_id in (" +
                                Parameters(parameters, condition.LineIds.SplitValues()) + ")";
            }
            // Work orders are matched against the visit's schedule_nbr, and wo_mfg is joined on
            // that same value.
            if (Extensions.NotEmpty(condition.WorkOrders))
            {
                sqlWhere += " and visit.schedule_nbr in (" +
                                Parameters(parameters, condition.WorkOrders.SplitValues()) + ")";
            }
            if (Extensions.NotEmpty(condition.SaleOrders))
            {
                sqlWhere += " and wo.sale_order in (" +
                                Parameters(parameters, condition.SaleOrders.SplitValues()) + ")";
            }
            if (Extensions.NotEmpty(condition.ShiftType))
            {
                sqlWhere += " and shiftType.shift_type = " + Parameter(parameters, condition.ShiftType);
            }
            if (Extensions.NotEmpty(condition.ClassShift))
            {
                sqlWhere += " and class.Classes = " + Parameter(parameters, condition.ClassShift);
            }
            if (Extensions.NotEmpty(condition.WksIds))
            {
                sqlWhere += " and visit.wks_id in (" + Parameters(parameters, condition.WksIds.SplitValues()) + ")";
            }

            // For each serial and process code, the visit with the highest aiid in the time window
            // is kept, excluding P100 and P101. Example: visits with aiid 10, 15 and 22 at one
            // process keep only 22. If visit 22 then fails the line filter, that serial is dropped
            // for that process even if visit 10 would match.
            string sql = @"
select " + Parameter(parameters, factoryAlias) + @" FactoryAlias,
       ISNULL(visit.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shiftType.descriptions, '') ShiftName,
	    ISNULL(asData.exterior_grade, '') ExteriorGrade,
	   ISNULL(asData.el_grade, '') ElGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
       ISNULL(asData.current_grade, '') CurrentGrade,
	   ISNULL(asData.power_grade, '') PowerGrade,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(visit.schedule_nbr, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(visit.serial_nbr, '') SerialNbr,
	   ISNULL(visit.operator, '') Operator,
	   ISNULL(userData.nickname, '') OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   ISNULL(visit.other_user, '') OtherUser,
	   CONVERT(varchar(100), visit.wks_visit_date, 25) VisitData
from (
    select v.*
    from (
        select v.serial_nbr, w.process_code, max(aiid) as aiid
        from trace_workstation_visit v
        left join config_workstation w on v.wks_id = w.wks_id
        where w.process_code <> 'P100' and w.process_code <> 'P101'
        " + strWhere65 + @"
        group by v.serial_nbr, w.process_code
    ) x
    left join trace_workstation_visit v on v.aiid = x.aiid
) visit
left join mes_main.dbo.config_workstation wks ON visit.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_main.dbo.df_shift_type shiftType on shiftType.shift_type = visit.shift_type and shiftType.active_flag = 1
left join mes_auth.dbo.df_user userData on visit.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.wo_mfg wo on wo.workorder = visit.schedule_nbr
left join mes_main.dbo.assembly_status asData on visit.serial_nbr = asData.serial_nbr
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
 where 1=1 " + sqlWhere + @"
order by visit.wks_visit_date asc";
            #endregion

            using (Apewer.Source.IQuery query = mesMain.Query(sql, parameters))
            {
                // A failure in the main query throws before the laminate lookup below runs.
                if (!query.Success) throw new SqlException(query);


                List<Row> returnlist = query.Fill<Row>().ToList();

                // Serials are trimmed and made distinct so that each appears only once in the
                // lookup list.
                string[] serialNbrList = returnlist.Select(a => a.SerialNbr.Trim()).Distinct().ToArray();
                // The serials are embedded as literals rather than parameters, with single quotes
                // doubled. With no rows the list becomes ('') and the lookup matches nothing.
                string SelectSerial = "('" + string.Join("', '", serialNbrList.Select(a => a.Replace("'", "''"))) + "')";
                string getdatasql = @"select b.LotNumber,b.Position,c.wks_desc,b.PhaseTime from mes_level2_iface.dbo.laminate b
                                LEFT JOIN mes_main.dbo.config_workstation c ON b.EquipmentCode = c.wks_id where b.LotNumber in " + SelectSerial;
                // The lookup is keyed by LotNumber. When the lamination table holds several rows
                // for one lot number, the first one is kept.
                var dataist = mesMain.Dynamic(getdatasql).GroupBy(x => x.LotNumber as string).ToDictionary(g => g.Key, g => g.First());
                //只创建一个字典，不用每行都创建一个
                foreach (Row row in returnlist)
                {
                    // Rows with an empty serial are skipped; the query maps a null serial to '',
                    // so that is the case this catches.
                    string sirialNbr = row.SerialNbr;
                    if (sirialNbr.IsEmpty()) continue;
                    // The dictionary is built once for all rows. A serial with no laminate record
                    // keeps its three laminate properties unset.
                    if (dataist.TryGetValue(sirialNbr, out var data))
                    {
                        row.LaminatorPosition = data.Position;

                        row.wksNameCY = data.wks_desc;

                        row.visitDataCY = data.PhaseTime;
                    }
                }
                // The returned rows carry both the visit data and, where found, the laminate
                // position, machine name and time. The last three reach only rows.json.
                return returnlist;
            }
        }

        /// <summary>
        /// 获取在制数据
        /// </summary>
        /// <param name="mesMain"></param>
        /// <param name="condition"></param>
        /// <param name="factoryAlias"></param>
        List<Row> GetMakingInProductReportDetail(Apewer.Source.IDbClient mesMain, Condition condition,
            string factoryAlias)
        {
            //查询在制数据的sql语言 查询出来 遍历一条一条添加 或者查出来直接再添加 我看这个更方便一点
            #region sql
            List<IDataParameter> parameters = new List<IDataParameter>();
            // The in-process query filters by visit time twice: once inside the subquery that
            // picks each serial's latest visit, and once on the chosen visit. Each filter adds its
            // own parameters.
            var strWhere65 = string.Empty;
            if (Extensions.NotEmpty(condition.BeginTime))
            {
                strWhere65 += " and b.wks_visit_date >= " + Parameter(parameters, condition.BeginTime) + " ";
            }

            if (Extensions.NotEmpty(condition.EndTime))
            {
                strWhere65 += " and b.wks_visit_date < " + Parameter(parameters, condition.EndTime) + " ";
            }
            var strWhere100 = string.Empty;
            if (Extensions.NotEmpty(condition.BeginTime))
            {
                strWhere100 += " and visit.wks_visit_date >= " + Parameter(parameters, condition.BeginTime) + " ";
            }

            if (Extensions.NotEmpty(condition.EndTime))
            {
                strWhere100 += " and visit.wks_visit_date  < " + Parameter(parameters, condition.EndTime) + " ";
            }
            if (Extensions.NotEmpty(condition.AreaCodes))
            {
                strWhere100 += " and area.area_code in (" +
                                Parameters(parameters, condition.AreaCodes.SplitValues()) + ")";
            }
            // The process filter and the other filters apply only after the latest visit has been
            // chosen, so a serial counts only at the process of its single most recent visit.
            if (Extensions.NotEmpty(condition.ProcessCode))
            {
                strWhere100 += " and wks.process_code = " + Parameter(parameters, condition.ProcessCode);
            }
            if (Extensions.NotEmpty(condition.LineIds))
            {
                strWhere100 += " and wks.line_id  in (" +
                                Parameters(parameters, condition.LineIds.SplitValues()) + ")";
            }
            if (Extensions.NotEmpty(condition.WorkOrders))
            {
                strWhere100 += " and visit.schedule_nbr  in (" +
                                Parameters(parameters, condition.WorkOrders.SplitValues()) + ")";
            }
            if (Extensions.NotEmpty(condition.SaleOrders))
            {
                strWhere100 += " and wo.sale_order in (" +
                                Parameters(parameters, condition.SaleOrders.SplitValues()) + ")";
            }
            if (Extensions.NotEmpty(condition.ShiftType))
            {
                strWhere100 += " and shiftType.shift_type  = " + Parameter(parameters, condition.ShiftType);
            }
            if (Extensions.NotEmpty(condition.ClassShift))
            {
                strWhere100 += " and class.Classes = " + Parameter(parameters, condition.ClassShift);
            }
            if (Extensions.NotEmpty(condition.WksIds))
            {
                strWhere100 += " and visit.wks_id in (" + Parameters(parameters, condition.WksIds.SplitValues()) + ")";
            }

            // Unlike the trace query, the latest visit is taken per serial across all processes,
            // not per serial and process. Example: a serial that visited 焊接 and then 叠层 appears in
            // the trace under both, but in this result only under 叠层, which makes MadeIn the count
            // of modules currently sitting at that station.
            string sql = @"
select ISNULL(visit.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shiftType.descriptions, '') ShiftName,
	   ISNULL(asData.el_grade, '') ElGrade,
       ISNULL(asData.exterior_grade, '') ExGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(visit.schedule_nbr, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(visit.serial_nbr, '') SerialNbr,
	   ISNULL(visit.operator, '') Operator,
	   ISNULL(userData.nickname, isnull(visit.operator,'')) OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   ISNULL(visit.other_user, '') OtherUser,
	   visit.wks_visit_date VisitData,
       --case when wks.process_code = 'N40' then isnull(cyjqc.exterior_grade,'Q1')
		--	when wks.process_code = 'N60' then isnull(qc.exterior_grade,'Q1')
		--	else ''
	   --end InLineGrade,
	   case when wks.process_code = 'N40' then isnull(cyjqc.exterior_grade,'Q1')
			when wks.process_code = 'N60' then isnull(qcfinal.final_grade,'Q1')
			else ''
	   end InLineGrade
from (select b.* from (select MAX(aiid) aiid ,b.serial_nbr from mes_main.dbo.config_workstation a
  left join mes_main.dbo.trace_workstation_visit b
  on a.wks_id = b.wks_id
  where 1=1 " + strWhere65 + @"
  group by b.serial_nbr) a 
  left join mes_main.dbo.trace_workstation_visit b on a.aiid = b.aiid ) visit
left join mes_main.dbo.config_workstation wks ON visit.wks_id = wks.wks_id and wks.active_flag = 1 and visit.operator !=''
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_main.dbo.df_shift_type shiftType on shiftType.shift_type = visit.shift_type and shiftType.active_flag = 1
left join mes_auth.dbo.df_user userData on visit.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.wo_mfg wo on wo.workorder = visit.schedule_nbr
left join mes_main.dbo.assembly_status asData on visit.serial_nbr = asData.serial_nbr
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
left join (SELECT a.serial_nbr,a.exterior_grade
  FROM [mes_main].[dbo].[qc_visit] a
  left join mes_main.dbo.config_workstation b
  on a.wks_id = b.wks_id
  where a.visit_type = 'RL' AND B.process_code = 'N40') cyjqc on asData.serial_nbr = cyjqc.serial_nbr
left join (SELECT a.serial_nbr,a.exterior_grade
  FROM [mes_main].[dbo].[qc_visit] a
  left join mes_main.dbo.config_workstation b
  on a.wks_id = b.wks_id
  where a.visit_type = 'RL' AND B.process_code = 'N60') qc on asData.serial_nbr = qc.serial_nbr
  left join mes_level2_iface.dbo.el hel
  on asData.serial_nbr = hel.serial_nbr and hel.process_code = 'HEL' and hel.wks_visit_date = (select max(h.wks_visit_date) from mes_level2_iface.dbo.el h
  where h.serial_nbr = asData.serial_nbr and h.process_code = 'HEL' and h.wks_visit_date <= visit.wks_visit_date)
  LEFT JOIN dbo.config_finalgrade qcfinal
  on qcfinal.customer = wo.customer and qcfinal.exterior_grade = isnull(qc.exterior_grade,'Q1') and qcfinal.el_grade = hel.el_grade
where 1=1 " + strWhere100 + @"   order by visit.wks_visit_date asc 
";
            #endregion

            //执行查询 进行数据添加 返回值
            using (Apewer.Source.IQuery query = mesMain.Query(sql, parameters))
            {
                // These rows feed only MadeIn and ZJDetail. A failed query throws rather than
                // leaving the in-process count at zero.
                if (!query.Success) throw new SqlException(query);
                return query.Fill<Row>().ToList();
            }
        }

        // 添加查询参数，返回参数名。
        static string Parameter(List<IDataParameter> parameters, string value)
        {
            // The name comes from the current list size, so names are unique as long as every
            // parameter of a query is added through this helper into the same list. For example,
            // the fourth parameter is @p3.
            string name = "@p" + parameters.Count.ToString();
            // A null value is sent as DBNull rather than as a null object.
            parameters.Add(new SqlParameter(name, (object)value ?? DBNull.Value));
            return name;
        }

        // 添加多个查询参数，返回以逗号分隔的参数名。
        static string Parameters(List<IDataParameter> parameters, string[] values)
        {
            List<string> names = new List<string>();
            // Each value gets its own numbered parameter. Example: with 3 existing parameters and
            // values A and B, the result is "@p3,@p4".
            if (values != null) foreach (string value in values) names.Add(Parameter(parameters, value));
            // An empty or null array still yields one empty-string parameter, so the generated IN
            // (...) never has an empty list and matches only empty values.
            if (names.Count < 1) names.Add(Parameter(parameters, string.Empty));
            return string.Join(",", names);
        }

        /// <summary>
        /// Query condition deserialized from the task's JSON. Every field is a string; multi-value
        /// fields are split with SplitValues when used, and times stay as text that SQL Server
        /// compares with datetime columns.
        /// </summary>
        class Condition
        {
            public string Profile { get; set; }
            public string AreaCodes { get; set; }
            public string ShiftType { get; set; }
            public string LineIds { get; set; }
            public string ClassShift { get; set; }
            /// <summary>
            /// Controls which queries run as well as filtering by station; empty means all queries.
            /// It is temporarily set to P101 during the packing step.
            /// </summary>
            public string ProcessCode { get; set; }
            public string WksIds { get; set; }
            public string WorkOrders { get; set; }
            public string SaleOrders { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            /// <summary>
            /// Honoured only by the IV query, where it replaces every other filter.
            /// </summary>
            public string Serials { get; set; }
        }
        /// <summary>
        /// One summary line per factory, area, process and, in the shift-aware path, shift. Count
        /// is the number of trace rows in the group, and MadeIn is the number of in-process rows
        /// with the same key.
        /// </summary>
        class MainRow
        {
            public string FactoryAlias { get; set; }
            public string AreaName { get; set; }
            public string ProcessName { get; set; }
            public string ShiftName { get; set; }
            public long Count { get; set; }
            public long MadeIn { get; set; }
            /// <summary>
            /// The trace rows that make up Count, in query order.
            /// </summary>
            public Row[] Detail { get; set; }
            /// <summary>
            /// The in-process rows behind MadeIn; null when there are none.
            /// </summary>
            public Row[] ZJDetail { get; set; }
        }
        /// <summary>
        /// Common shape for rows from every query. The SQL column aliases are chosen to match these
        /// property names, and a column a query does not select leaves the property unset.
        /// </summary>
        class Row
        {
            public string FactoryAlias { get; set; }
            public string WksId { get; set; }
            public string WksName { get; set; }
            public string AreaName { get; set; }
            public string ProcessName { get; set; }
            public string ShiftName { get; set; }
            public string ExteriorGrade { get; set; }
            public string ElGrade { get; set; }
            public string FinalGrade { get; set; }
            public string CurrentGrade { get; set; }
            public string PowerGrade { get; set; }
            public string Eldef { get; set; }
            public string Wgdef { get; set; }
            public string ClassName { get; set; }
            public string WorkOrder { get; set; }
            public string ProductCode { get; set; }
            public string OrderCode { get; set; }
            public string SerialNbr { get; set; }
            public string Operator { get; set; }
            public string OperatorName { get; set; }
            public string StatusName { get; set; }
            public string VisitData { get; set; }
            public string OtherUser { get; set; }//其他人员
            /// <summary>
            /// These three are set only for visit-table trace rows, from the laminate lookup keyed
            /// by serial, and are not part of the workbook columns.
            /// </summary>
            public string LaminatorPosition { get; set; }
            public string wksNameCY { get; set; }
            public string visitDataCY { get; set; }
        }
    }
}
