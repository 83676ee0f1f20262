// Stand-in for the portal's licence server (setting portal-url), from which 001's cron SyncPortalLicense
// asks for the group's licence keys (POST {url}/Group/ListLicenseKey) and each licence (Group/GetLicense),
// in the Apewer API shape {"status","message","data"}. The licence check stays in force: this stand-in holds
// no licence and refuses every request, naming what was asked and for which group-key.
// Start: dotnet PortalServer.dll [--url=http://127.0.0.1:8093 | --port=8093]
using System.Linq;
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
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8093")).WaitForShutdown();
        }

        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost("/{application}/{function}", (HttpContext context, string application, string function) =>
                Results.Json(new { status = "error", message = $"许可证服务器拒绝了 {application}/{function}：组 {context.Request.Headers["group-key"]} 没有许可证。" }));
            app.Start();
            return app;
        }
    }
}
