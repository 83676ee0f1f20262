/*
 * Holds the fields that the other parts of this partial controller class share.
 */
using Newtonsoft.Json.Linq;
using Apewer;
using Apewer.Web;
using Apewer.AspNetBridge;
using One;
using One.MesReport;
using Newtonsoft.Json;
using Warehouse.DAL.QC;
namespace Warehouse.WebApi
{
    /// <summary>
    /// 重新写QC相关功能
    /// 此全部为QC检验异常留样功能模块方法
    /// </summary>
    public partial class QCCNewController : BaseController
    {
        /// <summary>
        /// A new instance is made with each controller object, so it is not shared between
        /// controller objects.
        /// </summary>
        private QC qc = new QC();
        //构造函数
        public QCCNewController()
        {

        }
        /// <summary>
        /// Static, so one DbUtility built from Dao.MesMain() serves every instance of this
        /// controller.
        /// </summary>
        private static DbUtility dbhelp = new DbUtility(Dao.MesMain());
    }
}
