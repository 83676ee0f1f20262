/*
 * Builds ERP bills from production and warehouse data and sends them through GalaxyClient,
 * returning the ERP bill numbers the server assigns. The bills cover material returns, production
 * in-stock and return-stock, sales outbound and returns, transfers, other in/out stock, and
 * purchase in-stock and purchase returns. A constructor picks a Factory, opens its MES and
 * warehouse database clients through the Poly service, and sets OrgId; every builder then depends
 * on that shared state. Each builder reads its source rows, resolves ERP codes through the lookup
 * helpers (QueryStocks, QueryAuxProp, QueryERPStockStatus, QueryPalletSerialData), fills a model
 * and calls Save or Push. Most stock builders return null and report the new bill number through
 * their docNo out parameter, which stays empty when the save is not accepted.
 */
namespace One.MesGroup.VelriVex
{
    using Apewer;
    using Apewer.Source;
    using One.MesGroup.Business;
     using One.MesGroup.VelriVex.Models;
    using One.MesGroup.Kingdee;
    using One.MesGroup.Poly;
    using One.MesMain;
    using One.Wms;
    using Service = One.MesGroup.Poly.Service;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Holds one Poly service, the MES and warehouse database clients of one factory, and the
    /// organisation number; Dispose hands Poly to RuntimeUtility.Dispose, including a Poly the
    /// caller passed in. Every ERP call creates its own GalaxyClient, so no ERP connection state is
    /// kept between calls.
    /// </summary>
    public class ErpService : IDisposable
    {
        /// <summary>
        /// Used by every stock builder to turn a warehouse location key into the ERP stock-location
        /// value, always with WhDB passed in so the key is resolved against this factory's
        /// warehouse database.
        /// </summary>
        private ErpCommonService commonService;
        /// <summary>聚合服务对象。</summary>
        private Service Poly;
        /// <summary>生产数据库。</summary>
        private IDbClient MesDB;
        /// <summary>仓库数据库。</summary>
        private IDbClient WhDB;
        /// <summary>
        /// The factory whose Profile chooses the MES and warehouse databases, filters the rm_stock
        /// and rm_options_type rows, and is passed to Poly when a work order is looked up.
        /// </summary>
        private Factory Factory;
        /// <summary>
        /// A new array is built on each access; IsLinfen tests the global OneProgram.ProfileName
        /// against it, while the parameterless constructor tests each factory's Profile against it.
        /// </summary>
        public static string[] LinfenProfiles => new string[] { "alralor", "九江晶旭", "晶旭测试" };

        /// <summary>当前的单子厂区是否晶旭厂区</summary>
        public static bool IsLinfen => LinfenProfiles.Contains(One.OneProgram.ProfileName);

