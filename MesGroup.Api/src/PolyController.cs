/*
 * Exposes an HTTP API for factory (厂区) records, data sources, sync tool settings, component
 * grades, factory variables and pallet checks, all served through the one Poly.Service held in the
 * poly field and released in Dispose. Most write actions run inside
 * Require(Permission.FactoryConfig, ...), and many resolve their target through UseFactory, which
 * looks a factory up by profile first and then by key. A handler returns a Chinese message when a
 * check fails; otherwise it returns the value of Response.Set, or null after writing into
 * Response.Data. Sync-tool actions go through GetSync, which must match a sync key with its token
 * before the callback runs. The void pallet-check actions write their lists with Response.SetData
 * and write nothing when no profile is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One;
using One.MesGroup;
using One.MesGroup.Menu;
using One.MesGroup.Poly;
using One.MesFactory;

namespace One.MesGroup.Web
{
    [Caption("MES 聚合"), Api("Poly")]
    public class PolyController : ControllerBase, IDisposable
    {
        /// <summary>
        /// One service instance is shared by every action that runs on this controller object; its
        /// lifetime ends in Dispose.
        /// </summary>
        private Poly.Service poly = new Poly.Service();

        /// <summary>
        /// The service is released before base.Dispose, so nothing in the base teardown should
        /// still rely on poly.
        /// </summary>
        public override void Dispose()
        {
            poly.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Profile takes precedence over key. If a profile is sent but not found, the error is
        /// returned and the key is never tried. For example, profile=A (missing) with key=K
        /// (existing) still yields "指定的厂区不存在。".
        /// </summary>
        string UseFactory(Func<Factory, string> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            var profile = Request.Parameter("profile");
            if (profile.NotEmpty())
            {
                var factory = poly.GetFactoryByProfile(profile);
                if (factory == null) return "指定的厂区不存在。";
                return func(factory);
            }
            // The key is read from the parameter named key or factorykey and passed through
            // SafeKey before the lookup.
            var key = Request.Parameter("key", "factorykey").SafeKey();
            if (key.NotEmpty())
            {
                var factory = poly.GetFactoryByKey(key);
                if (factory == null) return "指定的厂区不存在。";
                return func(factory);
            }
            return "未指定厂区。";
        }

        [Caption("列出所有厂区")]
        public string ListFactory()
        {
            // When tree is true, the flat factory list is reshaped with Tree before it is
            // returned; otherwise it goes out as listed.
            var tree = Request.Parameter("tree").Boolean();
            var list = poly.ListFactory();
            if (tree) list = list.Tree();
            return Response.Set(list);
        }

        [Caption("获取指定厂区的信息")]
        public string GetFactory()
        {
            return UseFactory(factory => Response.Set(factory));
        }

        [Caption("添加厂区")]
        public string AddFactory()
        {
            // Profile is required and unique. Alias falls back to the profile, so profile=P with
            // no alias stores Alias=P.
            return Require(Permission.FactoryConfig, own =>
            {
            var profile = Request.Parameter("profile");
            if (profile.IsEmpty()) return "未指定有效的配置文件名称。";
            var alias = Request.Parameter("alias");
            if (alias.IsEmpty()) alias = profile;
            var code = Request.Parameter("code");
            var factory = poly.GetFactoryByProfile(profile);
            // The Factory result is tested in boolean context, so any existing factory with this
            // profile stops the add.
            if (factory) return "配置文件已存在。";

            factory = new Factory();
            factory.Profile = profile;
            factory.Alias = alias;
            factory.Code = code;
            // When a warehouse store is given, a WMS source is created before the factory is
            // saved. Its key becomes both WhDB and RmDB, and the caption defaults to the store
            // name.
            var whsource = Request.Parameter("whsourcestore");
            if(whsource.NotEmpty())
            {
                var whcaption = Request.Parameter("whsourcecaption");
                if(whcaption.IsEmpty()) whcaption = whsource;
                var source = poly.AddWmsSource(factory, whcaption, whsource, whcaption);
                factory.WhDB = source.Key;
                factory.RmDB = source.Key;
            }

            if (Owner != null) factory.Creator = Owner.Key;
            // The insert runs on a new Poly.Service that is disposed at the end of the block, not
            // on the shared poly field.
            using (var s = new Poly.Service())
            {
                var error = s.AddFactory(factory);
                if (error.NotEmpty()) return error;
                return Response.Set(factory);
            }
            });
        }

        [Caption("设置厂区别名")]
        public string SetFactoryAlias()
        {
            // The new alias is read from the alias or value parameter and applied to whichever
            // factory UseFactory resolves.
            return Require(Permission.FactoryConfig, own => UseFactory(factory => poly.SetFactoryAlias(factory.Key, Request.Parameter("alias", "value"))));
        }

        [Caption("设置厂区的启用状态")]
        public string SetFactoryEnabled()
        {
            return Require(Permission.FactoryConfig, own =>
            {
                // The status is parsed with Int64 from enabled or value, and it is parsed before
                // UseFactory runs.
                var value = Request.Parameter("enabled", "value").Int64();
                return UseFactory(factory => poly.SetFactoryEnabled(factory.Key, value));
            });
        }

        [Caption("添加数据源配置")]
        public string AddSource()
        {
            return Require(Permission.FactoryConfig, own =>
            {
                // The log line names the calling user's key and is written only when Owner is
                // present.
                if (Owner) Logger.Write("Poly", "ListSource", $"用户 {Owner.Key} 发起添加数据源配置的操作。");
                var type = Request.Parameter("type").Int32();
                // Only positive types are accepted, so a missing or zero type is rejected before
                // anything is stored.
                if (type < 1) return "指定的数据源类型无效。";
                var profile = Request.Parameter("profile");
                var alias = Request.Parameter("alias");
                var address = Request.Parameter("address");
                var store = Request.Parameter("store");
                var user = Request.Parameter("user");
                var pass = Request.Parameter("pass");
                // With no alias, the address doubles as the display name.
                if (alias.IsEmpty()) alias = address;
                var s = new Source { Profile = profile, Alias = alias, Type = type, Address = address, Store = store, User = user, Pass = pass };
                var error = poly.AddSource(s);
                if (error.NotEmpty()) return error;
                return Response.Set(s);
            });
        }

        [Caption("列出所有数据源配置")]
        public string ListSource()
        {
            return Require(Permission.FactoryConfig, user =>
            {
                if (Owner) Logger.Write("Poly", "ListSource", $"用户 {Owner.Key} 发起列出数据源的操作。");
                var list = poly.ListSource();
                return Response.Set(list);
            });
        }

        [Caption("添加代工厂（参照添加厂区）")]
        public string AddFoundry()
        {
            // A foundry (代工厂) is created as a child of an existing factory, the signing entity
            // (签约主体), found by the parent key. It inherits that factory's warehouse sources and OA
            // company fields.
            return Require(Permission.FactoryConfig, own =>
            {
            var abbr = Request.Parameter("abbr");
            var alias = Request.Parameter("alias");
            var sql_parent = Request.Parameter("parent");//签约主体
            var oaId = Request.Parameter("oaId");
            var supplier = Request.Parameter("supplier");
            var factory = poly.GetFactoryByKey(sql_parent);
            if (!factory) return "签约主体不存在。";
            #region
            string key = "";
            // Five listed parent profiles are swapped for fixed prefixes, and any other profile is
            // used unchanged. For example, parent profile P with abbr F1, alias A, oa_companycode
            // C and oaId 9 gives profile "P_F1", alias "P—A" and code "C_9".
            switch (factory.Profile)
            {
                case "英利集团":
                    key = "英利发展";
                    break;
                case "telratra":
                    key = "天津发展";
                    break;
                case "tordedor":
                    key = "衡水发展";
                    break;
                case "蠡县英利":
                    key = "蠡县发展";
                    break;
                case "保定英利":
                    key = "保定发展";
                    break;
                default:
                    key = factory.Profile;
                    break;
            }
            #endregion
            var profile = $"{key}_{abbr}";
            var cn = $"{key}—{alias}";    // 厂区名称
            var code_factory = $"{factory.oa_companycode}_{oaId}";
            // Uniqueness is checked on the built profile, so the same abbr under two parents with
            // different prefixes is allowed.
            var factoryNew = poly.GetFactoryByProfile(profile);
            if (factoryNew) return $"新增代工厂{abbr}已存在,不允许重复添加。";
            // The supplier code must match at least one supplier in the business service; zero
            // matches rejects the add.
            if (new One.MesGroup.Business.Service().ListSupplierByCode(supplier, true).Length == 0)
                return $"供应商代码{supplier}不存在。";

            factoryNew = new Factory();
            factoryNew.Profile = profile;
            factoryNew.Alias = cn;
            factoryNew.Code = code_factory;
            // Code and oa_code receive the same built value, while oa_id is copied from the
            // parent, not taken from the oaId parameter.
            factoryNew.oa_code = code_factory;
            factoryNew.oa_companycode = factory.oa_companycode;
            factoryNew.oa_id = factory.oa_id;
            factoryNew.supplier_code = supplier;//暂时存供应商代码
            factoryNew.ParentKey = factory.Key;//签约主体ID
            // The foundry is enabled at creation, and WhDB and RmDB point at the parent's sources.
            factoryNew.Enabled = 1;
            factoryNew.WhDB = factory.WhDB;
            factoryNew.RmDB = factory.RmDB;
            if (Owner != null) factoryNew.Creator = Owner.Key;
            using (var s = new Poly.Service())
            {
                var error = s.AddFactory(factoryNew);
                if (error.NotEmpty()) return error;
                return Response.Set(factoryNew);
            }
            });
        }
        [Caption("列出同步工具的配置")]
        public string ListSync()
        {
            // Listing sync configurations also requires FactoryConfig permission.
            return Require(Permission.FactoryConfig, user => Response.Set(poly.ListSync()));
        }

        [Caption("添加同步工具的配置")]
        public string AddSync()
        {
            return Require(Permission.FactoryConfig, user =>
            {
                // The owning factory key comes from factory or factoryKey after SafeKey, and an
                // empty key is rejected.
                var factory = Request.Parameter("factory", "factoryKey").SafeKey();
                if (factory.IsEmpty()) return "未指定同步工具所属的厂区。";
                var sync = new Sync();
                sync.Factory = factory;
                // Each new sync entry gets a freshly generated token, returned in the response.
                // The sync tool must send it back on every later call.
                sync.Token = TextUtility.Key();
                var error = poly.AddSync(sync);
                if (error.NotEmpty()) return error;
                return Response.Set(sync);
            });
        }

        /// <summary>
        /// Wraps every sync-tool action. It needs FactoryConfig permission plus a sync key and
        /// token, and the token comparison ignores case through Lower, so a stored "ABC" accepts
        /// "abc".
        /// </summary>
        string GetSync(Func<Sync, string> func)
        {
            return Require(Permission.FactoryConfig, user =>
            {
                var key = Request.Parameter("sync-key", "key").SafeKey();
                if (key.IsEmpty()) return "未指定同步工具。";
                var token = Request.Parameter("sync-token", "token").SafeKey();
                if (token.IsEmpty()) return "未指定令牌。";
                var sync = poly.GetSync(key);
                if (!sync) return "指定的同步工具不存在。";
                if (sync.Token.Lower() != token.Lower()) return "验证令牌失败，拒绝访问。";
                return func(sync);
            });
        }

        [Caption("加载信息", "此 API 仅由同步工具调用")]
        public string SyncLoad()
        {
            return GetSync(sync =>
            {
                // The sync object is written into Response.Data before any check, so even a
                // failing call carries it back.
                Response.Data.SetProperty("sync", Json.From(sync, true));
                var factory = poly.GetFactoryByKey(sync.Factory);
                // The factory must have both a MES and a poly source key set before the sources
                // themselves are fetched.
                if (!factory) return "未指定厂区。";
                if (factory.MesDB.IsEmpty()) return "厂区未配置 MES 数据源。";
                if (factory.PolyDB.IsEmpty()) return "厂区未配置聚合数据源。";
                var mesdb = poly.GetSource(factory.MesDB);
                var polydb = poly.GetSource(factory.PolyDB);
                // Factory and both sources are written into Response.Data before their null
                // checks, so a missing source still leaves the other entries in the response.
                Response.Data.SetProperty("factory", Json.From(factory, true));
                Response.Data.SetProperty("mesdb", Json.From(mesdb, true));
                Response.Data.SetProperty("polydb", Json.From(polydb, true));
                if (!mesdb) return "无法获取 MES 数据源。";
                if (!polydb) return "无法获取聚合数据源。";
                // Null here means every lookup succeeded and the data above is the result.
                return null;
            });
        }

        [Caption("设置 Version 属性", "此 API 仅由同步工具调用")]
        public string SyncSetVersion()
        {
            // Each SyncSet action passes the raw value parameter to the matching setter for the
            // verified sync key; SyncSetVersion is the first of these.
            return GetSync(sync => poly.SetSyncVersion(sync.Key, Request.Parameter("value")));
        }

        [Caption("设置 Trace 属性", "此 API 仅由同步工具调用")]
        public string SyncSetTrace()
        {
            return GetSync(sync => poly.SetSyncTrace(sync.Key, Request.Parameter("value")));
        }

        [Caption("设置 Comp 属性", "此 API 仅由同步工具调用")]
        public string SyncSetComp()
        {
            return GetSync(sync => poly.SetSyncComp(sync.Key, Request.Parameter("value")));
        }

        [Caption("设置 Defect 属性", "此 API 仅由同步工具调用")]
        public string SyncSetDefect()
        {
            return GetSync(sync => poly.SetSyncDefect(sync.Key, Request.Parameter("value")));
        }

        [Caption("设置 IV 属性", "此 API 仅由同步工具调用")]
        public string SyncSetIv()
        {
            return GetSync(sync => poly.SetSyncIv(sync.Key, Request.Parameter("value")));
        }

        [Caption("设置 EL 属性", "此 API 仅由同步工具调用")]
        public string SyncSetEl()
        {
            return GetSync(sync => poly.SetSyncEl(sync.Key, Request.Parameter("value")));
        }

        [Caption("设置 Pack 属性", "此 API 仅由同步工具调用")]
        public string SyncSetPack()
        {
            return GetSync(sync => poly.SetSyncPack(sync.Key, Request.Parameter("value")));
        }

        [Caption("设置厂区的 MES 数据源")]
        public string SetFactoryMesDB()
        {
            // The source key for the MES database may arrive as mesdb, source or value.
            return Require(Permission.FactoryConfig, own => UseFactory(factory => poly.SetFactoryMesDB(factory.Key, Request.Parameter("mesdb", "source", "value"))));
        }
        [Caption("设置厂区的聚合数据源")]
        public string SetFactoryPolyDB()
        {
            // The poly source key may arrive as polydb, source or value.
            return Require(Permission.FactoryConfig, own => UseFactory(factory => poly.SetFactoryPolyDB(factory.Key, Request.Parameter("polydb", "source", "value"))));
        }
        [Caption("获取厂区列表")]
        public string GetPolyList()
        {
            // No permission check is made here. Both filters are optional substring matches
            // applied in turn, so profile=A and alias=B keep only factories matching both.
            var profile = Request.Parameter("profile").ToTrim();
            var alias = Request.Parameter("alias").ToTrim();
            var list = poly.ListFactory().ToList();
            var syncList = poly.ListSync().ToList();
            if (!String.IsNullOrEmpty(profile))
            {
                // string.Contains is an ordinal, case-sensitive match.
                list = list.Where(r => r.Profile.Contains(profile)).ToList();
            }
            if (!String.IsNullOrEmpty(alias))
            {
                list = list.Where(r => r.Alias.Contains(alias)).ToList();
            }
            //同步工具表的属性合并到厂区对象
            list.ForEach(r =>
            {
                //是否同步根据 最后同步时间不为空来判断
                var item = syncList.FirstOrDefault(s => s.Factory == r.Key);
                // Only the first sync entry for a factory is merged; factories with no sync entry
                // keep their default sync fields.
                if (item != null)
                {
                    // A factory counts as synced when LastEl is anything other than the empty
                    // string. SyncTime then takes the sync's Updated value, and Version always
                    // takes LastVersion.
                    r.IsSync = item.LastEl == "" ? false : true;
                    r.SyncTime = item.LastEl == "" ? "" : item.Updated;
                    r.Version = item.LastVersion;
                }
            });
            return Response.Set(list);
        }
        [Caption("获取厂区详情")]
        public string GetPolyInfo()
        {
            // The factory is looked up by key only; unlike UseFactory, no profile fallback is
            // tried.
            var key = Request.Parameter("key").ToTrim();
            if (key.IsEmpty()) return "未指定厂区";
            //获取厂区信息
            var info = poly.GetFactoryByKey(key);
            if (info == null) return "未指定有效厂区";
            return Response.Set(info);
        }
        [Caption("修改厂区别名")]
        public string UpdateFactoryAlias()
        {
            return Require(Permission.FactoryConfig, user =>
            {
                return UseFactory(factory =>
                {
                    var value = Request.Parameter("alias", "value");//缩写
                    return poly.SetFactoryAlias(factory.Key, value);
                });
            });
        }
        [Caption("修改厂区信息")]
        public string UpdateFactoryInfo()
        {
            return Require(Permission.FactoryConfig, config =>
            {
                // Alias, code and desc are overwritten with the trimmed request values, not merged
                // with the stored ones.
                var key = Request.Parameter("key").ToTrim(); //厂区key
                var alias = Request.Parameter("alias").ToTrim();
                var code = Request.Parameter("code").ToTrim();
                var desc = Request.Parameter("desc").ToTrim(); //备注
                var stockaudit = Request.Parameter("stockaudit").ToTrim();
                if (key.IsEmpty()) return "未指定厂区";
                //取厂区信息
                var info = poly.GetFactoryByKey(key);
                if (info == null) return "未指定有效厂区";
                info.Alias = alias;
                info.Code = code;
                info.Desc = desc;
                // Only "true" in any letter case sets 1. For example, "True" gives 1, while "yes"
                // or an empty value gives 0.
                info.StockAudit = stockaudit.Lower() == "true" ? 1 : 0;
                // A result of zero or less is treated as no row updated.
                if (poly.UpdateFactoryInfo(info) <= 0) return "修改厂区信息出错";
                return Response.Set(info);
            });
        }
        [Caption("获取所有数据源配置")]
        public string GetSourceList()
        {
            return Require(Permission.FactoryConfig, user =>
            {
                var list = poly.ListSource();
                return Response.Set(list);
            });
        }
        [Caption("获取厂区对应的组件等级设置")]
        public string GetGradeByFactorykey()
        {
            // No permission check is made, and the key is passed on trimmed even when empty.
            var factorykey = Request.Parameter("key").ToTrim();

            var list = poly.GetGradeByFactorykey(factorykey);
            return Response.Set(list);
        }
        [Caption("修改厂区对应的组件等级设置")]
        public string SaveFactoryGrade()
        {
            return Require(Permission.FactoryConfig, user =>
            {
                // Each posted grade is matched by name and factory key against the factory's
                // stored grades. Unmatched items are inserted, matched ones are updated only when
                // the grade differs, and identical ones are skipped.
                foreach (var item in Request.Data.Array<Grades>(true).ToList())
                {
                    var obj = poly.GetGradeByFactorykey(item.factorykey.Trim()).ToList().Find(x => x.name == item.name && x.factorykey == item.factorykey);
                    if (obj == null)
                    {
                        // 新增
                        poly.InsertFactoryGrade(item);
                    }
                    else
                    {
                        if (obj.grade != item.grade)
                        {
                            poly.UpdateFactoryGrade(item);
                        }
                    }
                }
                // Null signals success; the posted grades are not echoed back.
                return null;
            });
        }
        [Caption("增加组件等级")]
        public string AddGrade()
        {
            return Require(Permission.FactoryConfig, user =>
             {
                 // New grades start with Flag 1, and Created and Updated take the current time in
                 // Lucid form.
                 var grade = new GradeCategory
                 {
                     Flag = 1,
                     Name = Request.Parameter("name").ToTrim(),
                     Created = DateTime.Now.Lucid(),
                     Updated = DateTime.Now.Lucid()
                 };
                 return poly.AddGrades(grade);
             }); 
        }
        [Caption("列出所有组件等级")]
        public string ListGrades()
        {
            var list = poly.ListGrades();
            return Response.Set(list);
        }
        [Caption("删除组件等级")]
        public string DeleteGrades()
        {
            return Require(Permission.FactoryConfig, own =>
            {
                // The grade to delete is named by the key or value parameter, and the service's
                // return text is the action's result.
                return poly.DeleteGrades(Request.Parameter("key", "value"));
            });
        }
        [Caption("列出厂区变量")]
        public string ListVariable()
        {
            // The list is written with Response.Set and the lambda returns null, so the response
            // carries only that list.
            return Require(Permission.FactoryConfig, own => UseFactory(factory => {var list = poly.ListVariable(factory);Response.Set(list);return null; }));
        }

        [Caption("获取厂区变量")]
        public string GetVariable()
        {
            return Require(Permission.FactoryConfig, own => UseFactory(factory =>
            {

                // The variable name may come as field or name.
                var field = Request.Parameter("field", "name");
                if (field.IsEmpty()) return "没有指定变量字段。";
                var variable = poly.GetVariable(factory, field);
                // A missing variable leaves both field and value null in Response.Data instead of
                // returning an error.
                Response.Data["field"] = variable?.Field;
                Response.Data["value"] = variable?.Value;
                return null;
            }));
        }

        [Caption("设置厂区变量")]
        public string SetVariable()
        {
            return Require(Permission.FactoryConfig, own => UseFactory(factory =>
            {
                var field = Request.Parameter("field", "name");
                if (field.IsEmpty()) return "没有指定变量字段。";
                var value = Request.Parameter("value");
                var error = poly.SetVariable(factory, field, value);
                if (error.NotEmpty()) return error;
                // The variable is read back after the write, so the response shows the value as
                // stored rather than as sent.
                var variable = poly.GetVariable(factory, field);
                Response.Data["field"] = field;
                Response.Data["value"] = variable?.Value;
                return null;
            }));
        }

        /// <summary>
        /// No permission check is made. An empty profile returns with no data written, and the
        /// warehouse list is fetched with the fixed "_rmdb" argument.
        /// </summary>
        public void GetFactoryWarehouse()
        {
            string Profile = Request.Parameter("profile").ToTrim();
            if (string.IsNullOrEmpty(Profile))
            {
                return;
            }

            List<FactoryWarehouse> FactoryWarehouses = poly.GetWarehouse(Profile, "_rmdb");
            Response.SetData(FactoryWarehouses, true);

        }

        public void GetCheckPallet()
        {
            string Profile = Request.Parameter("profile").ToTrim();
            if (string.IsNullOrEmpty(Profile)) { return; }
            // The pallet-check list is fetched with the fixed "_polydb" argument for the given
            // profile.
            List<PalletCheck> pallet_checks = poly.GetCheckPallet(Profile, "_polydb");
            Response.SetData(pallet_checks, true);
        }

        public void GetPackList()
        {
            string Profile = Request.Parameter("profile").ToTrim();
            string ckeck_nbr = Request.Parameter("check_nbr").ToTrim();
            if (string.IsNullOrEmpty(Profile)) { return; }
            // This call adds the check number, which selects the overload returning pallets for
            // that check.
            List<Pallet> pallet_checks = poly.GetCheckPallet(Profile, "_polydb", ckeck_nbr);
            Response.SetData(pallet_checks, true);
        }

        public void GetCheckPackList()
        {
            string Profile = Request.Parameter("profile").ToTrim();
            string ckeck_nbr = Request.Parameter("check_nbr").ToTrim();
            if (string.IsNullOrEmpty(Profile)) { return; }
            // The imported serials of one check are fetched by profile and check number.
            List<CheckPalletSerial> pallet_checks = poly.GetCheckPalletImport(Profile, "_polydb", ckeck_nbr);
            Response.SetData(pallet_checks, true);
        }
        public void GetPackAccessList()
        {
            string Profile = Request.Parameter("profile").ToTrim();
            string Key = Request.Parameter("key").ToTrim();
            if (string.IsNullOrEmpty(Profile)) { return; }
            // The serials are fetched by profile and a record key.
            List<CheckPalletSerial> CheckPalletSerials = poly.GetCheckPalletAccess(Profile, "_polydb", Key);
            Response.SetData(CheckPalletSerials, true);
        }

        public string DealPackCheck()
        {
            // Online is used here instead of Require(Permission.FactoryConfig, ...). The operator
            // is the owner's nickname, or empty when there is no owner.
            return Online(own =>
            {
                string Profile = Request.Parameter("profile").ToTrim();
                string Key = Request.Parameter("key").ToTrim();
                string Operator = "";
                if (Owner != null)
                {
                    Operator = Owner.Nick;
                }
                string status = Request.Parameter("status").ToTrim();
                string serialnbr = Request.Parameter("serialnbr").ToTrim();
                if (string.IsNullOrEmpty(Profile))
                {
                    return "未获取到厂区信息";
                }
                // The service's return text becomes the action's result.
                return poly.DealCheckPallet(Profile, "_polydb", Key, status, serialnbr, Operator);
            });
        }

        [Caption("列出所有供应商")]
        public string ListSupplier()
        {
            // The supplier list comes through the business service exposed by poly.
            var list = poly.Business.ListSupplier(false, true);
            return Response.Set(list);
        }

        [Caption("获取指定时间发料订单-工单")]
        public void GetOrderAndWorkInfo()
        {
            // Key may hold either a factory key or a profile. When nothing matches, the action
            // returns without writing data, and time is passed on as sent.
            string key = Request.Parameter("key");
            string time = Request.Parameter("time");
            Factory[] factory = poly.ListFactory();
            factory = factory.Where(x => key == x.Key || key == x.Profile).ToArray();
            if (factory.Length == 0)
                return;
           List<WorkInfoWithOrder> rst = poly.GetOrderAndWorkInfo(factory,time);
            Response.SetData(rst,true);
        }
    }
}
