/*
 * Turns a JSON record of a forwarded call into a request part and a response part. FromJson and
 * ReadPart return null on falsy input, so Request or Response can be null.
 */
using Apewer;

namespace One.MesGroup.Kingdee
{

    /// <summary>代理服务器转发一次 HTTP 调用的记录：请求的地址与正文，以及响应的正文。</summary>
    public sealed class HttpTrace
    {

        /// <summary>
        /// Json is parsed from Text again on every access, not cached.
        /// </summary>
        public sealed class Part
        {
            public string Url { get; set; }

            public string Text { get; set; }

            /// <summary>正文解析为 JSON。</summary>
            public Json Json => Json.From(Text);
        }

        public Part Request { get; set; }

        public Part Response { get; set; }

        /// <summary>从 { request: { url, text }, response: { text } } 读取记录。</summary>
        public static HttpTrace FromJson(Json json)
        {
            if (!json) return null;
            return new HttpTrace { Request = ReadPart(json.GetProperty("request")), Response = ReadPart(json.GetProperty("response")) };
        }

        static Part ReadPart(Json json)
        {
            if (!json) return null;
            return new Part { Url = json["url"], Text = json["text"] };
        }

    }

}
