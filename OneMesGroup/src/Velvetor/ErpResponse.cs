/*
 * Models ERP response envelopes: an abstract base holds Status, Msg and ErrorCode, one subclass
 * adds typed Data and the other adds string Data. Each Parse turns response text into its type or
 * throws ErpException, so a returned object always has Status true.
 */
using Apewer;
using System;

namespace One.MesGroup.Velvetor
{
    public abstract class ErpResponseBase
    {

        /// <summary>获取或设置响应状态.</summary>
        public Boolean Status { get; set; }

        /// <summary>获取或设置提示信息.</summary>
        public String Msg { get; set; }

        /// <summary>ERP异常信息.</summary>
        public String ErrorCode { get; set; }

        // 保护构造器.
        protected ErpResponseBase() { }
    }

    /// <summary>
    /// 表示 ERP 的 HTTP 响应（已解析的 Json 值）.
    /// </summary>
    [Serializable]
    public class ErpResponse<TData> : ErpResponseBase where TData : class, new()
    {
        /// <summary>ERP响应Data值</summary>
        public TData Data { get; set; }

        /// <summary>
        /// 从 HTTP 响应文本中解析.
        /// </summary>
        public static ErpResponse<TData> Parse(String responseText)
        {
            // 解析 Json.
            var json = Json.From(responseText);

            // 如果不是 Json 格式则抛出异常.
            if (!json) throw new ErpException("ERP 的 HTTP 响应不是 JSON 格式。");

            // 转换 Json Object.
            var response = json.Object<ErpResponse<TData>>();
            // Text that cannot be parsed and JSON that cannot be deserialized fail with distinct
            // messages before Status is checked.
            if (response == null) throw new ErpException("ERP 的 HTTP 响应无法反序列化。");

            // A false status uses Msg as the error text when it has one. Without Msg, the raw
            // value read by the lowercase key status is quoted, and a body lacking that field gets
            // its own message.
            if (!response.Status)
            {
                if (response.Msg.IsEmpty())
                {
                    var statusValue = json["status"];
                    if (statusValue.IsEmpty()) throw new ErpException("ERP 的 HTTP 响应中没有状态。");
                    throw new ErpException("ERP 返回了【" + statusValue + "】状态。");
                }
                throw new ErpException(response.Msg);
            }

            return response;
        }
    }

    // ERP 响应.
    [Serializable]
    public sealed class ErpResponse : ErpResponseBase
    {
        /// <summary>ERP响应Data值</summary>
        public String Data { get; set; }

        /// <summary>
        /// 从 HTTP 响应文本中解析.
        /// </summary>
        public static ErpResponse Parse(String responseText)
        {
            // 解析 Json.
            var json = Json.From(responseText);

            // 如果不是 Json 格式则抛出异常.
            if (!json) throw new ErpException("ERP 的 HTTP 响应不是 JSON 格式。");

            // 转换 Json Object.
            var response = json.Object<ErpResponse>();
            if (response == null) throw new ErpException("ERP 的 HTTP 响应无法反序列化。");

            // The same failure rules as the generic Parse apply here to the shape with string
            // Data.
            if (!response.Status)
            {
                if (response.Msg.IsEmpty())
                {
                    var statusValue = json["status"];
                    if (statusValue.IsEmpty()) throw new ErpException("ERP 的 HTTP 响应中没有状态。");
                    throw new ErpException("ERP 返回了【" + statusValue + "】状态。");
                }
                throw new ErpException(response.Msg);
            }

            return response;
        }
    }
}
