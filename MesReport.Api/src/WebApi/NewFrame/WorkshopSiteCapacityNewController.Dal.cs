namespace Warehouse.WebApi.NewFrame
{
    public partial class WorkshopSiteCapacityNewController
    {
        /// <summary>
        /// Each controller instance creates its own DAL instance along with itself.
        /// </summary>
        private global::Warehouse.DAL.WorkshopSiteCapacity.WorkshopSiteCapacityDal WorkshopSiteCapacityDal = new global::Warehouse.DAL.WorkshopSiteCapacity.WorkshopSiteCapacityDal();
    }
}
