/*
 * Builds a warehouse transfer report. JSON query conditions become an Input, which is turned into
 * a WHERE suffix (time range, source and target warehouse) and used to narrow the factory list.
 * Each selected factory's warehouse database is queried, and rows are collected per factory,
 * newest first. A non-empty result is saved twice: as table.json and as an xlsx built by GenXlsx,
 * whose file name carries the current time and top-level factory aliases. Execute returns null
 * once the files are saved, returns a localized message when the conditions are missing or there
 * is no data, and throws on a failed query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using One;
using One.MesGroup;
using Apewer.Source;
using System.Data;
using One.Excel;
using One.MesGroup.Poly;

namespace One.MesGroup.Report.WH
{
    [Template("组件移库记录报表")]
    public class 组件移库记录报表 : TemplateBase
    {
        public override string Execute()
        {
            // 获取并解析查询条件。
            var i = Apewer.Json.From(Task.Condition).Object<Input>();
            // A condition that yields no Input object stops here with a localized message.
            if (i == null)
            {
                return Lang.First(300040, "查询条件无效。");
            }

            // 有效性检查。
            if (i.FactoryId == null || i.FactoryId.Length == 0)
            {
                return Lang.First(300041, "未指定生产基地。");
            }

            // 组合 SQL 语句过滤语句。
            // 必须保证生成的字符串头部含有一个空格。
            var where = string.Empty;
            var factories = Poly.ListFactory();

            // The time and warehouse conditions built here are appended unchanged to every
            // factory's query.
            if (i.FactoryId.NotEmpty())
            {
                // 基地过滤语句留空。
                var input = i.FactoryId.Distinct();

                // 组装时间条件。
                if (i.Begin.NotEmpty())
                {
                    where += "  and a._created >= '" + Convert.ToDateTime(i.Begin).Lucid() + "' ";
                }
                // End is inclusive, because the comparison uses <=.
                if (i.End.NotEmpty())
                {
                    where += "  and a._created <= '" + Convert.ToDateTime(i.End).Lucid() + "' ";
                }
                // Doubling single quotes keeps the value inside the SQL literal, so O'Neil becomes
                // 'O''Neil'.
                if (i.OutStock.NotEmpty())
                    where += "  and a.from_warehouse_key = '" + (i.OutStock.Replace("'", "''")) + "' ";
                if (i.InStock.NotEmpty())
                    where += "  and a.warehouse_key = '" + (i.InStock.Replace("'", "''")) + "' ";

                // A factory is kept when its Key or its Profile equals any requested id. With
                // input ["A"], a factory with Key "B" and Profile "A" is kept. Ids that match no
                // factory are ignored.
                factories = factories.Where(x => input.Contains(x.Key) || input.Contains(x.Profile)).ToArray();
            }

            #region 查询数据。
            var result = new QueryResult();
            result.detailData = new List<OriginData>();

            #region 查询生产基地。
            var allFactories = Poly.ListFactory();
            foreach (var factory in factories)
            {
                // Only records with change_type 1 and _flag 1 on all three tables are selected.
                // Because the WHERE tests b and c, records without a matching pallet or assembly
                // status drop out despite the left joins. The reason and erpcode columns are
                // always empty strings.
                var sql =
                    $@"
                    SELECT  '{factory.Alias}'as factory_alias,c.serial_nbr,b.pallet_nbr,b.workorder,b.warehouse_name stock,b.location_name location, a._created createtime,'' reason,'' erpcode
                    FROM [wh_warehousing_record] a
                    left join wh_pack_pallets b on a.pack_pallet_key = b._key
                    left join wh_assembly_status c on b._key = c.pallet_key
                    where a._flag = 1 and a.change_type = 1
                    and b._flag = 1
                    and c._flag = 1 " + where;

                // 链接仓储数据库。
                using var mes = Poly.WhDB(factory.Key);
                // A factory without a warehouse database connection contributes no rows.
                if (mes == null)
                    continue;

                using var query = mes.Query(sql, null);
                if (!query.Success)
                {
                    // One failing factory aborts the whole report, and no file is saved.
                    throw new SqlException(query);
                }
                if (query.Rows < 1)
                {
                    continue;
                }
                var origin = query.Fill<OriginData>();

                // Sorting happens per factory, so the list is grouped in factory order. The sort
                // compares createtime strings, not dates.
                result.detailData.AddRange(origin.OrderByDescending(x => x.createtime));
            }
            #endregion

            #region 如果结果为空，则通知 MES 客户端。
            // This branch is also reached when every factory was skipped.
            if (result.detailData.Count() == 0)
            {
                return Lang.First(300035, "没有数据。");
            }
            #endregion

            #endregion

            #region 存储文件。
            // With two top-level factories aliased X and Y, the name part is 【time】【X】【Y】.
            // Factories with a ParentKey add nothing.
            var v = "【" + DateTime.Now.Lucid(true, false, false, false) + "】";
            foreach (var x in factories)
            {
                if (!x.ParentKey.NotEmpty())
                {
                    v += "【" + x.Alias;
                    v += "】";
                }
            }

            // The result is wrapped in a one-element list before serialization.
            var json = Json.From(new List<QueryResult>() { result });


            SaveFile("table.json", json.ToString().Bytes(), false);
            SaveFile(Lang.First(300195, "组件移库记录报表") + v + ".xlsx", GenXlsx(result), true);
            #endregion

            return null;
        }

        /// <summary>
        /// Writes one sheet with a styled header row and one bordered, centred row per detail
        /// record, then returns the workbook bytes.
        /// </summary>
        private byte[] GenXlsx(QueryResult result)
        {
            var workBook = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var dataCellStyle = workBook.CreateCellStyle();

            var titleCellStyle = workBook.CreateCellStyle();
            titleCellStyle.FillForegroundColor = 57;
            titleCellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var titleFont = (NPOI.XSSF.UserModel.XSSFFont)workBook.CreateFont();
            titleFont.FontHeightInPoints = 11d;
            titleFont.IsBold = true;
            titleCellStyle.SetFont(titleFont);

            titleCellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            titleCellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            titleCellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            titleCellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            dataCellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            dataCellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            dataCellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            dataCellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            dataCellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            titleCellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

            var sheet = workBook.CreateSheet(Lang.First(300196, "移库数据"));
            var columns = new string[] { };
            // The header order must match the value order passed in the loop below.
            columns = new string[] { Lang.First(300001, "基地"), Lang.First(300068, "组件序列号"), Lang.First(300069, "托盘号"), Lang.First(300003, "工单号"), Lang.First(300148, "仓库"), Lang.First(300149, "库位"), Lang.First(300192, "移库日期"), Lang.First(300193, "移库原因"), Lang.First(300194, "ERP单据号") };
            var row = sheet.CreateRow(0);
            for (int n = 0; n < columns.Length; n++)
            {
                var c = row.CreateCell(n);
                c.SetCellValue(columns[n]);
                c.CellStyle = titleCellStyle;
            }
            foreach (var item in result.detailData)
            {
                // The values follow the column order of the header row.
                sheet.AddCells(new object[] { item.factory_alias, item.serial_nbr, item.pallet_nbr, item.workorder, item.stock, item.location, item.createtime, item.reason, item.erpcode }, dataCellStyle);
            }

            return workBook.ToBytes();
        }

        /// <summary>
        /// Filled from the task's condition JSON. Begin and End must parse with Convert.ToDateTime,
        /// or a FormatException is thrown.
        /// </summary>
        [Serializable]
        class Input
        {
            public string[] FactoryId { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string OutStock { get; set; }
            public string InStock { get; set; }
        }

        /// <summary>
        /// The property names match the column aliases in the SELECT, one for one.
        /// </summary>
        [Serializable]
        class OriginData
        {
            public string factory_alias { get; set; }
            public string serial_nbr { get; set; }
            public string pallet_nbr { get; set; }
            public string workorder { get; set; }
            public string stock { get; set; }
            public string location { get; set; }
            public string createtime { get; set; }
            public string reason { get; set; }
            public string erpcode { get; set; }
        }

        /// <summary>
        /// Holds all rows from every factory; it is both serialized to table.json and rendered by
        /// GenXlsx.
        /// </summary>
        class QueryResult
        {
            public List<OriginData> detailData { get; set; }
        }
    }
}
