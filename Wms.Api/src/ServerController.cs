/*
 * Exposes two server endpoints. One loads the language table from the MesGroup source and returns
 * every string as camel-cased JSON. The other resolves one text from an id and a Chinese string
 * through Lang.First.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using One.Wms.Wh;
using One.Wms.Web;
using System;
using One;

namespace One.Wms.Web
{
    [Api("Server")]
    public class ServerController : ControllerBase
    {
        public void ListLanguageStrings()
        {
            using (IDbClient client = OneSources.MesGroup(true))
            {
                OneLanguage.Load(client, false);

                // The strings are serialized before the using block disposes the client.
                Json response = Json.From(OneLanguage.Strings, false);
                response = response.Camel();

                Response.Data = response;
            }
        }

        public void LangFirst()
        {
            int id = Request.Parameter("id").Int32();
            string chinese = Request.Parameter("chinese");

            string s = Lang.First(id, chinese);

            // The response echoes both inputs next to the resolved text.
            var result = new { id, chinese, text = s };
            Response.Data = Json.From(result).Camel();
        }
    }
}
