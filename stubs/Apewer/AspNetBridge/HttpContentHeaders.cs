// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.AspNetBridge
{

    /// <summary>HTTP 内容的标头。</summary>
    public class HttpContentHeaders
    {

        public MediaTypeHeaderValue ContentType { get; set; }

        public ContentDispositionHeaderValue ContentDisposition { get; set; }

    }

}
