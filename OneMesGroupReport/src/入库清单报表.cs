/*
 * Builds a warehouse stock-in report of pallets, each carrying its modules, across the requested
 * factories, and saves it as JSON and as an xlsx sheet. Execute builds one WHERE fragment from the
 * optional filters in the request. It runs a pallet summary query and a module query with that
 * fragment against each factory's WhDB, then attaches the modules to their pallets. The instance
 * field type is set while looping over factories and later read by GenerateXlsx to choose a wider
 * column layout. The output file name is assembled from the time range, top-level factory aliases
 * and filters, then capped at 50 characters.
 */
using One.MesFactory;
using One.MesGroup.Poly;
using System;

using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using NPOI.SS.UserModel;

namespace One.MesGroup.Report
{
    [Template("入库清单报表")]
    public class 入库清单报表 : TemplateBase
    {
        /// <summary>
        /// Set to "ZR" by Execute when a factory alias matches and read by GenerateXlsx; nothing in
        /// Execute clears it, so if any queried factory matches, every row in the sheet uses the ZR
        /// layout.
        /// </summary>
        public string type = string.Empty;
        public override string Execute()
        {
            var requestData = Apewer.Json.DeserializeObject<WhPalletDetailRequest>(Task.Condition);
            // Unlike the EL report, an empty factory key is rejected rather than expanded to all
            // factories.
            if (string.IsNullOrEmpty(requestData.factorykey))
            {
                return "请先选择厂区";
            }
            var factorykey = requestData.factorykey;

            var factories = Poly.GetFactoryByKeyString(factorykey);
            List<PalletInfo> list = new List<PalletInfo>();
            foreach (var factory in factories)
            {
                if (factory.Alias == "瞩日")
                {
                    type = "ZR";
                }
                // The fragment is rebuilt for each factory from the same request and is shared by
                // both queries below, which each alias wh_pack_pallets as a.
                var where = string.Empty;
                if (!string.IsNullOrEmpty(requestData.saleOrder))
                {
                    where += " and a.ord_code like '%" + requestData.saleOrder.Replace("'", "''") + "%'  ";
                }
                // Both time bounds are inclusive and compare stock_in_stamp against the stamp of
                // the parsed date; a string that does not parse as a date makes Convert.ToDateTime
                // throw.
                if (!string.IsNullOrEmpty(requestData.begintime))
                {
                    where += @" and a.stock_in_stamp >= " + Convert.ToDateTime(requestData.begintime).Stamp().ToString() + " ";
                }
                if (!string.IsNullOrEmpty(requestData.endtime))
                {
                    where += @" and a.stock_in_stamp <= " + Convert.ToDateTime(requestData.endtime).Stamp().ToString() + " ";
                }
                // The text filters match substrings through like '%value%', with single quotes
                // doubled so the value stays inside its literal.
                if (!string.IsNullOrEmpty(requestData.customerName))
                {
                    where += @" and a.customerdesc like '%" + requestData.customerName.Replace("'", "''") + "%' ";
                }
                if (!string.IsNullOrEmpty(requestData.packNbr))
                {
                    where += " and a.pallet_nbr like '%" + requestData.packNbr.Replace("'", "''") + "%'  ";
                }
                // Returns one row per pallet group, with the factory alias as a literal profile
                // column and count(1) as pallet_qty, the number of wh_assembly_status rows in that
                // group, shown in the sheet as the block count.
                var whSqlStr = @" select '" + factory.Alias?.Replace("'", "''") + @"' profile, a.pallet_nbr,a.mod_spec_value,a.product_code,a.customerdesc,a.power_grade,a.current_grade, c.code containerCode,a.ord_code,was.ex_workorder as workorder,a.final_grade,a.pack_date,a.stock_in_stamp,a.warehouse_name,a.location_name,a.mod_color,a.product_desc,a.family_code,a.status,was.applyId ,count(1) as pallet_qty
                                        from wh_assembly_status was 
                                        left join wh_pack_pallets a on a.pallet_nbr = was.pallet_nbr
                                        left join wh_apply d on d._key = a.applyKey and was.applyId = d.applyId
                                        left join wh_combine b on a._key = b.pallet_key and b._flag=1
                                        left join wh_container c on b.container_key = c._key and c._flag=1
                                        where a._flag=1  and d._flag=1   " + where + @" 
                                        GROUP BY a.pallet_nbr,a.mod_spec_value,a.product_code,a.customerdesc,a.power_grade,a.current_grade, c.code,a.ord_code,was.ex_workorder,a.final_grade,a.pack_date,a.stock_in_stamp,a.warehouse_name,a.location_name,a.mod_color ,a.product_desc,a.family_code,a.status,was.applyId    ";
                // Fetches the module rows for the same filtered pallets; pack_seq is aliased to
                // packseq and ex_workorder to workorder so they map onto AssemblyList.
                var assemblysql = @" select  b.serial_nbr,b.applyId,b.pallet_nbr,b.power_grade,b.current_grade,b.final_grade,b.pack_seq packseq,b.ex_workorder as workorder
                                        from wh_pack_pallets a
                                        left join wh_apply d on d._key = a.applyKey 
                                        left join wh_assembly_status b on a.pallet_nbr = b.pallet_nbr and a.applyId=b.applyId
                                        where a._flag=1  and d._flag=1  " + where + @"     ";
                // A factory without a warehouse data source is skipped and adds no rows.
                if (!factory.WhDB.IsEmpty())
                {
                    using (var conn = Poly.GetSource(factory.WhDB).Connect())
                    {
                        // Sorting newest stock-in first happens per factory, so the combined list
                        // is grouped by factory and sorted only within each group.
                        var plist = conn.Query<PalletInfo>(whSqlStr).OrderByDescending(s => s.stock_in_stamp).ToList();
                        var alist = conn.Query<AssemblyList>(assemblysql).ToList();
                       
                        foreach (var data in plist) 
                        {
                            // A module belongs to a pallet only when applyId, pallet_nbr and
                            // workorder all match; each match list is ordered by packseq. Modules
                            // matching no pallet are dropped.
                            data.assemblyList = alist.FindAll(s => (s.applyId == data.applyId && s.pallet_nbr == data.pallet_nbr && s.workorder == data.workorder)).OrderBy(s=>s.packseq).ToList();
                        }
                        list.AddRange(plist);

                    }
                }
            }
            if (list.Count == 0)
                return "无数据";
            // The name starts with 【begin-end】, built from the two request times even when one of
            // them was left empty.
            var filename = "【" + Apewer.ClockUtility.DateTime(requestData.begintime).Lucid(true) + "-" + Apewer.ClockUtility.DateTime(requestData.endtime).Lucid(true) + "】";
            foreach (var factory in factories)
            {
                // Only factories with an empty ParentKey add their alias to the name.
                if (!factory.ParentKey.NotEmpty())
                {
                    filename += "【" + factory.Alias;
                    filename += "】";
                }
            }
            if (requestData.saleOrder.NotEmpty())
            {
                filename += "【" + requestData.saleOrder + "】";
            }
            if(requestData.customerName.NotEmpty())
            {
                filename += "【" + requestData.customerName + "】";
            }
            if (requestData.packNbr.NotEmpty())
            {
                filename += "【" + requestData.packNbr + "】";
            }
            // Cut to the first 50 characters, so a long name can lose its closing bracket or end
            // partway through a filter value.
            if (filename.Length > 50)
            {
                filename = filename.Substring(0, 50);
            }
            // The JSON keeps each pallet's module list; the workbook below shows pallet rows only.
            SaveFile(@"入库清单报表.json", ((Apewer.Json.From(list)).ToString()).Bytes());
            SaveFile("入库清单报表" + filename + ".xlsx", GenerateXlsx(list)); //excel文件
            return null;
        }
        /// <summary>
        /// Builds a one-sheet xlsx with a styled header row and one bordered, centered row per
        /// pallet, numbered from 1 in list order.
        /// </summary>
        private byte[] GenerateXlsx(List<PalletInfo> list)
        {
            var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var cellStyle = wb.CreateCellStyle(); //内容样式
            var cellHeaderStyle = wb.CreateCellStyle(); //表头样式
            cellHeaderStyle.FillForegroundColor = 57;
            cellHeaderStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var font = (NPOI.XSSF.UserModel.XSSFFont)wb.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            cellHeaderStyle.SetFont(font);
            cellHeaderStyle.BorderTop = BorderStyle.Thin;
            cellHeaderStyle.BorderBottom = BorderStyle.Thin;
            cellHeaderStyle.BorderLeft = BorderStyle.Thin;
            cellHeaderStyle.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellHeaderStyle.Alignment = HorizontalAlignment.Center;
            var sheet1 = wb.CreateSheet("组件跟踪报表");

            //header
            string[] headers = {
                "序号","生产基地", "箱号", "规格型号","产品系列", "客户", "功率", "块数",
                "档位","柜号", "销售订单号","工单号","组件等级","包装日期","入库日期","仓库","库位号","状态","申请单号"};
            // The ZR layout has 21 columns instead of 19; it replaces 产品系列's product_code with
            // family_code and inserts product name and cell color.
            if (type == "ZR")
            {
                headers = new string[] { "序号", "生产基地", "箱号", "规格型号", "产品系列", "产品名称", "电池片颜色", "客户", "功率", "块数",
                "档位","柜号", "销售订单号","工单号","组件等级","包装日期","入库日期","仓库","库位号","状态","申请单号"};
            }
            var ssheaderRow = sheet1.CreateRow(0);
            for (int i = 0; i < headers.Length; ++i)
            {
                var cellh = ssheaderRow.CreateCell(i);
                cellh.SetCellValue(headers[i]);
                cellh.CellStyle = cellHeaderStyle;
            }
            // Incremented before use, so the first pallet is numbered 1.
            int ixh = 0;//序号
            foreach (var row in list)
            {
                // The ZR value array has 21 entries, one per header, showing family_code,
                // product_desc and mod_color.
                if (type == "ZR")
                {
                    sheet1.AddCells(new object[] { ++ixh,row.profile,row.pallet_nbr, row.mod_spec_value,row.family_code,row.product_desc,row.mod_color
                    ,row.customerdesc,row.power_grade,row.pallet_qty,row.current_grade
                    ,row.containerCode,row.ord_code,row.workorder,row.final_grade
                    ,row.pack_date,row.instock_time,row.warehouse_name,row.location_name,row.statusdes,row.applyId }, cellStyle);
                }
                else {
                    // Standard layout: 19 values matching the 19 default headers, with
                    // product_code under 产品系列.
                    sheet1.AddCells(new object[] { ++ixh, row.profile, row.pallet_nbr, row.mod_spec_value,row.product_code
                    ,row.customerdesc,row.power_grade,row.pallet_qty,row.current_grade
                    ,row.containerCode,row.ord_code,row.workorder,row.final_grade
                    ,row.pack_date,row.instock_time,row.warehouse_name,row.location_name,row.statusdes,row.applyId }, cellStyle);
                }
            }
            return wb.ToBytes();
        }
    }

