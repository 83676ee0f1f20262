// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections;
using Newtonsoft.Json.Linq;

namespace Apewer.Web
{

    /// <summary>API 响应：输出为 {"status", "message", "data"} 的 JSON，或输出 Model。</summary>
    public class ApiResponse
    {

        /// <summary>状态，默认为 ok；调用 Error 后为 error。</summary>
        public string Status { get; set; } = "ok";

        /// <summary>消息。</summary>
        public string Message { get; set; }

        /// <summary>输出的数据，默认为空对象。</summary>
        public Json Data { get; set; } = Json.NewObject();

        /// <summary>不为 null 时，输出此模型，而不是 JSON。</summary>
        public ApiModel Model { get; set; }

        /// <summary>输出缩进的 JSON。</summary>
        public bool Indented { get; set; }

        /// <summary>从收到请求到输出的耗时，例如 "12 ms"。</summary>
        public string Duration { get; internal set; }

        /// <summary>输出前调用；返回 false 时不输出。</summary>
        public Func<ApiContext, bool> PreOutput { get; set; }

        /// <summary>要设置的 Cookies。</summary>
        public ApiCookies Cookies { get; } = new ApiCookies();

        internal bool Stopped { get; set; }

        /// <summary>设置错误状态和消息。</summary>
        public void Error(string message)
        {
            Status = "error";
            Message = message;
        }

        /// <summary>设置 Data，返回 null。</summary>
        public string Set(object value, bool lower = false)
        {
            Data = ToJson(value, lower);
            return null;
        }

        /// <summary>设置 Data，返回此响应。</summary>
        public ApiResponse SetData(object value, bool lower = false)
        {
            Set(value, lower);
            return this;
        }

        /// <summary>以驼峰形式的属性名设置 Data，返回 null。</summary>
        public string CamelSet(object value, bool lower = false)
        {
            Data = ToJson(value, lower)?.Camel();
            return null;
        }

        /// <summary>设置分页数据 {"total", "list"}。</summary>
        public void SetPageData(int total, IList list)
        {
            var data = Json.NewObject();
            data.SetProperty("total", total);
            data.SetProperty("list", Json.From(list) ?? Json.NewArray());
            Data = data;
        }

        /// <summary>输出字节。</summary>
        public void Bytes(byte[] bytes, string contentType) => Model = new ApiBytesModel(bytes, contentType);

        /// <summary>输出文本。</summary>
        public void Text(string text, string contentType) => Model = new ApiBytesModel(System.Text.Encoding.UTF8.GetBytes(text ?? ""), contentType);

        static Json ToJson(object value, bool lower)
        {
            if (value is string text) return new Json(new JValue(text));
            return Json.From(value, lower);
        }

    }

}
