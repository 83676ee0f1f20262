// Stand-in for the NCC ERP, written from its callers alone:
// - Its user-defined document lists (http://erp.example:9922/bd_defdoc5/{page}/ and .../bd_defdoc6/{page}/, setting
//   ncc-defdoc-url), which MesGroup.Cron's crons 在建工程数据同步 and 研发项目数据同步 read: GET or POST /{list}/{page}/ answers
//   {"message":"OK","page":<page count>,"data":[...]}, the items of that page ({code, name, org_code, pk_defdoc})
//   from the lists it holds in a JSON file ({"bd_defdoc5":[...],"bd_defdoc6":[...]}); an unknown list gets another
//   message.
// - Its material view (http://.../view_bom_zlcp/, setting ncc-bom-url), which OneMesGroup's MeltezaNccClient.GetMaterialInfo
//   reads: POST form MAT=... answers {"data":[...]}, the items of the file's "view_bom_zlcp" list whose MAT is that.
// - The OpenJDK service beside NCC (setting ncc-openjdk-url) that MeltezaNccClient has encrypt and sign for it: POST /
//   {Cmd:"Ncc", Func, Args} answers {"data":{"result":...}}: for PubEncrypt, Args.encryptStr encrypted with the RSA
//   public key Args.rsaPublicKey (DER, base64; PKCS#1 padding), in base64; for GetSha256, the HMAC-SHA256 of
//   Args.textStr keyed with Args.keyStr, in lower-case hex.
// - Its open API (setting ncc-url), as MeltezaNccClient calls it. POST /nccloud/opm/accesstoken?grant_type=
//   client_credentials&client_id&usercode&client_secret&password&signature answers {"success":true,"data":
//   {access_token, security_key, refresh_token, expires_in, ts}} (milliseconds); the secret and password come encrypted
//   with NCC's public key, which this stand-in can't read: it checks only that they are there. The document calls
//   POST /nccloud/api/ic/{bill}/... carry headers access_token (one given out here), client_id and signature, and a
//   JSON body of documents ({head, body:[...]}, {param, paramlist:[...]} or {bean, bodys:[...]}, one or an array). A
//   save answers {"success":true,"data":[{"ic.{Vo}HeadVO":{...},"ic.{Vo}BodyVO":[...]}]}, one item per document: the
//   head's and lines' fields as sent, with a new cgeneralhid and vbillcode, vtrantypecode from the head's transaction
//   or bill type, and per line a new cgeneralbid, crowno, nnum and nassistnum (the line's quantity, or its out
//   quantity noutassistnum) and ninvoicenum (= nnum). Vo
//   follows the bill: saleoutext SaleOut, generaloutext GeneralOut, generalinext GeneralIn, productinext FinProdIn,
//   materialoutext MaterialOut, billext PurchaseIn. A .../operation/delete with {pk_generalh:[...]} removes those
//   documents of the ones saved since start. Failures answer {"success":false,"message":...}.
// Start: dotnet NccServer.dll [--url=http://127.0.0.1:8092 | --port=8092] [--data=ncc.json] [--page-size=100]
using System;
using System.Collections.Concurrent;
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

