/*
 * Wraps a database client and hands out Poly and Business services over the same Source, a new
 * instance on each property read.
 */
using Apewer.Source;

namespace One.MesGroup.Oa
{

    /// <summary>OA 对接服务：列出记录，并转到聚合服务与业务服务。</summary>
    public class Service : ServiceBase<AccessorBase>
    {

        public Service() { }

        public Service(IDbClient source) : base(new AccessorBase(source)) { }

        public Poly.Service Poly => new Poly.Service(Source);

        public Business.Service Business => new Business.Service(Source);

    }

}
