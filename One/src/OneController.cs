/*
 * Gives API controllers a shared base whose helpers wrap results in one JSON envelope of state,
 * message and data, so clients can tell success from failure by the state field alone.
 */
using Apewer;
using Apewer.Web;

namespace One
{
    /// <summary>
    /// 表示 OneController 的基类。
    /// </summary>
    public abstract class OneController : ApiController
    {
        #region 辅助方法

        /// <summary>
        /// 创建表示执行成功的 JSON 对象。
        /// </summary>
        /// <param name="data">要随返回结果输出的数据。</param>
        protected Apewer.Json Success(object data)
        {
            Apewer.Json response = new Json();
            // State 1 marks success, and the message is always the empty string here, while
            // Failure sets state 0 and carries its own message.
            response.SetProperty("state", 1);
            response.SetProperty("message", string.Empty);
            response.SetProperty("data", Json.From(data));
            return response;
        }

        /// <summary>
        /// 创建表示执行失败的 JSON 对象。
        /// </summary>
        /// <param name="message">失败消息。</param>
        /// <param name="data">要随消息返回的数据。</param>
        protected Apewer.Json Failure(string message, object data = null)
        {
            Apewer.Json response = new Json();
            response.SetProperty("state", 0);
            response.SetProperty("message", message);
            response.SetProperty("data", Json.From(data));
            // Response is only touched when present, so Failure can still build the envelope when
            // there is no response object; otherwise the message is also passed to Response.Error.
            if (Response != null)
                Response.Error(message);
            return response;
        }

        #endregion
    }
}
