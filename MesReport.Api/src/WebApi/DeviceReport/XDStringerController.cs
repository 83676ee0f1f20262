/*
 * Returns two-hour output data for the area on a single Date, filtered by the integer owners
 * parsed from the owners parameter. The columns pass through unchanged, and each row is rebuilt as
 * a Range2H that carries only its Title.
 */
using One;
using One.MesReport;
using One.MesReport.Device;
using One.MesReport.Mes;
using Newtonsoft.Json;
using Apewer.Web;
using System.Linq;

namespace Warehouse.WebApi.DeviceReport
{
    public class XDStringerController : BaseController
    {
        public XDStringerController()
        {
        }

        public a2hD OutputsArgs()
        {
            int[] owners = U.GetInts(Param("owners", string.Empty));
            var ds = One.MesReport.Device.HourlyInfoService.GetOutput2H(AreaCode, Date, Date, owners);
            var rows = ds.Rows.Select(x =>
                new One.MesReport.Device.HourlyInfoService.Range2H
                {
                    Title = x.Title
                }).ToArray();

            return new One.MesReport.Device.HourlyInfoService.a2hD { columns = ds.Columns, rows = rows };
        }
    }

}