    /// <summary>
    /// Filter fields read from Task.Condition; only factorykey is required, and empty strings
    /// switch the other filters off.
    /// </summary>
    public class WhPalletDetailRequest
    {
        public string factorykey { get; set; }
        public string begintime { get; set; }
        public string endtime { get; set; }
        public string packNbr { get; set; }
        public string saleOrder { get; set; }
        public string customerName { get; set; }
    }

    /// <summary>
    /// One pallet summary row from the warehouse query, plus its modules; the constructor sets
    /// assemblyList so a pallet with no matching modules serializes an empty list instead of null.
    /// </summary>
    public class PalletInfo
    {
        public PalletInfo()
        {
            assemblyList = new List<AssemblyList>();
        }
        public string profile { get; set; } 
        public string applyId { get; set; }
        public string pallet_nbr { get; set; }
        public string mod_spec_value { get; set; }
        public string product_code { get; set; }
        public string customerdesc { get; set; }
        public string power_grade { get; set; }
        public string pallet_qty { get; set; }
        public string current_grade { get; set; }
        public string containerCode { get; set; }
        public string ord_code { get; set; }
        public string workorder { get; set; }
        public string final_grade { get; set; }
        public string pack_date { get; set; }
        /// <summary>
        /// Filled from the query and used for sorting; the sheet shows the derived instock_time
        /// instead.
        /// </summary>
        public long stock_in_stamp { get; set; }
        public string instock_time => stock_in_stamp.DateTime().Lucid();
        public string warehouse_name { get; set; }
        public string location_name { get; set; }
        public string status { get; set; }
        public string mod_color { get; set; }
        public string product_desc { get; set; }
        public string family_code { get; set; }
        /// <summary>
        /// Converts the raw status code to its display text for the sheet.
        /// </summary>
        public string statusdes { get { return changeStatus(status); } }
        public List<AssemblyList> assemblyList { get; set; }
        /// <summary>
        /// Maps known status codes to Chinese labels; null or any other code falls through every
        /// case and yields an empty string.
        /// </summary>
        private static string changeStatus(string s)
        {
            string result = string.Empty;
            switch (s)
            {
                case "-2":
                    result = "线边仓已领出";
                    break;
                case "-1":
                    result = "退库回线边仓";
                    break;
                case "0":
                    result = "申请入库";
                    break;
                case "1":
                    result = "开始入库";
                    break;
                case "2":
                    result = "已入库";
                    break;
                case "3":
                    result = "已拼入发货批次";
                    break;
                case "4":
                    result = "已监装拼柜";
                    break;
                case "9":
                    result = "已出货";
                    break;
                case "21":
                    result = "跨区域移库申请中";
                    break;
                case "22":
                    result = "跨区域移库收货完成";
                    break;
            }
            return result;
        }
    }
    /// <summary>
    /// One module row from the module query; applyId, pallet_nbr and workorder are the keys used to
    /// link it to its PalletInfo, and packseq sets its order in the list.
    /// </summary>
    public class AssemblyList
    {
        public string applyId { get; set; }
        public string pallet_nbr { get; set; }
        public string serial_nbr { get; set; }
        public string power_grade { get; set; }
        public string current_grade { get; set; }
        public string final_grade { get; set; }
        public long packseq { get; set; }
        public string workorder { get; set; }
    }

}
