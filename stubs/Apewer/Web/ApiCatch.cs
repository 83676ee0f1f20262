// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.Web
{

    /// <summary>调用控制器时捕获的异常。</summary>
    public class ApiCatch
    {

        public ApiContext Context { get; }

        public Exception Exception { get; }

        internal ApiCatch(ApiContext context, Exception exception)
        {
            Context = context;
            Exception = exception;
        }

    }

}
