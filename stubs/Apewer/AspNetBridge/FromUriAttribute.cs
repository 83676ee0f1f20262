// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.AspNetBridge
{

    /// <summary>参数从 URL 查询参数解析。</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromUriAttribute : Attribute
    {
    }

}
