using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
	/// <summary>
	/// 合钢带码垛
	/// </summary>
	public class ConsolidationSearchModel
	{
		/// <summary>
		/// 汇流箱
		/// </summary>
		[Required]
		public string ContainerNum { get; set; }

		/// <summary>
		/// 托号
		/// </summary>
		[Required]
		public string PalletNum { get; set; }

		/// <summary>
		/// 排数
		/// </summary>
		[Required]
		public int FullNum { get; set; }

		/// <summary>
		/// kg集合
		/// </summary>
		[Required]
		public string[] SelectKg { get; set; }
	}


	/// <summary>
	/// 合钢带码垛
	/// </summary>
	public class UpdateKgModel
	{
		/// <summary>
		/// kg集合
		/// </summary>
		[Required]
		public string[] SelectKg { get; set; }
	}



	/// <summary>
	/// A plain login request with no validation attributes; every field except Verify stays null
	/// when the client leaves it out.
	/// </summary>
	public class LoginModel
	{
		public string UserName { get; set; }
		public string NikeName { get; set; }
		public string PassWord { get; set; } 
		/// <summary>
		/// Verify defaults to an empty string rather than null, so a login request that leaves it
		/// out still binds a non-null value.
		/// </summary>
		public string Verify { get; set; } = "";
	}

	/// <summary>
	/// 理论产能管理提交类
	/// </summary>
	public class TheoreticalCapacityAddModel
	{

		/// <summary>
		/// 车间
		/// </summary>
		public string Workshop { get; set; }

		/// <summary>
		/// 焊接
		/// </summary>
		public string Weld { get; set; } = "0";

		/// <summary>
		/// 装片
		/// </summary>
		public string Laminate { get; set; } = "0";

		/// <summary>
		/// 层压机
		/// </summary>
		public string Lamination { get; set; } = "0";

		/// <summary>
		/// 层压检测
		/// </summary>
		public string LaminatedInspection { get; set; } = "0";

		/// <summary>
		/// 边框
		/// </summary>
		public string Frame { get; set; } = "0";

		/// <summary>
		/// 清洗
		/// </summary>
		public string Rinse { get; set; } = "0";

		/// <summary>
		/// IV
		/// </summary>
		public string IVTest { get; set; } = "0";

		/// <summary>
		/// EL
		/// </summary>
		public string ELTest { get; set; } = "0";
		/// <summary>
		/// HEL
		/// </summary>
		public string HELTest { get; set; } = "0";

		/// <summary>
		/// 完成
		/// </summary>
		public string Complete { get; set; } = "0";

		/// <summary>
		/// 包装
		/// </summary>
		public string Pack { get; set; } = "0";


	}


	/// <summary>
	/// 正片功率测试开始
	/// </summary>
	public class FinalPowerZXModel
	{

		/// <summary>
		/// 工单
		/// </summary>
		[Required]
		public List<string> WorkOrder { get; set; }

		/// <summary>
		/// 托盘
		/// </summary>
		[Required]
		public string PalletNum { get; set; }

		/// <summary>
		/// 开始时间
		/// </summary>
		[Required]
		public string TestTimeBegin { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		[Required]
		public string TestTimeEnd { get; set; }
		/// <summary>
		/// The Required attribute applies to WorkShop; the blank line between them does not
		/// separate the attribute from the property.
		/// </summary>
		[Required]

		public string WorkShop { get; set; }


		[Required]
		public string OrderNum { get; set; }

		[Required]
		public string ContainerNum { get; set; }

		[Required]
		public string CheckNum { get; set; }

		[Required]
		public string SerialNum { get; set; }

		[Required]
		public string CrysType { get; set; }

	}

	/// <summary>
	/// WorkOrder here is a list for filtering several work orders at once, while DetailDefectModel
	/// takes a single work order string.
	/// </summary>
	public class MalDistributionModel
	{

		 

		public string BeginTime { get; set; }
		public string EndTime { get; set; }
		public List<string> WorkOrder { get; set; }
		public string ShiftCode { get; set; }
		public string ProcessCode { get; set; }

	}


	/// <summary>
	/// Same shape as MalDistributionModel except that it filters by a list of sale orders instead
	/// of work orders.
	/// </summary>
	public class MalDistributionMITEVANModel
	{



		public string BeginTime { get; set; }
		public string EndTime { get; set; }
		public List<string> SaleOrder { get; set; }
		public string ShiftCode { get; set; }
		public string ProcessCode { get; set; }

	}

	/// <summary>
	/// SaleOrder and LineId carry no Required attribute, so either may arrive null.
	/// </summary>
	public class DetailDefectMITEVANModel
	{
		/// <summary>
		/// 开始时间
		/// </summary>
		public string BeginTime { get; set; }
		/// <summary>
		/// 结束时间
		/// </summary>
		public string EndTime { get; set; }
		public string SaleOrder { get; set; }
		public string LineId { get; set; }
	}



	/// <summary>
	/// Only BeginTime and EndTime are documented; none of the fields are Required, so each may be
	/// null when omitted.
	/// </summary>
	public class DetailDefectModel
	{
		/// <summary>
		/// 开始时间
		/// </summary>
		public string BeginTime { get; set; }
		/// <summary>
		/// 结束时间
		/// </summary>
		public string EndTime { get; set; }
		/// <summary>
		/// 工单
		/// </summary>
		public string WorkOrder { get; set; }
		public string ShiftCode { get; set; }
		public string LineId { get; set; }
	}
	/// <summary>
	/// Differs from FinalPowerTestReportSearchModel2 only in taking a single work order string
	/// instead of a list, so the two bind different JSON shapes for WorkOrder.
	/// </summary>
	public class FinalPowerTestReportSearchModel
	{

		/// <summary>
		/// 工单
		/// </summary>
		[Required]
		public string WorkOrder { get; set; }

		/// <summary>
		/// 托盘
		/// </summary>
		[Required]
		public string PalletNum { get; set; }

		/// <summary>
		/// 开始时间
		/// </summary>
		[Required]
		public string TestTimeBegin { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		[Required]
		public string TestTimeEnd { get; set; }

		[Required]
		public string WorkShop { get; set; }


		[Required]
		public string OrderNum { get; set; }

		[Required]
		public string ContainerNum { get; set; }

		[Required]
		public string CheckNum { get; set; }

		[Required]
		public string SerialNum { get; set; }

		[Required]
		public string CrysType { get; set; }


	}
	/// <summary>
	/// 相针接头终测模块用
	/// </summary>
	public class FinalPowerTestReportSearchModel2
	{

		/// <summary>
		/// 工单
		/// </summary>
		[Required]
		public List<string> WorkOrder { get; set; }

		/// <summary>
		/// 托盘
		/// </summary>
		[Required]
		public string PalletNum { get; set; }

		/// <summary>
		/// 开始时间
		/// </summary>
		[Required]
		public string TestTimeBegin { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		[Required]
		public string TestTimeEnd { get; set; }

		[Required]
		public string WorkShop { get; set; }


		[Required]
		public string OrderNum { get; set; }

		[Required]
		public string ContainerNum { get; set; }

		[Required]
		public string CheckNum { get; set; }

		[Required]
		public string SerialNum { get; set; }

		[Required]
		public string CrysType { get; set; }


	}

	/// <summary>
	/// ProductCode is Required alongside the time range, workshop and line, unlike
	/// DefectPositionSearchModel, which has no product field.
	/// </summary>
	public class CTMSearchModel
	{

		/// <summary>
		/// 开始时间
		/// </summary>
		[Required]
		public string TestTimeBegin { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		[Required]
		public string TestTimeEnd { get; set; }

		/// <summary>
		/// 车间
		/// </summary>
		[Required]
		public string WorkShop { get; set; }

		/// <summary>
		/// 产线
		/// </summary>
		[Required]
		public string Line { get; set; }

		[Required]
		public string ProductCode { get; set; }



	}

	public class DefectPositionSearchModel
	{

		/// <summary>
		/// 开始时间
		/// </summary>
		[Required]
		public string TestTimeBegin { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		[Required]
		public string TestTimeEnd { get; set; }

		/// <summary>
		/// 车间
		/// </summary>
		[Required]
		public string WorkShop { get; set; }

		/// <summary>
		/// 产线
		/// </summary>
		[Required]
		public string Line { get; set; }

	 
	}

	/// <summary>
	/// orderdata and WksId are the only optional fields; all the others are Required.
	/// </summary>
	public class MultipleTestDetailReportSeerchModel
	{

		/// <summary>
		/// 工单
		/// </summary>
		[Required]
		public List<string> WorkOrder { get; set; }

		/// <summary>
		/// 开始时间
		/// </summary>
		[Required]
		public string TestTimeBegin { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		[Required]
		public string TestTimeEnd { get; set; }

		/// <summary>
		/// 车间
		/// </summary>
		[Required]
		public string WorkShop { get; set; }

		[Required]
		public string SerialNum { get; set; }

		public string orderdata { get; set; }
		public string WksId { get; set; }

	}

	/// <summary>
	/// Has the same fields and attributes as MultipleTestDetailReportSeerchModel; a change to one
	/// is not carried over to the other.
	/// </summary>
	public class MultipleTestDetailReportSeerchModel2
	{

		/// <summary>
		/// 工单
		/// </summary>
		[Required]
		public List<string> WorkOrder { get; set; }

		/// <summary>
		/// 开始时间
		/// </summary>
		[Required]
		public string TestTimeBegin { get; set; }

		/// <summary>
		/// 结束时间
		/// </summary>
		[Required]
		public string TestTimeEnd { get; set; }

		/// <summary>
		/// 车间
		/// </summary>
		[Required]
		public string WorkShop { get; set; }

		[Required]
		public string SerialNum { get; set; } 

		public string orderdata { get; set; }
		public string WksId { get; set; }

	}



	/// <summary>
	/// Property names use snake case, so JSON binding expects line_id and active_flag exactly as
	/// written.
	/// </summary>
	public class LocationModel
	{
		public string line_id { get; set; }
		public string active_flag { get; set; }
	}
	/// <summary>
	/// Every field is Required, including ReturnValue and Sales, so model validation rejects a
	/// request that omits any of them.
	/// </summary>
	public class StepperComponentModel
    {

		[Required]
		public string TestTimeBegin { get; set; }

		[Required]
		public string TestTimeEnd { get; set; }

		[Required]
		public string SerialNum { get; set; }


		[Required]
		public List<string> WorkOrder { get; set; }

		[Required]
		public string Line { get; set; }

		[Required]
		public string ReturnValue { get; set; }

		[Required]
		public string Sales { get; set; }

		[Required]
		public string WorkShop { get; set; }
	}
}
