/*
 * Wraps the headquarters sync controllers behind one Api object. The constructor builds a single
 * ApiClient that sends the sync-key and sync-token headers, and hands itself to nine nested facade
 * classes, one per controller. All facade calls except ViewApi.DataSync go through Call, which
 * posts controller, function and data. Call turns a non-ok status into null plus an error callback
 * or a log entry. Execute, Array and Message reshape that one result into an error string, a typed
 * array or a long. Parameters builds the flat JSON body most calls send. DataSync alone bypasses
 * ApiClient and posts raw JSON with HttpClient.
 */
using System;
using System.Linq;
using System.Text;
using Apewer;
using Apewer.Network;
using Apewer.Source;
using One.MesFactory;
using One.MesGroup;
using One.MesGroup.Option;
using One.MesLevel4;
using One.MesMain;
using One.Wms;

namespace One.MesSync
{
    /// <summary>
    /// MesSync.Api 的客户端：以同步工具的 sync-key 和 sync-token 调用总部的控制器（One.json 的设置 sync-api、sync-key 和 sync-token）。
    /// 返回 string 的方法在成功时返回 NULL，否则返回错误信息；返回数据的方法在出错时调用 error，未指定 error 时写入日志并返回默认值。
    /// </summary>
    public sealed class Api
    {
        /// <summary>
        /// _url, _key and _token are kept for DataSync, which builds its own request instead of
        /// going through _client.
        /// </summary>
        readonly string _url;
        readonly string _key;
        readonly string _token;
        readonly ApiClient _client;

        public Api(string url, string key, string token)
        {
            // A null url becomes empty text. Null key and token become empty header values, while
            // the raw values stay in _key and _token.
            _url = url ?? "";
            _key = key;
            _token = token;
            var headers = new StringPairs();
            headers.Add("sync-key", key ?? "");
            headers.Add("sync-token", token ?? "");
            _client = new ApiClient(_url, headers);
            // Each facade gets this instance and shares the one _client, so all controller calls
            // carry the same headers.
            Client = new ClientApi(this);
            Poly = new PolyApi(this);
            Group = new GroupApi(this);
            View = new ViewApi(this);
            Option = new OptionApi(this);
            Rm = new RmApi(this);
            Wh = new WhApi(this);
            WhMigrate = new WhMigrateApi(this);
            Business = new BusinessApi(this);
        }

        /// <summary>控制器 Client：同步工具的信息。</summary>
        public ClientApi Client { get; private set; }

        /// <summary>控制器 Poly 和 sync：聚合库的数据。</summary>
        public PolyApi Poly { get; private set; }

        /// <summary>控制器 Group：集团库的防伪码。</summary>
        public GroupApi Group { get; private set; }

        /// <summary>控制器 View：视图数据。</summary>
        public ViewApi View { get; private set; }

        /// <summary>控制器 Option：选项。</summary>
        public OptionApi Option { get; private set; }

        /// <summary>控制器 Rm：原料仓的任务和主数据。</summary>
        public RmApi Rm { get; private set; }

        /// <summary>控制器 Wh：成品仓的任务。</summary>
        public WhApi Wh { get; private set; }

        /// <summary>控制器 WhMigrate：旧版仓库的迁移。</summary>
        public WhMigrateApi WhMigrate { get; private set; }

        /// <summary>控制器 Business：下发的订单。</summary>
        public BusinessApi Business { get; private set; }

        #region 调用

        /// <summary>调用控制器的方法，成功时返回响应的 data，失败时返回 NULL 并调用 error（未指定时写入日志）。</summary>
        Json Call(string controller, string function, object data, Action<string> error)
        {
            // A null data is sent as an empty JSON object.
            var result = _client.Post(controller, function, data ?? Json.NewObject());
            // Success never returns null, even without data, so callers can treat null as failure.
            if (result.Status == "ok") return result.Data ?? Json.NewObject();
            // Falls back to a message naming the controller and function when the server sends
            // none.
            var message = result.Message.IsEmpty() ? $"调用 {controller}/{function} 失败。" : result.Message;
            if (error != null) error(message);
            else Logger.Write("Api", controller, function, message);
            return null;
        }

