// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Apewer.Web
{

    /// <summary>仅输出 HTTP 状态码。</summary>
    public class ApiStatusModel : ApiModel
    {

        int _status;

        public ApiStatusModel(int status)
        {
            _status = status;
        }

        internal override Task Output(HttpResponse response)
        {
            response.StatusCode = _status;
            return Task.CompletedTask;
        }

    }

}
