// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.AspNetBridge
{

    /// <summary>路由模板，与类的 RoutePrefix 组合为请求路径（不区分大小写）。</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {

        public string Template { get; }

        public RouteAttribute(string template)
        {
            Template = template;
        }

    }

}
