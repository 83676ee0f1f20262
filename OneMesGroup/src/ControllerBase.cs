/*
 * Serves as the base for API controllers: it finds the calling user once per controller instance
 * and runs callbacks only after login, admin or permission checks, mostly reporting failure as a
 * returned message string. The constructor hands the base class an initializer that sets Lang from
 * the request on each call before running any supplied initializer, and it forwards the default
 * action in the same way. Owner depends on ClientIP, which takes the ali-cdn-real-ip header first,
 * then the last non-empty entry of x-forwarded-for, then the connection address. ClientIP, Owner,
 * Key and Profile are each worked out once and then kept in fields. Model<T> fills a new object
 * from a POST body or from request parameters.
 */
using System;
using System.Reflection;
using Apewer;
using Apewer.Web;

using One;
using One.MesGroup.Account;

namespace One.MesGroup
{
    /// <summary>
    /// 此类用于编写 API。
    /// </summary>
    public abstract class ControllerBase : ApiController, IDisposable
    {

        #region

        /// <summary>
        /// The guard methods below both write these messages to the response and return them, so
        /// callers can compare a result against them.
        /// </summary>
        public const string NotOnline = "未登录。";

        public const string Refused = "拒绝访问。";

        public const string InvalidCallback = "回调方法无效";

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Opens an Account.Service only for the length of the callback, and the using block
        /// disposes it even if the callback throws. A null callback returns a message and opens no
        /// service.
        /// </summary>
        protected string UseAccount(Func<One.MesGroup.Account.Service, string> func)
        {
            if (func == null) return "回调函数无效。";
            using (var service = new Account.Service())
            {
                return func.Invoke(service);
            }
        }

        #endregion

        #region Login

        /// <summary>
        /// Wrapping the user in Class&lt;User&gt; lets a null lookup result be cached as well, so
        /// GetOwner runs at most once per controller instance even when nobody is logged in.
        /// </summary>
        private Class<User> _owner = null;

        /// <summary>
        /// Holds the cached ClientIP; null means it has not been computed yet.
        /// </summary>
        private string _clientip = null;

        /// <summary>
        /// 获取或设置票据。
        /// </summary>
        public Ticket Ticket { get; set; }


        /// <summary>
        /// 获得所有者，一般表示当前用户。
        /// </summary>
        protected User Owner
        {
            get
            {
                if (_owner == null)
                {
                    var user = Account.Controller.GetOwner(this, ClientIP);
                    _owner = new Class<User>(user);
                }
                return _owner.Value;
            }
        }

        #endregion


        /// <summary>
        /// Throws if nobody is logged in or if no factory matches profile. The owner's stock role
        /// is queried only when that factory's StockAudit equals 1; any other value returns the
        /// literal string "false".
        /// </summary>
        protected string OperationStockList(string profile)
        {
            if(!Owner)
                throw new UnauthorizedException(Lang.First(320138, NotOnline));
            var factory = new  Poly.Accessor().GetFactory(profile);
            if (!factory)
            {
                throw new Exception(Lang.First(320139, "厂区【{0}】不存在。", profile));
            }
            if (factory.StockAudit == 1)
            {
                return new Poly.Accessor().StockRole(profile,Owner.Key);
            }
            else
            {
                return "false";
            }
        }
       

        /// <summary>
        /// Returns null when the owner exists and has a non-empty key. Otherwise it sets response
        /// status 401 with the NotOnline message and returns NotOnline.
        /// </summary>
        protected string CheckOnline()
        {
            var owner = Owner;
            if (owner == null || owner.Key.IsEmpty())
            {
                Response.Status = "401";
                Response.Message = NotOnline;
                return NotOnline;
            }
            return null;
        }

        /// <summary>
        /// Calls Require with no permission, so any logged-in user passes.
        /// </summary>
        protected string Online(Func<User, string> func, bool outputError = false)
        {
            return Require(null, func, outputError);
        }

        protected string Online(Action<User> action, bool outputError = false)
        {
            return Require(null, action, outputError);
        }

        /// <summary>
        /// Checks run in this order: callback, login, admin flag; each failure is written through
        /// Response.Error and also returned. A non-empty string from the callback is treated as an
        /// error as well, while null or empty means success. Unlike Require, an owner with an empty
        /// key is not rejected here.
        /// </summary>
        protected string Admin(Func<User, string> func)
        {
            if (func == null)
            {
                Response.Error(InvalidCallback);
                return InvalidCallback;
            }
            var owner = Owner;
            if (owner == null)
            {
                Response.Error(NotOnline);
                return NotOnline;
            }
            if (owner.NotAdmin)
            {
                Response.Error(Refused);
                return Refused;
            }
            var result = func.Invoke(owner);
            if (result.NotEmpty()) Response.Error(result);
            return result;
        }

