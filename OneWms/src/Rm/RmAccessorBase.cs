using Apewer;
using Apewer.Source;
using System;

namespace One.Wms
{
    /// <summary>
    /// Base of the raw-material accessors. Given a profile alone it connects to that factory's
    /// raw-material database (RmDB); RmProfile is the profile written to and matched in rm_profile.
    /// </summary>
    public class RmAccessorBase : WmsAccessorBase, IDisposable
    {
        public string RmProfile { get; private set; }

        public RmAccessorBase(string profile, OneLanguage lang) : this(profile, Connect(profile), lang)
        {
            _owned = true;
        }

        readonly bool _owned;

        /// <summary>Closes the connection this accessor opened itself.</summary>
        public new void Dispose()
        {
            if (_owned) Source?.Dispose();
            base.Dispose();
        }

        public RmAccessorBase(string profile, IDbClient source, OneLanguage lang) : base(source, lang)
        {
            RmProfile = profile;
        }

        /// <summary>在事务中执行，action 抛出异常时回滚。</summary>
        public void InTransaction(Action action) => InTransaction<string>(() => { action(); return null; });

        static IDbClient Connect(string profile)
        {
            if (profile.IsEmpty()) throw new ArgumentNullException(nameof(profile));
            using (var poly = new MesGroup.Poly.Service())
            {
                var source = poly.RmDB(profile);
                if (source == null) throw new ArgumentException("厂区【" + profile + "】未配置原料仓数据库。");
                return source;
            }
        }
    }
}
