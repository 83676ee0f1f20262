/*
 * Gives the partial controller a PackOutput field, created along with each controller object.
 */
using Apewer;
using Apewer.AspNetBridge;
using System.Data.SqlClient;
using System.Net.Http;
using Apewer.Source.Compute;
using Warehouse.DAL;
using Warehouse.DAL.PackOutput;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using System.Net.Http.Headers;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Warehouse.WebApi
{
    /// <summary>
    /// MW装箱
    /// </summary>
    public partial class PackOutputNewController : BaseController
    {
        /// <summary>
        /// Because Pot is an instance field set inline, each controller instance gets its own
        /// PackOutput rather than sharing one across instances.
        /// </summary>
        private PackOutput Pot = new PackOutput();

    }
}
