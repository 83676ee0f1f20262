// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;

namespace Apewer.AspNetBridge
{

    /// <summary>类中各路由的前缀。</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RoutePrefixAttribute : Attribute
    {

        public string Prefix { get; }

        public RoutePrefixAttribute(string prefix)
        {
            Prefix = prefix;
        }

    }

}
