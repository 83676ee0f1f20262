/*
 * Serves the warehouse delivery HTTP endpoints. These cover delivery notices, delivery batches and
 * the pallets bound to them, containers (combining pallets into a container, moving its status
 * forward or back, transport records and attachments), other stock-in and stock-out bills and
 * their returns, material changes, and inspection pictures. Each endpoint reads request parameters
 * or the request body, delegates the work to the WhDeliveryService exposed as `service`, and
 * writes results with Response.Set or Response.SetData. Endpoints return a message string when a
 * check fails and null after writing data, or pass the service's string through unchanged.
 * Endpoints that need a signed-in user go through Online or Require with a private Query* handler.
 * Container and pallet lookups are shared through GetContainerFromRequest and
 * GetPalletFromRequest.
 */
using Apewer.Web;
using Apewer.Web.Form;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.Wms;
using One.Wms.Rm;
using One.Wms.WhDelivery;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mime;
using System.Web;
using Apewer.Source;
using Apewer;
using Apewer.Network;
using System.Data.Common;
using static One.MesGroup.Permission;
namespace One.Wms.Web
{
    [Api("whDelivery")]
    public partial class WhDeliveryController : WhController<WhDeliveryService>
    {
        /// <summary>
        /// Alias for the base class's Wh. UndoDelivery calls this.Wh directly, which is the same
        /// service object.
        /// </summary>
        WhDeliveryService service => this.Wh;
        #region 单据管理Start

        [Caption("发货通知单列表")]
        public string List()
        {
            // orderNo may be missing. The filtering on it and on Profile happens inside the
            // service.
            var orderNo = Request.Parameter("orderNo");
            List<WhDeliveryInfoRes> reqData = service.GetWhDeliveryList(orderNo, this.Profile);
            // The method returns null after writing the list, so the response carries only the
            // data.
            this.Response.SetData(reqData, true);
            return null;
        }
        [Caption("发货通知列表-未满批")]
        public string LessThanList()
        {
            var orderNo = Request.Parameter("orderNo");
            List<WhDeliveryInfoRes> reqData = service.GetWhDeliveryLessThanList(orderNo, this.Profile);
            this.Response.SetData(reqData, true);
            return null;
        }
        [Caption("发货通知单列表-删除")]
        public string DeleteOrd()
        {
            // Hands the permission value WMS.Wms_DeliveryOrder_Break and the QueryDeleteOrd
            // handler to Require. The actual deletion happens in QueryDeleteOrd.
            return this.Require(WMS.Wms_DeliveryOrder_Break, QueryDeleteOrd);
        }
        [Caption("根据主键获取单个发货通知单")]
        public string Single()
        {
            string key = Request.Parameter("key");
            WhDeliveryInfoRes reqData = service.GetWhDeliverySingle(key);
            this.Response.SetData(reqData, true);
            return null;
        }
        [Caption("新增收货通知单")]
        public string Add()
        {
            // The add logic lives in QueryAddWhDelivery, which Online calls with the current User.
            return this.Online(QueryAddWhDelivery);
        }

        #endregion 单据管理End

        #region 发货Start
        #region 批次管理Start
        
        [Caption("创建批次")]
        public string CreateBatch()
        {
            WhDeliveryBatchAddReq adData = Request.Data.Object<WhDeliveryBatchAddReq>(true);
            string keybatch;
            // The service fills the new batch key into keybatch, but only the string the service
            // returns is passed back to the caller.
            return service.CreateBatch(adData, Owner.Key, out keybatch);
        }
        [Caption("获取批次信息")]
        public string BatchList()
        {
            string orderKey = Request.Parameter("orderKey");
            List<WhDeliveryBatchInfoRes> reqData = service.GetDeliveryBatchInfo(orderKey);
            this.Response.SetData(reqData, true);
            return null;
        }
        [Caption("保存批次卡控信息")]
        public string SaveBatchRule()
        {
            // The batch rule is stored against the key read from the "orderKey" parameter, not
            // from "key".
            string key = Request.Parameter("orderKey");
            string rule = Request.Parameter("rule");
            string message = service.SaveDeliveryBatchRule(key, rule);
            // The service's message goes into the response data under "message" instead of being
            // returned, so this endpoint always returns null whatever the message says.
            this.Response.Data.SetProperty("message", message);
            return null;
        }
        [Caption("获取批次信息")]
        public string GetBatch()
        {
            var key = Request.Parameter("key");
            // Returns whatever Get finds for the key. No existence check is made here.
            return Response.Set(service.Get<WhDeliveryBatch>(key), true);
        }
        [Caption("入批点击（托盘绑定批次）")]
        public string AddPallet()
        {
            WhDeliveryPalletAddReq adData = Request.Data.Object<WhDeliveryPalletAddReq>(true);

            // The request body is bound to an existing batch. The service's string is returned as
            // is.
            return service.BatchAddPallet(adData, Owner.Key);
        }
        [Caption("满批点击")]
        public string SetBatchStatus()
        {
            var batchKey = Request.Parameter("batchKey");
            // Marks the batch given by "batchKey" as full through the service.
            return service.SetBatchStatus(batchKey);
        }
        [Caption("发货批次明细中删除托盘信息接口")]
        public string RemovePallet()
        {
            var key = Request.Parameter("key");
            // "key" identifies the pallet entry to remove. Owner.Key is passed so the service
            // knows who acted.
            return service.RemovePalletFromBatch(key, Owner.Key);
        }
        [Caption("批次点击明细接口")]
        public string PalletDetailList()
        {
            var batchKey = Request.Parameter("batchKey");
            List<BatchPalletInfoRes> batchpalletlist = service.GetPalletDetailInfo(batchKey);
            Response.SetData(batchpalletlist, true);
            return null;
        }
        [Caption("获取批次卡控选项")]
        public void GetBatchControl()
        {
            // Builds the option lists for batch control. Each row contributes one value to each of
            // the four lists: power grade, current grade, final grade and module colour.
            var list = this.service.GetBatchContrallist();
            List<string> Pclist = new List<string>();
            List<string> Cglist = new List<string>();
            List<string> Fglist = new List<string>();
            List<string> csdist = new List<string>();
            foreach (var item in list)
            {
                Pclist.Add(item.power_grade);
                Cglist.Add(item.current_grade);
                Fglist.Add(item.final_grade);
                csdist.Add(item.mod_color);
            }

            // Each list is de-duplicated and then sorted with the default string ordering. For
            // example, power grades "550", "545", "550" become ["545", "550"]. A null value
            // survives as a single entry and sorts first.
            var data = new
            {
                Pclist = Pclist.Distinct().OrderBy(s => s).ToList(),
                Cglist = Cglist.Distinct().OrderBy(s => s).ToList(),
                Fglist = Fglist.Distinct().OrderBy(s => s).ToList(),
                csdist = csdist.Distinct().OrderBy(s => s).ToList()
            };
            this.Response.SetData(data, true);
        }
        [Caption("删除批次")]
        public string BatchDelete()
        {
            var key = Request.Parameter("batchKey");
            // The batch key from "batchKey" is handed to PalletDelete, which removes the batch
            // together with its pallet bindings on the service side.
            return service.PalletDelete(key, Owner.Key);
        }
        [Caption("待拼柜推盘明细接口")]
        public string PendingPalletDetailList()
        {
            PendingPalletReq palletData = Request.Data.Object<PendingPalletReq>(true);
            // Filter conditions come from the JSON body, not from query parameters.
            List<BatchPalletInfoRes> batchpalletlist = service.GetPendingPalletDetailByCondition(palletData);
            Response.SetData(batchpalletlist, true);
            return null;
        }
        [Caption("创建批次（并添加托盘）")]
        public string CreateBatchWithPallet()
        {
            WhDeliveryPalletAddReq adData = Request.Data.Object<WhDeliveryPalletAddReq>(true);
            // Creates a batch and binds the posted pallets in one service call, unlike CreateBatch
            // followed by AddPallet.
            return service.CreateBatchWithPallet(adData, Owner.Key);
        }
        #endregion 批次管理End

