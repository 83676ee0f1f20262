/*
 * Calls an NCC ERP from this process in two steps: a helper service at OpenJdkApi does the
 * public-key encryption and SHA-256 signing, and the ERP host at ErpApi receives the real
 * requests. An instance caches the token fields parsed from GetAccessToken. PostForm and PostJson
 * each call AssureAccessToken first, so a token is fetched on first use and fetched again only
 * when it nears expiry. Both posting methods send access_token and client_id headers, read the
 * reply as text, and save a CommonApiClient record of URL, request and response before returning
 * it.
 */
using System;
using System.Text;
using Apewer;
using Apewer.Network;
using Apewer.Source;

namespace One.MesGroup
{
    public sealed class MeltezaNccClientTest
    {
        /// <summary>
        ///     获取一个值，该专有功能在当前程序环境（<see cref="OneProgram.ProfileName" />）中是否有效。
        /// </summary>
        public static bool Required
        {
            get
            {
                // The match is exact on the profile name string. Any other name yields false.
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
            // Returns null for an empty path. Otherwise it strips every leading slash so the path
            // is appended straight after the base from AssureEnds, e.g. "//a/b" becomes base +
            // "a/b".
            if (urlPath.IsEmpty()) return default;
            while (urlPath.StartsWith("/")) urlPath = urlPath.Substring(1);
            return TextUtility.AssureEnds(ErpApi) + urlPath;
        }

        /// <summary>
        ///     调用 NCC 公钥加密功能。
        /// </summary>
        /// <param name="plain">需要加密的明文。</param>
        /// <returns>如果操作成功返回加密后的结果，否则抛出异常。</returns>
        public static string PubEncrypt(string plain)
        {
            // Encryption is not done locally. The plain text and pub_key are posted as a JSON
            // envelope naming service Ncc and method PubEncrypt, and the answer is read from
            // data.result.
            var postJson = Json.From(new { service = "Ncc", method = "PubEncrypt", args = new { pub_key, plain } });
            var httpClient = new HttpClient { Method = HttpMethod.Post, Url = OpenJdkApi, RequestData = postJson.ToString().Bytes() };
            var exception = httpClient.Send();
            if (exception != null) throw exception;

            var resultJson = Json.From(httpClient.ResponseData.Text());
            var dataProp = resultJson.GetProperty("data");
            // The as cast yields null when result does not hold a string.
            return dataProp.GetProperty("result").Value as string;
        }

        public static string GetSha256(string text, string key)
        {
            // Uses the same helper envelope as PubEncrypt with method GetSha256 and args text and
            // key. The hash is computed remotely and returned from data.result.
            var postJson = Json.From(new { service = "Ncc", method = "GetSha256", args = new { text, key } });
            var httpClient = new HttpClient { Method = HttpMethod.Post, Url = OpenJdkApi, RequestData = postJson.ToString().Bytes() };
            var exception = httpClient.Send();
            if (exception != null) throw exception;

            var resultJson = Json.From(httpClient.ResponseData.Text());
            var dataProp = resultJson.GetProperty("data");
            return dataProp.GetProperty("result").Value as string;
        }

        /// <summary>
        ///     获取 AccessToken。
        /// </summary>
        public static string GetAccessToken()
        {
            // The signature covers client_id, client_secret and pub_key concatenated in that order
            // with no separator.
            var signature = GetSha256($"{client_id}{client_secret}{pub_key}", pub_key);

            var parameters = new System.Collections.Generic.List<string>();
            parameters.Add("grant_type=client_credentials");
            parameters.Add("client_id=" + client_id);
            parameters.Add("biz_center=" + biz_center);
            parameters.Add("usercode=" + usercode);
            // Secret and password are encrypted by the helper and then URL-encoded, because the
            // returned text may contain characters that carry meaning in a query string.
            parameters.Add("client_secret=" + PubEncrypt(client_secret).EncodeUrl());
            parameters.Add("password=" + PubEncrypt(password).EncodeUrl());
            parameters.Add("signature=" + signature.EncodeUrl());

            // All credentials travel in the query string. The POST body is an empty byte array.
            var urlPath = "/nccloud/opm/accesstoken?" + string.Join("&", parameters);
            var httpClient = new HttpClient
            {
                Method = HttpMethod.Post,
                Url = MergeUrl(urlPath),
                RequestContentType = "application/x-www-form-urlencoded",
                RequestData = new byte[0],
            };
            var exception = httpClient.Send();
            if (exception != null) throw exception;
            // Returns the raw reply text. Parsing and the success check are done by
            // AssureAccessToken.
            return httpClient.ResponseData.Text();
        }

        void AssureAccessToken()
        {
            var now = DateTime.UtcNow;
            // Reuses the cached token while ts + expires_in, less a margin of 120000 in the same
            // units as Stamp, is still ahead of the current UTC stamp. E.g. with ts 1000000 and
            // expires_in 3600000, the token is reused until the stamp reaches 4480000.
            if (access_token.NotEmpty() && (ts + expires_in - 120000L) > now.Stamp()) return;

            var json = Json.From(GetAccessToken());
            // A reply that is not JSON converts to false here, so raw text is never stored as a
            // token.
            if (!json) throw new Exception("NCC 返回内容不是 JSON 格式。");
            // success is compared with the string false. A reply with no success property passes
            // this check, and the data checks below decide.
            if (json["success"] == "false") throw new Exception("获取 NCC AccessToken 失败：" + json["message"]);
            var data = json.GetProperty("data");
            if (!data) throw new Exception("NCC 没有返回 data 部分的内容。");
            // All five fields are replaced together from one reply, so access_token, expires_in
            // and ts stay consistent for the next expiry test.
            this.access_token = data["access_token"];
            this.security_key = data["security_key"];
            this.refresh_token = data["refresh_token"];
            this.expires_in = data["expires_in"].Int64();
            this.ts = data["ts"].Int64();

            // This is checked after assignment. An empty token leaves access_token empty, so the
            // next call fetches again.
            if (access_token.IsEmpty()) throw new Exception("未获取 AccessToken。");
        }

        /// <summary>
        /// Builds the form body by reflection over the public properties of formArgs. E.g. new { a
        /// = 1, b = "x y" } becomes a=1&amp;b= followed by the URL-encoded "x y". Null property
        /// values become empty strings, and a null formArgs gives an empty body.
        /// </summary>
        public string PostForm(string urlPath, object formArgs)
        {
            AssureAccessToken();

            var headers = new StringPairs();
            headers.Add("access_token", this.access_token);
            headers.Add("client_id", client_id);

            var builder = new StringBuilder();
            var first = true;
            if (formArgs != null)
            {
                var properties = formArgs.GetType().GetProperties();
                foreach (var item in properties)
                {
                    var argName = item.Name;
                    var argValue = item.GetValue(formArgs, null);
                    var value = argValue.IsNull() ? "" : argValue.ToString();
                    // first suppresses the ampersand before the first pair, so pairs are joined by
                    // single & signs with none leading or trailing.
                    if (first) first = false;
                    else builder.Append("&");
                    builder.Append(argName.EncodeUrl());
                    builder.Append("=");
                    builder.Append(value.EncodeUrl());
                }
            }
            var requestContent = builder.ToString();

            var fullUrl = MergeUrl(urlPath);

            var httpClient = new HttpClient();
            httpClient.Method = HttpMethod.Post;
            httpClient.Url = fullUrl;
            httpClient.RequestContentType = "application/x-www-form-urlencoded";
            httpClient.RequestHeaders = headers;
            httpClient.RequestData = requestContent.Bytes();
            // dt is taken before sending, so the log record gets the time just before the request.
            var dt = DateTime.Now;
            var exception = httpClient.Send();
            // On a transport error nothing is logged, because the exception propagates before the
            // log record is built.
            if (exception != null) throw exception;
            var responseContent = httpClient.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(dt);
            log.App = nameof(MeltezaNccClientTest);
            log.Func = nameof(PostForm);
            log.Url = httpClient.Url;
            log.Request = requestContent;
            log.Response = responseContent;
            log.Save();

            return responseContent;
        }

        /// <summary>
        /// Unlike PostForm, this method signs the body. The serialized JSON text is hashed with
        /// client_id and pub_key and sent as the signature header, so requestContent must not
        /// change after hashing or the signature no longer matches the bytes sent.
        /// </summary>
        public string PostJson(string urlPath, object body)
        {
            AssureAccessToken();

            var headers = new StringPairs();
            headers.Add("access_token", access_token);
            headers.Add("client_id", client_id);
            var requestContent = Json.From(body, false, -1).ToString();
            var signature = GetSha256($"{client_id}{requestContent}{pub_key}", pub_key);
            headers.Add("signature", signature);

            var httpClient = new HttpClient();
            httpClient.Method = HttpMethod.Post;
            httpClient.Url = MergeUrl(urlPath);
            httpClient.RequestContentType = "application/json";
            httpClient.RequestHeaders = headers;
            httpClient.RequestData = requestContent.Bytes();
            var dt = DateTime.Now;
            var exception = httpClient.Send();
            if (exception != null) throw exception;
            var responseContent = httpClient.ResponseData.Text();

            CommonApiClient log;
            log = new CommonApiClient(dt);
            log.App = nameof(MeltezaNccClientTest);
            log.Func = nameof(PostJson);
            log.Url = httpClient.Url;
            log.Request = requestContent;
            log.Response = responseContent;
            log.Save();

            return responseContent;
        }

        private const string ErpApi = "http://203.0.113.41/";
        private const string OpenJdkApi = "http://203.0.113.113:8535/";
        const string client_id = "WMS";
        const string biz_center = "001";
        const string client_secret = "<client-secret>";
        const string username = "WMS";
        const string usercode = "WMS";
        const string password = "<password>";
        const string pub_key = "<ncc-public-key>";

        /// <summary>
        /// Token state is filled by AssureAccessToken. Each instance keeps its own copy, so
        /// separate instances fetch separate tokens.
        /// </summary>
        private string access_token;
        private string security_key;
        private string refresh_token;
        private long expires_in;
        private long ts;
    }
}
