/*
 * Adds lookups to the shared service base: suppliers, factories and customers through
 * MesGroup.Business.Service, and stock audit saving through MesGroup.Account.Service, each built
 * fresh on Dao.Source per call. Derived services key the supplier list by Id to replace stored
 * supplier Ids with names.
 */
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class ServiceBase : MesGroup.ServiceBase
    {
        public ServiceBase()
        {
        }

        public ServiceBase(AccessorBase accessor) : base(accessor)
        {
        }

        protected List<RmSuppliers> GetSuppliersList()
        {
            return Extensions.ToRmSuppliers(new MesGroup.Business.Service(Dao.Source).ListSupplier(true, true)).ToList();
        }

       

        public List<Factory> GetFactoriesList()
        {
            return new MesGroup.Business.Service(Dao.Source).ListFactory().ToList();
        }

        public List<Customer> GetCustomerAll()
        {
            return new MesGroup.Business.Service(Dao.Source).GetCustomerAll().ToList();

        }

        protected string SaveStockRole(StockAudit stock)
        {
            return new MesGroup.Account.Service(Dao.Source).SaveStockAudit(stock);
        }
    }
}
