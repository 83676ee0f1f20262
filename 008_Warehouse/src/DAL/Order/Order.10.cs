using Apewer;
using Warehouse.Models.mesModel;
using Warehouse.Models;

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
    }
}
