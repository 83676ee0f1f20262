/*
 * Handles POST requests for repair data by taking bt, et, sale_order and workorder from the
 * dynamic body and returning the repair DAL's result as JSON.
 */
using Newtonsoft.Json; 
using Apewer.Data.Json; 
using Apewer.Web; 
using Apewer; 
using Apewer.AspNetBridge; 
namespace Warehouse.WebApi.QCReport{ 
	public class RepairController:  Apewer.AspNetBridge.ApiController 	{
		/// <summary>
		/// Each controller instance creates its own DAL object through this field initializer.
		/// </summary>
		global::Warehouse.DAL.Report.RepairDal DT = new global::Warehouse.DAL.Report.RepairDal();
		
						
                [Route("api/Repair/Repair")]
                [HttpPost]
				public IHttpActionResult Repair(dynamic para)
		{
			string bt =para.bt;
			string et =para.et;
			string sale_order =para.sale_order;
			string workorder =para.workorder;
			 

			 var item= DT.Repair( bt,  et,  sale_order,  workorder);
		
			return Json(item);					
		}		
					
		
}
}
