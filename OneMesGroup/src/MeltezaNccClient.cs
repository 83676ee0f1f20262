/*
 * Talks to an NCC server over HTTP. It gets an access token, posts form or signed JSON requests,
 * looks up material data and records which NCC bill a local record was bound to. Encryption and
 * SHA256 signing are done by a separate HTTP helper service at OpenJdkApi, which GetAccessToken
 * and PostJson call before they contact NCC. An instance caches the token fields, and PostForm and
 * PostJson call AssureAccessToken themselves before building headers. PostForm, PostJson and
 * FetchMaterialInfo save each exchange that got a response as a CommonApiClient record. The nested
 * static classes build NCC bill payloads and send them through a new instance per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Apewer;
using Apewer.Network;
using Apewer.Source;
using One.MesGroup.Melteza;

namespace One.MesGroup
{
    public sealed class MeltezaNccClient
    {
        #region Static

        /// <summary>
        /// Returns true only for the seven profile names listed in the switch, matched exactly
        /// against OneProgram.ProfileName; any other name, including null, reaches default and
        /// returns false.
        /// </summary>
        public static bool Required { get { switch (OneProgram.ProfileName) { case "英利集团": return true; case "telratra": return true; case "tordedor": return true; case "蠡县英利": return true; case "英利集团_天津": return true; case "英利集团_衡水": return true; case "英利集团_蠡县": return true; default: return false; } } }

        /// <summary>
        /// Has no condition and returns true on every read.
        /// </summary>
        public static bool AdjustNumberOfGlass { get { return true; } }

        /// <summary>
        /// Like AdjustNumberOfGlass, this returns true unconditionally.
        /// </summary>
        public static bool AdjustNumberOfGlass2 { get { return true; } }

        /// <summary>NCC 服务器。</summary>
        static string ErpApi => OneProgram.Settings("ncc-url") ?? "http://203.0.113.17/";

        /// <summary>OpenJDK，用于计算签名。</summary>
        static string OpenJdkApi => OneProgram.Settings("ncc-openjdk-url") ?? "http://203.0.113.113:8535/";

        // --------------------------
        // 不允许修改的参数。
        // --------------------------

        /// <summary>NCC 应用 ID。</summary>
        const string client_id = "WMS";

        /// <summary>NCC 应用中心服务器？</summary>
        const string biz_center = "001";

        /// <summary>NCC 应用密钥。</summary>
        const string client_secret = "<client-secret>";

        /// <summary>NCC 用户名。</summary>
        const string username = "WMS";

        /// <summary>NCC 的 usercode。</summary>
        const string usercode = "WMS";

        /// <summary>NCC 密码。</summary>
        const string password = "<password>";

        /// <summary>公钥。</summary>
        const string pub_key = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAxl8KfMRvyywGkUfZFoW/U4nd80M79Vt9CqvqVY86YOIKPC4HOt+c9ymuFLgzblra8JAY/FkXin1W8+V+mQ6MWuFLnE3teEWIrt50BnOtbWmi9fhsQJQRGs5L7fV0XBJ85ETs9SipV+ha+cckFhWamSnP0dtjRzWSPr+P+wjtGXSWDqad11vcAm2h8EXKdgx2eb/aT1PJxRc80MYzMtPxv/4SeeCDh5qKJf2NptFY1bIpTseF4G3u/JhQN/BNXHrzDHPDHK/TaCcC+tZcxgPITXUMzGXAxbsItINUW3x1wSZ0CphufpOUQbztpIKQCGMSXysoZjLBkMU/3mh2I9BLjQIDAQAB";

        /// <summary>
        /// 合并 URL 。
        /// </summary>
        /// <param name="urlPath">相对路径。</param>
        static string MergeUrl(string urlPath)
        {
            // An empty path yields null rather than the base URL, so PostForm or PostJson would
            // then set a null Url on its HttpClient.
            if (urlPath.IsEmpty()) return null;
            while (urlPath.StartsWith("/")) urlPath = urlPath.Substring(1);
            // Leading slashes are stripped and the base is made to end in one slash, so exactly
            // one separator joins them; for example, base "B" or "B/" with path "//a/b" both give
            // "B/a/b".
            return ErpApi.AssureEnds("/") + urlPath;
        }

        /// <summary>
        /// 公钥加密。
        /// </summary>
        /// <param name="plain">纯文本。</param>
        public static string PubEncrypt(string plain)
        {
            // The key and text go to the helper service as a command envelope {Cmd, Func, Args},
            // where Func names the operation and Args carries its named inputs.
            var json = Json.From(new { Cmd = "Ncc", Func = "PubEncrypt", Args = new { rsaPublicKey = pub_key, encryptStr = plain } }, false);
            var client = new HttpClient
            {
                Method = HttpMethod.POST,
                Url = OpenJdkApi,
                Timeout = 20000,
                RequestData = json.ToString().Bytes(),
            };
            var error = client.Send();
            // Send returns an exception object instead of throwing it, so rethrowing here makes
            // network failures reach the caller before any response is parsed.
            if (error != null) throw error;
            // Only data.result is read from the helper's reply, and it is cast to string, so a
            // non-text result comes back as null.
            json = Json.From(client.ResponseData.Text()).GetProperty("data");
            return json.GetProperty("result").Value as string;
        }

        /// <summary>
        /// 生成 SHA256 哈希值。
        /// </summary>
        /// <param name="text">文本。</param>
        /// <param name="key">密码。</param>
        public static string GetSha256(string text, string key)
        {
            // Uses the same envelope and reply shape as PubEncrypt, with Func set to GetSha256 and
            // the text and key as its two arguments.
            var json = Json.From(new { Cmd = "Ncc", Func = "GetSha256", Args = new { textStr = text, keyStr = key } }, false);
            var client = new HttpClient
            {
                Method = HttpMethod.POST,
                Url = OpenJdkApi,
                Timeout = 20000,
                RequestData = json.ToString().Bytes(),
            };
            var error = client.Send();
            if (error != null) throw error;
            json = Json.From(client.ResponseData.Text()).GetProperty("data");
            return json.GetProperty("result").Value as string;
        }

        public static string GetAccessToken()
        {
            // The signed text is client_id, client_secret and pub_key concatenated in that order,
            // hashed with pub_key as the key; reordering the parts changes the signature.
            var signature = GetSha256(client_id + client_secret + pub_key, pub_key);
            // Each argument is a "name=value" pair; the three values produced by the helper
            // service go through EncodeUrl so any reserved characters they contain cannot split
            // the query.
            var args = new List<string>();
            args.Add("grant_type=client_credentials");
            args.Add("client_id=" + client_id);
            args.Add("biz_center=" + biz_center);
            args.Add("usercode=" + usercode);
            // There is one helper call per encrypted value, so a token request makes three helper
            // round trips (one hash, two encryptions) before NCC is contacted.
            args.Add("client_secret=" + PubEncrypt(client_secret).EncodeUrl());
            args.Add("password=" + PubEncrypt(password).EncodeUrl());
            args.Add("signature=" + signature.EncodeUrl());
            // The credentials travel in the query string while the body is empty, even though the
            // content type is form-encoded.
            var query = "/nccloud/opm/accesstoken?" + string.Join("&", args);
            var client = new HttpClient
            {
                Method = HttpMethod.POST,
                Url = MergeUrl(query),
                RequestContentType = "application/x-www-form-urlencoded",
                RequestData = new byte[0],
                Timeout = 20000,
            };

            var error = client.Send();
            if (error != null) throw error;
            // The raw response text is returned unparsed; AssureAccessToken does the JSON and
            // success checks.
            return client.ResponseData.Text();
        }

        #endregion

        #region Instance

        /// <summary>
        /// The token fields belong to the instance, so each new MeltezaNccClient starts without a
        /// token and fetches one on its first request.
        /// </summary>
        string access_token;

        /// <summary>
        /// Filled from the same token response as access_token and replaced on every refresh.
        /// </summary>
        string security_key;

        string refresh_token;

        /// <summary>
        /// expires_in and ts come from the same token response and are added together to give the
        /// expiry point that AssureAccessToken compares against.
        /// </summary>
        long expires_in;

        long ts;

        public void AssureAccessToken()
        {
            var now = DateTime.UtcNow;
            // Keeps the cached token while ts + expires_in, minus a 120000 margin, is still after
            // the current stamp, so the token is renewed before it runs out. Example: with ts
            // 1,000,000 and expires_in 7,200,000, the token is reused until the stamp reaches
            // 8,080,000, and from then on a new one is fetched.
            if (access_token.NotEmpty() && ts + expires_in - 120000 > now.Stamp()) return;

            var json = Json.From(GetAccessToken());
            // The Json result is tested as a bool; a false value means the text did not parse as
            // JSON.
            if (!json) throw new Exception("NCC 的响应不是 JSON 格式。");
            var data = json.GetProperty("data");
            if (!data)
            {
                // success is compared as text with "false". When data is missing and success has
                // any other value, the call still fails, but with the generic no-data message.
                if (json["success"] == "false")
                {
                    var emsg = (string)json["message"];
                    if (emsg.IsEmpty()) emsg = "NCC 没有返回具体的错误信息。";
                    throw new Exception("获取 NCC 令牌失败：" + emsg);
                }
                else throw new Exception("获取 NCC 令牌失败：NCC 的响应中没有 data 信息。");
            }

            // All fields are overwritten before the emptiness check. A response lacking
            // access_token leaves the token empty, so the next call fetches again instead of
            // reusing an older token.
            access_token = data["access_token"];
            security_key = data["security_key"];
            refresh_token = data["refresh_token"];
            expires_in = OneExtensions.Int64(data["expires_in"]);
            ts = OneExtensions.Int64(data["ts"]);
            if (access_token.IsEmpty()) throw new Exception("未获取 AccessToken。");
        }

        public string PostForm(string urlPath, object formArgs)
        {
            // The token is checked first so the headers carry a current token; form requests send
            // access_token and client_id but no signature, unlike PostJson.
            AssureAccessToken();
            var headers = new StringPairs();
            headers.Add("access_token", access_token);
            headers.Add("client_id", client_id);

            var post = new StringBuilder();
            bool isFirst = true;
            if (formArgs != null)
            {
                // Each public property of formArgs becomes one pair, with name and value
                // URL-encoded; for new { a = "x", b = (string)null } the body is "a=x&b=".
                foreach (var prop in formArgs.GetType().GetProperties())
                {
                    var name = prop.Name;
                    var value1 = prop.GetValue(formArgs, null);
                    // A null property value becomes an empty string, so its name is still sent
                    // with no value.
                    var value2 = value1.IsNull() ? "" : value1.ToString();
                    // isFirst puts '&' only between pairs, so there is no leading or trailing
                    // separator; a null formArgs gives an empty body.
                    if (isFirst) isFirst = false;
                    else post.Append("&");
                    post.Append(name.EncodeUrl());
                    post.Append("=");
                    post.Append(value2.EncodeUrl());
                }
            }

            var form = post.ToString();
            var client = new HttpClient();
            client.Method = HttpMethod.POST;
            client.Url = MergeUrl(urlPath);
            client.RequestContentType = "application/x-www-form-urlencoded";
            client.RequestHeaders = headers;
            client.RequestData = form.Bytes();
            client.Timeout = 20000;
            // The start time is taken before Send, so the saved record shows when the request
            // began; this is local time, unlike the UTC clock used for token expiry.
            var time = DateTime.Now;
            var error = client.Send();
            // Throwing here skips the CommonApiClient save, so only exchanges that got a response
            // are recorded.
            if (error != null) throw error;
            var responseText = client.ResponseData.Text();

            // Saves the URL, the exact form body and the raw response under Func "PostForm"; the
            // text is returned without checking NCC's success flag.
            var cacheRecord = new CommonApiClient(time);
            cacheRecord.App = "MeltezaNccClient";
            cacheRecord.Func = "PostForm";
            cacheRecord.Url = client.Url;
            cacheRecord.Request = form;
            cacheRecord.Response = responseText;
            cacheRecord.Save();

            return responseText;
        }

        public string PostJson(string urlPath, object body)
        {
            // The URL is merged before the token is checked; an empty urlPath leaves it null.
            var url = MergeUrl(urlPath);
            // The JSON is serialized once and used for both the signature and the request body.
            // The signature covers this exact text, so serializing again between the two steps
            // could make them differ.
            var json = Json.From(body, false).ToString();

            AssureAccessToken();
            var headers = new StringPairs();
            headers.Add("access_token", access_token);
            headers.Add("client_id", client_id);
            // The signature follows the token-request pattern, client_id + text + pub_key hashed
            // with pub_key, with the JSON in place of client_secret. This adds one helper round
            // trip to every PostJson.
            var signatrue = GetSha256(client_id + json + pub_key, pub_key);
            headers.Add("signature", signatrue);

            var client = new HttpClient();
            client.Method = HttpMethod.POST;
            client.Url = url;
            client.RequestContentType = "application/json";
            client.RequestHeaders = headers;
            client.RequestData = json.Bytes();
            client.Timeout = 20000;

            // Only the URL is logged before sending; the body is kept in the saved record once a
            // response arrives.
            Logger.Write("MeltezaNccClient", "PostJson", "Begin", client.Url);

            var time = DateTime.Now;
            var error = client.Send();
            if (error != null) throw error;
            var responseText = client.ResponseData.Text();

            // Recorded the same way as in PostForm, with Func "PostJson" and the exact JSON that
            // was signed and sent.
            var cacheRecord = new CommonApiClient(time);
            cacheRecord.App = "MeltezaNccClient";
            cacheRecord.Func = "PostJson";
            cacheRecord.Url = client.Url;
            cacheRecord.Request = json;
            cacheRecord.Response = responseText;
            cacheRecord.Save();

            return responseText;
        }

        /// <summary>
        /// First looks for a locally cached response for this material through Service. The cache
        /// value tests true when a record was found.
        /// </summary>
        public string GetMaterialInfo(string materialCode)
        {
            using (Service service = new Service())
            {
                ZlcpCache cache = service.GetZlcpByMat(materialCode);
                //多了进行缓存处理
                if (cache)
                {
                    long lastUpdateTime = cache.Stamp;
                    // A cached response is reused only if its stamp is within the last hour: one
                    // stamped 40 minutes ago is parsed, while one from 90 minutes ago is ignored
                    // and the service is queried.
                    if (lastUpdateTime > DateTime.Now.AddHours(-1).Stamp())

                    {
                        // A cached response that parses but has no matching MAT gives "", which
                        // falls through to a fresh fetch; a cached response that fails parsing
                        // throws instead, because ParseMaterialInfo raises on bad input.
                        var result = ParseMaterialInfo(materialCode, cache.Response);
                        if (result.NotEmpty()) return result;
                    }
                }
            }
            // The fetch URL comes from the ncc-bom-url setting, with a built-in default, and the
            // fresh text goes through the same parsing as the cached one.
            var fetchResult = FetchMaterialInfo(materialCode, OneProgram.Settings("ncc-bom-url") ?? "http://203.0.113.69:9922/view_bom_zlcp/");
            return ParseMaterialInfo(materialCode, fetchResult);
        }

        public string ParseMaterialInfo(string materialCode, string response)
        {
            // An empty code or response throws with the code in the message; text that is not JSON
            // throws with the raw response attached.
            if (materialCode.IsEmpty()) throw new Exception("查询物料信息失败：没有指定产品。");
            if (response.IsEmpty()) throw new Exception("查询【" + materialCode + "】失败：没有收到 HTTP 响应。");
            var responseJson = Json.From(response);
            if (!responseJson) throw new Exception("查询物料【" + materialCode + "】失败：" + response);
            var dataJson = responseJson.GetProperty("data");
            if (!dataJson && !dataJson.IsArray) throw new Exception("查询【" + materialCode + "】失败：HTTP 响应中没有 data 属性。");
            // An empty data list throws; otherwise the items are scanned in order.
            var items = dataJson.GetItems();
            if (items.IsEmpty()) throw new Exception("查询【" + materialCode + "】失败：HTTP 响应中 data 属性为空。");
            foreach (var item in items)
            {
                // Returns the first object item whose MAT equals materialCode exactly, serialized
                // back to JSON text; if no item matches, "" is returned. The comparison uses the
                // code as passed, untrimmed, while FetchMaterialInfo sends it trimmed.
                if (item && item.IsObject && item["MAT"] == materialCode) return item.ToString();
            }
            return "";
        }

        public string FetchMaterialInfo(string materialCode, string url)
        {
            // An empty code throws ArgumentNullException, even when it is an empty string rather
            // than null.
            if (materialCode.IsEmpty()) throw new ArgumentNullException(nameof(materialCode), "物料编码无效。");
            // The body is built by hand: the code is trimmed but not URL-encoded, the user and
            // password fields are fixed text, and org_code interpolates the literal 10.
            var requestString = $"MAT={materialCode.ToTrim()}&User=<user>&passWORD=<password>&org_code={10}";
            var requestData = requestString.Bytes();

            var client = new HttpClient();
            client.Url = url;
            client.Method = HttpMethod.POST;
            client.RequestContentType = "application/x-www-form-urlencoded; charset=utf-8";
            client.RequestHeaders = new StringPairs();
            client.RequestData = requestData;
            // Uses a 10000 timeout, half of the 20000 used by the NCC calls.
            client.Timeout = 10000;
            Logger.Write("MeltezaNccClient", "GetMaterialInfo", "Request", client.Url, materialCode);
            var time = DateTime.Now;
            var error = client.Send();
            if (error != null) throw error;
            var responseString = client.ResponseData.Text();

            // Saved under Func "GetMaterialInfo" although the method is FetchMaterialInfo, so
            // lookups by that Func find these records.
            var cacheRecord = new CommonApiClient(time);
            cacheRecord.App = "MeltezaNccClient";
            cacheRecord.Func = "GetMaterialInfo";
            cacheRecord.Url = client.Url;
            cacheRecord.Request = requestString;
            cacheRecord.Response = responseString;
            cacheRecord.Save();

            Logger.Write("MeltezaNccClient", "GetMaterialInfo", "Response", responseString);

            return responseString;
        }

        #endregion

        #region ERP 关联 WMS

        /// <summary>
        /// Stores a CommonNccBinding row linking a local record of type T to the NCC bill in
        /// nccResponse. It never throws: any exception is logged with the remark and "" is
        /// returned.
        /// </summary>
        public static string SaveBinding<T>(string key, string nccResponse, string remark = null) where T : Record, new()
        {
            try
            {
                // 杜绝空值。
                key = key ?? "";
                // The table name is read from T's TableAttribute and is null when T has none.
                var table = TableAttribute.Parse<T>(true)?.Name;
                var response = Json.From(nccResponse);
                // Each field falls back to "" when the response or the value is missing, so a
                // binding row is still written with empty NCC fields.
                var success = response?["success"] ?? "";
                var message = response?["message"] ?? "";
                // The header id is the first non-null result of FindText for cgeneralhid, then for
                // cspecialhid.
                var hid = response?.FindText("cgeneralhid") ?? response?.FindText("cspecialhid") ?? "";
                var bill = response?.FindText("vbillcode") ?? "";
                // 记录日志。
                if (message.Lower() == "true") Logger.Write("SaveBinding", table, key, bill, hid, remark);
                else Logger.Write("SaveBinding", table, key, success, message, remark);
                // When OneSources.MesGroup returns null, nothing is inserted but the bill is still
                // returned; an insert error is only logged.
                using (Apewer.Source.IDbClient database = OneSources.MesGroup(false))
                {
                    if (database != null)
                    {
                        var record = new CommonNccBinding();
                        record.BizTable = table;
                        record.BizKey = key;
                        record.NccSuccess = success;
                        record.NccMessage = message;
                        record.NccHid = hid;
                        record.NccBill = bill;
                        record.Remark = remark;
                        var insertError = database.Insert(record);
                        if (insertError.NotEmpty()) Logger.Write("SaveBinding", "无法保存到数据库。", insertError, remark);
                    }
                }

                // bill is already non-null from the ?? above, so this yields vbillcode or "".
                return bill ?? "";
            }
            catch (Exception ex) { Logger.Write("SaveBinding", "发生了异常。", ex.GetType().Name, ex.Message(), remark); return ""; }
        }

        /// <summary>
        /// Binds by record.Key; a null record gives a null key, which the main overload stores as
        /// "".
        /// </summary>
        public static string SaveBinding<T>(T record, string nccResponse, string remark = null) where T : Record, new() => SaveBinding<T>(record?.Key, nccResponse, remark);

        #endregion

        #region 工具方法

        /// <summary>检查指定的参数实例中是否存在 null 值。</summary>
        static T CheckNull<T>(T item) where T : class
        {
            // A null item is returned as is.
            if (item.IsNull()) return item;

            var type = typeof(string);
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.Public;
            var properties = item.GetType().GetProperties(flag);
            var containers = new List<PropertyInfo>(properties.Length);
            // Only properties with both a getter and a setter are examined, and of those only
            // string ones are checked: a null value throws, naming the property. Anonymous-type
            // properties have no setter, so an anonymous object passes unchecked. The item is
            // returned unchanged.
            foreach (var prop in properties)
            {
                var readMethod = prop.GetGetMethod();
                if (readMethod == null) continue;
                if (prop.GetSetMethod() == null) continue;
                var propType = prop.PropertyType;
                if (propType.Equals(type))
                {
                    if (!readMethod.Invoke(item, null).NotNull()) throw new Exception("NCC 参数 " + prop.Name + " 无效。");
                    continue;
                }
                if (RuntimeUtility.IsAnonymousType(propType))
                {
                    containers.Add(prop);
                }
            }
            return item;
        }

        /// <summary>把 NCC 参数中可写属性的 null 值替换为空字符串。</summary>
        static T FillEmpty<T>(T item) where T : class
        {
            // A null item is returned as is.
            if (item.IsNull()) return item;
            var type = typeof(string);
            foreach (var prop in item.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Only public, readable and writable string properties that hold null are set to
                // "", and the same instance is mutated and returned. For example, a SaleOutHead
                // built with the parameterless constructor keeps pk_group "001" and fbuysellflag
                // "2", and every other field becomes "". The serialized JSON then carries ""
                // instead of null.
                if (!prop.PropertyType.Equals(type)) continue;
                var readMethod = prop.GetGetMethod();
                if (readMethod == null) continue;
                var setMethod = prop.GetSetMethod();
                if (setMethod == null) continue;
                var value = readMethod.Invoke(item, null);
                if (value == null) setMethod.Invoke(item, new string[] { "" });
            }
            return item;
        }

        #endregion

        /// <summary>
        /// A flat, all-string input for BillextSaveSign, in which each property feeds one or more
        /// NCC fields.
        /// </summary>
        public class BillextSaveSignModel
        {
            /// <summary>
            /// 组织编码
            /// </summary>
            public string OaCompanyCode { get; set; }

            /// <summary>
            /// 1	交易类型：1-销售出库单；2-采购入库单
            /// </summary>
            public string NccType { get; set; }

            /// <summary>
            /// 采购业务员（对应CGWorkCode：采购部门）
            /// </summary>
            public string CGWorkCode { get; set; }

            /// <summary>
            /// 采购部门（对应CGDepartment：采购部门）
            /// </summary>
            public string CGDepartment { get; set; }

            /// <summary>
            /// 供应商编码
            /// </summary>
            public string SupplierCode { get; set; }

            /// <summary>
            /// 代理供应商编码
            /// </summary>
            public string AgencySupplierCode { get; set; }

            /// <summary>
            /// 出入库时间（交易日期、开票日期，审核日期）
            /// </summary>
            public string StockInTime { get; set; }

            /// <summary>
            /// 仓库编号
            /// </summary>
            public string StockCode { get; set; }
            /// <summary>
            /// 申请部门
            /// </summary>
            public string ApplyWorkCode { get; set; }

            /// <summary>
            /// 物料编码（产品编号）
            /// </summary>
            public string MaterialCode { get; set; }

            /// <summary>
            /// 最小单位msuom（cunitid）吨
            /// </summary>
            public string Cunitid { get; set; }
            /// <summary>
            /// 主单位muom（castunitid）千克
            /// </summary>
            public string Castunitid { get; set; }
            /// <summary>
            /// 换算率（vchangerate）千克/吨
            /// </summary>
            public string Vchangerate { get; set; }
            /// <summary>
            /// 来源交易类型（csourcetype，4C）
            /// </summary>
            public string Csourcetype { get; set; }
            /// <summary>
            /// 来源交易类型代码
            /// </summary>
            public string Csourcetranstype { get; set; }

            /// <summary>
            /// 销售订单（csaleorderid）
            /// </summary>
            public string SaleOrder { get; set; }
            /// <summary>
            /// 源头交易类型（cfirsttype，4C）
            /// </summary>
            public string Cfirsttype { get; set; }
            /// <summary>
            /// 源头交易类型代码
            /// </summary>
            public string Cfirsttranstype { get; set; }

            /// <summary>
            /// 合同编号（pk_contract，订单是国际订单时是U8合同号）
            /// </summary>
            public string ContractNo { get; set; }

            /// <summary>
            /// 来源单据主表PK（csourcebillhid）
            /// </summary>
            public string Csourcebillhid { get; set; }

            /// <summary>
            /// 来源单据子表PK（csourcebillbid）
            /// </summary>
            public string Csourcebillbid { get; set; }

            /// <summary>
            /// 源头单据主表PK（cfirstbillhid)
            /// </summary>
            public string Cfirstbillhid { get; set; }

            /// <summary>
            /// 源头单据子表PK（cfirstbillbid）
            /// </summary>
            public string Cfirstbillbid { get; set; }

            /// <summary>
            /// 数量（nnum）
            /// </summary>
            public string Nnum { get; set; }

            /// <summary>
            /// 仓配仓管（cwhsmanagerid2）
            /// </summary>
            public string WmsWorkCode { get; set; }
        }
        // { "cgeneralhid":"1001A110000000005MQN","cmangid":"1001A110000000005MQS","vbillcode":"1910210000000016","nbillstatus":1,"cbilltypecode":"4C"}

        public static class NccloudIcBillext
        {
            //params	是	arraysigndata[]
            //     签名数据
            //oacompanycode	是	string              
            //      组织编码
            //type	是	string              
            //      1	交易类型：1-销售出库单；2-采购入库单
            //cgworkcode	是	string              
            //      采购业务员（对应CGWorkCode：采购部门）
            //cgdepartment	是	string              
            //      采购部门（对应CGDepartment：采购部门）
            //supplier_code	是	string              
            //  供应商编码
            //agency_supplier_code	是	string      
            //          代理供应商编码
            //pzpqkzdoak43gzxr	是	string          
            //  出入库时间（交易日期、开票日期，审核日期）
            //pzpqkzdskc43gzxr	是	string          
            //  仓库编号
            //pzpqkzdbgs43gzxr	是	string          
            //  办公室
            //pzpqkzdmat43gzxr	是	string          
            //  物料编码（产品编号）
            //pzpqkzdmin43gzxr	是	string          
            //  最小单位msuom（cunitid）吨
            //pzpqkzdbig43gzxr	是	string          
            //  主单位muom（castunitid）千克
            //pzpqkzdcha43gzxr	是	string          
            //  换算率（vchangerate）千克/吨
            //pzpqkzdxia43gzxr	是	string          
            //  来源交易类型（csourcetype，4C）
            //pzpqkzdxua43gzxr	是	string          
            //  来源交易类型代码
            //pzpqkzsxsc243gzxr	是	string          
            //  销售订单（csaleorderid）
            //pzpqkzsyly243gzxr	是	string          
            //  源头交易类型（cfirsttype，4C）
            //pzpqkzsyly343gzxr	是	string          
            //  源头交易类型代码
            //pzpqkzsyhk343gzxr	是	string          
            //  合同编号（pk_contract，订单是国际订单时是U8合同号）
            //pzpqkzsxyd343gzxr	是	string          
            //  下游单据主表PK（cupsourcebillhid）
            //pzpqkzsxyd443gzxr	是	string          
            //  下游单据子表PK（cupsourcebillbid）
            //pzpqkzdsly143gzxr	是	string          
            //  来源单据主表PK（csourcebillhid）
            //pzpqkzdsly243gzxr	是	string          
            //  来源单据子表PK（csourcebillbid）
            //pzpqkzdyta143gzxr	是	string          
            //  源头单据主表PK（cfirstbillhid）
            //pzpqkzdyta243gzxr	是	string          
            //  源头单据子表PK（cfirstbillbid）
            //pzpqkzdshu143gzxr	是	string          
            //  数量（nnum）
            //pzpqkcdshu2vfirstbillcode	是	string  
            //      源头单据号
            //pzpqkzdshu3ccvbillcode	是	string      
            //      下游单据号
            //pzpqkzdzcc143gzxr	是	string          
            //  仓配仓管（cwhsmanagerid2）
            public static string BillextSaveSign(BillextSaveSignModel model)
            {
                // The payload is an array holding one bill with a head and a one-row body.
                // OaCompanyCode fills three org fields, StockInTime fills three dates, and
                // WmsWorkCode fills the manager, creator, maker and approver. The head vendor
                // comes from AgencySupplierCode, while the row vendor comes from SupplierCode.
                var body = new object[] {
                    new
                    {
                        //单据主表参照
                        head = new
                        {
                            pk_org = model.OaCompanyCode,
                            pk_org_v = model.OaCompanyCode,
                            cfanaceorgoid = model.OaCompanyCode,
                            vtrantypecode = model.NccType,
                            cbizid = model.CGWorkCode,
                            cdptid = model.CGDepartment,
                            cdptvid = model.CGDepartment,
                            cvendorid = model.AgencySupplierCode,
                            cvendorvid = model.AgencySupplierCode,
                            dbilldate = model.StockInTime,
                            dmakedate = model.StockInTime,
                            taudittime = model.StockInTime,
                            cwarehouseid = model.StockCode,
                            csendcountryid = "CN",
                            crececountryid = "CN",
                            ctaxcountryid = "CN",
                            fbuysellflag = "2",
                            ftaxtypeflag = "2",
                            btriatradeflag = "N",
                            cwhsmanagerid = model.WmsWorkCode,
                            creator = model.WmsWorkCode,
                            billmaker = model.WmsWorkCode,
                            approver = model.WmsWorkCode
                        },
                        //单据子表参照
                        body = new object[] {
                            new
                            {
                                // MaterialCode fills both material fields, crowno is fixed at "1",
                                // and row and bill-code fields with no model property are sent as
                                // "".
                                cmaterialoid = model.MaterialCode,
                                cmaterialvid = model.MaterialCode,
                                cunitid = model.Cunitid,
                                castunitid = model.Castunitid,
                                vchangerate = model.Vchangerate,
                                vbatchcode = "",
                                vnotebody = "",
                                crowno = "1",
                                bonroadflag = "N",
                                csourcetype = model.Csourcetype,
                                csourcetranstype = model.Csourcetranstype,
                                csaleorderid = model.SaleOrder,
                                vsourcerowno = "",
                                cfirsttype = model.Cfirsttype,
                                cfirsttranstype = model.Cfirsttranstype,
                                pk_contract = model.ContractNo,
                                vfirstrowno = "",
                                csourcebillhid = model.Csourcebillhid,
                                csourcebillbid = model.Csourcebillbid,
                                cfirstbillhid = model.Cfirstbillhid,
                                cfirstbillbid = model.Cfirstbillbid,
                                nnum = model.Nnum,
                                vfirstbillcode = "",// 源头单据号
                                vsourcebillcode = "",// 下游单据号
                                cvendorid = model.SupplierCode// 供应商编码 非国际先不用管
                            }
                        }
                    }
                };
                // A new instance is made per call, so each bill fetches its own token. The raw NCC
                // text is returned unparsed, which is the form SaveBinding takes as nccResponse.
                var client = new MeltezaNccClient();
                return client.PostJson("/nccloud/api/ic/billext/savesign", body);
            }

        }

        /// <summary>
        /// Posts sale-out bills to the savecheck endpoint after null-checking and filling the head
        /// and rows.
        /// </summary>
        public static class saleoutext
        {
            //参数列表
            //params          是      参数列表
            //    head        是      表头数据
            //    headextfield    否  表头扩展属性
            //    body        是      表体数据
            //    bodyextfield    否  表体扩展属性
            //返回列表
            //params          是      参数列表
            //    head        是      表头数据
            //    headextfield    否  表头扩展属性
            //    body        是      表体数据
            //    bodyextfield    否  表体扩展属性
            //错误返回列表
            //success         是      成功标志
            //message         是      错误信息
            //errorfiled      是      错误字段
            //state           是      错误级别
            //info            是      错误附加信息
            //请求样例

            #region 请求样例
            //{
            //"params": [
            //{
            //"head": {
            //"cwhsmanagerid": "H12",
            //"cwarehouseid": "0001A710000000042S64",
            //"pk_org": "0001A410000000002F4O",
            //"pk_group": "001",
            //"fbuysellflag": "2",
            //"cbizid": "N7Y",
            //"cdptid": "00007",
            //"vtrantypecode": "4C-Cxx-01",
            //"creator": "IC_WH_Z",
            //"dbilldate": "2018-09-06 16:06:55",
            //"dmakedate": "2018-09-06 16:06:55",
            //"taudittime": "2018-09-06 16:06:55",
            //"billmaker": "isc_wh_41",
            //"approver": "isc_wh_41",
            //"cdptvid": "00007"
            //},
            //"body": {
            //"norigtaxmny": "1000",
            //"clocationid": "0001A710000000042S64",
            //"csourcetype": "0001Z010000000000BOA",
            //"csourcebillbid": "123",
            //"nnum": "1",
            //"csourcebillhid": "123",
            //"csourcetranstype": "0001Z010000000000BOA",
            //"crowno": "0001Z010000000000BOA",
            //"cvendorid": "UKH", // 供应商编码 非国际先不用管
            //"vsourcerowno": "0001Z010000000000BOA",
            //"nshouldnum": "1",
            //"cfirstbillhid": "123",
            //"cfirstbillbid": "123",
            //"cfirsttype": "0001Z010000000000BOA",
            //"cfirsttranstype": "0001Z010000000000BOA",
            //"vfirstrowno": "0001Z010000000000BOA",
            //"vsourcebillcode": "0001Z010000000000BOA",
            //"vfirstbillcode": "0001Z010000000000BOA",
            //"dbizdate": "2018-09-06 16:06:55"
            //},
            //"bodyextfield": [
            //{
            //"field": "scbz",
            //"value": "123",
            //"cuserid": "PZqlotG081YPkCXU"
            //}
            //]
            //}
            //}
            //]
            //}
            #endregion

            public static string savecheck(SaleOutHead head, SaleOutBody[] bodies)
            {
                // The head is checked and filled before the rows are examined, so it is already
                // mutated even when bodies turns out to be null.
                if (head == null) throw new ArgumentNullException(nameof(head));
                FillEmpty(head);
                if (bodies == null) throw new ArgumentNullException(nameof(bodies));
                // Every row must be non-null; the first null row throws an ArgumentNullException
                // named "body", with no index.
                for (int i = 0; i < bodies.Length; i++)
                {
                    var body = bodies[i];
                    if (body == null) throw new ArgumentNullException("body");
                    FillEmpty(body);
                }

                // The head and the row array are posted together as {head, body}; as in
                // BillextSaveSign, a new client fetches its own token.
                var param = new { head = head, body = bodies };
                var client = new MeltezaNccClient();
                return client.PostJson("/nccloud/api/ic/saleoutext/savecheck", param);
            }
        }

        /// <summary>
        /// Property names match the NCC head field names because the object is serialized directly.
        /// </summary>
        public class SaleOutHead
        {
            public string cwhsmanagerid { get; set; }
            public string cwarehouseid { get; set; }
            public string pk_org { get; set; }
            /// <summary>
            /// These initializers give pk_group and fbuysellflag values even with the parameterless
            /// constructor, and FillEmpty leaves them alone because they are not null.
            /// </summary>
            public string pk_group { get; set; } = "001";
            public string fbuysellflag { get; set; } = "2";
            public string cbizid { get; set; }
            public string cdptid { get; set; }
            public string vtrantypecode { get; set; }
            public string creator { get; set; }
            public string dbilldate { get; set; }
            public string dmakedate { get; set; }
            public string taudittime { get; set; }
            public string billmaker { get; set; }
            public string approver { get; set; }
            public string cdptvid { get; set; }

            /// <summary>
            /// Leaves all other fields null for the caller to set; savecheck turns any that remain
            /// null into "".
            /// </summary>
            public SaleOutHead()
            {

            }
            /// <summary>
            /// Builds a head from five values: cbizid is copied into cwhsmanagerid, creator,
            /// billmaker and approver, cdptid into cdptvid, and outTime into all three date fields.
            /// </summary>
            public SaleOutHead(
                string outTime, //出库时间
                string org, //库存组织
                string warehouse, //仓库
                string cbizid, //仓库管理员。
                string cdptid//部门
                )
            {
                // pk_group is set from biz_center, the same "001" as the initializer, and
                // vtrantypecode is fixed to "4C-Cxx-01".
                pk_group = MeltezaNccClient.biz_center; vtrantypecode = "4C-Cxx-01";
                fbuysellflag = "2";
                pk_org = org;
                cwarehouseid = warehouse;
                this.cbizid = cbizid;
                cwhsmanagerid = cbizid;
                creator = cbizid;
                billmaker = cbizid;
                approver = cbizid;
                this.cdptid = cdptid;
                cdptvid = cdptid;

                dbilldate = outTime; dmakedate = outTime; taudittime = outTime;
            }
        }
        /// <summary>
        /// One sale-out row. Every property starts null with no default, so each field the caller
        /// leaves unset is sent as "" once FillEmpty runs; cvendorid is sent as well, though the
        /// field list above omits it.
        /// </summary>
        public class SaleOutBody
        {
            //norigtaxmny是	string 金额
            //clocationid是	string 货位，固定
            //csourcetype是	string 4C
            //csourcebillbid是	string 来源单据子表PK
            //nnum是	string 数量,整车计划传nnum,哪个订单就是哪个订单的总数量
            //csourcebillhid是	string 来源单据主表PK
            //csourcetranstype是	string 来源交易类型代码
            //crowno是	string UUID
            //vsourcerowno是	string 来源单据行号
            //nshouldnum是	string 应发数量
            //cfirstbillhid是	string 源头单据主表PK
            //cfirstbillbid是	string 源头单据子表PK
            //cfirsttype是	string 4C
            //cfirsttranstype是	string 源头交易类型代码
            //vfirstrowno是	string 源头单据行号
            //vfirstbillcode是	string 源头单据号
            //dbizdate是	string 业务日期
            public string norigtaxmny { get; set; }
            public string clocationid { get; set; }
            public string csourcetype { get; set; }
            public string csourcebillbid { get; set; }
            public string nnum { get; set; }
            public string csourcebillhid { get; set; }
            public string csourcetranstype { get; set; }
            public string crowno { get; set; }
            public string cvendorid { get; set; }
            public string vsourcerowno { get; set; }
            public string nshouldnum { get; set; }
            public string cfirstbillhid { get; set; }
            public string cfirstbillbid { get; set; }
            public string cfirsttype { get; set; }
            public string cfirsttranstype { get; set; }
            public string vfirstrowno { get; set; }
            public string vsourcebillcode { get; set; }
            public string vfirstbillcode { get; set; }
            public string dbizdate { get; set; }
        }
    }
}
