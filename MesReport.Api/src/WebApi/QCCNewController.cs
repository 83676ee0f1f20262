/*
 * Exposes POST endpoints under api/QCNew that pass the request model on and wrap the returned rows
 * in Success, turning exceptions into Failure. QueryStatus returns raw rows as plain JSON, while
 * QueryStatusNew reshapes them into key/value options.
 */
using System;
using System.Collections.Generic;
using Warehouse.DAL.QC;
using Warehouse.WebApi.Model;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
	/// <summary>
	///     QC 新接口
	/// </summary>
	[RoutePrefix("api/QCNew")]
	public partial class QCCNewController : BaseController
	{
		[HttpPost]
		[Route("QueryQCInfoNew")]
		public IHttpActionResult QueryQCInfoNew(QCModel model)
		{
			try
			{
				List<object> result = qc.QueryQCInfonew(model);
				// The list sits under a result property here, whereas QCVisitReport passes its
				// list directly.
				return Success(new { result });
			}
			catch (Exception ex)
			{
				return Failure(ex);
			}

		}

		/// <summary>
		///     品檢員統計報表
		/// 
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		[HttpPost]
		[Route("QCVisitReport")]
		public IHttpActionResult QCVisitReport(QCVisitModel model)
		{
			try
			{
				List<object> result= qc.QCVisitReport(model);
				return Success(result);
			}
			catch (Exception ex)
			{
				return Failure(ex);
			}
		}

		[Route("QueryStatus")]
		[HttpPost]
		public IHttpActionResult QueryStatus()
		{
			// No try/catch, so an exception here propagates instead of going through Failure.
			List<Object> result = qc.QueryStatus();
			return Json<object>(result);
		}


		/// <summary>
		///     查询当前系统中的所有状态
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		[Route("QueryStatusNew")]
		public  IHttpActionResult QueryStatusNew()
		{
			List<dynamic> statusList = qc.QueryStatus();
			List<Object> keyList = new List<object>();
			// The 全部 entry has an empty value and always comes first.
			keyList.Add(new{key= "全部", value= "" }); //添加全部
			// Each row is read dynamically: visit_type_desc becomes key, visit_type becomes value;
			// an empty list leaves only 全部.
			statusList.ForEach(x => { keyList.Add(new { key = x.visit_type_desc, value = x.visit_type });});
			return Success(new { statusList= keyList});
		}
	}

}
