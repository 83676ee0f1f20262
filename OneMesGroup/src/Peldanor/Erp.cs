/*
 * Calls an ERP web API over HTTP for one factory profile. The ErpClient constructor opens a Poly
 * service, an ErpDao on that service's data source and an ErpSource. It then picks the factory and
 * the entity and organisation codes from the running profile, and disposes what it opened if any
 * step fails. HttpGet and HttpPost both go through HttpSend, which builds the URL, sends the
 * request, saves a CommonApiClient record of the exchange, then checks the JSON reply and parses
 * it into ErpResponse. AuthLogin uses the codes set by the constructor, and the remaining classes
 * are serializable data holders.
 */
using Apewer;
using Apewer.Source;
using Apewer.Network;
using One.MesGroup.Peldanor;
using One.MesGroup.Poly;
using System;

namespace One.MesGroup.Peldanor {

    /// <summary>
    /// An instance serves one unit of work: the constructor stamps Now, NowLucid and a fresh
    /// Identity key, and HttpSend writes that Identity into every call record, so all calls made by
    /// one instance share one key.
    /// </summary>
    public class ErpClient : IDisposable {

        /// <summary>
        /// Applied as the HttpClient timeout on every request built by HttpSend.
        /// </summary>
        private const int timeout = 10000;
        /// <summary>
        /// Read once, when the class is first used; if the setting is missing, a fixed address is
        /// used instead, and HttpSend appends each urlPath to this prefix.
        /// </summary>
        private static readonly string urlprefix = OneProgram.Settings("peldanor-erp-url") ?? "http://203.0.113.10";
        private static readonly string clientid = "<client-id>";
        /// <summary>
        /// Both credentials go into the AuthLogin query string; HttpSend masks the secret in the
        /// URL it saves.
        /// </summary>
        private static readonly string clientsecret = "<client-secret>";

        public Service Poly { get; private set; }

        public ErpDao Dao { get; private set; }

        public ErpSource Erp { get; private set; }

        public Factory Factory { get; private set; }

        public DateTime Now { get; private set; }

        public string NowLucid { get; private set; }

        public string Identity { get; private set; }

        public ErpModel Auth { get; set; }

        /// <summary>
        /// entcode and orgcode are set only by the constructor's profile switch and are sent by
        /// AuthLogin, so they depend on the profile the process runs under.
        /// </summary>
        public string entcode { get; private set; }

        public string orgcode { get; private set; }

        public ErpClient() {

            // Captured once, so Now and NowLucid keep the construction time for the whole life of
            // the instance.
            Now = DateTime.Now;
            NowLucid = Now.Lucid();
            Identity = TextUtility.Key();

            try {

                Poly = new Service();
                Dao = new ErpDao(Poly.Source);
                Erp = new ErpSource();

                string profile = OneProgram.ProfileName;

                // Each recognised profile loads its factory by profile name and fixes the two
                // codes; the second and third groups share entity code 106 but differ in
                // organisation code. Any other profile throws, so a constructed client always has
                // Factory, entcode and orgcode set.
                switch (profile) {

                    case "龙启":
                        Factory = Poly.GetFactoryByProfile("龙启");
                        // Throws when the profile lookup yields no usable factory, so construction
                        // fails instead of leaving Factory empty.
                        if (!Factory) throw new Exception("无法获取【龙启】的厂区配置信息。");
                        entcode = "101";
                        orgcode = "N019";
                        break;
                    case "taltevel":
                    case "龙嘉测试":
                        Factory = Poly.GetFactoryByProfile(profile);
                        if (!Factory) throw new Exception("无法获取【" + profile + "】的厂区配置信息。");
                        entcode = "106";
                        orgcode = "N006";
                        break;
                    case "obnonor":
                    case "宇辉测试":
                        Factory = Poly.GetFactoryByProfile(profile);
                        if (!Factory) throw new Exception("无法获取【" + profile + "】的厂区配置信息。");
                        entcode = "106";
                        orgcode = "N007";
                        break;
                    default: throw new Exception("无法获取【" + profile + "】的厂区配置信息。");
                }

            } catch (Exception ex) {
                // The caller never receives the half-built instance and could not dispose it, so
                // the services opened so far are released here before rethrowing.
                Dispose();
                throw ex;
            }
        }

        public virtual void Dispose() {
            RuntimeUtility.Dispose(Poly, false);
            RuntimeUtility.Dispose(Erp, false);
        }

