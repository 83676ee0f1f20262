/*
 * Builds a raw-material stock-in history report from the task's JSON condition. Execute queries
 * each requested factory's RM database with filters built from the Input fields. It tags the rows
 * with their factory, merges them and sorts them newest first. It then fills supplier names from
 * the business supplier list and derives the secondary-unit quantity from the conversion rate. The
 * merged list is saved twice: as JSON and, through GenXlsx, as a styled worksheet whose file name
 * carries the date range, the factory aliases and the text filters.
 */
using System;
using System.Collections.Generic;

namespace One.MesGroup.Report.RM
{
    [Template("原材料入库历史", null)]
    public class 原材料入库历史 : TemplateBase
    {
        /// <summary>
        /// Query condition read from Task.Condition. Factories is required; every other field adds
        /// a where clause only when it has content, and the two times only when they also parse.
        /// </summary>
        class Input
        {
            /// <summary>
            /// 厂区
            /// </summary>
            public string[] Factories { get; set; }

            /// <summary>
            /// 起始时间。
            /// </summary>
            public string Begin { get; set; }
            /// <summary>
            /// 结束时间。
            /// </summary>
            public string End { get; set; }

            /// <summary>
            /// 供应商
            /// </summary>
            public string[] Supplier { get; set; }

            /// <summary>
            /// 代采供应商
            /// </summary>
            public string[] AgentsupplierId { get; set; }

            /// <summary>
            /// 供应商批次
            /// </summary>
            public string SupplierBatch { get; set; }

            /// <summary>
            /// 物料编码
            /// </summary>
            public string MaterialCode { get; set; }

            /// <summary>
            /// 仓库
            /// </summary>
            public string StockId { get; set; }

            /// <summary>
            /// 库位
            /// </summary>
            public string[] LocationId { get; set; }
        }

        /// <summary>
        /// One stock-in log row. Most properties are filled by column alias from the query;
        /// profile, factory_alias, the two supplier names and former_receive_num are assigned
        /// afterwards in Execute.
        /// </summary>
        class Output
        {
            /// <summary>
            /// 日期
            /// </summary>
            public long created { get; set; }

            /// <summary>
            /// Computed from the created stamp on every read; created_time below uses the same
            /// stamp with different Lucid flags, and the two fill the first two worksheet columns.
            /// </summary>
            public string created_date { get { return created.DateTime().Lucid(true, false, true, true); } }

            public string created_time { get { return created.DateTime().Lucid(false, true, true, false) ; } }

            /// <summary>
            /// 仓库
            /// </summary>
            public string stock_name { get; set; }

            /// <summary>
            /// 库位
            /// </summary>
            public string location_name { get; set; }

            /// <summary>
            /// 批次号
            /// </summary>
            public string batch_code { get; set; }

            /// <summary>
            /// 物料类别
            /// </summary>
            public string mat_type_name { get; set; }

            /// <summary>
            /// 料号
            /// </summary>
            public string mat_code { get; set; }

            /// <summary>
            /// 描述
            /// </summary>
            public string mat_desc { get; set; }

            /// <summary>
            /// 收货数量
            /// </summary>
            public double former_receive_num { get; set; }

            /// <summary>
            /// 收货主数量
            /// </summary>
            public double former_receive_num_main { get; set; }

            /// <summary>
            /// 主单位
            /// </summary>
            public string unit_main { get; set; }

            /// <summary>
            /// 辅单位
            /// </summary>
            public string unit_assist { get; set; }

            /// <summary>
            /// 换算率
            /// </summary>
            public string conversion_rate { get; set; }

            /// <summary>
            /// 收货人
            /// </summary>
            public string batch_receive_userid { get; set; }

            /// <summary>
            /// 供应商来货批次
            /// </summary>
            public string supplier_batch { get; set; }

            /// <summary>
            /// 供应商id
            /// </summary>
            public string supplier_id { get; set; }

