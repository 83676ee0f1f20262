/*
 * Describes a CTM statistics row for one submission: when and by which workshop it was counted,
 * the cell attributes behind it, power figures, the measured quantity, and how many modules fell
 * into each power band. Created and Updated are stamps declared with new, so a base-class
 * reference does not reach them. CreatedLucid and UpdatedLucid have no Column attribute; on every
 * read they turn the stamps back into a DateTime and format them. GenerateStamp is also declared
 * with new and stamps the current local time.
 */
using System;
using Apewer;
using Apewer.Source;

namespace One.MesReport
{
    /// <summary>
    /// Text and number types are mixed here. CellPower and Quantity are strings, while the
    /// theoretical power, test average power and last CTM average are nullable decimals, so an
    /// absent value stays null rather than reading as zero. The band counts are long properties,
    /// one per five-wide band from 435 to 700, with _435 at the low end and _700_ at the high end,
    /// and each defaults to 0 on a new record. Every column, numeric or not, is declared NVarChar
    /// of length 191, and adding a band means adding a property with its own Column name.
    /// </summary>
    [Table("ctm_count", "mes_report")]
    public class CTMCount : OneRecord, IRecordStamp
    {
        /// <summary>
        /// 生成版本号。
        /// </summary>
        public new long GenerateStamp() => DateTime.Now.Stamp();

        /// <summary>
        /// 提交日期，即记录创建的时间。
        /// </summary>
        [Column("_created", ColumnType.NVarChar, 191)]
        public new long Created { get; set; }

        /// <summary>
        /// 提交日期（格式化）。
        /// </summary>
        public string CreatedLucid => Extensions.DateTime(Created).Lucid(true, true, true, true);

        /// <summary>
        /// 修改日期。
        /// </summary>
        [Column("_updated", ColumnType.NVarChar, 191)]
        public new long Updated { get; set; }

        /// <summary>
        /// 修改日期（格式化）。
        /// </summary>
        public string UpdatedLucid => Extensions.DateTime(Updated).Lucid(true, true, true, true);



        /// <summary>
        /// 统计时间
        /// </summary>
        [Column("statistics_time", ColumnType.NVarChar, 191)]
        public string StatisticsTime { get; set; }

        /// <summary>
        /// 提交车间
        /// </summary>
        [Column("work_shop", ColumnType.NVarChar, 191)]
        public string WorkShop { get; set; }

        /// <summary>
        /// 单资类型
        /// </summary>
        [Column("crystal_type", ColumnType.NVarChar, 191)]
        public string CrystalType { get; set; }

        /// <summary>
        /// 栅线数
        /// </summary>
        [Column("cell_num", ColumnType.NVarChar, 191)]
        public string CellNum { get; set; }

        /// <summary>
        /// Wafer厂家
        /// </summary>
        [Column("manufactor", ColumnType.NVarChar, 191)]
        public string Manufactor { get; set; }

        /// <summary>
        /// 工艺类型
        /// </summary>
        [Column("work_type", ColumnType.NVarChar, 191)]
        public string WorkType { get; set; }

        /// <summary>
        /// 电池效率
        /// </summary>
        [Column("cell_efficiency", ColumnType.NVarChar, 191)]
        public string CellEfficiency { get; set; }

        /// <summary>
        /// 当前功率
        /// </summary>
        [Column("cell_power", ColumnType.NVarChar, 191)]
        public string CellPower { get; set; }
        
        /// <summary>
        /// 理论功率
        /// </summary>
        [Column("theoretical_power", ColumnType.NVarChar, 191)]
        public decimal? TheoreticalPower { get; set; }

        /// <summary>
        /// 首页平均功率
        /// </summary>
        [Column("test_average_power", ColumnType.NVarChar, 191)]
        public decimal? TestAveragePower { get; set; }

        /// <summary>
        /// 实测数量
        /// </summary>
        [Column("quantity", ColumnType.NVarChar, 191)]
        public string Quantity { get; set; }

        /// <summary>
        /// 上次平均CTM
        /// </summary>
        [Column("ctm_average", ColumnType.NVarChar, 191)]
        public decimal? CTMAverage { get; set; }

        /// <summary>
        /// CTM--435功率段数量
        /// </summary>
        [Column("_435", ColumnType.NVarChar, 191)]
        public long _435 { get; set; }

        /// <summary>
        /// CTM--435_440功率段数量
        /// </summary>
        [Column("_435_440", ColumnType.NVarChar, 191)]
        public long _435_440 { get; set; }

        /// <summary>
        /// CTM--440_445功率段数量
        /// </summary>
        [Column("_440_445", ColumnType.NVarChar, 191)]
        public long _440_445 { get; set; }

        /// <summary>
        /// CTM--445_450功率段数量
        /// </summary>
        [Column("_445_450", ColumnType.NVarChar, 191)]
        public long _445_450 { get; set; }

