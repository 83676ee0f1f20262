namespace Warehouse.WebApi.HomeBoard
{
    public partial class HomeBoardController : BaseController
    {
    }
}
