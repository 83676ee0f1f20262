/*
 * Handles a POST search of test records by pallet numbers and test time range. Pallet numbers come
 * in as newline-separated text and are turned into one quoted, comma-separated string, which is
 * passed with the time bounds to DT.Search. Each returned row is reshaped into an anonymous
 * object, with ?? fallbacks to "-", and the list is returned through Success; any exception goes
 * back through Failure.
 */
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;
using Newtonsoft.Json;
using One;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Warehouse.WebApi.QCReport;

namespace Warehouse.WebApi.QCReport
{
    /// <summary>
    /// 检测数据
    /// </summary>
    public partial class VelriBexNewController : BaseController
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("api/VelriBexNew/Search")]
        [HttpPost]
        public IHttpActionResult Search(VelriBexModel model)
        {
            try
            {
                // Stays empty when no pallet numbers are sent, so DT.Search then gets an empty
                // filter string.
                string PalletNum = "";

                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    // Splits on CRLF or LF, trims each entry, then de-duplicates and drops blanks;
                    // for example "A\r\n A \n  \nB" gives ["A", "B"], because trimming comes
                    // before Distinct and whitespace-only lines become empty.
                    List<string> infos = model.PalletNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim()).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();

                    // Doubling each single quote keeps a value like O'K inside its quotes as O''K,
                    // then the entries are joined with ',' between them.
                    PalletNum = string.Join("','", infos.Select(i => i.Replace("'", "''")));
                    // Adds the outer quotes, so ["A", "B"] ends as 'A','B'.
                    PalletNum = "'" + PalletNum + "'";
                }

                var searchResult = DT.Search(model.TestTimeBegin, model.TestTimeEnd, PalletNum);

                List<object> returnlist = new List<object>();
                searchResult.ForEach(x =>
                {
                    // The property names here, not the source field names, are what each item in
                    // the returned list carries.
                    returnlist.Add(new
                    {
                        completed_at = x.wks_visit_date.ToString() ?? "-",
                        serial_no = x.serial_nbr.ToString() ?? "-",
                        workorder = x.workorder.ToString() ?? "-",
                        metercode = x.ivwks_id.ToString() ?? "-",
                        environment_temp = x.env_temp ?? "-",
                        model = x.sun_ref ?? "-",
                        mpp_voltage = x.ff ?? "-",
                        open_circuit_voltage = x.eff ?? "-",
                        short_circuit_current = x.isc ?? "-",
                        maximum_power = x.ipm ?? "-",
                        model_power = x.voc ?? "-",
                        minpower = x.vpm ?? "-",
                        surface_temp = x.surf_temp ?? "-",
                        attr_value = x.attr_value ?? "-",
                        efficiency = x.ctm ?? "-",
                        grade = x.rs ?? "-",
                        gb_grade = x.rsh ?? "-",
                        cell_supplier_code = x.cell_supplier_code ?? "-",
                        construction = x.serial_status ?? "-",
                        fq_id = x.elwks_id ?? "-",
                        test_report_url = x.ivfile_path ?? "-",
                        package_code = x.pallet_nbr ?? "-",
                        presort_level = x.final_grade ?? "-",
                        certification_code = x.cir_no ?? "-",
                        khdh = x.sale_order_no.ToString() ?? "-",
                        extrude_power_type = x.power_grade.ToString() ?? "-",
                        htbh = x.contract_no.ToString() ?? "-",
                        client_name = x.customer_name.ToString() ?? "-"
                    });
                });

                return Success(new
                {
                    list = returnlist
                });
            }
            catch (Exception ex)
            {
                // Any error, including one from DT.Search or the row mapping, is returned through
                // Failure instead of propagating.
                return Failure(ex);
            }
        }
    }
}