        #region LIST选项接口
        [Caption("获取发货通知单信息 仅供下拉列表")]
        public string Options()
        {
            // Lightweight list meant for drop-downs. FullOptions below returns the richer variant.
            var reqData = service.GetWhDeliveryOptionInfoList();
            this.Response.SetData(reqData, true);
            return null;
        }
        [Caption("获取发货通知单信息 内容丰富")]
        public string FullOptions()
        {
            var reqData = service.GetFullWhDeliveryOptionInfoList();
            this.Response.SetData(reqData, true);
            return null;
        }

        [Caption("获取国内外发货通知单列表")]
        public string GetDomesticWhDeliveryOrder()
        {
            var orderNo = Request.Parameter("orderNo");
            // Argument order differs from List: Profile comes first and orderNo second.
            List<WhDeliveryInfoRes> reqData = service.GetWhDeliveryListByType(this.Profile, orderNo);
            this.Response.SetData(reqData, true);
            return null;
        }
        #endregion LIST选项接口

        [Caption("执行出货点击调用")]
        public string DeliveryExecu()
        {
            // Delivery execution runs through Online and QueryDeliveryExecu, which also passes the
            // owner's nick.
            return this.Online(QueryDeliveryExecu);
        }

        #region 拼柜Start

        [Caption("列出仓库（用于选项）")]
        public string ListStockOption()
        {
            // Stocks are sorted in place by Name with string.CompareTo before they are returned.
            var stocks = service.Warehouse.List<RStock>(1);
            stocks.Sort((a, b) => a.Name.CompareTo(b.Name));
            return Response.Set(stocks, true);
        }

        [Caption("列出库位（用于选项）")]
        public string ListLocationOption(string stock)
        {
            // Locations are sorted in place by LocationName. The stock argument takes no part in
            // the query.
            var locations = service.Warehouse.List<RStockLocation>(1);
            locations.Sort((a, b) => a.LocationName.CompareTo(b.LocationName));
            return Response.Set(locations, true);
        }

