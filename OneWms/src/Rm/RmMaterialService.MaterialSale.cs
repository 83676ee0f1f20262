/*
 * Handles raw material sale outbound records. Read methods load sale or log rows and fill in unit
 * names and a converted quantity from the material master and an ROptions unit table. The posting
 * method checks the request, then builds SQL updates, log rows and batch stock changes in memory.
 * It writes them all through one InTransaction call and, when MeltezaNccClient.Required is set,
 * posts each bill to NCC and then to an OA workflow. Every method opens its own RmMaterialAccessor
 * for the profile, disposed when the method returns. A conversion rate is a "a/b" string, and the
 * converted quantity is the quantity times b divided by a.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace One.Wms.Rm
{
    public partial class RmMaterialService : ServiceBase
    {
        /// <summary>
        /// Loads the sale detail rows for key and enriches each row from the material whose code it
        /// carries. A row whose material is not found is returned with only CastCheckNumber set,
        /// copied from CheckNumber. A unit code missing from ROptions throws, so one bad material
        /// fails the whole call.
        /// </summary>
        public List<MetailSaleDetail> GetMetailSaleDetail(string profile, string key)
        {
            using var accessor = new RmMaterialAccessor(profile, Lang);

            var list = accessor.GetSaleMetailDetail(key);
            // Units are read once before the loop and matched in memory for every row.
            var units = accessor.Query<ROptions>(1).ToList();
            foreach (var metailSaleDetail in list)
            {
                var material = accessor.GetMaterialByCode(metailSaleDetail.materialCode);
                // Set before the material check, so rows with no material, no rate or a one-part
                // rate keep the unconverted quantity.
                metailSaleDetail.CastCheckNumber = metailSaleDetail.CheckNumber;
                if (!material.IsNull())
                {
                    metailSaleDetail.vchangerate = material.vchangerate;
                    if (material.cunitid.NotEmpty())
                    {
                        metailSaleDetail.cunitid = material.cunitid;
                        // Matches on Code only; if several options share a code, the first one's
                        // Remark becomes the display name.
                        var cunit = units.FindAll(x => x.Code == material.cunitid);
                        if (cunit.Count() == 0)
                        {
                            throw new Exception("找不到代码为" + material.cunitid + "的单位，请维护数据");
                        }
                        metailSaleDetail.cunit = cunit.First().Remark;
                    }
                    if (material.castunitid.NotEmpty())
                    {
                        metailSaleDetail.castunitid = material.castunitid;
                        var castunit = units.FindAll(x => x.Code == material.castunitid);
                        if (castunit.Count() == 0)
                        {
                            throw new Exception("找不到代码为" + material.castunitid + "的单位，请维护数据");
                        }
                        metailSaleDetail.castunit = castunit.First().Remark;
                    }
                    if (material.vchangerate.NotEmpty())
                    {
                        var rate = material.vchangerate.Split("/");
                        if (rate.Length > 1)
                        {
                            metailSaleDetail.CastCheckNumber = metailSaleDetail.CheckNumber * Convert.ToDouble(rate[1]) / Convert.ToDouble(rate[0]);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 根据销售单和明细查询未审核的销售出库的领料明细
        /// </summary>
        public List<MetailSaleDetail> GetROtherMetailSaleDetail(string profile, string key, ref List<BatchSaleNum> stockList)
        {
            // The accessor is disposed when the method returns, after both queries have run.
            using var accessor = new RmMaterialAccessor(profile, Lang);
            var result = accessor.GetROtherMetailSaleDetail(key);

            // Quotes inside each material code are doubled, and the codes are joined with "','",
            // giving the inner part of a quoted SQL list. A null code becomes an empty entry.
            var batchNos = string.Join("','", result.Select(s => s.materialCode?.Replace("'", "''")).ToList());
            bool isReturn = false;
            // Only the first row's sign decides return mode: a negative number means return. An
            // empty result counts as an ordinary outbound.
            if (result.Count > 0 && result.First().number < 0)
            {
                isReturn = true;
            }
            var stockData = accessor.GetStockInfo(batchNos, isReturn);
            // The stock rows reach the caller through the ref parameter, replacing whatever list
            // it passed in.
            stockList = stockData;
            return result;
        }

        /// <summary>
        /// Posts a sale outbound for the selected batch lines and returns null on success or a
        /// message string on failure. Every check that returns early does so before InTransaction,
        /// so none of the SQL, log or batch changes built here is written. Each distinct detail key
        /// in data.list becomes one bill with its own bill number, main log and, when NCC is
        /// required, one NCC head and body.
        /// </summary>
        public string DellMetailSaleDetail(string profile, MateilSaleDell data, string userkey)
        {
            // Suppliers are loaded once and matched by Id to each batch's AgentSupplierId.
            var suppliers = new RmSupplierService().GetPage(profile);
            var factories = new ServiceBase().GetFactoriesList();
            var factory = factories
                  .FirstOrDefault(a => a.Profile == profile)?.oa_companycode;  // 工厂编码
            // Keeps the whole factory record, whose Code goes into the bill number prefix and
            // whose oa_code feeds the OA form.
            var code = factories.Find(s => s.Profile == profile);
            if (factory.IsNull())
            {
                return "未获取到厂区编码";
            }

            using var passwordService = new One.MesGroup.Poly.Service();
            // The user lookup by userkey gives the work code, the department and the ids used in
            // NCC and OA payloads. A missing user ends the call with a message.
            var owner = passwordService.Account.GetUser(userkey, false);
            if (!owner)
            {
                return "账号 " + userkey + " 不存在。";
            }
            var bill_no = "0"; //单据编号
            var workcode = owner.workcode;                                      // 获取操作人的工号
            var group = passwordService.Business.GetDepartmentById(owner.department);
            var orgcode = group?.departmentcode ?? "";                              // 获取部门编码

            using var accessor = new RmMaterialAccessor(profile, Lang);
            //修改批次库存
            var batchs = accessor.GetBatchInfo(data.list.Select(s => s.batchNo?.Replace("'", "''")).ToList().Join("','"));
            var log = new List<RMMaterialSaleLog>();
            // All lines must come from one warehouse. Zero distinct ids passes here but then finds
            // no stock and returns the no-warehouse message.
            var stockIds = TextUtility.Distinct(batchs.Select(x => x.StockId));
            if (stockIds.Count() > 1)
            {
                return "不可同时从多个仓库出库。";
            }

            var count = 0;
            // Reads the first page of stocks, up to 9999999 rows, and filters by the batch stock
            // ids in memory.
            var stock = new RmStockAccessor(profile, Lang).GetStockList(1, 9999999, "false", ref count).Where(x => stockIds.Contains(x.Id))?.ToArray(); // 获取仓库信息
            if (stock.Count() < 1)
            {
                return "没有有效的仓库。";
            }

            // The single warehouse's code is the cwarehouseid of every NCC head.
            var nccStockCode = stock.First().Code;

            var erpHead = new Dictionary<string, object>();
            var erpBody = new Dictionary<string, List<object>>();
            var mainlog2 = new Dictionary<string, RMMaterialSaleLogMain>();

            StringBuilder sqlstring = new StringBuilder();

            // Duplicate keys are removed, which keeps the dictionary Add calls below from
            // throwing.
            var keys = TextUtility.Distinct(data.list.Select(s => s.key));
            foreach (var dataKey in keys)
            {
                // Each key must exist as a sale detail record; its source and first bill fields
                // fill the NCC body lines.
                var saleDetail = accessor.Get<RMMaterialSaleDetail>(dataKey, 1);
                if (!saleDetail)
                {
                    return "表 RmOAMaterialSaleDetail 中不存在 Key = " + dataKey + " 的记录。";
                }
                var changeBills = data.list.Where(x => x.key == dataKey);
                var nowTime = DateTime.Now;
                var code1 = code?.Code;
                // The prefix is "CLXS", the factory Code, the four-digit year, and the month and
                // day padded to two digits, so month 3 becomes "03".
                var searchStart = $"CLXS{code1}{nowTime.Year.ToString()}{nowTime.Month:00}{nowTime.Day:00}";
                using (var dao = new RmTransferAccessor(profile, Lang))
                {
                    // A new bill number is built from the prefix, so bill_no is replaced on each
                    // pass and every key gets its own.
                    bill_no = dao.GetWaterNumber(searchStart, null, 5);
                }
                var skey = TextUtility.Key();

                // Main logs are kept by detail key, so the NCC response for a key can be bound to
                // its log later.
                mainlog2.Add(dataKey, new RMMaterialSaleLogMain() { Key = skey, saleNo = data.key, onlyNumber = dataKey, bill_no = bill_no, bill_date = data.nccSaleTime, operatorKey = owner.Key, operatorName = owner.Name, Project = profile, Profile = profile, CreateTime = DateTime.Now.Lucid() });
                // When NCC is not required, no heads or bodies are built and only the local
                // records are written.
                if (MeltezaNccClient.Required)
                {
                    erpHead.Add(dataKey, new
                    {
                        vouchid = "001",//	thead	8位	否	定长“001”	表示数据来自外围系统。
                        cdptid = factory,
                        cbizid = owner.workcode,
                        cwarehouseid = nccStockCode, //	thead	20位    是   仓库主键
                        coperatorid = workcode,
                        cdeptid = orgcode,
                        cdeptvid = orgcode,
                        cbiztype = "4C-Cxx-01",
                        dbilldate = data.nccSaleTime,
                        cbilltypecode = "2",
                        dbookdate = data.nccSaleTime,
                        dmakedate = data.nccSaleTime,
                        taudittime = data.nccSaleTime,
                        billmaker = owner.workcode,
                        creator = owner.workcode,
                        vnote = "",
                        vdef1 = "",
                        vdef2 = ""
                    });
                    erpBody.Add(dataKey, new List<object>());
                }
                foreach (var item in changeBills)
                {
                    // One update per line is appended to a single SQL batch that runs later. Lines
                    // sharing a key each add their checkNumber to sendNumber.
                    var detailsql = "update rm_material_sale_detail set sendNumber = isnull(sendNumber,0)+" + item.checkNumber + " where _key='" + item.key?.Replace("'", "''") + "';";
                    sqlstring.Append(detailsql);
                    //1.获取批次信息
                    var matBatch = accessor.GetBatchInfo(item.batchNo?.Replace("'", "''")).First();
                    if (!matBatch)
                    {
                        return "母批号 " + item.batchNo + " 不存在。";
                    }

                    var supplier = suppliers.Find(x => x.Id == matBatch.AgentSupplierId);
                    if (supplier == null)
                    {
                        return "母批号 " + item.batchNo + " 的供应商不存在。";
                    }

                    var supplierCode = supplier.Code ?? "";

                    // Only zero is rejected, so negative quantities pass through as returns.
                    if (item.checkNumber == 0)
                    {
                        return "母批号 " + item.batchNo + " 发货数量不能为0。";
                    }

                    log.Add(new RMMaterialSaleLog
                    {
                        saleNo = data.key,
                        onlyNumber = item.key,
                        mainKey = skey,
                        bill_no = bill_no,
                        BatchNo = item.batchNo,
                        checkNumber = item.checkNumber,
                        NccSaleTime = data.nccSaleTime,
                        cast_checknumber = item.castcheckNumber,
                        cunitid = item.cunitid,
                        cunit = item.cunit,
                        castunit = item.castunit,
                        castunitid = item.castunitid,
                        vchangerate = item.vchangerate,
                        Profile = profile
                    });

                    // The batch is taken from the preloaded list, so several lines on the same
                    // batch subtract from the same object.
                    var batch = batchs.Find(s => s.Number == item.batchNo);
                    if (!batch)
                    {
                        return "母批号 " + item.batchNo + " 不存在。";
                    }
                    batch.StockNum = batch.StockNum - item.checkNumber;
                    // Exactly zero remaining sets status 6. A status-6 batch that ends up positive
                    // is set back to 5; for example stock 10 and checkNumber -4 give 14 and status
                    // 5. A negative remainder leaves the status unchanged.
                    if (batch.StockNum == 0)
                    {
                        batch.Status = 6;
                    }
                    if (batch.Status == 6 && batch.StockNum > 0)
                    {
                        batch.Status = 5;
                    }

                    if (MeltezaNccClient.Required)
                    {
                        // Quantities are rounded to six decimals and sent as strings for both
                        // nassistnum and ninnum.
                        erpBody[dataKey].Add(new
                        {
                            _status = "",
                            cmaterialvid = "",
                            cunitid = item.cunitid,
                            csourcebillbid = saleDetail.csourcebillbid,
                            nassistnum = item.checkNumber.Round(6).ToString(),
                            csourcebillhid = saleDetail.csourcebillhid,
                            csourcetranstype = saleDetail.csourcetranstype,
                            cvendorid = "",
                            cvenderid = supplierCode,
                            cfree11 = saleDetail.vsourcerowno,
                            ninnum = item.checkNumber.Round(6).ToString(),
                            cfirstbillhid = saleDetail.cfirstbillhid,
                            cfirstbillbid = saleDetail.cfirstbillbid,
                            cfirsttype = saleDetail.cfirsttype,
                            cfirsttranstype = saleDetail.cfirsttranstype,
                            vfree10 = saleDetail.vfirstrowno,
                            vsourcebillcode = saleDetail.vsourcebillcode,
                            vfirstbillcode = saleDetail.vfirstbillcode,
                            dproducedate = data.nccSaleTime
                        });
                    }
                }
            }
            //1.更新仓库订单中的发货数量
            //2.更新领料批次信息

            if (MeltezaNccClient.Required)
            {
                // Each key's head and body is logged as JSON before anything is written.
                foreach (var d in erpHead.Keys)
                {
                    var headData = erpHead[d];
                    var erpBodyData = erpBody[d];
                    var json = Json.From(new { head = headData, body = erpBodyData }, false, -1, false)?.ToString();
                    Logger.Write("DellMetailSaleDetail", "erpJson", json);
                }
            }
            // This header update runs only if no detail of the sale is still short of its number
            // after this posting.
            var sql = "update rm_material_sale set enable=9,ncc_sale_time='" + data.nccSaleTime?.Replace("'", "''") + "'   where _key='" + data.key?.Replace("'", "''") + "'";
            var request = string.Empty;

            // All writes run inside accessor.InTransaction, whose result is the method's result.
            // The lambda gives null when every step succeeds and otherwise the first failing
            // message.
            return accessor.InTransaction(() =>
            {
                // Runs first so the sendNumber totals checked at the remaining-detail query
                // already include this posting.
                var execute = accessor.Execute(sqlstring.ToString());
                if (!execute.Success)
                {
                    return execute.Message;
                }
                var executelog = accessor.Insert(log);
                if (!executelog.Success)
                {
                    return executelog.Message;
                }
                var executeBatch = accessor.Update(batchs);
                if (!executeBatch.Success)
                {
                    return executeBatch.Message;
                }
                // A sale whose details all have sendNumber at least number gets enable set to 9
                // and the NCC sale time stored.
                var detailTemp = accessor.Query<RMMaterialSaleDetail>("select * from rm_material_sale_detail where sale_no_key='" + data.key?.Replace("'", "''") + "' and sendNumber<number");
                if (detailTemp.Count() == 0)
                {
                    var executeSale = accessor.Execute(sql);
                    if (!executeSale.Success)
                    {
                        return executeSale.Message;
                    }
                }

                // In the NCC branch a main log is added only after its NCC and OA calls succeed.
                // Any failure returns before the insert at the end.
                var listMain = new List<RMMaterialSaleLogMain>();

                if (MeltezaNccClient.Required)
                {
                    foreach (var item in erpBody)
                    {
                        Logger.Write("DellMetailSaleDetail", Json.From(item.Value, false, -1, false).ToString());
                    }

                    foreach (var item in erpHead.Keys)
                    {
                        var json = new { head = erpHead[item], body = erpBody[item].ToArray() };
                        // Each bill goes to NCC separately, and the raw response is bound to that
                        // bill's main log key before it is parsed.
                        request = new MeltezaNccClient().PostJson("/nccloud/api/ic/saleoutext/savecheck", json);
                        var mainLog = mainlog2[item];
                        MeltezaNccClient.SaveBinding<RMMaterialSale>(mainLog.Key, request, "Profile = " + profile);

                        // An empty or unparsable response ends the posting with a message.
                        var result = Json.From(request);
                        if (!result)
                        {
                            return "调用 NCC 失败：HTTP 响应为空。";
                        }
                        // A success flag of "false" is logged with the request JSON and returned
                        // as the result. The error text and NccResult 3 are set on the in-memory
                        // main log.
                        if (result["success"] == "false")
                        {
                            Logger.Write("销售出库对接NCC", "/nccloud/api/ic/saleoutext/savecheck", Json.From(json, false, -1, false).ToString(), result["message"].ToString());
                            mainLog.NccErrMsg = result["message"].ToString();
                            mainLog.NccResult = 3;
                            return result["message"].ToString();
                        }

                        else
                        {
                            try
                            {
                                // The NCC type names are rewritten so the JSON keys match the
                                // iccData property names before it is deserialized.
                                var nccData = Json.DeserializeArray<iccData>(result["data"].ToString().Replace("ic.SaleOutHeadVO", "icMaterialOutHeadVO").Replace("ic.SaleOutBodyVO", "icMaterialOutBodyVO"));
                                mainLog.NccReturnNO = nccData.First()?.icMaterialOutHeadVO?.vbillcode ?? "";
                                mainLog.NccResult = 2;
                                // The OA header fields come from the user, the factory and the
                                // bill. jd is the second part of oa_code split on "_", and ckrq is
                                // the first ten characters of nccSaleTime.
                                var formData = new object[]
                                {
                                    new { fieldName = "sqr", fieldValue = owner.id.ToString() },
                                    new { fieldName = "sqdw", fieldValue = owner.subcompanyid1.ToString() },
                                    new { fieldName = "sqbm", fieldValue = owner.department.ToString() },
                                    new { fieldName = "jd", fieldValue = code.oa_code.Split("_")[1].ToString() },
                                    new { fieldName = "ckrq", fieldValue = data.nccSaleTime.Substring(0, 10) },
                                    new { fieldName = "clmc", fieldValue = "" },
                                    new { fieldName = "sjxm", fieldValue = "" },
                                    new { fieldName = "lxdh", fieldValue = "" },
                                    new { fieldName = "sfzh", fieldValue = "" },
                                    new { fieldName = "ckdh", fieldValue = mainLog.bill_no },
                                    new { fieldName = "lx", fieldValue = "0" },
                                    new { fieldName = "sfnbjy", fieldValue = "0" },
                                    new { fieldName = "ck", fieldValue = nccStockCode },
                                    new { fieldName = "nccdjh", fieldValue = nccData.First()?.icMaterialOutHeadVO?.vbillcode ?? "" },
                                };

                                var detailbody = new List<object>();
                                // The sale detail for this key is read again to supply customer,
                                // material and contract fields for each OA row.
                                var detilLog = accessor.Get<RMMaterialSaleDetail>(item, 1);
                                // One OA detail row is built for each body line in the first NCC
                                // result; each row's field list is serialized to a JSON string.
                                foreach (var body in nccData.First()?.icMaterialOutBodyVO)
                                {
                                    detailbody.Add(new
                                    {
                                        recordOrder = "0",
                                        workflowRequestTableFields = Json.From(new object[]
                                        {
                                            new { fieldName = "khmc", fieldValue = detilLog.customerCode ?? "" },//客户名称归类
                                            new { fieldName = "hwbh", fieldValue = detilLog.materialCode ?? "" },//货物编号   物料编码
                                            new { fieldName = "hwmc", fieldValue = detilLog.materialCode ?? "" },//货物名称   物料名称
                                            new { fieldName = "slzw", fieldValue = body?.nassistnum ?? "0" },
                                            new { fieldName = "slk", fieldValue = body?.ninvoicenum ?? "0" },
                                            new { fieldName = "fhtzdh1", fieldValue = detilLog.saleNo ?? "" },
                                            new { fieldName = "hth", fieldValue = detilLog.vfirstbillcode ?? "" },
                                            new { fieldName = "ddzj", fieldValue = detilLog.csourcebillbid },
                                            new { fieldName = "xsckdbtzj", fieldValue = result?.FindText("cgeneralhid") ?? "" },
                                            new { fieldName = "xsckdbtzj1", fieldValue = body?.cgeneralbid ?? "" },
                                            new { fieldName = "xsckdjylx", fieldValue = result?.FindText("vtrantypecode") ?? "" },
                                            new { fieldName = "onlynum", fieldValue = detilLog.onlyNumber },
                                            new { fieldName = "htlx", fieldValue = detilLog.htlx ?? "" },
                                            new { fieldName = "kjddjmid", fieldValue = detilLog.xsddjmid ?? "" }
                                        }, false, 3, true)
                                    });
                                }

                                // The detail rows are nested under the OA table name as a
                                // serialized record list.
                                var xsckdObj = new object[]
                                {
                                    new { tableDBName = "formtable_main_310_dt1", workflowRequestTableRecords = Json.From(detailbody.ToArray(), false, 3, true) }
                                };

                                // The workflow request uses the user id, the fixed number 95 and
                                // the bill number. Any code other than SUCCESS fails the posting.
                                var s1 = Json.From(MeltezaOaClient.FlowPost("/api/workflow/paService/doCreateRequest", owner.id.ToString(), 95, mainLog.bill_no, formData, xsckdObj, null));
                                if (s1["code"] != "SUCCESS")
                                {
                                    return "OA参数传递失败";
                                }
                            }
                            catch (Exception ex)
                            {
                                return "OA参数传递失败：" + ex.Message;
                            }
                        }
                        listMain.Add(mainLog);
                    }
                }
                else
                {
                    // Without NCC every main log built in the key loop is inserted.
                    foreach (var item in mainlog2.Keys)
                    {
                        listMain.Add(mainlog2[item]);
                    }
                }
                // Main logs are inserted last, after the details, line logs and batches.
                var executeMainLog = accessor.Insert(listMain);
                if (!executeMainLog.Success)
                {
                    return executeMainLog.Message;
                }
                return null;
            });
        }

        /// <summary>
        /// 根据销售出库单号查出库单
        /// </summary>
        public List<RMMaterialSaleLogMain> GetROtherMetailSaleListFinish(string profile)
        {
            // Loads finished outbound main logs and adds unit names and a converted quantity from
            // each row's material. Unlike the detail read, it does not copy the unit ids and gives
            // no default converted quantity. Unknown unit codes throw.
            using var accessor = new RmMaterialAccessor(profile, Lang);
            var result = accessor.GetROtherMetailSaleListFinish();
            var units = accessor.Query<ROptions>(1).ToList();
            foreach (var metailSaleDetail in result)
            {
                var material = accessor.GetMaterialByCode(metailSaleDetail.material_code);
                if (!material.IsNull())
                {
                    metailSaleDetail.vchangerate = material.vchangerate;
                    if (material.cunitid.NotEmpty())
                    {
                        var cunit = units.FindAll(x => x.Code == material.cunitid);
                        if (cunit.Count() == 0)
                        {
                            throw new Exception("找不到代码为" + material.cunitid + "的单位，请维护数据");
                        }
                        metailSaleDetail.cunit = cunit.First().Remark;
                    }
                    if (material.castunitid.NotEmpty())
                    {
                        // The alternate unit must also have Flag 1; the base unit match above only
                        // checks Code.
                        var castunit = units.FindAll(x => x.Code == material.castunitid && x.Flag == 1);
                        if (castunit.Count() == 0)
                        {
                            throw new Exception("找不到代码为" + material.castunitid + "的单位，请维护数据");
                        }
                        metailSaleDetail.castunit = castunit.First().Remark;
                    }
                    if (material.vchangerate.NotEmpty())
                    {
                        var rate = material.vchangerate.Split("/");
                        if (rate.Length > 1)
                        {
                            metailSaleDetail.cast_checknumber = Math.Round(Convert.ToDouble(metailSaleDetail.checknumber) * Convert.ToDouble(rate[1]) / Convert.ToDouble(rate[0]), 4);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 根据母单号和物料明细查询出库单
        /// </summary>
        public List<RMMaterialSaleLog> GetROtherMetailSaleListLogFinish(string profile, string key, string materialCode)
        {
            // Loads the line logs under the main key and enriches them all from one material,
            // given by materialCode.
            using var accessor = new RmMaterialAccessor(profile, Lang);
            var result = accessor.GetROtherMetailSaleListLogFinish(key);
            // Looked up once, outside the loop, because every row shares the same material; if it
            // is missing, rows come back unchanged.
            var material = accessor.GetMaterialByCode(materialCode);
            var units = accessor.Query<ROptions>(1).ToList();
            foreach (var metailSaleDetail in result)
            {
                if (!material.IsNull())
                {
                    metailSaleDetail.vchangerate = material.vchangerate;
                    if (material.cunitid.NotEmpty())
                    {
                        metailSaleDetail.cunitid = material.cunitid;
                        var cunit = units.FindAll(x => x.Code == material.cunitid);
                        if (cunit.Count() == 0)
                        {
                            throw new Exception("找不到代码为" + material.cunitid + "的单位，请维护数据");
                        }
                        metailSaleDetail.cunit = cunit.First().Remark;
                    }
                    if (material.castunitid.NotEmpty())
                    {
                        metailSaleDetail.castunitid = material.castunitid;
                        var castunit = units.FindAll(x => x.Code == material.castunitid);
                        if (castunit.Count() == 0)
                        {
                            throw new Exception("找不到代码为" + material.castunitid + "的单位，请维护数据");
                        }
                        metailSaleDetail.castunit = castunit.First().Remark;
                    }
                    if (material.vchangerate.NotEmpty())
                    {
                        var rate = material.vchangerate.Split("/");
                        if (rate.Length > 1)
                        {
                            // Same conversion as the finished main logs, rounded to four places;
                            // for example checkNumber 10 with rate "4/3" gives 7.5.
                            metailSaleDetail.cast_checknumber = Math.Round(metailSaleDetail.checkNumber * Convert.ToDouble(rate[1]) / Convert.ToDouble(rate[0]), 4);
                        }
                    }
                }
            }
            return result;
        }
    }
}
