/*
 * Exposes one POST endpoint under api/SerialELDefectRecodeNew. It forwards the area, line, start
 * time and shift type from the posted model to a data-access query.
 */
using System;
using Apewer;
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;
using Warehouse.DAL.SerialELDefectRecodeDal;
using One.MesReport.Web;

namespace Warehouse.WebApi.NewFrame.LN
{
    [RoutePrefix("api/SerialELDefectRecodeNew")]
    public class SerialELDefectRecodeController : BaseController
    {
        private SerialELDefectRecodeDal db = new SerialELDefectRecodeDal();

		/// <summary>
		/// 按产线查询
		/// </summary>
		[HttpPost, Route("QueryDataNew")]
        public IHttpActionResult QueryDataNew(SerialELDefectRecodeModel model)
        {
            try
            {
                var datas = db.QueryData(model.AreaCode, model.LineId, model.BeginTime,model.ShiftType);
                // The rows go out wrapped under a property named datas.
                return Success(new { datas });
            }
            catch (Exception ex)
            {
                // Any exception from the query is caught here and handed to Failure rather than
                // escaping the action.
                return Failure(ex);
            }
        }

    }
}