        /// <summary>
        /// CTM--450_455功率段数量
        /// </summary>
        [Column("_450_455", ColumnType.NVarChar, 191)]
        public long _450_455 { get; set; }

        /// <summary>
        /// CTM-455_460功率段数量
        /// </summary>
        [Column("_455_460", ColumnType.NVarChar, 191)]
        public long _455_460 { get; set; }

        /// <summary>
        /// CTM--460_465功率段数量
        /// </summary>
        [Column("_460_465", ColumnType.NVarChar, 191)]
        public long _460_465 { get; set; }

        /// <summary>
        /// CTM--465_470功率段数量
        /// </summary>
        [Column("_465_470", ColumnType.NVarChar, 191)]
        public long _465_470 { get; set; }

        /// <summary>
        /// CTM--470_475功率段数量
        /// </summary>
        [Column("_470_475", ColumnType.NVarChar, 191)]
        public long _470_475 { get; set; }

        /// <summary>
        /// CTM--475_480功率段数量
        /// </summary>
        [Column("_475_480", ColumnType.NVarChar, 191)]
        public long _475_480 { get; set; }

        /// <summary>
        /// CTM--480_485功率段数量
        /// </summary>
        [Column("_480_485", ColumnType.NVarChar, 191)]
        public long _480_485 { get; set; }

        /// <summary>
        /// CTM--485_490功率段数量
        /// </summary>
        [Column("_485_490", ColumnType.NVarChar, 191)]
        public long _485_490 { get; set; }

        /// <summary>
        /// CTM--490_495功率段数量
        /// </summary>
        [Column("_490_495", ColumnType.NVarChar, 191)]
        public long _490_495 { get; set; }

        /// <summary>
        /// CTM--495_500功率段数量
        /// </summary>
        [Column("_495_500", ColumnType.NVarChar, 191)]
        public long _495_500 { get; set; }

        /// <summary>
        /// CTM--500_505功率段数量
        /// </summary>
        [Column("_500_505", ColumnType.NVarChar, 191)]
        public long _500_505 { get; set; }

        /// <summary>
        /// CTM--505_510功率段数量
        /// </summary>
        [Column("_505_510", ColumnType.NVarChar, 191)]
        public long _505_510 { get; set; }

        /// <summary>
        /// CTM--510_515功率段数量
        /// </summary>
        [Column("_510_515", ColumnType.NVarChar, 191)]
        public long _510_515 { get; set; }

        /// <summary>
        /// CTM--515_520功率段数量
        /// </summary>
        [Column("_515_520", ColumnType.NVarChar, 191)]
        public long _515_520 { get; set; }

        /// <summary>
        /// CTM--520_525功率段数量
        /// </summary>
        [Column("_520_525", ColumnType.NVarChar, 191)]
        public long _520_525 { get; set; }

        /// <summary>
        /// CTM--525_530功率段数量
        /// </summary>
        [Column("_525_530", ColumnType.NVarChar, 191)]
        public long _525_530 { get; set; }

        /// <summary>
        /// CTM--530_535功率段数量
        /// </summary>
        [Column("_530_535", ColumnType.NVarChar, 191)]
        public long _530_535 { get; set; }

        /// <summary>
        /// CTM--535_540功率段数量
        /// </summary>
        [Column("_535_540", ColumnType.NVarChar, 191)]
        public long _535_540 { get; set; }

        /// <summary>
        /// CTM--540_545功率段数量
        /// </summary>
        [Column("_540_545", ColumnType.NVarChar, 191)]
        public long _540_545 { get; set; }

        /// <summary>
        /// CTM--545_550功率段数量
        /// </summary>
        [Column("_545_550", ColumnType.NVarChar, 191)]
        public long _545_550 { get; set; }

        /// <summary>
        /// CTM--550_555功率段数量
        /// </summary>
        [Column("_550_555", ColumnType.NVarChar, 191)]
        public long _550_555 { get; set; }

        /// <summary>
        /// CTM--555_560功率段数量
        /// </summary>
        [Column("_555_560", ColumnType.NVarChar, 191)]
        public long _555_560 { get; set; }

        /// <summary>
        /// CTM--560_565功率段数量
        /// </summary>
        [Column("_560_565", ColumnType.NVarChar, 191)]
        public long _560_565 { get; set; }

        /// <summary>
        /// CTM--565_570功率段数量
        /// </summary>
        [Column("_565_570", ColumnType.NVarChar, 191)]
        public long _565_570 { get; set; }

        /// <summary>
        /// CTM--570_575功率段数量
        /// </summary>
        [Column("_570_575", ColumnType.NVarChar, 191)]
        public long _570_575 { get; set; }

