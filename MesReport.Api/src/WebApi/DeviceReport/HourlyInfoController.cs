

/*
 * Declares a controller for hourly device data that exposes no actions.
 */
namespace Warehouse.WebApi.DeviceReport
{
    /// <summary>
    /// 小时设备数据
    /// </summary>
    public sealed class HourlyInfoController : BaseController
    {
        public HourlyInfoController() { }
    }
}
