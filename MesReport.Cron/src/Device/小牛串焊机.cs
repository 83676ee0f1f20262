/*
 * Copies hourly readings of stringer equipment from the SCADA table into the report table, keeping
 * one report row per equipment code per hour. All work runs in the constructor, which opens both
 * databases and calls Sync until a pass ends short. Each pass starts from the latest hour already
 * in the report table, or from the earliest SCADA reading, and walks forward hour by hour. For
 * each hour, Sync(DateTime) runs Fetch, Load, Merge, Save and Clear in that order.
 * Program.CronBreaking is checked between steps, so a shutdown request stops work early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Apewer;
using Apewer.Source;

namespace One.MesReport.Cron.Device
{
    [Cron(60)]
    public class 小牛串焊机
    {

        /// <summary>
        /// Does the whole sync during construction. Both clients are disposed when the using block
        /// ends, so ReportDB and ScadaDB are only usable during the Sync calls made here.
        /// </summary>
        public 小牛串焊机()
        {
            // Nothing happens when no SCADA source is configured.
            if (!OneSources.ContainsSCADA) return;
            using (var sourceReport = OneSources.MesReport(true))
            using (var sourceScada = OneSources.GalvevexScada(true))
            {
                // The cast to SqlClient is used to list tables. If the SCADA data table is absent,
                // the sync is skipped instead of failing later in Fetch.
                if (((SqlClient)sourceScada).TableNames().IndexOf("Scada2_XNStringer_Data") < 0)
                    return;
                this.ReportDB = sourceReport;
                this.ScadaDB = sourceScada;
                // A pass returns true only after syncing 24 consecutive following hours, which
                // means more backlog may remain. The loop repeats until a pass returns false.
                while (Sync()) { }
                return;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance. It caches a PropertyInfo per property name
        /// for Read, so each ZR name is looked up by reflection once per process.
        /// </summary>
        private static Dictionary<string, PropertyInfo> ReadPis = new Dictionary<string, PropertyInfo>();
        private Apewer.Source.IDbClient ReportDB;
        private Apewer.Source.IDbClient ScadaDB;
        /// <summary>
        /// Both names come from the Table attributes on the entity types and are concatenated
        /// directly into SQL text by Fetch, GetHour, Load and Clear.
        /// </summary>
        private string SrcTable = TableAttribute.Parse<GalvevexSCADA.XNStringerData>(true).Name;
        private string DstTable = TableAttribute.Parse<One.MesReport.Device.XNStringer>(true).Name;

        /// <summary>
        /// 根据采集历史记录的计数进行一次同步。
        /// <para>首次同步时，会同步当前小时的全部历史记录；之后的每次同步，会尝试同步后一小时。因此，首次同步之后会同步24次。</para>
        /// <para>若已完成同步，首次尝试同步后一小时时返回 true ，之后返回 false。
        /// 若未完成同步，最开始尝试同步当前小时时返回 true ，如果当前小时之后未完成同步，尝试同步上一小时时返回 false 。</para>
        /// </summary>
        private bool Sync()
        {
            // GetHour returns the hour of the newest synced reading, so that hour is synced again
            // to pick up readings that arrived after the last run.
            var now = GetHour();
            var firstRange = Sync(now);
            // If the start hour has no SCADA rows, the pass ends with false, and the constructor
            // loop stops too.
            if (firstRange < 1) return false;
            //
            Logger.Write(this, $"已同步当前小时的 {firstRange} 行记录。", Extensions.Lucid(now, true, true, false, true));
            //
            var synced = 0;
            // after tracks the hour last attempted. Skipping empty hours can move it forward by
            // more than one hour per iteration.
            var after = now;
            // At most 24 following hours are tried; an hour with no readings skips to the next
            // hour that has some, so later hours are still synced.
            for (var i = 0; i <= 23; i++)
            {
                after = after.AddHours(1);
                var aranges = Sync(after);
                if (aranges < 1)
                {
                    // When an hour is empty, NextReadingHour is asked from the hour after it, and
                    // the search is skipped on shutdown. For example, if 10:00 is empty and 14:00
                    // comes back, after becomes 13:00 and the next iteration syncs 14:00. The skip
                    // uses up one of the 24 iterations without raising synced.
                    var later = Program.CronBreaking ? null : ScadaDB.NextReadingHour(SrcTable, after.AddHours(1));
                    if (later == null) break;
                    after = later.Value.AddHours(-1);
                    continue;
                }
                // synced counts only hours that produced rows.
                synced += 1;
                Logger.Write(this, $"已同步后一小时的 {aranges} 行记录。", Extensions.Lucid(after, true, true, false, true));
            }
            // A second pass is run only when every one of the 24 iterations synced rows. A single
            // skip or stop returns false.
            if (synced > 23) return true;
            if (synced > 0) return false;
            // This is reached only when no following hour had rows. The previous hour is synced
            // once, and false is returned whatever it yields.
            var before = now.AddHours(-1);
            var branges = Sync(before);
            if (branges > 0)
            {
                Logger.Write(this, $"已同步前一小时的 {branges} 行记录。", Extensions.Lucid(before, true, true, false, true));
            }
            return false;
        }

        /// <summary>
        /// Syncs the hour starting at begin and returns how many report rows Save updated. It
        /// returns 0 on shutdown or when SCADA has no rows in that hour. The order matters: Load
        /// supplies the rows Merge fills, Save writes them, and Clear then runs.
        /// </summary>
        private int Sync(DateTime begin)
        {
            if (Program.CronBreaking) return 0;
            //
            var fetches = Fetch(begin);
            if (fetches.IsEmpty()) return 0;
            //
            if (Program.CronBreaking) return 0;
            //
            var codes = from x in fetches select x.EquipmentCode;
            // Codes come from the fetched rows, so only equipment with a reading in this hour gets
            // a report row.
            var loads = Load(begin, codes.ToArray());
            //
            Merge(fetches, loads);
            //
            var count = Save(loads);
            // Runs even when Save returned early on shutdown. It deletes every row of this hour
            // whose _read is still 0.
            Clear(begin);
            return count;
        }

        /// <summary>
        /// Picks the starting hour: the newest _read stamp in the report table truncated to the
        /// hour, or else the earliest SCADA ReadTime truncated to the hour. For example, a stamp
        /// converting to 14:37:05 gives 14:00:00. A maximum not above 0 falls back to SCADA.
        /// </summary>
        private DateTime GetHour()
        {
            var maxR = ReportDB.Cell("select max(_read) from " + DstTable, true).Int64();
            if (maxR > 0)
            {
                var dateR = Extensions.DateTime(maxR);
                dateR = new DateTime(dateR.Year, dateR.Month, dateR.Day, dateR.Hour, 0, 0, 0);
                return dateR;
            }
            using (var query = ScadaDB.Query("select min(ReadTime) from " + SrcTable))
            {
                if (!query.Success) throw new SqlException(query);
                var minR = query.DateTime(0, 0);
                // Throws when the SCADA table has no rows, and the exception propagates out of the
                // constructor.
                if (!minR) throw new Exception("表 GalvevexSCADA." + SrcTable + " 中无数据。");
                var min = minR.Value;
                return new DateTime(min.Year, min.Month, min.Day, min.Hour, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns the newest SCADA row per equipment code within the hour, with the equipment name
        /// and the state code and name joined in through ZR2000, or null when there are none. The
        /// end bound is exclusive: with readings at 09:05, 09:40 and 10:00 and beginHour 09:00,
        /// only the 09:40 row is kept.
        /// </summary>
        private GalvevexSCADA.XNStringerData[] Fetch(DateTime beginHour)
        {
            // Both bounds are formatted with Lucid and embedded as quoted literals in the SQL
            // text.
            var begin = Extensions.Lucid(beginHour, true, true, true, true);
            var end = Extensions.Lucid(beginHour.AddHours(1), true, true, true, true);

            var code = @"
select c.name as EquipmentName, d.Code as StatusCode, d.Name as StatusName, b.*
from (
	select EquipmentCode, max(ReadTime) as ReadTime
	from " + SrcTable + @"
	where ReadTime >= '" + begin + @"' and ReadTime < '" + end + @"'
	group by EquipmentCode
) a
left join " + SrcTable + @" b on a.EquipmentCode = b.EquipmentCode and a.ReadTime = b.ReadTime
left join FMM_Equipment c on c.Code = a.EquipmentCode
left join FMM_EquipmentState d on b.ZR2000 = d.StateType
";


            using (var query = this.ScadaDB.Query(code))
            {
                if (!query.Success) throw new SqlException(query);
                if (query.Rows < 1) return null;
                // Merge keys these rows by EquipmentCode, so the query must yield one row per
                // code. Two rows sharing a code and ReadTime, or several state rows for one
                // ZR2000, would make ToDictionary throw.
                return query.Fill<GalvevexSCADA.XNStringerData>();
            }
        }

        /// <summary>
        /// Returns one report row per given code for the hour. Existing rows are reused, and any
        /// missing code gets a new row with only its code and hour fields set. Report rows of the
        /// hour must have unique codes for ToDictionary, and repeated input codes would make
        /// Merge's ToDictionary throw.
        /// </summary>
        private One.MesReport.Device.XNStringer[] Load(DateTime begin, string[] codes)
        {
            // An empty code list needs no query and yields an empty array.
            if (codes.IsEmpty()) return new One.MesReport.Device.XNStringer[] { };
            //
            var load = string.Format(@"select * from {0} where _year = {1} and _month = {2} and _day = {3} and _hour = {4}", DstTable, begin.Year, begin.Month, begin.Day, begin.Hour);
            var result = new List<One.MesReport.Device.XNStringer>();
            using (var query = this.ReportDB.Query(load))
            {
                if (!query.Success) throw new SqlException(query);
                var ds = query.Fill<One.MesReport.Device.XNStringer>().ToDictionary(x => x.Code);
                for (var index = 0; index < codes.Length; index++)
                {
                    var code = codes[index];
                    One.MesReport.Device.XNStringer record;
                    if (ds.TryGetValue(code, out record))
                    {
                        result.Add(ds[code]);
                    }
                    else
                    {
                        record = new One.MesReport.Device.XNStringer();
                        record.Code = codes[index];
                        record.Year = begin.Year;
                        record.Month = begin.Month;
                        record.Day = begin.Day;
                        record.Hour = begin.Hour;
                        // The row is inserted immediately so that Save can later update it. A
                        // non-empty error text from Insert is raised as a SqlException.
                        var error = ReportDB.Insert(record, null, true);
                        if (error.NotEmpty()) throw new SqlException(error);
                        result.Add(record);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Copies the SCADA reading onto each report row with the same code. A report row without a
        /// matching SCADA row is left unchanged. Besides the raw register copies, eight summary
        /// fields are chosen by the row's hour of day through reflection.
        /// </summary>
        private void Merge(GalvevexSCADA.XNStringerData[] srcs, One.MesReport.Device.XNStringer[] dsts)
        {
            var dsSrc = srcs.ToDictionary(x => x.EquipmentCode);
            var dsDst = dsts.ToDictionary(x => x.Code);
            foreach (var dst in dsDst)
            {
                var code = dst.Key;
                var record = dst.Value;
                GalvevexSCADA.XNStringerData src;
                if (dsSrc.TryGetValue(code, out src))
                {
                    record.Name = src.EquipmentName;
                    record.StatusValue = src.ZR2000;
                    record.StatusCode = src.StatusCode;
                    record.StatusName = src.StatusName;
                    // Read stores the stamp of ReadTime. GetHour takes the maximum of this column,
                    // and Clear deletes rows where it is 0.
                    record.Read = src.ReadTime.Stamp();
                    record.ReadLucid = src.ReadTime.Lucid(true, true, true, true);
                    record.ReadDT = src.ReadTime;
                    //
                    long hourRow = record.Hour;
                    // The cast unboxes the value, so every property read this way must hold an int
                    // at runtime or an InvalidCastException is thrown.
                    record.StripOK = (int)Read(src, "ZR" + (700 + hourRow));
                    record.StripNG = (int)Read(src, "ZR" + (724 + hourRow));
                    record.Baoyang = (int)Read(src, "ZR" + (748 + 6 * hourRow));
                    record.Weixiu = (int)Read(src, "ZR" + (749 + 6 * hourRow));
                    record.Daiji = (int)Read(src, "ZR" + (750 + 6 * hourRow));
                    record.Shengchan = (int)Read(src, "ZR" + (751 + 6 * hourRow));
                    record.Huanliao = (int)Read(src, "ZR" + (752 + 6 * hourRow));
                    record.Zhunbei = (int)Read(src, "ZR" + (753 + 6 * hourRow));
                    // The raw register values are also copied field by field, so the report row
                    // keeps the full reading next to the per-hour summary fields.
                    record.ID = src.ID;
                    record.ZR700 = src.ZR700;
                    record.ZR701 = src.ZR701;
                    record.ZR702 = src.ZR702;
                    record.ZR703 = src.ZR703;
                    record.ZR704 = src.ZR704;
                    record.ZR705 = src.ZR705;
                    record.ZR706 = src.ZR706;
                    record.ZR707 = src.ZR707;
                    record.ZR708 = src.ZR708;
                    record.ZR709 = src.ZR709;
                    record.ZR710 = src.ZR710;
                    record.ZR711 = src.ZR711;
                    record.ZR712 = src.ZR712;
                    record.ZR713 = src.ZR713;
                    record.ZR714 = src.ZR714;
                    record.ZR715 = src.ZR715;
                    record.ZR716 = src.ZR716;
                    record.ZR717 = src.ZR717;
                    record.ZR718 = src.ZR718;
                    record.ZR719 = src.ZR719;
                    record.ZR720 = src.ZR720;
                    record.ZR721 = src.ZR721;
                    record.ZR722 = src.ZR722;
                    record.ZR723 = src.ZR723;
                    record.ZR724 = src.ZR724;
                    record.ZR725 = src.ZR725;
                    record.ZR726 = src.ZR726;
                    record.ZR727 = src.ZR727;
                    record.ZR728 = src.ZR728;
                    record.ZR729 = src.ZR729;
                    record.ZR730 = src.ZR730;
                    record.ZR731 = src.ZR731;
                    record.ZR732 = src.ZR732;
                    record.ZR733 = src.ZR733;
                    record.ZR734 = src.ZR734;
                    record.ZR735 = src.ZR735;
                    record.ZR736 = src.ZR736;
                    record.ZR737 = src.ZR737;
                    record.ZR738 = src.ZR738;
                    record.ZR739 = src.ZR739;
                    record.ZR740 = src.ZR740;
                    record.ZR741 = src.ZR741;
                    record.ZR742 = src.ZR742;
                    record.ZR743 = src.ZR743;
                    record.ZR744 = src.ZR744;
                    record.ZR745 = src.ZR745;
                    record.ZR746 = src.ZR746;
                    record.ZR747 = src.ZR747;
                    record.ZR748 = src.ZR748;
                    record.ZR749 = src.ZR749;
                    record.ZR750 = src.ZR750;
                    record.ZR751 = src.ZR751;
                    record.ZR752 = src.ZR752;
                    record.ZR753 = src.ZR753;
                    record.ZR754 = src.ZR754;
                    record.ZR755 = src.ZR755;
                    record.ZR756 = src.ZR756;
                    record.ZR757 = src.ZR757;
                    record.ZR758 = src.ZR758;
                    record.ZR759 = src.ZR759;
                    record.ZR760 = src.ZR760;
                    record.ZR761 = src.ZR761;
                    record.ZR762 = src.ZR762;
                    record.ZR763 = src.ZR763;
                    record.ZR764 = src.ZR764;
                    record.ZR765 = src.ZR765;
                    record.ZR766 = src.ZR766;
                    record.ZR767 = src.ZR767;
                    record.ZR768 = src.ZR768;
                    record.ZR769 = src.ZR769;
                    record.ZR770 = src.ZR770;
                    record.ZR771 = src.ZR771;
                    record.ZR772 = src.ZR772;
                    record.ZR773 = src.ZR773;
                    record.ZR774 = src.ZR774;
                    record.ZR775 = src.ZR775;
                    record.ZR776 = src.ZR776;
                    record.ZR777 = src.ZR777;
                    record.ZR778 = src.ZR778;
                    record.ZR779 = src.ZR779;
                    record.ZR780 = src.ZR780;
                    record.ZR781 = src.ZR781;
                    record.ZR782 = src.ZR782;
                    record.ZR783 = src.ZR783;
                    record.ZR784 = src.ZR784;
                    record.ZR785 = src.ZR785;
                    record.ZR786 = src.ZR786;
                    record.ZR787 = src.ZR787;
                    record.ZR788 = src.ZR788;
                    record.ZR789 = src.ZR789;
                    record.ZR790 = src.ZR790;
                    record.ZR791 = src.ZR791;
                    record.ZR792 = src.ZR792;
                    record.ZR793 = src.ZR793;
                    record.ZR794 = src.ZR794;
                    record.ZR795 = src.ZR795;
                    record.ZR796 = src.ZR796;
                    record.ZR797 = src.ZR797;
                    record.ZR798 = src.ZR798;
                    record.ZR799 = src.ZR799;
                    record.ZR800 = src.ZR800;
                    record.ZR801 = src.ZR801;
                    record.ZR802 = src.ZR802;
                    record.ZR803 = src.ZR803;
                    record.ZR804 = src.ZR804;
                    record.ZR805 = src.ZR805;
                    record.ZR806 = src.ZR806;
                    record.ZR807 = src.ZR807;
                    record.ZR808 = src.ZR808;
                    record.ZR809 = src.ZR809;
                    record.ZR810 = src.ZR810;
                    record.ZR811 = src.ZR811;
                    record.ZR812 = src.ZR812;
                    record.ZR813 = src.ZR813;
                    record.ZR814 = src.ZR814;
                    record.ZR815 = src.ZR815;
                    record.ZR816 = src.ZR816;
                    record.ZR817 = src.ZR817;
                    record.ZR818 = src.ZR818;
                    record.ZR819 = src.ZR819;
                    record.ZR820 = src.ZR820;
                    record.ZR821 = src.ZR821;
                    record.ZR822 = src.ZR822;
                    record.ZR823 = src.ZR823;
                    record.ZR824 = src.ZR824;
                    record.ZR825 = src.ZR825;
                    record.ZR826 = src.ZR826;
                    record.ZR827 = src.ZR827;
                    record.ZR828 = src.ZR828;
                    record.ZR829 = src.ZR829;
                    record.ZR830 = src.ZR830;
                    record.ZR831 = src.ZR831;
                    record.ZR832 = src.ZR832;
                    record.ZR833 = src.ZR833;
                    record.ZR834 = src.ZR834;
                    record.ZR835 = src.ZR835;
                    record.ZR836 = src.ZR836;
                    record.ZR837 = src.ZR837;
                    record.ZR838 = src.ZR838;
                    record.ZR839 = src.ZR839;
                    record.ZR840 = src.ZR840;
                    record.ZR841 = src.ZR841;
                    record.ZR842 = src.ZR842;
                    record.ZR843 = src.ZR843;
                    record.ZR844 = src.ZR844;
                    record.ZR845 = src.ZR845;
                    record.ZR846 = src.ZR846;
                    record.ZR847 = src.ZR847;
                    record.ZR848 = src.ZR848;
                    record.ZR849 = src.ZR849;
                    record.ZR850 = src.ZR850;
                    record.ZR851 = src.ZR851;
                    record.ZR852 = src.ZR852;
                    record.ZR853 = src.ZR853;
                    record.ZR854 = src.ZR854;
                    record.ZR855 = src.ZR855;
                    record.ZR856 = src.ZR856;
                    record.ZR857 = src.ZR857;
                    record.ZR858 = src.ZR858;
                    record.ZR859 = src.ZR859;
                    record.ZR860 = src.ZR860;
                    record.ZR861 = src.ZR861;
                    record.ZR862 = src.ZR862;
                    record.ZR863 = src.ZR863;
                    record.ZR864 = src.ZR864;
                    record.ZR865 = src.ZR865;
                    record.ZR866 = src.ZR866;
                    record.ZR867 = src.ZR867;
                    record.ZR868 = src.ZR868;
                    record.ZR869 = src.ZR869;
                    record.ZR870 = src.ZR870;
                    record.ZR871 = src.ZR871;
                    record.ZR872 = src.ZR872;
                    record.ZR873 = src.ZR873;
                    record.ZR874 = src.ZR874;
                    record.ZR875 = src.ZR875;
                    record.ZR876 = src.ZR876;
                    record.ZR877 = src.ZR877;
                    record.ZR878 = src.ZR878;
                    record.ZR879 = src.ZR879;
                    record.ZR880 = src.ZR880;
                    record.ZR881 = src.ZR881;
                    record.ZR882 = src.ZR882;
                    record.ZR883 = src.ZR883;
                    record.ZR884 = src.ZR884;
                    record.ZR885 = src.ZR885;
                    record.ZR886 = src.ZR886;
                    record.ZR887 = src.ZR887;
                    record.ZR888 = src.ZR888;
                    record.ZR889 = src.ZR889;
                    record.ZR890 = src.ZR890;
                    record.ZR891 = src.ZR891;
                    record.ZR892 = src.ZR892;
                    record.ZR894 = src.ZR894;
                    record.ZR896 = src.ZR896;
                    record.ZR898 = src.ZR898;
                    record.ZR900 = src.ZR900;
                    record.ZR902 = src.ZR902;
                    record.ZR904 = src.ZR904;
                    record.ZR2099 = src.ZR2099;
                    record.ZR2100 = src.ZR2100;
                    record.ZR2000 = src.ZR2000;
                    record.ZR910 = src.ZR910;
                    record.ZR912 = src.ZR912;
                    record.ZR914 = src.ZR914;
                    record.ZR916 = src.ZR916;
                    record.ZR918 = src.ZR918;
                    record.ZR920 = src.ZR920;
                    record.ZR922 = src.ZR922;
                    record.ZR930 = src.ZR930;
                    record.ZR931 = src.ZR931;
                    record.ZR932 = src.ZR932;
                    record.ZR933 = src.ZR933;
                    record.ZR934 = src.ZR934;
                    record.ZR935 = src.ZR935;
                    record.ZR936 = src.ZR936;
                    record.ZR937 = src.ZR937;
                    record.ZR938 = src.ZR938;
                    record.ZR939 = src.ZR939;
                    record.ZR940 = src.ZR940;
                    record.ZR941 = src.ZR941;
                    record.ZR942 = src.ZR942;
                    record.ZR943 = src.ZR943;
                    record.ZR944 = src.ZR944;
                    record.ZR945 = src.ZR945;
                    record.ZR946 = src.ZR946;
                    record.ZR947 = src.ZR947;
                    record.ZR948 = src.ZR948;
                    record.ZR949 = src.ZR949;
                    record.ZR950 = src.ZR950;
                    record.ZR951 = src.ZR951;
                    record.ZR952 = src.ZR952;
                    record.ZR953 = src.ZR953;
                    record.ZR954 = src.ZR954;
                    record.ZR955 = src.ZR955;
                    record.ZR956 = src.ZR956;
                    record.ZR957 = src.ZR957;
                    record.ZR958 = src.ZR958;
                    record.ZR959 = src.ZR959;
                    record.ZR960 = src.ZR960;
                    record.ZR961 = src.ZR961;
                    record.ZR962 = src.ZR962;
                    record.ZR963 = src.ZR963;
                    record.ZR964 = src.ZR964;
                    record.ZR965 = src.ZR965;
                    record.ZR966 = src.ZR966;
                    record.ZR967 = src.ZR967;
                    record.ZR968 = src.ZR968;
                    record.ZR969 = src.ZR969;
                    record.ZR970 = src.ZR970;
                    record.D404 = src.D404;
                    record.D405 = src.D405;
                    record.ZR9 = src.ZR9;
                    record.L4 = src.L4;
                    record.B500 = src.B500;
                    record.L2 = src.L2;
                }
            }
        }

        /// <summary>
        /// Reads a property of the SCADA row by name and caches its PropertyInfo in ReadPis. A name
        /// that matches no public property caches null, and the GetValue call on it then throws.
        /// </summary>
        private object Read(GalvevexSCADA.XNStringerData record, string property)
        {
            PropertyInfo pi;
            if (!ReadPis.TryGetValue(property, out pi))
            {
                pi = typeof(GalvevexSCADA.XNStringerData).GetProperty(property);
                ReadPis.Add(property, pi);
            }
            return pi.GetValue(record);
        }

        /// <summary>
        /// Updates each row in order and returns how many were written. On shutdown it returns the
        /// partial count. On the first update error it throws, leaving the later rows unsaved.
        /// </summary>
        private int Save(One.MesReport.Device.XNStringer[] records)
        {
            if (records.IsEmpty()) return 0;
            //
            var count = records.Length;
            var result = 0;
            for (int index = 0; index < count; index++)
            {
                if (Program.CronBreaking) return result;
                //
                var record = records[index];
                var saved = ReportDB.Update(record, null, true);
                if (saved.NotEmpty()) throw new SqlException(saved);
                result += 1;
            }
            return result;
        }

        /// <summary>
        /// Deletes the rows of the given hour whose _read is 0. The hour is matched by its integer
        /// date parts formatted into the statement.
        /// </summary>
        private void Clear(DateTime begin)
        {
            var year = begin.Year;
            var month = begin.Month;
            var day = begin.Day;
            var hour = begin.Hour;
            var code = string.Format("delete {0} where _year = {1} and _month = {2} and _day = {3} and _hour = {4} and _read = 0", DstTable, year, month, day, hour);
            var execute = this.ReportDB.Execute(code);
            // A failed delete is raised as a SqlException and propagates out of Sync.
            if (!execute.Success) throw new SqlException(execute);
        }

    }
}