        /// <summary>调用控制器的方法，成功时返回 NULL，否则返回错误信息。</summary>
        string Execute(string controller, string function, object data)
        {
            string message = null;
            // error runs synchronously inside Call, so message is set before it is returned; it
            // stays null only on success.
            Call(controller, function, data, x => message = x);
            return message;
        }

        T[] Array<T>(string controller, string function, object data, Action<string> error = null)
        {
            var json = Call(controller, function, data, error);
            // Null marks failure; any non-null result comes from a successful call.
            return json == null ? null : json.Array<T>();
        }

        long Message(string controller, string function)
        {
            var json = Call(controller, function, null, null);
            // A failure returns 0, which looks the same as a real 0 from the server; the error is
            // only logged, because no callback is passed.
            return json == null ? 0L : json["message"].Int64();
        }

        /// <summary>参数组成的请求数据。</summary>
        static Json Parameters(params string[] pairs)
        {
            var json = Json.NewObject();
            // Reads names and values in pairs, and a trailing odd item is ignored, so ("key", "k",
            // "msg") sends only key.
            for (var i = 0; i + 1 < pairs.Length; i += 2) json.SetProperty(pairs[i], pairs[i + 1]);
            return json;
        }

        #endregion

        /// <summary>控制器 Client。</summary>
        public sealed class ClientApi
        {
            readonly Api _api;
            internal ClientApi(Api api) { _api = api; }

            /// <summary>加载同步工具所属的厂区，及其 MES 库和聚合库。</summary>
            public ClientInfo Load(Action<string> error = null)
            {
                // A missing factory, mesdb or polydb property leaves that field null rather than
                // failing the load.
                var json = _api.Call("Client", "Load", null, error);
                if (json == null) return null;
                return new ClientInfo
                {
                    Factory = json.GetProperty("factory")?.Object<MesGroup.Poly.Factory>(),
                    MesDB = json.GetProperty("mesdb")?.Object<MesGroup.Poly.Source>(),
                    PolyDB = json.GetProperty("polydb")?.Object<MesGroup.Poly.Source>(),
                };
            }
        }

        /// <summary>同步工具所属的厂区，及其 MES 库和聚合库。</summary>
        public sealed class ClientInfo
        {
            public MesGroup.Poly.Factory Factory { get; set; }
            public MesGroup.Poly.Source MesDB { get; set; }
            public MesGroup.Poly.Source PolyDB { get; set; }
        }

        /// <summary>控制器 Poly，以及 sync 中同名的方法。</summary>
        public sealed class PolyApi
        {
            readonly Api _api;
            internal PolyApi(Api api) { _api = api; }

            public MesGroup.Poly.Factory[] ListFactory(Action<string> error = null) => _api.Array<MesGroup.Poly.Factory>("Poly", "ListFactory", null, error);

            /// <summary>集团库中厂区的变量。</summary>
            public string GetVariable(string field)
            {
                var json = _api.Call("Poly", "GetVariable", Parameters("field", field), null);
                // Null on failure; failures are logged because no error callback is passed.
                return json == null ? null : (string)json["value"];
            }

            /// <summary>聚合库的变量。</summary>
            public TextSet ListFactoryVariable()
            {
                var set = new TextSet();
                var json = _api.Call("sync", "ListVariable", null, null);
                // A failed call yields an empty set. Entries with an empty name are skipped, and a
                // later duplicate name replaces the earlier value.
                if (json != null)
                {
                    foreach (var item in json.Array<MesFactory.Variable>())
                    {
                        if (item != null && item.Name.NotEmpty()) set[item.Name] = item.Value;
                    }
                }
                return set;
            }

