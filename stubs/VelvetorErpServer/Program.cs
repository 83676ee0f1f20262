// Stand-in for the Velvetor ERP's web API (POST http://192.168.1.234/ERPAPI/{service}/{function}, JSON body), which
// OneMesGroup's Velvetor.ErpService calls under the profile telvofen: MesGroup.Api's MES/CallErpReturnMaterial (Issue/CreatRecedeIssueDocSV)
// and the WMS's stock-in confirmation (CompRpt/CreateCompRptSrv, Misc/CreateMiscRcvSV), stock return
// (CompRpt/CreateCompRptSrv with IsReturn = 1), warehouse move (TransferIn/CreateTransferInSV), container
// shipping (Ship/CreateShip) and other stock-out (Misc/CreateMiscShipSV). Written from those callers alone.
// It checks each document against its JSON file ({"orgs":[...],"workorders":[{docNo, org, item}]}) and the
// request: a known organisation (Org), a known work order of it (MoDocNo), lines with quantities above zero that add
// up to the header's (RcvQty) or to their bins (Ship), and a returned report line (SrcDocLineID) that it issued.
// It answers {"status","Msg","ErrorCode","Data"}: Data is the document number, for a report
// {DocNo, DocID, Lines:[{DocLineNo, DocLineID, DocLineNum}]} (one per request line, in order), for an issue or ship
// {Data: number, status, Msg, errorCode}.
// Start: dotnet VelvetorErpServer.dll [--url=http://127.0.0.1:8098 | --port=8098] [--data=velvetor.json]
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

namespace VelvetorErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8098"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "velvetor.json")).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request.</summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var sequence = 0;
            var reportLines = new ConcurrentDictionary<long, double>();

                        // The client joins its prefix and path each with a slash of its own (ERPAPI//CompRpt/...): empty segments are skipped.
            app.MapPost("/ERPAPI/{**path}", async (HttpContext context, string path) =>
            {
                var data = JsonNode.Parse(File.ReadAllText(dataFile));
                var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
                var lines = body["Lines"] as JsonArray ?? new JsonArray();
                var org = (string)body["Org"];
                var workorder = (string)body["MoDocNo"];
                var id = Interlocked.Increment(ref sequence);
                string Number(string prefix) => prefix + DateTime.Now.ToString("yyyyMMdd") + id.ToString("0000");

                string error = null;
                if (body.ContainsKey("Org") && !data["orgs"].AsArray().Any(x => (string)x == org)) error = "组织【" + org + "】不存在。";
                else if (body.ContainsKey("MoDocNo") && !data["workorders"].AsArray().Any(x => (string)x["docNo"] == workorder && (org == null || (string)x["org"] == org))) error = "工单【" + workorder + "】不存在。";
                else if (lines.Count == 0) error = "单据没有行。";
                else if (lines.Any(x => Quantity(x["RcvQty"] ?? x["Qty"] ?? x["IssueQty"]) <= 0)) error = "单据行的数量必须大于零。";
                if (error != null) return Answer(error);

                switch (string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries)))
                {
                    case "CompRpt/CreateCompRptSrv":
                        if (lines.Sum(x => Quantity(x["RcvQty"])) != Quantity(body["RcvQty"])) return Answer("行数量之和不等于入库数量。");
                        var returned = (int?)body["IsReturn"] == 1;
                        if (returned && lines.Any(x => !reportLines.ContainsKey(long.TryParse((string)x["SrcDocLineID"], out var line) ? line : 0))) return Answer("退库的完工报告行不存在。");
                        var answer = new JsonArray();
                        for (var i = 0; i < lines.Count; i++)
                        {
                            var lineId = id * 1000L + i + 1;
                            if (!returned) reportLines[lineId] = Quantity(lines[i]["RcvQty"]);
                            answer.Add(new JsonObject { ["DocLineNo"] = ((i + 1) * 10).ToString(), ["DocLineID"] = lineId, ["DocLineNum"] = ((i + 1) * 10).ToString() });
                        }
                        return Answer(null, new JsonObject { ["DocNo"] = Number(returned ? "RT" : "CR"), ["DocID"] = id, ["Lines"] = answer });
                    case "Misc/CreateMiscRcvSV":
                        return Answer(null, Number("MR"));
                    case "TransferIn/CreateTransferInSV":
                        return Answer(null, Number("TI"));
                    case "Ship/CreateShip":
                        if (lines.Any(x => (x["Bins"] as JsonArray ?? new JsonArray()).Sum(y => Quantity(y["Qty"])) != Quantity(x["Qty"]))) return Answer("行数量之和不等于库位数量之和。");
                        return Answer(null, Number("SH"));
                    case "Issue/CreatRecedeIssueDocSV":
                        return Answer(null, new JsonObject { ["Data"] = Number("RI"), ["status"] = true, ["Msg"] = "", ["errorCode"] = "" });
                    case "Misc/CreateMiscShipSV":
                        return Answer(null, new JsonObject { ["Data"] = Number("MS"), ["status"] = true, ["Msg"] = "", ["errorCode"] = "" });
                    default:
                        return Results.NotFound();
                }
            });
            app.Start();
            return app;
        }

        static double Quantity(JsonNode node) => double.TryParse(node?.ToString(), out var value) ? value : 0;

        static IResult Answer(string error, JsonNode data = null) =>
            Results.Json(new JsonObject { ["status"] = error == null, ["Msg"] = error ?? "", ["ErrorCode"] = error == null ? "" : "E1", ["Data"] = data });
    }
}
