/*
 * Builds a raw-material receiving history report across one or more factories and saves it as a
 * JSON file and an Excel workbook. Execute parses the query condition into Input, then for each
 * factory profile builds a filtered SQL query against that factory's raw-material database and
 * collects rows as Output, stamping each with the factory's profile and alias. The merged rows are
 * sorted newest first and enriched with supplier, agent supplier and receiver names and an
 * auxiliary quantity. GenXlsx then lays the rows out in a fixed column order under a styled header
 * row.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Apewer;
using One.MesGroup.Account;
using One.MesGroup.Business;

namespace One.MesGroup.Report.RM
{
    /// <summary>
    /// Report template registered under its display name; Execute returns an error text for the
    /// caller, or null once both files are saved.
    /// </summary>
    [Template("原材料收货历史")]
    public class 原材料收货历史 : TemplateBase
    {
        /// <summary>
        /// Query condition deserialized from Task.Condition; every filter except Factories is
        /// optional and is skipped when empty.
        /// </summary>
        private class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string Workorder { get; set; }

            public string[] Supplier { get; set; }

            public string[] AgentsupplierId { get; set; }

            public string SupplierBatch { get; set; }

            public string MaterialCode { get; set; }
        }

        /// <summary>
        /// One result row; the settable names match the column aliases in the SQL select, so Query
        /// fills them by name, while the name and profile fields are filled afterwards in Execute.
        /// </summary>
        private class Output
        {
            public long created { get; set; }
            /// <summary>
            /// Date and time texts are computed from created on every read, so they follow any
            /// change to created.
            /// </summary>
            public string created_date { get => created.DateTime().Lucid(true); }
            public string created_time { get => created.DateTime().Lucid(false, true); }
            public string stock_name { get; set; }
            public string location_name { get; set; }
            public string batch_code { get; set; }//批号
            public string mat_type_name { get; set; }
            public string mat_code { get; set; }//料号
            public string mat_desc { get; set; }//描述
            public long status { get; set; }
            /// <summary>
            /// Label derived from status on every read through Status.
            /// </summary>
            public string status_desc { get => Status(status); }
            public double former_receive_num { get; set; }//数量
            public double receive_num { get; set; }//未收数量
            public string receive_userid { get; set; }
            public string supplier_batch { get; set; }//供应商来货批次
            public string document_no { get; set; }//到货通知单
            public string supplier_id { get; set; }
            public string agentsupplier_id { get; set; }
            public double former_receive_assist_num { get; set; }//数量
            public string unit_main { get; set; }//主单位
            public string unit { get; set; }//辅单位
            public string conversion_rate { get; set; }

            public string profile { get; set; }
            public string factory_alias { get; set; }
            public string supplier_name { get; set; }
            public string agentsupplier_name { get; set; }
            public string receiver_name { get; set; }
        }

        /// <summary>
        /// Maps receiving status codes 1 to 8 to their labels; any other code comes back as its
        /// number, for example 9 gives "9".
        /// </summary>
        private static string Status(long value)
        {
            switch (value)
            {
                case 1: return "已收货";
                case 2: return "待检验";
                case 3: return "已检验";
                case 4: return "待入库";
                case 5: return "已入库";
                case 6: return "已出货";
                case 7: return "退货";
                case 8: return "调拨中";
            }
            return value.ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public override string Execute()
        {

            // A condition that cannot be parsed gives null here and ends the run with an error
            // text before any database is touched.
            var input = Task.Condition.ToObject<Input>();
            if (input == null) { return "系统错误：查询条件无效。"; }
            if (input.Factories.IsEmpty()) { return "没有指定厂区。"; }
            List<Output> res = new List<Output>();
            // Filters are rebuilt for each factory, and a factory whose profile is unknown, has no
            // raw-material database name or gives no data source is skipped without an error.
            foreach (var profile in input.Factories)
            {
                var factory = Poly.GetFactoryByProfile(profile);
                if (factory == null || factory.RmDB.IsEmpty()) { continue; }
                var source = Poly.GetSource(factory.RmDB);
                if (source == null) { continue; }
                var list = new List<string>();
                if (input.Begin.NotEmpty())
                {
                    var inputBegin = Apewer.ClockUtility.Parse(input.Begin);
                    if (inputBegin != null)
                    {
                        // Begin is inclusive and End below is exclusive, so the range is
                        // half-open; a date that fails to parse simply drops that bound.
                        list.Add(string.Format($"b._created >= {inputBegin.Value.Stamp()}"));
                    }
                }
                if (input.End.NotEmpty())
                {
                    var inputEnd = Apewer.ClockUtility.Parse(input.End);
                    if (inputEnd != null)
                    {
                        list.Add(string.Format($"b._created < {inputEnd.Value.Stamp()}"));
                    }
                }
                if (input.Supplier?.Length > 0)
                {
                    // Each supplier id is quoted and joined, so ["A","B"] becomes b.supplierid in
                    // ('A','B').
                    list.Add("b.supplierid in ('" + input.Supplier.Select(SqlText).ToArray().Join("','") + "')");
                }
                if (input.AgentsupplierId?.Length > 0)
                {
                    list.Add("b.agentsupplierid in ('" + input.AgentsupplierId.Select(SqlText).ToArray().Join("','") + "')");
                }
                if (input.SupplierBatch.NotEmpty())
                {
                    // Spaces are stripped from the stored input itself, so the file name built
                    // later also uses the stripped batch text.
                    input.SupplierBatch = input.SupplierBatch.Replace(" ", "");
                    list.Add("b.supplierbatchnumber like '%" + SqlText(input.SupplierBatch) + "%'");
                }
                if (input.MaterialCode.NotEmpty())
                {
                    list.Add("m.code = '" + SqlText(input.MaterialCode) + "'");
                }
                // Both fixed conditions are always added, so the where clause is never empty.
                list.Add("b._flag = 1");
                list.Add("b.BatchType not in (1,5)");
                string where = list.Count < 1 ? "" : ("where " + string.Join(" and ", list));
                var sql = @"
select
    b._created as created, -- 收货时间
    s.name as stock_name, -- 仓库
    l.locationname as location_name, -- 库位

    b.number as batch_code, -- 批号
    mt.name as mat_type_name, -- 物料类别
    m.code as mat_code, -- 料号
    m.description as mat_desc, -- 描述

    b.status, -- 状态
    b.formerreceivenum as former_receive_num, -- 收货数量
    b.receivenum as receive_num, -- 未收数量
    op.remark as unit_main,--主单位
    op1.remark as unit,--辅单位
    m.vchangerate as conversion_rate,--换算率
    b.receiveuserid as receive_userid, -- 收货人
    b.supplierbatchnumber as supplier_batch, -- 供应商来货批次
    b.document_no,--到货通知单
    b.supplierid as supplier_id, -- 供应商
    b.agentsupplierid as agentsupplier_id -- 代采供应商

from rm_material_batch b
left join rm_material_type mt on b.materialtypeid = mt._key
left join rm_material m on m.code = b.materialcode
left join rm_stock s on s._key = b.stockid
left join rm_stock_location l on l._key = b.locationid
left join rm_options op on op._key = m.cunitid
left join rm_options op1 on op1._key = m.castunitid
" + where + @"
";
                // Each factory's connection is opened and disposed within its own iteration; a
                // factory with no rows adds nothing.
                using (var c = source.Connect())
                {
                    var w = c.Query<Output>(sql);
                    if (w.IsEmpty()) { continue; }
                    foreach (var item in w)
                    {
                        item.profile = factory.Profile;
                        item.factory_alias = factory.Alias;
                    }
                    res.AddRange(w);
                }

            }
            if (res.Count < 1) { return "无记录。"; }
            // Negating the comparison sorts descending, so a row created at 200 comes before one
            // created at 100.
            res.Sort((a, b) => -a.created.CompareTo(b.created));

            var supplierList = Poly.Business.ListSupplier(false, true);
            var users = Poly.Account.AllUser(true, false);
            foreach (var item in res)
            {
                // Names are resolved against the full supplier and user lists fetched once for all
                // rows; an id with no match leaves the name null.
                item.supplier_name = supplierList.FindAll(x => x.Key == item.supplier_id).FirstOrDefault()?.Company?.Name;
                item.agentsupplier_name = supplierList.FindAll(x => x.Key == item.agentsupplier_id).FirstOrDefault()?.Company?.Name;
                item.receiver_name = users.FindAll(x => x.Key == item.receive_userid).FirstOrDefault()?.Name;
                // A rate passing IsRate is split on '/', and the auxiliary quantity is quantity
                // times the second part divided by the first; with rate "1/12" and quantity 5 that
                // gives 5 × 12 / 1 = 60. Rows without such a rate keep an auxiliary quantity of 0.
                if (item.conversion_rate.IsRate())
                {
                    var strArr = item.conversion_rate.Split('/');
                    var numerator = double.Parse(strArr[0]);
                    var numeratorRate = double.Parse(strArr[1]);
                    item.former_receive_assist_num = item.former_receive_num * numeratorRate / numerator;
                }
                // Rounding to four places happens after the auxiliary quantity is computed, so
                // that value is derived from the unrounded quantity.
                item.former_receive_num = Math.Round(item.former_receive_num, 4);
                item.former_receive_assist_num = Math.Round(item.former_receive_assist_num, 4);
            }

            // The file name starts with the begin and end dates, each in brackets, then adds one
            // bracket per known factory alias and the material code and supplier batch when given.
            string fileName = "【" + Apewer.ClockUtility.DateTime(input.Begin).Lucid(true, false, false, false) + "-" + Apewer.ClockUtility.DateTime(input.End).Lucid(true, false, false, false) + "】";
            foreach (var profile in input.Factories)
            {
                var factory = Poly.GetFactory(profile);
                if (factory == null) continue;
                fileName += "【" + factory.Alias;
                fileName += "】";
            }
            if (input.MaterialCode.NotEmpty())
            {
                fileName += "【" + input.MaterialCode + "】";
            }
            if (input.SupplierBatch.NotEmpty())
            {
                fileName += "【" + input.SupplierBatch + "】";
            }
            // Names longer than 50 characters are cut at 50, which can drop a closing bracket.
            if (fileName.Length > 50)
            {
                fileName = fileName.Substring(0, 50);
            }
            // The JSON file holds every enriched row, including fields that have no column in the
            // workbook.
            var jsonRes = Apewer.Json.From(res);
            var xmlbyte = GenXlsx(res);
            SaveFile("原材料收货历史.json", jsonRes.ToString().Bytes(), false);
            SaveFile($"原材料收货历史" + fileName + ".xlsx", xmlbyte, true);
            return null;
        }

        /// <summary>
        /// Writes one sheet whose header row holds the titles in row 0; each item then becomes one
        /// data row through AddCells with the bordered, centered cell style.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            XSSFWorkbook xssfworkbook = new XSSFWorkbook();
            ICellStyle cellStyle = xssfworkbook.CreateCellStyle();
            ICellStyle headStyle = xssfworkbook.CreateCellStyle();
            // The header gets a solid fill, an 11-point bold font, thin borders on all sides and
            // centered text; data cells share only the borders and centering.
            headStyle.FillForegroundColor = 57;
            headStyle.FillPattern = FillPattern.SolidForeground;
            IFont font = xssfworkbook.CreateFont();
            font.FontHeightInPoints = 11d;
            font.IsBold = true;
            headStyle.SetFont(font);
            headStyle.BorderTop = BorderStyle.Thin;
            headStyle.BorderBottom = BorderStyle.Thin;
            headStyle.BorderLeft = BorderStyle.Thin;
            headStyle.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            headStyle.Alignment = HorizontalAlignment.Center;
            var sheet = xssfworkbook.CreateSheet("sheet1");
            // The 21 titles line up one to one with the 21 values passed per row below, so a
            // column added or moved in one list must be matched in the other.
            string[] titles = new string[] { "日期", "时间", "生产基地", "仓库", "库位", "批次号","物料类别", "料号", "描述", "收货数量","收货辅数量", "未收数量","主单位","辅单位","换算率", "状态", "供应商来货批次", "到货通知单号", "供应商", "代采供应商", "收货人" };
            IRow headerRow = sheet.CreateRow(0);
            for (int i = 0; i < titles.Length; i++)
            {
                ICell titleCell = headerRow.CreateCell(i);
                titleCell.SetCellValue(titles[i]);
                titleCell.CellStyle = headStyle;
            }
            foreach (var item in list)
            {
                sheet.AddCells(new object[]
                {
                    item.created_date,
                    item.created_time,
                    item.factory_alias,
                    item.stock_name,
                    item.location_name,
                    item.batch_code,
                    item.mat_type_name,
                    item.mat_code,
                    item.mat_desc,
                    item.former_receive_num,
                    item.former_receive_assist_num,
                    item.receive_num,
                    item.unit_main,
                    item.unit,
                    item.conversion_rate,
                    item.status_desc,
                    item.supplier_batch,
                    item.document_no,
                    item.supplier_name,
                    item.agentsupplier_name,
                    item.receiver_name
                }, cellStyle);
            }

            // The workbook is returned as bytes for SaveFile to write as the .xlsx file.
            return xssfworkbook.ToBytes();
        }
    }
}