            /// <summary>设置聚合库的变量。</summary>
            public string SetFactoryVariable(string field, string value) => _api.Execute("sync", "SetVariable", Parameters("field", field, "value", value));

            public string SaveAccount(Account[] accounts) => _api.Execute("Poly", "SaveAccount", accounts);

            public MBom[] GetMBom(string workorder, Action<MBom[]> success = null, Action<string> error = null)
            {
                var array = _api.Array<MBom>("Poly", "GetMBom", Parameters("workorder", workorder), error);
                // success runs only with a non-null array, that is, only after a successful call.
                if (array != null && success != null) success(array);
                return array;
            }

            public string SaveMBom(MBom[] records) => _api.Execute("Poly", "SaveMBom", records);

            public string DeleteMBom(string[] keys) => _api.Execute("Poly", "DeleteMBom", keys);

            /// <summary>未结束的设备状态的主键。</summary>
            public string[] LastDeviceStatus()
            {
                var json = _api.Call("Poly", "LastDeviceStatus", null, null);
                // Only the Key property of each returned item is kept.
                return json == null ? null : json.GetItems().Select(x => (string)x["Key"]).ToArray();
            }

            public MesReport.DeviceStatus[] MaxDeviceStatus() => _api.Array<MesReport.DeviceStatus>("Poly", "MaxDeviceStatus", null);

            public string AddDeviceStatus(MesReport.DeviceStatus[] records) => _api.Execute("Poly", "AddDeviceStatus", records);

            public string UpdateDeviceStatus(MesReport.DeviceStatus[] records) => _api.Execute("Poly", "UpdateDeviceStatus", records);

            public string SaveDeviceType(MesReport.DeviceType[] records) => _api.Execute("Poly", "SaveDeviceType", records);

            public string[] QueryBatchWorkorders() => _api.Array<string>("Poly", "QueryBatchWorkorders", null);

            public string SaveBatch(string workorder, Batch[] batches)
            {
                var data = Parameters("workorder", workorder);
                // The batches go in a nested batches property next to workorder, not as the
                // top-level body.
                data.SetProperty("batches", Json.From(batches));
                return _api.Execute("Poly", "SaveBatch", data);
            }

            public string SaveShift(Shift[] shifts) => _api.Execute("Poly", "SaveShift", shifts);

            /// <summary>
            /// The Get...Max methods below read a long from the message property and return 0 when
            /// the call fails.
            /// </summary>
            public long GetIvMaxAiid() => _api.Message("sync", "GetIvMaxAiid");

            public string SaveIvData(Iv[] ivs) => _api.Execute("sync", "SaveIvTestData", ivs);

            /// <summary>已保存的托盘的最大完成时间。</summary>
            public long GetPalletMaxTime() => _api.Message("sync", "GetPackpalletMaxTime");

            public string SavePackPallet(PalletSync pallets) => _api.Execute("sync", "SavePackPallet", pallets);

            public string DealDeletePallets(DeletePallet pallets) => _api.Execute("sync", "DeletePackPallet", pallets);

            public long GetMaxSerialTrace() => _api.Message("sync", "GetMaxSerialTrace");

            public string SaveSerial(SerialSync serials) => _api.Execute("sync", "SaveSerial", serials);

            public long GetPalletCheckMaxTime() => _api.Message("sync", "GetPalletCheckMaxTime");

            public string SaveCheckPallet(PackCheckRequest request) => _api.Execute("sync", "SaveChackPallet", request);

            /// <summary>已审核的报检单，JSON 文本。</summary>
            public string GetPalletCheck()
            {
                var json = _api.Call("sync", "GetPalletCheckHandle", null, null);
                // Returns the data serialized back to text instead of a typed object; null on
                // failure.
                return json == null ? null : json.ToString();
            }
        }

        /// <summary>控制器 Group。</summary>
        public sealed class GroupApi
        {
            readonly Api _api;
            internal GroupApi(Api api) { _api = api; }

