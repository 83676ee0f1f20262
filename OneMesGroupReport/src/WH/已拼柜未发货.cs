/*
 * Builds the "已拼柜未发货" report from a JSON query condition. For each selected factory it reads the
 * matching pallet and module rows from the factory's warehouse database, then fills in each
 * module's IV test values from a Poly database. The combined rows are saved as a JSON file and an
 * Excel workbook. The instance field type is set while scanning factories and later read by
 * GenXlsx to choose the column layout, so Execute must run its factory loop before GenXlsx is
 * called.
 */
namespace One.MesGroup.Report.WH
{
    using Apewer;
    using Apewer.Source;
    using One.MesFactory;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using One.MesGroup.Poly;

    /// <summary>
    /// Registers this class as a report template under the name "已拼柜未发货".
    /// </summary>
    [Template("已拼柜未发货")]
    public class 已拼柜未发货 : TemplateBase
    {
        /// <summary>
        /// Execute sets this to "ZR" when any processed factory has the alias "瞩日", and never
        /// clears it; GenXlsx then uses the 16-column layout instead of the 18-column one.
        /// </summary>
        public string type = "";

        /// <summary>
        /// Returns null when both files are saved; otherwise it returns a message string that
        /// explains why no report was produced.
        /// </summary>
        public override string Execute()
        {
            var input = Json.From(Task.Condition).Object<Input>(true);
            if (input is null) return "系统错误：查询条件无效。";
            if (input.Factories.IsEmpty()) return "没有指定厂区。";
            // 查询条件
            long begin = 0;
            // Each bound stays 0 when its input is empty, and that bound then adds no SQL filter.
            long end = 0;

            string condition = "";

            // Begin is inclusive and End is exclusive, both compared with pp.stock_in_stamp;
            // giving only Begin leaves the range open at the top.
            if (!input.Begin.IsEmpty())
            {
                begin = DateTime.Parse(input.Begin).Stamp();
                condition += $" and pp.stock_in_stamp >= {begin}";
            }
            if (!input.End.IsEmpty())
            {
                end = DateTime.Parse(input.End).Stamp();
                condition += $" and pp.stock_in_stamp < {end}";
            }
            // Customer, container and batch filters are substring LIKE matches; single quotes are
            // doubled so that input a'b becomes the literal 'a''b' inside the SQL.
            if (input.Customer.NotEmpty()) condition += "and pp.customerdesc like '%" + input.Customer.Replace("'", "''") + "%' ";
            if (input.ContainerNo.NotEmpty()) condition += "and con.code like '%" + input.ContainerNo.Replace("'", "''") + "%' ";
            if (input.BatchNo.NotEmpty()) condition += "and db.batch_no like '%" + input.BatchNo.Replace("'", "''") + "%'";

            var results = new List<Output>();
            // The factory list is fetched once and searched by Profile for each requested key.
            var factories = Poly.ListFactory();
            foreach (var factoryKey in input.Factories)
            {
                // 厂地列表中选择对应的Profile与数据库中一致的厂地信息，为了获得Alias
                var item = factories.Find(x => x.Profile == factoryKey);
                // Keys with no matching Profile are skipped silently, so an all-unknown selection
                // ends in "无记录。".
                if (item is null) continue;
                var factory = Poly.GetFactoryByKey(item.Key);
                if (!!factory && factory.Alias == "瞩日") type = "ZR";
                // Factories without a warehouse database contribute no rows.
                if (!!factory && !factory.WhDB.IsEmpty())
                {
                    // 仓库数据
                    Source whSource = Poly.GetSource(factory.WhDB);
                    if ((Record)whSource)
                    {
                        // Selects pallets with status 4 and left-joins combine, container,
                        // delivery batch and assembly status. The result is one row per module
                        // serial on the pallet. A pallet with no matching serial still appears
                        // once, with a null SerialNbr.
                        string sql = $@"SELECT '{factory.Alias}' as FactoryAlias,pp.pallet_nbr as PalletNbr,pp.stock_in_stamp as StockInStamp, pp.customerdesc as Customer, con.Code as ContainerNo, db.batch_no as BatchNo -- 查询条件基本信息
                ,db.ord_no as DeliveryOrderNo,pp.warehouse_name as WarehouseName,pp.location_name as LocationName -- 库位基本信息
                ,pp.workorder as WorkOrder, pp.ord_code as OrderNo, pp.power_grade as Power,pp.current_grade as [Current],pp.final_grade as FinalGrade,pp.pallet_qty as Number -- 托盘基本信息
                ,serial.serial_nbr as SerialNbr, serial.Module_Color as ModuleColor  -- 组件信息
                from wh_pack_pallets pp
                left join wh_combine comb on pp._key = comb.pallet_key and comb._flag = 1
                left join wh_container con on comb.container_key = con._key and con._flag = 1
                LEFT JOIN wh_delivery_batch db on db._key = con.batch_key and db._flag = 1
                left join wh_assembly_status serial on pp.pallet_nbr = serial.pallet_nbr and serial._flag = 1 
                where pp._flag =1 and pp.status = 4 -- 已监装
                {condition} ";

                        using (var mes = whSource.Connect())
                        {
                            var list = mes.Query<Output>(sql);
                            // ivList is a lazy ordered view, so IsEmpty, each HandleIVData loop
                            // and AddRange each enumerate it and re-run the sort.
                            var ivList = list.OrderBy(a => a.StockInStamp);
                            // Leaving here disposes the warehouse connection and moves on to the
                            // next factory without adding anything to results.
                            if (ivList.IsEmpty()) continue;

                            // Uses the factory's own Poly database when it converts to true;
                            // otherwise the else branch tries the Poly database of every listed
                            // factory.
                            Source polySource = Poly.GetSource(factory.PolyDB);
                            if (!!polySource)
                            {
                                using (var db = polySource.Connect())
                                {
                                    foreach (var item2 in ivList)
                                    {
                                        HandleIVData(item2, db);
                                    }
                                }
                            }
                            else
                            {
                                // In this fallback each source whose serial table has the module
                                // overwrites the IV values, so the last matching source in list
                                // order wins.
                                foreach (var item3 in factories)
                                {
                                    var source = Poly.GetSource(item3.PolyDB);
                                    if (!!source)
                                    {
                                        using (var db = source.Connect())
                                        {
                                            foreach (var item2 in ivList)
                                            {
                                                HandleIVData(item2, db);
                                            }
                                        }
                                    }
                                }
                            }
                            results.AddRange(ivList);
                        }
                    }
                }
            }

            // With no rows at all, no files are written.
            if (results.Count < 1) return "无记录。";
            // keyDesc becomes part of the workbook file name: the date range, then each factory
            // alias, then any text filters, each wrapped in 【】.
            var keyDesc = "【" + ClockUtility.DateTime(input.Begin).Lucid(true) + "-" + ClockUtility.DateTime(input.End).Lucid(true) + "】";
            foreach (var item in input.Factories)
            {
                // Looks the factory up by the input key itself, unlike the Profile search used for
                // the query loop.
                Factory factory = Poly.GetFactory(item);
                if (factory is null) continue;
                keyDesc += "【" + factory.Alias;
                keyDesc += "】";
            }
            if (input.Customer.NotEmpty()) keyDesc += "【" + input.Customer + "】";
            if (input.ContainerNo.NotEmpty()) keyDesc += "【" + input.ContainerNo + "】";
            if (input.BatchNo.NotEmpty()) keyDesc += "【" + input.BatchNo + "】";

            // The suffix is cut to 50 characters, which can drop a closing 】 or whole trailing
            // segments.
            if (keyDesc.Length > 50)
            {
                keyDesc = keyDesc.Substring(0, 50);
            }
            var json = Json.From(results, false);
            var bytes = GenXlsx(results);
            // The JSON file is saved before the workbook and always has a fixed name.
            SaveFile("已拼柜未发货.json", json.ToString().Bytes(), false);
            SaveFile("已拼柜未发货" + keyDesc + ".xlsx", bytes, true);
            return null;
        }
        /// <summary>
        /// Builds an in-memory XLSX with one bold, filled, bordered header row and one bordered,
        /// centered data row per Output, in list order.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            // 创建一个excel
            var workbook = new XSSFWorkbook();
            ICellStyle cellStyle = workbook.CreateCellStyle();
            ICellStyle cellStyle2 = workbook.CreateCellStyle();
            cellStyle2.FillForegroundColor = (short)57;
            cellStyle2.FillPattern = FillPattern.SolidForeground;
            XSSFFont font2 = (XSSFFont)workbook.CreateFont();
            font2.FontHeightInPoints = (double)11f;
            font2.IsBold = true;
            cellStyle2.SetFont(font2);
            cellStyle2.BorderTop = BorderStyle.Thin;
            cellStyle2.BorderBottom = BorderStyle.Thin;
            cellStyle2.BorderLeft = BorderStyle.Thin;
            cellStyle2.BorderRight = BorderStyle.Thin;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle2.Alignment = HorizontalAlignment.Center;

