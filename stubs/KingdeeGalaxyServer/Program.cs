// Stand-in for the Kingdee Galaxy (金蝶云·星空) ERP behind its API proxy (settings kingdee-galaxy-*, the proxy at
// 127.0.0.1:8534), which OneMesGroup's Kingdee.GalaxyClient calls for VelriVex.ErpService: MesGroup.Api's MES/CallErpReturnMaterial
// (profiles alralor, 晶旭测试) and the WMS's pushes under the VelriVex profiles (production stock-in and return,
// warehouse move, sales stock-out and return). Written from that caller alone. The proxy call is an Apewer API
// request POST /Galaxy/Common {"data":{service, config, formid, opnumber, data}}; config must carry the account of
// its JSON file ({"account":{accountId, userName, appId, appSecret}, "prefixes":{form: bill prefix},
// "forms":{form:[rows]}}), else the ERP refuses the login. Services: Save keeps the document's Model (in memory)
// when it has entries: a new FID and FBillNo (prefix and sequence, or the FBillNo given), one row per entry of its
// first list (with {list}_FEntryId and {list}_FSeq) holding the header's and the entry's plain fields and
// {field}.FNumber; ExecuteBillQuery answers the rows of FormId (its file's and the saved ones) that meet the
// FilterString (conditions field = 'text' or field = number, joined by AND; or a list of {FieldName, Value}), as
// arrays of the FieldKeys' values (names matched ignoring case), after StartRow and at most Limit. Other services
// answer IsSuccess false. The answer is {"status":"ok","data":{"request":{url, text},"response":{text}}}, the
// response text being the ERP's JSON ({"Result":{"ResponseStatus":{IsSuccess, Errors, SuccessEntitys}, Id, Number}}
// or the query's rows).
// Start: dotnet KingdeeGalaxyServer.dll [--url=http://127.0.0.1:8534 | --port=8534] [--data=kingdee.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace KingdeeGalaxyServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8534"), Arg("--data=") ?? Path.Combine(AppContext.BaseDirectory, "kingdee.json")).WaitForShutdown();
        }

        /// <summary>Starts the server on the url; the data file is read again on each request, saved documents are kept in memory.</summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var saved = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
            var sequence = 500000L;

            JsonNode Save(JsonNode data, string formId, JsonNode request)
            {
                var model = request?["Model"] as JsonObject;
                if (string.IsNullOrEmpty(formId) || model == null) return Status("没有单据数据。");
                var entries = model.FirstOrDefault(x => x.Value is JsonArray);
                if (!(entries.Value is JsonArray list) || list.Count == 0) return Status("单据体不能为空。");
                lock (saved)
                {
                    var id = ++sequence;
                    var number = (string)model["FBillNo"];
                    if (string.IsNullOrEmpty(number)) number = ((string)data["prefixes"]?[formId] ?? formId) + id.ToString("000000");
                    var head = new JsonObject { ["FID"] = id, ["FBillNo"] = number };
                    foreach (var field in model) Flatten(head, field.Key, field.Value);
                    if (!saved.ContainsKey(formId)) saved[formId] = new List<JsonObject>();
                    for (var i = 0; i < list.Count; i++)
                    {
                        var row = head.DeepClone().AsObject();
                        row[entries.Key + "_FEntryId"] = ++sequence;
                        row[entries.Key + "_FSeq"] = i + 1;
                        if (list[i] is JsonObject entry) foreach (var field in entry) Flatten(row, field.Key, field.Value);
                        saved[formId].Add(row);
                    }
                    var entity = new JsonObject { ["Id"] = id, ["Number"] = number, ["DIndex"] = 0 };
                    var status = new JsonObject { ["IsSuccess"] = true, ["Errors"] = new JsonArray(), ["SuccessEntitys"] = new JsonArray(entity), ["SuccessMessages"] = new JsonArray(), ["MsgCode"] = 0 };
                    return new JsonObject { ["Result"] = new JsonObject { ["ResponseStatus"] = status, ["Id"] = id, ["Number"] = number, ["NeedReturnData"] = new JsonArray(new JsonObject()) } };
                }
            }

            JsonNode Query(JsonNode data, JsonNode request)
            {
                var formId = (string)request?["FormId"] ?? "";
                var keys = ((string)request?["FieldKeys"] ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
                var conditions = Conditions(request?["FilterString"]);
                if (conditions == null) return Status("过滤条件无效：" + request?["FilterString"]?.ToJsonString());
                List<JsonObject> rows;
                lock (saved) rows = (data["forms"]?[formId] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Concat(saved.TryGetValue(formId, out var list) ? list : new List<JsonObject>()).ToList();
                var limit = (int?)request?["Limit"] ?? 0;
                var found = rows.Where(row => conditions.All(x => x(row))).Skip((int?)request?["StartRow"] ?? 0).Take(limit > 0 ? limit : int.MaxValue);
                return new JsonArray(found.Select(row => (JsonNode)new JsonArray(keys.Select(key => Field(row, key)?.DeepClone()).ToArray())).ToArray());
            }

            app.MapPost("/Galaxy/Common", async (HttpContext context) =>
            {
                var call = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())?["data"] as JsonObject;
                if (call == null) return Results.Json(new { status = "error", message = "没有调用参数。" });
                var data = JsonNode.Parse(File.ReadAllText(dataFile));
                var service = (string)call["service"];
                var config = call["config"] as JsonObject ?? new JsonObject();
                JsonNode answer;
                if (data["account"].AsObject().Any(x => (string)config[x.Key] != (string)x.Value)) answer = Status("用户名或应用密钥错误，登录失败。");
                else if (service == "Save") answer = Save(data, (string)call["formid"], call["data"]);
                else if (service == "ExecuteBillQuery") answer = Query(data, call["data"]);
                else answer = Status("服务【" + service + "】不可用。");
                var trace = new JsonObject
                {
                    ["request"] = new JsonObject { ["url"] = (string)config["serverUrl"] + "Kingdee.BOS.WebApi.ServicesStub.DynamicFormService." + service + ".common.kdsvc", ["text"] = call["data"]?.ToJsonString() },
                    ["response"] = new JsonObject { ["text"] = answer.ToJsonString() },
                };
                return Results.Json(new JsonObject { ["status"] = "ok", ["message"] = "", ["data"] = trace });
            });
            app.Start();
            return app;
        }

        /// <summary>Puts a plain field, or the FNumber of a referenced one as {field}.FNumber, into the row unless it holds the name.</summary>
        static void Flatten(JsonObject row, string key, JsonNode value)
        {
            if (value is JsonValue && Field(row, key) == null) row[key] = value.DeepClone();
            else if (value is JsonObject reference && reference["FNumber"] is JsonValue number && Field(row, key + ".FNumber") == null) row[key + ".FNumber"] = number.DeepClone();
        }

        static JsonNode Field(JsonObject row, string key) => row.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

        static readonly Regex Condition = new Regex(@"\G\s*(?:(?<and>AND)\s+)?(?<field>[\w.]+)\s*=\s*(?:'(?<text>(?:[^']|'')*)'|(?<number>-?[\d.]+))\s*", RegexOptions.IgnoreCase);

        /// <summary>The conditions of the filter: equalities joined by AND, or a list of {FieldName, Value}; null when it holds another form.</summary>
        static List<Func<JsonObject, bool>> Conditions(JsonNode filter)
        {
            var conditions = new List<Func<JsonObject, bool>>();
            Func<JsonObject, bool> Equal(string field, string value) =>
                field.All(char.IsDigit) ? (row => field == value) : (row => string.Equals(Field(row, field)?.ToString() ?? "", value, StringComparison.OrdinalIgnoreCase));
            if (filter is JsonArray list)
            {
                foreach (var item in list) conditions.Add(Equal((string)item?["FieldName"] ?? "", item?["Value"]?.ToString() ?? ""));
                return conditions;
            }
            var text = (string)filter ?? "";
            var position = 0;
            for (var match = Condition.Match(text); match.Success && match.Length > 0; match = Condition.Match(text, position))
            {
                if (conditions.Count > 0 != match.Groups["and"].Success) return null;
                conditions.Add(Equal(match.Groups["field"].Value, match.Groups["text"].Success ? match.Groups["text"].Value.Replace("''", "'") : match.Groups["number"].Value));
                position = match.Index + match.Length;
            }
            return text.Substring(position).Trim().Length == 0 ? conditions : null;
        }

        static JsonNode Status(string error)
        {
            var message = new JsonObject { ["FieldName"] = "", ["Message"] = error, ["DIndex"] = 0 };
            return new JsonObject { ["Result"] = new JsonObject { ["ResponseStatus"] = new JsonObject { ["IsSuccess"] = false, ["ErrorCode"] = 500, ["Errors"] = new JsonArray(message), ["SuccessEntitys"] = new JsonArray(), ["MsgCode"] = 0 } } };
        }
    }
}
