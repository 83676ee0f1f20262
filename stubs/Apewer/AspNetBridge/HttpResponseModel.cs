// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Threading.Tasks;
using Apewer.Web;
using Microsoft.AspNetCore.Http;

namespace Apewer.AspNetBridge
{

    /// <summary>把 HttpResponseMessage 写入 HTTP 响应。</summary>
    internal class HttpResponseModel : ApiModel
    {

        HttpResponseMessage _message;

        public HttpResponseModel(HttpResponseMessage message)
        {
            _message = message;
        }

        internal override async Task Output(HttpResponse response)
        {
            response.StatusCode = (int)_message.StatusCode;
            var content = _message.Content;
            if (content == null) return;
            var type = content.Headers.ContentType?.ToString();
            if (!string.IsNullOrEmpty(type)) response.ContentType = type;
            var disposition = content.Headers.ContentDisposition?.ToString();
            if (!string.IsNullOrEmpty(disposition)) response.Headers["Content-Disposition"] = disposition;
            var bytes = content.ReadBytes();
            response.ContentLength = bytes.Length;
            await response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

    }

}
