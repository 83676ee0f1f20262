/*
 * Base class for warehouse services. It holds a mes_group AccessorBase, exposes that accessor's
 * connection, carries a language for messages and passes transactions through to it. The
 * parameterless constructor creates its own accessor. Either way, Dispose disposes the accessor,
 * so an accessor passed in belongs to this service from then on and must not be used after the
 * service is disposed.
 */
using Apewer.Source;
using System;

namespace One.MesGroup
{

    /// <summary>
    /// 仓库服务基类：持有 mes_group 的数据访问 <see cref="Dao"/> 与提示文本所用的语言。
    /// </summary>
    public class ServiceBase : IDisposable
    {

        /// <summary>数据访问（mes_group）。</summary>
        public AccessorBase Dao { get; private set; }

        /// <summary>数据库连接。</summary>
        public IDbClient Source => Dao.Source;

        /// <summary>提示文本所用的语言，未指定时使用中文。</summary>
        public OneLanguage Lang { get; set; } = new OneLanguage(null);

        /// <summary>连接 mes_group。</summary>
        public ServiceBase() : this(new AccessorBase()) { }

        /// <summary>使用指定的数据访问。</summary>
        public ServiceBase(AccessorBase dao)
        {
            if (dao is null) throw new ArgumentNullException(nameof(dao));
            Dao = dao;
        }

        public void Dispose() => Dao.Dispose();

        /// <summary>在事务中执行，func 返回错误信息时回滚。</summary>
        public string InTransaction(Func<string> func) => Dao.InTransaction(func);

    }

}
