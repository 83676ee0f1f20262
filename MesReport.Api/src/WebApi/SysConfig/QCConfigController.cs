/*
 * Exposes two POST endpoints that write and read the setting for whether quality inspection is
 * enabled, both through QCConfigMSDal. Each endpoint does work only when Common.DBType equals the
 * SQL Server value. SetConfig turns the DAL's integer result into a success or fail JSON message,
 * while QueryConfig returns the DAL's model directly as JSON.
 */
using System.Security.Cryptography;
using Warehouse.WebApi.Tools;
using Warehouse.Code;
using Apewer.AspNetBridge;
using Warehouse.DAL.SysConfig;
using System.Transactions;
using Warehouse.Models.whMS;

namespace Warehouse.WebApi.SysConfig
{
    public class QCConfigController : ApiController
    {
        //设置MES是否启用质检
        [Route("api/QCConfig/SetConfig")]
        [HttpPost]
        public IHttpActionResult SetConfig(dynamic para)
        {
            string isenableqc = para.setValue;
            if (Common.DBType == (int)Common.enumDBType.MSSqlServer)
            {
                // Any result above zero counts as success; zero or a negative value gives the fail
                // message.
                if (new QCConfigMSDal().SetQCConfig(isenableqc)>0)
                {
                    return Json(new
                    {
                        result = "success",
                        message = "配置成功"
                    });
                }
                else
                {
                    return Json(new
                    {
                        result = "fail",
                        message = "配置失败"
                    });
                }
            }
            // For any other database type the action returns null instead of a JSON result.
            return null;
        }

        //查询是否启用质检
        [Route("api/QCConfig/QueryConfig")]
        [HttpPost]
        public IHttpActionResult QueryConfig()
        {
            if (Common.DBType == (int)Common.enumDBType.MSSqlServer)
            {
                var modelqcconfig = new QCConfigMSDal().QueryQCConfig();
                return Json(modelqcconfig);
            }
            return null;
        }
    }
}
