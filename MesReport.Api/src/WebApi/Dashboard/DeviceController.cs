/*
 * Lists the active production lines, meaning rows of df_areas with active_flag = 1 sorted by
 * area_code, read through the MesMain DAO, which the using block disposes once Success has wrapped
 * them.
 */
using One;
using One.MesMain;
using One.MesReport;
using Warehouse.WebApi;
using Apewer.AspNetBridge;

namespace Warehouse.WebApi.Dashboard
{
    public class DeviceController : BaseController
    {
        #region 生产线
        [HttpGet, Route("api/dashboard/device/areas")]
        public IHttpActionResult Areas()
        {
            using (var dao = Dao.MesMain())
            {
                var areas = dao.Query<df_areas>("select * from df_areas where active_flag = 1 order by area_code", null);
                return Success(areas);
            }
        }
        #endregion
    }
}
