// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Apewer.Web
{

    /// <summary>把请求交给控制器的方法，并输出响应。</summary>
    public class ApiInvoker
    {

        /// <summary>控制器抛出异常时调用。</summary>
        public Action<ApiCatch> Catcher { get; set; }

        #region Controllers

        static readonly object Locker = new object();
        static Dictionary<string, Type> _controllers = null;
        static int _assemblyCount = 0;

        /// <summary>已加载程序集中的控制器，按 [Api] 名称、类名称及去掉 Controller 后缀的类名称（不区分大小写）。</summary>
        static Dictionary<string, Type> Controllers()
        {
            lock (Locker)
            {
                if (_controllers != null && AppDomain.CurrentDomain.GetAssemblies().Length == _assemblyCount) return _controllers;
                LoadReferences();
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                var dict = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                foreach (var assembly in assemblies)
                {
                    if (assembly.IsDynamic) continue;
                    Type[] types;
                    try { types = assembly.GetExportedTypes(); }
                    catch { continue; }
                    foreach (var type in types)
                    {
                        if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition) continue;
                        if (!typeof(ApiController).IsAssignableFrom(type)) continue;
                        if (type.GetConstructor(Type.EmptyTypes) == null) continue;
                        var api = type.GetCustomAttribute<ApiAttribute>(false);
                        if (api != null && !string.IsNullOrEmpty(api.Name)) Register(dict, api.Name, type);
                        Register(dict, type.Name, type);
                        if (type.Name.Length > 10 && type.Name.EndsWith("Controller")) Register(dict, type.Name.Substring(0, type.Name.Length - 10), type);
                    }
                }
                _controllers = dict;
                _assemblyCount = assemblies.Length;
                return dict;
            }
        }

        /// <summary>加载引用了 Apewer 的程序集所引用的程序集，使其中的控制器也能被发现。</summary>
        static void LoadReferences()
        {
            var apewer = typeof(ApiController).Assembly.GetName().Name;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetName().Name), StringComparer.OrdinalIgnoreCase);
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                var assembly = queue.Dequeue();
                if (assembly.IsDynamic) continue;
                var references = assembly.GetReferencedAssemblies();
                if (!references.Any(x => x.Name == apewer)) continue;
                foreach (var reference in references)
                {
                    if (!loaded.Add(reference.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(reference)); }
                    catch { }
                }
            }
        }

        static void Register(Dictionary<string, Type> dict, string name, Type type)
        {
            if (!dict.ContainsKey(name)) dict[name] = type;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.IsSpecialName || method.IsGenericMethodDefinition) continue;
                var declaring = method.DeclaringType;
                if (declaring == typeof(object) || declaring == typeof(ApiController)) continue;
                if (method.Name == "Dispose" && method.GetParameters().Length == 0) continue;
                if (string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase)) return method;
            }
            return null;
        }

        #endregion

        #region Request

        /// <summary>处理一个 HTTP 请求。</summary>
        internal async Task Invoke(HttpContext http)
        {
            var stopwatch = Stopwatch.StartNew();
            var options = ApiProgram.Options;

            if (options.WithAccessControl)
            {
                http.Response.Headers["Access-Control-Allow-Origin"] = "*";
                http.Response.Headers["Access-Control-Allow-Methods"] = "GET, POST, OPTIONS";
                http.Response.Headers["Access-Control-Allow-Headers"] = "*";
                http.Response.Headers["Access-Control-Max-Age"] = "86400";
            }
            if (HttpMethods.IsOptions(http.Request.Method))
            {
                http.Response.StatusCode = 204;
                return;
            }

            var request = await ReadRequest(http);
            var response = new ApiResponse();
            var context = new ApiContext { Request = request, Response = response, Options = options };
            context.Next = () => Run(context);

            try
            {
                context.Next();
            }
            catch (Exception ex)
            {
                Catch(context, ex);
            }

            stopwatch.Stop();
            response.Duration = stopwatch.ElapsedMilliseconds.ToString() + " ms";

            try
            {
                if (options.PreOutput != null && !options.PreOutput(context)) return;
                if (response.PreOutput != null && !response.PreOutput(context)) return;
            }
            catch (Exception ex)
            {
                Catch(context, ex);
            }

            foreach (var cookie in response.Cookies.Headers) http.Response.Headers.Append("Set-Cookie", cookie);
            if (response.Model != null)
            {
                await response.Model.Output(http.Response);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(ApiUtility.ToJson(response, options));
            http.Response.ContentType = "application/json; charset=utf-8";
            http.Response.ContentLength = bytes.Length;
            await http.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        void Catch(ApiContext context, Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            context.Response.Status = "error";
            context.Response.Message = ex.Message;
            try { Catcher?.Invoke(new ApiCatch(context, ex)); }
            catch { }
        }

        static async Task<ApiRequest> ReadRequest(HttpContext http)
        {
            var source = http.Request;
            var request = new ApiRequest();
            request.Method = HttpMethods.IsPost(source.Method) ? Network.HttpMethod.POST : (HttpMethods.IsGet(source.Method) ? Network.HttpMethod.GET : Network.HttpMethod.NULL);
            request.Url = new Uri(source.Scheme + "://" + source.Host.ToUriComponent() + source.PathBase.ToUriComponent() + source.Path.ToUriComponent() + source.QueryString.ToUriComponent());
            request.IP = http.Connection.RemoteIpAddress?.ToString();
            foreach (var header in source.Headers) foreach (var value in header.Value) request.Headers.Add(header.Key, value);
            foreach (var cookie in source.Cookies) request.Cookies.Add(cookie.Key, cookie.Value);
            foreach (var query in source.Query) foreach (var value in query.Value) request.Parameters.Add(query.Key, value);

            using (var memory = new MemoryStream())
            {
                await source.Body.CopyToAsync(memory);
                request.PostData = memory.ToArray();
            }
            request.PostText = request.PostData.Length > 0 ? Encoding.UTF8.GetString(request.PostData) : null;

            var contentType = source.ContentType ?? "";
            if (request.PostText != null && contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var pair in Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(request.PostText))
                    foreach (var value in pair.Value) request.Parameters.Add(pair.Key, value);
            }
            else if (request.PostText != null && !contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                request.PostJson = Json.From(request.PostText);
            }

            var data = request.PostJson != null && request.PostJson.IsObject ? request.PostJson.GetProperty("data") : null;
            request.Data = data ?? request.PostJson ?? new Json(JValue.CreateNull());

            var segments = source.Path.Value?.Split('/', StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
            request.Application = segments.Length > 0 ? Uri.UnescapeDataString(segments[0]) : request.PostJson?["application"];
            request.Function = segments.Length > 1 ? Uri.UnescapeDataString(segments[1]) : request.PostJson?["function"];
            request.Ticket = request.Parameters.GetValue("ticket");
            if (string.IsNullOrEmpty(request.Ticket)) request.Ticket = request.Headers.GetValue("ticket");
            if (string.IsNullOrEmpty(request.Ticket) && request.PostJson != null && request.PostJson.IsObject) request.Ticket = request.PostJson["ticket"];
            return request;
        }

        #endregion

        #region Controller

        /// <summary>创建控制器，执行初始化方法，再调用请求的方法（找不到时执行默认方法）。</summary>
        void Run(ApiContext context)
        {
            var request = context.Request;
            var response = context.Response;
            Controllers().TryGetValue(request.Application ?? "", out var type);
            var function = request.Function;
            if (type == null && context.Options.Default != null) type = context.Options.Default;
            if (type == null)
            {
                response.Error(string.IsNullOrEmpty(request.Application) ? "没有指定控制器。" : $"控制器【{request.Application}】不存在。");
                return;
            }

            var controller = (ApiController)Activator.CreateInstance(type);
            controller.Request = request;
            controller.Response = response;
            context.Controller = controller;
            try
            {
                if (controller.Initializer != null && !controller.Initializer(controller)) return;
                if (response.Stopped) return;

                var method = FindMethod(type, function);
                if (method == null)
                {
                    if (controller.DefaultAction != null) controller.DefaultAction(controller);
                    else response.Error(string.IsNullOrEmpty(function) ? "没有指定功能。" : $"功能【{function}】不存在。");
                    return;
                }

                var result = method.Invoke(controller, Arguments(method, request));
                if (response.Stopped) return;
                if (result is string error)
                {
                    if (error.Length > 0) response.Error(error);
                }
                else if (result is ApiModel model) response.Model = model;
                else if (result != null) response.Data = result as Json ?? Json.From(result);
            }
            finally
            {
                (controller as IDisposable)?.Dispose();
            }
        }

        /// <summary>方法的参数：[FromBody] 从 Data 解析，类从 Data 或表单解析，其它按名称从参数获取。</summary>
        static object[] Arguments(MethodInfo method, ApiRequest request)
        {
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                var type = p.ParameterType;
                if (p.GetCustomAttribute<FromBodyAttribute>() != null)
                {
                    args[i] = Json.Object(type, request.Data, true, null, false);
                    continue;
                }
                var text = request.Parameter(p.Name);
                // 类的参数（string 以外）取请求的对象：JSON 的 Data，或表单与查询的各项。
                if (string.IsNullOrEmpty(text) && !type.IsValueType && type != typeof(string))
                {
                    var form = new JObject();
                    foreach (var pair in request.Parameters) if (form[pair.Key] == null) form[pair.Key] = pair.Value;
                    args[i] = Json.Object(type, request.Data != null && request.Data.IsObject ? request.Data : new Json(form), true, null, false);
                    continue;
                }
                if (string.IsNullOrEmpty(text))
                {
                    args[i] = p.HasDefaultValue ? p.DefaultValue : (type.IsValueType ? Activator.CreateInstance(type) : null);
                    continue;
                }
                args[i] = Json.Object(type, new Json(new JValue(text)), true, null, false);
            }
            return args;
        }

        #endregion

    }

}