        /// <summary>
        /// Shared by HttpGet and HttpPost. It throws on an empty func or urlPath and on transport
        /// failure. It also throws ErpException on an empty reply, a reply that is not JSON, a
        /// reply that cannot be mapped, or a reply whose Success is false; otherwise it returns the
        /// parsed reply.
        /// </summary>
        private ErpResponse HttpSend(HttpMethod method, string func, string urlPath, string body, string token) {

            if (func.IsEmpty()) throw new ArgumentNullException("func");
            if (urlPath.IsEmpty()) throw new ArgumentNullException("urlPath");

            string url = urlprefix;
            if (url.EndsWith("/") == false && urlPath.StartsWith("/") == false) {
                url += "/";
            }
            url += urlPath;

            HttpClient http = new HttpClient();
            http.Method = method;
            http.Url = url;
            http.Timeout = timeout;
            http.RequestHeaders = new StringPairs();
            // The token header is added only when a token is given; AuthLogin passes null.
            if (token.NotEmpty()) {
                http.RequestHeaders.Add("token", token);
            }

            // Only POST gets a JSON content type and a body. The content type is set even when the
            // body is empty, and GET ignores body.
            if (method == HttpMethod.POST) {
                http.RequestContentType = "application/json";
                if (body.NotEmpty()) {
                    http.RequestData = body.Bytes();
                }
            }

            // Send returns the exception instead of throwing, so the reply text is read and the
            // exchange is recorded before the failure is raised.
            Exception ex = http.Send();
            string response = http.ResponseData.Text();

            CommonApiClient req = new CommonApiClient();
            req.Key = Identity;
            req.App = "Peldanor.ErpClient";
            req.Func = func;
            // The secret is replaced by "***" in the saved URL, because AuthLogin puts it in the
            // query string.
            req.Url = url.Replace(clientsecret, "***");
            req.Request = body;
            req.Response = response;
            // The record is saved before any check, so failed and rejected calls are recorded too,
            // each under this instance's Identity.
            req.Save();

            if (ex != null) {
                throw ex;
            }

            if (response.IsEmpty()) {
                throw new ErpException("调用 ERP 失败，HTTP 响应为空。");
            }

            if (response.IsEmpty()) {
                throw new ErpException("调用 ERP 失败，HTTP 响应为空。");
            }

            // A falsy Json means the text could not be parsed as JSON.
            Json responseJson = Json.From(response);
            if (!responseJson) {
                throw new ErpException("调用 ERP 失败，HTTP 响应不是 JSON 格式。");
            }

            ErpResponse erpResponse = responseJson.Object<ErpResponse>();
            if (erpResponse == null) {
                throw new ErpException("调用 ERP 失败，HTTP 响应无法解析。");
            }

            // The message combines ResCode with ResMsg; an empty ResMsg is replaced by a default
            // text, so the exception text is never bare.
            if (erpResponse.Success == false) {
                string message = erpResponse.ResMsg;
                if (message.IsEmpty()) message = "没有错误信息。";
                throw new ErpException("调用 ERP 发生错误 " + erpResponse.ResCode + "：" + message);
            }

            return erpResponse;
        }

        /// <summary>
        /// GET passes a null body, so no content is sent.
        /// </summary>
        public ErpResponse HttpGet(string func, string urlPath, string token) {
            return HttpSend(HttpMethod.GET, func, urlPath, null, token);
        }

        public ErpResponse HttpPost(string func, string urlPath, string body, string token) {
            return HttpSend(HttpMethod.POST, func, urlPath, body, token);
        }

        /// <summary>
        /// It needs the entcode and orgcode chosen by the constructor. The query values are
        /// concatenated as given, so userCode "U01" ends the path with "&amp;userCode=U01". It
        /// returns the Data string of a successful reply, and every failure surfaces as an
        /// exception from HttpSend.
        /// </summary>
        public string AuthLogin(string userCode) {

            if (userCode.IsEmpty()) throw new ArgumentNullException("userCode", "没有指定 userCode 参数。");

            string urlPath = "/u9c/webapi/OAuth2/AuthLogin"
                + "?clientid=" + clientid
                + "&clientsecret=" + clientsecret
                + "&entCode=" + entcode
                + "&orgCode=" + orgcode
                + "&userCode=" + userCode;

            return HttpGet("AuthLogin", urlPath, null).Data;
        }
    }

    /// <summary>
    /// Plain serializable holder with 30 private and 50 public string fields, numbered from 1; the
    /// shown code only declares them.
    /// </summary>
    [Serializable]
    public class DescFlexField {

