/*
 * Builds a data dictionary by scanning assemblies for types that parse as table structures and
 * grouping the resulting tables under the requested store names; JSON and Markdown renderings of
 * the result are also offered. Generate first creates one empty store per distinct non-empty name
 * and fills those stores during the scan. Only afterwards does it trim and order fields and
 * tables, so the ordering keys see the trimmed names.
 */
using System.Linq;
using Apewer;
using Apewer.Source;
using System;
using System.Reflection;

namespace One.SoldeVel.Server.DataDictionary
{
    /// <summary>
    /// 数据字典服务。
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// 生成数据字典。
        /// </summary>
        /// <param name="assemblies">指定的项目集合以获取源码数据表。</param>
        /// <param name="stores">指定的数据库名称集合。</param>
        public static Dictionary Generate(Assembly[] assemblies, string[] stores)
        {
            assemblies = assemblies.Distinct().ToArray();
            if (assemblies.IsEmpty()) throw new ArgumentNullException(nameof(assemblies), "没有指定要搜索的程序集。");

            // Empty names are dropped after de-duplication, and if none remain the call throws
            // before any assembly is scanned.
            stores = TextUtility.Distinct(stores);
            stores = stores.Where(x => x.NotEmpty()).ToArray();
            if (stores.IsEmpty()) throw new ArgumentNullException(nameof(stores), "没有指定要搜索的库名。");

            var dictionary = new Dictionary();
            // Store names are lowercased here, and each table's store name is lowercased at
            // lookup, so matching ignores case.
            dictionary.Stores = stores.Select(x => new Store
            {
                StoreName = x.Lower(),
                Tables = new Table[] { }
            }).ToArray();

            foreach (var assembly in assemblies)
            {
                foreach (var type in RuntimeUtility.GetTypes(assembly, true))
                {
                    var structure = TableStructure.Parse(type, true, false);
                    if (structure == null) continue;
                    var storeLower = structure.Table.Store.Lower();
                    // A table whose store was not requested is skipped; no new store is added for
                    // it.
                    if (!CollectionUtility.In(storeLower, stores.Select(x => x.Lower()).ToArray())) continue;
                    var store = CollectionUtility.Find(dictionary.Stores, x => x.StoreName == storeLower);
                    if (store == null) continue;
                    var newTable = new Table(structure);
                    store.Tables = store.Tables.Push(newTable);
                }
            }

            foreach (var store in dictionary.Stores)
            {
                foreach (var table in store.Tables)
                {
                    foreach (var x in table.Fields) x.Trim();
                    table.Fields.Ascend(x => x.FieldName);
                    // Table.Trim strips leading underscores from the table name before the
                    // store-level ordering below reads TableName.
                    table.Trim();
                }
                store.Tables.Ascend(x => x.TableName);
            }

            return dictionary;
        }

        /// <summary>
        /// 将数据字典转换为 Json。
        /// </summary>
        public static Json ToJson(Dictionary dictionary)
        {
            // A null dictionary gives null, not an empty Json.
            if (dictionary == null) return null;
            var json = Json.From(dictionary, false, -1, true);
            json.Camel();
            return json;
        }

        /// <summary>
        /// 将数据字典转换为 Markdown。
        /// </summary>
        /// <param name="dictionary">数据字典。</param>
        /// <returns>Markdown 格式的数据字典。</returns>
        public static string ToMarkdown(Dictionary dictionary)
        {
            if (dictionary == null) return "";
            return dictionary.ToMarkdown();
        }
    }
}
