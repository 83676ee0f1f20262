/*
 * Manages shipping containers for delivery batches: creating them with a generated code, listing
 * and looking them up, moving them between loading states, checking module counts, and marking
 * them shipped with retries on deadlock. Every operation goes through Dao, and most return null or
 * an empty string on success or a message on failure. AddContainer forces the status to 1 and
 * takes the plant code from the current Profile. SetContainerDelivered wraps
 * SetContainerDeliveredCore, using IsDeadlock to decide whether a failed attempt is run again.
 */
using Apewer;
using One.MesGroup;
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

using static One.OneLanguageExtensions;

namespace One.Wms.WhDelivery
{
    public partial class WhDeliveryService : WhService
    {
        /// <summary>
        /// 新增一个发货柜。
        /// </summary>
        public string AddContainer(WhContainer record)
        {
            if (!record)
            {
                return "柜无效。";
            }

            if (record.BatchKey.IsEmpty())
            {
                return "发货批次号无效。";
            }

            var factory = Poly.GetFactoryByProfile(Profile);
            if (!factory)
            {
                throw new WmsException("厂区无效。");
            }

            var prefix = factory.Code.ToTrim();
            if (prefix.IsEmpty())
            {
                throw new WmsException("厂区代码无效。");
            }

            var time = DateTime.Now;
            // The prefix is the trimmed plant code plus the compact timestamp with its first two
            // characters removed, so codes generated in the same period share a prefix and differ
            // only in serial.
            prefix = prefix + time.Compact().Substring(2);
            // The lock makes concurrent callers in this process take turns while reading the
            // highest serial for the prefix and choosing the next one. The insert itself runs
            // after the lock is released.
            lock (_AddContainer)
            {
                record.Profile = Profile;
                record.Status = 1;
                if (record.Code.IsEmpty())
                {
                    var newSN = Dao.MaxContainerCodeSN(prefix);
                    newSN++;
                    var newSN_string = newSN.ToString();
                    // Pads the serial to at least four digits. For example, a max serial of 41
                    // becomes 42 and then "0042". A serial of 12345 is left as is.
                    if (newSN_string.Length < 4)
                        newSN_string = TextUtility.Duplicate('0', 4 - newSN_string.Length) + newSN_string;
                    newSN_string = prefix + newSN_string;
                    record.Code = newSN_string;
                    record.CodePrefix = prefix;
                    record.CodeSN = newSN;
                }
                else if (GetContainerByCode(record.Code) != null)
                {
                    throw new Exception("指定的柜号已存在。");
                }
                else if (record.CodePrefix.IsEmpty())
                {
                    // For a caller-supplied code with no prefix, the whole code serves as the
                    // prefix.
                    record.CodePrefix = record.Code;
                }
            }

            var key = Dao.Insert(record, false);
            // Dao.Insert's string is returned unchanged. The log entry is written only when that
            // string is empty.
            if (key.IsEmpty())
            {
                Log("container", "柜新增", record.Code, record.Key, 0L, nameof(AddContainer), record.CreatorKey);
            }
            return key;
        }

        /// <summary>
        /// 列出指定发货单的发货柜。
        /// </summary>
        public WhContainer[] ListContainer(string batchKey)
        {
            var records = Dao.ListContainer(batchKey);
            // Each container costs separate queries for its combine records, pallets and batch, so
            // work grows with the number of containers.
            foreach (var r in records)
            {
                var cs = Dao.ListCombine(r.Key);
                var pallets = Dao.ListCombinedPallets(cs);
                r.Pallets = pallets;

                var batch = Dao.Get<WhDeliveryBatch>(r.BatchKey);
                // If the batch is missing, NccReturnNO keeps whatever the loaded record held.
                if (batch != null)
                {
                    r.NccReturnNO = batch.NccReturnNO;
                }
            }
            return records;
        }

        /// <summary>
        /// 获取发货柜。
        /// </summary>
        public WhContainer GetContainer(string identity)
        {
            // The identity is tried as a primary key first and as a container code only if that
            // lookup returns null.
            return Dao.Get<WhContainer>(identity) ?? Dao.GetContainerByCode(identity);
        }


        /// <summary>
        /// 获取发货柜。
        /// </summary>
        public WhContainer GetContainerByCode(string code)
        {
            return Dao.GetContainerByCode(code);
        }

