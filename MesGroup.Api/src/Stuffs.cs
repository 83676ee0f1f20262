using Apewer;
using Apewer.Web;

namespace One.MesGroup
{
    /// <summary>控制器中使用的小工具。</summary>
    public static class Stuffs
    {
        /// <summary>对象是否为 NULL。</summary>
        public static bool IsNull(object value) => value.IsNull();

        /// <summary>输出错误。</summary>
        public static void Error(this ApiController controller, string message) => controller.Response.Error(message);
    }
}