        /// <summary>
        /// Resolves a container from the request in a fixed order, returning the first hit. The
        /// order is: any of the key parameter names, then any of the code parameter names, then the
        /// generic "container" parameter. A key that matches nothing falls through to the code
        /// lookup instead of failing. The method returns null when no source yields a container.
        /// </summary>
        private WhContainer GetContainerFromRequest()
        {
            var containerKey = Request.Parameter("key", "containerkey", "containerKey");
            if (containerKey.NotEmpty())
            {
                var container = service.Get<WhContainer>(containerKey);
                if (container is object) return container;
            }

            var containerCode = Request.Parameter("code", "containercode", "containerCode");
            if (containerCode.NotEmpty())
            {
                var container = service.GetContainerByCode(containerCode);
                if (container is object) return container;
            }

            var container_ = Request.Parameter("container");
            if (container_.NotEmpty())
            {
                // The generic value is treated as a key only when it is 32 characters long and
                // SafeKey leaves it unchanged. Otherwise it is treated as a code only when it
                // round-trips through Int64 unchanged. For example, "123456" is looked up as a
                // code, while "000123" becomes "123" and is not looked up at all.
                if (container_.Length == 32 && container_.SafeKey() == container_)
                {
                    var container = service.Get<WhContainer>(container_);
                    if (container is object) return container;
                }
                else if (container_.Int64().ToString() == container_)
                {
                    var container = service.GetContainerByCode(container_);
                    if (container is object) return container;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a pallet by key first, then by pallet number, each passed through SafeKey.
        /// Unlike the container helper, a key that matches nothing returns null at once without
        /// trying the number.
        /// </summary>
        private WhPackPallets GetPalletFromRequest()
        {
            var palletKey = Request.Parameter("palletKey", "palletkey").SafeKey();
            if (palletKey.NotEmpty()) return service.Get<WhPackPallets>(palletKey);
            var palletCode = Request.Parameter("pallet_nbr", "palletnbr", "palletNo").SafeKey();
            if (palletCode.NotEmpty()) return service.GetPalletByCode(palletCode);
            return null;
        }

        [Caption("获取柜")]
        public string GetContainer()
        {
            var container = this.GetContainerFromRequest();
            // The `!` test on the model rejects a container that was not found, before any
            // enrichment runs.
            if (!container) return "柜不存在。";
            // Attaches the batch, the combined pallets, the order, the creator and the module
            // counts to the same container object before returning it.
            container.Batch = service.Get<WhDeliveryBatch>(container.BatchKey);
            container.Pallets = service.ListCombinedPallets(container.Key);
            service.AppendOrder(container);
            service.AppendCreator(container);
            service.AppendModulesCount(container);
            return Response.Set(container, true);
        }

        [Caption("添加柜")]
        public string AddContainer()
        {
            return this.Online(QueryAddContainer);
        }

        [Caption("更新柜")]
        public string UpdateContainer()
        {
            var container = Request.Data.Object<WhContainer>(true);
            // Rejects an empty or invalid body before the update reaches the service.
            if (!container) return "柜无效。";
            return service.Update(container, true);
        }

        [Caption("列出柜")]
        public string ListContainer()
        {
            // Starts as null so that either the batch query or the fallback can fill it.
            WhContainer[] data = null;
            var batchkey = Request.Parameter("batchkey").SafeKey();
            // With a batch key, only that batch's containers are listed. If there is no key, or
            // the query returns null, the unfiltered service.List call is used instead.
            if (batchkey.NotEmpty()) data = service.ListContainer(batchkey);
            if (data == null) data = service.List<WhContainer>(1);
            if (data == null)
            {
                // Both lookups returned nothing, so an empty array is sent instead of null and the
                // enrichment steps are skipped.
                data = new WhContainer[0];
                return Response.Set(data, true);
            }

            // A non-empty "tabvalue" narrows the list. If it parses as true, only Status 2 is
            // kept; any other non-empty value keeps only Status 3. Without the parameter, every
            // status is returned.
            if (Request.Parameter("tabvalue") != null && Request.Parameter("tabvalue").IsEmpty() == false)
            {
                if (Request.Parameter("tabvalue").Boolean())
                {
                    data = data.Where(x => x.Status == 2).ToArray();
                }
                else { data = data.Where(x => x.Status == 3).ToArray(); }
            }


            // Each with* flag turns on one optional enrichment. Module count, stock name and final
            // grade are always appended.
            var _withTransport = Request.Parameter("withTransport").Boolean();
            var _withBatch = Request.Parameter("withBatch").Boolean();
            var _withOrder = Request.Parameter("withOrder").Boolean();
            var _withCreator = Request.Parameter("withCreator").Boolean();

            if (_withTransport) service.AppendTransport(data);
            if (_withBatch) service.AppendBatch(data);
            if (_withOrder) service.AppendOrder(data);
            if (_withCreator) service.AppendCreator(data);

            service.AppendModulesCount(data);
            service.AppendStockName(data);
            service.AppendFinalGrade(data);
            // The negated comparison sorts by UpdatedLucid in descending order, so the most
            // recently updated container comes first.
            data.Sort((a, b) => -a.UpdatedLucid.CompareTo(b.UpdatedLucid));
            return Response.Set(data, true);
        }

        [Caption("监装信息获取-柜子")]
        public string ListPageGetContainer()
        {
            List<WhContainer> list = new List<WhContainer>();
            // Paging values are parsed from text, and their meaning is applied by the service.
            // count receives the total for the page header.
            Int32 currentPage = Request.Parameter("currentPage").Int32();
            Int32 pageSize = Request.Parameter("pageSize").Int32();
            Boolean tabValue = Request.Parameter("tabvalue").Boolean();
            int count = 0;
            // Same tab rule as ListContainer: true selects Status 2, otherwise Status 3. Here the
            // tab is always applied, even when the parameter is absent.
            if (tabValue)
            {
                list = service.GetWhContainerFromStatus(2, currentPage, pageSize, out count);
            }
            else
            {
                list = service.GetWhContainerFromStatus(3, currentPage, pageSize, out count);
            }
            // An empty page is returned at once with its total, skipping every enrichment call.
            if (list.Count == 0)
            {
                Response.SetPageData(count, list);
                return null;
            }

            var _withTransport = Request.Parameter("withTransport").Boolean();
            var _withBatch = Request.Parameter("withBatch").Boolean();
            var _withOrder = Request.Parameter("withOrder").Boolean();
            var _withCreator = Request.Parameter("withCreator").Boolean();

            // ToArray copies only references, because WhContainer is a reference type. The
            // enrichment on each array therefore fills the same objects that the list returns.
            if (_withTransport) service.AppendTransport(list.ToArray());
            if (_withBatch) service.AppendBatch(list.ToArray());
            if (_withOrder) service.AppendOrder(list.ToArray());
            if (_withCreator) service.AppendCreator(list.ToArray());

            service.AppendModulesCount(list.ToArray());
            service.AppendStockName(list.ToArray());
            service.AppendFinalGrade(list.ToArray());
            Response.SetPageData(count, list);
            return null;
        }

        [Caption("列出柜中的托盘")]
        public string ListCombinedPallets()
        {
            // Only the "containerkey" name is read here, not the aliases that
            // GetContainerFromRequest accepts.
            var containerKey = Request.Parameter("containerkey").SafeKey();
            if (containerKey.IsEmpty()) return "未指定柜号。";
            var data = service.ListCombinedPallets(containerKey);
            return Response.Set(data, true);
        }

        [Caption("删除柜")]
        public string DeleteContainer()
        {
            // The key is cleaned with SafeKey. An empty result stops the call before the service
            // runs.
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) return "未指定柜。";
            return service.DeleteContainer(key, Owner.Key);
        }
        [Caption("设置柜状态为“就绪”（满柜）")]
        public string SetContainerReady()
        {
            // The container may be identified by key or code through the shared lookup.
            var container = GetContainerFromRequest();
            if (!container) return "未指定柜。";
            return service.SetContainerReady(container, Owner.Key);
        }

        [Caption("设置柜状态为“已发货”")]
        public string SetContainerDelivered()
        {
            var container = GetContainerFromRequest();
            // The out time and the profile are passed to the service as raw request strings,
            // without parsing.
            var time = Request.Parameter("outTime");
            var profile = Request.Parameter("profile");
            if (!container) return Lang.First(320342, "未指定柜。");
            return service.SetContainerDelivered(container, Owner.Key, time, profile);
        }


        [Caption("'已发货'柜删除")]
        public string DelContainerDelivered()
        {
            // Only the key parameter is accepted here, not the code aliases.
            var key = Request.Parameter("key").SafeKey();

            if (key.IsEmpty()) return Lang.First(320342, "未指定柜。");
            return service.DelContainerDelivered(key, Owner.Key);
        }

        [Caption("设置柜状态为“拼柜中”")]
        public string SetContainerCombining()
        {
            var container = GetContainerFromRequest();
            if (!container) return "未指定柜。";
            return service.SetContainerCombining(container, Owner.Key);
        }

        [Caption("设置柜的运输记录")]
        public string SetContainerTransport()
        {
            // Links the container key to the transport key given in "value". The service decides
            // whether that key exists.
            var key = Request.Parameter("key").SafeKey();
            var value = Request.Parameter("value");
            if (key.IsEmpty()) return "主键无效。";
            return service.SetContainerTransport(key, value);
        }

        [Caption("拼柜")]
        public string Combine()
        {
            // Combining goes through Online and then QueryCombine, which serialises the work under
            // a lock.
            return this.Online(QueryCombine);
        }
        [Caption("拆柜")]
        public string UnCombine()
        {
            return this.Online(user =>
            {
                // The pallet is resolved and checked before the container, so a bad pallet is
                // reported first.
                var pallet = GetPalletFromRequest();
                if (!pallet) return "托盘无效。";
                var container = GetContainerFromRequest();
                if (!container) return "柜无效。";
                return service.UnCombine(container, pallet, Owner.Key);
            });
        }

        [Caption("批量拆柜")]
        public string BatchUnCombine()
        {
            // BatchUnCombine parses a comma-separated key list in QueryBatchUnCombine.
            return this.Online(QueryBatchUnCombine);
        }

        [Caption("获取柜的运输记录")]
        public string GetContainerTransport()
        {
            // A container without a transport record gets one created on first read, so callers
            // always receive a transport.
            var container = GetContainerFromRequest();
            if (!container) return Lang.First(320344, "未指定有效的柜。");
            if (container.TransportKey.IsEmpty())
            {
                // Inserts the new transport pointing at the container, then stores the transport
                // key on the container. Either error is returned as soon as it occurs.
                var _transport = new WhTransport();
                _transport.ContainerKey = container.Key;
                var _error = service.Insert(_transport, true);
                if (_error.NotEmpty()) return _error;
                var _error2 = service.SetContainerTransport(container.Key, _transport.Key);
                if (_error2.NotEmpty()) return _error2;
                return Response.Set(_transport, true);
            }
            else
            {
                // Existing link: the stored transport is read and returned.
                var transport = service.Get<WhTransport>(container.TransportKey);
                return Response.Set(transport, true);
            }
        }

        [Caption("添加运输记录")]
        public string AddTransport()
        {
            // The transport is inserted first. Linking it to a container is optional and happens
            // only when "containerkey" is given.
            var transport = Request.Data.Object<WhTransport>(true);
            var error = service.Insert(transport, true);
            if (error.NotEmpty()) return error;
            var ContainerKey = Request.Parameter("containerkey");
            if (ContainerKey.NotEmpty())
            {
                // A failed link returns its error, but the transport inserted above stays saved.
                var error1 = service.SetContainerTransport(ContainerKey, transport.Key);
                if (error1.NotEmpty()) return error1;
            }

            return Response.Set(transport, true);
        }

        [Caption("更新运输记录")]
        public string UpdateTransport()
        {
            var transport = Request.Data.Object<WhTransport>(true);
            // The body is passed straight to the generic Update, and its result is returned as is.
            return service.Update(transport, true);
        }

        [Caption("获取运输记录")]
        public string GetTransport()
        {
            var key = Request.Parameter("key");
            return Response.Set(service.Get<WhTransport>(key), true);
        }

        [Caption("保存柜的附件")]
        public string SaveContainerAttachment()
        {
            // Upload handling is in QuerySaveContainerAttachment, which accepts POST only.
            return this.Online(QuerySaveContainerAttachment);
        }

        [Caption("保存原材料收货的附件")]
        public string SaveMaterialBatchAttachment()
        {
            // Same flow as the container attachment, but the target is a receiving material batch.
            return this.Online(QuerySaveMaterialBatchAttachment);
        }

        [Caption("列出柜的所有附件")]
        public string ListContainerAttachment()
        {
            // Each failure has its own message: a missing key, then an unknown container.
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) return Lang.First(320342, "未指定柜。");
            var container = service.Get<WhContainer>(key);
            if (!container) return Lang.First(320343, "指定的柜不存在。");
            var data = service.ListContainerAttachment(container);
            // The list is written to the response and null is returned, so an empty list is still
            // a success.
            Response.Set(data, true);
            return null;
        }

        [Caption("列出收货批次的所有附件")]
        public string ListMaterialAttachment()
        {
            // Mirrors ListContainerAttachment for RMaterialBatch records.
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) return Lang.First(320938, "未指定收货批次。");
            var materialBatch = service.Get<RMaterialBatch>(key);
            if (!materialBatch) return Lang.First(320939, "指定的收货批次不存在。");
            var data = service.ListMaterialAttachment(materialBatch);
            Response.Set(data, true);
            return null;
        }
        [Caption("附件信息")]
        public string GetAttachment()
        {
            // Returns the attachment record, not its content. DownloadAttachment returns the
            // bytes.
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) return "未指定附件。";
            var attachment = service.Get<WhAttachment>(key);
            if (!attachment) return "指定的附件不存在。";
            return Response.Set(attachment, true);
        }

