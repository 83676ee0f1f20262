/*
 * Defines the request filters and response shapes for production, defect and CTM reports, with no
 * logic beyond one list initializer, so other code fills and reads every value. Most filters carry
 * time bounds as strings and multi-value choices such as work orders as List<string>, while
 * CTMRequest and CTMByZRSearchModel use DateTime. CTM detail results come in three layers:
 * CTMDetailDBModel flattens serial, order, IV and material fields into one row,
 * CTMDetailBasicResZRModel holds order-level fields and aggregates such as counts, CTM and
 * StandardDeviation, and CTMDetailResZRModel adds a list of per-serial CTMDetailSerialResZRModel
 * entries beneath them.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Models.ReportModel
{
    /// <summary>
    /// FinalGrade and powerGrade are multi-select lists, while WorkOrderSer is a single string kept
    /// beside the WorkOrder list.
    /// </summary>
    public class AProductModel
    {
        /// <summary>
        /// BeginTime and EndTime are plain strings, so their format is not checked here and must be
        /// parsed by whichever code reads the filter.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string ShiftCode { get; set; }
        public List<string> WorkOrder { get; set; }
        public List<string> FinalGrade { get; set; }
        public List<string> powerGrade { get; set; }
        public string WorkOrderSer { get; set; }
    }

    /// <summary>
    /// 明细Model
    /// </summary>
    public class DefectDetailModel
    {
        /// <summary>
        /// SerialNbrList and PalletNbrList are single strings despite their names, whereas
        /// WorkOrder, DefectGroup and DefectType are real lists.
        /// </summary>
        public string AreaCode { get; set; }
        public string WksId { get; set; }
        public string ProcessCode { get; set; }
        public List<string> WorkOrder { get; set; }
        public string OrderNbr { get; set; }
        public string PartNbr { get; set; }
        public string SerialNbrList { get; set; }
        public string PalletNbrList { get; set; }
        public string Grade { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string FinallGrade { get; set; }
        public string ShiftType { get; set; }
        public List<string> DefectGroup { get; set; }
        public List<string> DefectType { get; set; }
    }

    /// <summary>
    /// Narrowest time and work order filter; CTMMOdel below has the same three fields plus
    /// ShiftCode.
    /// </summary>
    public class AWorkOrderModel
    {
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public List<string> WorkOrder { get; set; }
    }

    public class CTMMOdel
    {
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public List<string> WorkOrder { get; set; }
        public string ShiftCode { get; set; }
    }

    /// <summary>
    /// Both lists hold object, so any element type can be added and the serialized shape depends
    /// entirely on what the producer puts in.
    /// </summary>
    public class CTMReturnModel
    {
        public List<object> DataList { get; set; }
        public List<object> PowerList { get; set; }
    }

    /// <summary>
    /// time is a DateTime and defaults to DateTime.MinValue when never set; floorNum and ceilNum
    /// are ints that stay 0 when not set, so an absent bound reads the same as an explicit 0.
    /// </summary>
    public class CTMRequest
    {
        /// <summary>
        /// 车间
        /// </summary>
        public string workshop { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime time { get; set; }

        /// <summary>
        /// 晶体类型
        /// p：多晶
        /// m：单晶
        /// hjt：hjt
        /// </summary>
        public string crystal { get; set; }

        /// <summary>
        /// 组件类型
        /// 半标片/非半标片
        /// </summary>
        public string plateType { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string manufactor { get; set; }

        /// <summary>
        /// 工单类型
        /// </summary>
        public string orderType { get; set; }

        /// <summary>
        /// 功率档位
        /// </summary>
        public int floorNum { get; set; }

        /// <summary>
        /// 功率档位
        /// </summary>
        public int ceilNum { get; set; }
    }

    /// <summary>
    /// ctm查询model
    /// </summary>
    public class CTMByZRSearchModel
    {
        /// <summary>
        /// Takes DateTime bounds and a single SnList string rather than a list, so any splitting of
        /// several serials happens in the code that reads it.
        /// </summary>
        public string AreaCode { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public string SnList { get; set; }
    }

    /// <summary>
    /// CTM编辑查询条件
    /// </summary>
    public class CTMEditSearchModel
    {
        /// <summary>
        /// LineId is a single string while WorkOrder is a list, and the time bounds are strings,
        /// unlike the DateTime bounds of CTMByZRSearchModel.
        /// </summary>
        public string AreaCode { get; set; }
        public string LineId { get; set; }
        public List<string> WorkOrder { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
    }

    /// <summary>
    /// CTM详情Search详情
    /// </summary>
    public class CTMDetailSearchZRModel
    {
        /// <summary>
        /// CellEff, CellSpec and Power are strings here even though CellEff is a double in
        /// CTMDetailBasicResZRModel, so any numeric comparison needs parsing first.
        /// </summary>
        public string AreaCode { get; set; }
        public List<string> WorkOrder { get; set; }
        public string Order { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string CellEff { get; set; }
        public string CellSpec { get; set; }
        public string Power { get; set; }
    }

    /// <summary>
    /// CTM基础结果
    /// </summary>
    public class CTMDetailBasicResZRModel
    {
        /// <summary>
        /// OrderCode and WoCode sit at the top, each material follows as a SupDesc and Spec pair,
        /// and the numeric fields after them carry the order-level figures.
        /// </summary>
        public string OrderCode { get; set; }
        public string WoCode { get; set; }
        /// <summary>
        /// IV采集日期
        /// </summary>
        public string Date { get; set; }
        public string GlassSupDesc { get; set; }
        public string GlassSpec { get; set; }
        public string BackSupDesc { get; set; }
        public string BackSpec { get; set; }
        public string HulianSupDesc { get; set; }
        public string HulianSpec { get; set; }
        public string HignEvaSupDesc { get; set; }
        public string HignEvaSpec { get; set; }
        public string EvaSupDesc { get; set; }
        public string EvaSpec { get; set; }
        public string CellSupDesc { get; set; }
        public string CellSpec { get; set; }
        /// <summary>
        /// CellEff and CellUop are doubles here but strings in CTMByZRDataModel, so values copied
        /// between the two need formatting or parsing.
        /// </summary>
        public double CellEff { get; set; }
        public double CellUop { get; set; }
        public string ModuleSpec { get; set; }
        public double TheoryPower { get; set; }
        public double AvgFRPower { get; set; }
        /// <summary>
        /// Power is a string, unlike the double TheoryPower and AvgFRPower beside it.
        /// </summary>
        public string Power { get; set; }
        
        /// <summary>
        /// StandardCount and LowPowerCount are long, wider than the int Count of CTMByZRDataModel;
        /// a value above int.MaxValue (2,147,483,647) does not fit when narrowed into it.
        /// </summary>
        public long StandardCount { get; set; }
        public long LowPowerCount { get; set; }
        /// <summary>
        /// CTM and StandardDeviation are doubles, while CTMByZRDataModel stores its CTM and
        /// StandardVariance as float, which keeps about 7 significant digits against about 15 for
        /// double.
        /// </summary>
        public double CTM { get; set; }
        public double StandardDeviation { get; set; }
    }
    /// <summary>
    /// CTM详情
    /// </summary>
    public class CTMDetailSerialResZRModel
    {
        /// <summary>
        /// SerialNbr and the station, id and grade fields are text, while the electrical readings
        /// below are doubles.
        /// </summary>
        public string SerialNbr { get; set; }
        /// <summary>
        /// IV采集工位
        /// </summary>
        public string IvWksId { get; set; }

        /// <summary>
        /// IV关联LuceusID
        /// </summary>
        public string IvLucid { get; set; }
        /// <summary>
        /// 最终等级
        /// </summary>
        public string FinalGrade { get; set; }
        /// <summary>
        /// Power is text like the order-level Power, so it cannot be compared with Pmax numerically
        /// without parsing.
        /// </summary>
        public string Power { get; set; }
        /// <summary>
        /// 开压
        /// </summary>
        public double Voc { get; set; }
        /// <summary>
        /// 短流
        /// </summary>
        public double Isc { get; set; }
        /// <summary>
        /// 开机功率
        /// </summary>
        public double Pmax { get; set; }
        /// <summary>
        /// 工作电压V
        /// </summary>
        public double Vpm { get; set; }
        /// <summary>
        /// 工作电流A
        /// </summary>
        public double Ipm { get; set; }
        /// <summary>
        /// 填充因子
        /// </summary>
        public double Ff { get; set; }
        /// <summary>
        /// 串联阻抗
        /// </summary>
        public double Rs { get; set; }
        /// <summary>
        /// 并联阻抗
        /// </summary>
        public double Rsh { get; set; }
        /// <summary>
        /// 效率 %
        /// </summary>
        public double Eff { get; set; }
        /// <summary>
        /// 组件温度
        /// </summary>
        public double Tmod { get; set; }
        /// <summary>
        /// 模拟器辐照度
        /// </summary>
        public double SunRef { get; set; }
    }
    /// <summary>
    /// CTM详情
    /// </summary>
    public class CTMDetailResZRModel: CTMDetailBasicResZRModel
    {
        /// <summary>
        /// Serials starts as an empty list, so a result with no serials serializes as an empty
        /// array rather than null unless a caller assigns null.
        /// </summary>
        public List<CTMDetailSerialResZRModel> Serials { get; set; } = new List<CTMDetailSerialResZRModel>();
    }

    /// <summary>
    /// CTM查询的数据库model
    /// </summary>
    public class CTMDetailDBModel
    {
        /// <summary>
        /// Names are snake_case, unlike the PascalCase result models, and each row puts serial,
        /// order, product, IV and material fields side by side.
        /// </summary>
        public string serial_nbr { get; set; }
        public string prd_code { get; set; }
        public string ord_code { get; set; }
        public string wo_code { get; set; }
        public string serial_final { get; set; }
        public string serial_power { get; set; }
        public string ord_powergear { get; set; }
        public string prd_spec { get; set; }
        public double theory_power { get; set; }
        public string iv_date { get; set; }
        /// <summary>
        /// iv_stamp is an Int64 kept next to the text iv_date; the two are separate values and
        /// nothing here keeps them consistent.
        /// </summary>
        public Int64 iv_stamp { get; set; }
        public string iv_wks_id { get; set; }
        public string iv_lucid { get; set; }
        public double iv_voc { get; set; }
        public double iv_isc { get; set; }
        public double iv_pmax { get; set; }
        public double iv_vpm { get; set; }
        public double iv_ipm { get; set; }
        public double iv_ff { get; set; }
        public double iv_rs { get; set; }
        public double iv_rsh { get; set; }
        public double iv_eff { get; set; }
        public double tmod { get; set; }
        public double iv_sun_ref { get; set; }
        /// <summary>
        /// The material pairs line up position by position with the SupDesc and Spec pairs of
        /// CTMDetailBasicResZRModel, with eva2 in the slot held there by HignEva.
        /// </summary>
        public string glass_supdesc { get; set; }
        public string glass_spec { get; set; }
        public string back_supdesc { get; set; }
        public string back_spec { get; set; }
        public string hulian_supdesc { get; set; }
        public string hulian_spec { get; set; }
        public string eva2_supdesc { get; set; }
        public string eva2_spec { get; set; }
        public string eva_supdesc { get; set; }
        public string eva_spec { get; set; }
        public string cell_supdesc { get; set; }
        public string cell_spec { get; set; }
        public double cell_eff { get; set; }
        public double cell_uop { get; set; }
    }

    /// <summary>
    /// CTM数据model
    /// </summary>
    public class CTMByZRDataModel
    {
        /// <summary>
        /// Time is a DateTime, and the glass, back and cell fields come as Supply and Size pairs
        /// instead of the SupDesc and Spec pairs of the detail models.
        /// </summary>
        public string WorkOrder { get; set; }
        public string AreaDesc { get; set; }
        public DateTime Time { get; set; }
        public string GlassSupply { get; set; }
        public string GlassSize { get; set; }
        public string BackSupply { get; set; }
        public string BackSize { get; set; }
        public string CellSupply { get; set; }
        public string CellSize { get; set; }
        public string CellEff { get; set; }
        public string CellUop { get; set; }
        public string ModuleType { get; set; }
        public float TheoreticalPower { get; set; }
        public float AveragePower { get; set; }
        public int Count { get; set; }
        public float CTM { get; set; }
        public float StandardVariance { get; set; }
    }
    /// <summary>
    /// Pairs an untyped DataList with a CloumList of strings; nothing here keeps their lengths or
    /// order in step.
    /// </summary>
    public class CTMResponseModel
    {
        public List<object> DataList { get; set; }
        public List<string> CloumList { get; set; }
    }

    /// <summary>
    /// data, number, heltotal and heldef are typed object, so each can hold a scalar, array or
    /// nested object and the JSON shape is set by what is assigned; columns is the only typed
    /// member.
    /// </summary>
    public class OnceARateAllyearModel
    {
        /// <summary>
        /// 列头
        /// </summary>
        public List<string> columns { get; set; }

        /// <summary>
        /// 一次交验合格率
        /// </summary>
        public object data { get; set; }

        public object number { get; set; }

        public object heltotal { get; set; }

        public object heldef { get; set; }
    }

    /// <summary>
    /// All three values are strings, so the counts and rate arrive preformatted and any arithmetic
    /// on them needs parsing first.
    /// </summary>
    public class OnceARatedayModel
    {
        /// <summary>
        /// 工站总数
        /// </summary>
        public string Helnbr { get; set; }

        /// <summary>
        /// 工站不合格数
        /// </summary>
        public string Heldefnbr { get; set; }

        /// <summary>
        /// 一次交验合格率
        /// </summary>
        public string oncerate { get; set; }
    }

    /// <summary>
    /// 领用退料model
    /// </summary>
    public class UseAndPackDataModel
    {
        /// <summary>
        /// usedata and packdata are untyped object values sitting beside one shared columns list.
        /// </summary>
        public List<string> columns { get; set; }
        public object usedata { get; set; }
        public object packdata { get; set; }
    }

    /// <summary>
    /// Three untyped series share one columns list, and shift_type is a single string for the whole
    /// model rather than one per series.
    /// </summary>
    public class DailyDefectsQtyModel
    {
        /// <summary>
        ///  列头
        /// </summary>
        public List<string> columns { get; set; }

        /// <summary>
        /// 不合格数
        /// </summary>
        public object qtydata { get; set; }

        /// <summary>
        /// 不合格率
        /// </summary>
        public object ratedata { get; set; }

        /// <summary>
        /// 一呼不合格率
        /// </summary>
        public object bltdata { get; set; }

        /// <summary>
        /// 班次
        /// </summary>
        public string shift_type { get; set; }
    }

    /// <summary>
    /// Unlike the daily model, qtydata is strongly typed: each AllyearDefectsData entry pairs a
    /// name with a List&lt;int&gt;.
    /// </summary>
    public class AllyearDefectsQtyModel
    {
        /// <summary>
        /// 列头
        /// </summary>
        public List<string> columns { get; set; }

        /// <summary>
        /// 不合格明细
        /// </summary>
        public List<AllyearDefectsData> qtydata { get; set; }
    }

    /// <summary>
    /// data holds ints only, so fractional values cannot be carried in this shape.
    /// </summary>
    public class AllyearDefectsData
    {
        /// <summary>
        /// 班次
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 数值
        /// </summary>
        public List<int> data { get; set; }
    }

    /// <summary>
    /// qty1 and qty2 are doubles while rate is a preformatted string; workorder is a list carried
    /// on each row.
    /// </summary>
    public class ShiftProductDataModel
    {
        public string name { get; set; }
        public double qty1 { get; set; }
        public double qty2 { get; set; }
        public string rate { get; set; }
        public string type { get; set; }
        public List<string> workorder { get; set; }
    }

    /// <summary>
    /// Groups lists of the 产量和报废数, 材料损耗 and 平均产能 row types under one power string.
    /// </summary>
    public class XYShifDataModel
    {
        public string power { get; set; }
        public List<产量和报废数> productall { get; set; }
        public List<材料损耗> materialloss { get; set; }
        public List<平均产能> product_avg { get; set; }
    }

    public class 产量和报废数
    {
        /// <summary>
        /// count and s_bar are strings, so totals need parsing before they can be summed.
        /// </summary>
        public string count { get; set; }
        public string s_bar { get; set; }
        public string power { get; set; }
    }

    public class 材料损耗
    {
        /// <summary>
        /// inputQianty and fragmentRate are strings, while the loss figures and laminatedcapacity
        /// are doubles.
        /// </summary>
        public string inputQianty { get; set; }
        public double materialLoss { get; set; }
        public double foldLoss { get; set; }
        public string fragmentRate { get; set; }
        public double stringloss { get; set; }
        public double laminatedcapacity { get; set; }
    }

    public class 平均产能
    {
        /// <summary>
        /// Every field is a string, including yield, people and hours, so arithmetic on them needs
        /// parsing first.
        /// </summary>
        public string site { get; set; }
        public string yield { get; set; }
        public string people { get; set; }
        public string hours { get; set; }
        public string process_code { get; set; }
    }

    /// <summary>
    ///  箱号详情结果集
    /// </summary>
    public class getpackallinfomodel
    {
        /// <summary>
        /// 托盘号
        /// </summary>
        public string pallets { get; set; }
    }

    /// <summary>
    /// Holds a single serial_nbr with its station and its date, shift and hour as separate strings;
    /// LdataModel and TJmoldModel have no serial field and carry counts instead.
    /// </summary>
    public class LmoleculeModel
    {
        /// <summary>
        /// 时间划分 一天中的哪个小时
        /// </summary>
        public string shifttime { get; set; }

        /// <summary>
        /// 产品条码
        /// </summary>
        public string serial_nbr { get; set; }

        /// <summary>
        /// 过站日期
        /// </summary>
        public string wks_visit_date { get; set; }

        /// <summary>
        /// 过站时间
        /// </summary>
        public string shift { get; set; }

        /// <summary>
        /// 工位
        /// </summary>
        public string wks_id { get; set; }
    }

    /// <summary>
    /// LdataModel and TJmoldModel declare the same six properties with the same types, so values
    /// can be copied field by field between them.
    /// </summary>
    public class LdataModel
    {
        /// <summary>
        /// 小时
        /// </summary>
        public string shifttime { get; set; }

        /// <summary>
        /// 哪个班次
        /// </summary>
        public string shift { get; set; }

        /// <summary>
        /// 个数
        /// </summary>
        public int molcount { get; set; }

        /// <summary>
        /// 去重后的个数
        /// </summary>
        public int dencount { get; set; }

        /// <summary>
        /// 工位
        /// </summary>
        public string wks_id { get; set; }

        /// <summary>
        /// 工位名称
        /// </summary>
        public string descriptions { get; set; }
    }

    /// <summary>
    /// Same shape as LdataModel; molcount and dencount are ints, so counts above int.MaxValue do
    /// not fit.
    /// </summary>
    public class TJmoldModel
    {
        /// <summary>
        /// 小时
        /// </summary>
        public string shifttime { get; set; }

        /// <summary>
        /// 哪个班次
        /// </summary>
        public string shift { get; set; }

        /// <summary>
        /// 个数
        /// </summary>
        public int molcount { get; set; }

        /// <summary>
        /// 去重后个数
        /// </summary>
        public int dencount { get; set; }

        /// <summary>
        /// 工位
        /// </summary>
        public string wks_id { get; set; }

        /// <summary>
        /// 工位名称
        /// </summary>
        public string descriptions { get; set; }
    }
}
