using Apewer;
using Apewer.AspNetBridge;
using Warehouse.DAL.spectaculars;
using Warehouse.DAL.dynamicboard;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class StationTwoHoursCapacityController : ApiController
    {
    }
}
