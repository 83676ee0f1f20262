// Stand-in for the OA system. Written from its callers alone:
// - Its HRM REST API (http://oa.example/api/hrm/resful/..., setting oa-hrm-url), which MesGroup.Cron's crons OA分部数据同步,
//   OA部门数据同步 and OA用户数据同步 read, and OneMesGroup's MeltezaOaClient.HrmPost (setting oa-url). It checks the
//   signature they send (headers key = MD5(key + ts) in upper-case hex, and ts), and answers their POST
//   {pagesize, updatetime} (HrmPost: {header, params: {...}}) with {"code":"1","data":{"dataList":[...]}} from the
//   HR data it holds in a JSON file ({"subcompanies":[...],"departments":[...],"users":[...]}): the rows modified
//   after updatetime that hold every other given parameter, at most pagesize of them.
// - The workflow API that MeltezaOaClient's FlowPost and FlowGet call (setting oa-url). POST /api/ec/dev/auth/regist
//   (header appid) answers {status, secrit, spk}: a secret for the appid and this server's RSA public key (DER,
//   base64; the key pair is made at start). POST /api/ec/dev/auth/applytoken (headers appid, secret = the secret
//   encrypted with that key, time) answers {status, token}. The flow calls carry headers token, appid and userid
//   (encrypted likewise); a token not given out here, or expired, gets 401. POST /api/workflow/paService/
//   doCreateRequest (form workflowId, requestName, mainData, detailData, otherParams) creates a request and answers
//   {"code":"SUCCESS","data":{"requestid":n}}, or code PARAM_ERROR when mainData is no JSON array. GET
//   /api/weavernorth/mes/pk/order_pk?orderNo&onlyNo answers {api_status, hasRight, data: {status:"1", ncc_*}} with the
//   NCC keys of that order and batch from the JSON file ({"orders":[{orderNo, onlyNo, ncc_order_head_pk, ...}]}),
//   or data.status "0" with a message for an order it doesn't hold.
// - The model API of MeltezaOaClient.Model (setting oa-url): POST /api/cube/restful/interface/saveOrUpdateModeData/
//   {model} (form datajson = {data:[{header, mainTable}], header:{appid, ts, sign}}) checks sign = MD5(appid +
//   module id + ts) in lower-case hex and answers {"status":"1","data":[{"id":n}]}, one id per saved row, or
//   status "0" with a message.
// Start: dotnet OaServer.dll [--url=http://127.0.0.1:8091 | --port=8091] [--data=oa.json] [--key=...] [--module-id=123456]
using System;
using System.Collections.Concurrent;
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

