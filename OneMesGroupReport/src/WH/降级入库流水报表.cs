/*
 * Builds a report of warehouse application rows with status '2' for the selected factories.
 * Execute validates the condition and builds one filter on update time and optional final grades.
 * It keeps the factories whose key or profile was requested and runs the same query against each
 * factory's warehouse database. The rows are collected in a QueryResult, their update stamps are
 * turned into text, and the result is saved as JSON and as a workbook through GenXlsx.
 */
using Apewer.Source;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.WH
{
    /// <summary>
    /// 降级入库流水报表。
    /// </summary>
    [Template("降级入库流水报表")]
    public class 降级入库流水报表 : TemplateBase
    {
        /// <summary>
        /// Property names match the column aliases of the query, so the query results fill these
        /// properties by name.
        /// </summary>
        [Serializable]
        class OriginData
        {
            public string profile { get; set; }

            /// <summary>
            /// 基地名称
            /// </summary>
            public string factory_alias { get; set; }

            public string WMS申请单号 { get; set; }

            public string ERP单据号 { get; set; }

            public string 托盘号 { get; set; }

            public string 组件序列号 { get; set; }

            public string 组件EL等级 { get; set; }

            public string 组件外观等级 { get; set; }

            public string 组件最终等级 { get; set; }

            public string 料品号 { get; set; }

            public string 工单号 { get; set; }

            public string 仓库 { get; set; }

            public string 库位 { get; set; }

            /// <summary>
            /// This holds the raw _updated value from the query until Execute replaces it with
            /// formatted date text.
            /// </summary>
            public string 入库时间 { get; set; }


        }

        /// <summary>
        /// Wraps the detail rows; Execute serializes it inside a one-element list for table.json.
        /// </summary>
        class QueryResult
        {
            public List<OriginData> detailData { get; set; }


        }

        /// <summary>
        /// Every failure path returns a fixed message string; a null return means both files were
        /// saved.
        /// </summary>
        public override string Execute()
        {
            var input = Apewer.Json.From(Task.Condition).Object<降级入库流水报表.Input>();
            if (input == null)
            {
                return "查询条件无效。";
            }
            if (input.FactoryId == null || input.FactoryId.Length == 0)
            {
                return "生产基地不能为空。";
            }
            if (input.Begin.IsEmpty())
            {
                return "开始时间不能为空。";
            }
            if (input.End.IsEmpty())
            {
                return "结束时间不能为空。";
            }
            // The filter is built once and reused for every factory. Each part starts with "and"
            // because it follows the fixed where clause of the query.
            var factoryWhere = string.Empty;
            var factories = Poly.ListFactory();
            if (input.FactoryId.NotEmpty())
            {
                var inputf = Apewer.TextUtility.Distinct(input.FactoryId);
                if (input.Begin.NotEmpty())
                {
                    // Both bounds are inclusive. Begin and End go through Convert.ToDateTime, so
                    // text it cannot parse throws a FormatException.
                    factoryWhere += $"  and a._updated >= {Convert.ToDateTime(input.Begin).Stamp()} ";
                }
                if (input.End.NotEmpty())
                {
                    factoryWhere += $"  and a._updated <= {Convert.ToDateTime(input.End).Stamp()} ";
                }
                if (input.FinalGrade != null && input.FinalGrade.Length>0)
                {
                    // Each grade becomes a quoted literal with its single quotes doubled. A null
                    // or empty grade list adds no filter.
                    factoryWhere += $"  and c.final_grade in ('{ string.Join("','", input.FinalGrade.Select(x => x == null ? x : x.Replace("'", "''"))) }') ";
                }
                // A requested value can be either a factory key or a profile. For example, ["A"]
                // keeps every factory whose Key or Profile is "A".
                factories = factories.Where(x => inputf.Contains(x.Key) || inputf.Contains(x.Profile)).ToArray();
            }
            var result = new 降级入库流水报表.QueryResult();
            result.detailData = new List<降级入库流水报表.OriginData>();
            Poly.ListFactory();
            foreach (var item in factories)
            {
                // The factory alias is embedded as a literal so that every row carries its
                // factory's name.
                var sql = $@"
                    SELECT  '{ item.Alias }'as factory_alias,a.applyId as WMS申请单号,a.nccStorageInCode as ERP单据号,b.pallet_nbr as 托盘号,c.serial_nbr as 组件序列号
                    ,c.el_grade as 组件EL等级,c.exterior_grade as 组件外观等级,c.final_grade as 组件最终等级
                    ,b.product_code as 料品号,b.workorder as 工单号,b.warehouse_name as 仓库,b.location_name as 库位,a._updated as 入库时间
                    from wh_apply a
                    left join wh_pack_pallets b
                    on a.applyid = b.applyId
                    left join wh_assembly_status c
                    on b._key = c.pallet_key
                    left join rm_material d
                    on b.product_code = d.Code
                    where a.status = '2' and a._flag ='1' and b._flag='1' {factoryWhere}";
                using (var poly = Poly.WhDB(item.Key))
                {
                    // A factory with no warehouse connection is skipped.
                    if (poly != null)
                    {
                        using (var query = poly.Query(sql))
                        {
                            // A failed query throws and aborts the whole report.
                            if (!query.Success) throw new SqlException(query);
                            // Continuing from inside the using blocks still disposes the query and
                            // the connection before the next factory.
                            if (query.Rows < 1) continue;

                            var temp = query.Fill<降级入库流水报表.OriginData>();
                            foreach (var t in temp)
                            {
                                t.入库时间 = Apewer.ClockUtility.DateTime(t.入库时间).Lucid(true, true, true, false);
                            }
                            // Sorting happens per factory on the formatted time text, so rows stay
                            // grouped in factory order.
                            result.detailData.AddRange(temp.OrderByDescending(x => x.入库时间));
                        }
                    }
                }
            }
            if (result.detailData.IsEmpty()) { return "无查询结果。"; }

            #region 文件名
            // The file name uses today's date, not the queried range. Only factories with an empty
            // ParentKey add their alias.
            var name = $"【{ DateTime.Now.Lucid(true, false, false, false) }】";
            foreach (var item in factories)
            {
                if (item.ParentKey.IsEmpty())
                {
                    name += $"【{item.Alias}";
                    name += $"】";
                }
            }
            #endregion

            var json = Apewer.Json.From(new List<QueryResult>() { result });
            this.SaveFile("table.json", json.ToString(false).Bytes(), false);
            SaveFile("降级入库流水报表" + name + ".xlsx", this.GenXlsx(result), true);
            return null;
        }

        private byte[] GenXlsx(QueryResult result)
        {
            var wb = new XSSFWorkbook();
            var cs_text = wb.CreateCellStyle();
            var cs_head = wb.CreateCellStyle();
            cs_head.FillForegroundColor = HSSFColor.SeaGreen.Index;
            cs_head.FillPattern = FillPattern.SolidForeground;
            var cs_font = (XSSFFont)wb.CreateFont();
            cs_font.FontHeightInPoints = 11;
            cs_font.IsBold = true;
            cs_head.SetFont(cs_font);

            cs_head.BorderTop = BorderStyle.Thin;
            cs_head.BorderBottom = BorderStyle.Thin;
            cs_head.BorderLeft = BorderStyle.Thin;
            cs_head.BorderRight = BorderStyle.Thin;
            cs_text.BorderTop = BorderStyle.Thin;
            cs_text.BorderBottom = BorderStyle.Thin;
            cs_text.BorderLeft = BorderStyle.Thin;
            cs_text.BorderRight = BorderStyle.Thin;
            cs_text.Alignment = HorizontalAlignment.Center;
            cs_head.Alignment = HorizontalAlignment.Center;
            // The sheet has the same header style and border style as the data cells.
            var sheet = wb.CreateSheet("降级入库流水");
            var titles = new string[0];
            // The titles match the values at 594 by position, so any column change must be made in
            // both lists at the same index.
            titles = new string[]
            {
                "基地",
                "WMS申请单号",
                "ERP单据号",
                "托盘号",
                "组件序列号",
                "组件EL等级",
                "组件外观等级",
                "组件最终等级",
                "料品号",
                "工单号",
                "仓库",
                "库位",
                "入库时间"
            };
            var row = sheet.CreateRow(0);
            for (var n = 0; n < titles.Length; n++)
            {
                var cell = row.CreateCell(n);
                cell.SetCellValue(titles[n]);
                cell.CellStyle = cs_head;
            }
            foreach (var item in result.detailData)
            {
                sheet.AddCells(new object[]
                {
                    item.factory_alias,
                    item.WMS申请单号,
                    item.ERP单据号,
                    item.托盘号,
                    item.组件序列号,
                    item.组件EL等级,
                    item.组件外观等级,
                    item.组件最终等级,
                    item.料品号,
                    item.工单号,
                    item.仓库,
                    item.库位,
                    item.入库时间,
                }, cs_text);
            }
            return wb.ToBytes();
        }

        /// <summary>
        /// FactoryId entries can be factory keys or profiles; the other fields are optional
        /// filters.
        /// </summary>
        [Serializable]
        class Input
        {
            /// <summary>
            /// Must have at least one entry, or Execute returns an error message.
            /// </summary>
            public string[] FactoryId { get; set; }

            public string Begin { get; set; }

            public string End { get; set; }

            /// <summary>
            /// Optional list of final grades to keep.
            /// </summary>
            public string[] FinalGrade { get; set; }

        }
    }
}
