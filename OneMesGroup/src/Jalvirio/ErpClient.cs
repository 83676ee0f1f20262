/*
 * Sends JSON requests to ERP script URLs, each signed with an OAuth 1.0 HMAC-SHA256 Authorization
 * header built from the auth settings held for the client's lifetime. The typed Inf methods go
 * through Call, which posts the request with Post and maps the reply to a model type. Post builds
 * a fresh signature for every request, sends it, and saves a CommonApiClient log entry before it
 * throws on a transport failure.
 */
using Apewer;
using Apewer.Network;
using One.SoldeVel.Jalvirio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace One.MesGroup.Jalvirio
{

    /// <summary>
    /// ERP 客户端：向 ERP 的脚本地址 POST JSON，请求头带 OAuth 1.0（HMAC-SHA256）数字签名。每次调用都记入 CommonApiClient。
    /// </summary>
    public sealed class ErpClient
    {

        /// <summary>
        /// Supplies the site, script numbers and OAuth keys. The constructor rejects null, so later
        /// members read it without checks.
        /// </summary>
        readonly ErpAuth _auth;

        /// <summary>使用配置文件中的身份验证参数。</summary>
        public ErpClient() : this(ErpAuth.FromConfig()) { }

        public ErpClient(ErpAuth auth)
        {
            if (auth == null) throw new ArgumentNullException(nameof(auth), "ERP 身份验证参数未配置。");
            _auth = auth;
        }

        /// <summary>脚本的地址。</summary>
        public string Url(int script) => _auth.Site.AssureEnds("/") + "app/site/hosting/restlet.nl?script=" + script + "&deploy=1";

        /// <summary>测试连接：以空对象调用项目 05 的脚本，返回 ERP 的响应。</summary>
        public Json Test() => Json.From(Post(nameof(Test), Url(_auth.ScriptInf05), "{}"));

        /// <summary>
        /// Each wrapper passes its own name as func, which ends up in the log entry's Func field.
        /// </summary>
        public ErpModels.inf05_response Inf05(ErpModels.inf05_request request) => Call<ErpModels.inf05_response>(nameof(Inf05), _auth.ScriptInf05, request);

        public ErpModels.inf10_response Inf10(ErpModels.inf10_request request) => Call<ErpModels.inf10_response>(nameof(Inf10), _auth.ScriptInf10, request);

        public ErpModels.inf11_response Inf11(ErpModels.inf11_request request) => Call<ErpModels.inf11_response>(nameof(Inf11), _auth.ScriptInf11, request);

        public ErpModels.inf13_response Inf13(ErpModels.inf13_request request) => Call<ErpModels.inf13_response>(nameof(Inf13), _auth.ScriptInf13, request);

        public ErpModels.inf15_response Inf15(ErpModels.inf15_request request) => Call<ErpModels.inf15_response>(nameof(Inf15), _auth.ScriptInf15, request);

        /// <summary>
        /// A reply that is not JSON, or that does not map to T, gives null and is thrown with the
        /// raw text attached.
        /// </summary>
        T Call<T>(string func, int script, object request) where T : class
        {
            var text = Post(func, Url(script), request);
            var result = Json.From(text)?.Object<T>();
            if (result == null) throw new Exception("ERP 返回了无效的数据：" + text);
            return result;
        }

        /// <summary>POST 请求体（字符串原样发送，其它对象序列化为 JSON），返回响应文本；传输失败时抛出异常。</summary>
        public string Post(string func, string url, object body)
        {
            if (body == null) throw new ArgumentException("未指定请求体。");
            // A string body is sent as it is, so Test's "{}" goes out unchanged.
            var requestText = body is string text ? text : Json.From(body)?.ToString();
            if (requestText == null) throw new ArgumentException("请求体不是 JSON 格式。");

            var client = new HttpClient();
            client.Method = HttpMethod.POST;
            client.Url = url;
            client.RequestContentType = "application/json";
            // The header is signed over the full URL, so the script and deploy query values are
            // part of the signature.
            client.RequestHeaders.Add("Authorization", Authorization("POST", url));
            client.RequestData = requestText.Bytes();

            var log = new CommonApiClient(DateTime.Now);
            // A failed send is returned, not thrown, so the log is still saved, holding the
            // exception message instead of a response.
            var exception = client.Send(true);
            var responseText = client.ResponseData.Text();
            log.App = "JalvirioErp";
            log.Func = func;
            log.Url = url;
            log.Request = requestText;
            log.Response = exception == null ? responseText : exception.Message;
            log.Save();

            if (exception != null) throw new Exception("调用 ERP 失败：" + exception.Message);
            return responseText;
        }

        // OAuth 1.0 签名：方法、地址与全部参数（查询参数和 oauth_ 参数，按名称排序）连成基础字符串，以两个密钥签名。
        string Authorization(string method, string url)
        {
            var uri = new Uri(url);
            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // Query pairs are unescaped into the sorted set. For example, "script=12&deploy=1"
            // gives deploy=1 and script=12, and a pair with no '=' gets an empty value.
            foreach (var pair in uri.Query.TrimStart('?').Split('&').Where(x => x.Length > 0))
            {
                var split = pair.Split('=');
                parameters[Uri.UnescapeDataString(split[0])] = split.Length > 1 ? Uri.UnescapeDataString(split[1]) : "";
            }
            var oauth = new Dictionary<string, string>
            {
                { "oauth_consumer_key", _auth.ConsumerKey },
                { "oauth_token", _auth.AccessToken },
                { "oauth_signature_method", _auth.SignatureMethod },
                { "oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_version", _auth.Version },
            };
            foreach (var pair in oauth) parameters[pair.Key] = pair.Value;

            // The base URL drops the query, because its values are already in parameters.
            var baseUrl = uri.GetLeftPart(UriPartial.Path);
            var paramText = string.Join("&", parameters.Select(x => Escape(x.Key) + "=" + Escape(x.Value)));
            var baseText = method + "&" + Escape(baseUrl) + "&" + Escape(paramText);
            var key = Escape(_auth.ConsumerSecret) + "&" + Escape(_auth.TokenSecret);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                // The signature is added only after hashing, so it stays out of the base string.
                // The header lists only oauth_ values, not query values.
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseText)));
            }
            return "OAuth realm=\"" + _auth.Realm + "\"," + string.Join(",", oauth.Select(x => x.Key + "=\"" + Escape(x.Value) + "\""));
        }

        /// <summary>
        /// Null is treated as empty, so a missing setting is signed as "".
        /// </summary>
        static string Escape(string text) => Uri.EscapeDataString(text ?? "");

    }

}