            /// <summary>集团库中厂区 id 最大的防伪码，没有时返回 NULL。</summary>
            public MesFactory.SecurityCode GetSecurityCodeMaxId(string profile)
            {
                var json = _api.Call("Group", "GetSecurityCodeMaxId", Parameters("profile", profile), null);
                // Also null when the returned data is not a JSON object.
                return json != null && json.IsObject ? json.Object<MesFactory.SecurityCode>() : null;
            }

            /// <summary>保存防伪码到集团库，返回错误信息。</summary>
            public string SaveSecurityCode(MesFactory.SecurityCode[] codes)
            {
                string message = null;
                var json = _api.Call("Group", "SaveSecurityCode", codes, x => message = x);
                // On success the server's msg is returned, so a non-null result does not by itself
                // mean failure; on failure the captured error message is returned.
                return json == null ? message : (string)json["msg"];
            }
        }

        /// <summary>控制器 View。</summary>
        public sealed class ViewApi
        {
            readonly Api _api;
            internal ViewApi(Api api) { _api = api; }

            /// <summary>以请求体上传视图的数据，返回错误信息。</summary>
            public string DataSync(string template, string profile, DateTime time, string json)
            {
                // Key and token go in the query string here, not in headers as with _client.
                var query = new StringPairs();
                query.Add("sync-key", _api._key);
                query.Add("sync-token", _api._token);
                query.Add("template", template);
                query.Add("profile", profile);
                query.Add("year", time.Year.ToString());
                query.Add("month", time.Month.ToString());
                query.Add("day", time.Day.ToString());
                // Only the year, month, day and hour of time are sent; minutes and seconds are
                // dropped.
                query.Add("hour", time.Hour.ToString());
                var http = new HttpClient();
                http.Method = HttpMethod.POST;
                // Each value is percent-escaped, and a null becomes empty text. A trailing slash
                // on the base url is trimmed so the path does not get a double slash.
                http.Url = _api._url.TrimEnd('/') + "/View/DataSync?" + string.Join("&", query.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value ?? "")));
                http.RequestContentType = "application/json; charset=utf-8";
                http.RequestData = Encoding.UTF8.GetBytes(json ?? "");
                var error = http.Send();
                var text = http.ResponseData == null ? null : Encoding.UTF8.GetString(http.ResponseData);
                var result = text.IsEmpty() ? null : Json.From(text);
                // A JSON object answer decides the result: status ok gives null, and anything else
                // gives its message.
                if (result != null && result.IsObject) return (string)result["status"] == "ok" ? null : (string)result["message"];
                // Otherwise returns the transport error's message, else the raw response text. If
                // both are missing the result is null, which callers read as success.
                return error?.Message ?? text;
            }
        }

        /// <summary>控制器 Option。</summary>
        public sealed class OptionApi
        {
            readonly Api _api;
            internal OptionApi(Api api) { _api = api; }

            public OptionFinalGrade[] ListOptionFinalGrade() => _api.Array<OptionFinalGrade>("Option", "ListOptionFinalGrade", null);
        }

        /// <summary>控制器 Rm。</summary>
        public sealed class RmApi
        {
            readonly Api _api;
            internal RmApi(Api api) { _api = api; }

            /// <summary>待同步的指定类型的任务。</summary>
            public RmTaskRecord[] TaskRecordList(string handler) => _api.Array<RmTaskRecord>("Rm", "TaskList", Parameters("handler", handler));

            public string TaskBegin(string key) => _api.Execute("Rm", "TaskBegin", Parameters("key", key));

            public string TaskFinish(string key) => _api.Execute("Rm", "TaskFinish", Parameters("key", key));

            /// <summary>
            /// The failure text is sent under msg, whereas CancelDistOrder sends its text under
            /// message.
            /// </summary>
            public string TaskFail(string key, string message) => _api.Execute("Rm", "TaskFail", Parameters("key", key, "msg", message));

            public df_part_attr[] GenDfPartAttr() => _api.Array<df_part_attr>("Rm", "GenDfPartAttr", null);

            public master_part[] GenMasterPart() => _api.Array<master_part>("Rm", "GenMasterPart", null);

            public config_mat_attr[] GenConfigMatAttr() => _api.Array<config_mat_attr>("Rm", "GenConfigMatAttr", null);

            public master_supplier[] GenMasterSupplier() => _api.Array<master_supplier>("Rm", "GenMasterSupplier", null);

            public RMaterial[] ListGlassMaterial() => _api.Array<RMaterial>("Rm", "ListGlassMaterial", null);
        }

        /// <summary>控制器 Wh。</summary>
        public sealed class WhApi
        {
            readonly Api _api;
            internal WhApi(Api api) { _api = api; }

            /// <summary>待同步的指定类型的任务。</summary>
            public WhTaskRecord[] TaskRecordList(string handler) => _api.Array<WhTaskRecord>("Wh", "TaskList", Parameters("handler", handler));

            public string TaskBegin(string key) => _api.Execute("Wh", "TaskBegin", Parameters("key", key));

            public string TaskFinish(string key) => _api.Execute("Wh", "TaskFinish", Parameters("key", key));

            public string TaskFail(string key, string message) => _api.Execute("Wh", "TaskFail", Parameters("key", key, "msg", message));
        }

        /// <summary>控制器 WhMigrate：记录的模型以表名指定。</summary>
        public sealed class WhMigrateApi
        {
            readonly Api _api;
            internal WhMigrateApi(Api api) { _api = api; }

            /// <summary>
            /// The model name sent is the table name from T's Table attribute.
            /// </summary>
            static string Model<T>() => TableAttribute.Parse(typeof(T)).Name;

            /// <summary>添加记录；adjust 为 true 时校正 DataID。</summary>
            public string Add<T>(T[] records, bool? adjust)
            {
                // A null adjust counts as false; only true sends true.
                var data = Parameters("model", Model<T>(), "adjust", adjust == true ? "true" : "false");
                // The records go in an array property beside model and adjust.
                data.SetProperty("array", Json.From(records));
                return _api.Execute("WhMigrate", "Add", data);
            }

            public long MaxOldId<T>()
            {
                var json = _api.Call("WhMigrate", "MaxOldId", Parameters("model", Model<T>()), null);
                // Returns 0 when the call fails.
                return json == null ? 0L : json["value"].Int64();
            }

            public string RevokeAll<T>() => _api.Execute("WhMigrate", "RevokeAll", Parameters("model", Model<T>()));

            /// <summary>
            /// The apply key is sent under the name apply, not key.
            /// </summary>
            public string RevokePalletsByApply(string key) => _api.Execute("WhMigrate", "RevokePalletsByApply", Parameters("apply", key));

            public string SetApplyMigrated(string key) => _api.Execute("WhMigrate", "SetApplyMigrated", Parameters("key", key));

            public ROptions[] ListStockType() => _api.Array<ROptions>("WhMigrate", "ListStockType", null);

            public WhApply[] ListUnmigratedApply() => _api.Array<WhApply>("WhMigrate", "ListUnmigratedApply", null);

            public string[] ListPalletForSyncModule() => _api.Array<string>("WhMigrate", "ListPalletForSyncModule", null);
        }

        /// <summary>控制器 Business。</summary>
        public sealed class BusinessApi
        {
            readonly Api _api;
            internal BusinessApi(Api api) { _api = api; }

            public BizDistOrder[] ListDistOrder() => _api.Array<BizDistOrder>("Business", "ListDistOrder", null);

            public string FinishDistOrder(string key) => _api.Execute("Business", "FinishDistOrder", Parameters("key", key));

            public string CancelDistOrder(string key, string message) => _api.Execute("Business", "CancelDistOrder", Parameters("key", key, "message", message));
        }
    }
}
