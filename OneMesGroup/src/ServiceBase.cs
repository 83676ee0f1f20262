/*
 * Gives a service a single data accessor, Dao, and exposes the accessor's common operations on the
 * service itself. Most methods forward their arguments to Dao unchanged; the list Insert returns
 * only the Message of Dao's result. Source also reads through Dao. Disposing the service disposes
 * Dao.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    /// <summary>
    /// 集团服务基类：持有一个数据访问实例 <see cref="Dao"/>，并转发其常用成员。
    /// </summary>
    /// <typeparam name="TAccessor">数据访问类型。</typeparam>
    public class ServiceBase<TAccessor> : IDisposable where TAccessor : AccessorBase, new()
    {

        /// <summary>数据访问。</summary>
        public TAccessor Dao { get; private set; }

        /// <summary>数据库连接。</summary>
        public IDbClient Source => Dao.Source;

        /// <summary>提示文本所用的语言，未指定时使用中文。</summary>
        public OneLanguage Lang { get; set; } = new OneLanguage(null);

        /// <summary>以默认连接（mes_group）创建数据访问。</summary>
        public ServiceBase() : this(new TAccessor()) { }

        /// <summary>使用指定的数据访问。</summary>
        public ServiceBase(TAccessor dao)
        {
            // The parameterless constructor supplies new TAccessor(), so only an explicit null
            // argument reaches this check. Dao is only set here, so it is never null afterwards,
            // which Source and Dispose rely on.
            if (dao is null) throw new ArgumentNullException(nameof(dao));
            Dao = dao;
        }

        /// <summary>
        /// Disposes the accessor the service holds, including one passed in from outside. An
        /// accessor shared with other code must not be used after the service is disposed.
        /// </summary>
        public virtual void Dispose() => Dao.Dispose();

        /// <summary>获取记录类型的表名。</summary>
        public static string Table<T>() => AccessorBase.Table<T>();

        /// <summary>在事务中执行，func 返回错误信息时回滚。</summary>
        public string InTransaction(Func<string> func) => Dao.InTransaction(func);

        /// <summary>
        /// flag defaults to 1, the value the MenuAccessor queries treat as the normal state (_flag
        /// = 1); Delete's summary marks deleted records with 2.
        /// </summary>
        public T Get<T>(string key, long flag = 1) where T : class, IRecord, new() => Dao.Get<T>(key, flag);

        /// <summary>列出正常状态的全部记录。</summary>
        public T[] List<T>() where T : class, IRecord, new() => Dao.List<T>();

        /// <summary>插入记录，返回错误信息。</summary>
        public string Insert<T>(T record, bool resetKey = false) => Dao.Insert(record, resetKey);

        /// <summary>逐条插入记录，返回第一条失败的错误信息。</summary>
        public string Insert<T>(List<T> list) where T : IRecord => Dao.Insert(list).Message;

        /// <summary>更新记录，返回错误信息。</summary>
        public string Update<T>(T record) where T : IRecord => Dao.Update(record);

        /// <summary>删除记录（标记为 2），返回错误信息。</summary>
        public string Delete<T>(string key) => Dao.Delete<T>(key);

    }

}