            /// <summary>
            /// 代采供应商id
            /// </summary>
            public string agentsupplier_id { get; set; }

            /// <summary>
            /// 厂区渠道
            /// </summary>
            public string profile { get; set; }

            /// <summary>
            /// 厂区别名
            /// </summary>
            public string factory_alias { get; set; }

            /// <summary>
            /// 供应商
            /// </summary>
            public string supplier_name { get; set; }

            /// <summary>
            /// 代采供应商
            /// </summary>
            public string agentsupplier_name { get; set; }

            public string receiver_name { get; set; }

            /// <summary>
            /// 到货单号
            /// </summary>
            public string storage_in_code { get; set; }
            /// <summary>
            /// 单据号
            /// </summary>
            public string document_no { get; set; }
        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a SQL string literal, e.g. O'Neil
        /// becomes O''Neil; null passes through as null.
        /// </summary>
        private static string QuoteText(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Applies QuoteText to every element. Array.ConvertAll throws on a null array, so callers
        /// check Length through ?. before calling.
        /// </summary>
        private static string[] QuoteTexts(string[] texts)
        {
            return Array.ConvertAll<string, string>(texts, QuoteText);
        }

        /// <summary>
        /// Returns a message when it stops early (unreadable condition, no factory given, no rows
        /// found) and null after both files are saved.
        /// </summary>
        public override string Execute()
        {
            var form = Apewer.Json.From(Task.Condition).Object<Input>(true);

            if (form == null) return ("系统错误：查询条件无效。");

            if (form.Factories.IsEmpty()) return ("没有指定厂区。");

            var logs = new List<Output>();

            // Each entry is a factory profile. A factory that does not resolve, has no RM database
            // name or whose source is unavailable is skipped without a message instead of failing
            // the report.
            foreach (var factoryId in form.Factories)
            {
                var factory = Poly.GetFactoryByProfile(factoryId);

                if (factory && !factory.RmDB.IsEmpty())
                {
                    var db = Poly.GetSource(factory.RmDB);

                    if (db)
                    {
                        // Conditions are collected separately and joined with and below; each
                        // optional filter is added only when its input is present.
                        var wheres = new List<string>();

                        // 起始时间。
                        if (form.Begin.NotEmpty())
                        {
                            // An unparsable Begin adds no lower bound instead of returning an
                            // error; the bound is a stamp because i._created is compared as a
                            // number, matching the long created property.
                            var dateTime = Apewer.ClockUtility.Parse(form.Begin);
                            if (dateTime != null) { wheres.Add(string.Format("i._created >= {0}", dateTime.Value.Stamp())); }
                        }

                        // 结束时间。
                        if (form.End.NotEmpty())
                        {
                            var dateTime = Apewer.ClockUtility.Parse(form.End);
                            // End is exclusive while Begin is inclusive, so back-to-back ranges
                            // never count the same row twice.
                            if (dateTime != null) { wheres.Add(string.Format("i._created < {0}", dateTime.Value.Stamp())); }
                        }

                        // The ?. makes a null array skip the filter; ids are quoted and joined,
                        // e.g. [A, B] gives b.supplierid in ('A','B'). The location filter below
                        // is built the same way.
                        if (form.Supplier?.Length > 0) { wheres.Add("b.supplierid in ('" + QuoteTexts(form.Supplier).Join("','") + "')"); }

                        if (form.AgentsupplierId?.Length > 0) { wheres.Add("b.agentsupplierid in ('" + QuoteTexts(form.AgentsupplierId).Join("','") + "')"); }

                        // 供应商批次
                        if (form.SupplierBatch.NotEmpty()) { form.SupplierBatch = form.SupplierBatch.Replace(" ", ""); wheres.Add("b.supplierbatchnumber like '%" + QuoteText(form.SupplierBatch) + "%'"); }

                        // 物料编码
                        if (form.MaterialCode.NotEmpty()) { form.MaterialCode = form.MaterialCode.Replace(" ", ""); wheres.Add("m.code like '%" + QuoteText(form.MaterialCode) + "%'"); }

                        // 仓库
                        if (form.StockId.NotEmpty()) { wheres.Add("s._key = '" + QuoteText(form.StockId) + "'"); }

                        // 库位
                        if (form.LocationId?.Length > 0) { wheres.Add("l._key in ('" + QuoteTexts(form.LocationId).Join("','") + "')"); }

                        // 只查询有效数据
                        wheres.Add("b.status >= 5");

                        // 过滤已删除的数据
                        wheres.Add("i._flag = 1");

                        // The status and _flag conditions are always added, so wheres is never
                        // empty here and the clause always begins with where.
                        var where = wheres.Count < 1 ? "" : $"where {string.Join(" and ", wheres)}";

                        // 查询语句
                        var sql = $@"
select
    i._created as created,
    s.name as stock_name, 
    l.locationname as location_name,
    i.batchnumber as batch_code,
    mt.name as mat_type_name,
    m.code as mat_code,
    m.description as mat_desc,
    i.number as former_receive_num_main,
    op.remark as unit_main,
    op1.remark as unit_assist,
    m.vchangerate as conversion_rate,
    b.receiveuserid as receive_userid,
    b.supplierbatchnumber as supplier_batch,
    b.supplierid as supplier_id,
    b.agentsupplierid as agentsupplier_id,
    b.nccStorageInCode as storage_in_code,
    b.document_no
from rm_stock_in_log i
left join rm_material_batch b on b._key = i.batchid
left join rm_stock s on s._key = b.stockid
left join rm_stock_location l on l._key = b.locationid
left join rm_material_type mt on mt._key = i.materialtype
left join rm_material m on m.code = b.materialcode
left join rm_options op on op._key = m.cunitid
left join rm_options op1 on op1._key = m.castunitid
{where}
";

                        // One connection per factory; using disposes it even when continue leaves
                        // the block on an empty result.
                        using (var connect = db.Connect())
                        {
                            var result = connect.Query<Output>(sql);

                            if (result.IsEmpty()) continue;

                            foreach (var item in result)
                            {
                                // The query returns no factory column, so profile and alias are
                                // stamped here to tell factories apart once rows are merged.
                                item.profile = factory.Profile;
                                item.factory_alias = factory.Alias;
                            }

                            logs.AddRange(result);
                        }
                    }
                }
            }

            // Returning here means an empty result writes neither the JSON nor the XLSX file.
            if (logs.Count < 1) return ("无记录。");

            // Negating CompareTo sorts by created descending, so rows from all factories are
            // interleaved by time, newest first.
            logs.Sort((a, b) =>
            {
                return -a.created.CompareTo(b.created);
            });

            // Loaded once for all rows; each row's supplier_id and agentsupplier_id are matched
            // against the supplier Key.
            var suppliers = Poly.Business.ListSupplier(false, true);

            foreach (var item in logs)
            {
                // The ?. chain leaves the name null when First() yields null or the supplier has
                // no Company.
                item.supplier_name = Apewer.CollectionUtility.FindAll(suppliers, x => x.Key == item.supplier_id).First()?.Company?.Name;
                item.agentsupplier_name = Apewer.CollectionUtility.FindAll(suppliers, x => x.Key == item.agentsupplier_id).First()?.Company?.Name;

                // Only a rate that IsRate accepts is split on '/'; the first part (zhu) divides
                // and the second (fu) multiplies. Example: rate 2/5 with main quantity 10 gives 10
                // * 5 / 2 = 25. Otherwise former_receive_num keeps its default 0, because the
                // query selects no column for it.
                if (item.conversion_rate.IsRate())
                {
                    var zhuFuArray = item.conversion_rate.Split('/');
                    var zhu = double.Parse(zhuFuArray[0]);
                    var fu = double.Parse(zhuFuArray[1]);
                    item.former_receive_num = item.former_receive_num_main * fu / zhu;
                }

                // Rounding happens after the conversion, so the division uses the unrounded main
                // quantity; e.g. 10 * 1 / 3 is stored as 3.3333.
                item.former_receive_num_main = Math.Round(item.former_receive_num_main, 4);
                item.former_receive_num = Math.Round(item.former_receive_num, 4);
            }

            // The file-name suffix wraps each part in 【】: the Begin-End range, then one alias per
            // factory, then the text filters. Factories are looked up here with GetFactory instead
            // of GetFactoryByProfile, and a null result adds nothing.
            var name = $"【{Apewer.ClockUtility.DateTime(form.Begin).Lucid(true)}-{Apewer.ClockUtility.DateTime(form.End).Lucid(true)}】";
            foreach (var profile in form.Factories)
            {
                var factory = Poly.GetFactory(profile);
                if (factory == null) continue;
                name += $"【{factory.Alias}";
                name += $"】";
            }
            // MaterialCode and SupplierBatch had their spaces removed while the where clauses were
            // built. Since rows exist only if at least one factory reached that step, the name
            // shows the stripped values.
            if (form.MaterialCode.NotEmpty()) { name += $"【{form.MaterialCode}】"; }
            if (form.SupplierBatch.NotEmpty()) { name += $"【{form.SupplierBatch}】"; }

            // JSON
            var json = Apewer.Json.From(logs, false);

            // XLSX
            var xlsx = GenXlsx(logs);

            // The JSON name is fixed while the XLSX name carries the suffix; the two calls differ
            // in their final SaveFile flag.
            SaveFile("原材料入库历史.json", json.ToString().Bytes(), false);
            SaveFile($"原材料入库历史{name}.xlsx", xlsx, true);

            return null;
        }
        /// <summary>
        /// Builds one sheet with 18 titles in row 0 and one row per log in list order. The AddCells
        /// array must keep the same count and order as titles, because values are matched to
        /// columns only by position.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            var document = new NPOI.XSSF.UserModel.XSSFWorkbook();

            // Data cells get thin borders and centered text only; titleStyle adds a solid fill and
            // a bold 11-point font on top of the same borders.
            var borderStyle = document.CreateCellStyle();

            var titleStyle = document.CreateCellStyle();
            titleStyle.FillForegroundColor = 57;
            titleStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var titleFont = (NPOI.XSSF.UserModel.XSSFFont)document.CreateFont();
            titleFont.FontHeightInPoints = 11;
            titleFont.IsBold = true;
            titleStyle.SetFont(titleFont);
            titleStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            titleStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            borderStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            borderStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

            var sheet = document.CreateSheet("sheet1");

            var titles = new string[] { "日期", "时间", "生产基地", "仓库", "库位", "批次号", "物料类别", "料号", "描述", "收货主数量", "收货数量", "主单位", "辅单位", "换算率", "供应商来货批次", "供应商", "代采供应商", "到货单单据号" };

            var titlerow = sheet.CreateRow(0);

            for (int i = 0; i < titles.Length; i++)
            {
                var cell = titlerow.CreateCell(i);
                cell.SetCellValue(titles[i]);
                cell.CellStyle = titleStyle;
            }

            foreach (var item in list)
            {
                // created_date and created_time both derive from the one created stamp; the
                // quantities are passed as double and everything else as string.
                sheet.AddCells(new object[] { item.created_date, item.created_time, item.factory_alias, item.stock_name, item.location_name, item.batch_code, item.mat_type_name, item.mat_code, item.mat_desc, item.former_receive_num_main, item.former_receive_num, item.unit_main, item.unit_assist, item.conversion_rate, item.supplier_batch, item.supplier_name, item.agentsupplier_name, item.document_no }, borderStyle);
            }

            return document.ToBytes();
        }
    }
}
