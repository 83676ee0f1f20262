// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Net;

namespace Apewer.AspNetBridge
{

    /// <summary>HTTP 响应：状态码和内容。</summary>
    public class HttpResponseMessage
    {

        public HttpStatusCode StatusCode { get; set; }

        public HttpContent Content { get; set; }

        public HttpResponseMessage(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

    }

}