            var sheet = workbook.CreateSheet("sheet1");
            string[] headers = new string[] { };
            // The two layouts differ in count and order: the non-ZR one adds 入库时间 and 客户 and
            // places 测试日期时间 before 批次号. Each header array must stay aligned with its AddCells
            // object array below.
            if (type == "ZR")
            {
                headers = new string[] { "生产基地", "组件序列号", "托盘号", "柜号", "批次号", "测试日期时间", "功率", "电流档位", "VOC", "ISC", "Pmax", "VPM", "IPM", "FF", "最终等级", "色号" };
            }
            else
            {
                headers = new string[] { "生产基地", "组件序列号", "托盘号", "柜号", "测试日期时间", "批次号", "入库时间", "客户", "功率", "电流档位", "最终等级", "VOC", "ISC", "Pmax", "VPM", "IPM", "FF", "色号" };
            }

            var headerRow = sheet.CreateRow(0);
            for (var i = 0; i < headers.Length; i++)
            {
                var header = headerRow.CreateCell(i);
                header.SetCellValue(headers[i]);
                header.CellStyle = cellStyle2;
            }
            if (type == "ZR")
            {
                foreach (var item in list)
                {
                    // The object order here matches the ZR headers one to one.
                    sheet.AddCells(new object[] {
                          item.FactoryAlias
                        , item.SerialNbr
                        , item.PalletNbr
                        , item.ContainerNo
                        , item.BatchNo
                        , item.IvVisit
                        , item.Power
                        , item.Current
                        , item.VOC
                        , item.ISC
                        , item.Pmax
                        , item.VPM
                        , item.IPM
                        , item.FF
                        , item.FinalGrade
                        , item.ModuleColor }, cellStyle);
                }
            }
            else
            {
                foreach (var item in list)
                {
                    // The object order here matches the non-ZR headers; StockInTime supplies 入库时间.
                    sheet.AddCells(new object[] {
                          item.FactoryAlias
                        , item.SerialNbr
                        , item.PalletNbr
                        , item.ContainerNo
                        , item.IvVisit
                        , item.BatchNo
                        , item.StockInTime
                        , item.Customer
                        , item.Power
                        , item.Current
                        , item.FinalGrade
                        , item.VOC
                        , item.ISC
                        , item.Pmax
                        , item.VPM
                        , item.IPM
                        , item.FF
                        , item.ModuleColor }, cellStyle);
                }
            }
            return workbook.ToBytes();
        }
        /// <summary>
        /// Looks up the module in the Poly serial table and copies its IV test values onto the
        /// given row in place.
        /// </summary>
        private void HandleIVData(Output item, IDbClient dbClient)
        {
            // A null SerialNbr interpolates as an empty string, so the query searches for
            // serial_nbr = '' instead of failing.
            string ivSql = $@"select * from serial where serial_nbr = '{item.SerialNbr?.Replace("'", "''")}'";
            // 去polyDB读取组件测试数据
            var ivInfo = dbClient.Query<Serial>(ivSql).FirstOrDefault();
            // When no serial row is found, the IV fields keep their defaults: IvVisit stays null
            // and the numeric values stay 0.
            if (ivInfo.NotNull())
            {
                item.IvVisit = ivInfo.iv_visit?.Lucid(true, true, true);
                item.VOC = ivInfo.iv_voc;
                item.ISC = ivInfo.iv_isc;
                item.Pmax = ivInfo.iv_pmax;
                item.VPM = ivInfo.iv_vpm;
                item.IPM = ivInfo.iv_ipm;
                item.FF = ivInfo.iv_ff;
            }
        }