        /// <summary>
        /// Returns an HTTP-style model instead of a message string: 400 when no key is given, 404
        /// when the attachment is unknown, 500 when fetching the bytes fails.
        /// </summary>
        [Caption("下载附件")]
        public ApiModel DownloadAttachment()
        {
            var key = Request.Parameter("key").SafeKey();
            if (key.IsEmpty()) return new ApiStatusModel(400);
            var attachment = service.Get<WhAttachment>(key);
            if (!attachment) return new ApiStatusModel(404);

            try
            {
                // Bytes are fetched by the attachment's UrlPath. The number is a second argument
                // to OneFiles.Get.
                var bytes = One.OneFiles.Get(attachment.UrlPath, 180000);

                // The download name comes from FileName, and the MIME type is derived from
                // UrlPath.
                return new ApiBytesModel()
                {
                    Bytes = bytes,
                    Attachment = attachment.FileName,
                    ContentType = NetworkUtility.Mime(attachment.UrlPath),
                };
            }
            catch (Exception e)
            {
                // Any failure while fetching is logged with the exception type and message and
                // turned into a 500 status.
                Logger.Write("GetAttachment", e.GetType().Name, e.Message);
                return new ApiStatusModel(500);
            }
        }

        [Caption("获取柜信息出库单")]
        public string GetContainerDeliver()
        {
            // An unknown container returns null with no data and no error message.
            var container = GetContainerFromRequest();
            if (!container) { return null; }
            List<ContainerMessage> res = service.ListContainerMessage(container.Key);
            return Response.Set(res, true);
        }
        [Caption("获取柜监装出货记录")]
        public string GetContainerDeliverLP()
        {
            // Same lookup as GetContainerDeliver, but it returns the loading-supervision records.
            var container = GetContainerFromRequest();
            if (!container) { return null; }
            List<ContainerMessageLP> res = service.ListContainerMessageLP(container.Key);
            return Response.Set(res, true);
        }
        public string GetContainerDetailDeliver()
        {
            // Returns the per-detail delivery messages for the resolved container.
            var container = GetContainerFromRequest();
            if (!container) { return null; }
            List<ContainerDetailMessage> res = service.ListContainerDetailMessage(container.Key);
            return Response.Set(res, true);
        }
        public string BackContainer()
        {
            // Returns the service's result string as data instead of treating it as an error.
            var container = GetContainerFromRequest();
            if (!container) { return null; }
            string result = service.BackContainer(container.Key);
            return Response.Set(result, true);
        }
        public string GetBackContainer()
        {
            // Takes no parameters and returns the whole log the service provides.
            List<WhBackContainerLog> result = service.GetBackContainer();
            return Response.Set(result, true);
        }
        #endregion 拼柜End

