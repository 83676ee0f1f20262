/*
 * Builds a daily module production ledger for the requested factories. It reads the task's JSON
 * condition and runs one grouped SQL query per matching factory over an 08:00-to-08:00 window.
 * Watt sums are scaled and the line-level rows are rolled up to one row per factory and day. Both
 * row sets go to a JSON file and a two-sheet workbook. Execute fills a shared QueryResult, and
 * GenXlsx then reads it to render the sheets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Apewer;
using Apewer.Source;
using Apewer.Internals;
using Excel = One.Excel;
using One.MesGroup.Poly;
namespace One.MesGroup.Report.WH
{
	[Template("组件生产台账报表")]
	public class 组件生产台账报表 : TemplateBase
	{
		public override string Execute()
		{
			// The condition is deserialized into Input, and a null result is answered with a
			// message instead of an exception.
			var i = Extensions.Object<Input>(Json.From(this.Task.Condition), true);
			if (i == null) return "查询条件无效。";
			// A condition without FactoryId, or with an empty FactoryId, returns a message.
			if (i.FactoryId == null || i.FactoryId.Length == 0) return "成产基地不能为空。";
			var allFactory = this.Poly.ListFactory();
			if (i.FactoryId.NotEmpty()) {
	          var input = TextUtility.Distinct(i.FactoryId);
	          // A factory is kept if its Key or its Profile equals any requested id. If nothing
	          // matches, the loop below does not run and the files are still written with empty
	          // lists.
	          allFactory = allFactory.Where(x => input.Contains(x.Key) || input.Contains(x.Profile)).ToArray();
			}
            // Dates are checked only after the factory list has been loaded. Both must be plain
            // dates, because " 08:00:00" is appended to each below.
            if(i.BeginTime.IsEmpty()||i.EndTime.IsEmpty())return "请选择完整的日期范围。";
            var result = new QueryResult();
            result.detailData = new List<OriginData>();
            result.sumData = new List<Output>();
            this.Poly.ListFactory();
            foreach(var factory in allFactory){
                #region 组件生产台账报表
		        // The first half of the UNION counts input watts by m10 stamp: cell_uop with 'W'
		        // stripped, times prd_cells divided by prd_split, both cast to INT first. The
		        // second half counts output by pack stamp: serial_power plus the grade in
		        // serial_final. Hours 0 to 7 are charged to the previous day, so 03:00 falls on
		        // the prior date and 08:00 stays on its own. A1qty matches both the 'A1' and 'A2'
		        // prefixes, which is why its column is headed A1+A2. Placeholders {0}/{2} are
		        // Begin 08:00 (inclusive) and {1}/{3} are End 08:00 (exclusive).
		        var originSql =  string.Format(@"
                            SELECT 
                            visit_date,
                            area_desc as area_name,
                            line_desc as line_name,
                            sum(CAST(hjW as FLOAT) ) as hjW,
                            sum(CAST(packW as FLOAT)) as packW,
                            SUM ( CASE 
                            WHEN serial_final like 'A1%'  THEN 1 WHEN serial_final like 'A2%' THEN 1 ELSE 0 end
                            ) AS A1qty,
                            SUM ( CASE
                            WHEN serial_final like 'A2%' THEN 1 ELSE 0 end
                            ) AS A2qty,
                            SUM ( CASE
                            WHEN serial_final = 'B' THEN 1 ELSE 0 end
                            ) AS Bqty 
                            from (								
	                            SELECT
	                            s.m10_area_desc as area_desc,
	                            s.m10_line_desc as line_desc,
	                            CASE
	                            WHEN DATEPART(HOUR, s.m10_lucid) >7 THEN SUBSTRING(s.m10_lucid, 0, 11)
	                            ELSE CONVERT(nvarchar(100), DATEADD(DAY, -1,SUBSTRING(s.m10_lucid, 0, 11)),23)
	                            END as visit_date,
	                            (CONVERT(FLOAT,ISNULL(REPLACE(s.cell_uop,'W',''),0)) * (CONVERT(INT,prd.prd_cells) / CONVERT(INT,prd.prd_split))) as hjW,
	                            0 as packW,
	                            '' as serial_final
	                            from serial  s
	                            LEFT JOIN product prd on prd.prd_code = s.prd_code
	                            where s.m10_stamp>=  {0}  and s.m10_stamp <  {1} and s._flag = 1 and s.serial_pack_stamp <> 0 and s.m10_stamp <> 0
	                            UNION ALL
	                            SELECT
	                            s.m10_area_desc as area_desc,
	                            s.m10_line_desc as line_desc,
	                            CASE
	                            WHEN DATEPART(HOUR, s.serial_pack_lucid) >7 THEN SUBSTRING(s.serial_pack_lucid, 0, 11)
	                            ELSE CONVERT(nvarchar(100), DATEADD(DAY, -1,SUBSTRING(s.serial_pack_lucid, 0, 11)),23)
	                            END as visit_date,
	                            0 as hjW,
	                            ISNULL(s.serial_power, 0) as packW,
	                            serial_final
	                            from serial  s
	                            where s.serial_pack_stamp >=  {2} and s.serial_pack_stamp <  {3} and s._flag = 1 and s.serial_pack_stamp <> 0 and s.m10_stamp <> 0
                            )	x
                             GROUP BY area_desc,line_desc,visit_date
                             ORDER BY visit_date
	                        ",One.OneExtensions.Stamp(ClockUtility.DateTime(i.BeginTime + " 08:00:00")),One.OneExtensions.Stamp(ClockUtility.DateTime(i.EndTime + " 08:00:00")),One.OneExtensions.Stamp(ClockUtility.DateTime(i.BeginTime + " 08:00:00")),One.OneExtensions.Stamp(ClockUtility.DateTime(i.EndTime + " 08:00:00")));
			
					// Each factory gets its own connection by Key. A failed query throws and ends
					// the whole report, while an empty result just skips that factory.
					using (var db = this.Poly.PolyDB(factory.Key)) using (var ado = db.Query(originSql)) {
					   if (!ado.Success) throw new SqlException(ado);
						if (ado.Rows < 1) continue;
						var detail = SourceUtility.Fill<OriginData>(ado);
						foreach(var data in detail){
						    data.factory_alias =factory.Alias;
						    // Sums are divided by 1,000,000 and kept to 4 decimals, so 1,234,567
						    // becomes 1.2346.
						    data.hjW= One.OneExtensions.Round(data.hjW/1000000,4);
						    data.packW= One.OneExtensions.Round(data.packW/1000000,4);
						}
						result.detailData.AddRange(detail);

					    // Each query covers one factory, so grouping by visit_date alone yields
					    // one row per factory and day. The summed values are ones already rounded
					    // per line, and they are rounded again: 1.23455 + 0.0001 gives 1.2347,
					    // then 1.2347.
					    var sumData = detail.GroupBy(x => new {x.visit_date}).Select(g => new Output {profile = factory.Profile,factory_alias = factory.Alias,
                                visit_date = g.FirstOrDefault().visit_date,
                                hjW = One.OneExtensions.Round(g.Sum(a=> Convert.ToDouble(a.hjW)), 4),
                                packW = One.OneExtensions.Round(g.Sum(a=> Convert.ToDouble(a.packW)), 4),
                                A1qty = (g.Sum(a=> Convert.ToInt32(a.A1qty))),
                                A2qty = (g.Sum(a=> Convert.ToInt32(a.A2qty))),
                                Bqty = (g.Sum(a=> Convert.ToInt32(a.Bqty)))
                        }).ToList();
                        
					    Console.WriteLine((sumData));
					    result.sumData.AddRange(sumData);
                        continue;
                	}
        			#endregion	
        		}   
		       //生成报表
	            if (result.detailData.IsNull()) return "无查询结果。";
    
              	// The file-name suffix is the current time plus the alias of each selected factory
              	// whose ParentKey is empty, each in its own 【】 pair.
              	var now = "【" + DateTime.Now.Lucid(true) + "】";
    			foreach (var F in allFactory) {
    				if (!F.ParentKey.NotEmpty()) {
    					now+="【"+F.Alias;
    					now+="】";
    				}
    			}
    			// The JSON dump wraps the single result in a one-element list.
    			Json json = Json.From((IList)new List<QueryResult>(){result}, false);
    			SaveFile("table.json",json.ToString(false).Bytes(),false);
    			SaveFile("组件生产台账报表" + now + ".xlsx",GenXlsx(result),true);
    			return null;
	        }
		    /// <summary>
		    /// Both sheets share two styles, a bold 11-point filled header and a centered data
		    /// style, and both have thin borders. Row 0 is written by hand as the header, and each
		    /// data row is appended through AddCells.
		    /// </summary>
		    private byte[] GenXlsx(QueryResult result)
	        {
	            var wb = new NPOI.XSSF.UserModel.XSSFWorkbook();
	            var cell_font = wb.CreateCellStyle();
	            var cell_head = wb.CreateCellStyle();
	            cell_head.FillForegroundColor = 57;
	            cell_head.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
	            var cell_head_font = (NPOI.XSSF.UserModel.XSSFFont)wb.CreateFont();
	            cell_head_font.FontHeightInPoints = 11;
	            cell_head_font.IsBold = true;
	            cell_head.SetFont(cell_head_font);
	            cell_head.BorderTop = cell_head.BorderBottom = cell_head.BorderLeft = cell_head.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
	            cell_font.BorderTop = cell_font.BorderBottom = cell_font.BorderLeft = cell_font.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
	            cell_font.Alignment = cell_head.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
	            //汇总
	            var ws0 = wb.CreateSheet("汇总");
	            {
                string[] head = new string[0];
                head = new[] {"日期","生产基地","投入","产出","A1+A2","A2","B"};
                {
                    var row = ws0.CreateRow(0);
                    for (var i = 0; i < head.Length; i++)
                    {
                        var cell = row.CreateCell(i);
                        cell.SetCellValue(head[i]);
                        cell.CellStyle = cell_head;
                    }
                }
                foreach (var x in result.sumData)
                {
                    // The values are in the same order as head, so adding or moving a column means
                    // editing both arrays together.
                    ws0.AddCells(new object[]{x.visit_date,x.factory_alias,x.hjW,x.packW,x.A1qty,x.A2qty,x.Bqty}, cell_font);
                }
	            }
	            //明细
	            var ws1 = wb.CreateSheet("明细");
	            {
                    string[] head = new string[0];
                    head = new []{"日期","生产基地","车间","产线","投入","产出","A1+A2","A2","B"};
                    {
                        var row = ws1.CreateRow(0);
                        for (var i = 0; i < head.Length; i++)
                        {
                            var cell = row.CreateCell(i);
                            cell.SetCellValue(head[i]);
                            cell.CellStyle = cell_head;
                        }
                    }
                    foreach (var x in result.detailData)
                    {
                        // Detail rows keep area and line, which the summary sheet drops.
                        ws1.AddCells(new object[]{x.visit_date,x.factory_alias,x.area_name,x.line_name,x.hjW,x.packW,x.A1qty,x.A2qty,x.Bqty}, cell_font);
                    }
	            }
                // The workbook is returned as xlsx bytes for SaveFile.
                return wb.ToBytes();  
	        }
		/// <summary>
		/// FactoryId values are matched against factory Key or Profile. BeginTime and EndTime are
		/// date strings that become the 08:00 bounds of the query.
		/// </summary>
		[Serializable]
		private class Input
		{
		    public string[] FactoryId { get; set; }
		    public string BeginTime { get; set; }
		    public string EndTime {get;set;}
		}
		[Serializable]
		class Output
		{
			public string profile { get; set; }
		    public string factory_alias { get; set; }
		    public string visit_date { get; set; }
		    public double hjW { get; set; }
		    public double packW { get; set; }	
		    public int A1qty { get; set; }
		    public int A2qty { get; set; }
		    public int Bqty { get; set; }
		}
		[Serializable]
		class OriginData
		{
		    public string profile { get; set; }
		    public string factory_alias { get; set; }
		    public string area_name { get; set; }
		    public string line_name { get; set; }
		    public string visit_date { get; set; }
		    public double hjW { get; set; }
		    public double packW { get; set; }	
		    public int A1qty { get; set; }
		    public int A2qty { get; set; }
		    public int Bqty { get; set; }
		}
		/// <summary>
		/// Carries both row lists, which are written to table.json and passed to GenXlsx.
		/// </summary>
		class QueryResult
        {
            public List<Output> sumData {get;set;}
            public List<OriginData> detailData {get;set;}
        }
	}
}
