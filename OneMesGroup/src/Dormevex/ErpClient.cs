/*
 * Calls the Dormevex ERP's .ashx services on behalf of one MES user. Every request carries the
 * fixed account set, the interface key and the user ID given at construction, plus the procedure
 * name and a JSON-serialized inAttr. The typed QUERY_ and IMPORT_ methods pick the origin and the
 * service, go through Request, which posts multipart form data, and then unwrap the reply. Each
 * call is logged through CommonApiClient with its request and response before success is judged. A
 * reply only counts as success when SuccessFlag is 1; otherwise its ErrorMsg, or the raw text, is
 * thrown.
 */
using Apewer;
using Apewer.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Dormevex
{
    public sealed class ErpClient
    {

        const string PurchService = "PurchService.ashx";

        const string ShpOrdService = "ShpOrdService.ashx";

        /// <summary>ERP 的原点，Web 应用程序的根路径。</summary>
        public string Origin80 { get; } = OneProgram.Settings("dormevex-erp-url") ?? "http://203.0.113.50";

        /// <summary>ERP 的原点，Web 应用程序的根路径。</summary>
        public string Origin8008 { get; } = OneProgram.Settings("dormevex-erp-url-8008") ?? "http://203.0.113.50:8008";

        /// <summary>分配给 MES 的账套。</summary>
        public string Contract { get; } = "JDGN";

        /// <summary>接口校验码。</summary>
        public string ContractKey { get; } = "YOUR_CONTRACT_KEY";

        /// <summary>执行当前项目操作的用户 ID。</summary>
        public string UserID { get; }

        /// <summary>
        /// 初始化 One.MesGroup.Dormevex.ErpClient 类的新实例。
        /// </summary>
        /// <param name="userId">用户 ID。</param>
        public ErpClient(string userId)
        {
            // The ID is sent as the userId field of every request, so an empty one is refused here
            // rather than by the ERP.
            if (userId.IsEmpty()) throw new ArgumentNullException("userId");
            UserID = userId;
        }

        /// <returns>返回一个包含 uuid 格式的 ID。</returns>
        static string NewRecordID() => TextUtility.Key();

        /// <summary>从对象解析请求文本。</summary>
        Json Send(HttpClient http, string procedureName, string requestText = null)
        {
            // Send replaces any timeout the caller set with 1200000, much longer than the 30000
            // that Post uses.
            http.Timeout = 1200000;
            var ex = http.Send(true);
            var text = http.ResponseData?.Text(null);
            var log = new CommonApiClient { App = "Dormevex.ErpClient", Func = procedureName, Url = http.Url, Request = requestText };
            // The call is logged before either outcome is handled, so failed calls are recorded
            // too. When the transport fails with no response text, the log holds "<ExceptionType>
            // message" and the original exception is rethrown.
            if (ex == null) { log.Response = text; log.Save(); }
            else { log.Response = text.IsEmpty() ? $"<{ex.GetType().Name}> {ex.Message}" : text; log.Save(); throw ex; }
            var json = Json.From(text);
            // Example: {"SuccessFlag":1,...} is returned whole, and
            // {"SuccessFlag":0,"ErrorMsg":"x"} throws Exception("x"). A reply with neither a flag
            // of 1 nor an ErrorMsg throws with the raw text appended.
            if (json["SuccessFlag"].Int32() == 1) return json;
            string error = json["ErrorMsg"];
            if (error.NotEmpty()) throw new Exception(error);
            else throw new Exception("无法解析接口响应：" + text);
        }

        public Json Get(string origin, string service, string procedureName, object inAttr = null)
        {
            if (service.IsEmpty()) throw new ArgumentNullException(nameof(service));
            if (procedureName.IsEmpty()) throw new ArgumentNullException(nameof(procedureName));
            // All five fields travel in the query string; inAttr falls back to "{}" when Json.From
            // yields null.
            var dict = new Dictionary<string, string> {
                { "inAttr", Json.From(inAttr, false) ?? "{}" }, { "contract", Contract },
                { "procedureName", procedureName }, { "contractKey", ContractKey }, { "userId", UserID },
            };
            // Each value is URL-encoded, so the braces and quotes of the inAttr JSON reach the
            // server as query-string data.
            var params_ = dict.Map(kvp => $"{kvp.Key}={kvp.Value.EncodeUrl()}");
            var query = $"?{String.Join("&", params_)}";
            var url = $"{origin}/{service}{query}";
            Logger.Write("Dormevex.ErpClient.Get", url);
            var http = new HttpClient
            {
                Method = HttpMethod.GET,
                Url = url
            };
            // Unlike Post, the response goes through Send, which also applies its long timeout.
            return Send(http, procedureName);
        }

        public Json Post(string origin, string service, string procedureName, object inAttr = null)
        {
            if (service.IsEmpty()) throw new ArgumentNullException(nameof(service));
            if (procedureName.IsEmpty()) throw new ArgumentNullException(nameof(procedureName));
            var dict = new Dictionary<string, string>
            {
                { "contract", Contract }, { "contractKey", ContractKey },
                { "procedureName", procedureName }, { "userId", UserID },
            };
            // inAttr is added after the four fixed fields and uses the same "{}" fallback as Get.
            dict.Add("inAttr", Json.From(inAttr, false) ?? "{}");
            var boundary = "------------------" + Guid.NewGuid().ToString("N").ToLower();
            // Each field becomes a part "--boundary CRLF Content-Disposition: form-data;
            // name="key" CRLF CRLF value", and the body ends with "--boundary--". Values are
            // written as they are, without encoding, and the random boundary keeps a clash with
            // field text unlikely.
            var bodyText = dict.Map(kvp => $"--{boundary}\r\nContent-Disposition: form-data; name=\"{kvp.Key}\"\r\n\r\n{kvp.Value}").Join("\r\n", true) + $"\r\n--{boundary}--\r\n";
            var body = bodyText.Bytes(null);
            var url = $"{origin}/{service}";
            var contentType = $"multipart/form-data; boundary={boundary}";
            Logger.Write("Dormevex.ErpClient.Post", url, contentType, bodyText);
            var http = new HttpClient
            {
                Method = HttpMethod.POST,
                Url = url,
                RequestContentType = contentType,
                RequestData = body,
                Timeout = 30000,
            };
            // Post repeats Send's logging and SuccessFlag handling inline and keeps its own 30000
            // timeout instead of Send's.
            var ex = http.Send(true);
            var text = http.ResponseData?.Text(null);
            var log = new CommonApiClient { App = "Dormevex.ErpClient", Func = procedureName, Url = url, Request = bodyText };
            if (ex == null) { log.Response = text; log.Save(); }
            else { log.Response = text.IsEmpty() ? $"<{ex.GetType().Name}> {ex.Message}" : text; log.Save(); throw ex; }
            var json = Json.From(text);
            if (json["SuccessFlag"].Int32() == 1) return json;
            string error = json["ErrorMsg"];
            if (error.NotEmpty()) throw new Exception(error);
            else throw new Exception("无法解析接口响应：" + text);
        }

        /// <summary>
        /// All typed ERP calls below route through this method, which maps only to Post.
        /// </summary>
        public Json Request(string origin, string service, string procedureName, object inAttr = null) => Post(origin, service, procedureName, inAttr);

        /// <summary>
        /// Reads the location rows from the LIST_INFO array of the reply; this overload sends "{}"
        /// as inAttr.
        /// </summary>
        public LocationInfo[] QUERY_LOCATION_INFO_STD() => Request(Origin8008, PurchService, "QUERY_LOCATION_INFO_STD").GetProperty("LIST_INFO").Array<LocationInfo>();

        /// <summary>
        /// Sends warehouseId and locationGroup as inAttr fields to narrow the listed locations.
        /// </summary>
        public LocationInfo[] QUERY_LOCATION_INFO_STD(string warehouseId, string locationGroup) => Request(Origin8008, PurchService, "QUERY_LOCATION_INFO_STD", new { warehouseId, locationGroup }).GetProperty("LIST_INFO").Array<LocationInfo>();

        public Json QUERY_SO_INFO_STD() => Request(Origin8008, ShpOrdService, "QUERY_SO_INFO_STD");

        public Json QUERY_SO_INFO_STD(string order_no) => Request(Origin8008, ShpOrdService, "QUERY_SO_INFO_STD", new { order_no });

        public Json IMPORT_SO_RECEIVE_STD(BatchInfo[] batches)
        {
            // Each import gets a fresh uuid-style record_id, fixed sales_deal_no and
            // sales_deal_name values, and the batches as a nested array. Unlike the queries, this
            // call goes to Origin80.
            var model = new { record_id = NewRecordID(), sales_deal_no = "ZTTMESMODULE", sales_deal_name = "车间订单接收", batches };
            return Request(Origin80, ShpOrdService, "IMPORT_SO_RECEIVE_STD", model);
        }

    }

}
