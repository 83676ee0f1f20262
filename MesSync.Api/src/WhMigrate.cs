/*
 * Serves migration of records into the warehouse tables. Most actions first resolve a table
 * structure from a model, type or table parameter through Model. They then run SQL or inserts
 * against that table inside Wh. List reads rows with _flag = 1, and the revoke actions move such
 * rows to _flag = 3; migrated rows are those with old_id > 0. Add accepts one JSON object, or an
 * array under "array" for which it tries a SqlClient bulk copy before row-by-row inserts. Other
 * actions read stock-type options from rm tables, track apply migration, revoke an apply's pallets
 * and list pallets for module sync.
 */
using Apewer;
using Apewer.Source;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesSync
{
    /// <summary>
    /// 从 Bmes 迁移数据的接口。
    /// </summary>
    [Api("WhMigrate")]
    public class WhMigrate : ControllerBase
    {
        #region Methods

        /// <summary>
        /// 执行一段操作，该操作需要持有数据模型。
        /// </summary>
        private string Model(Func<TableStructure, string> func)
        {
            // The name may arrive under any of three parameter names; lowering it makes the match
            // below case-insensitive.
            var model = Request.Parameter("model", "type", "table").Lower();
            if (model.IsEmpty()) { return "未指定数据模型。"; }

            // The wh and rm model catalogue is parsed on first use and kept in the static _wms_tss
            // for later requests.
            if (_wms_tss == null) { _wms_tss = OneRecord.EnumModels("wh", "rm").Select(x => TableStructure.Parse(x)).ToArray(); }
            // Either the model class name or the table name can match, and the first match wins;
            // e.g. "Foo" and "foo" resolve identically.
            var ts = _wms_tss.Where(x => x.Model.Name.Lower() == model || x.Table.Name.Lower() == model).FirstOrDefault();
            if (ts == null) { return "模型 " + model + " 不存在。"; }

            // func runs only after a structure was found, so callbacks never see a null ts.
            return func(ts);
        }

        /// <summary>
        /// 列出 Flag = 1 的记录。
        /// </summary>
        [Caption("列出 Flag = 1 的记录")]
        public string List()
        {
            return Model(ts =>
            {
                var sql = "select * from " + ts.Table.Name + " where _flag = 1";
                return Wh(wh =>
                {
                    using (var query = wh.Source.Query(sql))
                    {
                        // Rows are filled as the resolved model type and cast with as, so a model
                        // not derived from WhRecord yields null items.
                        var array = query.Fill(ts.Model).Select(x => x as WhRecord).ToArray();
                        return Response.Set(array);
                    }
                });
            });
        }

        /// <summary>
        /// 添加记录。
        /// </summary>
        [Caption("添加记录")]
        public string Add()
        {

            // The message names the rejected method.
            if (Request.Method != Apewer.Network.HttpMethod.POST)
            {
                return string.Format("不支持 {0} 方法。", Request.Method);
            }

            // Missing Data ends the request before the model is even resolved.
            if (!Request.Data) { return "Data 无效。"; }
            return Model(ts =>
            {
                // DataID 校正。
                var adjust = Request.Parameter("adjust").Boolean();

                // 获取记录模型，判断是单个记录还是记录数组。
                var array = Request.Data.GetProperty("array");
                // When the "array" property carries a Value, that Value is taken as the Json to
                // test with IsArray.
                if (array && array.Value != null) { array = array.Value as Json; }

                // 插入批量记录。
                if (array && array.IsArray)
                {
                    return Wh(wh =>
                    {
                        // 生成记录。
                        var items = array.GetItems();
                        // An array with no items ends with a message and inserts nothing.
                        if (items.Length < 1) { return "没有记录。"; }
                        var rl = new List<object>(items.Length);
                        foreach (var item in items)
                        {
                            // Null and non-object items are skipped silently, so [ {..}, 5, {..} ]
                            // yields two records.
                            if (!item) { continue; }
                            if (!item.IsObject) { continue; }
                            // Each item is mapped onto a new instance of the resolved model type.
                            var record = Json.Object(ts.Model, item);
                            rl.Add(record);
                        }

                        // 尝试 BULK INSERT。
                        try
                        {
                            // Bulk copy is tried only for SqlClient sources; an exception is
                            // logged with the model name, and control falls through to the
                            // per-record inserts.
                            if (wh.Source is SqlClient)
                            {
                                // The records become a DataTable named after the target table, and
                                // a successful copy returns null without reaching the loop.
                                using (var dt = rl.DataTable(ts.Table.Name))
                                {
                                    (wh.Source as SqlClient).BulkCopy(dt, null);
                                    return null;
                                }
                            }
                        }
                        catch (Exception ex) { Logger.Write(this, "批量插入 " + ts.Model.Name + " 失败。", ex.Message()); }

                        // 普通插入。
                        foreach (var instance in rl)
                        {
                            // The adjust flag from the request is passed to every Insert.
                            var insert = wh.Insert(instance, adjust);
                            if (insert.NotEmpty())
                            {
                                // The first non-empty Insert result is returned, and later records
                                // are not attempted.
                                return insert;
                            }
                        }

                        // null is reached only after every Insert returned an empty result.
                        return null;
                    });
                }
                else
                {
                    // Without an array, the whole Request.Data is mapped as one record of the
                    // model type.
                    var record = Json.Object(ts.Model, Request.Data);
                    return Wh(wh => wh.Insert(record, adjust));
                }
            });
        }

        /// <summary>
        /// 具有回调的操作。
        /// </summary>
        private string List<T>() where T : class, IRecord, new()
        {
            return Wh(svc =>
            {
                // This lists WhApply records by passing 1L to svc.List and puts them on the
                // response.
                var applys = svc.List<WhApply>(1L);
                return Response.Set(applys);
            });
        }

        /// <summary>
        /// 具有回调的操作。
        /// </summary>
        private string Add<T>() where T : class, IRecord, new()
        {
            return Wh(svc =>
            {
                // Data is checked inside the Wh callback, then deserialized as T and inserted.
                if (!Request.Data) { return "Data 无效。"; }
                T record = Request.Data.Object<T>();
                return svc.Insert(record);
            });
        }

        /// <summary>
        /// 查询记录的回调操作。
        /// </summary>
        private string Query<T>(string sql) where T : WhRecord, new()
        {
            return Wh(wh =>
            {
                using (var query = wh.Source.Query(sql))
                {
                    // A failed query returns its message instead of filling records.
                    if (!query.Success) { return query.Message; }
                    var records = query.Fill<T>();
                    Response.Set(records);
                    // The records are set on the response, and the callback returns null rather
                    // than Set's result.
                    return null;
                }
            });
        }

        /// <summary>
        /// 查询记录的回调操作，返回动态查询结果。
        /// </summary>
        private string Query(string sql)
        {
            return Wh(wh =>
            {
                using (var query = wh.Source.Query(sql))
                {
                    if (!query.Success) { return query.Message; }
                    // Rows become an object set and then dynamic objects before being set on the
                    // response.
                    var array = query.ObjectSet().Dynamic();
                    return Response.Set(array);
                }
            });
        }

        /// <summary>
        /// 查询单个单元格值的回调操作。
        /// </summary>
        private string Cell(string sql)
        {
            return Wh(wh =>
            {
                var value = wh.Source.Cell(sql);
                // The single cell is written as the "value" property of Response.Data.
                Response.Data.SetProperty("value", value);
                return null;
            });
        }

        /// <summary>
        /// 执行一个获取最大 OldID 的回调操作。
        /// </summary>
        private string MaxOldId<T>() where T : WhRecord, new()
        {
            var type = typeof(T);
            // The table name comes from T's TableAttribute; a type without a valid one gets a
            // message naming the type.
            var table = TableAttribute.Parse(type);
            if (!table) { return "数据模型 " + type.Name + " 无效。"; }

            var sql = "select max(old_id) from " + table.Name;
            return Cell(sql);
        }

        #endregion

        /// <summary>
        /// 获取最大的 OldID 值。
        /// </summary>
        [Caption("获取最大的 OldID 值")]
        public string MaxOldId()
        {
            return Model(ts =>
            {
                // max(old_id) runs over the whole table whatever _flag is, and Cell puts the
                // result under "value".
                var sql = "select max(old_id) from " + ts.Table.Name;
                return Cell(sql);
            });
        }

        /// <summary>
        /// 作废拥有指定 Key 的记录。
        /// </summary>
        [Caption("作废拥有指定 Key 的记录")]
        public string Revoke()
        {
            return Model(ts =>
            {
                // The key goes through SafeKey and must be non-empty afterwards.
                var key = Request.Parameter("key").SafeKey();
                if (key.IsEmpty()) { return "未指定记录。"; }

                // Only live rows with this key change, so a repeated call finds nothing more to
                // update.
                var sql = "update " + ts.Table.Name + " set _flag = 3 where _key = '" + key + "' and _flag = 1";
                // The message from Execute becomes the action's result.
                return Wh(wh => wh.Source.Execute(sql).Message);
            });
        }

        /// <summary>
        /// 作废所有记录。
        /// </summary>
        [Caption("作废所有记录")]
        public string RevokeAll()
        {
            return Model(ts =>
            {
                // Only rows with old_id > 0 are revoked; a live row whose old_id is 0 or NULL
                // stays at _flag 1.
                var sql = "update " + ts.Table.Name + " set _flag = 3 where _flag = 1 and old_id > 0";
                return Wh(wh => wh.Source.Execute(sql).Message);
            });
        }

        /// <summary>
        /// 列出仓库类型选项。
        /// </summary>
        [Caption("列出仓库类型")]
        public string ListStockType()
        {
            return Rm(rm =>
            {
                // Options are joined to their type through o.type = ot._key. Both must be live,
                // the type must be named '仓库类型', and results come in creation order.
                using (var query = rm.Source.Query("select o.* from rm_options o left join rm_options_type ot on o.type = ot._key where o._flag = 1 and ot._flag = 1 and ot.name = '仓库类型' order by o._created"))
                {
                    if (!query.Success) { return query.Message; }
                    var records = query.Fill<ROptions>();
                    return Response.Set(records);
                }
            });
        }

        /// <summary>
        /// 列出未完成迁移的入库申请记录。
        /// </summary>
        [Caption("列出未完成迁移的入库申请记录")]
        public string ListUnmigratedApply()
        {
            return Wh(wh =>
            {
                // Rows whose migrated is NULL are left out as well, because NULL <> 1 is not true
                // in SQL.
                using (var query = wh.Source.Query("select * from wh_apply where old_id > 0 and migrated <> 1 order by old_id"))
                {
                    // Here a failed query throws SqlException instead of returning its message as
                    // the other queries do.
                    if (!query.Success) { throw new SqlException(query); }
                    var records = query.Fill<WhApply>();
                    Response.Set(records);
                }
                return null;
            });
        }

        /// <summary>
        /// 设置入库申请记录“已迁移”。
        /// </summary>
        [Caption("设置入库申请记录“已迁移”")]
        public string SetApplyMigrated()
        {
            return Wh(wh =>
            {
                // The apply can be named by key, id or applyid, and GetApply resolves it to a
                // record.
                var input = Request.Parameter("key", "id", "applyid");
                if (input.IsEmpty()) { return "未指定入库申请记录。"; }

                var apply = wh.Apply.GetApply(input);
                if (!apply) { return "指定的入库申请记录不存在。"; }

                // The flag is set through the resolved record's Key, not the raw input.
                return wh.Apply.SetApplyMigrated(apply.Key, true);
            });
        }

        /// <summary>
        /// 删除指定入库申请的所有托盘。
        /// </summary>
        [Caption("删除指定入库申请的所有托盘")]
        public string RevokePalletsByApply()
        {
            // The parameter is checked before Wh is entered.
            var input = Request.Parameter("apply", "applyid", "applykey");
            if (input.IsEmpty()) { return "没有指定入库申请记录。"; }

            return Wh(wh =>
            {
                // 检查入库申请是否存在。
                var apply = wh.Apply.GetApply(input);
                if (!apply) { return "入库申请记录不存在。"; }

                // 排除邪恶符号。
                var key = SourceUtility.Escape(apply.Key);

                // 删除托盘。
                var sql = "update wh_pack_pallets set _flag = 3 where _flag = 1 and applykey = '" + key + "'";
                // All live pallets whose applykey equals the escaped apply Key move to _flag = 3,
                // and the Execute message is returned.
                var exec = wh.Source.Execute(sql);
                return exec.Message;
            });
        }

        /// <summary>
        /// 列出用于同步模组的托盘号。
        /// </summary>
        [Caption("列出用于同步组件的托盘号")]
        public string ListPalletForSyncModule()
        {
            return Wh(wh =>
            {
                // The query counts live pallets per apply and live wh_assembly_status rows per
                // applyid. It keeps applies with old_id > 0 that have pallets, then returns the
                // pallet_nbr of each live pallet of those applies. The last where has no
                // parentheses, so AND binds first: it reads (a._flag = 1 and m.modules is null) or
                // m.modules = 0.
                var pallets = wh.Source.Column(@"
select p.pallet_nbr
from (
	select a._key, a.pallets, m.modules
	from (
		select
				a.*, p.pallets
		from wh_apply a
		left join (
				select applykey, count(*) as pallets from wh_pack_pallets where _flag = 1 group by applykey
		) p on p.applykey = a._key
		where a._flag = 1 and a.old_id > 0 and p.pallets > 0
	) a
	left join (
			select applyid, count(*) as modules from wh_assembly_status where _flag = 1 group by applyid
	) m on m.applyid = a.applyid
	where a._flag = 1 and m.modules is null or m.modules = 0
) x
left join wh_pack_pallets p on x._key = p.applykey and p._flag = 1
-- where p.pallet_nbr is not null and p.pallet_nbr <> ''
");
                // The result is capped at 30; e.g. 45 rows are cut to the first 30, in the order
                // the database returned them.
                if (pallets.Length > 30)
                {
                    var p = new string[30];
                    Array.Copy(pallets, p, 30);
                    pallets = p;
                }
                return Response.Set(pallets);
            });
        }

        /// <summary>
        /// Holds the parsed structures of the wh and rm models, filled once by Model and shared by
        /// all instances.
        /// </summary>
        private static TableStructure[] _wms_tss;
    }
}
