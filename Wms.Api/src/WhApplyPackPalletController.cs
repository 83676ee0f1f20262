/*
 * Exposes warehouse endpoints for MES inbound applications, finished-goods stock-in from the web
 * and from PDAs, stock returns and repair, pallet unpacking, and stocktake plans with their detail
 * rows. Each action reads query parameters or a posted JSON body and passes them to the
 * WhApplyService supplied by the WhController base, usually together with the current Owner's key
 * and name. It then writes the outcome to Response. A non-empty string from the service is treated
 * as an error message, either through Response.Error or by returning it as the action result,
 * while null or empty means success. The service is created in the base Init, so every action here
 * depends on that initialization having run.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using One.Wms.Wh;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using One;
using One.MesGroup.Business;
namespace One.Wms.Web
{
    [Api("WhApplyPackPallet")]
    public class WhApplyPackPalletController : WhController<WhApplyService>
    {
        /// <summary>
        /// Alias for the base Wh property, which is only assigned inside the base Init and stays
        /// null until then.
        /// </summary>
        private WhApplyService service { get { return Wh; } }

        /// <summary>
        /// MES申请入库
        /// </summary>
        /// <returns></returns>
        [Caption("MES申请入库")]
        public string ApplyForWarehousing()
        {
            // The body is read from the raw posted JSON rather than from Request.Data. The three
            // checks run in the order shown, before the service is called.
            MESApplyInfo mesInforEntity = Json.DeserializeObject<MESApplyInfo>(Request.PostJson);
            if (mesInforEntity == null)
            {
                Response.Error("无效参数");
            }
            if (mesInforEntity.assembliesList == null)
            {
                Response.Error("无组件号列表");
            }
            if (mesInforEntity.pack_palletList == null)
            {
                Response.Error("无托盘列表");
            }
            // The MESApplyInfo overload of GetTypePage builds the reply string, which is written
            // with Response.Set instead of SetData.
            string result = service.GetTypePage(mesInforEntity);
            Response.Set(result);
            return null;
        }
        
        /// <summary>
        /// 申请单展示
        /// </summary>
        /// <returns></returns>
        [Caption("申请单展示")]
        public string pageList()
        {
            string type = Request.Parameter("type");
            // A missing page defaults to 1 and a missing pagesize to 50. A non-numeric value makes
            // Convert.ToInt32 throw a FormatException.
            int page = System.Convert.ToInt32(Request.Parameter("page") ?? "1");
            int pagesize = System.Convert.ToInt32(Request.Parameter("pagesize") ?? "50");
            // Pagesize is clamped: 0 or a negative value becomes 50, and anything above 1000
            // becomes 1000, so pagesize=5000 is served as 1000. The page number itself is not
            // clamped.
            if (pagesize <= 0) { pagesize = 50; }
            if (pagesize > 1000) { pagesize = 1000; }
            string applyno = Request.Parameter("applyno");
            
            PageItem<applyData> list = service.GetTypePage(type, page, pagesize, applyno);
            Response.SetData(list);
            return null;
        }

        /// <summary>
        /// 申请单详情托盘列表
        /// </summary>
        /// <returns></returns>
        [Caption("申请单详情托盘列表")]
        public string getPackListbyApply()
        {
            string applykey = Request.Parameter("applykey");
            // Pallets are looked up by the application key, and the returned list is set as data
            // unchanged.
            List<WhPackPallets> list = service.getPackListbyApply(applykey);
            Response.SetData(list);
            return null;
        }
        /// <summary>
        /// 申请单托盘列表
        /// </summary>
        /// <returns></returns>
        [Caption("申请单托盘列表")]
        public string applyPackList()
        {
            string id = Request.Parameter("id");
           // This looks pallets up by the id parameter, whereas getPackListbyApply takes applykey;
           // both produce WhPackPallets lists.
           List<WhPackPallets> list = service.GetPackPallectList(id);
            Response.SetData(list);
            return null;
        }

        /// <summary>
        /// 申请单驳回
        /// </summary>
        /// <returns></returns>
        [Caption("申请单驳回")]
        public string applyPackReject()
        {
            string applyId = Request.Parameter("applyId");
            string remark = Request.Parameter("remark");
            string warehouse_key = Request.Parameter("warehouse_key");
            string warehouse_name = Request.Parameter("warehouse_name");
            // The service's string is returned as the action result. The operator key and name
            // come from Owner, and the warehouse key and name are forwarded exactly as posted.
            return service.PallectReturn(applyId, Owner.Key, Owner.Name, remark, warehouse_key, warehouse_name);
        }

        /// <summary>
        /// 申请单退回待入库
        /// </summary>
        /// <returns></returns>
        [Caption("申请单退回待入库")]
        public string applyReturnAwait()
        {
            string key = Request.Parameter("key");
            // The application key and the current operator go to the service, and its message is
            // returned unchanged.
            return service.applyReturnAwait(key, Owner.Key, Owner.Name);
        }

        /// <summary>
        /// 盘点计划表单新增
        /// </summary>
        /// <returns></returns>
        [Caption("盘点计划表单新增")]
        public string Add()
        {
            // Online runs the body for the signed-in user. Owner.Key replaces any username the
            // client posted, so the new plan is attributed to the caller.
            return this.Online(user =>
            {
                PlanApply planApplyRequest = Request.Data.Object<PlanApply>(true);
                planApplyRequest.username = Owner.Key;
                return service.AddWhCheckPlanInfo(planApplyRequest);
            }, false);
        }
        /// <summary>
        /// 插入盘点记录
        /// </summary>
        /// <returns></returns>
        [Caption("插入盘点记录")]
        public string InsertLog()
        {
            return this.Online(user =>
            {
                // The billkey, the detailkey (passed on as the plan message key) and the scanned
                // pallet go to the service with Owner.Key as the recording user.
                string billKey = Request.Parameter("billkey");
                string planMessageKey = Request.Parameter("detailkey");
                string pallet = Request.Parameter("pallet");
                string currentUser = Owner.Key;
                return service.InsertCheckLog(billKey, planMessageKey, pallet, currentUser);
            }, false);
        }
        /// <summary>
        /// 盘点计划表单列表获取
        /// </summary>
        /// <returns></returns>
        [Caption("盘点计划表单列表获取")]
        public string List()
        {
            string planName = Request.Parameter("planname");

            // The planname value is passed straight to the service, which decides how the plan
            // list is filtered.
            List<PlanApply> planApplylist = service.GetWhPlanApplyList(planName);
            Response.SetData(planApplylist);
            return null;
        }
        /// <summary>
        /// 获取盘点计划中的托盘
        /// </summary>
        /// <returns></returns>
        [Caption("获取盘点计划中的托盘")]
        public string GetPalletInPlan()
        {
            string msgkey = Request.Parameter("msgkey");

            // The msgkey value selects which plan detail's pallets are listed, and the list is set
            // as data.
            List<Wms.Wh.PalletInCheckPlanModel> lstPallet = service.GetPalletInPlan(msgkey);
            Response.SetData(lstPallet);
            return null;
        }

    
        /// <summary>
        /// 盘点计划表单删除
        /// </summary>
        /// <returns></returns>
        [Caption("盘点计划表单删除")]
        public string Delete()
        {
            string plankey = Request.Parameter("plankey");
            // The deletion result string is returned as the action result. Unlike Add and
            // AddDetail, this action has no Online wrapper.
            return service.PlanDelete(plankey);
          
        }


        /// <summary>
        /// 盘点计划明细删除
        /// </summary>
        /// <returns></returns>
        [Caption("盘点计划明细删除")]
        public string DeleteListMessage()
        {
            string planmessagekey = Request.Parameter("planmessagekey");
            // The detail row is deleted by planmessagekey, and the service's string is returned
            // directly.
            return service.PlanMessageDelete(planmessagekey);

        }
        /// <summary>
        /// 盘点计划表单列表明细获取
        /// </summary>
        /// <returns></returns>
        [Caption("盘点计划表单列表明细获取")]
        public string ListDetail()
        {
            string plankey = Request.Parameter("plankey");

            // The plankey value selects the plan whose detail rows are listed.
            List<PlanApplyMessage> planApplyMessagelist = service.GetWhPlanApplyMessageList(plankey);
            Response.SetData(planApplyMessagelist);
            return null;
        }

        /// <summary>
        /// 盘点计划表单明细新增
        /// </summary>
        /// <returns></returns>
        [Caption("盘点计划表单明细新增")]
        public string AddDetail()
        {
            return this.Online(user =>
            {
                // The posted body is bound to AddPlanApplyMessage and passed whole to the service.
                // Unlike Add, no user field is filled in from Owner.
                AddPlanApplyMessage addPlanApplyMessage = Request.Data.Object<AddPlanApplyMessage>(true);
                return service.AddPlanMessage(addPlanApplyMessage);
            }, false);
        }

        /// <summary>
        /// 修改申请表及托盘表状态
        /// </summary>
        /// <returns></returns>
        [Caption("修改申请表及托盘表状态")]
        public string ChangApplyStatus()
        {
            string id = Request.Parameter("id");            //申请单id
            string type = Request.Parameter("type");        //状态
            string stockinTime = Request.Parameter("stockinTime");        //入库日期
            string department = Request.Parameter("department");
            // The lock key joins the action name and the application id, so id 42 gives
            // ChangApplyStatus42 and the lock is scoped to one application.
            return LockerService.Lock<string>("ChangApplyStatus" + id, () =>
            {
                string result = service.ConfirmWarehousing(id, type, Owner.Key, Owner.Name, stockinTime,department);
                if (!string.IsNullOrEmpty(result))
                {
                    // A non-empty result is an error message and goes to Response.Error. SetData
                    // then receives the same string, and the lambda returns an empty string as the
                    // action result.
                    Response.Error(result);
                }
                Response.SetData(result);
                return "";
            });
        }

        /// <summary>
        /// 成品入库分配库位
        /// </summary>
        /// <returns></returns>
        [Caption("成品入库分配库位")]
        public string InwareHouse()
        {
            InwareHouseRequest inwareHouseRequest = Request.Data.Object<InwareHouseRequest>(true);
            // Owner.Name is passed before Owner.Key here, the reverse of the order used in
            // ConfirmWarehousing.
            string result = service.InWarehousing(inwareHouseRequest, Owner.Name, Owner.Key);
            if(!string.IsNullOrEmpty(result))
            {
                Response.Error(result);
            }
            Response.SetData(result);
            return null;
        }

        /// <summary>
        /// PDA成品入库确认
        /// </summary>
        /// <returns></returns>
        [Caption("PDA成品入库确认")]
        public string InwareHouseForPda()
        {
            InwareHouseForPdaRequest request = Request.Data.Object<InwareHouseForPdaRequest>(true);
            string msg = "";
           // The service returns the pallet data and reports problems through the out message. A
           // non-empty msg goes to Response.Error, and SetData still runs afterwards with the
           // result.
           PDFinData result= service.PDAInWarehousing(request.pack_pallet, Owner.Name, Owner.Key,out msg);
            if (!string.IsNullOrEmpty(msg))
            {
                Response.Error(msg);
            }
            Response.SetData(result);
            return null;
        }

        /// <summary>
        /// PDA扫描入库，增加仓库、库位参数
        /// </summary>
        /// <returns></returns>
        [Caption("PDA扫描入库，增加仓库、库位参数")]
        public string InwareHouseForPdaScan()
        {
            InwareHouseForPdaRequest request = Request.Data.Object<InwareHouseForPdaRequest>(true);
            string msg = "";
            // This follows the same flow as InwareHouseForPda, but the caller also chooses the
            // stock and location by id and name, and these are forwarded to the scan variant.
            PDFinData result = service.PDAScanInWarehousing(request.pack_pallet, request.StockId, request.StockName, request.LocationId, request.LocationName, Owner.Name, Owner.Key, out msg);
            if (!string.IsNullOrEmpty(msg))
            {
                Response.Error(msg);
            }
            Response.SetData(result);
            return null;
        }

        /// <summary>
        /// PDA托盘信息查询
        /// </summary>
        /// <returns></returns>
        [Caption("PDA托盘信息查询")]
        public string QueryPalletForPda()
        {
            InwareHouseForPdaRequest request = Request.Data.Object<InwareHouseForPdaRequest>(true);
            string msg = "";
            // This is a read-only lookup by pallet number with no operator passed. Errors come
            // back through the out message.
            PDFinData result = service.QueryPalletForPda(request.pack_pallet,out msg);
            if (!string.IsNullOrEmpty(msg))
            {
                Response.Error(msg);
            }
            Response.SetData(result);
            return null;
        }

        /// <summary>
        /// 退库界面列表
        /// </summary>
        /// <returns></returns>
        [Caption("退库界面列表")]
        public string PackPalletList()
        {
            try
            {
                InwareHouseForPdaRequest inputPdaRequest = Request.Data.Object<InwareHouseForPdaRequest>(true);
                // An empty search sets empty data and returns the prompt text as the action result
                // before any service call is made.
                if (string.IsNullOrEmpty(inputPdaRequest.SearchParam))
                {
                    Response.SetData("");
                    return "请输入托盘号";
                }
                string profile = Request.Parameter("profile");
                // The profile query parameter is turned by OperationStockList into a value that is
                // sent to packepalletList together with the search text.
                string operationStockList = OperationStockList(profile);
                List<PackPalletData> listPaclaets = service.packepalletList(inputPdaRequest.SearchParam, operationStockList);
                Response.SetData(listPaclaets);
                return null;
            }
            catch(Exception ex)
            {
                // Any exception, whether from body binding or from the service, is reported by
                // returning its message as the action result.
                return ex.Message;
            }
        }

        /// <summary>
        /// 成品退库退库回线边仓
        /// </summary>
        /// <returns></returns>
        [Caption("成品退库退库回线边仓")]
        public string StockReturnOperation()
        {
            StockReturnOperationRequest stockReturnOperationRequest = Request.Data.Object<StockReturnOperationRequest>(true);
            // Without a pallet, the action returns the prompt and never calls the service.
            // Otherwise a non-empty service result is returned as the error text, and null means
            // success.
            if(string.IsNullOrEmpty(stockReturnOperationRequest.packpallet))
            {
                return "请选择托盘";
            }
            string result = service.StockReturnOperation(stockReturnOperationRequest, Owner.Key, Owner.Name);
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// 成品返修
        /// </summary>
        /// <returns></returns>
        [Caption("成品返修")]
        public string StockRepair()
        {
            StockReturnOperationRequest stockReturnOperationRequest = Request.Data.Object<StockReturnOperationRequest>(true);
            if (string.IsNullOrEmpty(stockReturnOperationRequest.packpallet))
            {
                return "请选择托盘";
            }
            // This uses the same guard and result handling as StockReturnOperation, but the repair
            // call also takes Owner.workcode.
            string result = service.StockRepair(stockReturnOperationRequest,Owner.Key, Owner.Name,Owner.workcode);
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// 查询退库单完成信息
        /// </summary>
        /// <returns></returns>
        [Caption("查询退库单完成信息")]
        public string ListStockReturn()
        {
            string code = Request.Parameter("code");
            // The code parameter is passed to the service, and the matching stock-return records
            // are written through CamelSet, whose return value becomes the action result.
            List<StockReturnModel> list = service.ListStockReturn(code);
            return Response.CamelSet(list);
        }

        /// <summary>
        /// 退库完成托盘查询
        /// </summary>
        /// <returns></returns>
        [Caption("退库完成托盘查询")]
        public string ListStockReturnPallets()
        {
            StockReturnOperationRequest request = Request.Data.Object<StockReturnOperationRequest>(true);

            // The whole posted request is handed to the service rather than single fields.
            List<StockReturnDetailModel> list = service.ListStockReturnPallets(request);

            return Response.CamelSet(list);
        }

        /// <summary>
        /// 列出可退库的部门
        /// </summary>
        [Caption("列出可退库的部门")]
        public string ListReturnableDepartment()
        {
            // The factory is resolved from the Profile set in the base Init. A falsy factory
            // yields a localized message that is returned as the action result.
            Factory factory = Poly.GetFactoryByProfile(Profile);
            if (!factory)
            {
                return Lang.First(320098, "当前厂区无效。");
            }

            var departments = Poly.Business.GetDepartment().ToArray();
            // Departments are kept only when their subcompanyid1 equals the factory's oa_id and
            // their name is not empty. They are then ordered by name with string.CompareTo, which
            // is culture-sensitive. Only id, code and name are returned.
            departments = departments.Where(x => x.subcompanyid1 == factory.oa_id).ToArray();
            departments = departments.Where(x => x.departmentname.NotEmpty()).ToArray();
            departments.Sort((a, b) => a.departmentname.CompareTo(b.departmentname));
            var result = departments.Select(x => new { x.id, x.departmentcode, x.departmentname }).ToArray();

            return Response.CamelSet(result);
        }

        /// <summary>
        /// 列出可退库部门中的用户
        /// </summary>
        [Caption("列出可退库部门中的用户")]
        public string ListReturnableUsers()
        {
            string departmentId = Request.Parameter("department");
            // The department parameter is passed as given, and the matching users are returned
            // through CamelSet.
            User[] user = Poly.Account.SearchUserByDepartmentId(departmentId);

            return Response.CamelSet(user);
        }
        [Caption("获取托盘组件明细")]
        public string GetAssemblyInfoByPallet()
        {
            try
            {
                // This uses the same empty-search guard and exception handling as PackPalletList.
                // Components are looked up by pallet number alone.
                InwareHouseForPdaRequest inputPdaRequest = Request.Data.Object<InwareHouseForPdaRequest>(true);
                if (string.IsNullOrEmpty(inputPdaRequest.SearchParam))
                {
                    Response.SetData("");
                    return "请输入托盘号";
                }
                string profile = Request.Parameter("profile");
                List<assembly_status> lstassembly_status = service.GetAssemblyInfoByPallet(inputPdaRequest.SearchParam);
                Response.SetData(lstassembly_status);
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        [Caption("成品仓托盘拆箱")]
        public string PalletDevan()
        {
            // The body carries the old pallet, its component rows and the new pallet entries. All
            // three, plus the operator name and key, go to the service in a single call.
            PalletDevan request = Request.Data.Object<PalletDevan>(true);
            string oldPallet = request.oldPallet;
            List<assembly_status> assemblyDatas = request.tableData;
            List<PalletDevanNewInfo> newPallets = request.newPallets;
            string result = service.PalletDevan(oldPallet, assemblyDatas, newPallets, Owner.Name, Owner.Key);
            // A non-empty result is returned as the error text. On success, SetData receives the
            // empty or null result and the action returns null.
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            Response.SetData(result);
            return null;
        }

        /// <summary>
        /// 成品入库研发项目调整
        /// </summary>
        /// <returns></returns>
        [Caption("成品入库研发项目调整")]
        public string ChangeStockInProject()
        {
            StockInProjectModel model = Request.Data.Object<StockInProjectModel>(true);
            // The posted model goes to the service, and its string is returned directly as the
            // action result.
            return service.ChangeStockInProject(model);
        }
    }
}
