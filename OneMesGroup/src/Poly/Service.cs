/*
 * Reads and writes group-level records (factories, data sources, sync settings, grade levels,
 * variables, security codes) through Dao, and opens the MES, poly and warehouse databases of each
 * factory by following a source key stored on the factory record. Factory lookups usually accept a
 * record key and fall back to a profile. ConnectDB returns null when a database is not configured,
 * while UseSource throws. Text is placed into SQL only after EscapeSql or EscapeSqlList doubles
 * single quotes. Most export methods run one SQL text against the warehouse database of every
 * factory whose profile has no underscore, merge the rows, and turn main quantities into auxiliary
 * ones with CalculatingAuxiliaryQuantity.
 */
using One.MesFactory;
using One.MesGroup.Business;
using One.MesGroup.Menu;
using One.MesGroup.Oa;
using One.MesGroup.Open;
using One.MesGroup.Option;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using One.MesGroup.Wms;
using One.MesGroup.Melteza;
using One.Wms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Apewer;
using Apewer.Network;
using Apewer.Source;

namespace One.MesGroup.Poly
{
    /// <summary>
    /// Works through the Accessor given to ServiceBase. Dao runs the group-level queries and
    /// writes. Per-factory databases are reached by turning a factory field into a Source record
    /// and connecting it.
    /// </summary>
    public class Service : ServiceBase<Accessor>
    {

        /// <summary>
        /// Calls the base class's parameterless constructor, so the accessor behind Dao is whatever
        /// that constructor sets up.
        /// </summary>
        public Service()
        {

        }

        /// <summary>
        /// 连接到数据访问器。
        /// </summary>
        public Service(IDbClient source) : base(new Accessor(source))
        {

        }

        /// <summary>
        /// Each read of these properties builds a new sub-service over this service's Source and
        /// caches nothing. A caller making several calls should keep one instance instead of
        /// reading the property again.
        /// </summary>
        public Account.Service Account => new Account.Service(Source);

        public Business.Service Business => new Business.Service(Source);

        public Oa.Service Oa => new Oa.Service(Source);

        public Open.Service Open => new Open.Service(Source);

        public Melteza.Service Melteza => new Melteza.Service(Source);