namespace NccServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8092"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "ncc.json"), int.Parse(Arg("--page-size=") ?? "100")).WaitForShutdown();
        }

        static readonly Dictionary<string, string> Vos = new Dictionary<string, string>
        {
            ["saleoutext"] = "SaleOut", ["generaloutext"] = "GeneralOut", ["generalinext"] = "GeneralIn",
            ["productinext"] = "FinProdIn", ["materialoutext"] = "MaterialOut", ["billext"] = "PurchaseIn",
        };

        static IResult Failure(string message) => Results.Json(new { success = false, message });

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile, int pageSize)
        {
            var tokens = new ConcurrentDictionary<string, string>();
            var documents = new ConcurrentDictionary<string, string>();
            var lastId = 0L;
            string NewId() => DateTime.Now.ToString("yyMMddHHmm") + Interlocked.Increment(ref lastId).ToString("D10");

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapMethods("/{list}/{page:int}/", new[] { "GET", "POST" }, (string list, int page) =>
            {
                var items = JsonNode.Parse(File.ReadAllText(dataFile))[list]?.AsArray();
                if (items == null) return Results.Json(new { message = "档案 " + list + " 不存在。" });
                var pages = (items.Count + pageSize - 1) / pageSize;
                var data = items.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize).Select(x => x.DeepClone()).ToArray();
                return Results.Json(new JsonObject { ["message"] = "OK", ["page"] = pages, ["data"] = new JsonArray(data) });
            });
            app.MapPost("/view_bom_zlcp/", async (HttpContext context) =>
            {
                var material = (await context.Request.ReadFormAsync())["MAT"].ToString();
                var items = JsonNode.Parse(File.ReadAllText(dataFile))["view_bom_zlcp"]?.AsArray() ?? new JsonArray();
                return Results.Json(new JsonObject { ["data"] = new JsonArray(items.Where(x => (string)x["MAT"] == material).Select(x => x.DeepClone()).ToArray()) });
            });

            app.MapPost("/", async (HttpContext context) =>
            {
                var request = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                var args = request?["Args"];
                if (args == null) return Results.Json(new { code = 400, message = "缺少 Args。" });
                string result;
                try
                {
                    switch ((string)request?["Func"])
                    {
                        case "PubEncrypt":
                            using (var rsa = RSA.Create())
                            {
                                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String((string)args["rsaPublicKey"] ?? ""), out _);
                                result = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes((string)args["encryptStr"] ?? ""), RSAEncryptionPadding.Pkcs1));
                            }
                            break;
                        case "GetSha256":
                            result = Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes((string)args["keyStr"] ?? ""), Encoding.UTF8.GetBytes((string)args["textStr"] ?? "")));
                            break;
                        default:
                            return Results.Json(new { code = 404, message = "不支持的函数 " + (string)request?["Func"] + "。" });
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
                {
                    return Results.Json(new { code = 400, message = ex.Message });
                }
                return Results.Json(new { code = 200, data = new { result } });
            });

            app.MapPost("/nccloud/opm/accesstoken", (HttpContext context) =>
            {
                var query = context.Request.Query;
                if (query["grant_type"] != "client_credentials") return Failure("grant_type 无效。");
                var missing = new[] { "client_id", "usercode", "client_secret", "password", "signature" }.FirstOrDefault(x => string.IsNullOrEmpty(query[x]));
                if (missing != null) return Failure("缺少参数 " + missing + "。");
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = query["client_id"];
                var data = new { access_token = token, security_key = Guid.NewGuid().ToString("N"), refresh_token = Guid.NewGuid().ToString("N"), expires_in = 3600000L, ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                return Results.Json(new { success = true, data });
            });
            app.MapPost("/nccloud/api/ic/{bill}/{**action}", async (HttpContext context, string bill, string action) =>
            {
                if (!tokens.TryGetValue((string)context.Request.Headers["access_token"] ?? "", out var client) || client != context.Request.Headers["client_id"])
                    return Failure("access_token 无效。");
                if (string.IsNullOrEmpty(context.Request.Headers["signature"])) return Failure("缺少签名。");
                if (!Vos.TryGetValue(bill, out var vo)) return Failure("接口 " + bill + "/" + action + " 不存在。");
                var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());

                if (action.EndsWith("delete"))
                {
                    var keys = (body?["pk_generalh"] as JsonArray)?.Select(x => (string)x).ToArray() ?? new string[0];
                    var unknown = keys.FirstOrDefault(x => !documents.ContainsKey(x));
                    if (keys.Length < 1 || unknown != null) return Failure("单据 " + unknown + " 不存在。");
                    foreach (var key in keys) documents.TryRemove(key, out _);
                    return Results.Json(new { success = true, message = "已删除 " + keys.Length + " 张单据。" });
                }

                var items = new JsonArray();
                foreach (var document in body is JsonArray array ? array.ToArray() : new[] { body })
                {
                    var head = (document?["head"] ?? document?["param"] ?? document?["bean"]) as JsonObject;
                    var lines = (document?["body"] ?? document?["paramlist"] ?? document?["bodys"]) as JsonArray;
                    if (head == null || lines == null || lines.Count < 1) return Failure("单据缺少表头或表体。");
                    var headVo = head.DeepClone().AsObject();
                    var hid = NewId();
                    headVo["cgeneralhid"] = hid;
                    headVo["vbillcode"] = vo + hid;
                    headVo["vtrantypecode"] = (string)head["vtrantypecode"] ?? (string)head["ctrantypeid"] ?? (string)head["transType"] ?? (string)head["cbilltypecode"];
                    var bodyVo = new JsonArray();
                    for (var i = 0; i < lines.Count; i++)
                    {
                        var line = lines[i].DeepClone().AsObject();
                        var number = (line["nnum"] ?? line["qty"] ?? line["noutassistnum"])?.ToString();
                        line["cgeneralhid"] = hid;
                        line["cgeneralbid"] = NewId();
                        if (string.IsNullOrEmpty(line["crowno"]?.ToString())) line["crowno"] = ((i + 1) * 10).ToString();
                        line["nnum"] = number;
                        line["nassistnum"] = (line["nassistnum"] ?? line["assistQty"])?.ToString() ?? number;
                        line["ninvoicenum"] = number;
                        bodyVo.Add(line);
                    }
                    documents[hid] = (string)headVo["vbillcode"];
                    items.Add(new JsonObject { ["ic." + vo + "HeadVO"] = headVo, ["ic." + vo + "BodyVO"] = bodyVo });
                }
                return Results.Json(new JsonObject { ["success"] = true, ["message"] = null, ["data"] = items });
            });
            app.Start();
            return app;
        }
    }
}
