/*
 * Resolves named database connections through OneProgram and prepares those databases by creating
 * model structures and secondary indexes. The parameterless initializers fetch their own
 * connection with throwException false, skip a null client, and dispose it afterwards. The
 * overloads that take a connection log and return on null, then run InitModels followed by
 * AddIndexes with that store's index table (mes_main gets indexes only). InitModels asks OneRecord
 * which model types belong to a store key. AddIndexes reads existing index names first and runs
 * only the create statements whose names are absent, logging and counting each outcome instead of
 * throwing.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One
{
    /// <summary>数据源配置表。</summary>
    public sealed class OneSources
    {
        /// <summary>获取 Source 的快捷表达式。</summary>
        /// <param name="store">数据源键。</param>
        public static IDbClient Get(string store, bool throwException = true)
        {
            // Forwards to OneProgram.GetSource; the Init wrappers below pass false and then check
            // the result for null before using it.
            return One.OneProgram.GetSource(store, throwException);
        }

        #region 属性

        /// <summary>当前 GalvevexScada 数据源配置是否可用。</summary>
        public static bool ContainsSCADA { get { return OneProgram.ContainsSource("GalvevexScada"); } }

        /// <summary>当前 EAP 数据源配置是否可用。</summary>
        public static bool ContainsEAP { get { return OneProgram.ContainsSource("eap"); } }

        /// <summary>当前 mes_level2_iface 数据源配置是否可用。</summary>
        public static bool ContainsLevel2 { get { return OneProgram.ContainsSource("mes_level2_iface"); } }
        #endregion

        /// <summary>返回到 mes_main 的连接。</summary>
        public static IDbClient MesMain(bool throwException = true) { return OneProgram.GetSource("mes_main", throwException); }

        /// <summary>返回到 mes_report 的连接。</summary>
        public static IDbClient MesReport(bool throwException = true) { return OneProgram.GetSource("mes_report", throwException); }

        /// <summary>返回到 mes_level2_iface 的连接。</summary>
        public static IDbClient MesLevel2(bool throwException = true) { return OneProgram.GetSource("mes_level2_iface", throwException); }

        /// <summary>返回到 mes_level4_iface 的连接。</summary>
        public static IDbClient MesLevel4(bool throwException = true) { return OneProgram.GetSource("mes_level4_iface", throwException); }

        /// <summary>返回到 EAPinformation 的连接。</summary>
        public static IDbClient EAPinformation(bool throwException = true) { return OneProgram.GetSource("EAPinformation", throwException); }

        /// <summary>返回到 eap 的连接。</summary>
        public static IDbClient EAP(bool throwException = true) { return OneProgram.GetSource("eap", throwException); }

        /// <summary>返回到 GalvevexScada 的连接。</summary>
        public static IDbClient GalvevexScada(bool throwException = true) { return OneProgram.GetSource("GalvevexScada", throwException); }

        /// <summary>返回到 mes_group 的连接。</summary>
        public static IDbClient MesGroup(bool throwException = true) { return OneProgram.GetSource("mes_group", throwException); }

        #region 初始化

        /// <summary>初始化所有的数据源。</summary>
        public static void InitAll()
        {
            // Passes true, so this overload takes the background branch, which writes no Done log
            // entry.
            InitAll(true);
        }

        /// <summary>初始化所有的数据源。</summary>
        public static void InitAll(bool inBackground)
        {
            // Background mode hands the three initializers to RuntimeUtility.InBackground one by
            // one, so this method fixes no order among them. The synchronous branch runs report,
            // level2 and main in sequence and logs Done after all three return. Only mes_report,
            // mes_level2_iface and mes_main are covered here; mes_group and aggregation databases
            // need their own calls with a connection.
            if (inBackground)
            {
                RuntimeUtility.InBackground(InitMesReport);
                RuntimeUtility.InBackground(InitMesLevel2);
                RuntimeUtility.InBackground(InitMesMain);
            }
            else
            {
                InitMesReport();
                InitMesLevel2();
                InitMesMain();
                Logger.Write("InitAll", "Done");
            }
        }

        #region mes_auth

        static void InitMesAuth(IDbClient mes_auth)
        {
            if (mes_auth == null)
            {
                Logger.Write("Init", "初始化 mes_auth 失败：连接无效。");
                return;
            }
        }

        #endregion

        #region mes_level2

        /// <summary>初始化数据源 mes_level2。</summary>
        public static void InitMesLevel2()
        {
            // Passing false lets a missing mes_level2_iface configuration fall through without an
            // exception, and a null client skips initialization silently. The using block disposes
            // the connection after models and indexes are done, and C# using also accepts a null
            // client.
            using (IDbClient level2 = MesLevel2(false))
            {
                if (level2 != null)
                {
                    InitMesLevel2(level2);
                }
            }
        }

        /// <summary>初始化数据源 mes_level2。</summary>
        public static void InitMesLevel2(IDbClient level2)
        {
            // Returning here keeps InitModels and AddIndexes from throwing ArgumentNullException
            // on a null source; the failure is logged instead.
            if (level2 == null)
            {
                Logger.Write("Init", "初始化 mes_level2_iface 失败：连接无效。");
                return;
            }
            // Models are initialized before indexes, so any table a model creates already exists
            // when its create index statement runs.
            InitModels(level2, "mes_level2_iface");
            AddIndexes(level2, "mes_level2_iface", _indexes_level2);
        }

        #endregion

        #region mes_level4

        static void InitMesLevel4(IDbClient level4)
        {
            if (level4 == null)
            {
                Logger.Write("Init", "初始化 mes_level4_iface 失败：连接无效。");
                return;
            }
        }

        #endregion

        #region mes_main

        /// <summary>初始化数据源 mes_main。</summary>
        public static void InitMesMain()
        {
            // Same pattern as the level2 wrapper: no exception on missing configuration, a null
            // client is skipped, and the connection is disposed after use.
            using (IDbClient mes_main = MesMain(false))
            {
                if (mes_main != null)
                {
                    InitMesMain(mes_main);
                }
            }
        }

        /// <summary>初始化数据源 mes_main。</summary>
        public static void InitMesMain(IDbClient mes_main)
        {
            if (mes_main == null)
            {
                Logger.Write("Init", "初始化 mes_main 失败：连接无效。");
                return;
            }
            // No model structures are initialized for mes_main, so the tables named in
            // _indexes_main must already exist or their create statements are logged as failures.
            AddIndexes(mes_main, "mes_main", _indexes_main);
        }

        #endregion

        #region mes_report

        public static void InitMesReport()
        {
            using (IDbClient report = MesReport(false))
            {
                if (report != null)
                {
                    InitMesReport(report);
                }
            }
        }

        public static void InitMesReport(IDbClient mes_report)
        {
            if (mes_report == null)
            {
                Logger.Write("Init", "初始化 mes_report 失败：连接无效。");
                return;
            }
            // Models come from OneRecord under the key mes_report, then the two device_status
            // indexes are added.
            InitModels(mes_report, "mes_report");
            AddIndexes(mes_report, "mes_report", _indexes_report);
        }

        #endregion

        #region mes_group

        public static void InitMesGroup(IDbClient mes_group)
        {
            if (mes_group == null)
            {
                Logger.Write("Init", "初始化 mes_group 失败：连接无效。");
                return;
            }
            // _indexes_group is empty, so AddIndexes here only reads existing index names and logs
            // a summary of 0 / 0.
            InitModels(mes_group, "mes_group");
            AddIndexes(mes_group, "mes_group", _indexes_group);
        }

        /// <summary>初始化聚合数据库。</summary>
        /// <param name="store">MES 的键。</param>
        /// <param name="mes_factory">聚合库的连接。</param>
        public static void InitMesFactory(string store, IDbClient mes_factory)
        {
            // An empty store key returns before the connection check, so nothing at all is logged
            // for it.
            if (store.IsEmpty())
                return;
            if (mes_factory == null)
            {
                Logger.Write("Init", "初始化聚合库 " + store + " 失败：连接无效。");
                return;
            }
            // Models are looked up under the fixed key mes_factory for every aggregation database,
            // while store only labels the log lines. Two different stores therefore receive the
            // same model set and the same _indexes_factory table.
            InitModels(mes_factory, "mes_factory");
            AddIndexes(mes_factory, store, _indexes_factory);
        }

        #endregion

        #region mes_wms
        #endregion

        /// <summary>指定数据源，将程序内所有的数据模型初始化。</summary>
        /// <param name="source">目标数据源。</param>
        /// <param name="store">该数据源对应的键。</param>
        public static void InitModels(IDbClient source, string store)
        {
            // OneRecord.EnumModels picks the model types by store key, so the store string decides
            // which structures are created, not just the log text.
            InitModels(source, store, OneRecord.EnumModels(store));
        }

        /// <summary>对指定数据源依次初始化指定模型的结构。结果输出到日志。</summary>
        /// <param name="source">目标数据源。</param>
        /// <param name="store">该数据源对应的键。</param>
        /// <param name="models">数据模型类型。</param>
        public static void InitModels(IDbClient source, string store, Type[] models)
        {
            // Argument checks throw before any model is touched, but an empty models array is
            // accepted and simply logs 0 / 0.
            if (source == null)
                throw new ArgumentNullException("source");
            if (models == null)
                throw new ArgumentNullException("models");
            if (store.IsEmpty())
                throw new ArgumentNullException("store");
            int total = models.Length;
            int initialized = 0;
            foreach (Type model in models)
            {
                var ado = source.Initialize(model);
                // An empty result from Initialize counts as success; anything else is logged with
                // the model name and that result. Example: with 5 models of which one fails, one
                // failure line is written, then the summary reports 成功 4 / 5.
                if (ado.IsEmpty())
                    initialized += 1;
                else
                    Logger.Write("Init", "在 " + store + " 初始化 " + model.Name + " 失败。", ado);
            }
            Logger.Write("Init", string.Format("初始化 {0} 数据模型完毕，成功 {1} / {2}。", store, initialized, total));
        }

        #endregion

        #region 索引

        /// <summary>枚举指定数据源的所有索引。</summary>
        public static string[] ListIndex(IDbClient source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            // Queries SQL Server catalog views for the distinct names of non-primary-key,
            // non-unique indexes on user tables (type 'U') across the whole database. Names are
            // not tied to a table, so a name found on any table counts as present.
            string sql = "select distinct i.name from sys.indexes i left join sys.all_objects o on i.object_id = o.object_id where i.name is not null and o.type = 'U' and i.is_primary_key = 0 and i.is_unique = 0";
            // A null column result becomes an empty array, so AddIndexes can call Contains without
            // a null check.
            return source.Column(sql) ?? new string[] { };
        }

        /// <summary>为指定数据源增加索引。</summary>
        /// <param name="source">实现了 IDbAdo 接口的类型实例。</param>
        /// <param name="store">指定了索引表格的键。用于输出日志。</param>
        /// <param name="indexes">键为索引名称，值为 SQL 语句。</param>
        public static void AddIndexes(IDbClient source, string store, Dictionary<string,string> indexes)
        {
            // 参数检查。
            if (source == null) throw new ArgumentNullException("source");
            // store only appears in log messages, yet it is still required to be non-null.
            if (store == null) throw new ArgumentNullException("store");
            if (indexes == null) throw new ArgumentNullException("indexes");
            // 枚举数据源中已有的索引。
            var existsIndex = ListIndex(source);
            int total = 0;
            int created = 0;
            foreach (var kvp in indexes)
            {
                var name = kvp.Key;
                var sql = kvp.Value;
                // Entries with a blank name or statement are skipped without counting toward
                // total.
                if (name.IsEmpty() || sql.IsEmpty()) continue;
                // Existing names are skipped and kept out of total, so a rerun on a fully indexed
                // database logs 0 / 0. Example: _indexes_report with idx_device_status present and
                // idx_device_status_key missing gives total 1, and 成功 1 / 1 if that statement
                // succeeds.
                if (existsIndex.Contains(name)) continue;
                total += 1;
                // Each statement runs on its own; a failing one is logged with execute.Message and
                // does not stop the loop, so the remaining indexes are still attempted.
                IExecute execute = source.Execute(sql);
                if (execute.Success)
                {
                    created += 1;
                    Logger.Write("Init", "在 " + store + " 添加索引 " + name + " 成功。");
                }
                else
                {
                    Logger.Write("Init", "在 " + store + " 添加索引 " + name + " 失败。", execute.Message);
                }
            }
            Logger.Write("Init", string.Format("在 {0} 添加索引完毕，成功 {1} / {2} 个。", store, created, total));
        }

        static Dictionary<string, string> _indexes_auth = new Dictionary<string, string>();
        /// <summary>
        /// Each key must equal the index name inside its create statement, because AddIndexes
        /// compares keys with the names ListIndex reads back. A mismatched key would be retried on
        /// every run.
        /// </summary>
        static Dictionary<string, string> _indexes_level2 = new Dictionary<string, string>()
        {
            {"idx_el_visit",    "create index idx_el_visit on el (wks_visit_date)"},
            {"idx_el_wksid",    "create index idx_el_wksid on el (wks_id)"},

            {"idx_iv_visit",    "create index idx_iv_visit on iv (wks_visit_date)"},

            {"idx_laminate_position", "create index idx_laminate_position on laminate (LotNumber, Position)" },
            {"idx_laminate_tail", "create index idx_laminate_tail on laminate (areano, id)" },
            {"idx_laminute_phasetime", "create index idx_laminute_phasetime on laminate (PhaseTime)" },
            {"idx_laminate_equipmentcode", "create index idx_laminate_equipmentcode on laminate (EquipmentCode)" },

            { "idx_laminate_hist_tail", "create index idx_laminate_hist_tail on laminate_hist (areano, id)" },
            { "idx_laminate_hist", "create index idx_laminate_hist on laminate_hist (LotNumber, CompleteTime, PhaseTime, EquipmentCode)" },

            {"idx_pvm_barcode", "create index idx_pvm_barcode on pvm_data (barcode)" },
            {"idx_pvm_start", "create index idx_pvm_start on pvm_data (start)" },

            {"idx_yd9860_barcode", "create index idx_yd9860_barcode on YD9860_Data (barcode)" },
            {"idx_yd9860_start", "create index idx_yd9860_start on YD9860_Data (start)" },
        };
        static Dictionary<string, string> _indexes_level4 = new Dictionary<string, string>() { };
        /// <summary>
        /// Applied only to the mes_main connection by InitMesMain.
        /// </summary>
        static Dictionary<string, string> _indexes_main = new Dictionary<string, string>()
        {
            { "idx_serial_pallet", "create index idx_serial_pallet on assembly_status (pallet_nbr);" },
            { "idx_serial_workorder", "create index idx_serial_workorder on assembly_status (workorder);" },
            { "idx_assembly_exwo", "create index idx_assembly_exwo on assembly_status (pallet_nbr, ex_workorder);" },

            {"idx_wks_desc", "create index idx_wks_desc on config_workstation (wks_id, wks_desc);" },
            {"idx_wks_process", "create index idx_wks_process on config_workstation (wks_id, process_code);" },

            {"idx_def_serial", "create index idx_def_serial on defects (serial_nbr);" },

            {"idx_process_desc", "create index idx_process_desc on df_processes (process_code, descriptions);" },

            {"idx_qc_serial", "create index idx_qc_serial on qc_visit (serial_nbr);" },
            {"idx_qc_create", "create index idx_qc_create on qc_visit (create_date);" },

            {"idx_component_1", "create index idx_component_1 on trace_componnet_lot (serial_nbr, part_type);" },
            {"idx_component_2", "create index idx_component_2 on trace_componnet_lot (wks_visit_aiid);" },

            {"idx_trace_wks", "create index idx_trace_wks on trace_workstation_visit (wks_id, wks_visit_date);" },
            {"idx_trace_serial", "create index idx_trace_serial on trace_workstation_visit (serial_nbr);" }
        };
        /// <summary>
        /// Applied to mes_report by InitMesReport, after its models are initialized.
        /// </summary>
        static Dictionary<string, string> _indexes_report = new Dictionary<string, string>()
        {
            { "idx_device_status", "create index idx_device_status on device_status (_factory, _area, _store, _id, _begin, _end)" },
            { "idx_device_status_key", "create index idx_device_status_key on device_status (_key)" }
        };
        static Dictionary<string, string> _indexes_group = new Dictionary<string, string>() { };
        /// <summary>
        /// Shared by every aggregation database passed to InitMesFactory, whatever its store key.
        /// </summary>
        static Dictionary<string, string> _indexes_factory = new Dictionary<string, string>()
        {
            { "idx_serial_key"      , "create index idx_serial_key on serial (_key ASC)" },
            { "idx_serial_join"     , "create index idx_serial_join on serial (serial_nbr ASC, pallet_nbr ASC, wo_code ASC, prd_code ASC, ord_code ASC)" },
            { "idx_serial_pallet"   , "create index idx_serial_pallet on serial (pallet_nbr ASC)" },
            { "idx_serial_prd"      , "create index idx_serial_prd on serial (prd_code ASC)" },
            { "idx_serial_ord"      , "create index idx_serial_ord on serial (ord_code ASC)" },
            { "idx_serial_wo"       , "create index idx_serial_wo on serial (wo_code ASC)" },
            { "idx_serial_hel"      , "create index idx_serial_hel on serial (hel_stamp DESC)" },
            { "idx_serial_m15"      , "create index idx_serial_m15 on serial (m15_stamp DESC)" },
            { "idx_serial_qel"      , "create index idx_serial_qel on serial (qel_stamp DESC)" },
            { "idx_serial_qel_area" , "create index idx_serial_qel_area on serial (qel_area_code ASC)" },

            { "idx_defect_serial", "create index idx_defect_serial on defect (serial_nbr)" },
            { "idx_defect_area", "create index idx_defect_area on defect (def_area_code)" },
            { "idx_defect_stamp", "create index idx_defect_stamp on defect (def_stamp)" },

            { "idx_qc_uniqueid", "create index idx_qc_uniqueid on qc (qc_unique_id ASC, qc_visit_type ASC, serial_nbr ASC, qc_stamp ASC)" },
            { "idx_qc_serial_nbr", "create index idx_qc_serial_nbr on qc (serial_nbr ASC)" },
        };
        static Dictionary<string, string> _indexes_wms = new Dictionary<string, string>() { };

        #endregion
    }
}
