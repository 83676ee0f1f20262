/*
 * Middleware that builds a lock key from the request's profile, URL path, application and
 * function, logs the key, and runs the rest of the pipeline through StringLocker.InLock under that
 * key, so requests sharing a key are serialized.
 */
using Apewer;
using Apewer.Web;

namespace One.Foundation {
    /// <summary>
    /// 中间件，限制一定请求的并发。同一时刻仅运行一个请求。
    /// </summary>
    public class AntiConcurrence : IApiMiddleware {

        public void Invoke(ApiContext context) {

            var path = context.Request.Url.AbsolutePath ?? "";
            var app = context.Request.Application ?? "";
            var func = context.Request.Function ?? "";

            var profile = context.Request.Parameter("profile");
            // The request parameter takes precedence, and the header is read only when the
            // parameter is empty.
            if (profile.IsEmpty()) profile = context.Request.Headers["profile"];
            var locker = $"{nameof(AntiConcurrence)}.Locker: {profile}|{path}|{app}|{func}";

            Logger.Write(nameof(AntiConcurrence), locker);
            StringLocker.InLock(locker, context.Next);
        }
    }
}
