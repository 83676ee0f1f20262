/*
 * Queries IV and EL test records for one or more factories and saves them as a JSON file plus an
 * IV spreadsheet. Execute reads the request from Task.Condition and resolves the factory list,
 * falling back to every factory when none is given. It then runs one IV query and one EL query
 * against each factory's PolyDB source and appends the rows to a single IvELdata. Both lists go
 * into the JSON file. Only the IV list goes into the workbook, built by GenerateXlsx;
 * GenerateElXlsx builds the matching EL sheet from a list of El rows.
 */
using One.MesFactory;
using One.MesGroup.Poly;
using System;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;

namespace One.MesGroup.Report
{
    [Template("代工厂EL查询")]
    public class 代工厂EL查询 : TemplateBase
    {
        public override string Execute()
        {
            // Task.Condition holds the JSON request; its three string fields drive factory
            // selection and both SQL filters.
            var requestData = Apewer.Json.DeserializeObject<IvElQueryRepuest>(Task.Condition);           
            var factorykey = requestData.factorykey;
            代工厂EL查询.IvELdata data;          
            // An empty key, or a lone comma, means no factory was picked, so the Profile of every
            // factory is joined with commas in its place.
            if (factorykey.IsEmpty() || factorykey == ",")
            {
                var allfactory = Poly.ListFactory();
                if(allfactory.IsEmpty())
                {
                    return "没有指定厂区，且系统中没有可用厂区。";
                }
                factorykey = string.Join(",", allfactory.Select(x=>x.Profile));
            }
            // Turns the comma list into quote-separated items before lookup, for example "A,B"
            // becomes "A','B".
            factorykey = factorykey.Replace(",", "','");
            var factories = Poly.GetFactoryByKeyString(factorykey);
            data = new 代工厂EL查询.IvELdata();
            // Rows from every factory are appended to the same IvELdata, so the result is the
            // union across all factories in lookup order.
            foreach (var factory in factories)
            {
                var sqliv = @"SELECT * FROM [dbo].[iv]  where _flag=1 ";
                // serialNbr holds one serial per line; single quotes are doubled and each newline
                // becomes "','", so "S1\nS2" yields serial_nbr in ('S1','S2'). An empty value
                // leaves the query unfiltered by serial.
                if (requestData.serialNbr.Length > 0)
                    sqliv += " and  serial_nbr in ('" + requestData.serialNbr.Replace("'", "''").Replace("\n", "','") + "') ";
                var sqlel = @"SELECT * FROM [dbo].[el]  where _flag=1 ";
                if (requestData.serialNbr.Length > 0)
                    sqlel += " and serial_nbr in ('" + requestData.serialNbr.Replace("'", "''").Replace("\n", "','") + "') ";
                // selecttype narrows only the EL query by el_process_code; the IV query ignores
                // it.
                if (requestData.selecttype.Length > 0)
                    sqlel += " and el_process_code ='" + requestData.selecttype.Replace("'", "''") + "' ";
                // Each factory gets its own connection, which is disposed before the next factory
                // is queried.
                using (var conn = Poly.GetSource(factory.PolyDB).Connect())
                {
                    data.IvList.AddRange(conn.Query<Iv>(sqliv).ToList());
                    data.ELlist.AddRange(conn.Query<El>(sqlel).ToList());
                }
            }

            // A message string is returned only when both lists are empty; if either has rows, the
            // files are written and null is returned.
            if (data.IvList.Count == 0 && data.ELlist.Count == 0)
                return "无数据";
            SaveFile(@"代工厂EL查询.json", ((Apewer.Json.From(data)).ToString()).Bytes());
            // The workbook carries only IV rows, while the JSON above holds both IV and EL lists.
            SaveFile(@"代工厂iv查询.xlsx", GenerateXlsx(data.IvList)); //excel文件
            return null;
        }
        /// <summary>
        /// Builds an xlsx with one bold, filled and bordered header row, then one bordered,
        /// centered row per Iv record, and returns the workbook bytes.
        /// </summary>
        private byte[] GenerateXlsx(List<Iv> list)
        {
            var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();         
            var cellStyle = wb.CreateCellStyle(); //内容样式
            var cellHeaderStyle = wb.CreateCellStyle(); //表头样式
            // The header fill uses palette index 57; SolidForeground is needed for that fill to
            // show.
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
            var sheet1 = wb.CreateSheet("前EL一次成型率报表");

            //header
            string[] headers = { "组件号", "测试时间", "测试机台", "测试车间", "测试产线",
                "Pmax","Voc","Isc","Vpm","Ipm","FF","EFF","Rs","Rsh","Sun_ref","Std_isc","Surf_temp","Env_temp "};
            var ssheaderRow = sheet1.CreateRow(0);
            // Header cells sit in row 0, so data rows added by AddCells follow beneath them.
            for (int i = 0; i < headers.Length; ++i)
            {
                var cellh = ssheaderRow.CreateCell(i);
                cellh.SetCellValue(headers[i]);
                cellh.CellStyle = cellHeaderStyle;
            }



            // The 18 values are listed in the same order as the 18 headers; adding or moving a
            // column means changing both arrays together.
            foreach (var row in list)
            {
                sheet1.AddCells(new object[] { row.serial_nbr, row.iv_lucid, row.iv_wks_desc, row.iv_area_desc, row.iv_line_desc
                    ,row.iv_pmax,row.iv_voc,row.iv_isc,row.iv_vpm,row.iv_ipm,row.iv_ff,row.iv_eff,row.iv_rs
                    ,row.iv_rsh  ,row.iv_sun_ref,row.iv_std_isc,row.iv_surf_temp,row.iv_env_temp}, cellStyle);

               
            }

            return wb.ToBytes();
        }
        /// <summary>
        /// Same layout and styles as GenerateXlsx, but with 10 EL columns whose values line up one
        /// to one with the headers.
        /// </summary>
        private byte[] GenerateElXlsx(List<El> list)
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
            var sheet1 = wb.CreateSheet("前EL一次成型率报表");

            //header
            string[] headers = { "组件号", "站点类型", "测试时间", "EL等级", "EL机台号", "EL测试车间", "EL测试产线"
                ,"el_imgstatus","el_ftppath","el_urlpath"};
            // Header texts and the value array below must stay in the same order and count, 10
            // each.
            var ssheaderRow = sheet1.CreateRow(0);
            for (int i = 0; i < headers.Length; ++i)
            {
                var cellh = ssheaderRow.CreateCell(i);
                cellh.SetCellValue(headers[i]);
                cellh.CellStyle = cellHeaderStyle;
            }



            foreach (var row in list)
            {
                sheet1.AddCells(new object[] { row.serial_nbr, row.el_process_desc, row.el_visit, row.el_grade, row.el_wks_desc
                    , row.el_area_desc, row.el_line_desc, row.el_imgstatus,row.el_ftppath,row.el_urlpath}, cellStyle);


            }

            return wb.ToBytes();
        }

        /// <summary>
        /// Request shape read from Task.Condition; factorykey is comma-separated and serialNbr is
        /// newline-separated.
        /// </summary>
        public class IvElQueryRepuest
        {
            //KEYS
            public string factorykey { get; set; }
            public string serialNbr { get; set; }   
            public string selecttype { get; set; }            
        }
        /// <summary>
        /// Holds the results of all factories; the constructor creates both lists so AddRange works
        /// on a fresh instance.
        /// </summary>
        public class IvELdata {

            public IvELdata()
            {
                IvList = new List<Iv>();
                ELlist = new List<El>();
            }
            public List<Iv> IvList { get; set; }
            public List<El> ELlist { get; set; }
        }
    }
}
