// Stand-in for the Jalvirio ERP's script endpoints (POST {site}/app/site/hosting/restlet.nl?script=N&deploy=1),
// which OneMesGroup's Jalvirio.ErpClient calls (MesGroup.Api's Open/JalvirioErpTest, JalvirioErpInf05; Wms.Api's Test/JalvirioErpTest;
// Jalvirio.ErpService under the profiles jalvirio and segtest). Written from those callers alone: it checks the OAuth 1.0
// HMAC-SHA256 signature in the Authorization header (consumer key and token, signed with both secrets) and answers, each
// with {"code":200, ...} or an error code and message, from its JSON file ({"inf05":[{itemcode1, itemcode2, power,
// level}], "items":[item codes], "shipnotes":[shipping notes]}) and the request:
// - inf05, the item-code query ({itemcode1, power, level}): "errorMessage" and "data", the inf05 items that match every
//   field the request gives.
// - inf11, a pallet stock-in ({externalId, item, line:[{invdetQuantity, inventoryDetail:[{SNqty}]}]}), inf10, a stock
//   return ({externalId, line:[{lineitemId, lineQuantity, Inventorydetail:[{invdetQuantity}]}]}) and inf15, a container
//   delivery ({externalId, shippingnote, line:[{lineitemId, lineQuantity, Inventorydetail:[{invdetQuantity}]}]}):
//   "trainId", a new document number (IR, IT or IF, the date and a running number), and the externalId; refused (code
//   400) where there is no line, an item is not in "items", a line's quantity is not the sum of its details', or the
//   shipping note is not in "shipnotes". inf11 names its error "errorMsg", the others "message".
// - inf13, a shipping note checked ({shipnote, status}): the shipnote and status; an unknown shipnote gets 404.
// A bad signature gets 401; another script gets code 404.
// Start: dotnet JalvirioErpServer.dll [--url=http://127.0.0.1:8095 | --port=8095] [--data=jalvirio.json] [--inf05=705]
//        [--inf10=717 --inf11=711 --inf13=716 --inf15=722] [--consumer-key=... --consumer-secret=... --token=... --token-secret=...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace JalvirioErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name, string value) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length) ?? value;
            Start(Arg("--url=", "http://127.0.0.1:" + Arg("--port=", "8095")), Arg("--data=", Path.Combine(AppContext.BaseDirectory, "jalvirio.json")), int.Parse(Arg("--inf05=", "705")),
                Arg("--consumer-key=", "CONSUMER_KEY_PLACEHOLDER"), Arg("--consumer-secret=", "CONSUMER_SECRET_PLACEHOLDER"),
                Arg("--token=", "ACCESS_TOKEN_PLACEHOLDER"), Arg("--token-secret=", "TOKEN_SECRET_PLACEHOLDER"),
                int.Parse(Arg("--inf10=", "717")), int.Parse(Arg("--inf11=", "711")), int.Parse(Arg("--inf13=", "716")), int.Parse(Arg("--inf15=", "722"))).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile, int inf05, string consumerKey, string consumerSecret, string token, string tokenSecret,
            int inf10 = 717, int inf11 = 711, int inf13 = 716, int inf15 = 722)
        {
            var lastNumber = 0;
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost("/app/site/hosting/restlet.nl", async (HttpContext http) =>
            {
                var request = http.Request;
                var oauth = (request.Headers.Authorization.ToString() ?? "").Split(',')
                    .Select(x => x.Trim().Split('=', 2)).Where(x => x.Length == 2 && x[0].StartsWith("oauth_"))
                    .ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1].Trim('"')));
                var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
                foreach (var pair in request.Query) parameters[pair.Key] = pair.Value.ToString();
                foreach (var pair in oauth.Where(x => x.Key != "oauth_signature")) parameters[pair.Key] = pair.Value;
                var baseUrl = request.Scheme + "://" + request.Host + request.Path;
                var baseText = "POST&" + Escape(baseUrl) + "&" + Escape(string.Join("&", parameters.Select(x => Escape(x.Key) + "=" + Escape(x.Value))));
                string signature;
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Escape(consumerSecret) + "&" + Escape(tokenSecret))))
                    signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseText)));
                if (!oauth.TryGetValue("oauth_signature", out var sent) || sent != signature || oauth.GetValueOrDefault("oauth_consumer_key") != consumerKey || oauth.GetValueOrDefault("oauth_token") != token)
                    return Results.Json(new { error = new { code = "INVALID_LOGIN_ATTEMPT", message = "Invalid login attempt." } }, statusCode: 401);

                var script = request.Query["script"].ToString();
                var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
                var data = JsonNode.Parse(File.ReadAllText(dataFile));
                if (script == inf05.ToString())
                {
                    var items = data["inf05"].AsArray().Where(item =>
                        body.All(field => field.Value == null || field.Value.ToString().Length == 0 || item[field.Key]?.ToString() == field.Value.ToString()));
                    return Results.Json(new JsonObject { ["code"] = 200, ["errorMessage"] = null, ["data"] = new JsonArray(items.Select(x => x.DeepClone()).ToArray()) });
                }
                if (script == inf13.ToString())
                {
                    var shipnote = (string)body["shipnote"];
                    if (!Texts(data["shipnotes"]).Contains(shipnote)) return Results.Json(new { code = 404, message = "发货通知单 " + shipnote + " 不存在。", shipnote, status = (string)null });
                    return Results.Json(new { code = 200, message = (string)null, shipnote, status = (string)body["status"] });
                }
                var prefix = script == inf11.ToString() ? "IR" : script == inf10.ToString() ? "IT" : script == inf15.ToString() ? "IF" : null;
                if (prefix == null) return Results.Json(new { code = 404, errorMessage = "脚本 " + script + " 不存在。" });

                // The lines and their details, as each script names them; a stock-in has one item for all its lines.
                var stockIn = prefix == "IR";
                string detailsName = stockIn ? "inventoryDetail" : "Inventorydetail", detailQuantity = stockIn ? "SNqty" : "invdetQuantity",
                    lineQuantity = stockIn ? "invdetQuantity" : "lineQuantity", lineId = stockIn ? "invdetLineid" : "lineId";
                var known = Texts(data["items"]);
                var lines = (body["line"] as JsonArray ?? new JsonArray()).Select(x => x as JsonObject ?? new JsonObject()).ToArray();
                string error = null;
                if (lines.Length < 1) error = "单据没有明细行。";
                else if (prefix == "IF" && !Texts(data["shipnotes"]).Contains((string)body["shippingnote"])) error = "发货通知单 " + (string)body["shippingnote"] + " 不存在。";
                foreach (var line in lines)
                {
                    if (error != null) break;
                    var details = (line[detailsName] as JsonArray ?? new JsonArray()).Select(x => Number(x?[detailQuantity])).Sum();
                    var quantity = Number(line[lineQuantity]);
                    var item = stockIn ? (string)body["item"] : (string)line["lineitemId"];
                    if (!known.Contains(item)) error = "物料 " + item + " 不存在。";
                    else if (Math.Abs(quantity - details) > 0.000001) error = "明细行 " + line[lineId] + " 的数量 " + quantity + " 与其库存明细的合计 " + details + " 不符。";
                }
                var answer = new JsonObject { ["code"] = error == null ? 200 : 400, [stockIn ? "errorMsg" : "message"] = error, ["externalId"] = (string)body["externalId"] };
                if (error == null) answer["trainId"] = prefix + DateTime.Now.ToString("yyMMdd") + Interlocked.Increment(ref lastNumber).ToString("D5");
                return Results.Json(answer);
            });
            app.Start();
            return app;
        }

        static string Escape(string text) => Uri.EscapeDataString(text ?? "");

        static string[] Texts(JsonNode list) => (list as JsonArray ?? new JsonArray()).Select(x => x?.ToString()).ToArray();

        static double Number(JsonNode node) => double.TryParse(node?.ToString(), out var number) ? number : 0;
    }
}
