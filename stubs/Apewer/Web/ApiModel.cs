// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Apewer.Web
{

    /// <summary>代替 JSON 输出的响应模型。</summary>
    public abstract class ApiModel
    {

        /// <summary>写入 HTTP 响应。</summary>
        internal abstract Task Output(HttpResponse response);

        internal static string Disposition(string attachment)
        {
            var ascii = new string(System.Array.ConvertAll(attachment.ToCharArray(), c => c < 32 || c > 126 || c == '"' || c == '\\' ? '_' : c));
            return $"attachment; filename=\"{ascii}\"; filename*=UTF-8''{System.Uri.EscapeDataString(attachment)}";
        }

    }

}
