// Stand-in for the Wellalin AGV system's open API ({AgvHost}/api/OpenApi/{function}, JSON body), which OneMesGroup's
// Wellalin.Service calls for MesGroup.Api's MES/SyncBatchInfo, SyncMaterialInfo, SyncSupplierInfo and CallAgv (profile sylerex).
// Written from that caller alone. UpdateMaterialInfo {MatCode, Unit, MatDesc}, UpdateManufactorInfo {SupplierCode,
// SupplierDesc} and UpdateParentBatchInfo {MatCode, BatchNumber, Count} keep the material, supplier or parent batch
// (in memory) when its code is given (and, for a batch, a count above zero). MesToCallMaterial {Line, WksId,
// SubBatchNumber, Cover} sends a cart to the workstation when the line and its workstation are in its JSON file
// ({"lines":[{line, workstations:[...]}]}) and a sub-batch is given. It answers {"State":1,"Message","ResultData":
// the task number}, or State -1 with the reason in Message.
// Start: dotnet WellalinAgvServer.dll [--url=http://127.0.0.1:8100 | --port=8100] [--data=wellalin.json]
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

namespace WellalinAgvServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8100"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "wellalin.json")).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var records = new ConcurrentDictionary<string, JsonNode>();
            var sequence = 0;

            app.MapPost("/api/OpenApi/{function}", async (HttpContext context, string function) =>
            {
                var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
                string Text(string name) => body[name]?.ToString() ?? "";
                IResult Keep(string kind, string code)
                {
                    if (code.Length == 0) return Answer("未指定" + kind + "编码。");
                    records[kind + "|" + code] = body.DeepClone();
                    return Answer(null, kind + "【" + code + "】已更新。");
                }
                switch (function)
                {
                    case "UpdateMaterialInfo":
                        return Keep("物料", Text("MatCode"));
                    case "UpdateManufactorInfo":
                        return Keep("供应商", Text("SupplierCode"));
                    case "UpdateParentBatchInfo":
                        if (!(double.TryParse(Text("Count"), out var count) && count > 0)) return Answer("母批【" + Text("BatchNumber") + "】的数量无效。");
                        return Keep("母批", Text("BatchNumber"));
                    case "MesToCallMaterial":
                        var line = JsonNode.Parse(File.ReadAllText(dataFile))["lines"].AsArray().FirstOrDefault(x => (string)x["line"] == Text("Line"));
                        if (line == null) return Answer("产线【" + Text("Line") + "】不存在。");
                        if (!line["workstations"].AsArray().Any(x => (string)x == Text("WksId"))) return Answer("产线【" + Text("Line") + "】没有机台【" + Text("WksId") + "】。");
                        if (Text("SubBatchNumber").Length == 0) return Answer("未指定子批。");
                        var task = "AGV" + DateTime.Now.ToString("yyyyMMdd") + Interlocked.Increment(ref sequence).ToString("0000");
                        return Results.Json(new JsonObject { ["State"] = 1, ["Message"] = "已派车至机台【" + Text("WksId") + "】。", ["ResultData"] = task });
                    default:
                        return Results.NotFound();
                }
            });
            app.Start();
            return app;
        }

        static IResult Answer(string error, string message = null) => Results.Json(new JsonObject { ["State"] = error == null ? 1 : -1, ["Message"] = error ?? message });
    }
}
