// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using Newtonsoft.Json.Linq;

namespace Apewer.Web
{

    /// <summary>API 的辅助方法。</summary>
    public static class ApiUtility
    {

        /// <summary>停止处理：不再调用方法，输出当前的响应。</summary>
        public static void StopReturn(ApiResponse response)
        {
            if (response != null) response.Stopped = true;
        }

        /// <summary>获取参数，返回第一个非空的值。</summary>
        public static string Parameter(ApiRequest request, bool trim, params string[] names)
        {
            if (request == null || names == null) return "";
            foreach (var name in names)
            {
                var value = request.Parameter(name);
                if (trim) value = value?.Trim();
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return "";
        }

        /// <summary>去除 IPv6 映射的前缀和端口。</summary>
        public static string TrimIP(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return ip;
            ip = ip.Trim();
            if (ip.StartsWith("::ffff:", StringComparison.OrdinalIgnoreCase)) ip = ip.Substring(7);
            var colon = ip.IndexOf(':');
            if (colon > 0 && ip.IndexOf('.') > 0) ip = ip.Substring(0, colon);
            return ip;
        }

        /// <summary>响应的 JSON 文本。</summary>
        public static string ToJson(ApiResponse response, ApiOptions options)
        {
            if (response == null) return null;
            var json = new JObject();
            if (options != null && options.WithClock) json["clock"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (options != null && options.WithDuration) json["duration"] = response.Duration;
            json["status"] = response.Status;
            json["message"] = response.Message;
            json["data"] = response.Data == null ? JValue.CreateNull() : response.Data.Token;
            return json.ToString(response.Indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        }

    }

}
