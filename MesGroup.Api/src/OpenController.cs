/*
 * Serves an HTTP API group in which each request first runs Init, then either a named public
 * method or, when none matches, Default. Init installs an output hook that logs every request with
 * its JSON response, creates the Poly service and an Open service over the same source, and
 * resolves the factory profile. Most endpoints pass a private handler to Checked, which requires
 * POST, gathers token, stamp and signature, and authenticates through poly.Open.Check before
 * calling it. Default finds the requested function among the public methods of Open.MesMain by
 * reflection and runs it inside a per-factory MES database scope. Dispose releases the Poly
 * service at the end of the request.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One;
using One.MesGroup.Custom;
using One.MesGroup.Menu;
using One.MesGroup.Open;
using One.MesGroup.Open.Models;
using One.MesGroup.Open.Models.WmsCustomer;
using One.MesGroup.Open.Models.WmsDepart;
using One.MesGroup.Open.Models.WmsOutsourceMaterials;
using One.MesGroup.Open.Models.WmsSupplier;
using One.MesGroup.Open.Models.WmsUser;
using One.MesGroup.Jalvirio;
using One.SoldeVel.Jalvirio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace One.MesGroup.Web
{

    /// <summary>
    /// The controller is registered under the name "Open", which is also the App value written into
    /// every request log entry by the hook set up in Init.
    /// </summary>
    [Api("Open", null, null)]
    public class OpenController: ApiController, IDisposable
    {
        /// <summary>
        /// Created fresh in Init for each request and released in Dispose. It supplies factory
        /// lookup, MES and warehouse database access, and the authentication check used by Checked.
        /// </summary>
        private Poly.Service poly;
        /// <summary>
        /// Built in Init on poly.Source, so it works against the same data source as poly and needs
        /// no release of its own in Dispose.
        /// </summary>
        private Open.Service open;

        /// <summary>
        /// Resolved once in Init and read by the MesMain wrapper, InvokeMesMain and
        /// ReadMesSystemVariables. Many of the private handlers below read the "profile" parameter
        /// directly instead, so they do not use the body or header lookups done here.
        /// </summary>
        private string profile;
        private static bool checkedProfile = false;

        /// <summary>
        /// The base class receives Init as the per-request initializer and Default as the handler
        /// for unmatched functions. Both lambdas cast the instance passed back by the framework to
        /// this controller.
        /// </summary>
        public OpenController() : base(c => ((OpenController)c).Init(), c => ((OpenController)c).Default()) { }

        public void Dispose()
        {
            // Only poly is released here, because open is built on poly.Source and holds nothing
            // else of its own to dispose.
            RuntimeUtility.Dispose(poly, false);
        }

        /// <summary>
        /// Must run before any endpoint, because every other member relies on poly, open and
        /// profile being set here. Returning true lets the request continue to the endpoint.
        /// </summary>
        private bool Init()
        {
            // 设置上下文预处理器。

            Response.PreOutput = context =>
            {
                // 写入请求日志。
                var log = new CommonApiServer()
                {
                    IP = context.Request.GetIP(),
                    Method = context.Request.Method.ToString(),
                    App = "Open",
                    Func = context.Request.Function,
                    Url = context.Request.Url.PathAndQuery,
                    Request = context.Request.PostText,
                    Response = ApiUtility.ToJson(context.Response, context.Options),
                };
                // The log is saved from the pre-output hook, so every response produces a row,
                // including error and exception responses, and the logged Response is the
                // serialized final output.
                log.Save();
                // 回调。
                return true;
            };

            // 创建实例。
            poly = new Poly.Service();
            // Must follow the creation of poly, since the Open service is constructed over
            // poly.Source.
            open = new Open.Service(poly.Source);

            // 获取厂区码。
            profile = Request.Parameter("profile");
            // The lookup order is query or form parameter, then the JSON body, then the header.
            // For example, with no "profile" parameter and a body of {"profile":"A"} the value
            // becomes "A", and the header is read only when both earlier sources are empty.
            if (profile.IsEmpty()) profile = Request.PostJson?["profile"];
            // Headers are reached through the null-conditional operator, so a request without a
            // header collection leaves profile as it was.
            if (profile.IsEmpty()) profile = Request.Headers?.GetValue("profile");

            // 回调。
            return true;
        }

        /// <summary>
        /// 包装调用方法，用于输出错误详情。
        /// </summary>
        /// <param name="callback">回调。</param>
        /// <param name="strict">是否为严格模式。</param>
        /// <returns>返回调用方法回调的返回值。</returns>
        private T Checked<T>(Func<App, T> callback, bool strict = true)
        {
            // 检查。
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            // Every endpoint wrapped by Checked is POST-only; other methods end in an exception
            // here before authentication or the callback runs.
            if (Request.Method != Apewer.Network.HttpMethod.POST) throw new Exception("当前请求不是 POST 方法。");
            // 标头。
            var token = Request.Headers?.GetValue("token");
            // Headers take priority. Only token and stamp fall back to the JSON body, while
            // signature is read from the header alone.
            var stamp = Request.Headers?.GetValue("stamp");
            var signature = Request.Headers?.GetValue("signature");
            // The body fallback runs only when PostJson evaluates to true. When a header already
            // gave a value, the body field of the same name is ignored.
            if (Request.PostJson)
            {
                if (token.IsEmpty()) token = Request.PostJson["token"];
                if (stamp.IsEmpty()) stamp = Request.PostJson["stamp"];
            }
            // 认证。
            App app = null;
            // The raw POST bytes are passed with the signature, so Check can verify the exact body
            // received. A null result means authentication failed.
            if (app == null) app = poly.Open.Check(token, stamp, signature, Request.PostData, strict);
            // 是否使用严格模式。
            if (app == null && strict) throw new ForbiddenException("认证失败。");
            // 回调。
            return callback(app);
        }

        /// <summary>
        /// Wraps the Action in a Func that returns null, so void handlers go through the same POST
        /// check and authentication path as the generic overload.
        /// </summary>
        private void Checked(Action<App> callback, bool strict = true)
        {
            // 检查。
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Checked<object>(delegate (App app)
            {
                callback(app);
                return null;
            }, strict);
        }

        /// <summary>
        /// Returns the request data bound to T. When binding yields null, it returns a new empty T
        /// by default, or null when notNull is false, so callers on the default path never see
        /// null.
        /// </summary>
        private T Model<T>(bool notNull = true) where T : class, new()
        {
            var instance = Request.Data.Object<T>();
            if (instance == null)
            {
                if (!notNull) return null;
                instance = new T();
            }
            return instance;
        }

        /// <summary>
        /// Array counterpart of Model: a missing or unbindable data array becomes an empty T[] by
        /// default, or null when notNull is false.
        /// </summary>
        private T[] Models<T>(bool notNull = true) where T : class, new()
        {
            var instance = Request.Data.Array<T>();
            if (instance == null)
            {
                if (!notNull) return null;
                instance = new T[0];
            }
            return instance;
        }

        /// <summary>
        /// 包装 MES 接口的调用方法。
        /// </summary>
        /// <param name="serviceFunction">回调方法。</param>
        private void MesMain<TRequest, TResponse>(Func<TRequest, TResponse> serviceFunction)
            where TRequest : RequestBase, new()
            where TResponse : ResponseBase, new()
        {
            // 检查参数。
            if (serviceFunction == null) throw new ArgumentNullException(nameof(serviceFunction));
            // 检查厂区码。
            if (profile.IsEmpty()) throw new Exception("当前请求未指定厂区。");
            // 认证请求。
            Checked<TResponse>(delegate (App app)
            {
                // 解析请求参数的 Model 对象。
                var request = Request.Data.Object<TRequest>();
                // A missing data object does not abort the call; the service function receives a
                // new empty request instead.
                if (request == null) request = new TRequest();

                // 获取 Poly.Factory 引用，自动从数据库获取厂区标识，以确定数据库，请求结束自动断开连接。
                var factory = poly.GetFactory(profile);
                // The factory must exist before the MES connection is opened; an unknown profile
                // ends the request with an exception naming it.
                if (factory == null) throw new Exception($"厂区【{profile}】不存在。");

                // The using block closes the MES connection when the service function returns or
                // throws.
                using (var mes = poly.MesDB(profile))
                {
                    if (mes == null) throw new Exception($"指定的厂区【{profile}】没有配置 MES 数据库。");

                    // 确定和处理当前厂区。
                    using (new Open.MesMain(factory, mes))
                    {
                        // Only exceptions from the service function are turned into an "exception"
                        // response here; lookup and authentication failures above propagate to the
                        // caller.
                        try
                        {
                            // 输出结果。
                            return serviceFunction(request);
                        }
                        catch (Exception e)
                        {
                            // 获取内部引发的异常。
                            if (e.InnerException != null) e = e.InnerException;
                            // 捕获异常并输出错误。
                            Response.Status = "exception";
                            // One level of InnerException is unwrapped first, so the message shown
                            // is that of the wrapped error when there is one.
                            Response.Message = e.Message;
                            // The whole exception is serialized into the response data so the
                            // client receives its details.
                            Response.Data = Json.From(e, false, -1, false);

                            // TResponse is constrained to ResponseBase, a class, so this returns
                            // null after the error fields have been set on the response.
                            return default(TResponse);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Collects the public instance methods of Open.MesMain that may be called by name: return
        /// type void or ResponseBase-derived, and either no parameters or one parameter derived
        /// from RequestBase. Methods inherited from object drop out through the return-type test;
        /// for example, ToString returns string and GetHashCode returns int.
        /// </summary>
        private static MethodInfo[] ListFunction()
        {
            // 准备变量。
            var modelType = typeof(Open.MesMain);
            var requestType = typeof(RequestBase);
            var responseType = typeof(ResponseBase);
            // 遍历方法。
            var result = new List<MethodInfo>();
            // Inherited public instance methods are included in the scan as well, so the
            // return-type and parameter filters below are what keep the list to callable service
            // functions.
            foreach (var method in modelType.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                // 过滤 MesMain 类自带的方法。
                if (method.Name == "Dispose")
                    continue;

                // 检查返回值。
                var returnType = method.ReturnType;
                // Dispose is skipped by name above because, as void with no parameters, it would
                // otherwise pass this return-type test and become callable by name.
                if (returnType.Equals(typeof(void)) || returnType.Equals(responseType) || returnType.IsSubclassOf(responseType))
                {
                    // 检查参数。
                    var parameters = method.GetParameters();
                    // For example, Foo(FooRequest) returning FooResponse is kept, Foo(string) is
                    // dropped because string does not derive from RequestBase, and Foo(a, b) is
                    // dropped by the default branch.
                    switch (parameters.Length)
                    {
                        case 0:
                            result.Add(method);
                            continue;
                        case 1:
                            var parameterType = parameters[0].ParameterType;
                            // The request type itself or any subclass is accepted, because
                            // InvokeMesMain binds the JSON data to the declared parameter type.
                            if (parameterType.Equals(requestType) || parameterType.IsSubclassOf(requestType))
                            {
                                result.Add(method);
                                continue;
                            }
                            else continue;
                        default:
                            continue;
                    }
                }
            }
            var methodArray = result.ToArray();
            // Sorted by name, which fixes the listing order in EnumMesMain and decides which
            // method InvokeMesMain reaches first when two share a name apart from letter case.
            methodArray.Ascend(x => x.Name);
            return methodArray;
        }

        /// <summary>
        /// Runs when the requested function is not a public endpoint of this controller. It tries
        /// MES service functions and reports an error when nothing matches.
        /// </summary>
        private void Default()
        {
            // An empty function name is reported as an error without touching the reflection
            // lookup.
            if (Request.Function.Lower().IsEmpty())
            {
                Response.Error("没有指定要调用的功能。");
                return;
            }

            try
            {
                bool success = false;

                // The success chain tries each dispatcher in turn while success is false;
                // currently InvokeMesMain is the only one.
                if (!success) success = InvokeMesMain();

                if (!success) Response.Error("指定的功能不存在。");
            }
            catch (Exception e)
            {
                // Catches what InvokeMesMain lets through, such as a missing profile, a non-POST
                // request or failed authentication, and writes it as an "exception" response with
                // camel-cased data.
                Response.Status = "exception";
                Response.Message = e.Message;
                Response.Data = Json.From(e, false, -1, false).Camel();
            }
        }

        /// <summary>
        /// Matches Request.Function against the names from ListFunction without regard to case, so
        /// "getstock" selects a method named "GetStock". It returns true once a method is matched,
        /// even if it failed, and false only when no name matches.
        /// </summary>
        private bool InvokeMesMain()
        {
            var target = Request.Function.Lower();
            // 遍历方法。
            var list = ListFunction();
            for (var i = 0; i < list.Length; i++)
            {
                var func = list[i];
                if (func.Name.ToLower() == target)
                {
                    // 检查请求。
                    if (profile.IsEmpty())
                        throw new Exception("当前请求未指定厂区。");

                    // 获取参数。
                    var hasParameter = func.GetParameters().Length > 0;

                    // 初始化。
                    {
                        try
                        {
                            // 解析请求参数的 Model 对象。
                            object request = null;
                            // For zero-parameter methods request stays null and Invoke receives a
                            // null argument list.
                            if (hasParameter)
                            {
                                Type model = func.GetParameters()[0].ParameterType;
                                // The data is bound to the declared parameter type, which is
                                // RequestBase or a subclass as ensured by ListFunction.
                                request = Json.Object(model, Request.Data, true, null, true);

                                // Replaces null string properties with empty strings throughout
                                // the bound object graph before the service method sees it.
                                FixNullString(request);
                            }

                            // Authentication happens after the request is bound, so a binding
                            // failure is reported before the token is checked. Authentication and
                            // POST failures propagate to Default.
                            Checked(delegate (App app)
                            {
                                // 获取 Poly.Factory 引用，自动从数据库获取厂区标识，以确定数据库，请求结束自动断开连接。
                                var factory = poly.GetFactory(profile);
                                if (factory == null) throw new Exception($"厂区【{profile}】不存在。");

                                using (var mes = poly.MesDB(profile))
                                {
                                    if (mes == null) throw new Exception($"指定的厂区【{profile}】没有配置 MES 数据库。");

                                    // 确定和处理当前厂区。
                                    using (var main = new Open.MesMain(factory, mes))
                                    {
                                        // 执行。
                                        var parameters = hasParameter ? new[] { request } : null;
                                        // Exceptions thrown inside the service method arrive
                                        // wrapped in TargetInvocationException and are handled by
                                        // the catch below.
                                        var result = func.Invoke(main, parameters);
                                        // Void methods yield null from Invoke, in which case the
                                        // response is left as the method set it.
                                        if (result != null)
                                            Response.CamelSet(Json.From(result));
                                    }
                                }
                            });
                        }
                        catch (TargetInvocationException e)
                        {
                            // 获取内部引发的异常。
                            var exception = e.InnerException ?? e;

                            // Only the inner exception, when present, is reported, so the client
                            // sees the service method's own error instead of the reflection
                            // wrapper.
                            Response.Status = "exception";
                            Response.Message = exception.Message;
                            Response.Data = Json.From(exception, false, -1, false).Camel();

                            // Returning true keeps Default from adding a "function does not exist"
                            // error on top of the exception response.
                            return true;
                        }
                    }

                    // A matched name ends the search even if a later method in the sorted list has
                    // the same name.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks an object graph and sets every null public string property to an empty string. For
        /// example, {Name=null, Lines=[{Code=null}]} becomes {Name="", Lines=[{Code=""}]} by
        /// recursing into arrays, IList items and other reference-typed property values.
        /// </summary>
        private static void FixNullString(object instance)
        {
            // 检查。
            if (instance.IsNull()) return;
            var type = instance.GetType();
            // Value types are skipped, so structs and their string fields are left unchanged.
            if (type.IsValueType) return;

            // 获取属性。
            const BindingFlags bf = BindingFlags.Instance | BindingFlags.Public //
                | BindingFlags.GetProperty | BindingFlags.SetProperty;
            // Public instance properties, filtered as shown, are visited; the recursion applies to
            // property values, not fields.
            var propertyArray = type.GetProperties(bf);

            // 遍历属性。
            foreach (var propertyInfo in propertyArray)
            {
                var propertyType = propertyInfo.PropertyType;

                // 将每一个属性为 string 且未赋值的，赋值为 string.Empty。
                if (propertyType.Equals(typeof(string)))
                {
                    // Only a null value is replaced; a string that already holds a value, even an
                    // empty one, is kept.
                    var currentString = propertyInfo.GetValue(instance, null) as string;
                    if (currentString == null)
                    {
                        // Failures while setting, such as a property without a public setter, are
                        // ignored so the remaining properties are still processed.
                        try { propertyInfo.SetValue(instance, string.Empty, null); }
                        catch { }
                    }
                }

                // 过滤引用对象，或过滤为空的对象类型。
                else if (!propertyType.Equals(typeof(object)))
                {
                    // 赋值 string.Empty 后，再进行下一级处理。
                    // 防止后继代码失误，在 propertyValue != null 时操作 Property.Value，导致漏赋值 string.Empty。
                    var value = propertyInfo.GetValue(instance, null);
                    // Null property values are not created; only existing objects are descended
                    // into.
                    if (value.NotNull())
                    {
                        // 是否为数组。
                        var array = value as Array;
                        // Arrays are checked before IList because arrays also implement IList;
                        // either way each element is passed through the same recursion.
                        if (array != null)
                        {
                            for (var i = 0; i < array.Length; i++)
                                FixNullString(array.GetValue(i));
                        }
                        else
                        {
                            // 是否为 System.Collections.IList - 集合。
                            var list = value as IList;
                            if (list != null)
                            {
                                for (var i = 0; i < list.Count; i++)
                                    FixNullString(list[i]);
                            }
                            else
                            {
                                // 全都不是，则是一般引用类型。
                                FixNullString(value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an example instance of a type for EnumMesMain. Strings become empty, class-typed
        /// properties are filled recursively, and value-type properties keep their defaults. Null
        /// is returned for a null type, a type without a public parameterless constructor, or any
        /// construction failure.
        /// </summary>
        private static object CreateInstanceByModel(Type model)
        {
            // 空引用将出现在当前类型为“值类型”或“不包含可访问的 public 构造函数”。

            // 空引用。
            if (model == null) return null;

            // 数组，它继承于 System.Array 类。
            var isArray = model.IsSubclassOf(typeof(Array));
            // An array type is turned into a one-element array holding an example element, for
            // example Item[] becomes [ Item{...} ].
            if (isArray)
            {
                // 遍历公共实例方法，寻找属性集合构造函数（非索引器）。
                var methodInfoArray = model.GetMethods(BindingFlags.Instance | BindingFlags.Public);
                foreach (var methodInfo in methodInfoArray)
                {
                    // The element type is found through the runtime's public Set(int, value)
                    // method on the array type, whose second parameter is the element type.
                    if (methodInfo.Name.ToLower() != "set")
                        continue;

                    // 是属性集合构造函数 Array.set(int, value)。
                    var parameterInfoArray =
                        methodInfo.GetParameters();

                    // Only the two-parameter form with an int index is used, which identifies the
                    // single-dimension setter.
                    if (parameterInfoArray.Length == 2)
                        if (parameterInfoArray[0].ParameterType.Equals(typeof(int)))
                        {
                            var valueType = parameterInfoArray[1].ParameterType;
                            // Exactly one element is created, so the example shows the shape of
                            // one item without repeating it.
                            var instance = Array.CreateInstance(valueType, 1);
                            // The element example is built recursively; for a value-type element
                            // this can return null, in which case SetValue stores the type's
                            // default.
                            var value = CreateInstanceByModel(valueType);
                            instance.SetValue(value, 0);
                            return instance;
                        }
                }
                // No suitable Set method was found on the array type, so no example is produced.
                return null;
            }

            else
            {
                // 遍历公共实例构造函数，检查是否含有公共零参数构造函数。
                var constructorArray = model.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
                // Only a public parameterless constructor counts; types that require arguments
                // produce no example.
                var constructorInfoArray = CollectionUtility.FindAll(constructorArray, x => x.GetParameters().Length < 1);
                // 不含任何公共零参数构造函数，返回空引用。
                if (constructorInfoArray.Length < 1) return null;

                // 创始化引用对象，先将其属性为 string 的赋值 string.Empty。
                try
                {
                    // The whole construction, including the property filling below, runs inside
                    // the try, so any failure anywhere yields null instead of a partial object.
                    var instance = Activator.CreateInstance(model);

                    // 获取属性。
                    {
                        const BindingFlags bf = BindingFlags.Instance | BindingFlags.Public //
                            | BindingFlags.GetProperty | BindingFlags.SetProperty;
                        var propertyInfoArray = instance.GetType().GetProperties(bf);

                        // 遍历属性。
                        foreach (var propertyInfo in propertyInfoArray)
                        {
                            // 将每一个属性为 string 且未赋值的，赋值为 string.Empty。
                            if (propertyInfo.PropertyType.Equals(typeof(string)))
                            {
                                // String properties are always set to an empty string, overwriting
                                // any default value the constructor assigned.
                                propertyInfo.SetValue(instance, string.Empty, null);
                            }
                            // 过滤引用对象，或过滤为空的对象类型。
                            else if (propertyInfo.PropertyType.IsClass)
                            {
                                // Each class-typed property receives a recursively built example,
                                // which is null when that type has no public parameterless
                                // constructor.
                                propertyInfo.SetValue(instance, CreateInstanceByModel(propertyInfo.PropertyType), null);
                            }
                        }
                    }

                    return instance;
                }
                catch
                {
                    // Any exception from construction or property assignment, such as a property
                    // with no setter, turns the whole example into null.
                    return null;
                }
            } // 引用对象。
        }

        [Caption("获取 MES 的系统配置参数", null, null)]
        public void MesSystemVariables()
        {
            // DoMesSystemVariables calls Checked again, so a request here passes the POST check
            // and authentication twice before the variables are read.
            Checked(DoMesSystemVariables);
        }

        /// <summary>
        /// Looks up serial information across factories by a fuzzy serial number. It is not wrapped
        /// in Checked, so it needs neither POST nor a token.
        /// </summary>
        public void GetSecurityCode()
        {
            // serialNo  Y  string  序列号模糊匹配
            // onlyPack  Y  bool   是否仅做装 （true：是 false：否）
            var serialNoS = Request.Parameter("serialNo").ToTrim(false);
            // Both values are trimmed before use. onlyPack is compared case-insensitively with
            // "false" below.
            var onlyPack = Request.Parameter("onlyPack").ToTrim(false);

            // Without a serial number the method returns with the response left unchanged.
            if (string.IsNullOrEmpty(serialNoS))
                return;

            // All factories are loaded once up front so each result row can be matched to its
            // factory without another lookup.
            var factories = poly.ListFactory().ToList();
            var serialSInfo = poly.GetSecurityCode(serialNoS);

            // Only "false" returns the unfiltered list. Any other value, including an empty one,
            // applies the packing filter below.
            if (onlyPack.Lower() == "false")
            {
                Response.SetData(serialSInfo, true);
                return;
            }

            // 处理序列号，根据装箱条件进行过滤
            var newSerialSInfo = new List<SerialSInfo>();
            foreach (var li in serialSInfo)
            {
                // Each result row carries a _profile that is matched to a factory to choose which
                // database to query for that serial.
                var factory = factories.Find(s => s.Profile == li._profile);

                // One connection is opened and closed for each matched serial, against that
                // factory's Poly database.
                using (var db = poly.GetSource(factory.PolyDB).Connect())
                {
                    // A serial is kept only if its active row has a non-empty pallet_nbr, meaning
                    // it has been assigned to a pallet.
                    string sql = "select top 1 pallet_nbr from serial where serial_nbr = @serial_nbr and _flag=1";
                    // The serial number is passed as a SQL parameter, with null turned into an
                    // empty string.
                    var parameters = new System.Data.IDataParameter[] { new System.Data.SqlClient.SqlParameter("@serial_nbr", li.serial_nbr ?? string.Empty) };
                    using (var ado = db.Query(sql, parameters))

                        if (!string.IsNullOrEmpty(ado.Text(0, 0)))
                            newSerialSInfo.Add(li);
                }
            }
            // Only serials that passed the pallet check are returned, in their original order.
            Response.SetData(newSerialSInfo, true);
        }

        /*****公共接口******/
        [Caption("获取认证信息")]
        public void Checked()
        {
            // An absent strict parameter means strict mode; otherwise its Boolean value decides.
            // With strict=false an unauthenticated caller gets checked=false instead of a
            // forbidden error.
            var strictRules = Request.Parameter("strict");
            // In non-strict mode app may be null, so the body branches on it instead of
            // dereferencing it directly.
            void body(App app)
            {
                var result = new Json();
                // The server clock is returned in every case so callers can compare it with the
                // stamp they sign.
                result.SetProperty("clock", DateTime.Now.Lucid());
                // The App converts to true only when authentication succeeded; then the app name
                // is reported.
                if (app)
                {
                    result.SetProperty("checked", true);
                    result.SetProperty("app", Json.From(new { app = app.Name }));
                }
                else
                {
                    result.SetProperty("checked", false);
                }
                Response.Data = result.Camel();
            }
            // The local function is passed as the Action, and the strict flag computed above goes
            // straight into Checked.
            Checked(body, strictRules.IsEmpty() || strictRules.Boolean());
        }

        /// <summary>
        /// Describes every MES function that can be called by name, with the full type names of its
        /// request and response and example instances built by CreateInstanceByModel. It is not
        /// wrapped in Checked, so no authentication is needed.
        /// </summary>
        [Caption("枚举 MesMain 的接口")]
        public void EnumMesMain()
        {
            // 1. 获取 MethodInfo。
            var list = ListFunction();
            // 2. 创建数据集。
            var modelArray = list.Select(method =>
            {
                // One entry per reflected method. Request data is filled only when the method
                // takes a parameter, and response data only when it returns a value.
                var result = new Open.Models.Enum.Function();
                result.Name = method.Name;

                // 获取方法的请求实例。
                var parameterType = method.GetParameters().FirstOrDefault()?.ParameterType;
                // ListFunction allows at most one parameter, so the first parameter is the request
                // model when there is one.
                if (parameterType != null)
                {
                    // The type name is namespace-qualified when a namespace exists, for example
                    // "One.MesGroup.Open.Models.FooRequest", and the bare name otherwise.
                    result.RequestData = new Open.Models.Enum.Data
                    {
                        Type = (parameterType.Namespace.NotEmpty() ? $"{parameterType.Namespace}." : "")
                               + parameterType.Name,
                        Example = CreateInstanceByModel(parameterType)
                    };
                }

                // 获取方法的回复实例。
                var returnType = method.ReturnType;
                // Void methods have no response entry because Invoke produces nothing for them to
                // serialize.
                if (!returnType.Equals(typeof(void)))
                {
                    result.ResponseData = new Open.Models.Enum.Data
                    {
                        Type = (returnType.Namespace.NotEmpty() ? $"{returnType.Namespace}." : "")
                               + returnType.Name,
                        Example = CreateInstanceByModel(returnType)
                    };
                }

                // The example objects may be null when CreateInstanceByModel cannot build them;
                // the entry is still returned with that null example.
                return result;
            }).ToArray();

            // 3.排序数据集，按方法名称顺序。
            modelArray.Ascend(x => x.Name);

            // 4. 构造输出体。
            var modelSetContainer = new { Modules = modelArray };
            // The list is wrapped in an object with a Modules property and written camel-cased.
            Response.CamelSet(Json.From(modelSetContainer));
        }

        /*****要货区******/
        [Caption("列出厂区")]
        public void ListFactory()
        {
            // Requires an authenticated POST and then returns every factory's profile and alias.
            Checked(DoListFactory);
        }

        [Caption("添加发货计划")]
        public string VelvetorAddDeliveryPlan()
        {
            // The handler returns a message string on bad input, or the result of writing the plan
            // to the response on success.
            return Checked(DoVelvetorAddDeliveryPlan);
        }

        /// <summary>
        /// Reads one delivery plan by key. Unlike the add and delete endpoints it is not wrapped in
        /// Checked, so it needs no POST or token.
        /// </summary>
        [Caption("获取发货计划")]
        public string VelvetorGetDeliveryPlan()
        {
            // key  N string  发货计划编号
            var key = Request.Parameter("key").SafeKey(0xff);

            // The key is passed through SafeKey before the lookup.
            var plan = open.Velvetor.GetDeliveryPlan(key, true);
            // A plan that evaluates to false is treated as not found and returned as a message
            // string.
            if (!plan)
                return "未指定有效的发货计划。";
            // The plan is written to the response with camel-cased keys, and that call's result is
            // returned.
            return Response.CamelSet(plan);
        }

        [Caption("删除发货计划")]
        public string VelvetorDeleteDeliveryPlan()
        {
            return Checked(DoVelvetorDeleteDeliveryPlan);
        }

        ////////////////////////////////////////////////////////////////////////
        // 
        // ERP 集成
        // 
        ////////////////////////////////////////////////////////////////////////

        public void JalvirioErpTest()
        {
            // Builds the ERP client from test-environment credentials and returns the raw result
            // of its test call as the response data.
            var service = new ErpClient(ErpAuth.FromTestEnv());
            Response.Data = service.Test();
        }

        public void JalvirioErpPost()
        {
            // A non-zero script chooses the raw-text path below; zero, which includes an absent
            // script parameter, requires JSON data instead.
            var script = Request.Parameters.GetValue("script", true).Int32();

            var service = new ErpClient(ErpAuth.FromConfig());

            if (script == 0)
            {
                // The JSON path needs request data; without it the call fails before any ERP
                // request is made.
                if (!Request.Data) throw new ArgumentNullException(nameof(script));
                // A second lookup through Request.Parameter is tried, and a script that is still 0
                // ends the call with an exception.
                script = Request.Parameter("script").Int32();
                if (script == 0) throw new ArgumentNullException(nameof(script));

                // The script number is turned into the target address by the client, and the
                // "body" property of the request data is posted there.
                var url = service.Url(script);
                var body = Request.Data.GetProperty("body");

                // The ERP result is serialized back to JSON as the response data.
                var result = service.Post("Post", url, body);
                Response.Data = Json.From(result);
            }
            else
            {
                // On this path the POST body is forwarded unchanged as text to the address for the
                // script number.
                var url = service.Url(script);
                var data = Request.PostText;

                var result = service.Post("Post", url, data);

                // The ERP reply is returned verbatim as plain text instead of being wrapped in
                // JSON.
                Response.Text(result, System.Net.Mime.MediaTypeNames.Text.Plain);
            }
        }

        /// <summary>
        /// Queries ERP material information for a product, power grade and final grade in one
        /// factory. It uses only query parameters and is not wrapped in Checked.
        /// </summary>
        public void JalvirioErpInf05()
        {
            // productCode:料號
            // powerGrade:功率檔位
            // finalGrade:終測BIN顏色

            var productCode = Request.Parameter("productCode");
            var powerGrade = Request.Parameter("powerGrade").Int32();
            var finalGrade = Request.Parameter("finalGrade");

            // This local variable hides the profile field, so only the request parameter is used
            // here, not the body or header values resolved in Init.
            var profile = Request.Parameter("profile");
            if (profile.IsEmpty()) throw new ArgumentNullException(nameof(profile));

            // This uses GetFactoryByProfile, a different lookup from the GetFactory used
            // elsewhere, and fails with an ArgumentException for unknown profiles.
            var factory = poly.GetFactoryByProfile(profile);
            if (factory == null) throw new ArgumentException($"厂区【{profile}】不存在。");

            // The ERP service is built for the chosen factory and released when the query ends.
            using (var service = new ErpService(factory))
            {
                var response = service.GetMaterialInfo(productCode, powerGrade, finalGrade);
                // The input parameters are echoed next to the ERP response so the caller can see
                // exactly what was queried.
                Response.Data = Json.From(new
                {
                    profile = profile,

                    productCode = productCode,
                    powerGrade = powerGrade,
                    finalGrade = finalGrade,

                    response = response,
                }, false, -1, false);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // 
        // ERP 集成
        // 
        ////////////////////////////////////////////////////////////////////////

        public void DormevexErpPost()
        {
            // Forwards a stored-procedure call to an ERP endpoint. method chooses GET or POST;
            // origin, service and procedureName pass through unchanged.
            var method = Request.Parameter("method");
            var origin = Request.Parameter("origin");
            var service = Request.Parameter("service");
            var procedureName = Request.Parameter("procedureName");
            // The "inAttr" property of the request data is used twice: as the parameter payload
            // here, and cast to a string to construct the client below.
            var param = Request.Data.GetProperty("inAttr");

            // 0.XML2JSON，转为如下 JSON：
            //      "inAttr" : [
            //          { "N": "bo_code_", "T": "string", "V": "P590FY6-F40/5.95M-3" },
            //          { "N": "provider", "T": "string", "V": "interfaceCenter" },
            //          { "N": "u8code_", "T": "string", "V": "cn002e168" }
            //      ],
            var client = new Dormevex.ErpClient((string)Request.Data.GetProperty("inAttr"));

            // Only GET and POST are forwarded; any other or unparseable method ends in an
            // exception naming the value.
            switch (NetworkUtility.ParseHttpMethod(method))
            {
                case Apewer.Network.HttpMethod.GET:
                    {
                        Response.Data = client.Get(origin, service, procedureName, param);
                        break;
                    }
                case Apewer.Network.HttpMethod.POST:
                    {
                        Response.Data = client.Post(origin, service, procedureName, param);
                        break;
                    }
                default:
                    throw new ArgumentNullException(nameof(method), $"方法【{method}】无效。");
            }
        }

        public string AddStockAndLocation()
        {
            // Requires an authenticated POST; the handler writes stock and locations to the
            // factory's warehouse database and returns null.
            return Checked(DoAddStockAndLocation);
        }

        public string DeleteStockOrLocation()
        {
            // Requires an authenticated POST; the handler removes stock or locations in the
            // factory's warehouse database and returns null.
            return Checked(DoDeleteStockOrLocation);
        }

        ///////////////////////////////////////
        ////////            供应商         ////////
        ///////////////////////////////////////
        [Caption("获取wms供应商")]
        public string GetWmsSupplierList()
        {
            // Each endpoint in this group only routes through Checked to its handler. The handler
            // returns an error message string, or the result of an open service call, or null
            // after writing data.
            return Checked(DoGetWmsSupplierList);
        }

        [Caption("删除供应商")]
        public string DeleteWmsSupplier()
        {
            return Checked(DoDeleteWmsSupplier);
        }

        [Caption("获取供应商详情")]
        public string GetWmsSupplierDetail()
        {
            return Checked(DoGetWmsSupplierDetail);
        }

        [Caption("新增供应商")]
        public string AddWmsSupplier()
        {
            return Checked(DoAddWmsSupplier);
        }

        [Caption("修改供应商")]
        public string UpdateWmsSupplier()
        {
            return Checked(DoUpdateWmsSupplier);
        }

        ///////////////////////////////////////
        ////////            客户         ////////
        ///////////////////////////////////////
        [Caption("获取客户列表")]
        public string GetWmsCustomerList()
        {
            // The customer endpoints follow the same pattern: Checked authenticates, and the
            // handler validates the factory before calling the open service.
            return Checked(DoGetWmsCustomerList);
        }

        [Caption("新增客户")]
        public string AddWmsCustomer()
        {
            return Checked(DoAddWmsCustomer);
        }

        [Caption("修改客户")]
        public string UpdateWmsCustomer()
        {
            return Checked(DoUpdateWmsCustomer);
        }

        [Caption("获取客户详情")]
        public string GetWmsCustomerDetail()
        {
            return Checked(DoGetWmsCustomerDetail);
        }

        [Caption("删除客户")]
        public string DeleteWmsCustomer()
        {
            return Checked(DoDeleteWmsCustomer);
        }

        ///////////////////////////////////////
        ////////            员工         ////////
        ///////////////////////////////////////
        [Caption("员工列表")]
        public string GetWmsUserList()
        {
            // The employee endpoints follow the same pattern; the add and update handlers also
            // pass the profile parameter on to the open service.
            return Checked(DoGetWmsUserList);
        }

        [Caption("员工详情")]
        public string GetWmsUserDetail()
        {
            return Checked(DoGetWmsUserDetail);
        }

        [Caption("新增员工")]
        public string AddWmsUser()
        {
            return Checked(DoAddWmsUser);
        }

        [Caption("修改员工")]
        public string UpdateWmsUser()
        {
            return Checked(DoUpdateWmsUser);
        }

        [Caption("删除员工")]
        public string DeleteWmsUser()
        {
            return Checked(DoDeleteWmsUser);
        }

        ///////////////////////////////////////
        ////////            部门         ////////
        ///////////////////////////////////////
        [Caption("查询部门列表")]
        public string GetWmsDepartmentList()
        {
            // The department endpoints follow the same pattern; the add handler passes the profile
            // parameter to the open service and the update handler does not.
            return Checked(DoGetWmsDepartmentList);
        }

        [Caption("获取部门详情")]
        public string GetWmsDepartmentDetail()
        {
            return Checked(DoGetWmsDepartmentDetail);
        }

        [Caption("新增部门")]
        public string AddWmsDepartment()
        {
            return Checked(DoAddWmsDepartment);
        }

        [Caption("修改部门")]
        public string UpdateWmsDepartment()
        {
            return Checked(DoUpdateWmsDepartment);
        }

        [Caption("删除部门")]
        public string DeleteWmsDepartment()
        {
            return Checked(DoDeleteWmsDepartment);
        }

        [Caption("获取部门下员工信息")]
        public string GetWmsDepartmentWithUser()
        {
            return Checked(DoGetWmsDepartmentWithUser);
        }

        ///////////////////////////////////////
        ////////           收货         ////////
        ///////////////////////////////////////
        [Caption("保存原料、成品到货通知单，documentNo为唯一数据，已存在不处理")]
        public string AddPurChaseOrder()
        {
            // The receiving, shipping, rework and material endpoints below build a warehouse
            // service for the factory in their handlers and return its message string.
            return Checked(DoAddPurChaseOrder);
        }

        [Caption("更新原料、成品到货通知单（明细行不存在新增；明细行存在数量增多的更新）")]
        public string UpdatePurChaseOrder()
        {
            return Checked(DoUpdatePurChaseOrder);
        }

        [Caption("删除原料、成品到货通知单，documentNo为唯一数据")]
        public string DeletePurChaseOrder()
        {
            return Checked(DoDeletePurChaseOrder);
        }

        ///////////////////////////////////////
        ////////          新增发货          ////////
        ///////////////////////////////////////
        [Caption("下发发货通知单")]
        public string AddDeliveryPlan()
        {
            return Checked(DoAddDeliveryPlan);
        }

        [Caption("更新发货通知单（明细行不存在新增；明细行存在未操作可更新，关联数据后不可更新）")]
        public string UpdateDeliveryPlan()
        {
            return Checked(DoUpdateDeliveryPlan);
        }

        [Caption("删除发货通知单")]
        public string DeleteDeliveryPlan()
        {
            return Checked(DoDeleteDeliveryPlan);
        }

        [Caption("更新发货通知单发货状态（ERP_status）")]
        public string UpdateDeliveryPlanErpStatus()
        {
            return Checked(DoUpdateDeliveryPlanErpStatus);
        }

        ///////////////////////////////////////
        ////////         新增返工        ////////
        ///////////////////////////////////////
        [Caption("成品返工领用出库")]
        public string AddReworkAccept()
        {
            return Checked(DoAddReworkAccept);
        }

        ///////////////////////////////////////
        ////////  原料发货（木材，电池片） ////////
        ///////////////////////////////////////
        [Caption("原料仓发货通知单")]
        public string AddMaterialDeliveryPlan()
        {
            return Checked(DoAddMaterialDeliveryPlan);
        }

        [Caption("原料仓发货通知单更新")]
        public string UpdateMaterialDeliveryPlan()
        {
            return Checked(DoUpdateMaterialDeliveryPlan);
        }

        [Caption("删除原料仓发货通知单")]
        public string DeleteMaterialDeliveryPlan()
        {
            return Checked(DoDeleteMaterialDeliveryPlan);
        }

        [Caption("保存委外用料清单数据，委外订单编号为唯一值，已存在不处理")]
        public string AddListOfOutsourcedMaterials()
        {
            return Checked(DoAddListOfOutsourcedMaterials);
        }


        [Caption("保存分布式调拨申请数据，单据编号为唯一值，已存在不处理")]
        public string AddDistributedAllocation()
        {
            return Checked(DoAddDistributedAllocation);
        }

        [Caption("保存分布式调拨申请数据，单据编号为唯一值，已存在不处理")]
        public string SyveLixAddDistributedAllocationCellWms()
        {
            return Checked(DoSyveLixAddDistributedAllocationCellWms);
        }

        /*****子批*****/
        [Caption("导入子批数据")]
        public void ImportSubBatch()
        {
            // The body is deserialized before the profile is checked, so a malformed body fails
            // even for a profile that would be rejected. The endpoint is not wrapped in Checked.
            var subBatchInfoFromOther = Json.DeserializeArray<SubBatchInfoFromOther>(Request.PostText, false);
            // The header value is URL-decoded, so non-ASCII profile names can be sent
            // percent-encoded; the query parameter is the fallback.
            var profile = global::Extensions.DecodeUrl(Request.Headers.GetValue("profile"));
            if (profile.IsEmpty())
                profile = global::Extensions.DecodeUrl(Request.Parameters.GetValue("profile", true));
            if (profile.IsEmpty())
            {
                Response.Error("请求头未包含有效profile");
                return;
            }
            // Only the two profile values listed here may import; any other profile gets an error
            // and nothing is written.
            if (profile == "sylerex" || profile == "泉为测试")
            {
                // The service is disposed once the import finishes, including when the import
                // throws.
                using (var service = new Wellalin.Service())
                {
                    service.ImportSubBatchInfo(subBatchInfoFromOther);
                }
            }
            else
            {
                Response.Error($"【{profile}】未开通此功能");
                return;
            }
        }

        [Caption("子批运输状态同步")]
        public void SubBatchTransportStatusSync()
        {
            // Same profile resolution and allow-list as ImportSubBatch, but the body holds one
            // status object instead of an array.
            var subBatchStatus = Json.DeserializeObject<SubBatchStatus>(Request.PostText);
            var profile = global::Extensions.DecodeUrl(Request.Headers.GetValue("profile"));
            if (profile.IsEmpty())
                profile = global::Extensions.DecodeUrl(Request.Parameters.GetValue("profile", true));
            if (profile.IsEmpty())
            {
                Response.Error("请求头未包含有效profile");
                return;
            }
            if (profile == "sylerex" || profile == "泉为测试")
            {
                using (var service = new Wellalin.Service())
                {
                    service.HandleSubBatchTransportStatus(subBatchStatus);
                }
            }
            else
            {
                Response.Error($"【{profile}】未开通此功能");
                return;
            }
        }

        // 以下是业务接口的具体实现。
        #region 业务实现

        // 获取系统配置参数。
        private void DoMesSystemVariables(App app)
        {
            // Authenticates a second time, since the public endpoint already ran Checked before
            // calling this handler.
            Checked(ReadMesSystemVariables);
        }

        // 获取系统配置参数。
        private void ReadMesSystemVariables(App app)
        {
            // Uses the profile field resolved in Init, unlike most handlers here that reread the
            // request parameter.
            var factory = poly.GetFactory(profile);
            if (factory == null) throw new Exception($"厂区【{profile}】不存在。");

            using (var mes = poly.MesDB(profile))
            {
                // The MES connection stays open only while the variables are read and serialized.
                if (mes == null) throw new Exception($"指定的厂区【{profile}】没有配置 MES 数据库。");
                // 返回参数列表。（使用 .camel() 将键格式化。）
                var variables = CollectionUtility.Map(new One.MesMain.Service(mes).SystemVariables(), x => new
                {
                    name = x.Name,
                    value = x.Value,
                });
                // Each variable is projected to a name/value pair and serialized with camel-cased
                // keys.
                Response.Data = Json.From((IList)variables, false, -1, false).Camel();
            }
        }

        // 获取认证信息。
        private void DoChecked(App app)
        {
            // Builds the same clock, checked and app payload as the local function in the Checked
            // endpoint.
            var result = new Json();
            result.SetProperty("clock", DateTime.Now.Lucid());
            if (app)
            {
                result.SetProperty("checked", true);
                result.SetProperty("app", Json.From(new { app = app.Name }));
            }
            else
            {
                result.SetProperty("checked", false);
            }
            Response.Data = result.Camel();
        }

        // 获取厂区列表。
        private void DoListFactory(App app)
        {
            // + 获取参数。
            var factories = poly.ListFactory();
            // Factories are sorted by alias before projection, so the output is ordered by alias.
            factories.Ascend(x => x.Alias);
            // Only Profile and Alias are exposed; no other factory details leave the server.
            var factoryList = factories.Select(x => new Open.Models.ListFactory.Factory
            {
                Profile = x.Profile,
                Alias = x.Alias
            }).ToArray();
            var factoryListContainer = new Open.Models.ListFactory.Response()
            { Factories = factoryList };
            Response.CamelSet(Json.From(factoryListContainer));
        }

        // 添加发货计划。
        private string DoVelvetorAddDeliveryPlan(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            // GetFactory's result evaluates to false for an unknown or missing profile, which is
            // reported as a message instead of an exception.
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // With the default notNull, Model puts a new empty plan in place of missing data.
            var m请求 = Model<Velvetor.DeliveryPlan>();
            if (m请求 == null)
            {
                return "请求中的 data 无效。";
            }

            // 添加记录。
            open.Velvetor.AddDeliveryPlan(m请求);

            // The saved plan, as modified by AddDeliveryPlan, is written back camel-cased.
            return Response.CamelSet(m请求);
        }

        //******删除发货计划******//
        // 删除发货计划。
        private string DoVelvetorDeleteDeliveryPlan(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            // The factory is kept so the plan's ownership can be checked against it below.
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
            {
                return "未指定有效的厂区。";
            }
            // 检查并获取发货计划。
            var plan = open.Velvetor.GetDeliveryPlan(Request.Parameter("key"), false);
            if (!plan)
            {
                return "未指定有效的发货计划。";
            }
            // A plan is deleted only if it belongs to the factory named in the request; a plan
            // from another factory is refused with a message.
            if (plan.Profile != factory.Profile)
            {
                return "指定的发货计划不属于当前厂区。";
            }

            // 删除发货计划。
            open.Velvetor.DeleteDeliveryPlan(plan);

            // Null signals success; every failure above returns a message instead.
            return null;
        }

        // 添加电池片库存。
        private string DoAddStockAndLocation(App app)
        {
            // The handlers that use the warehouse service all follow this order: validate the
            // factory, open its warehouse database, bind the request, then call the service inside
            // the using block.
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            // The warehouse service is built over the factory's warehouse database and disposed
            // when the handler returns.
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                // Object is used directly instead of Model, so no empty instance is put in place
                // of missing data.
                var req = Request.Data.Object<StockInfoRequest>();
                wms.AddStockAndLocation(req);
                return null;
            }
        }

        // 删除库位和暂存位
        private string DoDeleteStockOrLocation(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<StockDeleteInfo>();
                wms.DeleteStockOrLocation(req);
                return null;
            }
        }

        //////////////////////供应商
        private string DoGetWmsSupplierList(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // 不传也可查询
            // 获取供应商列表
            var result = open.GetWmsSupplierList();
            Response.SetData(result, true);
            return null;
        }

        private string DoDeleteWmsSupplier(App app)
        {
            // 检查请求参数。

            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // The open service's message string is returned as the handler result.
            var req = Request.Data.Object<DeleteWmsSupplierRequest>();
            return open.DeleteWmsSupplier(req);
        }

        private string DoGetWmsSupplierDetail(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // The detail lookup reuses the delete request model to carry the supplier identifier.
            var req = Request.Data.Object<DeleteWmsSupplierRequest>();
            var result = open.GetWmsSupplierDetail(req);
            Response.SetData(result, true);
            return null;
        }

        private string DoAddWmsSupplier(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<AddWmsSupplierRequest>();
            // add or update
            var result = open.AddOrUpdateWmsSupplier(availableParm);
            Response.SetData(result, true);
            return null;
        }

        private string DoUpdateWmsSupplier(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<AddWmsSupplierRequest>();
            // The update uses the same request model as the add endpoint.
            var result = open.UpdateWmsSupplier(availableParm);
            Response.SetData(result, true);
            return null;
        }

        ///////////////////////////////////////
        ////////            客户         ////////
        ///////////////////////////////////////

        private string DoGetWmsCustomerList(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // No filter is read; the whole customer list is returned.
            var result = open.GetWmsCustomerList();
            Response.SetData(result, true);
            return null;
        }

        private string DoAddWmsCustomer(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsAddorUpdateCustomerRequest>();
            var result = open.AddWmsCustomer(availableParm);
            Response.SetData(result, true);
            return null;
        }

        private string DoUpdateWmsCustomer(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsAddorUpdateCustomerRequest>();
            var result = open.UpdateWmsCustomer(availableParm);
            Response.SetData(result, true);
            return null;
        }

        private string DoGetWmsCustomerDetail(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsCustomerDetailRequest>();
            var result = open.GetWmsCustomerDetail(availableParm);
            Response.SetData(result, true);
            return null;
        }

        private string DoDeleteWmsCustomer(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // Deletion reuses the detail request model to identify the customer, and returns the
            // service's message.
            var availableParm = Request.Data.Object<WmsCustomerDetailRequest>();
            return open.DeleteWmsCustomer(availableParm);
        }

        ///////////////////////////////////////
        ////////            员工         ////////
        ///////////////////////////////////////
        private string DoGetWmsUserList(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // No filter is read; the whole employee list is returned.
            var result = open.GetWmsUserList();
            Response.SetData(result, true);
            return null;
        }

        private string DoGetWmsUserDetail(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsUserDetailRequset>();
            var result = open.GetWmsUserDetail(availableParm);
            Response.SetData(result, true);
            return null;
        }

        private string DoAddWmsUser(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsUserAddOrUpdateRequest>();
            // The profile parameter is passed on with the employee data; the detail and delete
            // handlers do not pass it.
            return open.AddWmsUser(availableParm, Request.Parameter("profile"));
        }

        private string DoUpdateWmsUser(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsUserAddOrUpdateRequest>();
            // Update passes the profile as well, matching the add handler.
            return open.UpdateWmsUser(availableParm, Request.Parameter("profile"));
        }

        private string DoDeleteWmsUser(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsUserDetailRequset>();
            // Deletion reuses the detail request model and returns the service's message.
            return open.DeleteWmsUser(availableParm);
        }

        ///////////////////////////////////////
        ////////            部门         ////////
        ///////////////////////////////////////
        private string DoGetWmsDepartmentList(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            // The parameterless overload returns all departments.
            var result = open.GetWmsDepartmentList();
            Response.SetData(result, true);
            return null;
        }

        private string DoGetWmsDepartmentDetail(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsdepartmentDetailRequest>();
            // The detail handler calls the GetWmsDepartmentList overload that takes the detail
            // request.
            var result = open.GetWmsDepartmentList(availableParm);
            Response.SetData(result, true);
            return null;
        }

        private string DoAddWmsDepartment(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsAddorUpdateDepartmentRequest>();
            // The profile parameter is passed when adding a department.
            var result = open.AddWmsDepartment(availableParm, Request.Parameter("profile"));
            Response.SetData(result, true);
            return null;
        }

        private string DoUpdateWmsDepartment(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsAddorUpdateDepartmentRequest>();
            var result = open.UpdateWmsDepartment(availableParm);
            Response.SetData(result, true);
            return null;
        }

        private string DoDeleteWmsDepartment(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }
            var availableParm = Request.Data.Object<WmsDeletedepartmentRequset>();
            // The service's message string is returned as the handler result.
            return open.DeleteWmsDepartment(availableParm);
        }

        private string DoGetWmsDepartmentWithUser(App app)
        {
            // 检查请求参数。
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return "此功能仅支持 POST 方法。";
            }
            if (!poly.GetFactory(Request.Parameter("profile")))
            {
                return "未指定有效的厂区。";
            }

            var availableParm = Request.Data.Object<WmsDeletedepartmentRequset>();
            // Reuses the delete request model to choose the department whose employees are
            // returned.
            var result = open.GetWmsDepartmentWithUser(availableParm);
            Response.SetData(result, true);
            return null;
        }

        ///////////////////////////////////////
        ////////         收货        ////////
        ///////////////////////////////////////
        private string DoAddPurChaseOrder(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<AddPurchaseOrderRequest>();
                // The warehouse service's message string is returned as the handler result.
                return wms.AddPurChaseOrder(req);
            }
        }

        private string DoUpdatePurChaseOrder(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                // data 参数必须按照官方定义的 Model 解析。
                var req = Request.Data.Object<AddPurchaseOrderRequest>();
                return wms.UpdatePurChaseOrder(req);
            }
        }

        private string DoDeletePurChaseOrder(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<DeletePurchaseOrderRequest>();
                // Deletion uses its own request model and returns the warehouse service's message.
                return wms.DeletePurChaseOrder(req);
            }
        }

        ///////////////////////////////////////
        ////////         新增发货        ////////
        ///////////////////////////////////////
        private string DoAddDeliveryPlan(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<Open.Models.DeliveryOrder.Request>();
                // Add and update share the same delivery-order request model.
                return wms.AddDeliveryPlan(req);
            }
        }

        private string DoUpdateDeliveryPlan(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<Open.Models.DeliveryOrder.Request>();
                return wms.UpdateDeliveryPlan(req);
            }
        }

        private string DoDeleteDeliveryPlan(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            // OrdNo N	string	出库单单号
            var ordNo = Request.Parameter("OrdNo");
            // An empty order number returns a message without opening the warehouse connection.
            if (ordNo == "")
            {
                return "未传递需要删除的通知单单号数据。";
            }
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                return wms.DeleteDeliveryPlan(ordNo);
            }
        }

        private string DoUpdateDeliveryPlanErpStatus(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            // OrdNo N	string	出库单单号
            var ordNo = Request.Parameter("OrdNo");
            if (ordNo == "")
            {
                return "未传递需要更新的通知单单号。";
            }
            // ERP_Status N	int	出库单 ERP 状态
            var status = Convert.ToInt32(Request.Parameter("ERP_Status"));
            if (status.IsNull())
            {
                return "未传递状态信息。";
            }
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<Open.Models.DeliveryOrder.Request>();
                // Only the order number and the status are sent to the warehouse service.
                return wms.UpdateDeliveryPlanErpStatus(ordNo, status);
            }
        }

        //***********新增返工***********//
        private string DoAddReworkAccept(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<Open.Models.ReworkAccept.Request>();
                // Rework issue binds its own request model and returns the warehouse service's
                // message.
                return wms.AddReworkAccept(req);
            }
        }

        private string DoAddMaterialDeliveryPlan(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<AddMaterialDeliveryPlanRequest>();
                return wms.AddMaterialDeliveryPlan(req);
            }
        }

        private string DoUpdateMaterialDeliveryPlan(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wms = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                // Update binds the same model as the add handler above.
                var req = Request.Data.Object<AddMaterialDeliveryPlanRequest>();
                return wms.UpdateMaterialDeliveryPlan(req);
            }
        }

        private string DoDeleteMaterialDeliveryPlan(App app)
        {
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            // As in the other delete handlers, an empty order number is refused before the
            // warehouse database is opened.
            var ordNo = Request.Parameter("OrdNo");
            if (ordNo == "")
            {
                return "未传递需要删除的通知单单号数据。";
            }
            using (var wmsAPi = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                return wmsAPi.DeleteMaterialDeliveryPlan(ordNo);
            }
        }

        // 保存委外用料清单
        private string DoAddListOfOutsourcedMaterials(App app)
        {
            var profile = Request.Parameter("profile");
            // A missing profile gets its own message, separate from an unknown profile below.
            if (profile.IsNull() || profile.IsEmpty())
            {
                return "厂区参数不能为空。";
            }
            var factory = poly.GetFactory(profile);
            if (!factory)
                return "未指定有效的厂区。";
            using (var wmsApi = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                // 先保存外用料清单
                var req = Request.Data.Object<AddListOfOutsourcedMaterials>();
                var result = wmsApi.AddListOfOutsourcedMaterials(req);
                // The saved result goes into the response data and null marks success.
                Response.SetData(result, true);
                return null;
            }
        }

        private string DoAddDistributedAllocation(App app)
        {
            // Same profile checks as the outsourced-materials handler, so an empty profile and an
            // unknown profile are reported differently.
            if (Request.Parameter("profile").IsNull() || Request.Parameter("profile").IsEmpty())
            {
                return "厂区参数不能为空。";
            }
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wmsApi = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<Open.Models.WmsDistributeAllocation.AddWmsDistributeAllocation>();
                var result = wmsApi.AddDistributedAllocation(req);
                Response.SetData(result, true);
                return null;
            }
        }

        private string DoSyveLixAddDistributedAllocationCellWms(App app)
        {
            if (Request.Parameter("profile").IsNull() || Request.Parameter("profile").IsEmpty())
            {
                return "厂区参数不能为空。";
            }
            var factory = poly.GetFactory(Request.Parameter("profile"));
            if (!factory)
                return "未指定有效的厂区。";
            using (var wmsApi = new WMS(factory, poly.WhDB(factory.Profile)))
            {
                var req = Request.Data.Object<Open.Models.WmsDistributeAllocation.AddWmsDistributeAllocation>();
                // This variant binds the same model as the previous handler but calls a different
                // warehouse method.
                var result = wmsApi.AddDistributedAllocationCellWms(req);
                Response.SetData(result, true);
                return null;
            }
        }
        #endregion
    }
}
