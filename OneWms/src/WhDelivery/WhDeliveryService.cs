/*
 * Manages outbound delivery: delivery notice orders, the batches grouped under an order, the
 * pallets bound to each batch, and shipping the order, which marks its pallets shipped and writes
 * stock-out records. A typical flow is AddWhDeliveryInfo, then CreateBatch or
 * CreateBatchWithPallet, then BatchAddPallet, then SetBatchStatus, and finally ExecumentDelivery,
 * which calls LogPalletStockOut. Status codes move in step across records: orders start at 1 and
 * become 9 when shipped; batches are 1 while open and 2 once closed; bound pallets are 3, unbound
 * ones 2 and shipped ones 9. Most methods report failure as a returned message string and treat an
 * empty result as success. Most methods build their own WhDeliveryAccessor, while Dao shares one
 * lazily created accessor.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Jalvirio;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace One.Wms.WhDelivery
{
    /// <summary>
    /// 成组下架（发货托盘创建、批次绑定）
    /// </summary>
    public partial class WhDeliveryService : WhService
    {
        /// <summary>
        /// The lambda runs on the first read of Dao, not here, so the accessor is built with the
        /// Source and Lang the service has at that moment.
        /// </summary>
        public WhDeliveryService()
        {
            _lazy_dao = new Lazy<WhDeliveryAccessor>(() =>
            {
                return new WhDeliveryAccessor(this.Source, this.Lang);
            });
        }

        /// <summary>
        /// Lazy returns the same accessor on every later read of Dao, so all Dao calls on one
        /// service instance share it.
        /// </summary>
        private Lazy<WhDeliveryAccessor> _lazy_dao;
        private WhDeliveryAccessor Dao
        {
            get { return this._lazy_dao.Value; }
        }

        /// <summary>
        /// Attaches related records to each origin in one batch: it collects the related keys
        /// through getAppend, loads all of them in a single Get call and hands each match to
        /// setAppend. Origins whose key is empty or has no stored record are left as they are.
        /// </summary>
        void Append<TOrigin, TAppend>(TOrigin[] origins, Func<TOrigin, string> getAppend, Action<TOrigin, TAppend> setAppend) where TOrigin : Record, new() where TAppend : Record, new()
        {
            if (origins == null) throw new ArgumentNullException(nameof(origins));
            if (getAppend == null) throw new ArgumentNullException(nameof(getAppend));
            if (setAppend == null) throw new ArgumentNullException(nameof(setAppend));

            // ToDictionary throws ArgumentException if two origins share a Key, so origins must
            // have distinct keys.
            var kso = origins.ToDictionary(x => x.Key);
            // Removing duplicates keeps repeated keys out of the lookup; for origins whose keys
            // are A, A, B, only A and B are requested.
            var appendKeys = TextUtility.Distinct(origins.Select(getAppend));
            var appendInfos = this.Dao.Get<TAppend>(appendKeys, 1).ToDictionary(x => x.Key);

            // 追加。
            foreach (var item in origins)
            {
                // getAppend is called a second time per item, so it must give the same key it gave
                // when the keys were collected.
                var appendKey = getAppend(item);
                if (!TextUtility.IsEmpty(appendKey) && appendInfos.TryGetValue(appendKey, out TAppend appendInfo))
                    setAppend(item, appendInfo);
            }
            return;
        }

        public List<WhDeliveryOptionRes> GetWhDeliveryOptionInfoList()
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.GetWhDeliveryOptionInfoList();
        }

        public List<FullWhDelveryOptionRes> GetFullWhDeliveryOptionInfoList()
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.GetFullWhDeliveryOptionInfoList();
        }

        public List<WhDeliveryInfoRes> GetWhDeliveryList(string orderNo, string profile)
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.GetWhDeliveryInfoList(orderNo, profile, "");
        }

        public List<WhDeliveryInfoRes> GetWhDeliveryLessThanList(string orderNo, string profile)
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.GetWhDeliveryLessThanList(orderNo, profile);
        }

        public int DeleteWhDeliveryOrd(string orderKey, string profile)
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.DeleteWhDeliveryOrd(orderKey, profile);
        }

        public List<WhDeliveryInfoRes> GetWhDeliveryListByType(string profile, string orderNo)
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.GetWhDeliveryInfoList(orderNo, this.Profile, "");
        }

        public WhDeliveryInfoRes GetWhDeliverySingle(string key)
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.GetDeliveryOrderSingle(key);
        }

        // 增加发货通知单
        public string AddWhDeliveryInfo(WhDeliveryInfoAddReq req)
        {
            // Order numbers must be unique: a duplicate is rejected before anything is built or
            // written.
            var dao = new WhDeliveryAccessor(Source, Lang);
            if (dao.CheckIsExistByOrderNo(req.OrderNo))
                return Lang.First(320182, "该收货通知单号已经存在");
            var info = new WhDeliveryOrder();
            info.ord_no = req.OrderNo;
            info.power = req.Power;
            info.current_grade = req.Current;
            info.final_grade = req.FinalGrade;
            info.customer = req.Customer;
            info.customer_code = "";
            info.number = req.NeedNumber;
            info.delivery_type = req.DeliveryType;
            // DateTime.Parse follows the current culture and throws on null or malformed text;
            // nothing here catches that, so the exception reaches the caller.
            info.delivery_time = DateTime.Parse(req.DeliveryTime).Stamp();
            info.source = req.Source;
            // New orders start at status 1; ExecumentDelivery later moves them to 9.
            info.status = 1;
            info.Profile = this.Profile;
            var msg = this.Insert(info, true);
            // The creation is logged only when Insert returns an empty message, meaning the insert
            // succeeded.
            if (TextUtility.IsEmpty(msg))
                this.Log("delivery_ord", "发货通知单新增", req.OrderNo, info.Key, 0, nameof(this.AddWhDeliveryInfo), req.UserKey);
            return msg;
        }

        // 生成新批次
        public string CreateBatch(WhDeliveryBatchAddReq req, string creatorid, out string key)
        {
            // Set first so that callers get an empty key on every early return and on a failed
            // insert.
            key = "";
            var accessor = new WhDeliveryAccessor(Source, Lang);
            // The order must not be shipped yet, and the batch number must be new within this
            // order; the same number may be used under a different order.
            if (accessor.CheckOrderStatus(req.OrderKey))
                return Lang.First(320232, "该发货通知单已经出货，无法创建批次");
            if (accessor.CheckIsExistByBatchNo(req.OrderKey, req.BatchNo))
                return Lang.First(320233, "该发货通知单下已存在该批次号");
            var info = new WhDeliveryBatch();
            info.ord_no = req.OrderNo;
            info.ord_key = req.OrderKey;
            info.batch_no = req.BatchNo;
            // Batches start open (1); SetBatchStatus closes them (2) and RemovePalletFromBatch can
            // reopen them.
            info.status = 1;
            info.Profile = this.Profile;
            info.Number = req.BatchNumber;

            var msg = this.Insert(info, true);
            if (TextUtility.IsEmpty(msg))
            {
                // The generated key is handed out only after a successful insert;
                // CreateBatchWithPallet relies on it to bind pallets to the new batch.
                key = info.Key;
                this.Log("delivery_batch", "发货批次新增", req.BatchNo, info.Key, 0, nameof(this.CreateBatch), creatorid);
            }
            return msg;
        }

        /// <summary>
        /// 获取批次信息
        /// </summary>
        /// <returns></returns>
        public List<WhDeliveryBatchInfoRes> GetDeliveryBatchInfo(string orderKey)
        {
            // An order with no batches gives an empty list rather than null.
            var data = new List<WhDeliveryBatchInfoRes>();
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var batchs = accessor.GetBatchInfoByOrderKey(orderKey);
            if (batchs.Count < 1) return data;
            batchs.ForEach(batch =>
            {
                WhDeliveryBatchInfoRes res = new WhDeliveryBatchInfoRes();
                res.BatchKey = batch.Key;
                res.BatchNo = batch.batch_no;
                res.Number = batch.Number;
                res.Status = batch.status;
                res.FpQty = batch.fpqty;
                res.Customer = batch.Customer;
                res.MaterialCode = batch.MaterialCode;
                // The numeric status is cast to DeliveryBatchStatus to produce its display text.
                res.StatusStr = ((DeliveryBatchStatus)batch.status).GetDescription();
                res.rule = batch.ruleString;
                res.OrderNo = batch.ord_no;
                res.htlx = batch.htlx;
                res.kjddjmid = batch.kjddjmid;
                // A power of 0 is shown as blank, so 0 gives "" and 450 gives "450".
                res.Power = batch.Power == 0 ? "" : batch.Power.ToString();
                res.Current = batch.CurrentGrade ?? "";
                res.FinalGrade = batch.FinalGrade ?? "";
                data.Add(res);
            });
            // Sorted by status and then by Number, so open batches (1) come before closed ones
            // (2).
            return data.OrderBy(a => a.Status).ThenBy(a => a.Number).ToList();
        }  
        
        // 保存批次发货规则
        public string SaveDeliveryBatchRule(string key, string rule)
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            return dao.SaveBatchRuleByOrderKey(key, rule);
        }

        // 批次绑定托盘
        public string BatchAddPallet(WhDeliveryPalletAddReq req, string creatorid)
        {
            // Binding is checked before any write: the order must not be shipped; for a returned
            // container the whole container must be submitted; and the pallets' material codes
            // must agree with each other and, for non-WMS orders, with the batch's code.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            if (accessor.CheckOrderStatus(req.OrderKey))
                 return Lang.First(320234, "该发货通知单已经出货，无法操作");
            var order= this.Get<WhDeliveryOrder>(req.OrderKey);
            
            //退货组柜保证整柜绑定
            if (!req.backcontainerkey.IsEmpty())
            {
                // Example: if the returned container holds 5 pallets and the request carries 4,
                // the request is rejected.
                var back = accessor.Getbackpallet(req.backcontainerkey).ToList().Count;
                if (back != req.Pallets.Count)
                    return Lang.First(320235, "退货组件入批需整柜入批");
            }

            var msg = string.Empty;
            //获取选中托盘对应的物料编码
            var mc=this.Dao.GetMaterialCodeByPallets(req.Pallets.Select(x=>x.PalletKey).ToArray());
            // Stops when none of the selected pallets has a material code, which also ensures
            // mc.First() below has a value.
            if (mc.Count() == 0)
                return Lang.First(320237, "入批数据内的组件没有物料编码");

            //通过批次key获取物料编码
            var batchInfo = this.Get<WhDeliveryBatch>(req.BatchKey);

            // Non-WMS orders allow only one material code. WMS orders reject mixed codes only when
            // the batch already has a material code, and the comparison with the batch's code
            // below is skipped for them.
            if (order.source != "WMS")
            {
                if (mc.Count > 1)
                    return Lang.First(320236, "入批数据内存在不同物料编码的组件。【{0}】", string.Join(",", mc));
            }
            else
            {
                if (!batchInfo.MaterialCode.IsEmpty())
                {
                    if (mc.Count > 1)
                        return Lang.First(320236, "入批数据内存在不同物料编码的组件。【{0}】", string.Join(",", mc));
                }
            }
            //验证组件物理编号是否和批次的物理编号一致
            if (mc.First()!= batchInfo.MaterialCode&&order.source!="WMS")
                return Lang.First(320238, "入批内存在组件物料编码【{0}】与发货批次的物料编码【{1}】不符。", mc.First(), batchInfo.MaterialCode);
            try
            {
                // An exception thrown inside the body stops the pallet loop before the batch
                // update and is returned as the message by the catch below.
                accessor.InTransaction(() =>
                {
                    req.Pallets.ForEach(pallet =>
                    {
                        // A pallet already placed in a batch throws instead of being skipped, so
                        // none of the remaining pallets in the request is processed.
                        if (this.Dao.CheckPalletInBatch(req.BatchKey, pallet.PalletKey))
                            throw new Exception(Lang.First(320239, "托盘{0}已并入其他批次", pallet.PalletNo));
                        var detail_info = new WhDeliveryBatchDetail();
                        detail_info.batch_key = req.BatchKey;
                        detail_info.batch_no = req.BatchNo;
                        detail_info.pallet_key = pallet.PalletKey;
                        detail_info.pallet_nbr = pallet.PalletNo;
                        detail_info.number = pallet.Number;
                        detail_info.Profile = this.Profile;
                        // Insert and Update messages are appended to msg rather than stopping the
                        // loop; an empty msg at the end means every write succeeded.
                        msg += this.Insert(detail_info, true);

                        var palletInfo = accessor.Get<WhPackPallets>(pallet.PalletKey, 1);
                        // Status 3 is the bound state that RemovePalletFromBatch requires before
                        // it will unbind a pallet.
                        palletInfo.status = 3;  //并入批次
                        msg += this.Update(palletInfo, true);
                        // Example: a batch at 60 with two pallets of 30 each ends at 120.
                        batchInfo.fpqty += palletInfo.pallet_qty;   //增加批次发货数量
                        this.Log("pallet", "托盘绑定发货批次", pallet.PalletNo, pallet.PalletKey, 0, nameof(this.BatchAddPallet), creatorid);
                    });

                    // The batch is written once, after the loop, so it stores the total of every
                    // pallet added.
                    msg += this.Update(batchInfo, true);

                    return null; // 返回空值，以正确提交事务。
                });
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return msg;
        }

        // 创建批次时，同时绑定托盘
        public string CreateBatchWithPallet(WhDeliveryPalletAddReq req, string creatorid)
        {
            // The shipped check here repeats the one inside CreateBatch and returns the same
            // message earlier.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            if (accessor.CheckOrderStatus(req.OrderKey))
                return Lang.First(320232, "该发货通知单已经出货，无法创建批次");
            var batchInfo = new WhDeliveryBatchAddReq();
            batchInfo.OrderKey = req.OrderKey;
            batchInfo.OrderNo = req.OrderNo;
            batchInfo.BatchNo = req.BatchNo;
            // A failed batch creation stops here, and no pallets are bound.
            var msg = CreateBatch(batchInfo, creatorid, out var key);
            if (TextUtility.NotEmpty(msg))
                return msg;
            // The new batch's key replaces any BatchKey the request carried, so the pallets are
            // bound to the batch just created.
            req.BatchKey = key;
            return BatchAddPallet(req, creatorid);
        }

        // 设置批次关闭
        public string SetBatchStatus(string batchKey)
        {
            // Closes one batch by setting its status to 2. When an ERP link is required, ERP is
            // also notified once the order has no open batches left.
            var batch = this.Get<WhDeliveryBatch>(batchKey);
            var accessor = new WhDeliveryAccessor(Source, Lang);
            if (accessor.CheckOrderStatus(batch.ord_key))
                return "该发货通知单已经出货，无法操作";
            var result = accessor.InTransaction(() =>
            {
                batch.status = 2;
                var msg = this.Update(batch, true);
                if (msg.NotEmpty())
                    return msg;

                if (ErpService.Required)
                {
                    using (var erpService = new ErpService(Poly.GetFactoryByProfile(this.Profile)))
                    {
                        // Counts this order's batches that are still open (status 1); zero means
                        // every batch is closed. Example: when the last of 3 batches is closed,
                        // the count is 0 and ERP is notified.
                        var batchCount = accessor.GetBatchInfoByOrderKey(batch.ord_key).Where(x => x.status == 1).Count();
                        if (batchCount == 0)
                            erpService.OnDeliveryOrderChecked(batch.ord_no, "2");
                    }
                }

                return null;
            });
            // Returns the message produced inside the transaction, so callers can detect a failed
            // batch update.
            return result;
        }

        // 批次上删除托盘
        public string RemovePalletFromBatch(string batchDetailKey, string creatorid)
        {
            // Unbinding requires the detail row to exist and the pallet to be bound (status 3).
            // The detail delete, the batch correction and the pallet reset all run in one
            // transaction call.
            var detail = this.Get<WhDeliveryBatchDetail>(batchDetailKey);
            if (detail == null)
                return Lang.First(320225, "该托盘已经删除或不存在");
            var batch = this.Get<WhDeliveryBatch>(detail.batch_key);

            var accessor = new WhDeliveryAccessor(Source, Lang);
            var pallet = accessor.GetPalletInfoByKey(detail.pallet_key);
            if (pallet.status!=3)
                return Lang.First(320227, "托盘状态为{0},删除失败", ((PalletStatus)pallet.status).Desc());
            var result = accessor.InTransaction(() =>
            {
                if (this.Delete<WhDeliveryBatchDetail>(detail.Key).NotEmpty())
                    return Lang.First(320226, "托盘删除失败");
                // Taking a pallet out of a closed batch reopens it, so more pallets can be added
                // again.
                if (batch.status == 2)
                    batch.status = 1;
                // The shipment quantity is recounted from the detail rows after the delete instead
                // of being decreased, so the removed pallet is no longer included.
                batch.fpqty = accessor.QueryModulesCountOfBatchDetails(batch.Key);
                this.Update(batch, true);

                // Status 2 returns the pallet to the unbound state, making it available for
                // binding again.
                pallet.status = 2;
                var msg = this.Update(pallet, true);
                if (msg.IsEmpty())
                    this.Log("pallet", "托盘解绑发货批次", pallet.pallet_nbr, pallet.Key, 0, nameof(this.RemovePalletFromBatch), creatorid);
                return msg;
            });
            // Returns the message the transaction produced, so a failed pallet update is visible
            // to the caller.
            return result;
        }

        /// <summary>
        /// 获取批次托盘明细
        /// </summary>
        /// <param name="batchKey"></param>
        /// <returns></returns>
        public List<BatchPalletInfoRes> GetPalletDetailInfo(string batchKey)
        {
            // Lists a batch's pallets, newest first by creation time.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var details = accessor.GetBatchDetailByBatchKey(batchKey);
            if (details.Count < 1) return new List<BatchPalletInfoRes>();
            details = details.OrderByDescending(a => a.Created).ToList();
            var data = new List<BatchPalletInfoRes>();
            foreach (var item in details)
            {
                var res = new BatchPalletInfoRes();
                res.Key =item.Key;
                res.PalletNo = item.pallet_nbr;
                res.Number = item.number;
                res.PalletKey = item.pallet_key;
                var pallet = accessor.GetPalletInfoByKey(item.pallet_key);
                // When this test is false, only the fields taken from the detail row are filled
                // and the pallet fields stay unset.
                if (pallet)
                {
                    res.WorkOrder = pallet.workorder;
                    res.Order = pallet.ord_code;
                    res.Customer = pallet.customer;
                    res.Current = pallet.current_grade;
                    res.Power = pallet.power_grade.ToString();
                    res.FinalGrade = pallet.final_grade;
                }
                data.Add(res);
            }

            return data;
        }

        /// <summary>
        /// 组柜跟柜管理界面滤网条件接口
        /// </summary>
        /// <returns></returns>
        public List<BatchControl> GetBatchContrallist()
        {
            var dao = new WhDeliveryAccessor(Source, Lang);
            // GROUP BY produces one row for each distinct combination of power, current, final
            // grade and color among rows with _flag=1, and these rows are offered as filter
            // choices.
            var sql = $"select power_grade,current_grade,final_grade,mod_color from wh_pack_pallets where _flag=1 GROUP BY power_grade,current_grade,final_grade,mod_color";
            using (var query = dao.Query(sql))
            {
                return SourceUtility.Fill<BatchControl>(query).ToList();
            }
        }

        /// <summary>
        /// 删除批次
        /// </summary>
        /// <param name="batchKey"></param>
        /// <param name="creatorid"></param>
        /// <returns></returns>
        public string PalletDelete(string batchKey, string creatorid)
        {
            // Deletes a whole batch. The order must not be shipped, the batch must be closed
            // (status 2) and CheckDeleteBatch must pass. Then the batch row is deleted, followed
            // by each detail row, and each pallet is reset to unbound.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var batch = accessor.Get<WhDeliveryBatch>(batchKey, 1);

            if (accessor.CheckOrderStatus(batch.ord_key))
                return "该发货通知单已经出货，无法操作";
            // The details are read before the batch is deleted so their pallet keys are still at
            // hand for the reset.
            var Details = accessor.GetBatchDetailByBatchKey(batchKey);

            if (batch.status != 2)
                return "该批次号状态非满批状态";
            //   删除批次
            if (!accessor.CheckDeleteBatch(batchKey))
                return "该批次号中存在非拼柜状态托盘，请单个删托";

            if (this.Delete<WhDeliveryBatch>(batchKey).NotEmpty())
                return ("批次删除失败");

            // A batch with no details returns null, counted as success, and no deletion log is
            // written.
            if (Details. Count< 1)
                return null;
            var errorMsg = string.Empty;

            Details.ForEach(item =>
            {
                this.Delete<WhDeliveryBatchDetail>(item.Key);
                // The same accessor is passed on so the reset does not create a new one; a
                // WhDeliveryAccessor is accepted where a WhAccessor is expected. Reset errors are
                // appended, while the result of the detail delete above is not checked.
                errorMsg += ResetPalletStatus(item.pallet_key, creatorid, accessor);
                
            });
            if (TextUtility.IsEmpty(errorMsg))
                this.Log("delivery_batch", "发货批次删除", Details[0].batch_no, Details[0].batch_key, 0, nameof(this.PalletDelete), creatorid);
            return errorMsg ;
        }


        /// <summary>
        /// 根据发货通知单获取待发货托盘列表
        /// </summary>
        /// <param name="orderKey">发货通知单Key</param>
        /// <returns></returns>
        public List<BatchPalletInfoRes> GetPendingPalletDetail(string orderKey)
        {
            // An empty key gives an empty list before the order is loaded.
            if (orderKey.IsEmpty())
                return new List<BatchPalletInfoRes>();
            var order = this.Get<WhDeliveryOrder>(orderKey);
            var dao = new WhDeliveryAccessor(Source, Lang);
            var pendingPallets = dao.GetPendingPalletByOrder(order);
            var data = new List<BatchPalletInfoRes>();
            foreach (var item in pendingPallets)
            {
                var res = new BatchPalletInfoRes();
                res.PalletKey = item.Key;
                res.PalletNo = item.pallet_nbr;
                res.Order = item.ord_code;
                res.WorkOrder = item.workorder;
                res.Power = item.power_grade.ToString();
                res.Current = item.current_grade;
                res.FinalGrade = item.final_grade;
                res.Customer = item.customerdesc;
                res.Number = item.pallet_qty;
                data.Add(res);
            }
            return data;
        }

        /// <summary>
        /// Doubling single quotes lets the value sit inside a '...' SQL literal; for example O'Neil
        /// becomes O''Neil. Null stays null.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses the value as an invariant-culture number and writes it back in invariant form.
        /// "450.5" stays "450.5", and text that does not parse, such as "abc", becomes NULL. An IN
        /// list holding NULL matches no row for that item.
        /// </summary>
        static string SqlNumber(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
        }

        /// <summary>
        /// Builds an extra SQL condition from the filled request fields and picks the query by
        /// whether a returned-container key is given. An empty result throws WmsException rather
        /// than returning an empty list.
        /// </summary>
        public List<BatchPalletInfoRes> GetPendingPalletDetailByCondition(PendingPalletReq req)
        {
            var str = string.Empty;
            var dao = new WhDeliveryAccessor(Source, Lang);
            var pendingPallets = new List<WhPackPallets>();
            if (req.backcontainer_key.IsEmpty())
            {
                #region 条件拼接
                if (req.PalletNo.NotEmpty())
                {
                    // A single pallet number is matched as a substring with LIKE; two or more
                    // values are matched exactly through IN.
                    var str_palletNo = req.PalletNo.SplitValues();
                    if (str_palletNo.Length == 1)
                        str += " and a.pallet_nbr like '%" + SqlText(str_palletNo.First()) + "%' ";
                    else if (str_palletNo.Length > 1)
                        str += " and a.pallet_nbr in ('" + string.Join("','", str_palletNo.Select(SqlText)) + "')";
                }
                if (req.Workorder.NotEmpty())
                    str += " and a.workorder in ('" + string.Join("','", req.Workorder.Split(',').Select(SqlText)) + "')";
                if (req.OrderNo.NotEmpty())
                    str += " and a.ord_code in ('" + string.Join("','", req.OrderNo.Split(',').Select(SqlText)) + "')";
                if (req.Customer.NotEmpty())
                    str += " and a.customerdesc in ('" + string.Join("','", req.Customer.Split(',').Select(SqlText)) + "')";
                if (req.Power.NotEmpty())
                    str += " and a.power_grade in (" + string.Join(",", req.Power.Split(',').Select(SqlNumber)) + ")";
                if (req.Current.NotEmpty())
                    str += " and a.current_grade in ('" + string.Join("','", req.Current.Split(',').Select(SqlText)) + "')";
                if (req.FinaGrade.NotEmpty())
                    str += " and a.final_grade in ('" + string.Join("','", req.FinaGrade.Split(',').Select(SqlText)) + "')";
                if (req.warehouse_key.NotEmpty())
                    str += " and a.warehouse_key = '" + SqlText(req.warehouse_key) + "'";
                if (req.location_key.NotEmpty())
                    str += " and a.location_key = '" + SqlText(req.location_key) + "'";
                #endregion
                pendingPallets = dao.GetPendingPalletByCondition(str).ToList();
            }
            else
            {
                // The container condition comes first, and the filters below are added after it in
                // the same order as in the other branch.
                str += "and c.container_key = '" + SqlText(req.backcontainer_key) + "'";
                #region 条件拼接
                if (req.PalletNo.NotEmpty())
                {
                    var str_palletNo = req.PalletNo.SplitValues();
                    if (str_palletNo.Length == 1)
                        str += " and a.pallet_nbr like '%" + SqlText(str_palletNo.First()) + "%'";
                    else if (str_palletNo.Length > 1)
                        str += " and a.pallet_nbr in ('" + string.Join("','", str_palletNo.Select(SqlText)) + "')";
                }
                if (req.Workorder.NotEmpty())
                    str += " and a.workorder in ('" + string.Join("','", req.Workorder.Split(',').Select(SqlText)) + "')";
                if (req.OrderNo.NotEmpty())
                    str += " and a.ord_code in ('" + string.Join("','", req.OrderNo.Split(',').Select(SqlText)) + "')";
                if (req.Customer.NotEmpty())
                    str += " and a.customerdesc in ('" + string.Join("','", req.Customer.Split(',').Select(SqlText)) + "')";
                if (req.Power.NotEmpty())
                    str += " and a.power_grade in (" + string.Join(",", req.Power.Split(',').Select(SqlNumber)) + ")";
                if (req.Current.NotEmpty())
                    str += " and a.current_grade in ('" + string.Join("','", req.Current.Split(',').Select(SqlText)) + "')";
                if (req.FinaGrade.NotEmpty())
                    str += " and a.final_grade in ('" + string.Join("','", req.FinaGrade.Split(',').Select(SqlText)) + "')";
                if (req.warehouse_key.NotEmpty())
                    str += " and a.warehouse_key = '" + SqlText(req.warehouse_key) + "'";
                if (req.location_key.NotEmpty())
                    str += " and a.location_key = '" + SqlText(req.location_key) + "'";
                #endregion
                pendingPallets = dao.GetPendingPalletByCondition2(str).ToList();
            }
            if (pendingPallets.Count() == 0)
                throw new WmsException(Lang.First(320210, "未查询到托盘数据"));

            var data = new List<BatchPalletInfoRes>();
            foreach (var item in pendingPallets)
            {
                var res = new BatchPalletInfoRes();
                res.PalletKey = item.Key;
                res.PalletNo = item.pallet_nbr;
                res.Order = item.ord_code;
                res.WorkOrder = item.workorder;
                res.Power = item.power_grade.ToString();
                res.Current = item.current_grade;
                res.FinalGrade = item.final_grade;
                res.Customer = item.customerdesc;
                res.Number = item.pallet_qty;
                res.location_key = item.location_key;
                res.location_name = item.location_name;
                res.warehouse_key = item.warehouse_key;
                res.warehouse_name = item.warehouse_name;
                res.ModColor = item.mod_color;
                data.Add(res);
            }
            return data;
        }

        /// <summary>
        /// Puts a pallet back to unbound (status 2). A caller can pass its own accessor so the work
        /// runs through it; otherwise a new WhAccessor is created. The unbinding is logged only
        /// when the update returns no message.
        /// </summary>
        public string ResetPalletStatus(string palletKey, string creatorid, WhAccessor accessor = null)
        {
            if (accessor == null)
                accessor = new WhAccessor(Source, Lang);
            var pallet = accessor.Get<WhPackPallets>(palletKey, 1);
            pallet.status = 2;
            var res = accessor.Update(pallet);
            if (TextUtility.IsEmpty(res))
                this.Log("pallet", "托盘解绑发货批次", pallet.pallet_nbr, pallet.Key, 0, nameof(this.ResetPalletStatus), creatorid);
            return res;
        }

        /// <summary>
        /// Ships an order. Every pallet in the order's batch details is set to 9 first; if that
        /// fails, the method returns before the order row is written. The order is then saved with
        /// status 9 and logged, and finally the stock-out records are written.
        /// </summary>
        public string ExecumentDelivery(string orderKey, string creatorId, string creator)
        {
            var order = this.Get<WhDeliveryOrder>(orderKey);
            // Only the in-memory copy changes here; the order row is not written until the Update
            // below.
            order.status = 9;

            var detailAccessor = new WhDeliveryAccessor(Source, Lang);
            var details = detailAccessor.GetBatchDetailByOrdKey(orderKey);
            // The pallet keys come from the detail rows of all batches under the order.
            var ret = detailAccessor.ChangePalletStatus(details.Select(a => a.pallet_key).ToArray(), 9);
            var Msg = string.Empty;

            if (ret.NotEmpty())
                return "更新托盘状态失败，出货失败";
            Msg += this.Update(order, true);
            if (Msg.IsEmpty())
                this.Log("delivery_ord", "发货执行", order.ord_no, order.Key, 0, nameof(this.ExecumentDelivery), creatorId);
            if (Msg.NotEmpty())
                return Msg;
            // Stock-out records are written only after the order update succeeded, and the result
            // of that write is returned.
            return this.LogPalletStockOut(details.Select(a => a.pallet_key).ToArray(), creatorId, creator, detailAccessor);
        }

        /// <summary>
        /// Builds one stock-out record per pallet row that is found, inserts them all in one call,
        /// and logs each pallet only when the insert message is empty.
        /// </summary>
        public string LogPalletStockOut(string[] palletKeys, string creatorId, string creator, WhDeliveryAccessor accessor = null)
        {
            if (accessor == null)
                accessor = new WhDeliveryAccessor(Source, Lang);
            var packPallets = accessor.GetPalletInfoByKeys(palletKeys);
            var records = new List<WhStockOutRecord>();
            foreach (var item in packPallets)
                records.Add(this.MapStockOutRecord(item, creator, creatorId));
            // Message holds the outcome of the bulk insert; an empty value means the records were
            // written.
            var res = accessor.Insert<WhStockOutRecord>(records).Message;
            foreach (var item in records)
                if (res.IsEmpty())
                {
                    this.Log("pallet", "托盘发货", item.pallet_nbr, item.pack_pallet_key, 9, nameof(this.LogPalletStockOut), creatorId);
                }
            return res;
        }

        /// <summary>
        /// Copies the pallet's key, number, warehouse and location together with who created the
        /// record, and stamps it with the service's Profile.
        /// </summary>
        public WhStockOutRecord MapStockOutRecord(WhPackPallets packPallet, string creator, string creatorId)
        {
            var record = new WhStockOutRecord()
            {
                pack_pallet_key = packPallet.Key,
                pallet_nbr = packPallet.pallet_nbr,
                warehouse_key = packPallet.warehouse_key,
                warehouse_name = packPallet.warehouse_name,
                location_key = packPallet.location_key,
                location_name = packPallet.location_name,
                create_id = creatorId,
                create_name = creator
            };
            record.Profile = this.Profile;
            return record;
        }

        /// <summary>
        /// Goes through the shared lazily created Dao instead of building a new accessor.
        /// </summary>
        public WhPackPallets GetPalletByCode(string code)
        {
            return this.Dao.GetPalletByCode(code);
        }

    }
}
