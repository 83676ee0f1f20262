/*
 * Manages which pallets sit in which shipping containers of the warehouse delivery flow: pallets
 * are combined into and taken out of containers, containers are deleted, duplicate combine records
 * are cleared, and related records are attached to loaded containers for display. A WhCombine row
 * links one pallet to one container, and the pallet's combine_key and status are kept in step with
 * that row inside one Dao transaction. The write methods return an error message, with null or an
 * empty string meaning success; DeleteDuplicatedCombine instead returns a count and throws.
 * Combine and both uncombine methods queue a "PalletContainerUpdate" task for the production
 * system only after their transaction returned no error.
 */
using Apewer;
using One.MesGroup.Account;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.WhDelivery
{
    /// <summary>
    /// 发货服务。
    /// </summary>
    public partial class WhDeliveryService : WhService
	{
        /// <summary>
        /// Deletes a shipped container and undoes what shipping it recorded: its combine rows, the
        /// pallets' link and status, the batch's shipped pallet count, the batch detail rows and a
        /// finished order status. Every failed step throws, so the steps after it are skipped and
        /// the exception leaves the transaction callback.
        /// </summary>
        public string DelContainerDelivered(string key, string creatorid)
        {
            // The accessor is built from this service's Source and Lang and runs the raw SQL
            // queries below.
            WhDeliveryAccessor helper = new WhDeliveryAccessor(Source, Lang);
            WhContainer container = Dao.Get<WhContainer>(key, 1);
            // A missing container returns the localized message before anything is changed.
            if (!container)
            {
                return OneLanguageExtensions.First(this.Lang, 320343, "柜不存在。");
            }

            Dao.InTransaction(() =>
            {
                // The container row is deleted first; an error message from Delete becomes an
                // exception so no later step runs.
                string ret = Dao.Delete<WhContainer>(key);
                if (ret.NotEmpty())
                {
                    throw new Exception(ret);
                }

                // Only active combine rows (_flag = 1) of this container are loaded, with the key
                // placed in the SQL text and each single quote doubled. Setting Flag to 2 marks
                // them removed instead of deleting the rows.
                List<WhCombine> cList = helper.Query<WhCombine>("select * from wh_combine where _flag = 1 and container_key = '" + (key ?? "").Replace("'", "''") + "'").ToList();
                foreach (WhCombine c in cList)
                    c.Flag = 2;
                Apewer.Source.Execute opRet = Dao.Update<WhCombine>(cList);
                if (!opRet.Success)
                {
                    throw new Exception(opRet.Message);
                }

                List<string> ckeycList = cList.Select(v => v.Key).ToList();
                // The pallets to release are found through the keys of those combine rows.
                // Example: combines c1 and c2 give the clause combine_key in ('c1','c2').
                List<WhPackPallets> palltList = helper.Query<WhPackPallets>("select * from wh_pack_pallets where _flag = 1 and combine_key in ('" + string.Join("','", ckeycList.Select(v => (v ?? "").Replace("'", "''"))) + "')").ToList();
                // The pallet keys are taken here and later select the batch detail rows of exactly
                // these pallets.
                List<string> pkeyList = palltList.Select(v => v.Key).ToList();
                foreach (WhPackPallets p in palltList)
                {
                    // Status 2 is written and combine_key cleared, so the pallet no longer points
                    // at a combine row that was just marked removed.
                    p.status = 2;
                    p.combine_key = null;
                }
                opRet = Dao.Update<WhPackPallets>(palltList);
                if (!opRet.Success)
                {
                    throw new Exception(opRet.Message);
                }
                // 删柜后 批次信息回滚
                WhDeliveryBatch batch = Dao.Get<WhDeliveryBatch>(container.BatchKey, 1);
                // The batch is found through the container's BatchKey. Its status goes back to 1,
                // and fpqty drops by the total pallet_qty of the released pallets: fpqty 10 with
                // three pallets of pallet_qty 1, 1 and 2 becomes 6.
                batch.status = 1;
                batch.fpqty -= palltList.Sum(x => x.pallet_qty);
                ret = Dao.Update<WhDeliveryBatch>(batch);
                if (ret.NotEmpty())
                {
                    throw new Exception(ret);
                }
                // 已发货批次详情删除 
                List<WhDeliveryBatchDetail> batchDetailList = Dao.Query<WhDeliveryBatchDetail>("select * from wh_delivery_batch_detail where _flag = 1 and batch_key = '" + (container.BatchKey ?? "").Replace("'", "''") + "' and pallet_key in ('" + string.Join("','", pkeyList.Select(v => (v ?? "").Replace("'", "''"))) + "')").ToList();
                // Only detail rows of this batch that belong to the released pallets get Flag 2;
                // detail rows of other pallets in the same batch stay active.
                foreach (WhDeliveryBatchDetail d in batchDetailList)
                    d.Flag = 2;
                opRet = Dao.Update<WhDeliveryBatchDetail>(batchDetailList);
                if (!opRet.Success)
                {
                    throw new Exception(opRet.Message);
                }
                // 5.删除柜后 订单状态回滚
                WhDeliveryOrder order = Dao.Get<WhDeliveryOrder>(batch.ord_key, 1);
                // The order is read through the batch's ord_key and moves back to status 1 only
                // when it is at status 9; any other status is left as it is.
                if (order && order.status == 9)
                {
                    order.status = 1;
                    ret = Dao.Update<WhDeliveryOrder>(order);
                    if (ret.NotEmpty())
                    {
                        throw new Exception(ret);
                    }
                }
                return null;
            });
            // The log entry is written after the transaction callback has returned, so a step that
            // threw never reaches it.
            Log("container", "成品已发货柜删除", container.Code, container.Key, 0, "DelContainerDelivered", creatorid);
            return null;
        }

        /// <summary>
        /// 删除柜。
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DeleteContainer(string key, string creatorid)
        {
            // Deletes an empty container. One with active combine rows is refused with a message
            // giving their count, e.g. three pallets give "柜中有 3 托盘，不可删除。", so the pallets have to
            // be uncombined first. The log entry is written only when Delete returned no error,
            // and Delete's text is what the method returns.
            WhContainer container = Dao.Get<WhContainer>(key, 1);
            if (!container)
            {
                return "柜不存在。";
            }
            WhCombine[] combines = Dao.ListCombine(container.Key, true);
            if (combines.NotEmpty())
            {
                return $"柜中有 {combines.Length} 托盘，不可删除。";
            }
            string ret = Dao.Delete<WhContainer>(key);
            if (ret.IsEmpty())
            {
                Log("container", "柜删除", container.Code, container.Key, 0, "DeleteContainer", creatorid);
            }
            return ret;
        }

        /// <summary>
        /// The pallet argument is used only for its Key; the check itself is made by the data layer
        /// against the batch.
        /// </summary>
        public bool CheckPallet(WhPackPallets pallet, string batchKey)
        {
            return Dao.CheckPalletInBatch(batchKey, pallet.Key);
        }

        public WhPackPallets GetPalletFromSerial(string batchKey, string serial_nbr)
        {
            return Dao.GetPalletFromSerial(batchKey, serial_nbr);
        }

        /// <summary>
        /// Reports whether adding number modules would exceed the order's quantity. The batch gives
        /// the order, the order gives the total, and the accessor gives what was already delivered
        /// on that order. Example: total 100 and delivered 80: number 20 gives 100, not over, so
        /// false; number 21 gives 101, so true.
        /// </summary>
        public bool CheckDeliveryOrderIsFull(int number, string batchKey)
        {
            WhDeliveryBatch batch = Dao.Get<WhDeliveryBatch>(batchKey, 1);
            WhDeliveryOrder order = Dao.Get<WhDeliveryOrder>(batch.ord_key, 1);
            long totalQuantity = order.number;
            //累计已发数量
            WhDeliveryAccessor helper = new WhDeliveryAccessor(Source, Lang);
            long deliveried_number = helper.GetDeliveriedNumber(order.Key);
            return number + deliveried_number > totalQuantity ? true : false;
        }

		/// <summary>
		/// 拼柜。
		/// </summary>
		/// <param name="container">柜。</param>
		/// <param name="pallet">托盘。</param>
		/// <param name="userKey">操作人主键。</param>
		/// <returns></returns>
        public string Combine(WhContainer container, WhPackPallets pallet, string userKey)
        {
            // Puts one pallet into a container after checking both records, the container status
            // and the pallet's grades; the records are used as the caller passed them, without
            // reloading.
            if (!container)
            {
                return "柜无效。";
            }
            if (!pallet)
            {
                return "托盘无效。";
            }
            WhContainerStatus containerStatusEnum = container.StatusEnum;
            // Only CLOSED, SHIPPED and DEL refuse a pallet; any other container status falls
            // through to the pallet checks.
            switch (containerStatusEnum)
            {
                case WhContainerStatus.CLOSED:
                    return "柜已满，不可继续拼柜。";
                case WhContainerStatus.SHIPPED:
                    // 柜已发货，不可拼柜
                    return "柜已发货，不可继续拼柜。";

                case WhContainerStatus.DEL:
                    return "退回柜，不可继续拼柜。";
            }

            PalletStatus palletStatusEnum = (PalletStatus)pallet.status;
            // Only an UNCOMBINED pallet can be combined, which also refuses a pallet already in a
            // container.
            if (palletStatusEnum != PalletStatus.UNCOMBINED)
            {
                return "托盘处于【" + palletStatusEnum.Desc() + "】状态，未分批，不可拼柜。";
            }
            // Each grade is checked only when the container has that grade set, so an empty
            // container grade accepts any pallet grade. The pallet value is compared as its
            // ToString text against the container's string.
            if (container.FinalGrade.NotEmpty() && container.FinalGrade != pallet.final_grade.ToString())
            {
                return string.Format("托盘最终等级【{0}】与柜【{1}】不符。", pallet.final_grade, container.FinalGrade);
            }
            if (container.PowerGrade.NotEmpty())
            {
                if (container.PowerGrade != pallet.power_grade.ToString())
                {
                    return string.Format("托盘功率等级【{0}】与柜【{1}】不符。", pallet.power_grade, container.PowerGrade);
                }
            }
            if (container.CurrentGrade.NotEmpty() && container.CurrentGrade != pallet.current_grade.ToString())
            {
                return string.Format("托盘电流等级【{0}】与柜【{1}】不符。", pallet.current_grade, container.CurrentGrade);
            }

            // The combine row is built before the transaction, so the same object and its Key
            // serve both the insert and SetPalletCombine.
            WhCombine combine = new WhCombine();
            combine.ContainerKey = container.Key;
            combine.PalletKey = pallet.Key;
            combine.UserKey = userKey;

            // The time is taken before the transaction and later becomes HandleTime in the
            // notification.
            DateTime now = DateTime.Now;
            // The three writes run in order inside one transaction callback; the first non-empty
            // error message is returned from the callback and becomes this method's result. The
            // pallet is linked to combine.Key only after the insert, so it points at the row just
            // written.
            string ret = Dao.InTransaction(() =>
            {
                string opRet;
                // insert wh_combine
                opRet = Dao.Insert<WhCombine>(combine, true);
                if (opRet.NotEmpty()) { return opRet; }
                // update pallet.combine_key
                opRet = Dao.SetPalletCombine(pallet.Key, combine.Key);
                if (opRet.NotEmpty()) { return opRet; }
                // update pallet.status
                opRet = Dao.SetPalletStatus(pallet.Key, (long)PalletStatus.COMBINED);
                if (opRet.NotEmpty()) { return opRet; }

                // The log call follows all three writes inside the callback, so a pallet is logged
                // only when none of them returned an error.
                Log("pallet", "托盘拼柜", pallet.pallet_nbr, pallet.Key, 0, "Combine", userKey);
                return null;
            });
            // The production system is told of the new container with Status 4. This task is
            // queued only when the transaction succeeded.
            PalletContainInfo info = new PalletContainInfo()
            {
                PalletNbr = pallet.pallet_nbr,
                ContainerNo = container.Code,
                HandleTime = now.Stamp(),
                Status = 4
            };
            if (ret.IsEmpty())
            WhTask.Add(Profile, "PalletContainerUpdate", Apewer.Json.SerializeObject(info), true);
            return ret;
        }

        public WhPackPallets[] ListCombinedPallets(string containerKey)
        {
            // Only active combine rows (the true argument) are used to look up the pallets.
            WhCombine[] combines = Dao.ListCombine(containerKey, true);
            return Dao.ListCombinedPallets(combines);
        }

        public List<ContainerMessage> ListContainerMessage(string containerKey)
        {
            List<ContainerMessage> list = Dao.ListConMessage(containerKey);
            if (list.Count != 0)
            {
                foreach (var o in list)
                {
                    // The creator name is looked up with one user query per message.
                    User user = Poly.Dao.Source.Get<User>(o.creator_key, 1);
                    o.creator_name = user.Name;
                }

            }

            return list;
        }

        public List<ContainerMessageLP> ListContainerMessageLP(string containerKey)
        {
            List<ContainerMessageLP> list = Dao.ListConMessageLP(containerKey);
            if (list.Count > 0)
            {
                // Pallet information is loaded once for the container and attached to the first
                // message only.
                List<PalletInfo> palletInfo = Dao.ListPalletInfoLP(containerKey);
                list.First().palletInfo = palletInfo;
            }
            return list;
        }


        public List<ContainerDetailMessage> ListContainerDetailMessage(string containerKey)
        {
            return Dao.ListDetailConMessage(containerKey);
        }

        public string BackContainer(string container_key)
        {
            return Dao.BackContainer(container_key);
        }

        public List<WhBackContainerLog> GetBackContainer()
        {
            return Dao.ListBackContainer();
        }

        /// <summary>
        /// 拆柜。
        /// </summary>
        /// <param name="container">托盘所在柜。</param>
        /// <param name="pallet">已在柜中的托盘。</param>
        /// <param name="userKey">操作人主键。</param>
        /// <returns>返回错误消息。若成功则返回空。(如果托盘是柜中最后一个, 更改托盘状态为已分批)</returns>
        public string UnCombine(WhContainer container, WhPackPallets pallet, string userKey)
        {
            // Takes one pallet out of a container. Unlike Combine, only a SHIPPED container
            // refuses; a CLOSED or DEL container is allowed and gets a new status below.
            if (!container)
            {
                return "柜无效。";
            }
            if (!pallet)
            {
                return "托盘无效。";
            }
            if (container.StatusEnum == WhContainerStatus.SHIPPED)
            {
                return "柜已发货，不可拆柜。";
            }
            PalletStatus palletStatusEnum = (PalletStatus)pallet.status;
            if (palletStatusEnum != PalletStatus.COMBINED)
            {
                return "托盘处于【" + palletStatusEnum.Desc() + "】状态。";
            }
            // Only the first active combine found for the pallet in this container is removed.
            WhCombine[] combines = Dao.QueryCombine(pallet.Key);
            // A pallet can have combine rows for several containers; only the first one for this
            // container is removed, and a pallet without one here is refused before any write.
            WhCombine combine = combines.FirstOrDefault(x => x.ContainerKey == container.Key);
            if (!combine)
            {
                return "托盘未在此柜中。";
            }

            // The combine row is marked with flag 2 and the operator, the pallet loses its combine
            // key and goes back to UNCOMBINED, all in one callback; the first error message stops
            // it and becomes the result.
            string ret = Dao.InTransaction(() =>
            {
                string opRet;
                // 2.拆掉箱柜, 更新箱柜信息wh_combine表的_flag = 2, confirm_user_key, confirm_time
                opRet = Dao.DeleteCombine(combine.Key, userKey, 2);
                if (opRet.NotEmpty()) { return opRet; }
                // 3.将托盘信息绑定的wh_container.uuid置为空
                opRet = Dao.SetPalletCombine(pallet.Key, null);
                if (opRet.NotEmpty()) { return opRet; }
                // 4.更新托盘状态为已分批状态
                opRet = Dao.SetPalletStatus(pallet.Key, (long)PalletStatus.UNCOMBINED);
                if (opRet.NotEmpty()) { return opRet; }
                Log("pallet", "托盘拆柜", pallet.pallet_nbr, pallet.Key, 0, "UnCombine", userKey);

                // The status comes from the container object as passed in. Removing a pallet
                // reopens a CLOSED container as OPEN and turns a DEL container into RETURN; other
                // statuses stay unchanged.
                WhContainerStatus cStatus = container.StatusEnum;
                if (cStatus == WhContainerStatus.CLOSED)
                {
                    opRet = Dao.SetContainerStatus(container.Key, WhContainerStatus.OPEN);
                    if (opRet.NotEmpty()) { return opRet; }
                    Log("container", "柜设置状态", container.Code, container.Key, (long)WhContainerStatus.OPEN, "UnCombine", userKey);
                }

                if (cStatus == WhContainerStatus.DEL)
                {
                    opRet = Dao.SetContainerStatus(container.Key, WhContainerStatus.RETURN);
                    if (opRet.NotEmpty()) { return opRet; }
                    Log("container", "柜设置状态", container.Code, container.Key, (long)WhContainerStatus.RETURN, "UnCombine", userKey);
                }

                return null;
            });
            // Status 3 with an empty ContainerNo tells the production system the pallet left its
            // container. Like Combine, this is queued only when the transaction succeeded.
            PalletContainInfo info = new PalletContainInfo()
            {
                PalletNbr = pallet.pallet_nbr,
                ContainerNo = "",
                HandleTime = DateTime.Now.Stamp(),
                Status = 3
            };
            if (ret.IsEmpty())
            WhTask.Add(Profile, "PalletContainerUpdate", Apewer.Json.SerializeObject(info), true);
            return ret;
        }

        /// <summary>
        /// 批量拆柜。
        /// </summary>
        /// <param name="container"></param>
        /// <param name="userKey"></param>
        /// <returns></returns>
        public string BatchUnCombine(WhContainer container, WhPackPallets[] pallets, string userKey)
        {
            // Takes several pallets out of one container in a single transaction. All pallets are
            // validated first, so one wrong pallet ends the call with its message before any
            // write.
            if (!container)
            {
                return "柜无效。";
            }
            if (pallets.IsEmpty())
            {
                return "未指定托盘。";
            }
            if (container.StatusEnum == WhContainerStatus.SHIPPED)
            {
                return "柜已发货，不可拆柜。";
            }
            List<WhCombine> combineList = new List<WhCombine>();
            List<WhPackPallets> palletList = new List<WhPackPallets>();
            foreach (var pallet in pallets)
            {
                // Null entries are skipped. If every entry is null, both lists stay empty and the
                // transaction only applies the container status change.
                if (!pallet)
                {
                    continue;
                }
                PalletStatus palletStatusEnum = (PalletStatus)pallet.status;
                if (palletStatusEnum != PalletStatus.COMBINED)
                {
                    return $"托盘【{pallet.pallet_nbr}】处于【{palletStatusEnum.Desc()}】状态，无法删除。";
                }
                WhCombine[] combines = Dao.QueryCombine(pallet.Key);
                WhCombine combine = combines.FirstOrDefault(x => x.ContainerKey == container.Key);
                if (!combine)
                {
                    return $"托盘【{pallet.pallet_nbr}】未在此柜中。";
                }
                // combineList and palletList are filled together, so index i in the transaction
                // loop pairs each pallet with its own combine row.
                combineList.Add(combine);
                palletList.Add(pallet);
            }
            string ret = Dao.InTransaction(() =>
            {
                // Each pallet gets the same three writes as in UnCombine; an error on any pallet
                // returns its message and stops the remaining pallets.
                for (int i = 0; i < palletList.Count; i++)
                {
                    WhPackPallets pallet = palletList[i];
                    WhCombine combine = combineList[i];

                    // 2.拆掉箱柜, 更新箱柜信息wh_combine表的_flag = 2, confirm_user_key, confirm_time
                    string opRet = Dao.DeleteCombine(combine.Key, userKey, 2);
                    if (opRet.NotEmpty()) { return opRet; }
                    // 3.将托盘信息绑定的wh_container.uuid置为空
                    opRet = Dao.SetPalletCombine(pallet.Key, null);
                    if (opRet.NotEmpty()) { return opRet; }
                    // 4.更新托盘状态为已分批状态
                    opRet = Dao.SetPalletStatus(pallet.Key, (long)PalletStatus.UNCOMBINED);
                    if (opRet.NotEmpty()) { return opRet; }
                    Log("pallet", "托盘拆柜", pallet.pallet_nbr, pallet.Key, 0, "BatchUnCombine", userKey);
                }

                // The container status changes once, after all pallets, with the same CLOSED to
                // OPEN and DEL to RETURN rule as UnCombine.
                if (container.StatusEnum == WhContainerStatus.CLOSED)
                {
                    string opRet = Dao.SetContainerStatus(container.Key, WhContainerStatus.OPEN);
                    if (opRet.NotEmpty()) { return opRet; }
                    Log("container", "柜设置状态", container.Code, container.Key, (long)WhContainerStatus.OPEN, "BatchUnCombine", userKey);
                }
                else if (container.StatusEnum == WhContainerStatus.DEL)
                {
                    string opRet = Dao.SetContainerStatus(container.Key, WhContainerStatus.RETURN);
                    if (opRet.NotEmpty()) { return opRet; }
                    Log("container", "柜设置状态", container.Code, container.Key, (long)WhContainerStatus.RETURN, "BatchUnCombine", userKey);
                }
                return null;
            });
            // As in UnCombine, the production system is notified only when the whole transaction
            // succeeded. It gets one task per pallet.
            if (ret.IsEmpty())
            {
                foreach (var pallet in palletList)
                {
                    // HandleTime is taken separately for each pallet, so the tasks may carry
                    // slightly different stamps.
                    PalletContainInfo info = new PalletContainInfo()
                    {
                        PalletNbr = pallet.pallet_nbr,
                        ContainerNo = "",
                        HandleTime = DateTime.Now.Stamp(),
                        Status = 3
                    };
                    WhTask.Add(Profile, "PalletContainerUpdate", Apewer.Json.SerializeObject(info), true);
                }
            }
            return ret;
        }

        /// <summary>
        /// 查询重复拼柜。
        /// </summary>
        /// <returns></returns>
        public DuplicatedCombine[] QueryDuplicatedCombine(long flag = 1)
        {
            // Returns each duplicated container and pallet pair with its combine records attached,
            // using one query for the pairs and then one query per pair, with the same flag for
            // both.
            DuplicatedCombine[] array = Dao.QueryDuplicatedCombine(flag);
            foreach (var item in array)
            {
                item.Records = Dao.QueryDuplicatedCombine(item.ContainerKey, item.PalletKey, flag);
            }
            return array;
        }

        /// <summary>
        /// 删除重复拼柜。
        /// </summary>
        /// <param name="duplicatedCombine">重复拼柜。</param>
        /// <returns></returns>
        /// <exception cref="SqlException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public int DeleteDuplicatedCombine(DuplicatedCombine duplicatedCombine, string userKey)
        {
            // Keeps the oldest active combine record of a pair, deletes the others and returns how
            // many were deleted.
            if (duplicatedCombine == null)
            {
                throw new ArgumentNullException(nameof(duplicatedCombine));
            }
            WhCombine[] array = duplicatedCombine.Records;
            // Records missing on the argument are loaded as active records (flag 1) and stored
            // back on it, so the caller sees the updated Flag values afterwards.
            if (array.IsEmpty())
            {
                array = Dao.QueryDuplicatedCombine(duplicatedCombine.ContainerKey, duplicatedCombine.PalletKey, 1);
                duplicatedCombine.Records = array;
            }
            // Records are ordered by Created so the first active record met is the oldest and is
            // the one kept. Example: records with Flag 1, 1, 2, 1 from oldest to newest keep the
            // first, delete the second and fourth, skip the third and return 2.
            array.Ascend((WhCombine x) => x.Created);
            int deleteCount = 0;
            bool first = false;
            foreach (var item in array)
            {
                if (item.Flag == 1)
                {
                    if (!first)
                    {
                        first = true;
                        continue;
                    }
                    // The deleted record's flag is set to the current stamp instead of 2, and the
                    // same stamp is written to the in-memory record.
                    long stamp = DateTime.Now.Stamp();
                    string ret = Dao.DeleteCombine(item.Key, userKey, stamp);
                    if (ret.IsEmpty())
                    {
                        item.Flag = stamp;
                        deleteCount++;
                    }
                    else
                    {
                        // Deletions made before this exception are not undone by this method, and
                        // no count is returned in this case.
                        throw new SqlException("Unable to delete the duplicated combine. [ key = " + item.Key + " ] " + ret, null);
                    }
                }
            }
            return deleteCount;
        }

        public string SetContainerTransport(string key, string value)
        {
            // Writes value into the transport_key column of the container with this key and
            // returns the data layer's error message.
            return Dao.SetColumn<WhContainer>("transport_key", key, value);
        }

        public void AppendTransport(WhContainer container)
        {
            // Loads the transport named by each container's TransportKey and stores it on the
            // container; the single-container overloads wrap the container in an array.
            Append<WhContainer, WhTransport>(new WhContainer[] { container }, c => c.TransportKey, (c,t) => c.Transport = t);
        }

        public void AppendTransport(WhContainer[] containers)
        {
            Append<WhContainer, WhTransport>(containers, c => c.TransportKey, (c, t) => c.Transport = t);
        }

        public void AppendBatch(WhContainer container)
        {
            Append<WhContainer, WhDeliveryBatch>(new WhContainer[] { container }, c => c.BatchKey, (c, b) => c.Batch = b);
        }

        public void AppendBatch(WhContainer[] containers)
        {
            Append<WhContainer, WhDeliveryBatch>(containers, c => c.BatchKey, (c, b) => c.Batch = b);
        }

        public void AppendOrder(WhContainer container)
        {
            // AppendBatch has to run first: the order key is read from the attached Batch, and a
            // container without one yields a null key.
            Append<WhContainer, WhDeliveryOrder>(new WhContainer[] { container }, c => c.Batch?.ord_key, (c, o) => c.Order = o);
        }

        public void AppendOrder(WhContainer[] containers)
        {
            Append<WhContainer, WhDeliveryOrder>(containers, c => c.Batch?.ord_key, (c, o) => c.Order = o);
        }

        public void AppendCreator(WhContainer container)
        {
            AppendCreator(new WhContainer[] { container });
        }

        /// <summary>
        /// Attaches each container's creator user with one bulk lookup over the distinct creator
        /// keys.
        /// </summary>
        public void AppendCreator(WhContainer[] containers)
        {
            if (containers == null)
            {
                throw new ArgumentNullException(nameof(containers));
            }
            containers.ToDictionary(x => x.Key);
            string[] keys = Apewer.TextUtility.Distinct(containers.Select(x => x.CreatorKey));
            // With no creator keys there is nothing to look up, so no container is changed.
            if (keys.Length < 1)
            {
                return;
            }
            Dictionary<string, User> dict = Poly.Dao.Source.Get<User>(keys, 1).ToDictionary(x => x.Key);
            foreach (WhContainer container in containers)
            {
                string uuid = container.CreatorKey;
                // A container with an empty creator key, or one not found among the users, keeps
                // its current Creator.
                if (!uuid.IsEmpty() && dict.TryGetValue(uuid, out User user))
                {
                    container.Creator = user;
                }
            }
        }

        public void AppendModulesCount(WhContainer container)
        {
            AppendModulesCount(new WhContainer[] { container });
        }

        public void AppendModulesCount(WhContainer[] containers)
        {
            if (containers == null)
            {
                throw new ArgumentNullException(nameof(containers));
            }
            string[] keys = Apewer.TextUtility.Distinct(containers.Select(x => x.Key)).ToArray();
            // One counting query covers all containers; a container missing from the result keeps
            // its current ModulesCount.
            Dictionary<string, long> dict = Dao.CountModulesByContainer(keys);
            foreach (WhContainer container in containers)
            {
                if (dict.TryGetValue(container.Key, out long quantity))
                {
                    container.ModulesCount = quantity;
                }
            }
        }

        public void AppendStockName(WhContainer container)
        {
            AppendStockName(new WhContainer[] { container });
        }

        public void AppendStockName(WhContainer[] containers)
        {
            if (containers == null)
            {
                throw new ArgumentNullException(nameof(containers));
            }
            string[] keys = Apewer.TextUtility.Distinct(containers.Select(x => x.Key)).ToArray();
            // One query covers all containers; a container missing from the result keeps its
            // current StockName.
            Dictionary<string, string> dict = Dao.StockNameByContainer(keys);
            foreach (WhContainer container in containers)
            {
                if (dict.TryGetValue(container.Key, out string name))
                {
                    container.StockName = name;
                }
            }
        }

        public void AppendFinalGrade(WhContainer container)
        {
            AppendFinalGrade(new WhContainer[] { container });
        }

        public void AppendFinalGrade(WhContainer[] containers)
        {
            if (containers == null)
            {
                throw new ArgumentNullException(nameof(containers));
            }
            string[] keys = Apewer.TextUtility.Distinct(containers.Select(x => x.Key)).ToArray();
            // The grade from the data layer goes to SerialFinalGrade, apart from the container's
            // own FinalGrade that Combine checks.
            Dictionary<string, string> dict = Dao.FinalGradeByContainer(keys);
            foreach (WhContainer container in containers)
            {
                if (dict.TryGetValue(container.Key, out string name))
                {
                    container.SerialFinalGrade = name;
                }
            }
        }

        /// <summary>
        /// Uploads the file first, then records an attachment row pointing at the returned URL
        /// under head type "wh_container" and the container key; a null user gives a null UserKey.
        /// </summary>
        public string SaveContainerAttachment(WhContainer container, string name, byte[] bytes, User user)
        {
            if (container == null)
            {
                return "柜记录无效。";
            }
            if (bytes.IsEmpty())
            {
                return "文件为空。";
            }
            string url = One.OneFiles.Upload(bytes, name, 600000);
            // An empty URL from the upload counts as failure and no row is written.
            if (url.IsEmpty())
            {
                return "保存失败。";
            }
            WhAttachment attachment = new WhAttachment();
            attachment.HeadType = "wh_container";
            attachment.HeadKey = container.Key;
            attachment.UserKey = user?.Key;
            attachment.FileName = name;
            attachment.UrlPath = url;

            string ret = Dao.Insert<WhAttachment>(attachment, true);
            // Logged only when the insert returned no error; the insert's message is the result.
            if (ret.IsEmpty())
                Log("container", "柜附件保存", container.Code, container.Key, 0, "SaveContainerAttachment", user?.Key);
            return ret;
        }

        /// <summary>
        /// Same flow as SaveContainerAttachment, with localized messages and head type
        /// "rm_material_batch", so ListMaterialAttachment finds these rows by the batch key.
        /// </summary>
        public string SaveMaterialBatchAttachment(RMaterialBatch number, string name, byte[] bytes, User user)
        {
            if (number == null)
            {
                return OneLanguageExtensions.First(this.Lang, 320941, "批次记录无效。");
            }
            if (bytes.IsEmpty())
            {
                return OneLanguageExtensions.First(this.Lang, 320942, "文件为空。");
            }
            string url = One.OneFiles.Upload(bytes, name, 600000);
            if (url.IsEmpty())
            {
                return OneLanguageExtensions.First(this.Lang, 320943, "保存失败。");
            }
            WhAttachment attachment = new WhAttachment();
            attachment.HeadType = "rm_material_batch";
            attachment.HeadKey = number.Key;
            attachment.UserKey = user?.Key;
            attachment.FileName = name;
            attachment.UrlPath = url;

            string ret = Dao.Insert<WhAttachment>(attachment, true);
            if (ret.IsEmpty())
                Log("MaterialBatch", "收货批次附件保存", "", number.Key, 0, "SaveMaterialBatchAttachment", user?.Key);
            return ret;
        }

        public WhAttachment[] ListContainerAttachment(WhContainer container)
        {
            // A null container gives an empty array without a query; rows are found by the head
            // type and key that SaveContainerAttachment writes.
            if (container == null)
            {
                return new WhAttachment[] { };
            }
            return Dao.ListAttachment("wh_container", container.Key);
        }

        public WhAttachment[] ListMaterialAttachment(RMaterialBatch material)
        {
            if (material == null)
            {
                return new WhAttachment[] { };
            }
            return Dao.ListAttachment("rm_material_batch", material.Key);
        }

        public List<WhOADeliveryInfo> GetWhOADeliveryList(string orderNo, string profile)
        {
            WhDeliveryAccessor helper = new WhDeliveryAccessor(Source, Lang);
            // Delegates to the accessor with an empty string as the third argument.
            return helper.GetWhOADeliveryInfoList(orderNo, profile, "");
        }

    }
}
