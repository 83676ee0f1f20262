/*
 * Wraps several OA HTTP interfaces in static methods. Each method builds its own request, sends it
 * with HttpClient, records URL, request and response through CommonApiClient, and returns the
 * reply text. HrmPost signs with an MD5 of a fixed key plus a UTC stamp, while Model and ModelPost
 * sign with an MD5 of appid, module_id and a compact local time. FlowPost and FlowGet go through
 * FlowGetToken, which calls FlowRegister to obtain a secret and a public key, encrypts the secret
 * with that key, and caches the returned token for twenty minutes. Registration and token results
 * live in static fields shared by every caller in the process, and the nested static classes only
 * fix a path and shape the arguments.
 */
using System;
using Apewer;
using Apewer.Network;
using Apewer.Source;

namespace One.MesGroup
{
    /// <summary>
    ///     访问 OA。
    /// </summary>
    public sealed class MeltezaOaClient
    {
        /// <summary>
        ///     获取一个值，该专有功能在当前程序环境（<see cref="OneProgram.ProfileName" />）中是否有效。
        /// </summary>
        public static bool Required
        {
            get
            {
                // Uses the same exact-match profile list as the NCC client. Any other profile name
                // yields false.
                switch (OneProgram.ProfileName)
                {
                    case "英利集团": return true;
                    case "telratra": return true;
                    case "tordedor": return true;
                    case "蠡县英利": return true;
                    case "英利集团_天津": return true;
                    case "英利集团_衡水": return true;
                    case "英利集团_蠡县": return true;
                    default: return false;
                }
            }
        }

        static string MergeUrl(string urlPath)
        {
            if (urlPath.IsEmpty()) return default;
            while (urlPath.StartsWith("/")) urlPath = urlPath.Substring(1);
            // Strips slashes the same way as the NCC client, but reads the base from the oa-url
            // setting on every call. The built-in address is used only when the setting returns
            // null.
            return TextUtility.AssureEnds(OneProgram.Settings("oa-url") ?? "http://203.0.113.66/") + urlPath;
        }

        /// <summary>
        ///     调用 HRM 接口。
        /// </summary>
        /// <param name="urlPath">接口路径。</param>
        /// <param name="@params">接口请求签名体。</param>
        /// <returns>如果没有引发异常，则返回接收到的响应文本。</returns>
        public static string HrmPost(string urlPath, object @params)
        {
            var url = MergeUrl(urlPath);
            if (url.IsEmpty()) throw new ArgumentException("未指定有效的 URL 路径。");

            var key = "<hrm-key>";
            var ts = DateTime.UtcNow.Stamp();
            // The signature is the upper-case hex MD5 of the key text followed by the decimal
            // timestamp, e.g. key K and ts 12345 hash the bytes of "K12345". The same sign and ts
            // are sent both as headers and inside the body's header object.
            var sign = BytesUtility.MD5((key + ts.ToString()).Bytes()).ToHex().Upper();

            // The @params argument appears in the JSON under the name params, next to header.
            var requestText = Json.From(new { header = new { key = sign, ts = ts.ToString() }, @params }).ToString();

            var httpClient = new HttpClient();
            httpClient.Url = url;
            httpClient.Method = HttpMethod.Post;
            httpClient.RequestContentType = "application/json";
            httpClient.RequestHeaders = new StringPairs();
            httpClient.RequestHeaders.Add("key", sign);
            httpClient.RequestHeaders.Add("ts", ts.ToString());
            httpClient.RequestData = requestText.Bytes();
            var dt = DateTime.Now;
            var exception = httpClient.Send();
            // Transport errors are rewrapped with only their message, so the original exception
            // type and stack are not carried forward.
            if (exception != null) throw new Exception("调用 OA HRM 失败：" + exception.Message);
            var responseText = httpClient.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(dt);
            log.App = nameof(MeltezaOaClient);
            log.Func = nameof(HrmPost);
            log.Url = httpClient.Url;
            log.Request = requestText;
            log.Response = responseText;
            log.Save();

            return responseText;
        }

