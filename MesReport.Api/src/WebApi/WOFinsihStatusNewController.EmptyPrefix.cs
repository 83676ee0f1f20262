using Apeweb;
using Apewer.AspNetBridge;
using Apewer.Web;
using Apiway;
using Apiway.Mvc;
using Excel;
using Newtonsoft.Json;
using One;
using One.MesReport;
using One.Warehouse;
using System.Dynamic;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/WOFinishStatusNew")]
    public partial class WOFinsihStatusNewController : BaseController
    {
    }
}
