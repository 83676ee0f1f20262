/*
 * Base class for the WMS services. It holds a shared database client, profile and Poly value, and
 * wraps the client's query, execute and record calls so that most failures surface as
 * SqlException. Child creates derived services that reuse these three values, so every service in
 * a chain talks to the same client. Deletion is soft: Delete and SetFlag only rewrite the _flag
 * and _updated columns of the row matched by _key.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    public class WmsService : IDisposable
    {
        public String Profile { get; internal set; }

        public Service Poly { get; internal set; }

        public IDbClient Source { get; internal set; }

        public WmsService()
        {
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Children share this Source reference, so disposing any of them passes the same client to
        /// RuntimeUtility.Dispose.
        /// </summary>
        public virtual void Dispose()
        {
            RuntimeUtility.Dispose(Source);
        }

        /// <summary>
        /// Values are copied before Init so an overriding Init can already use Source, Profile and
        /// Poly.
        /// </summary>
        public virtual TService Child<TService>() where TService : WmsService, new()
        {
            TService service = new TService();
            service.Source = Source;
            service.Profile = Profile;
            service.Poly = Poly;
            service.Init();
            return service;
        }

        /// <summary>
        /// Returns the result unchecked; the caller must test Success and dispose it.
        /// </summary>
        protected virtual IQuery Query(String sql)
        {
            return Source.Query(sql, null);
        }

        protected virtual TRecord[] Query<TRecord>(String sql) where TRecord : class, new()
        {
            using (IQuery query = Source.Query(sql, null))
            {
                if (!query.Success) throw new SqlException(query.Message);
                return SourceUtility.Fill<TRecord>(query);
            }
        }

        /// <summary>
        /// With isUpdate, a statement that succeeds but touches no row still throws. Returns null
        /// on success.
        /// </summary>
        protected virtual String Execute(String sql, Boolean isUpdate = false)
        {
            IExecute execute = Source.Execute(sql, null);
            if (!execute.Success) throw new SqlException(execute.Message);
            if (isUpdate && execute.Rows < 1) throw new SqlException("未更新记录。");
            return null;
        }

        /// <summary>
        /// Falls back to notFound when TRecord has no table attribute, and throws TypeLoadException
        /// only if no fallback is given.
        /// </summary>
        public static String Table<TRecord>(Func<String> notFound = null) where TRecord : class, new()
        {
            Type type = typeof(TRecord);
            TableAttribute tabAtt = TableAttribute.Parse(type, true, false);
            if (tabAtt is not null) return tabAtt.Name;
            if (notFound is not null) return notFound.Invoke();
            throw new TypeLoadException("类型 " + type.Name + " 没有表名。");
        }

        public virtual TRecord[] List<TRecord>(Int64 flag = 1) where TRecord : class, IRecord, new()
        {
            return Source.List<TRecord>(flag);
        }

        public virtual TRecord Get<TRecord>(String key) where TRecord : class, IRecord, new()
        {
            return Source.Get<TRecord>(key, 1);
        }

        public virtual TRecord[] Get<TRecord>(String[] keys) where TRecord : class, IRecord, new()
        {
            return OneExtensions.Get<TRecord>(Source, keys, 1);
        }

        /// <summary>
        /// The client's error string becomes a SqlException; null is returned on success.
        /// </summary>
        public virtual String Insert<TRecord>(TRecord record, Boolean adjust = true) where TRecord : class, new()
        {
            String error = Source.Insert(record, null, adjust);
            if (error.NotEmpty()) throw new SqlException(error);
            return null;
        }

        public virtual String Update<TRecord>(TRecord record, Boolean adjust = true) where TRecord : class, IRecord, new()
        {
            String error = Source.Update(record, null, adjust);
            if (error.NotEmpty()) throw new SqlException(error);
            return null;
        }

        /// <summary>
        /// Soft delete: the row is kept and its _flag is set to 2.
        /// </summary>
        public virtual String Delete<TRecord>(String key) where TRecord : class, IRecord, new()
        {
            return SetFlag<TRecord>(key, 2);
        }

        /// <summary>
        /// An invalid key or a model without a table returns a message, but a failed statement or
        /// zero matching rows throws through Execute.
        /// </summary>
        public virtual String SetFlag<TRecord>(String key, Int64 flag) where TRecord : class, IRecord, new()
        {
            String safeKey = key.SafeKey(255);
            if (safeKey.IsEmpty()) return "主键无效。";
            TableAttribute tabAtt = TableAttribute.Parse<TRecord>(true);
            if (tabAtt is null) return "数据模型未关联表名。";
            String table = tabAtt.Name;
            Int64 updated = DateTime.Now.Stamp();
            // Example: table t, flag 2 and key abc give update t set _updated = <stamp>, _flag = 2
            // where _key = 'abc'.
            String sql = String.Format("update {0} set _updated = {1}, _flag = {2} where _key = '{3}'", table, updated, flag, safeKey);
            return Execute(sql, true);
        }
    }
}