        public string PrivateDescJalvirio1 { get; set; }
        public string PrivateDescJalvirio2 { get; set; }
        public string PrivateDescJalvirio3 { get; set; }
        public string PrivateDescJalvirio4 { get; set; }
        public string PrivateDescJalvirio5 { get; set; }
        public string PrivateDescJalvirio6 { get; set; }
        public string PrivateDescJalvirio7 { get; set; }
        public string PrivateDescJalvirio8 { get; set; }
        public string PrivateDescJalvirio9 { get; set; }
        public string PrivateDescJalvirio10 { get; set; }
        public string PrivateDescJalvirio11 { get; set; }
        public string PrivateDescJalvirio12 { get; set; }
        public string PrivateDescJalvirio13 { get; set; }
        public string PrivateDescJalvirio14 { get; set; }
        public string PrivateDescJalvirio15 { get; set; }
        public string PrivateDescJalvirio16 { get; set; }
        public string PrivateDescJalvirio17 { get; set; }
        public string PrivateDescJalvirio18 { get; set; }
        public string PrivateDescJalvirio19 { get; set; }
        public string PrivateDescJalvirio20 { get; set; }
        public string PrivateDescJalvirio21 { get; set; }
        public string PrivateDescJalvirio22 { get; set; }
        public string PrivateDescJalvirio23 { get; set; }
        public string PrivateDescJalvirio24 { get; set; }
        public string PrivateDescJalvirio25 { get; set; }
        public string PrivateDescJalvirio26 { get; set; }
        public string PrivateDescJalvirio27 { get; set; }
        public string PrivateDescJalvirio28 { get; set; }
        public string PrivateDescJalvirio29 { get; set; }
        public string PrivateDescJalvirio30 { get; set; }
        public string PubDescJalvirio1 { get; set; }
        public string PubDescJalvirio2 { get; set; }
        public string PubDescJalvirio3 { get; set; }
        public string PubDescJalvirio4 { get; set; }
        public string PubDescJalvirio5 { get; set; }
        public string PubDescJalvirio6 { get; set; }
        public string PubDescJalvirio7 { get; set; }
        public string PubDescJalvirio8 { get; set; }
        public string PubDescJalvirio9 { get; set; }
        public string PubDescJalvirio10 { get; set; }
        public string PubDescJalvirio11 { get; set; }
        public string PubDescJalvirio12 { get; set; }
        public string PubDescJalvirio13 { get; set; }
        public string PubDescJalvirio14 { get; set; }
        public string PubDescJalvirio15 { get; set; }
        public string PubDescJalvirio16 { get; set; }
        public string PubDescJalvirio17 { get; set; }
        public string PubDescJalvirio18 { get; set; }
        public string PubDescJalvirio19 { get; set; }
        public string PubDescJalvirio20 { get; set; }
        public string PubDescJalvirio21 { get; set; }
        public string PubDescJalvirio22 { get; set; }
        public string PubDescJalvirio23 { get; set; }
        public string PubDescJalvirio24 { get; set; }
        public string PubDescJalvirio25 { get; set; }
        public string PubDescJalvirio26 { get; set; }
        public string PubDescJalvirio27 { get; set; }
        public string PubDescJalvirio28 { get; set; }
        public string PubDescJalvirio29 { get; set; }
        public string PubDescJalvirio30 { get; set; }
        public string PubDescJalvirio31 { get; set; }
        public string PubDescJalvirio32 { get; set; }
        public string PubDescJalvirio33 { get; set; }
        public string PubDescJalvirio34 { get; set; }
        public string PubDescJalvirio35 { get; set; }
        public string PubDescJalvirio36 { get; set; }
        public string PubDescJalvirio37 { get; set; }
        public string PubDescJalvirio38 { get; set; }
        public string PubDescJalvirio39 { get; set; }
        public string PubDescJalvirio40 { get; set; }
        public string PubDescJalvirio41 { get; set; }
        public string PubDescJalvirio42 { get; set; }
        public string PubDescJalvirio43 { get; set; }
        public string PubDescJalvirio44 { get; set; }
        public string PubDescJalvirio45 { get; set; }
        public string PubDescJalvirio46 { get; set; }
        public string PubDescJalvirio47 { get; set; }
        public string PubDescJalvirio48 { get; set; }
        public string PubDescJalvirio49 { get; set; }
        public string PubDescJalvirio50 { get; set; }
    }

    /// <summary>
    /// Pairs an ID with a Code and an optional Dept_Id. The parameterless constructor allows
    /// creating it empty, and the second constructor sets ID and Code in one step.
    /// </summary>
    [Serializable]
    public class ErpModel {

        public long ID { get; set; }

        public string Code { get; set; }

        public string Dept_Id { get; set; }

        public ErpModel() { }

        public ErpModel(long id, string code) {
            ID = id;
            Code = code;
        }
    }

    /// <summary>
    /// Holds an ID, an OrgID and a DocNo; the shown code only declares these properties.
    /// </summary>
    [Serializable]
    public class ErpMo {
        public long ID { get; set; }
        public long OrgID { get; set; }
        public string DocNo { get; set; }
    }
}
