/*
 * Serves two POST endpoints that both return DAL results as JSON. The search turns a
 * whitespace-separated pallet/lot list into a quoted, comma-separated string, while GetFourBoard
 * looks data up by type and workshop.
 */
using System; 
using Newtonsoft.Json; 
using Apewer.Data.Json; 
using System.Text.RegularExpressions; 
using Apewer.Web; 
using Apewer; 
using Apewer.AspNetBridge; 
namespace Warehouse.WebApi.QCReport{ 
	public class VelriBexController :  Apewer.AspNetBridge.ApiController 	{
		global::Warehouse.DAL.Report.VelriBexDal DT = new global::Warehouse.DAL.Report.VelriBexDal();
		
						
                [Route("api/VelriBex/Search")]
                [HttpPost]
				public IHttpActionResult Search(dynamic para)
		{
			string bt =para.bt;
			string et =para.et;
			string palletLot =para.palletLot;
			 

            string palletLotno = string.Empty;
			// Empty input is passed on as an empty string rather than as a pair of quotes.
			if (palletLot == "")
			{
				palletLotno = "";
			}
			else
			{
				// Quotes are doubled, then every whitespace character becomes one space, so "A1
				// B'2" ends up as 'A1','B''2'. Two adjacent spaces yield an empty '' item.
				string pallet = Regex.Replace(palletLot.Replace("'", "''"), @"\s", " "); 
                palletLotno = "'" + pallet.Replace(" ", "','") + "'";
            }           

			 var item= DT.Search(bt, et, palletLotno);
		
			return Json(item);					
		}

        [Route("api/VelriBex/GetFourBoard")]
        [HttpPost]
		public IHttpActionResult GetFourBoard(dynamic para)
		{
			string type =para.type;
            string workshop = para.workshop;

            var item= DT.GetFourBoard(type, workshop);
		
			return Json(item);					
		}
		
}
}
