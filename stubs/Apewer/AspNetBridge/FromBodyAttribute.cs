// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.AspNetBridge
{

    /// <summary>参数从请求体的 JSON 解析。</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromBodyAttribute : Attribute
    {
    }

}
