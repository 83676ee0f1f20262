// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.AspNetBridge
{

    /// <summary>允许 POST 方法；可带路由模板。</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HttpPostAttribute : Attribute
    {

        public string Template { get; }

        public HttpPostAttribute() { }

        public HttpPostAttribute(string template)
        {
            Template = template;
        }

    }

}
