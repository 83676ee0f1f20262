// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.Web
{

    /// <summary>API 的选项。</summary>
    public class ApiOptions
    {

        /// <summary>输出 Access-Control 标头，允许跨域访问。</summary>
        public bool WithAccessControl { get; set; }

        /// <summary>在 JSON 中输出 clock（响应时间）。</summary>
        public bool WithClock { get; set; }

        /// <summary>在 JSON 中输出 duration（耗时）。</summary>
        public bool WithDuration { get; set; }

        /// <summary>请求体的最大字节数，不大于 0 时不限制。</summary>
        public int MaxRequestBody { get; set; }

        /// <summary>每个请求输出前调用；返回 false 时不输出。</summary>
        public Func<ApiContext, bool> PreOutput { get; set; }

        internal Type Default { get; private set; }

        /// <summary>没有与请求匹配的控制器时，由此控制器处理请求。</summary>
        public void SetDefault<T>() where T : ApiController, new()
        {
            Default = typeof(T);
        }

    }

}
