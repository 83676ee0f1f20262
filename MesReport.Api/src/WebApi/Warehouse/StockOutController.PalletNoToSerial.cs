/*
 * Exposes POST endpoints that read fields from a dynamic request body, pass them to DT queries and
 * return the results as JSON. One endpoint searches warehouse-in orders, and two routes look up
 * serials by pallet number, differing in the field name they read.
 */
using Apewer;
using Apewer.AspNetBridge;
using One;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using Warehouse.DAL;
using Warehouse.WebApi;
using Warehouse.DAL.Report;
namespace Warehouse.WebApi.Warehouse
{
    public partial class StockOutController : BaseController
    {
        [HttpPost, Route("api/StockOut/GetWarehouseInOrderHP")]
        public IHttpActionResult GetWarehouseInOrderHP(dynamic model)
        {
            string order = GetText(model.order);
            string source_desc = GetText(model.source_desc);
            string start = GetText(model.start);
            string end = GetText(model.end);
            string palletno = GetText(model.palletno);
            try
            {
                // All five filters are strings, so the argument order here alone decides which
                // filter each value fills.
                System.Collections.Generic.List<object> result = DT.GetWarehouseInOrderHP(order, source_desc, start, end, palletno);
                

                return Json(result);
            }
            catch (Exception ex)
            {
                // Any exception from reading fields or querying becomes a Failure response instead
                // of propagating.
                return Failure(ex);
            }
        }

        [HttpPost, Route("GetPalletNoToSerial")]
        public IHttpActionResult ListPalletDetail(dynamic input)
        {
            
           
            // Reads "pallet" without GetText, and exceptions escape because this method has no
            // catch.
            var data = DT.GetPalletNoToSerial(input.pallet);
           
            return this.Json(data);

           
        }
        [HttpPost, Route("api/StockOut/GetPalletNoToSerial")]
        public IHttpActionResult GetPalletNoToSerial(dynamic input) {
            try {
                // Same lookup, but keyed by "palletno".
                var data = DT.GetPalletNoToSerial(GetText(input.palletno)); return Json(data);
            } catch (Exception ex) { return Failure(ex); }
        }
    }
}
