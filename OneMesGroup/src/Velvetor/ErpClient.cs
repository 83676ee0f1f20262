/*
 * Sends POST requests to an ERP HTTP API rooted at a URL prefix. Post joins the prefix and the
 * path, sends a string body as text/plain and any other object as JSON, and records every exchange
 * through CommonApiClient. It then logs either the ERP status or the transport error. The response
 * text is returned unparsed, because the parsing done here only feeds the log.
 */
using System;
using Apewer;
using Apewer.Network;

namespace One.MesGroup.Velvetor
{
    internal sealed class ErpClient
    {

        public String UrlPrefix { get; private set; }
        public Int32 Timeout { get; private set; }

        /// <summary>
        /// Both arguments are validated once here: the default timeout is 180000, and zero or
        /// negative values are rejected.
        /// </summary>
        public ErpClient(String urlPrefix, Int32 timeout = 180000)
        {
            if (urlPrefix.IsEmpty()) throw new ArgumentNullException("urlPrefix");
            if (timeout < 1) throw new ArgumentOutOfRangeException("timeout");
            this.UrlPrefix = urlPrefix;
            this.Timeout = timeout;
        }

        // URL 查询.
        public String Post(String func, String urlPath, Object body)
        {
            #region 创建请求体、设置 URL.

            // 检查参数.
            if (body == null) throw new ArgumentException("未指定请求体。");

            // 设置请求地址.
            var url = this.UrlPrefix.AssureEnds("/") + urlPath.AssureStarts("/");

            // 请求体文本.
            var requestText = "";

            // 请求体类型.
            var requestType = "text/plain";

            // 请求体值为字符串.
            if (body is String) requestText = (String)body;

            // 序列化 Json.
            else
            {
                // An object that Json.From cannot convert throws before any request is made.
                var json = Json.From(body);
                if (json == null) throw new ArgumentException("请求体不是 JSON 格式。");
                requestType = "application/json";
                requestText = json.ToString();
            }

            #endregion

            #region Http 请求.

            // 创建 Http 请求.
            var client = new HttpClient();
            client.Method = HttpMethod.POST;
            client.Url = url;

            // Timeout.
            if (this.Timeout > 0) client.Timeout = this.Timeout;

            // 设置请求体.
            client.RequestContentType = requestType;
            client.RequestData = requestText.Bytes();

            // 发送请求.
            var exception = client.Send(true);

            // 读取响应.
            var responseText = (client.ResponseData).Text();

            // The exchange is saved before the error check, so failed requests are recorded too,
            // with whatever response text was read.
            var clog = new CommonApiClient();
            clog.App = "Velvetor.ErpClient";
            clog.Func = func;
            clog.Url = url;
            clog.Request = requestText;
            clog.Response = responseText;
            clog.Save();

            // 解析请求.
            if (exception == null)
            {
                var responseJson = Json.From(responseText);
                // A response that is not JSON is only logged and does not cause an error.
                var response = responseJson?.Object<ErpResponse>(true, "_", true);
                if (response == null)
                {
                    Logger.Write("<Velvetor.ErpClient>", func, "响应不是 JSON。");
                }
                else
                {
                    Logger.Write("<Velvetor.ErpClient>", func, response.Status ? "OK" : response.Msg);
                }
            }
            else
            {
                Logger.Write("<Velvetor.ErpClient>", func, exception.GetType().Name, exception.Message);
            }

            // 有错误的情况下抛出异常，无错误则返回响应文本.
            if (exception != null) throw exception;
            // A transport error is rethrown. Otherwise the raw text goes back to the caller, even
            // when the ERP reported a failed status.
            return responseText;

            #endregion
        }
    }
}
