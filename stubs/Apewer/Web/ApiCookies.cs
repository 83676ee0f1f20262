// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;

namespace Apewer.Web
{

    /// <summary>响应中要设置的 Cookies。</summary>
    public class ApiCookies
    {

        internal List<string> Headers { get; } = new List<string>();

        /// <summary>添加会话 Cookie。</summary>
        public void Add(string name, string value, string path)
        {
            Headers.Add($"{Uri.EscapeDataString(name ?? "")}={Uri.EscapeDataString(value ?? "")}; path={path ?? "/"}");
        }

        /// <summary>添加在指定时间过期的 Cookie。</summary>
        public void Add(string name, string value, DateTime expires, string path)
        {
            Headers.Add($"{Uri.EscapeDataString(name ?? "")}={Uri.EscapeDataString(value ?? "")}; expires={expires.ToUniversalTime():R}; path={path ?? "/"}");
        }

    }

}
