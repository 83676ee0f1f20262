// Stand-in for the Jalvirio ERP's script endpoints (POST {site}/app/site/hosting/restlet.nl?script=N&deploy=1),
// which 004's Jalvirio.ErpClient calls (006 Open/JalvirioErpTest, JalvirioErpInf05; 012 Test/JalvirioErpTest;
// the stock-in of the jalvirio profile). Written from that caller alone: it checks the OAuth 1.0 HMAC-SHA256
// signature in the Authorization header (consumer key and token, signed with both secrets) and answers the
// item-code query of script inf05 ({itemcode1, power, level}) with {"code":200,"errorMessage":null,"data":[...]}:
// the items of its JSON file ({"inf05":[{itemcode1, itemcode2, power, level}]}) that match every field the
// request gives. A bad signature gets 401; another script gets code 404.
// Start: dotnet JalvirioErpServer.dll [--url=http://127.0.0.1:8095 | --port=8095] [--data=jalvirio.json] [--inf05=705]
//        [--consumer-key=... --consumer-secret=... --token=... --token-secret=...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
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
                Arg("--token=", "ACCESS_TOKEN_PLACEHOLDER"), Arg("--token-secret=", "TOKEN_SECRET_PLACEHOLDER")).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile, int inf05, string consumerKey, string consumerSecret, string token, string tokenSecret)
        {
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

                if (request.Query["script"] != inf05.ToString()) return Results.Json(new { code = 404, errorMessage = "脚本 " + request.Query["script"] + " 不存在。" });
                var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
                var items = JsonNode.Parse(File.ReadAllText(dataFile))["inf05"].AsArray().Where(item =>
                    body.All(field => field.Value == null || field.Value.ToString().Length == 0 || item[field.Key]?.ToString() == field.Value.ToString()));
                return Results.Json(new JsonObject { ["code"] = 200, ["errorMessage"] = null, ["data"] = new JsonArray(items.Select(x => x.DeepClone()).ToArray()) });
            });
            app.Start();
            return app;
        }

        static string Escape(string text) => Uri.EscapeDataString(text ?? "");
    }
}
