namespace Warehouse.WebApi
{
    /// <summary>
    /// 说明：Parameter
    /// </summary>
    public class GetKPIRequestModel
    {
        /// <summary>
        /// 工单
        /// </summary>
        public string[] WorkOrder { get; set; }
    }
}
