/*
 * Stores what the factory sync tool uploads into the aggregate database and reports how far each
 * upload has got. Records get their _key from an MD5 of natural identifiers (profile plus aiid,
 * pallet number, serial number and so on), so uploading the same item again updates its row
 * instead of adding one; the generic Save then chooses between Update and Insert. The Max queries
 * return watermarks the tool can resume from, and other positions are kept as Variable rows
 * through SetVariable. Write methods return an error message, null on success, while Max and
 * QueryBatchWorkorders throw SqlException.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesFactory
{

    /// <summary>聚合库（厂区的 PolyDB）的服务：保存同步工具上传的数据，查询同步的进度。</summary>
    public class Service
    {

        /// <summary>连接到聚合库。</summary>
        public Service(IDbClient source)
        {
            Source = source;
        }

        /// <summary>聚合库的连接。</summary>
        public IDbClient Source { get; private set; }

        /// <summary>聚合库的连接。</summary>
        public IDbClient Dao { get => Source; }

        /// <summary>在聚合库中查询。</summary>
        public IQuery Query(string sql) => Source.Query(sql);

        #region 公共

        /// <summary>以参数组成 in 列表，例如 (@v0, @v1)。</summary>
        static string In(IEnumerable<string> values, Dictionary<string, object> parameters)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                // Names continue from parameters.Count, so calls sharing one dictionary never
                // clash: values "a" and "b" added to an empty dictionary give (@v0, @v1), and a
                // later call adding "c" gives (@v2). An empty sequence gives "()", so callers
                // build a list only when there is at least one value.
                var name = "@v" + parameters.Count.ToString();
                parameters.Add(name, value);
                names.Add(name);
            }
            return "(" + string.Join(", ", names) + ")";
        }

        long Max(string sql, Dictionary<string, object> parameters = null)
        {
            using (var query = Source.Query(sql, parameters))
            {
                // Failure throws instead of returning a message like the save methods do; an empty
                // result reads as 0.
                if (!query.Success) throw new SqlException(query);
                return query.Rows < 1 ? 0L : query.Int64(0, 0);
            }
        }

        /// <summary>按主键保存：已有的记录更新，其它的记录插入。返回错误信息。</summary>
        string Save<T>(IEnumerable<T> records) where T : FactoryRecord
        {
            if (records == null) return "没有指定记录。";
            // Null entries are dropped, and an empty batch succeeds with null rather than sending
            // an empty in list.
            var array = records.Where(x => x != null).ToArray();
            if (array.Length < 1) return null;
            // The table comes from the TableAttribute of T, so Iv records go to "iv".
            var table = TableAttribute.Parse(typeof(T)).Name;
            var parameters = new Dictionary<string, object>();
            // One query finds which of the batch's keys already exist, rather than one lookup per
            // record.
            var keys = Source.Query($"select _key from {table} where _key in {In(array.Select(x => x.Key), parameters)}", parameters);
            if (!keys.Success) return keys.Message;
            var existed = new HashSet<string>();
            for (var i = 0; i < keys.Rows; i++) existed.Add(keys.Text(i, 0));
            keys.Dispose();
            foreach (var record in array)
            {
                // Every saved record is marked with flag 1, the value the read queries here filter
                // on with _flag = 1.
                record.Flag = 1;
                var error = existed.Contains(record.Key) ? Source.Update(record) : Source.Insert(record);
                // The loop stops at the first error, so later records in the batch are not
                // attempted.
                if (error.NotEmpty()) return error;
                // Recording the key after an insert sends a later record with the same key in this
                // batch through Update instead of a second Insert.
                existed.Add(record.Key);
            }
            return null;
        }

        #endregion

        #region 变量

        /// <summary>列出所有变量。</summary>
        public Variable[] ListVariable()
        {
            return Source.List<Variable>(1);
        }

        /// <summary>获取变量的值，不存在时返回 NULL。</summary>
        public string GetVariable(string name)
        {
            var record = Source.Get<Variable>(name, 1);
            // A missing row gives null, not an empty string.
            return record == null ? null : record.Value;
        }

        /// <summary>设置变量的值。返回错误信息。</summary>
        public string SetVariable(string name, string value)
        {
            if (name.IsEmpty()) return "没有指定变量名称。";
            // Key and Name are both the variable name, so setting an existing name updates its row
            // through Save.
            return Save(new Variable[] { new Variable { Key = name, Name = name, Value = value } });
        }

        #endregion

        #region IV

        /// <summary>厂区已保存的 IV 测试的最大 aiid。</summary>
        public long GetMaxIvAiid(string profile)
        {
            // Scoped to the profile, matching the profile|aiid keys that SetKey builds.
            return Max("select max(aiid) from iv where _profile = @profile", new Dictionary<string, object> { { "@profile", profile } });
        }

        /// <summary>保存厂区的 IV 测试。返回错误信息。</summary>
        public string SaveIv(Iv[] ivs, string profile)
        {
            if (ivs == null) return "没有指定 IV 记录。";
            // Keys must be set before Save, which matches existing rows by key.
            foreach (var iv in ivs) SetKey(iv, profile, iv.aiid);
            return Save(ivs);
        }

        /// <summary>厂区已保存的 IV 测试历史的最大 aiid。</summary>
        public long GetMaxIvHistAiid(string profile)
        {
            return Max("select max(aiid) from iv_hist where _profile = @profile", new Dictionary<string, object> { { "@profile", profile } });
        }

        /// <summary>保存厂区的 IV 测试历史。返回错误信息。</summary>
        public string SaveIvHist(IvHist[] ivs, string profile)
        {
            if (ivs == null) return "没有指定 IV 记录。";
            foreach (var iv in ivs) SetKey(iv, profile, iv.aiid);
            return Save(ivs);
        }

        /// <summary>记录的主键由厂区和它在 MES 中的 aiid 决定，重复上传时更新同一行。</summary>
        static void SetKey(FactoryRecord record, string profile, long aiid)
        {
            if (record == null) return;
            record.Profile = profile;
            // For profile "A" and aiid 42, the key is the MD5 of "A|42"; the separator keeps "A1"
            // with 2 apart from "A" with 12.
            record.Key = OneExtensions.MD5(profile + "|" + aiid.ToString());
        }

        #endregion

        #region 托盘

        /// <summary>已保存的托盘的最大完成时间。</summary>
        public long GetMaxPackPalletTime()
        {
            // Unlike the IV watermarks, this maximum covers all profiles.
            return Max("select max(end_stamp) from pallet");
        }

        /// <summary>保存托盘，并记下入库、出库日志同步到的位置。返回错误信息。</summary>
        public string SavePallet(PalletSync pallet)
        {
            if (pallet == null) return "没有指定托盘。";
            // Pallets are saved first; if that fails, the stock-in and stock-out positions are not
            // advanced.
            if (pallet.Pallets != null)
            {
                foreach (var record in pallet.Pallets)
                {
                    // The key is the MD5 of the pallet number alone, so re-uploading a pallet
                    // updates its row whatever profile sent it.
                    if (record != null) record.Key = OneExtensions.MD5(record.pallet_nbr);
                }
                var error = Save(pallet.Pallets);
                if (error.NotEmpty()) return error;
            }
            // A position of 0 or less leaves the stored variable as it is.
            if (pallet.SyncPalletStockInLastID > 0)
            {
                var error = SetVariable(nameof(PalletSync.SyncPalletStockInLastID), pallet.SyncPalletStockInLastID.ToString());
                if (error.NotEmpty()) return error;
            }
            if (pallet.SyncPalletStockOutLastID > 0)
            {
                var error = SetVariable(nameof(PalletSync.SyncPalletStockOutLastID), pallet.SyncPalletStockOutLastID.ToString());
                if (error.NotEmpty()) return error;
            }
            return null;
        }

        /// <summary>删除 MES 中已删除的托盘，清除组件的托盘号，并记下最后的删除时间。返回错误信息。</summary>
        public string DealDeletePallets(DeletePallet pallet)
        {
            if (pallet == null || pallet.Pallets.IsEmpty()) return "没有指定托盘。";

            // 托盘号列表形如 ('P1', 'P2')，其中的单引号已转义。
            var text = pallet.Pallets.Trim().TrimStart('(').TrimEnd(')').Trim();
            // Fewer than two characters cannot hold the opening and closing quotes that the
            // Substring strips.
            if (text.Length < 2) return "托盘号列表无效。";
            // For "('P1', 'P2')", the trims leave "'P1', 'P2'", the Substring drops the outer
            // quotes to give "P1', 'P2", and the split yields P1 and P2; doubled quotes inside a
            // number are then turned back into one.
            var pallets = text.Substring(1, text.Length - 2).Split(new string[] { "', '", "','" }, StringSplitOptions.None).Select(x => x.Replace("''", "'")).ToArray();

            var parameters = new Dictionary<string, object>();
            // The same parameters serve both statements, so the deleted pallets and the cleared
            // serials come from one list.
            var where = In(pallets, parameters);
            var delete = Source.Execute("delete from pallet where pallet_nbr in " + where, parameters);
            if (!delete.Success) return delete.Message;
            var clear = Source.Execute("update serial set pallet_nbr = null where pallet_nbr in " + where, parameters);
            if (!clear.Success) return clear.Message;
            // The deletion time is recorded only after both statements succeed.
            return SetVariable(nameof(Variables.UpdatedDeleted), pallet.LastPalletEndTime.ToString());
        }

        #endregion

        #region 组件

        /// <summary>已保存的组件的最大过站 aiid。</summary>
        public long GetMaxSerialTrace()
        {
            // Like the pallet watermark, this maximum covers all profiles.
            return Max("select max(serial_trace) from serial");
        }

        /// <summary>按组件编号保存组件，并记下包装托盘同步到的时间。返回错误信息。</summary>
        public string DealSerial(SerialSync serial)
        {
            if (serial == null || serial.serials == null) return "没有指定组件。";
            foreach (var record in serial.serials)
            {
                // Serials are keyed by serial number alone.
                if (record != null) record.Key = OneExtensions.MD5(record.serial_nbr);
            }
            var error = Save(serial.serials);
            if (error.NotEmpty()) return error;
            // The pallet time is stored only when positive, and only after the serials are saved.
            if (serial.LastPalletEndTime > 0) return SetVariable(nameof(Variables.LastPalletEndTime), serial.LastPalletEndTime.ToString());
            return null;
        }

        #endregion

        #region 托盘报检

        /// <summary>已保存的报检单的最大创建时间。</summary>
        public long GetMaxPalletCheckTime()
        {
            return Max("select max(create_time) from pallet_check");
        }

        /// <summary>保存报检单和它们的托盘。返回错误信息。</summary>
        public string SaveCheckPallet(PackCheckRequest request)
        {
            if (request == null) return "没有指定报检单。";
            if (request.checks != null)
            {
                foreach (var check in request.checks)
                {
                    // Checks are keyed by check number and details by check number plus pallet, so
                    // one pallet can appear under several checks.
                    if (check != null) check.Key = OneExtensions.MD5(check.check_nbr);
                }
            }
            // A null checks list returns Save's "no records" message, and details are saved only
            // after the checks succeed.
            var error = Save(request.checks);
            if (error.NotEmpty()) return error;
            if (request.details != null)
            {
                foreach (var detail in request.details)
                {
                    if (detail != null) detail.Key = OneExtensions.MD5(detail.check_nbr + "|" + detail.pack_pallet);
                }
            }
            return Save(request.details);
        }

        /// <summary>厂区在上次同步（变量 SyncCheckPalletTime）之后审核的报检单和它们的托盘。</summary>
        public PackCheckRequest NewHandles(string profile)
        {
            // The variable is only read here; nothing in this method advances it.
            var last = GetVariable("SyncCheckPalletTime").Int64();
            var parameters = new Dictionary<string, object> { { "@profile", profile }, { "@last", last } };
            // Only audited checks count: audit_status must be non-empty and audit_time later than
            // the last sync, in audit order.
            var checks = Source.Query<PalletCheck>("select * from pallet_check where _flag = 1 and _profile = @profile and audit_time > @last and audit_status is not null and audit_status <> '' order by audit_time", parameters);
            var request = new PackCheckRequest();
            request.checks.AddRange(checks);
            // Details are loaded only when there are checks, which keeps the in list from being
            // empty.
            if (checks.Length > 0)
            {
                var keys = new Dictionary<string, object>();
                var where = In(checks.Select(x => x.check_nbr), keys);
                request.details.AddRange(Source.Query<PalletCheckDetail>("select * from pallet_check_pallet where _flag = 1 and check_nbr in " + where, keys));
            }
            return request;
        }

        #endregion

        #region 账号

        /// <summary>按厂区和用户名保存 MES 账号。返回错误信息。</summary>
        public string SaveAccount(Account[] accounts)
        {
            if (accounts == null) return "没有指定账号。";
            foreach (var account in accounts)
            {
                // The user name is lower-cased, so names that differ only in case map to the same
                // row within a profile.
                if (account != null) account.Key = OneExtensions.MD5(account.Profile + "|" + account.UserName.Lower());
            }
            return Save(accounts);
        }

        #endregion

        #region MBOM

        /// <summary>列出所有 MBOM 记录。</summary>
        public MBom[] ListMBom()
        {
            return Source.List<MBom>(1);
        }

        /// <summary>列出工单的 MBOM 记录。</summary>
        public MBom[] GetMBom(string workorder)
        {
            return Source.Query<MBom>("select * from mbom where _flag = 1 and wo_code = @workorder", new Dictionary<string, object> { { "@workorder", workorder } });
        }

        /// <summary>按主键保存 MBOM 记录。返回错误信息。</summary>
        public string Save(MBom[] records)
        {
            // The explicit type argument calls the generic Save; a plain Save(records) would pick
            // this overload again and recurse.
            return Save<MBom>(records);
        }

        /// <summary>删除 MBOM 记录。返回错误信息。</summary>
        public string Delete(string key)
        {
            // Deletes the row outright rather than clearing its flag.
            var execute = Source.Execute("delete from mbom where _key = @key", new Dictionary<string, object> { { "@key", key } });
            return execute.Success ? null : execute.Message;
        }

        #endregion

        #region 设备状态

        /// <summary>未结束（_end 为 0）的设备状态的主键。</summary>
        public string[] DeviceStatusInProgress()
        {
            return Source.Column("select _key from device_status where _end = 0");
        }

        /// <summary>创建时间最大的设备状态。</summary>
        public DeviceStatus[] MaxDeviceStatus()
        {
            // Every row sharing the latest _created is returned, so the array can hold several
            // records or none.
            return Source.Query<DeviceStatus>("select * from device_status where _created = (select max(_created) from device_status)");
        }

        #endregion

        #region EL

        /// <summary>厂区 aiid 最大的 EL 记录，没有时返回 NULL。</summary>
        public El MaxEl(string profile)
        {
            // Rows of other profiles are ignored; FirstOrDefault gives null when the profile has
            // no EL records.
            var records = Source.Query<El>("select top 1 * from el where _profile = @profile order by aiid desc", new Dictionary<string, object> { { "@profile", profile } });
            return records.FirstOrDefault();
        }

        /// <summary>保存 EL 记录，图像为待上传。返回错误信息。</summary>
        public string InsertEl(El[] records)
        {
            if (records == null) return "没有指定 EL 记录。";
            foreach (var record in records)
            {
                // SetKey uses each record's own Profile, unlike SaveIv, which applies one profile
                // to all; null records are skipped here and dropped later in Save.
                SetKey(record, record?.Profile, record?.aiid ?? 0);
                // Status 0 becomes 1, marking the image as waiting for upload; other statuses are
                // kept.
                if (record != null && record.el_img_status == 0) record.el_img_status = 1;
            }
            return Save(records);
        }

        /// <summary>厂区图像待上传的 EL 记录。</summary>
        public El[] ElImgStatus1(string profile, int limit)
        {
            // limit is an int, so it puts only a number into the SQL; records come oldest aiid
            // first.
            return Source.Query<El>($"select top {limit} * from el where _flag = 1 and _profile = @profile and el_img_status = 1 order by aiid", new Dictionary<string, object> { { "@profile", profile } });
        }

        /// <summary>设置 EL 图像的状态和地址。返回错误信息。</summary>
        public string SetElImg(string profile, long aiid, int status, string urlpath = null)
        {
            var parameters = new Dictionary<string, object> { { "@profile", profile }, { "@aiid", aiid }, { "@status", status }, { "@urlpath", urlpath } };
            // Matches by profile and aiid rather than _key; leaving urlpath out writes NULL into
            // el_urlpath.
            var execute = Source.Execute("update el set el_img_status = @status, el_urlpath = @urlpath where _profile = @profile and aiid = @aiid", parameters);
            return execute.Success ? null : execute.Message;
        }

        #endregion

        #region 母批

        /// <summary>以 MES 中的母批替换工单在聚合库中的母批。返回错误信息。</summary>
        public string SaveBatch(string profile, string workorder, Batch[] batches)
        {
            if (workorder.IsEmpty()) return "没有指定工单。";
            // Every batch of the workorder in this profile is deleted before the new ones are
            // saved, so a null array leaves the workorder with no batches.
            var delete = Source.Execute("delete from batch where _profile = @profile and workorder = @workorder", new Dictionary<string, object> { { "@profile", profile }, { "@workorder", workorder } });
            if (!delete.Success) return delete.Message;
            if (batches == null) return null;
            // Keys use the batch Id in place of an aiid.
            foreach (var batch in batches) SetKey(batch, profile, batch?.Id ?? 0);
            return Save(batches);
        }

        /// <summary>厂区的母批所属的工单。</summary>
        public string[] QueryBatchWorkorders(string profile)
        {
            using (var query = Source.Query("select distinct workorder from batch where _flag = 1 and _profile = @profile", new Dictionary<string, object> { { "@profile", profile } }))
            {
                // Failure throws SqlException rather than returning a message.
                if (!query.Success) throw new SqlException(query);
                var workorders = new string[query.Rows];
                for (var i = 0; i < workorders.Length; i++) workorders[i] = query.Text(i, 0);
                return workorders;
            }
        }

        #endregion

        #region 班次、不良

        /// <summary>按厂区和班次类型保存班次。返回错误信息。</summary>
        public string SaveShift(string profile, Shift[] shifts)
        {
            return Save(profile, shifts, x => x.ShiftType);
        }

        /// <summary>按厂区和大类 ID 保存不良大类。返回错误信息。</summary>
        public string SaveDefectGroup(string profile, DefectGroup[] groups)
        {
            return Save(profile, groups, x => x.GroupId.ToString());
        }

        /// <summary>按厂区和小类 ID 保存不良小类。返回错误信息。</summary>
        public string SaveDefectType(string profile, DefectType[] types)
        {
            return Save(profile, types, x => x.TypeId.ToString());
        }

        /// <summary>按厂区和工序保存不良站点。返回错误信息。</summary>
        public string SaveDefectProcess(string profile, DefectProcess[] processes)
        {
            return Save(profile, processes, x => x.ProcessCode);
        }

        /// <summary>
        /// Shared by the shift and defect savers. Each record takes the given profile, overwriting
        /// its own, and a key from the profile plus the code: for profile "A" and group ID 7, that
        /// is the MD5 of "A|7". Null records are skipped here and later dropped by Save.
        /// </summary>
        string Save<T>(string profile, T[] records, Func<T, string> code) where T : FactoryRecord
        {
            if (records == null) return "没有指定记录。";
            foreach (var record in records)
            {
                if (record == null) continue;
                record.Profile = profile;
                record.Key = OneExtensions.MD5(profile + "|" + code(record));
            }
            return Save(records);
        }

        #endregion

    }

}
