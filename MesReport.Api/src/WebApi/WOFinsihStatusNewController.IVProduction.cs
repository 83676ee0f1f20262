/*
 * Serves a POST that takes newline-separated serial and pallet number lists plus a begin and end
 * time, turns each list into one joined filter string, and passes them to scp.GetIVProduction. The
 * returned rows are copied into anonymous objects numbered from 1 and wrapped in a success
 * response, while any exception becomes a failure response.
 */
namespace Warehouse.WebApi
{
    using System.Collections.Generic;
    using System.Linq;
    using Apewer.AspNetBridge;
    using One;
    using global::Warehouse.DAL.WOFinsihStatus;

    public partial class WOFinsihStatusNewController : BaseController
    {
        [HttpPost, Route("getIVProduction")]
        public IHttpActionResult GetIVProduction(IVProductionModel model)
        {
            try
            {
                //重新处理传过来的参数
                string SerialNbr = string.IsNullOrEmpty(model.SerialNbrList) ? "" : string.Join(@"','", model.SerialNbrList
                    .Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries)
                    .ToList().Select(x => x.Trim()).Distinct().ToList().Where(s => !string.IsNullOrEmpty(s)));
                // Pallet numbers are cleaned and joined the same way as serial numbers.
                string PalletNbr = string.IsNullOrEmpty(model.PalletNbrList) ? "" : string.Join(@"','", model.PalletNbrList
                    .Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries)
                    .ToList().Select(x => x.Trim()).Distinct().ToList().Where(s => !string.IsNullOrEmpty(s)));


                List<dynamic> res = scp.GetIVProduction(SerialNbr, PalletNbr, model.BeginTime, model.ENdTime);
                List<object> list = new List<object>();
                // Id is incremented before each row is added, so rows are numbered from 1 in the
                // order returned by the query.
                int index = 0;
                res.ForEach((item) =>
                {
                    index += 1;
                    list.Add(new
                    {
                        Id = index,
                        serial_nbr = item.serial_nbr,
                        qrCode = item.qrCode,
                        wks_visit_date = item.wks_visit_date,
                        pallet_nbr = item.pallet_nbr,
                        product_code = item.product_code,
                        exterior_grade = item.exterior_grade,
                        el_grade = item.el_grade,
                        final_grade = item.final_grade,
                        power_grade = item.power_grade,
                        current_grade = item.current_grade,
                        pmax = item.pmax,
                        voc = item.voc,
                        isc = item.isc,
                        vpm = item.vpm,
                        ipm = item.ipm,
                        ff = item.ff,
                        eff = item.eff
                    });
                });

                return this.Success(new { SerialNbrs = list });
            }
            catch (System.Exception ex)
            {
                // This catch also covers errors from parsing the input lists, not only from the
                // query.
                return Failure(ex);
            }
        }
    }
}
