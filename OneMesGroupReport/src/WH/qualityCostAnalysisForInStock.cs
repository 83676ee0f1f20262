/*
 * Builds a stock-in quality report for the selected production bases, covering modules graded A1,
 * A2 or B and confirmed into stock within a date range. For each factory, Execute reads the
 * stock-in serials from the warehouse database and keys them by serial number. It then fills in
 * production, work-order area and defect details from the production database, filters by area and
 * groups the rows through HandleGroupData. The combined summary and detail lists are written once
 * as JSON and once as a two-sheet workbook built by GenXlsx.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using Apewer.Source;
using NPOI.XSSF.UserModel;
using One;
using One.MesFactory;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.WH
{
    /// <summary>
    /// Report entry point: Execute reads its Condition, returns a message string when validation
    /// fails, and returns null after the output files are saved.
    /// </summary>
    [Template("质量成本入库明细分析")]
    public class 质量成本入库明细分析 : TemplateBase
    {
        /// <summary>
        /// Query condition deserialized from the task's JSON; Profile and AreaCodes may each hold
        /// several values, which are split with SplitValues.
        /// </summary>
        public class Condition
        {
            public string Profile { get; set; }

            public string AreaCodes { get; set; }

            public string BeginTime { get; set; }

            public string EndTime { get; set; }
        }

        public override string Execute()
        {
            // A null result means the condition JSON did not deserialize into a Condition object.
            var condition = Apewer.Json.From(Task.Condition).Object<Condition>();
            if (condition == null)
            {
                return "查询条件无效。";
            }

            if (condition.Profile.IsEmpty())
                return "生产基地不能为空。";

            var factories = Poly.ListFactory();
            if (condition.Profile.NotEmpty())
            {
                // Each split value may match either a factory key or a factory profile, so one
                // condition can mix both kinds of identifier.
                var list = condition.Profile.SplitValues().Distinct();
                factories = factories.Where(x => list.Contains(x.Key) || list.Contains(x.Profile)).ToArray();
            }

            if (condition.BeginTime.IsEmpty() || condition.EndTime.IsEmpty())
            {
                return "请选择完整的日期范围。";
            }

            var allRowDetails = new List<RowDetail>();
            var allRows = new List<Row>();

            // Each factory is processed on its own, and its summary and detail rows are appended
            // to the combined lists only at the end of this loop body.
            foreach (var factory in factories)
            {
                // Keyed by serial number, so each serial yields at most one detail row per
                // factory, and later steps update that row in place.
                var tempList = new Dictionary<string, RowDetail>();
                using (var db = Poly.WhDB(factory.Key))
                {
                    // Only applications with status 2 and pallets with status 2 or higher are
                    // read, with grades starting A1, A2 or B; the begin stamp is inclusive and the
                    // end stamp exclusive. SUBSTRING keeps the first ten characters of the
                    // stock-in time as the grouping date.
                    var sql = $@"SELECT SUBSTRING(a.confirm_stockin_time, 1, 10) as stockin_time,s.serial_nbr,s.final_grade,m.Specification
                    ,s.materialCode
                    from wh_apply a
                    left join wh_pack_pallets pp on a.applyId = pp.applyId
                    left join wh_assembly_status s on s.pallet_nbr = pp.pallet_nbr and s.pallet_key = pp._key
                    left join rm_material m on s.materialCode = m.Code
                    where a.status = 2 and pp.status>=2 and (s.final_grade like 'A2%' or s.final_grade like 'A1%' or s.final_grade like 'B%')
                    and a.confirm_stockin_stamp >= {DateTime.Parse(condition.BeginTime).Stamp()} 
                    and a.confirm_stockin_stamp < {DateTime.Parse(condition.EndTime).Stamp()} ";

                    using (var query = db.Query(sql))
                    {
                        if (!query.Success)
                        {
                            // A failed warehouse query skips the rest of this factory, so it adds
                            // no rows to the report.
                            continue;
                        }
                        for (int i = 0; i < query.Rows; i++)
                        {
                            var serial_nbr = query.Text(i, "serial_nbr");
                            // The left joins can return a serial more than once; only its first
                            // row is kept.
                            if (!tempList.ContainsKey(serial_nbr))
                                tempList.Add(serial_nbr, new RowDetail
                                {
                                    FactoryAlias = factory.Alias,

                                    StockInDate = query.Text(i, "stockin_time"),
                                    SerialNbr = serial_nbr,
                                    FinalGrade = query.Text(i, "final_grade"),
                                    SerialSpec = query.Text(i, "Specification"),
                                    MaterialCode = query.Text(i, "materialCode"),
                                });
                        }
                    }
                }

                using (var db = Poly.PolyDB(factory.Key))
                {
                    var where = "";
                    // Area codes have single quotes doubled before being quoted, so codes L1 and
                    // L2 become where wo_area_code in ('L1','L2'). Without area codes, every work
                    // order is loaded.
                    if (condition.AreaCodes.NotEmpty())
                    {
                        where = " where wo_area_code in ('" + string.Join("','", condition.AreaCodes.SplitValues().Select(x => x.Replace("'", "''"))) + "')";
                    }
                    var woSql = $"select * from workorder {where}";
                    // Keyed by wo_code for the area lookup below; ToDictionary throws if two
                    // loaded work orders share a code.
                    var workorders = db.Query<Workorder>(woSql).ToDictionary(a => a.wo_code);

                    // Serials are looked up by the keys gathered from the warehouse, quoted the
                    // same way as the area codes.
                    var sql = $@"SELECT s.serial_nbr, s.wo_code, SUBSTRING(s.m15_lucid, 1, 10) as produceTime,m10_wks_desc,n30_wks_desc,cell_supdesc,m15_shift_desc
                    from serial s
                    where  s.serial_nbr in ('{string.Join("','", tempList.Keys.Select(x => x.Replace("'", "''")))}')";

                    using (var query = db.Query(sql))
                    {
                        if (!query.Success)
                        {
                            // This continue, and the one for the defect query, leave the factory
                            // before HandleGroupData runs, so none of its rows are reported.
                            continue;
                        }

                        for (int i = 0; i < query.Rows; i++)
                        {
                            var serial_nbr = query.Text(i, "serial_nbr");
                            // Every serial returned here came from tempList's own keys, so the
                            // indexer lookup finds an existing entry.
                            tempList[serial_nbr].ProduceDate = query.Text(i, "produceTime");
                            tempList[serial_nbr].Area = query.Text(i, "area");
                            tempList[serial_nbr].WeldWks = query.Text(i, "m10_wks_desc");
                            tempList[serial_nbr].LaminationWks = query.Text(i, "n30_wks_desc");
                            tempList[serial_nbr].CellSupplier = query.Text(i, "cell_supdesc");
                            tempList[serial_nbr].ShiftType = query.Text(i, "m15_shift_desc");

                            // The final area is the work order's area description. It is blank
                            // when the serial has no work order, or when its work order was
                            // excluded by the area filter, and that blank drives the filter
                            // further down.
                            var wo_code = query.Text(i, "wo_code") ?? "";
                            if (wo_code.NotEmpty() && workorders.ContainsKey(wo_code))
                                tempList[serial_nbr].Area = workorders[wo_code].wo_area_desc;
                            else
                                tempList[serial_nbr].Area = "";
                        }
                    }

                    // Only defects recorded at processes N50, HEL and N60 are read, for the same
                    // serial list.
                    sql = $@"SELECT serial_nbr,def_group_desc,def_type_desc,def_position,def_remark
                            from defect
                            where def_process_code in ('N50','HEL','N60') and serial_nbr in ('{string.Join("','", tempList.Keys.Select(x => x.Replace("'", "''")))}')";

                    using (var query = db.Query(sql))
                    {
                        if (!query.Success)
                        {
                            continue;
                        }

                        for (int i = 0; i < query.Rows; i++)
                        {
                            var serial_nbr = query.Text(i, "serial_nbr");
                            // A serial with several defects gets each field appended straight
                            // after the previous value, in query order, with no separator. This
                            // relies on the empty-string defaults set in RowDetail.
                            tempList[serial_nbr].DefectGroup += query.Text(i, "def_group_desc");
                            tempList[serial_nbr].DefectType += query.Text(i, "def_type_desc");
                            tempList[serial_nbr].DefectPosition += query.Text(i, "def_position");
                            tempList[serial_nbr].Remark += query.Text(i, "def_remark");
                        }
                    }
                }
                var subList = new List<RowDetail>();
                // With area codes given, serials whose area stayed blank are dropped, which keeps
                // only work orders inside the requested areas.
                if (condition.AreaCodes.NotEmpty())
                    subList = tempList.Values.Where(a => a.Area.NotEmpty()).ToList(); //只有符合产线的数据
                else
                    subList = tempList.Values.ToList();

                var rows = HandleGroupData(subList, out var rowDetails);

                allRows.AddRange(rows);
                allRowDetails.AddRange(rowDetails);
            }

            var returnObj = new ReturnObject() { Summary = allRows, Detail = allRowDetails };

            var table = Json.From(returnObj);
            // The combined result is serialized once and saved as table.json beside the workbook.
            SaveFile("table.json", table.ToString(false).Bytes());

            SaveFile("质量成本入库明细分析.xlsx", GenXlsx(returnObj), true);

            return null;
        }

        /// <summary>
        /// Splits the list by grade substring, returns one summary row per group, and passes back
        /// the details reordered as all A1, then A2, then B.
        /// </summary>
        public List<Row> HandleGroupData(List<RowDetail> list, out List<RowDetail> rowDetails)
        {
            rowDetails = new List<RowDetail>();
            // These are deferred queries over list; each is enumerated once for rowDetails and
            // again for its GroupBy.
            var A1 = list.Where(a => a.FinalGrade.Contains("A1"));
            var A2 = list.Where(a => a.FinalGrade.Contains("A2"));
            var B = list.Where(a => a.FinalGrade.Contains("B"));

            rowDetails.AddRange(A1);
            rowDetails.AddRange(A2);
            rowDetails.AddRange(B);

            var rows = new List<Row>();

            // Rows are grouped on date, factory, area, material code and specification. For
            // example, three A1 serials sharing all five values become one row with Count 3.
            foreach (var a in A1.GroupBy(a => new { a.StockInDate, a.FactoryAlias, a.Area, a.MaterialCode, a.SerialSpec }))
            {
                rows.Add(new Row() { FactoryAlias = a.Key.FactoryAlias, StockInDate = a.Key.StockInDate, FinalGrade = "A1", Area = a.Key.Area, MaterialCode = a.Key.MaterialCode, SerialSpec = a.Key.SerialSpec, Count = a.Count() });
            }

            foreach (var a in A2.GroupBy(a => new { a.StockInDate, a.FactoryAlias, a.Area, a.MaterialCode, a.SerialSpec }))
            {
                rows.Add(new Row() { FactoryAlias = a.Key.FactoryAlias, StockInDate = a.Key.StockInDate, FinalGrade = "A2", Area = a.Key.Area, MaterialCode = a.Key.MaterialCode, SerialSpec = a.Key.SerialSpec, Count = a.Count() });
            }

            foreach (var a in B.GroupBy(a => new { a.StockInDate, a.FactoryAlias, a.Area, a.MaterialCode, a.SerialSpec }))
            {
                rows.Add(new Row() { FactoryAlias = a.Key.FactoryAlias, StockInDate = a.Key.StockInDate, FinalGrade = "B", Area = a.Key.Area, MaterialCode = a.Key.MaterialCode, SerialSpec = a.Key.SerialSpec, Count = a.Count() });
            }
            return rows;
        }

        /// <summary>
        /// Summary row for one grade group; Count is the number of serials in that group.
        /// </summary>
        public class Row
        {
            public string FactoryAlias { get; set; }
            public string StockInDate { get; set; }
            public string Area { get; set; }

            public string MaterialCode { get; set; }
            public string SerialSpec { get; set; }
            public string FinalGrade { get; set; }
            public long Count { get; set; }
            public RowDetail[] Details { get; set; }
        }
        /// <summary>
        /// Per-serial detail row; the four defect fields start empty so that appending defect text
        /// works without a null check.
        /// </summary>
        public class RowDetail
        {
            public string FactoryAlias { get; set; }
            public string StockInDate { get; set; }
            public string ProduceDate { get; set; }
            public string SerialNbr { get; set; }
            public string MaterialCode { get; set; }
            public string Area { get; set; }
            public string ShiftType { get; set; }
            public string SerialSpec { get; set; }
            public string FinalGrade { get; set; }
            public string WeldWks { get; set; }
            public string LaminationWks { get; set; }
            public string CellSupplier { get; set; }
            public string DefectGroup { get; set; } = "";
            public string DefectType { get; set; } = "";
            public string DefectPosition { get; set; } = "";
            public string Remark { get; set; } = "";
        }

        /// <summary>
        /// Wrapper that gives the JSON file and the workbook the same Summary and Detail shape.
        /// </summary>
        class ReturnObject
        {
            public List<Row> Summary { get; set; }
            public List<RowDetail> Detail { get; set; }
        }

        /// <summary>
        /// Builds two sheets, each with a styled header row followed by one body row per item, and
        /// returns the workbook as bytes.
        /// </summary>
        private byte[] GenXlsx(ReturnObject result)
        {
            var book = new XSSFWorkbook();
            var bodyStyle = book.CreateCellStyle();
            var headStyle = book.CreateCellStyle();

            // Header cells get a solid sea-green fill, bold 11-point font, thin borders and
            // centered text; body cells share only the borders and centering.
            headStyle.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            headStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var fontHead = book.CreateFont() as XSSFFont;
            fontHead.FontHeightInPoints = 11;
            fontHead.IsBold = true;
            headStyle.SetFont(fontHead);

            headStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            headStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            headStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            headStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            bodyStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            bodyStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            bodyStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            bodyStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            bodyStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            headStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;


            var sheet1 = book.CreateSheet("汇总");
            string[] headers = new string[] { }.ToArray();
            // These seven headers match, in order, the seven values written for each summary row
            // below.
            headers = new string[] { "日期", "生产基地", "车间", "物料编码", "组件规格型号", "判定等级", "入库数量" };
            var head1 = sheet1.CreateRow(0);
            for (var iHead = 0; iHead < headers.Length; iHead++)
            {
                var cell = head1.CreateCell(iHead);
                cell.SetCellValue(headers[iHead]);
                cell.CellStyle = headStyle;
            }
            foreach (var row in result.Summary)
            {
                // Count is written as a long value, while every other column holds the row's text.
                sheet1.AddCells(new object[] { row.StockInDate, row.FactoryAlias, row.Area, row.MaterialCode, row.SerialSpec, row.FinalGrade, row.Count }, bodyStyle);
            }



            var sheet2 = book.CreateSheet("A2与B类入库明细");
            {
                string[] headers2 = new string[] { }.ToArray();
                // These fifteen headers line up one-to-one with the object array written for each
                // detail row.
                headers2 = new string[] { "入库日期", "生产日期", "序列号", "生产基地", "车间", "班组/班次", "组件规格型号", "组件问题", "问题明细", "片位", "判定等级", "焊接机台", "层压机台", "电池厂家", "备注" };
                var head2 = sheet2.CreateRow(0);
                for (var iHead = 0; iHead < headers2.Length; iHead++)
                {
                    var cell = head2.CreateCell(iHead);
                    cell.SetCellValue(headers2[iHead]);
                    cell.CellStyle = headStyle;
                }
                // Detail rows appear in the order HandleGroupData produced: the A1 serials first,
                // then A2, then B.
                foreach (var a in result.Detail)
                {
                    sheet2.AddCells(new object[] { a.StockInDate, a.ProduceDate, a.SerialNbr, a.FactoryAlias, a.Area, a.ShiftType, a.SerialSpec, a.DefectGroup, a.DefectType, a.DefectPosition, a.FinalGrade, a.WeldWks, a.LaminationWks, a.CellSupplier, a.Remark }, bodyStyle);
                }
            }



            return book.ToBytes();
        }
    }
}
