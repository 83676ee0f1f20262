// Stand-in for the Peldanor U9 ERP's web API (http://203.0.113.10/u9c/webapi/...), which OneMesGroup's Peldanor.ErpClient
// calls under the Peldanor profiles: MesGroup.Api's MES/CallErpStockIn (RcvRptDoc) and MES/CallErpReturnMaterial
// (MaterialDeliveryDoc). Written from that caller alone. GET OAuth2/AuthLogin checks the client id and secret, and
// that the user may sign in to the enterprise and organisation, against its JSON file
// ({"clientid","clientsecret","users":[{code, entCode, orgCodes}]}), and answers a new token in Data.
// POST RcvRptDoc/Create and MaterialDeliveryDoc/Create take that token in the header "token" and an array of
// documents; each needs lines with a quantity above zero (RcvQty, IssuedQty). The documents are numbered
// (RCV|MDD, organisation, date, sequence; a DocNo given is kept) and Data answers the numbers as JSON text.
// Every answer is {"ResCode","Success","ResMsg","Data"}.
// Start: dotnet PeldanorErpServer.dll [--url=http://127.0.0.1:8097 | --port=8097] [--data=peldanor.json]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PeldanorErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8097"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "peldanor.json")).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each sign-in.</summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var sessions = new ConcurrentDictionary<string, string>();
            var sequence = 0;

            app.MapGet("/u9c/webapi/OAuth2/AuthLogin", (HttpRequest request) =>
            {
                var data = JsonNode.Parse(File.ReadAllText(dataFile));
                string Query(string name) => request.Query[name].ToString();
                if (Query("clientid") != (string)data["clientid"] || Query("clientsecret") != (string)data["clientsecret"]) return Answer(false, "客户端无效。");
                var user = data["users"].AsArray().FirstOrDefault(x => (string)x["code"] == Query("userCode"));
                if (user == null) return Answer(false, "用户【" + Query("userCode") + "】不存在。");
                if ((string)user["entCode"] != Query("entCode") || !user["orgCodes"].AsArray().Any(x => (string)x == Query("orgCode")))
                    return Answer(false, "用户【" + Query("userCode") + "】不能登录企业【" + Query("entCode") + "】的组织【" + Query("orgCode") + "】。");
                var token = Guid.NewGuid().ToString("N");
                sessions[token] = Query("orgCode");
                return Answer(true, "", token);
            });

            app.MapPost("/u9c/webapi/{document}/Create", async (HttpContext context, string document) =>
            {
                var (prefix, linesName, quantityName) = document switch
                {
                    "RcvRptDoc" => ("RCV", "RcvRptDocLines", "RcvQty"),
                    "MaterialDeliveryDoc" => ("MDD", "MaterialDeliveryDocLines", "IssuedQty"),
                    _ => (null, null, null),
                };
                if (prefix == null) return Results.NotFound();
                if (!sessions.TryGetValue(context.Request.Headers["token"].ToString(), out var org)) return Answer(false, "登录凭证无效。");

                var documents = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonArray;
                if (documents == null || documents.Count == 0) return Answer(false, "没有单据。");
                var numbers = new JsonArray();
                foreach (var item in documents)
                {
                    var lines = item?[linesName] as JsonArray;
                    if (lines == null || lines.Count == 0) return Answer(false, "单据没有行。");
                    if (lines.Any(x => ((double?)x?[quantityName] ?? 0) <= 0)) return Answer(false, "单据行的数量必须大于零。");
                    var number = (string)item["DocNo"];
                    if (string.IsNullOrEmpty(number)) number = prefix + org + DateTime.Now.ToString("yyyyMMdd") + Interlocked.Increment(ref sequence).ToString("0000");
                    numbers.Add(number);
                }
                return Answer(true, "", numbers.ToJsonString());
            });
            app.Start();
            return app;
        }

        static IResult Answer(bool success, string message, string data = null) => Results.Json(new JsonObject { ["ResCode"] = success ? 0 : 1, ["Success"] = success, ["ResMsg"] = message, ["Data"] = data });
    }
}
