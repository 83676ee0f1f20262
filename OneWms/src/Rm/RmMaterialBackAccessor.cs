/*
 * Records material returns to the warehouse and the month-end counts of idle material, and carries
 * out what happens when those documents are confirmed, rejected or reworked. InsertStockBack and
 * InsertStockCheck store a return header with its batch rows. InsertStockBack can also open an OA
 * workflow. MetailBack, CheckMetailSync and MetailRemove adjust batch stock, write stock-out logs
 * and post material-out documents to NCC when MeltezaNccClient.Required is set. Each of these
 * gathers its lookups and builds its SQL text and NCC payloads first, then runs the writes and
 * external calls inside an InTransaction callback. That callback returns null on success or a
 * message, which becomes the method's result. Values are placed into SQL text through SqlText,
 * SqlTextList and SqlNumber.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.Wms;
using One.Wms.model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace One.Wms.Rm
{
	/// <summary>
	/// 退仓记录
	/// </summary>
	public class RmMaterialBackAccessor : RmAccessorBase
	{
		/// <summary>
		/// 初始化 Profile 并自动创建数据库上下文。
		/// </summary>
		/// <param name="profile"></param>
		public RmMaterialBackAccessor(string profile, OneLanguage lang) : base(profile, lang)
		{
		}

		/// <summary>
		/// 初始化 Profile 并指定数据库上下文。
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="source"></param>
		public RmMaterialBackAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
		{
		}
		/// <summary>
		/// 退仓创建
		/// </summary>
		/// <param name="stock"></param>
		/// <param name="Plist"></param>
		/// <returns></returns>
		public string InsertStockBack(StockReturn stock, List<RmPBatch> Plist, List<RmCBatch> Clist)
		{
			// The applicant is found by account name. A missing account stops the method with a
			// message before anything is loaded or written.
			var userdata = new MesGroup.Account.Service().GetUserByName(stock.applicant);
			if (userdata.IsNull())
				return "人员信息不存在";
			else
			{
				// The handler stored on the return is the applicant's own account, not the caller.
				stock.HandlerKey = userdata.Key;
				stock.HandlerName = userdata.Name;
			}
			// Stamps the header with this accessor's profile so the row is stored under RmProfile.
			stock.Profile = RmProfile;
			var factory = new MesGroup.Poly.Service().GetFactoryByProfile(RmProfile);
			// The material codes are joined into one string with "','" between them, e.g. codes A
			// and B give A','B, which is the same separator SqlTextList splits on.
			var materialInfo = new RmMaterialAccessor(RmProfile, Lang).GetMaterialListByCode(string.Join("','", Plist.Select(x => x.MaterialCode)));
			// Suppliers are loaded once here so that each OA detail row can look up the supplier's
			// OAId by SupplierId.
			var supplierList = new RmSupplierService().GetPage(RmProfile);
			// The factory is checked only after the material and supplier lookups. A falsy factory
			// returns a message before any insert is attempted.
			if (!factory)
				return "未获取到基地信息";
			List<RMaterialBatch> bacthlist = new List<RMaterialBatch>();
			List<RMaterialSubBatch> Scbacthlist = new List<RMaterialSubBatch>();
			foreach (var Pitem in Plist)
			{
				// Each parent batch is fetched with an empty sub-batch number. Item1 of the tuple
				// is the batch and Item2 the sub-batch.
				var resu = new RmMaterialBatchAccessor(RmProfile, Lang).GetBatchBackInfoByNumber(Pitem.PBatchNo, "", "false");//校验数据
				bacthlist.Add(resu.Item1);
				Scbacthlist.Add(resu.Item2);
			}
			// All writes and the OA call run in this callback. The first failing step's message is
			// returned as the method's result, and null means every step passed.
			return InTransaction(new Func<string>(() =>
			{
				//插入退料单
				string returnresult = Insert<StockReturn>(stock, false);
				// The single-entity Insert reports success with an empty or null string and
				// failure with its text.
				if (!string.IsNullOrEmpty(returnresult))
				{
					return returnresult;
				}

				// The list Insert returns an object whose Success and Message report the outcome.
				// Parent rows are inserted before child rows.
				var Pexecres = Insert<RmPBatch>(Plist);
				if (!Pexecres.Success)
				{
					return Pexecres.Message;
				}
				//批量插入子批
				var Cexecres = Insert<RmCBatch>(Clist);
				if (!Cexecres.Success)
				{
					return Cexecres.Message;
				}
				// The OA workflow is created only when MeltezaOaClient.Required is set. Otherwise
				// the callback ends after the three inserts.
				if (MeltezaOaClient.Required)
				{
					// 主数据
					var masterdata = new dynamic[] {
							new { fieldname = "sqr", fieldvalue = userdata.id.ToString() },// oa多个人员id以逗号隔开
							new { fieldname = "sqdw", fieldvalue = userdata.subcompanyid1.ToString() },// 分部id
							new { fieldname = "sqrbm", fieldvalue = userdata.department.ToString() },// 部门id
							new { fieldname = "jd", fieldvalue =Convert.ToString( factory.oa_code.Split("_")[1] )},// 基地
							new { fieldname = "sqrq", fieldvalue = DateTime.Now.Lucid(true, false, false, false) },// 申请日期
							new { fieldname = "qyzt", fieldvalue = Convert.ToString( factory.oa_code.Split("_")[0])},// 区域主体
							new { fieldname = "bh", fieldvalue = stock.StockReturnNo.ToString() },// 单据编号
						};

					// formtable_main_465_dt1
					List<object> dt1 = new List<object>();

					// One OA detail row is produced per parent batch. Child batches are not sent
					// to OA.
					foreach (var item in Plist)
					{
						// The quantity is passed through exactly as the text stored in SumNumber.
						string number = item.SumNumber;
						// Each detail row carries its field name/value pairs as a JSON string in
						// fielddbname. ggxh and dw dereference materialInfo.Find directly, so
						// every MaterialCode in Plist must be present in materialInfo. gys falls
						// back to an empty string when no supplier matches.
						dt1.Add(new
						{
							rowindex = "0",
							fielddbname = Json.From(new object[]
							   {
									   new{ fieldname = "wlbm", fieldvalue =item.MaterialCode.ToString() },//物料编码
									   new{ fieldname = "wlmc", fieldvalue=item.MaterialDesc},//物料名称
									   new{ fieldname = "ggxh", fieldvalue = materialInfo.Find(x => x.Code == item.MaterialCode).Specification},//规格型号
									   new{ fieldname = "gys", fieldvalue = supplierList.Find(x => x.Id == item.SupplierId) == null?"": supplierList.Find(x => x.Id == item.SupplierId).OAId },// 供应商
									   new{ fieldname = "pc", fieldvalue = item.PBatchNo.ToString()},// 批次
									   new{ fieldname = "sl", fieldvalue = number},//数量
									   new{ fieldname = "dw", fieldvalue = materialInfo.Find(x => x.Code == item.MaterialCode).cunitid},// 基本单位编码
											  new{ fieldname = "tkyy", fieldvalue = ""},// 退库原因
									   new{ fieldname = "jyjg", fieldvalue = ""},// 检验结果
							   }, false, 3, true)
						});
					}

					// The detail array is itself serialized to a JSON string and wrapped as the
					// value of the detail-table key.
					var  dd1 =new dynamic[]
			 {
									new{  key= "formtable_main_465_dt1",
										value=Json.From(dt1.ToArray(), false, 3, true)
									},// 明细表1

				 };
					var path = "/api/workflow/paService/doCreateRequest";
					var method = 224;
					// The OA request name is the return number, so the workflow can be matched
					// back to this document.
					var requestname = stock.StockReturnNo.ToString();
					// The OA call is made inside the callback after the inserts, so its outcome
					// decides the callback's result.
					var flowresult = Json.From(MeltezaOaClient.FlowPost(path, userdata.id.ToString(), method, requestname, masterdata, dd1, null));
					// Any code other than "SUCCESS" logs the path, user, method, request name and
					// both payloads, then returns a generic error message.
					if (flowresult["code"] != "SUCCESS")
					{
						Logger.Write("材料退库对接OA错误", path, userdata.id.ToString(), method.ToString(), requestname, Json.From(masterdata, false, -1, false).ToString(), Json.From(dd1, false, -1, false).ToString());
						return "材料退库申请对接OA错误";
					}
				}
				return null;
			}));
		}

		/// <summary>
		/// 月末呆滞退库
		/// </summary>
		/// <param name="stock"></param>
		/// <param name="Plist"></param>
		/// <returns></returns>
		public string InsertStockCheck(MesMetailCheck stock, List<MesMetailPBatch> Plist)
		{
			var userdata = new MesGroup.Account.Service().GetUserByName(stock.applicant);

			// Unlike InsertStockBack, there is no null check on the applicant here. The header
			// gets only its profile before the inserts.
			stock.Profile = RmProfile;

			var factory = new MesGroup.Poly.Service().GetFactoryByProfile(RmProfile);
			var materialInfo = new RmMaterialAccessor(RmProfile, Lang).GetMaterialListByCode(string.Join("','", Plist.Select(x => x.MaterialCode)));
			var supplierList = new RmSupplierService().GetPage(RmProfile);
			if (!factory)
				return "未获取到基地信息";
			List<RMaterialBatch> bacthlist = new List<RMaterialBatch>();
			List<RMaterialSubBatch> Scbacthlist = new List<RMaterialSubBatch>();
			// Each parent batch is fetched as in InsertStockBack, but only the parent batch from
			// Item1 is kept.
			foreach (var Pitem in Plist)
			{
				var resu = new RmMaterialBatchAccessor(RmProfile, Lang).GetBatchBackInfoByNumber(Pitem.PBatchNo, "", "false");//校验数据
				bacthlist.Add(resu.Item1);
			}
			// The month-end version inserts the header and then its parent rows. It has no child
			// rows and makes no OA call.
			return InTransaction(new Func<string>(() =>
			{
				//插入退料单
				string returnresult = Insert<MesMetailCheck>(stock, false);
				if (!string.IsNullOrEmpty(returnresult))
				{
					return returnresult;
				}

				var Pexecres = Insert<MesMetailPBatch>(Plist);
				if (!Pexecres.Success)
				{
					return Pexecres.Message;
				}
				return null;
			}));
		}

		/// <summary>
		/// 通过退仓单号查询是否存在
		/// </summary>
		/// <param name="stockReturnNo"></param>
		/// <returns></returns>
		public bool ExistStockReturnByNo(string stockReturnNo)
		{
			// SqlText doubles single quotes so the number is matched literally. The method returns
			// true when at least one return row has that number.
			string sql = $"select * from rm_stock_return where StockReturnNo = '{SqlText(stockReturnNo)}'";
			return Query<StockReturn>(sql, null).Length > 0;
		}

		/// <summary>
		/// 通过sql直接查询退料单
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public PageItem<StockReturn> GetList(string sql, int page, int pagesize)
		{
			// The caller's SQL runs as given and every row is loaded, then paged in memory. For
			// example, page 2 with pagesize 10 skips 10 and takes 10, while Total stays the full
			// count. A page of 0 or less skips nothing, because Skip treats a negative count as
			// zero.
			List<StockReturn> list = Query<StockReturn>(sql, null).ToList();
			int total = list.Count();
			list = list.Skip((page - 1) * pagesize).Take(pagesize).ToList();
			return new PageItem<StockReturn>
			{
				Total = total,
				DataList = list,
				Page = page,
				PageSize = pagesize,
			};

		}

		/// <summary>
		/// 通过sql直接查询月末退料信息
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public PageItem<MesMetailCheck> GetMesMetailCheckList(string sql, int page, int pagesize)
		{
			// This uses the same in-memory paging as GetList, applied to month-end check rows.
			List<MesMetailCheck> list = Query<MesMetailCheck>(sql, null).ToList();
			int total = list.Count();
			list = list.Skip((page - 1) * pagesize).Take(pagesize).ToList();
			return new PageItem<MesMetailCheck>
			{
				Total = total,
				DataList = list,
				Page = page,
				PageSize = pagesize,
			};

		}

		/// <summary>
		/// 获取退料单详情
		/// </summary>
		/// <param name="psql"></param>
		/// <param name="csql"></param>
		/// <returns></returns>
		public List<RmPBatch> GetDetail(string psql, string csql)
		{
			// Both queries run first. Each parent then receives the child rows whose PBatchKey
			// equals its Key. A parent with no matching children gets an empty CList.
			var Plist = Query<RmPBatch>(psql, null);
			var Clist = Query<RmCBatch>(csql, null);
			foreach (var li in Plist)
			{

				var cList = Clist.FindAll(s => s.PBatchKey == li.Key);
				li.CList = cList.ToList();
			}
			if (Plist == null)
				return null;
			else
				return Plist.ToList();
		}

		/// <summary>
		/// 获取退料单详情
		/// </summary>
		/// <param name="psql"></param>
		/// <returns></returns>
		public List<RmPBatch> GetDetail(string psql)
		{
			// This overload returns only the parent rows, without attaching any CList.
			return Query<RmPBatch>(psql, null).ToList();
		}

		/// <summary>
		/// 盘点退料信息
		/// </summary>
		/// <param name="key"></param>
		/// <param name="status"></param>
		/// <param name="backTime"></param>
		/// <param name="backType"></param>
		/// <param name="userKey"></param>
		/// <returns></returns>
		public string CheckMetailSync(string profile, string key, int status, string backTime, string backType, string userKey)
		{
			// Loads the check header by key and its parent batch rows by StockReturnKey. Both feed
			// the balance updates and the NCC body.
			var check = Get<MesMetailCheck>(key);
			var list = Query<MesMetailPBatch>($"select  * from rm_mesMetail_pbatch where StockReturnKey = '{SqlText(key)}'", null);
			StringBuilder sqlstring = new StringBuilder();
			string normal = string.Empty;
			// Status 2 yields "+", which raises MES_Balance and sends negative NCC quantities.
			// Status 3 yields "-", which lowers MES_Balance and sends positive quantities.
			if (status == 2)
			{
				normal = "+";
			}
			if (status == 3)
			{
				normal = "-";
			}
			object[] erpjsondata = { };
			List<object> dt1 = new List<object>();
			var bll = new MesGroup.Poly.Service();
			var factory = bll.GetFactoryByProfile(profile);
			var supplierList = new RmSupplierService().GetPage(profile);
			var userdata = new MesGroup.Account.Service().GetUser(userKey, false);

			// The stock of the first check row's batch decides the NCC stock organisation.
			// List.First requires at least one check row.
			var batchMaterial = new RmMaterialBatchAccessor(profile, Lang).GetByPoId(list.First().PBatchNo.ToString());
			int Total = 0;
			// Fetches up to 99999 stocks on page 1 and picks the one with the batch's StockId.
			// When none matches, pk_org falls back to an empty string.
			var rStockRes = new RmStockAccessor(profile, Lang).GetStockList(1, 99999, "false", ref Total).Find(x => x.Id == batchMaterial.StockId);

			// The check record from RmMaterialBackService supplies the work order and the
			// applicant name. The work order's product code and sale order come from PolyAccessor.
			var srt = new RmMaterialBackService().GetMetailCheck(profile, key);
			WoInfo wo = new WoInfo();
			using (var poly = new PolyAccessor(profile))
			{
				wo = poly.GetWorkOrderBaseInfo(srt.workOrder);
			}

			var applyuserdata = new MesGroup.Account.Service().GetUserByName(srt.applicant);
			// The applicant's workcode fills the NCC type, registrant and auditor fields, so a
			// missing applicant stops the sync.
			if (applyuserdata.IsNull())
			{
				return "申请人账号在仓库中不存在";
			}
			string department = string.Empty;
			string returndepartment = check.StockReturnDepartment;//退料部门赋值
			// Both departments must be non-empty even though only one is used. Status 2 sends the
			// return department and status 3 sends the out department.
			if (returndepartment == "")
			{
				return "盘点退料单" + check.StockReturnNo + "退料部门未选择";
			}
			string outdepartment = check.OutReturnDepartment;//发料部门
			if (outdepartment == "")
			{
				return "盘点退料单" + check.StockReturnNo + "发料部门未选择";
			}
			if (status == 2)
				department = returndepartment;
			if (status == 3)
				department = outdepartment;
			// NCC material info is requested for the work order's product. An empty reply aborts
			// the sync. Its F_MAT node becomes cvmiitem on every body row.
			var infostring = new MesGroup.MeltezaNccClient().GetMaterialInfo(wo.product_code);
			if (infostring == "") return "获取NCC主物料错误";

			var json = Json.From(infostring);

			var ListNum = json["F_MAT"];
			foreach (var li in list)
			{
				// The updates are collected into one statement batch that runs later inside the
				// transaction. SqlNumber wraps the quantity in parentheses, e.g. normal "+" and
				// "12.5" give ISNULL(MES_Balance,0) +(12.5).
				sqlstring.Append("update rm_material_batch set MES_Balance = ISNULL(MES_Balance,0) " + normal + SqlNumber(li.PBatchNumber) + "  where Number='" + SqlText(li.PBatchNo) + "';");
				var item = new RmMaterialBatchAccessor(profile, Lang).GetBatchBackInfoByNumber(li.PBatchNo, "", "false").Item1;


				string pbatchNumberStr;
				// All three quantity fields follow the same rule. With "+", a "-" is prefixed, so
				// "12.5" becomes "-12.5". Otherwise the raw text is used, or an empty string when
				// it is null.
				if (normal == "+") pbatchNumberStr = "-" + li.PBatchNumber; else pbatchNumberStr = li.PBatchNumber ?? "";
				string sumNumberStr;
				if (normal == "+") sumNumberStr = "-" + li.PBatchNumber; else sumNumberStr = li.PBatchNumber ?? "";
				string qtyStr;
				if (normal == "+") qtyStr = "-" + li.PBatchNumber; else qtyStr = li.PBatchNumber ?? "";

				// The supplier code is resolved through AgentSupplierId and is an empty string
				// when not found. cbiztype defaults to "0101" when backType is null.
				dt1.Add( new
				{
					rowindex = "",
					itemcode = item.MaterialCode,//物料编码
					unitid = item.cunitid,//主计量单位
					cfirstunitid = item.castunitid,//库存单位
					vchangerate = item.vchangerate,//库存单位换算率
					cvmibatchcodename = pbatchNumberStr,//批次号
					nnum = sumNumberStr,//辅计量数量
					nastnum = qtyStr,//数量
					crowoutsupplyid = supplierList.Find(x => x.Id == item.AgentSupplierId)?.Code ?? "",//业务方供应商
					ccustomer_subid = wo.sale_order,//收货客户
					dbilldateNow = wo.workorder,//生产订单
					cbiztype = backType ?? "0101",//业务类型
					cvmivmiasscustname = "",//收货客户
					vnotebody = "",
					cvmiitem = ListNum.ToString()//物料辅助属性
				}) ;

			}
			// All head dates use backTime. The applicant's workcode fills the type, registrant and
			// auditor fields, and the operating user's workcode fills the receiving and salesman
			// fields.
			erpjsondata = new object[]
			{
				new
				{
					head = new
					{
						pk_billtype = "001",// 单据类型
						pk_group = factory.oa_companycode,// 公司
						pk_org = rStockRes?.Code ?? "", // 库存组织
						pk_org_v = "",// 库存组织
						cwarehouseid = "4D-Cxx-01",// 仓库
						dbilldate = backTime,// 单据日期
						cbodywarehouseid = userdata.workcode,// 收货库存组织
						vtrantypecode = applyuserdata.workcode,// 收发类型
						fisconsigncheck = department ?? "",// 
						frowmanualflag = department ?? "",// 
						frctflag = "2",// 
						cregister = applyuserdata.workcode,// 登记人
						cauditpsn = applyuserdata.workcode,// 审批人
						cbizid = userdata.workcode,// 业务员
						cauditdate = backTime,// 审批日期
						dproducedate = backTime,// 生产日期
						cproject = "",// 财务项目
						varrordate = backTime,// 预计签收日期
					},
					body = dt1.ToArray()
				}
			};

			return InTransaction(new Func<string>(() =>
			{
				// Runs every balance update collected above as one call.
				var execres = Execute(sqlstring.ToString(), null);
				if (!execres.Success)
				{
					return execres.Message;
				}

				// The affected-row count reported for the batch must equal the number of check
				// rows. Otherwise a mismatch message is returned before the header or NCC is
				// touched.
				if (execres.Rows != list.Count())
				{
					return "批次数量成功数量与实际操作数量不符";
				}

				// The status decides which time and handler pair is filled. Convert.ToDateTime
				// throws when backTime cannot be parsed.
				if (status == 2)
				{
					check.ReturnTime = Convert.ToDateTime(backTime).Lucid(true, true, true, false);
					check.HandlerKey = userdata.Key;
					check.HandlerName = userdata.Name;
				}
				else if (status == 3)
				{
					check.OutTime = Convert.ToDateTime(backTime).Lucid(true, true, true, false);
					check.OutHandlerKey = userdata.Key;
					check.OutHandlerName = userdata.Name;
				}
				check.status = status.ToString();

				// The NCC posting happens after the balance update and inside the same callback.
				// SaveBinding records the response against the check record.
				if (MeltezaNccClient.Required)
				{
					//NCC对接
					string response = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", erpjsondata);
					MeltezaNccClient.SaveBinding<MesMetailCheck>(srt, response, "Profile = " + profile);
					var json1 = Json.From(response);




					// On failure the response text is cut just before the errorStack marker for
					// the log, e.g. ..."message":"x","errorStack":"... keeps the text up to "x".
					// NccResult 3 marks the failure.
					if (json1["success"] == "false")
					{
						var responseMsg = json1.ToString();
						int msgIndex = responseMsg.IndexOf("\",\"errorStack\":\"");
						if (msgIndex > 0)
							responseMsg = responseMsg.Substring(0, msgIndex);

						check.NccErrMsg = json1["message"].ToString();
						check.NccResult = 3;
						Logger.Write("月末盘点材料退库对接NCC", "/nccloud/api/ic/materialoutext/savesign", "材料退库对接NCC", Json.From(erpjsondata, false, -1, false).ToString(), responseMsg);
						return "月末盘点材料退库对接NCC返回错误" + json1["message"].ToString();
					}
					//返回退料单号
					try
					{
						string resultstring = "";
						// "ic.MaterialOutHeadVO" is renamed to "icMaterialOutHeadVO" so that it
						// can map onto the iccData property. The first element's vbillcode becomes
						// NccReturnNO or NccReturnOutNO, depending on status.
						var datastring = json1["data"].ToString().Replace("ic.MaterialOutHeadVO", "icMaterialOutHeadVO");

						resultstring = Json.DeserializeArray<iccData>(datastring, false).FirstOrDefault()?.icMaterialOutHeadVO?.vbillcode;
						check.Updated = DateTime.Now.Stamp();
						check.NccResult = 2;
						if (status == 2)
						{
							check.NccReturnNO = resultstring;
						}
						else if (status == 3)
						{
							check.NccReturnOutNO = resultstring;
						}
					}
					catch (Exception e)
					{
						// A parse failure is logged and swallowed, so the check is still updated.
						// NccResult is left unchanged when the failure comes before it is set.
						Logger.Write("CheckMetalSync", "保存 NCC 单号失败", e.Message);
					}
				}

				// Writes the modified check back. A non-empty result is logged and returned as the
				// error.
				string result = Update<MesMetailCheck>(check);
				if (result.NotEmpty())
				{
					Logger.Write("NCC保存回写失败");
					return result;
				}
				return null;
			}));


		}

		/// <summary>
		/// 盘点退料驳回
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="no"></param>
		/// <param name="status"></param>
		/// <param name="remark"></param>
		/// <param name="userId"></param>
		/// <param name="userName"></param>
		/// <returns></returns>
		public string MetailBackRejection(string profile, string no, string status, string remark, string userId, string userName)
		{
			// Sets the status, remark, update stamp and handler on every return row with that
			// number. All text is escaped with SqlText.
			string sql = $"UPDATE rm_stock_return set status ='{SqlText(status)}' ,Remark='{SqlText(remark)}',_updated={DateTime.Now.Stamp()},HandlerKey='{SqlText(userId)}',HandlerName='{SqlText(userName)}'  where StockReturnNo ='{SqlText(no)}'";


			return InTransaction(new Func<string>(() =>
			{
				var execres = Execute(sql, null);
				if (!execres.Success)
				{
					return execres.Message;
				}
				//添加回写任务
				var datasource = new
				{
					Id = no,//任务讯中心ID
					chargebackstatus = status, //状态判断 2确认 3删除
					remark = remark,//备注
					handlerName = userName,//操作人name
				};

				using (new PolyAccessor(profile))
				{
				}
				// Queues a "MetailBack" write-back task carrying the number, status, remark and
				// handler as JSON. A null result throws instead of returning a message.
				if (new RmTaskService(Source, true).Add(profile, "MetailBack", Json.SerializeObject(datasource), true) == null)
				{
					throw new Exception("添加回写任务失败。");
				}
				return null;
			}));
		}


		/// <summary>
		/// 处理退料
		/// </summary>
		/// <returns></returns>
		public string MetailBack(string profile, string no, string status, string remark, string userId, string userName, string areacode, string ProductCode, List<RmPBatch> plist, string backTime, string outType)
		{
			var psql = new StringBuilder();
			var csql = new StringBuilder();
			object[] erpjsondata = { };

			// Finds the return by number through GetPage and takes the first of up to 10 rows. A
			// missing return stops the method before anything is prepared.
			var srt = new RmMaterialBackService().GetPage(profile, no, "", 1, 10, "false").DataList.FirstOrDefault();
			if (!srt)
				return "单据【" + no + "】不存在。";

			var outloglist = new List<RStockOutLog>();
			// Joins active child rows to sub-batches by number. ChilhKey holds the sub-batch key
			// and is empty when no sub-batch matched the left join.
			var sqlList = Query<One.Wms.model.ChildrenBackSqlData>(@$"select *, b._key ChilhKey from rm_stock_return_cbatch a
						left join 	rm_material_sub_batch b on a.CBatchNo=b.SubNumber where  a.StockReturnNo='{SqlText(no)}' and a._flag=1", null);
			foreach (var li in plist)
			{
				// Each returned parent quantity is added back to StockNum and the batch status is
				// set to 5. A stock-out log with the negated quantity is also prepared, e.g.
				// SumNumber "4" gives StockOutQty -4.
				psql.Append("update rm_material_batch set StockNum +=" + SqlNumber(li.SumNumber) + "  ,Status=5   where  Number = '" + SqlText(li.PBatchNo) + "';");
				var item = new RmMaterialBatchAccessor(profile, Lang).GetBatchBackInfoByNumber(li.PBatchNo, "", "false").Item1;

				// 追加出库记录
				var stocklog = new RStockOutLog { Profile=profile ,
							BatchId = item.Key,
							BatchNumber = item.Number,
							Status = 1,
							CreateTime = DateTime.Now.Lucid(true, true, true, true),
							StockOutQty = Convert.ToDouble(li.SumNumber) * -1,
							WorkOrder =srt.workOrder,
							MaterialCode= item.MaterialCode,
							StockId= li.stockKey,
							StockName = li.stockName,
							AreaCode = srt.Workshop,
							OutTime =backTime,
							LineStockName = li.LocationName,
							LineStockId = li.LocationId,
							ReceiptDocNo=item.ReceiptDocNo
						};
				stocklog.parent_key = srt.Key;
				stocklog.OperatorCode = userName;
				outloglist.Add(stocklog);
			}
			foreach (var li in sqlList)
			{
				// Only child rows that matched a sub-batch add their quantity back to it and reset
				// StockOutStatus to 0.
				if (!string.IsNullOrEmpty(li.ChilhKey))
				{
					csql.Append("update rm_material_sub_batch set StockNum +=" + SqlNumber(li.CBatchNumber) + ",StockOutStatus=0  where  SubNumber = '" + SqlText(li.CBatchNo) + "';");
				}
			}

			// The NCC payload is built before the transaction. When the return department is
			// empty, the applicant's department code is used, which requires both the applicant
			// and the department to exist.
			if (MeltezaNccClient.Required)
			{
				//NCC对接
				var wo = new WoInfo();
				using (var poly = new PolyAccessor(profile))
				{
					wo = poly.GetWorkOrderBaseInfo(srt.workOrder);
				}
				var applydata = new MesGroup.Account.Service().GetUserByName(srt.applicant);
				string department = srt.StockReturnDepartment ?? "";//退料部门赋值

				if (department == "")
				{ //如果部门没有从OA拿到，则以退料人的部门
					if (applydata.IsNull())
						return "申请人不存在。";
					var applyDepartment = new MesGroup.Business.Service().GetDepartment().Find(x => x.id == applydata.department);
					if (applyDepartment == null)
						return "申请人部门不存在。";
					department = applyDepartment.departmentcode;
				}

				var userdata = new MesGroup.Account.Service().GetUser(userId, false);

				int Total = 0;
				// The stock organisation comes from the stock of the first returned parent row.
				var rStockRes = new RmStockAccessor(profile, Lang).GetStockList(1, 99999, "false", ref Total).Find(x => x.Id == plist.FirstOrDefault().stockKey);

				var bll = new MesGroup.Poly.Service();
				var factory = bll.GetFactoryByProfile(profile);
				var supplierList = new RmSupplierService().GetPage(profile);

				List<object> dt1 = new List<object>();
				var infostring = new MesGroup.MeltezaNccClient().GetMaterialInfo(wo.product_code);
				if (infostring == "") return "获取NCC主物料错误";

				var json = Json.From(infostring);

				var ListNum = json["F_MAT"];
				// Each parent row becomes one body row. Its quantities are negated by prefixing
				// "-", e.g. "4" becomes "-4".
				foreach (var li in plist)
				{
					var batch = new RmMaterialBatchAccessor(profile, Lang).GetBatchBackInfoByNumber(li.PBatchNo, "", "false").Item1;

					dt1.Add(new
					{
						rowindex = "",
						itemcode = batch.MaterialCode ?? "",//物料编码
						unitid = batch.cunitid ?? "",//主计量单位
						cfirstunitid = batch.castunitid ?? "",//库存单位
						vchangerate = batch.vchangerate ?? "",//库存单位换算率
						cvmibatchcodename = "-" + li.SumNumber,//批次号
						nnum = "-" + li.SumNumber,//辅计量数量
						nastnum = "-" + li.SumNumber,//数量
						crowoutsupplyid = supplierList.Find(x => x.Id == batch.AgentSupplierId)?.Code ?? "",//业务方供应商

						ccustomer_subid = wo.sale_order ?? "",//收货客户
						dbilldateNow = wo.workorder ?? "",//生产订单
						cbiztype = outType,//业务类型
						cvmivmiasscustname = "",//收货客户
						vnotebody = "",
						cvmiitem = ListNum ?? ""//物料辅助属性
					});
				}
				erpjsondata = new object[]
				{
					new
					{
						head = new
						{
							pk_billtype = "001",// 单据类型
							pk_group = factory.oa_companycode ?? "",// 公司
							pk_org = rStockRes?.Code ?? "",//库存组织
							pk_org_v = "",// 库存组织
							cwarehouseid = "4D-Cxx-01",// 仓库
							dbilldate = backTime ?? "",// 单据日期
							cbodywarehouseid = userdata.workcode ?? "",// 收货库存组织
							vtrantypecode = applydata.workcode ?? "",// 收发类型
							fisconsigncheck = department,//
							frowmanualflag = department,//
							frctflag = "2",//
							cregister = applydata.workcode ?? "",// 登记人
							cauditpsn = applydata.workcode ?? "",// 审批人
							cbizid = userdata.workcode ?? "",// 业务员
							cauditdate = backTime ?? "",// 审批日期
							dproducedate = backTime ?? "",// 生产日期
							cproject = "",// 财务项目
							varrordate = backTime ?? "",// 预计签收日期
						},
						body = dt1.ToArray()
					}
				};
			}

			var taskinfo = string.Empty;
			// The return header is loaded before the transaction. It is changed in memory and
			// written back inside the callback.
			var stockReturn = Query<StockReturn>($"select * from rm_stock_return where StockReturnNo='{SqlText(no)}' and _flag=1", null).FirstOrDefault();
			return InTransaction(new Func<string>(() =>
			{
				// The parent stock updates must succeed. The child updates run only when at least
				// one child matched a sub-batch.
				var execres = Execute(psql.ToString(), null);
				if (!execres.Success)
				{
					return execres.Message;
				}

				if (csql.ToString() != "")
				{
					var csqlres = Execute(csql.ToString(), null);
					if (!csqlres.Success)
					{
						return csqlres.Message;
					}
				}
				if (MeltezaNccClient.Required)
				{
					//NCC对接
					string response = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", erpjsondata);
					// The bill code returned by SaveBinding becomes NccStockReturnNo and the
					// NccReturnNO of every out log.
					var vbillcode = MeltezaNccClient.SaveBinding<StockReturn>(srt.Key, response, "Profile = " + profile);
					var json1 = Json.From(response);




					// On failure, the message is captured first. Trimming, logging and marking the
					// header with NccResult 3 are wrapped so that any error there cannot change
					// the returned message.
					if (json1["success"] == "false")
					{
						var msg = json1?["message"] ?? "";
						try
						{
							var responseMsg = json1.ToString();
							int msgIndex = responseMsg.IndexOf("\",\"errorStack\":\"");
							if (msgIndex > 0)
								responseMsg = responseMsg.Substring(0, msgIndex);
							if (stockReturn)
							{
								stockReturn.NccErrMsg = json1["message"] ?? "";
								stockReturn.NccResult = 3;
							}
							Logger.Write("材料退库对接NCC", "/nccloud/api/ic/materialoutext/savesign", "材料退库对接NCC", Json.From(erpjsondata, false, -1, false), responseMsg);
						}
						catch
						{ }
						return "材料退库对接NCC返回错误：" + msg;
					}
					//返回退料单号NccReturnNO


					var resultstring = Json.From(json1["data"])?.GetItems().FirstOrDefault()?["ic.MaterialOutHeadVO"];
					var responseCgeneralhid = Json.From(resultstring)?["cgeneralhid"];

					// Marks the return as status "2" with the NCC number, the cgeneralhid and the
					// chosen out type.
					if (stockReturn)
					{
						stockReturn.status = "2";
						stockReturn.Remark = remark;
						stockReturn.HandlerKey = userId;
						stockReturn.HandlerName = userName;
						stockReturn.OutTime = backTime;
						stockReturn.NccStockReturnNo = vbillcode;
						stockReturn.NccResult = 2;
						stockReturn.NccStoReturnCgeneralhid = responseCgeneralhid ?? "";
						stockReturn.type = outType;
					}
					outloglist.ForEach(x => x.NccReturnNO = vbillcode);
				}
				else
				{
					// Without NCC, the return is still marked status "2" with the remark, handler
					// and out time.
					if (stockReturn)
					{
						stockReturn.status = "2";
						stockReturn.Remark = remark;
						stockReturn.HandlerKey = userId;
						stockReturn.HandlerName = userName;
						stockReturn.OutTime = backTime;
					}
				}

				if (stockReturn)
				{
					Update<StockReturn>(stockReturn);
				}

				// The stock-out logs are inserted after the header update. An insert failure
				// throws rather than returning a message.
				if (outloglist.Count > 0)
				{
					var execOutLog = Insert<RStockOutLog>(outloglist);
					if (!execOutLog.Success)
					{
						throw new Exception(execOutLog.Message);
					}
				}

				//添加回写任务
				var datasource = new
				{
					Id = no,//任务讯中心ID
					chargebackstatus = status, //状态判断 2确认 3删除
					remark = remark,//备注
					handlerName = userName,//操作人name
				};
				// The task payload has the same shape as the one in MetailBackRejection. A null
				// result from Add throws.
				taskinfo = Json.SerializeObject(datasource);
				if (new RmTaskService(Source, true).Add(profile, "MetailBack", taskinfo, true) == null)
				{
					throw new Exception("添加回写任务失败。");
				}
				return null;
			}));
		}


		/// <summary>
		///重工-- 处理退料，添加发料记录 领料记录
		/// </summary>
		/// <returns></returns>
		public string MetailRemove(string profile, string no, string status, string remark, string newWorkorder, string userId, string userName, string areacode, string ProductCode, List<RmPBatch> plist, string backTime, string outType)
		{
			Logger.Write("MetailRemove", "Begin");
			// Rework return: each returned quantity leaves the source work order and is issued to
			// newWorkorder. The header must exist or the method stops at once.
			var srt = new RmMaterialBackService().GetPage(profile, no, "", 1, 10, "false")?.DataList.FirstOrDefault();
			if (srt == null)
				return "单据【" + no + "】不存在。";

			//出库记录
			var outloglist = new List<RStockOutLog>();

			//入库记录
			var inloglist = new List<RStockOutLog>();

			// Builds a log pair for each parent row. The out log has -SumNumber on srt.workOrder
			// and the in log has +SumNumber on newWorkorder, and otherwise the two are identical.
			foreach (var li in plist)
			{
				var item = new RmMaterialBatchAccessor(profile, Lang).GetBatchBackInfoByNumber(li.PBatchNo, "", "false").Item1;

				// 追加出库记录
				outloglist.Add(new RStockOutLog
				{
					Profile = profile,
					BatchId = item.Key,
					BatchNumber = item.Number,
					Status = 1,
					CreateTime = DateTime.Now.Lucid(true, true, true, true),
					StockOutQty = Convert.ToDouble(li.SumNumber) * -1,
					WorkOrder = srt.workOrder,
					MaterialCode = item.MaterialCode,
					StockId = li.stockKey,
					StockName = li.stockName,
					AreaCode = srt.Workshop,
					LineStockName = li.LocationName,
					LineStockId = li.LocationId,
					ReceiptDocNo = item.ReceiptDocNo,
					SecondSupplier = li.SecondSupplierCode,
					OutTime =backTime
				});

				//插入入库记录表
				inloglist.Add(new RStockOutLog
				{
					Profile = profile,
					BatchId = item.Key,
					BatchNumber = item.Number,
					Status = 1,
					CreateTime = DateTime.Now.Lucid(true, true, true, true),
					StockOutQty = Convert.ToDouble(li.SumNumber),
					WorkOrder = newWorkorder,
					MaterialCode = item.MaterialCode,
					StockId = li.stockKey,
					StockName = li.stockName,
					AreaCode = srt.Workshop,
					LineStockName = li.LocationName,
					LineStockId = li.LocationId,
					ReceiptDocNo = item.ReceiptDocNo,
					SecondSupplier = li.SecondSupplierCode,
					OutTime = backTime
				});
			}

			// bll is disposed in the finally block, whichever return or exception ends the method.
			var bll = new MesGroup.Poly.Service();
			try
			{

				object[] Inerpjsondata = { };
				object[] Outerpjsondata = { };
				List<StockOutLogInfo> listOutLogInfo = new List<StockOutLogInfo>();//出库记录
				var supplierList = new RmSupplierService().GetPage(profile);

				var factory = bll.GetFactoryByProfile(profile);
				var userdata = bll.Account.GetUser(userId, false);
				var applyuserdata = bll.Account.GetUserByName(srt.applicant);
				// The applicant and the applicant's department are required here, because both the
				// return department and the out department fall back to that department code.
				if (!applyuserdata)
				{
					return "申请人不存在。";
				}

				var applyDepartment = bll.Business.GetDepartment().Find(x => x.id == applyuserdata.department);
				if (applyDepartment == null)
				{
					return "申请人部门不存在。";
				}

				string department = srt.StockReturnDepartment ?? "";//退料部门赋值

				if (department == "")
				{ //如果部门没有从OA拿到，则以退料人的部门
					department = applyDepartment.departmentcode;
				}
				string outdepartment = srt.OutReturnDepartment ?? "";//发料部门

				if (outdepartment == "")
				{ //如果部门没有从OA拿到，则以退料人的部门
					outdepartment = applyDepartment.departmentcode;
				}


				var wo = new WoInfo();
				List<BomInfo> bomlist = new List<BomInfo>();
				using (var poly = new PolyAccessor(profile))
				{
					//重工目的工单的信息
					wo = poly.GetWorkOrderBaseInfo(srt.NworkOrder);
					if (wo == null)
						return "工单【" + srt.NworkOrder + "】不存在。";
					//重工目的工单的BOM信息
					bomlist = poly.GetWoEBom(wo.product_code, newWorkorder);
					if (bomlist == null || bomlist.Count == 0)
					{
						return "该工单bom未维护";
					}
				}


				//重工来源工单的信息
				WoInfo oldwo = new WoInfo();
				using (var poly = new PolyAccessor(profile))
				{

					// Reads the source work order of the return, whose sale order and number go on
					// the negative NCC rows.
					oldwo = poly.GetWorkOrderBaseInfo(srt.workOrder);
				}
				if (oldwo == null)
					return "工单【" + srt.workOrder + "】不存在。";


				Logger.Write("MetailRemove", "已确定工单号。", srt.workOrder, srt.NworkOrder);

				#region NCC对接
				if (MeltezaNccClient.Required)
				{
					int nNCCTotal = 0;
					// The stock organisation comes from the StockId of the first out log, or an
					// empty string when nothing matches.
					var nCCrStockRes = new RmStockAccessor(profile, Lang).GetStockList(1, 99999, "false", ref nNCCTotal).Find(x => x.Id == outloglist.FirstOrDefault()?.StockId);
					string nCCrStockResCode = nCCrStockRes?.Code ?? "";

					#region 物料主物料获取
					// oldListNum comes from the target work order's product and oldListLotNum from
					// the source work order's product. Negative rows use oldListLotNum and
					// positive rows use oldListNum.
					var oldinfostring = new MesGroup.MeltezaNccClient().GetMaterialInfo(wo.product_code);
					if (oldinfostring.IsEmpty()) return "获取NCC主物料错误：NCC 响应为空。";

					var oldjson = Json.From(oldinfostring);
					if (oldjson == null || !oldjson.IsObject) return "获取NCC主物料错误：NCC 响应不是 Json 格式。";

					var oldListNum = oldjson["F_MAT"];

					var oldNumInfoString = new MesGroup.MeltezaNccClient().GetMaterialInfo(oldwo.product_code);
					if (oldNumInfoString.IsEmpty()) return "获取NCC主物料错误：NCC 响应为空。";

					var oldNumJson = Json.From(oldNumInfoString);
					if (oldNumJson == null || !oldNumJson.IsObject) return "获取NCC主物料错误：NCC 响应不是 Json 格式。";

					var oldListLotNum = oldNumJson["F_MAT"];
					#endregion

					List<object> dt1 = new List<object>();
					List<object> dtOut = new List<object>();
					// Each parent produces two rows: a negative one against the source work order
					// in dt1 and a positive one against newWorkorder in dtOut. A missing batch
					// aborts the method.
					foreach (var li in plist)
					{
						var itembatch = new RmMaterialBatchAccessor(profile, Lang).GetBatchBackInfoByNumber(li.PBatchNo, "", "false")?.Item1;
						if (itembatch == null)
						{
							return "母批不存在。";
						}
						string inSupplierCode = supplierList.Find(x => x.Id == itembatch.AgentSupplierId)?.Code ?? "";


						dt1.Add(new
						{
							rowindex = "",
							itemcode = itembatch.MaterialCode,//物料编码
							unitid = itembatch.cunitid,//主计量单位
							cfirstunitid = itembatch.castunitid,//库存单位
							vchangerate = itembatch.vchangerate,//库存单位换算率
							cvmibatchcodename = "-" + li.SumNumber,//批次号
							nnum = "-" + li.SumNumber,//辅计量数量
							nastnum = "-" + li.SumNumber,//数量
							crowoutsupplyid = inSupplierCode,//业务方供应商
							ccustomer_subid = oldwo.sale_order,//收货客户
							dbilldateNow = oldwo.workorder,//生产订单
							cbiztype = outType,//业务类型
							cvmivmiasscustname = "",//收货客户
							vnotebody = "",
							cvmiitem = oldListLotNum ?? ""//物料辅助属性
						});
						dtOut.Add(new
						{
							rowindex = "",
							itemcode = itembatch.MaterialCode,//物料编码
							unitid = itembatch.cunitid,//主计量单位
							cfirstunitid = itembatch.castunitid,//库存单位
							vchangerate = itembatch.vchangerate,//库存单位换算率
							cvmibatchcodename = li.SumNumber,//批次号
							nnum = li.SumNumber,//辅计量数量
							nastnum = li.SumNumber,//数量
							crowoutsupplyid = inSupplierCode,//业务方供应商
							ccustomer_subid = wo.sale_order,//收货客户
							dbilldateNow = newWorkorder,//生产订单
							cbiztype = outType,//业务类型
							cvmivmiasscustname = "",//收货客户
							vnotebody = "",
							cvmiitem = oldListNum ?? "" //物料辅助属性

						});
					}
					// The first document uses the return department and the applicant as
					// registrant and auditor.
					Inerpjsondata = new object[]
					{
						new
						{
							head = new
							{
								pk_billtype = "001",// 单据类型
								pk_group = factory.oa_companycode,// 公司
								pk_org = nCCrStockResCode,//库存组织
								pk_org_v = "",// 库存组织
								cwarehouseid = "4D-Cxx-01",// 仓库
								dbilldate = backTime,// 单据日期
								cbodywarehouseid = userdata.workcode,// 收货库存组织
								vtrantypecode = applyuserdata.workcode,// 收发类型
								fisconsigncheck = department ?? "",//
								frowmanualflag = department ?? "",//
								frctflag = "2",//
								cregister = applyuserdata.workcode,// 登记人
								cauditpsn = applyuserdata.workcode,// 审批人
								cbizid = userdata.workcode,// 业务员
								cauditdate = backTime,// 审批日期
								dproducedate = backTime,// 生产日期
								cproject = "",// 财务项目
								varrordate = backTime,// 预计签收日期
							},
							body = dt1.ToArray()
						}
					};

					// The second document uses the out department, adds cstordocid from backTime,
					// and has the operating user as registrant and auditor.
					Outerpjsondata = new object[]
					{
						new
						{
							head = new
							{
								pk_billtype = "001",// 单据类型
								pk_group = factory.oa_companycode,// 公司
								pk_org = nCCrStockResCode,//库存组织
								pk_org_v = "",// 库存组织
								cwarehouseid = "4D-Cxx-01",// 仓库
								dbilldate = backTime,// 单据日期
								cstordocid = backTime,// 单据日期
								cbodywarehouseid = userdata.workcode,// 收货库存组织
								vtrantypecode = applyuserdata.workcode,// 收发类型
								fisconsigncheck = outdepartment ?? "",//
								frowmanualflag = outdepartment ?? "",//
								frctflag = "2",//
								cregister = userdata.workcode,// 登记人
								cauditpsn = userdata.workcode,// 审批人
								cbizid = userdata.workcode,// 业务员
								cauditdate = backTime,// 审批日期
							},
							body = dtOut.ToArray()
						}
					};

					Logger.Write("MetailRemove", "已确定 NCC 请求的参数。");
				}


				#endregion

				var AddBatch = new List<MESBatchAddModel>();
				var AddSubBatch = new List<MESBatchAddModel>();


				BomInfo bomlistonly = new BomInfo();
				RMaterialBatch batch = new RMaterialBatch();
				// Builds the batch records to be added in MES for newWorkorder. Logs without a
				// SubBatchId take the parent branch.
				foreach (var logInfo in outloglist)
				{
					if (logInfo.SubBatchId.IsEmpty())
					{
						//判断是母批

						batch = new RmMaterialBatchAccessor(profile, Lang).GetBatchBackInfoByNumber(logInfo.BatchNumber, "", "false").Item1;

						//查询器件属性 料品号=
						bomlistonly = bomlist.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);
						// A material absent from the target BOM throws a message naming the work
						// order and the material. This happens before the transaction, so nothing
						// has been written yet.
						if (bomlistonly.IsNull())
						{
							throw new Exception($"{newWorkorder}工单中，用不到料号{batch.MaterialCode},请检查");
						}
						// The matching input row supplies the parent quantity from PBatchNumber
						// and its CList children. Each child takes CBatchNumber, its own number
						// and the batch's OriginalBatchNo.
						var pdata = plist.Find(s => s.PBatchNo == logInfo.BatchNumber);
						MESBatchAddModel Pitem = new MESBatchAddModel();
						Pitem.WorkOrder = newWorkorder;//工单
						Pitem.MaterialCode = batch.MaterialCode;//料品号
						Pitem.BatchNumber = pdata.PBatchNo;//批次号
						Pitem.MaterialTypeCode = bomlistonly.part_type;//MaterialTypeCode
						Pitem.Uom = bomlistonly.uom;//单位
						Pitem.Number = pdata.PBatchNumber.Double();//数量

						Pitem.SerialRequirement = Convert.ToDouble(bomlistonly.serial_requirement);//状态
						var suppliers = supplierList.Find(x => x.Id == batch.SupplierId);

						if (!suppliers.IsNull())
						{

							Pitem.SupplierName = suppliers.Name;//供应商
							Pitem.SupplierCode = suppliers.Code;//供应商代码
						}
						// The second supplier is matched by the code carried on the log. The
						// parent supplier is matched by the batch's SupplierId.
						var secondSpplier = supplierList.Find(x => x.Code == logInfo.SecondSupplier);
						if (!secondSpplier.IsNull())
						{

							Pitem.SecondSupplierName = secondSpplier.Name;//供应商
							Pitem.SecondSupplierCode = secondSpplier.Code;//供应商代码
						}
						AddBatch.Add(Pitem);

						//追加子批
						foreach (var li in pdata.CList)
						{
							MESBatchAddModel item = new MESBatchAddModel();
							item.WorkOrder = newWorkorder;//工单
							item.MaterialCode = batch.MaterialCode;//料品号
							item.BatchNumber = batch.Number;//批次号
							item.MaterialTypeCode = bomlistonly.part_type;//MaterialTypeCode
							item.Uom = bomlistonly.uom;//单位
							item.Number = li.CBatchNumber.Double();//数量
							item.SubBatchNumber = li.CBatchNo;//子批码
							item.SupplierBatchNo = batch.OriginalBatchNo;//料厂批次
							item.SerialRequirement = Convert.ToDouble(bomlistonly.serial_requirement);//状态

							item.SecondSupplierName = secondSpplier?.Name;//供应商
							item.SecondSupplierCode = secondSpplier?.Code;//供应商代码

							item.SupplierName = suppliers?.Name;//供应商
							item.SupplierCode = suppliers?.Code;//供应商代码
							AddSubBatch.Add(item);

						}
					}
					else
					{
						//判断是子批


						var resu = new RmMaterialBatchAccessor(profile, Lang).GetBatchBackInfoByNumber(logInfo.BatchNumber, logInfo.SubBatchNumber, "false");//校验数据
						batch = resu.Item1;

						//查询器件属性 料品号=
						bomlistonly = bomlist.FirstOrDefault(x => x.bom_part_nbr == batch.MaterialCode);


						var scbatch = resu.Item2;
						MESBatchAddModel item = new MESBatchAddModel();
						item.WorkOrder = newWorkorder;//工单
						item.MaterialCode = batch.MaterialCode;//料品号
						item.BatchNumber = batch.Number;//批次号
						item.MaterialTypeCode = bomlistonly.part_type;//MaterialTypeCode
						item.Uom = bomlistonly.uom;//单位
						item.Number = logInfo.StockOutQty;//数量
						item.SubBatchNumber = scbatch.SubNumber;//子批码
						item.SupplierBatchNo = batch.SupplierBatchNumber;//料厂批次
						item.SerialRequirement = Convert.ToDouble(bomlistonly.serial_requirement);//状态
						var suppliers = supplierList.Find(x => x.Id == batch.SupplierId);
						if (!suppliers.IsNull())
						{

							item.SupplierName = suppliers.Name;//供应商
							item.SupplierCode = suppliers.Code;//供应商代码
						}
						var secondSpplier = supplierList.Find(x => x.Code == logInfo.SecondSupplier);
						if (!secondSpplier.IsNull())
						{

							item.SecondSupplierName = secondSpplier.Name;//供应商
							item.SecondSupplierCode = secondSpplier.Code;//供应商代码
						}
						AddSubBatch.Add(item);

					}
				}

				Logger.Write("MetailRemove", "已确定批次。");

				var stockReturn = Query<StockReturn>($"select * from rm_stock_return where StockReturnNo='{SqlText(no)}' and _flag=1", null).FirstOrDefault();
				Logger.Write("MetailRemove", "Transaction");
				// The callback posts the negative document first, tagged "in", and the positive
				// document second, tagged "out". A failure on the first returns before the second
				// is sent.
				var resultq = InTransaction(new Func<string>(() =>
				{
					if (MeltezaNccClient.Required)
					{
						#region NCC 发料入库
						string response = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", Inerpjsondata);
						var vbillcode = MeltezaNccClient.SaveBinding<StockReturn>(srt.Key, response, "in");
						var json1 = Json.From(response);

						// A response that is not usable JSON returns a message. The errorStack
						// marker here omits the trailing colon used in MetailBack.
						if (!json1 || !json1.Available()) return "NCC 接口没有返回 JSON 结果。";
						if ((json1["success"] ?? "") == "false")
						{
							var msg = json1["message"] ?? "";
							try
							{
								var responseMsg = json1.ToString();
								int msgIndex = responseMsg.IndexOf("\",\"errorStack\"");
								if (msgIndex > 0)
									responseMsg = responseMsg.Substring(0, msgIndex);
								Logger.Write("材料退库对接NCC", "/nccloud/api/ic/materialoutext/savesign", "材料退库对接NCC", Json.From(Inerpjsondata, false, -1, false), responseMsg);
								if (stockReturn)
								{
									stockReturn.NccErrMsg = msg;
									stockReturn.NccResult = 3;
									stockReturn.type = outType;
								}

							}
							catch
							{ }
							return "材料退库对接NCC返回错误" + msg;
						}

						//返回退料单号NccStockReturnNo
						var responeData = Json.From(json1["data"])?.GetItems().FirstOrDefault()?["ic.MaterialOutHeadVO"];

						var responseCgeneralhid = Json.From(responeData)?["cgeneralhid"];
						// Out logs receive the first posting's bill code. The in logs receive the
						// second posting's bill code below.
						outloglist.ForEach(x => x.NccReturnNO = vbillcode);
						if (stockReturn)
						{
							stockReturn.status = "2";
							stockReturn.Remark = remark;
							stockReturn.HandlerKey = userId;
							stockReturn.HandlerName = userName;
							stockReturn.OutTime = backTime;
							stockReturn.NccStockReturnNo = vbillcode;
							stockReturn.NccResult = 2;
							stockReturn.NccStoReturnCgeneralhid = responseCgeneralhid ?? "";
							stockReturn.type = outType;
						}

						#endregion
					}

					#region NCC 发料单
					if (MeltezaNccClient.Required)
					{
						//NCC对接
						string response = new MeltezaNccClient().PostJson("/nccloud/api/ic/materialoutext/savesign", Outerpjsondata);
						var vbillcode = MeltezaNccClient.SaveBinding<StockReturn>(srt.Key, response, "out");
						var json1 = Json.From(response);

						if (!json1 || !json1.Available()) return "NCC 接口没有返回 JSON 结果。";
						if ((json1["success"] ?? "") == "false")
						{
							var msg = json1["message"] ?? "";
							try
							{
								var responseMsg = json1.ToString();
								int msgIndex = responseMsg.IndexOf("\",\"errorStack\"");
								if (msgIndex > 0)
									responseMsg = responseMsg.Substring(0, msgIndex);
								Logger.Write("材料发料对接NCC", "/nccloud/api/ic/materialoutext/savesign", "材料发料对接NCC", Json.From(Outerpjsondata, false, -1, false), responseMsg);
								if (stockReturn)
								{
									stockReturn.NccOutErrMsg = msg;
									stockReturn.NccOutResult = 3;
								}

							}
							catch
							{ }
							return "材料发料对接NCC返回错误：" + msg;
						}

						//返回发料单号
						var responeData = Json.From(json1["data"])?.GetItems().FirstOrDefault()?["ic.MaterialOutHeadVO"];
						var response_cgeneralhid = Json.From(responeData)?["cgeneralhid"];
						inloglist.ForEach(x => x.NccReturnNO = vbillcode);
						if (stockReturn)
						{
							stockReturn.NccOutReturnNO = vbillcode ?? "";
							stockReturn.NccOutResult = 2;
							stockReturn.NccOutReturnCgeneralhid = response_cgeneralhid ?? "";
						}
						#endregion
					}
					else if (stockReturn)
					{
						stockReturn.status = "2";
						stockReturn.Remark = remark;
						stockReturn.HandlerKey = userId;
						stockReturn.HandlerName = userName;
						stockReturn.OutTime = backTime;
						stockReturn.type = outType;
					}

					if (stockReturn)
					{
						// A failed header update is logged and returned before any log rows are
						// inserted.
						var result = Update<StockReturn>(stockReturn);

						if (result.NotEmpty())
						{
							Logger.Write("单据" + no + "更新失败。" + result);
							return "单据" + no + "更新失败。" + result;
						}
					}
					//插入出库记录
					{
						// Both log sets are inserted in turn. Either failure throws.
						var execOut = Insert<RStockOutLog>(outloglist);
						if (!execOut.Success)
						{
							throw new Exception(execOut.Message);
						}
					}

					//插入入库记录
					{
						var execIn = Insert<RStockOutLog>(inloglist);
						if (!execIn.Success)
						{
							throw new Exception(execIn.Message);
						}
					}

					// Queues one AddBatch task per parent model and one AddSubBatch task per child
					// model. Only the final MetailBack task's result is checked.
					var taskSrv = new RmTaskService(Source, true);
					foreach (var item in AddBatch)
					{
						taskSrv.Add(profile, "AddBatch", (string)Json.From(item, false, -1, false), true);
					}
					foreach (var item in AddSubBatch)
					{
						taskSrv.Add(profile, "AddSubBatch", (string)Json.From(item, false, -1, false), true);
					}
					var datasource = new
					{
						Id = no,//任务讯中心ID
						chargebackstatus = status, //状态判断 2确认 3删除
						remark = remark,//备注
						handlerName = userName,//操作人name
					};
					if (taskSrv.Add(profile, "MetailBack", (string)Json.From(datasource, false, -1, false), true) == null)
					{
						throw new Exception("添加回写任务失败。");
					}

					return null;
				}));

				Logger.Write("MetailRemove", "Done");
				return resultq;
			}

			finally
			{
				if (bll != null) bll.Dispose();
			}
		}


		#region 81交易

		public List<RmPBatch> GetRmPBatches(string key)
		{
			// key may hold several keys separated by "','". SqlTextList escapes each one and
			// rejoins them, e.g. k1','k2 gives IN ('k1','k2') and a quote inside a key is doubled.
			var sql = $@"select * from rm_stock_return_pbatch where _flag=1 and StockReturnKey in ('{SqlTextList(key)}')";
			return Query<RmPBatch>(sql, null)
				.ToList();
		}
		public List<RmCBatch> GetRmCBatches(string key)
		{
			// Child rows are fetched the same way, matched on StockReturnKey and filtered to
			// _flag=1.
			var sql = $@"select * from rm_stock_return_cbatch where _flag=1 and StockReturnKey in ('{SqlTextList(key)}')";
			return Query<RmCBatch>(sql, null)
				.ToList();
		}


		#endregion

		/// <summary>
		/// 转义 SQL 字符串常量中的单引号。
		/// </summary>
		private static string SqlText(string value) => value?.Replace("'", "''");

		/// <summary>
		/// 转义以 "','" 分隔的多个 SQL 字符串常量。
		/// </summary>
		private static string SqlTextList(string values) => string.Join("','", (values ?? "").Split("','").Select(SqlText));

		/// <summary>
		/// 将数量格式化为 SQL 数值常量。
		/// </summary>
		private static string SqlNumber(object value) => "(" + decimal.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + ")";
	}
}
