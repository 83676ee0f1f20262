// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.Web
{

    /// <summary>中间件：处理上下文，调用 context.Next 继续。</summary>
    public interface IApiMiddleware
    {

        void Invoke(ApiContext context);

    }

}
