// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.Network
{

    /// <summary>HTTP 方法。</summary>
    public enum HttpMethod
    {
        NULL = 0,
        GET = 1,
        POST = 2,
        Get = GET,
        Post = POST,
    }

}