        #region 柜子相关信息Start

        [Caption("获取柜的数据明细")]
        public string getContainerPalletInfo()
        {
            // The container key is read from "key" and passed to the service without SafeKey.
            string keyConten = Request.Parameter("key");
            List<ContainerPalletInfo> data = service.getContainerPalletInfo(keyConten);
            this.Response.SetData(data, true);
            return null;
        }
        #endregion
        #endregion  发货End

        #region 【其他入库单】/ 【其他出库单】相关Begin

        #region 列表

        [Caption("跨区域转库申请列表")]
        public string MoveDeliveryList()
        {
            // An empty string is passed as the first argument, so no order number narrows the
            // list.
            List<WhOADeliveryInfo> reqData = service.GetWhOADeliveryList("", this.Profile);
            this.Response.SetData(reqData, true);
            return null;
        }

        [Caption("成品其他入库列表")]
        public string getWhOtherStockInList()
        {
            var type = Request.Parameter("type");
            var search = Request.Parameter("search");
            // The service is called without arguments, so the list is not narrowed by "type" or
            // "search".
            List<WhOtherStockIn> data = service.getWhOtherStockInList();
            this.Response.SetData(data, true);
            return null;
        }
        [Caption("其他入库组件详情列表")]
        public string getWhOtherStockInEntryList()
        {
            // Entries are selected by the bill number from "bill_no".
            var billno = Request.Parameter("bill_no");

            var data = service.getWhOtherStockInEntryList(billno);
            this.Response.SetData(data, true);
            return null;
        }

