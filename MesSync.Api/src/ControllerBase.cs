/*
 * Base for the sync-tool controllers. InitController authenticates the caller by sync key and
 * token, then resolves the shared Service, the Sync record, its Factory and the profile name, and
 * throws on any failure. Derived controllers use these properties, bind POST bodies with Model,
 * and call the Mes, Rm and Wh helpers. Each helper checks the factory's database setting, creates
 * a per-call connection or service, passes it to a callback and disposes it afterwards. Dispose
 * releases the Service.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup;
using One.MesGroup.Poly;
using One.Wms;
using System;
using Network = Apewer.Network;

namespace One.MesSync
{
    /// <summary>
    /// The protected properties stay null until InitController succeeds, and Poly is released in
    /// Dispose.
    /// </summary>
    public abstract class ControllerBase : ApiController, IDisposable
    {

        #region Protected

        protected Sync Sync { get; private set; }

        protected Factory Factory { get; private set; }

        protected string Profile { get; private set; }

        protected Service Poly { get; private set; }

        #endregion


        public virtual void Dispose()
        {
            RuntimeUtility.Dispose(Poly, false);
        }

        /// <summary>
        /// Passes InitController to the ApiController base as a delegate, casting the controller
        /// argument back to this type.
        /// </summary>
        public ControllerBase() : base(c => ((ControllerBase)c).InitController())
        {
        }

        protected virtual bool InitController()
        {
            // Converts the working set from bytes to whole megabytes, e.g. 268435456 bytes logs
            // RAM=256MB.
            var workset = Environment.WorkingSet / 1024 / 1024;

            Logger.Write(GetType().Name, Request?.Url?.AbsolutePath, $"RAM={workset}MB");

            var key = Request.Parameter("sync-key").SafeKey();
            var token = Request.Parameter("sync-token").SafeKey();

            // Credentials come from the query parameters first. The ticket is used only when both
            // parameters are empty and it splits into exactly two parts on "|", e.g. "abc|def"
            // gives key abc and token def. Headers then fill whichever value is still empty.
            if (key.IsEmpty() && token.IsEmpty() && Request.Ticket.NotEmpty())
            {
                var parts = Request.Ticket.Split("|");
                if (parts.Length == 2)
                {
                    key = parts[0].SafeKey();
                    token = parts[1].SafeKey();
                }
            }

            if (key.IsEmpty()) { key = Request.Headers["sync-key"].SafeKey(); }
            if (token.IsEmpty()) { token = Request.Headers["sync-token"].SafeKey(); }

            if (key.IsEmpty()) { throw new Exception("未指定同步工具。"); }
            if (token.IsEmpty()) { throw new Exception("未指定令牌。"); }

            Poly = new Service();
            Sync = Poly.GetSync(key);
            // The token comparison ignores case, and an unknown key or a wrong token gives the
            // same message.
            if (!Sync || Sync.Token.Lower() != token.Lower()) { throw new Exception("同步工具标识和令牌的组合不存在。"); }

            Factory = Poly.GetFactoryByKey(Sync.Factory);
            if (Factory == null) { throw new Exception("同步工具所属厂区无效。"); }
            Profile = Factory.Profile;
            if (Profile.IsEmpty()) { throw new Exception("同步工具所属厂区的配置文件名称无效。"); }

            return true;
        }

        protected T[] Model<T>() where T : class, new()
        {
            return Model<T>(null);
        }

        protected T[] Model<T>(string property) where T : class, new()
        {

            // Non-POST requests return null. A JSON object becomes a one-element array, or an
            // empty array if it cannot be read as T. A JSON array is converted element by element,
            // and anything else returns null.
            if (Request.Method != Network.HttpMethod.Post) { return null; }

            var body = Request.Data;
            // A property name narrows binding to that member of the body.
            if (property.NotEmpty()) { body = body.GetProperty(property); }
            if (body)
            {
                if (body.IsObject)
                {
                    var item = body.Object<T>(true, "_");
                    if (item == null) { return new T[] { }; }
                    return new T[] { item };
                }
                else if (body.IsArray)
                {
                    return body.Array<T>(true, "_");
                }
            }
            return null;
        }


        #region *.

        /// <summary>
        /// 执行 MES 聚合插座。
        /// </summary>
        /// <param name="action">插座动作。</param>
        /// <returns>任何无效是返回非 <c>null</c>。</returns>
        protected string Mes(Func<MesFactory.Service, string> action)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            if (Poly == null) { return "聚合服务无效。"; }
            if (Factory == null) { return "厂区无效。"; }
            if (Factory.PolyDB.IsEmpty()) { return "未配置厂区的 MES 聚合库。"; }

            var poly = Poly.GetSource(Factory.PolyDB);
            if (!poly) { return "聚合库无效。"; }
            // The connection lives only for the callback, so the MesFactory.Service handed to
            // action must not be kept after it returns.
            using (var db = poly.Connect())
            {
                var serv = new MesFactory.Service(db);
                return action(serv);
            }
        }

        protected string Rm(Func<RmService, string> action)
        {
            return Rm<RmService>(action);
        }

        protected string Rm<TService>(Func<TService, string> action) where TService : RmService, new()
        {
            // Unlike Mes and Wh, a missing callback yields a message rather than an exception.
            if (action == null) { return "未提供回调方法。"; }

            if (Factory == null) { return "厂区无效。"; }
            if (Factory.RmDB.IsEmpty()) { return "未配置厂区的原料仓数据库。"; }

            // The source is fetched only to confirm it is valid; the service itself is built from
            // Poly and Profile.
            var db = Poly.GetSource(Factory.RmDB);
            if (!db) { return "原料仓数据库无效。"; }

            var service = Wms.Extensions.NewRmService<TService>(Poly, Profile);
            // The finally block disposes the service even when the callback throws.
            try { return action(service); }
            finally { service?.Dispose(); }
        }

        protected string Wh(Func<WhService, string> action)
        {
            return Wh<WhService>(action);
        }

        protected string Wh<TService>(Func<TService, string> action) where TService : WhService, new()
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            if (Factory == null) { return "厂区无效。"; }
            if (Factory.WhDB.IsEmpty()) { return "未配置厂区的成品仓数据库。"; }

            // The service also receives a language instance obtained from the request.
            var service = Wms.Extensions.NewWhService<TService>(Poly, Profile, OneLanguage.GetInstance(Request));
            try { return action(service); }
            finally { service?.Dispose(); }
        }

        #endregion

    }

}
