/*
 * Declares an empty dashboard controller that inherits everything from BaseController.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Source;
using One.MesReport;
using One.MesReport.Statistics;
using One;
using One.MesMain;

namespace Warehouse.WebApi.Dashboard
{
    public class ZenvaviaController : BaseController
    {
    }
}
