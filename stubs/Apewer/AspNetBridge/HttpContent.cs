// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.AspNetBridge
{

    /// <summary>HTTP 响应的内容。</summary>
    public abstract class HttpContent
    {

        public HttpContentHeaders Headers { get; } = new HttpContentHeaders();

        /// <summary>内容的全部字节。</summary>
        internal abstract byte[] ReadBytes();

    }

}