        /// <summary>是否需要与ERP对接</summary>
        public static bool Required
        {
            // Outside the listed profiles this returns false without reading any setting; inside
            // them it returns true or throws, so callers cannot get false for a listed profile.
            get
            {
                bool islinfen = IsLinfen;
                if (islinfen)
                {
                    // An empty proxy URL setting is treated as missing configuration and raised as
                    // an exception instead of returning false.
                    if (OneProgram.Settings("kingdee-galaxy-proxyurl").IsEmpty())
                    {
                        throw new Exception("MesGroup 未配置 ERP 对接参数。");
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Stamped into the stock, production, owner and keeper organisation fields of the bills
        /// built here; every constructor ends with initParams, which overwrites this starting
        /// value.
        /// </summary>
        private string OrgId = "301";
        /// <summary>
        /// ERP服务构造函数
        /// </summary>
        public ErpService()
        {
            // The parameterless constructor creates its own Poly service and must find exactly one
            // factory whose Profile is in LinfenProfiles.
            this.commonService = new ErpCommonService();
            Poly = new Service();
            // An empty factory list is rejected first so that its error message differs from the
            // case where factories exist but none matches.
            Factory[] factorys = this.Poly.ListFactory();
            if (factorys.Length < 1)
            {
                throw new Exception("当前聚合服务中没有任何厂区。");
            }

            // 查找所以晶旭厂区
            Factory[] lfFactories = factorys.FindAll((x) => { return LinfenProfiles.Contains(x.Profile); });
            if (lfFactories.Length < 1)
            {
                throw new Exception("当前聚合服务中没有晶旭厂区。");
            }
            else if (lfFactories.Length > 1)
            {
                // With two or more matching factories no choice is made; the caller must use the
                // constructor that takes a Factory.
                throw new Exception("当前聚合服务中有多个晶旭厂区，无法自动选择，需要在构造函数中指定。");
            }

            // After the two checks exactly one factory remains, so First cannot fail.
            var factory = lfFactories.First();

            Factory = factory;
            // The MES and warehouse clients both come from the same Poly service and the same
            // factory Profile, so they always refer to one plant.
            MesDB = Poly.MesDB(Factory.Profile);
            WhDB = Poly.WhDB(Factory.Profile);

            // initParams runs last in every constructor, so OrgId is set before any bill can be
            // built.
            initParams();
        }

        /// <summary>
        /// ERP服务构造函数
        /// </summary>
        /// <param name="factory">晶旭某厂区</param>
        public ErpService(Factory factory)
        {
            // Unlike the parameterless constructor, no check is made that this factory's Profile
            // is in LinfenProfiles.
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            Poly = new Service();
            this.commonService = new ErpCommonService();
            Factory = factory;
            // Both database clients are taken from the new Poly for the given factory's Profile.
            MesDB = Poly.MesDB(Factory.Profile);
            WhDB = Poly.WhDB(Factory.Profile);
            initParams();
        }



        /// <summary>
        /// ERP服务构造函数
        /// </summary>
        /// <param name="poly">聚合服务</param>
        /// <param name="factory">晶旭某厂区</param>
        /// <param name="whDB">仓库库</param>
        public ErpService(Service poly, Factory factory, IDbClient whDB)
        {
            // All three arguments are required; the warehouse client is taken from the caller,
            // while the MES client still comes from the given Poly.
            if (poly == null) throw new ArgumentNullException(nameof(poly));
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (whDB == null) throw new ArgumentNullException(nameof(whDB));
            this.commonService = new ErpCommonService();
            Poly = poly;
            Factory = factory;
            MesDB = Poly.MesDB(Factory.Profile);
            // WhDB is the caller's client, not one opened from Poly, so the warehouse queries in
            // this instance go through whatever connection the caller supplied.
            WhDB = whDB;
            initParams();
        }

        /// <summary>
        /// 初始化ERP厂区相关静态值
        /// </summary>
        public void initParams()
        {
            // The organisation number comes from the global OneProgram.ProfileName, not from the
            // Factory given to the constructor. "alralor" yields "301" and every other profile
            // yields "302".
            OrgId = OneProgram.ProfileName.Equals("alralor") ? "301" : "302";
        }

        /// <summary>
        /// 释放服务类
        /// </summary>
        public void Dispose()
        {
            // Only Poly is passed on for disposal; MesDB and WhDB are not disposed here directly.
            RuntimeUtility.Dispose(Poly, false);
        }

        /// <summary>
        /// 转义查询文本中的单引号
        /// </summary>
        private static string EscapeText(string text)
        {
            // Doubles each single quote so the value can sit inside a quoted literal, e.g. a'b
            // becomes a''b; null stays null and then interpolates as an empty string between the
            // quotes. It is used for both SQL text and ERP filter strings.
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// 查询工单批次对应制备时间
        /// </summary>
        /// <param name="woCode"></param>
        /// <param name="matCode"></param>
        /// <param name="BatchNo"></param>
        public void QueryBatchDataInfo(string woCode, string matCode, string batchNo, out string produceDate, out string expiryDate)
        {
            // Both outputs start empty, so a null reply or a reply with no rows leaves empty
            // strings rather than null.
            produceDate = string.Empty;
            expiryDate = string.Empty;
            PickMtrlBillQUeryRequest queryRequest = new PickMtrlBillQUeryRequest();
            queryRequest.FieldKeys = "FProduceDate,FExpiryDate";
            // The filter matches on material number, lot number and work-order bill number
            // together, so the first row returned is for that exact combination.
            queryRequest.FilterString = $"FMaterialId.FNumber='{EscapeText(matCode)}' AND FLot.FNumber = '{EscapeText(batchNo)}' AND FMoBillNo = '{EscapeText(woCode)}'";
            GalaxyClient galaxyClient = new GalaxyClient();
            try
            {
                var res = galaxyClient.ExecuteBillQuery(queryRequest);
                if (res.NotNull())
                {
                    // The reply is a JSON array of rows whose columns follow FieldKeys, so column
                    // 0 is the production date and column 1 the expiry date.
                    var dataList = Json.DeserializeObject<string[][]>(res);
                    if (dataList.Length>0)
                    {
                        // Only the first matching row is used; a null cell becomes an empty
                        // string.
                        produceDate = dataList[0][0] ?? "";
                        expiryDate = dataList[0][1] ?? "";
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 下推退料单
        /// </summary>
        /// <param name="model"></param>
        public string ReturnMtrlSave(ReturnMtrlModel model)
        {
            // The form id comes from a new PrdReturnMtrl, and the given model is sent unchanged as
            // the Save request's Model.
            string formId = (new PrdReturnMtrl()).FormId;
            ReturnMtrlSaveRequest request = new ReturnMtrlSaveRequest();
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            // A bill number is returned only when the reply has no error flag, reports success and
            // lists at least one saved entity; any other reply gives null.
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                return resCom.ResponseStatus.SuccessEntitys[0].Number;
            }
            return null;
        }

        /// <summary>
        /// 查询生产用料清单基本数据
        /// </summary>
        /// <param name="woCode">生产工单</param>
        /// <param name="matCode">产品料号</param>
        /// <param name="fId"></param>
        /// <param name="fBillNo"></param>
        /// <param name="fEntryId"></param>
        /// <param name="seq"></param>
        public void QueryPPBomBaseInfo(string woCode, string matCode, out long fId, out string fBillNo, out long fEntryId, out long seq)
        {
            // All four outputs default to zero or empty, so when the BOM is not found callers
            // receive 0 ids and an empty bill number instead of an exception.
            fId = 0;
            fBillNo = string.Empty;
            fEntryId = 0;
            seq = 0;
            PPBomBillQUeryRequest queryRequest = new PPBomBillQUeryRequest();
            queryRequest.FieldKeys = "FID,FBillNo,FEntity_FEntryId,FEntity_FSeq";
            // Matches the production material list by work-order bill number and material number
            // together.
            queryRequest.FilterString = $"FMOBillNO= '{EscapeText(woCode)}' AND FMaterialID2.FNumber = '{EscapeText(matCode)}'";
            GalaxyClient galaxyClient = new GalaxyClient();
            try
            {
                var res = galaxyClient.ExecuteBillQuery(queryRequest);
                if (res.NotNull())
                {
                    var dataList = Json.DeserializeObject<string[][]>(res);
                    if (dataList.Length > 0)
                    {
                        // Columns follow FieldKeys: id, bill number, entry id, sequence;
                        // long.Parse throws if a numeric column arrives empty or non-numeric.
                        fId = long.Parse(dataList[0][0]);
                        fBillNo = dataList[0][1];
                        fEntryId = long.Parse(dataList[0][2]);
                        seq = long.Parse(dataList[0][3]);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 工单退料下推
        /// </summary>
        /// <param name="woCode">工单号</param>
        /// <param name="backNum">退料单号</param>
        public string MaterialReturnBack(string woCode, string backNum)
        {
            // The return number is checked before any query because it is placed into the MES
            // queries below without EscapeText.
            if (backNum.IsEmpty()) throw new Exception("未指定退料单号。");
            // The number must equal SourceUtility.Escape applied to its trimmed form, so a value
            // with surrounding spaces, or one that the escape call would change, is rejected with
            // an invalid-character error.
            if (SourceUtility.Escape(backNum.ToTrim(), 0) != backNum) throw new Exception("退料单号【" + backNum + "】中含有无效字符。");

            //1.查询智造单据系统生产工单信息
            Biz_WorkOrder woBiz = this.QueryBizWo(woCode);
            if (woBiz.IsNull())
            {
                throw new Exception("工单:" + woCode + " 在ERP查询不到单据");
            }

            // The header row is required; without it no return bill is built.
            var returnMaterialOrdBack = MesDB.Query<MaterialBack>($"select * from MaterialBack where backNum = '{backNum}'").FirstOrDefault();
            if (returnMaterialOrdBack == null)
            {
                throw new Exception("退料单【" + backNum + "】不存在。");
            }

            // Batch return rows give one ERP entry each, while the ZP rows only add quantity to
            // those batches through their origId.
            BatchMaterialBack[] batHeads = MesDB.Query<BatchMaterialBack>($"select * from BatchMaterialBack where backNum = '{backNum}'");
            ZPMaterialBack[] zpHeads = MesDB.Query<ZPMaterialBack>($"select * from ZPMaterialBack where backNum = '{backNum}'");

            var orgLotList = batHeads.Select(a => a.origLot).Distinct().ToArray();
            // Original batches of this work order, keyed by original batch number, so each
            // returned batch can be matched to its part number, unit and lot.
            var originBatchDic = OneExtensions.ToDictionary(MesDB.Query<batches_OriginBatches>($"select * from batches_OriginBatches where workorder= '{EscapeText(woCode)}' and orig_batch_nbr in ('{String.Join("','", orgLotList.Select(a => EscapeText(a)))}')"), a=>a.orig_batch_nbr);
            // The bill date is today at midnight, and both the stock and production organisation
            // use OrgId.
            ReturnMtrlModel model = new ReturnMtrlModel()
            {
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                FEntity = new List<ReturnMtrlEntity>(),
                FStockOrgId = new ERPNumberBase()
                {
                    FNumber = OrgId,
                },
                FPrdOrgId = new ERPNumberBase()
                {
                    FNumber = OrgId,
                },
            };

            // One ReturnMtrlEntity is built per batch return row, so two rows for the same
            // original lot give two entries.
            foreach (var batch in batHeads)
            {
                // Warehouse material rows for the returned material lot that carry a non-empty
                // validTime; only the first row is read further down.
                var whMatList = WhDB.Query<RMaterial>($"SELECT * FROM rm_material WHERE code = '{EscapeText(batch.materialLot)}' and validTime <> '' and validTime is not null");

                // A batch whose original lot is not among this work order's original batches stops
                // the whole bill with an exception, so no partial bill is saved.
                if (!originBatchDic.ContainsKey(batch.origLot))
                {
                    throw new Exception($"退料批次{batch.origLot}:不存在工单{woCode}原材料批次中");
                }

                // The quantity sent is the batch's own backQty plus every ZP row sharing its
                // origId, rounded to 6 places; e.g. 1.5 plus ZP rows of 0.25 and 0.25 gives 2.0,
                // used for the applied, actual and base quantities.
                var originBatch = originBatchDic[batch.origLot];

                //退料批次获取退料数量
                double backQty = zpHeads.Where(x => x.origId == batch.origId).Sum(x => x.backQty);

                //最终退料数量
                double backQtyLast = (batch.backQty + backQty).Round(6);

                // 查询用料清单
                long fId;
                string fBillNo;
                long fEntryId, seq;
                // The BOM is looked up with the original batch's part number; when none is found
                // the ids stay 0 and the bill number empty, and the entry is still built with
                // those values.
                this.QueryPPBomBaseInfo(woCode, originBatch.part_nbr, out fId, out fBillNo, out fEntryId, out seq);

                // Work-order ids, area and product code come from the work order; material, unit
                // and lot from the original batch; the BOM ids fill both the source and BOM link
                // fields.
                ReturnMtrlEntity entity = new ReturnMtrlEntity
                {
                    FWorkShopId1 = new ERPNumberBase { FNumber = woBiz.AreaCode },
                    FMoBillNo = woBiz.WoCode,
                    FMoEntryId = woBiz.EntryId,
                    FMoId = woBiz.Id,
                    FParentMaterialId = new ERPNumberBase()
                    {
                        FNumber = woBiz.ProductCode
                    },
                    FMaterialId = new ERPNumberBase()
                    {
                        FNumber = originBatch.part_nbr,
                    },
                    FUnitID = new ERPNumberBase()
                    {
                        FNumber = originBatch.uom
                    },
                    FAPPQty = backQtyLast,
                    FQty = backQtyLast,
                    FLot = new ERPNumberBase()
                    {
                        FNumber = originBatch.orig_batch_nbr
                    },
                    FSrcBillNo = fBillNo,
                    FEntrySrcEntrySeq = seq,
                    FPPBomBillNo = fBillNo,
                    FEntrySrcEnteryId = fEntryId,
                    FPPBOMEntryId = fEntryId,

                    FBASESTOCKQTY = backQtyLast,
                    FEntrySrcInterId = fId,
                };


                // When the first warehouse row has a positive validTime, production date becomes
                // today and expiry today plus 180 days; int.Parse throws if validTime is not an
                // integer.
                if (whMatList.Count() > 0 && int.Parse(whMatList.ToList().First().validTime) > 0)
                {
                    entity.FProduceDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                    entity.FExpiryDate = DateTime.Now.AddDays(180).ToString("yyyy-MM-dd 00:00:00");
                }
                // Writes into element 0 of FEntity_Link, so the entity type must supply at least
                // one link entry when constructed.
                entity.FEntity_Link[0].FEntity_Link_FSBillId = fId.ToString();
                entity.FEntity_Link[0].FEntity_Link_FSId = fEntryId.ToString();

                // One ERPNumberBase object is shared by the keeper, owner and parent owner fields.
                entity.FKeeperId = entity.FOwnerId = entity.FParentOwnerId = new ERPNumberBase()
                {
                    FNumber = OrgId
                };

                model.FEntity.Add(entity);
            }

            // The result is ReturnMtrlSave's answer: the new bill number, or null when the save
            // reply is not a success.
            return ReturnMtrlSave(model);
        }

        /// <summary>
        /// 根据工单编码查询工单信息
        /// </summary>
        /// <param name="woCode">工单号</param>
        public MoView QueryWOInfo(string woCode)
        {
            // The ERP view form is that of PrdMo, and the reply's Result is returned directly
            // without any success check.
            MoViewRequest request = new MoViewRequest();
            request.Number = woCode;
            string formId = (new PrdMo()).FormId;
            GalaxyClient galaxyClient = new GalaxyClient();
            // The View call identifies the work order by passing woCode as Number.
            var res = galaxyClient.View(formId, request);
            var resObj = res.Object<MoViewResponse>();
            return resObj.Result;
        }

        /// <summary>
        /// 工单BillQuery单据查询
        /// </summary>
        /// <param name="woCode">工单号</param>
        /// <param name="moId">工单ID</param>
        /// <param name="moEntryId">工单单据体ID</param>
        public void QueryWoId(string woCode, out string moId, out string moEntryId)
        {
            moId = string.Empty;
            moEntryId = string.Empty;

            // An anonymous object is sent as the query, asking for the header id and the
            // tree-entry id of the bill with this number.
            var request = new { FormId = new PrdMo().FormId, FieldKeys = "FID,FTreeEntity_FEntryId", FilterString = $"FBillNo='{EscapeText(woCode)}'" };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                // Only the first row is read; column 0 is the work-order id and column 1 its entry
                // id, with null cells turned into empty strings.
                var list = Json.DeserializeObject<string[][]>(res);
                moId = list[0][0] ?? "";
                moEntryId = list[0][1] ?? "";
            }
        }

        /// <summary>
        /// 生产订单下推生产入库单
        /// </summary>
        /// <param name="entryId"></param>
        /// <param name="targetId"></param>
        /// <param name="targetEntryId"></param>
        /// <param name="targetFormId"></param>
        /// <param name="ruleId"></param>
        public void WoPush(string entryId, out string targetId, out string targetEntryId, string targetFormId = "PRD_INSTOCK", string ruleId = "PRD_MO2INSTOCK")
        {
            // Both outputs start empty and are only set after the reply lists at least one success
            // entity.
            targetId = string.Empty;
            targetEntryId = string.Empty;

            string formId = (new PrdMo()).FormId;
            // The push asks the ERP to create a bill of targetFormId from the given work-order
            // entry, using the default rule and keeping a draft when saving fails.
            var request = new { EntryIds = entryId, TargetFormId = targetFormId, IsEnableDefaultRule = true, IsDraftWhenSaveFail = true };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.Push(formId, request);
            var resCom = res.Object<CompleteResponse>();
            // A reply with no success entity raises an exception instead of leaving the outputs
            // empty.
            if (resCom.ResponseStatus.SuccessEntitys.Count < 1)
            {
                throw new Exception("ERP 服务器没有返回 SuccessEntitys。");
            }
            targetId = resCom.ResponseStatus.SuccessEntitys[0].Id ?? "";
            // Takes the id of the first created bill and the first entry id of its Fentity list; a
            // null value becomes an empty string.
            targetEntryId = resCom.ResponseStatus.SuccessEntitys[0].EntryIds.Fentity[0] ?? "";
        }

        /// <summary>
        /// 查询生产工单
        /// </summary>
        /// <param name="woCode"></param>
        /// <returns></returns>
        public Biz_WorkOrder QueryBizWo(string woCode)
        {
            // The work order is read through Poly for this instance's factory Profile.
            var bizWo = Poly.QueryBizWorkOrder(woCode, this.Factory.Profile);
            if (bizWo.IsNull())
            {
                // A missing work order gives null, which callers treat as "nothing to do" rather
                // than an error.
                return null;
            }

            // The ERP ids are fetched only when either one is missing, so work orders that already
            // carry both skip the ERP query.
            if (bizWo.EntryId.IsEmpty()|| bizWo.Id.IsEmpty())
            {
                // Both ids are overwritten from the ERP even if only one was empty.
                this.QueryWoId(woCode, out string id, out string entryId);
                bizWo.Id = id;
                bizWo.EntryId = entryId;
                // If the ERP still cannot supply both ids, the work order is unusable for linking
                // and an exception is raised.
                if (bizWo.EntryId.IsEmpty() || bizWo.Id.IsEmpty())
                {
                    throw new Exception("工单:" + woCode + " 在ERP查询不到单据");
                }
            }

            return bizWo;
        }

        /// <summary>
        /// 根据入库单Id查询入库单行内码
        /// </summary>
        /// <param name="id"></param>
        /// <param name="entryId"></param>
        public void InStockBillQuery(string id, out string entryId, out string moEntryId)
        {
            // The id is appended without quotes or escaping, so it is compared as a number in the
            // filter.
            entryId = "";
            moEntryId = "";
            var newForm = new PrdInStock();
            var request = new { FormId = newForm.FormId, FieldKeys = "FEntity_FEntryId,FMoEntryId", FilterString = "FID=" + id };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<string[][]>(res);
                // Values are set only when there is a row with at least two columns; otherwise
                // both outputs stay empty.
                if (list.Length > 0 && list[0].Length > 1)
                {
                    entryId = list[0][0];
                    moEntryId = list[0][1];
                }
            }
        }

        /// <summary>
        /// 根据单据编码查询入库单Id
        /// </summary>
        /// <param name="billNo"></param>
        /// <param name="entryId"></param>
        public void InStockBillQueryByBillNo(string billNo, out string id, out string entryId)
        {
            entryId = "";
            id = "";
            var newForm = new PrdInStock();
            // Only FID is requested, so only id is ever filled from the reply.
            var request = new { FormId = newForm.FormId, FieldKeys = "FID", FilterString = $"FBillNo = '{EscapeText(billNo)}'" };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<string[][]>(res);
                // An empty or null reply leaves id empty, which later long.Parse calls on it would
                // reject.
                if (list.Length > 0 && list[0].Length > 0)
                {
                    id = list[0][0];
                }
            }
        }

        /// <summary>
        /// 根据单据编码查询入库单详情列表
        /// </summary>
        /// <param name="billNo"></param>
        public string[][] ListInStockBillQueryByBillNo(string billNo)
        {
            // Returns every row of the in-stock bill as FID plus entry id, in the order the ERP
            // returns them; ErpStockRet maps pallets onto these rows by position.
            var newForm = new PrdInStock();
            var request = new { FormId = newForm.FormId, FieldKeys = "FID,FEntity_FEntryId", FilterString = $"FBillNo = '{EscapeText(billNo)}'" };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<string[][]>(res);
                // Null is returned when there is no reply, no row, or a first row with fewer than
                // two columns.
                if (list.Length > 0 && list[0].Length > 1)
                {
                    return list;
                }
            }
            return null;
        }

        /// <summary>
        /// 生产入库下推保存
        /// </summary>
        /// <param name="fid"></param>
        /// <param name="fEntryId"></param>
        /// <param name="fMoBillNo"></param>
        /// <param name="modelData"></param>
        public string InStockSave(string fid, string fEntryId, string fMoBillNo, Model modelData)
        {
            // Only modelData is sent; the form id comes from a new PrdInStock.
            PrdInStock outStockForm = new PrdInStock();
            SaveRequest request = new SaveRequest();
            request.Model = modelData;
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.Save(outStockForm.FormId, request);
            var resCom = res.Object<CompleteResponse>();
            // A successful save returns the first saved bill number.
            if (resCom.IsError == false && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                return resCom.ResponseStatus.SuccessEntitys[0].Number;
            }
            else if (!resCom.ResponseStatus.IsSuccess)
            {
                // When the ERP reports failure, the first error message becomes the exception
                // text, which ErpStockIn returns to its caller as a string.
                throw new Exception(resCom.ResponseStatus.Errors[0].Message);
            }
            return null;
        }

        /// <summary>
        /// Builds a return-stock bill with two fixed entries linked to an in-stock bill found by
        /// its number; only the work-order ids, work-order bill number, in-stock bill number and
        /// the looked-up in-stock id come from the arguments.
        /// </summary>
        public string RetStockSaveTest(string moId, string moEntryId, string moBillNo,  string inBillNo)
        {
            string formId = (new PrdRetStock()).FormId;
            RetStockSaveRequest request = new RetStockSaveRequest();
            string id, entryId;
            // long.Parse of the looked-up id below throws a FormatException when no in-stock bill
            // with this number was found, because id stays empty.
            InStockBillQueryByBillNo(inBillNo, out id, out entryId);
             RetStockModel model = new RetStockModel()
            {
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
            };
            var entitys = new List<RetStockEntity>();

            entitys.Add(new RetStockEntity
            {
                FMaterialId = new ERPNumberBase()
                {
                    FNumber = "1002010100001"
                },
                FMustQty = "2",
                FRealQty = "1",
                FStockId = new ERPNumberBase()
                {
                    FNumber = "CK003"
                },
                FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = "0002"
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = "0002"
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = "0002"
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = "0002"
                    }
                },
                FWorkShopId1 = new ERPNumberBase()
                {
                    FNumber = "301006"
                },
                FMoBillNo = moBillNo,
                FMoId =  long.Parse(moId),
                FMoEntryId = long.Parse(moEntryId),
                FMOMAINENTRYID = long.Parse(moEntryId),
                FSrcBillNo = inBillNo,
                FSrcInterId = long.Parse(id),
                FSrcEntryId = 100097,
                FSrcEntrySeq = 1,
                FSerialSubEntity = new List<RetStockSerialSub> { new RetStockSerialSub {FSerialNo = "XLH0103001",FSerialId=new ERPNumberBase() {FNumber="TPH0003" } } },
            });
            entitys.Add(new RetStockEntity
            {
                FMaterialId = new ERPNumberBase()
                {
                    FNumber = "1002010100001"
                },
                FMustQty = "2",
                FRealQty = "1",
                FStockId = new ERPNumberBase()
                {
                    FNumber = "CK003"
                },
                FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = "0001"
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = "0002"
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = "0002"
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = "0002"
                    }
                },
                FWorkShopId1 = new ERPNumberBase()
                {
                    FNumber = "301006"
                },
                FMoBillNo = moBillNo,
                FMoId = long.Parse(moId),
                FMoEntryId = long.Parse(moEntryId),
                FMOMAINENTRYID = long.Parse(moEntryId),
                FSrcBillNo = inBillNo,
                FSrcInterId = long.Parse(id),
                FSrcEntryId = 100098,
                FSrcEntrySeq =2,
                FSerialSubEntity = new List<RetStockSerialSub> { new RetStockSerialSub {FSerialNo = "XLH0103003",FSerialId=new ERPNumberBase() {FNumber="TPH0003" } } },
            });
            // Both entries are sent as one array, so the ERP receives a single bill with two rows.
            model.FEntity = entitys.ToArray();
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                return resCom.ResponseStatus.SuccessEntitys[0].Number;
            }
            return null;
        }
        /// <summary>
        /// Sends a ready-made return-stock model and returns the first saved bill number, or null
        /// when the reply is an error or lists no saved entity.
        /// </summary>
        public string RetStockSave(RetStockModel modelData)
        {
            string formId = (new PrdRetStock()).FormId;
            RetStockSaveRequest request = new RetStockSaveRequest();
            request.Model = modelData;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                return resCom.ResponseStatus.SuccessEntitys[0].Number;
            }
            return null;
        }

        /// <summary>
        /// 查询仓库与ERP仓库的对应关系
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> QueryStocks()
        {
            // Only active stock rows of this factory's profile are read; the map goes from the
            // warehouse key used on pallets to the ERP stock code.
            var left = WhDB.Query<RStock>($"select * from rm_stock where _flag = 1 and rm_profile = '{EscapeText(this.Factory.Profile)}'");
            var dic = new Dictionary<string, string>();
            left.ForEach(a =>
            {
                // Dictionary.Add throws if two active rows share a key.
                dic.Add(a.Key, a.Code);
            });
            return dic;
        }

        /// <summary>
        /// 获取辅助字段对应关系
        /// </summary>
        public void QueryAuxProp(out Dictionary<string, string> AuxProps1, out Dictionary<string, string> AuxProps2, out Dictionary<string, string> AuxProps3, out Dictionary<string, string> AuxProps4)
        {
            // All four maps start empty, so an option type missing from the warehouse database
            // leaves its map empty and the matching aux field is sent as an empty code.
            AuxProps1 = new Dictionary<string, string>();
            AuxProps2 = new Dictionary<string, string>();
            AuxProps3 = new Dictionary<string, string>();
            AuxProps4 = new Dictionary<string, string>();
            // Loads the four ERP option types of this factory by name, keyed by name so the switch
            // below can route each list to its output.
            var erpTyps = OneExtensions.ToDictionary(WhDB.Query<ROptionsType>($"SELECT * FROM [dbo].[rm_options_type] where _flag = 1 and rm_profile = '{EscapeText(this.Factory.Profile)}' and Name in ('ERP功率档','ERP等级','ERP颜色','ERP电流')"), a => a.Name);

            var erpSql = "SELECT * from rm_options where _flag = 1";

            foreach (var str in erpTyps.Keys)
            {
                // Options are read per type key; only active rows are kept.
                var left = WhDB.Query<ROptions>(erpSql + "and type = '" + EscapeText(erpTyps[str].Key) + "'");
                var dic = new Dictionary<string, string>();
                foreach (var item in left)
                {

                    // Maps an option's Remark to its Code with the "Remark-" prefix removed, e.g.
                    // Remark A and Code A-03 give A to 03; Add throws on a repeated Remark within
                    // one type.
                    dic.Add(item.Remark, item.Code.Replace(item.Remark + "-", ""));

                }
                // The type name decides which output receives the map; the four outputs are read
                // by the builders as grade, colour, current grade and power grade.
                switch (str)
                {
                    case "ERP等级":
                        AuxProps1 = dic;
                        break;
                    case "ERP颜色":
                        AuxProps2 = dic;
                        break;
                    case "ERP电流":
                        AuxProps3 = dic;
                        break;
                    case "ERP功率档":
                        AuxProps4 = dic;
                        break;
                    default:
                        break;
                }

            }
        }

        public Dictionary<string, string> QueryERPStockStatus()
        {
            // Reads the active options of the stock-status type through a join from type to
            // option; this query is not filtered by factory profile.
            var sql = @"SELECT o.* from rm_options_type t
left join rm_options o on t._key = o.Type
where t._flag = 1 and o._flag = 1 and t.Name = 'ERP库存状态'";
            var left = WhDB.Query<ROptions>(sql);
            var dic = new Dictionary<string, string>();
            left.ForEach(item =>
            {
                // The direction is the reverse of QueryAuxProp: the key is the Code without its
                // status prefix and the value is the Remark; ErpStockIn looks it up with the
                // in-stock type.
                dic.Add(item.Code.Replace("ERP库存状态-", ""), item.Remark);
            });
            return dic;
        }

        /// <summary>
        /// 查询托盘对应序列号列表
        /// </summary>
        /// <param name="pallets"></param>
        /// <returns></returns>
        public Dictionary<string, string[]> QueryPalletSerialData(List<WhPackPallets> pallets)
        {
            // Runs one query per pallet, so the cost grows with the pallet count; the result maps
            // pallet number to its active serial numbers.
            var d = new Dictionary<string, string[]>();
            string sql = "select * from wh_assembly_status where _flag = 1 and pallet_key = ";
            foreach (var item in pallets)
            {
                var tmpList = WhDB.Query<assembly_status>(sql + $"'{EscapeText(item.Key)}'");
                // A pallet without serials still gets an entry with an empty array; Add throws
                // when two pallets in the list share a pallet number.
                d.Add(item.pallet_nbr, tmpList.Select(a => a.serial_nbr).ToArray());
            }

            return d;
        }

        /// <summary>
        /// 入库单下推并返回ERP对应的入库单编号
        /// </summary>
        /// <returns></returns>
        public string ErpStockIn(string inType, string woCode, List<WhPackPallets> pallets, out string docNo)
        {
            // docNo stays empty unless the ERP accepts the bill, which is how callers tell success
            // from a null return in the no-work-order case.
            docNo = string.Empty;

            //1.查询智造单据系统生产工单信息
            Biz_WorkOrder bizWo = QueryBizWo(woCode);
            // A missing work order returns null, the same value as success, without building
            // anything.
            if (bizWo.IsNull())
            {
                return null;
            }

            // All lookups are loaded once before the loop so each pallet entry only does
            // dictionary reads.
            var stocks = QueryStocks();
            QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);
            var statusDic = QueryERPStockStatus();//获取入库状态
            var serials = QueryPalletSerialData(pallets);//获取托盘下序列号列表

            Model model = new Model
            {
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                FStockOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
            };

            var entitys = new List<Entity>();
            // The serial count over every pallet, e.g. pallets with 30 and 28 serials give "58";
            // each entry gets this total as its must quantity while its real quantity is its own
            // pallet's count.
            var totalSerials = serials.Sum(a => a.Value.Count()).ToString();//总数量
            // Sorting by pallet number fixes the order of entries in the bill.
            pallets = pallets.OrderBy(a => a.pallet_nbr).ToList();//优先按托盘排序
            //托盘列表遍历
            pallets.ForEach(item =>
            {
                // One entry per pallet, all linked to the same work order; long.Parse throws if
                // the work order's id or entry id is not numeric.
                Entity entity = new Entity
                {
                    FInStockType = inType,
                    FSrcEntryId = bizWo.EntryId,
                    FSrcBillNo = woCode,
                    FMoBillNo = woCode,
                    FSrcInterId = long.Parse(bizWo.Id),
                    FMoId = long.Parse(bizWo.Id),
                    FMOMAINENTRYID = long.Parse(bizWo.EntryId),
                    FMoEntryId = long.Parse(bizWo.EntryId),
                    FWorkShopId1 = new ERPNumberBase
                    {
                        FNumber = bizWo.AreaCode
                    },
                    FStockLocId = commonService.HandleSotkcLocJson(item.location_key,WhDB),
                    FMaterialId = new ERPNumberBase
                    {
                        FNumber = item.product_code
                    },
                    FMustQty = totalSerials,//数量取总数量
                    FStockStatusId = new ERPNumberBase
                    {
                        FNumber = statusDic.ContainsKey(inType) ? statusDic[inType] : ""
                    },
                    FStockId = new ERPNumberBase
                    {
                        FNumber = stocks.ContainsKey(item.warehouse_key) ? stocks[item.warehouse_key] : ""
                    }
                };
                // Each aux property falls back to an empty code when the pallet's value is not in
                // its map; power grade is matched by its string form.
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.final_grade) ? AuxProps1[item.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.mod_color) ? AuxProps2[item.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.current_grade) ? AuxProps3[item.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.power_grade.ToString()) ? AuxProps4[item.power_grade.ToString()] : "";
                //辅助属性
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };
                //子件序列号列表
                entity.FSerialSubEntity = new List<SerialSub>();
                // Serials come from QueryPalletSerialData, each tagged with its pallet number.
                if (serials.ContainsKey(item.pallet_nbr))
                {

                    foreach (var strArr in serials[item.pallet_nbr])
                    {
                        entity.FSerialSubEntity.Add(new SerialSub
                        {
                            FSerialNo = strArr,
                            F_RQHT_Pallet = item.pallet_nbr
                        });
                    }
                }

                // The real quantity is the number of serial rows added, so a pallet without
                // serials gives "0".
                entity.FRealQty = entity.FSerialSubEntity.Count.ToString();
                // Link entry 0 ties the line back to the work order by its id and entry id.
                entity.FEntity_Link[0].FEntity_Link_FSBillId = bizWo.Id;
                entity.FEntity_Link[0].FEntity_Link_FSId = bizWo.EntryId;
                // Owner and keeper share one ERPNumberBase holding OrgId.
                entity.FOwnerId0 = entity.FKeeperId = new ERPNumberBase
                {
                    FNumber = OrgId
                };
                entitys.Add(entity);
            });

