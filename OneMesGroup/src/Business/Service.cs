/*
 * Business operations over the MES group data: suppliers with their companies, WMS customers and
 * their "Customer" option rows, departments, materials and material types, outsourced EL/IV
 * results, container shipment lookups and email contacts. Most methods reach storage through the
 * inherited Dao and follow the same pattern. They load the existing record, validate it, change
 * the objects in memory, then run the writes inside Dao.InTransaction. That call returns a string
 * which callers treat as error text: non-blank either means failure and is thrown, or is handed
 * back to the caller. GetContainer and DeleteMaterialCode also open each factory's own warehouse
 * or material database through Poly.Service. The email contact methods open a separate accessor on
 * "mes_report" for each call.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Open.Models.WmsCustomer;
using One.MesGroup.Open.Models.WmsDepart;
using One.MesGroup.Open.Models.WmsSupplier;
using One.MesGroup.Option;
using One.MesGroup.Poly;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using One.MesGroup.Account;
using One.MesGroup;
using One.MesReport;
using Apewer.Process;
using System.Data.Common;

namespace One.MesGroup.Business
{
    /// <summary>
    /// Dao, Source and List&lt;T&gt; are not declared in this class, so they come from
    /// ServiceBase&lt;Accessor&gt;. Calls made on Dao therefore run against the Accessor handed to
    /// the base constructor.
    /// </summary>
    public class Service : ServiceBase<Accessor>
    {
        public Service() { }
        /// <summary>
        /// Wraps the given client in a new Accessor for the base class, so Dao and Source here and
        /// the Account service below share that one client.
        /// </summary>
        public Service(IDbClient source) : base(new Accessor(source)) { }

        /// <summary>
        /// Builds a new Account.Service over the same Source on every access, so nothing is cached
        /// between calls; GetWmsDepartmentWithUser goes through it to fetch department members.
        /// </summary>
        public Account.Service Account { get { return new Account.Service(Source); } }

        /// <summary>
        /// 获取公司列表。
        /// </summary>
        public Company[] ListCompany() { return List<Company>(); }

        /// <summary>
        /// 获取供应商列表。
        /// </summary>
        public Supplier[] ListSupplier(bool onlyEnabled = false, bool withCompany = true)
        {
            // The full supplier list is loaded first and filtered in memory; with onlyEnabled
            // false, disabled suppliers are returned too.
            var list = List<Supplier>();
            if (onlyEnabled)
                list = list.Where(x => x.Enabled).ToArray();
            // The length check skips the company query when no supplier is left. Companies are
            // loaded once into a dictionary keyed by Key and attached by CompanyKey. A supplier
            // with an empty or unmatched CompanyKey keeps whatever Company it already had.
            // Duplicate company Keys would make ToDictionary throw.
            if (list.Length > 0 && withCompany)
            {
                var companies = List<Company>().ToDictionary(x => x.Key);
                foreach (var item in list)
                    if (!item.CompanyKey.IsEmpty() && companies.TryGetValue(item.CompanyKey, out var tmp))
                        item.Company = tmp;              
            } 
            return list;
        }

        /// <summary>
        /// 获取供应商列表。
        /// </summary>
        public Supplier[] ListSupplierByCode(string code, bool withCompany = true)
        {
            // The result array has zero or one element: empty when no supplier has this code,
            // otherwise the single match.
            var list = new List<Supplier>();
            var supplier = Dao.GetWmsSupplierByCode(code);
            // A found supplier is always returned; withCompany only controls attaching its
            // company.
            if (supplier)
            {
                if (withCompany)
                    supplier.Company = Dao.Get<Company>(supplier.CompanyKey);
                list.Add(supplier);              
            } 
            return list.ToArray();
        }

        /// <summary>
        /// 获取工厂列表。
        /// </summary>
        public Factory[] ListFactory() { return List<Factory>(); }

        /// <summary>
        /// 获取供应商。
        /// </summary>
        public Supplier GetSupplier(string key, bool withCompany = true)
        {
            // The lookup result is returned even when it fails the boolean test on the next line;
            // only the company attachment is skipped in that case.
            var supplier = Dao.Get<Supplier>(key);
            if (supplier && withCompany)
                supplier.Company = Dao.Get<Company>(supplier.CompanyKey);
            return supplier;
        }

        /// <summary>
        /// 修改供应商状态。
        /// </summary>
        public string SetSupplierStatus(string key, bool enabled) { return Dao.SetSupplierStatus(key, enabled ? 1 : 0); }

        /// <summary>
        /// 修改供应商状态。
        /// </summary>
        public string SetSupplierStatus(string key, long status) { return Dao.SetSupplierStatus(key, status); }

        /// <summary>
        /// 获取WMS供应商列表。
        /// </summary>
        public List<WmsSupplierResponse> GetWmsSupplierList(string key = "", string code = "") => Dao.GetWmsSupplierList(key, code);

        /// <summary>
        /// 删除WMS供应商。
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public string DeleteWmsSupplier(DeleteWmsSupplierRequest request)
        {
            // The supplier is found by the request's code, and its CompanyKey locates the company
            // row. Both deletes then run in one InTransaction call, whose error text is returned
            // rather than thrown.
            var supplierInfo = Dao.GetWmsSupplierByCode(request.Code);
            if(supplierInfo == null)
                throw new Exception("供应商不存在或已删除");
            var companyInfo = Dao.Get<Company>(supplierInfo.CompanyKey);
            return Dao.InTransaction(() => 
            {
                Dao.Delete<Supplier>(supplierInfo.Key);
                // A missing company is tolerated: only the supplier row is deleted then.
                if(companyInfo != null)
                    Dao.Delete<Company>(companyInfo.Key);
                return null;
            });
        }

        /// <summary>
        /// 查询供应商
        /// </summary>
        public Supplier GetWmsSupplierByCode(string code) => Dao.GetWmsSupplierByCode(code);

        /// <summary>
        /// 检查供应商Code是否存在
        /// </summary>
        public bool CheckSupplierCodeIsExist(string code, string key = "") => Dao.CheckSupplierCodeIsExist(code, key);

        /// <summary>
        /// 新增供应商信息。
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public WmsSupplierResponse AddWmsSupplier (AddWmsSupplierRequest request)
        {
            // Phone and Contact stay empty strings in the response, because nothing below sets
            // them. Address and OaId are overwritten from the request.
            var response = new WmsSupplierResponse() { Address = "", OaId = "", Phone = "", Contact = ""};
            Company cInfo = new Company{
                Flag = 1L,
                Code = request.Code,
                Name = request.Name,
                Address = request.Address,
                OAId = request.OAId
            };
            // The supplier links to the company through cInfo.Key, which is read before either row
            // is inserted. For the link to hold, the company's Key must already be set when the
            // object is built.
            Supplier sInfo = new Supplier{
                Flag = 1L,
                CompanyKey = cInfo.Key,
                Status = request.Status,
                Country = request.Country,
                Region = request.Region
            };
            // The response carries the supplier's key, not the company's, so later calls keyed by
            // supplier can use it directly.
            response.Key = sInfo.Key;
            // The response normalizes status to 1 or 0, while the stored row keeps request.Status
            // as sent. For example, Status 5 is saved as 5 but reported as 0.
            response.Status = request.Status == 1 ? 1 : 0;
            response.Code = cInfo.Code;
            response.Name = cInfo.Name;
            response.Country = sInfo.Country;
            response.Region = sInfo.Region;
            response.Address = cInfo.Address;
            response.OaId = cInfo.OAId;
            // The company is inserted before the supplier inside one transaction. A non-blank
            // result is raised as an exception, so callers only receive a response when both
            // inserts reported no error.
            var exception = Dao.InTransaction(() => {
                Dao.Insert<Company>(cInfo);
                Dao.Insert<Supplier>(sInfo);
                return null;
            });
            if (!string.IsNullOrWhiteSpace(exception))
                throw new Exception(exception);
            return response;
        }

        /// <summary>
        /// 修改供应商信息。
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public WmsSupplierResponse UpdateWmsSupplier (AddWmsSupplierRequest request)
        {
            // The existing supplier is found by the request code. Both this check and the code
            // check below throw before any row is touched.
            var oldSupplier = GetWmsSupplierByCode(request.Code);
            if(!oldSupplier) throw new Exception("供应商不存在或已删除");
            if(CheckSupplierCodeIsExist(request.Code, oldSupplier.CompanyKey)) 
                throw new Exception("指定的 Code 已经存在，无法再次添加。");
            var response = new WmsSupplierResponse() { Address = "", OaId = "", Phone = "", Contact = ""};
            // A supplier whose company row is missing also aborts before any change is written.
            var cInfo = Dao.Get<Company>(oldSupplier.CompanyKey);
            if(cInfo == null) throw new Exception("记录查找失败");
            // As in AddWmsSupplier, the key in the response is the supplier's, and the status is
            // reported as 1 or 0.
            response.Key = oldSupplier.Key;
            response.Status = request.Status == 1 ? 1 : 0;
            response.Code = request.Code;
            response.Name = request.Name;
            response.Address = request.Address;
            response.OaId = request.OAId;
            // Unlike Country and Region, the company's Code, Name, Address and OAId take the
            // request values unconditionally, empty ones included.
            cInfo.Code = request.Code;
            cInfo.Name = request.Name;
            cInfo.Address = request.Address;
            cInfo.OAId = request.OAId;
            // Status is always replaced with the raw request value, so a request status of 3 is
            // stored as 3 even though the response reports 0.
            oldSupplier.Status = request.Status;
            // Country and Region are replaced only when the request supplies a non-empty value;
            // otherwise the response echoes the stored one. For example, Country "" with "CN"
            // stored leaves "CN" in both the row and the response.
            if(request.Country.NotEmpty())
            {
                oldSupplier.Country = request.Country;
                response.Country = request.Country;
            }
            else response.Country = oldSupplier.Country;
            if(request.Region.NotEmpty())
            {
                oldSupplier.Region = request.Region;
                response.Region = request.Region;
            }
            else response.Region = oldSupplier.Region;
            // The company and supplier updates share one InTransaction call, company first.
            // Non-blank error text is thrown, so the response is only returned when both updates
            // reported no error.
            var exception = Dao.InTransaction(() => {
                Dao.Update<Company>(cInfo);
                Dao.Update<Supplier>(oldSupplier);
                return null;
            });
            if (!string.IsNullOrWhiteSpace(exception))
                throw new Exception(exception);
            return response;
        }

        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <returns></returns>
        public Customer GetCustomerByNccPk(string code) => Dao.GetCustomerByNccPk(code);

        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <returns></returns>
        public Customer[] GetCustomerAll() => Dao.GetCustomer();

        /// <summary>
        /// 获取NCC供应商信息
        /// </summary>
        /// <param name="nccPk"></param>
        /// <returns></returns>
        public OASupplier GetSupplierByNccPk(string nccPk) => Dao.GetSupplierByNccPk(nccPk);

        /// <summary>
        /// 获取销售订单
        /// </summary>
        /// <returns></returns>
        public One.MesGroup.SaleOrder GetSaleOrderByOrder(string saleorder) => Dao.GetSaleOrderByOrder(saleorder);

        /// <summary>
        /// 获取用户
        /// </summary>
        /// <returns></returns>
        public One.MesGroup.Account.User GetUserById(string id) => Dao.GetUserById(id);

        /// <summary>
        /// 新增WMS客户
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Customer AddWmsCustomer(WmsAddorUpdateCustomerRequest request)
        {
            // The code check runs with an empty key; if Dao reports the code as already used, the
            // method throws before anything is written.
            var rInfo = new Customer();
            if(Dao.CheckCustomerCodeIsExist(request.Code, ""))
                throw new Exception("指定Code已存在，无法新增");
            rInfo.Code = request.Code;
            rInfo.Name = request.Name;
            rInfo.Country = request.Country;
            rInfo.Region = request.Region;
            // Status is stored through ToString(), so a request status of 1 is saved as "1".
            rInfo.Status = request.Status.ToString();
            rInfo.oa_id = request.OAId;
            // Looks in memory for an option with Flag 1, GroupCode "Customer" and the same code,
            // among the rows returned by Query<OptionSource>(1L).
            var optionInfo = Dao.Query<OptionSource>(1L).Where(x=> x.Flag == 1L && x.Code == request.Code && x.GroupCode == "Customer")?.FirstOrDefault();
            var exception = Dao.InTransaction(() => {
                Dao.Insert<Customer>(rInfo, true);
                // The option row is created only when no matching one exists, in the same
                // transaction as the customer insert. Repeated adds for one code therefore do not
                // pile up option rows.
                if(optionInfo.IsNull()){
                    OptionSource op = new OptionSource();
                    op.Code = request.Code;
                    op.Description = request.Name;
                    op.GroupCode = "Customer";
                    op.Enabled = 1;
                    Dao.Insert<OptionSource>(op, true);
                }
                return null;
            });
            if (!string.IsNullOrWhiteSpace(exception))
                throw new Exception(exception);
            return rInfo;      
        }

        /// <summary>
        /// 修改WMS客户
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Customer UpdateWmsCustomer(WmsAddorUpdateCustomerRequest request)
        {
            var rInfo = new Customer();
            // Loads every customer and takes the first whose Code equals the request's, so the
            // record to update is matched by code, not by key.
            var oldData = Dao.GetCustomer().ToList().Where(x => x.Code == request.Code).FirstOrDefault();
            if(!oldData) throw new Exception("客户不存在或已删除");
            // Unlike the add path, the existing customer's key is passed to the code check as its
            // second argument.
            if(Dao.CheckCustomerCodeIsExist(request.Code, oldData.Key))
                throw new Exception("指定Code已存在，无法修改");
            oldData.Code = request.Code;
            oldData.Name = request.Name;
            oldData.Country = request.Country;
            oldData.Region = request.Region;
            oldData.Status = request.Status.ToString();
            oldData.oa_id = request.OAId;
            // An existing matching option only gets its description refreshed from the new name.
            // Unlike AddWmsCustomer, no option is created when none matches.
            var optionInfo = Dao.Query<OptionSource>(1L).Where(x=> x.Flag == 1L && x.Code == request.Code && x.GroupCode == "Customer")?.FirstOrDefault();
            // rInfo becomes the same object as oldData, so the returned customer carries every
            // change made above.
            rInfo = oldData;
            var exception = Dao.InTransaction(() => {
                Dao.Update<Customer>(oldData);
                if(optionInfo.NotNull()){
                    optionInfo.Description = request.Name;
                    optionInfo.GroupCode = "Customer";
                    Dao.Update<OptionSource>(optionInfo);
                }
                return null;
            });
            if (!string.IsNullOrWhiteSpace(exception))
                throw new Exception(exception);
            return rInfo;   
        }

        /// <summary>
        /// 删除WMS客户
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string DeleteWmsCustomer(string code)
        {
            // The code argument serves both as the NCC primary key for the customer lookup and as
            // the option Code in the filter below.
            var customerInfo = Dao.GetCustomerByNccPk(code);
            if(customerInfo == null)
                throw new Exception("客户不存在或已删除");
            var optionInfo = Dao.Query<OptionSource>(1L).Where(x=> x.Flag == 1L && x.Code == code && x.GroupCode == "Customer");
            return Dao.InTransaction(() => {
                Dao.Delete<Customer>(customerInfo.Key);
                // Only the first matching option is deleted. The whole operation returns the
                // transaction's error text instead of throwing it.
                if(optionInfo != null && optionInfo.Any())
                    Dao.Delete<OptionSource>(optionInfo.First().Key);
                return null;
            });
        }

        /// <summary>
        /// 获取合同信息
        /// </summary>
        /// <param name="ContractNo"></param>
        /// <returns></returns>
        public One.MesGroup.Contract GetContractByContractNo(string ContractNo) => Dao.GetContractByContractNo(ContractNo);

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="OrdNo"></param>
        /// <returns></returns>
        public One.MesGroup.Account.OADeliveryOrd GetDeliveryOrdByOrdNo(string OrdNo) => Dao.GetDeliveryOrdByOrdNo(OrdNo);

        /// <summary>
        /// 获取单条发货订单记录
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public One.MesGroup.Account.OADeliveryOrd GetDeliveryOrdByKey(string Key) => Dao.GetDeliveryOrdByKey(Key);

        /// <summary>
        /// 获取单条原料销售记录
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public One.MesGroup.Account.OAMaterialSale GetMaterialSaleByKey(string Key) => Dao.GetMaterialSaleByKey(Key);

        /// <summary>
        /// 获取指定时间之前待出货的list
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<One.MesGroup.Account.OADeliveryOrd> GetDeliveryOrdByAddress(string profile, long temp, int number) => Dao.GetDeliveryOrdByAddress(profile, temp, number);

        /// <summary>
        /// Like the other one-line members here, this passes its arguments straight to the matching
        /// Dao method and returns its result unchanged.
        /// </summary>
        public List<NoticeOfArrival> GetNoticeOfArrival(string profile, long temp, int number) => Dao.GetNoticeOfArrival(profile, temp, number);

        public List<NoticeOfArrival> GetNoticeOfArrival2(string key, string documentNo) => Dao.GetNoticeOfArrival2(key, documentNo);

        /// <summary>
        /// 获取指定编号订单的list
        /// </summary>
        /// <param name="ordNo"></param>
        /// <returns></returns>
        public List<One.MesGroup.Account.OADeliveryOrdDetail> GetDeliveryOrdDetailByOrdNo(string ordNo) => Dao.GetDeliveryOrdDetailByOrdNo(ordNo);

        /// <summary>
        /// 获取指定时间之前待出货详情的list
        /// </summary>
        /// <param name="contract_party_branch"></param>
        /// <returns></returns>
        public List<One.MesGroup.Account.OADeliveryOrdDetail> GetDeliveryOrdDetailByAddress(string contract_party_branch, long temp, int number) => Dao.GetDeliveryOrdDetailByAddress(contract_party_branch, temp, number);
        
        /// <summary>
        /// 获取指定时间之前待出货详情的list
        /// </summary>
        /// <param name="contract_party_branch"></param>
        /// <returns></returns>
        public List<One.MesGroup.Account.OAMaterialSaleDetail> GetMaterialSaleDetailByAddress(string contract_party_branch, long temp, int number) => Dao.GetMaterialSaleDetailByAddress(contract_party_branch, temp, number);

        public List<NoticeOfArrivalDetail> GetNoticeOfArrivalDetail(string key, long temp, int number) => Dao.GetNoticeOfArrivalDetail(key, temp, number);

        /// <summary>
        /// 获取指定时间之前待出货详情的list
        /// </summary>
        /// <param name="contract_party_branch"></param>
        /// <returns></returns>
        public List<One.MesGroup.Account.OAMaterialSaleDetail> GetOaMaterialSaleDetail(string contract_party_branch, long temp, int number) => Dao.GetOaMaterialSaleDetail(contract_party_branch, temp, number);

        public List<Account.OAMaterialSale> GetOaMaterialSale(string keys) => Dao.GetOaMaterialSale(keys);
    

        public List<NoticeOfArrivalDetail> GetNoticeOfArrivalDetail2(string contract_party_branch, long temp, int number) => Dao.GetNoticeOfArrivalDetail2(contract_party_branch, temp, number);

        /// <summary>
        /// 获取指定时间之前未发货的IQC的list
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<IQC> GetIQC(string profile, long temp, int number) => Dao.GetIQC(profile, temp, number);

        public List<BoxIQC> GetBOXIQC(string profile, long temp, int number) => Dao.GetBOXIQC(profile, temp, number);
        
        /// <summary>
        /// 获取集装箱的出货信息
        /// </summary>
        /// <param name="containerNo"></param>
        /// <returns></returns>
        public Json GetContainer(string containerNo)
        {
            // An empty container number returns null at once, without opening any factory
            // database.
            if(containerNo.IsEmpty()) return null;
            // Factories are scanned in list order, each through its own warehouse connection that
            // is disposed after use. The first factory whose wh_container holds this code produces
            // the result.
            using(var polyAccessor = new One.MesGroup.Poly.Service()){
                var factories = polyAccessor.ListFactory();
                foreach (var factory in factories.ToList())
                {
                    using (var whDb = polyAccessor.GetSource(factory.WhDB).Connect())
                    {
                        // The first query reads the transport header: sender, plate, driver and
                        // creator. Because of the left join, a container without transport still
                        // yields a row with empty transport fields. Only the first row is used
                        // later.
                        var sql2 = @$"select a.code as container,g.sender_name,g._created as created,g.auto_plate,g.driver_name,g.driver_phone,a.creator_key
                                      from wh_container a
                                      left join wh_transport g
                                      on g.container_key = a._key
                                        
                                      where a.Code = '{SourceUtility.Escape(containerNo)}'";
                        var list2 = whDb.Query<ContainerDeliverData>(sql2)?.ToList();
                        // A factory with no matching container row is skipped, and the loop moves
                        // on to the next factory's database.
                        if(list2.Count() == 0) continue;
                        // The operator id in the result is resolved from the first row's
                        // creator_key through a separate Account.Service instance.
                        var user = new Account.Service().GetUser(list2[0].creator_key);
                        // The second query groups by order, bill, contract, material and power,
                        // and counts the serial numbers on the container's pallets as qty. The
                        // escaped container number is inlined into both statements.
                        var sql = @$"select a.code as container,f.delivery_type,f.ord_no,b.customer,b.bill_no,b.power,b.contract_no,b.material_code materialCode,
                                      --ass.materialCode,
                                      b.discrip_tionOf_goods as materialDesc
                                      --,COUNT(ass.materialCode) as qty
                                      ,count(ass.serial_nbr) as qty
                                      from wh_container a
                                      left join wh_delivery_batch b
                                      on a.batch_key = b._key
                                      left join wh_delivery_batch_detail c
                                      on c.batch_key = b._key
                                      left join wh_combine d
                                      on d.container_key = a._key
                                      left join wh_pack_pallets e
                                      on e.combine_key = d._key and e.pallet_nbr = c.pallet_nbr
                                      left join wh_assembly_status ass
                                      on ass.pallet_nbr = e.pallet_nbr
                                      left join wh_delivery_ord f
                                      on f._key = b.ord_key
                                      where a.Code = '{SourceUtility.Escape(containerNo)}'
                                      group by a.code,f.delivery_type,f.ord_no,b.customer,b.bill_no,b.contract_no,b.material_code,
                                      b.discrip_tionOf_goods,b.power";
                        var list = whDb.Query<PalletMaterialCodeData>(sql)?.ToList();
                        // power and qtyCount accumulate across rows, each row adding qty ×
                        // per-unit power. For example, rows (qty 30, power 450) and (qty 10, power
                        // 455) give 13500 + 4550 = 18050 and a qty of 40.
                        double power = 0;
                        int qtyCount = 0;
                        List<object> content = new List<object>();
                        for (int i = 0; i < list.Count; i++)
                        {
                            // deliveryType maps "1" and "2" to the domestic and international
                            // labels and any other value to an empty string. The per-row power
                            // uses the same qty × power product that is added to the total.
                            var bizData = new {
                                customer = list[i].customer,
                                materialCode = list[i].materialCode,
                                materialDesc = list[i].materialDesc,
                                qty = list[i].qty,
                                power = (((double)(list[i].qty)) * (Convert.ToDouble(list[i].power))),
                                billNoCode = list[i].bill_no,
                                contractNo = list[i].contract_no,
                                deliveryType = list[i].delivery_type == "1" ? "国内" : list[i].delivery_type == "2" ? "国际" : "",
                                ordNo = list[i].ord_no
                            };
                            power += (((double)(list[i].qty)) * (Convert.ToDouble(list[i].power)));
                            qtyCount += list[i].qty;
                            content.Add(bizData);
                        }
                        // Returns from inside the loop, so factories after the first match are
                        // never queried. The header fields come from the first transport row.
                        return Json.From(new
                        {
                            warehouse = factory.Profile,
                            factoryCode = factory.oa_id,
                            WmsHead = list2[0].sender_name,
                            date = list2[0].createdLucid,
                            qty = qtyCount,
                            power = power,
                            loadingPlate = list2[0].auto_plate,
                            driver = list2[0].driver_name,
                            driverPhone = list2[0].driver_phone,
                            operatorId = user.id,
                            containerNo = list2[0].container,
                            Content = content.ToArray()
                        });
                    }
                }
            }
            // Reached only when containerNo is not empty but no factory's warehouse database holds
            // that container.
            return null;
        }

        /// <summary>
        /// 获取MES部门信息
        /// </summary>
        /// <returns></returns>
        public List<Department> GetDepartment() => List<Department>().ToList();

        /// <summary>
        /// 根据部门ID获取当前部门信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Department GetDepartmentById(string id) => Dao.GetDepartmentById(id);

        /// <summary>
        /// 根据部门Code获取当前部门信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public Department GetDepartmentByCode(string code) => Dao.GetDepartmentByCode(code);

        /// <summary>
        /// 根据部门Key获取当前部门信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Department GetDepartmentByKey(string key) => Dao.GetDepartmentByKey(key);

        /// <summary>
        /// 检查是否该部门下有人员。
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool CheckDepartmentHavingUser(WmsDeletedepartmentRequset request) => Dao.CheckDepartmentHavingUser(request);

        /// <summary>
        /// 检查部门code和name是否存在。
        /// </summary>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CheckDepartmentIsExist(string code = "", string name = "", string key = "") => Dao.CheckDepartmentIsExist(code, name, key);

        /// <summary>
        /// 新增WMS部门。
        /// </summary>
        /// <param name="request">request请求</param>
        /// <param name="profile">仓库</param>
        /// <returns></returns>
        public Department AddWmsDepartment (WmsAddorUpdateDepartmentRequest request, string profile)
        {
            // The code doubles as the department id, and the name fills both departmentname and
            // departmentmark. The profile argument is stored as WmsProfile.
            Department dep = new Department{
                Flag = 1L,
                departmentname = request.Name,
                departmentmark = request.Name,
                departmentcode = request.Code,
                id = request.Code,
                status = request.Status,
                supdepid = request.ParentCode,
                WmsProfile = profile
            };
            // Dao.Insert returns error text, which is thrown when non-empty, so the returned
            // department has been inserted without a reported error.
            var result = Dao.Insert<Department>(dep);
            if(result.NotEmpty())
                throw new Exception(result);
            return dep;
        }

        /// <summary>
        /// 更新WMS部门。
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Department UpdateWmsDepartment (WmsAddorUpdateDepartmentRequest request, Department oldDep)
        {
            string upUser = "";
            // The user-reassignment SQL is built before oldDep.departmentcode is overwritten,
            // because its where clause needs the old code. For example, renaming D01 to D02 moves
            // users with _department 'D01' to 'D02'. No statement is built when the code is
            // unchanged.
            if(request.Code != oldDep.departmentcode)
                upUser = $@"update account_user set _department = '{SourceUtility.Escape(request.Code)}' where _department = '{SourceUtility.Escape(oldDep.departmentcode)}'";
            oldDep.departmentcode = request.Code;
            oldDep.id = request.Code;
            // An empty ParentCode keeps the current parent, while code, id, name and mark always
            // take the request values. Status is not touched here.
            if(request.ParentCode.NotEmpty())
                oldDep.supdepid = request.ParentCode;
            oldDep.departmentname = request.Name;
            oldDep.departmentmark = request.Name;
            var result = Dao.InTransaction(() => {
                Dao.Update<Department>(oldDep);
                // The user move runs after the department update in the same InTransaction call. A
                // failed Execute throws from inside the lambda, and any returned error text is
                // rethrown below.
                if(upUser.NotEmpty() && !Dao.Execute(upUser).Success) throw new Exception("更新失败");
                return null;
            });
            if(result.NotEmpty())
                throw new Exception(result);
            return oldDep;
        }

        /// <summary>
        /// WMS获取部门职员信息
        /// </summary>
        /// <param name="dep"></param>
        /// <returns></returns>
        public DepartInfoWithUser GetWmsDepartmentWithUser(Department dep) => new DepartInfoWithUser{
            Key = dep.Key,
            Flag = dep.Flag,
            Departmentname = dep.departmentname,
            Departmentmark = dep.departmentmark,
            Departmentcode = dep.departmentcode,
            Id = dep.id,
            Supdepid = dep.supdepid,
            Subcompanyid1 = dep.subcompanyid1,
            Status = dep.status,
            Created = dep.Created,
            Updated = dep.Updated,
            Child = Account.GetUserInfoWithDepart(dep.departmentcode)
        };

        /// <summary>
        /// 获取原料销售信息
        /// </summary>
        /// <returns></returns>
        public OAMaterialSale GetMaterialSaleBySale(string OrdNo) => Dao.GetMaterialSaleBySale(OrdNo);

        /// <summary>
        /// 初始保存入库通知单
        /// </summary>
        /// <param name="mainRecord"></param>
        /// <param name="detailRecord"></param>
        /// <returns></returns>
        public string AddPurChaseOrder(NoticeOfArrival mainRecord, List<NoticeOfArrivalDetail> detailRecord)
        {
            // Header and detail rows are inserted in one InTransaction call, header first. The
            // error text is returned for the caller to check, not thrown.
            return Dao.InTransaction(() => {
                Dao.Insert<NoticeOfArrival>(mainRecord);
                Dao.Insert<NoticeOfArrivalDetail>(detailRecord);
                return null;
            });
        }

        /// <summary>
        /// 获取原材料
        /// </summary>
        /// <returns></returns>
        public BizMaterial[] GetMaterialAll() => Dao.GetMaterial();

        /// <summary>
        /// 根据物料编码获取原材料
        /// </summary>
        /// <returns></returns>
        public BizMaterial[] GetMaterialByCode(string code) => Dao.GetMaterialByCode(code);

        /// <summary>
        /// 删除物料。
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public string DeleteMaterialCode(string code)
        {
            // Only material rows with Flag 1 count. When there are none, the method throws before
            // touching any database.
            var materialInfo = Dao.GetMaterialByCode(code).Where(x=> x.Flag == 1L);
            if(materialInfo.Count() == 0)
                throw new Exception("物料不存在或已删除");
            // Target factories are the top-level ones, those with a null ParentKey. When the
            // program's profile is "测试", they are further limited to factories whose Profile is
            // also "测试".
            var factories = new List<Factory>();
            using (var polyAccessor = new Service())
            {
                if (OneProgram.ProfileName == "测试"){
                    factories = polyAccessor.ListFactory().Where(x => x.ParentKey.IsNull() && x.Profile == "测试").ToList();
                }
                else{
                    factories = polyAccessor.ListFactory().Where(x => x.ParentKey.IsNull()).ToList();
                }
            } 
            // Deletes the first flagged material locally. Then, in each selected factory's
            // material database, it sets _flag to 2 on rm_material rows with the same code,
            // passing the code as a bound @code parameter. Each factory gets its own connection,
            // opened inside the lambda.
            return Dao.InTransaction(() => {
                Dao.Delete<BizMaterial>(materialInfo.First().Key);
                if(factories.Count > 0){
                    using (var polyAccessor = new One.MesGroup.Poly.Service())
                    {
                        foreach (var factory in factories)
                        {
                            using (var rmDb = polyAccessor.GetSource(factory.RmDB).Connect())
                            {
                                var sql = @$"update rm_material set _flag = 2 where code = @code";
                                rmDb.Execute(sql, new { code = materialInfo.First().Code });
                            }
                        }
                    }
                }
                
                return null;
            });
        }

        /// <summary>
        /// 修改物料信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BizMaterial UpdateMaterialInfo(BizMaterial request)
        {
            var rMaterial = new BizMaterial();
            // The first row with the request's code is changed in place. Code itself is never
            // altered, but Flag is copied from the request along with the descriptive and unit
            // fields.
            var oldData = Dao.GetMaterialByCode(request.Code)?.FirstOrDefault();
            if(oldData.IsNull())
                throw new Exception("物料不存在或已删除");
            oldData.Describe = request.Describe;
            oldData.Module = request.Module;
            oldData.Version = request.Version;
            oldData.TypeNcc = request.TypeNcc;
            oldData.TypeMes = request.TypeMes;
            oldData.Cunitid = request.Cunitid;
            oldData.Castunitid = request.Castunitid;
            oldData.Vchangerate = request.Vchangerate;
            oldData.IsNeedCheck = request.IsNeedCheck;
            oldData.Flag = request.Flag;
            // rMaterial is the same object as oldData, so the return reflects exactly the values
            // sent to Update; any error text is thrown instead.
            rMaterial = oldData;
            var result = Dao.InTransaction(() => {
                Dao.Update<BizMaterial>(oldData);
                return null;
            });
            if (!string.IsNullOrWhiteSpace(result))
                throw new Exception(result);
            return rMaterial;
        }

        /// <summary>
        /// 新增物料信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public BizMaterial AddMaterialInfo(BizMaterial request)
        {
            // Builds a fresh entity from the listed request fields only. The request object itself
            // is not inserted, so fields outside this list keep the new entity's defaults.
            var rInfo = new BizMaterial();
            rInfo.Code = request.Code;
            rInfo.Describe = request.Describe;
            rInfo.Module = request.Module;
            rInfo.Version = request.Version;
            rInfo.TypeNcc = request.TypeNcc;
            rInfo.TypeMes = request.TypeMes;
            rInfo.Cunitid = request.Cunitid;
            rInfo.Castunitid = request.Castunitid;
            rInfo.Vchangerate = request.Vchangerate;
            rInfo.IsNeedCheck = request.IsNeedCheck;
            var result = Dao.InTransaction(() => {
                Dao.Insert<BizMaterial>(rInfo, true);
                return null;
            });
            if (!string.IsNullOrWhiteSpace(result))
                throw new Exception(result);
            return rInfo;
        }

        /// <summary>
        /// 获取物料类型
        /// </summary>
        /// <returns></returns>
        public MaterialTypeCorrelation[] GetMaterialTypeAll(string profile) => Dao.GetMaterialType().FindAll(x=> x.Flag == 1 && x.Profile == profile);

        /// <summary>
        /// 修改物料类型信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public MaterialTypeCorrelation UpdateMaterialTypeInfo(MaterialTypeCorrelation request)
        {
            var rMaterialType = new MaterialTypeCorrelation();
            // Only ErpCode and MaterialTypeCode change; Profile and Flag keep their stored values.
            var oldData = Dao.GetMaterialTypeByKey(request.Key);
            if(oldData.IsNull())
                throw new Exception("物料类型不存在或已删除");
            oldData.ErpCode = request.ErpCode;
            oldData.MaterialTypeCode = request.MaterialTypeCode;
            rMaterialType = oldData;
            var result = Dao.InTransaction(() => {
                Dao.Update<MaterialTypeCorrelation>(oldData);
                return null;
            });
            if (!string.IsNullOrWhiteSpace(result))
                throw new Exception(result);
            return rMaterialType;
        }

        /// <summary>
        /// 新增物料类型信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public MaterialTypeCorrelation AddMaterialTypeInfo(MaterialTypeCorrelation request)
        {
            // The duplicate test passes only the ErpCode and MaterialTypeCode pair, so Profile
            // cannot affect it: the same pair under another profile is rejected too.
            if(Dao.GetMaterialTypeBycode(request.ErpCode, request.MaterialTypeCode).NotNull())
                throw new Exception("物料类型已经存在,不允许添加！");
            var rInfo = new MaterialTypeCorrelation();
            rInfo.ErpCode = request.ErpCode;
            rInfo.MaterialTypeCode = request.MaterialTypeCode;
            rInfo.Profile = request.Profile;
            var result = Dao.InTransaction(() => {
                Dao.Insert<MaterialTypeCorrelation>(rInfo, true);
                return null;
            });
            if (!string.IsNullOrWhiteSpace(result))
                throw new Exception(result);
            return rInfo;
        }

        /// <summary>
        /// 删除物料类型。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DeleteMaterialType(string key)
        {
            // Existence is checked first, so a missing key throws instead of reaching the delete.
            // The delete's transaction error text is returned, not thrown.
            if(Dao.GetMaterialTypeByKey(key).IsNull())
                throw new Exception("物料类型不存在或已删除");
            return Dao.InTransaction(() => {
                Dao.Delete<MaterialTypeCorrelation>(key);
                return null;
            });
        }

        /// <summary>
        /// 根据组件编号查询
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public OutsourceELAndIVDate GetOutSourceDateBySerial(string serial) => Dao.GetOutSourceDateBySerial(serial);

        /// <summary>
        /// 保存组件EL图片
        /// </summary>
        /// <param name="serialInfo"></param>
        /// <param name="serial"></param>
        /// <param name="ext"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public string SaveOutSourceSerialAttachment(OutsourceELAndIVDate serialInfo, string serial, string ext, byte[] bytes, Account.User user, string type, string profile)
        {
            // Reports problems as returned message strings rather than exceptions. Empty bytes
            // return at once; a return of string.Empty means the record was saved or nothing
            // needed saving.
            if (bytes.IsEmpty())
                return $"文件为空。";
            // The factory is fetched by the profile key only to stamp its Profile on newly created
            // records. When it is not found, that field stays null.
            var company = Dao.Get<Poly.Factory>(profile);
            var exception = string.Empty;
            if (serialInfo.IsNull())
            {
                // With no existing record, the file is uploaded before the type is checked. An
                // empty path means the upload failed, and the method returns a message before any
                // row is written.
                var path = One.OneFiles.Upload(bytes, ext, 600000);
                if (path.IsEmpty())
                    return $"组件 {serial} {type}图保存失败。";
                if (type == "EL")
                {
                    // A new EL record fills only the EL columns and the profile. The IV columns
                    // stay empty until a later IV upload for the same serial updates the record
                    // through the branch below.
                    var item = new OutsourceELAndIVDate
                    {
                        serial_nbr = serial,
                        el_upload_operator = user?.Key,
                        el_path = path,
                        el_upload_stamp = DateTime.Now.Stamp().ToString(),
                        el_upload_time = DateTime.Now.Lucid(true, true, true, true),
                        profile = company?.Profile,
                    };               
                    exception = Dao.Insert<OutsourceELAndIVDate>(item, true);
                    if(exception.NotEmpty())
                    {
                        Logger.Write("OutsourceELAndIVDate", "委外组件EL图片保存失败", item.serial_nbr, item.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                        return $"组件 {serial} EL图片insert数据异常。";
                    }
                    Logger.Write("OutsourceELAndIVDate", "委外组件EL图片保存成功", item.serial_nbr, item.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                }
                else if (type == "IV")
                {
                    // Mirror of the EL case: a new IV record fills only the IV columns, leaving
                    // the EL slot for a later upload.
                    var item = new OutsourceELAndIVDate
                    {
                        serial_nbr = serial,
                        iv_upload_operator = user?.Key,
                        iv_path = path,
                        iv_upload_stamp = DateTime.Now.Stamp().ToString(),
                        iv_upload_time = DateTime.Now.Lucid(true, true, true, true),
                        profile = company?.Profile,
                    };   
                    exception = Dao.Insert<OutsourceELAndIVDate>(item, true);
                    if(exception.NotEmpty())
                    {
                        Logger.Write("OutsourceELAndIVDate", "委外组件EL图片保存失败", item.serial_nbr, item.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                        return $"组件 {serial} IV图片insert数据异常。";
                    }
                    Logger.Write("OutsourceELAndIVDate", "委外组件IV图片保存成功", item.serial_nbr, item.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                }else{
                    return "不存在当前上传类型，请联系管理员。";
                }
            } 
            else
            {
                // For an existing record, a file is uploaded and saved only when that type's path
                // is empty. An existing EL or IV path is left as is, and the method returns
                // string.Empty without uploading.
                if(type == "EL")
                {
                    if (serialInfo.el_path.IsNull() || serialInfo.el_path.IsEmpty()) {
                        var path = One.OneFiles.Upload(bytes, serial, 600000);
                        if (path.IsEmpty())
                            return $"组件 {serial} EL图保存失败。";
                        serialInfo.el_upload_operator = user?.Key;
                        serialInfo.el_path = path;
                        serialInfo.el_upload_stamp = DateTime.Now.Stamp().ToString();
                        serialInfo.el_upload_time = DateTime.Now.Lucid(true, true, true, true);
                        // Update returns error text. Non-empty text is logged and turned into a
                        // message naming the serial, so the caller never receives the raw text.
                        exception = Dao.Update<OutsourceELAndIVDate>(serialInfo);
                        if(exception.NotEmpty())
                        {
                            Logger.Write("OutsourceELAndIVDate", "委外组件EL图片保存失败", serial, serialInfo.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                            return $"组件 {serial} EL图片insert数据异常。";
                        }
                        Logger.Write("OutsourceELAndIVDate", "委外组件EL图片保存成功", serial, serialInfo.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                    }
                    
                }else if (type == "IV")
                {
                    if (serialInfo.iv_path.IsNull() || serialInfo.iv_path.IsEmpty()) {
                        var path = One.OneFiles.Upload(bytes, serial, 600000);
                        if (path.IsEmpty())
                            return $"组件 {serial} IV图保存失败。";
                        serialInfo.iv_upload_operator = user?.Key;
                        serialInfo.iv_path = path;
                        serialInfo.iv_upload_stamp = DateTime.Now.Stamp().ToString();
                        serialInfo.iv_upload_time = DateTime.Now.Lucid(true, true, true, true);
                        exception = Dao.Update<OutsourceELAndIVDate>(serialInfo);
                        if(exception.NotEmpty())
                        {
                            Logger.Write("OutsourceELAndIVDate", "委外组件IV图片保存失败", serial, serialInfo.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                            return $"组件 {serial} IV图片insert数据异常。";
                        }
                        Logger.Write("OutsourceELAndIVDate", "委外组件IV图片保存成功", serial, serialInfo.Key, 0, nameof(SaveOutSourceSerialAttachment), user.Key);
                    }
                    
                }else{
                    return "不存在当前上传类型，请联系管理员。";
                }
            }
            return exception;
        }

        /// <summary>
        /// 保存组件IV数据
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="data"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public string SaveIvData(string profile, OutsourceELAndIVDate[] data, Account.User user)
        {
            // An empty array returns a message. Otherwise records are processed in order, and the
            // method returns at the first failed insert or update; earlier records stay saved
            // because no transaction wraps the loop.
            if (data.Count() == 0)
                return $"数据为空。";
            var company = Dao.Get<Poly.Factory>(profile);
            var exception = string.Empty;
            foreach (var value in data)
            {
                // Each serial is looked up separately. A missing record gets a new row with the IV
                // measurements, and an existing one is filled only when its security_code is
                // empty; any other existing record is skipped unchanged.
                var serialInfo = Dao.GetOutSourceDateBySerial(value.serial_nbr);
                if (serialInfo.IsNull())
                {
                    var item = new OutsourceELAndIVDate
                    {
                        serial_nbr = value.serial_nbr,
                        security_code = value.security_code,
                        exterior_grade = value.exterior_grade,
                        el_grade = value.el_grade,
                        final_grade = value.final_grade,
                        power_grade = value.power_grade,
                        current_grade = value.current_grade,
                        pmax = value.pmax,
                        voc = value.voc,
                        isc = value.isc,
                        vpm = value.vpm,
                        ipm = value.ipm,
                        ff = value.ff,
                        eff = value.eff
                    };               
                    exception = Dao.Insert<OutsourceELAndIVDate>(item, true);
                    if(exception.NotEmpty())
                    {
                        Logger.Write("SaveIvData", "委外组件IV数据保存失败", value.serial_nbr, item.Key, 0, nameof(SaveIvData), user.Key);
                        return $"组件 {value.serial_nbr} IV数据insert数据异常。";
                    }
                    Logger.Write("SaveIvData", "委外组件IV数据保存失败", value.serial_nbr, item.Key, 0, nameof(SaveIvData), user.Key);
                }
                else
                {
                    // An existing record with a security code is treated as already filled, so
                    // resubmitting the same data is harmless. For example, of three serials where
                    // only the second already has a code, only the first and third are written.
                    if(serialInfo.security_code.IsNull() || serialInfo.security_code.IsEmpty())
                    {
                        serialInfo.serial_nbr = value.serial_nbr;
                        serialInfo.security_code = value.security_code;
                        serialInfo.exterior_grade = value.exterior_grade;
                        serialInfo.el_grade = value.el_grade;
                        serialInfo.final_grade = value.final_grade;
                        serialInfo.power_grade = value.power_grade;
                        serialInfo.current_grade = value.current_grade;
                        serialInfo.pmax = value.pmax;
                        serialInfo.voc = value.voc;
                        serialInfo.isc = value.isc;
                        serialInfo.vpm = value.vpm;
                        serialInfo.ipm = value.ipm;
                        serialInfo.ff = value.ff;
                        serialInfo.eff = value.eff;
                        exception = Dao.Update<OutsourceELAndIVDate>(serialInfo);
                        if(exception.NotEmpty())
                        {
                            Logger.Write("SaveIvData", "委外组件IV数据保存失败", value.serial_nbr, serialInfo.Key, 0, nameof(SaveIvData), user.Key);
                            return $"组件 {value.serial_nbr} IV数据insert数据异常。";
                        }
                        Logger.Write("SaveIvData", "委外组件IV数据保存失败", value.serial_nbr, serialInfo.Key, 0, nameof(SaveIvData), user.Key);
                    }
                }
            }
            // No error text can remain here, because every non-empty insert or update result has
            // already returned inside the loop.
            return exception;
        }

        /// <summary>
        /// Each email-contact method opens its own accessor on "mes_report" and disposes it before
        /// returning. This one returns all contacts, newest stamp first, whatever their Flag.
        /// </summary>
        public EmailContact[] GetEmailContactAll()
        {
            using (var source = new OneAccessor("mes_report"))
            {
                var sql = "select * from email_contact order by stamp desc";
                return source.Query<EmailContact>(sql);
            }
        }

        /// <summary>
        /// Matches every address that contains the argument; it is escaped before being inlined
        /// into the LIKE pattern. An empty argument therefore matches every non-null address.
        /// </summary>
        public EmailContact[] GetEmailContactByEmail(string address)
        {
            using (var source = new OneAccessor("mes_report"))
            {
                var sql = "select * from email_contact where address like '%"+ SourceUtility.Escape(address) +"%'";
                return source.Query<EmailContact>(sql);
            }
        }


        /// <summary>
        /// Upsert keyed on the exact address; the key argument plays no part. An existing contact
        /// gets the new nick and Flag 1, which also undoes DeleteEmailContact's Flag 2. Otherwise a
        /// new row is inserted with the current stamp and readable time.
        /// </summary>
        public EmailContact AddOrEditEmailContact(string key, string address, string nick)
        {
            using (var source = new OneAccessor("mes_report"))
            {
                var sql = "select * from email_contact where address = '"+ SourceUtility.Escape(address) +"'";
                
                var email = source.Query<EmailContact>(sql)?.FirstOrDefault();
                if(email != null)
                {
                    email.Nick = nick;
                    email.Flag = 1;
                    // Write errors are thrown here, unlike DeleteEmailContact and
                    // SetEmailContactFlag, which return Update's text to the caller.
                    var text = source.Update(email);
                    if(text.NotEmpty()){
                        throw new Exception(text);
                    }
                    return email;
                }
                else
                {
                    var data = new EmailContact{
                        Address = address,
                        Nick = nick,
                        Stamp = DateTime.Now.Stamp(),
                        Lucid = DateTime.Now.Lucid(true, true, true, true)
                    };
                    var text = source.Insert(data, true);
                    if(text.NotEmpty()){
                        throw new Exception(text);
                    }
                    return data;
                }
            }
        }

        /// <summary>
        /// Soft delete: only a contact with _flag 1 is found, and it is marked Flag 2 rather than
        /// removed. A second call on the same key returns the not-found message.
        /// </summary>
        public string DeleteEmailContact(string key)
        {
            using (var source = new OneAccessor("mes_report"))
            {
                var sql = "select * from email_contact where _flag = 1 and _key = '"+ SourceUtility.Escape(key) +"'";
                
                var email = source.Query<EmailContact>(sql)?.FirstOrDefault();
                if(email == null)
                    return "邮件联系人不存在。";
                email.Flag = 2;
                return source.Update(email);
            }
        }

        /// <summary>
        /// Sets the contact's flag to the given value whatever the current one is, including
        /// contacts already marked 2.
        /// </summary>
        public string SetEmailContactFlag(string key, string flag)
        {
            using (var source = new OneAccessor("mes_report"))
            {
                var sql = "select * from email_contact where _key = '"+ SourceUtility.Escape(key) +"'";
                
                var email = source.Query<EmailContact>(sql)?.FirstOrDefault();
                if(email == null)
                    return "邮件联系人不存在。";
                long fl = 1;
                // long.TryParse sets fl to 0 when parsing fails, so the initial 1 never survives.
                // "abc" writes Flag 0, and "2" writes 2.
                long.TryParse(flag, out fl);
                email.Flag = fl;
                return source.Update(email);
            }
        }
    }
}   