        /// <summary>
        /// 转义 SQL 字符串字面量中的单引号。
        /// </summary>
        static string EscapeSql(object value)
        {
            // Doubling each quote keeps the value inside the surrounding '...' literal, so it's
            // becomes it''s. A null input returns null, which interpolation and concatenation
            // render as nothing, so a null argument becomes the empty literal ''.
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 转义以 "','" 分隔的多个值，用于 in ('...') 列表。
        /// </summary>
        static string EscapeSqlList(string values)
        {
            // Null passes through as null, and the caller's wrapping then turns it into in ('').
            if (values == null) return null;
            // Splits on the exact three-character separator ',' so each item is escaped on its own
            // and then rejoined. For example a','b'c becomes a','b''c. Quotes inside items are
            // doubled while the separators stay single, so the caller's outer quotes still close
            // each item.
            return string.Join("','", values.Split(new[] { "','" }, StringSplitOptions.None).Select(x => EscapeSql(x)));
        }

        public Biz_WorkOrder QueryBizWorkOrder(string woCode, string profile)
        {
            // Only active rows whose work-order code and profile both match are considered. The
            // same code under another profile is not returned.
            string sql = $"select * from biz_workorder where _flag = 1 and wo_code = '{EscapeSql(woCode)}' and profile = '{EscapeSql(profile)}'";
            var result = Dao.Query<Biz_WorkOrder>(sql);

            // When several rows match, the first one the database returns is used. No match gives
            // null.
            return result.FirstOrDefault();
        }

        public List<Biz_WorkOrder> QueryBizWorkOrders(string[] woCode)
        {
            // Each code is escaped and the array is joined with ',' inside a single in ('...'). A
            // null array makes the whole expression null, which renders as in ('').
            string sql = $"select * from biz_workorder where _flag = 1 and wo_code in ('{woCode?.Select(x => EscapeSql(x)).ToArray().Join("','")}')";
            var result = Dao.Query<Biz_WorkOrder>(sql);

            return result.ToList();
        }

        /// <summary>
        /// 获取所有工厂。
        /// </summary>
        public Factory[] ListFactory()
        {
            // Reads the raw list. Unlike GetFactories, which filters Dao.ListFactory directly,
            // this method fills in aliases and sorts the result before returning it.
            var factories = Dao.ListFactory();
            foreach (var item in factories)
            {
                // An empty alias is replaced by the profile on the returned objects only, so
                // display code and the sort below have a value whenever Profile is set. Nothing is
                // saved here.
                if (item.Alias.IsEmpty()) item.Alias = item.Profile;
            }

            // Sorts by Alias with string.CompareTo, which is culture-sensitive. If a factory has
            // both Alias and Profile null, its Alias stays null, and calling CompareTo on it
            // throws NullReferenceException.
            factories.Sort(delegate (Factory a, Factory b)
            {
                return a.Alias.CompareTo(b.Alias);
            });

            return factories;
        }

        /// <summary>
        /// 根据键值获取工厂。
        /// </summary>
        /// <param name="keyOrProfile">记录键值或工厂 Profile</param>
        /// <remarks>先以参数为 Key 查找，若记录不存在，则再以参数为 Profile 查找。</remarks>
        public Factory GetFactory(string keyOrProfile)
        {
            // The key lookup runs first, and the argument is tried as a profile only when that
            // returns null. A profile string that equals some record key therefore resolves to
            // that record.
            return Dao.Get<Factory>(keyOrProfile) ?? Dao.GetFactory(keyOrProfile);
        }

        public Factory GetFactoryByProfile(string profile)
        {
            return Dao.GetFactory(profile);
        }

        public Factory GetFactoryByOAcode(string oaCode)
        {
            return Dao.GetFactoryByOAcode(oaCode);
        }

        public Factory[] GetFactoriesByProfile(string[] profiles)
        {
            // Matches on profile, unlike GetFactories below, which matches on record key.
            return Dao.GetFactories(profiles);
        }

        /// <summary>
        /// 根据 Key 获取工厂。
        /// </summary>
        /// <param name="key">厂区记录主键。</param>
        public Factory GetFactoryByKey(string key)
        {
            // Looks up by key only, with no profile fallback; this is why ConnectDB pairs it with
            // GetFactoryByProfile.
            return Dao.Get<Factory>(key);
        }

        /// <summary>
        /// 根据主键批量查找工厂。
        /// </summary>
        /// <param name="keys">厂区记录主键。</param>
        public Factory[] GetFactories(string[] keys)
        {
            // A null or empty key array returns an empty array without touching the database.
            if (keys.IsEmpty()) return new Factory[0];
            // Loads every factory and keeps those whose Key appears in keys. Keys with no factory
            // are dropped silently, and repeated keys do not repeat results. The order follows
            // Dao.ListFactory, not the alias order ListFactory gives, and aliases are not filled
            // in.
            return CollectionUtility.FindAll(Dao.ListFactory(), delegate (Factory x) { return keys.Contains(x.Key); });
        }

        public Factory[] GetFactoryByKeyString(string key)
        {
            // Despite the parameter name, the values are matched against _profile. The argument is
            // a list joined by ',', such as a','b; it is escaped item by item and placed inside in
            // ('...'). Only rows with _flag=1 come back.
            string sqlstr = $"select * from _poly_fectory where _profile in ('{EscapeSqlList(key)}') and _flag=1 ";
            return Dao.Query<Factory>(sqlstr);
        }

        public PlantLevel[] GetPlantLevelAll()
        {
            return Dao.Query<PlantLevel>(1L);
        }

        public string AddFactory(Factory factory)
        {
            // Returns the result string of Dao.Insert. Elsewhere in this class a non-empty result
            // from Insert is treated as an error message.
            return Dao.Insert(factory, true);
        }

        public string SetFactoryAlias(string key, string alias)
        {
            return Dao.SetFactoryAlias(key, alias);
        }

        public string SetFactoryMesDB(string key, string sourceKey)
        {
            return Dao.SetFactoryMesDB(key, sourceKey);
        }

        public string SetFactoryPolyDB(string key, string sourceKey)
        {
            return Dao.SetFactoryPolyDB(key, sourceKey);
        }

        public Source GetFactoryDB(string profile, string dbName)
        {
            // Looks up a source by factory profile and database name. GetWarehouse and the
            // pallet-check readers call Connect on the result with no null check, so this must
            // find a source for them to work.
            return Dao.GetFactorySource(profile, dbName);
        }

        public string SetFactoryEnabled(string key, long enabled)
        {
            return Dao.SetFactoryEnabled(key, enabled);
        }
        public string DeleteFactory(string key)
        {
            // Returns a message instead of throwing. A null return means the delete went through.
            if (key.IsEmpty()) return "未指定厂区";
            // The existence check uses the key only, so a profile passed here is rejected as an
            // invalid factory.
            if (this.GetFactoryByKey(key) == null) return "未指定有效厂区";


            // The delete runs on a separately constructed Accessor that is disposed at the end of
            // the block, not on Dao. Any non-empty result is replaced by a fixed message, so the
            // underlying error text is not returned.
            using (var dao = new Accessor())
            {
                if (dao.DeleteFactory(key).NotEmpty())
                    return "系统错误，删除厂区失败。";
            }
            return null;
        }
        public string UpdateFactoryEnabled(string key, long enabled)
        {
            // Same validation as DeleteFactory. SetFactoryEnabled above makes no checks and
            // returns Dao's own message, while this method checks first and replaces any failure
            // with a fixed message.
            if (key.IsEmpty()) return "未指定厂区";
            if (this.GetFactoryByKey(key) == null) return "未指定有效厂区";


            // A separate Accessor is used and disposed here as well.
            using (var dao = new Accessor())
            {
                if (dao.SetFactoryEnabled(key, enabled).NotEmpty())
                    return "系统错误，厂区启用状态修改失败。";
            }
            return null;
        }
        /// <summary>
        /// 以厂区连接 MES 数据库。
        /// </summary>
        public IDbClient MesDB(string factory)
        {
            // The factory argument can be a key or a profile; ConnectDB resolves it. A non-null
            // client returned here belongs to the caller, who must dispose it.
            return ConnectDB(this, factory, delegate (Factory f) { return f.MesDB; });
        }

        /// <summary>
        /// 以厂区连接聚合数据库。
        /// </summary>
        public IDbClient PolyDB(string factory)
        {
            // Reads the factory's PolyDB field. GetOrderAndWorkInfo uses this to read work orders
            // and skips factories for which it returns null.
            return ConnectDB(this, factory, delegate (Factory f) { return f.PolyDB; });
        }

        /// <summary>
        /// 以厂区连接仓库数据库。
        /// </summary>
        public IDbClient RmDB(string factory)
        {
            // Reads the RmDB field of the factory.
            return ConnectDB(this, factory, delegate (Factory f) { return f.RmDB; });
        }

        /// <summary>
        /// 以厂区连接仓库数据库。
        /// </summary>
        public IDbClient WhDB(string factory)
        {
            // Reads the WhDB field. GetOrderAndWorkInfo uses it for its warehouse query, while the
            // exports below go through GetSource(fectory.WhDB) directly.
            return ConnectDB(this, factory, delegate (Factory f) { return f.WhDB; });
        }

        /// <summary>
        /// 以厂区连接 MES 订阅数据库。
        /// </summary>
        public IDbClient MesSubscribedDB(string factory)
        {
            // Reads the SubDB field of the factory.
            return ConnectDB(this, factory, delegate (Factory f) { return f.SubDB; });
        }

        static IDbClient ConnectDB(Service polyService, string factory, Func<Factory, string> getKey)
        {
            // The service comes in as a parameter because the method is static; the instance
            // wrappers above pass this.
            if (polyService == null) throw new ArgumentNullException(nameof(polyService), "未指定聚合服务。");
            // An empty factory is an argument error and throws. A factory without the requested
            // database returns null further down, so callers must handle both outcomes.
            if (factory.IsEmpty()) throw new ArgumentNullException(nameof(factory), "没有指定要连接哪个厂区。");

            // Tries the record key first and then the profile, the same order as GetFactory.
            var d = polyService.GetFactoryByKey(factory) ?? polyService.GetFactoryByProfile(factory);
            // A factory found by neither lookup raises ArgumentException naming the input.
            if (!d) throw new ArgumentException("厂区【" + factory + "】不存在。");

            // getKey picks the field (MesDB, PolyDB, RmDB, WhDB or SubDB) that holds the Source
            // key, so one method serves all five wrappers.
            var key = getKey(d);
            // A database field that is not set returns null rather than throwing.
            if (key.IsEmpty()) return null;

            // The stored key must name a Source record; a key that names no record also returns
            // null.
            var source = polyService.GetSource(key);
            if (!source) return null;

            // The caller receives the open client and must dispose it, as GetOrderAndWorkInfo does
            // with using.
            return source.Connect();
        }

        public string AddSource(Source source)
        {
            // The checks run in order and return the first failing message; a Type of 0 counts as
            // unset. The record is inserted only when all three checks pass.
            if (source == null) return "未指定有效的数据源。";
            if (source.Profile.IsEmpty()) return "未指定数据源的配置文件。";
            if (source.Type == 0L) return "未指定数据源的类型。";

            return Dao.Insert(source, true);
        }

        public Source[] ListSource()
        {
            return Dao.ListSource();
        }

        public Source GetSource(string key)
        {
            // Key lookup only. ConnectDB, UseSource and the warehouse exports use it to turn a
            // factory's stored field into a Source record.
            return Dao.Get<Source>(key);
        }

        /// <summary>
        /// 创建仓库数据库。
        /// </summary>
        public Source AddWmsSource(Factory factory, string alias, string store, string caption)
        {

            // The new Source's profile comes from the factory's Alias, not its Profile. A null
            // factory or null alias gives an empty profile.
            var profile = factory?.Alias ?? "";
            // All three connection settings must be preset. The same values are used to connect to
            // the new store and are stored in the Source record.
            var address = OneProgram.Settings("poly-db-address");
            var user = OneProgram.Settings("poly-db-user");
            var pass = OneProgram.Settings("poly-db-pass");

            // Each missing setting throws the same message, so the text does not say which one is
            // absent.
            if (address.IsEmpty()) throw new Exception("系统未预置数据库参数，不支持创建数据库。");
            if (user.IsEmpty()) throw new Exception("系统未预置数据库参数，不支持创建数据库。");
            if (pass.IsEmpty()) throw new Exception("系统未预置数据库参数，不支持创建数据库。");

            // The store is created through Dao's own SqlClient, but the connection below uses the
            // address from settings. Both must therefore point at the same server for the new
            // store to be found. Any other source type takes the else branch and throws.
            if (Dao.Source is SqlClient sqlSource)
            {
                // CreateStore returns an error string, and any non-empty result aborts before
                // anything else runs. The second argument is passed as given.
                var prepare = sqlSource.CreateStore(store, 0x1000);
                if (prepare.NotEmpty()) throw new Exception(prepare);

                // A fresh client bound to the new store, disposed once table initialization ends.
                using (var source = new SqlClient(address, store, user, pass))
                {
                    var conn = source.Connect();
                    // On SqlClient, Connect returns an error string here rather than a client.
                    if (conn.NotEmpty()) throw new Exception(conn);

                    // 初始化表结构。
                    var models = Wms.Initializer.EnumAllModels();
                    // Models without a TableAttribute are skipped, so only table-mapped types get
                    // a table. The first failing Initialize throws, leaving the store created but
                    // with no Source record, because the insert below has not run yet.
                    foreach (var model in models)
                    {

                        if (TableAttribute.Parse(model) != null)
                        {
                            var initialize = source.Initialize(model);
                            if (initialize.NotEmpty()) throw new Exception(initialize);
                        }
                    }
                }


                // Despite the variable name, this is a Source record describing the new store.
                // Type is fixed at 1, and the credentials are stored as read from settings.
                var newFactory = new Source()

                {
                    Profile = profile,
                    Alias = alias ,
                    Type = 1L,
                    Address =address ,
                    Store =store,
                    User = user,
                    Pass = pass
                };

                // Registration is the last step, so a Source row exists only for a store whose
                // tables all initialized.
                var add = Dao.Insert(newFactory, true);
                if (add.NotEmpty()) throw new Exception(add);

                // Returns the same object that was passed to Insert.
                return newFactory;
            }
            else
            {
                throw new Exception("暂不支持当前数据库类型。");
            }
        }

        /// <summary>
        /// Follows factory field, then Source record, then open client, runs func, and disposes the
        /// client when func returns. Unlike ConnectDB, missing configuration throws
        /// ArgumentException naming the factory alias and the type label instead of returning null.
        /// </summary>
        T UseSource<T>(string type, Factory factory, Func<Factory, string> source, Func<IDbClient, T> func)
        {
            // All three arguments are required; a null throws ArgumentNullException before any
            // lookup.
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (func == null) throw new ArgumentNullException(nameof(func));

            // SafeKey normalizes the field value before the check, so a value that SafeKey reduces
            // to empty counts as unconfigured.
            var key = source(factory).SafeKey();
            if (key.IsEmpty()) throw new ArgumentException("厂区【" + factory.Alias + "】未配置 " + type + " 连接。");

            // A key that names no Source record gets its own message, containing the word for
            // valid, so it can be told apart from an empty field.
            var table = this.GetSource(key);
            if (!table) throw new ArgumentException("厂区【" + factory.Alias + "】未配置有效的 " + type + " 连接。");

            // func must finish all its work with db before it returns, because the client is
            // disposed as soon as the using block exits. A lazily evaluated result that still
            // reads from db would run against a disposed client.
            using (var db = table.Connect())
            {
                return func(db);
            }
        }

        void UseSource(string type, Factory factory, Func<Factory, string> source, Action<IDbClient> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            // Wraps the action as a function returning null, so validation and disposal live in
            // one place.
            this.UseSource<object>(type, factory, source, s => { action(s); return null; });
        }

        /// <summary>
        /// 以厂区连接 MES 数据库。
        /// </summary>
        public void UseMesDB(Factory factory, Action<IDbClient> action)
        {
            // The label MES appears in the error messages when the factory's MesDB is unset or
            // invalid.
            UseSource("MES", factory, x => x.MesDB, action);
        }

        /// <summary>
        /// 以厂区连接 MES 数据库。
        /// </summary>
        public T UseMesDB<T>(Factory factory, Func<IDbClient, T> func)
        {
            return UseSource("MES", factory, x => x.MesDB, func);
        }

        /// <summary>
        /// 以厂区连接聚合数据库。
        /// </summary>
        public T UsePolyDB<T>(Factory factory, Func<IDbClient, T> func)
        {
            return UseSource("聚合", factory, x => x.PolyDB, func);
        }

        public Sync[] ListSync()
        {
            return Dao.Query<Sync>(1L);
        }

        public Sync GetSync(string key)
        {
            return Dao.Get<Sync>(key);
        }

        public string SetSyncVersion(string key, string version)
        {
            // This and the other SetSync* methods pass the key and value straight to Dao and
            // return its message, with no checks here.
            return Dao.SetSyncVersion(key, version);
        }

        public string SetSyncTrace(string key, string value)
        {
            return Dao.SetSyncTrace(key, value);
        }

        public string SetSyncComp(string key, string value)
        {
            return Dao.SetSyncComp(key, value);
        }

        public string SetSyncDefect(string key, string value)
        {
            return Dao.SetSyncDefect(key, value);
        }

        public string SetSyncIv(string key, string value)
        {
            return Dao.SetSyncIv(key, value);
        }

        public string SetSyncEl(string key, string value)
        {
            return Dao.SetSyncEl(key, value);
        }

        public string SetSyncPack(string key, string value)
        {
            return Dao.SetSyncPack(key, value);
        }

        public string AddSync(Sync sync)
        {
            // A null sync is a programming error and throws. A missing or unknown factory returns
            // a message instead.
            if (sync == null) throw new ArgumentNullException(nameof(sync));
            if (sync.Factory.IsEmpty()) return "未指定厂区。";

            // Looks up by key only, so sync.Factory must hold a record key, not a profile.
            var factory = GetFactoryByKey(sync.Factory);
            if (!factory) return "指定的厂区不存在。";

            // newSync is the same object as the argument, so the caller's instance also receives
            // the factory key and the new token.
            var newSync = sync;
            newSync.Factory = factory.Key;
            // A fresh token is generated on every call and overwrites any token the caller set.
            newSync.Token = TextUtility.Key();

            string add = Dao.Insert(newSync, true);
            if (add.NotEmpty()) return add;

            return null;
        }
        /// <summary>
        /// 设备稼动率数据入库
        /// </summary>
        public string EquipmentDataIn(EquipmentUtilization data)
        {
            // A row is identified by equipment code, name, factory key, start time and end time
            // together. All five must match exactly as text for an existing row to be found.
            string sql = $"select* from _utilization_kanban where _equ_code = '{EscapeSql(data.code)}' and _equ_name = '{EscapeSql(data.EquName)}' and _factorykey = '{EscapeSql(data.factoryKey)}' and _start_time = '{EscapeSql(data.starttime)}' and _end_time = '{EscapeSql(data.endtime)}'";
            var result = Dao.Query<EquipmentUtilization>(sql);
            // On a match, the incoming object takes the first matching row's key and is sent to
            // Update; otherwise it is inserted. Updated is set only on the update path, from
            // DateTime.Now.ToString(), so its format follows the current culture.
            if (result != null && result.Count() > 0)
            {
                data.Key = result.FirstOrDefault().Key;
                data.Updated = DateTime.Now.ToString();
                return Dao.Update(data);
            }
            else
                return Dao.Insert(data, true);
        }

        /// <summary>
        /// 材料类仓库入库信息列表
        /// </summary>
        public List<FactoryWarehouse> GetWarehouse(string profile, string dbName)
        {
            // Resolves the factory's named database. A null Source fails on Connect, so the
            // profile and name must resolve.
            var Source = GetFactoryDB(profile, dbName);
            using (var conn = Source.Connect())
            {
                // Only active stocks with Status=1 are read, and _key is aliased to id for the
                // fill.
                string query = $"select _key id,Name from rm_stock where _flag=1 and Status=1";
                using (var ds = conn.Query(query))
                {
                    // ToList materializes the rows before the reader and the connection are
                    // disposed.
                    return ds.Fill<FactoryWarehouse>().ToList();
                }
            }
        }

        /// <summary>
        /// 获取待盘组件排程
        /// </summary>
        public List<PalletCheck> GetCheckPallet(string profile, string dbName)
        {
            var Source = GetFactoryDB(profile, dbName);
            using (var conn = Source.Connect())
            {
                // Unaudited means audit_status is null or empty. DealCheckPallet sets this column,
                // which removes the check from this list.
                string query = $@"select * from  pallet_check where _flag =1 and (audit_status is null or audit_status='' ) ";
                using (var ds = conn.Query(query))
                {
                    // The newest create_time comes first.
                    return ds.Fill<PalletCheck>().OrderByDescending(s => s.create_time).ToList();
                }
            }
        }

        /// <summary>
        /// 获取待盘组件排程
        /// </summary>
        /// <param name="check_nbr">入层查询组件托盘号</param>
        public List<Pallet> GetCheckPallet(string profile, string dbName, string check_nbr)
        {
            var Source = GetFactoryDB(profile, dbName);
            using (var conn = Source.Connect())
            {
                // The where clause on b.pallet_nbr drops check entries whose pallet has no row in
                // pallet, so the left join acts as an inner join. Results are ordered by end_stamp
                // ascending.
                string query = $@"select b.* from pallet_check_pallet a
                                left join pallet b on a.pack_pallet = b.pallet_nbr
                                where a.check_nbr = '{EscapeSql(check_nbr)}' and b.pallet_nbr is not null ";
                using (var ds = conn.Query(query))
                {
                    return ds.Fill<Pallet>().OrderBy(s => s.end_stamp).ToList();
                }
            }
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="check_nbr">入层排程号</param>
        public List<CheckPalletSerial> GetCheckPalletImport(string profile, string dbName, string check_nbr)
        {
            var Source = GetFactoryDB(profile, dbName);
            using (var conn = Source.Connect())
            {
                // Returns one row per serial for pallets in the check. iv keeps only active
                // readings and el keeps only the HEL process code, so a serial with several
                // matching iv or el rows appears more than once. The filter on e.check_nbr drops
                // serials whose pallet is not in this check.
                string query = $@"select b._key, a.serial_nbr,a.pallet_nbr,a.wo_code,a.prd_code,a.serial_power,a.serial_current,a.serial_final,a.serial_el,a.serial_color,a.serial_pack_lucid,a.ord_code,c.iv_pmax,c.iv_ipm,c.iv_vpm,c.iv_isc,c.iv_voc,c.iv_ff
                                ,el_urlpath,e.check_nbr,b.qty
                                from serial a
                                left join pallet b on a.pallet_nbr = b.pallet_nbr
                                left join pallet_check_pallet e on e.pack_pallet = b.pallet_nbr and e._flag=1
                                left join iv c on a.serial_nbr = c.serial_nbr and c._flag=1
                                left join el d on  d.serial_nbr =a.serial_nbr and d.EL_process_code='HEL'
                                where e.check_nbr = '{EscapeSql(check_nbr)}' and  a._flag=1 and b._flag=1 ";
                using (var ds = conn.Query(query))
                {
                    return ds.Fill<CheckPalletSerial>().ToList();
                }
            }
        }
        /// <summary>
        /// 获取未推送的排程中上传的数据
        /// </summary>
        public List<CheckPalletSerial> UploadDataIV()
        {
            return null;
        }
        /// <summary>
        /// 生成序列号表
        /// </summary>
        public string InsertSerial(string _profile,string serial_nbr, string pallet_nbr, string wo_code, string prd_code,string serial_power, string serial_current, string serial_final, string serial_el, string serial_color, string serial_pack_lucid, string ord_code)
        {
            var insert = new SerialSerial
            {
                Profile =_profile,
                OrdCode = ord_code,
                PalletNbr = pallet_nbr,
                PrdCode = prd_code,
                SerialPower = serial_power,
                SerialCurrent = serial_current,
                SerialFinal = serial_final,
                SerialColor = serial_color,
                SerialEl = serial_el,
                SerialNbr = serial_nbr,
                SerialPackLucid = serial_pack_lucid,
                WoCode = wo_code,
                Flag=1
            };
            // Change("mes_report") is applied to Dao's source before the lookup, so both the
            // select and the write below go through it. This method does not switch it back
            // afterwards.
            Dao.Source.Change("mes_report");
            // serial_nbr is the natural key, matched regardless of _flag and profile. The first
            // matching row's key is copied and the row updated; otherwise a new row is inserted.
            string sql = $"select * from serial where serial_nbr = '{EscapeSql(serial_nbr)}'";
            var result = Dao.Query<SerialSerial>(sql);
            if (result != null && result.Count() > 0)
            {
                insert.Key = result.FirstOrDefault().Key;
                return Dao.Update(insert);
            }
            else
                return Dao.Insert(insert, true);
        }
        /// <summary>
        /// 生成 iv 表
        /// </summary>
        public string InsertIv(string _profile, string serial_nbr, string iv_pmax, string iv_ipm, string iv_vpm, string iv_isc, string iv_voc, string iv_ff)
        {
            var insert = new iv
            {
                Ipm = iv_ipm,
                Pmax = iv_pmax,
                Vpm = iv_vpm,
                Voc = iv_voc,
                Isc = iv_isc,
                Ff = iv_ff,
                Profile =_profile,
                SerialNbr = serial_nbr,
                Flag=1
            };
            // Same source switch and upsert pattern as InsertSerial, keyed on serial_nbr in the iv
            // table.
            Dao.Source.Change("mes_report");
            string sql = $"select * from iv where serial_nbr = '{EscapeSql(serial_nbr)}'";
            var result = Dao.Query<iv>(sql);
            if (result != null && result.Count() > 0)
            {
                insert.Key = result.FirstOrDefault().Key;
                return Dao.Update(insert);
            }
            else
                return Dao.Insert(insert, true);
        }
        public string InsertPalletCheck(string _profile, string check_nbr)
        {
            // Seconds since the 1970 epoch, taken from local DateTime.Now rather than UTC, so the
            // value is offset by the machine's time zone. Convert.ToInt64 rounds to the nearest
            // whole second with ties to even: 12.5 gives 12 and 13.5 gives 14.
            TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            long timstamp = Convert.ToInt64(ts.TotalSeconds);
            // AppLicant is fixed to the manual-import label, so every check created here carries
            // the same applicant.
            var insert = new PalletCheckEntity
            {
                AppLicant = "人工导入",
                CheckNbr = check_nbr,
                CreateTime = timstamp,
                Flag = 1,
                Profile=_profile,
            };
            Dao.Source.Change("mes_report");
            // Upsert keyed on check_nbr. An existing check keeps its key, and the object sent to
            // Update carries the new CreateTime.
            string sql = $"select * from pallet_check where check_nbr = '{EscapeSql(check_nbr)}'";
            var result = Dao.Query<PalletCheckEntity>(sql);
            if (result != null && result.Count() > 0)
            {
                insert.Key = result.FirstOrDefault().Key;
                return Dao.Update(insert);
            }
            else
                return Dao.Insert(insert, true);
        }

        public string InsertPalletCheckPallet(string CheckNbr,string PackPallet, string Profile)
        {
            var insert = new PalletCheckPalletSerial
            {
                CheckNbr = CheckNbr,
                PackPallet = PackPallet,
                Flag = 1,
                Profile = Profile,
            };
            Dao.Source.Change("mes_report");
            // Matched on pack_pallet alone, not on check_nbr. Importing a pallet under a different
            // check therefore updates the existing row with the new CheckNbr instead of adding a
            // second row.
            string sql = $"select * from pallet_check_pallet where pack_pallet = '{EscapeSql(PackPallet)}'";
            var result = Dao.Query<PalletCheckPalletSerial>(sql);
            if (result != null && result.Count() > 0)
            {
                insert.Key = result.FirstOrDefault().Key;
                return Dao.Update(insert);
            }
            else
                return Dao.Insert(insert, true);
        }

        /// <summary>
        /// Same name as the check upsert above but with a different parameter list; this overload
        /// writes the pallet table.
        /// </summary>
        public string InsertPalletCheck(string _profile, string pallet_nbr, string wo_code, string prd_code,int qty, string final_grade, string power_grade, string current_grade, string mod_color)
        {
            var insert = new PalletSerial
            {
                PalletNbr = pallet_nbr,
                CurrentGrade = current_grade,
                FinalGrade = final_grade,
                PowerGrade = power_grade,
                ModColor = mod_color,
                PrdCode = prd_code,
                Profile =_profile,
                qty= qty,
                WoCode = wo_code,
                Flag=1
            };
            Dao.Source.Change("mes_report");

            // Keyed on pallet_nbr; an existing pallet keeps its key and is sent to Update with
            // these quantities and grades.
            string sql = $"select * from pallet where pallet_nbr = '{EscapeSql(pallet_nbr)}'";
            var result = Dao.Query<PalletSerial>(sql);
            if (result != null && result.Count() > 0)
            {
                insert.Key = result.FirstOrDefault().Key;
                return Dao.Update(insert);
            }
            else
                return Dao.Insert(insert, true);
        }

        public List<CheckPalletSerial> GetCheckPalletAccess(string profile, string dbName, string key)
        {
            var Source = GetFactoryDB(profile, dbName);
            using (var conn = Source.Connect())
            {
                // Finds one pallet by its _key and returns its active serials with their iv and
                // HEL el data, sorted by serial_pack_lucid.
                string query = $@"select b._key, a.serial_nbr,a.pallet_nbr,a.wo_code,a.prd_code,a.serial_power,a.serial_current,a.serial_final,a.serial_el,a.serial_color,a.serial_pack_lucid,a.ord_code,c.iv_pmax,c.iv_ipm,c.iv_vpm,c.iv_isc,c.iv_voc,c.iv_ff
                                ,el_urlpath
                                from serial a
                                left join pallet b on a.pallet_nbr = b.pallet_nbr
                                left join iv c on a.serial_nbr = c.serial_nbr and c._flag=1
                                left join el d on  d.serial_nbr =a.serial_nbr and d.EL_process_code='HEL'
                                where b._key ='{EscapeSql(key)}' and  a._flag=1 and b._flag=1 ";
                using (var ds = conn.Query(query))
                {
                    return ds.Fill<CheckPalletSerial>().OrderBy(s => s.serial_pack_lucid).ToList();
                }
            }
        }
        /// <summary>
        /// 获取最近以来异常订单及关联产线信息
        /// </summary>
        /// <param name="time">月份</param>
        public List<WorkInfoWithOrder> GetOrderAndWorkInfo(Factory[] fectories, string time)
        {
            List<WorkInfoWithOrder> result = new List<WorkInfoWithOrder>();
            // The argument is a month in yyyy-MM form. The string bounds are the previous and next
            // months: OutTime > previous month admits every text starting with that prefix, and
            // OutTime < next month excludes the next month. The stock-out window therefore spans
            // two months.
            var date = Convert.ToDateTime(time).AddMonths(-1);
            var timeBegin = date.ToString("yyyy-MM");
            date = Convert.ToDateTime(time).AddMonths(1);
            var timeEnd = date.ToString("yyyy-MM");
            // The stamp bounds, used for returns, cover only the given month: the first second of
            // day 1 up to 23:59:59 of the last day. The last day is found by adding a month and
            // subtracting a day, which handles 28, 30 and 31 day months alike.
            var stampBegin = Convert.ToDateTime(time + "-01 00:00:00").Stamp();
            date = Convert.ToDateTime(time + "-01 00:00:00").AddMonths(1);
            date = date.AddDays((-1));
            var stampEnd = Convert.ToDateTime(date.ToString("yyyy-MM-dd") + " 23:59:59").Stamp();

            foreach (var fectory in fectories)
            {
                // Reads every work order with its order code, used only as a lookup table for the
                // warehouse rows.
                string polyquery = $@"select wo_code WorkId,wo_ord_code OrderId from workorder";

                // Finds distinct work orders that had stock-out of materials with a change rate
                // inside the two-month string window. OrderId is returned empty and filled in from
                // the poly lookup below.
                string whquery = $@"select distinct a.WorkOrder WorkId, '' OrderId from (
                            select rs.WorkOrder,sum(rs.StockOutQty)qty,rs.MaterialCode,rm.vchangerate from rm_stock_out_log rs
                            left join rm_material rm  on rs.MaterialCode = rm.Code
                            where rm.vchangerate is not null and  rs.OutTime>'{timeBegin}' and rs.OutTime <'{timeEnd}'
                            group by rs.WorkOrder, rm.vchangerate,rs.MaterialCode) a left join rm_material b on a.MaterialCode = b.Code
                            left join (select  workOrder,sum(cast(b.SumNumber as decimal)) qty from  rm_stock_return  a left join rm_stock_return_pbatch b on a._key = b.StockReturnKey
                            where a._flag = 1 and b._flag = 1 and a._created > {stampBegin} and a._created < {stampEnd}
                            group by  workOrder) c on a.WorkOrder= c.workOrder";
                // PolyDB returns null when the factory has no poly database, and such a factory is
                // skipped.
                using (var mes = PolyDB(fectory.Key))
                {
                    if (mes == null) continue;
                    List<WorkInfoWithOrder> polyResult = new List<WorkInfoWithOrder>();
                    using (var reader = mes.Query(polyquery))
                    {
                        polyResult = reader.Fill<WorkInfoWithOrder>().ToList();
                    }
                    List<WorkInfoWithOrder> whResult = new List<WorkInfoWithOrder>();

                    // The warehouse connection opens while the poly one is still held. A factory
                    // without WhDB is skipped, and continue still disposes both clients because it
                    // leaves their using blocks.
                    using (var wh = WhDB(fectory.Key))
                    {
                        if (wh == null) continue;
                        using (var reader = wh.Query(whquery))
                        {

                            whResult = reader.Fill<WorkInfoWithOrder>().ToList();

                        }

                    }
                    if (whResult.Count > 0)
                    {

                        // Each warehouse work order becomes one row, using the order id of the
                        // first poly work order with the same WorkId, or an empty string when none
                        // matches. Factories are appended in input order.
                        foreach (var item in whResult)
                        {
                            result.Add(new WorkInfoWithOrder
                            {
                                WorkId = item.WorkId,
                                OrderId = polyResult.Where(j => j.WorkId == item.WorkId)?.FirstOrDefault()?.OrderId ?? ""
                            });
                        }
                    }
                }
            }
            return result;
        }

        public string DealCheckPallet(string profile, string dbName, string key, string status, string serialnbr, string name)
        {
            var Source = GetFactoryDB(profile, dbName);
            using (var conn = Source.Connect())
            {


                // serialnbr is a list joined by ','. Serials that are missing or inactive are
                // simply absent from the result.
                string sqlSerial = $@"select a.serial_nbr,a.pallet_nbr from serial a   where a.serial_nbr in ('{EscapeSqlList(serialnbr)}') and  a._flag=1  ";
                var ds = conn.Query<DealCheckSerial>(sqlSerial);
                Dictionary<string, string> dicSerial = new Dictionary<string, string>();

                // Groups the found serials by pallet into comma-joined strings. S1 and S2 on P1
                // with S3 on P2 give P1 mapped to "S1,S2" and P2 mapped to "S3".
                foreach (var item in ds)
                {
                    if (dicSerial.ContainsKey(item.pallet_nbr))
                    {
                        string vl = dicSerial[item.pallet_nbr];
                        dicSerial[item.pallet_nbr] = vl + "," + item.serial_nbr;
                    }
                    else
                    {
                        dicSerial.Add(item.pallet_nbr, item.serial_nbr);
                    }
                }
                // The header update writes the check's status, the checker name and the audit
                // time, a Stamp of now, in one statement.
                var upcheck = $"update pallet_check set audit_status='{EscapeSql(status)}' ,checker = '{EscapeSql(name)}' ,audit_time = {DateTime.Now.Stamp()} where check_nbr='{EscapeSql(key)}' and _flag=1";

                var UpdataAbnormal = new StringBuilder();

                foreach (var item in dicSerial)
                {
                    // One statement per abnormal pallet, joined with semicolons into a single
                    // batch. Each statement marks that pallet NG and records its serials.
                    UpdataAbnormal.Append("update   pallet_check_pallet set audit_status ='NG' , abnormal_serial_nbr='" + EscapeSql(item.Value) + "'  where _flag=1 and check_nbr='" + EscapeSql(key) + "' and pack_pallet='" + EscapeSql(item.Key) + "';");
                }

                // Only pallets that are still unaudited receive the submitted status.
                string checks = "update   pallet_check_pallet set audit_status ='" + EscapeSql(status) + "'   where _flag=1 and check_nbr='" + EscapeSql(key) + "' and (audit_status is null or audit_status ='') ";
                // Order matters. The NG statements run before the blanket update, so pallets just
                // marked NG already have a status and are left alone by it, while the rest of the
                // check gets the submitted status. The lambda returns the first failing
                // statement's message, or an empty string when all three succeed.
                return conn.InTransaction(() =>
                {
                    var up = conn.Execute(upcheck, null);
                    if (!up.Success)
                    {
                        return up.Message;
                    }
                    var dou = conn.Execute(UpdataAbnormal.ToString(), null);
                    if (!dou.Success)
                    {
                        return dou.Message;
                    }

                    var check = conn.Execute(checks);
                    if (!check.Success)
                    {
                        return check.Message;
                    }
                    return "";
                });
            }

        }

        #region 业务参数
        /// <summary>
        /// 获取业务参数
        /// </summary>
        public Grades[] GetGradeByFactorykey(string key)
        {

            // Lists every active category joined to this factory's active level. A category the
            // factory has no level for still appears, with null grade, factory key, profile and
            // alias.
            string sqlstr = $@"SELECT 
                            b._factory_key as factorykey,
                            c._profile as profile,
                            c._alias as alias,
                            a._name as name,
                            b._grade as grade
                            FROM  _grade_category a 
                            LEFT JOIN  _plant_level b on b._category_name  = a._name and b._flag = 1  and b._factory_key = '{EscapeSql(key)}'
                            LEFT JOIN _poly_fectory c on c._key = b._factory_key
                            WHERE a._flag = 1 ";
            using (var reader = Dao.Query(sqlstr))
            {
                // A failed query throws with the reader's message instead of returning an empty
                // array.
                if (!reader.Success)
                    throw new Exception(reader.Message);
                return reader.Fill<Grades>();
            }
        }
        /// <summary>
        /// 新增业务参数模板
        /// </summary>
        public string AddGrades(GradeCategory grade)
        {

            return Dao.Insert(grade, true);
        }

        public GradeCategory[] ListGrades()
        {
            return Dao.Query<GradeCategory>(1L);
        }

        /// <summary>
        /// 删除业务参数模板
        /// </summary>
        public string DeleteGrades(string key)
        {
            // Calls SetFlag with 2 instead of deleting the row. GetGradeByFactorykey lists only
            // categories whose _flag is 1.
            return Dao.SetFlag<GradeCategory>(key, 2L);
        }
        /// <summary>
        /// 新增工厂业务参数
        /// </summary>
        public string InsertFactoryGrade(Grades grade)
        {
            // factorykey is trimmed, so surrounding spaces do not reach the stored key; a null
            // factorykey throws NullReferenceException. Created and Updated both take the Lucid()
            // text of the current time.
            PlantLevel plantLevel = new PlantLevel()
            {
                Flag = 1,
                factoryKey = grade.factorykey.Trim(),
                categoryName = grade.name,
                Grade = grade.grade,
                Created = System.DateTime.Now.Lucid(),
                Updated = System.DateTime.Now.Lucid()
            };
            return Dao.Insert(plantLevel, true);


        }
        /// <summary>
        /// 修改工厂业务参数
        /// </summary>
        public int UpdateFactoryGrade(Grades grade)
        {
            // An empty grade voids the level instead of storing an empty value. _flag becomes 0
            // and _updated uses the database's GETDATE(), while the other branch writes a Lucid()
            // time from this machine.
            if (string.IsNullOrEmpty(grade.grade))
            {
                //作废
                string sql = "update _plant_level set _grade = '" + EscapeSql(grade.grade) + "' ,_flag = 0 ,_updated = GETDATE()  where _factory_key = '" + EscapeSql(grade.factorykey.Trim()) + "' and _category_name ='" + EscapeSql(grade.name) + "'";
                var execute = Dao.Execute(sql);

                if (!execute.Success)
                    throw new Exception(execute.Message);
                // Zero matched rows is an error in both branches, with a message naming the alias
                // and category. Otherwise the method returns the matched row count.
                if (execute.Rows < 1)
                    throw new Exception(grade.alias + "," + grade.name + "没有匹配到可更新的行");
                return execute.Rows;
            }
            else
            {
                // Neither branch filters on _flag, so a level voided earlier is still matched.
                // This branch sets the grade and leaves _flag as it was.
                string sql = "update _plant_level set _grade = '" + EscapeSql(grade.grade) + "' ,_updated = '" + System.DateTime.Now.Lucid() + "'  where _factory_key = '" + EscapeSql(grade.factorykey.Trim()) + "' and _category_name ='" + EscapeSql(grade.name) + "'";
                var execute = Dao.Execute(sql);

                if (!execute.Success)
                    throw new Exception(execute.Message);
                if (execute.Rows < 1)
                    throw new Exception(grade.alias + "," + grade.name + "没有匹配到可更新的行");
                return execute.Rows;
            }

        }

        /// <summary>
        /// 修改工厂基础信息
        /// </summary>
        public int UpdateFactoryInfo(Factory factory)
        {
            // StockAudit is written unquoted, so its value must be numeric text for the statement
            // to parse, while the text fields are escaped and quoted. The row is matched by _key
            // only, and zero matched rows throws.
            string sql = string.Format("update _poly_fectory set _alias = '{0}' ,_code = '{1}',_desc='{2}',_stockaudit={3}  where _key = '{4}' "
                , EscapeSql(factory.Alias), EscapeSql(factory.Code), EscapeSql(factory.Desc), factory.StockAudit, EscapeSql(factory.Key));

            var execute = Dao.Execute(sql);

            if (!execute.Success)
                throw new Exception(execute.Message);
            if (execute.Rows < 1)
                throw new Exception(factory.Alias + "," + factory.Code + "没有匹配到可更新的行");
            return execute.Rows;
        }

        #endregion

        #region 变量

        public Variable[] ListVariable(Factory factory)
        {
            // A null factory passes a null key on unchanged; the same forwarding applies to the
            // get and set overloads below.
            return ListVariable(factory != null ? factory.Key : null);
        }

        public Variable GetVariable(Factory factory, string field)
        {
            return GetVariable(factory != null ? factory.Key : null, field);
        }

        public string SetVariable(Factory factory, string field, string value)
        {
            return SetVariable(factory != null ? factory.Key : null, field, value);
        }

        public Variable[] ListVariable(string factoryKey)
        {
            var vars = Dao.ListVariable(factoryKey);
            // Sorts by Field with CompareTo only when the list has entries; a null or empty result
            // is returned as is.
            if (vars.NotEmpty()) vars.Sort(delegate (Variable a, Variable b) { return a.Field.CompareTo(b.Field); });
            return vars;
        }

        public Variable GetVariable(string factoryKey, string field)
        {
            return Dao.GetVariable(factoryKey, field);
        }

        public string SetVariable(string factoryKey, string field, string value)
        {
            return Dao.SetVariable(factoryKey, field, value);
        }

        #endregion

        #region 防伪码
        /// <summary>
        /// 获取SecurityCode信息
        /// </summary>
        public SecurityCode ListSecurityCode(string profile)
        {
            using (var dao = new Accessor())
            {
                // Returns the newest row for the profile, by id descending; top 1 limits it to one
                // row, and no match gives null. A fresh Accessor is used and disposed.
                string sql = $"select top 1 * from securitycode where _profile='{EscapeSql(profile)}'  ORDER BY id desc";
                return dao.Query<SecurityCode>(sql).ToList().FirstOrDefault();
            }
        }
        /// <summary>
        /// 新增,更新防伪码
        /// </summary>
        public string AddSecurityCode(SecurityCode[] data)
        {
            // Builds ('a','b') from the serial numbers, escaping each one.
            var serialNbr = "('" + string.Join("','", data.Select(s => EscapeSql(s.serial_nbr))) + "')";
            // The first element's profile is used for the whole batch. data must be non-empty,
            // because an empty array makes data[0] throw IndexOutOfRangeException.
            var profile = data[0]?.Profile;
            string query = $"select * from securitycode  where _profile= '{EscapeSql(profile)}' and  serial_nbr in {serialNbr}";
            List<SecurityCode> ds = new List<SecurityCode>();
            using (var dao = new Accessor())
            {
                ds = dao.Query<SecurityCode>(query).ToList();
            }
            List<SecurityCode> inserts = new List<SecurityCode>();
            List<SecurityCode> updates = new List<SecurityCode>();
            // When no existing rows are found, every item is inserted.
            if (ds.Count() == 0)
            {
                inserts = data.ToList();
            }
            else
            {
                foreach (var d in data)
                {
                    // Existing rows are matched by serial number within the first element's
                    // profile. A matched item takes the row's key and a new Updated stamp; the
                    // others are inserted.
                    var result = ds.Find(s => s.serial_nbr == d.serial_nbr && s.Profile == profile);
                    if (result != null)
                    {
                        d.Key = result.Key;
                        d.Updated = DateTime.Now.Stamp();
                        updates.Add(d);
                    }
                    else
                    {
                        inserts.Add(d);
                    }
                }
            }

            using (var dao = new Accessor())
            {
                // Both calls run even if the first fails. The result is empty on success, or the
                // failure messages concatenated with their insert and update prefixes.
                var insertReuslt = dao.Insert(inserts);
                var updateResult = dao.Update(updates);

                string res = "";
                if (!insertReuslt.Success)
                {
                    res += "防伪码新增失败:" + insertReuslt.Message;
                }
                if (!updateResult.Success)
                {
                    res += "防伪码更新失败:" + updateResult.Message;
                }

                return res;
            }
        }
        /// <summary>
        ///  获取流水码返回二维码信息
        /// </summary>
        public List<SerialSInfo> GetSecurityCode(string seralNo)
        {
            // Matches the serial in any profile, so the list can hold one entry per profile.
            string query = $"select serial_nbr,_profile,qr_code,final_grade from securitycode where serial_nbr = '{EscapeSql(seralNo)}'";

            var serialInfo = new List<SerialSInfo>();
            using (var dao = new Accessor())
            {
                serialInfo = dao.Query<SerialSInfo>(query).ToList();
            }
            return serialInfo;
        }
        #endregion
        #region 获取MES数据集

        /// <summary>
        /// 根据nccpk唯一值获取数据
        /// </summary>
        [Caption("根据nccpk唯一值获取数据")]
        public BizProduct GetDataByNccPk(string nccPk)
        {
            // Shared by the lookups in this region: empty input returns null, a failed query
            // throws SqlException built from the reader, more than one active row throws, and
            // otherwise the single row or null is returned.
            if (nccPk.IsEmpty()) return null;

            // Table<BizProduct>() supplies the table name for the model type, and only rows with
            // _flag = 1 are considered.
            string query = "select * from " + Table<BizProduct>() + " where _flag = 1 " +
                            " and nccpk = '" + EscapeSql(nccPk) + "'";

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<BizProduct>();


                // Duplicates are treated as a data error rather than picking one of them.
                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 NccPk =【" + nccPk + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }
        /// <summary>
        /// 根据nccpk唯一值获取数据
        /// </summary>
        [Caption("根据nccpk唯一值获取数据")]
        public BizMaterial GetMaterialByNccPk(string nccPk)
        {
            if (nccPk.IsEmpty()) return null;

            string query = "select * from " + Table<BizMaterial>() + " where _flag = 1 " +
                            " and nccpk = '" + EscapeSql(nccPk) + "'";

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<BizMaterial>();


                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 NccPk =【" + nccPk + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据编码唯一值获取数据
        /// </summary>
        [Caption("根据编码唯一值获取数据")]
        public OptionSource GetUnitByCode(string code)
        {
            if (code.IsEmpty()) return null;

            // Limited to the Unit option group, so the same code in another group is not found.
            string query = "select * from " + Table<OptionSource>() + " where _flag = 1 and group_code = 'Unit'  " +
                            " and Code = '" + EscapeSql(code) + "'";

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<OptionSource>();


                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 单位编码 =【" + code + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// 检查合同号是否存在
        /// </summary>
        [Caption("检查合同号是否存在")]
        public Contract GetContractByCode(string contractNo)
        {
            if (contractNo.IsEmpty()) return null;

            string query = "select * from " + Table<Contract>() + " where _flag = 1" +
                            " and contract_no = '" + EscapeSql(contractNo) + "'";

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<Contract>();

                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 合同号 =【" + contractNo + "】，请检查。");
                }
                // Unlike the other lookups here, a missing contract throws instead of returning
                // null; empty input still returns null.
                if (result.Length == 0)
                {
                    throw new Exception("数据库未找到合同号 =【" + contractNo + "】，请检查。");
                }
                return result.First();
            }
        }
        /// <summary>
        /// 检查销售需求单是否存在
        /// </summary>
        [Caption("检查销售需求单是否存在")]
        public SaleRequire GetSaleRequireByCode(string bill_no)
        {
            if (bill_no.IsEmpty()) return null;

            string query = "select * from " + Table<SaleRequire>() + " where _flag = 1 " +
                            " and bill_no = '" + EscapeSql(bill_no) + "'";

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<SaleRequire>();


                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 销售需求单 =【" + bill_no + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// 检查到货通知单是否存在
        /// </summary>
        [Caption("检查到货通知单是否存在")]
        public NoticeOfArrival GetNoticeOfArrivalNo(string document_no)
        {
            if (document_no.IsEmpty()) return null;

            string query = "select * from " + Table<NoticeOfArrival>() + " where _flag = 1 ";
            if (!document_no.IsEmpty())
            {
                query = query + "  and document_no = '" + EscapeSql(document_no) + "'";
            }

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<NoticeOfArrival>();


                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 到货通知单 =【" + document_no + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// 获货通知单信息
        /// </summary>
        [Caption("获取货通知单信息")]
        public NoticeOfArrivalDetail[] GetNoticeOfArrivalDetailByArrivalKey(string arrivalKey)
        {
            // Returns all active detail lines of one arrival document, oldest _created first.
            // There is no duplicate check, because a document has many lines.
            string query = "select * from " + Table<NoticeOfArrivalDetail>() + " where _flag = 1 and document_key = '" + EscapeSql(arrivalKey) + "'";

            using (var reader = Source.Query(query + " order by _created"))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                return reader.Fill<NoticeOfArrivalDetail>();
            }
        }

        /// <summary>
        /// 获货通知单信息
        /// </summary>
        [Caption("获取货通知单信息")]
        public NoticeOfArrivalDetail[] GetNoticeOfArrivalDetail(string beginTime)
        {
            // beginTime is compared as a quoted literal, so it must be in a form the database can
            // compare directly with _created.
            string query = "select * from " + Table<NoticeOfArrivalDetail>() + " where _flag = 1 and _created >= '" + EscapeSql(beginTime) + "'";

            using (var reader = Source.Query(query + " order by _created"))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                return reader.Fill<NoticeOfArrivalDetail>();
            }
        }

        /// <summary>
        /// 检查IQC是否存在
        /// </summary>
        [Caption("检查IQC是否存在")]
        public IQC GetIQC(string batch_no)
        {
            if (batch_no.IsEmpty()) return null;

            string query = "select * from " + Table<IQC>() + " where _flag = 1 ";
            if (!batch_no.IsEmpty())
            {
                query = query + "  and receiving_batch_no = '" + EscapeSql(batch_no) + "'";
            }

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<IQC>();


                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 到货批次号 =【" + batch_no + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// 检查离岸、签收通知是否存在
        /// </summary>
        [Caption("检查离岸、签收通知是否存在")]
        public List<OAOffshoreForm> GetOffshoreForm(string containerNo, int exFactoryStatus, string ContractPartyBranch)
        {
            // An empty container number returns null rather than an empty list. The other two
            // filters always apply, and exFactoryStatus is written as a number.
            if (containerNo.IsEmpty()) return null;

            string query = $"select * from {Table<OAOffshoreForm>()} where _flag = 1 and container_no = '{EscapeSql(containerNo)}' and ex_factory_status = {exFactoryStatus} and contract_party_branch = '{EscapeSql(ContractPartyBranch)}' ";

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                return reader.Fill<OAOffshoreForm>().ToList();
            }
        }
        /// <summary>
        /// 检查BoxIQC是否存在
        /// </summary>
        [Caption("检查BoxIQC是否存在")]
        public BoxIQC GetBoxIQC(string batch_no)
        {
            // Same lookup as GetIQC, but against the BoxIQC table.
            if (batch_no.IsEmpty()) return null;

            string query = "select * from " + Table<BoxIQC>() + " where _flag = 1 ";
            if (!batch_no.IsEmpty())
            {
                query = query + "  and receiving_batch_no = '" + EscapeSql(batch_no) + "'";
            }

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<BoxIQC>();


                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 到货批次号 =【" + batch_no + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }
        /// <summary>
        /// 检查RmStoreReturnIQC是否存在
        /// </summary>
        [Caption("检查RmStoreReturnIQC是否存在")]
        public BoxIQC GetRmStoreReturnIQC(string StockReturnNo, string PBatchNo, string contract_party_branchstring)
        {
            // All three values are required, and any empty one returns null. Rows must match all
            // three, and more than one match throws.
            if (StockReturnNo.IsEmpty() || PBatchNo.IsEmpty() || contract_party_branchstring.IsEmpty()) return null;

            string query = "select * from " + Table<BoxIQC>() + " where _flag = 1 ";
            if (!StockReturnNo.IsEmpty())
            {
                query = query + "  and stockReturnNo = '" + EscapeSql(StockReturnNo) + "'";
            }
            if (!PBatchNo.IsEmpty())
            {
                query = query + "  and pBatchNo = '" + EscapeSql(PBatchNo) + "'";
            }
            if (!contract_party_branchstring.IsEmpty())
            {
                query = query + "  and contract_party_branchstring = '" + EscapeSql(contract_party_branchstring) + "'";
            }

            using (var reader = Source.Query(query))
            {
                if (!reader.Success)
                {
                    throw new SqlException(reader);
                }
                var result = reader.Fill<BoxIQC>();


                if (result.Length > 1)
                {
                    throw new Exception("数据库中存在重复的 退库单信息 =【" + StockReturnNo + "】，请检查。");
                }

                return result.FirstOrDefault();
            }
        }
        #endregion
        #region 获取WMS数据集
        /// <summary>
        /// 获取采购入库单
        /// </summary>
        [Caption("获取采购入库单")]
        public List<PurchaseReceiptDetail> GetPurchaseReceiptData(string time)
        {
            string where = "";


            // When given, time is parsed by Convert.ToDateTime and turned into a Stamp for
            // rs._updated; an unparsable value throws FormatException.
            if (!string.IsNullOrWhiteSpace(time))
            {
                long stamp = Convert.ToDateTime(time).Stamp();

                where += string.Format(" and rs._updated >= {0}", stamp);
            }
            List<PurchaseReceiptDetail> result = new List<PurchaseReceiptDetail>();
            // Only factories whose Profile has no underscore are queried; every export below
            // repeats this rule. ListFactory also fills empty aliases.
            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
              {
                  return !x.Profile.Contains('_');
              }).ToList();
            if (fectories.Count > 0)
            {
                // The query reads [mes_group].[dbo] tables by three-part names, so each warehouse
                // database must sit on the same SQL Server instance as mes_group. nassistnum comes
                // back empty and is computed below.
                string query = $@"select 
 distinct rs._key as 'key', --入库单明细
 rb.nccStorageInCode as nccReturnNO, --NCC采购入库单号
 rb.Number as number, --WMS采购入库批次号
 '' as pk_org,--采购主体编码
 --if(rnd.csourcetranstype = '21-Cxx-01','45-Cxx-01','45-Cxx-02') as ctrantypeid,--出入库类型
 (case when rnd.csourcetranstype = '21-Cxx-01' then '45-Cxx-01' else '45-Cxx-02' end) as ctrantypeid,
 rnd.ywy as cbizid,--业务员
 ac._name as '业务员姓名',
 ac._department as cdptid,--部门
 od.departmentName as '部门名称',
 rnd.supplier_code as supplier_cod, --原厂供应商编码
 rnd.agency_supplier_code as agency_supplier_code,--入库供应商编码
 --rnd.supplier_code asagency_supplier_code,--入库供应商编码
 rt.Code as cwarehouseid,--仓库编码
 rt.Name,
 rb.WarehousingTime as realTime,--实际操作时间（入库）
 rs._updated as dbilldate,--对接NCC入库时间
 rb.MaterialCode as cmaterialoid,--物料编码
 rb.cunitid as cunitid,--主单位
 op1.Remark,--主单位中文
 op2.Remark,--辅单位中文
 rb.castunitid as castunitid,--辅单位
 rb.vchangerate as vchangerate,--换算
 rb.FormerReceiveNum as nnum,--实际入库主数量 
 '' as nassistnum,--辅数量需要计算
 rnd.csourcebillhid,--来源单据表头主键
 rnd.csourcebillbid,--来源单据表体主键
 rnd.cfirstbillhid,--源头单据表头主键
 rnd.cfirstbillbid,--源头单据表体主键
 rnd.csourcetype,-- 来源单据类型
 rnd.csourcetranstype,--来源单据交易类型
 rnd.cfirsttype,--源头单据类型
 rnd.cfirsttranstype--源头单据交易类型
from 
rm_stock_in_log rs --入库记录
left join rm_material_batch rb on rs.BatchId = rb._key  -- 物料
left join rm_notice_of_arrival_detail rnd on rb.Noticedetailkey = rnd._key -- 到货通知单明细
left join rm_notice_of_arrival rn on rnd.document_key = rn._key --到货通知单
left join rm_stock rt on rb.StockId = rt._key
left join rm_options op1 on rb.cunitid = op1.Code and op1._flag = 1
left join rm_options op2 on rb.castunitid = op2.Code and op2._flag = 1
left join [mes_group].[dbo].[_account_user] ac on rnd.ywy = ac.id
left join [mes_group].[dbo].[oa_department] od on ac._department = od.id
WHERE rs._flag = 1 and rb._flag = 1 and rb.status >= 5" + where;

                foreach (var fectory in fectories)
                {
                    // GetSource must find the WhDB record, because Connect is called on it
                    // directly. The null check below only covers a Connect that returns null.
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<PurchaseReceiptDetail>(query);
                        if (ds.Length > 0)
                        {
                            foreach (var item in ds)
                            {
                                // pk_org is filled from the factory's company code, because the
                                // query returns an empty string for it.
                                item.pk_org = fectory.oa_companycode;
                                if (!item.vchangerate.IsEmpty())
                                {
                                    // Rows with a change rule get a converted auxiliary quantity;
                                    // other rows keep whatever nassistnum the query returned.
                                    item.nassistnum = CalculatingAuxiliaryQuantity(item.vchangerate, item.nnum);
                                }
                            }
                            result.AddRange(ds);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取材料出库单数据
        /// </summary>
        [Caption("获取材料出库单数据")]
        public List<MaterialDeliverySheetDetail> GetMaterialDeliverySheet(string time)
        {
            string where = "";
            // time is appended unquoted and unconverted, so it must already be a value that
            // rol.CreateTime compares against directly.
            if (!string.IsNullOrWhiteSpace(time))
            {
                where += " and rol.CreateTime >= " + time;
            }

            List<MaterialDeliverySheetDetail> result = new List<MaterialDeliverySheetDetail>();
            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                // Only lines with an active parent record are returned: parent_key must be set and
                // the main row must be active.
                string query = $@"select 
	rol._key as 'key',
	rolm.NccReturnNO as nccReturnNO,
	rolm.bill_no,
	'' as pk_org,
	rt.Code as cwarehouseid,
	ac.id as cbizid,
	rolm.DepartmentCodeOne as cdptid,
	cm1.Code AS supplier_cod,--原厂供应商编码
	cm2.Code AS agency_supplier_code,--入库供应商编码
	rolm.CreateTime as realTime,
	rolm.OutTime as dbilldate,
	rol.MaterialCode as cmaterialoid,
	rol.cunitid,
	rol.castunitid,
	rol.vchangerate,
	rol.StockOutQty as nnum,
	rol.cast_stockout_qty as nassistnu,
	rolm.SaleOrder as sale_order,
	rolm.WorkOrder as workorder,
	rolm.Project as project
	from rm_stock_out_log rol 
	left join rm_stock_out_log_main rolm on rol.parent_key = rolm._key
	left join rm_material_batch rb on rol.BatchId = rb._key
	LEFT JOIN [mes_group].[dbo].[_account_user] ac ON rolm.OperatorKey = ac._key
	LEFT JOIN rm_stock rt ON rolm.StockId = rt._key
	LEFT JOIN [mes_group].[dbo].[biz_supplier] bz1 on rb.SupplierId = bz1._key
	LEFT JOIN [mes_group].[dbo].[biz_company] cm1 on bz1.company_key = cm1._key
	LEFT JOIN [mes_group].[dbo].[biz_supplier] bz2 on rb.AgentSupplierId = bz2._key
	LEFT JOIN [mes_group].[dbo].[biz_company] cm2 on bz2.company_key = cm2._key
	WHERE rol._flag = 1 and rol.parent_key is not null and rol.parent_key <> '' and rolm._flag = 1" + where;
                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<MaterialDeliverySheetDetail>(query);
                        if (ds.Length > 0)
                        {
                            foreach (var item in ds)
                            {
                                item.pk_org = fectory.oa_companycode;
                                result.Add(item);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取产成品入库数据
        /// </summary>
        [Caption("获取产成品入库数据")]
        public List<ReceiptOfFinishedGoodsDetail> GetReceiptOfFinishedGoods(string time)
        {
            List<ReceiptOfFinishedGoodsDetail> result = new List<ReceiptOfFinishedGoodsDetail>();
            string where = "";
            // As in GetMaterialDeliverySheet, time is appended as raw text, here for
            // app.confirm_stockin_time.
            if (!string.IsNullOrWhiteSpace(time))
            {
                where += " and app.confirm_stockin_time >= " + time;
            }
            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                // _updated holds milliseconds since the epoch, and DATEADD takes an int. The query
                // therefore adds _updated / 60000 minutes first and the leftover milliseconds
                // second, from a base of 1970-01-01 08:00, that is UTC+8. For 90061: 1 minute plus
                // 30061 ms gives 08:01:30, formatted by style 120 as yyyy-mm-dd hh:mi:ss. nnum is
                // count(*) of assembly rows per grouped line.
                string query = $@"select app._key as 'key',
app.nccStorageInCode as nccReturnNo,
app.applyId as applyid,
'' as pk_org,
app.nccOutType as vtrantypecode,
app.user_nick as cbizid,
app.nccDepartment as cdptid,
case when app.supplier_key is not null and app.supplier_key <> '' then app.supplier_key 
when h.local_factory is not null then h.local_factory
when app._profile is not null then app._profile end as cvendorid,
CONVERT(VARCHAR(20),DATEADD (MS ,app._updated % 60000 ,DATEADD(MI,app._updated / 60000,'1970-01-01 08:00:00.000')),120)as realTime,
app.confirm_stockin_time as dbilldate,
rm.Code as cmaterialoid,
rm.cunitid,
rm.castunitid,
rm.vchangerate,
count(*) as nnum,
0 as nassistnum,
was.sale_order,
was.workorder,
app.project
from wh_apply app
left join wh_pack_pallets pp on app._key = pp.applyKey 
left join wh_assembly_status was on pp._key = was.pallet_key 
left join rm_material rm on rm.Code = was.materialCode
left join wh_cr_movepallet_log h on h._key = pp.cr_key
WHERE app._flag = 1 and app.status = 2 and pp._flag = 1 and was._flag = 1 and rm._flag = 1 " + where + @"
GROUP BY app._key,app.nccStorageInCode,app.applyId,app.nccOutType,app.user_nick,
app.nccDepartment,app.confirm_stockin_time,rm.Code,rm.cunitid,rm.castunitid,rm.vchangerate,
was.sale_order,was.workorder,app.project,app._updated,app.supplier_key,h.local_factory,app._profile";


                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<ReceiptOfFinishedGoodsDetail>(query).ToList();
                        if (ds.Count > 0)
                        {

                            // The SQL can return several rows for one apply key, one per
                            // combination of the grouped columns. They are folded into one line
                            // per key: nnum is summed and every other field is taken from the
                            // first row.
                            foreach (var item in ds.GroupBy(j => j.key))
                            {
                                var firstItem = item.First();
                                ReceiptOfFinishedGoodsDetail detail = new ReceiptOfFinishedGoodsDetail();
                                detail.key = item.Key;
                                detail.nccReturnNO = firstItem.nccReturnNO;
                                detail.applyid = firstItem.applyid;
                                detail.pk_org = fectory.oa_companycode;
                                detail.vtrantypecode = firstItem.vtrantypecode;
                                detail.cbizid = firstItem.cbizid;
                                detail.cdptid = firstItem.cdptid;
                                detail.cvendorid = firstItem.cvendorid;
                                detail.realTime = firstItem.realTime;
                                detail.dbilldate = firstItem.dbilldate;
                                detail.cmaterialoid = firstItem.cmaterialoid;
                                detail.cunitid = firstItem.cunitid;
                                detail.castunitid = firstItem.castunitid;
                                detail.vchangerate = firstItem.vchangerate;
                                detail.nnum = item.Select(x => x.nnum).Sum();
                                // With a rule, the auxiliary quantity is converted; without one,
                                // it equals the main quantity.
                                if (firstItem.vchangerate.NotEmpty())
                                {
                                    detail.nassistnum = CalculatingAuxiliaryQuantity(detail.vchangerate, detail.nnum);
                                }
                                else
                                    detail.nassistnum = detail.nnum;
                                detail.sale_order = firstItem.sale_order;
                                detail.workorder = firstItem.workorder;
                                detail.project = firstItem.project;
                                result.Add(detail);
                            }
                        }
                    }
                }
            }
            return result;
        }

        [Caption("获取形态转换单数据")]
        public List<FormTransferSheetDetail> GetFormTransferSheet(string time)
        {
            List<FormTransferSheetDetail> result = new List<FormTransferSheetDetail>();
            string where = "";
            string where1 = "";
            if (!string.IsNullOrWhiteSpace(time))
            {
                // One stamp filters both queries: rl._created for raw-material changes and
                // wl._created for warehouse changes.
                var stamp = Convert.ToDateTime(time).Stamp();
                where += string.Format(" and rl._created >= {0}", stamp);
                where1 += string.Format(" and wl._created >= {0}", stamp);
            }
            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                // Raw-material changes: quantities come from the detail qty, 0 when null, and the
                // old batch is found through the new batch's OrangeBatchNo.
                string query = $@"select 
rl._key as 'key',
rl.NccReturnNO as nccReturnNo,
'' as pk_org,
rs.Code as cwarehouseid,
rl.operators as coutbsor,
ac._department as cdptid,
bc.Code as supplier_code,
bc1.Code as agency_supplier_code,
CONVERT(VARCHAR(20),DATEADD (MS ,rl._updated % 60000 ,DATEADD(MI,rl._updated / 60000,'1970-01-01 08:00:00.000')),120)as realTime,
rl.bill_date as dbilldate,
-- 旧物料
rb1.MaterialCode as oldMaterialoid,
rb1.cunitid as oldcunitid,
rb1.castunitid as oldcastunitid,
rb1.vchangerate as oldvchangerate,
iif(rld.qty is null,0,rld.qty) as oldnnum,
0 as oldnassistnum,
-- 新物料
rb.MaterialCode as newMaterialoid,
rb.cunitid as newcunitid,
rb.castunitid as newcastunitid,
rb.vchangerate as newvchangerate,
iif(rld.qty is null,0,rld.qty) as newnnum,
0 as newnassistnum
from rm_material_change_log rl 
left join rm_material_change_detail_log rld on rl._key = rld.parent_key
left join rm_material_batch rb on rld.newbatchno = rb.Number
left join rm_material_batch rb1 on rb1.Number = rb.OrangeBatchNo
left join rm_stock rs on rb.StockId = rs._key
left join [mes_group].[dbo].[_account_user] ac on rl.user_key = ac._key
--left join [mes_group].[dbo].[oa_department] od on ac._department = od.id
left join [mes_group].[dbo].[biz_supplier] bs on rb.SupplierId = bs._key
left join [mes_group].[dbo].[biz_company] bc on bs.company_key = bc._key
left join [mes_group].[dbo].[biz_supplier] bs1 on rb.AgentSupplierId = bs1._key
left join [mes_group].[dbo].[biz_company] bc1 on bs1.company_key = bc1._key
WHERE rl._flag = 1 " + where;

                // Warehouse changes return one row per changed pallet detail with zero quantities;
                // the quantities are derived below by counting rows.
                string query1 = $@"select 
wl._key as 'key',
wl.NccReturnNO as nccReturnNo,
'' as pk_org,
rs.Code as cwarehouseid,
--wl.stock_code,--同上
wl.Operators as coutbsor,
ac._department as cdptid,
h.local_factory as supplier_code,
h.local_factory as agency_supplier_code,
CONVERT(VARCHAR(20),DATEADD (MS ,wl._updated % 60000 ,DATEADD(MI,wl._updated / 60000,'1970-01-01 08:00:00.000')),120)as realTime,
wl.bill_date as dbilldate,
-- 旧物料
wld.old_material_code as oldMaterialoid,
rm1.cunitid as oldcunitid,
rm1.castunitid as oldcastunitid,
rm1.vchangerate as oldvchangerate,
0 as oldnnum,
0 as oldnassistnum,
-- 新物料
wld.new_material_code as newMaterialoid,
rm2.cunitid as newcunitid,
rm2.castunitid as newcastunitid,
rm2.vchangerate as newvchangerate,
0 as newnnum,
0 as newnassistnum
from wh_material_change_log wl 
left join wh_material_change_detail_log wld on wl._key = wld.parent_key
left join wh_pack_pallets wp on wld.pallet_key = wp._key
left join rm_stock rs on wp.warehouse_key = rs._key
left join wh_cr_movepallet_log h on h._key = wp.cr_key
left join [mes_group].[dbo].[_account_user] ac on wl.user_key = ac._key
left join rm_material rm1 on wld.old_material_code = rm1.Code
left join rm_material rm2 on wld.new_material_code = rm2.Code
--left join wh_assembly_status ws on wld.serial_key = ws._key
WHERE wl._flag = 1 and rm1._flag = 1 and rm2._flag = 1 " + where1;

                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<FormTransferSheetDetail>(query).ToList();

                        foreach (var item in ds)
                        {
                            item.pk_org = fectory.oa_companycode;
                            // The auxiliary quantity is converted only when the quantity is
                            // positive and a rule is present; otherwise it copies the main
                            // quantity.
                            if (item.oldnnum > 0 && !string.IsNullOrWhiteSpace(item.oldvchangerate))
                            {

                                item.oldnassistnum = CalculatingAuxiliaryQuantity(item.oldvchangerate, item.oldnnum);
                            }
                            else
                            {
                                item.oldnassistnum = item.oldnnum;
                            }
                            if (item.newnnum > 0 && !string.IsNullOrWhiteSpace(item.newvchangerate))
                            {
                                item.newnassistnum = CalculatingAuxiliaryQuantity(item.newvchangerate, item.newnnum);
                            }
                            else
                            {
                                item.newnassistnum = item.newnnum;
                            }
                        }
                        result.AddRange(ds);
                        var ds1 = wh.Query<FormTransferSheetDetail>(query1).ToList();
                        // Groups the warehouse rows by key, and the row count becomes both the old
                        // and the new quantity, so three detail rows give nnum 3. Here an empty
                        // rule gives 0 through CalculatingAuxiliaryQuantity rather than the count.
                        foreach (var item in ds1.GroupBy(j => j.key))
                        {
                            var firstItem = item.First();
                            FormTransferSheetDetail detail = new FormTransferSheetDetail();
                            detail.key = item.Key;
                            detail.nccReturnNO = firstItem.nccReturnNO;
                            detail.pk_org = fectory.oa_companycode;
                            detail.cwarehouseid = firstItem.cwarehouseid;
                            detail.coutbsor = firstItem.coutbsor;
                            detail.cdptid = firstItem.cdptid;
                            detail.supplier_code = firstItem.supplier_code;
                            detail.agency_supplier_code = firstItem.agency_supplier_code;
                            detail.realTime = firstItem.realTime;
                            detail.dbilldate = firstItem.dbilldate;
                            detail.oldMaterialoid = firstItem.oldMaterialoid;
                            detail.oldcunitid = firstItem.oldcunitid;
                            detail.oldcastunitid = firstItem.oldcastunitid;
                            detail.oldvchangerate = firstItem.oldvchangerate;
                            detail.oldnnum = item.Count();
                            detail.oldnassistnum = CalculatingAuxiliaryQuantity(firstItem.oldvchangerate, item.Count());
                            detail.newMaterialoid = firstItem.newMaterialoid;
                            detail.newcunitid = firstItem.newcunitid;
                            detail.newcastunitid = firstItem.newcastunitid;
                            detail.newvchangerate = firstItem.newvchangerate;
                            detail.newnnum = item.Count();
                            detail.newnassistnum = CalculatingAuxiliaryQuantity(firstItem.newvchangerate, item.Count());
                            result.Add(detail);
                        }
                        result.AddRange(ds1);
                    }
                }
            }
            return result;
        }

        [Caption("获取转库单数据")]
        public List<StorageTransferOrderDetail> GetStorageTransferOrder(string time)
        {
            string where = "";
            // time is appended raw and compared with rtr.CreateTime.
            if (!string.IsNullOrWhiteSpace(time))
            {
                where += " and rtr.CreateTime >= " + time;
            }
            List<StorageTransferOrderDetail> result = new List<StorageTransferOrderDetail>();
            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                // Two SELECTs are joined by union. The first covers pallets moved between
                // different warehouses, taking the latest active assembly status per pallet via
                // row_number over _key descending. The second covers raw-material transfers
                // between different warehouses. The time condition follows the second WHERE, so it
                // limits only the raw-material rows, and union drops identical rows.
                string query = $@"SELECT
	wwr._key AS 'key',
	wwr.NccReturnNO AS nccReturnNo,
	wwr.create_name AS coutbsor,
CASE
		
		WHEN wa.supplier_key IS NOT NULL 
		AND wa.supplier_key <> '' THEN
			wa.supplier_key 
			WHEN wcml.local_factory IS NOT NULL THEN
			wcml.local_factory 
			WHEN wa._profile IS NOT NULL THEN
			wa._profile 
		END AS supplier_code,
	CASE
			
			WHEN wa.supplier_key IS NOT NULL 
			AND wa.supplier_key <> '' THEN
				wa.supplier_key 
				WHEN wcml.local_factory IS NOT NULL THEN
				wcml.local_factory 
				WHEN wa._profile IS NOT NULL THEN
				wa._profile 
			END AS agency_supplier_code,
/*CONVERT (
				VARCHAR ( 20 ),
				DATEADD( MS, wwr._updated % 60000, DATEADD( MI, wwr._updated / 60000, '1970-01-01 08:00:00.000' ) ),
				120 
			) AS realTime,*/
			wwr._updated AS realTime,
			wwr._updated AS dbilldate,--产成品没有记录对接ncc时间
			tt.materialCode AS materialoid,
			rm.cunitid,
			rm.castunitid,
			rm.vchangerate,
			wpp.pallet_qty AS nnum,
			0 AS oldnassistnum,
			rs1.Code AS cwarehouseid,
			rs2.Code AS cotherwhid 
		FROM
			wh_warehousing_record wwr
			LEFT JOIN wh_pack_pallets wpp ON wwr.pack_pallet_key = wpp._key
			LEFT JOIN wh_apply wa ON wpp.applyId = wa.applyId
			LEFT JOIN wh_cr_movepallet_log wcml ON wpp.cr_key = wcml._key
			LEFT JOIN rm_stock rs1 ON wwr.from_warehouse_key = rs1._key
			LEFT JOIN rm_stock rs2 ON wwr.warehouse_key = rs2._key 
			LEFT JOIN (
			SELECT
				t.materialCode,
				t.pallet_key 
			FROM
				( SELECT wh_assembly_status.*, row_number ( ) OVER ( partition BY pallet_key ORDER BY _key DESC ) rn FROM wh_assembly_status WHERE _flag = 1 ) t 
			WHERE
				rn = 1 
			) as tt on wpp._key = tt.pallet_key
			LEFT JOIN rm_material rm ON tt.materialCode = rm.Code
		WHERE
			wwr._flag = 1 
			AND wwr.warehouse_key IS NOT NULL 
			AND wwr.from_warehouse_key IS NOT NULL 
	AND wwr.warehouse_key <> wwr.from_warehouse_key and rm._flag = 1
	union 
	-- 原材料
	select rtr._key as 'key',
	rtr.NccReturnNO as nccReturnNO,
	rtr.WarehousePeo as coutbsor,
	c1.Code as supplier_code,
	c2.Code as agency_supplier_code,
	iif(rtr._updated is null,'',CONVERT(VARCHAR(20),DATEADD (MS ,rtr._updated % 60000 ,DATEADD(MI,rtr._updated / 60000,'1970-01-01 08:00:00.000')),120))as realTime,
	iif(rtr._updated is null,'',CONVERT(VARCHAR(20),DATEADD (MS ,rtr._updated % 60000 ,DATEADD(MI,rtr._updated / 60000,'1970-01-01 08:00:00.000')),120))as dbilldate,
	rmb.MaterialCode as materialoid,
	rmb.cunitid,
	rmb.castunitid,
	rmb.vchangerate,
	rtr.Num as nnum,
	0 as oldnassistnum,
	rs1.Code as cwarehouseid,
	rs2.Code as cotherwhid
	from rm_transfer_record rtr 
	left join rm_material_batch rmb on rtr.BatchNO = rmb.Number
	left join [mes_group].[dbo].[biz_supplier] b1 on rmb.SupplierId = b1._key
	left join [mes_group].[dbo].[biz_company] c1 on b1.company_key = c1._key
	left join [mes_group].[dbo].[biz_supplier] b2 on rmb.AgentSupplierId = b2._key
	left join [mes_group].[dbo].[biz_company] c2 on b2.company_key = c2._key
	left join rm_stock rs1 on rtr.Warehouse = rs1._key
	left join rm_stock rs2 on rtr.NewWarehouse = rs2._key
	WHERE rtr._flag = 1 and rtr.Warehouse is not null and rtr.NewWarehouse is not null and rtr.Warehouse <> rtr.NewWarehouse " + where;

                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<StorageTransferOrderDetail>(query).ToList();
                        foreach (var item in ds)
                        {
                            // Every row gets oldnassistnum from its rule and nnum; an empty rule
                            // or zero quantity gives 0.
                            item.oldnassistnum = CalculatingAuxiliaryQuantity(item.vchangerate, item.nnum);
                        }
                        result.AddRange(ds);
                    }
                }
            }
            return result;
        }
        [Caption("获取销售出库单数据")]
        public List<GetSalesOutReceiptDetail> GetSalesOutReceipt(string time)
        {
            List<GetSalesOutReceiptDetail> result = new List<GetSalesOutReceiptDetail>();
            string where = "";
            string where1 = "";
            if (!string.IsNullOrWhiteSpace(time))
            {
                where += " and lm.CreateTime >= " + time;
                // The same argument is used in two forms: raw text for lm.CreateTime and a Stamp
                // of the parsed time for wc._created.
                where1 += string.Format(" and wc._created >= {0}", Convert.ToDateTime(time).Stamp());
            }

            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                // Raw-material sales return one row per sale log line, with checknumber as the
                // quantity. pk_org comes from joining the factory table by rm_profile rather than
                // from the loop.
                string query = $@"SELECT lm._key as 'key',
lm.NccReturnNO as nccReturnNo,
lm.bill_no,
pf.oa_companycode AS pk_org,
rs.Code as cwarehouseid,
au.id as cbizid,
au._department as cdptid,
c1.Code as supplier_code,
c2.Code as agency_supplier_code,
CONVERT(VARCHAR(20),DATEADD (MS ,lm._updated % 60000 ,DATEADD(MI,lm._updated / 60000,'1970-01-01 08:00:00.000')),120)as realTime,
lm.bill_date as dbilldate,
mb.MaterialCode as cmaterialoid,
mb.cunitid,
mb.castunitid,
mb.vchangerate,
sl.checknumber as nnum,
0 as nassistnum
FROM rm_material_sale_log_main lm 
LEFT JOIN rm_material_sale_log sl on lm._key = sl.main_key
LEFT JOIN [mes_group].[dbo].[_poly_fectory] pf ON lm.rm_profile = pf._profile
LEFT JOIN rm_material_batch mb on sl.batchno = mb.Number
left JOIN rm_stock rs on mb.StockId = rs._key
left join [mes_group].[dbo].[_account_user] au on lm.operatorKey = au._key
left join [mes_group].[dbo].[biz_supplier] b1 on mb.SupplierId = b1._key
left join [mes_group].[dbo].[biz_company] c1 on b1.company_key = c1._key
left join [mes_group].[dbo].[biz_supplier] b2 on mb.AgentSupplierId = b2._key
left join [mes_group].[dbo].[biz_company] c2 on b2.company_key = c2._key
WHERE lm._flag = 1 and sl._flag = 1 and mb._flag = 1 " + where;

                // Finished-goods containers with status 3. The quantity is carried in pallet_qty
                // while nnum is 0; the grouping below fills nnum from pallet_qty.
                string query1 = $@"SELECT
	wc._key AS 'key',
	wc.bill_code AS nccReturnNo,
	wc.code AS bill_no,
	pf.oa_companycode AS pk_org,
	rs.Code AS cwarehouseid,
	ac.id AS cbizid,
	ac._department AS cdptid,
CASE
		
		WHEN wa.supplier_key IS NOT NULL 
		AND wa.supplier_key <> '' THEN
			wa.supplier_key 
			WHEN h.local_factory IS NOT NULL THEN
			h.local_factory 
			WHEN wa._profile IS NOT NULL THEN
			wa._profile 
		END AS supplier_code,
		CASE
		
		WHEN wa.supplier_key IS NOT NULL 
		AND wa.supplier_key <> '' THEN
			wa.supplier_key 
			WHEN h.local_factory IS NOT NULL THEN
			h.local_factory 
			WHEN wa._profile IS NOT NULL THEN
			wa._profile 
		END AS agency_supplier_code,
		CONVERT (
			VARCHAR ( 20 ),
			DATEADD( MS, wc._updated % 60000, DATEADD( MI, wc._updated / 60000, '1970-01-01 08:00:00.000' ) ),
			120 
		) AS realTime,
		wc.bill_date AS dbilldate,
		wb.material_code AS cmaterialoid,
		rm.cunitid,
		rm.castunitid,
		rm.vchangerate,
		wpp.pallet_qty,--托盘组件数量,用来计算主辅数量
		0 AS nnum,
		0 AS nassistnum 
	FROM
		wh_container wc
		LEFT JOIN [mes_group].[dbo].[_poly_fectory] pf ON wc._profile = pf._profile
		LEFT JOIN wh_combine wm ON wc._key = wm.container_key
		LEFT JOIN wh_pack_pallets wpp ON wm.pallet_key = wpp._key
		LEFT JOIN wh_apply wa ON wpp.applyId = wa.applyId
		LEFT JOIN wh_cr_movepallet_log h ON wpp.cr_key = h._key
		LEFT JOIN rm_stock rs ON wpp.warehouse_key = rs._key
		LEFT JOIN [mes_group].[dbo].[_account_user] ac ON wc.creator_key = ac._key
		LEFT JOIN wh_delivery_batch wb ON wc.batch_key = wb._key
		LEFT JOIN rm_material rm ON wb.material_code = rm.Code 
	WHERE
		wc._flag = 1 
		AND wc.status = 3
	AND rm._flag = 1 " + where1;
                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<GetSalesOutReceiptDetail>(query).ToList();
                        var ds1 = wh.Query<GetSalesOutReceiptDetail>(query1).ToList();
                        if (ds.Count > 0)
                        {

                            // Raw-material rows are grouped by document, warehouse, suppliers and
                            // material together, so one document with two materials yields two
                            // lines. nnum is summed per group and then converted.
                            foreach (var item in ds.GroupBy(j => new
                            {
                                j.key,
                                j.nccReturnNO,
                                j.bill_no,
                                j.pk_org,
                                j.cwarehouseid,
                                j.supplier_code,
                                j.agency_supplier_code,
                                j.cmaterialoid
                            }))
                            {

                                GetSalesOutReceiptDetail detail = new GetSalesOutReceiptDetail();
                                detail.key = item.Key.key;
                                detail.nccReturnNO = item.Key.nccReturnNO;
                                detail.bill_no = item.Key.bill_no;
                                detail.pk_org = item.Key.pk_org;
                                detail.cwarehouseid = item.Key.cwarehouseid;
                                detail.cbizid = item.FirstOrDefault()?.cbizid ?? "";
                                detail.cdptid = item.FirstOrDefault()?.cdptid ?? "";
                                detail.supplier_code = item.Key.supplier_code;
                                detail.agency_supplier_code = item.Key.agency_supplier_code;
                                detail.realTime = item.FirstOrDefault()?.realTime ?? "";
                                detail.dbilldate = item.FirstOrDefault()?.dbilldate ?? "";
                                detail.cmaterialoid = item.Key.cmaterialoid;
                                detail.cunitid = item.FirstOrDefault()?.cunitid ?? "";
                                detail.castunitid = item.FirstOrDefault()?.castunitid ?? "";
                                detail.vchangerate = item.FirstOrDefault()?.vchangerate ?? "";
                                detail.nnum = item.Select(x => x.nnum).Sum();
                                detail.nassistnum = CalculatingAuxiliaryQuantity(detail.vchangerate, detail.nnum);
                                result.Add(detail);
                            }
                        }
                        if (ds1.Count > 0)
                        {
                            // Container rows are grouped by key alone, with pallet_qty summed into
                            // nnum and the other fields taken from the first row.
                            foreach (var item in ds1.GroupBy(j => j.key))
                            {
                                GetSalesOutReceiptDetail detail = new GetSalesOutReceiptDetail();
                                detail.key = item.Key;
                                detail.nccReturnNO = item.FirstOrDefault()?.nccReturnNO ?? "";
                                detail.bill_no = item.FirstOrDefault()?.bill_no ?? "";
                                detail.pk_org = item.FirstOrDefault()?.pk_org ?? "";
                                detail.cwarehouseid = item.FirstOrDefault()?.cwarehouseid ?? "";
                                detail.cbizid = item.FirstOrDefault()?.cbizid ?? "";
                                detail.cdptid = item.FirstOrDefault()?.cdptid ?? "";
                                detail.supplier_code = item.FirstOrDefault()?.supplier_code ?? "";
                                detail.agency_supplier_code = item.FirstOrDefault()?.agency_supplier_code ?? "";
                                detail.realTime = item.FirstOrDefault()?.realTime ?? "";
                                detail.dbilldate = item.FirstOrDefault()?.dbilldate ?? "";
                                detail.cmaterialoid = item.FirstOrDefault()?.cmaterialoid ?? "";
                                detail.cunitid = item.FirstOrDefault()?.cunitid ?? "";
                                detail.castunitid = item.FirstOrDefault()?.castunitid ?? "";
                                detail.vchangerate = item.FirstOrDefault()?.vchangerate ?? "";
                                detail.nnum = item.Select(x => x.pallet_qty).Sum();
                                detail.nassistnum = CalculatingAuxiliaryQuantity(detail.vchangerate, detail.nnum);
                                result.Add(detail);
                            }
                        }
                    }
                }
            }
            return result;
        }
        [Caption("根据发货通知单查询发货数据（成品销售）")]
        public List<ShippingDataForSaleProduct> GetShippingDataForSaleProduct(string ordNos)
        {
            List<ShippingDataForSaleProduct> result = new List<ShippingDataForSaleProduct>();
            string where = "";

            // ordNos is a list joined by ','. Without it, every active delivery batch is returned.
            if (!string.IsNullOrWhiteSpace(ordNos))
            {
                where += " and db.ord_no in ('" + EscapeSqlList(ordNos) + "')";
            }
            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                string query = $@"SELECT
	db.ord_no,
	db.batch_no,
	db.material_code AS materialCode,
	db.customer_code,
	db.customer,
	db.htlx,
	db.kjddjmid,
	wc.Code AS code,
	wc.bill_code AS nccReturnNo,
	CONVERT (
		VARCHAR ( 20 ),
		DATEADD( MS, wc._updated % 60000, DATEADD( MI, wc._updated / 60000, '1970-01-01 08:00:00.000' ) ),
		120 
	) AS realTime,
	wc.bill_date AS dbilldate,
	rm.cunitid,
	rm.castunitid,
	rm.vchangerate,
	0 as nnum,
	0 as nassistnum,
	bd.number -- 托盘组件数量，用来计算主辅数量
FROM
	wh_delivery_batch db
	LEFT JOIN wh_delivery_batch_detail bd ON db._key = bd.batch_key
	LEFT JOIN wh_container wc ON db._key = wc.batch_key
	LEFT JOIN rm_material rm on db.material_code = rm.Code
	WHERE db._flag = 1 and rm._flag = 1 " + where;

                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<ShippingDataForSaleProduct>(query).ToList();
                        if (ds.Count > 0)
                        {
                            // One line per order number: fields come from the first row and nnum
                            // is summed across the rows.
                            foreach (var item in ds.GroupBy(j => j.ord_no))
                            {
                                ShippingDataForSaleProduct detail = new ShippingDataForSaleProduct();
                                detail.ord_no = item.Key;
                                detail.batch_no = item.FirstOrDefault()?.batch_no ?? "";
                                detail.materialCode = item.FirstOrDefault()?.materialCode ?? "";
                                detail.customer_code = item.FirstOrDefault()?.customer_code ?? "";
                                detail.customer = item.FirstOrDefault()?.customer ?? "";
                                detail.htlx = item.FirstOrDefault()?.htlx ?? "";
                                detail.kjddjmid = item.FirstOrDefault()?.kjddjmid ?? "";
                                detail.code = item.FirstOrDefault()?.code ?? "";
                                detail.nccReturnNo = item.FirstOrDefault()?.nccReturnNo ?? "";
                                detail.realTime = item.FirstOrDefault()?.realTime ?? "";
                                detail.dbilldate = item.FirstOrDefault()?.dbilldate ?? "";
                                detail.cunitid = item.FirstOrDefault()?.cunitid ?? "";
                                detail.castunitid = item.FirstOrDefault()?.castunitid ?? "";
                                detail.vchangerate = item.FirstOrDefault()?.vchangerate ?? "";
                                detail.nnum = item.Select(x => x.nnum).Sum();
                                detail.nassistnum = CalculatingAuxiliaryQuantity(detail.vchangerate, detail.nnum);
                                result.Add(detail);
                            }
                        }
                    }
                }
            }
            return result;
        }

        [Caption("根据订单查询订单库存数量（生产订单）")]
        public List<OrderInventoryQuantityDetail> GetOrderInventoryQuantity(string ids)
        {
            List<OrderInventoryQuantityDetail> result = new List<OrderInventoryQuantityDetail>();
            string where = "";

            // ids is a list of sale orders joined by ','. The condition is inserted before the
            // pallet filter in the query below.
            if (!string.IsNullOrWhiteSpace(ids))
            {
                where += " and wa.sale_order in ('" + EscapeSqlList(ids) + "') ";
            }
            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                // A pallet counts if it is in one of three sets. The first two are applied pallets
                // whose apply has status 2 and pallets with no applyId, both limited to the listed
                // pallet statuses. The third is pallets in status 5 with an active other-stockout
                // of status 1.
                string query = $@"SELECT 
wa.sale_order,
wa.workorder,
wa.materialCode,
rm.cunitid,
rm.castunitid,
rm.vchangerate,
0 as nnum,
0 as nassistnum
FROM
	wh_assembly_status wa
	LEFT JOIN rm_material rm ON wa.materialCode = rm.Code and rm._flag = 1 
WHERE
	wa._flag = 1 
    " + where + @"
	AND wa.pallet_key IN (
	SELECT
		p1._key 
	FROM
		( SELECT * FROM wh_pack_pallets WHERE applyId IS NOT NULL AND applyId <> '' ) p1
		LEFT JOIN wh_apply app ON p1.applyKey = app._key 
	WHERE
		p1._flag = 1 
		AND p1.status IN ( 2, 3, 4, 21 ) 
		AND app.status = 2 UNION
		(
		SELECT
			_key 
		FROM
			wh_pack_pallets 
		WHERE
			_flag = 1 
			AND status IN ( 2, 3, 4, 21 ) 
			AND ( applyId IS NULL OR applyId = '' ) 
		) UNION
		(
		SELECT
			pp._key 
		FROM
			wh_pack_pallets pp
			LEFT JOIN wh_other_stockout_entry whentry ON pp._key = whentry.pallet_key 
			AND whentry._flag = 1
			LEFT JOIN wh_other_stockout whother ON whother._key = whentry.parent_key 
		WHERE
			pp.status = 5 
			AND pp._flag = 1 
			AND whother.status = 1 
		) 
	)";
                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<OrderInventoryQuantityDetail>(query).ToList();

                        if (ds.Count > 0)
                        {
                            // Each assembly row is one module, so the row count per sale order
                            // becomes nnum. Work order and material come from the first row, so a
                            // sale order spread over several materials reports only one of them.
                            foreach (var item in ds.GroupBy(j => j.sale_order))
                            {
                                OrderInventoryQuantityDetail detail = new OrderInventoryQuantityDetail();
                                detail.sale_order = item.Key;
                                detail.workorder = item.FirstOrDefault()?.workorder ?? "";
                                detail.materialCode = item.FirstOrDefault()?.materialCode ?? "";
                                detail.cunitid = item.FirstOrDefault()?.cunitid ?? "";
                                detail.castunitid = item.FirstOrDefault()?.castunitid ?? "";
                                detail.vchangerate = item.FirstOrDefault()?.vchangerate ?? "";
                                detail.nnum = item.Count();
                                detail.nassistnum = CalculatingAuxiliaryQuantity(detail.vchangerate, detail.nnum);
                                result.Add(detail);

                            }
                        }
                    }
                }
            }
            return result;
        }
        [Caption("根据时间查询各厂区委外组件防伪码信息（只获取完成入库的数据）")]
        public List<OemModuleSecurityCode> GetOemModuleSecurityCode(string TestTimeBegin, string TestTimeEnd)
        {
            List<OemModuleSecurityCode> result = new List<OemModuleSecurityCode>();

            var fectories = CollectionUtility.FindAll(ListFactory(), x =>
            {
                return !x.Profile.Contains('_');
            }).ToList();
            if (fectories.Count > 0)
            {
                // Half-open window: confirm_stockin_time >= begin and < end, both compared as
                // quoted text. Only completed applications of type WY count, on pallets whose
                // status is not -1 or -2, with an active outbound security-code row for the same
                // serial.
                string query = $@"SELECT c._key id,c.serial_nbr serialNbr,d.security_code securityCode,c._updated createDate
  FROM wh_apply a
  left join wh_pack_pallets b on a._key = b.applyKey
  left join wh_assembly_status c on b._key = c.pallet_key
  left join wh_assembly_status_out d on a.applyid = d.applyId and c.serial_nbr = d.serial_nbr
  where a._flag = 1 and b._flag = 1 and c._flag = 1 and d._flag = 1
  and a.status = 2 and a.applyType = 'WY'
  and b.status not in (-1, -2)
  and a.confirm_stockin_time >='{EscapeSql(TestTimeBegin)}' and a.confirm_stockin_time < '{EscapeSql(TestTimeEnd)}'";
                foreach (var fectory in fectories)
                {
                    using (var wh = GetSource(fectory.WhDB).Connect())
                    {
                        if (wh == null) continue;
                        var ds = wh.Query<OemModuleSecurityCode>(query);
                        if (ds.Count() > 0)
                        {
                            foreach (var item in ds)
                            {
                                // Adds the factory's company code and alias, which the query does
                                // not return.
                                item.factoryCode = fectory.oa_companycode;
                                item.factoryName = fectory.Alias;
                                result.Add(item);
                            }
                        }
                    }
                }
            }

            return result;
        }

        public double CalculatingAuxiliaryQuantity(string rule, double mainNum)
        {
            // A blank rule or a zero quantity returns 0, not mainNum.
            if (string.IsNullOrWhiteSpace(rule) || mainNum == 0) return 0;
            else
            {
                // The rule has the form main/assist. "1/20" with mainNum 3 gives 3 * 20 / 1 = 60.
                // A rule without '/' makes arr[1] throw IndexOutOfRangeException, and non-numeric
                // parts make the culture-dependent double.Parse throw FormatException.
                string[] arr = rule.Split('/');
                double main = double.Parse(arr[0]);
                double assist = double.Parse(arr[1]);
                // An assist of 0 returns mainNum unchanged. A main of 0 is not checked, so the
                // double division yields infinity or NaN.
                if (assist != 0 && !assist.IsNull())
                {
                    return mainNum * assist / main;
                }
                else
                    return mainNum;

            }

        }
        #endregion
        public List<MaterialTypeCorrelation> GetMaterialTypeCorrelation(Factory factory, string erpCode)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            // A null factory throws. Active rows are matched on the factory's profile and the ERP
            // code, read through a new Accessor that is disposed afterwards.
            string query = $"select * from open_mat_type_correlation where profile = '{EscapeSql(factory.Profile)}' and erp_code = '{EscapeSql(erpCode)}' and _flag = 1 ";

            var serialInfo = new List<MaterialTypeCorrelation>();
            using (var dao = new Accessor())
            {
                serialInfo = dao.Query<MaterialTypeCorrelation>(query).ToList();
            }
            return serialInfo;

        }

        public Json BoardQueryDispatch(Factory factory, string method, string path, string paraMode, Json args)
        {
            // 进入本方法后，保证 method 参数绝对是 GET 或 POST。

            // 建立请求。

            var url = factory.ReportApi + path;
            // The method name is upper-cased before parsing.
            var m = NetworkUtility.ParseHttpMethod(method.Upper());

            // GET, or POST with paraMode QueryString, puts every property of args into the URL.
            // args must not be null on this path, and each value must be non-null, because
            // GetProperties and ToString are called directly.
            if (m == HttpMethod.Get || (m == HttpMethod.Post && paraMode == "QueryString")) // GET 或以 QueryString 方式传参的 POST
            {
                var queryString = "?";
                foreach (var p in args.GetProperties()) queryString += p.Name + "=" + System.Web.HttpUtility.UrlEncode(p.Value.ToString()) + "&";
                // TrimEnd drops the trailing &, and for empty args also the lone ?. For example
                // {a:1,b:"x y"} gives ?a=1&b=x+y, because HttpUtility.UrlEncode encodes spaces as
                // +.
                queryString = queryString.TrimEnd('&', '?');
                url += queryString;
            }

            var network = new Apewer.Network.HttpClient();
            network.Method = m;
            network.Url = url;
            network.RequestHeaders = new Apewer.StringPairs();
            // Content-Type is always application/json, even when no body is sent.
            network.RequestHeaders.Add("Content-Type", "application/json");

            // A body is sent only for POST with an empty paraMode. A POST whose paraMode is
            // neither empty nor QueryString sends neither a body nor a query string.
            if (args != null && m == HttpMethod.Post && paraMode.IsEmpty())
            {
                network.RequestData = args.ToString().Bytes(null);
            }

            // 发送数据上传请求。
            var error = network.Send();
            // Send reports failure by returning an exception, which is thrown as is.
            if (error != null) throw error;

            // 解析响应。
            var requestObject = Json.From(network.ResponseData.Text(null));
            // A null parse result is treated as a non-JSON response and throws.
            if (requestObject == null) throw new Exception("报表的响应不是 JSON 格式。");

            // 返回请求。
            return requestObject;
        }

    }
}
