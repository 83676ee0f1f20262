// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using Apewer.Network;

namespace Apewer.Web
{

    /// <summary>API 请求。</summary>
    public class ApiRequest
    {

        /// <summary>HTTP 方法。</summary>
        public HttpMethod Method { get; internal set; }

        /// <summary>请求的完整 URL。</summary>
        public Uri Url { get; internal set; }

        /// <summary>客户端 IP 地址。</summary>
        public string IP { get; internal set; }

        /// <summary>获取客户端 IP 地址。</summary>
        public string GetIP() => IP;

        /// <summary>请求的标头。</summary>
        public StringPairs Headers { get; internal set; } = new StringPairs();

        /// <summary>请求的 Cookies。</summary>
        public StringPairs Cookies { get; internal set; } = new StringPairs();

        /// <summary>URL 查询参数和表单参数。</summary>
        public StringPairs Parameters { get; internal set; } = new StringPairs();

        /// <summary>应用名称，即控制器名称：URL 的第一段，或请求 JSON 的 application 属性。</summary>
        public string Application { get; internal set; }

        /// <summary>功能名称，即方法名称：URL 的第二段，或请求 JSON 的 function 属性。</summary>
        public string Function { get; internal set; }

        /// <summary>票据：参数 ticket、标头 ticket 或请求 JSON 的 ticket 属性。</summary>
        public string Ticket { get; internal set; }

        /// <summary>请求体的字节。</summary>
        public byte[] PostData { get; internal set; }

        /// <summary>请求体的文本（UTF-8）。</summary>
        public string PostText { get; internal set; }

        /// <summary>请求体解析得到的 JSON。</summary>
        public Json PostJson { get; internal set; }

        /// <summary>请求 JSON 的 data 属性；没有该属性时为请求 JSON 本身。</summary>
        public Json Data { get; internal set; }

        /// <summary>获取参数：依次查找 URL 查询与表单、请求 JSON 和 Data 的属性，返回第一个非空的值；都没有时返回 NULL（调用方写 Parameter(x) ?? 默认值）。</summary>
        public string Parameter(string name, params string[] alternates)
        {
            var value = GetParameter(name);
            if (!string.IsNullOrEmpty(value)) return value;
            if (alternates != null)
            {
                foreach (var alternate in alternates)
                {
                    value = GetParameter(alternate);
                    if (!string.IsNullOrEmpty(value)) return value;
                }
            }
            return null;
        }

        string GetParameter(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var value = Parameters.GetValue(name);
            if (!string.IsNullOrEmpty(value)) return value;
            if (PostJson != null && PostJson.IsObject)
            {
                value = PostJson[name];
                if (!string.IsNullOrEmpty(value)) return value;
            }
            if (Data != null && Data.IsObject && !ReferenceEquals(Data, PostJson))
            {
                value = Data[name];
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return null;
        }

    }

}