namespace OaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8091"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "oa.json"), Arg("--key=") ?? "YOUR_OA_KEY", Arg("--module-id=") ?? "123456").WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile, string key, string moduleId = "123456")
        {
            var rsa = RSA.Create(2048);
            var secrets = new ConcurrentDictionary<string, string>();
            var tokens = new ConcurrentDictionary<string, (string AppId, DateTime Expiry)>();
            var lastId = 0;
            JsonNode Data(string list) => JsonNode.Parse(File.ReadAllText(dataFile))[list];
            string Decrypt(string base64)
            {
                try { return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(base64 ?? ""), RSAEncryptionPadding.Pkcs1)); }
                catch (FormatException) { return null; }
                catch (CryptographicException) { return null; }
            }
            // The OA user id of a flow call, or null when its token or user id is not valid.
            string FlowUser(HttpRequest request)
            {
                string appid = request.Headers["appid"];
                if (!tokens.TryGetValue((string)request.Headers["token"] ?? "", out var token) || token.AppId != appid || token.Expiry < DateTime.Now) return null;
                return Decrypt(request.Headers["userid"]);
            }

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost("/api/hrm/resful/{function}", async (HttpContext context, string function) =>
            {
                string list = function switch
                {
                    "getHrmsubcompanyWithPage" => "subcompanies",
                    "getHrmdepartmentWithPage" => "departments",
                    "getHrmUserInfoWithPage" => "users",
                    _ => null,
                };
                if (list == null) return Results.NotFound();

                string ts = context.Request.Headers["ts"];
                var sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(key + ts)));
                if (ts == null || context.Request.Headers["key"] != sign) return Results.Json(new { code = "0", msg = "签名无效。" });

                var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) ?? new JsonObject();
                var parameters = body["params"] as JsonObject ?? body.AsObject();
                var pagesize = (int?)parameters["pagesize"] ?? 10;
                var updatetime = (string)parameters["updatetime"] ?? "";
                var filters = parameters.Where(x => x.Key != "pagesize" && x.Key != "updatetime" && x.Value?.ToString().Length > 0).ToArray();
                var data = Data(list)?.AsArray() ?? new JsonArray();
                var rows = data.Where(x => string.CompareOrdinal((string)x["modified"] ?? "", updatetime) > 0 && filters.All(f => x[f.Key]?.ToString() == f.Value.ToString()))
                    .Take(pagesize).Select(x => x.DeepClone()).ToArray();
                return Results.Json(new JsonObject { ["code"] = "1", ["data"] = new JsonObject { ["dataList"] = new JsonArray(rows), ["totalSize"] = rows.Length } });
            });

            app.MapPost("/api/ec/dev/auth/regist", (HttpContext context) =>
            {
                string appid = context.Request.Headers["appid"];
                if (string.IsNullOrEmpty(appid)) return Results.Json(new { status = false, errmsg = "缺少 appid。" });
                var secret = secrets.GetOrAdd(appid, _ => Guid.NewGuid().ToString());
                return Results.Json(new { status = true, secrit = secret, spk = Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()) });
            });
            app.MapPost("/api/ec/dev/auth/applytoken", (HttpContext context) =>
            {
                string appid = context.Request.Headers["appid"];
                if (!secrets.TryGetValue(appid ?? "", out var secret)) return Results.Json(new { status = false, msg = "appid 未注册。" });
                if (Decrypt(context.Request.Headers["secret"]) != secret) return Results.Json(new { status = false, msg = "secret 无效。" });
                var seconds = int.TryParse(context.Request.Headers["time"], out var time) && time > 0 ? time : 1800;
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = (appid, DateTime.Now.AddSeconds(seconds));
                return Results.Json(new { status = true, token });
            });
            app.MapPost("/api/workflow/paService/doCreateRequest", async (HttpContext context) =>
            {
                if (FlowUser(context.Request) == null) return Results.Json(new { code = "NO_PERMISSION", errMsg = new { msg = "token 或 userid 无效。" } }, statusCode: 401);
                var form = await context.Request.ReadFormAsync();
                JsonNode mainData;
                try { mainData = JsonNode.Parse(form["mainData"].ToString()); }
                catch (System.Text.Json.JsonException) { mainData = null; }
                if (!int.TryParse(form["workflowId"], out _) || mainData is not JsonArray)
                    return Results.Json(new { code = "PARAM_ERROR", errMsg = new { msg = "workflowId 或 mainData 无效。" } });
                return Results.Json(new { code = "SUCCESS", data = new { requestid = Interlocked.Increment(ref lastId) }, errMsg = new { } });
            });
            app.MapGet("/api/weavernorth/mes/pk/order_pk", (HttpContext context, string orderNo, string onlyNo) =>
            {
                if (FlowUser(context.Request) == null) return Results.Json(new { code = "NO_PERMISSION", errMsg = new { msg = "token 或 userid 无效。" } }, statusCode: 401);
                var order = (Data("orders")?.AsArray() ?? new JsonArray()).FirstOrDefault(x => (string)x["orderNo"] == orderNo && (string)x["onlyNo"] == onlyNo);
                var data = order?.DeepClone().AsObject() ?? new JsonObject { ["msg"] = $"未找到订单【{orderNo}】唯一号【{onlyNo}】。" };
                data["status"] = order == null ? "0" : "1";
                return Results.Json(new JsonObject { ["api_status"] = true, ["hasRight"] = true, ["data"] = data });
            });
            app.MapPost("/api/cube/restful/interface/saveOrUpdateModeData/{model}", async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                JsonNode datajson;
                try { datajson = JsonNode.Parse(form["datajson"].ToString()); }
                catch (System.Text.Json.JsonException) { datajson = null; }
                var header = datajson?["header"];
                var sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes((string)header?["appid"] + moduleId + (string)header?["ts"]))).ToLowerInvariant();
                if (header == null || (string)header["sign"] != sign) return Results.Json(new { status = "0", msg = "签名无效。" });
                if (datajson["data"] is not JsonArray rows || rows.Any(x => x?["mainTable"] == null)) return Results.Json(new { status = "0", msg = "缺少 mainTable。" });
                return Results.Json(new { status = "1", data = rows.Select(x => new { id = Interlocked.Increment(ref lastId) }).ToArray() });
            });
            app.Start();
            return app;
        }
    }
}
