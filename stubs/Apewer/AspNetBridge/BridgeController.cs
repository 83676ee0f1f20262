// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Apewer.Web;
using Newtonsoft.Json.Linq;

namespace Apewer.AspNetBridge
{

    /// <summary>把请求按路由（RoutePrefix + Route，不区分大小写）交给 AspNetBridge.ApiController 的方法；用 ApiProgram.Options.SetDefault 设为默认控制器。</summary>
    public class BridgeController : Web.ApiController
    {

        class RouteItem
        {
            public string Path;
            public Type Controller;
            public MethodInfo Action;
            public string[] Methods;
        }

        static readonly object Locker = new object();
        static Dictionary<string, List<RouteItem>> _routes = new Dictionary<string, List<RouteItem>>();

        /// <summary>动作抛出异常时调用。</summary>
        public static Action<Exception> OnException { get; set; }

        public BridgeController() : base(null, c => ((BridgeController)c).Invoke()) { }

        /// <summary>登记程序集中各控制器带路由的方法。</summary>
        public static void Initialize(params Assembly[] assemblies)
        {
            var routes = new Dictionary<string, List<RouteItem>>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in (assemblies ?? new Assembly[0]).Where(x => x != null).Distinct())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                foreach (var type in types)
                {
                    if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition) continue;
                    if (!typeof(ApiController).IsAssignableFrom(type)) continue;
                    var prefix = type.GetCustomAttribute<RoutePrefixAttribute>(true)?.Prefix;
                    foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                    {
                        if (method.IsSpecialName || method.IsGenericMethodDefinition) continue;
                        var get = method.GetCustomAttribute<HttpGetAttribute>(true);
                        var post = method.GetCustomAttribute<HttpPostAttribute>(true);
                        var templates = method.GetCustomAttributes<RouteAttribute>(true).Select(x => x.Template).ToList();
                        if (get?.Template != null) templates.Add(get.Template);
                        if (post?.Template != null) templates.Add(post.Template);
                        if (templates.Count < 1) continue;
                        var methods = new List<string>();
                        if (get != null) methods.Add("GET");
                        if (post != null) methods.Add("POST");
                        foreach (var template in templates.Distinct(StringComparer.OrdinalIgnoreCase))
                        {
                            var path = Combine(prefix, template);
                            if (!routes.TryGetValue(path, out var list)) routes[path] = list = new List<RouteItem>();
                            list.Add(new RouteItem { Path = path, Controller = type, Action = method, Methods = methods.ToArray() });
                        }
                    }
                }
            }
            lock (Locker) _routes = routes;
        }

        /// <summary>已登记的路由。</summary>
        public static Json ExportRoutes()
        {
            var array = new JArray();
            lock (Locker)
            {
                foreach (var item in _routes.Values.SelectMany(x => x).OrderBy(x => x.Path, StringComparer.OrdinalIgnoreCase))
                {
                    var obj = new JObject();
                    obj["path"] = "/" + item.Path;
                    obj["methods"] = item.Methods.Length < 1 ? "*" : string.Join(",", item.Methods);
                    obj["controller"] = item.Controller.FullName;
                    obj["action"] = item.Action.Name;
                    array.Add(obj);
                }
            }
            return Json.From(array);
        }

        static string Combine(string prefix, string template)
        {
            template = (template ?? "").Trim();
            if (template.StartsWith("~/")) return template.Substring(2).Trim('/');
            prefix = (prefix ?? "").Trim().Trim('/');
            template = template.Trim('/');
            if (prefix.Length < 1) return template;
            if (template.Length < 1) return prefix;
            return prefix + "/" + template;
        }

        #region Invoke

        void Invoke()
        {
            var path = Uri.UnescapeDataString(Request.Url?.AbsolutePath ?? "").Trim('/');
            List<RouteItem> items;
            lock (Locker) _routes.TryGetValue(path, out items);
            if (items == null || items.Count < 1)
            {
                Response.Model = new ApiStatusModel(404);
                return;
            }
            var verb = Request.Method.ToString().ToUpperInvariant();
            var item = items.FirstOrDefault(x => x.Methods.Length < 1 || x.Methods.Contains(verb));
            if (item == null)
            {
                Response.Model = new ApiStatusModel(405);
                return;
            }

            object controller = null;
            try
            {
                controller = Activator.CreateInstance(item.Controller);
                ((ApiController)controller).Request = Request;
                var result = item.Action.Invoke(controller, Arguments(item.Action));
                Response.Model = new HttpResponseModel(ToMessage(result, item.Action.ReturnType));
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                try { OnException?.Invoke(ex); }
                catch { }
                var json = new JObject();
                json["Message"] = ex.Message;
                json["ExceptionType"] = ex.GetType().FullName;
                Response.Model = new HttpResponseModel(Message(HttpStatusCode.InternalServerError, json.ToString(Newtonsoft.Json.Formatting.None), "application/json; charset=utf-8"));
            }
            finally
            {
                (controller as IDisposable)?.Dispose();
            }
        }

        static HttpResponseMessage Message(HttpStatusCode status, string text, string contentType)
        {
            var message = new HttpResponseMessage(status);
            message.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(text ?? ""));
            message.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            return message;
        }

        /// <summary>动作的返回值转为响应：IHttpActionResult 与 HttpResponseMessage 照样输出，字符串输出文本，其它输出 JSON。</summary>
        static HttpResponseMessage ToMessage(object result, Type returnType)
        {
            if (result is System.Threading.Tasks.Task task)
            {
                task.GetAwaiter().GetResult();
                var property = task.GetType().GetProperty("Result");
                result = property == null || returnType == typeof(System.Threading.Tasks.Task) ? null : property.GetValue(task);
            }
            if (result is IHttpActionResult action) result = action.ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            if (result is HttpResponseMessage message) return message;
            if (result == null && (returnType == typeof(void) || returnType == typeof(System.Threading.Tasks.Task))) return new HttpResponseMessage(HttpStatusCode.NoContent);
            if (result is string text) return Message(HttpStatusCode.OK, text, "text/plain; charset=utf-8");
            var json = result == null ? "null" : Json.ToToken(result, -1).ToString(Newtonsoft.Json.Formatting.None);
            return Message(HttpStatusCode.OK, json, "application/json; charset=utf-8");
        }

        #endregion

        #region Arguments

        /// <summary>参数：[FromUri] 和简单类型取自 URL 查询（没有时取 JSON 请求体的同名属性），[FromBody]、dynamic 和复杂类型取自请求体。</summary>
        object[] Arguments(MethodInfo method)
        {
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            JToken body = Request.PostJson == null ? null : Request.PostJson.Token;
            if (body == null && Request.Parameters.Count > 0 && Request.Method == Network.HttpMethod.POST && (Request.PostData?.Length ?? 0) > 0) body = QueryObject();
            for (var i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                var type = p.ParameterType;
                var fromUri = p.GetCustomAttribute<FromUriAttribute>() != null;
                var fromBody = p.GetCustomAttribute<FromBodyAttribute>() != null;
                object value = null;
                var found = false;
                if (!fromBody && IsSimple(type))
                {
                    var text = Request.Parameters.GetValue(p.Name);
                    if (text == null && !fromUri && body is JObject obj)
                    {
                        var property = obj.Property(p.Name, StringComparison.OrdinalIgnoreCase);
                        if (property != null && property.Value is JValue) text = property.Value.Type == JTokenType.Null ? null : property.Value.ToString();
                    }
                    if (text != null) { found = TryConvert(new JValue(text), type, out value); }
                }
                else if (fromUri)
                {
                    found = TryConvert(QueryObject(), type, out value);
                }
                else
                {
                    var token = body;
                    if (token == null && Request.Method != Network.HttpMethod.POST && Request.Parameters.Count > 0 && type != typeof(object)) token = QueryObject();
                    if (token != null)
                    {
                        if (type == typeof(object)) { value = token; found = true; }
                        else found = TryConvert(token, type, out value);
                    }
                }
                if (!found) value = p.HasDefaultValue ? p.DefaultValue : (type.IsValueType ? Activator.CreateInstance(type) : null);
                args[i] = value;
            }
            return args;
        }

        JObject QueryObject()
        {
            var obj = new JObject();
            foreach (var pair in Request.Parameters) if (pair.Key != null && obj.Property(pair.Key, StringComparison.OrdinalIgnoreCase) == null) obj[pair.Key] = pair.Value;
            return obj;
        }

        static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan);
        }

        static bool TryConvert(JToken token, Type type, out object value)
        {
            try
            {
                if (token is JValue v && v.Value is string s && s.Length == 0 && type != typeof(string)) { value = null; return false; }
                value = token.ToObject(type);
                return true;
            }
            catch
            {
                value = null;
                return false;
            }
        }

        #endregion

    }

}
