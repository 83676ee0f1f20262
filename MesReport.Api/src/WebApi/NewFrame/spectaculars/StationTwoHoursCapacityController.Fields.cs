/*
 * Gives the controller an empty parameterless constructor and one Order object per controller
 * instance.
 */
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Warehouse.DAL.Order;
using Apewer;
using Apewer.Extensions;
using System.Linq;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class StationTwoHoursCapacityController : ApiController
    {
        public StationTwoHoursCapacityController()
        {
        }

        /// <summary>
        /// Created by the field initializer, so each new controller gets its own Order.
        /// </summary>
        global::Warehouse.DAL.Order.Order order = new global::Warehouse.DAL.Order.Order();
    }
}
