/*
 * Exposes one POST endpoint that reads bt, et, workshop and workorder from a dynamic request body,
 * passes them to the final-test-room DAL query and returns the result as JSON.
 */
using Newtonsoft.Json; 
using Apewer.Data.Json; 
using Apewer.Web; 
using Apewer; 
using Apewer.AspNetBridge; 
namespace Warehouse.WebApi.QCReport{ 
	public class FinalTestRoomDataController:  Apewer.AspNetBridge.ApiController 	{
		global::Warehouse.DAL.Report.FinalTestRoomDataDal DT = new global::Warehouse.DAL.Report.FinalTestRoomDataDal();
		
						
                [Route("api/FinalTestRoomDatas/FinalTestRoomDatas")]
                [HttpPost]
				public IHttpActionResult FinalTestRoomData(dynamic para)
		{
			string bt =para.bt;
			string et =para.et;
			string workshop =para.workshop;
			string workorder =para.workorder;
			 

			 // No checking or trimming is done here, so the four strings reach the DAL exactly as
			 // received.
			 var item= DT.FinalTestRoomData( bt,  et,  workshop,  workorder);
		
			return Json(item);					
		}		
					
		
}
}
