/*
 * Builds lamination report data. It reads rows from the level-2 interface tables laminate and
 * laminate_hist and attaches workstation, area and line descriptions taken from the main
 * configuration. ListLaminator turns the distinct equipment codes into laminators. The three Query
 * methods share one filter-building pattern: a time window, plus optional equipment and lot lists.
 * They keep only rows whose equipment resolves to a workstation with a matching area and enabled
 * line, and two of them also copy per-cavity parameters and phase times from history onto the
 * numbered fields. LaminationReportRD takes a per-workstation snapshot of current lots, and each
 * public method opens and disposes its own Service, so no state is shared between calls.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesLevel2;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesReport.Table
{
    /// <summary>
    /// Groups the report's data classes and its static query methods. It holds no instance state,
    /// so the methods can be called in any order and independently.
    /// </summary>
    public class 组件层压
    {
        #region 组件层压引用的类

        /// <summary>
        /// 层压器。
        /// </summary>
        public class Laminator
        {
            /// <summary>
            /// 工作站编号。
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// 工作站编号。
            /// </summary>
            public string WksId
            {
                // Reads through the Workstation reference rather than Code, so it stays null until
                // ListLaminator has matched a config_workstation; Code alone is the raw equipment
                // code.
                get
                {
                    // The null-conditional returns null instead of throwing while Workstation is
                    // unset.
                    return Workstation?.wks_id;
                }
            }

            /// <summary>
            /// 工作站描述。
            /// </summary>
            public string WksDesc
            {
                // Like WksId, this is derived from Workstation on each read and is null when no
                // workstation is attached.
                get
                {
                    // Returns null while Workstation is unset.
                    return Workstation?.wks_desc;
                }
            }

            /// <summary>
            /// 工作站。
            /// </summary>
            public config_workstation Workstation { get; set; }

            /// <summary>
            /// 区域。
            /// </summary>
            public df_areas Area { get; set; }

            /// <summary>
            /// 产线。
            /// </summary>
            public df_lines Line { get; set; }
        }

        /// <summary>
        /// 层压信息。
        /// </summary>
        public class Lamination : Laminate
        {
            /// <summary>
            /// 工单号。
            /// </summary>
            public string WoCode { get; set; }

            /// <summary>
            /// 工作站描述。
            /// </summary>
            public string WksDesc { get; set; }

            /// <summary>
            /// 车间。
            /// </summary>
            public string AreaDesc { get; set; }

            /// <summary>
            /// 产线。
            /// </summary>
            public string LineId { get; set; }

            /// <summary>
            /// 产线描述。
            /// </summary>
            public string LineDesc { get; set; }


            /// <summary>
            /// 二腔层压完成时间。
            /// </summary>
            public DateTime? secondendPhaseTime { get; set; }

            /// <summary>
            /// 二腔层压开始时间。
            /// </summary>
            public DateTime? secondphaseTime { get; set; }

            /// <summary>
            /// 一腔层压完成时间。
            /// </summary>
            public DateTime? firstendPhaseTime { get; set; }

            /// <summary>
            ///二腔热炉温度。
            /// </summary>	
            public string HotFurnaceTemperature2 { get; set; }

            /// <summary>
            ///二腔降气释放时间。
            /// </summary>	
            public string AerationTimeValue2 { get; set; }

            /// <summary>
            ///二腔平均温度。
            /// </summary>	
            public string AverageTemperature2 { get; set; }

            /// <summary>
            ///二腔下压力。
            /// </summary>	
            public string DownPressureValue2 { get; set; }

            /// <summary>
            ///二腔下真空PSG。
            /// </summary>	
            public string DownVacuumPSGValue2 { get; set; }

            /// <summary>
            ///二腔下真空。
            /// </summary>	
            public string DownVacuumValue2 { get; set; }

            /// <summary>
            ///二腔编辑人员。
            /// </summary>	
            public string Editor2 { get; set; }

            /// <summary>
            ///二腔编辑时间。
            /// </summary>	
            public DateTime? EditTime2 { get; set; }

            /// <summary>
            ///二腔标准配方。
            /// </summary>	
            public int IsDefault2 { get; set; }

            /// <summary>
            ///二腔压合时间。
            /// </summary>	
            public string LaminateTimeValue2 { get; set; }

            /// <summary>
            ///二腔装载时间。
            /// </summary>	
            public DateTime? LoadTime2 { get; set; }

            /// <summary>
            ///二腔工位。
            /// </summary>	
            public string Position2 { get; set; }

            /// <summary>
            ///二腔参考配方压力一升压延时。
            /// </summary>	
            public string Pressure1DelayValue2 { get; set; }

            /// <summary>
            ///二腔一升压延时min。
            /// </summary>	
            public string Pressure1DelayminValue2 { get; set; }

            /// <summary>
            ///二腔参考配方压力一。
            /// </summary>	
            public string Pressure1SettingValue2 { get; set; }

            /// <summary>
            ///二腔参考配方压力二升压延时。
            /// </summary>	
            public string Pressure2DelayValue2 { get; set; }

            /// <summary>
            ///二腔二升压延时min。
            /// </summary>	
            public string Pressure2DelayminValue2 { get; set; }

            /// <summary>
            ///二腔参考配方压力二。
            /// </summary>	
            public string Pressure2SettingValue2 { get; set; }

            /// <summary>
            ///二腔参考配方三升压延时。
            /// </summary>	
            public string Pressure3DelayValue2 { get; set; }

            /// <summary>
            ///二腔三升压延时min。
            /// </summary>	
            public string Pressure3DelayminValue2 { get; set; }

            /// <summary>
            ///二腔参考配方压力三。
            /// </summary>	
            public string Pressure3SettingValue2 { get; set; }

            /// <summary>
            ///二腔产品尺寸。
            /// </summary>	
            public string ProductSize2 { get; set; }

            /// <summary>
            ///二腔工艺路线工序名称。
            /// </summary>	
            public string RouteOperationName2 { get; set; }

            /// <summary>
            ///二腔参考配方温度。
            /// </summary>	
            public string TemperatureSettingValue2 { get; set; }

            /// <summary>
            ///二腔顶针时间。
            /// </summary>	
            public string ThimbleTimeValue2 { get; set; }

            /// <summary>
            ///二腔上压力。
            /// </summary>	
            public string UpPressureValue2 { get; set; }

            /// <summary>
            ///二腔上真空调延时。
            /// </summary>	
            public string UpVacuumDelayTime2 { get; set; }

            /// <summary>
            ///二腔上真空压力。
            /// </summary>	
            public string UpVacuumValue2 { get; set; }

            /// <summary>
            ///二腔抽真空时间。
            /// </summary>	
            public string VacuumTimeValue2 { get; set; }

            /// <summary>
            ///二腔负压时间。
            /// </summary>	
            public string VacuumTimeMinValue2 { get; set; }

            /// <summary>
            ///三腔层压完成时间。
            /// </summary>
            public DateTime? treadendPhaseTime { get; set; }

            /// <summary>
            ///三腔层压开始时间。
            /// </summary>
            public DateTime? treadphaseTime { get; set; }

            /// <summary>
            ///三腔热炉温度。
            /// </summary>	
            public string HotFurnaceTemperature3 { get; set; }

            /// <summary>
            ///三腔降气释放时间。
            /// </summary>	
            public string AerationTimeValue3 { get; set; }

            /// <summary>
            ///三腔平均温度。
            /// </summary>	
            public string AverageTemperature3 { get; set; }

            /// <summary>
            ///三腔下压力。
            /// </summary>	
            public string DownPressureValue3 { get; set; }

            /// <summary>
            ///三腔下真空PSG。
            /// </summary>	
            public string DownVacuumPSGValue3 { get; set; }

            /// <summary>
            ///三腔编辑人员。
            /// </summary>	
            public string Editor3 { get; set; }

            /// <summary>
            ///三腔编辑时间。
            /// </summary>	
            public DateTime? EditTime3 { get; set; }

            /// <summary>
            ///三腔标准配方。
            /// </summary>	
            public int IsDefault3 { get; set; }

            /// <summary>
            ///三腔压合时间。
            /// </summary>	
            public string LaminateTimeValue3 { get; set; }

            /// <summary>
            ///三腔装载时间。
            /// </summary>	
            public DateTime? LoadTime3 { get; set; }

            /// <summary>
            ///三腔工位。
            /// </summary>	
            public string Position3 { get; set; }

            /// <summary>
            ///三腔参考配方压力一升压延时。
            /// </summary>	
            public string Pressure1DelayValue3 { get; set; }

            /// <summary>
            ///三腔一升压延时min。
            /// </summary>	
            public string Pressure1DelayminValue3 { get; set; }

            /// <summary>
            ///三腔参考配方压力一。
            /// </summary>	
            public string Pressure1SettingValue3 { get; set; }

            /// <summary>
            ///三腔参考配方压力二升压延时。
            /// </summary>	
            public string Pressure2DelayValue3 { get; set; }

            /// <summary>
            ///三腔二升压延时min。
            /// </summary>	
            public string Pressure2DelayminValue3 { get; set; }

            /// <summary>
            ///三腔参考配方压力二。
            /// </summary>	
            public string Pressure2SettingValue3 { get; set; }

            /// <summary>
            ///三腔参考配方三升压延时。
            /// </summary>	
            public string Pressure3DelayValue3 { get; set; }

            /// <summary>
            ///三腔三升压延时min。
            /// </summary>	
            public string Pressure3DelayminValue3 { get; set; }

            /// <summary>
            ///三腔参考配方压力三。
            /// </summary>	
            public string Pressure3SettingValue3 { get; set; }

            /// <summary>
            ///三腔产品尺寸。
            /// </summary>	
            public string ProductSize3 { get; set; }

            /// <summary>
            ///三腔工艺路线工序名称。
            /// </summary>	
            public string RouteOperationName3 { get; set; }

            /// <summary>
            ///三腔参考配方温度。
            /// </summary>	
            public string TemperatureSettingValue3 { get; set; }

            /// <summary>
            ///三腔顶针时间。
            /// </summary>	
            public string ThimbleTimeValue3 { get; set; }

            /// <summary>
            ///三腔上压力。
            /// </summary>	
            public string UpPressureValue3 { get; set; }

            /// <summary>
            ///三腔上真空调延时。
            /// </summary>	
            public string UpVacuumDelayTime3 { get; set; }

            /// <summary>
            ///三腔上真空压力。
            /// </summary>	
            public string UpVacuumValue3 { get; set; }

            /// <summary>
            ///三腔抽真空时间。
            /// </summary>	
            public string VacuumTimeValue3 { get; set; }

            /// <summary>
            ///三腔负压时间。
            /// </summary>	
            public string VacuumTimeMinValue3 { get; set; }


        }


        /// <summary>
        /// A history row extended with the same descriptive columns as Lamination.
        /// QueryXHLamination and QueryLaminationJX use it to read laminate_hist and then copy its
        /// parameters onto the numbered cavity fields of a Lamination.
        /// </summary>
        public class LaminationHist : LaminateHistory
        {
            /// <summary>
            /// 工单号。
            /// </summary>
            public string WoCode { get; set; }

            /// <summary>
            /// 工作站描述。
            /// </summary>
            public string WksDesc { get; set; }

            /// <summary>
            /// 车间。
            /// </summary>
            public string AreaDesc { get; set; }

            /// <summary>
            /// 产线。
            /// </summary>
            public string LineId { get; set; }

            /// <summary>
            /// 产线描述。
            /// </summary>
            public string LineDesc { get; set; }
        }
        
        #endregion


        #region 查询

        /// <summary>
        /// 列出层压器。
        /// </summary>
        public static Laminator[] ListLaminator()
        {
            // One Service per call; the using block disposes it even if a query or lookup throws.
            using (var service = new Service())
            {
                // Equipment codes come from the data itself, not from configuration, so only
                // equipment that has written at least one laminate row can appear as a laminator.
                string[] codes = service.Dao.Column("select distinct EquipmentCode from mes_level2_iface.dbo.laminate");
                // SQL distinct does not merge codes that differ only by surrounding whitespace.
                // Trimming first and then calling Distinct again does, so " L01" and "L01" give
                // one laminator, and NotEmpty drops blank codes.
                codes = codes.Select(x => x.ToTrim()).Where(x => x.NotEmpty()).Distinct();
                // With no usable codes the method returns an empty array rather than null and
                // skips the configuration lookups.
                if (codes.IsEmpty()) return new Laminator[] { };
                // Ascend is called before the laminators are built, so whatever ordering it
                // applies to codes carries into the returned array.
                codes.Ascend();
                // 列出。
                var laminators = codes.Select(code => new Laminator { Code = code }).ToArray();

                // 获取工作站及对应的区域和产线。
                var wkss = service.ConfigWorkstation();
                // Area and line lists are loaded once and searched in memory for each laminator,
                // instead of being queried once per code.
                var areas = service.DefinedAreas(true);
                // Only enabled lines are loaded, so a workstation on a disabled line finds no Line
                // and is dropped below.
                var lines = service.DefinedLines(enabledOnly: true);
                // Fills Workstation, Area and Line on each laminator in place; the filters after
                // the loop rely on these being null when a lookup failed.
                foreach (var laminator in laminators)
                {
                    // Matches the raw equipment code exactly against wks_id; no trimming or case
                    // folding is applied on the configuration side.
                    var wks = wkss.Find(x => x.wks_id == laminator.Code);
                    // Skipping leaves Workstation, Area and Line null, which is what removes this
                    // laminator in the first FindAll below.
                    if (wks == null) continue;
                    laminator.Workstation = wks;
                    // The workstation's area_code and line_id are the only link from a workstation
                    // to its area and line.
                    laminator.Area = areas.Find(x => x.area_code == wks.area_code);
                    laminator.Line = lines.Find(x => x.line_id == wks.line_id);
                }
                // Three filters in a row mean every returned laminator has a workstation, area and
                // line all set. For example, codes A, B and C, where B has no workstation and C's
                // line is disabled, return only A.
                laminators = laminators.FindAll(x => x.Workstation != null);
                laminators = laminators.FindAll(x => x.Area != null);
                laminators = laminators.FindAll(x => x.Line != null);

                // The result keeps the order produced by Ascend, minus the dropped entries.
                return laminators;
            }
        }

        /// <summary>
        /// 列出层压记录。
        /// </summary>
        public static Lamination[] QueryLamination(Period period, string[] wksIds = null, string[] serials = null)
        {
            // The time window is mandatory, so the period filter below always exists and the
            // empty-filter check never fires for this method.
            if (period == null) throw new ArgumentNullException(nameof(period), "没有指定时间范围。");

            // SQL 查询条件。
            var filters = new List<string>();
            // Builds a half-open window on PhaseTime. With begin at midnight and end at the next
            // midnight, a row stamped exactly at the end instant falls into the next window, not
            // this one.
            if (period != null)
            {
                // Both bounds are formatted with Sql() and placed inside quoted literals in the
                // SQL text; no parameters are used.
                var beginStr = period.BeginDateTime.Sql();
                var endStr = period.EndDateTime.Sql();
                filters.Add($"PhaseTime >= '{beginStr}' and PhaseTime < '{endStr}'");
            }
            // Equipment filtering is optional; null or empty wksIds means all equipment in the
            // window.
            if (wksIds.NotEmpty())
            {
                // Each id is trimmed and passed through Escape before joining; Distinct removes
                // repeats. The list is checked again because the result is what is actually
                // embedded.
                wksIds = wksIds.Select(x => x.ToTrim().Escape()).Distinct();
                // Joined as a quoted list. Ids W1 and W2 give EquipmentCode in ('W1', 'W2').
                if (wksIds.NotEmpty()) filters.Add($"EquipmentCode in ('{wksIds.Join("', '")}')");
            }
            if (serials.NotEmpty())
            {
                // Lot numbers get the same trim, Escape and Distinct treatment as equipment ids
                // before being joined into LotNumber in (...).
                serials = serials.Select(x => x.ToTrim().Escape()).Distinct();
                if (serials.NotEmpty()) filters.Add($"LotNumber in ('{serials.Join("', '")}')");
            }
            // Filters are combined with "and", so supplying both lists narrows the result to rows
            // matching a listed equipment and a listed lot.
            if (filters.IsEmpty()) throw new ArgumentException("没有指定任何查询条件。");

            // 查询。
            string sql = $"select * from mes_level2_iface.dbo.laminate where {filters.ToArray().Join(" and ")} order by PhaseTime";
            // The query and all configuration lookups share this one Service, which is disposed on
            // return or on an exception.
            using (var service = new Service())
            {
                // The full laminate row is mapped onto Lamination; its extra cavity-2 and cavity-3
                // fields stay at their defaults in this method.
                var lams = service.Dao.Query<Lamination>(sql);
                // Returns the empty query result directly, before loading workstation, area and
                // line data.
                if (lams.IsEmpty()) return lams;

                // 获取工作站及对应的区域和产线。
                var wkss = service.ConfigWorkstation();
                // Same lookup sources as ListLaminator: all configured workstations, the area list
                // from DefinedAreas(true), and enabled lines only.
                var areas = service.DefinedAreas(true);
                var lines = service.DefinedLines(enabledOnly: true);
                // Sized to the raw row count as an upper bound; the list may end shorter after
                // records are dropped.
                var list = new List<Lamination>(lams.Length);
                foreach (var record in lams)
                {
                    // A record whose EquipmentCode has no configured workstation is skipped and
                    // never returned.
                    var wks = wkss.Find(x => x.wks_id == record.EquipmentCode);
                    if (wks == null) continue;
                    var area = areas.Find(x => x.area_code == wks.area_code);
                    var line = lines.Find(x => x.line_id == wks.line_id);
                    // Both area and line must resolve; a record missing either is dropped, even
                    // though its workstation was found.
                    if (area != null && line != null)
                    {
                        record.WksDesc = wks.wks_desc;
                        // AreaCode is overwritten from the area row rather than kept from the
                        // laminate data, so it always matches the resolved area.
                        record.AreaCode = area.area_code;
                        record.AreaDesc = area.descriptions;
                        record.LineId = line.line_id;
                        record.LineDesc = line.descriptions;
                        list.Add(record);
                    }
                }
                // Only records that passed all three lookups remain, in the original PhaseTime
                // order from the SQL.
                lams = list.ToArray();

                return lams;
            }
        }

        /// <summary>
        /// 列出层压记录。
        /// </summary>
        public static Lamination[] QueryXHLamination(Period period, string[] wksIds = null, string[] serials = null)
        {
            // Same preconditions and filter rules as QueryLamination; only the retrieval and
            // enrichment after the filters differ.
            if (period == null) throw new ArgumentNullException(nameof(period), "没有指定时间范围。");

            // SQL 查询条件。
            var filters = new List<string>();
            // Half-open PhaseTime window, built exactly as in QueryLamination.
            if (period != null)
            {
                var beginStr = period.BeginDateTime.Sql();
                var endStr = period.EndDateTime.Sql();
                filters.Add($"PhaseTime >= '{beginStr}' and PhaseTime < '{endStr}'");
            }
            // Optional equipment list, trimmed, passed through Escape and de-duplicated before
            // being embedded.
            if (wksIds.NotEmpty())
            {
                wksIds = wksIds.Select(x => x.ToTrim().Escape()).Distinct();
                if (wksIds.NotEmpty()) filters.Add($"EquipmentCode in ('{wksIds.Join("', '")}')");
            }
            // Optional lot list, trimmed, passed through Escape and de-duplicated before being
            // embedded.
            if (serials.NotEmpty())
            {
                serials = serials.Select(x => x.ToTrim().Escape()).Distinct();
                if (serials.NotEmpty()) filters.Add($"LotNumber in ('{serials.Join("', '")}')");
            }
            // Cannot throw while period is required, but it guards the join below against
            // producing an empty where clause.
            if (filters.IsEmpty()) throw new ArgumentException("没有指定任何查询条件。");


            // 查询。
            string sql = $"select LotNumber,EquipmentCode from mes_level2_iface.dbo.laminate where {filters.ToArray().Join(" and ")} order by PhaseTime";
            // All seven queries and the configuration lookups below run on this one Service.
            using (var service = new Service())
            {
                // Only LotNumber and EquipmentCode are selected here, so every other field of the
                // Lamination, PhaseTime included, stays default until a history row fills it.
                var lams = service.Dao.Query<Lamination>(sql);
                // No laminate rows means no lots to look up, so the history queries are skipped.
                if (lams.IsEmpty()) return lams;
                var lamlist = lams.ToList();

                // Builds the inner part of an IN list: lots A and B give A','B, which the queries
                // wrap as ('A','B'). Duplicate lots are not removed and only lengthen the list.
                string array = string.Join("','",lamlist.Select(x=>x.LotNumber.Escape()));


                // Cavity-1 start rows, identified by LaminatePhase text. Ordering by PhaseTime
                // makes the first in-memory match per lot and equipment the earliest start.
                string sqlhist = $"select * from mes_level2_iface.dbo.laminate_hist where LotNumber in ('{array}') and LaminatePhase = '一腔层压开始' order by PhaseTime";

                // Every history query filters only by LotNumber in SQL; matching on EquipmentCode
                // happens in memory in the loop.
                var lamhist = service.Dao.Query<LaminationHist>(sqlhist);


                    // Cavity-1 completion rows. Only three columns are selected because only
                    // PhaseTime is copied, into firstendPhaseTime.
                    string sqlhist2 = $"select PhaseTime,LotNumber,EquipmentCode from mes_level2_iface.dbo.laminate_hist where LotNumber in ('{array}') and LaminatePhase = '一腔层压完成' order by PhaseTime";

                    var lamhist2 = service.Dao.Query<LaminationHist>(sqlhist2);



                    // Cavity-2 start rows with all columns, copied into the fields suffixed 2.
                    string sqlhist3 = $"select * from mes_level2_iface.dbo.laminate_hist where LotNumber in ('{array}') and LaminatePhase = '二腔层压开始' order by PhaseTime";

                    var lamhist3 = service.Dao.Query<LaminationHist>(sqlhist3);


                    // Cavity-2 completion rows; only PhaseTime is used, for secondendPhaseTime.
                    string sqlhist4 = $"select PhaseTime,LotNumber,EquipmentCode from mes_level2_iface.dbo.laminate_hist where LotNumber in ('{array}') and LaminatePhase = '二腔层压完成' order by PhaseTime";

                    var lamhist4 = service.Dao.Query<LaminationHist>(sqlhist4);


                    // Cavity-3 start rows with all columns, copied into the fields suffixed 3.
                    string sqlhist5 = $"select * from mes_level2_iface.dbo.laminate_hist where LotNumber in ('{array}') and LaminatePhase = '三腔层压开始' order by PhaseTime";

                    var lamhist5 = service.Dao.Query<LaminationHist>(sqlhist5);


                    // Cavity-3 completion rows; only PhaseTime is used, for treadendPhaseTime.
                    string sqlhist6 = $"select PhaseTime,LotNumber,EquipmentCode from mes_level2_iface.dbo.laminate_hist where LotNumber in ('{array}') and LaminatePhase = '三腔层压完成' order by PhaseTime";

                    var lamhist6 = service.Dao.Query<LaminationHist>(sqlhist6);

                    // 获取工作站及对应的区域和产线。
                    var wkss = service.ConfigWorkstation();
                    // Configuration lookups are loaded after the history queries and searched in
                    // memory for each record.
                    var areas = service.DefinedAreas(true);
                    var lines = service.DefinedLines(enabledOnly: true);
                    // Sized to the number of laminate rows, which is the most that can be
                    // returned.
                    var list = new List<Lamination>(lams.Length);
                    foreach (var record in lams)
                    {
                        // A record with no configured workstation is skipped before any history
                        // fields are filled.
                        var wks = wkss.Find(x => x.wks_id == record.EquipmentCode);
                        if (wks == null) continue;
                        var area = areas.Find(x => x.area_code == wks.area_code);
                        var line = lines.Find(x => x.line_id == wks.line_id);
                        // The record is added before its history fields are set. This works
                        // because the list holds references, so the assignments below still show
                        // up in the returned array.
                        if (area != null && line != null)
                        {
                            record.WksDesc = wks.wks_desc;
                            record.AreaCode = area.area_code;
                            record.AreaDesc = area.descriptions;
                            record.LineId = line.line_id;
                            record.LineDesc = line.descriptions;
                            list.Add(record);
                        }

                        //取得一腔参数
                        if (lamhist.Length != 0)
                        {
                            // Find returns the first match. Since the rows are ordered by
                            // PhaseTime, a lot that started cavity 1 twice on the same equipment
                            // takes the earlier start's parameters.
                            var lamhists = lamhist.Find(x=>x.LotNumber==record.LotNumber&&x.EquipmentCode==record.EquipmentCode);
                            if (lamhists!=null)
                            {
                                // PhaseTime on the returned record becomes the cavity-1 start
                                // time; the laminate query did not select it, so it stays default
                                // when no start row matches.
                                record.PhaseTime = lamhists.PhaseTime;
                                record.HotFurnaceTemperature= lamhists.HotFurnaceTemperature;
                                record.AerationTimeValue = lamhists.AerationTimeValue;
                                record.AverageTemperature = lamhists.AverageTemperature;
                                record.DownPressureValue = lamhists.DownPressureValue;
                                record.DownVacuumPSGValue = lamhists.DownVacuumPSGValue;
                                record.Editor = lamhists.Editor;
                                record.EditTime = lamhists.EditTime;
                                record.IsDefault = lamhists.IsDefault;
                                record.LaminateTimeValue = lamhists.LaminateTimeValue;
                                record.LoadTime = lamhists.LoadTime;
                                record.Position = lamhists.Position;
                                record.Pressure1DelayValue = lamhists.Pressure1DelayValue;
                                record.Pressure1SettingValue = lamhists.Pressure1SettingValue;
                                record.Pressure2DelayValue = lamhists.Pressure2DelayValue;
                                record.Pressure2SettingValue = lamhists.Pressure2SettingValue;
                                record.Pressure3DelayValue = lamhists.Pressure3DelayValue;
                                record.Pressure3SettingValue = lamhists.Pressure3SettingValue;
                                record.ProductSize = lamhists.ProductSize;
                                record.RouteOperationName = lamhists.RouteOperationName;
                                record.TemperatureSettingValue = lamhists.TemperatureSettingValue;
                                record.ThimbleTimeValue = lamhists.ThimbleTimeValue;
                                record.UpPressureValue = lamhists.UpPressureValue;
                                record.UpVacuumDelayTime = lamhists.UpVacuumDelayTime;
                                record.UpVacuumValue = lamhists.UpVacuumValue;
                                record.VacuumTimeValue = lamhists.VacuumTimeValue;
                                record.VacuumTimeMinValue = lamhists.VacuumTimeMinValue;
                                record.Pressure1DelayminValue = lamhists.Pressure1DelayminValue;
                                record.Pressure2DelayminValue = lamhists.Pressure2DelayminValue;
                                record.Pressure3DelayminValue = lamhists.Pressure3DelayminValue;
                            }

                        }
                        //取得一腔结束时间
                        if (lamhist2.Length != 0)
                        {
                            // Matches on both lot and equipment, so a completion logged by other
                            // equipment for the same lot is ignored.
                            var lamhists2 = lamhist2.Find(x =>x.LotNumber==record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                            if (lamhists2 != null)
                            {
                                // With no matching completion row, firstendPhaseTime stays null.
                                record.firstendPhaseTime = lamhists2.PhaseTime;
                            }

                        }
                        //取得二腔参数
                        if (lamhist3.Length != 0)
                        {
                            // The earliest matching cavity-2 start supplies every parameter
                            // suffixed 2.
                            var lamhists3 = lamhist3.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                            if (lamhists3 != null)
                            {
                                // Cavity-2 start time goes into its own field, while PhaseTime
                                // keeps the cavity-1 start.
                                record.secondphaseTime = lamhists3.PhaseTime;
                                record.HotFurnaceTemperature2 = lamhists3.HotFurnaceTemperature;
                                record.AerationTimeValue2 = lamhists3.AerationTimeValue;
                                record.AverageTemperature2 = lamhists3.AverageTemperature;
                                record.DownPressureValue2 = lamhists3.DownPressureValue;
                                record.DownVacuumPSGValue2 = lamhists3.DownVacuumPSGValue;
                                record.Editor2 = lamhists3.Editor;
                                record.EditTime2 = lamhists3.EditTime;
                                record.IsDefault2 = lamhists3.IsDefault;
                                record.LaminateTimeValue2 = lamhists3.LaminateTimeValue;
                                record.LoadTime2 = lamhists3.LoadTime;
                                record.Position2 = lamhists3.Position;
                                record.Pressure1DelayValue2 = lamhists3.Pressure1DelayValue;
                                record.Pressure1SettingValue2 = lamhists3.Pressure1SettingValue;
                                record.Pressure2DelayValue2 = lamhists3.Pressure2DelayValue;
                                record.Pressure2SettingValue2 = lamhists3.Pressure2SettingValue;
                                record.Pressure3DelayValue2 = lamhists3.Pressure3DelayValue;
                                record.Pressure3SettingValue2 = lamhists3.Pressure3SettingValue;
                                record.ProductSize2 = lamhists3.ProductSize;
                                record.RouteOperationName2 = lamhists3.RouteOperationName;
                                record.TemperatureSettingValue2 = lamhists3.TemperatureSettingValue;
                                record.ThimbleTimeValue2 = lamhists3.ThimbleTimeValue;
                                record.UpPressureValue2 = lamhists3.UpPressureValue;
                                record.UpVacuumDelayTime2 = lamhists3.UpVacuumDelayTime;
                                record.UpVacuumValue2 = lamhists3.UpVacuumValue;
                                record.VacuumTimeValue2 = lamhists3.VacuumTimeValue;
                                record.VacuumTimeMinValue2 = lamhists3.VacuumTimeMinValue;

                                record.Pressure1DelayminValue2 = lamhists3.Pressure1DelayminValue;
                                record.Pressure2DelayminValue2 = lamhists3.Pressure2DelayminValue;
                                record.Pressure3DelayminValue2 = lamhists3.Pressure3DelayminValue;
                            }

                        }
                        //取得二腔结束时间
                        if (lamhist4.Length != 0)
                        {
                            // Cavity-2 completion is looked up independently of the start, so a
                            // record can have one without the other.
                            var lamhists4 = lamhist4.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                            if (lamhists4 != null)
                            {
                                record.secondendPhaseTime = lamhists4.PhaseTime;
                            }

                        }
                        //取得三腔参数
                        if (lamhist5.Length != 0)
                        {
                            // The earliest matching cavity-3 start supplies every parameter
                            // suffixed 3.
                            var lamhists5 = lamhist5.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                            if (lamhists5 != null)
                            {
                                // The property named treadphaseTime holds the cavity-3 start time.
                                record.treadphaseTime = lamhists5.PhaseTime;
                                record.HotFurnaceTemperature3 = lamhists5.HotFurnaceTemperature;
                                record.AerationTimeValue3 = lamhists5.AerationTimeValue;
                                record.AverageTemperature3 = lamhists5.AverageTemperature;
                                record.DownPressureValue3 = lamhists5.DownPressureValue;
                                record.DownVacuumPSGValue3 = lamhists5.DownVacuumPSGValue;
                                record.Editor3 = lamhists5.Editor;
                                record.EditTime3 = lamhists5.EditTime;
                                record.IsDefault3 = lamhists5.IsDefault;
                                record.LaminateTimeValue3 = lamhists5.LaminateTimeValue;
                                record.LoadTime3 = lamhists5.LoadTime;
                                record.Position3 = lamhists5.Position;
                                record.Pressure1DelayValue3 = lamhists5.Pressure1DelayValue;
                                record.Pressure1SettingValue3 = lamhists5.Pressure1SettingValue;
                                record.Pressure2DelayValue3 = lamhists5.Pressure2DelayValue;
                                record.Pressure2SettingValue3 = lamhists5.Pressure2SettingValue;
                                record.Pressure3DelayValue3 = lamhists5.Pressure3DelayValue;
                                record.Pressure3SettingValue3 = lamhists5.Pressure3SettingValue;
                                record.ProductSize3 = lamhists5.ProductSize;
                                record.RouteOperationName3 = lamhists5.RouteOperationName;
                                record.TemperatureSettingValue3 = lamhists5.TemperatureSettingValue;
                                record.ThimbleTimeValue3 = lamhists5.ThimbleTimeValue;
                                record.UpPressureValue3 = lamhists5.UpPressureValue;
                                record.UpVacuumDelayTime3 = lamhists5.UpVacuumDelayTime;
                                record.UpVacuumValue3 = lamhists5.UpVacuumValue;
                                record.VacuumTimeValue3 = lamhists5.VacuumTimeValue;
                                record.VacuumTimeMinValue3 = lamhists5.VacuumTimeMinValue;

                                record.Pressure1DelayminValue3 = lamhists5.Pressure1DelayminValue;
                                record.Pressure2DelayminValue3 = lamhists5.Pressure2DelayminValue;
                                record.Pressure3DelayminValue3 = lamhists5.Pressure3DelayminValue;
                            }

                        }
                        //取得三腔结束时间
                        if (lamhist6.Length != 0)
                        {
                            // Cavity-3 completion is matched on lot and equipment like the other
                            // phases.
                            var lamhists6 = lamhist6.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                            if (lamhists6 != null)
                            {
                                // With no matching cavity-3 completion row, treadendPhaseTime
                                // stays null.
                                record.treadendPhaseTime = lamhists6.PhaseTime;
                            }

                        }

                    }
                    // Records dropped by the workstation, area or line checks were still enriched
                    // in the loop, but they do not appear here.
                    lams = list.ToArray();               

                    // The order is PhaseTime from the laminate query, even though the records now
                    // carry history times.
                    return lams;
            }
        }

        /// <summary>
        /// 列出层压记录。
        /// </summary>
        public static Lamination[] QueryLaminationJX(Period period, string[] wksIds = null, string[] serials = null)
        {
            // Same time-window precondition as the other Query methods.
            if (period == null) throw new ArgumentNullException(nameof(period), "没有指定时间范围。");

            // SQL 查询条件。
            var filters = new List<string>();
            // Half-open PhaseTime window, as in QueryLamination.
            if (period != null)
            {
                var beginStr = period.BeginDateTime.Sql();
                var endStr = period.EndDateTime.Sql();
                filters.Add($"PhaseTime >= '{beginStr}' and PhaseTime < '{endStr}'");
            }
            // Optional equipment list, trimmed, passed through Escape and de-duplicated.
            if (wksIds.NotEmpty())
            {
                wksIds = wksIds.Select(x => x.ToTrim().Escape()).Distinct();
                if (wksIds.NotEmpty()) filters.Add($"EquipmentCode in ('{wksIds.Join("', '")}')");
            }
            // Optional lot list, trimmed, passed through Escape and de-duplicated.
            if (serials.NotEmpty())
            {
                serials = serials.Select(x => x.ToTrim().Escape()).Distinct();
                if (serials.NotEmpty()) filters.Add($"LotNumber in ('{serials.Join("', '")}')");
            }
            // Keeps the where clause non-empty; it cannot fire while period is required.
            if (filters.IsEmpty()) throw new ArgumentException("没有指定任何查询条件。");


            // 查询。
            string sql = $"select LotNumber,EquipmentCode from mes_level2_iface.dbo.laminate where {filters.ToArray().Join(" and ")} order by PhaseTime";
            // The five queries and the configuration lookups share this Service.
            using (var service = new Service())
            {
                // As in QueryXHLamination, only LotNumber and EquipmentCode are read, so PhaseTime
                // depends on a cavity-1 history match.
                var lams = service.Dao.Query<Lamination>(sql);
                // Returns early with no lots, before any history query.
                if (lams.IsEmpty()) return lams;
                var lamlist = lams.ToList();

                // Same quoted IN-list fragment as QueryXHLamination: lots A and B give A','B.
                string array = string.Join("','", lamlist.Select(x => x.LotNumber.Escape()));



                // Selects phases by the Cavity column and ID order instead of LaminatePhase text.
                // For each lot, the cavity-1 row with the smallest ID is taken as its start row.
                // For example, cavity-1 rows with IDs 10, 11 and 15 yield row 10.
                string sqlhist = $@"SELECT
                                        *
                                    FROM
                                        mes_level2_iface.dbo.laminate_hist
                                    WHERE
                                        ID IN (
                                            SELECT
                                                MIN(ID)
                                            from
                                                mes_level2_iface.dbo.laminate_hist
                                            where
                                                LotNumber in ('{array}')
                                                and Cavity = '1'
                                            GROUP BY
                                                LotNumber
                                        )";

                // At most one row per lot comes back, because the subquery groups by LotNumber
                // only.
                var lamhist = service.Dao.Query<LaminationHist>(sqlhist);



                // Takes the cavity-1 row with the largest ID per lot as its end row. In the 10,
                // 11, 15 example that is row 15, whose PhaseTime becomes firstendPhaseTime.
                string sqlhist2 = $@"select
                                        PhaseTime,
                                        LotNumber,
                                        EquipmentCode
                                    from
                                        mes_level2_iface.dbo.laminate_hist
                                    where
                                        ID IN (
                                            select
                                                MAX(ID)
                                            from
                                                mes_level2_iface.dbo.laminate_hist
                                            where
                                                LotNumber in ('{array}')
                                                and Cavity = '1'
                                            GROUP BY
                                                LotNumber
                                        )";

                // Holds one end row per lot, carrying only PhaseTime, LotNumber and EquipmentCode.
                var lamhist2 = service.Dao.Query<LaminationHist>(sqlhist2);

                // Cavity-2 start: the row with the smallest ID among each lot's Cavity '2' rows,
                // with all columns.
                string sqlhist3 = $@"SELECT
                                            *
                                        FROM
                                            mes_level2_iface.dbo.laminate_hist
                                        WHERE
                                            ID IN (
                                                SELECT
                                                    MIN(ID)
                                                from
                                                    mes_level2_iface.dbo.laminate_hist
                                                where
                                                    LotNumber in ('{array}')
                                                    and Cavity = '2'
                                                GROUP BY
                                                    LotNumber
                                            )";

                // Supplies the cavity-2 parameters suffixed 2.
                var lamhist3 = service.Dao.Query<LaminationHist>(sqlhist3);


                // Cavity-2 end: the row with the largest ID among each lot's Cavity '2' rows.
                string sqlhist4 = $@"select
                                        PhaseTime,
                                        LotNumber,
                                        EquipmentCode
                                    from
                                        mes_level2_iface.dbo.laminate_hist
                                    where
                                        ID IN (
                                            select
                                                MAX(ID)
                                            from
                                                mes_level2_iface.dbo.laminate_hist
                                            where
                                                LotNumber in ('{array}')
                                                and Cavity = '2'
                                            GROUP BY
                                                LotNumber
                                        )";

                // Holds one row per lot; only its PhaseTime is copied.
                var lamhist4 = service.Dao.Query<LaminationHist>(sqlhist4);

                


                // 获取工作站及对应的区域和产线。
                var wkss = service.ConfigWorkstation();
                // Configuration lookups are the same as in the other Query methods.
                var areas = service.DefinedAreas(true);
                var lines = service.DefinedLines(enabledOnly: true);
                var list = new List<Lamination>(lams.Length);
                // There is no cavity-3 query in this method, so fields suffixed 3 and the cavity-3
                // times always stay at their defaults.
                foreach (var record in lams)
                {
                    // Records without a configured workstation are skipped entirely.
                    var wks = wkss.Find(x => x.wks_id == record.EquipmentCode);
                    if (wks == null) continue;
                    var area = areas.Find(x => x.area_code == wks.area_code);
                    var line = lines.Find(x => x.line_id == wks.line_id);
                    // The record is added by reference before enrichment, so later assignments
                    // still appear in the result.
                    if (area != null && line != null)
                    {
                        record.WksDesc = wks.wks_desc;
                        record.AreaCode = area.area_code;
                        record.AreaDesc = area.descriptions;
                        record.LineId = line.line_id;
                        record.LineDesc = line.descriptions;
                        list.Add(record);
                    }

                    //取得一腔参数
                    if (lamhist.Length != 0)
                    {
                        // Since there is one history row per lot, the in-memory check adds only
                        // the equipment condition. If that lot's first cavity-1 row came from
                        // other equipment, no parameters are copied.
                        var lamhists = lamhist.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                        if (lamhists != null)
                        {
                            // PhaseTime becomes the ID-first cavity-1 row's time, not necessarily
                            // the earliest timestamp.
                            record.PhaseTime = lamhists.PhaseTime;
                            record.HotFurnaceTemperature = lamhists.HotFurnaceTemperature;
                            record.AerationTimeValue = lamhists.AerationTimeValue;
                            record.AverageTemperature = lamhists.AverageTemperature;
                            record.DownPressureValue = lamhists.DownPressureValue;
                            record.DownVacuumPSGValue = lamhists.DownVacuumPSGValue;
                            // DownVacuumValue is copied in this method, from the first cavity-1
                            // row.
                            record.DownVacuumValue = lamhists.DownVacuumValue;
                            record.Editor = lamhists.Editor;
                            record.EditTime = lamhists.EditTime;
                            record.IsDefault = lamhists.IsDefault;
                            record.LaminateTimeValue = lamhists.LaminateTimeValue;
                            record.LoadTime = lamhists.LoadTime;
                            record.Position = lamhists.Position;
                            record.Pressure1DelayValue = lamhists.Pressure1DelayValue;
                            record.Pressure1SettingValue = lamhists.Pressure1SettingValue;
                            record.Pressure2DelayValue = lamhists.Pressure2DelayValue;
                            record.Pressure2SettingValue = lamhists.Pressure2SettingValue;
                            record.Pressure3DelayValue = lamhists.Pressure3DelayValue;
                            record.Pressure3SettingValue = lamhists.Pressure3SettingValue;
                            record.ProductSize = lamhists.ProductSize;
                            record.RouteOperationName = lamhists.RouteOperationName;
                            record.TemperatureSettingValue = lamhists.TemperatureSettingValue;
                            record.ThimbleTimeValue = lamhists.ThimbleTimeValue;
                            record.UpPressureValue = lamhists.UpPressureValue;
                            record.UpVacuumDelayTime = lamhists.UpVacuumDelayTime;
                            record.UpVacuumValue = lamhists.UpVacuumValue;
                            record.VacuumTimeValue = lamhists.VacuumTimeValue;
                            record.VacuumTimeMinValue = lamhists.VacuumTimeMinValue;
                            record.Pressure1DelayminValue = lamhists.Pressure1DelayminValue;
                            record.Pressure2DelayminValue = lamhists.Pressure2DelayminValue;
                            record.Pressure3DelayminValue = lamhists.Pressure3DelayminValue;
                        }

                    }
                    //取得一腔结束时间
                    if (lamhist2.Length != 0)
                    {
                        // The end row must also match on equipment; otherwise firstendPhaseTime
                        // stays null.
                        var lamhists2 = lamhist2.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                        if (lamhists2 != null)
                        {
                            // If a lot has a single cavity-1 row, the start and end rows are the
                            // same and this equals PhaseTime.
                            record.firstendPhaseTime = lamhists2.PhaseTime;
                        }

                    }
                    //取得二腔参数
                    if (lamhist3.Length != 0)
                    {
                        // Cavity-2 parameters come from the lot's ID-first Cavity '2' row when its
                        // equipment matches.
                        var lamhists3 = lamhist3.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                        if (lamhists3 != null)
                        {
                            // Cavity-2 start time is kept apart from PhaseTime, which holds the
                            // cavity-1 start.
                            record.secondphaseTime = lamhists3.PhaseTime;
                            record.HotFurnaceTemperature2 = lamhists3.HotFurnaceTemperature;
                            record.AerationTimeValue2 = lamhists3.AerationTimeValue;
                            record.AverageTemperature2 = lamhists3.AverageTemperature;
                            record.DownPressureValue2 = lamhists3.DownPressureValue;
                            record.DownVacuumPSGValue2 = lamhists3.DownVacuumPSGValue;
                            record.DownVacuumValue2 = lamhists3.DownVacuumValue;
                            record.Editor2 = lamhists3.Editor;
                            record.EditTime2 = lamhists3.EditTime;
                            record.IsDefault2 = lamhists3.IsDefault;
                            record.LaminateTimeValue2 = lamhists3.LaminateTimeValue;
                            record.LoadTime2 = lamhists3.LoadTime;
                            record.Position2 = lamhists3.Position;
                            record.Pressure1DelayValue2 = lamhists3.Pressure1DelayValue;
                            record.Pressure1SettingValue2 = lamhists3.Pressure1SettingValue;
                            record.Pressure2DelayValue2 = lamhists3.Pressure2DelayValue;
                            record.Pressure2SettingValue2 = lamhists3.Pressure2SettingValue;
                            record.Pressure3DelayValue2 = lamhists3.Pressure3DelayValue;
                            record.Pressure3SettingValue2 = lamhists3.Pressure3SettingValue;
                            record.ProductSize2 = lamhists3.ProductSize;
                            record.RouteOperationName2 = lamhists3.RouteOperationName;
                            record.TemperatureSettingValue2 = lamhists3.TemperatureSettingValue;
                            record.ThimbleTimeValue2 = lamhists3.ThimbleTimeValue;
                            record.UpPressureValue2 = lamhists3.UpPressureValue;
                            record.UpVacuumDelayTime2 = lamhists3.UpVacuumDelayTime;
                            record.UpVacuumValue2 = lamhists3.UpVacuumValue;
                            record.VacuumTimeValue2 = lamhists3.VacuumTimeValue;
                            record.VacuumTimeMinValue2 = lamhists3.VacuumTimeMinValue;

                            record.Pressure1DelayminValue2 = lamhists3.Pressure1DelayminValue;
                            record.Pressure2DelayminValue2 = lamhists3.Pressure2DelayminValue;
                            record.Pressure3DelayminValue2 = lamhists3.Pressure3DelayminValue;
                        }

                    }
                    //取得二腔结束时间
                    if (lamhist4.Length != 0)
                    {
                        // The cavity-2 end row is matched on lot and equipment like the others.
                        var lamhists4 = lamhist4.Find(x => x.LotNumber == record.LotNumber && x.EquipmentCode == record.EquipmentCode);
                        if (lamhists4 != null)
                        {
                            // If a lot has a single cavity-2 row, this equals secondphaseTime.
                            record.secondendPhaseTime = lamhists4.PhaseTime;
                        }

                    }

                }
                // Only records that resolved workstation, area and line are returned, in laminate
                // PhaseTime order.
                lams = list.ToArray();

                return lams;
            }
        }

        /// <summary>
        /// One row of the per-workstation snapshot built by LaminationReportRD: area and line
        /// descriptions, the workstation description, the lots found for each cavity, and the
        /// latest cavity-2 laminate row.
        /// </summary>
        public class LaminationRD
        {
            /// <summary>
            /// Filled from the matching df_areas descriptions.
            /// </summary>
            public string 车间 { get; set; }
            /// <summary>
            /// Filled from the matching df_lines descriptions.
            /// </summary>
            public string 线别 { get; set; }
            /// <summary>
            /// Holds wks_desc, the workstation description, not its wks_id.
            /// </summary>
            public string 机台 { get; set; }

            public string [] 进料 { get; set; }



            /// <summary>
            /// Lot numbers from the latest Cavity '1' timestamp; stays unset if that query returns
            /// no rows.
            /// </summary>
            public string[] 一腔 { get; set; }
            /// <summary>
            /// Lot numbers from the latest Cavity '2' timestamp; stays unset if that query returns
            /// no rows.
            /// </summary>
            public string[] 二腔 { get; set; }

            public string[] 出料 { get; set; }

            /// <summary>
            /// The newest Cavity '2' laminate row with a non-empty LotNumber. A LaminationRD is
            /// returned only when this is set.
            /// </summary>
            public  Laminate Lamination { get; set; }
        }

        /// <summary>
        /// Projection type so the cavity queries can map a single LotNumber column.
        /// </summary>
        public class Serials
        {
            public string LotNumber { get; set; }
        }

        /// <summary>
        /// Builds one LaminationRD for each qualifying workstation, running three laminate queries
        /// per workstation, so the query count grows with the number of workstations.
        /// </summary>
        public  static List<LaminationRD> LaminationReportRD()
        {
            // Result list; it is returned empty rather than null when nothing qualifies.
            var OrderWip = new List<LaminationRD>();

            // The configuration and per-workstation queries all run on this Service, which is
            // disposed before the list is returned.
            using (var service = new Service())
            {
                //获取层压工序所有机台
                string sql = "SELECT * FROM mes_main.dbo.config_workstation WHERE process_code = 'N30' AND active_flag = '1' ORDER BY area_code,line_id";

                // Only areas with active_flag 1 are loaded, so a workstation in an inactive area
                // is skipped below.
                string sqlArea = "SELECT * FROM mes_main.dbo.df_areas WHERE active_flag = '1'";

                // Only lines with active_flag 1 are loaded; this query, not DefinedLines, decides
                // which lines count here.
                string sqlLine = "SELECT * FROM mes_main.dbo.df_lines WHERE active_flag = '1'";
                
                // Workstations of process N30 with active_flag 1, ordered by area_code then
                // line_id; that order carries into the result.
                config_workstation[] workstations= service.Dao.Query<config_workstation>(sql);
                
                df_areas[] areas = service.Dao.Query<df_areas>(sqlArea);

                df_lines[] lines = service.Dao.Query<df_lines>(sqlLine);

                // Walks the workstations by index; Count() here is the LINQ extension over the
                // array.
                for ( int i = 0; i < workstations.Count(); i++)
                {

                    // Created before the area and line check, so a skipped workstation just
                    // discards it.
                    LaminationRD  mLaminationRD = new LaminationRD();
                    mLaminationRD.机台 = workstations[i].wks_desc;
                    // Both the area and the line must be active and present, or the workstation is
                    // left out of the report.
                    if (areas.Find(x => x.area_code == workstations[i].area_code) == null || lines.Find(m => m.line_id == workstations[i].line_id) == null) continue;
                    // Repeats the lookup that just succeeded, so Find cannot return null here.
                    mLaminationRD.车间 = areas.Find(x => x.area_code == workstations[i].area_code).descriptions;
                    mLaminationRD.线别 = lines.Find(m => m.line_id == workstations[i].line_id).descriptions;


                    // The inner query finds the latest PhaseTime for this equipment in Cavity '1'.
                    // The outer query then selects LotNumber from every laminate row with that
                    // exact PhaseTime, filtering on time alone.
                    string sqlCavity1 = $@"SELECT LotNumber FROM [mes_level2_iface].[dbo].[laminate] 
WHERE PhaseTime = (SELECT MAX(PhaseTime) AS PhaseTime FROM [mes_level2_iface].[dbo].[laminate] 
WHERE EquipmentCode = '{workstations[i].wks_id.Escape()}' AND Cavity = '1')";

                    // Can return several lots when several rows share that timestamp, and none
                    // when the equipment has no Cavity '1' rows.
                    var lamcurr1 = service.Dao.Query<Serials>(sqlCavity1);

                    // Appends each lot in query order; the property starts unset and is reassigned
                    // with Push's result each time.
                    foreach (Serials serials in lamcurr1)
                    {
                        mLaminationRD.一腔= mLaminationRD.一腔.Push<string>(serials.LotNumber);
                    }

                    // Same pattern for Cavity '2': lots on rows whose PhaseTime equals this
                    // equipment's latest Cavity '2' time.
                    string sqlCavity2 = $@"SELECT LotNumber FROM [mes_level2_iface].[dbo].[laminate] 
WHERE PhaseTime = (SELECT MAX(PhaseTime) AS PhaseTime FROM [mes_level2_iface].[dbo].[laminate] 
WHERE EquipmentCode = '{workstations[i].wks_id.Escape()}' AND Cavity = '2')";

                    var lamcurr2 = service.Dao.Query<Serials>(sqlCavity2);

                    // Appends each cavity-2 lot in turn, reassigning 二腔 with Push's result.
                    foreach(Serials serials in lamcurr2)
                    {
                        mLaminationRD.二腔 = mLaminationRD.二腔.Push<string>(serials.LotNumber);
                    }





                    // Reads the single newest Cavity '2' row for this equipment by PhaseTime, with
                    // all columns, as the workstation's reference lamination.
                    string sqlLast = $@"SELECT TOP 1 * FROM [mes_level2_iface].[dbo].[laminate] 
WHERE EquipmentCode = '{workstations[i].wks_id.Escape()}' AND Cavity = '2'
ORDER BY PhaseTime DESC";
                    var lamLast = service.Dao.Query<MesLevel2.Laminate>(sqlLast);
                    // Find keeps the row only if its LotNumber is non-empty; a blank lot leaves
                    // Lamination null.
                    mLaminationRD.Lamination = lamLast.Find(x => x.LotNumber.NotEmpty());



                    // Workstations with no usable cavity-2 row are omitted, even if cavity-1 lots
                    // were found.
                    if (mLaminationRD.Lamination.NotNull())
                    {
                        OrderWip.Add(mLaminationRD);
                    }


                }
            }
            // Returned after the Service is disposed; the list holds only plain objects, so it
            // stays usable.
            return OrderWip;
        }
        #endregion
    }
}
