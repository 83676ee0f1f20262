// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Apewer.Web
{

    /// <summary>输出字节。</summary>
    public class ApiBytesModel : ApiModel
    {

        public byte[] Bytes { get; set; }

        /// <summary>MIME 类型。</summary>
        public string ContentType { get; set; }

        /// <summary>不为空时，作为附件下载，此为文件名。</summary>
        public string Attachment { get; set; }

        public ApiBytesModel() { }

        public ApiBytesModel(byte[] bytes, string contentType)
        {
            Bytes = bytes;
            ContentType = contentType;
        }

        internal override async Task Output(HttpResponse response)
        {
            response.ContentType = string.IsNullOrEmpty(ContentType) ? "application/octet-stream" : ContentType;
            if (!string.IsNullOrEmpty(Attachment)) response.Headers["Content-Disposition"] = Disposition(Attachment);
            var bytes = Bytes ?? new byte[0];
            response.ContentLength = bytes.Length;
            await response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

    }

}
