// Stand-in for the Dormevex ERP's handlers (http://203.0.113.50/ and :8008/, PurchService.ashx and ShpOrdService.ashx),
// which OneMesGroup's Dormevex.ErpClient calls: MesGroup.Api's MES/ListErpStock, ListErpLocation, ListErpOrder and CallErpStockIn under
// the profile norvanix, and Open/DormevexErpPost. Written from that caller alone. The parameters come in the query
// (GET) or a multipart form (POST): contract, contractKey, procedureName, userId and inAttr (JSON). The account set
// and key must be those of its JSON file ({"contract","contractKey","locations":[...],"orders":[{ORDER_NO, PART_NO,
// QTY}]}) and a user must be given. Procedures: QUERY_LOCATION_INFO_STD (PurchService) lists the locations, of the
// warehouseId and locationGroup when given; QUERY_SO_INFO_STD (ShpOrdService) lists the orders, of the order_no when
// given, each with RECEIVED_QTY, the quantity received against it; IMPORT_SO_RECEIVE_STD (ShpOrdService) receives
// the batches (pallets) of inAttr.batches when each names a known order and its part, a known location, a quantity
// above zero and a batch number not received before. Answers: {"SuccessFlag":1, "LIST_INFO":[...]}, or
// {"SuccessFlag":0, "ErrorMsg":...}.
// Start: dotnet DormevexErpServer.dll [--url=http://127.0.0.1:8099 | --port=8099] [--data=dormevex.json]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DormevexErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8099"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "dormevex.json")).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request, the received batches are kept in memory.</summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var received = new ConcurrentDictionary<string, JsonNode>();

            app.MapMethods("/{service}", new[] { "GET", "POST" }, async (HttpContext context, string service) =>
            {
                var request = context.Request;
                var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
                string Parameter(string name) => form != null ? form[name].ToString() : request.Query[name].ToString();
                var data = JsonNode.Parse(File.ReadAllText(dataFile));
                if (Parameter("contract") != (string)data["contract"] || Parameter("contractKey") != (string)data["contractKey"]) return Error("账套或接口校验码无效。");
                if (string.IsNullOrEmpty(Parameter("userId"))) return Error("未指定用户。");
                var attributes = JsonNode.Parse(string.IsNullOrEmpty(Parameter("inAttr")) ? "{}" : Parameter("inAttr")) as JsonObject ?? new JsonObject();
                string Attribute(string name) => (string)attributes[name];
                var procedure = Parameter("procedureName");

                switch (service + "/" + procedure)
                {
                    case "PurchService.ashx/QUERY_LOCATION_INFO_STD":
                        return List(data["locations"].AsArray().Where(x =>
                            (string.IsNullOrEmpty(Attribute("warehouseId")) || (string)x["WAREHOUSE_ID"] == Attribute("warehouseId")) &&
                            (string.IsNullOrEmpty(Attribute("locationGroup")) || (string)x["LOCATION_GROUP"] == Attribute("locationGroup"))));

                    case "ShpOrdService.ashx/QUERY_SO_INFO_STD":
                        return List(data["orders"].AsArray().Where(x => string.IsNullOrEmpty(Attribute("order_no")) || (string)x["ORDER_NO"] == Attribute("order_no")).Select(x =>
                        {
                            var order = x.DeepClone();
                            order["RECEIVED_QTY"] = received.Values.Where(y => (string)y["ORDER_NO"] == (string)x["ORDER_NO"]).Sum(y => (double)y["QUANTITY"]);
                            return order;
                        }));

                    case "ShpOrdService.ashx/IMPORT_SO_RECEIVE_STD":
                        var batches = attributes["batches"] as JsonArray ?? new JsonArray();
                        if (batches.Count == 0) return Error("没有批次。");
                        foreach (var batch in batches)
                        {
                            var lot = (string)batch["LOT_BATCH_NO"];
                            var order = data["orders"].AsArray().FirstOrDefault(x => (string)x["ORDER_NO"] == (string)batch["ORDER_NO"]);
                            if (order == null) return Error("批次【" + lot + "】的订单【" + batch["ORDER_NO"] + "】不存在。");
                            if ((string)order["PART_NO"] != (string)batch["PART_NO"]) return Error("批次【" + lot + "】的料号【" + batch["PART_NO"] + "】不是订单的料号。");
                            if (!data["locations"].AsArray().Any(x => (string)x["LOCATION_NO"] == (string)batch["LOCATION_NO"])) return Error("库位【" + batch["LOCATION_NO"] + "】不存在。");
                            if (((double?)batch["QUANTITY"] ?? 0) <= 0) return Error("批次【" + lot + "】的数量无效。");
                            if (received.ContainsKey(lot) || batches.Count(x => (string)x["LOT_BATCH_NO"] == lot) > 1) return Error("批次【" + lot + "】已经接收。");
                        }
                        foreach (var batch in batches) received[(string)batch["LOT_BATCH_NO"]] = batch.DeepClone();
                        return Results.Json(new JsonObject { ["SuccessFlag"] = 1, ["RECORD_ID"] = Attribute("record_id"), ["LIST_INFO"] = batches.DeepClone() });

                    default:
                        return Error("过程【" + procedure + "】不存在。");
                }
            });
            app.Start();
            return app;
        }

        static IResult List(System.Collections.Generic.IEnumerable<JsonNode> items) => Results.Json(new JsonObject { ["SuccessFlag"] = 1, ["LIST_INFO"] = new JsonArray(items.Select(x => x.DeepClone()).ToArray()) });

        static IResult Error(string message) => Results.Json(new JsonObject { ["SuccessFlag"] = 0, ["ErrorMsg"] = message });
    }
}
