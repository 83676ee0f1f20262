/*
 * Creates the WMS tables in each factory's rm and wh databases and seeds the rm option tables.
 * InitWms walks the factories from Poly.Service in Profile order and opens each distinct source
 * once. For every model with a Table attribute it runs store.Initialize, plus the model's indexes
 * on SqlClient stores. Failures are logged per model and collected as messages rather than thrown.
 * The sources already handled are remembered in instance lists, so a database shared by several
 * factories is set up only once per Initializer.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using One;

namespace One.MesGroup.Wms
{
    public sealed class Initializer : IDisposable
    {

        readonly One.MesGroup.Poly.Service _poly;

        readonly Logger _logger;

        public Initializer(IDbClient mes_group, Logger logger = null)
        {
            if (mes_group == null) throw new ArgumentNullException(nameof(mes_group));
            // Dispose disposes the Poly.Service created here, and also one passed to the other
            // constructor.
            _poly = new One.MesGroup.Poly.Service(mes_group);
            _logger = logger ?? Logger.Default;
        }

        public Initializer(Poly.Service poly, Logger logger = null)
        {
            if (poly == null) throw new ArgumentNullException(nameof(poly));
            _poly = poly;
            _logger = logger ?? Logger.Default;
        }

        public void Dispose()
        {
            // Disposes _poly whether this instance created it or received it, so a caller that
            // passed its own Poly.Service must not use it afterwards.
            RuntimeUtility.Dispose(_poly, false);
        }

        void Info(params string[] messages)
        {
            // Parts are joined with " | ", so ("P1", "RmDB", "x") logs "P1 | RmDB | x".
            var message = messages.Join(" | ");
            _logger.Info(this, message);
        }

        void Error(params string[] messages)
        {
            var message = messages.Join(" | ");
            _logger.Error(this, message);
        }

        List<string> polySources = new List<string>();
        /// <summary>
        /// rmSources and whSources record the source keys that InitWms has processed. They persist
        /// across calls on the same instance, so a second InitWms skips those sources.
        /// </summary>
        List<string> rmSources = new List<string>();
        List<string> whSources = new List<string>();

        public void InitWms()
        {
            var rmModels = One.OneRecord.EnumModels("rm");
            var whModels = One.OneRecord.EnumModels("wh");
            var factorys = _poly.ListFactory();
            // Sorting by Profile means a shared source is initialized, and logged, under the first
            // factory in profile order.
            factorys.Ascend(x => x.Profile);
            Info("InitWms", factorys.Map(x => x.Profile).Join(" | "));
            foreach (var factory in factorys)
            {
                if (factory.RmDB.NotEmpty() && rmModels.NotEmpty())
                {
                    // A source key seen before skips this factory for the rm pass.
                    lock (rmSources) { if (rmSources.Contains(factory.RmDB)) continue; }
                    var rmSourceMessages = InitStore(factory, factory.RmDB, rmModels);
                    if (rmSourceMessages.NotEmpty())
                    {
                        foreach (var message in rmSourceMessages) Error(factory.Profile, "RmDB", message);
                    }
                    // The key is recorded even when initialization reported errors, so a failed
                    // source is not retried by this instance.
                    lock (rmSources) { rmSources.Add(factory.RmDB); }
                }
            }
            // The wh pass runs after every rm source has been handled and keeps its own list of
            // processed keys.
            foreach (var factory in factorys)
            {
                if (factory.WhDB.NotEmpty() && whModels.NotEmpty())
                {
                    lock (whSources) { if (whSources.Contains(factory.WhDB)) continue; }
                    var whSourceMessages = InitStore(factory, factory.WhDB, whModels);
                    if (whSourceMessages.NotEmpty())
                    {
                        foreach (var message in whSourceMessages) Error(factory.Profile, "WhDB", message);
                    }
                    lock (whSources) { whSources.Add(factory.WhDB); }
                }
            }
            Info("初始化 WMS 完毕。");
        }

        string[] InitStore(Poly.Factory factory, string sourceKey, Type[] models)
        {
            // A missing key, no models, an unknown source or a null connection all yield an empty
            // message array, which InitWms treats the same as success.
            if (sourceKey.IsEmpty()) return new string[0];
            if (models.IsEmpty()) return new string[0];
            var polys = _poly.GetSource(sourceKey);
            if (!polys) return new string[0];
            using (var store = polys.Connect())
            {
                if (store == null) return new string[0];
                else
                {
                    var messages = InitStore(factory, store, models);
                    // Option types are seeded only on the factory's RmDB, and only when every
                    // model initialized without a message.
                    if (messages.IsEmpty() && sourceKey == factory.RmDB) InitRmOptionsType(store);
                    return messages;
                }
            }
        }

        public string[] InitStore(Poly.Factory factory, Apewer.Source.IDbClient store, Type[] models)
        {
            var msgs = new ArrayBuilder<string>(256);
            // Connect reports failure as non-empty text; in that case no model is attempted and a
            // single message is returned.
            var constatus = store.Connect();
            if (constatus.NotEmpty())
            {
                Error(factory.Profile, "无法连接数据库。", constatus);
                return new string[] { "无法连接数据库。" };
            }

            var count = 0;
            foreach (var model in models)
            {
                // Models without a Table attribute are reported and skipped, not passed to
                // Initialize.
                var stru = TableStructure.Parse(model, true, false);
                if (!stru || !stru.Table)
                {
                    var logMsg = "初始化 " + model.Name + " 失败：" + "不存在有效的 Table 特性。";
                    msgs.Add(logMsg);
                    Error(factory.Profile, logMsg);
                    continue;
                }
                var status = store.Initialize(model);
                if (status.NotEmpty())
                {
                    var message = "初始化 " + model.Name + " 失败：" + status;
                    msgs.Add(message);
                    Error(factory.Profile, message);
                    continue;
                }
                if (store is SqlClient)
                {
                    var sqlClient = store as SqlClient;
                    // Indexes from the parsed structure are created only on SqlClient stores;
                    // other clients get just the table.
                    foreach (var index in stru.Indexes) sqlClient.Initialize(index);
                }
                count++;
            }
            // Example: 10 models with 2 failures logs "成功 8 / 10" and returns the 2 failure
            // messages.
            Info(new string[] { factory.Profile, string.Format("初始化完毕，成功 {0} / {1} 个数据模型。", count, models.Length) });
            return msgs.Export(false);
        }


        /// <summary>列出所有原料仓的 Wms 数据模型。</summary>
        public static Type[] EnumRmModels() => OneRecord.EnumModels("rm");

        /// <summary>列出所有客户仓的 Wms 数据模型。</summary>
        public static Type[] EnumWhModels() => OneRecord.EnumModels("wh");

        /// <summary>列出所有 Wms 数据模型。</summary>
        public static Type[] EnumAllModels()
        {
            var list = new List<Type>();
            list.AddRange(EnumRmModels());
            list.AddRange(EnumWhModels());
            // The rm models come before the wh models in the result.
            return list.ToArray();
        }


        public void InitRmOptionsType(IDbClient rmSource)
        {
            // The names already present in rm_options_type are read once, so only missing types
            // are inserted.
            var types = rmSource.Column("select name from rm_options_type");
            InitRmOptionsType(rmSource, types, "单位");
            InitRmOptionsType(rmSource, types, "物料单位");
            InitRmOptionsType(rmSource, types, "收货类型");
            InitRmOptionsType(rmSource, types, "采购组织");
            InitRmOptionsType(rmSource, types, "收货组织");
            InitRmOptionsType(rmSource, types, "业务类型");
            InitRmOptionsType(rmSource, types, "部门");
            // Warehouse-type options are inserted only when the 仓库类型 type is created in this call.
            // An existing type returns null, so rerunning does not add the three options again.
            var whType = InitRmOptionsType(rmSource, types, "仓库类型");
            if (whType)
            {
                InitRmOptions(rmSource, whType.Key, "线边仓", "XBC");
                InitRmOptions(rmSource, whType.Key, "原料仓", "原料仓");
                InitRmOptions(rmSource, whType.Key, "成品仓", "成品仓");
            }
        }

        One.Wms.ROptionsType InitRmOptionsType(IDbClient rmSource, string[] names, string name)
        {
            // Returns null both when the name already exists and when the insert fails; only a
            // newly inserted record is returned.
            if (names.Contains(name)) return null;
            var record = new One.Wms.ROptionsType();
            record.ResetKey();
            record.Flag = 1;
            record.Name = name;
            record.Status = 1;
            var message = rmSource.Insert(record, null, true);
            if (message.IsEmpty()) return record;
            else Error("插入rm_options_type失败。", message);
            return null;
        }

        One.Wms.ROptions InitRmOptions(IDbClient rmSource, string type, string remark, string code)
        {
            var record = new One.Wms.ROptions();
            record.ResetKey();
            record.Flag = 1;
            // The option refers to its type through the key of the type record.
            record.Type = type;
            record.Remark = remark;
            record.Code = code;
            record.Status = 1;
            var message = rmSource.Insert(record, null, true);
            if (message.IsEmpty()) return record;
            else Error("插入 rm_options 失败。", message);
            return null;
        }
    }
}
