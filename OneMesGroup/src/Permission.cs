/*
 * Defines a fixed set of named permissions as static read-only fields and finds them at run time
 * by reflection. Enumerate scans every type in every loaded assembly for public static fields of
 * type Permission. It tags each instance with the Group attribute found on the field or on its
 * declaring type, sorts the set by ID and caches it, and Get reads through that cache. ByGroup
 * regroups any permission array into fresh GroupAttribute buckets ordered by caption. Identity is
 * the ID string alone, so equality, hashing and lookup all go through it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Apewer;

namespace One.MesGroup
{
    [Serializable]
    public sealed class Permission : IToJson
    {
        /// <summary>
        /// These fields carry no Group attribute and Permission itself has none, so Enumerate
        /// leaves their group null.
        /// </summary>
        public static readonly Permission AccountAdmin = new Permission("Account_Admin", "管理账号");
        public static readonly Permission AccountAdd = new Permission("Account_Add", "添加账号");
        public static readonly Permission AccountEdit = new Permission("Account_Edit", "修改账号");
        public static readonly Permission AccountRole = new Permission("Account_Role", "绑定账号角色");
        public static readonly Permission FactoryConfig = new Permission("Factory_Config", "配置厂区");

        /// <summary>
        /// Sorted result of the last reflection scan, null until the first Enumerate call and
        /// handed out only as copies.
        /// </summary>
        private static Permission[] _cache = null;

        private string _id;
        private string _caption;
        private string _description;
        /// <summary>
        /// Set by Enumerate, not by the constructor, so it stays null on an instance until a scan
        /// has reached its field.
        /// </summary>
        private GroupAttribute _group;

        public string ID => _id;

        public string Caption => _caption;

        public string Description => _description;

        public GroupAttribute Group => _group;
        
        /// <summary>
        /// Private, so instances can only be created inside Permission and its nested classes,
        /// which is what lets Enumerate find them all through static fields.
        /// </summary>
        private Permission(string id, string caption = null, string description = null)
        {
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));
            // IDs run from 1 to 191 characters: null or empty throws ArgumentNullException, and a
            // 192-character ID throws ArgumentOutOfRangeException.
            if (id.Length > 191)
                throw new ArgumentOutOfRangeException(nameof(id));
            _id = id;
            _caption = caption;
            _description = description;
        }

        /// <summary>
        /// Hashes on the ID so that instances equal under Equals also share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The as-cast turns null and any non-Permission object into false before the IDs are
            // compared with ordinal string equality.
            if ((object)(obj as Permission) == null)
                return false;
            return _id == ((Permission)obj)._id;
        }

        /// <summary>
        /// Always writes id; caption and description are added only when NotEmpty holds for them,
        /// so readers must treat those keys as optional.
        /// </summary>
        public Json ToJson()
        {
            var json = new Json();
            json.SetProperty("id", ID);
            if (_caption.NotEmpty())
                json.SetProperty("caption", _caption);
            if (_description.NotEmpty())
                json.SetProperty("description", _description);
            return json;
        }

        public static Permission[] Enumerate(bool force = false)
        {
            // Without force, a filled cache skips the scan; returning a copy keeps callers from
            // reordering or overwriting the shared array.
            if (force == false)
            {
                if (_cache != null)
                {
                    var result = new Permission[_cache.Length];
                    _cache.CopyTo(result, 0);
                    return result;
                }
            }
            // Initial capacity only; the list grows past 1024 if more fields are found.
            var list = new List<Permission>(1024);
            var type = typeof(Permission);
            // Only assemblies already loaded into the current AppDomain are scanned, and later
            // calls reuse the cache, so permissions from an assembly loaded afterwards appear only
            // after Enumerate(true).
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var i in assembly.GetTypes(true))
                {
                    // Type-level group, the fallback for every field of this type; a nested class
                    // such as Express.Publish has its own attribute, so its fields take that group
                    // rather than the outer class's.
                    var group = i.GetAttribute<GroupAttribute>(false);
                    foreach (var field in i.GetFields(BindingFlags.Static | BindingFlags.Public))
                    {
                        // Exact type match; GetValue(null) reads the static field, which also runs
                        // the declaring type's static initializers if they have not run yet.
                        if (field.FieldType.Equals(type))
                        {
                            var permission = field.GetValue(null) as Permission;
                            if (permission != null)
                            {
                                // The field's own Group attribute wins over the type's; this
                                // writes to the shared instance, so every holder of the object
                                // sees the group after a scan.
                                permission._group = field.GetAttribute<GroupAttribute>() ?? group;
                                list.Add(permission);
                            }
                        }
                    }
                }
            }
            // CompareTo is culture-sensitive; e.g. "Account_Add" sorts before "Account_Admin"
            // because both match up to "Account_Ad" and then "d" precedes "m".
            list.Sort((Permission a, Permission b) =>
            {
                return a._id.CompareTo(b._id);
            });
            var result2 = list.ToArray();
            // The sorted array becomes the cache, and a separate copy is returned for the same
            // reason as on the cached path.
            _cache = result2;
            var result3 = new Permission[result2.Length];
            result2.CopyTo(result3, 0);
            return result3;
        }

        /// <summary>
        /// Exact, case-sensitive ID match over the enumerated list; the first call pays for the
        /// full reflection scan.
        /// </summary>
        public static Permission Get(string id)
        {
            return Enumerate().Find(i => i.ID == id);
        }

        /// <summary>
        /// Two nulls count as equal and one null as unequal; otherwise the IDs decide.
        /// </summary>
        private static bool Equals(Permission left, Permission right)
        {
            if (left == null && right == null)
                return true;
            if (left == null || right == null)
                return false;
            return left._id == right._id;
        }

        /// <summary>
        /// Lets a Permission stand directly in a condition, true when the reference is non-null,
        /// e.g. if (Permission.Get(id)).
        /// </summary>
        public static implicit operator bool(Permission permission)
        {
            return permission != null;
        }

        /// <summary>
        /// Builds new GroupAttribute buckets instead of reusing the attributes on the declaring
        /// types, so grouping never adds to those attributes' lists. For example, A and C in group
        /// wms and B with no group give two buckets: wms holding A and C, and one ungrouped bucket
        /// holding B.
        /// </summary>
        internal static GroupAttribute[] ByGroup(Permission[] permissions)
        {
            // Input for which IsEmpty holds yields an empty array rather than null.
            if (permissions.IsEmpty())
                return new GroupAttribute[] { };
            var list = new List<GroupAttribute>();
            foreach (var permission in permissions)
            {
                if (permission != null)
                {
                    // Permissions with no group all map to the same key and so share one bucket.
                    var groupId = permission._group?.ID ?? "";
                    var groupCaption = permission._group?.Caption ?? "";
                    // Linear search by ID, so the first permission seen for a group fixes that
                    // bucket's caption.
                    var group = list.Find(x => x.ID == groupId);
                    if (group == null)
                    {
                        group = new GroupAttribute(groupId, groupCaption);
                        list.Add(group);
                    }
                    group.Add(permission);
                }
            }
            // Buckets are ordered by caption, not ID, using culture-sensitive string.Compare.
            list.Sort((GroupAttribute a, GroupAttribute b) =>
            {
                return string.Compare(a.Caption, b.Caption);
            });
            foreach (var group in list)
            {
                // Within each bucket, permissions are also ordered by caption; a permission built
                // without a caption has a null one, which string.Compare puts first.
                group.Sort((Permission a, Permission b) =>
                {
                    return string.Compare(a.Caption, b.Caption);
                });
            }
            return list.ToArray();
        }

        /// <summary>
        /// Marks a static class or field with the group its permissions belong to, and also serves
        /// as the runtime bucket that ByGroup fills.
        /// </summary>
        public sealed class GroupAttribute : Attribute, IToJson
        {
            private string _id;
            private string _caption;
            private GroupAttribute _group;

            public string ID => _id;

            public string Caption => _caption;

            public GroupAttribute Group => _group;
            
            /// <summary>
            /// Returns a copy, so callers cannot change the bucket's contents; additions go through
            /// the internal Add.
            /// </summary>
            public Permission[] Permissions => _permissions.ToArray();

            private List<Permission> _permissions = new List<Permission>();

            public GroupAttribute(string id, string caption)
            {
                _id = id ?? "";
                // A null ID becomes empty and an empty caption falls back to the ID; e.g. new
                // GroupAttribute("wms", null) has the caption "wms".
                _caption = (caption.IsEmpty() == false) ? caption : _id;
            }

            public Json ToJson()
            {
                // Serializes the ID, the caption and a snapshot of the permissions through an
                // anonymous object; Json.From decides how each Permission is rendered.
                var any = new { id = ID, caption = Caption, permissions = Permissions };
                return Json.From(any);
            }

            internal void Add(Permission permission)
            {
                // Null is dropped rather than stored, so the list holds only real permissions.
                if (permission == null)
                    return;
                _permissions.Add(permission);
            }

            internal void Sort(Comparison<Permission> comparison)
            {
                // A null comparison leaves the order unchanged instead of throwing.
                if (comparison == null)
                    return;
                _permissions.Sort(comparison);
            }
        }


        /// <summary>
        /// WMS 权限
        /// </summary>
        [Group("wms", "WMS")]
        public static class WMS
        {
            /// <summary>
            /// 原料仓跨区域调拨
            /// </summary>
            public static readonly Permission WMS_Cross_Region_Transfer = new Permission("WMS_Cross_Region_Transfer", "原料仓跨区域调拨");

            /// <summary>
            /// 原料仓跨区域出库
            /// </summary>
            public static readonly Permission WMS_Cross_Region_Delivery = new Permission("WMS_Cross_Region_Delivery", "原料仓跨区域出库");

            /// <summary>
            /// 关闭发货申请
            /// </summary>
            public static readonly Permission Wms_DeliveryOrder_Break = new Permission("Wms_DeliveryOrder_Break", "关闭发货申请");

        }

        /// <summary>
        /// 物流管理
        /// </summary>
        [Group("express", "物流管理")]
        public static class Express
        {
            /// <summary>
            /// 需求发布
            /// </summary>
            [Group("express_publish", "物流管理-需求发布")]
            public static class Publish
            {
                /// <summary>
                /// 物流管理-需求发布-查看
                /// </summary>
                public static readonly Permission GroupExpressPublishView = new Permission("group_express_publish_view", "物流管理-需求发布-查看");

                /// <summary>
                /// 物流管理-需求发布-新增-国内
                /// </summary>
                public static readonly Permission GroupExpressPublishAddNative = new Permission("group_express_publish_add_native", "物流管理-需求发布-新增-国内");

                /// <summary>
                /// 物流管理-需求发布-新增-国际
                /// </summary>
                public static readonly Permission GroupExpressPublishAddInternational = new Permission("group_express_publish_add_international", "物流管理-需求发布-新增-国外");

                /// <summary>
                /// 物流管理-需求发布-下载国内模板
                /// </summary>
                public static readonly Permission GroupExpressPublishTemplateNative = new Permission("group_express_publish_template_native", "物流管理-需求发布-下载模板-国内");

                /// <summary>
                /// 物流管理-需求发布-下载国外模板
                /// </summary>
                public static readonly Permission GroupExpressPublishTemplateInternational = new Permission("group_express_publish_template_international", "物流管理-需求发布-下载模板-国外");

                /// <summary>
                /// 物流管理-需求发布-导入国内
                /// </summary>
                public static readonly Permission GroupExpressPublishImportNative = new Permission("group_express_publish_import_native", "物流管理-需求发布-导入-国内");

                /// <summary>
                /// 物流管理-需求发布-导入国外
                /// </summary>
                public static readonly Permission GroupExpressPublishImportInternational = new Permission("group_express_publish_import_international", "物流管理-需求发布-导入-国外");

                /// <summary>
                /// 物流管理-需求发布-导出
                /// </summary>
                public static readonly Permission GroupExpressPublishExport = new Permission("group_express_publish_export", "物流管理-需求发布-导出");

                /// <summary>
                /// 物流管理-需求发布-编辑
                /// </summary>
                public static readonly Permission GroupExpressPublishEdit = new Permission("group_express_publish_edit", "物流管理-需求发布-编辑");

                /// <summary>
                /// 物流管理-需求发布-分配
                /// </summary>
                public static readonly Permission GroupExpressPublishAssign = new Permission("group_express_publish_assign", "物流管理-需求发布-分配");

                /// <summary>
                /// 物流管理-需求发布-作废
                /// </summary>
                public static readonly Permission GroupExpressPublishRevoke = new Permission("group_express_publish_revoke", "物流管理-需求发布-作废");


            }

            /// <summary>
            /// 需求接收
            /// </summary>
            [Group("express_receive", "物流管理-需求接收")]
            public static class Receive
            {
                /// <summary>
                /// 物流管理-需求接收-查看
                /// </summary>
                public static readonly Permission GroupExpressReceiveView = new Permission("group_express_receive_view", "物流管理-需求接收-查看");

                /// <summary>
                /// 物流管理-需求接收-详情
                /// </summary>
                public static readonly Permission GroupExpressReceiveDetailView = new Permission("group_express_receive_detail_view", "物流管理-需求接收-查看需求详情");

                /// <summary>
                /// 物流管理-需求接收-接收权限
                /// </summary>
                public static readonly Permission GroupExpressReceiveAccept = new Permission("group_express_receive_accept", "物流管理-需求接收-接收物流需求");
            }

            /// <summary>
            /// 车辆管控
            /// </summary>
            [Group("express_vehicle", "物流管理-车辆管控")]
            public static class Vihicle
            {
                /// <summary>
                /// 物流管理-车辆管控-查看
                /// </summary>
                public static readonly Permission GroupExpressVihicleView = new Permission("group_express_vehicle_view", "物流管理-车辆管控-查看");

                /// <summary>
                /// 物流管理-车辆管控-发送短信
                /// </summary>
                public static readonly Permission GroupExpressVihicleSendSms = new Permission("group_express_vehicle_sendsms", "物流管理-车辆管控-发送短信");

                /// <summary>
                /// 物流管理-车辆管控-流程-核实车辆
                /// </summary>
                public static readonly Permission GroupExpressVihicleEventCheck = new Permission("group_express_vehicle_event_check", "物流管理-车辆管控-核对车辆");

                /// <summary>
                /// 物流管理-车辆管控-流程-装货完成
                /// </summary>
                public static readonly Permission GroupExpressVihicleEventLoad = new Permission("group_express_vehicle_event_load", "物流管理-车辆管控-装货完成");

                /// <summary>
                /// 物流管理-车辆管控-流程-是否出厂
                /// </summary>
                public static readonly Permission GroupExpressVihicleEventDelivery = new Permission("group_express_vehicle_event_delivery", "物流管理-车辆管控-是否出厂");
            }
        }

        /// <summary>
        /// PDA 菜单
        /// </summary>
        [Group("pda_menu", "PDA")]
        public static class PdaMenu
        {
            /// <summary>
            /// PDA - 原材料来料质检
            /// </summary>
            public static readonly Permission YLC_ReceiveCheck = new Permission("PdaMenu_YLC_ReceiveCheck", "PDA-原材料来料检验");

            /// <summary>
            /// PDA - 原材料收货
            /// </summary>
            public static readonly Permission YLC_Receiveing = new Permission("PdaMenu_YLC_Receiveing", "PDA-原材料收货");

            /// <summary>
            /// PDA - 原材料退库
            /// </summary>
            public static readonly Permission YLC_StockBack = new Permission("PdaMenu_YLC_StockBack", "PDA-原材料退库");

            /// <summary>
            /// PDA - 原材料入库
            /// </summary>
            public static readonly Permission YLC_StockIn = new Permission("PdaMenu_YLC_StockIn", "PDA-原材料入库");

            /// <summary>
            /// PDA - 原材料出库
            /// </summary>
            public static readonly Permission YLC_StockOut = new Permission("PdaMenu_YLC_StockOut", "PDA-原材料出库");

            /// <summary>
            /// PDA - 原材料出库-生产领料
            /// </summary>
            public static readonly Permission YLC_StockOut_Delivery = new Permission("PdaMenu_YLC_StockOut_Delivery", "PDA-生产领料出库");

            /// <summary>
            /// PDA - 成品入库
            /// </summary>
            public static readonly Permission CPC_StockIn = new Permission("PdaMenu_CPC_StockIn", "PDA-成品入库");

            /// <summary>
            /// PDA - 成品退库
            /// </summary>
            public static readonly Permission CPC_StockBack = new Permission("PdaMenu_CPC_StockBack", "PDA-成品退库");

            /// <summary>
            /// PDA - 成品-组件监装
            /// </summary>
            public static readonly Permission CPC_Inspect = new Permission("PdaMenu_CPC_Inspect", "PDA-组件监装");

            /// <summary>
            /// PDA - 成品-仓库盘点
            /// </summary>
            public static readonly Permission CPC_CheckInv = new Permission("PdaMenu_CPC_CheckInv", "PDA-仓库盘点");

            /// <summary>
            /// PDA - 原材料-其他出库 
            /// </summary>
            public static readonly Permission YLC_OtherStockOut = new Permission("PdaMenu_YLC_OtherStockOut", "PDA-原材料其他出库");

            /// <summary>
            /// PDA - 成品-托盘叠托 
            /// </summary>
            public static readonly Permission CPC_StackPallet = new Permission("PdaMenu_CPC_StackPallet", "PDA-成品托盘叠托");

            /// <summary>
            /// PDA - 成品-移库
            /// </summary>
            public static readonly Permission CPC_StockMove = new Permission("PdaMenu_CPC_StockMove", "PDA-成品移库");

            /// <summary>
            /// PDA - 成品-库存盘点  
            /// </summary>
            public static readonly Permission CPC_PalletInventory = new Permission("PdaMenu_CPC_PalletInventory", "PDA-成品库存盘点");

        }

    }
}
