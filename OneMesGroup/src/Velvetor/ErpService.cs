using System;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Velvetor.Models;
using One.MesMain;
using One.Wms;

namespace One.MesGroup.Velvetor
{
    /// <summary>
    /// 与 ERP 对接服务。
    /// </summary>
    public sealed partial class ErpService : IDisposable
    {
        /// <summary>
        /// 此项服务会产生影响。
        /// </summary>
        public static bool Required { get { return OneProgram.ProfileName == "telvofen" || OneProgram.ProfileName == "丽瀑测试"; } }

        /// <summary></summary>
        private Poly.Service Poly;

        /// <summary></summary>
        private IDbClient MesDB;

        /// <summary></summary>
        private IDbClient WhDB;

        /// <summary>
        /// 当前操作的厂区或企业。
        /// </summary>
        private Poly.Factory Factory;

        /// <summary>
        /// ERP 接口客户端。
        /// </summary>
        private ErpClient Client;

        /// <summary>
        /// Only the "telvofen" profile gets a client; under any other profile Client stays null and
        /// every ERP call below fails when it reaches Client.Post.
        /// </summary>
        private void InitProperties()
        {
            if (OneProgram.ProfileName == "telvofen")
            {
                Client = new ErpClient(OneProgram.Settings("velvetor-erp-url") ?? "http://192.168.1.234/ERPAPI", 180000);
            }
        }

        /// <summary>
        /// Picks the single factory whose profile contains "telvofen". Zero or several matches
        /// throw rather than guess, so a plant with two such factories must use a constructor that
        /// takes the factory.
        /// </summary>
        private ErpService()
        {
            Poly = new Poly.Service();
            var factories = Poly.ListFactory();
            if (factories.Length < 1)
            {
                throw new Exception("当前聚合服务中没有任何厂区。");
            }
            var lucy = CollectionUtility.FindAll(factories, (x) => x.Profile.Contains("telvofen"));
            if (lucy.Length < 1)
            {
                throw new Exception("当前聚合服务中没有丽瀑厂区。");
            }
            else if (lucy.Length > 1)
            {
                throw new Exception("当前聚合服务中有多个丽瀑厂区，无法自动选择，需要在构造函数中指定。");
            }
            var factory = lucy.First();
            Factory = factory;
            MesDB = Poly.MesDB(Factory.Profile);
            WhDB = Poly.WhDB(Factory.Profile);
            InitProperties();
        }

        /// <summary></summary>
        public OneLanguage Lang { get; private set; }

        /// <summary>
        /// 初始化 <see cref="ErpService"/> 类的新实例。
        /// </summary>
        /// <param name="factory">厂区 / 工厂。</param>
        /// <param name="lang">语言。</param>
        public ErpService(Poly.Factory factory, OneLanguage lang)
        {
            // Lang is set only by this constructor; the other two leave it null, so
            // CreateTransferInSV's error messages need an instance built here.
            if (factory == null) throw new ArgumentNullException("factory");
            Poly = new Poly.Service();
            Factory = factory;
            MesDB = Poly.MesDB(Factory.Profile);
            WhDB = Poly.WhDB(Factory.Profile);
            Lang = lang;
            InitProperties();
        }

        /// <summary>
        /// 初始化 <see cref="ErpService"/> 类的新实例。
        /// </summary>
        /// <param name="poly">聚合服务。</param>
        /// <param name="factory">厂区 / 工厂。</param>
        /// <param name="whDB">仓储数据库的连接客户端。</param>
        public ErpService(Poly.Service poly, Poly.Factory factory, IDbClient whDB)
        {
            // The caller owns poly and whDB here. MesDB is not set, so CreatRecedeIssueDocSV
            // cannot run on an instance built this way.
            if (poly == null) throw new ArgumentNullException("poly");
            if (factory == null) throw new ArgumentNullException("factory");
            if (whDB == null) throw new ArgumentNullException("whDB");
            Poly = poly;
            Factory = factory;
            WhDB = whDB;
            InitProperties();
        }

        /// <summary></summary>
        public void Dispose()
        {
            // Disposes only Poly. A Poly passed in by the caller is disposed here too.
            RuntimeUtility.Dispose(Poly, false);
        }
    }
}
