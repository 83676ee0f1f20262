// Stand-in for the cloud platform's open API, to which the group pushes its organisation: MesGroup.Cron's cron
// SyncPortalInfoToCloud (setting cloud-api; POST {url}/Open/SyncDepartment|SyncUser|SyncRole, header orgKey)
// and OneMesGroup's GalvevexCloud.SyncService run by MesGroup.Cron's AccountSync (url, org key and token from mes_group's
// _server_config; POST {url}/open/SaveMesGroupRoles|Users|Proofs|RoleMembers, headers org-key and token).
// Requests are in the Apewer API shape {"application","function","data"}. It keeps the last data of each
// function per organisation in {data folder}/{org}/{function}.json and answers {"status":"ok","data":{"count":n}},
// n being the items received; a request without an organisation key is refused.
// Start: dotnet CloudServer.dll [--url=http://127.0.0.1:8094 | --port=8094] [--data=cloud-data]
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CloudServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8094"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "cloud-data")).WaitForShutdown();
        }

        public static WebApplication Start(string url, string dataFolder)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost("/{application}/{function}", async (HttpContext context, string function) =>
            {
                string org = context.Request.Headers["orgKey"];
                if (string.IsNullOrEmpty(org)) org = context.Request.Headers["org-key"];
                if (string.IsNullOrEmpty(org) || org.IndexOfAny(Path.GetInvalidFileNameChars()) > -1) return Results.Json(new { status = "error", message = "缺少组织标识。" });

                var data = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())?["data"];
                var items = data as JsonArray ?? (data as JsonObject)?.Select(x => x.Value).OfType<JsonArray>().FirstOrDefault();
                Directory.CreateDirectory(Path.Combine(dataFolder, org));
                File.WriteAllText(Path.Combine(dataFolder, org, function + ".json"), data?.ToJsonString() ?? "null");
                return Results.Json(new JsonObject { ["status"] = "ok", ["data"] = new JsonObject { ["count"] = items?.Count ?? 0 } });
            });
            app.Start();
            return app;
        }
    }
}
