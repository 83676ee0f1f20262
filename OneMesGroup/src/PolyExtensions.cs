/*
 * Adds two helpers on Factory arrays. Select filters factories by key or profile. Tree reorders
 * factories depth first, so each parent is directly followed by its subtree. Both return a new
 * array and give an empty array for null input instead of throwing.
 */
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
            // For example, with keys ("a") and factories [Key b with Profile a, Key a], both are
            // kept, in their original order. A factory matching on both Key and Profile still
            // appears once.
            return factories.Where(x => keys.Contains(x.Key) || keys.Contains(x.Profile)).ToArray();
        }

        /// <summary>按上下级排列厂区：每个厂区之后是其下级（ParentKey 为其主键）；没有上级或上级不在其中的厂区在顶层。</summary>
        public static Factory[] Tree(this Factory[] factories)
        {
            if (factories == null) return new Factory[0];
            var tree = new System.Collections.Generic.List<Factory>(factories.Length);
            void Add(Factory factory)
            {
                tree.Add(factory);
                // Children are found by rescanning the whole array for every node, so the cost
                // grows with the square of the count. The x != factory test stops a factory that
                // names itself as parent from recursing forever. If two factories share a Key,
                // their common children are added under each of them.
                foreach (var child in factories.Where(x => x != factory && x.ParentKey == factory.Key)) Add(child);
            }
            // A root is any factory whose ParentKey equals no other factory's Key, for example a
            // null ParentKey when no other Key is null. Factories in a parent cycle such as A→B→A
            // are not roots and no root reaches them, so they are left out of the result.
            foreach (var root in factories.Where(x => !factories.Any(p => p != x && p.Key == x.ParentKey))) Add(root);
            return tree.ToArray();
        }

    }

}
