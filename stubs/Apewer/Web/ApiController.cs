// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.Web
{

    /// <summary>控制器：请求 /{控制器}/{方法} 调用其公共方法。</summary>
    public abstract class ApiController
    {

        internal Func<ApiController, bool> Initializer { get; }

        internal Action<ApiController> DefaultAction { get; }

        /// <param name="initializer">调用方法之前执行，返回 false 时不调用方法。</param>
        /// <param name="default">找不到请求的方法时执行。</param>
        public ApiController(Func<ApiController, bool> initializer = null, Action<ApiController> @default = null)
        {
            Initializer = initializer;
            DefaultAction = @default;
        }

        public ApiRequest Request { get; internal set; }

        public ApiResponse Response { get; internal set; }

    }

}
