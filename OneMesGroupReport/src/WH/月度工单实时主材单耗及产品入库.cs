/*
 * Builds a monthly report, per work order, of material consumption against the BOM quota next to
 * finished-product stock-in, and saves it as JSON and as an Excel workbook. Execute reads the
 * condition, narrows the factories and runs one union query per factory on its WH database. One
 * half of that query counts A- and B-grade items stocked in during the month. The other half nets
 * material stock-outs against returns. Rates turn main quantities into auxiliary ones, and a query
 * on the factory's Poly database adds quotas. Rows are then merged into one line per work order
 * and material type, which GenXlsx writes to a sheet.
 */
using Apewer;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One.MesGroup.Report.WH
{
    /// <summary>
    /// Execute reports problems by returning message text, and reports success by saving files and
    /// returning null.
    /// </summary>
    [Template("月度工单实时主材单耗及产品入库")]
    public class 月度工单实时主材单耗及产品入库:TemplateBase
    {
        public string type = "";
        public DateTime _dtStart = new DateTime(1970, 1, 1, 8, 0, 0);


        /// <summary>
        /// Parsed from the task condition JSON. StartTime is compared with the first seven
        /// characters of confirm_stockin_time, so year-month text is expected. OrderNum and
        /// Workorder may each hold a comma-separated list.
        /// </summary>
        [Serializable]
        class Input
        {
            /// <summary>
            /// Each entry may match either a factory's Key or its Profile.
            /// </summary>
            public string[] FactoryId { get; set; }
            public string StartTime { get; set; }
            public string OrderNum { get; set; }
            public string Workorder { get; set; }
        }
        /// <summary>
        /// Used twice: first as a raw row filled from the union query's columns, then as a merged
        /// output row whose consumption, storage and quota fields are computed.
        /// </summary>
        [Serializable]
        class ConsumptionPut
        {
            public long Workorder { get; set; }
            public string MaterialTypeIdName { get; set; }
            public decimal Quota { get; set; }
            public decimal MainMonthTotalConsume { get; set; }
            public decimal AuxiliaryMonthTotalConsume { get; set; }
            public decimal ProductStorageMain { get; set; }
            public decimal ProductStorageAuxiliary { get; set; }
            /// <summary>
            /// Count of rows whose final_grade contains 'B'; the material half of the query always
            /// yields 0.
            /// </summary>
            public int BtypeNumber { get; set; }
            public string vchangerate { get; set; }
            /// <summary>
            /// For product rows, the count of 'A'-grade items. For material rows, the stock-out sum
            /// plus returns into the work order (NworkOrder) minus returns out of it.
            /// </summary>
            public decimal qty { get; set; }
            public string MaterialCode { get; set; }
        }
        public class SqlGroupDto
        {
            public long WorkOrder { get; set; }
            public string MaterialTypeIdName { get; set; }
        }
        /// <summary>
        /// One mbom row; mat_require becomes the Quota of a material row with the same work order
        /// and material code.
        /// </summary>
        [Serializable]
        public class MaterialQuotaDTO
        {
            public string wo_code { get; set; }
            public string mat_code { get; set; }
            public decimal mat_require { get; set; }
        }
        /// <summary>
        /// Doubles single quotes so the text can sit inside a SQL string literal, so a'b becomes
        /// a''b; null passes through.
        /// </summary>
        private static string SqlText(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }
        public override string Execute()
        {
            var input = Extensions.Object<Input>(Json.From(Task.Condition), true);
            if (input == null)
            {
                return "查询条件无效。";
            }
            var factories = Poly.ListFactory();
            // 指定
            if (input.FactoryId.NotEmpty())
            {
                // Duplicates are removed first; when FactoryId is empty, every listed factory is
                // queried.
                var fids = Apewer.TextUtility.Distinct(input.FactoryId);
                factories = factories.Where(x => fids.Contains(x.Key) || fids.Contains(x.Profile)).ToArray();
            }

            if ((input.StartTime).IsEmpty())
                return "请选择查询日期";
            // Exclusive upper bound, one month after StartTime in the same year-month form;
            // OutTime values are compared with these strings as text.
            var endTime = Convert.ToDateTime(input.StartTime).AddMonths(1).ToString("yyyy-MM");
            var list=new List<ConsumptionPut>();

            // on and onkey start empty so that a blank or missing order number or work order adds
            // no condition.
            var on = "";
            var onkey = "";
            // An order number keeps to the work orders of the order's pallets (bound as @ord0, @ord1, ...).
            var parameters = new Dictionary<string, object>();
            // Only onkey reaches the query, so these filters narrow only the material half of the
            // union.
            if (input.OrderNum.NotEmpty())
            {
                if (input.OrderNum.Contains(","))
                {
                    var ords=(input.OrderNum).Split(",");
                    on += " and a.ord_code in ('" + string.Join("','", ords.Select(SqlText)) + "')";
                    // A list such as "X,Y" binds @ord0 = X and @ord1 = Y, matching the names in
                    // the subquery.
                    onkey += " and rs.workorder in (select workorder from wh_pack_pallets where ord_code in (" + string.Join(",", ords.Select((x, i) => "@ord" + i)) + "))";
                    for (var i = 0; i < ords.Length; i++) parameters.Add("@ord" + i, ords[i]);
                }
                else
                {
                    on += " and a.ord_code ='" + SqlText(input.OrderNum) + "'";
                    onkey += " and rs.workorder in (select workorder from wh_pack_pallets where ord_code = @ord0)";
                    parameters.Add("@ord0", input.OrderNum);
                }
            }
            // Work order values are placed in the SQL text as quoted literals after quote
            // escaping, not bound as parameters.
            if (input.Workorder.NotEmpty())
            {
                if (input.Workorder.Contains(","))
                {
                    var ords = input.Workorder.Split(",");
                    on += " and a.workorder in ('" + string.Join("','", ords.Select(SqlText)) + "')";
                    onkey += " and rs.workorder in ('" + string.Join("','", ords.Select(SqlText)) + "')";
                }
                else
                {
                    on += " and a.workorder = '" + SqlText(input.Workorder) + "'";
                    onkey += " and rs.workorder = '" + SqlText(input.Workorder) + "'";
                }
            }

            foreach (var fc in factories)
            {
                // Product rows come from applications with _flag 1, status 2 and one of three
                // nccOutType codes, confirmed in the month. Material rows come from stock-out logs
                // in the month. Both halves keep only materials that have a vchangerate.
                var sql = "select a.workorder,a.qty,a.materialCode,b.vchangerate,b.MaterialTypeIdName,a.BtypeNumber from " +
                            $@"(SELECT c.workorder,c.materialCode
                            ,sum(case when CHARINDEX ('A',c.final_grade) > 0 then 1 else 0 end) qty
                            ,sum(case when CHARINDEX ('B',c.final_grade) > 0 then 1 else 0 end) BtypeNumber
                            FROM wh_apply a
                            left join wh_pack_pallets b
                            on a._key = b.applyKey
                            left join wh_assembly_status c
                            on b._key = c.pallet_key
                            --left join rm_material d on c.materialCode = d.code
                            where left(a.confirm_stockin_time,7) = '{SqlText(input.StartTime)}'
                            and a._flag = 1 and a.status = 2
                            and b.status >= 2 and a.nccOutType in ('46-Cxx-01','46-Cxx-02','46-Cxx-07')
                            group by c.workorder,c.materialCode
                            ) a
                            left join rm_material b on a.materialCode = b.code
                            where b.vchangerate is not null
                            -- 组件
                            union
                            -- 材料
                            select a.WorkOrder,a.qty+iif(d.qty is null,0,d.qty)-iif(c.qty is null,0,c.qty) qty,a.MaterialCode,a.vchangerate,b.MaterialTypeIdName,'0' BtypeNumber from (
                            select rs.WorkOrder,sum(rs.StockOutQty)qty,rs.MaterialCode,rm.vchangerate from rm_stock_out_log rs
                            left join rm_material rm  on rs.MaterialCode = rm.Code
                            where rm.vchangerate is not null and  rs.OutTime>'{SqlText(input.StartTime)}' and rs.OutTime <'{endTime}' {onkey}
                            group by rs.WorkOrder, rm.vchangerate,rs.MaterialCode) a left join rm_material b on a.MaterialCode = b.Code
                            left join (select  a.workOrder,b.MaterialCode,sum(cast(b.SumNumber as float)) qty from  rm_stock_return  a left join rm_stock_return_pbatch b on a._key = b.StockReturnKey
                            where a._flag = 1 and b._flag = 1 and a.OutTime > '{SqlText(input.StartTime)}' and a.OutTime < '{endTime}'
                            group by  a.workOrder,b.MaterialCode) c on a.WorkOrder= c.workOrder and a.MaterialCode = c.MaterialCode
                            left join (select  a.NworkOrder,b.MaterialCode,sum(cast(b.SumNumber as float)) qty from  rm_stock_return  a left join rm_stock_return_pbatch b on a._key = b.StockReturnKey
                            where a._flag = 1 and b._flag = 1 and a.OutTime > '{SqlText(input.StartTime)}' and a.OutTime < '{endTime}'
                            group by  a.NworkOrder,b.MaterialCode) d on a.WorkOrder= d.NworkOrder and a.MaterialCode = d.MaterialCode";
                // A factory without a WH database is skipped silently, but a failed query aborts
                // the whole report by throwing.
                using (var db = Poly.WhDB(fc.Key))
                {
                    if (db == null)
                        continue;
                    using (var result = db.Query(sql, parameters))
                    {
                        if (!result.Success)
                            throw new One.SqlException(result);
                        if (result.Rows < 1)
                            continue;
                        var cp = Apewer.Source.SourceUtility.Fill<ConsumptionPut>(result).ToList();
                        foreach (var item in cp)
                        {
                            // vchangerate is read as "a/b". The main quantity times b/a gives the
                            // auxiliary quantity, so with "2/5" and qty 10 the result is 25. A
                            // rate that is not two numbers, or has a zero first part, counts as 1/1.
                            var parts = item.vchangerate.IsRate() ? item.vchangerate.Split("/") : new[] { "1", "1" };
                            if (item.MaterialTypeIdName == "组件")
                            {
                                item.ProductStorageMain = item.qty;
                                // Product quantities use whole-number rate parts. With "4/10" and
                                // qty 6, the result is 6 × 10 / 4 = 15; with "1/3", it is qty × 3.
                                item.ProductStorageAuxiliary = Convert.ToInt16(parts[0]) == 1 ? item.qty * Convert.ToInt16(parts[1]) : item.qty * Convert.ToInt16(parts[1]) / Convert.ToInt16(parts[0]);
                            }
                            else
                            {
                                item.MainMonthTotalConsume = item.qty;
                                // The same conversion for materials, but with decimal rate parts.
                                item.AuxiliaryMonthTotalConsume = parts[0] == "1" ? item.qty * Convert.ToDecimal(parts[1]) : item.qty * Convert.ToDecimal(parts[1]) / Convert.ToDecimal(parts[0]);
                            }
                        }
                        var woCode = cp.Select(x => x.Workorder).Distinct().ToList();
                        var material = Apewer.TextUtility.Distinct(cp.Select(x => x.MaterialCode)).ToList();
                        List<MaterialQuotaDTO> planDbs=new List<MaterialQuotaDTO>();
                        // Work order numbers are longs, so they are joined without escaping;
                        // material codes go through SqlText.
                        var sts = "select wo_code,mat_code,mat_require from mbom where wo_code in ('" + string.Join("','", woCode) + "') and mat_code in ('" + string.Join("','", material.Select(SqlText)) + "')";
                        using (var dba = Poly.PolyDB(fc.Key))
                        {
                            // This continue also skips the merging below, so a factory without a
                            // Poly database adds no rows even though its WH data was read.
                            if (dba == null)
                                continue;
                            using (var resultDto = dba.Query(sts))
                            {
                                planDbs = Apewer.Source.SourceUtility.Fill<MaterialQuotaDTO>(resultDto).ToList();


                                foreach (var item in cp)
                                {
                                    if (item.MaterialTypeIdName == "组件")
                                        continue;

                                    // Takes the first BOM row matching the work order (compared as
                                    // text) and the material code; a missing row leaves Quota at
                                    // 0.
                                    var set = (planDbs.Where(j => j.wo_code == item.Workorder.ToString() && j.mat_code == item.MaterialCode))
                                    .FirstOrDefault();
                                    item.Quota = set?.mat_require ?? 0;
                                }
                            }
                        }
                        
                        // Deferred query over the product groups only, evaluated again for each
                        // work order in the loop below.
                        var moduleGroups = cp.GroupBy(j => new { j.Workorder,j.MaterialTypeIdName})
                                    .OrderByDescending(x => x.Key.Workorder).Where(x=>x.Key.MaterialTypeIdName=="组件");

                        // Output rows are made only for material groups, in descending work order.
                        // A work order with products but no material rows yields no line.
                        foreach (var item in cp.GroupBy(j => new { j.Workorder,j.MaterialTypeIdName }).OrderByDescending(x=>x.Key.Workorder))
                        {
                            if (item.Key.MaterialTypeIdName == "组件")
                                continue;
                            var model=new ConsumptionPut();
                            model.Workorder = item.Key.Workorder;
                            model.MaterialTypeIdName = item.Key.MaterialTypeIdName;
                            // Max, not Sum: when several material codes share a type, the largest
                            // quota stands for the group.
                            model.Quota = item.Max(x=>x.Quota);
                            model.MainMonthTotalConsume = item.Sum(x => x.MainMonthTotalConsume);
                            model.AuxiliaryMonthTotalConsume = item.Sum(x => x.AuxiliaryMonthTotalConsume);
                            // Sums over no matching groups give 0. When a work order has several
                            // material types, each of its lines repeats the same product figures.
                            var ass = moduleGroups.Where(x => x.Key.Workorder == item.Key.Workorder);
                            model.ProductStorageMain = ass == null ? 0 : ass.Sum(x => x.Sum(a => a.ProductStorageMain));
                            model.ProductStorageAuxiliary = ass==null?0: ass.Sum(x => x.Sum(a => a.ProductStorageAuxiliary));
                            model.BtypeNumber = ass == null ? 0 : ass.Sum(x => x.Sum(a => a.BtypeNumber));
                            list.Add(model);
                        }
                    }
                }
            }

            // An empty result across all factories returns a message and saves no files.
            if (list.Count < 1)
            {
                return "无查询结果。";
            }
            // 文件名
            var fileName = "";
            // Only top-level factories (no ParentKey) add an alias, each wrapped in 【】 brackets.
            foreach (Factory item in factories)
            {
                if (!item.ParentKey.NotEmpty())
                {
                    fileName += "【" + item.Alias;
                    fileName += "】";
                }
            }
            // 时间
            if (input.StartTime.NotEmpty())
            {
                fileName += "【" + One.OneExtensions.Lucid(Apewer.ClockUtility.DateTime(input.StartTime), true, false, false, false) + "】";
            }
            // Capped at 50 characters, so a long name can be cut inside a bracket.
            if (fileName.Length > 50)
            {
                fileName = fileName.Substring(0, 50);
            }

            var json = Json.From(list);
            // The merged list is saved as JSON in addition to the workbook.
            SaveFile("table.json", Encoding.UTF8.GetBytes(json.ToString(false)));
            SaveFile("月度工单实时主材单耗及产品入库" + fileName + ".xlsx", GenXlsx(list), true);
            return null;
        }
        private byte[] GenXlsx(List<ConsumptionPut> list)
        {
            // The header style uses a solid fill and a bold 11-point font. Both styles have thin
            // borders on all sides and centered text.
            var book = new XSSFWorkbook();
            var cellStyle = book.CreateCellStyle();
            var titleStyle = book.CreateCellStyle();
            titleStyle.FillForegroundColor = 57;
            titleStyle.FillPattern = FillPattern.SolidForeground;
            var titleFont = (XSSFFont)book.CreateFont();
            titleFont.FontHeightInPoints = 11;
            titleFont.IsBold = true;
            titleStyle.SetFont(titleFont);
            titleStyle.BorderTop = BorderStyle.Thin;
            titleStyle.BorderBottom = BorderStyle.Thin;
            titleStyle.BorderLeft = BorderStyle.Thin;
            titleStyle.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            titleStyle.Alignment = HorizontalAlignment.Center;
            

            var sheet = book.CreateSheet("sheet1");
            string[] titles = new string[0];
            // Column order here must match the value order passed to AddCells for each data row.
            titles = new string[] {
                "月度工单号", "主材", "定额（主计量）","材料月度总耗（主）","材料月度总耗（辅）","产成品入库（主）","产成品入库（辅）","B类数量"
            };

            // Headers go on row 0; each AddCells call then adds one data row per merged line.
            var titleRow = sheet.CreateRow(0);
            for (int i = 0; i < titles.Length; i++)
            {
                var titleCell = titleRow.CreateCell(i);
                titleCell.SetCellValue(titles[i]);
                titleCell.CellStyle = titleStyle;
            }
            foreach (var item in list)
            {
                sheet.AddCells(new object[] { item.Workorder, item.MaterialTypeIdName, item.Quota, item.MainMonthTotalConsume, item.AuxiliaryMonthTotalConsume,
                     item.ProductStorageMain, item.ProductStorageAuxiliary,item.BtypeNumber },
                    cellStyle);
            }
            // The workbook is returned as bytes, and Execute stores them as the .xlsx file.
            return book.ToBytes();

        }
    }
}
