/*
 * Manages the shared OneLanguage string table. Each action opens a MesMain source in a using block
 * so it is disposed after the work. One action imports a dictionary spreadsheet from the raw
 * request body. Two actions load the strings into the static table and return OneLanguage.Strings,
 * which is static and shared across requests.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Source;
using One;
using One.MesReport;
using One.Tables;

namespace Warehouse.WebApi
{
    public partial class LanguageController : BaseController
    {

        [HttpPost]
        [Route("api/oneLanguage/importDictXlsx")]
        public IHttpActionResult ImportDictXlsx()
        {
            // The whole raw POST body is treated as the spreadsheet file and handed to ImportDict
            // together with the open source.
            var file = Request.PostData;
            using (var mes = OneSources.MesMain(true))
            {
                ImportDict(file, mes);
                return Success(null, false, false);
            }

        }

        [HttpGet]
        [Route("api/oneLanguage/load")]
        public IHttpActionResult Load(bool force = true)
        {
            using (var mes = OneSources.MesMain(true))
            {
                OneLanguage.Load(mes, force);
                return Success(OneLanguage.Strings, false, false);
            }
        }


        [HttpGet, HttpPost]
        [Route("api/oneLanguage/listStrings")]
        public IHttpActionResult ListStrings()
        {
            using (var mes = OneSources.MesMain(true))
            {
                // Unlike Load, this action always passes false for the force flag before returning
                // the shared strings.
                OneLanguage.Load(mes, false);
                return Success(OneLanguage.Strings, false, false);
            }
        }

    }
}
