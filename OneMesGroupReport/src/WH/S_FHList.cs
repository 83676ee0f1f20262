/*
 * Builds a shipping report across one or more factories. Execute parses the JSON query conditions
 * and queries each selected factory's warehouse database for modules shipped in containers. It
 * then copies each row's IV measurements from a serial table in a cell database, and saves all
 * rows as JSON and as an xlsx workbook. Rows from every factory go into one shared list, so the IV
 * step run for a later factory also revisits earlier factories' rows. GenXlsx chooses its column
 * layout from the type field, which Execute sets while walking the factories, so GenXlsx must run
 * after that loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesGroup.Poly;
using One.Excel;

namespace One.MesGroup.Report.WH
{

[Template("发货数据报表")]
public class 发货数据报表 : TemplateBase
{
    /// <summary>
    /// Execute sets this to "ZR" when any processed factory has the matching alias and never clears
    /// it, so one such factory switches the whole workbook to the ZR column layout.
    /// </summary>
    public string type = "";// type=ZR 标记特定厂区，导出字段需特别指定

    /// <summary>
    /// Returns a message text when no file is produced, and null after both files are saved.
    /// </summary>
    public override string Execute()
    {

        // A null result means the condition JSON could not be mapped, and the report stops with an
        // error text before touching any database.
        var input = Task.Condition.Json().Object<FHParams>();
        if (input == null)
        {
            return "系统错误：查询条件无效。";
        }
        if (input.Factories.IsEmpty())
        {
            return "没有指定厂区。";
        }

        // Rows from every factory are appended here in factory order, and the IV enrichment below
        // writes into these same objects.
        List<Output> list = new List<Output>();

        // 需要根据厂区，连接到不同的数据库，读取对应的数据，汇总，导出
        // 不知道厂区，需要连接到母数据库，读取配置信息
        Factory[] factories = Poly.ListFactory();

        // Factories are looked up by profile here; one that is not found or has no WhDB setting is
        // skipped silently.
        foreach (string k in input.Factories)
        {
            Factory factory = Poly.GetFactoryByProfile(k);
            if (factory && !factory.WhDB.IsEmpty())
            {
                if(factory.Alias =="瞩日")
                {
                    type = "ZR";
                }

                Source source = Poly.GetSource(factory.WhDB);
                if (source)
                {
                    #region 组织查询条件
                    // Each filter appends an " and ..." clause after the fixed conditions of the
                    // query. Text values pass through Escape, which doubles single quotes so the
                    // value stays inside its SQL string literal.
                    string where = string.Empty;

                    // Begin and End are inclusive bounds on a._created, compared with the Stamp()
                    // value of the parsed date. Convert.ToDateTime throws on text it cannot parse,
                    // and that exception leaves Execute.
                    if (input.Begin.NotEmpty())
                        where += string.Format("  and a._created >= {0} ", Convert.ToDateTime(input.Begin).Stamp());
                    if (input.End.NotEmpty())
                        where += string.Format("  and a._created <= {0} ", Convert.ToDateTime(input.End).Stamp());
                    // The customer filter matches as a substring against either the description or
                    // the code.
                    if (input.Customer.NotEmpty())
                        where += "  and (d.customerdesc like '%" + Escape(input.Customer) + "%' or d.customer like '%" + Escape(input.Customer) + "%')";
                    if (input.BatchNo.NotEmpty())
                        where += "  and f.batch_no = '" + Escape(input.BatchNo) + "'";
                    if (input.ContainerNo.NotEmpty())
                        where += " and b.code =  '" + Escape(input.ContainerNo) + "'";
                    if (input.PalletNo.NotEmpty())
                        where += " and d.pallet_nbr =  '" + Escape(input.PalletNo) + "'";
                    if (input.SerialList.NotEmpty())
                    {
                        // One serial per line: "A\nB" becomes "A','B", giving in ('A','B'). Only
                        // line feeds split the list, so a carriage return stays part of a serial.
                        string serialList= Escape(input.SerialList).Replace("\n","','") ;
                        where += " and e.serial_nbr in ( '"+ serialList + "')";
                    }
                    #endregion
                    #region  组织sql   包装报表
                    // Selects containers whose model log shows the 柜设置状态 action with status 3,
                    // joined through combine and pallet records to each module's assembly status.
                    // Only container status 3 and pallet status 9 qualify, and the factory alias
                    // is written into every row as a literal column.
                    string sql = $@"
                    select '{factory.Alias}' as factoryAlias,
                    e.serial_nbr,
                    e.workorder,
                    e.product_code,
                    d.pallet_nbr,
                    b.code as container_nbr,
                    e.last_update,
                    e.power_grade,
                    e.current_grade,
                    e.final_grade,
                    d.customer,
                    d.customerdesc,
                    e.Module_Color as module_color,
                    a._created as createTime
                    FROM wh_container b
                    inner join wh_model_log a on b.code = a._head
                    left join wh_combine c on c.container_key = b._key and c._flag = 1
                    left join wh_pack_pallets d on d._key = c.pallet_key and d._flag = 1
                    left join wh_assembly_status e on e.pallet_key = d._key
                    left join wh_delivery_batch f on b.batch_key = f._key
                    where a._model='container' and a._action ='柜设置状态' and a._status=3
                    and b.status = 3 and d.status = 9
                    {where} " ;

                    #endregion
                    List<string> serial_list = new List<string>();
                    using (IDbClient client = source.Connect())
                    {
                        // Sorting is per factory on the createTime text, so the combined list
                        // stays grouped by factory rather than sorted overall.
                        var result = client.Query<Output>(sql).OrderBy(a => a.createTime);
                        // When this factory has no rows, continue moves to the next factory and
                        // skips this factory's IV lookup.
                        if (result.IsEmpty()) continue;

                        list.AddRange(result);
                        foreach (Output os in result)
                        {
                            serial_list.Add(os.serial_nbr);
                        }
                    }

                    //再到电池库，筛选IV信息
                    Source source2 = Poly.GetSource(factory.PolyDB);
                    // Fallback when the factory's own PolyDB gives no usable source: every
                    // factory's PolyDB is tried in turn. A later database with a match overwrites
                    // IV values written by an earlier one.
                    if (!source2)
                    {
                        foreach (Factory ff in factories)
                        {
                            Source source3 = Poly.GetSource(ff.PolyDB);
                            if (source3)
                            {
                                using (IDbClient client = source3.Connect())
                                {
                                    foreach (Output output in list)
                                    {
                                        // One query runs per row, with the escaped serial number
                                        // embedded as a literal.
                                        string sql2 =
@"select serial_nbr,iv_area_desc,iv_line_desc,iv_wks_desc,iv_visit,iv_pmax,iv_voc,iv_isc,iv_vpm,iv_ipm,iv_ff,iv_eff,iv_rs,iv_rsh,iv_sun_ref,iv_std_isc,iv_surf_temp
                                                from serial where serial_nbr='" + Escape(output.serial_nbr) + "'";
                                        var result = client.Query<SerialIV>(sql2).ToList();
                                        // A row with no match keeps its IV fields unchanged, and
                                        // when several rows match only the first is copied.
                                        if (result.Count > 0)
                                        {
                                            output.iv_area_desc = result[0].iv_area_desc;
                                            output.iv_line_desc = result[0].iv_line_desc;
                                            output.iv_wks_desc = result[0].iv_wks_desc;
                                            output.iv_visit = result[0].iv_visit;

                                            output.iv_pmax = result[0].iv_pmax;
                                            output.iv_voc = result[0].iv_voc;
                                            output.iv_isc = result[0].iv_isc;
                                            output.iv_ipm = result[0].iv_ipm;
                                            output.iv_ff = result[0].iv_ff;
                                            output.iv_eff = result[0].iv_eff;
                                            output.iv_rs = result[0].iv_rs;
                                            output.iv_rsh = result[0].iv_rsh;
                                            output.iv_sun_ref = result[0].iv_sun_ref;
                                            output.iv_std_isc = result[0].iv_std_isc;
                                            output.iv_surf_temp = result[0].iv_surf_temp;
                                        }
                                    }
                                }
                            }


                        }
                    }
                    else
                    {
                        // Normal path: IV values come from the factory's own PolyDB for every row
                        // collected so far, not only this factory's rows.
                        using (IDbClient client =source2.Connect())
                        {
                            foreach (Output output in list)
                            {
                                string sql2 =
@"select serial_nbr,iv_area_desc,iv_line_desc,iv_wks_desc,iv_visit,iv_pmax,iv_voc,iv_isc,iv_vpm,iv_ipm,iv_ff,iv_eff,iv_rs,iv_rsh,iv_sun_ref,iv_std_isc,iv_surf_temp
                                                from serial where serial_nbr='" + Escape(output.serial_nbr) + "'";
                                var result = client.Query<SerialIV>(sql2).ToList();
                                if (result.Count > 0)
                                {
                                    output.iv_area_desc = result[0].iv_area_desc;
                                    output.iv_line_desc = result[0].iv_line_desc;
                                    output.iv_wks_desc = result[0].iv_wks_desc;
                                    output.iv_visit = result[0].iv_visit;

                                    output.iv_pmax = result[0].iv_pmax;
                                    output.iv_voc = result[0].iv_voc;
                                    output.iv_isc = result[0].iv_isc;
                                    output.iv_ipm = result[0].iv_ipm;
                                    output.iv_ff = result[0].iv_ff;
                                    output.iv_eff = result[0].iv_eff;
                                    output.iv_rs = result[0].iv_rs;
                                    output.iv_rsh = result[0].iv_rsh;
                                    output.iv_sun_ref = result[0].iv_sun_ref;
                                    output.iv_std_isc = result[0].iv_std_isc;
                                    output.iv_surf_temp = result[0].iv_surf_temp;
                                }
                            }
                        }

                    }

                }
            }
        }
        // If no factory returned rows, a message is returned and no file is saved.
        if (list.Count < 1)
        {
            return "无记录。";
        }
        //文件名
        string file_name = "【" + ClockUtility.DateTime(input.Begin).Lucid(true, false, false, false) + "-" + ClockUtility.DateTime(input.End).Lucid(true, false, false, false) + "】";
        // The file name records the date range, each selected factory's alias and the filters
        // used, each in 【】. Factories here are looked up with GetFactory, and one that is not
        // found adds nothing.
        foreach (string k in input.Factories)
        {
            Factory factory = Poly.GetFactory(k);
            if (factory == null) continue;
            file_name += "【" + factory.Alias;
            file_name += "】";
        }
        if (input.Customer.NotEmpty())
        {
            file_name += "【" + input.Customer + "】";
        }
        if (input.BatchNo.NotEmpty())
        {
            file_name += "【" + input.BatchNo + "】";
        }
        if (input.ContainerNo.NotEmpty())
        {
            file_name += "【" + input.ContainerNo + "】";
        }
        if (input.PalletNo.NotEmpty())
        {
            file_name += "【" + input.PalletNo + "】";
        }
        // The name is cut to its first 50 characters, so trailing parts such as the pallet number
        // can be lost.
        if (file_name.Length > 50)
        {
            file_name = file_name.Substring(0, 50);
        }

        // The JSON copy serialises whole Output rows, including IV fields and columns the workbook
        // leaves out.
        Json json = Json.From(list);

        //导出excel
        byte[] bytes = GenXlsx(list);


        SaveFile("发货数据报表.json", json.ToString().Bytes(), false);
        SaveFile("发货数据报表" + file_name + ".xlsx", bytes, true);
        return null;
    }

    /// <summary>
    /// Returns null for null and otherwise doubles each single quote, so O'Neil becomes O''Neil.
    /// </summary>
    private static string Escape(string text)
    {
        return text == null ? null : text.Replace("'", "''");
    }

    //将记录导出到excel中
    private byte[] GenXlsx(List<Output> list)
    {

        // style is the header style (fill colour index 57, bold 11 pt font, thin borders,
        // centred); style1 is the data-cell style with borders and centring only.
        NPOI.XSSF.UserModel.XSSFWorkbook book = new NPOI.XSSF.UserModel.XSSFWorkbook();
        NPOI.SS.UserModel.ICellStyle style1 = book.CreateCellStyle();
        NPOI.SS.UserModel.ICellStyle style = book.CreateCellStyle();
        // 标题行格式
        style.FillForegroundColor = 57;
        style.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
        NPOI.XSSF.UserModel.XSSFFont f = (NPOI.XSSF.UserModel.XSSFFont)book.CreateFont();
        f.FontHeightInPoints = 11;//字号
        f.IsBold = true;//加粗
        style.SetFont(f);
        style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
        style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
        style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
        style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

        style1.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
        style1.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
        style1.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
        style1.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
        style1.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;   //水平对齐
        style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

        NPOI.SS.UserModel.ISheet sheet1 = book.CreateSheet("sheet1");
        //定义标题行
        String[] row1 = new String[] { };
        // Each header array must match its value array below in order and length: the ZR layout
        // has 16 columns with no shipping date, time or final grade, and the default layout has
        // 19.
        if (type == "ZR")
        {
            row1 = new string[] { "生产基地", "组件序列号", "工单号", "托盘号", "柜号", "功率档", "电流档", "pmax", "ipm", "isc", "voc"
                                ,"ff", "eff", "rs","组件颜色","客户"};
        }
        else
        {
            row1 = new string[] { "生产基地", "发货日期", "发货时间", "组件序列号", "工单号", "托盘号", "柜号", "功率档", "电流档", "组件等级", "pmax", "ipm", "isc", "voc"
                                ,"ff", "eff", "rs","组件颜色","客户"};
        }

        //1.设置列标题
        NPOI.SS.UserModel.IRow headerRow = sheet1.CreateRow(0);
        for (int i = 0; i < row1.Length; i++)
        {
            NPOI.SS.UserModel.ICell cell = headerRow.CreateCell(i);
            cell.SetCellValue(row1[i]);
            cell.CellStyle = style;
        }

        if (type == "ZR")
        {
            foreach (Output flow in list)
            {
                // The 客户 column takes customerdesc, not customer.
                sheet1.AddCells(new object[] { flow.factoryAlias, flow.serial_nbr, flow.workorder, flow.pallet_nbr, flow.container_nbr
                             , flow.power_grade, flow.current_grade
                            , flow.iv_pmax, flow.iv_ipm, flow.iv_isc, flow.iv_voc, flow.iv_ff, flow.iv_eff, flow.iv_rs
                            , flow.module_color, flow.customerdesc }, style1);
            }
        }
        else
        {
            foreach (Output flow in list)
            {
                // createdDate and createdTime are derived from createTime each time they are read.
                sheet1.AddCells(new object[] { flow.factoryAlias, flow.createdDate, flow.createdTime, flow.serial_nbr, flow.workorder, flow.pallet_nbr, flow.container_nbr
                             , flow.power_grade, flow.current_grade, flow.final_grade
                            , flow.iv_pmax, flow.iv_ipm, flow.iv_isc, flow.iv_voc, flow.iv_ff, flow.iv_eff, flow.iv_rs
                            , flow.module_color, flow.customerdesc }, style1);
            }
        }

        return book.ToBytes();

    }




    /// <summary>
    /// Mirrors the condition JSON; every member is a string, and dates are parsed only where a
    /// filter or the file name uses them.
    /// </summary>
    private class FHParams
    {
        /// <summary>
        /// Factory profiles to include; if this is empty or missing, Execute stops before any query
        /// runs.
        /// </summary>
        public string[] Factories { get; set; }

        public string Begin { get; set; }

        public string End { get; set; }

        public string Customer { get; set; }

        public string BatchNo { get; set; }

        public string ContainerNo { get; set; }

        public string PalletNo{ get; set; }

        /// <summary>
        /// Serial numbers separated by line feeds; see the in clause built from this value.
        /// </summary>
        public string SerialList { get; set; }


    }


    /// <summary>
    /// Filled from the report SQL by matching column aliases to property names; the IV members are
    /// set only by the serial lookup.
    /// </summary>
    private class Output
    {
        public string factoryAlias { get; set; }
        /// <summary>
        /// Holds the a._created value as text; the two properties below convert it with
        /// ClockUtility.DateTime and format it with different Lucid flags.
        /// </summary>
        public string createTime { get; set; }
        public string createdDate
        {
            get
            {
                return OneExtensions.Lucid(ClockUtility.DateTime(createTime), true, false, true, true);
            }
        }
        public string createdTime
        {
            get
            {
                return OneExtensions.Lucid(ClockUtility.DateTime(createTime), false, true, true, false);
            }
        }
        public string serial_nbr { get; set; }
        public string workorder { get; set; }
        public string product_code { get; set; }
        public string pallet_nbr { get; set; }
        public string container_nbr { get; set; }
        public string last_update { get; set; }
        public string power_grade { get; set; }
        public string current_grade { get; set; }
        public string final_grade { get; set; }

        public string customer { get; set; }
        public string customerdesc { get; set; }
        public string module_color { get; set; }

        public string iv_area_desc { get; set; }
        public string iv_line_desc { get; set; }
        public string iv_wks_desc { get; set; }
        public string iv_visit { get; set; }
        public string iv_pmax { get; set; }
        public string iv_voc { get; set; }
        public string iv_isc { get; set; }
        public string iv_ipm { get; set; }
        public string iv_ff { get; set; }
        public string iv_eff { get; set; }
        public string iv_rs { get; set; }
        public string iv_rsh { get; set; }

        public string iv_sun_ref { get; set; }
        public string iv_std_isc { get; set; }
        public string iv_surf_temp { get; set; }

    }


    private class AreaModel
    {
        public string code { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// Receives one row of the serial table, whose members are copied one by one into the matching
    /// Output members.
    /// </summary>
    private class SerialIV
    {
        public string serial_nbr { get; set; }
        public string iv_area_desc { get; set; }
        public string iv_line_desc { get; set; }
        public string iv_wks_desc { get; set; }
        public string iv_visit { get; set; }
        public string iv_pmax { get; set; }
        public string iv_voc { get; set; }
        public string iv_isc { get; set; }
        public string iv_ipm { get; set; }
        public string iv_ff { get; set; }
        public string iv_eff { get; set; }
        public string iv_rs { get; set; }
        public string iv_rsh { get; set; }
        public string iv_sun_ref { get; set; }
        public string iv_std_isc { get; set; }
        public string iv_surf_temp { get; set; }
    }

}

}
