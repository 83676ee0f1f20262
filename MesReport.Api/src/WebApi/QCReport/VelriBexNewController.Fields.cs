using Apewer;
using Apewer.Web;
using Newtonsoft.Json;
using One.MesReport;
using Warehouse.DAL.Report;


namespace Warehouse.WebApi.QCReport {
    /// <summary>
    /// 报表 - 新
    /// </summary>
    public partial class VelriBexNewController : BaseController {
        /// <summary>
        /// Field initializers run before the constructor body, so each controller instance gets its
        /// own VelriBexDal.
        /// </summary>
        private VelriBexDal DT = new VelriBexDal();
        public VelriBexNewController() { 
        }
    }
}