        /// <summary>
        /// Makes the same checks as the Func overload but does not look at what the callback does.
        /// </summary>
        protected void Admin(Action<User> action)
        {
            if (action == null)
            {
                Response.Error(InvalidCallback);
                return;
            }
            var owner = Owner;
            if (owner == null)
            {
                Response.Error(NotOnline);
                return;
            }
            if (owner.NotAdmin)
            {
                Response.Error(Refused);
                return;
            }
            action.Invoke(owner);
        }

        /// <summary>
        /// Users whose Admin equals 1 skip every permission check and no account service is opened.
        /// For other users: holding AccountAdmin passes any permission, a null permission needs
        /// only login, and otherwise the named permission must be held. Errors go to the response
        /// only when outputError is true; the message is returned either way.
        /// </summary>
        protected string Require(Permission permission, Func<User, string> func, bool outputError = false)
        {
            if (func == null)
            {
                if (outputError) Response.Error("需要用于执行的方法。");
                return "需要用于执行的方法。";
            }
            var owner = Owner;
            if (owner == null || owner.Key.IsEmpty())
            {
                var error = "需要登录。";
                if (outputError) Response.Error(error);
                return error;
            }
            if (owner.Admin == 1) return func.Invoke(owner);
            var result = UseAccount(account =>
            {
                // For example, a user with AccountAdmin who asks for some other permission is let
                // through here without checking that permission. A request for AccountAdmin itself
                // falls to the normal check below.
                if (permission != null && !ReferenceEquals(permission, Permission.AccountAdmin) && account.HasPermission(owner, Permission.AccountAdmin))
                {
                    return func.Invoke(owner);
                }
                else if (permission != null && !account.HasPermission(owner, permission))
                {
                    var error = $"需要 {permission.Caption} 权限。";
                    if (outputError) Response.Error(error);
                    return error;
                }
                else
                {
                    return func.Invoke(owner);
                }
            });
            return result;
        }

        /// <summary>
        /// Wraps the Action as a Func that returns null, so success comes back as null. Unlike the
        /// Func overload, outputError defaults to true here.
        /// </summary>
        protected string Require(Permission permission, Action<User> action, bool outputError = true)
        {
            if (action == null)
            {
                if (outputError) Response.Error("需要用于执行的方法。");
                return "需要用于执行的方法。";
            }
            var result = Require(permission, owner =>
            {
                action.Invoke(owner);
                return null;
            }, outputError);
            return result;
        }

        /// <summary>
        /// Has no initializer or default action, yet each request still gets Lang set.
        /// </summary>
        public ControllerBase() : this(null, null) { }

        Func<ApiController, bool> _init;
        Action<ApiController> _default;

        /// <summary>
        /// Base-constructor arguments cannot use this, so the lambdas cast their argument back to
        /// ControllerBase and read _init and _default when called, after this constructor's body
        /// has assigned them. InitCulture runs first so the initializer can use Lang. With no
        /// initializer the lambda returns true.
        /// </summary>
        public ControllerBase(Func<ApiController, bool> initializer, Action<ApiController> @default = null) : base(c =>
        {
            var controller = c as ControllerBase;
            controller.InitCulture();
            if (controller._init == null) return true;
            return controller._init.Invoke(controller);
        }, c =>
        {
            var controller = c as ControllerBase;
            controller._default?.Invoke(controller);
        })
        {
            _init = initializer;
            _default = @default;
        }

        #region Parameters

        protected string GetParameter(params string[] names)
        {
            return ApiUtility.Parameter(Request, true, names);
        }

        #endregion

        #region 互联网配置

        /// <summary>
        /// Trims the client IP and compares it with each entry. Entries that are not IP literals
        /// are resolved first and count only if they resolve to an IP. Returns false for a non-IP
        /// client, a null list or no match.
        /// </summary>
        private static bool FromTrusted(string clientIP, params string[] addresses)
        {
            var ip = ApiUtility.TrimIP(clientIP);
            if (!NetworkUtility.IsIP(ip)) return false;
            if (addresses == null) return false;
            foreach (var address in addresses)
            {
                if (NetworkUtility.IsIP(address))
                {
                    if (address == ip) return true;
                }
                else
                {
                    var resolved = NetworkUtility.Resolve(address);
                    if (NetworkUtility.IsIP(resolved) && resolved == ip) return true;
                }
            }
            return false;
        }

