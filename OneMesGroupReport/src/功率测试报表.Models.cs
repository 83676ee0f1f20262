/*
 * Holds plain data classes nested in the report's partial class: one carries query filters, and
 * the others carry result rows and the combined result. They have no methods, so no call order is
 * enforced, and values are set and read by the report's other code.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using One.MesFactory;
using Apewer;
using Apewer.Reflector;
using One.MesGroup;
using One.MesReport;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace One.MesGroup.Report
{
	public partial class 功率测试报表:TemplateBase
	{
		#region 查询条件类
		public class PowerTestCondition
		{
			public string factorykey { get; set; }
			public string areacode { get; set; }
			public string linecode { get; set; }
			public string productcode { get; set; }
			/// <summary>
			/// Times are kept as strings, so any parsing or format rules lie with the code that
			/// reads them.
			/// </summary>
			public string begintime { get; set; }
			public string endtime { get; set; }
			public string powerrange { get; set; }
			/// <summary>
			/// An int that is never set reads as 0.
			/// </summary>
			public int pagesize { get; set; }
		}
		#endregion
		#region 查询结果类
		/// <summary>
		/// 档位结果集
		/// </summary>
		[Serializable]
		public class PowerGrades
		{
			public string serial_power { get; set; }
		}
		public class Pmaxs
		{
			public string factoryname { get; set; }
			public string areaname { get; set; }
			public string linename { get; set; }
			public string prd_code { get; set; }
			public string cell_supname { get; set; }
			public string cell_eff { get; set; }
			public string cell_uop { get; set; }
			public float iv_pmax { get; set; }
		}
		/// <summary>
		/// 日期结果集
		/// </summary>
		[Serializable]
		public class Datelist
		{
			public string ivdate { get; set; }
			public float tmax { get; set; }
			public float pmax { get; set; }
			public string ctm { get; set; }
		}
		/// <summary>
		/// 返回结果
		/// </summary>
		[Serializable]
		public class PowerTestResult
		{
			/// <summary>
			/// Each list stays null until it is assigned, and the object lists accept rows of any
			/// type.
			/// </summary>
			public List<object> list { get; set; }
			public List<PowerGrades> grades { get; set; }
			public List<float> pmaxs { get; set; }
			public List<Datelist> datelist { get; set; }
			public List<object> collectList { get; set; }
		}
		#endregion
	}
}