            model.FEntity = entitys.ToArray();
            // Only the save is guarded: a save failure is returned as its message, while
            // exceptions raised while building the entries propagate to the caller.
            try
            {
                string sReault = this.InStockSave(bizWo.Id, bizWo.EntryId, woCode, model);
                if (sReault.NotEmpty())
                { docNo = sReault; }
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return null;
        }

        /// <summary>
        /// 生产退库单下推并返回ERP对应的退库单编号
        /// </summary>
        /// <param name="pallets">托盘列表</param>
        /// <returns></returns>
        public string ErpStockRet(List<WhPackPallets> allPallet, string erpStockInNo, List<WhPackPallets> pallets, out string docNo)
        {
            // Errors inside the try are returned as their message; null means either success, with
            // docNo set, or no work order found.
            docNo = string.Empty;

            try
            {
                //库存入库单信息获取
                string[][] inStockInfo = ListInStockBillQueryByBillNo(erpStockInNo);

                if (inStockInfo.IsNull())
                {
                    throw new Exception($"生产入库单:{erpStockInNo}信息查询失败");
                }

                // Pallet numbers of the full in-stock set in ascending order; a pallet's position
                // here selects the in-stock row it came from.
                var allPallets = allPallet.OrderBy(a => a.pallet_nbr).ToList().Select(a => a.pallet_nbr).ToList();//优先按托盘排序

                // The work order is taken from the first pallet; an empty list throws inside the
                // try and the message is returned.
                string woCode = pallets[0].workorder;
                //1.查询智造单据系统生产工单信息
                Biz_WorkOrder bizWo = QueryBizWo(woCode);
                if (bizWo.IsNull())
                {
                    return null;
                }

                var stocks = QueryStocks();
                QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);
                var serials = QueryPalletSerialData(pallets);//获取托盘下序列号列表
                //退库单构造
                RetStockModel model = new RetStockModel
                {
                    FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                    FPrdOrgId = new ERPNumberBase
                    {
                        FNumber = OrgId
                    },
                    FStockOrgId = new ERPNumberBase
                    {
                        FNumber = OrgId
                    },
                };

                var entitys = new List<RetStockEntity>();
                // As in ErpStockIn, every entry's must quantity is the serial total over all given
                // pallets.
                var totalSerials = serials.Sum(a => a.Value.Count()).ToString();//总数量
                //托盘列表遍历
                pallets.ForEach(item =>
                {
                    // Finds this pallet's in-stock header id and entry id from its position in the
                    // sorted full list.
                    this.HandlePalletInStockInfo(item.pallet_nbr, allPallets, inStockInfo, out var fId, out var fEntryId);

                    RetStockEntity entity = new RetStockEntity
                    {
                        FMaterialId = new ERPNumberBase
                        {
                            FNumber = item.product_code
                        },
                        FMustQty = totalSerials.ToString(),
                        FStockId = new ERPNumberBase
                        {
                            FNumber = stocks.ContainsKey(item.warehouse_key) ? stocks[item.warehouse_key] : ""
                        },
                        FStockLocId = commonService.HandleSotkcLocJson(item.location_key, WhDB)
                    };
                    string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.final_grade) ? AuxProps1[item.final_grade] : "";
                    string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.mod_color) ? AuxProps2[item.mod_color] : "";
                    string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.current_grade) ? AuxProps3[item.current_grade] : "";
                    string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.power_grade.ToString()) ? AuxProps4[item.power_grade.ToString()] : "";
                    //辅助属性
                    entity.FAuxPropId = new AuxPropId
                    {
                        FAUXPROPID__FF100001 = new ERPNumberBase
                        {
                            FNumber = FAUXPROPID__FF100001
                        },
                        FAUXPROPID__FF100002 = new ERPNumberBase
                        {
                            FNumber = FAUXPROPID__FF100002
                        },
                        FAUXPROPID__FF100003 = new ERPNumberBase
                        {
                            FNumber = FAUXPROPID__FF100003
                        },
                        FAUXPROPID__FF100004 = new ERPNumberBase
                        {
                            FNumber = FAUXPROPID__FF100004
                        },
                    };

