/*
 * Builds a shipping-flow report. Execute parses the JSON conditions and runs one grouped query per
 * selected factory's warehouse database, giving one row per container and transport record with
 * its module count and total power. It saves the rows as JSON and as an xlsx workbook. Rows from
 * all factories are appended in factory order and written by GenXlsx in a fixed 19-column layout.
 */
using Apewer;
using Apewer.Source;
using NPOI.SS.UserModel;
using One;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.WH
{
[Template("发货流水")]
public class 发货流水 : TemplateBase
{
	/// <summary>
	/// Returns a message text when no file is produced, and null after both files are saved.
	/// </summary>
	public override string Execute()
	{
		var input = Task.Condition.Json().Object<Input>();
		if (input == null)
		{
			return "系统错误：查询条件无效。";
		}
		if (input.Factories.IsEmpty())
		{
			return "没有指定厂区。";
		}
		// With an empty Begin, the start stamp is midnight three days back, so a run at 10:00 on
		// the 20th gives 00:00 on the 17th. An empty End becomes the current time, and
		// DateTime.Parse throws on text it cannot parse.
		long timeStamp_begin = 0;
		long timeStamp_end = 0;
		if (input.Begin.IsEmpty())
		{
			//方便直接打开看近期数据查询3天
			DateTime dateTime = DateTime.Now;
			dateTime = dateTime.AddDays(-3);
			timeStamp_begin = dateTime.Date.Stamp();
		}
		else
		{
			timeStamp_begin = DateTime.Parse(input.Begin).Stamp();
		}
		if (input.End.IsEmpty())
		{
			timeStamp_end = DateTime.Now.Stamp();
		}
		else
		{
			timeStamp_end = DateTime.Parse(input.End).Stamp();
		}
		#region 组织查询条件
		// Starts as null; += treats a null string as empty, and string.Format writes a null
		// argument as empty text, so with no filters the placeholder adds nothing.
		string where = null;
		// Customer and container code both match as substrings, after Escape doubles any single
		// quotes.
		if (input.Customer.NotEmpty())
			where += "and do.customer like '%"+ Escape(input.Customer) + "%' ";

		if (input.ContainerNo.NotEmpty())
			where += "and con.Code like '%"+ Escape(input.ContainerNo) + "%'";

		#endregion
		// 需要根据厂区，连接到不同的数据库，读取对应的数据，汇总，导出
		// 不知道厂区，需要连接到母数据库，读取配置信息

		var list = new List<Output>();
		foreach (string text in input.Factories)
		{
			// Factories are looked up by key here, but with GetFactory when the file name is
			// built.
			Factory factoryByKey = this.Poly.GetFactoryByKey(text);
			if (factoryByKey && !factoryByKey.WhDB.IsEmpty())
			{
				Source source = this.Poly.GetSource(factoryByKey.WhDB);
				if (source)
				{
					// Produces one row per group of notice stamp, customer, container attributes
					// and transport details, and the INNER JOIN drops containers with no active
					// transport record. Qty counts module serials, and Mw is their power_grade sum
					// divided by 1,000,000, so 620 modules at 550 give 341000 / 1000000 = 0.341.
					// DeliveryStamp is the latest pallet _updated and Remark the highest pallet
					// number.
					string sql = string.Format(@"SELECT '{0}' as FactoryAlias,t.notice_stamp as NoticeStamp,MAX(pp._updated) as DeliveryStamp,do.customer as customer
,con.Code as ContainerNo,con.module_spec as ModuleSpec,con.power_grade as Power,con.current_grade as [Current],con.final_grade as FinalGrade
,t.bill_no as BillNo,t.container_no as TContainerNo,t.seal_no as SealNo,t.auto_plate as AutoPlate,t.driver_name as DriverName,t.driver_phone as DriverPhone    -- 柜号物流相关信息
,MAX(pp.pallet_nbr) as Remark,t.batch_no as BatchNo
,COUNT(serial._key) as Qty,(cast(sum(serial.power_grade) as decimal) / 1000000.00) as Mw
from wh_container con
left join wh_delivery_batch db on con.batch_key = db._key and db._flag = 1
left join wh_delivery_ord do on do._key = db.ord_key and do._flag = 1
INNER JOIN wh_transport t on con._key = t.container_key 
left join wh_combine comb on comb.container_key = con._key and comb._flag = 1
left join wh_pack_pallets pp on comb.pallet_key = pp._key and pp._flag = 1
left join wh_assembly_status serial on pp.pallet_nbr = serial.pallet_nbr and serial._flag = 1
where con._flag = 1 and t._flag =1  --and t.notice_stamp >= {1} and t.notice_stamp < {2} -- 通知时间
{3}
GROUP BY t.notice_stamp,do.customer,con.Code,con.module_spec,con.power_grade,con.current_grade,con.final_grade
,t.bill_no,t.container_no,t.seal_no ,t.auto_plate,t.driver_name,t.driver_phone,t.batch_no", factoryByKey.Alias, timeStamp_begin, timeStamp_end, where);
					using (IDbClient dbClient = source.Connect())
					{
						// Rows are sorted by NoticeStamp within each factory only; the combined
						// list stays in factory order.
						IOrderedEnumerable<Output> orderedEnumerable = from a in dbClient.Query<Output>(sql, null)
																	   orderby a.NoticeStamp
																	   select a;
						if (orderedEnumerable.IsEmpty())
						{
							continue;
						}
						list.AddRange(orderedEnumerable);
					}
				}
			}
		}
		if (list.Count < 1)
		{
			return "无记录。";
		}
		// The name uses the raw Begin and End strings rather than the defaulted stamps, then adds
		// aliases and filters in 【】, and is cut to 50 characters.
		string str = "【" + ClockUtility.DateTime(input.Begin).Lucid(true, false, false, false) + "-" + ClockUtility.DateTime(input.End).Lucid(true, false, false, false) + "】";
		foreach (string k in input.Factories)
		{
			Factory factory = this.Poly.GetFactory(k);
			if (factory == null) continue;
			str = str + "【" + factory.Alias;
			str += "】";
		}
		if (input.Customer.NotEmpty())
		{
			str = string.Concat(new string[]
			{
				str,
				"【",
				input.Customer,
				"】"
			});
		}
		if (input.ContainerNo.NotEmpty())
		{
			str = string.Concat(new string[]
			{
				str,
				"【",
				input.ContainerNo,
				"】"
			});
		}
		if (str.Length > 50)
		{
			str = str.Substring(0, 50);
		}
		Json json = Json.From((System.Collections.IList)list, false, -1, false);
		byte[] bytes = this.GenXlsx(list);
		base.SaveFile("发货流水.json", json.ToString().Bytes(null), false);
		base.SaveFile("发货流水" + str + ".xlsx", bytes, true);
		return null;
	}

	/// <summary>
	/// Doubles each single quote, and null stays null.
	/// </summary>
	private static string Escape(string text)
	{
		return text == null ? null : text.Replace("'", "''");
	}

	// 将记录导出到excel中
	private byte[] GenXlsx(List<Output> list)
	{
		// cellStyle is for data cells; cellStyle2 is the header style with fill colour index 57
		// and a bold 11 pt font.
		NPOI.XSSF.UserModel.XSSFWorkbook xssfWorkbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
		ICellStyle cellStyle = xssfWorkbook.CreateCellStyle();
		ICellStyle cellStyle2 = xssfWorkbook.CreateCellStyle();
		cellStyle2.FillForegroundColor = 57;
		cellStyle2.FillPattern = FillPattern.SolidForeground;
		NPOI.XSSF.UserModel.XSSFFont font = (NPOI.XSSF.UserModel.XSSFFont)xssfWorkbook.CreateFont();
		font.FontHeightInPoints = 11.0;
		font.IsBold = true;
		cellStyle2.SetFont(font);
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
		ISheet sheet = xssfWorkbook.CreateSheet("sheet1");
		// The header order must match the value order passed to AddCells below; both have 19
		// columns.
		string[] array = new string[]
		{
			"生产基地",
			"通知日期",
			"发货日期",
			"客户名称",
			"柜号",
			"规格",
			"功率",
			"电流",
			"最终等级",
			"提单号",
			"集装箱号",
			"铅封号",
			"车牌号",
			"司机姓名",
			"联系电话",
			"备注",
			"发货批次",
			"块数",
			"兆瓦数"
		};
		// 1.设置列标题
		IRow row = sheet.CreateRow(0);
		for (int i = 0; i < array.Length; i++)
		{
			ICell cell = row.CreateCell(i);
			cell.SetCellValue(array[i]);
			cell.CellStyle = cellStyle2;
		}
		foreach (Output output in list)
		{
			// The two date columns use NoticeTime and DeliveryTime, which print "-" for a stamp of
			// zero or less.
			sheet.AddCells(new object[]
			{
				output.FactoryAlias,
				output.NoticeTime,
				output.DeliveryTime,
				output.Customer,
				output.ContainerNo,
				output.ModuleSpec,
				output.Power,
				output.Current,
				output.FinalGrade,
				output.BillNo,
				output.TContainerNo,
				output.SealNo,
				output.AutoPlate,
				output.DriverName,
				output.DriverPhone,
				output.Remark,
				output.BatchNo,
				output.Qty,
				output.Mw
			}, cellStyle);
		}
		return xssfWorkbook.ToBytes();
	}

	private class Input
	{
		public string[] Factories
		{
			get;
			set;
		}

		public string Begin
		{
			get;
			set;
		}

		public string End
		{
			get;
			set;
		}

		public string Customer
		{
			get;
			set;
		}

		public string ContainerNo
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Filled by matching SQL column aliases to property names; Current is matched by the bracketed
	/// [Current] alias.
	/// </summary>
	private class Output
	{
		public string FactoryAlias
		{
			get;
			set;
		}

		public long NoticeStamp
		{
			get;
			set;
		}

		/// <summary>
		/// Date and date-time texts are derived from the stamp each time they are read, and a
		/// non-positive stamp gives "-".
		/// </summary>
		public string NoticeDate
		{
			get
			{
				if (this.NoticeStamp <= 0L)
				{
					return "-";
				}
				return ClockUtility.DateTime(this.NoticeStamp).Lucid(true, false, false, false);
			}
		}

		public string NoticeTime
		{
			get
			{
				if (this.NoticeStamp <= 0L)
				{
					return "-";
				}
				return ClockUtility.DateTime(this.NoticeStamp).Lucid(true, true, true, false);
			}
		}

		public long DeliveryStamp
		{
			get;
			set;
		}

		public string DeliveryDate
		{
			get
			{
				if (this.DeliveryStamp <= 0L)
				{
					return "-";
				}
				return ClockUtility.DateTime(this.DeliveryStamp).Lucid(true, false, false, false);
			}
		}

		public string DeliveryTime
		{
			get
			{
				if (this.DeliveryStamp <= 0L)
				{
					return "-";
				}
				return ClockUtility.DateTime(this.DeliveryStamp).Lucid(true, true, true, false);
			}
		}

		public string Customer
		{
			get;
			set;
		}

		public string ProductCode
		{
			get;
			set;
		}

		public string ContainerNo
		{
			get;
			set;
		}

		public string ModuleSpec
		{
			get;
			set;
		}

		public string Power
		{
			get;
			set;
		}

		public string Current
		{
			get;
			set;
		}

		public string FinalGrade
		{
			get;
			set;
		}

		public string BillNo
		{
			get;
			set;
		}

		public string TContainerNo
		{
			get;
			set;
		}

		public string SealNo
		{
			get;
			set;
		}

		public string AutoPlate
		{
			get;
			set;
		}

		public string DriverName
		{
			get;
			set;
		}

		public string DriverPhone
		{
			get;
			set;
		}

		public string Remark
		{
			get;
			set;
		}

		public string BatchNo
		{
			get;
			set;
		}

		public long Qty
		{
			get;
			set;
		}

		public decimal Mw
		{
			get;
			set;
		}
	}
}

}