        static void FlowRegister()
        {
            // Once both FlowSecret and FlowSpk hold values, the call returns without contacting
            // OA.
            if (FlowSecret.NotEmpty() && FlowSpk.NotEmpty()) return;

            var http = new HttpClient();
            http.Url = MergeUrl("/api/ec/dev/auth/regist");
            http.Method = Apewer.Network.HttpMethod.Post;
            http.RequestHeaders = new StringPairs();
            http.RequestHeaders.Add("appid", FlowAppID);
            http.RequestHeaders.Add("cpk", "123");
            http.RequestData = new byte[0];
            var dt = DateTime.Now;
            var exception = http.Send();
            if (exception != null) throw new Exception("调用 OA 流程注册失败：" + exception.Message);
            var responseText = http.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(dt);
            log.App = nameof(MeltezaOaClient);
            log.Func = nameof(FlowRegister);
            log.Url = http.Url;
            log.Response = responseText;
            // The reply is logged before it is checked, so failed registrations are also recorded.
            log.Save();

            var json = Json.From(responseText);
            if (!json) throw new Exception("调用 OA 流程注册失败：服务器未返回有效的响应体。");
            var status = json["status"].Boolean();
            string errmsg = json["errmsg"];
            // The reply field is spelled secrit and is read under that name.
            string secrit = json["secrit"];
            string spk = json["spk"];
            if (status != true)
            {
                if (errmsg.IsEmpty()) errmsg = "调用 OA 流程注册失败：远端系统返回了失败状态，但没有具体的错误消息。";
                throw new Exception(errmsg);
            }
            if (secrit.IsEmpty()) throw new Exception("调用 OA 流程注册失败：远端系统未返回 secrit 字段。");
            if (spk.IsEmpty()) throw new Exception("调用 OA 流程注册失败：远端系统未返回 spk 字段。");
            // Both values are stored only after both pass their checks, so a partial reply never
            // leaves one set and the other empty.
            FlowSecret = secrit;
            FlowSpk = spk;
            Logger.Write(nameof(MeltezaOaClient), "已注册 OA 流程。", "spk=" + spk);
        }

        /// <summary>
        /// FlowSpk holds Base64 text of a public key, which is decoded, parsed by MeltezaRsa and
        /// used to encrypt text. The ciphertext is returned as Base64. FlowRegister must have run
        /// first, since FlowSpk is null until then.
        /// </summary>
        static string FlowEncrypt(string text)
        {
            var plain = text.Bytes();
            var key = MeltezaRsa.ParsePublicKey(FlowSpk.FromBase64());
            return MeltezaRsa.Use(key, (r) => r.Encrypt(plain, false).ToBase64());
        }

        static string FlowGetToken()
        {
            var now = DateTime.Now;
            if (FlowToken.NotEmpty())
            {
                // OA 系统一次获取 Token 将返回一个 30 分钟有效的 Token。
                // 若一秒钟内有多次调用将导致返回相同的 Token 字符串。
                // 所以此处严格检查是否已经超时 20 分钟了，超时则再次请求 Token。
                var seconds = (now - FlowTokenDT).TotalSeconds;
                // A token 1199 seconds old is returned as is. At 1200 seconds, or when the
                // difference is negative because the clock moved back, a new token is requested.
                if (seconds >= 0 && seconds < 1200) return FlowToken;
            }

            // Registration must come first, because the secret sent below is FlowSecret encrypted
            // with FlowSpk.
            FlowRegister();
            var secret = FlowEncrypt(FlowSecret);
            var http = new HttpClient();
            http.Url = MergeUrl("/api/ec/dev/auth/applytoken");
            http.Method = Apewer.Network.HttpMethod.Post;
            http.RequestHeaders = new StringPairs();
            http.RequestHeaders.Add("appid", FlowAppID);
            // The request asks for 1800 seconds of validity, more than the 1200 seconds the cache
            // above relies on.
            http.RequestHeaders.Add("time", 1800.ToString());
            http.RequestHeaders.Add("secret", secret.ToString());
            http.RequestData = new byte[0];
            var exception = http.Send();
            if (exception != null) throw new Exception("获取 OA 流程令牌失败：" + exception.Message);
            var responseText = http.ResponseData.Text();

            CommonApiClient log;
            // The log is stamped with now, the same moment later stored as FlowTokenDT.
            log = new CommonApiClient(now);
            log.App = nameof(MeltezaOaClient);
            log.Func = nameof(FlowGetToken);
            log.Url = http.Url;
            log.Response = responseText;
            log.Save();

            var json = Json.From(responseText);
            if (!json) throw new Exception("获取 OA 流程令牌失败：服务器未返回有效的响应体。");
            var status = json["status"].Boolean();
            var msg = (string)json["msg"];
            var token = (string)json["token"];
            if (status != true)
            {
                if (msg.IsEmpty()) msg = "获取 OA 流程令牌失败：远端系统返回了失败状态，但没有具体的错误消息。";
                throw new Exception(msg);
            }
            if (token.IsEmpty()) throw new Exception("获取 OA 流程令牌失败：远端系统未返回 token 字段。");
            // Token and time are stored only after every check passes, so a failed request changes
            // neither field.
            FlowToken = token;
            FlowTokenDT = now;
            return token;
        }

