/*
 * Exposes the named variables held by One.MesReport.Variables over HTTP: list all, read one and
 * write one. Each action builds its reply with Apewer.Json and returns it as text with content
 * type text/json rather than through a serializer.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Web;
using One;
using One.MesReport;
using System.Collections.Generic;

namespace Warehouse.WebApi
{
    public class RootController : Apewer.AspNetBridge.ApiController
    {

        [HttpGet, HttpPost, Route("api/variables/list")]
        public IHttpActionResult ListVariables()
        {
            One.MesReport.Variable[] variables = One.MesReport.Variables.List();
            // Produces an array of objects, one per variable, each carrying only name and value.
            Apewer.Json j = Apewer.Json.NewArray();
            foreach (One.MesReport.Variable one in variables)
            {
                Apewer.Json o = Apewer.Json.NewObject();
                o.SetProperty("name", one.Name);
                o.SetProperty("value", one.Value);
                j.AddItem(o);
            }
            string json = j.ToString(true);
            return this.Text(json, "text/json");
        }

        [HttpGet, HttpPost, Route("api/variables/get")]
        public IHttpActionResult VariablesGet(string name)
        {
            // The reply echoes the name as requested, alongside whatever Get returns for it.
            string value = One.MesReport.Variables.Get(name);
            Apewer.Json r = Apewer.Json.NewObject();
            r.SetProperty("name", name);
            r.SetProperty("value", value);
            string json = r.ToString(true);
            return this.Text(json, "text/json");
        }

        [HttpGet, HttpPost, Route("api/variables/set")]
        public IHttpActionResult VariablesSet(string name, string value)
        {
            // Set reports failure through its returned string; the reply echoes the requested name
            // and value whether or not an error came back.
            string error = One.MesReport.Variables.Set(name, value);
            Apewer.Json r = Apewer.Json.NewObject();
            r.SetProperty("name", name);
            r.SetProperty("value", value);
            r.SetProperty("error", error);
            string json = r.ToString(true);
            return this.Text(json, "text/json");
        }
    }

}
