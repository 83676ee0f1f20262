/*
 * Produces serial-level detail rows for work orders in one of two ways, and Execute chooses
 * between them from the template profile. The single-query path turns a Condition into one SQL
 * statement against mes_main and fills Row records through the inherited Standard helper. The
 * Condition holds a work order, an area and a short field code. The multi-plant path parses the
 * task's condition JSON and maps the field code to a process code. For each selected plant it
 * opens that plant's database and runs only the source queries the code selects: latest station
 * visits, scrap, IV, EL or packing. All plants share one CSCondition, and the packing pass changes
 * its process code and sets it back, so those calls must stay in order; the rows of every plant
 * are then saved as columns.json, rows.json and an xlsx workbook whose cells follow the columns
 * array by position.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    [Template(nameof(工单结批率明细查询))]
    public sealed partial class 工单结批率明细查询 : TemplateBase
    {
        /// <summary>
        /// Reports the template as available in every case. Neither the profile nor the condition
        /// is checked here.
        /// </summary>
        public override bool Available() => true;

        /// <summary>
        /// The chosen path's string becomes the task result. The single-query path passes on
        /// whatever the shared helper returns, and CSStandard returns either a message for the user
        /// or null once its files are saved.
        /// </summary>
        public override string Execute()
        {
            // Profiles containing "callanex" use the per-plant, multi-source report. All others use
            // the single-query report.
            if (Profile.Contains("callanex"))
            {
                return CSStandard();
            }

            return Standard();
        }

        /// <summary>
        /// Passes the inherited generic Standard helper the Condition and Row types and a selector
        /// that reads the profile from the parsed condition. It also passes a callback that ignores
        /// its third argument and runs the query overload below with the database client and
        /// condition the helper supplies.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        /// <summary>
        /// Doubles single quotes so that a value stays inside its SQL string literal. Null passes
        /// through as null.
        /// </summary>
        private static string SqlText(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Builds one query from the field code. Packing ("bz") reads only palletized, unscrapped
        /// serials. CYHJY and QJ read each serial's latest visit, and every other code reads
        /// current status joined to the process.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            // Each branch below assigns a complete statement, so the empty start value never
            // reaches Query.
            string sqlStr = "";
            // The test is exact and case-sensitive. "BZ" or "Bz" falls to the else branch, where
            // no switch case matches it either, so it gets the process-based query with no station
            // filter instead of the packing query.
            if (condition.Field == "bz")
            {
                // The station name here is a fixed literal rather than a value read from
                // df_processes, so every packing row carries the same description.
                // isnull(a.pallet_nbr, '') <> '' rejects both a null and an empty pallet number.
                sqlStr = @"SELECT b.sale_order,b.workorder,a.serial_nbr,'包装' as descriptions,a.final_grade
                          FROM [mes_main].[dbo].[assembly_status] a
                          inner join mes_main.dbo.wo_mfg b on a.workorder = b.workorder
                          where isnull(a.pallet_nbr, '') <> '' and a.serial_status <> 'S' ";
                if (!string.IsNullOrEmpty(condition.WorkOrders))
                {
                    // The work order is compared whole with =, not split into a list. A
                    // comma-separated value is therefore treated as one literal, and this path
                    // matches one work order per run.
                    sqlStr += " and a.workorder = '" + SqlText(condition.WorkOrders) + "'  ";
                }
                if (!string.IsNullOrEmpty(condition.AreaCodes))
                {
                    // The area test is on b, the work order row, so it selects by the work order's
                    // area and not by where a serial currently is.
                    sqlStr += " and b.area_code = '" + SqlText(condition.AreaCodes) + "'  ";
                }
            }
            else
            {
                // Three filter strings are needed because the two possible queries use different
                // aliases. sqlWhere is appended to the process-based query, and whereCYHJY to the
                // outer part of the visit-based query, where d is the work order. sqlWhereCYHJY
                // goes inside that query's visit subquery.
                string sqlWhere = string.Empty;
                string whereCYHJY = string.Empty;
                string sqlWhereCYHJY = string.Empty;
                if (!string.IsNullOrEmpty(condition.WorkOrders))
                {
                    sqlWhere += " and a.workorder = '" + SqlText(condition.WorkOrders) + "'  ";
                    whereCYHJY += " and d.workorder = '" + SqlText(condition.WorkOrders) + "'  ";
                    // The CYHJY and QJ query filters its visit subquery by serials of the work
                    // order, so that only those serials are ranked.
                    sqlWhereCYHJY += " and aa.serial_nbr in (select serial_nbr from mes_main.dbo.assembly_status where workorder = '" + SqlText(condition.WorkOrders) + "')  ";
                }
                if (!string.IsNullOrEmpty(condition.AreaCodes))
                {
                    // In the process-based query a is wo_mfg, so this also filters by the work
                    // order's area.
                    sqlWhere += " and a.area_code = '" + SqlText(condition.AreaCodes) + "'  ";
                    whereCYHJY += " and d.area_code = '" + SqlText(condition.AreaCodes) + "'  ";
                }
                // An empty or unrecognised field adds no station filter. Because it is neither
                // CYHJY nor QJ, the process-based query then returns every matching serial except
                // those on a pallet whose status is above 1.
                if (!string.IsNullOrEmpty(condition.Field))
                {
                    // Case labels are matched exactly. Lower-case "cyhjy" matches nothing here and
                    // also fails the CYHJY test further down, so it is treated like an unknown
                    // field.
                    switch (condition.Field)
                    {
                        case "zjbf":
                            // c comes from a left join to df_processes. For a serial whose process
                            // code has no row there, c.process_code is null and != 'P01' is not
                            // true in SQL, so that serial drops out of this scrap list as well.
                            sqlWhere += @"and c.process_code !='P01' and b.serial_status = 'S'  ";
                            break;
                        case "smbf":
                            sqlWhere += @"and c.process_code ='P01' and b.serial_status = 'S'  ";
                            break;
                        case "sm":
                            // sm and smbf select the same P01 station and differ only in the
                            // status test. smbf keeps serials with status S, and sm keeps the
                            // rest.
                            sqlWhere += @"and c.process_code ='P01' and b.serial_status != 'S'  ";
                            break;
                        case "hj":
                            sqlWhere += @"and c.process_code ='M10' and b.serial_status != 'S'  ";
                            break;
                        case "dc":
                            sqlWhere += @"and c.process_code ='M15' and b.serial_status != 'S'  ";
                            break;
                        case "cy":
                            sqlWhere += @"and c.process_code ='N30' and b.serial_status != 'S'  ";
                            break;
                        case "CYHJY":
                            // In the visit-based query b is the workstation of the serial's latest
                            // visit and C is its status row. This therefore tests where the serial
                            // was last seen, not its stored process code.
                            whereCYHJY += @"and b.process_code = 'N40' and C.serial_status != 'S'  ";
                            break;
                        case "zk":
                            sqlWhere += @"and c.process_code ='M45' and b.serial_status != 'S'  ";
                            break;
                        case "qx":
                            // Besides requiring the N50 station, qx keeps only serials whose
                            // status row has no pallet number, either null or empty.
                            sqlWhere += @"and c.process_code ='N50' and b.serial_status != 'S' and (b.pallet_nbr IS NULL OR b.pallet_nbr='')  ";
                            break;
                        case "QJ":
                            // QJ accepts either of two station codes for the latest visit, so
                            // serials last seen at either station are listed together.
                            whereCYHJY += @"and(b.process_code = 'N60' or b.process_code = 'P100') and C.serial_status != 'S'  ";
                            break;
                        case "bz":
                            // This case is never reached, because "bz" is handled in the first
                            // branch above.
                            sqlWhere += @"and (b.pallet_nbr IS not null or b.process_code = 'P100') and b.serial_status != 'S' and  e.palletno IS null  ";
                            break;
                    }
                }
                // CYHJY and QJ filter on the workstation of the latest visit, not on the serial's
                // current process, so they need the visit-based query.
                if (condition.Field != "CYHJY" && condition.Field != "QJ")
                {
                    // b.pallet_nbr = e.pallet_nbr is never true when b.pallet_nbr is null, so
                    // serials with no pallet always pass the NOT EXISTS test. Only serials on a
                    // pallet whose pallet_status is above 1 are dropped. pack_pallets has no
                    // database prefix, so it is resolved in the connection's current database.
                    sqlStr = @"select a.sale_order,a.workorder,b.serial_nbr,c.descriptions,
                        b.final_grade
                        from mes_main.dbo.wo_mfg a
                        inner join mes_main.dbo.assembly_status b
                        on a.workorder = b.workorder
                        left join mes_main.dbo.df_processes c
                        on b.process_code =c.process_code
                        where 1=1 and NOT EXISTS (SELECT 1 FROM pack_pallets e WHERE b.pallet_nbr = e.pallet_nbr AND e.pallet_status > 1) " + sqlWhere;
                }
                else
                {
                    // The subquery finds each serial's latest visit date, and the join back on
                    // serial and date recovers that visit's workstation. If two visits of one
                    // serial share that latest date, both join and the serial appears twice. All
                    // other joins are left joins, so missing lookups leave null columns, and the
                    // outer where keeps only serials without a pallet number.
                    sqlStr = @"select d.sale_order,d.workorder,c.serial_nbr
		                ,e.descriptions,c.final_grade
		                from (select aa.serial_nbr,MAX(aa.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit aa where 1=1 " + sqlWhereCYHJY + @" group by aa.serial_nbr) a
		                left join mes_main.dbo.trace_workstation_visit f on a.serial_nbr = f.serial_nbr and a.wks_visit_date = f.wks_visit_date
		                left join mes_main.dbo.config_workstation b  on f.wks_id = b.wks_id
		                left join mes_main.dbo.assembly_status c on a.serial_nbr = c.serial_nbr
                        left join mes_main.dbo.df_processes e on c.process_code =e.process_code
		                left join mes_main.dbo.wo_mfg d on c.workorder = d.workorder
		                WHERE 1 = 1 and (c.pallet_nbr IS NULL OR c.pallet_nbr='') " + whereCYHJY;
                }
            }

            // The query result is disposed after Fill. Any failure is raised as SqlException and
            // not returned as an empty list.
            using (var query = mesMain.Query(sqlStr))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }

                return query.Fill<Row>();
            }
        }

        /// <summary>
        /// Works in three steps: it checks the condition, collects detail rows from each selected
        /// plant in turn, and writes the files. A query failure in any plant throws out of this
        /// method before the files are saved, so that run writes none of the three files.
        /// </summary>
        private string CSStandard()
        {
            // Returns a message instead of throwing when the JSON cannot be parsed, when no plant
            // is given, or when no listed plant is valid.
            var condition = Json.From(Task.Condition).Object<Condition>();
            if (condition == null)
            {
                return "查询条件无效。";
            }
            // This Profile is the plant list inside the condition JSON. It is separate from the
            // template Profile that Execute tests.
            if (condition.Profile.IsEmpty())
            {
                return "未指定生产基地。";
            }

            // Each selected item supplies Key, which opens that plant's database, and Alias, which
            // is stamped into the rows as FactoryAlias.
            var factories = SelectFactories(condition.Profile.SplitValues());
            if (factories.IsEmpty())
            {
                return "没有指定有效的生产基地。";
            }

            // 映射查询字段到工序代码
            string processCode = MapFieldToProcessCode(condition.Field);

            // Built once and passed to every plant. The query methods read only its filter fields
            // and ProcessCode, and none of them reads Profile.
            var subCondition = new CSCondition
            {
                Profile = condition.Profile,
                AreaCodes = condition.AreaCodes,
                WorkOrders = condition.WorkOrders,
                ProcessCode = processCode,
            };

            // Rows are appended plant by plant, in the order SelectFactories returned the plants.
            // Within a plant they keep the order in which CSStandardQuery collected them.
            var details = new List<CSRow>();
            foreach (var item in factories)
            {
                // Plants whose subscribed database cannot be opened are skipped silently, so the
                // report can cover only some of the requested plants.
                using (var mesMain = Poly.MesSubscribedDB(item.Key))
                {
                    // C# allows a using block over a null reference and then skips Dispose, so the
                    // null check inside the block can simply move on to the next plant.
                    if (mesMain == null)
                    {
                        continue;
                    }

                    // Only the flat detail rows are saved. The grouped headers built by the query
                    // are not written to any file.
                    CSStandardQuery(mesMain, subCondition, item.Alias, out List<CSRow> rows);
                    // rows is the all-trace list only. The in-line rows gathered for MadeIn stay
                    // inside the headers and are discarded with them.
                    details.AddRange(rows);
                }
            }

            // The column order must match the value order in CSGenerateXlsx. The sheet writes
            // values by position, not by field name.
            var columns = new Column[]
            {
                new Column("FactoryAlias", 300001, "生产基地", 120),
                new Column("WksId", 300071, "机台号", 120),
                new Column("WksName", 50131, "机台", 160),
                new Column("AreaName", 300010, "车间", 120),
                new Column("ProcessName", 300112, "站点", 120),
                new Column("ShiftName", 300122, "班次", 120),
                new Column("ExteriorGrade", 300074, "外观等级", 120),
                new Column("ElGrade", 300075, "EL等级", 120),
                new Column("FinalGrade", 300033, "最终等级", 120),
                new Column("CurrentGrade", 50186, "电流档", 120),
                new Column("PowerGrade", 50185, "功率档", 120),
                new Column("Eldef", 300125, "EL不良", 120),
                new Column("Wgdef", 300126, "外观不良", 120),
                new Column("ClassName", 20021, "班组", 120),
                new Column("WorkOrder", 300003, "工单号", 150),
                new Column("ProductCode", 60056, "产品编码", 120),
                new Column("OrderCode", 300004, "订单号", 180),
                new Column("SerialNbr", 300068, "组件序列号", 180),
                new Column("Operator", 300910, "操作人员ID", 120),
                new Column("OperatorName", 300128, "操作人员", 120),
                new Column("StatusName", 300132, "状态", 120),
                new Column("VisitData", 300127, "过站时间", 240),
                new Column("OtherUser", 300911, "其他用户", 120),
                new Column("LaminatorPosition", 300239, "层压机位置", 120),
                new Column("wksNameCY", 300912, "层压机机台", 160),
                new Column("visitDataCY", 300913, "层压过站时间", 240)
            };

            // The same columns array also supplies the workbook titles, so columns.json and the
            // sheet header list the same fields in the same order.
            SaveFile("columns.json", Json.From(columns).Camel().ToString().Bytes(), false);
            SaveFile("rows.json", Json.From(details).Camel().ToString().Bytes(), false);
            // Only the workbook is saved with the final flag set to true. The JSON files use
            // false.
            SaveFile($"{"工单结批率明细查询"}.xlsx", CSGenerateXlsx(columns, details), true);
            // Null signals success. The messages above are returned only in cases where no query
            // has run.
            return null;
        }

        /// <summary>
        /// Some codes select differently here than in the single-query path. qj maps to N60 alone,
        /// whereas the single-query QJ filter accepts N60 or P100. bz maps to P100, which
        /// CSStandardQuery expands into a P100 pass and a P101 pass over packing records.
        /// </summary>
        private string MapFieldToProcessCode(string field)
        {
            // An empty or unknown field maps to an empty code, which in CSStandardQuery means "all
            // sources". The comparison ignores case, so "CYHJY" and "cyhjy" give the same code.
            if (string.IsNullOrEmpty(field)) return "";
            switch (field.ToLower())
            {
                case "sm": return "P01";
                case "hj": return "M10";       // 焊接
                case "dc": return "M15";       // 叠层
                case "cy": return "N30";
                case "cyhjy": return "N40";    // 层压后检验
                case "zk": return "M45";
                case "qx": return "N50";
                case "qj": return "N60";       // 全检
                // ZJBF and SMBF are not real station codes. They only route the query to the scrap
                // branch.
                case "zjbf": return "ZJBF";    // 组件报废
                case "smbf": return "SMBF";
                case "bz": return "P100";      // 包装
                default: return "";
            }
        }

        /// <summary>
        /// Routes one plant's queries by ProcessCode. For example, hj gives M10, which is outside
        /// the exclusion list and matches none of the later branches, so only the two visit queries
        /// run, filtered to M10. An empty code runs the visit queries, IV, EL and one unfiltered
        /// packing query. ZJBF runs the scrap query alone, and P100 runs the packing query twice.
        /// The returned headers summarise the out rows per area, station and shift.
        /// </summary>
        private List<CSMainRow> CSStandardQuery(IDbClient mesMain, CSCondition condition, string factoryAlias, out List<CSRow> allTrace)
        {
            // C# requires the out list to be assigned before any return. It is assigned first
            // here, and every branch below only appends to it.
            allTrace = new List<CSRow>();
            // Local only: these rows feed MadeIn and ZJDetail and are never handed back through
            // the out parameter.
            var allValidTrace = new List<CSRow>();

            // 只有特定工序才查询制造内过站和制造后过站
            if (condition.ProcessCode != "IV" && condition.ProcessCode != "QEL" &&
                condition.ProcessCode != "HEL" && condition.ProcessCode != "MEL" &&
                condition.ProcessCode != "P100" && condition.ProcessCode != "JXH" &&
                condition.ProcessCode != "ZJBF" && condition.ProcessCode != "SMBF")
            {
                // In-line rows keep the latest visit per serial across all stations and feed only
                // the MadeIn count and ZJDetail. The all-trace rows on the next line keep the
                // latest visit per serial and station and become Detail.
                allValidTrace.AddRange(CSGetMakingInProductReportDetail(mesMain, condition, factoryAlias));
                allTrace.AddRange(CSGetMakingProductReportDetail(mesMain, condition, factoryAlias));
            }

            if (condition.ProcessCode == "ZJBF" || condition.ProcessCode == "SMBF")
            {
                // The process code doubles as the field argument, and only ZJBF or SMBF can reach
                // this call.
                var tempReportTs = CSGetScrapReportDetail(mesMain, condition, factoryAlias, condition.ProcessCode);
                if (tempReportTs.Any())
                {
                    allTrace.AddRange(tempReportTs);
                }
            }
            // An empty code means an unfiltered run, in which IV rows join the visit, EL and
            // packing rows.
            if (condition.ProcessCode.IsEmpty() || condition.ProcessCode == "IV")
            {
                var tempReportTs = CSGetIvReportDetail(mesMain, condition, factoryAlias);
                if (tempReportTs.Any())
                {
                    allTrace.AddRange(tempReportTs);
                }
            }

            // Each of the four EL stage codes, or an empty code, runs the EL query. The code is
            // passed on and becomes that query's filter.
            if (condition.ProcessCode.IsEmpty() ||
                    condition.ProcessCode == "QEL" ||
                    condition.ProcessCode == "HEL" ||
                    condition.ProcessCode == "MEL" ||
                    condition.ProcessCode == "JXH")
            {
                var tempReportTs = CSGetElReportDetail(mesMain, condition, factoryAlias);
                if (tempReportTs.Any())
                {
                    allTrace.AddRange(tempReportTs);
                }
            }
            if (condition.ProcessCode.IsEmpty() || condition.ProcessCode == "P100")
            {
                // Saves the caller's process code, which is empty or P100 here, so it can be put
                // back after the P101 pass.
                var processCode = condition.ProcessCode;
                var tempReportTs1 = CSGetPackReportDetail(mesMain, condition, factoryAlias);
                // P100 and P101 share one pack query, so the process code is swapped to P101 for
                // the second call and restored on the next line. The condition object is shared by
                // every plant in the loop, so skipping the restore would make later plants run
                // with P101. An empty code already returns both stations in the first call.
                condition.ProcessCode = "P101";
                // With P100 the first call keeps packing rows from P100 workstations and this call
                // keeps those from P101. The P100 rows are appended before the P101 rows below.
                var tempReportTs2 = processCode.IsEmpty() ? new List<CSRow>() : CSGetPackReportDetail(mesMain, condition, factoryAlias);
                condition.ProcessCode = processCode;
                if (tempReportTs1.Any())
                {
                    allTrace.AddRange(tempReportTs1);
                }

                if (tempReportTs2.Any())
                {
                    allTrace.AddRange(tempReportTs2);
                }
            }
            // Groups by the tuple (area, station, shift). Rows whose lookups failed carry empty
            // strings from ISNULL and fall into their own groups, not into null keys.
            var traces = allTrace.GroupBy(a => (a.AreaName, a.ProcessName, a.ShiftName));
            // In-line rows are grouped on the same tuple so that the lookup below can pair each
            // trace group with its in-line counterpart.
            var validTraces = allValidTrace.GroupBy(a => (a.AreaName, a.ProcessName, a.ShiftName));

            var headers = new List<CSMainRow>();
            // Fixes the display order of the stations. A group whose ProcessName is not in this
            // list never becomes a header, even though its rows still reach the detail output.
            var btypeList = new[] { "焊接", "叠层", "前EL", "中EL", "层压", "层压后检验", "装框", "清洗", "IV", "后EL", "全检", "包装", "包装-固定托盘", "接线盒（灌胶前）" };
            foreach (var type in btypeList)
            {
                // This check skips the full pass over the groups for stations that have no rows.
                // Headers come out in list order, then in the order each group first appeared.
                if (traces.Any(a => a.Key.ProcessName == type))
                {
                    // One station can match several groups, one for each area and shift, and each
                    // of those groups becomes its own header.
                    foreach (var group in traces)
                    {
                        if (type.Equals(group.Key.ProcessName))
                        {
                            // Count is the group's row count, so a serial with several rows in one
                            // group, for example from repeated IV or EL records, is counted once
                            // for each row.
                            var header = new CSMainRow
                            {
                                FactoryAlias = factoryAlias,
                                AreaName = group.Key.AreaName,
                                ProcessName = group.Key.ProcessName,
                                ShiftName = group.Key.ShiftName,
                                Count = group.Count(),
                                Detail = group.ToArray()
                            };
                            // Matches the in-line group on all three key parts. Otherwise, for
                            // example, day-shift welding counts could be credited to the
                            // night-shift header.
                            var validTraceGroups = validTraces.Where(v => v.Key.AreaName == group.Key.AreaName && v.Key.ShiftName == group.Key.ShiftName && v.Key.ProcessName == group.Key.ProcessName).FirstOrDefault();
                            // MadeIn counts the distinct serials whose most recent visit of all is
                            // at this station, shift and area. Count counts the serials' latest
                            // visit at each station. For example, a serial that passed welding and
                            // then stacking adds 1 to Count for both stations, but adds 1 to
                            // MadeIn only for stacking.
                            header.MadeIn = validTraceGroups?.Count() > 0 ? validTraceGroups.Count() : 0;
                            // As with MadeIn above, a missing in-line group makes ?.Count() null,
                            // and null > 0 is false. ZJDetail is then left null rather than set to
                            // an empty array.
                            header.ZJDetail = validTraceGroups?.Count() > 0 ? validTraceGroups.ToArray() : null;
                            headers.Add(header);
                        }
                    }
                }
            }

            return headers;
        }

        /// <summary>
        /// Reads scrapped serials into the simpler Row shape and copies six fields into CSRow,
        /// leaving area, shift, workstation and the other fields unset. Because AreaName and
        /// ShiftName are null rather than empty, all scrap rows with the same station name fall
        /// into one group. That group becomes a header only if its name appears in the station
        /// list.
        /// </summary>
        private List<CSRow> CSGetScrapReportDetail(IDbClient mesMain, CSCondition condition, string factoryAlias, string field)
        {
            var sqlWhere = string.Empty;
            if (condition.WorkOrders.NotEmpty())
            {
                // Inputs are quoted first and split afterwards, so every value in the IN list
                // carries doubled quotes. For example, "A,B" becomes ('A','B').
                sqlWhere += $" and b.workorder in ('{string.Join("','", SqlText(condition.WorkOrders).SplitValues())}') ";
            }
            if (condition.AreaCodes.NotEmpty())
            {
                // a is wo_mfg here, so this is the work order's area. Both this filter and the
                // work order filter take comma-separated lists, unlike the single-query path.
                sqlWhere += $" and a.area_code in ('{string.Join("','", SqlText(condition.AreaCodes).SplitValues())}') ";
            }

            // Any other field value adds no scrap filter, but CSStandardQuery calls this method
            // only with ZJBF or SMBF.
            if (field == "ZJBF")
            {
                sqlWhere += @" and c.process_code != 'P01' and b.serial_status = 'S' ";
            }
            else if (field == "SMBF")
            {
                sqlWhere += @" and c.process_code = 'P01' and b.serial_status = 'S' ";
            }


            var sql = $@"select a.sale_order,a.workorder,b.serial_nbr,c.descriptions,b.final_grade
                from mes_main.dbo.wo_mfg a
                inner join mes_main.dbo.assembly_status b on a.workorder = b.workorder
                left join mes_main.dbo.df_processes c on b.process_code = c.process_code
                where 1=1 and NOT EXISTS (SELECT 1 FROM mes_main.dbo.pack_pallets e WHERE b.pallet_nbr = e.pallet_nbr AND e.pallet_status > 1) {sqlWhere}";
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                // Fill maps columns by name onto Row's lower-case properties. factory_alias is not
                // selected, so the plant label is set from the parameter below instead.
                Row[] rows = query.Fill<Row>();
                var details = new List<CSRow>();

                foreach (var item in rows)
                {
                    details.Add(new CSRow
                    {
                        FactoryAlias = factoryAlias,
                        WorkOrder = item.workorder,
                        OrderCode = item.sale_order,
                        SerialNbr = item.serial_nbr,
                        ProcessName = item.descriptions,
                        FinalGrade = item.final_grade,
                    });
                }
                return details;
            }
        }

        /// <summary>
        /// Returns one row per IV record, not one per serial, ordered by visit time. The final
        /// where drops records whose serial has no assembly_status row. The other joins are left
        /// joins, so a missing workstation, area, process, user, shift or status lookup yields
        /// empty text through ISNULL.
        /// </summary>
        private List<CSRow> CSGetIvReportDetail(IDbClient mesMain, CSCondition condition, string factoryAlias)
        {
            var sqlWhere = string.Empty;

            // A serial list overrides every other filter. When Serials is set, time, area, order
            // and process filters are ignored.
            if (condition.Serials.NotEmpty())
            {
                sqlWhere += $" and visit.serial_nbr in ('{string.Join("','", SqlText(condition.Serials).SplitValues())}')";
            }
            else
            {
                if (condition.BeginTime.NotEmpty())
                {
                    // BeginTime is inclusive and EndTime is exclusive, so consecutive ranges never
                    // count a record twice. The other queries use the same convention.
                    sqlWhere += $" and iv.wks_visit_date >= '{SqlText(condition.BeginTime)}' ";
                }
                if (condition.EndTime.NotEmpty())
                {
                    sqlWhere += $" and iv.wks_visit_date < '{SqlText(condition.EndTime)}' ";
                }
                // Area, process and line all come from the IV record's workstation row, which is
                // joined only when its active_flag is 1. For a record at an inactive workstation
                // these filters therefore match nothing.
                if (condition.AreaCodes.NotEmpty())
                {
                    sqlWhere += $" and area.area_code in ('{string.Join("','", SqlText(condition.AreaCodes).SplitValues())}') ";
                }
                if (!string.IsNullOrEmpty(condition.ProcessCode))
                {
                    // Reached with ProcessCode IV, this keeps records at workstations whose
                    // process code is IV. An empty code adds no filter.
                    sqlWhere += $" and wks.process_code = '{SqlText(condition.ProcessCode)}' ";
                }
                if (condition.LineIds.NotEmpty())
                {
                    sqlWhere += $" and wks.line_id in ('{string.Join("','", SqlText(condition.LineIds).SplitValues())}') ";
                }
                if (condition.WksIds.NotEmpty())
                {
                    sqlWhere += $" and iv.wks_id in ('{string.Join("','", SqlText(condition.WksIds).SplitValues())}') ";
                }
                if (condition.WorkOrders.NotEmpty())
                {
                    sqlWhere += $" and wo.workorder in ('{string.Join("','", SqlText(condition.WorkOrders).SplitValues())}') ";
                }
                if (condition.SaleOrders.NotEmpty())
                {
                    sqlWhere += $" and wo.sale_order in ('{string.Join("','", SqlText(condition.SaleOrders).SplitValues())}') ";
                }
                if (condition.ShiftType.NotEmpty())
                {
                    sqlWhere += $"and shift.shift_type = '{SqlText(condition.ShiftType)}'";
                }
            }

            // The plant alias is embedded as a quoted literal, so every row carries its plant
            // label. Shift and class are looked up through the operator's user record, not the
            // visit, so ShiftName shows the shift assigned to that user. ExteriorGrade and the
            // laminator columns are not selected here.
            string sql = $@"select 
                '{SqlText(factoryAlias)}' FactoryAlias,
                ISNULL(iv.wks_id, '') WksId,
	            ISNULL(wks.wks_desc, '') WksName,
	            ISNULL(area.descriptions, '') AreaName,
	            ISNULL(process.descriptions, '') ProcessName,
	            ISNULL(shift.descriptions, '') ShiftName,
	            ISNULL(class.Classes, '') ClassName,
	            ISNULL(asData.el_grade, '') ElGrade,
	            ISNULL(asData.final_grade, '') FinalGrade,
                ISNULL(asData.current_grade, '') CurrentGrade,
	            ISNULL(asData.power_grade, '') PowerGrade,
	            ISNULL(wo.workorder, '') WorkOrder,
	            ISNULL(wo.product_code, '') ProductCode,
	            ISNULL(wo.sale_order, '') OrderCode,
	            ISNULL(iv.serial_nbr, '') SerialNbr,
	            ISNULL(iv.operator, '') Operator,
	            ISNULL(userData.nickname, '') OperatorName,
	            ISNULL(ssData.descriptions, '') StatusName,
	            '' OtherUser,
	            CONVERT(varchar(100), iv.wks_visit_date, 25) VisitData
from mes_level2_iface.dbo.iv iv 
left join mes_main.dbo.config_workstation wks ON iv.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_auth.dbo.df_user userData on iv.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.df_shift_type shift on userData.shift_code = shift.shift_type
left join mes_main.dbo.assembly_status asData on iv.serial_nbr = asData.serial_nbr
left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
where asData.serial_nbr is not null {sqlWhere}
order by iv.wks_visit_date asc";
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<CSRow>().ToList();
            }
        }

        /// <summary>
        /// Returns one row per EL record, ordered by visit time. Filters on the EL record and its
        /// workstation go inside the derived table, before the lookup joins. Filters on area, work
        /// order, sale order and shift go in the outer where and apply after those joins.
        /// </summary>
        private List<CSRow> CSGetElReportDetail(IDbClient mesMain, CSCondition condition, string factoryAlias)
        {
            var sqlWhere = "";
            var sqlAssemblyStatusWhere = "";

            // b in the inner query is the workstation row without the active_flag test, so line
            // and workstation filters still apply to records at inactive workstations. The outer
            // wks join does require active workstations.
            if (condition.LineIds.NotEmpty())
            {
                sqlWhere += $" and b.line_id in ('{string.Join("','", SqlText(condition.LineIds).SplitValues())}') ";
            }
            if (condition.WksIds.NotEmpty())
            {
                sqlWhere += $" and b.wks_id in ('{string.Join("','", SqlText(condition.WksIds).SplitValues())}') ";
            }
            if (condition.ProcessCode.NotEmpty())
            {
                // This compares the EL record's own process code, so QEL, HEL, MEL or JXH select
                // EL stages directly rather than through the workstation.
                sqlWhere += $" and el.process_code = '{SqlText(condition.ProcessCode)}' ";
            }
            if (condition.BeginTime.NotEmpty())
            {
                sqlWhere += $" and el.wks_visit_date >= '{SqlText(condition.BeginTime)}' ";
            }
            if (condition.EndTime.NotEmpty())
            {
                sqlWhere += $" and el.wks_visit_date < '{SqlText(condition.EndTime)}' ";
            }

            // The area comes from the outer, active-only workstation join, so this filter matches
            // only records whose workstation and area lookups succeeded.
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                sqlAssemblyStatusWhere += $" and area.area_code in ('{string.Join("','", SqlText(condition.AreaCodes).SplitValues())}') ";
            }
            if (condition.WorkOrders.NotEmpty())
            {
                sqlAssemblyStatusWhere += $" and  wo.workorder in ('{string.Join("','", SqlText(condition.WorkOrders).SplitValues())}') ";
            }
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                sqlAssemblyStatusWhere += $" and wo.sale_order in ('{string.Join("','", SqlText(condition.SaleOrders).SplitValues())}') ";
            }
            if (condition.ShiftType.NotEmpty())
            {
                sqlAssemblyStatusWhere += $"and shift.shift_type = '{SqlText(condition.ShiftType)}'";
            }

            // As in the IV query, shift and class follow the operator's user record. Records whose
            // serial has no assembly_status row are dropped.
            string sql = $@"select '{SqlText(factoryAlias)}' FactoryAlias,ISNULL(el.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shift.descriptions, '') ShiftName,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(asData.el_grade, '') ElGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
       ISNULL(asData.current_grade, '') CurrentGrade,
	   ISNULL(asData.power_grade, '') PowerGrade,
	   ISNULL(wo.workorder, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(el.serial_nbr, '') SerialNbr,
	   ISNULL(el.operator, '') Operator,
	   ISNULL(userData.nickname, '') OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   '' OtherUser,
	  CONVERT(varchar(100), el.wks_visit_date, 25) VisitData
from (
    select el.process_code, el.wks_id, el.serial_nbr, el.wks_visit_date, el.operator
    from mes_level2_iface.dbo.el el
    LEFT JOIN mes_main.dbo.config_workstation b on el.wks_id = b.wks_id
    where 1=1 {sqlWhere}
) el 
left join mes_main.dbo.config_workstation wks ON el.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_auth.dbo.df_user userData on el.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.df_shift_type shift on userData.shift_code = shift.shift_type
left join mes_main.dbo.assembly_status asData on el.serial_nbr = asData.serial_nbr
left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
where asData.serial_nbr is not null {sqlAssemblyStatusWhere}
order by el.wks_visit_date asc";
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<CSRow>().ToList();
            }
        }

        /// <summary>
        /// Returns one row per packed serial, ordered by pack date. Rows come from assembly_status
        /// where pack_date is set and a pallet number is present. Station, area and process come
        /// from the workstation of the serial's pallet, so P100 and P101 rows are told apart by
        /// that pallet workstation.
        /// </summary>
        private List<CSRow> CSGetPackReportDetail(IDbClient mesMain, CSCondition condition, string factoryAlias)
        {
            var sqlWhere = string.Empty;
            if (condition.BeginTime.NotEmpty())
            {
                // The time window applies to pack_date, not to any visit date.
                sqlWhere += $" and asData.pack_date >= '{SqlText(condition.BeginTime)}' ";
            }
            if (condition.EndTime.NotEmpty())
            {
                sqlWhere += $" and asData.pack_date < '{SqlText(condition.EndTime)}' ";
            }
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                sqlWhere += $" and area.area_code in ('{string.Join("','", SqlText(condition.AreaCodes).SplitValues())}') ";
            }
            if (!string.IsNullOrEmpty(condition.ProcessCode))
            {
                // Compared with the pallet workstation's process code. CSStandardQuery sets this
                // to P100 and then P101, or leaves it empty.
                sqlWhere += $" and wks.process_code = '{SqlText(condition.ProcessCode)}' ";
            }
            if (!string.IsNullOrEmpty(condition.LineIds))
            {
                sqlWhere += $" and wks.line_id in ('{string.Join("','", SqlText(condition.LineIds).SplitValues())}') ";
            }
            if (condition.ShiftType.NotEmpty())
            {
                sqlWhere += $"and shift.shift_type = '{SqlText(condition.ShiftType)}'";
            }
            if (condition.WorkOrders.NotEmpty())
            {
                sqlWhere += $" and  wo.workorder in ('{string.Join("','", SqlText(condition.WorkOrders).SplitValues())}') ";
            }
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                sqlWhere += $" and wo.sale_order in ('{string.Join("','", SqlText(condition.SaleOrders).SplitValues())}') ";
            }
            if (!string.IsNullOrEmpty(condition.WksIds))
            {
                // Workstation ids are matched against the pallet's workstation, not a visit's.
                sqlWhere += $" and pallet.wks_id in ('{string.Join("','", SqlText(condition.WksIds).SplitValues())}') ";
            }


            // Shift, class and operator come from the pallet record. Operator is the matched
            // username, so it is empty when pallet.operators names no active user; the visit-based
            // queries keep the raw operator id in that case.
            string sql = $@"select '{SqlText(factoryAlias)}' FactoryAlias,
       ISNULL(pallet.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shift.descriptions, '') ShiftName,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(asData.el_grade, '') ElGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
       ISNULL(asData.current_grade, '') CurrentGrade,
	   ISNULL(asData.power_grade, '') PowerGrade,
	   ISNULL(wo.workorder, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(asData.serial_nbr, '') SerialNbr,
	   ISNULL(userData.username, '') Operator,
	   ISNULL(userData.nickname, '') OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   '' OtherUser,
       CONVERT(varchar(100), asData.pack_date, 25) VisitData
from mes_main.dbo.assembly_status asData
left join mes_main.dbo.pack_pallets pallet on pallet.pallet_nbr = asData.pallet_nbr
left join mes_main.dbo.config_workstation wks ON pallet.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
left join mes_main.dbo.ClassesTime class on pallet.shift_type = class.Id
left join mes_main.dbo.df_shift_type shift on pallet.shift_type = shift.shift_type
left join mes_auth.dbo.df_user userData on pallet.operators = userData.username and userData.IsActive = 1
where asData.pack_date IS NOT NULL and ISNULL(asData.pallet_nbr, '') <> '' {sqlWhere}
order by asData.pack_date asc";
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<CSRow>().ToList();
            }
        }

        /// <summary>
        /// Returns each serial's latest visit per process code within the time window, leaving out
        /// P100 and P101 workstations, ordered by visit time. The ranking takes the highest aiid,
        /// not the latest date. For example, a serial with M10 visits of aiid 5 and 9 and an M15
        /// visit of aiid 12 yields two rows: visit 9 for M10 and visit 12 for M15.
        /// </summary>
        private List<CSRow> CSGetMakingProductReportDetail(IDbClient mesMain, CSCondition condition, string factoryAlias)
        {
            // These time bounds apply before the ranking, so a later visit outside the window
            // cannot hide an earlier one inside it.
            var visitWhereInner = string.Empty;
            if (condition.BeginTime.NotEmpty())
            {
                visitWhereInner += $" and v.wks_visit_date >= '{SqlText(condition.BeginTime)}' ";
            }
            if (condition.EndTime.NotEmpty())
            {
                visitWhereInner += $" and v.wks_visit_date < '{SqlText(condition.EndTime)}' ";
            }

            // These filters apply after the ranking, to the joined lookups. A work order filter,
            // for example, keeps a serial only when its latest visit for that process carries that
            // work order.
            var sqlWhere = string.Empty;
            if (condition.AreaCodes.NotEmpty())
            {
                sqlWhere += $" and area.area_code in ('{string.Join("','", SqlText(condition.AreaCodes).SplitValues())}')";
            }
            if (condition.ProcessCode.NotEmpty())
            {
                sqlWhere += $" and wks.process_code = '{SqlText(condition.ProcessCode)}'";
            }
            if (condition.LineIds.NotEmpty())
            {
                sqlWhere += $" and wks.line_id in ('{string.Join("','", SqlText(condition.LineIds).SplitValues())}')";
            }
            if (condition.WorkOrders.NotEmpty())
            {
                // The work order tested is schedule_nbr, the one recorded on the visit, not the
                // serial's current work order in assembly_status.
                sqlWhere += $" and visit.schedule_nbr in ('{string.Join("','", SqlText(condition.WorkOrders).SplitValues())}')";
            }
            if (condition.SaleOrders.NotEmpty())
            {
                sqlWhere += $" and wo.sale_order in ('{string.Join("','", SqlText(condition.SaleOrders).SplitValues())}')";
            }
            if (condition.ShiftType.NotEmpty())
            {
                sqlWhere += $" and shiftType.shift_type = '{SqlText(condition.ShiftType)}'";
            }
            if (condition.ClassShift.NotEmpty())
            {
                sqlWhere += $" and class.Classes = '{SqlText(condition.ClassShift)}'";
            }
            if (condition.WksIds.NotEmpty())
            {
                sqlWhere += $" and visit.wks_id in ('{string.Join("','", SqlText(condition.WksIds).SplitValues())}')";
            }

            // The ranking takes the process code from an inner join that ignores active_flag,
            // while the outer wks join requires active_flag 1. A latest visit at an inactive
            // workstation therefore keeps its rank but shows empty area, process and station
            // names. OUTER APPLY keeps visits that have no laminate record, and their laminator
            // columns become empty through ISNULL.
            var sql = $@"
select '{SqlText(factoryAlias)}' FactoryAlias,
       ISNULL(visit.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shiftType.descriptions, '') ShiftName,
	    ISNULL(asData.exterior_grade, '') ExteriorGrade,
	   ISNULL(asData.el_grade, '') ElGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
       ISNULL(asData.current_grade, '') CurrentGrade,
	   ISNULL(asData.power_grade, '') PowerGrade,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(visit.schedule_nbr, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(visit.serial_nbr, '') SerialNbr,
	   ISNULL(visit.operator, '') Operator,
	   ISNULL(userData.nickname, '') OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   ISNULL(visit.other_user, '') OtherUser,
	   CONVERT(varchar(100), visit.wks_visit_date, 25) VisitData,
	   ISNULL(lam.Position, '') LaminatorPosition,
	   ISNULL(lam.wks_desc, '') wksNameCY,
	   ISNULL(lam.PhaseTime, '') visitDataCY
from (
    select v.serial_nbr, v.wks_id, v.wks_visit_date, v.operator, v.other_user,
           v.shift_type, v.schedule_nbr
    from (
        select v.serial_nbr, w.process_code,
               ROW_NUMBER() OVER (PARTITION BY v.serial_nbr, w.process_code ORDER BY v.aiid DESC) as rn,
               v.aiid
        from mes_main.dbo.trace_workstation_visit v
        inner join mes_main.dbo.config_workstation w on v.wks_id = w.wks_id
        where w.process_code <> 'P100' and w.process_code <> 'P101'
        {visitWhereInner}
    ) x
    inner join mes_main.dbo.trace_workstation_visit v on v.aiid = x.aiid
    where x.rn = 1
) visit
left join mes_main.dbo.config_workstation wks ON visit.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_main.dbo.df_shift_type shiftType on shiftType.shift_type = visit.shift_type and shiftType.active_flag = 1
left join mes_auth.dbo.df_user userData on visit.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.wo_mfg wo on wo.workorder = visit.schedule_nbr
left join mes_main.dbo.assembly_status asData on visit.serial_nbr = asData.serial_nbr
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
outer apply (
    select top 1 b.Position, c.wks_desc, b.PhaseTime
    from mes_level2_iface.dbo.laminate b
    left join mes_main.dbo.config_workstation c on b.EquipmentCode = c.wks_id
    where b.LotNumber = visit.serial_nbr
) lam
 where 1=1 {sqlWhere}
order by visit.wks_visit_date asc";
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<CSRow>().ToList();
            }
        }

        /// <summary>
        /// Returns each serial's single latest visit across all stations within the time window,
        /// which gives the in-line position used for MadeIn. For example, a serial visited at M10
        /// and then M15 gives one row, at M15.
        /// </summary>
        private List<CSRow> CSGetMakingInProductReportDetail(IDbClient mesMain, CSCondition condition, string factoryAlias)
        {
            // Ranking happens before the operator test. A serial whose latest visit has an empty
            // or null operator is therefore dropped, not moved back to an earlier visit. The
            // workstation join is an inner join on active workstations, so a latest visit at an
            // inactive one also drops the serial. The window is applied again in the outer where,
            // on the same visit date.
            var visitWhereInner = string.Empty;
            if (condition.BeginTime.NotEmpty())
            {
                visitWhereInner += $" and v.wks_visit_date >= '{SqlText(condition.BeginTime)}' ";
            }
            if (condition.EndTime.NotEmpty())
            {
                visitWhereInner += $" and v.wks_visit_date < '{SqlText(condition.EndTime)}' ";
            }

            var sqlWhere = string.Empty;
            if (condition.BeginTime.NotEmpty())
            {
                sqlWhere += $" and visit.wks_visit_date >= '{SqlText(condition.BeginTime)}' ";
            }
            if (condition.EndTime.NotEmpty())
            {
                sqlWhere += $" and visit.wks_visit_date  < '{SqlText(condition.EndTime)}' ";
            }
            if (condition.AreaCodes.NotEmpty())
            {
                sqlWhere += $" and area.area_code in ('{string.Join("','", SqlText(condition.AreaCodes).SplitValues())}')";
            }
            if (condition.ProcessCode.NotEmpty())
            {
                sqlWhere += $" and wks.process_code = '{SqlText(condition.ProcessCode)}'";
            }
            if (condition.LineIds.NotEmpty())
            {
                sqlWhere += $" and wks.line_id  in ('{string.Join("','", SqlText(condition.LineIds).SplitValues())}')";
            }
            if (condition.WorkOrders.NotEmpty())
            {
                sqlWhere += $" and visit.schedule_nbr  in ('{string.Join("','", SqlText(condition.WorkOrders).SplitValues())}')";
            }
            if (condition.SaleOrders.NotEmpty())
            {
                sqlWhere += $" and wo.sale_order in ('{string.Join("','", SqlText(condition.SaleOrders).SplitValues())}')";
            }
            if (condition.ShiftType.NotEmpty())
            {
                sqlWhere += $" and shiftType.shift_type  = '{SqlText(condition.ShiftType)}'";
            }
            if (condition.ClassShift.NotEmpty())
            {
                sqlWhere += $" and class.Classes = '{SqlText(condition.ClassShift)}'";
            }
            if (condition.WksIds.NotEmpty())
            {
                sqlWhere += $" and visit.wks_id in ('{string.Join("','", SqlText(condition.WksIds).SplitValues())}')";
            }

            // At N40, InLineGrade is the exterior grade of an RL qc_visit at an N40 workstation,
            // or 'Q1' when there is none. At N60 it looks up config_finalgrade by the work order's
            // customer, the N60 exterior grade or 'Q1', and the latest HEL grade at or before the
            // visit, and gives 'Q1' when no row matches. At other stations it is empty. When no
            // active user matches, OperatorName falls back to the raw operator id.
            var sql = $@"
select ISNULL(visit.wks_id, '') WksId,
	   ISNULL(wks.wks_desc, '') WksName,
	   ISNULL(area.descriptions, '') AreaName,
	   ISNULL(process.descriptions, '') ProcessName,
	   ISNULL(shiftType.descriptions, '') ShiftName,
	   ISNULL(asData.el_grade, '') ElGrade,
       ISNULL(asData.exterior_grade, '') ExGrade,
	   ISNULL(asData.final_grade, '') FinalGrade,
	   ISNULL(class.Classes, '') ClassName,
	   ISNULL(visit.schedule_nbr, '') WorkOrder,
	   ISNULL(wo.product_code, '') ProductCode,
	   ISNULL(wo.sale_order, '') OrderCode,
	   ISNULL(visit.serial_nbr, '') SerialNbr,
	   ISNULL(visit.operator, '') Operator,
	   ISNULL(userData.nickname, isnull(visit.operator,'')) OperatorName,
	   ISNULL(ssData.descriptions, '') StatusName,
	   ISNULL(visit.other_user, '') OtherUser,
	   visit.wks_visit_date VisitData,
	   case when wks.process_code = 'N40' then isnull(cyjqc.exterior_grade,'Q1')
			when wks.process_code = 'N60' then isnull(qcfinal.final_grade,'Q1')
			else ''
	   end InLineGrade
from (
    -- 优化：从trace_workstation_visit出发用ROW_NUMBER取最新过站，避免从config_workstation全表扫描
    select v.serial_nbr, v.wks_id, v.wks_visit_date, v.operator, v.other_user,
           v.shift_type, v.schedule_nbr
    from (
        select v.serial_nbr,
               ROW_NUMBER() OVER (PARTITION BY v.serial_nbr ORDER BY v.aiid DESC) as rn,
               v.aiid
        from mes_main.dbo.trace_workstation_visit v
        where 1=1 {visitWhereInner}
    ) x
    inner join mes_main.dbo.trace_workstation_visit v on v.aiid = x.aiid
    where x.rn = 1 and v.operator != ''
) visit
inner join mes_main.dbo.config_workstation wks ON visit.wks_id = wks.wks_id and wks.active_flag = 1
left Join mes_main.dbo.df_areas area on wks.area_code = area.area_code and area.active_flag = 1
left join mes_main.dbo.df_processes process on process.process_code = wks.process_code and process.active_flag = 1
left join mes_main.dbo.df_shift_type shiftType on shiftType.shift_type = visit.shift_type and shiftType.active_flag = 1
left join mes_auth.dbo.df_user userData on visit.operator = userData.username and userData.IsActive = 1
left join mes_main.dbo.ClassesTime class on userData.shift_code = class.Id
left join mes_main.dbo.wo_mfg wo on wo.workorder = visit.schedule_nbr
left join mes_main.dbo.assembly_status asData on visit.serial_nbr = asData.serial_nbr
left join mes_main.dbo.df_serial_status ssData on ssData.serial_status = asData.serial_status
-- 优化：用OUTER APPLY替代LEFT JOIN子查询，按serial_nbr精确查找避免全表扫描
outer apply (
    select top 1 a.exterior_grade
    from mes_main.dbo.qc_visit a
    inner join mes_main.dbo.config_workstation b on a.wks_id = b.wks_id
    where a.serial_nbr = asData.serial_nbr and a.visit_type = 'RL' and b.process_code = 'N40'
) cyjqc
outer apply (
    select top 1 a.exterior_grade
    from mes_main.dbo.qc_visit a
    inner join mes_main.dbo.config_workstation b on a.wks_id = b.wks_id
    where a.serial_nbr = asData.serial_nbr and a.visit_type = 'RL' and b.process_code = 'N60'
) qc
-- 优化：用OUTER APPLY TOP 1替代LEFT JOIN，避免hel多行匹配导致行膨胀
outer apply (
    select top 1 hel.el_grade
    from mes_level2_iface.dbo.el hel
    where hel.serial_nbr = asData.serial_nbr and hel.process_code = 'HEL'
      and hel.wks_visit_date <= visit.wks_visit_date
    order by hel.wks_visit_date desc
) hel
left join dbo.config_finalgrade qcfinal
    on qcfinal.customer = wo.customer and qcfinal.exterior_grade = isnull(qc.exterior_grade,'Q1') and qcfinal.el_grade = hel.el_grade
where 1=1 {sqlWhere}
order by visit.wks_visit_date asc";
            using (var query = mesMain.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                return query.Fill<CSRow>().ToList();
            }
        }


        /// <summary>
        /// Writes one header row of column titles, then one row per detail in the same fixed field
        /// order as the columns array.
        /// </summary>
        private byte[] CSGenerateXlsx(Column[] columns, List<CSRow> list)
        {
            // Builds the sheet in memory with NPOI's XSSF model, so the bytes returned below form
            // an .xlsx package.
            var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
            // body styles the data cells and head styles the title row. Both get thin borders and
            // centred text below, and head also gets a solid fill and an 11-point bold font.
            var body = workbook.CreateCellStyle();
            var head = workbook.CreateCellStyle();
            // 57 is an indexed palette color, not an RGB value.
            head.FillForegroundColor = 57;
            head.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
            var font = (NPOI.XSSF.UserModel.XSSFFont)workbook.CreateFont();
            font.FontHeightInPoints = 11;
            font.IsBold = true;
            head.SetFont(font);
            // The chained assignment gives all four borders of both styles the same thin line.
            head.BorderTop =
            head.BorderBottom =
            head.BorderLeft =
            head.BorderRight =
            body.BorderTop =
            body.BorderBottom =
            body.BorderLeft =
            body.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;

            body.Alignment = head.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

            var sheet = workbook.CreateSheet("工单结批率明细");
            // Row 0 holds one title per column, in array order, and the detail rows follow it.
            var titleRow = sheet.CreateRow(0);
            for (int i = 0; i < columns.Length; i++)
            {
                var title = titleRow.CreateCell(i);
                title.SetCellValue(columns[i].Title);
                title.CellStyle = head;
            }

            // An empty list still yields a workbook that contains only the title row.
            foreach (var it in list)
            {
                // The values must stay in step with the columns array. Adding a column there
                // without adding its value here shifts every later cell.
                sheet.AddCells(new object[] { it.FactoryAlias, it.WksId, it.WksName, it.AreaName, it.ProcessName, it.ShiftName,
                    it.ExteriorGrade, it.ElGrade, it.FinalGrade, it.CurrentGrade, it.PowerGrade, it.Eldef, it.Wgdef, it.ClassName, it.WorkOrder,
                    it.ProductCode, it.OrderCode, it.SerialNbr, it.Operator, it.OperatorName, it.StatusName, it.VisitData, it.OtherUser,
                    it.LaminatorPosition, it.wksNameCY, it.visitDataCY }, body);
            }

            return workbook.ToBytes();
        }

        /// <summary>
        /// Bound from the task condition JSON on the multi-plant path, and handed to the
        /// single-query path by the Standard helper. On the single-query path WorkOrders and
        /// AreaCodes are single values; on the multi-plant path they are comma-separated lists.
        /// </summary>
        public sealed class Condition
        {
            /// <summary>
            /// On the multi-plant path this is the plant list that goes through SplitValues and
            /// then to SelectFactories.
            /// </summary>
            public string Profile { get; set; }

            public string AreaCodes { get; set; }

            public string WorkOrders { get; set; }

            /// <summary>
            /// Compared case-sensitively in the single-query path and case-insensitively in
            /// MapFieldToProcessCode.
            /// </summary>
            public string Field { get; set; }
        }

        /// <summary>
        /// Property names match the SQL column names because Fill maps by name. None of the queries
        /// here selects factory_alias.
        /// </summary>
        public class Row
        {
            public string factory_alias { get; set; }

            public string sale_order { get; set; }

            public string workorder { get; set; }

            public string serial_nbr { get; set; }

            /// <summary>
            /// Holds the station description from df_processes, or the fixed packing label from the
            /// bz query.
            /// </summary>
            public string descriptions { get; set; }

            public string final_grade { get; set; }
        }

        /// <summary>
        /// Multi-value fields are comma-separated strings that are split into IN lists. Begin and
        /// end times are passed as SQL literals.
        /// </summary>
        private sealed class CSCondition
        {
            public string Profile { get; set; }

            public string AreaCodes { get; set; }

            public string ShiftType { get; set; }

            public string LineIds { get; set; }

            public string ClassShift { get; set; }

            /// <summary>
            /// The mapped code that routes CSStandardQuery and filters each source. It is switched
            /// to P101 and back during the packing pass.
            /// </summary>
            public string ProcessCode { get; set; }

            public string WksIds { get; set; }

            public string WorkOrders { get; set; }

            public string SaleOrders { get; set; }

            /// <summary>
            /// Inserted as a quoted string in the SQL comparisons, so it must be a value the
            /// database can compare with the date columns.
            /// </summary>
            public string BeginTime { get; set; }

            public string EndTime { get; set; }

            public string Serials { get; set; }
        }

        /// <summary>
        /// One header per area, station and shift within one plant. Count and Detail come from the
        /// trace rows, and MadeIn and ZJDetail from the in-line rows.
        /// </summary>
        private sealed class CSMainRow
        {
            public string FactoryAlias { get; set; }

            public string AreaName { get; set; }

            public string ProcessName { get; set; }

            public string ShiftName { get; set; }

            /// <summary>
            /// The number of trace rows in the group, not of distinct serials.
            /// </summary>
            public long Count { get; set; }

            /// <summary>
            /// The number of in-line rows, at most one per serial, whose latest visit falls in this
            /// area, station and shift, or 0 when there are none.
            /// </summary>
            public long MadeIn { get; set; }

            /// <summary>
            /// The trace rows behind Count.
            /// </summary>
            public CSRow[] Detail { get; set; }
            /// <summary>
            /// The in-line rows for the same key, or null when there are none.
            /// </summary>
            public CSRow[] ZJDetail { get; set; }
        }

        /// <summary>
        /// One detail line. The IV, EL, packing and visit queries fill it by column alias, and the
        /// scrap query's Row is copied into it by hand; each source sets only the fields it
        /// selects.
        /// </summary>
        private sealed class CSRow
        {
            public string FactoryAlias { get; set; }

            public string WksId { get; set; }

            public string WksName { get; set; }

            public string AreaName { get; set; }

            public string ProcessName { get; set; }

            public string ShiftName { get; set; }

            /// <summary>
            /// Selected only by the latest-visit-per-process query.
            /// </summary>
            public string ExteriorGrade { get; set; }

            public string ElGrade { get; set; }

            public string FinalGrade { get; set; }

            public string CurrentGrade { get; set; }

            public string PowerGrade { get; set; }

            public string Eldef { get; set; }

            public string Wgdef { get; set; }

            public string ClassName { get; set; }


            public string WorkOrder { get; set; }

            public string ProductCode { get; set; }

            public string OrderCode { get; set; }

            public string SerialNbr { get; set; }

            public string Operator { get; set; }

            public string OperatorName { get; set; }

            public string StatusName { get; set; }

            /// <summary>
            /// Formatted as text by CONVERT in most queries. The in-line query selects the raw
            /// visit date instead.
            /// </summary>
            public string VisitData { get; set; }

            public string OtherUser { get; set; }

            /// <summary>
            /// Set only from the laminate record in the latest-visit-per-process query.
            /// </summary>
            public string LaminatorPosition { get; set; }

            /// <summary>
            /// The lower-case names must match the SQL aliases wksNameCY and visitDataCY, because
            /// rows are filled by name.
            /// </summary>
            public string wksNameCY { get; set; }

            public string visitDataCY { get; set; }
        }
    }
}
