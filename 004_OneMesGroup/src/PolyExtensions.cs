using One.MesGroup.Poly;
using System.Linq;

namespace One.MesGroup
{

    /// <summary>聚合配置的扩展方法。</summary>
    public static class PolyExtensions
    {

        /// <summary>选出主键或聚合标记在 keys 中的厂区，保持 factories 中的顺序。</summary>
        public static Factory[] Select(this Factory[] factories, params string[] keys)
        {
            if (factories == null || keys == null) return new Factory[0];
            return factories.Where(x => keys.Contains(x.Key) || keys.Contains(x.Profile)).ToArray();
        }

    }

}