        /// <summary>
        ///     调用流程注册与创建流程接口。
        /// </summary>
        /// <remarks>
        /// 注：使用流程注册与创建接口时，必须通过获取流程令牌接口获取 token 参数。
        /// </remarks>
        public static string FlowPost(string url, string userid, int workflowId, string requestName, object mainData, object detailData = null, object otherParams = null)
        {
            // Both url and userid are required. userid is sent only in encrypted form, in the
            // userid header.
            if (url.IsEmpty()) throw new ArgumentNullException(nameof(url));
            if (userid.IsEmpty()) throw new ArgumentNullException(nameof(userid));
            var token = FlowGetToken();
            var flowUserid = FlowEncrypt(userid);
            // mainData is serialized as JSON. A result that converts to false produces an empty
            // mainData value rather than an error.
            var json = Json.From(mainData, false, 3, true);
            var requestText = json ? json.ToString() : "";
            byte[] requestYuan;
            // detailData takes precedence over otherParams. When both are given, only detailData
            // is sent, and otherParams is sent only when detailData is null.
            if (!detailData.IsNull())
            {
                var detailJson = Json.From(detailData, false, 3, true);
                var detailText = detailJson ? detailJson.ToString() : "";
                // E.g. workflowId 7 and requestName "A B" give workflowId=7&requestName= followed
                // by the encoded "A B", then mainData and detailData as URL-encoded JSON.
                requestText = $"workflowId={workflowId.ToString()}&requestName={(requestName ?? "").EncodeUrl()}&mainData={requestText.EncodeUrl()}&detailData={detailText.EncodeUrl()}";
            }
            else if (!otherParams.IsNull())
            {
                var otherParamsJson = Json.From(otherParams, false, 3, true);
                var otherParamsText = otherParamsJson ? otherParamsJson.ToString() : "";
                requestText = $"workflowId={workflowId.ToString()}&requestName={(requestName ?? "").EncodeUrl()}&mainData={requestText.EncodeUrl()}&otherParams={otherParamsText.EncodeUrl()}";
            }
            else
            {
                requestText = $"workflowId={workflowId.ToString()}&requestName={(requestName ?? "").EncodeUrl()}&mainData={requestText.EncodeUrl()}";

            }
            // requestText is what gets logged, so the log shows the full form body.
            requestYuan = requestText.Bytes();

            var http = new HttpClient();
            http.Url = MergeUrl(url);
            http.Method = Apewer.Network.HttpMethod.Post;
            http.RequestContentType = "application/x-www-form-urlencoded; charset=utf-8";
            http.RequestHeaders = new StringPairs();
            http.RequestHeaders.Add("token", token);
            http.RequestHeaders.Add("appid", FlowAppID);
            http.RequestHeaders.Add("userid", flowUserid);
            http.RequestHeaders.Add("cpk", "123");
            http.RequestData = requestYuan;
            var dt = DateTime.Now;
            var exception = http.Send();
            if (exception != null) throw new Exception("调用 OA 流程失败：" + exception.Message);
            var responseText = http.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(dt);
            log.App = nameof(MeltezaOaClient);
            log.Func = nameof(FlowPost);
            log.Url = http.Url;
            log.Request = requestText;
            log.Response = responseText;
            log.Save();

            return responseText;
        }

        /// <summary>
        /// Lets the caller build the whole datajson payload from the signed header object. The
        /// result may be a Json value, a string used as is, or any other object serialized to JSON,
        /// and it is URL-encoded after datajson=.
        /// </summary>
        static string ModelPost(string urlPath, System.Func<object, object> datajson)
        {
            var url = MergeUrl(urlPath);
            if (url.IsEmpty()) throw new ArgumentException("未指定有效的 URL 路径。");
            var appid = "MES";
            var module_id = "123456";

            var ts = DateTime.Now.Compact();
            // The signature is the lower-case hex MD5 of appid, module_id and the compact local
            // time concatenated in that order.
            var sign = BytesUtility.MD5((appid + module_id + ts).Bytes()).ToHex().Lower();
            var header = new { appid, ts, sign };

            var datajsonObject = datajson(header);
            // A null payload stops the call before any request is sent.
            if (datajsonObject.IsNull()) throw new Exception("函数 datajson 返回的内容无效。");
            var requestText = "datajson=";
            if (datajsonObject is Json j) requestText += (j.ToString() ?? "").EncodeUrl();
            else if (datajsonObject is string m) requestText += (m ?? "").EncodeUrl();
            else requestText += (Json.From(datajsonObject)?.ToString() ?? "").EncodeUrl();

            var httpClient = new HttpClient();
            httpClient.Url = url;
            httpClient.Method = HttpMethod.Post;
            httpClient.RequestContentType = "application/x-www-form-urlencoded; charset=utf-8";
            httpClient.RequestData = requestText.Bytes();
            var exception = httpClient.Send();
            if (exception != null) throw new Exception("调用 OA 建模失败：" + exception.Message);
            var responseText = httpClient.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(DateTime.Now);
            log.App = nameof(MeltezaOaClient);
            log.Func = nameof(Model);
            log.Url = httpClient.Url;
            log.Request = requestText;
            log.Response = responseText;
            log.Save();

            return responseText;
        }

