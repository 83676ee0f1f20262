/*
 * Supplies the parameterless constructor for the partial EveryStationLotInfo class; it sets
 * nothing.
 */
using System.Dynamic;
using System.Web;
using System.Data.Entity;
using Newtonsoft.Json;
using One;
using System.Data.SqlClient;
using System.Data.Entity.Validation;


namespace Warehouse.DAL.EveryStationLotInfo
{
    public partial class EveryStationLotInfo
    {
        public EveryStationLotInfo()
        { }
    }
}
