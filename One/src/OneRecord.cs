/*
 * Base class for data models. It adds a search of loaded assemblies for concrete, non-generic
 * classes whose Table attribute names one of the requested stores. The search first loads the
 * assemblies referenced by those already loaded, then checks the types of every non-dynamic
 * assembly.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace One
{
    /// <summary>数据模型的基类。</summary>
    [Serializable]
    public abstract class OneRecord : Record
    {
        /// <summary>在已加载的程序集中，查找 Table 特性指定了这些数据源的数据模型。</summary>
        /// <param name="stores">数据源的名称。</param>
        public static Type[] EnumModels(params string[] stores)
        {
            var models = new List<Type>();
            // Null or empty stores return an empty array without loading or scanning anything.
            if (stores == null || stores.Length < 1) return models.ToArray();
            // 程序集在首次使用其类型时才加载，先加载已加载程序集所引用的程序集，使它们的数据模型也被找到。
            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loaded.IsDynamic) continue;
                foreach (var name in loaded.GetReferencedAssemblies())
                {
                    // Load failures are swallowed so that one unresolvable reference does not stop
                    // the search.
                    try { Assembly.Load(name); } catch { }
                }
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic) continue;
                foreach (var type in RuntimeUtility.GetTypes(assembly, false))
                {
                    if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters) continue;
                    var table = type.GetCustomAttribute<TableAttribute>(false);
                    if (table == null || table.Store.IsEmpty()) continue;
                    // Store names are compared exactly with Array.IndexOf, so the comparison is
                    // case-sensitive.
                    if (Array.IndexOf(stores, table.Store) > -1) models.Add(type);
                }
            }
            return models.ToArray();
        }
    }
}
