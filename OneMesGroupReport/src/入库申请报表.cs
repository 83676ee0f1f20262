/*
 * Builds the warehouse-entry application report: it reads a JSON filter from the task condition
 * and runs one SQL query per selected factory's warehouse database. Each query joins pallet rows
 * with their application rows, and the results from all factories are gathered into one list. That
 * list is saved as a JSON file and as an xlsx workbook whose name is assembled from the filter
 * values. The instance field `type` is set while the factories are queried and read later by
 * `GenerateXlsx`, so `Execute` must run first; when it is "ZR" the workbook gets two extra
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Apewer;
using Apewer.Source;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.MesGroup.Poly;

namespace One.MesGroup.Report
{
    [Template("入库申请报表")]
    public class 入库申请报表 : TemplateBase
    {
        /// <summary>
        /// Starts empty and becomes "ZR" as soon as any queried factory has that alias; nothing
        /// resets it inside Execute, so a single match switches the layout of the whole workbook.
        /// </summary>
        public string type = string.Empty;
        public override string Execute()
        {

            // Execute returns null on success and a user-facing message string otherwise; here a
            // request without a factory key stops before any database work.
            var condition = Apewer.Json.DeserializeObject<WhApplyRequest>(Task.Condition);
            if (string.IsNullOrEmpty(condition.factorykey))
            {
                return Lang.First(300674, "请先选择厂区");
            }

            var factorykey = condition.factorykey;
            var factoryList = Poly.GetFactoryByKeyString(factorykey);
            var whdatalist = new List<WhApplyData>();

            foreach (var info in factoryList)
            {
                if (info.Alias == "瞩日") type = "ZR";
                var where = string.Empty;
                // Splits the list on commas and quote characters, drops empty pieces and rebuilds
                // a quoted IN list, e.g. "P0405,P0103" becomes in ('P0405','P0103'); because
                // quotes act as separators, no quote can reach the SQL text.
                if (!string.IsNullOrEmpty(condition.wo))
                {
                    where += $" and a.workorder in ( '{string.Join("','", condition.wo.Split(new char[] { '\'', ',' }, StringSplitOptions.RemoveEmptyEntries))}')";
                }
                if (!string.IsNullOrEmpty(condition.productCode))
                {
                    where += $" and a.product_code in ( '{string.Join("','", condition.productCode.Split(new char[] { '\'', ',' }, StringSplitOptions.RemoveEmptyEntries))}') ";
                }

                // `_created` is compared as a numeric stamp, so each bound is parsed as a DateTime
                // and converted with Stamp(); either bound may be omitted.
                if (!string.IsNullOrEmpty(condition.begintime))
                {
                    where += $" and a._created >= {Convert.ToDateTime(condition.begintime).Stamp()} ";
                }

                if (!string.IsNullOrEmpty(condition.endtime))
                {
                    where += $" and a._created <= {Convert.ToDateTime(condition.endtime).Stamp()} ";
                }
                // Single quotes are doubled before the substring match, which runs against both
                // the nickname and the user name.
                if (!string.IsNullOrEmpty(condition.applyName))
                {
                    where += $" and (b.user_nick  like '%{condition.applyName.Replace("'", "''")}%' or b.userName like '%{condition.applyName.Replace("'", "''")}%' ) ";
                }

                if (!string.IsNullOrEmpty(condition.packNbr))
                {
                    where += $" and  a.pallet_nbr='{condition.packNbr.Replace("'", "''")}' ";
                }
                //入库报表
                var sql = @$" select '{info.Alias}' profile, a._created, ISNULL(b.user_nick, b.userName)  nickname,a.pallet_nbr,a.power_grade,a.current_grade,a.final_grade,a.pallet_qty,a.mod_spec_value,a.workorder,a.customerdesc,a.family_code,a.product_code
                                             from wh_pack_pallets a
											 left join 	wh_apply b on a.applyKey =b._key
											where  a._flag=1 and b._flag=1   {where}     ";
                // Factories with no warehouse database configured are skipped without any message.
                if (!info.WhDB.IsEmpty())
                {
                    using (var db = Poly.GetSource(info.WhDB).Connect())
                    using (var query = db.Query(sql))
                    {
                        // Rows are mapped by column name onto WhApplyData; the literal `profile`
                        // column carries the factory alias into every row.
                        var whlist = query.Fill<WhApplyData>();

                        whdatalist.Add(whlist);
                    }
                }
            }
            // Zero means no factory returned rows or none had a warehouse database.
            if (whdatalist.Count == 0)
            {
                return Lang.First(300637, "无数据");
            }

            //筛选报表名子
            var filename = "【" + Apewer.ClockUtility.DateTime(condition.begintime).Lucid() + "-" + Apewer.ClockUtility.DateTime(condition.endtime).Lucid() + "】";
            // The name already holds the time range; only top-level factories (no ParentKey) add
            // their alias in brackets, followed by each non-empty filter value.
            foreach (var item in factoryList)
            {
                if (!item.ParentKey.NotEmpty())
                {
                    filename += "【" + item.Alias;
                    filename += "】";
                }
            }
            if (condition.wo.NotEmpty())
            {
                filename += "【" + condition.wo + "】";
            }
            if (condition.productCode.NotEmpty())
            {
                filename += "【" + condition.productCode + "】";
            }
            if (condition.packNbr.NotEmpty())
            {
                filename += "【" + condition.packNbr + "】";
            }
            if (condition.applyName.NotEmpty())
            {
                filename += "【" + condition.applyName + "】";
            }

            // Caps the name at 50 characters by plain truncation, so a long name such as one with
            // many work orders can end inside a bracket pair.
            if (filename.Length > 50)
            {
                filename = filename.Substring(0, 50);
            }

            var excel = GenerateXlsx(whdatalist);
            // A raw JSON dump of the same rows is saved beside the workbook.
            SaveFile($"入库申请报表.json", Apewer.Json.From(whdatalist).ToString().Bytes());
            SaveFile($"{Lang.First(300548, "入库申请报表")}{filename}.xlsx", excel);
            return null;
        }


        /// <summary>
        /// 生成 Excel 文件字节
        /// </summary>
        private byte[] GenerateXlsx(List<WhApplyData> list)
        {
            // Both styles draw thin borders and center their text; only the header style adds a
            // solid fill and a bold 11-point font.
            var book = new XSSFWorkbook();

            var styleCommon = book.CreateCellStyle();

            var styleHeader = book.CreateCellStyle();
            styleHeader.FillForegroundColor = 57;
            styleHeader.FillPattern = FillPattern.SolidForeground;
            var font1 = (XSSFFont)book.CreateFont();
            font1.FontHeightInPoints = 11;
            font1.IsBold = true;
            styleHeader.SetFont(font1);
            styleHeader.BorderTop = BorderStyle.Thin;
            styleHeader.BorderBottom = BorderStyle.Thin;
            styleHeader.BorderLeft = BorderStyle.Thin;
            styleHeader.BorderRight = BorderStyle.Thin;

            styleCommon.BorderTop = BorderStyle.Thin;
            styleCommon.BorderBottom = BorderStyle.Thin;
            styleCommon.BorderLeft = BorderStyle.Thin;
            styleCommon.BorderRight = BorderStyle.Thin;
            styleCommon.Alignment = HorizontalAlignment.Center;
            styleHeader.Alignment = HorizontalAlignment.Center;

            var sheet = book.CreateSheet(Lang.First(300548, "入库申请报表"));

            string[] headers = new string[] { Lang.First(300008, "序号"), Lang.First(300009, "生产基地"), Lang.First(300680, "时间"), Lang.First(300697, "申请人"), Lang.First(300069, "托盘号"), Lang.First(300072, "功率档"), Lang.First(300073, "电流档位"), Lang.First(300076, "最终等级"), Lang.First(300699, "数量(单托块数)"), Lang.First(300173, "规格型号"), Lang.First(300003, "工单号"), Lang.First(300698, "产品系列") };
            // The ZR layout uses fixed header text and adds customer and product-name columns,
            // giving 14 columns instead of 12.
            if (this.type == "ZR")
            {
                headers = new string[] { "序号", "生产基地", "时间", "申请人", "托盘号", "功率档", "电流档位", "最终等级", "数量(单托块数)", "规格型号", "工单号", "客户名", "产品系列", "产品名称" };
            }
            var header = sheet.CreateRow(0);
            for (int i = 0; i < headers.Length; i++)
            {
                var cell = header.CreateCell(i);
                cell.SetCellValue(headers[i]);
                cell.CellStyle = styleHeader;
            }

            // Each row array puts a running 1-based sequence number first, followed by the fields
            // in the same order as the chosen header set.
            var index = 0;
            foreach (var item in list)
            {
                if (this.type == "ZR")
                {
                    sheet.AddCells(new object[] { ++index, item.profile,
                                   item.createTime, item.nickname,
                                   item.pallet_nbr, item.power_grade,
                                       item.current_grade, item.final_grade,
                                        item.pallet_qty, item.mod_spec_value, item.workorder, item.customerdesc, item.family_code, item.product_code }, styleCommon);

                }
                else
                    sheet.AddCells(new object[] { ++index, item.profile,
                                item.createTime, item.nickname,
                                item.pallet_nbr, item.power_grade,
                                    item.current_grade, item.final_grade,
                                     item.pallet_qty, item.mod_spec_value, item.workorder, item.product_code }, styleCommon);
            }

            return book.ToBytes();
        }
    }

    /// <summary>
    /// Deserialized from the task's JSON condition; all fields are strings, and only factorykey is
    /// required by Execute.
    /// </summary>
    [Serializable]
    public class WhApplyRequest
    {
        public string factorykey { get; set; } // 厂区标识 
        public string begintime { get; set; } // 开始时间 2023-08-03             
        public string endtime { get; set; }
        public string packNbr { get; set; } // 托盘号  FYQ21770011270 
        public string wo { get; set; } // 工单号 P0405,P0103 多个以,分割            
        public string applyName { get; set; }
        public string productCode { get; set; }
    }
    public class WhApplyData
    {
        public string profile { get; set; }
        /// <summary>
        /// Creation time kept as the numeric stamp the SQL filter compares against.
        /// </summary>
        public long _created { get; set; }
        /// <summary>
        /// Formatted text of `_created`, used for the time column in the workbook.
        /// </summary>
        public string createTime
        {
            get
            {
                return this._created.DateTime().Lucid(true, true, true);
            }
        }
        public string nickname { get; set; }
        public string pallet_nbr { get; set; }
        public string power_grade { get; set; }
        public string current_grade { get; set; }
        public string final_grade { get; set; }
        public string pallet_qty { get; set; }
        public string mod_spec_value { get; set; }
        public string workorder { get; set; }
        public string product_code { get; set; }
        public string customerdesc { get; set; }
        public string family_code { get; set; }

    }
}
