/*
 * Builds one JSON document of the filter options that reports offer and stores it in
 * Config.CommonConditions, running as a scheduled job. The constructor creates one list per option
 * category. It then hands the local functions FetchPoly, FetchWh and FetchMES to PerPoly, PerWh
 * and PerMES along with the poly object. Each callback receives a factory and a database client
 * and appends that database's rows to the captured lists. After the poly object is disposed, the
 * lists, the factory tree and a fixed list of tracing processes are copied into a root object,
 * serialized with Camel() applied, and assigned as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesFactory;
using One.Platform;
using One.MesGroup;
using One.MesGroup.Report;
using One.MesGroup.Poly;
using One.MesGroup.Business;

namespace One.MesGroup.Cron
{
    [Apewer.Cron(60)]
    public class 生成查询条件_公共 : One.MesGroup.Cron.生成查询条件
    {
        /// <summary>
        /// All work happens when the job creates the class. The local functions below are declared
        /// after their use, which C# allows, and they write into these lists through closures, so
        /// the lists must exist before PerPoly runs.
        /// </summary>
        public 生成查询条件_公共()
        {
            // The capacities are only initial sizes; a list grows past 1000 if a database returns
            // more rows.
            List<selectord> _ords = new List<selectord>(1000);
            List<selectwo> _wos = new List<selectwo>(1000);
            List<selectarea> _areas = new List<selectarea>(1000);
            List<selectline> _lines = new List<selectline>(1000);
            List<selectlineoptCJ> _lineoptCJs = new List<selectlineoptCJ>(1000);
            List<selectreturnValue> _returnValues = new List<selectreturnValue>(1000);
            List<selectwks> _wkss = new List<selectwks>(1000);
            List<selectconfigwks> _configwkss = new List<selectconfigwks>(1000);
            List<selectproduct> _prds = new List<selectproduct>(1000);
            List<selectstock> _stocks = new List<selectstock>(1000);
            List<selectlocation> _locations = new List<selectlocation>(1000);
            List<materialtype> _materialtypes = new List<materialtype>(1000);
            List<DefectGroup> _defect_groups = new List<DefectGroup>(1000);
            List<DefectType> _defect_types = new List<DefectType>(1000);
            List<Shift> _shifts = new List<Shift>(100);
            List<SeparatorLine> _separatorLines = new List<SeparatorLine>();
            List<SeparatorPosition> _separatorPositions = new List<SeparatorPosition>();
            List<Selectcelleff> _celleffs = new List<Selectcelleff>(1000);
            // Declared outside the using block so the factory tree is still reachable after poly
            // is disposed.
            Poly.Factory[] array = null;
            using (var poly = Poly())
            {
                array = poly.ListFactory().Tree();
                // Each category list is filled by exactly one of these callbacks, so the order of
                // the three calls does not change any list's contents. They stay inside the using
                // block because they work through the open poly object.
                PerPoly(poly, FetchPoly);//生产
                PerWh(poly, FetchWh);//仓库
                PerMES(poly, FetchMES);//MES
            }

            // 报表下钻查询条件_公共报表跳转配置
            var TracingProcess = new List<Process>();
            // The pairs keep this insertion order in the stored array, and each is serialized
            // through Process.ToJson.
            TracingProcess.Add(new Process("M10", "焊接"));
            TracingProcess.Add(new Process("M15", "叠层"));
            TracingProcess.Add(new Process("QEL", "前EL"));
            TracingProcess.Add(new Process("N30", "层压"));
            TracingProcess.Add(new Process("N40", "层压后检验"));
            TracingProcess.Add(new Process("M45", "装框"));
            TracingProcess.Add(new Process("N50", "清洗"));
            TracingProcess.Add(new Process("IV", "IV"));
            TracingProcess.Add(new Process("HEL", "后EL"));
            TracingProcess.Add(new Process("N60", "全检"));
            TracingProcess.Add(new Process("P100", "包装"));
            // 保存结果。
            Config.CommonConditions = Json.From(new root
            {
                FactoriesTree = array,
                selectords = _ords.ToArray(),
                selectwos = _wos.ToArray(),
                selectareas = _areas.ToArray(),
                selectlines = _lines.ToArray(),
                selectlineoptCJs = _lineoptCJs.ToArray(),
                selectreturnValues = _returnValues.ToArray(),
                selectwkss = _wkss.ToArray(),
                selectconfigwkss = _configwkss.ToArray(),
                selectproducts = _prds.ToArray(),
                selectstocks = _stocks.ToArray(),
                selectlocations = _locations.ToArray(),
                materialtypes = _materialtypes.ToArray(),
                DefectTypes = _defect_types.ToArray(),
                DefectGroups = _defect_groups.ToArray(),
                Shifts = _shifts.ToArray(),
                TracingProcess = TracingProcess.ToArray(),
                SeparatorLines = _separatorLines.ToArray(),
                SeparatorPositions = _separatorPositions.ToArray(),
                selectcelleffs = _celleffs.ToArray(),
            }).Camel().ToString();

            // 查询生产数据库。
            void FetchPoly(Poly.Factory factory, IDbClient db)
            {
                // 订单
                string orderSql = $@"select _profile as profile, ord_code as [order] from ord";
                // The column aliases are chosen to match property names of the target class, here
                // profile and order on selectord.
                Fetch(db, orderSql, _ords);

                // 工单
                string ordersql = $@"select _profile as profile, wo_code as workorder,wo_ord_code as saleorder from workorder";
                // Aliases map wo_code to workorder and wo_ord_code to saleorder, both properties
                // of selectwo.
                Fetch(db, ordersql, _wos);

                // 产品
                string productSql = $@"select _profile as profile, prd_code, prd_family, prd_crys, prd_cells, prd_color, prd_spec, prd_weight, prd_process from product";
                // prd_busbar is not selected, so that property of selectproduct stays unset in the
                // output.
                Fetch(db, productSql, _prds);

                // 厂区
                string areaSql = $@"select _profile as profile, area_code as areacode, area_desc as areaname from area where active_flag = 1";
                // Only rows with active_flag = 1 are kept, for areas here and for lines and
                // workstations below.
                Fetch(db, areaSql, _areas);

                // 产线
                string lineSql = $@"select _profile as profile, line_id as linecode, line_desc as linename, area_code as areacode from line where active_flag = 1";
                Fetch(db, lineSql, _lines);

                // Fetched into an array rather than straight into _wkss, so the profile switch
                // below can filter it before adding.
                selectwks[] yLSelectLines = Fetch<selectwks>(db, $@"select _profile as profile, wks_id as wkscode, wks_desc as wksname, area_code as areacode, line_id as linecode, process_code as processcode from workstation where active_flag = 1");

                // Example: for workstations with areacode "1" and "4", profile 蠡县英利 keeps only
                // "1", profiles 英利集团 and 英利集团_蠡县 keep only "4", and any other profile keeps both.
                // Comparison is by exact string, so a null areacode passes the != test and fails
                // the == test.
                switch (factory.Profile)
                {
                    case "蠡县英利":
                        {
                            yLSelectLines = CollectionUtility.FindAll(yLSelectLines, x => x.areacode != "4");
                            foreach (var item in yLSelectLines)
                            {
                                // Rows with an empty profile take the factory's profile; the
                                // default branch below adds its rows without this fill-in.
                                if (item.profile.IsEmpty()) item.profile = factory.Profile;
                            }
                            _wkss.AddRange(yLSelectLines);
                            break;
                        }
                    case "英利集团":
                    case "英利集团_蠡县":
                        {
                            yLSelectLines = CollectionUtility.FindAll(yLSelectLines, x => x.areacode == "4");
                            foreach (var item in yLSelectLines)
                            {
                                if (item.profile.IsEmpty()) item.profile = factory.Profile;
                            }
                            _wkss.AddRange(yLSelectLines);
                            break;
                        }
                    default:
                        _wkss.AddRange(yLSelectLines);
                        break;
                }

                //不良
                {
                    // The fully qualified type is needed because the nested DefectGroup class
                    // shadows One.MesFactory.DefectGroup inside this class. Rows are narrowed to
                    // this factory's profile and to Enabled == 1, ordered by GroupDesc, then
                    // copied into the nested class so only profile, id and description reach the
                    // JSON.
                    var fgs = db.List<One.MesFactory.DefectGroup>(1);
                    fgs = CollectionUtility.FindAll(fgs, x => x.Profile == factory.Profile);
                    fgs = CollectionUtility.FindAll(fgs, x => x.Enabled == 1);
                    fgs.Ascend(x => x.GroupDesc);
                    _defect_groups.AddRange(fgs.Select(x => new DefectGroup { Profile = x.Profile, GroupId = x.GroupId, GroupDesc = x.GroupDesc }).ToArray());
                }
                {
                    // Same filtering and projection as the defect groups, ordered by TypeDesc.
                    // GroupId is kept so a type can be matched to its group.
                    var fts = db.List<One.MesFactory.DefectType>(1);
                    fts = CollectionUtility.FindAll(fts, x => x.Profile == factory.Profile);
                    fts = CollectionUtility.FindAll(fts, x => x.Enabled == 1);
                    fts.Ascend(x => x.TypeDesc);
                    _defect_types.AddRange(fts.Select(x => new DefectType { Profile = x.Profile, GroupId = x.GroupId, TypeId = x.TypeId, TypeDesc = x.TypeDesc }).ToArray());
                }

                // 班次设置
                {
                    // Unlike defects, shifts are not filtered on Enabled. The flag is copied
                    // instead, so consumers can tell disabled shifts apart. Rows are ordered by
                    // ShiftType.
                    var ss = db.List<One.MesFactory.Shift>(1);
                    ss = CollectionUtility.FindAll(ss, x => x.Profile == factory.Profile);
                    ss.Ascend(x => x.ShiftType);
                    _shifts.AddRange(ss.Select(x => new Shift { Profile = x.Profile, Enabled = x.Enabled, ShiftType = x.ShiftType, ShiftDesc = x.ShiftDesc, StartTime = x.StartTime, EndTime = x.EndTime, IsNextDay = x.IsNextDay }).ToArray());
                }

            }

            // The warehouse queries do not return factory identity, so each callback stamps the
            // current factory's profile, key and alias onto every fetched row.
            void FetchWh(Poly.Factory factory, IDbClient db)
            {
                // 仓库
                string stock_Select = $@"select _key as stock_key, name as stock_name, code as stock_code from rm_stock where _flag = 1 and status = 1";
                Fetch<selectstock>(db, stock_Select, _stocks, (item) =>
                {
                    item.profile = factory.Profile; item.factory_key = factory.Key; item.factory_alias = factory.Alias;
                });

                // 库位
                string _selectLocations = $@"select distinct a._key as location_key,a.LocationName as location_name,b._key as stock_key, b.name as stock_name, b.code as stock_code,c.Remark as stock_type
                                         from rm_stock_location a
                                         left join rm_stock b on b._key = a.StockId
                                         left join rm_options c on c._key = b.Type
                                         where a._flag=1 and b._flag=1 and b.status = 1 ";
                // The b._flag and b.status conditions in WHERE drop locations whose stock row is
                // missing, so the join to rm_stock acts like an inner join. rm_options stays
                // optional, and stock_type is null when no option row matches.
                Fetch<selectlocation>(db, _selectLocations, _locations, (item) =>
                {
                    item.profile = factory.Profile; item.factory_key = factory.Key; item.factory_alias = factory.Alias;
                });

                // 物料类型
                string do_sql = $@"SELECT _key,Name,Code,ValidPeriod,ParentId,Status,rm_profile as profile FROM rm_material_type where Status = 1 and _flag = 1";
                // The query returns rm_profile as profile, but the callback overwrites it, so the
                // stored value always comes from the factory.
                Fetch<materialtype>(db, do_sql, _materialtypes, (item) => { item.profile = factory.Profile; });
            }

            // These queries name their tables with database-qualified names in mes_level2_iface
            // and mes_main, so they reach those databases through whatever connection db provides.
            void FetchMES(Poly.Factory factory, IDbClient db)
            {
                // 分片机列表
                string _selectLines = "select line_id as LineId, line_desc as LineDesc from mes_level2_iface.dbo.separator_lines where active_flag = 1 order by line_id";
                // Converting return_value to int makes DISTINCT and ORDER BY numeric. For example,
                // values 10 and 2 come out as 2 then 10 rather than in text order.
                string _selectReturnValues = "select distinct convert(int, return_value) as ReturnValue from mes_level2_iface.dbo.separator_positions where active_flag = 1 order by convert(int, return_value)";
                Fetch<SeparatorLine>(db, _selectLines, _separatorLines, item => { item.Profile = factory.Profile; });
                Fetch<SeparatorPosition>(db, _selectReturnValues, _separatorPositions, item => { item.Profile = factory.Profile; });

                // Reads the same separator_lines table as _selectLines, but adds area_code and
                // uses the lowercase aliases of selectlineoptCJ. This query has no ORDER BY.
                string _dose = @"select line_id as linecode,line_desc as linename,area_code as areacode from mes_level2_iface.dbo.separator_lines where active_flag = 1  ";
                Fetch<selectlineoptCJ>(db, _dose, _lineoptCJs, item => { item.profile = factory.Profile; });
                // DISTINCT here covers the value and description pair, so one return value with
                // two descriptions yields two rows.
                string _dose2 = @"select  distinct return_value as returnValue ,separator_pos_desc returnName from mes_level2_iface.dbo.separator_positions  where  active_flag='1'order by returnValue  ";
                Fetch<selectreturnValue>(db, _dose2, _returnValues, item => { item.profile = factory.Profile; });

                // 生产工作站
                string doselectconfigwks = @"select w.wks_id as wkscode,w.wks_desc as  wksname   from mes_main.dbo.config_workstation w left join mes_main.dbo.df_processes p on w.process_code = p.process_code where w.active_flag=1 and w.process_code = 'N30' order by area_code, line_id, p.process_seq ";
                // Only workstations with process_code N30 are listed. The join to df_processes is
                // used only to order by process_seq after area and line.
                Fetch<selectconfigwks>(db, doselectconfigwks, _configwkss, item => { item.profile = factory.Profile; });

                // 电池片效率
                string _selectCellEff = "select distinct attr_value as value from mes_main.dbo.config_mat_attr where attr_code = 'cell_eff'";
                // The distinct attribute values stored under code cell_eff become the cell
                // efficiency options.
                Fetch<Selectcelleff>(db, _selectCellEff, _celleffs, item =>
                {
                    item.profile = factory.Profile;
                    // Adds a percent sign only when it is missing. Example: "22.5" becomes "22.5%"
                    // and "22.5%" stays the same. A null value is left as it is.
                    if (item.value != null && !item.value.EndsWith("%")) item.value += "%";
                }
                );
            }
        }

        /// <summary>
        /// The single object serialized into Config.CommonConditions. Adding a category needs a
        /// property here, a list in the constructor and an assignment in its initializer.
        /// </summary>
        [Serializable]
        public sealed class root
        {
            public selectord[] selectords { get; set; }
            public selectwo[] selectwos { get; set; }
            public selectarea[] selectareas { get; set; }
            public selectline[] selectlines { get; set; }
            public selectlineoptCJ[] selectlineoptCJs { get; set; }
            public selectreturnValue[] selectreturnValues { get; set; }
            public selectwks[] selectwkss { get; set; }
            public selectconfigwks[] selectconfigwkss { get; set; }
            public selectproduct[] selectproducts { get; set; }
            public selectstock[] selectstocks { get; set; }
            public selectlocation[] selectlocations { get; set; }
            public materialtype[] materialtypes { get; set; }
            /// <summary>
            /// Holds the result of Tree() on the factory list, serialized as it is.
            /// </summary>
            public Poly.Factory[] FactoriesTree { get; set; }
            public DefectGroup[] DefectGroups { get; set; }
            public DefectType[] DefectTypes { get; set; }
            public Shift[] Shifts { get; set; }

            /// <summary>
            /// Each element serializes through Process.ToJson rather than by its properties.
            /// </summary>
            public Process[] TracingProcess { get; set; }
            public SeparatorLine[] SeparatorLines { get; set; }
            public SeparatorPosition[] SeparatorPositions { get; set; }
            /// <summary> 电池片列表 </summary>
            public Selectcelleff[] selectcelleffs { get; set; }

        }
        [Serializable]
        public sealed class selectord
        {
            public string profile { get; set; }
            public string order { get; set; }
        }
        [Serializable]
        public sealed class selectwo
        {
            public string profile { get; set; }
            public string saleorder { get; set; }
            public string workorder { get; set; }
        }
        [Serializable]
        public sealed class selectarea
        {
            public string profile { get; set; }
            public string areacode { get; set; }
            public string areaname { get; set; }
        }
        [Serializable]
        public sealed class selectline
        {
            public string profile { get; set; }
            public string linecode { get; set; }
            public string linename { get; set; }
            public string areacode { get; set; }
        }
        [Serializable]
        public sealed class selectlineoptCJ
        {
            public string profile { get; set; }
            public string linecode { get; set; }
            public string linename { get; set; }
            public string areacode { get; set; }
        }
        [Serializable]
        public sealed class selectreturnValue
        {
            public string profile { get; set; }
            public string returnValue { get; set; }
            public string returnName { get; set; }
        }
        [Serializable]
        public sealed class selectwks
        {
            public string profile { get; set; }
            public string wkscode { get; set; }
            public string wksname { get; set; }
            public string areacode { get; set; }
            public string linecode { get; set; }
            public string processcode { get; set; }
        }

        [Serializable]
        public sealed class selectconfigwks
        {
            public string profile { get; set; }
            public string wkscode { get; set; }
            public string wksname { get; set; }
        }
        [Serializable]
        public sealed class selectproduct
        {
            public string profile { get; set; }
            public string prd_code { get; set; }
            public string prd_family { get; set; }
            public string prd_crys { get; set; }
            /// <summary>
            /// Not among the columns of the product query, so it is never filled.
            /// </summary>
            public string prd_busbar { get; set; }
            public string prd_cells { get; set; }
            public string prd_color { get; set; }
            public string prd_spec { get; set; }
            public string prd_weight { get; set; }
            public string prd_process { get; set; }
        }
        [Serializable]
        public sealed class selectstock
        {
            public string profile { get; set; }
            public string factory_key { get; set; }
            public string factory_alias { get; set; }
            public string stock_key { get; set; }
            public string stock_code { get; set; }
            public string stock_name { get; set; }
        }

        [Serializable]
        public sealed class selectlocation
        {
            public string profile { get; set; }
            public string factory_key { get; set; }
            public string factory_alias { get; set; }
            public string stock_key { get; set; }
            public string stock_code { get; set; }
            public string stock_name { get; set; }
            public string stock_type { get; set; }
            public string location_key { get; set; }
            public string location_name { get; set; }
        }

        [Serializable]
        public sealed class materialtype
        {
            public string _key { get; set; }
            public string Name { get; set; }
            public string ValidPeriod { get; set; }
            public string ParentId { get; set; }
            public string Status { get; set; }
            public string profile { get; set; }
        }

        [Serializable]
        public sealed class DefectGroup
        {
            public string Profile { get; set; }
            /// <summary>
            /// Matches DefectType.GroupId and ties defect types to their group.
            /// </summary>
            public long GroupId { get; set; }
            public string GroupDesc { get; set; }

        }

        [Serializable]
        public sealed class DefectType
        {
            public string Profile { get; set; }
            public long GroupId { get; set; }
            public long TypeId { get; set; }
            public string TypeDesc { get; set; }
        }

        [Serializable]
        public sealed class Shift
        {
            public string Profile { get; set; }
            public long Enabled { get; set; }
            public string ShiftType { get; set; }
            public string ShiftDesc { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public int IsNextDay { get; set; }
        }
        /// <summary>
        /// A fixed tracing process entry, built in the constructor, that pairs a code with a
        /// description.
        /// </summary>
        public sealed class Process : IToJson
        {
            public string Code { get; set; }
            public string Desc { get; set; }
            public Process(string code, string desc) { Code = code; Desc = desc; }
            public Json ToJson()
            {
                // Serialized as a single entry built from Code and Desc, not as an object with
                // Code and Desc fields.
                return Json.From(new SingleEntry<string, string>(Code, Desc));
            }
        }
        [Serializable]
        public sealed class SeparatorLine
        {
            public string Profile { get; set; }
            public string LineId { get; set; }
            public string LineDesc { get; set; }
        }

        [Serializable]
        public sealed class SeparatorPosition
        {
            public string Profile { get; set; }
            /// <summary>
            /// Holds the int-converted value from the separator positions query, carried as a
            /// string.
            /// </summary>
            public string ReturnValue { get; set; }
        }

        [Serializable]
        public sealed class Selectcelleff
        {
            public string profile { get; set; }
            public string value { get; set; }
        }
    }
}
