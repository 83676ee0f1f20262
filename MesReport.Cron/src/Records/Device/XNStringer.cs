/*
 * Defines one hourly row of a string welder for the xn_stringer table in mes_report. The
 * underscored columns are the report's own fields: the device-and-hour key, the picked reading and
 * its time, the status in three forms, two strip counts and six integer totals. Every column after
 * ID keeps a source register name, mostly ZR-prefixed blocks plus a few D, L and B registers. All
 * of those register columns are Integer except seven doubles. The class holds no logic, and each
 * property is bound to its column only through its Column attribute string.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport.Device
{
    /// <summary>
    /// 小牛串焊机每小时的状态和产量：每台设备每小时一行，取 SCADA（Scada2_XNStringer_Data）该小时内最后一次读数（_read 为 0 表示该小时没有读数）；ZR700 ~ ZR747 为当天每小时的 OK、NG 串数，ZR748 ~ ZR891 为每小时各状态的时长。
    /// </summary>
    [Serializable]
    [Table("xn_stringer", "mes_report")]
    public class XNStringer : OneRecord
    {
        /// <summary>
        /// Code, Year, Month, Day and Hour together form the row's key, one device per hour, so a
        /// second row with the same five values would duplicate that hour.
        /// </summary>
        [Column("_code", ColumnType.NVarChar191)]
        public string Code { get; set; }

        [Column("_year", ColumnType.Integer)]
        public int Year { get; set; }

        [Column("_month", ColumnType.Integer)]
        public int Month { get; set; }

        [Column("_day", ColumnType.Integer)]
        public int Day { get; set; }

        /// <summary>
        /// The hour of day, from 0 to 23, which with Year, Month and Day names the hourly slot this
        /// row stands for.
        /// </summary>
        [Column("_hour", ColumnType.Integer)]
        public int Hour { get; set; }

        [Column("_name", ColumnType.NVarChar191)]
        public string Name { get; set; }

        /// <summary>
        /// Any integer field left unassigned keeps the default 0, which looks the same as a real
        /// zero register. Read the ZR values only when this is non-zero.
        /// </summary>
        [Column("_read", ColumnType.Long)]
        public long Read { get; set; }

        /// <summary>
        /// Stored as text up to 191 characters alongside the numeric _read.
        /// </summary>
        [Column("_read_lucid", ColumnType.NVarChar191)]
        public string ReadLucid { get; set; }

        /// <summary>
        /// An unassigned DateTime keeps its default value, so this time is meaningful only when
        /// Read is non-zero.
        /// </summary>
        [Column("_read_dt")]
        public DateTime ReadDT { get; set; }

        /// <summary>
        /// StatusValue, StatusCode and StatusName hold the status as a number, a short code and a
        /// display name, and this class does not tie the three together.
        /// </summary>
        [Column("_status_value", ColumnType.Integer)]
        public int StatusValue { get; set; }

        [Column("_status_code", ColumnType.NVarChar191)]
        public string StatusCode { get; set; }

        [Column("_status_name", ColumnType.NVarChar191)]
        public string StatusName { get; set; }

        /// <summary>
        /// StripOK and StripNG are integers next to the status fields, and this class does not
        /// derive them from the ZR700 ~ ZR747 block.
        /// </summary>
        [Column("_stripok", ColumnType.Integer)]
        public int StripOK { get; set; }

        [Column("_stripng", ColumnType.Integer)]
        public int StripNG { get; set; }

        /// <summary>
        /// Six integer fields from _baoyang to _zhunbei. The ZR748 ~ ZR891 block is 144 = 24 × 6
        /// registers wide, which is six values per hour, the same count as these fields.
        /// </summary>
        [Column("_baoyang", ColumnType.Integer)]
        public int Baoyang { get; set; }

        [Column("_weixiu", ColumnType.Integer)]
        public int Weixiu { get; set; }

        [Column("_daiji", ColumnType.Integer)]
        public int Daiji { get; set; }

        [Column("_shengchan", ColumnType.Integer)]
        public int Shengchan { get; set; }

        [Column("_huanliao", ColumnType.Integer)]
        public int Huanliao { get; set; }

        [Column("_zhunbei", ColumnType.Integer)]
        public int Zhunbei { get; set; }

        /// <summary>
        /// The source row's own ID, kept under its own name and stored as a long, separate from the
        /// underscored _read.
        /// </summary>
        [Column("ID", ColumnType.Long)]
        public long ID { get; set; }

        /// <summary>
        /// A single register well below the 700 block, and this class gives it no role.
        /// </summary>
        [Column("ZR9", ColumnType.Integer)]
        public int ZR9 { get; set; }

        /// <summary>
        /// This starts a block of 48 consecutive registers, from 700 to 747, since 700 + 47 = 747.
        /// The block's offset is k = register − 700, running from 0 to 47, so ZR735 is offset 35.
        /// 48 = 24 × 2 gives two values, OK and NG, for each hour of the day.
        /// </summary>
        [Column("ZR700", ColumnType.Integer)]
        public int ZR700 { get; set; }

        [Column("ZR701", ColumnType.Integer)]
        public int ZR701 { get; set; }

        [Column("ZR702", ColumnType.Integer)]
        public int ZR702 { get; set; }

        [Column("ZR703", ColumnType.Integer)]
        public int ZR703 { get; set; }

        [Column("ZR704", ColumnType.Integer)]
        public int ZR704 { get; set; }

        [Column("ZR705", ColumnType.Integer)]
        public int ZR705 { get; set; }

        [Column("ZR706", ColumnType.Integer)]
        public int ZR706 { get; set; }

        [Column("ZR707", ColumnType.Integer)]
        public int ZR707 { get; set; }

        [Column("ZR708", ColumnType.Integer)]
        public int ZR708 { get; set; }

        [Column("ZR709", ColumnType.Integer)]
        public int ZR709 { get; set; }

        [Column("ZR710", ColumnType.Integer)]
        public int ZR710 { get; set; }

        [Column("ZR711", ColumnType.Integer)]
        public int ZR711 { get; set; }

        [Column("ZR712", ColumnType.Integer)]
        public int ZR712 { get; set; }

        [Column("ZR713", ColumnType.Integer)]
        public int ZR713 { get; set; }

        [Column("ZR714", ColumnType.Integer)]
        public int ZR714 { get; set; }

        [Column("ZR715", ColumnType.Integer)]
        public int ZR715 { get; set; }

        [Column("ZR716", ColumnType.Integer)]
        public int ZR716 { get; set; }

        [Column("ZR717", ColumnType.Integer)]
        public int ZR717 { get; set; }

        [Column("ZR718", ColumnType.Integer)]
        public int ZR718 { get; set; }

        /// <summary>
        /// This register sits at offset 19 of the 48-register block, partway through the day's OK
        /// and NG values.
        /// </summary>
        [Column("ZR719", ColumnType.Integer)]
        public int ZR719 { get; set; }

        [Column("ZR720", ColumnType.Integer)]
        public int ZR720 { get; set; }

        [Column("ZR721", ColumnType.Integer)]
        public int ZR721 { get; set; }

        [Column("ZR722", ColumnType.Integer)]
        public int ZR722 { get; set; }

        [Column("ZR723", ColumnType.Integer)]
        public int ZR723 { get; set; }

        [Column("ZR724", ColumnType.Integer)]
        public int ZR724 { get; set; }

        [Column("ZR725", ColumnType.Integer)]
        public int ZR725 { get; set; }

        [Column("ZR726", ColumnType.Integer)]
        public int ZR726 { get; set; }

        [Column("ZR727", ColumnType.Integer)]
        public int ZR727 { get; set; }

        [Column("ZR728", ColumnType.Integer)]
        public int ZR728 { get; set; }

        [Column("ZR729", ColumnType.Integer)]
        public int ZR729 { get; set; }

        [Column("ZR730", ColumnType.Integer)]
        public int ZR730 { get; set; }

        [Column("ZR731", ColumnType.Integer)]
        public int ZR731 { get; set; }

        [Column("ZR732", ColumnType.Integer)]
        public int ZR732 { get; set; }

        [Column("ZR733", ColumnType.Integer)]
        public int ZR733 { get; set; }

        [Column("ZR734", ColumnType.Integer)]
        public int ZR734 { get; set; }

        [Column("ZR735", ColumnType.Integer)]
        public int ZR735 { get; set; }

        [Column("ZR736", ColumnType.Integer)]
        public int ZR736 { get; set; }

        [Column("ZR737", ColumnType.Integer)]
        public int ZR737 { get; set; }

        [Column("ZR738", ColumnType.Integer)]
        public int ZR738 { get; set; }

        [Column("ZR739", ColumnType.Integer)]
        public int ZR739 { get; set; }

        [Column("ZR740", ColumnType.Integer)]
        public int ZR740 { get; set; }

        [Column("ZR741", ColumnType.Integer)]
        public int ZR741 { get; set; }

        [Column("ZR742", ColumnType.Integer)]
        public int ZR742 { get; set; }

        [Column("ZR743", ColumnType.Integer)]
        public int ZR743 { get; set; }

        [Column("ZR744", ColumnType.Integer)]
        public int ZR744 { get; set; }

        [Column("ZR745", ColumnType.Integer)]
        public int ZR745 { get; set; }

        [Column("ZR746", ColumnType.Integer)]
        public int ZR746 { get; set; }

        /// <summary>
        /// This is the last register of the 48-register block at offset 47, and the next register,
        /// ZR748, starts the following block with no gap.
        /// </summary>
        [Column("ZR747", ColumnType.Integer)]
        public int ZR747 { get; set; }

        /// <summary>
        /// This starts a block of 144 consecutive registers, from 748 to 891, since 748 + 143 =
        /// 891. The block's offset is k = register − 748, running from 0 to 143, so ZR800 is offset
        /// 52. 144 = 24 × 6 gives six values for each hour.
        /// </summary>
        [Column("ZR748", ColumnType.Integer)]
        public int ZR748 { get; set; }

        [Column("ZR749", ColumnType.Integer)]
        public int ZR749 { get; set; }

        [Column("ZR750", ColumnType.Integer)]
        public int ZR750 { get; set; }

        [Column("ZR751", ColumnType.Integer)]
        public int ZR751 { get; set; }

        [Column("ZR752", ColumnType.Integer)]
        public int ZR752 { get; set; }

        [Column("ZR753", ColumnType.Integer)]
        public int ZR753 { get; set; }

        [Column("ZR754", ColumnType.Integer)]
        public int ZR754 { get; set; }

        [Column("ZR755", ColumnType.Integer)]
        public int ZR755 { get; set; }

        [Column("ZR756", ColumnType.Integer)]
        public int ZR756 { get; set; }

        [Column("ZR757", ColumnType.Integer)]
        public int ZR757 { get; set; }

        [Column("ZR758", ColumnType.Integer)]
        public int ZR758 { get; set; }

        [Column("ZR759", ColumnType.Integer)]
        public int ZR759 { get; set; }

        [Column("ZR760", ColumnType.Integer)]
        public int ZR760 { get; set; }

        [Column("ZR761", ColumnType.Integer)]
        public int ZR761 { get; set; }

        [Column("ZR762", ColumnType.Integer)]
        public int ZR762 { get; set; }

        [Column("ZR763", ColumnType.Integer)]
        public int ZR763 { get; set; }

        [Column("ZR764", ColumnType.Integer)]
        public int ZR764 { get; set; }

        [Column("ZR765", ColumnType.Integer)]
        public int ZR765 { get; set; }

        [Column("ZR766", ColumnType.Integer)]
        public int ZR766 { get; set; }

        [Column("ZR767", ColumnType.Integer)]
        public int ZR767 { get; set; }

        /// <summary>
        /// This register sits at offset 20 of the 144-register block.
        /// </summary>
        [Column("ZR768", ColumnType.Integer)]
        public int ZR768 { get; set; }

        [Column("ZR769", ColumnType.Integer)]
        public int ZR769 { get; set; }

        [Column("ZR770", ColumnType.Integer)]
        public int ZR770 { get; set; }

        [Column("ZR771", ColumnType.Integer)]
        public int ZR771 { get; set; }

        [Column("ZR772", ColumnType.Integer)]
        public int ZR772 { get; set; }

        [Column("ZR773", ColumnType.Integer)]
        public int ZR773 { get; set; }

        [Column("ZR774", ColumnType.Integer)]
        public int ZR774 { get; set; }

        [Column("ZR775", ColumnType.Integer)]
        public int ZR775 { get; set; }

        [Column("ZR776", ColumnType.Integer)]
        public int ZR776 { get; set; }

        [Column("ZR777", ColumnType.Integer)]
        public int ZR777 { get; set; }

        [Column("ZR778", ColumnType.Integer)]
        public int ZR778 { get; set; }

        [Column("ZR779", ColumnType.Integer)]
        public int ZR779 { get; set; }

        [Column("ZR780", ColumnType.Integer)]
        public int ZR780 { get; set; }

        [Column("ZR781", ColumnType.Integer)]
        public int ZR781 { get; set; }

        [Column("ZR782", ColumnType.Integer)]
        public int ZR782 { get; set; }

        [Column("ZR783", ColumnType.Integer)]
        public int ZR783 { get; set; }

        [Column("ZR784", ColumnType.Integer)]
        public int ZR784 { get; set; }

        [Column("ZR785", ColumnType.Integer)]
        public int ZR785 { get; set; }

        [Column("ZR786", ColumnType.Integer)]
        public int ZR786 { get; set; }

        [Column("ZR787", ColumnType.Integer)]
        public int ZR787 { get; set; }

        [Column("ZR788", ColumnType.Integer)]
        public int ZR788 { get; set; }

        [Column("ZR789", ColumnType.Integer)]
        public int ZR789 { get; set; }

        [Column("ZR790", ColumnType.Integer)]
        public int ZR790 { get; set; }

        [Column("ZR791", ColumnType.Integer)]
        public int ZR791 { get; set; }

        [Column("ZR792", ColumnType.Integer)]
        public int ZR792 { get; set; }

        [Column("ZR793", ColumnType.Integer)]
        public int ZR793 { get; set; }

        [Column("ZR794", ColumnType.Integer)]
        public int ZR794 { get; set; }

        [Column("ZR795", ColumnType.Integer)]
        public int ZR795 { get; set; }

        [Column("ZR796", ColumnType.Integer)]
        public int ZR796 { get; set; }

        [Column("ZR797", ColumnType.Integer)]
        public int ZR797 { get; set; }

        [Column("ZR798", ColumnType.Integer)]
        public int ZR798 { get; set; }

        [Column("ZR799", ColumnType.Integer)]
        public int ZR799 { get; set; }

        /// <summary>
        /// This register sits at offset 52 of the 144-register block, the worked example used at
        /// ZR748.
        /// </summary>
        [Column("ZR800", ColumnType.Integer)]
        public int ZR800 { get; set; }

        [Column("ZR801", ColumnType.Integer)]
        public int ZR801 { get; set; }

        [Column("ZR802", ColumnType.Integer)]
        public int ZR802 { get; set; }

        [Column("ZR803", ColumnType.Integer)]
        public int ZR803 { get; set; }

        [Column("ZR804", ColumnType.Integer)]
        public int ZR804 { get; set; }

        [Column("ZR805", ColumnType.Integer)]
        public int ZR805 { get; set; }

        [Column("ZR806", ColumnType.Integer)]
        public int ZR806 { get; set; }

        [Column("ZR807", ColumnType.Integer)]
        public int ZR807 { get; set; }

        [Column("ZR808", ColumnType.Integer)]
        public int ZR808 { get; set; }

        [Column("ZR809", ColumnType.Integer)]
        public int ZR809 { get; set; }

        [Column("ZR810", ColumnType.Integer)]
        public int ZR810 { get; set; }

        [Column("ZR811", ColumnType.Integer)]
        public int ZR811 { get; set; }

        [Column("ZR812", ColumnType.Integer)]
        public int ZR812 { get; set; }

        [Column("ZR813", ColumnType.Integer)]
        public int ZR813 { get; set; }

        [Column("ZR814", ColumnType.Integer)]
        public int ZR814 { get; set; }

        [Column("ZR815", ColumnType.Integer)]
        public int ZR815 { get; set; }

        [Column("ZR816", ColumnType.Integer)]
        public int ZR816 { get; set; }

        [Column("ZR817", ColumnType.Integer)]
        public int ZR817 { get; set; }

        [Column("ZR818", ColumnType.Integer)]
        public int ZR818 { get; set; }

        [Column("ZR819", ColumnType.Integer)]
        public int ZR819 { get; set; }

        [Column("ZR820", ColumnType.Integer)]
        public int ZR820 { get; set; }

        [Column("ZR821", ColumnType.Integer)]
        public int ZR821 { get; set; }

        [Column("ZR822", ColumnType.Integer)]
        public int ZR822 { get; set; }

        [Column("ZR823", ColumnType.Integer)]
        public int ZR823 { get; set; }

        [Column("ZR824", ColumnType.Integer)]
        public int ZR824 { get; set; }

        [Column("ZR825", ColumnType.Integer)]
        public int ZR825 { get; set; }

        [Column("ZR826", ColumnType.Integer)]
        public int ZR826 { get; set; }

        [Column("ZR827", ColumnType.Integer)]
        public int ZR827 { get; set; }

        [Column("ZR828", ColumnType.Integer)]
        public int ZR828 { get; set; }

        [Column("ZR829", ColumnType.Integer)]
        public int ZR829 { get; set; }

        [Column("ZR830", ColumnType.Integer)]
        public int ZR830 { get; set; }

        [Column("ZR831", ColumnType.Integer)]
        public int ZR831 { get; set; }

        /// <summary>
        /// This register sits at offset 84 of the 144-register block, past its midpoint at offset
        /// 72 (ZR820).
        /// </summary>
        [Column("ZR832", ColumnType.Integer)]
        public int ZR832 { get; set; }

        [Column("ZR833", ColumnType.Integer)]
        public int ZR833 { get; set; }

        [Column("ZR834", ColumnType.Integer)]
        public int ZR834 { get; set; }

        [Column("ZR835", ColumnType.Integer)]
        public int ZR835 { get; set; }

        [Column("ZR836", ColumnType.Integer)]
        public int ZR836 { get; set; }

        [Column("ZR837", ColumnType.Integer)]
        public int ZR837 { get; set; }

        [Column("ZR838", ColumnType.Integer)]
        public int ZR838 { get; set; }

        [Column("ZR839", ColumnType.Integer)]
        public int ZR839 { get; set; }

        [Column("ZR840", ColumnType.Integer)]
        public int ZR840 { get; set; }

        [Column("ZR841", ColumnType.Integer)]
        public int ZR841 { get; set; }

        [Column("ZR842", ColumnType.Integer)]
        public int ZR842 { get; set; }

        [Column("ZR843", ColumnType.Integer)]
        public int ZR843 { get; set; }

        [Column("ZR844", ColumnType.Integer)]
        public int ZR844 { get; set; }

        [Column("ZR845", ColumnType.Integer)]
        public int ZR845 { get; set; }

        [Column("ZR846", ColumnType.Integer)]
        public int ZR846 { get; set; }

        [Column("ZR847", ColumnType.Integer)]
        public int ZR847 { get; set; }

        [Column("ZR848", ColumnType.Integer)]
        public int ZR848 { get; set; }

        [Column("ZR849", ColumnType.Integer)]
        public int ZR849 { get; set; }

        [Column("ZR850", ColumnType.Integer)]
        public int ZR850 { get; set; }

        [Column("ZR851", ColumnType.Integer)]
        public int ZR851 { get; set; }

        [Column("ZR852", ColumnType.Integer)]
        public int ZR852 { get; set; }

        [Column("ZR853", ColumnType.Integer)]
        public int ZR853 { get; set; }

        [Column("ZR854", ColumnType.Integer)]
        public int ZR854 { get; set; }

        [Column("ZR855", ColumnType.Integer)]
        public int ZR855 { get; set; }

        [Column("ZR856", ColumnType.Integer)]
        public int ZR856 { get; set; }

        [Column("ZR857", ColumnType.Integer)]
        public int ZR857 { get; set; }

        [Column("ZR858", ColumnType.Integer)]
        public int ZR858 { get; set; }

        [Column("ZR859", ColumnType.Integer)]
        public int ZR859 { get; set; }

        [Column("ZR860", ColumnType.Integer)]
        public int ZR860 { get; set; }

        [Column("ZR861", ColumnType.Integer)]
        public int ZR861 { get; set; }

        [Column("ZR862", ColumnType.Integer)]
        public int ZR862 { get; set; }

        [Column("ZR863", ColumnType.Integer)]
        public int ZR863 { get; set; }

        /// <summary>
        /// This register sits at offset 116 of the 144-register block, in its last quarter.
        /// </summary>
        [Column("ZR864", ColumnType.Integer)]
        public int ZR864 { get; set; }

        [Column("ZR865", ColumnType.Integer)]
        public int ZR865 { get; set; }

        [Column("ZR866", ColumnType.Integer)]
        public int ZR866 { get; set; }

        [Column("ZR867", ColumnType.Integer)]
        public int ZR867 { get; set; }

        [Column("ZR868", ColumnType.Integer)]
        public int ZR868 { get; set; }

        [Column("ZR869", ColumnType.Integer)]
        public int ZR869 { get; set; }

        [Column("ZR870", ColumnType.Integer)]
        public int ZR870 { get; set; }

        [Column("ZR871", ColumnType.Integer)]
        public int ZR871 { get; set; }

        [Column("ZR872", ColumnType.Integer)]
        public int ZR872 { get; set; }

        [Column("ZR873", ColumnType.Integer)]
        public int ZR873 { get; set; }

        [Column("ZR874", ColumnType.Integer)]
        public int ZR874 { get; set; }

        [Column("ZR875", ColumnType.Integer)]
        public int ZR875 { get; set; }

        [Column("ZR876", ColumnType.Integer)]
        public int ZR876 { get; set; }

        [Column("ZR877", ColumnType.Integer)]
        public int ZR877 { get; set; }

        [Column("ZR878", ColumnType.Integer)]
        public int ZR878 { get; set; }

        [Column("ZR879", ColumnType.Integer)]
        public int ZR879 { get; set; }

        [Column("ZR880", ColumnType.Integer)]
        public int ZR880 { get; set; }

        [Column("ZR881", ColumnType.Integer)]
        public int ZR881 { get; set; }

        [Column("ZR882", ColumnType.Integer)]
        public int ZR882 { get; set; }

        [Column("ZR883", ColumnType.Integer)]
        public int ZR883 { get; set; }

        [Column("ZR884", ColumnType.Integer)]
        public int ZR884 { get; set; }

        [Column("ZR885", ColumnType.Integer)]
        public int ZR885 { get; set; }

        [Column("ZR886", ColumnType.Integer)]
        public int ZR886 { get; set; }

        [Column("ZR887", ColumnType.Integer)]
        public int ZR887 { get; set; }

        [Column("ZR888", ColumnType.Integer)]
        public int ZR888 { get; set; }

        [Column("ZR889", ColumnType.Integer)]
        public int ZR889 { get; set; }

        [Column("ZR890", ColumnType.Integer)]
        public int ZR890 { get; set; }

        /// <summary>
        /// This is the last register of the 144-register block at offset 143. The columns after it
        /// change in both step and type.
        /// </summary>
        [Column("ZR891", ColumnType.Integer)]
        public int ZR891 { get; set; }

        /// <summary>
        /// This starts seven double columns at even numbers 892 + 2k for k = 0 to 6, ending at
        /// ZR904. They have no type hint, unlike the integer ZR columns around them.
        /// </summary>
        [Column("ZR892")]
        public double ZR892 { get; set; }

        [Column("ZR894")]
        public double ZR894 { get; set; }

        [Column("ZR896")]
        public double ZR896 { get; set; }

        [Column("ZR898")]
        public double ZR898 { get; set; }

        [Column("ZR900")]
        public double ZR900 { get; set; }

        [Column("ZR902")]
        public double ZR902 { get; set; }

        /// <summary>
        /// This is the last of the seven doubles, since 892 + 2 × 6 = 904, and the integer run that
        /// follows starts at 910.
        /// </summary>
        [Column("ZR904")]
        public double ZR904 { get; set; }

        /// <summary>
        /// This starts seven integer columns at 910 + 2k for k = 0 to 6, ending at ZR922, with the
        /// same even step as the doubles before them.
        /// </summary>
        [Column("ZR910", ColumnType.Integer)]
        public int ZR910 { get; set; }

        [Column("ZR912", ColumnType.Integer)]
        public int ZR912 { get; set; }

        [Column("ZR914", ColumnType.Integer)]
        public int ZR914 { get; set; }

        [Column("ZR916", ColumnType.Integer)]
        public int ZR916 { get; set; }

        [Column("ZR918", ColumnType.Integer)]
        public int ZR918 { get; set; }

        [Column("ZR920", ColumnType.Integer)]
        public int ZR920 { get; set; }

        [Column("ZR922", ColumnType.Integer)]
        public int ZR922 { get; set; }

        /// <summary>
        /// This starts 41 consecutive integer registers, since 970 − 930 + 1 = 41. Registers 923 to
        /// 929 have no property here.
        /// </summary>
        [Column("ZR930", ColumnType.Integer)]
        public int ZR930 { get; set; }

        [Column("ZR931", ColumnType.Integer)]
        public int ZR931 { get; set; }

        [Column("ZR932", ColumnType.Integer)]
        public int ZR932 { get; set; }

        [Column("ZR933", ColumnType.Integer)]
        public int ZR933 { get; set; }

        [Column("ZR934", ColumnType.Integer)]
        public int ZR934 { get; set; }

        [Column("ZR935", ColumnType.Integer)]
        public int ZR935 { get; set; }

        [Column("ZR936", ColumnType.Integer)]
        public int ZR936 { get; set; }

        [Column("ZR937", ColumnType.Integer)]
        public int ZR937 { get; set; }

        [Column("ZR938", ColumnType.Integer)]
        public int ZR938 { get; set; }

        [Column("ZR939", ColumnType.Integer)]
        public int ZR939 { get; set; }

        [Column("ZR940", ColumnType.Integer)]
        public int ZR940 { get; set; }

        [Column("ZR941", ColumnType.Integer)]
        public int ZR941 { get; set; }

        [Column("ZR942", ColumnType.Integer)]
        public int ZR942 { get; set; }

        [Column("ZR943", ColumnType.Integer)]
        public int ZR943 { get; set; }

        [Column("ZR944", ColumnType.Integer)]
        public int ZR944 { get; set; }

        [Column("ZR945", ColumnType.Integer)]
        public int ZR945 { get; set; }

        [Column("ZR946", ColumnType.Integer)]
        public int ZR946 { get; set; }

        [Column("ZR947", ColumnType.Integer)]
        public int ZR947 { get; set; }

        [Column("ZR948", ColumnType.Integer)]
        public int ZR948 { get; set; }

        [Column("ZR949", ColumnType.Integer)]
        public int ZR949 { get; set; }

        /// <summary>
        /// This register sits at offset 20 of the 41-register run that starts at ZR930.
        /// </summary>
        [Column("ZR950", ColumnType.Integer)]
        public int ZR950 { get; set; }

        [Column("ZR951", ColumnType.Integer)]
        public int ZR951 { get; set; }

        [Column("ZR952", ColumnType.Integer)]
        public int ZR952 { get; set; }

        [Column("ZR953", ColumnType.Integer)]
        public int ZR953 { get; set; }

        [Column("ZR954", ColumnType.Integer)]
        public int ZR954 { get; set; }

        [Column("ZR955", ColumnType.Integer)]
        public int ZR955 { get; set; }

        [Column("ZR956", ColumnType.Integer)]
        public int ZR956 { get; set; }

        [Column("ZR957", ColumnType.Integer)]
        public int ZR957 { get; set; }

        [Column("ZR958", ColumnType.Integer)]
        public int ZR958 { get; set; }

        [Column("ZR959", ColumnType.Integer)]
        public int ZR959 { get; set; }

        [Column("ZR960", ColumnType.Integer)]
        public int ZR960 { get; set; }

        [Column("ZR961", ColumnType.Integer)]
        public int ZR961 { get; set; }

        [Column("ZR962", ColumnType.Integer)]
        public int ZR962 { get; set; }

        [Column("ZR963", ColumnType.Integer)]
        public int ZR963 { get; set; }

        [Column("ZR964", ColumnType.Integer)]
        public int ZR964 { get; set; }

        [Column("ZR965", ColumnType.Integer)]
        public int ZR965 { get; set; }

        [Column("ZR966", ColumnType.Integer)]
        public int ZR966 { get; set; }

        [Column("ZR967", ColumnType.Integer)]
        public int ZR967 { get; set; }

        [Column("ZR968", ColumnType.Integer)]
        public int ZR968 { get; set; }

        [Column("ZR969", ColumnType.Integer)]
        public int ZR969 { get; set; }

        /// <summary>
        /// This is the last register of the 930 to 970 run at offset 40.
        /// </summary>
        [Column("ZR970", ColumnType.Integer)]
        public int ZR970 { get; set; }

        /// <summary>
        /// Three isolated registers, ZR2000, ZR2099 and ZR2100, far above the other ZR blocks, and
        /// this class gives none of them a role.
        /// </summary>
        [Column("ZR2000", ColumnType.Integer)]
        public int ZR2000 { get; set; }

        [Column("ZR2099", ColumnType.Integer)]
        public int ZR2099 { get; set; }

        [Column("ZR2100", ColumnType.Integer)]
        public int ZR2100 { get; set; }

        /// <summary>
        /// D404 and D405 use the D prefix, as the DRLPBJ report's registers do, rather than ZR, and
        /// both are integers.
        /// </summary>
        [Column("D404", ColumnType.Integer)]
        public int D404 { get; set; }

        [Column("D405", ColumnType.Integer)]
        public int D405 { get; set; }

        /// <summary>
        /// L4, B500 and L2 are single integer registers with their own prefixes, and this class
        /// gives none of them a role. Their Column strings must match the source names exactly,
        /// because the attribute string, not the property name, is the stored column.
        /// </summary>
        [Column("L4", ColumnType.Integer)]
        public int L4 { get; set; }

        [Column("B500", ColumnType.Integer)]
        public int B500 { get; set; }

        [Column("L2", ColumnType.Integer)]
        public int L2 { get; set; }
    }
}
