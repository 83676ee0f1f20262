// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.AspNetBridge
{

    /// <summary>允许跨站访问（响应带 Access-Control 标头）。</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class CrossSiteAttribute : Attribute
    {
    }

}
