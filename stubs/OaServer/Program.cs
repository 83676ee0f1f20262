// Stand-in for the OA system's HRM REST API (http://oa.example/api/hrm/resful/...), which 001's crons
// OA分部数据同步, OA部门数据同步 and OA用户数据同步 read. Written from those callers alone: it checks the
// signature they send (headers key = MD5(key + ts) in upper-case hex, and ts), and answers their POST
// {pagesize, updatetime} with {"code":"1","data":{"dataList":[...]}} from the HR data it holds in a JSON
// file ({"subcompanies":[...],"departments":[...],"users":[...]}): the rows modified after updatetime, at
// most pagesize of them. Start: dotnet OaServer.dll [--url=http://127.0.0.1:8091 | --port=8091] [--data=oa.json] [--key=...]
using System;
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

namespace OaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8091"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "oa.json"), Arg("--key=") ?? "YOUR_OA_KEY").WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile, string key)
        {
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
                var pagesize = (int?)body["pagesize"] ?? 10;
                var updatetime = (string)body["updatetime"] ?? "";
                var data = JsonNode.Parse(File.ReadAllText(dataFile))[list]?.AsArray() ?? new JsonArray();
                var rows = data.Where(x => string.CompareOrdinal((string)x["modified"] ?? "", updatetime) > 0).Take(pagesize).Select(x => x.DeepClone()).ToArray();
                return Results.Json(new JsonObject { ["code"] = "1", ["data"] = new JsonObject { ["dataList"] = new JsonArray(rows), ["totalSize"] = rows.Length } });
            });
            app.Start();
            return app;
        }
    }
}
