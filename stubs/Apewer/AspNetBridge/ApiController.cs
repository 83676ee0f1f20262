// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Net;
using System.Text;
using Apewer.Web;

namespace Apewer.AspNetBridge
{

    /// <summary>ASP.NET Web API 形式的控制器：由 BridgeController 按 [Route] 调用其方法。</summary>
    public abstract class ApiController
    {

        /// <summary>当前请求。</summary>
        public ApiRequest Request { get; internal set; }

        /// <summary>输出值的 JSON。</summary>
        public IHttpActionResult Json<T>(T value)
        {
            var text = value == null ? "null" : Apewer.Json.ToToken(value, -1).ToString(Newtonsoft.Json.Formatting.None);
            return new ContentResult(Encoding.UTF8.GetBytes(text), "application/json; charset=utf-8", null);
        }

        /// <summary>输出文本。</summary>
        public IHttpActionResult Text(string text, string contentType)
        {
            return new ContentResult(Encoding.UTF8.GetBytes(text ?? ""), contentType, null);
        }

        /// <summary>输出字节；指定文件名时作为附件下载。</summary>
        public IHttpActionResult Bytes(byte[] bytes, string contentType, string attachment = null)
        {
            return new ContentResult(bytes, contentType, attachment);
        }

    }

}