        /// <summary>
        ///     调用 OA 建模接口。
        /// </summary>
        public static string Model(string urlPath, string @operator, object mainTable)
        {
            // Builds the payload here: a data array with one entry, holding a header (operator
            // plus two renderings of the current time) and mainTable, followed by a top-level
            // header with appid, ts, sign and src.
            var url = MergeUrl(urlPath);
            if (url.IsEmpty()) throw new ArgumentException("未指定有效的 URL 路径。");
            var appid = "MES";
            var module_id = "123456";

            var ts = DateTime.Now.Compact();
            var sign = BytesUtility.MD5((appid + module_id + ts).Bytes()).ToHex().Lower();

            var now = DateTime.Now;
            var datajson = Json.From(new
            {
                data = new object[] { new { header = new { @operator, CreateTime = now.Lucid(true, false, true, true), lastOperateTime = now.Lucid(false, true, true, false), }, mainTable } },
                header = new { appid, ts, sign, src = "7" }
            });
            // The whole JSON is URL-encoded and sent as the single form field datajson.
            var reqesutText = "datajson=" + datajson.ToString().EncodeUrl();

            var httpClient = new HttpClient();
            httpClient.Url = url;
            httpClient.Method = HttpMethod.Post;
            httpClient.RequestContentType = "application/x-www-form-urlencoded; charset=utf-8";
            httpClient.RequestData = reqesutText.Bytes();
            var exception = httpClient.Send();
            if (exception != null) throw new Exception("调用 OA 建模失败：" + exception.Message);
            var responseText = httpClient.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(now);
            log.App = nameof(MeltezaOaClient);
            log.Func = nameof(Model);
            log.Url = httpClient.Url;
            log.Request = reqesutText;
            log.Response = responseText;
            log.Save();

            return responseText;
        }

        /// <summary>
        ///     按名称分页查询分部信息。
        /// </summary>
        public static string getHrmsubcompanyWithPage(string subcompanyname)
        {
            // Only subcompanyname is sent as params. No paging values are added here.
            var args = new { subcompanyname };
            return HrmPost("/api/hrm/resful/getHrmsubcompanyWithPage", args);
        }

        /// <summary>
        ///     以 GET 方式调用 OA 流程接口。
        /// </summary>
        public static string FlowGet(string url, string userid, string fieldName, string fieldValue, string fieldName2, string fieldValue2, string fieldName3, string fieldValue3, string fieldName4, string fieldValue4)
        {
            if (url.IsEmpty()) throw new ArgumentNullException(nameof(url));
            if (userid.IsEmpty()) throw new ArgumentNullException(nameof(userid));
            var token = FlowGetToken();
            var flowUserid = FlowEncrypt(userid);
            // All four name/value pairs are always sent. Values are URL-encoded but names are
            // inserted as given, so names must already be valid in a query string.
            var query = $"{fieldName}={fieldValue.EncodeUrl()}&{fieldName2}={fieldValue2.EncodeUrl()}&{fieldName3}={fieldValue3.EncodeUrl()}&{fieldName4}={fieldValue4.EncodeUrl()}";

            var http = new HttpClient();
            http.Url = MergeUrl(url) + "?" + query;
            http.Method = Apewer.Network.HttpMethod.Get;
            http.RequestContentType = "application/x-www-form-urlencoded; charset=utf-8";
            http.RequestHeaders = new StringPairs();
            http.RequestHeaders.Add("token", token);
            http.RequestHeaders.Add("appid", FlowAppID);
            http.RequestHeaders.Add("userid", flowUserid);
            http.RequestHeaders.Add("cpk", "123");
            var dt = DateTime.Now;
            var exception = http.Send();
            if (exception != null) throw new Exception("调用 OA 流程失败：" + exception.Message);
            var responseText = http.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(dt);
            log.App = nameof(MeltezaOaClient);
            log.Func = nameof(FlowGet);
            log.Url = http.Url;
            log.Response = responseText;
            log.Save();

            return responseText;
        }