        protected virtual string ClientIP
        {
            get
            {
                if (_clientip != null) return _clientip;
                var ip = Request.IP;
                var headers = Request.Headers;
                // When this CDN header is non-empty it wins over x-forwarded-for and the
                // connection address.
                var ali_cdn = headers.GetValue("ali-cdn-real-ip").ToTrim(false);
                if (ali_cdn.NotEmpty())
                {
                    _clientip = ali_cdn;
                    return ali_cdn;
                }
                var fwd = headers.GetValue("x-forwarded-for").ToTrim(false);
                if (fwd.NotEmpty())
                {
                    // Splits on commas and spaces and keeps the last non-empty token, so "a, b"
                    // yields "b".
                    var values = fwd.Split(new[] { ',', ' ' });
                    string fwdip = null;
                    foreach (var value in values)
                    {
                        if (value.NotEmpty()) fwdip = value;
                    }
                    if (fwdip.NotEmpty())
                    {
                        _clientip = fwdip;
                        return fwdip;
                    }
                }
                // Falls back to the connection address, which is cached like the header values.
                _clientip = ip;
                return ip;
            }
        }

        #endregion

        #region 返回的属性

        private Class<string> _key = null;
        /// <summary>
        /// Reads the "key" parameter through SafeKey(255) and caches the result, null included,
        /// through the Class wrapper.
        /// </summary>
        protected virtual string Key
        {
            get
            {
                if (_key != null) return _key.Value;
                var currents = Request.Parameter("key").SafeKey(255);
                _key = new Class<string>(currents);
                return currents;
            }
        }

        private Class<string> _profile = null;
        /// <summary>
        /// Tries the request parameter first, then "profile" in the JSON POST body when there is
        /// one, and caches the result.
        /// </summary>
        protected virtual string Profile
        {
            get
            {
                if (_profile != null) return _profile.Value;
                var profile = Request.Parameter("profile");
                if (profile.IsEmpty() && Request.PostJson) profile = Request.PostJson["profile"];
                _profile = new Class<string>(profile);
                return profile;
            }
        }
        #endregion


        #region 辅助
        /// <summary>
        /// Returns null when there is no request, or for a POST with no data; a POST body is turned
        /// into the object by Request.Data.Object&lt;T&gt;. For other methods, each public instance
        /// property is set from the parameter with the same name. Strings are copied as they are,
        /// the listed numeric types go through the matching NumberUtility conversion, and
        /// properties of any other type keep their defaults.
        /// </summary>
        protected T Model<T>() where T : class, new()
        {
            if (Request == null) return null;
            if (Request.Method == Apewer.Network.HttpMethod.POST)
            {
                if (!Request.Data) return null;
                return Request.Data.Object<T>(true, "_", true);
            }
            else
            {
                var type = typeof(T);
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty);
                var result = new T();
                foreach (var property in properties)
                {
                    var name = property.Name;
                    var vType = property.PropertyType;
                    var setMethod = property.GetSetMethod();
                    var getParam = Request.Parameters.GetValue(name, true);
                    if (vType.Equals(typeof(string)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { getParam });
                    }
                    else if (vType.Equals(typeof(int)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.Int32(getParam) });
                    }
                    else if (vType.Equals(typeof(long)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.Int64(getParam) });
                    }
                    else if (vType.Equals(typeof(float)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.Float(getParam) });
                    }
                    else if (vType.Equals(typeof(double)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.Double(getParam) });
                    }
                    else if (vType.Equals(typeof(byte)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.Byte(getParam) });
                    }
                    else if (vType.Equals(typeof(sbyte)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.SByte(getParam) });
                    }
                    else if (vType.Equals(typeof(short)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.Int16(getParam) });
                    }
                    else if (vType.Equals(typeof(ushort)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.UInt16(getParam) });
                    }
                    else if (vType.Equals(typeof(uint)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.UInt32(getParam) });
                    }
                    else if (vType.Equals(typeof(ulong)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.UInt64(getParam) });
                    }
                    else if (vType.Equals(typeof(decimal)))
                    {
                        RuntimeUtility.Invoke(setMethod, result, new object[] { NumberUtility.Decimal(getParam) });
                    }
                }
                return result;
            }

        }
        #endregion



        /// <summary>
        /// 获得进行本次访问的本地线程的语言环境（只读）。
        /// </summary>
        public OneLanguage Lang { get; private set; }
        /// <summary>
        /// The base initializer lambda calls this on every request, so Lang always matches the
        /// current request.
        /// </summary>
        private void InitCulture()
        {
            Lang = OneLanguage.GetInstance(Request);
        }
    }

}
