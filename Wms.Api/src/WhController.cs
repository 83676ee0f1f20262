/*
 * Base class for warehouse controllers. The base constructor is handed Init, which checks the
 * login when RequireOnline is true, reads the Profile, then creates a Poly service and a TService
 * built from it. It finally runs the optional extra initializer and returns that initializer's
 * result. Dispose releases both services before the base.
 */
using System;
using Apewer;
using Apewer.Web;
using One.MesGroup;
using One.MesGroup.Poly;

namespace One.Wms.Web
{
    public abstract class WhController<TService> : ControllerBase, IDisposable where TService : WhService, new()
    {
        private Func<bool> _initializer;

        protected string Profile { get; private set; }

        protected One.MesGroup.Poly.Service Poly { get; private set; }

        protected virtual bool RequireOnline { get { return true; } }

        protected TService Wh { get; private set; }

        public override void Dispose()
        {
            RuntimeUtility.Dispose(Poly, false);
            RuntimeUtility.Dispose(Wh, false);
            base.Dispose();
        }

        public WhController(Func<bool> initializer = null) : base(c => ((WhController<TService>)c).Init(), null)
        {
            _initializer = initializer;
        }

        private bool Init()
        {
            // Subclasses can override RequireOnline to return false to allow anonymous calls. The
            // Profile check below still applies in that case.
            if (RequireOnline && !Owner)
            {
                throw new UnauthorizedException("未登录。");
            }
            Profile = base.Profile;
            if (Profile.IsEmpty())
            {
                throw new UnauthorizedException("未获取到 Profile");
            }
            Poly = new One.MesGroup.Poly.Service();
            Wh = Extensions.NewWhService<TService>(Poly, Profile, Lang);
            // A null initializer counts as success, so only a supplied initializer can make Init
            // return false.
            return _initializer == null || _initializer();
        }
    }
}
