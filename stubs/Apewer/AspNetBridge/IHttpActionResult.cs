// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.Threading;
using System.Threading.Tasks;

namespace Apewer.AspNetBridge
{

    /// <summary>动作的结果，产生 HTTP 响应。</summary>
    public interface IHttpActionResult
    {

        Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken);

    }

}
