/*
 * Exposes POST api/QCDefectNew/QueryDataNew, which queries QCDefectDal by area, line, begin time
 * and defect type and returns the rows through Success.
 */
using System;
using Apewer.AspNetBridge;
using Warehouse.DAL.Report;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    using global::Warehouse.DAL.QCDefectDal;

    [RoutePrefix("api/QCDefectNew")]
	public class QCDefectNewController:BaseController
	{
	    private QCDefectDal db = new QCDefectDal();

	    [HttpPost,Route("QueryDataNew")]
	    public IHttpActionResult QueryDataNew(QCDefectModel model)
	    {
	        try
	        { 
	            // If the query throws, the exception is caught and passed to Failure, so it does
	            // not escape the action.
	            var data = db.QueryData(model.AreaCode,model.LineId,model.BeginTime,model.DefectType);
	            return Success(new { data });
	        }
	        catch (Exception ex)
	        {
	            return Failure(ex);
	        }
	    }
	}
}