        /// <summary>
        /// Builds an .xlsx import template in memory: one header row of 17 localised column titles
        /// and one sample data row in the same column order. The bytes are returned through
        /// Response.Model, so the method returns nothing.
        /// </summary>
        public void WhOtherStockInDownload()
        {
            using (NPoiMemoryStream memoryStream = new NPoiMemoryStream())
            {
                XSSFWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet();

                // Row 0 holds the titles. Each Lang.First call supplies its own fallback text.
                IRow headerrow = sheet.CreateRow(0);
                headerrow.CreateCell(0).SetCellValue(Lang.First(320380, "组件条码"));
                headerrow.CreateCell(1).SetCellValue(Lang.First(320330, "防伪码"));
                headerrow.CreateCell(2).SetCellValue(Lang.First(320049, "托盘号"));
                headerrow.CreateCell(3).SetCellValue(Lang.First(320381, "产品编码"));
                headerrow.CreateCell(4).SetCellValue(Lang.First(320331, "外观等级"));
                headerrow.CreateCell(5).SetCellValue(Lang.First(320332, "EL等级"));
                headerrow.CreateCell(6).SetCellValue(Lang.First(320218, "最终等级"));
                headerrow.CreateCell(7).SetCellValue(Lang.First(320054, "功率档"));
                headerrow.CreateCell(8).SetCellValue(Lang.First(320055, "电流档"));
                headerrow.CreateCell(9).SetCellValue(Lang.First(320333, "PMAX"));
                headerrow.CreateCell(10).SetCellValue(Lang.First(320334, "VOC"));
                headerrow.CreateCell(11).SetCellValue(Lang.First(320335, "ISC"));
                headerrow.CreateCell(12).SetCellValue(Lang.First(320336, "VPM"));
                headerrow.CreateCell(13).SetCellValue(Lang.First(320337, "IPM"));
                headerrow.CreateCell(14).SetCellValue(Lang.First(320338, "FF"));
                headerrow.CreateCell(15).SetCellValue(Lang.First(320339, "EFF"));
                headerrow.CreateCell(16).SetCellValue(Lang.First(320110, "组件颜色"));

                // Row 1 is a fixed example, showing the expected format of each column.
                IRow dataRow = sheet.CreateRow(1);
                dataRow.CreateCell(0).SetCellValue("12345678");
                dataRow.CreateCell(1).SetCellValue("12345678222222");
                dataRow.CreateCell(2).SetCellValue("P011111111111");
                dataRow.CreateCell(3).SetCellValue("Code11111");
                dataRow.CreateCell(4).SetCellValue("A");
                dataRow.CreateCell(5).SetCellValue("A");
                dataRow.CreateCell(6).SetCellValue("A");
                dataRow.CreateCell(7).SetCellValue("545");
                dataRow.CreateCell(8).SetCellValue("Ⅱ");
                dataRow.CreateCell(9).SetCellValue("548.4462");
                dataRow.CreateCell(10).SetCellValue("49.791719");
                dataRow.CreateCell(11).SetCellValue("13.648992");
                dataRow.CreateCell(12).SetCellValue("41.910667");
                dataRow.CreateCell(13).SetCellValue("13.086078");
                dataRow.CreateCell(14).SetCellValue("0.807005");
                dataRow.CreateCell(15).SetCellValue("0.211658");
                dataRow.CreateCell(16).SetCellValue(Lang.First(320383, "蓝色"));

                // AllowClose is turned off before Write runs, and the bytes are taken with ToArray
                // inside the using block.
                memoryStream.AllowClose = false;
                workbook.Write(memoryStream);
                // The MIME type given is the standard one for OOXML spreadsheets.
                Response.Model = new ApiBytesModel(memoryStream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");

            }

        }
        public string WhOtherStockIn()
        {
            string bill_no = Request.Parameter("bill_no");
            string bill_date = Request.Parameter("bill_date");
            // Bill number and date are passed as raw strings, together with the Owner user object.
            return service.WhOtherStockIn(bill_no, bill_date, Owner);
        }
        public string WhOtherStockInDelete()
        {
            string bill_no = Request.Parameter("bill_no");

            // Deletion is keyed by bill number only.
            return service.WhOtherStockInDelete(bill_no, Owner);
        }

        /// <summary>
        /// Reads the bill header from request parameters and the entries from the posted Excel
        /// bytes.
        /// </summary>
        public string WhOtherStockInImport()
        {
            string bill_no = Request.Parameter("bill_no");
            string bill_date = Request.Parameter("bill_date");
            string bill_type = Request.Parameter("bill_type");
            string pick_user = Request.Parameter("pick_user");
            string department_code = Request.Parameter("department_code");
            string remark = Request.Parameter("remark");
            string stock_id = Request.Parameter("stock_id");
            string stock_id_loc_id = Request.Parameter("stock_id_loc_id");
            string supplier_id = Request.Parameter("supplier_id");
            List<WhOtherStockInEntry> item = GetWhOtherStockInExcel(Request.PostData);
            // All imported rows must share one product code. With two or more distinct codes, the
            // import is refused.
            string[] productCodeArray = item.Select(x => x.product_code).Distinct();
            if (productCodeArray.Count() > 1)
            {
                return Lang.First(320402, "导入数据存在多个物料编码，不支持导入。");
            }
            // When this client's Required flag is set, the product code must also be found through
            // RmMaterialAccessor before anything is saved.
            if (MesGroup.MeltezaNccClient.Required)
            {
                using (RmMaterialAccessor accessor = new RmMaterialAccessor(Profile, Lang))
                {
                    // The accessor is disposed as soon as the lookup ends. A null result stops the
                    // import with a message that names the code.
                    var r = accessor.GetMaterialByCode(productCodeArray.First());
                    if (r.IsNull()) return Lang.First(320403, "物料{0}不存在", productCodeArray.First());
                }
            }
            // The header model carries only the request parameters. The entries travel separately
            // to the service.
            var model = new WhOtherStockIn()
            {
                bill_no = bill_no,
                bill_date = bill_date,
                bill_type = bill_type,
                pick_user = pick_user,
                department_code = department_code,
                remark = remark,
                stock_id = stock_id,
                stock_id_loc_id = stock_id_loc_id,
                supplier_id = supplier_id
            };
            return service.WhOtherStockInImport(model, item, Owner);
        }

        #region 成品其他出库单相关

        [Caption("成品其他出库列表")]
        public string getWhOtherStockOutList()
        {
            // Unlike the stock-in list, "type" and "search" are passed on to the service along
            // with Profile.
            var type = Request.Parameter("type");
            var search = Request.Parameter("search");
            var data = service.getWhOtherStockOutList(type, search, this.Profile);
            this.Response.SetData(data, true);
            return null;
        }
        [Caption("成品其他出库保存")]
        public string WhOtherStockOutSave()
        {
            // The save returns an error string and the saved bill's key through the out parameter.
            WhOtherStockOut model = Request.Data.Object<WhOtherStockOut>(true);
            var key = "";
            var err = service.WhOtherStockOutSave(model, Owner, Profile, out key);
            if (err.NotEmpty()) return err;
            // On success, the key is returned as JSON of the form {"key": ...}.
            Json keyJson = new Json();
            keyJson["key"] = key;
            return Response.Set(keyJson, true);
        }
        [Caption("成品其他出库删除")]
        public string deleteWhOthStkOut()
        {
            var key = Request.Parameter("key");
            // Deletes the whole stock-out bill identified by "key".
            return service.WhOtherStockOutDelete(key, Owner);
        }
        [Caption("成品其他出库单详情")]
        public string getWhOtherStockOutInfo()
        {
            var key = Request.Parameter("key");
            // Reads the full bill for "key" and writes it as data.
            var data = service.getWhOtherStockOutInfo(key);
            this.Response.SetData(data, true);
            return null;
        }
        [Caption("成品其他出库表单内容删除")]
        public string deleteWhOthStkOutEntry()
        {
            // Removes a single entry, identified by "entrykey" rather than "key".
            var key = Request.Parameter("entrykey");
            return service.WhOtherStockOutEntryDelete(key, Owner);
        }
        [Caption("成品其他出库单选择托盘")]
        public string getPalletsByStock()
        {
            var stockid = Request.Parameter("stockid");
            var locationid = Request.Parameter("locationid");
            // Lists the pallets held at the given stock and location, for picking onto the bill.
            var data = service.getPalletsByStock(stockid, locationid);
            this.Response.SetData(data, true);
            return null;
        }
        [Caption("成品其他出库表单确认出库")]
        public string setWhOtherStockOutEntryStatus()
        {
            WhOtherStockOut model = Request.Data.Object<WhOtherStockOut>(true);
            // Status 2 is passed for the confirm-out step, and its meaning is applied by the
            // service.
            return service.setWhOtherStockOutEntryStatus(model, 2, Owner);
        }

        #endregion 其他出库单Start

        #region 托盘详细
        [Caption("托盘详情")]
        public string getPalletDetails()
        {
            var key = Request.Parameter("palletnbr");
            // The pallet number from "palletnbr" is what identifies the pallet here.
            var data = service.getassemblystatus(key);
            this.Response.SetData(data, true);
            return null;
        }
        #endregion 托盘详细End

        [Caption("其它出库单退回")]
        public string SendBackWhOtherStockOut()
        {
            var key = Request.Parameter("key");
            var err = service.SendBackWhOtherStockOut(key, Owner);
            // An error made only of whitespace is treated as success, and null is returned.
            if (!string.IsNullOrWhiteSpace(err)) return err;
            return null;
        }
        #region 物料转换Start

        #region 形态转换Start

        [Caption("成品确认转换物料编码")]
        public string DoWHMaterialChange()
        {
            // The conversion runs in QueryDoWHMaterialChange, which turns exceptions into
            // messages.
            return this.Online(QueryDoWHMaterialChange);
        }

        [Caption("成品形态转换记录")]
        public string getWhMaterialChangeDetailLog()
        {
            // Returns the full conversion log with no filter.
            List<WhMaterialChangeDetailLog> data = service.getWhMaterialChangeDetailLog();
            this.Response.SetData(data, true);
            return null;
        }

        [Caption("删除成品转换 新物料->旧物料")]
        public string DelWHMaterialChange()
        {
            // The reversal runs in QueryDelWHMaterialChange, which also catches exceptions.
            return this.Online(QueryDelWHMaterialChange);
        }

        #endregion 形态转换End
        #endregion 物料转换End
        #region 成品出库单退库Start
        [Caption("成品其他出库单退库保存")]
        public string WhOtherStockOutReturnSave()
        {
            // Same pattern as WhOtherStockOutSave: the error comes back, or the new key as {"key":
            // ...}.
            WhOtherStockOutReturn model = Request.Data.Object<WhOtherStockOutReturn>(true);
            var key = "";
            var err = service.WhOtherStockOutReturnSave(model, Owner, Profile, out key);
            if (err.NotEmpty()) return err;
            Json keyJson = new Json();
            keyJson["key"] = key;
            return Response.Set(keyJson, true);
        }
        [Caption("成品其他退库单详情")]
        public string getWhOtherStockOutReturnInfo()
        {
            var key = Request.Parameter("key");
            // The model is written with Response.Set, unlike the list endpoints, which use
            // SetData.
            var model = service.getWhOtherStockOutReturnInfo(key);
            return Response.Set(model, true);
        }
        [Caption("成品其他退库列表")]
        public string getWhOtherStockOutReturnList()
        {
            var type = Request.Parameter("type");
            var search = Request.Parameter("search");
            // Filtered by "type" and "search" within the current Profile.
            var data = service.getWhOtherStockOutReturnList(type, search, this.Profile);
            this.Response.SetData(data, true);
            return null;
        }

        [Caption("成品其他退库单确认退库")]
        public string setWhOtherStockOutReturnEntryStatus()
        {
            WhOtherStockOutReturn model = Request.Data.Object<WhOtherStockOutReturn>(true);
            // Status 2 is passed for the confirm-return step, as with stock-out confirmation.
            return service.setWhOtherStockOutReturnEntryStatus(model, 2, Owner);
        }
        [Caption("成品其他出库单删除")]
        public string DeleteROtherStockOut()
        {
            var profile = Request.Parameter("profile");
            var key = Request.Parameter("key");
            var billno = Request.Parameter("billNo");
            // Deletion uses both the key and the bill number. The "profile" parameter is read but
            // not passed on.
            return service.DeleteWhOtherStockOutReturn(key, billno, this.Owner);
        }

        #endregion 成品出库单退库End

        #region 柜子批次管理Start
        [Caption("返回柜的状态到发货之前")]
        public void UndoDelivery()
        {
            // The container may be named by "code" or by "key". The service returns how many
            // pallets it moved back.
            var key = Request.Parameter("code", "key");
            var count = this.Wh.UndoDelivery(key);
            // A null key is shown as empty text in the message.
            Response.Message = $"已返回柜【{key ?? ""}】的【{count}】个托盘。";
        }
        #endregion 柜子批次管理End
        #endregion
        #endregion



        #region 监装关于

        [Caption("上传监装图片")]
        public string UploadPic()
        {
            // Records an inspection picture for a container. The picture arrives as Base64 text in
            // "picUrl", not as posted bytes.
            var containKey = Request.Parameter("containkey");

            var containNo = Request.Parameter("containno");
            var picUrl = Request.Parameter("picUrl");
            var picType = Request.Parameter("picType");
            // An empty picture throws instead of returning a message, unlike the other endpoints.
            if (picUrl.IsEmpty())
            {
                throw new ArgumentNullException("picUrl");
            }
            // Strips a data-URL prefix up to and including the first comma. For example,
            // "data:image/png;base64,iVBOR..." has its comma at index 21, so decoding starts at
            // index 22.
            if (picUrl.Left(11) == "data:image/")
            {
                var length = picUrl.IndexOf(",");
                if (length > -1)
                {
                    length += 1;
                    picUrl = picUrl.Substring(length);
                }
            }
            var bytes = picUrl.Base64();
            // The file is uploaded with the extension "jpg" whatever the picture's real format is.
            var url = OneFiles.Upload(bytes, "jpg", 60000);
            int length1 = bytes.Length;

            // Success needs both a returned URL and at least one decoded byte. The log row is
            // written only then.
            if (url.NotEmpty() && length1 > 0)
            {
                var picLog = new WhInspectUploadLog();
                picLog.container_key = containKey;
                picLog.type = picType;
                picLog.url = url;
                picLog.createtime = DateTime.Now.Lucid();
                // Any non-null result from the insert is treated as failure.
                if (service.InsertInspectPicLog(picLog) != null)
                {
                    return "图片上传失败。";
                }
                return null;
            }
            return "图片上传失败。";
        }
        /// <summary>
        /// 回显监装图片
        /// </summary>
        /// <returns></returns>
        [Caption("回显监装图片")]
        public string GetAllPic()
        {
            // The container key is logged before the lookup.
            var containerKey = Request.Parameter("containkey");
            Logger.Write("柜号：" + containerKey);
            List<WhInspectUploadLog> picLog = this.service.getWhInspectUploadLog(containerKey);
            // Data is set only when at least one picture exists. Otherwise the response carries no
            // data.
            if (picLog.Count() > 0)
            {
                Response.SetData(picLog, true);
            }
            return null;
        }
        /// <summary>
        /// 删除监装图片
        /// </summary>
        /// <returns></returns>
        [Caption("删除监装图片")]
        public string deletePic()
        {
            // A missing "pickey" skips the delete and returns null without a message.
            string key = Request.Parameter("pickey");
            if (key.NotEmpty())
            {
                // The delete result is logged and, if non-null, returned wrapped as { data: ... }.
                var del = this.service.deletepic(key);
                Logger.Write(del);
                if (del != null)
                {
                    Response.SetData(new { data = del }, true);
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Passes null to the base constructor.
        /// </summary>
        public WhDeliveryController() : base(null)
        {
        }

        /// <summary>
        /// Runs only when Require calls it. It returns the number of deleted records as a string in
        /// the data.
        /// </summary>
        private string QueryDeleteOrd(User admin)
        {
            var orderKey = Request.Parameter("orderKey");
            int count = service.DeleteWhDeliveryOrd(orderKey, Profile);
            Response.SetData(count.ToString(), true);
            return null;
        }

        /// <summary>
        /// The body's UserKey is overwritten with Owner.Key, so the creator comes from the current
        /// owner, not from the request.
        /// </summary>
        private string QueryAddWhDelivery(User user)
        {
            WhDeliveryInfoAddReq addReq = Request.Data.Object<WhDeliveryInfoAddReq>(true);
            addReq.UserKey = Owner.Key;
            return service.AddWhDeliveryInfo(addReq);
        }

        /// <summary>
        /// Passes the owner's key and nick with the delivery key to the service.
        /// </summary>
        private string QueryDeliveryExecu(User user)
        {
            var key = Request.Parameter("key");
            return service.ExecumentDelivery(key, Owner.Key, Owner.Nick);
        }

        /// <summary>
        /// A GET request builds the container from the "batchkey" and "code" parameters. A POST
        /// request binds the JSON body. Any other method leaves the container null, and the request
        /// is refused.
        /// </summary>
        private string QueryAddContainer(User user)
        {
            WhContainer container = null;
            if (Request.Method == HttpMethod.GET)
            {
                container = new WhContainer();
                container.BatchKey = Request.Parameter("batchkey").SafeKey();
                container.Code = Request.Parameter("code").SafeKey();
            }
            else if (Request.Method == HttpMethod.POST)
            {
                container = Request.Data.Object<WhContainer>(true, "_");
            }
            if (container is null) return Lang.First(320211, "请求无效。");
            // The creator is always set from Owner, whatever the request supplied.
            container.CreatorKey = Owner.Key;
            var error = service.AddContainer(container);
            if (error.NotEmpty()) return error;
            return Response.Set(container, true);
        }

        private string QueryCombine(User user)
        {
            // Every combine request runs CombineInLock through StringLocker.InLock under the same
            // fixed string.
            return StringLocker.InLock<string>("WhDeliveryController.Combine", CombineInLock);
        }

        /// <summary>
        /// Validates a pallet against the batch and adds it to a container, first creating the
        /// container (and optionally a transport) when none is found. The combined container is
        /// returned.
        /// </summary>
        private string CombineInLock()
        {
            var checkStatus = Request.Parameter("checkstatus");
            var autoPlate = Request.Parameter("AutoPlate");
            var codeType = Request.Parameter("codetype");
            var batchKey = Request.Parameter("batchkey");
            WhPackPallets pallet = new WhPackPallets();
            // Code type "1", empty or null means a regular pallet key or number. Any other code
            // type looks the pallet up by serial within the given batch.
            if (codeType == "1" || codeType.IsEmpty() || codeType.IsNull())
            {
                pallet = GetPalletFromRequest();
            }
            else
            {
                var serial = Request.Parameter("pallet_nbr", "palletnbr", "palletNo").SafeKey();
                pallet = service.GetPalletFromSerial(batchKey, serial);
            }
            if (!pallet) return "托盘无效。";
            // With "checkstatus" set to "1", the pallet must have been inspected and its
            // check_status must equal "G".
            if (checkStatus == "1")
            {
                if (string.IsNullOrEmpty(pallet.check_status)) return "托盘【" + pallet.pallet_nbr + "】未报检";
                if (pallet.check_status != "G") return "托盘【" + pallet.pallet_nbr + "】报检异常";
            }
            // Status 4 marks a pallet that is already combined, and such a pallet is refused.
            if (pallet.status == 4) return "托盘已拼柜。";
            // The pallet must belong to the batch, and adding its quantity must not go over what
            // the delivery order still needs.
            if (!service.CheckPallet(pallet, batchKey)) return pallet.pallet_nbr + ":不属于该批次";
            if (service.CheckDeliveryOrderIsFull(pallet.pallet_qty, batchKey)) return "该托盘数量已超出需发货数量";

            var container = GetContainerFromRequest();
            if (!container)
            {
                // Creating a container needs a batch key, because the new container is tied to
                // that batch.
                if (batchKey.IsEmpty()) return "柜无效。";
                var code = Request.Parameter("code", "containercode", "containerCode");
                // For one particular profile name, a missing code is taken from the pallet number
                // minus its last three characters. For example, "P0123456001" gives "P0123456".
                if (code.IsEmpty() && OneProgram.ProfileName == "telvofen")
                {
                    code = pallet.pallet_nbr.Substring(0, pallet.pallet_nbr.Length - 3);
                }
                container = new WhContainer();
                container.BatchKey = batchKey;
                container.CreatorKey = Owner.Key;
                container.Code = code;
                // Any non-null AutoPlate value creates a transport record for the new container.
                // If that insert fails, the container is still created without a transport link.
                if (autoPlate.NotNull() || autoPlate.NotEmpty())
                {
                    var transport = new WhTransport();
                    transport.ContainerKey = container.Key;
                    transport.ContainerNo = container.Code;
                    transport.AutoPlate = autoPlate;
                    if (service.Insert(transport, true).IsEmpty()) container.TransportKey = transport.Key;
                }
                var addError = service.AddContainer(container);
                if (addError.NotEmpty()) return addError;
            }

            // The combine runs after the container exists. Its batch and pallet list are then
            // reloaded, so the response shows the updated state.
            var error = service.Combine(container, pallet, Owner.Key);
            if (error.NotEmpty()) return error;
            container.Batch = service.Get<WhDeliveryBatch>(container.BatchKey);
            container.Pallets = service.ListCombinedPallets(container.Key);
            Response.Set(container, true);
            return null;
        }

        private string QueryBatchUnCombine(User user)
        {
            var container = GetContainerFromRequest();
            if (!container) return "柜无效。";
            var palletKeys = Request.Parameter("palletKeys");
            if (palletKeys.IsEmpty()) return "未指定托盘。";
            // Splits "palletKeys" on commas, trims each part, applies SafeKey and drops empty
            // parts. For example, "a1, ,b2" gives ["a1", "b2"].
            var keys = palletKeys.Split(',').Select(k => k.Trim().SafeKey()).Where(k => k.NotEmpty()).ToArray();
            if (keys.IsEmpty()) return "托盘参数无效。";
            var pallets = new List<WhPackPallets>();
            // Every key must resolve before anything changes. The first unknown key stops the
            // whole request with its name.
            foreach (var key in keys)
            {
                var pallet = service.Get<WhPackPallets>(key);
                if (!pallet) return "托盘【" + key + "】不存在。";
                pallets.Add(pallet);
            }
            return service.BatchUnCombine(container, pallets.ToArray(), Owner.Key);
        }

        private string QuerySaveContainerAttachment(User user)
        {
            // Only POST is accepted, because the file content is read from the request body.
            if (Request.Method != HttpMethod.POST) return "请求方法无效。";
            // The key and name are read with GetValue, and the raw body bytes are taken as the
            // file.
            var key = Request.Parameters.GetValue("key", true).SafeKey();
            if (key.IsEmpty()) return "未指定柜。";
            var container = service.Get<WhContainer>(key);
            if (!container) return "指定的柜不存在。";
            var name = Request.Parameters.GetValue("name", true);
            var bytes = Request.PostData;
            if (bytes.IsEmpty()) return "文件无效。";
            return service.SaveContainerAttachment(container, name, bytes, Owner);
        }

        private string QuerySaveMaterialBatchAttachment(User user)
        {
            // Same checks as QuerySaveContainerAttachment, with localised messages and a material
            // batch as the target.
            if (Request.Method != HttpMethod.POST) return Lang.First(320937, "请求方法无效。");
            var key = Request.Parameters.GetValue("key", true).SafeKey();
            if (key.IsEmpty()) return Lang.First(320938, "未指定收货批次。");
            var materialBatch = service.Get<RMaterialBatch>(key);
            if (!materialBatch) return Lang.First(320939, "指定的收货批次不存在。");
            var name = Request.Parameters.GetValue("name", true);
            var bytes = Request.PostData;
            if (bytes.IsEmpty()) return Lang.First(320940, "文件无效。");
            return service.SaveMaterialBatchAttachment(materialBatch, name, bytes, Owner);
        }

        private string QueryDoWHMaterialChange(User user)
        {
            MaterialChangeModel model = Request.Data.Object<MaterialChangeModel>(true);
            try
            {
                // Any exception from the conversion is returned as its message string instead of
                // propagating.
                return service.DoWHMaterialChange(model, Owner);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private string QueryDelWHMaterialChange(User user)
        {
            var key = Request.Parameter("key");
            try
            {
                // Exceptions are caught and their messages returned, as in
                // QueryDoWHMaterialChange.
                return service.DelWHMaterialChange(key, Owner);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
