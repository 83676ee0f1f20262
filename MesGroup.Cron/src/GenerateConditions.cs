/*
 * This is the base for the condition-generating cron jobs. Poly opens a Service, and PerPoly,
 * PerWh and PerMES each walk its factories through PerSource, picking a different source key.
 * PerSource opens one connection per distinct source and hands it, with the factory, to the
 * caller's callback. The Fetch overloads run SQL on such a client, log failures through Logger and
 * return filled objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;

namespace One.MesGroup.Cron
{
    public abstract class 生成查询条件
    {
        protected Service Poly()
        {
            return new Service();
        }

        protected void PerPoly(Service poly, Action<Factory, IDbClient> polyHandler)
        {
            PerSource(poly, polyHandler, factory => factory.PolyDB);
        }

        protected void PerWh(Service poly, Action<Factory, IDbClient> whHandler)
        {
            PerSource(poly, whHandler, factory => factory.WhDB);
        }

        protected void PerMES(Service poly, Action<Factory, IDbClient> whHandler)
        {
            PerSource(poly, whHandler, factory => factory.MesDB);
        }

        /// <summary>
        /// Sources are de-duplicated by GetHashCode, so factories that share a database trigger the
        /// handler once, for whichever factory ListFactory returns first. Each connection is
        /// disposed as soon as its handler returns.
        /// </summary>
        private void PerSource(Service poly, Action<Factory, IDbClient> handler, Func<Factory, string> getSourceKey)
        {
            // A null handler returns quietly before the other arguments are checked, so a null
            // poly is not reported in that case.
            if (handler == null) return;
            if (poly == null) throw new ArgumentNullException("poly");
            if (getSourceKey == null) throw new ArgumentNullException("getSourceKey");
            var summaryHashes = new List<int>();
            foreach (Factory factory in poly.ListFactory())
            {
                string sourceKey = getSourceKey(factory);
                Source source = poly.GetSource(sourceKey);
                if (source == null) continue;
                int summaryHash = source.GetHashCode();
                if (summaryHashes.Contains(summaryHash)) continue;
                using (var db = source.Connect()) handler(factory, db);
                // The hash is recorded only after the handler returns; if the handler throws, the
                // exception leaves the loop and no later factory is visited.
                summaryHashes.Add(source.GetHashCode());
            }
        }

        #region 从数据库获取。

        /// <summary>
        /// Appends to the caller's list rather than returning a new one. On a failed query it logs
        /// and leaves the list unchanged. On an empty result nothing is called. Otherwise each runs
        /// on every item before the items are added.
        /// </summary>
        protected void Fetch<T>(IDbClient dao, string sql, List<T> list, Action<T> each = null) where T : class, new()
        {
            using (var query = dao.Query(sql, null))
            {
                if (!query.Success)
                {
                    Logger.Write("<" + GetType().Name + ">", "<" + typeof(T).Name + ">", "SqlException", query.Message, sql);
                    return;
                }
                T[] items = query.Fill<T>();
                if (items.IsEmpty()) return; // 没有数据，跳过。
                if (each != null) foreach (T item in items) each(item);
                list.AddRange(items);
            }
        }

        /// <summary>从 SQL 查询，并返回填充结果。</summary>
        /// <remarks>
        /// <para>如果查询失败，将返回空数组。</para>
        /// </remarks>
        protected T[] Fetch<T>(IDbClient dao, string sql) where T : class, new()
        {
            using (var query = dao.Query(sql, null))
            {
                if (!query.Success)
                {
                    Logger.Write("<" + GetType().Name + ">", "<" + typeof(T).Name + ">", "SqlException", query.Message, sql);
                    return new T[0];
                }
                return query.Fill<T>();
            }
        }

        #endregion
    }
}
