// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Apewer.Web
{

    /// <summary>输出文件。</summary>
    public class ApiFileModel : ApiModel
    {

        string _path;

        /// <summary>MIME 类型，默认按扩展名判断。</summary>
        public string ContentType { get; set; }

        public ApiFileModel(string path)
        {
            _path = path;
        }

        internal override async Task Output(HttpResponse response)
        {
            if (string.IsNullOrEmpty(_path) || !File.Exists(_path))
            {
                response.StatusCode = 404;
                return;
            }
            response.ContentType = string.IsNullOrEmpty(ContentType) ? NetworkUtility.Mime(_path) : ContentType;
            response.ContentLength = new FileInfo(_path).Length;
            using (var stream = File.OpenRead(_path)) await stream.CopyToAsync(response.Body);
        }

    }

}