        public static class GetDataByPK
        {
            /// <summary>
            ///     根据物料编码获取物料信息。
            /// </summary>
            public static string SelectWuLiaoXinXi2(string @operator, string wlbm)
            {
                const string url = "/api/cube/restful/interface/getDataByPK/MES_selectWuLiaoXinXi";

                // ModelPost's signed header becomes header2, while header carries operator. The
                // appid, ts and sign therefore travel under header2.
                return ModelPost(url, header => new
                {
                    header = new { @operator },
                    mainData = new { wlbm },
                    header2 = header
                });
            }
        }

        public static class weavernorth
        {
            /// <summary>
            /// A concrete subclass, so that Parse can create a response whose data is typed as
            /// OrderData.
            /// </summary>
            public class OrderResponse : MeltezaOaClient.FlowResponse<OrderData>
            {

            }

            public class OrderData
            {
                public string status { get; set; }
                public string msg { get; set; }

                public string ncc_order_head_pk { get; set; }
                public string ncc_order_crowno { get; set; }
                public string ncc_order_body_pk { get; set; }
                public string ncc_order_trade_type { get; set; }
                public string ncc_order_trade { get; set; }

                public string ncc_contract_head_pk { get; set; }
                public string ncc_contract_trade { get; set; }
                public string ncc_contract_body_pk { get; set; }
                public string ncc_contract_trade_type { get; set; }
                public string ncc_contract_crowno { get; set; }


            }

            /// <summary>
            /// 获取客户订单主表、明细表关键字和合同主表、明细。
            /// </summary>
            public static OrderResponse order_pk(string userid, string orderNo, string onlyNo, string htlx = null, string kjddjmid = null)
            {
                var url = "/api/weavernorth/mes/pk/order_pk";
                // Null optional arguments are sent as empty strings, so all four fields appear in
                // the query.
                var json = FlowGet(url, userid, "orderNo", orderNo ?? "", "onlyNo", onlyNo ?? "", "htlx", htlx ?? "", "kjddjmid", kjddjmid ?? "");
                var resp = FlowResponse<OrderData>.Parse<OrderResponse>(json);

                if (resp.data == null) throw new Exception("调用 OA 失败：响应中 data 不存在。");
                // OA signals success with data.status equal to the string "1". Any other value
                // throws with data.msg.
                if (resp.data.status != "1") throw new Exception("调用 OA 失败：" + resp.data.msg);

                return resp;
            }
        }

        public static class saveOrUpdateModeData
        {
            /// <summary>
            ///     生产订单减少，修改对应客户订单的占用数量字段。
            /// </summary>
            public static string editeQuantity(string @operator, int sjdhsl)
            {
                var url = $"/api/cube/restful/interface/saveOrUpdateModeData/editeQuantity";
                // The quantity is sent in mainTable as its decimal string through Model.
                var mainTable = new { sjdhsl = sjdhsl.ToString() };
                return Model(url, @operator, mainTable);
            }
        }

        /// <summary>
        ///     业务接口（需要生成流程）。
        /// </summary>
        public static class paService
        {
            public static string doCreateRequest(string userid, int workflowId, string requestName, string tbdw, string gg, string sccj, string id, string bjsl, bool sfdgc, string cpmc, object mainData = null)
            {
                return null;
            }
        }

        /// <summary>
        /// Parse maps the JSON onto TResponse but does not check api_status or hasRight. Callers
        /// such as order_pk check data themselves.
        /// </summary>
        public class FlowResponse<T> where T : class, new()
        {
            public bool api_status { get; set; }
            public bool hasRight { get; set; }
            public T data { get; set; }

            public static TResponse Parse<TResponse>(string text) where TResponse : class, new()
            {
                var json = Json.From(text);
                if (!json) throw new Exception("调用 OA 失败：接收到的 OA 响应不是 JSON 格式。");
                var resp = json.Object<TResponse>(true);
                if (resp == null) throw new Exception("调用 OA 失败：接收到的 OA 响应无法实例化。");
                return resp;
            }
        }

        /// <summary>
        /// A non-generic form whose data stays a raw Json value, for callers that read fields
        /// directly.
        /// </summary>
        public class FlowResponse : FlowResponse<Json>
        {

        }

        /// <summary>
        /// Flow registration and token state is static, so every caller in the process shares it.
        /// </summary>
        private static string FlowAppID = "<oa-app-id>";
        static string FlowSecret = null;
        static string FlowSpk = null;
        static string FlowToken = null;
        /// <summary>
        /// FlowTokenDT holds local time, matching the DateTime.Now comparison in FlowGetToken.
        /// </summary>
        private static DateTime FlowTokenDT;
    }
}
