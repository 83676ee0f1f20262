// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.AspNetBridge
{

    /// <summary>允许 GET 方法；可带路由模板。</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HttpGetAttribute : Attribute
    {

        public string Template { get; }

        public HttpGetAttribute() { }

        public HttpGetAttribute(string template)
        {
            Template = template;
        }

    }

}
