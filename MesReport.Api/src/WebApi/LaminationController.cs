/*
 * Serves lamination data. One endpoint returns the list of laminators with caching on and null
 * fields omitted. The other returns the R&D lamination output report, also cached but keeping null
 * fields. Both call static methods on 组件层压 and take no arguments from the request.
 */
using Apewer.AspNetBridge;
using One.MesReport.Table;
using System.Collections.Generic;
using static One.MesReport.Table.组件层压;

namespace Warehouse.WebApi
{
    public class LaminationController : BaseController
    {
        /// <summary>
        /// 查询层压设备
        /// </summary>
        [HttpGet, HttpPost]
        [Route("api/lamination/listLaminator")]
        public IHttpActionResult ListLaminator()
        {
            var list = 组件层压.ListLaminator();
            return Success(list, enableCache: true, ignoreNull: true);
        }


        /// <summary>
        /// 获取研发看板组件层压产出报表
        /// </summary>
        public class QueryRequest
        {
            public string Begin { get; set; }
            public string End { get; set; }
            public string WksIds { get; set; }
            public string Serials { get; set; }
        }

        /// <summary>
        /// 获取研发看板组件层压产出报表
        /// </summary>
        [HttpPost]
        [Route("api/lamination/laminationReportRD")]
        public IHttpActionResult LaminationReportRD()
        {
            List<LaminationRD> laminationRD = 组件层压.LaminationReportRD();
            // ignoreNull is false here, so report rows keep their null properties in the JSON,
            // unlike the laminator list.
            return Success(laminationRD, enableCache: true,ignoreNull: false);
        }


    }

  
}
