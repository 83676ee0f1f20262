// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Net.Http.Headers;

namespace Apewer.Network
{

    /// <summary>HTTP 客户端，一次发送一个请求。</summary>
    public class HttpClient
    {

        /// <summary>请求方法，默认为 GET。</summary>
        public HttpMethod Method { get; set; } = HttpMethod.GET;

        public string Url { get; set; }

        /// <summary>超时毫秒数。</summary>
        public int Timeout { get; set; } = 60000;

        public string RequestContentType { get; set; }

        public byte[] RequestData { get; set; }

        public StringPairs RequestHeaders { get; set; } = new StringPairs();

        public byte[] ResponseData { get; private set; }

        /// <summary>发送请求，成功时返回 null，否则返回异常；HTTP 状态不为 2xx 时，响应体仍保存在 ResponseData。</summary>
        public Exception Send(bool catchException = true)
        {
            ResponseData = null;
            try
            {
                using (var handler = new System.Net.Http.HttpClientHandler())
                using (var client = new System.Net.Http.HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromMilliseconds(Timeout > 0 ? Timeout : System.Threading.Timeout.Infinite);
                    var method = Method == HttpMethod.POST ? System.Net.Http.HttpMethod.Post : System.Net.Http.HttpMethod.Get;
                    using (var request = new System.Net.Http.HttpRequestMessage(method, Url))
                    {
                        if (method == System.Net.Http.HttpMethod.Post || RequestData != null)
                        {
                            var content = new System.Net.Http.ByteArrayContent(RequestData ?? new byte[0]);
                            if (!string.IsNullOrEmpty(RequestContentType)) content.Headers.ContentType = MediaTypeHeaderValue.Parse(RequestContentType);
                            request.Content = content;
                        }
                        if (RequestHeaders != null)
                        {
                            foreach (var pair in RequestHeaders)
                            {
                                if (string.IsNullOrEmpty(pair.Key)) continue;
                                if (!request.Headers.TryAddWithoutValidation(pair.Key, pair.Value ?? "")) request.Content?.Headers.TryAddWithoutValidation(pair.Key, pair.Value ?? "");
                            }
                        }
                        using (var response = client.Send(request))
                        {
                            ResponseData = response.Content.ReadAsByteArrayAsync().Result;
                            if (!response.IsSuccessStatusCode) throw new System.Net.Http.HttpRequestException($"HTTP {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                var exception = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
                if (!catchException) throw exception;
                return exception;
            }
        }

    }

}
