/*
 * Empty controller deriving from BaseController that declares no endpoints of its own.
 */
using Apewer.AspNetBridge;

namespace Warehouse.WebApi
{
    public class KPIReportController : BaseController
    {
    }
}