                    entity.FWorkShopId1 = new ERPNumberBase
                    {
                        FNumber = bizWo.AreaCode
                    };
                    entity.FMoBillNo = bizWo.WoCode;
                    entity.FMoId = long.Parse(bizWo.Id);
                    entity.FMOMAINENTRYID = entity.FMoEntryId = long.Parse(bizWo.EntryId);
                    entity.FSrcBillNo = erpStockInNo;
                    // A pallet not found in the full list leaves fId empty, so long.Parse throws
                    // and the method returns that message.
                    entity.FSrcInterId = long.Parse(fId);
                    entity.FSrcEntryId = long.Parse(fEntryId);
                    //子件序列号列表
                    entity.FSerialSubEntity = new List<RetStockSerialSub>();
                    if (serials.ContainsKey(item.pallet_nbr))
                    {

                        foreach (var strArr in serials[item.pallet_nbr])
                        {
                            // The serial number fills both the serial number and the serial id
                            // code.
                            entity.FSerialSubEntity.Add(new RetStockSerialSub
                            {
                                FSerialNo = strArr,
                                FSerialId = new ERPNumberBase
                                {
                                    FNumber = strArr
                                },
                            });
                        }
                    }
                    entity.FRealQty = entity.FSerialSubEntity.Count.ToString();
                    entity.FEntity_Link[0].FEntity_Link_FSBillId = fId;
                    entity.FEntity_Link[0].FEntity_Link_FSId = fEntryId;
                    // Unlike the in-stock bill, only the owner is set here; no keeper field is
                    // filled.
                    entity.FOwnerId0 = new ERPNumberBase
                    {
                        FNumber = OrgId
                    };
                    entitys.Add(entity);
                });

                model.FEntity = entitys.ToArray();
                // docNo takes RetStockSave's result directly, so a rejected save gives null rather
                // than an empty string.
                docNo = this.RetStockSave(model);
            }
            catch (Exception e)
            {
                return e.Message;
            }
            return null;
        }

        /// <summary>
        /// 处理生产退库辅助信息
        /// </summary>
        /// <param name="palletNbr">托盘号</param>
        /// <param name="palletNbrs">托盘号列表</param>
        /// <param name="fId">库存ID</param>
        /// <param name="fEntryId">库存行内码</param>
        public void HandlePalletInStockInfo(string palletNbr, List<string> palletNbrs, string[][] inStockInfo, out string fId, out string fEntryId)
        {
            fId = string.Empty;
            fEntryId = string.Empty;
            // Assumes the in-stock rows are in the same order as the sorted pallet numbers: with
            // pallets P1, P2, P3 and palletNbr P2 the index is 1, so row 1 supplies both ids; an
            // index past the rows throws.
            int index = palletNbrs.FindIndex(a => a == palletNbr);
            if (index > -1)
            {
                fId = inStockInfo[index][0];
                fEntryId = inStockInfo[index][1];
            }
        }

        /// <summary>
        /// 成品销售出库单下推并返回ERP对应的编号
        /// </summary>
        /// <param name="containerCode">柜号</param>
        /// <returns></returns>
        public string ErpSalSotckOut(string containerCode, out string docNo)
        {
            // An empty container code is rejected before any query.
            if (containerCode.IsEmpty())
            {
                throw new ArgumentNullException(nameof(containerCode));
            }
            docNo = string.Empty;

            //查询柜号对应的发货单信息、发货批次信息
            string deliveryOrderNo, deliveryOrderNumber, containerKey, batchNo;
            // One query gives the container key, delivery batch number, delivery order number and
            // order id used for linking.
            this.QueryDeliveryBatchInfo(containerCode, out containerKey, out batchNo, out deliveryOrderNo, out deliveryOrderNumber);
            // Both the batch number and the delivery order number must be present.
            if (batchNo.IsEmpty() || deliveryOrderNo.IsEmpty())
            {
                throw new Exception($"根据柜号【{containerCode}】未能查到发货批次相关信息");
            }

            // Pallets come from the container's active combine rows.
            List<WhPackPallets> pallets = this.QueryPalletByContainer(containerKey);
            if (pallets.Count < 1)
            {
                throw new Exception($"根据柜号【{containerCode}】未能查到托盘信息");
            }

            // The delivery notice supplies the head fields; a missing notice returns null with
            // docNo empty.
            object[] objs = this.DeliveryNoticeBillQuery(deliveryOrderNo);
            if (objs.IsNull() || objs.Length < 1)
            {
                return null;
            }

            // Indexes follow DeliveryNoticeBillQuery's FieldKeys order; each cast throws
            // InvalidCastException if the deserialized value is not of that type, e.g. index 14
            // must be a double.
            SalOutModel model = new SalOutModel
            {
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                FSaleOrgId = new ERPNumberBase
                {
                    FNumber = (string)objs[0]
                },
                FCustomerID = new ERPNumberBase
                {
                    FNumber = (string)objs[1]
                },
                FSaleDeptID = new ERPNumberBase
                {
                    FNumber = (string)objs[2]
                },
                FReceiverID = new ERPNumberBase
                {
                    FNumber = (string)objs[3]
                },
                FSalesManID = new ERPNumberBase
                {
                    FNumber = (string)objs[4]
                },
                FStockOrgId = new ERPNumberBase
                {
                    FNumber = (string)objs[5]
                },
                FSettleID = new ERPNumberBase
                {
                    FNumber = (string)objs[6]
                },
                FPayerID = new ERPNumberBase
                {
                    FNumber = (string)objs[7]
                },
                FOwnerIdHead = new ERPNumberBase
                {
                    FNumber = (string)objs[8]
                },
                SubHeadEntity = new SalOutSubHeadEntity
                {
                    FSettleCurrID = new ERPNumberBase
                    {
                        FNumber = (string)objs[9]
                    },
                    FSettleOrgID = new ERPNumberBase
                    {
                        FNumber = (string)objs[10]
                    },
                    FIsIncludedTax = (bool)objs[11],
                    FLocalCurrID = new ERPNumberBase
                    {
                        FNumber = (string)objs[12]
                    },
                    FExchangeTypeID = new ERPNumberBase
                    {
                        FNumber = (string)objs[13]
                    },
                    FExchangeRate = (double)objs[14],
                    FIsPriceExcludeTax = (bool)objs[15]
                }
            };
            var stocks = QueryStocks();
            this.QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);
            var serials = QueryPalletSerialData(pallets);
            // Pallets are grouped by warehouse, location, grades, colour, power grade and product,
            // giving one entry per distinct combination.
            var result = pallets.ToLookup(a => new
            {
                warehouse_key = a.warehouse_key,
                final_grade = a.final_grade,
                mod_color = a.mod_color,
                current_grade = a.current_grade,
                power_grade = a.power_grade,
                product_code = a.product_code,
                location_key=a.location_key,
            });

            // Serial total over all pallets, set below as every entry's must quantity.
            string totalSerials = serials.Sum(a => a.Value.Count()).ToString();
            var entitys = new List<SalOutEntity>();

            result.ForEach(item =>
            {
                var entity = new SalOutEntity();

                //物料编码
                entity.FMaterialID = new ERPNumberBase
                {
                    FNumber = item.Key.product_code
                };

                //库存
                entity.FStockID = new ERPNumberBase
                {
                    FNumber = stocks.ContainsKey(item.Key.warehouse_key) ? stocks[item.Key.warehouse_key] : ""
                };
                entity.FStockLocId = commonService.HandleSotkcLocJson(item.Key.location_key, WhDB);
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.Key.final_grade) ? AuxProps1[item.Key.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.Key.mod_color) ? AuxProps2[item.Key.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.Key.current_grade) ? AuxProps3[item.Key.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.Key.power_grade.ToString()) ? AuxProps4[item.Key.power_grade.ToString()] : "";
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };
                // Each entry's owner is the same object as the head owner read from the notice.
                entity.FOwnerID = model.FOwnerIdHead;
                entity.FSrcBillNo = deliveryOrderNo;

                //子件序列号列表
                entity.FSerialSubEntity = new List<SalSerialSub>();
                // The group's serials are collected pallet by pallet, so the entry's real quantity
                // is the serial count over all its pallets.
                item.ForEach(pallet =>
                {
                    if (serials.ContainsKey(pallet.pallet_nbr))
                    {
                        entity.FSerialSubEntity.AddRange(serials[pallet.pallet_nbr].Select(serial => new SalSerialSub
                        {
                            FSerialNo = serial
                        }));
                    }
                });

                // Must quantity is the total over all groups; the real, sales-unit and base
                // quantities are this group's count.
                entity.FMustQty = double.Parse(totalSerials);
                entity.FSALBASEQTY = entity.FSALUNITQTY = entity.FRealQty = entity.FSerialSubEntity.Count();
                // Each entry links to the delivery order id and the batch number.
                entity.FEntity_Link[0].FEntity_Link_FSBillId = deliveryOrderNumber;
                entity.FEntity_Link[0].FEntity_Link_FSId = batchNo;

                entitys.Add(entity);
            });


            model.FEntity = entitys.ToArray();

            SalOutSaveRequest request = new SalOutSaveRequest();
            string formId = (new SalOutStock()).FormId;
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            // The bill number is returned only through docNo; the method returns null whether or
            // not the save succeeds.
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                docNo = resCom.ResponseStatus.SuccessEntitys[0].Number;
            }

            return null;
        }

        /// <summary>
        /// 查询柜号对应的发货批次信息
        /// </summary>
        /// <param name="containerCode">柜号</param>
        /// <param name="containerKey">装柜ID</param>
        /// <param name="batchNo">批次编号</param>
        /// <param name="deliveryOrderNo">单据id</param>
        public void QueryDeliveryBatchInfo(string containerCode, out string containerKey, out string batchNo, out string deliveryOrderNo, out string deliveryOrderNumber)
        {
            // All outputs start empty so a missing container leaves them empty for the caller's
            // checks.
            deliveryOrderNo = batchNo = containerKey = deliveryOrderNumber = string.Empty;
            // Left joins keep the container row even when its batch or order is missing.
            string sql = $@"SELECT c._key,b.batch_no,b.ord_no,o.only_number from wh_container c
left join wh_delivery_batch b on c.batch_key = b._key
left join wh_delivery_ord o on b.ord_key = o._key
where c.code = '{EscapeText(containerCode)}'";

            using (IQuery query = WhDB.Query(sql))
            {
                // Only the first row is read; only the order id is forced from null to an empty
                // string.
                if (query.Success && query.Rows > 0)
                {
                    containerKey = query.Text(0, "_key");
                    batchNo = query.Text(0, "batch_no");
                    deliveryOrderNo = query.Text(0, "ord_no");
                    deliveryOrderNumber = query.Text(0, "only_number")??"";
                }
            }
        }

        /// <summary>
        /// 根据装柜ID查询托盘列表
        /// </summary>
        /// <param name="containerKey">装柜ID</param>
        /// <returns></returns>
        public List<WhPackPallets> QueryPalletByContainer(string containerKey)
        {
            // Only active combine rows of this container are used, and each yields the pallet row
            // it points to.
            string sql = $@"SELECT p.* from wh_combine c
left join wh_pack_pallets p on c.pallet_key = p._key
where c.container_key = '{EscapeText(containerKey)}' and c._flag = 1";

            return WhDB.Query<WhPackPallets>(sql).ToList();
        }

        /// <summary>
        /// 根据单据编号查询托盘列表
        /// </summary>
        /// <param name="applyKey">单据编号</param>
        /// <returns></returns>
        public List<string> QueryPalletByApplyKey(string applyKey)
        {
            // Active pallets of this application, returned as pallet numbers in ascending order.
            string sql = $@"SELECT * from wh_pack_pallets where _flag =1 and applyKey = '{EscapeText(applyKey)}' order by pallet_nbr asc";

            return WhDB.Query<WhPackPallets>(sql).Select(a=>a.pallet_nbr).ToList();
        }

        /// <summary>
        /// 销售退货单下推并返回ERP对应的退货编号
        /// </summary>
        /// <returns></returns>
        public string ErpSalStockReturn(string srcFid, string srcFentryId, List<assembly_status> serialnbrlist, List<WhPackPallets> pallets, string stock, string location, string materialCode, WhSalesReturnHead WhSalesReturnHead, out string docNo)
        {
            // docNo stays empty unless the ERP accepts the bill; the method itself always returns
            // null or throws.
            docNo = string.Empty;
            //根据退货通知Id查询入库单Id
            object[] objs = this.SalReturnNoticeBillQuery(WhSalesReturnHead.DocNo);
            if (objs.IsNull() || objs.Length < 1)
            {
                throw new Exception($"根据退货单【{WhSalesReturnHead.BillCode}】未能查到退货通知单信息");
            }

            // Indexes follow SalReturnNoticeBillQuery's FieldKeys order; each cast throws if the
            // deserialized value has another type.
            SalReturnModel model = new SalReturnModel
            {
                //单据日期
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                FSaleOrgId = new ERPNumberBase
                {
                    FNumber = (string)objs[0]
                },
                FRetcustId = new ERPNumberBase
                {
                    FNumber = (string)objs[1]
                },
                FSaledeptid = new ERPNumberBase
                {
                    FNumber = (string)objs[2]
                },
                FSalesManId = new ERPNumberBase
                {
                    FNumber = (string)objs[3]
                },
                FStockOrgId = new ERPNumberBase
                {
                    FNumber = (string)objs[4]
                },
                FReceiveCustId = new ERPNumberBase
                {
                    FNumber = (string)objs[5]
                },
                FSettleCustId = new ERPNumberBase
                {
                    FNumber = (string)objs[6]
                },
                FPayCustId = new ERPNumberBase
                {
                    FNumber = (string)objs[7]
                },
                FOwnerIdHead = new ERPNumberBase
                {
                    FNumber = (string)objs[8]
                },
                SubHeadEntity = new SalReturnSubHeadEntity
                {
                    FSettleCurrId = new ERPNumberBase
                    {
                        FNumber = (string)objs[9]
                    },
                    FSettleOrgId = new ERPNumberBase
                    {
                        FNumber = (string)objs[10]
                    },
                    FChageCondition = new ERPNumberBase
                    {
                        FNumber = (string)objs[11]
                    },
                    FLocalCurrId = new ERPNumberBase
                    {
                        FNumber = (string)objs[12]
                    },
                    FExchangeTypeId = new ERPNumberBase
                    {
                        FNumber = (string)objs[13]
                    },
                    FExchangeRate = (double)objs[14],
                }
            };
            var entitys = new List<SalReturnEntity>();

            // Grouping omits warehouse and location because every entry uses the stock and
            // location passed in.
            var result = pallets.ToLookup(a => new
            {
                final_grade = a.final_grade,
                mod_color = a.mod_color,
                current_grade = a.current_grade,
                power_grade = a.power_grade,
                product_code = a.product_code,
            });
            this.QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);

            result.ForEach(item =>
            {
                var entity = new SalReturnEntity();
                // The group's serials are the rows of serialnbrlist whose pallet number belongs to
                // this group; the query is lazy and runs again for Count and for the loop below.
                var itempallets = item.Select(a => a.pallet_nbr);
                var serials = serialnbrlist.Where(a => itempallets.Contains(a.pallet_nbr)).Select(a => a.serial_nbr);
                //物料编码
                entity.FMaterialId = new ERPNumberBase
                {
                    FNumber = materialCode
                };
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.Key.final_grade) ? AuxProps1[item.Key.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.Key.mod_color) ? AuxProps2[item.Key.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.Key.current_grade) ? AuxProps3[item.Key.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.Key.power_grade.ToString()) ? AuxProps4[item.Key.power_grade.ToString()] : "";
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };


                // The real, base and sales-unit quantities are all the group's serial count.
                entity.FSalBaseQty = entity.FRealQty = entity.FSalUnitQty = serials.Count();
                entity.FOwnerId = model.FOwnerIdHead;
                entity.FStockId = new ERPNumberBase
                {
                    FNumber = stock
                };
                entity.FStocklocId = commonService.HandleSotkcLocJson(location, WhDB);
                // The delivery date is the return head's bill date, and the source bill number is
                // its DocNo.
                entity.FDeliveryDate = WhSalesReturnHead.BillDate;
                entity.FSrcBillNo = WhSalesReturnHead.DocNo;
                entity.FINSTOCKDATE = model.FDate;
                //子件序列号列表
                entity.FSerialSubEntity = new List<SalSerialSub>();
                serials.ForEach(serial =>
                {
                    entity.FSerialSubEntity.Add(new SalSerialSub
                    {
                        FSerialNo = serial
                    });
                });
                // Every entry links to the same source id and entry id given by the caller.
                entity.FEntity_Link[0].FEntity_Link_FSBillId = srcFid;
                entity.FEntity_Link[0].FEntity_Link_FSId = srcFentryId;
                entitys.Add(entity);
            });


            model.FEntity = entitys;

            SalReturnSaveRequest request = new SalReturnSaveRequest();
            string formId = (new SalReturnStock()).FormId;
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                docNo = resCom.ResponseStatus.SuccessEntitys[0].Number;
            }
            return null;
        }

        /// <summary>
        /// 其他待入调拨下推并返回ERP对应的调拨编号
        /// </summary>
        /// <param name="destStockId">智造仓库主键</param>
        /// <param name="destLocation"></param>
        /// <param name="pallets">托盘列表</param>
        /// <returns></returns>
        public string ErpTransfer(string destStockId, string destLocation, List<WhPackPallets> pallets, out string docNo)
        {
            // docNo stays empty unless the ERP accepts the bill; the method always returns null.
            docNo = string.Empty;

            var stocks = QueryStocks();
            // The destination stock code is resolved once; an unknown warehouse key gives an empty
            // code on every entry.
            string destStock = stocks.ContainsKey(destStockId) ? stocks[destStockId] : "";
            this.QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);
            var serials = QueryPalletSerialData(pallets);

            // One transfer entry per distinct source warehouse, location, grades, colour, power
            // grade and product.
            var result = pallets.ToLookup(a => new
            {
                warehouse_key = a.warehouse_key,
                location_key = a.location_key,
                final_grade = a.final_grade,
                mod_color = a.mod_color,
                current_grade = a.current_grade,
                power_grade = a.power_grade,
                product_code = a.product_code
            });

            // Every organisation and owner field of the head is OrgId, so the transfer stays
            // within one organisation.
            TransferModel model = new TransferModel()
            {
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                FSettleOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FSaleOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FStockOutOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FOwnerOutIdHead = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FStockOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FOwnerIdHead = new ERPNumberBase
                {
                    FNumber = OrgId
                },
            };
            var entitys = new List<TransferOrdEntry>();
            result.ForEach(item =>
            {
                var entity = new TransferOrdEntry();
                //物料编码
                entity.FMaterialId = new ERPNumberBase
                {
                    FNumber = item.Key.product_code
                };
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.Key.final_grade) ? AuxProps1[item.Key.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.Key.mod_color) ? AuxProps2[item.Key.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.Key.current_grade) ? AuxProps3[item.Key.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.Key.power_grade.ToString()) ? AuxProps4[item.Key.power_grade.ToString()] : "";
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };
                entity.FSrcStockId = new ERPNumberBase
                {
                    FNumber = stocks.ContainsKey(item.Key.warehouse_key) ? stocks[item.Key.warehouse_key] : ""
                };
                // The source location uses the group's key with the tag "src", the destination
                // below uses the given location with "dest".
                entity.FSrcStockLocId = commonService.HandleSotkcLocJson(item.Key.location_key, WhDB,"src");
                entity.FDestStockId = new ERPNumberBase
                {
                    FNumber = destStock
                };
                entity.FDestStockLocId = commonService.HandleSotkcLocJson(destLocation, WhDB,"dest");

                //子件序列号列表
                entity.FSerialSubEntity = new List<SalSerialSub>();
                item.ForEach(pallet =>
                {
                    if (serials.ContainsKey(pallet.pallet_nbr))
                    {
                        entity.FSerialSubEntity.AddRange(serials[pallet.pallet_nbr].Select(serial => new SalSerialSub
                        {
                            FSerialNo = serial
                        }));
                    }
                });

                // Both the transfer quantity and the actual quantity are the group's serial count.
                entity.FActQty = entity.FQty = entity.FSerialSubEntity.Count();
                // Owner, out-owner, keeper and out-keeper share one ERPNumberBase holding OrgId.
                entity.FOwnerId = entity.FOwnerOutId = entity.FKeeperId = entity.FKeeperOutId = new ERPNumberBase
                {
                    FNumber = OrgId
                };
                entitys.Add(entity);
            });
            model.FBillEntry = entitys;

            TransferSaveRequest request = new TransferSaveRequest();
            string formId = (new TransferOrd()).FormId;
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                docNo = resCom.ResponseStatus.SuccessEntitys[0].Number;
            }
            return null;
        }

        /// <summary>
        /// 其他出库单下推并返回ERP对应的其他出库单编号
        /// </summary>
        /// <param name="billNo">成品其他出库单号</param>
        /// <param name="depCode">部门编码</param>
        /// <param name="woCode">领料人编码</param>
        /// <returns></returns>
        public string ErpOtherStockOut(string billNo, string depCode, string woCode, out string docNo)
        {
            // docNo stays empty unless the ERP accepts the bill.
            docNo = string.Empty;
            // The active head row for this bill number must exist; its key selects the entry rows.
            WhOtherStockOut head= WhDB.Query<WhOtherStockOut>($"select * from wh_other_stockout where bill_no = '{EscapeText(billNo)}' and _flag = 1").FirstOrDefault();
            if (head.IsNull())
            {
                throw new Exception($"找不到成品其他出库单【{billNo}】");
            }

            // Each active entry row yields the pallet it points to through a left join.
            List<WhPackPallets> pallets = this.WhDB.Query<WhPackPallets>(
                "SELECT p.* FROM wh_other_stockout_entry a \r\n" +
                "left join wh_pack_pallets p on p._key = a.pallet_key\r\n" +
                "where a.parent_key = '" + EscapeText(head.Key) + "' and a._flag = 1  ").ToList();

            this.QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);
            var stocks = QueryStocks();
            var serials = QueryPalletSerialData(pallets);
            OtherOutModel model = new OtherOutModel
            {
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                FPickOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FStockOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FOwnerIdHead = new ERPNumberBase
                {
                    FNumber = OrgId
                },

                FPickerId = new ERPNumberBase
                {
                    FNumber = woCode
                },
                FBizType = "0",
                FDeptId =new ERPNumberBase
                {
                    FNumber = depCode
                },
                FEntity = new List<OtherOutEntity>()
            };
            // One entry per pallet, unlike the grouped builders.
            pallets.ForEach(item =>
            {
                OtherOutEntity entity = new OtherOutEntity
                {
                    FMaterialId = new ERPNumberBase
                    {
                        FNumber = item.product_code
                    }
                };
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.final_grade) ? AuxProps1[item.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.mod_color) ? AuxProps2[item.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.current_grade) ? AuxProps3[item.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.power_grade.ToString()) ? AuxProps4[item.power_grade.ToString()] : "";
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };
                entity.FStockId = new ERPNumberBase
                {
                    FNumber = stocks.ContainsKey(item.warehouse_key) ? stocks[item.warehouse_key] : ""
                };
                entity.FStockLocId = commonService.HandleSotkcLocJson(item.location_key, WhDB);
                entity.FOwnerTypeId = model.FOwnerTypeIdHead;
                // Owner and keeper both reuse the head owner object, which holds OrgId.
                entity.FOwnerId = entity.FKeeperId = model.FOwnerIdHead;
                //子件序列号列表
                entity.FSerialSubEntity = new List<SalSerialSub>();
                if (serials.ContainsKey(item.pallet_nbr))
                {
                    entity.FSerialSubEntity.AddRange(serials[item.pallet_nbr].Select(serial => new SalSerialSub
                    {
                        FSerialNo = serial
                    }));
                }

                // The quantity is the pallet's serial count.
                entity.FQty = entity.FSerialSubEntity.Count();
                model.FEntity.Add(entity);
            });

            OtherOutSaveRequest request = new OtherOutSaveRequest();
            string formId = (new OtherOutStock()).FormId;
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                docNo = resCom.ResponseStatus.SuccessEntitys[0].Number;
            }

            return null;
        }

        /// <summary>
        /// 其他入库单下推并返回ERP对应的其他入库单编号
        /// </summary>
        /// <returns></returns>
        public string ErpOtherSotckIn(List<WhPackPallets> pallets,List<assembly_status> serialList, string supplier, string department, string stocker, out string docNo)
        {
            // docNo stays empty unless the ERP accepts the bill; the method always returns null.
            docNo = string.Empty;

            this.QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);
            var stocks = QueryStocks();
            OtherInModel model = new OtherInModel
            {
                FDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"),
                FSUPPLIERID = new ERPNumberBase
                {
                    FNumber = supplier
                },
                FDEPTID = new ERPNumberBase
                {
                    FNumber = department
                },
                FSTOCKERID = new ERPNumberBase
                {
                    FNumber = stocker
                },

                FStockOrgId = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FOwnerIdHead = new ERPNumberBase
                {
                    FNumber = OrgId
                },
                FEntity = new List<OtherInEntity>()
            };

            // One entry per pallet; serials come from serialList rather than from the warehouse
            // database.
            pallets.ForEach(item =>
            {
                OtherInEntity entity = new OtherInEntity
                {
                    FMATERIALID = new ERPNumberBase
                    {
                        FNumber = item.product_code
                    }
                };
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.final_grade) ? AuxProps1[item.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.mod_color) ? AuxProps2[item.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.current_grade) ? AuxProps3[item.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.power_grade.ToString()) ? AuxProps4[item.power_grade.ToString()] : "";
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };
                entity.FSTOCKID = new ERPNumberBase
                {
                    FNumber = stocks.ContainsKey(item.warehouse_key) ? stocks[item.warehouse_key] : ""
                };
                entity.FStockLocId = commonService.HandleSotkcLocJson(item.location_key, WhDB);
                entity.FInstockDate = model.FDate;
                entity.FSerialSubEntity = new List<SalSerialSub>();

                // Only serial rows whose pallet number matches this pallet are added.
                if(serialList.Any(a=>a.pallet_nbr==item.pallet_nbr))
                {
                    IEnumerable<SalSerialSub> strList = serialList.FindAll(a=>a.pallet_nbr == item.pallet_nbr).Select(serial => new SalSerialSub
                    {
                        FSerialNo = serial.serial_nbr
                    });
                    entity.FSerialSubEntity.AddRange(strList);
                }

                // The quantity is the number of serials added for this pallet.
                entity.FQty = entity.FSerialSubEntity.Count();
                entity.FOWNERID = entity.FKEEPERID = new ERPNumberBase
                {
                    FNumber = OrgId
                };
                model.FEntity.Add(entity);
            });


            OtherInSaveRequest request = new OtherInSaveRequest();
            string formId = (new OtherInStock()).FormId;
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                docNo = resCom.ResponseStatus.SuccessEntitys[0].Number;
            }

            return null;
        }

        /// <summary>
        /// 发货通知单Bill查询
        /// </summary>
        /// <param name="billNo">发货通知单单据编号</param>
        /// <returns>销售组织编码 客户编码 销售部门 收货人编码 销售员 库存组织 结算客户 付款客户 货主 结算币别 结算组织 是否含税 本位币 汇率类型 汇率 核算金额是否含税</returns>
        public object[] DeliveryNoticeBillQuery(string billNo)
        {
            // Sixteen columns in this order: sale org, customer, sale dept, receiver, salesman,
            // delivery org, settle, payer, owner, settle currency, settle org, tax-included flag,
            // local currency, exchange type, exchange rate, price-excludes-tax flag;
            // ErpSalSotckOut reads them by position.
            var request = new { FormId = "SAL_DELIVERYNOTICE", FieldKeys = "FSaleOrgId.FNumber,FCustomerID.FNumber,FSaleDeptID.FNumber,FReceiverID.FNumber,FSalesManID.FNumber,FDeliveryOrgID.FNumber,FSettleID.FNumber,FPayerID.FNumber,FOwnerIdHead.FNumber,FSettleCurrID.FNumber,FSettleOrgID.FNumber,FIsIncludedTax,FLocalCurrID.FNumber,FExchangeTypeID.FNumber,FExchangeRate,FIsPriceExcludeTax", FilterString = $"FBillNo='{EscapeText(billNo)}'" };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<List<object[]>>(res);
                if (list.Count() > 0)
                {
                    return list[0];
                }
            }
            // An empty array, not null, signals "not found", which is why callers check Length.
            return new object[] { };
        }


        /// <summary>
        /// 销售退货通知单Bill查询
        /// </summary>
        /// <param name="billNo">退货通知单单据编号</param>
        /// <returns>销售组织编码 退货客户编码 销售部门 销售员 退货组织 收货客户 结算客户 付款客户 货主 结算币别 结算组织 退货类型 本位币 汇率类型 汇率 </returns>
        public object[] SalReturnNoticeBillQuery(string billNo)
        {
            // Fifteen columns in this order: sale org, return customer, sale dept, salesman,
            // return org, receiving customer, settle customer, paying customer, owner, settle
            // currency, settle org, change condition, local currency, exchange type, exchange
            // rate.
            var request = new { FormId = "SAL_RETURNNOTICE", FieldKeys = "FSaleOrgId.FNumber,FRetcustId.FNumber,FSaledeptid.FNumber,FSalesManId.FNumber,FRetorgId.FNumber,FReceiveCusId.FNumber,FSettleCusId.FNumber,FPayCusId.FNumber,FOwnerIdHead.FNumber,FSettleCurrId.FNumber,FSettleOrgId.FNumber,FChageCondition.FNumber,FLocalCurrId.FNumber,FExchangeTypeId.FNumber,FExchangeRate", FilterString = $"FBillNo='{EscapeText(billNo)}'" };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<List<object[]>>(res);
                if (list.Count() > 0)
                {
                    return list[0];
                }
            }
            return new object[] { };
        }

        /// <summary>
        /// 物料收货单接口ERP接口查询
        /// </summary>
        /// <param name="number">收料通知单单据编号</param>
        /// <returns>收料通知单详情</returns>
        public Models.MReceiptOrd.MReceiptViewResponse MaterialReceiptView(string number)
        {
            // The receipt is returned only when the reply is a success and has at least one
            // receive entry; each other case throws with its own message.
            Models.MReceiptOrd.MaterialReceiptOrd mReceiptOrd = new Models.MReceiptOrd.MaterialReceiptOrd();
            GalaxyClient galaxyClient = new GalaxyClient();
            // The receipt is viewed by passing the bill number as Number.
            var res = galaxyClient.View(mReceiptOrd.FormId, new { Number = number });

            Models.MReceiptOrd.MReceiptViewResponse mReceiptView = res.Object<Models.MReceiptOrd.MReceiptViewResponse>();

            if (mReceiptView.ResponseStatus.IsSuccess)
            {
                if (mReceiptView.Result.PUR_ReceiveEntry.Count() > 0)
                {
                    return mReceiptView;
                }
                else
                {
                    throw new Exception("收料通知单明细获取失败");
                }
            }
            else
            {
                throw new Exception("收料通知单查询失败");
            }
        }

        /// <summary>
        /// 收料通知单下推方法
        /// </summary>
        /// <param name="onlyNumber"></param>
        /// <param name="pushType"></param>
        /// <returns></returns>
        public Tuple<string, string> MaterialReceiptOrdPush(string onlyNumber, string pushType = "")
        {
            // The push source is the material receipt form; onlyNumber is sent as the entry ids
            // and pushType as the target form.
            Models.MReceiptOrd.MaterialReceiptOrd mReceiptOrd = new Models.MReceiptOrd.MaterialReceiptOrd();
            var intanceRequest = new { EntryIds = onlyNumber, TargetFormId = pushType, IsEnableDefaultRule = true, IsDraftWhenSaveFail = true };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.Push(mReceiptOrd.FormId, intanceRequest);

            CompleteResponse completeResponse = res.Object<CompleteResponse>();
            string CGInStockOrdId, id;
            if (!completeResponse.IsError)
            {
                if (completeResponse.ResponseStatus.SuccessEntitys.Count() > 0)
                {
                    // The first created bill's id is used to look up its entry id, and both are
                    // returned together.
                    id = completeResponse.ResponseStatus.SuccessEntitys.First().Id.ToString();
                    CGInStockOrdId = CGInStockOrdSearch(id);
                    if (string.IsNullOrWhiteSpace(CGInStockOrdId))
                    {
                        throw new Exception("采购入库单单据查询失败");
                    }
                }
                else
                {
                    throw new Exception("收料通知单下推单据生成失败");
                }
            }
            else
            {
                throw new Exception("收料通知单下推请求失败");
            }
            return new Tuple<string, string>(id, CGInStockOrdId);
        }

        /// <summary>
        /// 查询收料通知单详细信息
        /// </summary>
        /// <param name="fId"></param>
        /// <param name="entryId"></param>
        /// <returns></returns>
        public object[] PurReceiveBillBillQuery(string fId, string entryId)
        {
            // Forty-two columns whose positions CGInStockSave relies on: 0 to 14 are ids and head
            // codes, 15 is the supply name, 16 to 24 are finance fields, 25 to 41 are entry fields
            // ending with the tax rate.
            var request = new
            {
                FormId = "PUR_ReceiveBill",
                FieldKeys = "FID,FBillNo,FStockOrgId.FNumber,FReceiveDeptId.FNumber,FReceiverId.FNumber,FDemandOrgId.FNumber,FPurOrgId.FNumber,FPurDeptId.FNumber,FPurchaserId.FNumber,FSupplierId.FNumber,FSupplyId.FNumber,FSettleId.FNumber,FChargeId.FNumber,FOwnerTypeIdHead,FOwnerIdHead.FNumber,FSupplyId.FName,FSettleOrgId.FNumber,FSettleCurrId.FNumber,FIsIncludedTax,FPricePoint,FLocalCurrId.FNumber,FExchangeTypeId.FNumber,FExchangeRate,FISPRICEEXCLUDETAX,FAllDisCount,FRowType,FUnitID.FNumber,FMaterialDesc,FWWPickMtlQty,FPriceUnitID.FNumber,FPrice,FGiveAway,FExtAuxUnitId.FNumber,FCheckInComing,FIsReceiveUpdateStock,FTaxPrice,FEntryTaxRate,FDiscountRate,FAllAmountExceptDisCount,FPriceDiscount,FRejectsDiscountAmount,FTaxRate",
                FilterString = $"FID='{EscapeText(fId)}' and FDetailEntity_FEntryId='{EscapeText(entryId)}'"
            };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<List<object[]>>(res);
                if (list.Count() > 0)
                {
                    return list[0];
                }
            }
            return new object[] { };
        }

        /// <summary>
        /// 查询退料申请单详细信息
        /// </summary>
        /// <param name="fId"></param>
        /// <param name="entryId"></param>
        /// <returns></returns>
        public object[] PurMrAppBillQuery(string fId, string entryId)
        {
            // Twenty-four columns whose positions CGReturnSave relies on: bill id and number,
            // return type and mode, org and supplier codes, currency and exchange type, then entry
            // fields up to the entry tax rate at 23.
            var request = new
            {
                FormId = "PUR_MRAPP",
                FieldKeys = "FID,FBillNo,FRMTYPE,FRMMODE,FAPPORGID.FNumber,FRequireOrgId.FNumber,FPurchaseOrgId.FNumber,FSupplierID.FNumber,FLocalCurrId.FNumber,FExchangeTypeId.FNumber,FISPRICEEXCLUDETAX,FRowType,FMaterialName,FUnitID.FNumber,FPRICEUNITID_F.FNumber,FPRICE_F,FGiveAway,FPURUNITID.FNumber,FPurQty,FPurBaseQty,FPOORDERENTRYID,FSUBREQBILLSEQ,FSUBREQENTRYID,FEntryTaxRate",
                FilterString = $"FID='{EscapeText(fId)}' and FEntity_FEntryID='{EscapeText(entryId)}'"
            };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<List<object[]>>(res);
                if (list.Count() > 0)
                {
                    return list[0];
                }
            }
            return new object[] { };
        }

        /// <summary>
        /// 采购入库单查询采购入库单行内码
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string CGInStockOrdSearch(string id)
        {
            // Appends the id without quotes, so it is compared as a number, and returns the first
            // entry id of that purchase in-stock bill.
            var request = new { FormId = new CGInStock().FormId, FilterString = "FID=" + id, FieldKeys = "FInStockEntry_FEntryId" };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<string[][]>(res);
                return list[0][0] ?? "";
            }
            throw new Exception("采购入库单行内码查询失败");
        }

        /// <summary>
        /// 采购入库单保存
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public CompleteResponse CGInStockOrdSave(CGInStockSaveRequest request)
        {
            CGInStock nCGInStock = new CGInStock();
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.Save(nCGInStock.FormId, request);
            return new CompleteResponse();
        }

        /// <summary>
        /// Pushes from the purchase in-stock form to pushType and returns the new bill's id
        /// together with its entry id read through CGReturnSearch.
        /// </summary>
        public Tuple<string,string> CGReturnOrdOPush(string onlyNumber, string pushType)
        {
            CGInStock cGInStock = new CGInStock();
            var intanceRequest = new { EntryIds = onlyNumber, TargetFormId = pushType, IsEnableDefaultRule = true, IsDraftWhenSaveFail = true };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.Push(cGInStock.FormId, intanceRequest);

            CompleteResponse completeResponse = res.Object<CompleteResponse>();
            string CGInStockOrdId, id;
            if (!completeResponse.IsError)
            {
                if (completeResponse.ResponseStatus.SuccessEntitys.Count() > 0)
                {
                    id = completeResponse.ResponseStatus.SuccessEntitys.First().Id.ToString();
                    CGInStockOrdId = CGReturnSearch(id);
                    if (string.IsNullOrWhiteSpace(CGInStockOrdId))
                    {
                        throw new Exception("采购入库单单据查询失败");
                    }
                }
                else
                {
                    throw new Exception("采购入库单下推单据生成失败");
                }
            }
            else
            {
                throw new Exception("采购入库单下推请求失败");
            }
            return new Tuple<string, string>(id, CGInStockOrdId);
        }

        /// <summary>
        /// 采购入库单下推并返回ERP对应的采购入库单编码
        /// </summary>
        /// <param name="docId">收料通知单内码</param>
        /// <param name="docNumber">收料通知单编码</param>
        /// <param name="detailNumber">收料通知单行内码</param>
        /// <param name="allSerials">查询页面传入的最新托盘列表数据</param>
        /// <param name="pallets">传入的托盘列表，数量自动取自托盘数量</param>
        /// <param name="docNo"></param>
        /// <returns></returns>
        public string CGInStockSave(string docId, string docNumber, string detailNumber, List<assembly_status> allSerials, List<WhPackPallets> pallets, string confirmTime, out string docNo)
        {
            // docNo stays empty unless the ERP accepts the bill; the method always returns null or
            // throws.
            docNo = string.Empty;

            // Receipt data for one receipt entry, identified by header id and entry id.
            object[] receiveInfos = PurReceiveBillBillQuery(docId, detailNumber);
            if (receiveInfos.IsNull() || receiveInfos.Length < 1)
            {
                throw new Exception($"根据收料通知单【{docNumber}】未能查到收料通知单信息");
            }

            // FDate is the caller's confirm time; the head fields take receipt columns 2 to 24 in
            // order, with column 15 going to F_RQHT_Text1.
            CGInStockSaveModel model = new CGInStockSaveModel
            {
                FDate = confirmTime,
                FStockOrgId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[2]
                },
                FStockDeptId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[3]
                },
                FStockerId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[4]
                },
                FDemandOrgId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[5]
                },
                FPurchaseOrgId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[6]
                },
                FPurchaseDeptId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[7]
                },
                FPurchaserId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[8]
                },
                FSupplierId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[9]
                },
                FSupplyId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[10]
                },
                FSettleId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[11]
                },
                FChargeId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[12]
                },
                FOwnerTypeIdHead = (string)receiveInfos[13],
                FOwnerIdHead = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[14]
                },
                F_RQHT_Text1 = (string)receiveInfos[15],
                FInStockFin = new FInStockFin
                {
                    FSettleOrgId = new ERPNumberBase
                    {
                        FNumber = (string)receiveInfos[16]
                    },
                    FSettleCurrId = new ERPNumberBase
                    {
                        FNumber = (string)receiveInfos[17]
                    },
                    FIsIncludedTax = (bool)receiveInfos[18],
                    FPriceTimePoint = (string)receiveInfos[19],
                    FLocalCurrId = new ERPNumberBase
                    {
                        FNumber = (string)receiveInfos[20]
                    },
                    FExchangeTypeId = new ERPNumberBase
                    {
                        FNumber = (string)receiveInfos[21]
                    },
                    FExchangeRate = (double)receiveInfos[22],
                    FISPRICEEXCLUDETAX = (bool)receiveInfos[23],
                    FAllDisCount = (double)receiveInfos[24]
                }
            };
            var entitys = new List<StockInEntry>();
            var stocks = QueryStocks();
            this.QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);



            // One in-stock entry per distinct warehouse, location, grades, colour, power grade and
            // product.
            var result = pallets.ToLookup(a => new
            {
                warehouse_key = a.warehouse_key,
                location_key = a.location_key,
                final_grade = a.final_grade,
                mod_color = a.mod_color,
                current_grade = a.current_grade,
                power_grade = a.power_grade,
                product_code = a.product_code
            });

            result.ForEach(item =>
            {
                var entity = new StockInEntry();
                // Row type, unit, description, prices, flags and tax values are the receipt
                // entry's, copied the same into every entry.
                entity.FRowType = (string)receiveInfos[25];//物料类型
                entity.FMaterialId = new ERPNumberBase
                {
                    FNumber = item.Key.product_code
                };
                entity.FUnitID = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[26]
                };
                entity.FMaterialDesc = (string)receiveInfos[27];
                entity.FWWPickMtlQty = (double)receiveInfos[28];
                entity.FPriceUnitID = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[29]
                };
                entity.FPrice = (double)receiveInfos[30];
                entity.FGiveAway = (bool)receiveInfos[31];
                entity.FOWNERTYPEID = model.FOwnerTypeIdHead;
                entity.FExtAuxUnitId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[32]
                };
                entity.FCheckInComing = (bool)receiveInfos[33];
                entity.FIsReceiveUpdateStock = (bool)receiveInfos[34];
                // The remaining in-stock unit reuses the price unit object.
                entity.FRemainInStockUnitId = entity.FPriceUnitID;//单位相同
                entity.FTaxPrice = (double)receiveInfos[35];
                entity.FEntryTaxRate = (double)receiveInfos[36];
                entity.FDiscountRate = (double)receiveInfos[37];
                entity.FOWNERID = model.FOwnerIdHead;
                entity.FSRCBillNo = docNumber;
                entity.FAllAmountExceptDisCount = (double)receiveInfos[38];
                entity.FPriceDiscount = (double)receiveInfos[39];
                entity.FRejectsDiscountAmount = (double)receiveInfos[40];
                entity.FTaxDetailSubEntity = new List<FTaxDetailSubEntityReq> { new FTaxDetailSubEntityReq { FTaxRate = (double)receiveInfos[41] } };
                entity.FInStockEntry_Link[0].FInStockEntry_Link_FSBillId = docId;
                entity.FInStockEntry_Link[0].FInStockEntry_Link_FSId = detailNumber;
                // Remaining quantities are the count of all serials passed in, not this group's
                // count.
                entity.FRemainInStockQty = entity.FRemainInStockBaseQty = allSerials.Count();
                entity.FStockId = new ERPNumberBase
                {
                    FNumber = stocks.ContainsKey(item.Key.warehouse_key) ? stocks[item.Key.warehouse_key] : ""
                };
                entity.FStockLocId = commonService.HandleSotkcLocJson(item.Key.location_key, WhDB);
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.Key.final_grade) ? AuxProps1[item.Key.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.Key.mod_color) ? AuxProps2[item.Key.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.Key.current_grade) ? AuxProps3[item.Key.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.Key.power_grade.ToString()) ? AuxProps4[item.Key.power_grade.ToString()] : "";
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };

                //子件序列号列表
                entity.FSerialSubEntity = new List<SalSerialSub>();
                item.ForEach(pallet =>
                {
                    // Serials are matched to pallets by pallet key here, not by pallet number as
                    // in the other builders.
                    var serials = allSerials.FindAll(a => a.pallet_key == pallet.Key);
                    if (serials.Count() > 0)
                    {
                        foreach (var serial in serials)
                        {
                            entity.FSerialSubEntity.Add(new SalSerialSub
                            {
                                FSerialNo = serial.serial_nbr
                            });
                        }
                    }
                });

                // Real, price-base, aux and not-joined quantities are all this group's serial
                // count.
                entity.FAPNotJoinQty = entity.FPriceBaseQty = entity.FRealQty = entity.FExtAuxUnitQty = entity.FAuxUnitQty = entity.FSerialSubEntity.Count;

                entitys.Add(entity);
            });
            model.FInStockEntry = entitys;


            CGInStockSaveRequest request = new CGInStockSaveRequest();
            var formId = (new CGInStock()).FormId;
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                docNo = resCom.ResponseStatus.SuccessEntitys[0].Number;
            }

            return null;
        }

        /// <summary>
        /// 采购订单下推并返回ERP对应的采购入库单编码
        /// </summary>
        /// <returns></returns>
        public CompleteResponse CGOrdPush(string onlyNumber, string pushType)
        {
            Models.CGOrd.CGOrd cg = new Models.CGOrd.CGOrd();
            var intanceRequest = new { Numbers = onlyNumber, RuleId = cg.FormId + "-" + pushType, IsEnableDefaultRule = true };
            return new CompleteResponse();
        }

        /// <summary>
        /// 采购退料单查询采购退料单行内码
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string CGReturnSearch(string id)
        {
            // Appends the id without quotes and returns the first entry id of that purchase return
            // bill; a null reply throws.
            var request = new { FormId = new CGReturn().FormId, FilterString = "FID=" + id, FieldKeys = "FPURMRBENTRY_FEntryId" };
            GalaxyClient galaxyClient = new GalaxyClient();
            var res = galaxyClient.ExecuteBillQuery(request);
            if (res.NotNull())
            {
                var list = Json.DeserializeObject<string[][]>(res);
                return list[0][0] ?? "";
            }
            throw new Exception("采购退料单行内码查询失败");
        }

        /// <summary>
        /// 采购退料单下推
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="docNumber"></param>
        /// <param name="detailNumber"></param>
        /// <param name="allSerials"></param>
        /// <param name="pallets"></param>
        /// <param name="confirmTime"></param>
        /// <param name="docNo"></param>
        /// <returns></returns>
        public string CGReturnSave(string docId, string docNumber, string detailNumber, List<assembly_status> allSerials, List<WhPackPallets> pallets, string confirmTime, out string docNo)
        {
            // docNo stays empty unless the ERP accepts the bill; the method always returns null or
            // throws.
            docNo = string.Empty;
            // Reads one return-application entry by header id and entry id; its columns fill the
            // head and every entry.
            object[] receiveInfos = PurMrAppBillQuery(docId, detailNumber);
            if (receiveInfos.IsNull() || receiveInfos.Length < 1)
            {
                throw new Exception($"根据退料申请单【{docNumber}】未能查到退料申请单信息");
            }

            // The bill date is the caller's confirm time; the return type, mode, organisations and
            // supplier come from columns 2 to 7.
            CGReturnStockSaveModel model = new CGReturnStockSaveModel
            {
                FBillDate = confirmTime,
                FMRTYPE = (string)receiveInfos[2],
                FMRMODE = (string)receiveInfos[3],
                FStockOrgId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[4]
                },
                FRequireOrgId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[5]
                },
                FPurchaseOrgId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[6]
                },
                FSupplierID = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[7]
                },
            };
            // Settle, charge and acceptor all reuse the supplier object.
            model.FSettleId = model.FCHARGEID = model.FACCEPTORID = model.FSupplierID;
            // The owner head and settle organisation reuse the stock organisation object.
            model.FOwnerIdHead = model.FStockOrgId;
            model.FPURMRBFIN = new FInStockFin
            {
                FSettleOrgId = model.FStockOrgId,
            };
            // Column 8 fills both the settle currency and the local currency with one shared
            // object.
            model.FPURMRBFIN.FSettleCurrId = model.FPURMRBFIN.FLocalCurrId = new ERPNumberBase
            {
                FNumber = (string)receiveInfos[8]
            };
            model.FPURMRBFIN.FExchangeTypeId = new ERPNumberBase
            {
                FNumber = (string)receiveInfos[9]
            };
            model.FPURMRBFIN.FISPRICEEXCLUDETAX = (bool)receiveInfos[10];
            var entitys = new List<PurMrbEntry>();
            var stocks = QueryStocks();
            this.QueryAuxProp(out var AuxProps1, out var AuxProps2, out var AuxProps3, out var AuxProps4);

            var result = pallets.ToLookup(a => new
            {
                warehouse_key = a.warehouse_key,
                location_key = a.location_key,
                final_grade = a.final_grade,
                mod_color = a.mod_color,
                current_grade = a.current_grade,
                power_grade = a.power_grade,
                product_code = a.product_code
            });

            result.ForEach(item =>
            {
                var entity = new PurMrbEntry();
                // Row type, description, units, price, give-away flag and carry quantities come
                // from columns 11 to 19 and are the same on every entry.
                entity.FRowType = (string)receiveInfos[11];//物料类型
                entity.FMATERIALID = new ERPNumberBase
                {
                    FNumber = item.Key.product_code
                };
                entity.FMaterialDesc = (string)receiveInfos[12];
                entity.FUnitID = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[13]
                };
                entity.FPRICEUNITID = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[14]
                };
                entity.FPrice = (double)receiveInfos[15];
                entity.FGiveAway = (bool)receiveInfos[16];
                entity.FCarryUnitId = new ERPNumberBase
                {
                    FNumber = (string)receiveInfos[17]
                };
                entity.FCarryQty = (double)receiveInfos[18];
                entity.FCarryBaseQty = (double)receiveInfos[19];
                entity.FOWNERID = model.FStockOrgId;
                // The source bill number is the application's own bill number from column 1.
                entity.FSRCBillNo = (string)receiveInfos[1];
                // These casts to long throw if columns 21 and 22 did not deserialize as long
                // values.
                entity.FSUBREQBILLSEQ = (long)receiveInfos[21];
                entity.FSUBREQENTRYID = (long)receiveInfos[22];
                // Every entry gets one tax-detail row with a rate of 0.
                entity.FTaxDetailSubEntity = new List<FTaxDetailSubEntityReq> { new FTaxDetailSubEntityReq { FTaxRate = 0 } };
                entity.FPURMRBENTRY_Link[0].FPURMRBENTRY_Link_FSBillId = docId;
                entity.FPURMRBENTRY_Link[0].FPURMRBENTRY_Link_FSId = detailNumber;
                entity.FSTOCKID = new ERPNumberBase
                {
                    FNumber = stocks.ContainsKey(item.Key.warehouse_key) ? stocks[item.Key.warehouse_key] : ""
                };
                entity.FStockLocId = commonService.HandleSotkcLocJson(item.Key.location_key, WhDB);
                string FAUXPROPID__FF100001 = AuxProps1.ContainsKey(item.Key.final_grade) ? AuxProps1[item.Key.final_grade] : "";
                string FAUXPROPID__FF100002 = AuxProps2.ContainsKey(item.Key.mod_color) ? AuxProps2[item.Key.mod_color] : "";
                string FAUXPROPID__FF100003 = AuxProps3.ContainsKey(item.Key.current_grade) ? AuxProps3[item.Key.current_grade] : "";
                string FAUXPROPID__FF100004 = AuxProps4.ContainsKey(item.Key.power_grade.ToString()) ? AuxProps4[item.Key.power_grade.ToString()] : "";
                entity.FAuxPropId = new AuxPropId
                {
                    FAUXPROPID__FF100001 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100001
                    },
                    FAUXPROPID__FF100002 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100002
                    },
                    FAUXPROPID__FF100003 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100003
                    },
                    FAUXPROPID__FF100004 = new ERPNumberBase
                    {
                        FNumber = FAUXPROPID__FF100004
                    },
                };
                //子件序列号列表
                entity.FSerialSubEntity = new List<SalSerialSub>();
                item.ForEach(pallet =>
                {
                    var serials = allSerials.FindAll(a => a.pallet_key == pallet.Key);
                    if (serials.Count() > 0)
                    {
                        foreach (var serial in serials)
                        {
                            entity.FSerialSubEntity.Add(new SalSerialSub
                            {
                                FSerialNo = serial.serial_nbr
                            });
                        }
                    }
                });

                // All six quantity fields take this group's serial count.
                entity.FRMREALQTY = entity.FREPLENISHQTY = entity.FKEAPAMTQTY = entity.FPriceBaseQty = entity.FAUXUNITQTY = entity.FRMMUSTQTY = entity.FSerialSubEntity.Count;

                entitys.Add(entity);
            });
            model.FPURMRBENTRY = entitys;

            CGReturnSaveRequest request = new CGReturnSaveRequest();
            var formId = (new CGReturn()).FormId;
            request.Model = model;

            GalaxyClient galaxyClient = new GalaxyClient();
            var resStr = galaxyClient.Save(formId, request);
            var resCom = resStr.Object<CompleteResponse>();
            if (!resCom.IsError && resCom.ResponseStatus.IsSuccess && resCom.ResponseStatus.SuccessEntitys.Count() > 0)
            {
                docNo = resCom.ResponseStatus.SuccessEntitys[0].Number;
            }

            return null;
        }
    }
}
