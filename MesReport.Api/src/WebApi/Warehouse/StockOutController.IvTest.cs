/*
 * Adds a parameterless GetIvTest method to the partial StockOutController.
 */
using System.Web;

namespace Warehouse.WebApi.Warehouse  
{
    public partial class StockOutController : BaseController
    {
        /// <summary>
        /// The body is empty, so calling it returns immediately and has no effect.
        /// </summary>
        public void GetIvTest()
        {
             
        }
    }
}
