// Stand-in for the portal's server (setting portal-url). Its licence functions: MesGroup.Cron's cron SyncPortalLicense
// asks for the group's licence keys (POST {url}/Group/ListLicenseKey) and each licence (Group/GetLicense),
// in the Apewer API shape {"status","message","data"}. The licence check stays in force: this stand-in holds
// no licence and refuses every such request, naming what was asked and for which group-key.
// Its account list: OneMesGroup's Account/ListPortalUsers posts {url}/Account/ListMeltezaUsers with data {user}, and
// gets {"status":"ok","data":[...]}: the portal accounts of its JSON file ({"users":[{key, account, name}]})
// whose account or name holds the given user text (all of them for an empty one).
// Start: dotnet PortalServer.dll [--url=http://127.0.0.1:8093 | --port=8093] [--data=portal.json]
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PortalServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8093"), Arg("--data=")).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file (portal.json beside the program when null) is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile = null)
        {
            dataFile ??= Path.Combine(AppContext.BaseDirectory, "portal.json");
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost("/Account/ListMeltezaUsers", async (HttpContext context) =>
            {
                var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                var user = (string)body?["data"]?["user"] ?? "";
                var users = JsonNode.Parse(File.ReadAllText(dataFile))["users"]?.AsArray() ?? new JsonArray();
                var found = users.Where(x => ((string)x["account"] ?? "").Contains(user) || ((string)x["name"] ?? "").Contains(user)).Select(x => x.DeepClone()).ToArray();
                return Results.Json(new JsonObject { ["status"] = "ok", ["data"] = new JsonArray(found) });
            });
            app.MapPost("/{application}/{function}", (HttpContext context, string application, string function) =>
                Results.Json(new { status = "error", message = $"许可证服务器拒绝了 {application}/{function}：组 {context.Request.Headers["group-key"]} 没有许可证。" }));
            app.Start();
            return app;
        }
    }
}
