/*
 * Maintains warehouse records for outgoing goods. It saves a stock-out entry's header and status,
 * and reads assembly status for one pallet. It imports an inspected list of pallets into an
 * order's delivery batches, creating containers and combine records. It changes the material code
 * of the components on chosen pallets, can roll that change back, and lists the change logs. It
 * undoes a confirmed container delivery. Every writing method checks its input first and then does
 * its writes inside one InTransaction callback. Check failures come back either as a returned
 * message string or as a thrown exception, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One;
using One.MesGroup;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using One.Wms.Rm;
using One.Wms.Wh;
using Apewer.Source;
using Apewer;
using Newtonsoft.Json;

namespace One.Wms.WhDelivery
{
    public partial class WhDeliveryService : WhService
    {
        /// <summary>
        /// Loads the stored stock-out record by model.Key and copies seven header fields onto it:
        /// status comes from the parameter, the other six from the model. It then saves the record
        /// inside a transaction and returns the string that Update gives back.
        /// </summary>
        public string setWhOtherStockOutEntryStatus(WhOtherStockOut model, int status, User user)
        {
            var bill_date = Convert.ToDateTime(model.bill_date).Lucid(true, true, true);
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var accessor2 = new WhWarehouseAccessor(Source, Lang);
            var accessor3 = new RmMaterialAccessor(Profile, Lang);

            var ncclog = "";
            var ncclog2 = "";


            // The stored record is the base, so any field not copied below keeps its persisted
            // value. A key that finds no record gives null, and the assignments below then throw.
            var info = accessor.Get<WhOtherStockOut>(model.Key);

            info.bill_date = model.bill_date;
            info.bill_type = model.bill_type;
            info.researchProject = model.researchProject;
            info.remark = model.remark;
            info.status = status;
            info.pick_user = model.pick_user;
            info.department_code = model.department_code;

            // Only this single Update runs in the transaction, and its returned string becomes the
            // method's result.
            var result = accessor.InTransaction(() =>
            {
                return accessor.Update(info);
            });

            if (!ncclog.IsEmpty())
            {
                try
                {
                    Execute(ncclog);
                    Execute(ncclog2);
                }
                catch (Exception ex)
                {
                    Logger.Write("NCC保存回写失败", ex.Message);
                }
            }

            return result;

        }

        /// <summary>
        /// Passes the pallet number to the warehouse accessor and returns its assembly status rows
        /// unchanged.
        /// </summary>
        public List<assembly_status> getassemblystatus(string pallet_nbr)
        {
            var wms = new WhWarehouseAccessor(Source, Lang);
            return wms.getPalletassembly(pallet_nbr);
        }

        /// <summary>
        /// Imports rows of (batch, pallet, container) for one order. Checks run in this order:
        /// container codes must be new, pallets must not already be combined, each batch must be
        /// open and match its pallets' material, and each pallet must be stored. Then one
        /// transaction writes batch details, batch quantities and statuses, pallet links,
        /// containers and combine records. Returns null on success or a message string. Factory,
        /// container and batch-existence or status errors are thrown instead.
        /// </summary>
        public String importInspectPalletData(List<importInspectPalletModel> models, User user, string orderkey)
        {
            Console.WriteLine("导入开始" + DateTime.Now.Lucid());
            if (models.IsEmpty())
            {
                return Lang.First(320247, "无数据");
            }
            // The profile must resolve to a factory, and that factory must have a non-blank code.
            // Both failures throw rather than return a message.
            var factory = Poly.GetFactoryByProfile(Profile);
            if (!factory)
            {
                throw new WmsException(Lang.First(320098, "厂区无效。"));
            }
            if (factory.Code.ToTrim().IsEmpty())
            {
                throw new WmsException(Lang.First(320248, "厂区代码无效。"));
            }

            // Distinct batch numbers drive the per-batch checks below. orderBatchs holds every
            // delivery batch of the order and is reused for lookups and for the quantity update.
            var batchs = models.Select(x => x.batch).Distinct().ToArray();
            var orderBatchs = Dao.GetDeliveryBatchsByOrder(orderkey);
          
            var containers = models.Select(x => x.container).Distinct().ToArray();
            //查询柜号是否重复
            var cons = Dao.GetContainerByCode(containers);
            // If any container code from the import already exists, the import stops; only the
            // first existing code is named.
            if (!cons.IsEmpty())
            {
                throw new Exception(Lang.First(320250, "柜【{0}】已存在，无法导入，请改为新柜号。", cons.First().Code));
            }
            var pallets = models.Select(x => x.pallet).ToArray();
            //查询托盘是否已被拼柜
            var pallList = Dao.CheckExistsForImport(pallets);
            if (!pallList.IsEmpty())
            {
                // Up to nine already-combined pallet numbers are listed in the message. With ten
                // or more, only the count is given, so 12 hits report just 12.
                if (pallList.Length < 10)
                {
                    return Lang.First(320251, "导入失败，其中 {0} 个托盘已拼柜：{1}", pallList.Length.ToString(), pallList.Join("、"));
                }
                return Lang.First(320252, "导入失败，其中 {0} 个托盘已拼柜。", pallList.Length.ToString());
            }

            //查询托盘的批次,是否正确
            List<WhPackPallets> allPallets = new List<WhPackPallets>();
            // Each batch must belong to the order and have status 1. Status 2 is reported as full,
            // and any other status is reported with its value. Pallets of a batch that passes are
            // gathered into allPallets for the row checks and writes below.
            foreach (var batchNo in batchs)
            {
                var nBatch = CollectionUtility.Find(orderBatchs, x => x.batch_no == batchNo);
                if (nBatch == null)
                {
                    throw new Exception(Lang.First(320253, "发货批次【{0}】不存在。", batchNo ?? ""));
                }
                if (nBatch.status == 2)
                {
                    throw new Exception(Lang.First(320254, "发货批次【{0}】已满批。", batchNo ?? ""));
                }
                if (nBatch.status != 1)
                {
                    throw new Exception(Lang.First(320255, "发货批次【{0}】当前状态为【{1}】，无法入批。", batchNo ?? "", nBatch.status.ToString()));
                }
                var pall = Dao.GetPalletsByCode(models.Where(x => x.batch == batchNo).Select(x => x.pallet).ToArray());
                var pallMaterial = Dao.GetMaterialCodeByPallets(pall.Select(x => x.Key).ToArray());
                // More than one material code among the batch's pallets means mixed materials.
                // None means the components carry no code. Exactly one must equal the batch's
                // MaterialCode.
                if (pallMaterial.Count > 1)
                {
                    return Lang.First(320256, "发货批次【{0}】内存在不同物料编码的组件。", batchNo);
                }
                if (pallMaterial.Count() == 0)
                {
                    return Lang.First(320257, "发货批次【{0}】内的组件没有物料编码", batchNo);
                }
                if (pallMaterial.First() != nBatch.MaterialCode)
                {
                    return Lang.First(320258, "发货批次【{0}】内存在组件物料编码【{1}】与发货批次的物料编码【{2}】不符。", nBatch.batch_no, pallMaterial.First(), nBatch.MaterialCode);
                }
                allPallets.AddRange(pall);
            }

            // Every row's pallet must have been fetched under one of the checked batches and be in
            // status 2. Any failure returns a message before anything is written.
            foreach (var model in models)
            {
                var nPallet = allPallets.Find(x => x.pallet_nbr == model.pallet);
                if (nPallet == null)
                {
                    return Lang.First(320259, "托盘【{0}】不存在。", model.pallet);
                }
                if (nPallet.status != 2)
                {
                    return Lang.First(320260, "托盘【{0}】不是入库状态，无法导入。", model.pallet);
                }
                if (CollectionUtility.Find(orderBatchs, x => x.batch_no == model.batch) == null)
                {
                    return Lang.First(320253, "发货批次【{0}】不存在。", model.batch);
                }
            }
            // All writes happen in this callback. It returns null on success, and a returned
            // string or a thrown WmsException ends the import.
            return Dao.InTransaction(() =>
            {
                //开始导入
                long timeStamp = DateTime.Now.Stamp();
                //导入批次明细
                List<WhDeliveryBatchDetail> detailList = new List<WhDeliveryBatchDetail>();
                // Accumulates the pallet quantity per batch number. It is read back below once for
                // every batch of the order.
                var batchNum = new Apewer.ObjectSet<int>(false, false);

                foreach (var model in models)
                {
                    // These lookups repeat the checks already passed, so the null returns here
                    // only guard the loop.
                    var nBatch = CollectionUtility.Find(orderBatchs, x => x.batch_no == model.batch);
                    var nPallet = allPallets.Find(x => x.pallet_nbr == model.pallet);
                    if (nPallet == null)
                    {
                        return Lang.First(320259, "托盘【{0}】不存在。", model.pallet);
                    }
                    if (nBatch == null)
                    {
                        return Lang.First(320253, "发货批次【{0}】不存在。", model.batch);
                    }
                    WhDeliveryBatchDetail detail = new WhDeliveryBatchDetail();
                    detail.Flag = 1;
                    detail.Created = timeStamp;
                    detail.Updated = timeStamp;
                    detail.Profile = Profile;
                    detail.batch_key = nBatch.Key;
                    detail.batch_no = nBatch.batch_no;
                    detail.pallet_key = nPallet.Key;
                    detail.pallet_nbr = nPallet.pallet_nbr;
                    detail.number = nPallet.pallet_qty;
                    detailList.Add(detail);

                    batchNum[nBatch.batch_no] += nPallet.pallet_qty;
                }

                //修改批次表数量
                foreach (var batch in orderBatchs)
                {
                    // Compares the imported quantity with the batch's remaining room, Number -
                    // fpqty. For example, with Number 100 and fpqty 60 the room is 40. Importing
                    // 30 only updates the quantity, 40 also sets status 2 (full), and 50 throws
                    // and ends the whole import.
                    var num = batchNum[batch.batch_no];
                    if (num < batch.Number-batch.fpqty)
                    {
                        //1.块数小于满批数量 无需修改状态
                        var setBatchOne = Dao.UpdateBatch(batch.Key, num);
                        if (!setBatchOne.IsEmpty())
                        {
                            throw new WmsException(setBatchOne);
                        }
                       
                    }
                    else if (num==batch.Number-batch.fpqty)
                    {
                        //2.块数等于满批，批次状态修改为满批
                        var setBatchStatus = Dao.SetColumn<WhDeliveryBatch>("status", batch.Key, 2);
                        if (setBatchStatus.NotEmpty())
                        {
                            throw new WmsException(setBatchStatus);
                        }

                        var setBatchTwo = Dao.UpdateBatch(batch.Key, num);
                        if (!setBatchTwo.IsEmpty())
                        {
                            throw new WmsException(setBatchTwo);
                        }
                    }
                    else
                    {
                        //3.块数大于满批数量 导入失败,提示剩余数量为【{0}】,当前数量【{1}】大于剩余满批数量为
                        throw new WmsException(Lang.First(320261, "批次【{0}】满批剩余数量为【{1}】，导入块数【{2}】大于满批剩余数量，请修改数据后重新导入。", batch.batch_no, (batch.Number-batch.fpqty).ToString(), num.ToString()));
                    }

                
                }

                //修改托盘表状态 并创建柜，创建栋号
                var importContainerList = new List<WhContainer>();
                var importCombineList = new List<WhCombine>();
                foreach (var model in models)
                {
                    //当前批次
                    var nBatch = CollectionUtility.Find(orderBatchs, x => x.batch_no == model.batch);
                    //当前托盘
                    var nPallet = allPallets.Find(x => x.pallet_nbr == model.pallet);
                    if (nPallet.IsNull())
                    {
                        throw new WmsException(Lang.First(320259, "托盘【{0}】不存在。", model.pallet));
                    }
                    //查找当前柜
                    var container = importContainerList.Find(x => x.Code == model.container);
                    //不存在则创建
                    if (container == null)
                    {
                        // A container is created once per distinct container code in this import.
                        // It is linked to the batch of the first row naming it, gets status 2, and
                        // has its ReadyStamp set to the shared timestamp.
                        container = new WhContainer();
                        container.Flag = 1;
                        container.Created = timeStamp;
                        container.Updated = timeStamp;
                        container.Profile = Profile;
                        container.BatchKey = nBatch.Key;
                        container.Code = model.container;
                        container.CodePrefix = model.container;
                        container.CodeSN = 0;
                        container.Status = 2;
                        container.CreatorKey = user.Key;
                        container.ReadyStamp = timeStamp;
                        importContainerList.Add(container);
                    }

                    //创建栋号
                    WhCombine combine = new WhCombine();
                    combine.Flag = 1;
                    combine.Created = timeStamp;
                    combine.Updated = timeStamp;
                    combine.Profile = Profile;
                    // The links use the Key values the new container and combine objects hold now.
                    // Nothing is inserted until the bulk copies after this loop.
                    combine.ContainerKey = container.Key;
                    combine.PalletKey = nPallet.Key;
                    combine.UserKey = user.Key;
                    combine.UserNick = "导入";
                    importCombineList.Add(combine);

                    //使用异步的话，无法插入
                    Dao.UpdatePalletForImportBatch(nPallet.Key, 4, combine.Key);

                }

                //插入数据
                One.OneExtensions.BulkCopy(Dao.Source, detailList);
                One.OneExtensions.BulkCopy(Dao.Source, importContainerList);
                One.OneExtensions.BulkCopy(Dao.Source, importCombineList);

                Console.WriteLine("导入结束" + DateTime.Now.Lucid());
                return null;
            });
        }

        #region 形态转换 产成品
        /// <summary>
        /// 形态转换 产成品 
        /// 成功反回null,有错误信息返回错误信息,失败 exception
        /// </summary>
        public string DoWHMaterialChange(MaterialChangeModel model, User user)
        {
            // Checks the pallets, components, lock length, stock and materials. Then, in one
            // transaction, it gives every component on the selected pallets the code
            // model.materialCode. It records one header log plus one detail log per component.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var accessor3 = new RmMaterialAccessor(Profile, Lang);
            // An empty pallet list, or pallets with no components found, return a message at once.
            if (model.palletKeys.Count == 0)
            {
                return "请检查要输入的托盘";
            }
            //获取组件信息
            var serials = accessor.getSerialsBypallets(model.palletKeys);
            if (serials.Count == 0)
            {
                return "查询不到托盘内组件信息";
            }
            // lockqty is the length of the prefix that must stay unchanged, so it must be shorter
            // than the new code. A 10-character code allows lockqty up to 9.
            if (model.materialCode.Length <= model.lockqty)
            {
                return "锁定位数不能超过物料编码长度";
            }
            //获取托盘
            var pallets = accessor.GetWhPackPalletsFrom(model.palletKeys).ToList();
            //仓库
            var stock = accessor.Get<RStock>(model.stockId);
            // A stockId that finds no stock returns a message. The stock's code and name are later
            // copied into the header and detail logs.
            if (stock.IsNull())
            {
                return "获取不到仓库信息";
            }
            // The business service is disposed when this block ends, after the transaction result
            // has been produced.
            using (var service = new MesGroup.Business.Service())
            {
                //获取编码
                var cdpt = service.GetDepartmentById(user.department);
                var cdptid = cdpt?.departmentcode;

                //获取oa_公司代码
                var codeService = new RmMaterialService();
                var list = codeService.GetFactoriesList();
                // Looks up a factory by a fixed Name to read its oa_companycode. Here the value is
                // only checked to be present.
                var companycode = list.FirstOrDefault((One.MesGroup.Poly.Factory f) => f.Name == "明阳国际物流")?.oa_companycode;
                if (companycode.IsNull())
                {
                    return "未获取到厂区编码";
                }

                // Every component's current code must match the new code in length and in its
                // first lockqty characters. With lockqty 4, ABCD123 can become ABCD999 but not
                // ABCE999.
                foreach (var serial in serials)
                {
                    if (serial.materialCode.Length != model.materialCode.Length)
                    {
                        return "组件" + serial.serial_nbr + "的物料编码与新物料编码长度不一致，无法转换";
                    }
                    if (serial.materialCode.Substring(0, model.lockqty) != model.materialCode.Substring(0, model.lockqty))
                    {
                        return $"组件{serial.serial_nbr}的物料编码与新物料编码前{model.lockqty}位编码不一致，无法转换";
                    }
                }

                // Grouping by current code: all components across the selected pallets must share
                // exactly one material code.
                var materialCode = serials.Select(x => new { materialCode = x.materialCode }).GroupBy(y => y.materialCode);
                //原状态组件物料编码
                if (materialCode.Count() > 1)
                {
                    return $"托盘{string.Join(",", pallets.Select(x => x.pallet_nbr))}的物料编码存在多个，不统一";
                }

                // Both the current material and the new material must exist in the material
                // master, or a message is returned.
                var oldMaterial = accessor3.GetMaterialByCode(serials.First().materialCode);
                if (oldMaterial.IsNull())
                {
                    return "物料" + serials.First().materialCode + "不存在";
                }
                //新状态物料编码
                var material = accessor3.GetMaterialByCode(model.materialCode);
                if (material.IsNull())
                {
                    return "物料" + model.materialCode + "不存在";
                }

                //操作状态   修改物料编码---创建日志
                var log = new WhMaterialChangeLog
                {
                    stock_key = model.stockId,
                    stock_code = stock?.Code,
                    stock_name = stock?.Name,
                    bill_date = Apewer.ClockUtility.DateTime(model.date).Lucid(),
                    material_code = model.materialCode,
                    Profile = Profile,
                    user_key = user.Key,
                    operators = user.Name

                };
                var ncclog = "";
                // The callback returns null on success or a message string, and it throws when a
                // data-access call reports an error.
                var result = accessor.InTransaction(() =>
                {
                    var detailLogs = new List<WhMaterialChangeDetailLog>();
                    //循环托盘 创建从表
                    foreach (var palletsOrder in pallets)
                    {
                        //遍历托盘内的组件修改状态
                        var palletSerials = serials.Where(x => x.pallet_key == palletsOrder.Key).ToList();

                        // 判断存在不可转状态的组件
                        if (palletSerials.Where(v => v.unavailableKeys.Count() != 0 || v.status != "可用").Count() > 0)
                        {
                            // Any component with unavailable keys, or with a status other than the
                            // available value, is copied into model.noRetrueassembly. Its pallet
                            // then gets no code update and no detail logs, and the check after the
                            // loop stops the conversion.
                            foreach (var palletSerial in palletSerials.Where(v => v.unavailableKeys.Count() != 0 || v.status != "可用"))
                            {
                                assembly_status noRetrueassembly = new assembly_status();
                                noRetrueassembly.combine_code = palletSerial.combine_nbr;
                                noRetrueassembly.container_code = palletSerial.container_nbr;
                                noRetrueassembly.labID = palletSerial.serial_nbr;
                                noRetrueassembly.materialCode = palletSerial.materialCode;
                                noRetrueassembly.pallet_code = palletSerial.pallet_nbr;
                                noRetrueassembly.status = palletSerial.status;
                                noRetrueassembly.msg = palletSerial.msg;
                                model.noRetrueassembly.Add(noRetrueassembly);
                            }
                        }
                        else
                        {
                            //判断 
                            //1.同一个托盘内有不同物料编码的件
                            //2.{组件旧物料的集合不止1}
                            var torepeat = palletSerials.GroupBy(x => new { x.materialCode }).ToList();

                            var detailmateriaia = palletSerials.GroupBy(x => new { x.materialCode }).Select(v => v.Key.materialCode).ToList();
                            // A pallet whose components hold more than one current code returns an
                            // error string.
                            if (torepeat.Count > 1)
                            {
                                return $@"托盘{torepeat.First().Select(y => y.pallet_nbr)}中机型种类重复:{detailmateriaia}";
                            }


                            var detailserialIDs = palletSerials.GroupBy(x => new { x.materialCode }).Select
                                (v => v.Select
                                (x => x.serial_key).ToList()).ToList();
                            var detailnewmateriaia = palletSerials.GroupBy(x => new { x.materialCode }).Select(v => v.Key.materialCode).ToList();

                            // 修改组件物料编码
                            var actionResult0 = accessor.updateSerialsBypallets(detailserialIDs[0], model.materialCode);
                            if (actionResult0.NotEmpty())
                            {
                                throw new WmsException(actionResult0);
                            }

                            //循环状态更改主表从表
                            for (int e = 0; e < palletSerials.Count; e++)
                            {
                                //创建从表
                                WhMaterialChangeDetailLog detailLog = new WhMaterialChangeDetailLog
                                {
                                    pallet_key = palletsOrder.Key,
                                    combine_nbr = palletSerials[e].combine_nbr,
                                    container_nbr = palletSerials[e].container_nbr,
                                    pallet_nbr = palletSerials[e].pallet_nbr,
                                    serial_nbr = palletSerials[e].serial_nbr,
                                    bill_date = Apewer.ClockUtility.DateTime(model.date).Lucid(),
                                    serial_key = palletSerials[e].serial_key,
                                    old_material_code = palletSerials[e].materialCode,
                                    new_material_code = model.materialCode,
                                    Profile = Profile,
                                    user_key = user.Key,
                                    stock_key = model.stockId,
                                    stock_code = log.stock_code,
                                    stock_name = log.stock_name,
                                    parent_key = log.Key,
                                    Flag = 1,

                                };

                                //创建从表对象
                                detailLogs.Add(detailLog);
                            }
                        }
                    }
                    // The detail logs are placed on the model for the caller even when the
                    // conversion is refused just below.
                    model.detailLogs = detailLogs;

                    //返回无法转化的状态的组件
                    if (model.noRetrueassembly.Count > 0)
                    {

                        // model.result gives the caller the list of blocked components with
                        // isSuccess false, while the method returns a message string.
                        var returnMsg = new
                        {
                            noRetrueassembly = model.noRetrueassembly,
                            isSuccess = false,
                            msg = "请检查组件状态，使用状态不正常的组件无法进行转换状态",
                            result = "error"
                        };
                        model.result = returnMsg;
                        return Lang.First(320020, "请检查组装件不可以修改状态" + ncclog);
                    }

                    //操作的哪个机型 改为哪个了编码
                    var actionResulttwo = accessor.updateSerialsBypallets(serials.Select(v => v.serial_key).ToList(), model.materialCode);
                    //组件主信息表   物料编码 修改为新编码
                    if (actionResulttwo.NotEmpty())
                    {
                        throw new WmsException(actionResulttwo);
                    }
                    var logResult = accessor.Insert(log);
                    if (logResult.NotEmpty())
                    {
                        throw new WmsException(logResult);
                    }
                    foreach (var detailLog in detailLogs)
                    {
                        var detailResult = accessor.Insert(detailLog);
                        if (detailResult.NotEmpty())
                        {
                            throw new WmsException(detailResult);
                        }
                    }
                    return null;
                });

                if (!ncclog.IsEmpty())
                {
                    try
                    {
                        accessor.Execute(ncclog);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("NCC保存回写失败", ex.Message);
                    }
                }


                // Gives back the transaction's null or message string to the caller.
                return result;
            }


        }


        /// <summary>
        /// 形态转换 产成品 回退
        /// 成功反回null,有错误信息返回错误信息,失败 exception
        /// </summary>
        public string DelWHMaterialChange(string key, User user)
        {
            // Rolls back one conversion. It loads the header by key and its active (_flag = 1)
            // detail logs, then checks each touched pallet. In a transaction it sets Flag 2 on the
            // header and details and puts the old code back on those components. palletKeyList
            // holds one entry per detail row, so a pallet appears once for each of its components.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var accessor3 = new RmMaterialAccessor(Profile, Lang);


            var materialModel = accessor.Get<WhMaterialChangeLog>(key);
            var materialDetailList = accessor.Query<WhMaterialChangeDetailLog>("select * from wh_material_change_detail_log where _flag = 1 and parent_key = @key", new { key }).ToList();

            //操作的托盘keys
            var palletKeyList = materialDetailList.Select(v => v.pallet_key).ToList();

            //验证数据
            foreach (var item in palletKeyList)
            {
                // A pallet must now hold a single material code. Its detail logs must also record
                // exactly one old code and one new code. Any violation throws before anything is
                // written.
                var serialss = accessor.getSerialsBypallets(new List<string> { item });

                //状态转化后组件的集合 新
                var z = serialss.Select(v => v.materialCode).Distinct().ToList().Count();
                if (z > 1)
                {
                    throw new Exception("托盘" + item + "的物料编码存在多个，不统一");
                }

                var oldMaterialcode = materialDetailList.Where(v => v.pallet_key == item).Select(v => v.old_material_code).Distinct().ToList();
                var newMaterialcode = materialDetailList.Where(v => v.pallet_key == item).Select(v => v.new_material_code).Distinct().ToList();




                if (oldMaterialcode.Count != 1 || newMaterialcode.Count != 1)
                {
                    throw new Exception("托盘" + item + "的新旧物料存在多个,不统一");
                }
            }


            accessor.InTransaction(() =>
            {

                foreach (var palletKey in palletKeyList)
                {
                    var materialDetailListONe = materialDetailList.Where(v => v.pallet_key == palletKey).ToList();
                    //一个托盘内只有一种物料编码
                    var oldMaterialcode = materialDetailListONe.Select(v => v.old_material_code).Distinct().ToList();
                    var newMaterialcode = materialDetailListONe.Select(v => v.new_material_code).Distinct().ToList();



                    // arr holds the serial keys recorded for this pallet; only those components
                    // get their old code back.
                    var arr = materialDetailListONe.Select(v => v.serial_key).ToList();

                    //主表状态修改
                    materialModel.Flag = 2;
                    var result = accessor.Update(materialModel);
                    if (result.NotEmpty())
                    {
                        throw new Exception(result);
                    }

                    //状态修改为2
                    foreach (var item in materialDetailListONe)
                    {
                        item.Flag = 2;
                    }
                    var returnOne = accessor.Update(materialDetailListONe);
                    if (!returnOne.Success)
                    {
                        throw new Exception(returnOne.Message);
                    }

                    //批量修改托盘内组件编码
                    var actionResult2 = accessor.updateSerialsBypallets(arr, oldMaterialcode[0]);
                    if (actionResult2.NotEmpty())
                    {
                        throw new Exception(actionResult2);
                    }
                }
                // One log entry naming the user is written after all pallets are handled, still
                // inside the transaction.
                Logger.Write("形态转换-产成品-回退", "WhDlivery/DelWHMaterialChange", "形态转换产成品回退", user.Name);

                return null;
            });

            // Failures leave by exception, so reaching this line means success and null is
            // returned.
            return null;
        }

        /// <summary>
        /// 模糊搜索查询形态转换产成品
        /// </summary>
        public List<WhMaterialChangeDetailLog> getWhMaterialChangeDetailLog()
        {

            // Returns every detail log row the accessor's Query yields, newest first by Created.
            var accessor = new WhDeliveryAccessor(Source, Lang);
            var data = new List<WhMaterialChangeDetailLog>();
            return accessor.Query<WhMaterialChangeDetailLog>().OrderByDescending(x => x.Created).ToList();
        }
        #endregion

        #region 撤销发货
        /// <summary>
        /// 撤销发货
        /// </summary>
        public int UndoDelivery(string identity)
        {
            // Reverses a confirmed delivery for one container, and only the DeliveryConfirmed
            // status is accepted. One transaction moves the container back to EntryConfirmed, sets
            // its combined pallets to status 4 and writes an undo log. Returns the number of
            // pallets reset.
            var container = Delivery.GetContainer(identity);
            if (!container)
            {
                throw new Exception("柜不存在。");
            }
            var status = (WhContainerStatus)container.Status;
            if (status != WhContainerStatus.DeliveryConfirmed)
            {
                throw new Exception("柜【" + container.Code + "】状态是【" + status.ToString() + "】，无法撤销。");
            }

            // Gathers the pallet keys of active combine rows whose active container is this one.
            // An empty result throws before any update.
            var sql = "select m.pallet_key from wh_combine m left join wh_container c on m.container_key = c._key and c._flag = 1 where m._flag = 1 and c._key = '" + container.Key + "'";
            var pallets = Source.Column(sql, true);
            if (pallets.IsEmpty())
            {
                throw new Exception("柜【" + container.Code + "】没有已拼柜托盘。");
            }
            SourceUtility.InTransaction(Source, () =>
            {
                //柜状态修改为已入库
                string containersql = $"update wh_container set status = {(long)WhContainerStatus.EntryConfirmed} where _flag = 1 and _key = '{container.Key}'";
                var containerr = Source.Execute(containersql);
                if (!containerr.Success)
                {
                    throw new SqlException(containerr);
                }
                // Zero affected rows means the container row was not updated, and throwing here
                // ends the transaction callback.
                if (containerr.Rows < 1)
                {
                    throw new SqlException("柜【" + container.Code + "】未能更新状态。");
                }

                //托盘状态修改未入库
                string palletsql = "update wh_pack_pallets set status = 4 where _flag = 1 and _key in ('" + pallets.Join("','") + "')";
                var palletr = Source.Execute(palletsql);
                if (!palletr.Success)
                {
                    throw new SqlException(palletr);
                }
                // The updated row count must equal the number of pallet keys found. For example, 8
                // keys but 7 updated rows throws.
                if (palletr.Rows != pallets.Length)
                {
                    throw new Exception(string.Format("柜【{0}】尝试删除【{1}】行，与查询【{2}】不符。", container.Code, palletr.Rows, pallets.Length));
                }
                //增加发货回退日志
                var log = new WhUndoDeliveryLog()
                {
                    container_key = container.Key,
                    container_nbr = container.Code,
                    bill_date = container.BillDate,
                    bill_code = container.BillCode
                };
                // The log copies the container's key, code, bill date and bill code. If Insert
                // reports an error, the undo fails.
                if (Dao.Insert(log, true).NotEmpty())
                {
                    throw new Exception("插入发货状态退回日志失败。");
                }

            });
            // This is the count of pallet keys from the query, which on success equals the number
            // of updated pallet rows.
            return pallets.Length;
        }
        #endregion

    }
}
