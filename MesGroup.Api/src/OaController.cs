/*
 * Exposes an HTTP API through which an external OA system creates, updates, deletes and reads
 * customers, users, suppliers, contracts, materials, products, orders, notices and inspection
 * results, and pulls warehouse data back out. For each request the base constructor runs Init as a
 * callback. Init answers a call with no function name with a catalog of the actions, rejects a
 * call with a missing or wrong token, and otherwise creates the Oa.Service that every action then
 * reads and writes through its Business and Poly parts. Successful lookups pass through Respond
 * and Serialize, which camel-case property names and strip bookkeeping fields. Actions that return
 * a string give a message when they stop early, and null or an empty string when they finish.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static One.MesGroup.Stuffs;

namespace One.MesGroup.Web
{
    /// <summary>
    /// Every public instance method declared in this class, apart from Dispose, is listed in the
    /// catalog that Init returns when a request names no function.
    /// </summary>
    [Caption("OA 对接"), Api("oa")]
    public sealed class OaController : ControllerBase
    {
        /// <summary>
        /// Assigned only in Init, after the token check passes, so it stays null for a rejected
        /// request. Dispose releases it.
        /// </summary>
        Oa.Service Service;
        /// <summary>
        /// Read only while Init builds the catalog. When true, each catalog entry also describes
        /// the method's parameters. Because the catalog is cached after its first build, the value
        /// at that first build decides the result for later requests.
        /// </summary>
        bool WithParameters;
        /// <summary>
        /// Static, so one catalog is shared by every controller instance and is built at most once
        /// per process, the first time a request arrives without a function name.
        /// </summary>
        static Json _functions;

        #region 初始化

        /// <summary>
        /// Hands Init to the base constructor as a callback instead of calling it here, so Init
        /// runs when the base class invokes it.
        /// </summary>
        public OaController() : base(a => ((OaController)a).Init())
        {
        }

        /// <summary>
        /// Releases the service that Init created before the base class disposes the rest.
        /// </summary>
        public override void Dispose()
        {
            RuntimeUtility.Dispose(Service);
            base.Dispose();
        }

        // 初始化。
        private bool Init()
        {
            // 检查参数是否有效。
            if (Request.Function.IsEmpty())
            {
                // Builds the catalog only while the cached value is still empty. Later requests
                // with no function name reuse it.
                if (!_functions)
                {
                    // DeclaredOnly limits the catalog to methods written in this class, so
                    // inherited public methods never appear. Dispose is still declared here as an
                    // override, which is why the loop skips it by name.
                    var methods = typeof(OaController).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    // Ordinal name sort keeps the catalog order stable between builds, for example
                    // AddContract before DeleteContract before GetContainer.
                    methods.Sort((a, b) => a.Name.CompareTo(b.Name));
                    var functions = Json.NewArray();
                    foreach (var method in methods)
                    {
                        if (method.Name == nameof(Dispose)) continue;
                        // Each entry carries the method name, plus caption and description from
                        // its Caption attribute when those texts are non-empty. A method without
                        // the attribute, such as SaveRmStoreReturnIQC, gets a name-only entry.
                        var function = Json.NewObject();
                        function.SetProperty("name", method.Name);
                        // 获取 Description。
                        var caption = method.GetAttribute<CaptionAttribute>();
                        if (caption is object)
                        {
                            if (caption.Title.NotEmpty()) function.SetProperty("caption", caption.Title);
                            if (caption.Description.NotEmpty()) function.SetProperty("description", caption.Description);
                        }
                        // 参数。
                        if (WithParameters)
                        {
                            var arguments = method.GetParameters();
                            if (arguments.NotEmpty())
                            {
                                var array = Json.NewArray();
                                var argumentsCount = 0;
                                foreach (var parameter in arguments)
                                {
                                    var item = Json.NewObject();
                                    item.SetProperty("name", parameter.Name);
                                    item.SetProperty("type", parameter.ParameterType.Name);

                                    var caption1 = parameter.GetAttribute<CaptionAttribute>();
                                    if (caption1 is object)
                                    {
                                        if (caption1.Title.NotEmpty()) item.SetProperty("Caption", caption1.Title);
                                        if (caption1.Description.NotEmpty()) item.SetProperty("Caption", caption1.Description);
                                    }


                                    array.AddItem(item);
                                    argumentsCount++;
                                }
                                if (argumentsCount > 0) function.SetProperty("parameters", array);
                            };
                        }
                        functions.AddItem(function);
                    }
                    _functions = functions;
                }
                // The catalog goes out as the data of a forbidden response with an explanatory
                // message. Returning false reports to the callback's caller that no action should
                // run.
                Response.Indented = true;
                Response.Status = "forbidden";
                Response.Message = "未指定 Function。";
                Response.Data = _functions;
                return false;
            }
            else
            {
                // 检查令牌。
                var token = Request.Headers.GetValue("token");
                // The request header named token is checked first. The token parameter is used
                // only when the header is absent or empty.
                if (token.IsEmpty()) token = GetParameter("token");
                if (token.IsEmpty())
                {
                    // A missing token is both logged and reported as an error. No service is
                    // created, so no action can use Service.
                    var message = "未提供请求令牌。";
                    Log(message);
                    this.Error(message);
                    return false;
                }
                else
                {
                    // The supplied token must equal this fixed string exactly. The != comparison
                    // is ordinal and case-sensitive, so a value that differs only in letter case
                    // is rejected.
                    var auth = "<OA_API_TOKEN>";
                    if (token != auth)
                    {
                        var message = "请求令牌无效。";
                        Log(message);
                        this.Error(message);
                        return false;
                    }
                    else
                    {
                        Log($"Token checked.");
                        // Created only after the token matches, which is why every action can use
                        // Service without a null check.
                        Service = new Oa.Service();
                        return true;
                    }
                }
            }
        }

        #endregion

        #region 日志

        // 写入日志。
        private string Log(params string[] strings)
        {
            // Each log line joins the fixed tag OA, the client IP, the requested function and the
            // caller's parts with "|". For example, Log("x", "y") writes OA, the IP, the function,
            // then x|y, and returns only "x|y".
            var joinedString = TextUtility.Join("|", strings);
            var values = TextUtility.Join("|", "OA", ClientIP, Request.Function, joinedString);
            Logger.Write(values);
            return joinedString;
        }

        #endregion

        #region 序列化

        // 序列化记录。
        private Json Serialize<T>(T record) where T : IRecord, new()
        {
            // A null record gives null, which the array overload of Respond uses to skip that
            // element.
            if (record == null) return null;
            // 序列化为 JSON 对象。
            var recordjson = Json.From(record, false, -1, false);
            recordjson.Camel();
            // 删除数据库字段。
            foreach (var item in recordjson.GetProperties())
            {
                var lower = item.Name.Lower();
                // Names are lowercased before the comparison, so Flag, Created, Updated,
                // CreatedLucid and UpdatedLucid are all removed whatever their casing. Every other
                // field is kept.
                if (lower == "flag" || lower == "created" || lower == "updated" || lower == "createdlucid" || lower == "updatedlucid") item.Remove();
            }
            return recordjson;
        }

        // 响应记录。
        private string Respond<T>(T record) where T : IRecord, new()
        {
            // A null record produces the message and leaves Response.Data untouched. Otherwise the
            // data is set and null is returned, which is how callers tell success from a message.
            if (record == null) return "记录不存在。";
            var recordjson = Serialize(record);
            Response.Data = recordjson;
            return null;
        }

        // 响应记录列表。
        private string Respond<T>(T[] records) where T : IRecord, new()
        {
            // Only a null array yields the not-found message. An empty array is answered with an
            // empty JSON array.
            if (records == null) return "记录不存在。";
            var json = Json.NewArray();
            foreach (var record in records)
            {
                var serialized = Serialize(record);
                // Elements that serialize to nothing are skipped, so the output can be shorter
                // than the input array.
                if (serialized) json.AddItem(serialized);
            }
            Response.Data = json;
            return null;
        }

        // 列出数据。
        private string List<T>() where T : RecordBase, new()
        {
            // Reads every record of type T through Service.List. The void List actions below
            // discard the returned message string, so a null result leaves Response.Data unset.
            var records = Service.List<T>();
            return Respond(records);
        }

        #endregion

        #region 客户

        [Caption("列出所有客户记录")]
        public void ListCustomer() => List<Customer>();

        [Caption("获取一条客户记录", "根据参数 Key 或 Code 获取记录。")]
        public string GetCustomer(string key, string code)
        {
            // Key takes precedence. Code is used only when Key is empty, and a Key that matches
            // nothing yields the not-found message without trying Code.
            if (key.NotEmpty()) return Respond(Service.Business.Get<Customer>(key));
            if (code.NotEmpty()) return Respond(Service.Business.GetCustomerByNccPk(code));

            return "未指定检索参数。";
        }

        [Caption("添加客户记录", "当指定 oa_id 参数时，oa_id 在所有记录中必须唯一。")]
        public string AddCustomer(string oa_id, string code, string name, string status, string country, string region)
        {
            // 检查指定的记录是否已经存在。
            if(code.NotEmpty() && Service.Business.GetCustomerByNccPk(code))
                return "指定的 Code 已经存在，无法再次添加。";

            // 创建要添加的记录。
            var add = new Customer();
            add.oa_id = oa_id;
            add.Code = code;
            add.Name = name;
            add.Status = status;
            add.Country = country;
            add.Region = region;

            // 插入记录。
            var error = Service.Business.Insert(add);
            if (error.NotEmpty()) return error;

            // Each new customer also gets an option entry in group Customer, with its code and its
            // name as the description, enabled as 1. The customer row is already inserted when
            // this runs, so an option failure returns its error after the customer exists.
            var addOptions = new Option.OptionSource();
            addOptions.Code = code;
            addOptions.Description=name;
            addOptions.GroupCode = "Customer";
            addOptions.Enabled = 1;
            var errorOpt = Service.Business.Insert(addOptions);
            if (errorOpt.NotEmpty()) return errorOpt;
            return Respond(add);
        }

        [Caption("更新客户记录的属性", "根据参数 Key 或 code 明确要更行的记录。")]
        public string UpdateCustomer(string key, string oa_id, string code, string name, string status, string country, string region)
        {
            // 获取要更新的记录。
            var update = (Service.Business.Get<Customer>(key) ?? Service.Business.GetCustomerByNccPk(code));
            if (!update) return "记录不存在。";

            // 构建新记录。
            update.Code = code;
            update.Name = name;
            update.Status = status;
            update.Country = country;
            update.Region = region;

            // 保存更新后的记录。
            var error = Service.Business.Update(update);
            if (error.NotEmpty()) return error;

            // 响应记录。
            return Respond(update);
        }

        [Caption("删除客户记录", "根据参数 Key 或 code 明确要删除的记录。")]
        public string DeleteCustomer(string key,string code)
        {
            // Uses the same key-then-code lookup as UpdateCustomer. The returned string is
            // whatever the delete call reports.
            var delete = (Service.Business.Get<Customer>(key) ?? Service.Business.GetCustomerByNccPk(code));
            if (!delete) return "不存在将要删除的记录。";
            return Service.Business.Delete<Customer>(delete.Key);
        }


        #endregion 客户

        #region 人员

        [Caption("列出所有人员账号记录")]
        public void ListUser() { List<User>(); }

        [Caption("获取一条人员信息", "根据参数id获取人员信息。")]
        public string GetUser(string id)
        {
            // Only id is accepted, and an empty id gives the missing-parameter message before any
            // lookup.
            if (id.NotEmpty()) return Respond(Service.Business.GetUserById(id));

            return "未指定检索参数。";
        }

        [Caption("添加人员账号记录", "当指定 id 参数时，id 在所有记录中必须唯一。")]
        public string AddUser(string id, string nick, string name, string company, int flag,string department)
        {
            // 检查指定的记录是否已经存在。
            if (id.NotEmpty() && Service.Business.GetUserById(id))
                return "指定的 人员 已经存在，无法再次添加。";

            // 创建要添加的记录。
            var add = new User();
            add.Nick = nick;
            add.Name = name;
            add.Company = company;
            add.department = department;
            // The flag argument is stored in the user's status field.
            add.status = flag;
            add.id = id;
            // 插入记录。
            var error = Service.Business.Insert(add);
            if (error.NotEmpty()) return error;
            return Respond(add);
        }

        [Caption("更新人员记录的属性", "根据参数 id明确要更新的行数据。")]
        public string UpdateUser( string id, string nick, string name, string company,int  flag, string department)
        {
            // 获取要更新的记录。
            var update = (Service.Business.GetUserById(id));
            if (!update) return "记录不存在。";


            // 构建新记录。
            update.Nick = nick;
            update.Name = name;
            update.status = flag;
            update.Company = company;
            update.department = department;
            // Writes back the same id that was used for the lookup, so the record keeps its
            // identity.
            update.id = id;

            // 保存更新后的记录。
            var error = Service.Business.Update(update);
            if (error.NotEmpty()) return error;

            // 响应记录。
            return Respond(update);
        }

        [Caption("删除人员记录", "根据参数id 明确要删除的记录。")]
        public string DeleteUser(string id)
        {
            // The id is tried first as the record Key and then as the user id. The record found is
            // then deleted by its Key.
            var delete = Service.Business.Get<User>(id) ?? Service.Business.GetUserById(id);
            if (!delete) return "不存在将要删除的记录。";
            return Service.Business.Delete<User>(delete.Key);
        }

        #endregion 人员

    #region  产成品



        [Caption("产成品", "当指定 NccPk 参数已存在修改现有数据，不存在新增数据")]
        public string AddorUpdateProduct(string nccPk, string code, string describe)
        {
            // 检查指定的记录是否已经存在。
            var   add= Service.Poly.GetDataByNccPk(nccPk);
            if (!IsNull(add))
            {
                add.Code = code;
                add.Describe = describe;
                var errorResult= Service.Poly.Update(add);
                // Here Update signals success with an IsNull result. Any other value is an error
                // text and is returned as is.
                if (IsNull(errorResult))
                {
                    return Respond(add);
                }
                else
                {
                    return errorResult;
                }
            }
            else
            {
                var addBizProduct = new BizProduct();
                addBizProduct.NccPk = nccPk;
                addBizProduct.Code = code;
                addBizProduct.Describe = describe;
                var error=Service.Poly.Insert(addBizProduct);
                if (error.NotEmpty()) return error;
                return Respond(addBizProduct);
            }
        }


        #endregion



        #region 合同信息
        [Caption("列出所有合同记录")]
        public void ListContract() => List<Contract>();

        [Caption("获取一条合同记录", "根据参数 contractNo 获取记录。")]
        public string GetContract(string contractNo)
        {
            if (contractNo.NotEmpty()) return Respond(Service.Business.GetContractByContractNo(contractNo));

            return "未指定检索参数。";
        }

        [Caption("添加合同记录", "销售合同号 ContractNo 在所有记录中必须唯一。")]
        public  string AddContract(string contractNo, string type, int ifEngineer, string customer, long number, String mw, int enable, string creatorId, string creator,string remark)
        {
            // 检查指定的记录是否已经存在。
            if (contractNo.NotEmpty() && Service.Business.GetContractByContractNo(contractNo))
                return string.Format("指定的 销售合同号 =【{0}】 已经存在，无法再次添加。", contractNo);

            // 创建要添加的记录。
            var add = new Contract();
            add.ContractNo = contractNo;
            add.Type = type;
            add.ifEngineer = ifEngineer;
            add.Customer = customer;
            add.Number = number;
            add.Mw = mw;
            add.Enabled = enable;
            add.CreatorId = creatorId;
            add.Creator = creator;
            // Records the current time as the sync stamp and marks the source as 1 for every
            // contract added through this action.
            add.SyncStamp = DateTime.Now.Stamp();
            add.Source = 1;   
            // A null remark is stored as null.
            add.Remark = remark?.Trim();
            
            // 插入记录。
            var error = Service.Business.Insert(add);
            if (error.NotEmpty()) return error;
            return Respond(add);
        }

        [Caption("更新合同信息", "根据参数 Key 或 ContractNo 明确要更行的记录。")]
        public  string UpdateContract(string key,string contractNo,string type,int ifEngineer,string customer,long number,String  mw,int enable,string creatorId,string creator,string remark)
        {
            // 获取要更新的记录。
            var update = (Service.Business.Get<Contract>(key) ?? Service.Business.GetContractByContractNo(contractNo));
            if (!update) return string.Format("销售合同号 =【{0}】记录不存在。",contractNo);

            update.Type=type;
            update.ifEngineer=ifEngineer;
            update.Customer=customer;
            update.Number=number;
            update.Mw=mw;
            update.Enabled=enable;
            update.CreatorId=creatorId;
            update.Creator=creator;
            // A null remark is stored as null here too.
            update.Remark = remark?.Trim();

            // 保存更新后的记录。
            var error = Service.Business.Update(update);
            if (error.NotEmpty()) return error;

            // 响应记录。
            return Respond(update);
        }

        [Caption("删除合同记录", "根据参数 ContractNo 明确要删除的记录。")]
        public void DeleteContract(string key, string contractNo)
        {
            var delete = Service.Business.Get<Contract>(key) ?? Service.Business.GetContractByContractNo(contractNo);
            // When no record is found only the message is set, and the status is left as it was.
            if (!delete)
            {
                Response.Message = "不存在将要删除的记录。";
                return;
            }
            var error = Service.Business.Delete<Contract>(delete.Key);
            // Status becomes error only when the delete call returns text. A successful delete
            // leaves status and message unchanged.
            if (error.NotEmpty())
            {
                // 包含错误消息。
                Response.Status = "error";
                Response.Message = error;
            }
        }

        #endregion 合同信息

        #region 供应商

        [Caption("列出所有供应商记录")]

        public void ListSupplier() => List<OASupplier>();

        [Caption("获取一条供应商记录", "根据参数 Key 或 Code 获取记录。")]
        public string GetSupplier(string key, string code)
        {
            if (key.NotEmpty()) return Respond(Service.Business.Get<OASupplier>(key));
            if (code.NotEmpty()) return Respond(Service.Business.GetSupplierByNccPk(code));

            return "未指定检索参数。";
        }

        [Caption("添加供应商记录", "当指定 NccPk 参数时，NccPk 在所有记录中必须唯一。")]
        public string AddSupplier(string oa_id, string code, string name,string type,int status, string country, string region)
        {
            // 检查指定的记录是否已经存在。
            if (code.NotEmpty() && Service.Business.GetSupplierByNccPk(code))
                return "指定的 Code 已经存在，无法再次添加。";

            // 创建要添加的记录。
         
            var add = new OASupplier();
            add.oa_id = oa_id;
            add.SupplierCode = code;
            add.SupplierName = name;
            add.SupplierType = type;
            add.Status = status;
            add.Country = country;
            add.Region = region;
            // 插入记录。
            var error = Service.Business.Insert(add);
            if (error.NotEmpty()) return error;

            // The supplier is mirrored as a Company. Address is country and region concatenated
            // with no separator, so country CN and region East give CNEast, and both null give an
            // empty string. The other contact fields start empty and debt starts at zero.
            var company = new Company() { Code=code,Name=name,Address=country+region,Debt=0,Contact="",Telephone= "",CreatorId="",CreatorName="",OAId=oa_id};
            // A separate Business.Service instance is created for this insert and another for the
            // next one, instead of using the request's Service.Business.
            var companyResult = (new Business.Service()).Insert(company);
            if (companyResult.NotEmpty())return companyResult;

            // Links the supplier row to the company through company.Key as read after the company
            // insert. Status is 1, and type fills both Type and TypeDesc.
            var supplier = new Supplier() {  CompanyKey = company.Key,Status=1,Type=type,TypeDesc=type};
            var addSupplier = (new Business.Service()).Insert(supplier);
            // The three inserts run in order and each failure returns immediately. A failure at a
            // later step leaves the earlier rows in place.
            if (addSupplier.NotEmpty()) return addSupplier;
            return Respond(add);
        }

        [Caption("更新客户记录的属性", "根据参数 Key 或 NccPk 明确要更行的记录。")]
        public string UpdateSupplier(string key, string nccPk, string code, string name, string type, int status, string country, string region)
        {
            // 获取要更新的记录。
            var update = (Service.Business.Get<OASupplier>(key) ?? Service.Business.GetSupplierByNccPk(code));
            if (!update) return "记录不存在。";

            // 构建新记录。
            update.SupplierCode = code;
            update.SupplierName = name;
            update.Status = status;
            update.SupplierType = type;
            update.Country = country;
            update.Region = region;
            
            // 保存更新后的记录。
            var error = Service.Business.Update(update);
            if (error.NotEmpty()) return error;

            // 响应记录。
            return Respond(update);
        }

        [Caption("删除客户记录", "根据参数 Key 或 NccPk 明确要删除的记录。")]
        public string DeleteSupplier(string key, string code)
        {
            var delete = (Service.Business.Get<OASupplier>(key) ?? Service.Business.GetSupplierByNccPk(code));
            if (!delete) return "不存在将要删除的记录。";
            return Service.Business.Delete<OASupplier>(delete.Key);
        }

        #endregion 供应商

        #region 发货通知单（成品）
        [Caption("列出所有发货通知记录")]
        public void ListDeliveryOrd() => List<OADeliveryOrd>();

        [Caption("获取一条发货通知记录", "根据参数 ordNo 获取记录。")]
        public string GetDeliveryOrd(string ordNo)
        {
            if (ordNo.NotEmpty()) return Respond(Service.Business.GetDeliveryOrdByOrdNo(ordNo));

            return "未指定检索参数。";
        }


        [Caption("添加发货通知记录", "发货通知单号 ordNo 在所有记录中必须唯一。")]
        public string AddDeliveryOrd()
        {
            // The whole request body is bound to a delivery order, including its deliveryDetail
            // rows, and logged before any check runs.
            var dataInfos = this.Request.Data.Object<OADeliveryOrd>(true);
            Log("发货通知单新增---" + Json.From(dataInfos,false,-1,false).ToString());
            // The posted DeliveryType is raised by one before storing. For example, a posted 0 is
            // saved as 1, on both the insert and the update path.
            dataInfos.DeliveryTime = DateTime.Now.Stamp();
            dataInfos.DeliveryType++;
            if (dataInfos.OrdNo.IsEmpty()) return "没有发货通知单号(OrdNo),请检查请求参数";
            var result = Service.Business.  GetDeliveryOrdByOrdNo(dataInfos.OrdNo);
            // A new order number takes the validate-and-insert path. An existing one is updated in
            // place further below.
            if (IsNull(result))
            {
                List<string> factoryError = new List<string>();
                List<OADeliveryOrdDetail> addDeliveryOrdDetails = new List<OADeliveryOrdDetail>();
                foreach (var item in dataInfos.deliveryDetail)
                {
                    // Factory lookup key is the row's contract_party, "_" and the header's
                    // BranchId. Party 12 with branch 3 gives "12_3". Factories whose oa_code is
                    // exactly "10_7" never count as a match. The factory list is fetched again for
                    // every detail row.
                    var factory = Service.Business.ListFactory()
                   .FindAll(x => x.oa_code == $"{item.contract_party}_{dataInfos.BranchId}").ToList()
                   .Where(y => y.oa_code != "10_7").ToList();
                    if (factory.Count() == 0)
                    {
                        // A row without a matching factory is remembered by its OnlyNumber and
                        // skipped, so that every such row can be reported in one message.
                        factoryError.Add(item.OnlyNumber); continue;
                    }
                    var addDeliveryOrdDetail = new OADeliveryOrdDetail { OnlyNumber=item.OnlyNumber, MaterialCode = item.MaterialCode, DeliveryNeed = item.DeliveryNeed,   
                        CustomerCode=item.CustomerCode,Customer=item.Customer,BillNo=item.BillNo,ContractNo=item.ContractNo,DiscripTionOfGoods=item.DiscripTionOfGoods,
                        Power =item.Power,Number=item.Number,CurrentGrade=item.CurrentGrade,FinalGrade=item.FinalGrade,IsGift=item.IsGift,contract_party=item.contract_party,
                        contract_party_branch=item.contract_party+"_"+dataInfos.BranchId,PredictDeliveryTime=item.PredictDeliveryTime,htlx=item.htlx,kjddjmid=item.kjddjmid,ywy=item.ywy,
                        zq=item.zq,skfs=item.skfs,mysy=item.mysy,sfstjg=item.sfstjg};
                    addDeliveryOrdDetails.Add(addDeliveryOrdDetail);
                }
                // If any row failed, nothing is stored. For example, failed rows A1 and A2 give a
                // message listing "A1,A2".
                if (factoryError.Count() >0)
                {
                    return "发货通知单" + dataInfos.OrdNo + "中明细行" + string.Join(",", factoryError.ToArray()) +  "等表体行签约主体、厂区不存在; " ;
                }
                var error = Service.Poly.Insert(dataInfos);
                if (error.NotEmpty()) return error;
                // Details are inserted only after the header, because each detail stores the
                // header's Key as OrdNoKey.
                foreach (var item in addDeliveryOrdDetails) { item.OrdNoKey = dataInfos.Key; }
                var addDeliveryOrdDetailResult = Service.Poly.Insert(addDeliveryOrdDetails); 
                if (addDeliveryOrdDetailResult.NotEmpty()) return addDeliveryOrdDetailResult;
            }
            else
            {
                // Flag is set to 1 and the stored Key is copied onto the posted object, so Update
                // replaces the existing header. The posted detail rows are neither validated nor
                // saved on this path.
                dataInfos.Flag = 1; dataInfos.Key = result.Key;
                var update=Service.Poly.Update(dataInfos);
                 if (update.NotEmpty()) return update;
            }
            return Respond(dataInfos);
        }

        [Caption("删除发货通知记录", "根据参数 ordNo 明确要删除的记录。")]
        public string DeleteDeliveryOrd(string key, string ordNo)
        {
            var delete = (Service.Business.Get<OADeliveryOrd>(key) ?? Service.Business.GetDeliveryOrdByOrdNo(ordNo));
            if (!delete) return "不存在将要删除的记录。";
            return Service.Business.Delete<OADeliveryOrd>(delete.Key);
        }
        #endregion

        #region 销售需求单

        [Caption("保存销售需求单数据，销售需求单号(bill_no)唯一数据,已存在会更新现有数据")]
        public string SaveSaleData()
        {
            // Both contract_no and bill_no are required before any lookup.
            var data = this.Request.Data.Object<Model.SaleDataRequest>(true);
            if (data.contract_no.IsEmpty()) return "没有合同号参数(contract_no),请检查请求参数";
            if (data.bill_no.IsEmpty()) return "没有销售需求单号(bill_no),请检查请求参数";
            var contract = Service.Poly.GetContractByCode(data.contract_no);
            var addSaleRequire = new SaleRequire();
            var result=Service.Poly.GetSaleRequireByCode(data.bill_no);
            // Reuses the stored record when the bill number exists, so the update below keeps its
            // Key and any fields this action does not set.
            if (!IsNull(result)){addSaleRequire = result;}
            // Links the requirement to the contract found by number.
            addSaleRequire.contract_key =contract.Key;
            addSaleRequire.contract_no = data.contract_no;
            addSaleRequire.BillNo= data.bill_no;
            addSaleRequire.require_qty= data.require_qty;
            addSaleRequire.require_power= data.require_power;
            addSaleRequire.product_code= data.product_code;
            addSaleRequire.power_range= data.power_range;
            addSaleRequire.certification_form= data.certification_form;
            addSaleRequire.grading_require= data.grading_require;
            addSaleRequire.label_form= data.label_form;
            addSaleRequire.cell_appearance= data.cell_appearance;
            addSaleRequire.jxbox= data.jxbox;
            addSaleRequire.backplane= data.backplane;
            addSaleRequire.border_form= data.border_form;
            addSaleRequire.EVA= data.EVA;
            addSaleRequire.glass=data.glass;
            // A bill number that was not found is inserted. A known one is saved with Flag set to
            // 1 through Update.
            if (IsNull(result))
            {
                var error1 = Service.Poly.Insert(addSaleRequire);
                if (error1.NotEmpty()) return error1;
            }
            else
            {
                addSaleRequire.Flag = 1;
                var updateResult = Service.Poly.Update(addSaleRequire);
                if (updateResult.NotEmpty()) return updateResult;
            }
                return Respond(addSaleRequire);
        }

        #endregion

        #region 到货通知单

        [Caption("保存原料到货通知单，单据号(document_no)为唯一数据,已存在会更新现有数据")]
        public string SaveNoticeOfArrival()
        {
            // Binds the body, document_detail rows included, and logs it before the document
            // number is checked.
            var dataInfos = this.Request.Data.Object<NoticeOfArrival>(true);
            Log("到货通知单新增---" + Json.From(dataInfos, false, -1, false).ToString());
            if (dataInfos.document_no.IsEmpty()) return "没有单据号(document_no),请检查请求参数";
            var result = Service.Poly.GetNoticeOfArrivalNo(dataInfos.document_no);
            if (IsNull(result))
            {
                // Companies are loaded once per request. Their OAId values identify suppliers, and
                // their Code values are what gets stored.
                var info = Service.Business.ListCompany();
                List<string> factoryError = new List<string>();
                List<string> arrivalError = new List<string>();
                string errorMsg = string.Empty;
                List<NoticeOfArrivalDetail> addNoticeOfArrivalDetails = new List<NoticeOfArrivalDetail>();
                foreach (var item in dataInfos.document_detail)
                {
                    var factory = Service.Business.ListFactory()
                    .FindAll(x => x.oa_code == $"{item.contract_party}_{dataInfos.branch_id}").ToList()
                    .Where(y => y.oa_code !="10_7").ToList();
                    // Each row is checked in order: factory first, then supplier, then agency
                    // supplier. Only the first failure is recorded for that row. A failed factory
                    // is listed by onlyNumber, a failed supplier by the supplier code that did not
                    // match.
                    if (factory.Count() == 0) { factoryError.Add(item.onlyNumber); continue; }
                    else if (info.FindAll(x => x.OAId == item.supplier_code).Length == 0)
                    {
                        arrivalError.Add(item.supplier_code); continue;
                    }
                    else if (info.FindAll(x => x.OAId == item.agency_supplier_code).Length == 0)
                    {
                        arrivalError.Add(item.agency_supplier_code); continue;
                    }
                    else
                    {
                        // Unlike the collected errors above, a missing source header or line id,
                        // salesman or any of the four type fields returns at once for the first
                        // such row, and nothing is stored.
                        if (item.csourcebillhid == "" || item.csourcebillbid == "") return $"采购订单{item.sale_order}主键信息不能为空";
                        if (item.ywy == "" || item.ywy.IsNull()) return $"采购合同业务员信息未传递";
                        if (item.csourcetranstype == "" || item.csourcetype == "" || item.cfirsttranstype == "" || item.cfirsttype == "") return $"到货单明细中来源单据类型、来源单据交易类型、源头单据类型、源头单据交易类型其中一个为空值";
                        var addNoticeOfArrivalDetail = new NoticeOfArrivalDetail
                        {
                            onlyNumber = item.onlyNumber,
                            contract_no = item.contract_no,
                            sale_order = item.sale_order,
                            material_code = item.material_code,
                            supplier_code = info.Where(x => x.OAId == item.supplier_code).First().Code,
                            agency_supplier_code =info.Where(x => x.OAId == item.agency_supplier_code).First().Code,
                            planArrivalNumber = item.planArrivalNumber,
                            planArrivalTime = item.planArrivalTime,
                            cunitid = item.cunitid,
                            castunitid = item.castunitid,
                            vchangerate = item.vchangerate,
                            csourcebillhid = item.csourcebillhid,
                            csourcebillbid = item.csourcebillbid,
                            cfirstbillhid = item.cfirstbillhid ?? "",
                            cfirstbillbid = item.cfirstbillbid ?? "",
                            contract_party = item.contract_party,
                            contract_party_branch = item.contract_party + "_" + dataInfos.branch_id,
                            csourcetype = item.csourcetype,
                            csourcetranstype = item.csourcetranstype,
                            cfirsttype = item.cfirsttype,
                            cfirsttranstype = item.cfirsttranstype,
                            ywy = item.ywy
                        };
                        addNoticeOfArrivalDetails.Add(addNoticeOfArrivalDetail);
                    }
                }
                // Factory errors come first in the message and supplier errors are appended, so
                // one reply can report both kinds of problem.
                if (factoryError.Count() > 0) errorMsg= "到货通知单"+ dataInfos.document_no+"中"+string.Join(",", factoryError.ToArray()) + "等表体行签约主体、厂区不存在; " ; ;
                if (arrivalError.Count() > 0) errorMsg = errorMsg+"供应商["+string.Join(",", arrivalError.ToArray()) + "]在仓库系统中不存在";
                if(errorMsg.IsEmpty()==false) return  errorMsg;
                var error = Service.Poly.Insert(dataInfos);
                if (error.NotEmpty()) return error;
                // The header is read back by document number to get its stored Key, branch_id and
                // isOEM, which are copied onto every detail before the details are inserted.
                var addResult = Service.Poly.GetNoticeOfArrivalNo(dataInfos.document_no);
                foreach (var item in addNoticeOfArrivalDetails) {
                    item.document_key = addResult.Key;
                    item.document_no = addResult.document_no;
                    item.branch_id = addResult.branch_id;
                    item.isOEM = addResult.isOEM;
                }
                var addNoticeOfArrivalDetailResult = Service.Poly.Insert(addNoticeOfArrivalDetails);
                if (addNoticeOfArrivalDetailResult.NotEmpty()) return addNoticeOfArrivalDetailResult;
            }
            else
            {
                // An existing document is replaced through Update with Flag 1 and the stored Key.
                // The posted detail rows are not saved.
                dataInfos.Flag = 1; dataInfos.Key = result.Key;
                var update = Service.Poly.Update(dataInfos);
                if (update.NotEmpty()) return update;
            }
            return Respond(dataInfos);
        }

        #endregion

        #region 来料检验

        [Caption("保存原料到货通知单，收货批次号(receiving_batch_no)为唯一数据,已存在会更新现有数据。审批结果(result)类型 1：退货，2：例外放行")]
        public string SaveIQC()
        {
            // receiving_batch_no identifies the inspection. The other required fields are checked
            // only when the batch is new.
            var dataInfos = this.Request.Data.Object<IQC>(true);
            Log("来料检验新增---" + Json.From(dataInfos, false, -1, false).ToString());
            if (dataInfos.receiving_batch_no.IsEmpty()) return "没有收货批次号(receiving_batch_no),请检查请求参数";
            var result = Service.Poly.GetIQC(dataInfos.receiving_batch_no);
            if (IsNull(result))
            {
                if (dataInfos.contract_party.IsEmpty()) return "没有签约主体(contract_party),请检查请求参数";
                if (dataInfos.sale_order.IsEmpty()) return "没有采购订单号(sale_order),请检查请求参数";
               // The combined key is contract_party, "_" and branch_id. Party 12 with branch 3
               // gives "12_3".
               dataInfos.contract_party_branch = dataInfos.contract_party + "_" + dataInfos.branch_id;
                var error = Service.Poly.Insert(dataInfos);
                if (error.NotEmpty()) return error;
            }
            else
            {
                // For a known batch only Flag, isOK and result are copied onto the stored record.
                // Every other posted field is ignored.
                result.Flag = 1;
                result.isOK = dataInfos.isOK;
                result.result = dataInfos.result;
                var update=Service.Poly.Update(result);
                if (update.NotEmpty()) return update;
            }
            // The reply echoes the posted data, not the stored record, on both paths.
            return Respond(dataInfos);
        }

        #endregion

        #region 生产订单

        [Caption("列出所有生产订单记录")]
        public void ListOrder() => List<SaleOrder>();

        [Caption("获取一条订单记录", "根据参数 Key 或 saleorder 获取记录。")]
        public string GetSaleOrder(string key, string saleorder)
        {
            if (key.NotEmpty()) return Respond(Service.Business.Get<SaleOrder>(key));
            if (saleorder.NotEmpty()) return Respond(Service.Business.GetSaleOrderByOrder(saleorder));

            return "未指定检索参数。";
        }

        [Caption("添加上产订单记录", "当指定 订单 参数时，订单在所有记录中必须唯一。")]
        public string AddSaleOrder(Model.OrderDataRequest model)
        {
            // The model is logged before validation, so rejected requests are logged too.
            Log("生产订单新增---" + Json.From(model, false, -1, false).ToString());
            if (!model.sale_nbr.NotEmpty())
            {
                return "请输入订单号";
            }

            if (!model.product_code.NotEmpty())
            {
                return $"请输入标的物信息{model.product_code}";
            }

            // 检查指定的记录是否已经存在。
            if (model.sale_nbr.NotEmpty() && Service.Business.GetSaleOrderByOrder(model.sale_nbr))
                return "指定的 订单 已经存在，无法再次添加。";

            // An empty contract is the default. It is replaced only when contract_no is given and
            // a contract with that number exists.
            var contract = new Contract();
            if (model.contract_no.NotEmpty())
            {
                var contractOrder = Service.Business.GetContractByContractNo(model.contract_no);
                if (!IsNull(contractOrder))
                {
                    contract = contractOrder;
                }
            }
           // Matches factories on the part of oa_code after the first '_'. For example, "12_3"
           // matches product_factory_oa "3". A factory whose oa_code is empty or has no '_' matches
           // none.
           var factory= Service.Business.ListFactory().FindAll(x => x.oa_code.NotEmpty() && x.oa_code.Contains('_') && x.oa_code.Split('_')[1] == model.product_factory_oa);
            if (factory.Count() == 0) return "当前提供的订单生产基地在WMS中不存在";
            // 创建要添加的记录。
            var add = new SaleOrder();
            add.sale_nbr = model.sale_nbr;
            add.sale_num = model.sale_num;
            add.product_num = model.product_num;
            add.workorder_num = model.workorder_num;
            add.product_factory_oa = model.product_factory_oa;
            add.delivery_factory_oa = model.delivery_factory_oa;
            add.product_factory = model.product_factory_oa;//明确提供的是Profile,故如此;
            add.delivery_factory = "";
            add.product_endtime = model.product_endtime;
            add.data_status = model.data_status;
            add.creater_id = model.creater_id;
            add.creater_name = model.creater_name; ;
            add.create_stamp = DateTime.Now.Stamp();
            add.remarks = model.remarks;
            // New orders always start with status 2 and an empty delivery factory.
            add.status = 2;
            add.customer = model.customer;
            add.customer_code = model.customer_code;
            add.contract_party = model.contract_party;
            // Built from contract_party and the product factory value. Party 12 with factory 3
            // gives "12_3".
            add.contract_party_branch = model.contract_party+"_"+model.product_factory_oa;
            add.product_code= model.product_code;
            add.nominal_power= model.nominal_power;
            add.grading_require= model.grading_require;
            add.power_range= model.power_range;
            var saleOrderDetail = new List<SaleOrderDetail>();
            // Detail rows are prepared now, but they cannot be inserted until the order has its
            // Key.
            if (model.order_detail.NotNull() && model.order_detail.Count >0)
            {
                model.order_detail.ForEach(item=>{
                    var detail = new SaleOrderDetail
                    {
                        sale_order = add.sale_nbr,
                        id = item.id,
                        pro_req_num= item.product_requirement_number,
                        sales_area= item.sales_area,
                        product_num= item.product_num
                    };
                    saleOrderDetail.Add(detail);
                });
            }

            // Three paths follow. A bill_no with no stored requirement creates one, a known
            // bill_no links to the existing one, and no bill_no leaves the order unlinked. Each
            // path inserts the order and then its details.
            if (model.bill_no.NotEmpty())
            {
                var saleRequire = new SaleRequire()
                {
                    contract_key = contract==null? "" : contract.Key,
                    contract_no = model.contract_no,
                    BillNo = model.bill_no,
                    bill_status = model.bill_status,
                    require_qty = model.require_qty,
                    require_power = model.require_power,
                    product_code = model.product_code,
                    power_range = model.power_range,
                    power_max = model.power_max,
                    power_min = model.power_min,
                    nominal_power = model.nominal_power,
                    certification_form = model.certification_form,
                    grading_require = model.grading_require,
                    label_form = model.label_form,
                    cell_appearance = model.cell_appearance,
                    package_form = model.package_form,
                    delivery_form = model.delivery_form,
                    jxbox = model.jxbox,
                    backplane = model.backplane,
                    border_form = model.border_form,
                    EVA = model.EVA,
                    glass = model.glass
                };

                var saleRequireResult = Service.Poly.GetSaleRequireByCode(model.bill_no);
                if (IsNull(saleRequireResult))
                {
                    // 插入记录。
                    var error = Service.Business.Insert(saleRequire);
                    if (error.NotEmpty()) return error;

                    var saleResult = Service.Poly.GetSaleRequireByCode(model.bill_no) ;
                    add.sales_slip_key = saleResult.Key;
                    var addResult = Service.Poly.Insert(add);
                    if (addResult.NotEmpty()) return addResult;
                    if (saleOrderDetail.Count>0)
                    {
                        // Every detail gets the new order's Key before the details are inserted in
                        // one call.
                        saleOrderDetail.Map(item => item.sale_order_key=add.Key);
                        var addResult1 = Service.Poly.Insert(saleOrderDetail);
                        if (addResult1.NotEmpty()) return addResult1;
                    }
                }
                else
                {
                    // An existing requirement is only linked. Its fields are not updated from the
                    // model here.
                    add.sales_slip_key = saleRequireResult.Key;
                    var addResult = Service.Poly.Insert(add);
                    if (addResult.NotEmpty()) return addResult;
                    if (saleOrderDetail.Count > 0)
                    {
                        saleOrderDetail.Map(item => item.sale_order_key = add.Key);
                        var addResult1 = Service.Poly.Insert(saleOrderDetail);
                        if (addResult1.NotEmpty()) return addResult1;
                    }
                }
            }
            else
            {
                // No bill number means no link, stored as an empty key rather than null.
                add.sales_slip_key = "";
                var addResult = Service.Poly.Insert(add);
                if (addResult.NotEmpty()) return addResult;
                if (saleOrderDetail.Count > 0)
                {
                    saleOrderDetail.Map(item => item.sale_order_key = add.Key);
                    var addResult1 = Service.Poly.Insert(saleOrderDetail);
                    if (addResult1.NotEmpty()) return addResult1;
                }
            }
            return Respond(add);
        }

        [Caption("更新订单记录的属性")]
        public string UpdateSaleOrder(Model.OrderDataRequest model)
        {
            // 获取要更新的记录。
            var update = Service.Business.GetSaleOrderByOrder(model.sale_nbr);
            if (!update) return "记录不存在。";
            // 构建新记录。
            update.sale_num = model.sale_num;
            update.product_num = model.product_num;
            update.workorder_num = model.workorder_num;
            update.product_factory_oa = model.product_factory_oa;
            update.delivery_factory_oa = model.delivery_factory_oa;
            // A product factory oa_id that matches no factory is rejected. Each factory field takes
            // the Profile of the factory of its own oa_id (none for a delivery factory not
            // given or not found).
            var productFactory = Service.Business.ListFactory().FirstOrDefault(x => x.oa_id == model.product_factory_oa);
            if (productFactory == null) return "当前提供的订单生产基地在WMS中不存在";
            update.product_factory = productFactory.Profile;
            update.delivery_factory = Service.Business.ListFactory().FirstOrDefault(x => x.oa_id.NotEmpty() && x.oa_id == model.delivery_factory_oa)?.Profile;
            update.product_endtime = model.product_endtime;
            update.data_status = model.data_status;
            update.remarks = model.remarks;

            update.customer = model.customer;
            update.customer_code = model.customer_code;
            // 保存更新后的记录。

            var error = Service.Business.Update(update);
            if (error.NotEmpty()) return error;

            // 响应记录。
            return Respond(update);
        }


        [Caption("删除订单记录", "根据参数 Key 或 NccPk 明确要删除的记录。")]
        public string DeleteSaleOrder(string key, string saleorder,string userid,string username)
        {
            var delete = (Service.Business.Get<SaleOrder>(key) ?? Service.Business.GetSaleOrderByOrder(saleorder));
            if (!delete) return "不存在将要删除的记录。";
            // The deleting user's id and name are saved first, and the delete runs only if that
            // update succeeds.
            delete.delete_id = userid;
            delete.delete_name = username;
            var error1 = Service.Business.Update(delete);
            if (error1.NotEmpty()) return error1;
            return Service.Business.Delete<SaleOrder>(delete.Key);
        }

        #endregion 生产订单

        #region 物料

        [Caption("列出所有物料记录")]
        public void ListMaterial() => List<BizMaterial>();

        [Caption("获取一条物料记录", "根据参数NccPk 获取记录。")]
        public string GetMaterial(string key,string nccPk)
        {
            // Key is tried before NccPk, and both lookups go through Poly.
            if (key.NotEmpty()) return Respond(Service.Poly.Get<BizMaterial>(key));
            if (nccPk.NotEmpty()) return Respond(Service.Poly.GetMaterialByNccPk(nccPk));

            return "未指定检索参数。";
        }

        [Caption("原材料", "当指定 NccPk 参数已存在修改现有数据，不存在新增数据")]
        public string AddMaterial() 
        {
            // The body is bound to a material and logged, then used as the lookup key and the
            // source of the new values.
            var dataInfos = this.Request.Data.Object<BizMaterial>(true);
            Log("原材料新增---" + Json.From(dataInfos, false, -1, false).ToString());
            // 检查指定的记录是否已经存在。
            var add = Service.Poly.GetMaterialByNccPk(dataInfos.NccPk);
            if (!IsNull(add))
            {
                add.Code = dataInfos.Code;
                add.Describe = dataInfos.Describe;
                add.Module = dataInfos.Module;
                add.Version = dataInfos.Version;
                add.Cunitid = dataInfos.Cunitid;
                add.Castunitid = dataInfos.Castunitid;
                add.Vchangerate = dataInfos.Vchangerate;
                add.TypeNcc = dataInfos.TypeNcc;
                add.TypeMes = dataInfos.TypeMes;
                // The stored check flag and time type come from the posted object's IsNeedCheck2
                // and timeTypeConvert properties, not from IsNeedCheck and timeType. The insert
                // path below applies the same mapping.
                add.IsNeedCheck = dataInfos.IsNeedCheck2;
                add.validTime = dataInfos.validTime;
                add.timeType = dataInfos.timeTypeConvert;
                var errorResult = Service.Poly.Update(add);
                // Success is an IsNull result from Update. Anything else is returned as the error
                // text.
                if (IsNull(errorResult))
                {
                    return Respond(add);
                }
                else
                {
                    return errorResult;
                }
            }
            else
            {
                dataInfos.IsNeedCheck = dataInfos.IsNeedCheck2;
                dataInfos.timeType = dataInfos.timeTypeConvert;
                var error = Service.Poly.Insert(dataInfos);
                if (error.NotEmpty()) return error;
                return Respond(dataInfos);
            }
        }



        [Caption("删除物料", "根据参数 Key 或 NccPk 明确要删除的记录。")]
        public string DeleteMaterial(string key,string nccPk)
        {
            // Found through Poly by key or NccPk, then deleted through Business by its Key.
            var delete = (Service.Poly.Get<BizMaterial>(key) ?? Service.Poly.GetMaterialByNccPk(nccPk));
            if (!delete) return "不存在将要删除的记录。";
            return Service.Business.Delete<BizMaterial>(delete.Key);
        }


        #endregion 物料

        #region 签收
        [Caption("获取发货通知单信息", "根据参数 柜号Code 获取记录。")]
        public string GetContainer(string containerNo)
        {
           if (containerNo.NotEmpty()) 
           {
                // The container object is put into Response.Data directly, without Serialize, so
                // its fields are neither camel-cased nor stripped. A missing container gives a
                // message naming the number.
                var container = Service.Business.GetContainer(containerNo); if (container != null)
                { Response.Data = container; return null; } else {return $"出库单{containerNo}不存在。"; }
           }
           

            return "未指定检索参数。";
        }
        #endregion

        #region 离岸通知
        #region 离岸通知

        [Caption("添加离岸通知记录", "离岸通知单号  在所有记录中必须唯一。")]
        public string AddOffshoreForm()
        {
            var dataInfos = this.Request.Data.Object<OAOffshoreForm>(true);
            Log("离岸、签收新增---" + Json.From(dataInfos, false, -1, false).ToString());
            // containerNo is required. The other two fields take part in the duplicate check but
            // may be empty.
            if (dataInfos.containerNo.IsEmpty()) 
            {
                return "未指定出库单，请录入出库单信息 =【containerNo】。";
            }
            else
            {
                // A form counts as a duplicate only when container number, ex-factory status and
                // contract party branch all match. The same container with another status can
                // still be added.
                var checkForm = Service.Poly.GetOffshoreForm(dataInfos.containerNo, dataInfos.exFactoryStatus,dataInfos.ContractPartyBranch);
                if (checkForm.Count>0)
                {
                    return "已存在当前通知信息"+dataInfos.containerNo;
                }
                else
                {
                    // 创建要添加的记录。
                    var add = new OAOffshoreForm();
                    add.containerNo = dataInfos.containerNo;
                    add.exFactoryStatus = dataInfos.exFactoryStatus;
                    add.ContractPartyBranch=dataInfos.ContractPartyBranch;

                    // 插入记录。
                    var error = Service.Business.Insert(add);
                    if (error.NotEmpty()) return error;
                    return Respond(add);
                }
            }
        }
        #endregion
        #endregion


        #region 材料销售发货

        [Caption("列出所有材料销售发货通知记录")]
        public void ListMaterialSale() => List<OAMaterialSale>();

        [Caption("获取一条发货通知记录", "根据参数 ordNo 获取记录。")]
        public string GetMaterialSale(string ordNo)
        {
            if (ordNo.NotEmpty()) return Respond(Service.Business.GetDeliveryOrdByOrdNo(ordNo));

            return "未指定检索参数。";
        }


        [Caption("添加发货通知记录", "发货通知单号 ordNo 在所有记录中必须唯一。")]
        public string AddMaterialSale()
        {
            var dataInfos = this.Request.Data.Object<OAMaterialSale>(true);
            Log("材料销售发货通知单新增---" + Json.From(dataInfos, false, -1, false).ToString());
            // The current time overwrites any posted delivery time before validation.
            dataInfos.deliveryTime = DateTime.Now.Stamp();
            if (dataInfos.saleNo.IsEmpty()) return "未传递材料发货通知单号( saleNo ),请检查请求参数";
            var result = Service.Business.GetMaterialSaleBySale(dataInfos.saleNo);
            if (IsNull(result))
            {
                List<string> factoryError = new List<string>();
                List<OAMaterialSaleDetail> addMaterialSaleDetails = new List<OAMaterialSaleDetail>();
                foreach (var item in dataInfos.materialDetail)
                {
                    // Same factory rule as in AddDeliveryOrd: contract_party, "_" and the header's
                    // branchId, with "10_7" never matching. Rows without a factory are collected
                    // by onlyNumber.
                    var factory = Service.Business.ListFactory()
                   .FindAll(x => x.oa_code == $"{item.contract_party}_{dataInfos.branchId}").ToList()
                   .Where(y => y.oa_code != "10_7").ToList();
                    if (factory.Count() == 0)
                    {
                        factoryError.Add(item.onlyNumber); continue;
                    }
                    else
                    {
                        // The first row with empty source ids or an empty type field ends the
                        // request at once, naming that row's onlyNumber and materialCode.
                        if (item.csourcebillhid == "" || item.csourcebillbid == "") return $"唯一序号{item.onlyNumber}、物料号{item.materialCode}主键信息不能为空";
                        if (item.csourcetranstype == "" || item.csourcetype == "" || item.cfirsttranstype == "" || item.cfirsttype == "") return $"销售通知单明细中来源单据类型、来源单据交易类型、源头单据类型、源头单据交易类型其中一个为空值";
                        var addMaterialSaleDetail = new OAMaterialSaleDetail{
                            saleNo = dataInfos.saleNo, onlyNumber = item.onlyNumber, materialCode = item.materialCode, discripTionOfGoods = item.discripTionOfGoods, 
                            number = item.number, customerCode = item.customerCode, vsourcebillcode = item.vsourcebillcode, vsourcerowno = item.vsourcerowno, 
                            csourcetype = item.csourcetype, csourcetranstype = item.csourcetranstype, csourcebillhid = item.csourcebillhid, csourcebillbid = item.csourcebillbid,
                            vfirstbillcode = item.vfirstbillcode, vfirstrowno = item.vfirstrowno, cfirsttype = item.cfirsttype, cfirsttranstype = item.cfirsttranstype, 
                            cfirstbillhid = item.cfirstbillhid, cfirstbillbid = item.cfirstbillbid, isGift = item.isGift, contract_party = item.contract_party, 
                            contract_party_branch = item.contract_party + "_" + dataInfos.branchId, materialSaleTime = item.materialSaleTime, htlx = item.htlx, xsddjmid = item.xsddjmid
                            };
                        addMaterialSaleDetails.Add(addMaterialSaleDetail);
                    }
                }
                // Any collected factory failure stops the request before the header is inserted.
                if (factoryError.Count() > 0)
                {
                    return "发货通知单" + dataInfos.saleNo + "中明细行" + string.Join(",", factoryError.ToArray()) + "等表体行签约主体、厂区不存在; ";
                }
                var error = Service.Poly.Insert(dataInfos);
                if (error.NotEmpty()) return error;
                // Details take the header's Key as saleNoKey, so they are inserted only after the
                // header.
                foreach (var item in addMaterialSaleDetails) { item.saleNoKey = dataInfos.Key; }
                var addDeliveryOrdDetailResult = Service.Poly.Insert(addMaterialSaleDetails);
                if (addDeliveryOrdDetailResult.NotEmpty()) return addDeliveryOrdDetailResult;
            }
            else
            {
                // A known sale number is replaced through Update with Flag 1 and the stored Key.
                // Posted details are not saved on this path.
                dataInfos.Flag = 1; dataInfos.Key = result.Key;
                var update = Service.Poly.Update(dataInfos);
                if (update.NotEmpty()) return update;
            }
            return Respond(dataInfos);
        }

        [Caption("删除发货通知记录", "根据参数 ordNo 明确要删除的记录。")]
        public string DeleteMaterialSale(string key, string ordNo)
        {
            var delete = (Service.Business.Get<OAMaterialSale>(key) ?? Service.Business.GetMaterialSaleBySale(ordNo));
            if (!delete) return "不存在将要删除的记录。";
            return Service.Business.Delete<OAMaterialSale>(delete.Key);
        }
        #endregion

        #region 资产开箱检
        #region 资产开箱检测

        [Caption("保存资产开箱检，收货批次号(receiving_batch_no)为唯一数据,已存在会更新现有数据。审批结果(result)类型 0：退货，1：合格")]
        public string SaveOpenBoxIQC()
        {
            var dataInfos = this.Request.Data.Object<BoxIQC>(true);
            Log("开箱检验新增---" + Json.From(dataInfos, false, -1, false).ToString());
            // All five fields are required on both the insert and the update path.
            if (dataInfos.receiving_batch_no.IsEmpty()) return "没有收货批次号(receiving_batch_no),请检查请求参数";
            if (dataInfos.batch_id.IsEmpty()) return "没有收货批次号ID(batch_id),请检查请求参数";
            if (dataInfos.branch_id.IsEmpty()) return $"开箱检结果未传递基地信息(branch_id),请检查请求参数";
            if (dataInfos.contract_party.IsEmpty()) return $"开箱检结果未传递签约主体信息(contract_party),请检查请求参数";
            if (dataInfos.zjgch.IsEmpty()) return $"开箱检结果未传递在建工程号(zjgch),请检查请求参数";
            var result = Service.Poly.GetBoxIQC(dataInfos.receiving_batch_no);
            // The combined key is built before the branch choice but is used only when a new
            // record is inserted.
            dataInfos.contract_party_branch = dataInfos.contract_party + "_" + dataInfos.branch_id;
            if (IsNull(result))
            {
                var error = Service.Poly.Insert(dataInfos);
                if (error.NotEmpty()) return error;
            }
            else
            {
                // For a known batch only Flag and result change on the stored record.
                result.Flag = 1;
                result.result = dataInfos.result;
                var update = Service.Poly.Update(result);
                if (update.NotEmpty()) return update;
            }
            return Respond(dataInfos);
        }

        /// <summary>
        /// Has no Caption attribute, so its catalog entry carries only its name.
        /// </summary>
        public string SaveRmStoreReturnIQC()
        {
            var dataInfos = this.Request.Data.Object<RmStoreReturnIQC>(true);
            Log("材料退库检验单新增---" + Json.From(dataInfos, false, -1, false).ToString());
            if (dataInfos.StockReturnNo.IsEmpty()) return "没有材料退库单号(StockReturnNo),请检查请求参数";
            if (dataInfos.PBatchNo.IsEmpty()) return "没有收货批次号ID(PBatchNo),请检查请求参数";
            if (dataInfos.branch_id.IsEmpty()) return $"开箱检结果未传递基地信息(branch_id),请检查请求参数";
            if (dataInfos.contract_party.IsEmpty()) return $"开箱检结果未传递签约主体信息(contract_party),请检查请求参数";
            // Built before the lookup because it is part of the key. The return number, batch
            // number and combined party-branch value together identify a record.
            dataInfos.contract_party_branch = dataInfos.contract_party + "_" + dataInfos.branch_id;
            var result = Service.Poly.GetRmStoreReturnIQC(dataInfos.StockReturnNo, dataInfos.PBatchNo, dataInfos.contract_party_branch);
            if (IsNull(result))
            {
                var error = Service.Poly.Insert<RmStoreReturnIQC>(dataInfos);
                if (error.NotEmpty()) return error;
            }
            else
            {
                // An existing record has only Flag and result updated, and the reply echoes the
                // posted data.
                result.Flag = 1;
                result.result = dataInfos.result;
                var update = Service.Poly.Update(result);
                if (update.NotEmpty()) return update;
            }
            return Respond(dataInfos);
        }


        #endregion

        #endregion

        #region 数据中转DeliveryOrd
        #region 到货通知单

        [Caption("获取到货通知单信息")]
        public string GetNoticeOfArrival()
        {
            // The body is parsed as JSON and its beginTime value is handed unchanged to the
            // service query.
            var jsonObject = Json.From(this.Request.Data);
            var detail = Service.Poly.GetNoticeOfArrivalDetail(jsonObject["beginTime"]);
            return Respond(detail);
        }
        #endregion
        #region 销售出库单

        [Caption("获取销售出库单信息")]
        public string GetContainerNoInfo()
        {
            var jsonObject = Json.From(this.Request.Data);
            // Only factories whose Profile contains no "_" are queried.
            var factoryList = Service.Poly.ListFactory().Where(x => !x.Profile.Contains('_')).ToList();
            List<Model.ContainerInfo> containerInfos = new List<Model.ContainerInfo>();
            // 只保留时间字符，防止拼接进 SQL 的内容被篡改。
            var beginText = jsonObject["beginTime"]?.ToString() ?? "";
            // Keeps only digits and the characters "-", ":", "/", ".", space and "T" from the
            // posted beginTime. For example, 12:30'x becomes 12:30. A missing beginTime becomes an
            // empty string.
            var beginTime = new string(beginText.Where(ch => char.IsDigit(ch) || "-:/. T".IndexOf(ch) >= 0).ToArray());
            foreach (var item in factoryList)
            {
                // Each factory has its own warehouse source, named by WhDB. The connection is
                // opened and disposed per factory inside the loop.
                using (var client = Service.Poly.GetSource(item.WhDB).Connect())
                {
                    string sql = $"select code,bill_code,bill_date from wh_container where _flag = 1 and status = 3 and bill_date >= '{beginTime}'";
                    var result=client.Query<Model.ContainerInfo>(sql);
                    // Rows from every factory are appended to one list, in factory order.
                    global::Extensions.Add(containerInfos, result);
                }
            }
            Response.SetData(containerInfos);
            // An empty string, not null, is returned after the data is set. The other transfer
            // actions below do the same.
            return string.Empty;
        }
        #endregion
        #region 采购入库单

        [Caption("获取采购入库单数据")]
        public string GetPurchaseReceiptData()
        {
            var jsonObject = Json.From(this.Request.Data);
            // Passes the posted beginTime through to the service, and the service's result becomes
            // the response data as is.
            var data = Service.Poly.GetPurchaseReceiptData(jsonObject["beginTime"]);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #region 材料出库单

        [Caption("获取材料出库单数据")]
        public string GetMaterialDeliverySheet()
        {
            var jsonObject = Json.From(this.Request.Data);
            var data = Service.Poly.GetMaterialDeliverySheet(jsonObject["beginTime"]);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #region 产成品入库

        [Caption("获取产成品入库数据")]
        public string GetReceiptOfFinishedGoods()
        {
            var jsonObject = Json.From(this.Request.Data);
            var data = Service.Poly.GetReceiptOfFinishedGoods(jsonObject["beginTime"]);
            Response.SetData(data);
            return string.Empty;
        }
        #region 形态转换单

        [Caption("获取形态转换单数据")]
        public string GetFormTransferSheet()
        {
            var jsonObject = Json.From(this.Request.Data);
            var data = Service.Poly.GetFormTransferSheet(jsonObject["beginTime"]);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #region 转库单

        [Caption("获取转库单数据")]
        public string GetStorageTransferOrder()
        {
            var jsonObject = Json.From(this.Request.Data);
            var data = Service.Poly.GetStorageTransferOrder(jsonObject["beginTime"]);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #region 销售出库单

        [Caption("获取销售出库单数据")]
        public string GetSalesOutReceipt()
        {
            var jsonObject = Json.From(this.Request.Data);
            var data = Service.Poly.GetSalesOutReceipt(jsonObject["beginTime"]);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #region 发货数据(成品)

        [Caption("根据发货通知单查询发货数据（成品销售）")]
        public string GetShippingDataForSaleProduct([Apewer.Web.FromBody]Model.ShippingSaleProductRequet request)
        {
            // A missing ord_no list is rejected. An empty list passes an empty string to the
            // service.
            if (request.ord_no == null) return "参数格式不正确，请修正";
            string ord_nos = "";
            // Each number has single quotes doubled, and the numbers are joined with "','". ["A1",
            // "B'2"] gives A1','B''2. A null entry becomes an empty segment.
            if (request.ord_no.Count> 0) ord_nos = String.Join("','",request.ord_no.Select(x => x?.Replace("'", "''")));
            var data = Service.Poly.GetShippingDataForSaleProduct(ord_nos);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #region 订单库存数量

        [Caption("根据订单查询订单库存数量（生产订单）")]
        public string GetOrderInventoryQuantity([Apewer.Web.FromBody] Model.OrderInventoryQuantityRequest request)
        {
            if (request.sale_order == null) return "参数格式不正确，请修正";
            string sale_orders = "";
            // Same quoting as for delivery orders. ["S1", "S2"] gives S1','S2.
            if (request.sale_order.Count > 0) sale_orders = String.Join("','", request.sale_order.Select(x => x?.Replace("'", "''")));
            var data = Service.Poly.GetOrderInventoryQuantity(sale_orders);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #region 委外组件防伪码

        [Caption("根据厂区查询委外组件防伪码信息（只获取完成入库的数据）")]
        public string GetOemModuleSecurityCode([Apewer.Web.FromBody] Model.OemModuleSecurityCodeRequest request)
        {
            // Both ends of the test-time range are required before the query runs.
            if (request.TestTimeBegin.IsNull()) return "请录入查询开始时间";
            if (request.TestTimeEnd.IsNull()) return "请录入查询结束时间";
            var data = Service.Poly.GetOemModuleSecurityCode( request.TestTimeBegin, request.TestTimeEnd);
            Response.SetData(data);
            return string.Empty;
        }
        #endregion
        #endregion
        #endregion
    }
}
