/*
 * Reads lamination records for each database chosen by the profile, then attaches workstation,
 * area and line descriptions to each one. Execute hands Standard a delegate that runs Query on a
 * database and passes the result to AppendWks on that same database. Query filters by a half-open
 * time range and, optionally, by equipment codes and lot numbers. AppendWks keeps only records
 * whose workstation, area and line can all be resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using One.MesLevel2;

#pragma warning disable CS1591
#pragma warning disable IDE0060
namespace One.MesGroup.Report.MES.Devices
{
    [Template("组件层压信息", "/report/mes/devices/serials-lamination")]
    public sealed class 组件层压信息 : TemplateBase
    {
        /// <summary>
        /// The begin and end strings are converted by ClockUtility.DateTime. WksIds and Serials
        /// each arrive as one string and are split into values by SplitValues.
        /// </summary>
        public override string Execute() => this.Standard<Condition, Lamination>(x => x.Profiles, (db, x, f) => AppendWks(db, Query(db, ClockUtility.DateTime(x.BeginTime), ClockUtility.DateTime(x.EndTime), x.WksIds.SplitValues(), x.Serials.SplitValues())));

        #region 查询相关

        /// <summary>
        /// Reads lamination records in [begin, end), optionally narrowed to equipment codes and lot
        /// numbers. These values are trimmed, escaped and de-duplicated first. If every entry turns
        /// out empty, that filter is dropped rather than producing an empty IN list.
        /// </summary>
        public static Lamination[] Query(Apewer.Source.IDbClient mes_main, DateTime begin, DateTime end, string[] wksIds = null, string[] serials = null)
        {
            if (mes_main == null) throw new ArgumentNullException(nameof(mes_main));
            string conditions = string.Empty;
            // Begin is inclusive and end is exclusive. With 08:00 to 09:00, a record at 08:00:00
            // is kept and one at 09:00:00 is not.
            conditions += $" and PhaseTime >= '{begin.Sql()}' and PhaseTime < '{end.Sql()}'";
            if (wksIds.NotEmpty())
            {
                // Values are trimmed before de-duplication, so " A1" and "A1 " collapse into a
                // single "A1" entry.
                wksIds = TextUtility.Distinct(wksIds.Select(x => Apewer.Source.SourceUtility.Escape(x.ToTrim(), 0)));
                if (wksIds.NotEmpty())
                    conditions += $" and EquipmentCode in ('{wksIds.Join("', '")}')";
            }
            if (serials.NotEmpty())
            {
                // Module serials are matched against the LotNumber column.
                serials = TextUtility.Distinct(serials.Select(x => Apewer.Source.SourceUtility.Escape(x.ToTrim(), 0)));
                if (serials.NotEmpty())
                    conditions += $" and LotNumber in ('{serials.Join("', '")}')";
            }
            // The time condition is always appended, so conditions is never empty and this check
            // cannot throw.
            if (conditions.IsEmpty())
                throw new ArgumentException("没有指定任何查询条件。");

            // Selecting every column lets the rows map onto the inherited Laminate properties.
            var sql = $"select * from mes_level2_iface.dbo.laminate where 1 = 1 {conditions} order by PhaseTime";
            return mes_main.Query<Lamination>(sql);
        }

        /// <summary>
        /// 追加工位信息。
        /// </summary>
        public static Lamination[] AppendWks(Apewer.Source.IDbClient mes_main, Lamination[] records)
        {
            if (mes_main == null) throw new ArgumentNullException(nameof(mes_main));
            if (records == null) throw new ArgumentNullException(nameof(records));
            var service = new One.MesMain.Service(mes_main);
            // All workstations, areas and lines are loaded once, then searched linearly for each
            // record.
            var wkss = service.ConfigWorkstation(false);
            var areas = service.DefinedAreas(true);
            var lines = service.DefinedLines(null, true);
            var list = new List<Lamination>(records.Length);
            foreach (var record in records)
            {
                // 匹配工位。
                var wks = wkss.Find(x => x.wks_id == record.EquipmentCode);
                // A record whose EquipmentCode matches no workstation is dropped, not returned
                // with blank descriptions.
                if (wks == null) continue;

                // 匹配区域和产线。
                var a = areas.Find(x => x.area_code == wks.area_code);
                var l = lines.Find(x => x.line_id == wks.line_id);
                // The record is also dropped when either the workstation's area or its line is
                // missing from the loaded lists.
                if (a == null || l == null) continue;

                // 加入结果。
                record.WksDesc = wks.wks_desc;
                record.AreaCode = a.area_code;
                record.AreaDesc = a.descriptions;
                record.LineId = l.line_id;
                record.LineDesc = l.descriptions;
                list.Add(record);
            }
            // The result may be shorter than the input, but it keeps the input order.
            return list.ToArray();
        }
        #endregion

        /// <summary>
        /// Every field is a string. Multi-value filters hold several values in one string.
        /// </summary>
        public sealed class Condition
        {
            public string Profiles { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string WksIds { get; set; }
            public string Serials { get; set; }
        }

        /// <summary>
        /// AppendWks fills WksDesc, AreaDesc, LineId and LineDesc, and it also sets AreaCode, which
        /// comes from Laminate.
        /// </summary>
        public class Lamination : Laminate
        {
            public string FactoryAlias { get; set; }
            public string WoCode { get; set; }
            public string WksDesc { get; set; }
            public string AreaDesc { get; set; }
            public string LineId { get; set; }
            public string LineDesc { get; set; }
            // 已继承 Laminate 属性
        }
    }
}

#pragma warning restore IDE0060
#pragma warning restore CS1591
