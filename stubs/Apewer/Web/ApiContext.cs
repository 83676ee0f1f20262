// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.Web
{

    /// <summary>一次请求的上下文。</summary>
    public class ApiContext
    {

        public ApiRequest Request { get; internal set; }

        public ApiResponse Response { get; internal set; }

        public ApiOptions Options { get; internal set; }

        /// <summary>处理此请求的控制器实例。</summary>
        public ApiController Controller { get; internal set; }

        /// <summary>继续处理请求（调用控制器）。</summary>
        public Action Next { get; internal set; }

    }

}
