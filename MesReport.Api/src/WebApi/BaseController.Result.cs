using System;
using System.IO;
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Warehouse.WebApi
{
    public partial class BaseController : ApiController
    {
        #region 结果

        /// <summary>
        /// 执行成功：{ state: 1, message: "", data }，与 One.OneController 的形状相同。
        /// </summary>
        /// <param name="data">随结果输出的数据。</param>
        /// <param name="enableCache">桥接的输出不带缓存头，此参数仅为调用方保留。</param>
        /// <param name="ignoreNull">略去值为 null 的属性。</param>
        protected IHttpActionResult Success(object data, bool enableCache = false, bool ignoreNull = false)
        {
            return Result(1, string.Empty, data, ignoreNull);
        }

        /// <summary>
        /// 执行成功；T 只标明数据的类型，输出同 Success(object)。
        /// </summary>
        protected IHttpActionResult Success<T>(object data, bool enableCache = false, bool ignoreNull = false)
        {
            return Result(1, string.Empty, data, ignoreNull);
        }

        /// <summary>
        /// 执行失败：{ state: 0, message, data }。
        /// </summary>
        protected IHttpActionResult Failure(string message, object data = null, bool ignoreNull = false)
        {
            return Result(0, message, data, ignoreNull);
        }

        /// <summary>
        /// 执行失败，消息取自异常；异常写入日志。
        /// </summary>
        protected IHttpActionResult Failure(Exception ex, object data = null)
        {
            Logger.Write(GetType().Name, ex?.ToString());
            return Result(0, ex?.Message, data, false);
        }

        IHttpActionResult Result(int state, string message, object data, bool ignoreNull)
        {
            var serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings { NullValueHandling = ignoreNull ? NullValueHandling.Ignore : NullValueHandling.Include, Converters = { new Apewer.Json.ToJsonConverter() } });
            var json = new JObject();
            json["state"] = state;
            json["message"] = message;
            json["data"] = data == null ? JValue.CreateNull() : (data is JToken token ? token : data is string text ? new JValue(text) : JToken.FromObject(data, serializer));
            return Json(json);
        }

        #endregion

        #region 请求参数

        /// <summary>查询的起始时间：参数 begin，缺省为今天零点。</summary>
        protected DateTime Begin => ParameterTime("begin") ?? DateTime.Today;

        /// <summary>查询的结束时间：参数 end，缺省为起始时间后一天。</summary>
        protected DateTime End => ParameterTime("end") ?? Begin.AddDays(1);

        /// <summary>车间代码：参数 area，缺省为 0（不限）。</summary>
        protected int Area => ParameterInt("area");

        /// <summary>线别：参数 line（或 lineId），缺省为 0（不限）。</summary>
        protected int LineId => ParameterInt("line", "lineId");

        DateTime? ParameterTime(string name)
        {
            var text = Request?.Parameter(name);
            return DateTime.TryParse(text, out var value) ? value : (DateTime?)null;
        }

        int ParameterInt(string name, params string[] alternates)
        {
            var text = Request?.Parameter(name, alternates);
            return int.TryParse(text, out var value) ? value : 0;
        }

        #endregion

        /// <summary>
        /// 站点虚拟路径（~/a/b）对应的本地路径，以程序目录为站点根目录。
        /// </summary>
        protected string MapPath(string path)
        {
            var relative = (path ?? "").TrimStart('~').TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative);
        }
    }
}