        /// <summary>
        /// Deserialized from Task.Condition; Factories holds Profile keys, and Begin and End are
        /// date strings parsed with DateTime.Parse.
        /// </summary>
        class Input
        {
            public string[] Factories { get; set; }
            public string Begin { get; set; }
            public string End { get; set; }
            public string Customer { get; set; }
            public string BatchNo { get; set; }
            public string ContainerNo { get; set; }
        }

        /// <summary>
        /// Properties are filled by column alias from the warehouse SQL; IvVisit and the six
        /// numeric IV values are filled afterwards by HandleIVData.
        /// </summary>
        class Output
        {
            public string FactoryAlias { get; set; }    // 生产基地
            public string SerialNbr { get; set; }       // 组件序列号
            public string PalletNbr { get; set; }       // 托盘号
            public string ContainerNo { get; set; } // 柜号
            public string BatchNo { get; set; }     // 批次号
            public string DeliveryOrderNo { get; set; } // 出货单号
            /// <summary>
            /// Timestamp value produced by Stamp(); values of 0 or less are shown as "-" by the two
            /// computed properties below.
            /// </summary>
            public long StockInStamp { get; set; }

            // 计算的
            public string StockInDate => StockInStamp > 0 ? StockInStamp.DateTime().Lucid(true) : "-";

            /// <summary>
            /// Full date-time text, used as the 入库时间 column in the non-ZR sheet.
            /// </summary>
            public string StockInTime => StockInStamp > 0 ? StockInStamp.DateTime().Lucid(true, true, true) : "-";

            public string WorkOrder { get; set; }      // 工单号
            public string OrderNo { get; set; }         // 订单号
            public string Customer { get; set; }        // 客户
            public string Power { get; set; }           // 功率档
            public string Current { get; set; }         // 电流档位
            public string FinalGrade { get; set; }      // 最终等级
            public string IvVisit { get; set; }     // 测试日期时间
            public double VOC { get; set; }
            public double ISC { get; set; }
            public double Pmax { get; set; }
            public double VPM { get; set; }
            public double IPM { get; set; }
            public double FF { get; set; }
            public string ModuleColor { get; set; } // 色号
        }
    }
}
