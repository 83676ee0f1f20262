// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.Web
{

    /// <summary>参数从请求体（Data）解析。</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromBodyAttribute : Attribute
    {
    }

}
