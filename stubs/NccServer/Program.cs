// Stand-in for the NCC ERP's user-defined document lists (http://erp.example:9922/bd_defdoc5/{page}/ and
// .../bd_defdoc6/{page}/), which 001's crons 在建工程数据同步 and 研发项目数据同步 read. Written from those
// callers alone: GET or POST /{list}/{page}/ answers {"message":"OK","page":<page count>,"data":[...]}, the
// items of that page ({code, name, org_code, pk_defdoc}) from the lists it holds in a JSON file
// ({"bd_defdoc5":[...],"bd_defdoc6":[...]}); an unknown list gets another message.
// Start: dotnet NccServer.dll [--url=http://127.0.0.1:8092 | --port=8092] [--data=ncc.json] [--page-size=100]
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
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

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile, int pageSize)
        {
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
            app.Start();
            return app;
        }
    }
}