        /// <summary>
        /// CTM--575_580功率段数量
        /// </summary>
        [Column("_575_580", ColumnType.NVarChar, 191)]
        public long _575_580 { get; set; }

        /// <summary>
        /// CTM--580_585功率段数量
        /// </summary>
        [Column("_580_585", ColumnType.NVarChar, 191)]
        public long _580_585 { get; set; }

        /// <summary>
        /// CTM--585_590功率段数量
        /// </summary>
        [Column("_585_590", ColumnType.NVarChar, 191)]
        public long _585_590 { get; set; }

        /// <summary>
        /// CTM--590_595功率段数量
        /// </summary>
        [Column("_590_595", ColumnType.NVarChar, 191)]
        public long _590_595 { get; set; }

        /// <summary>
        /// CTM--595_600功率段数量
        /// </summary>
        [Column("_595_600", ColumnType.NVarChar, 191)]
        public long _595_600 { get; set; }

        /// <summary>
        /// CTM--600_605功率段数量
        /// </summary>
        [Column("_600_605", ColumnType.NVarChar, 191)]
        public long _600_605 { get; set; }

        /// <summary>
        /// CTM--605_610功率段数量
        /// </summary>
        [Column("_605_610", ColumnType.NVarChar, 191)]
        public long _605_610 { get; set; }

        /// <summary>
        /// CTM--610_615功率段数量
        /// </summary>
        [Column("_610_615", ColumnType.NVarChar, 191)]
        public long _610_615 { get; set; }

        /// <summary>
        /// CTM--615_620功率段数量
        /// </summary>
        [Column("_615_620", ColumnType.NVarChar, 191)]
        public long _615_620 { get; set; }

        /// <summary>
        /// CTM--620_625功率段数量
        /// </summary>
        [Column("_620_625", ColumnType.NVarChar, 191)]
        public long _620_625 { get; set; }

        /// <summary>
        /// CTM--625_630功率段数量
        /// </summary>
        [Column("_625_630", ColumnType.NVarChar, 191)]
        public long _625_630 { get; set; }

        /// <summary>
        /// CTM--630_635功率段数量
        /// </summary>
        [Column("_630_635", ColumnType.NVarChar, 191)]
        public long _630_635 { get; set; }

        /// <summary>
        /// CTM--635_640功率段数量
        /// </summary>
        [Column("_635_640", ColumnType.NVarChar, 191)]
        public long _635_640 { get; set; }

        /// <summary>
        /// CTM--640_645功率段数量
        /// </summary>
        [Column("_640_645", ColumnType.NVarChar, 191)]
        public long _640_645 { get; set; }

        /// <summary>
        /// CTM--645_650功率段数量
        /// </summary>
        [Column("_645_650", ColumnType.NVarChar, 191)]
        public long _645_650 { get; set; }

        /// <summary>
        /// CTM--650_655功率段数量
        /// </summary>
        [Column("_650_655", ColumnType.NVarChar, 191)]
        public long _650_655 { get; set; }

        /// <summary>
        /// CTM--655_660功率段数量
        /// </summary>
        [Column("_655_660", ColumnType.NVarChar, 191)]
        public long _655_660 { get; set; }

        /// <summary>
        /// CTM--660_665功率段数量
        /// </summary>
        [Column("_660_665", ColumnType.NVarChar, 191)]
        public long _660_665 { get; set; }

        /// <summary>
        /// CTM--665_670功率段数量
        /// </summary>
        [Column("_665_670", ColumnType.NVarChar, 191)]
        public long _665_670 { get; set; }

        /// <summary>
        /// CTM--670_675功率段数量
        /// </summary>
        [Column("_670_675", ColumnType.NVarChar, 191)]
        public long _670_675 { get; set; }

        /// <summary>
        /// CTM--675_680功率段数量
        /// </summary>
        [Column("_675_680", ColumnType.NVarChar, 191)]
        public long _675_680 { get; set; }

        /// <summary>
        /// CTM--680_685功率段数量
        /// </summary>
        [Column("_680_685", ColumnType.NVarChar, 191)]
        public long _680_685 { get; set; }

        /// <summary>
        /// CTM--685_690功率段数量
        /// </summary>
        [Column("_685_690", ColumnType.NVarChar, 191)]
        public long _685_690 { get; set; }

        /// <summary>
        /// CTM--690_695功率段数量
        /// </summary>
        [Column("_690_695", ColumnType.NVarChar, 191)]
        public long _690_695 { get; set; }

        /// <summary>
        /// CTM--695_700功率段数量
        /// </summary>
        [Column("_695_700", ColumnType.NVarChar, 191)]
        public long _695_700 { get; set; }

        /// <summary>
        /// CTM---700功率段数量
        /// </summary>
        [Column("_700_", ColumnType.NVarChar, 191)]
        public long _700_ { get; set; }

    }
}
