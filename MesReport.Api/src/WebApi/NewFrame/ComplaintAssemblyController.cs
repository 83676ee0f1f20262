/*
 * Serves a POST endpoint that turns a comma-separated list of serial numbers into a quoted,
 * comma-joined list and passes it to ComplaintAssemblyDal.ComplaintAssembly. Each returned row
 * becomes an object of string fields plus a computed cell_power, and all rows are returned as
 * modelList; any exception becomes a Failure response.
 */
using Warehouse.DAL.Report;
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.NewFrame
{
	[RoutePrefix("api/ComplaintAssembly")]
	public partial class ComplaintAssemblyController :BaseController
	{
       [HttpPost]
		[Route("ComplaintAssembly")]
		public IHttpActionResult ComplaintAssembly(string serialNo)
		{
			try
			{
                // Stays empty when serialNo is null or empty, so the DAL then receives an empty
                // string.
                string serialNoArr ="";
                if (!string.IsNullOrEmpty(serialNo))
                {
                    // Trims each piece and doubles single quotes before Distinct, so " A1, A1
                    // ,B'2," becomes A1, B''2; the empty trailing piece is dropped by the Where.
                    List<string> serialNoList = serialNo.Split(',').ToList().Select(x => {
                        return x.Trim().Replace("'", "''");
                    }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    // With A1 and B''2 the join gives A1','B''2, which the next line wraps as
                    // 'A1','B''2'; input of only commas yields two quotes with nothing between.
                    serialNoArr = string.Join("','", serialNoList);
                    serialNoArr = "'" + serialNoArr + "'";
                }
                var dt = ComplaintAssemblyDal.ComplaintAssembly(serialNoArr);


                var result_list = new List<object>();

                dt.ForEach(x => {
                    // Several output keys differ from the row property names (evaLot becomes
                    // eva_lot), so callers depend on these exact keys.
                    result_list.Add(new {
                        serial_nbr = Convert.ToString(x.serial_nbr),
                        modspecvalue = Convert.ToString(x.modspecvalue),
                        cell_eff = Convert.ToString(x.cell_eff),
                        finalgrade = Convert.ToString(x.finalgrade),
                        currentgrade = Convert.ToString(x.currentgrade),
                        voc = Convert.ToString(x.voc),
                        isc = Convert.ToString(x.isc),
                        vpm = Convert.ToString(x.vpm),
                        ipm = Convert.ToString(x.ipm),
                        ff = Convert.ToString(x.ff),
                        pmax = Convert.ToString(x.pmax),
                        containerno = Convert.ToString(x.containerno),
                        shipmentcarton = Convert.ToString(x.shipmentcarton),
                        shipmenttime = Convert.ToString(x.shipmenttime),
                        shipmentuser = Convert.ToString(x.shipmentuser),
                        billlading = Convert.ToString(x.billlading),
                        batchnumber = Convert.ToString(x.batchnumber),
                        cellPart = Convert.ToString(x.cellPart),
                        cellSuppler = Convert.ToString(x.cellSuppler),
                        cellLot = Convert.ToString(x.cellLot),
                        eva_lot = Convert.ToString(x.evaLot),
                        eva_suppler = Convert.ToString(x.evaSuppler),
                        bks_lot = Convert.ToString(x.bksLot),
                        bks_suppler = Convert.ToString(x.bksSuppler),
                        galss_lot = Convert.ToString(x.galssLot),
                        galss_suppler = Convert.ToString(x.galssSuppler),
                        lframe_lot = Convert.ToString(x.lframeLot),
                        lframe_suppler = Convert.ToString(x.lframeSuppler),
                        jbox_lot = Convert.ToString(x.jboxLot),
                        jbox_suppler = Convert.ToString(x.jboxSuppler),
                        cell_power = ComplaintAssemblyDal.StringToDec(Convert.ToString(x.cell_uop)) * ComplaintAssemblyDal.StringToDec(Convert.ToString(x.cell_qty))
                    });
                });
                // Rows keep the DAL's order; an empty DAL result gives an empty modelList, not a
                // failure.
                return Success(new { modelList = result_list }, false, false);
			}
			catch (Exception ex)
			{
				// Every exception from parsing, the DAL or the cell_power product ends here.
				return Failure(ex, null);
			}
		}
	}
}
