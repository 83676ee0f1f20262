// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using Apewer.Network;

namespace Apewer
{

    /// <summary>Apewer API 的客户端：向 {url}/{application}/{function} 发送 JSON，解析 status、message 和 data。</summary>
    public class ApiClient
    {

        string _url;

        public ApiClient(string url, StringPairs headers = null)
        {
            _url = url;
            Headers = headers ?? new StringPairs();
        }

        /// <summary>每次请求都附带的标头。</summary>
        public StringPairs Headers { get; set; }

        /// <summary>调用 API，请求体为 {"application", "function", "data"}。</summary>
        public Result Post(string application, string function, object data, StringPairs headers = null, int timeout = 60000)
        {
            var result = new Result();

            var body = Json.NewObject();
            body.SetProperty("application", application);
            body.SetProperty("function", function);
            body.SetProperty("data", data is Json ? (Json)data : Json.From(data));

            var http = new HttpClient();
            http.Method = HttpMethod.POST;
            http.Url = (_url ?? "").TrimEnd('/') + "/" + application + "/" + function;
            http.Timeout = timeout;
            http.RequestContentType = "application/json; charset=utf-8";
            http.RequestData = System.Text.Encoding.UTF8.GetBytes(body.ToString());
            http.RequestHeaders = new StringPairs();
            if (Headers != null) foreach (var pair in Headers) http.RequestHeaders.Add(pair.Key, pair.Value);
            if (headers != null) foreach (var pair in headers) http.RequestHeaders.Add(pair.Key, pair.Value);

            var error = http.Send();
            var text = http.ResponseData == null ? null : System.Text.Encoding.UTF8.GetString(http.ResponseData);
            var json = string.IsNullOrEmpty(text) ? null : Json.From(text);
            if (json != null && json.IsObject)
            {
                result.Status = json["status"];
                result.Message = json["message"];
                result.Data = json.GetProperty("data");
            }
            else
            {
                result.Message = error?.Message ?? text;
            }
            return result;
        }

        /// <summary>API 的响应。</summary>
        public class Result
        {

            public string Status { get; set; }

            public string Message { get; set; }

            public Json Data { get; set; }

        }

    }

}
