// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Apewer.AspNetBridge
{

    /// <summary>Json、Text 和 Bytes 的结果：状态 200 的内容。</summary>
    internal class ContentResult : IHttpActionResult
    {

        byte[] _bytes;
        string _type;
        string _attachment;

        public ContentResult(byte[] bytes, string contentType, string attachment)
        {
            _bytes = bytes;
            _type = contentType;
            _attachment = attachment;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            var message = new HttpResponseMessage(HttpStatusCode.OK);
            message.Content = new ByteArrayContent(_bytes);
            if (!string.IsNullOrEmpty(_type)) message.Content.Headers.ContentType = new MediaTypeHeaderValue(_type);
            if (!string.IsNullOrEmpty(_attachment)) message.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = _attachment };
            return Task.FromResult(message);
        }

    }

}
