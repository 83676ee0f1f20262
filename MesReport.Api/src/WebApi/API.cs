using System.ComponentModel;
using Apewer.AspNetBridge;
using Newtonsoft.Json.Linq;

namespace Warehouse.WebApi
{
    /// <summary>
    /// 接口的错误码：随失败结果输出在 code 中；注释() 给出提示文本。
    /// </summary>
    public enum API
    {
        [Description("序列号不能为空")]
        序列号不能为空 = 1001,
    }

    public static class APIExtensions
    {
        /// <summary>错误码的提示文本：[Description]，没有时为其名称。</summary>
        public static string 注释(this API value)
        {
            var field = typeof(API).GetField(value.ToString());
            var description = field == null ? null : (DescriptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }
    }

    public partial class BaseController
    {
        /// <summary>
        /// 执行失败，带错误码：{ state: 0, code, message, data }。
        /// </summary>
        protected IHttpActionResult Failure(int code, string message, object data)
        {
            var json = new JObject();
            json["state"] = 0;
            json["code"] = code;
            json["message"] = message;
            json["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data);
            return Json(json);
        }
    }
}