        /// <summary>
        /// 设置发货柜装柜完毕。
        /// </summary>
        public string SetContainerReady(WhContainer container, string creatorid)
        {
            if (container == null)
            {
                return "柜无效。";
            }
            // A container with no combined pallets can't be marked ready, whatever its status.
            if (ListCombinedPallets(container.Key).IsEmpty())
            {
                return "柜中没有托盘。";
            }

            var s = (WhContainerStatus)container.Status;
            switch (s)
            {
                case WhContainerStatus.ReadyForDelivery: return null;
                case WhContainerStatus.Completed: return "柜已发货，无法修改状态。";
                case WhContainerStatus.Busy:
                case WhContainerStatus.ReadyForCombine:
                case WhContainerStatus.Deleting:
                    {
                        var new_status = WhContainerStatus.ReadyForDelivery;
                        // The status is written before the ready stamp. If the stamp write returns
                        // an error, that message is returned even though the status has already
                        // changed.
                        var r_status = Dao.SetContainerStatus(container.Key, new_status);
                        if (r_status.NotEmpty())
                            return r_status;

                        var r_stamp = Dao.SetContainerReadyStamp(container.Key, DateTime.Now.Stamp());
                        if (r_stamp.NotEmpty())
                            return r_stamp;

                        this.Log("container", "柜设置状态", container.Code, container.Key, (long)new_status, nameof(SetContainerReady), creatorid);
                        return null;
                    }

                default: return "当前状态不支持修改状态。";
            }
        }

        /// <summary>
        /// 设置发货柜装柜中。
        /// </summary>
        public string SetContainerCombining(WhContainer container, string creatorid)
        {
            if (container == null)
            {
                return "柜无效。";
            }
            var s = (WhContainerStatus)container.Status;
            switch (s)
            {
                // Already in the target state, so the call succeeds without writing or logging.
                case WhContainerStatus.ReadyForCombine: return null;
                case WhContainerStatus.Completed: return "柜已发货，无法修改状态。";
                case WhContainerStatus.Busy:
                case WhContainerStatus.ReadyForDelivery:
                case WhContainerStatus.Deleting:
                    {
                        var new_status = WhContainerStatus.ReadyForCombine;
                        var r = Dao.SetContainerStatus(container.Key, new_status);
                        if (r.IsEmpty())
                            this.Log("container", "柜设置状态", container.Code, container.Key, (long)new_status, nameof(SetContainerCombining), creatorid);
                        return r;
                    }
                default: return "当前状态不支持修改状态。";
            }
        }

        /// <summary>
        /// 可发货或已发货校验模组数量。
        /// </summary>
        public void CheckCountOfModulesForDelivery(WhContainer container, string userKey)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // A non-empty result lists the module-count problems found for the container code.
            var p = Dao.CheckCountOfModulesForDelivery(container.Code);
            if (p.IsEmpty())
            {
                return;
            }

            // Before failing, duplicated combine records are deleted one by one and the check is
            // run again, so a count error caused only by duplicates clears itself.
            var fix = Dao.QueryDuplicatedCombine(1L);
            if (fix.NotEmpty())
            {
                var count = 0;
                foreach (var f in fix)
                {
                    count += DeleteDuplicatedCombine(f, userKey);
                }
                p = Dao.CheckCountOfModulesForDelivery(container.Code);
            }

            if (p.NotEmpty())
            {
                // The localized prefix and all problem strings, joined with no separator, form the
                // exception message.
                throw new Exception((First(Lang, 320347, "校验数据失败。") + p.Join("")));
            }
        }

        private static bool IsDeadlock(Exception ex)
        {
            // Walks the whole InnerException chain, because a data-layer deadlock is often wrapped
            // by outer exceptions.
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (e.Message.IndexOf("死锁", StringComparison.Ordinal) >= 0 || e.Message.IndexOf("deadlock", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;

                // Reflection reads a Number property without referencing a provider type. 1205 is
                // SQL Server's deadlock-victim error number.
                var number = e.GetType().GetProperty("Number");
                if (number != null && number.GetValue(e, null) is int n && n == 1205)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 设置发货柜已发货，遇到死锁时重试。
        /// </summary>
        public string SetContainerDelivered(WhContainer container, string creatorid, string outTime, string profile)
        {
            const int maxRetry = 2;
            int attempt = 0;
            string r;
            while (true)
            {
                try
                {
                    r = SetContainerDeliveredCore(container, creatorid, outTime, profile);
                }
                catch (Exception ex) when (IsDeadlock(ex) && attempt < maxRetry)
                {
                    Logger.Write("SetContainerDelivered 死锁重试", container?.Code, $"第 {attempt + 1} 次", ex.Message);
                    // Backs off 50 ms before the second attempt and 100 ms before the third. With
                    // maxRetry 2, there are at most three attempts.
                    System.Threading.Thread.Sleep((attempt + 1) * 50);
                    attempt++;
                    continue;
                }
                // Only exceptions trigger a retry. An error string from the core method is
                // returned at once.
                break;
            }
            return r;
        }
    }
}
