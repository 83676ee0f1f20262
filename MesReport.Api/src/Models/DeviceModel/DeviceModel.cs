using System;using System.Collections.Generic;using System.Linq;using System.Web;
namespace Warehouse.Models.DeviceModel{//查询合格率参数
/// <summary>
/// Filter for the pass-rate query. BeginTime and EndTime travel as strings, so the date format is
/// whatever the caller sends; nothing here parses or checks it.
/// </summary>
public class SearchConformityRateModel{public string ScheduleNbr { get; set; }public int ShiftType { get; set; }public string BeginTime { get; set; }public string EndTime { get; set; }public string AreaCode { get; set; }}//层压机报表返回参数
/// <summary>
/// One row per laminator code; rate is a decimal next to the integer total and status counts.
/// </summary>
public class LaminatorReportResultModel{public string code { get; set; }public int status { get; set; }public int total { get; set; }public decimal rate { get; set; }}//层压机查询参数
/// <summary>
/// WksIdList may be null or empty; these types do not guard either case.
/// </summary>
public class SearchLaminatorReportModel{public string BeginTime { get; set; }public string EndTime { get; set; }public string[] WksIdList { get; set; }}//获取层压机选项参数
public class GetLaminatorOptionModel{public string AreaCode { get; set; }public string ProcessCode { get; set; }}//获取Group参数
/// <summary>
/// TableName is a plain string chosen by the caller, and LineIdList is a list of line ids while the
/// other welder models carry WksIdList.
/// </summary>
public class GetWelderGroupByWksIdModel{/// <summary>
/// 区域名称
/// </summary>
public string Area { get; set; }/// <summary>
/// 焊接机列表
/// </summary>
public string[] LineIdList { get; set; }/// <summary>
/// 起始时间
/// </summary>
public string BeginTime { get; set; }/// <summary>
/// 终止时间
/// </summary>
public string EndTime { get; set; }/// <summary>
/// 班次
/// </summary>
public string Shift { get; set; }/// <summary>
/// 表名
/// </summary>
public string TableName { get; set; }}/// <summary>
/// 根据时间段查询所需参数
/// </summary>
public class GetWelderGroupByPeriodModel{/// <summary>
/// 串焊机列表
/// </summary>
public string[] WksIdList { get; set; }/// <summary>
/// 时间
/// </summary>
public string Datetime { get; set; }/// <summary>
/// 时段
/// </summary>
public string Shift { get; set; }/// <summary>
/// 表名
/// </summary>
public string TableName { get; set; }}/// <summary>
/// 根据日期查询所需参数
/// </summary>
public class GetWelderGroupByDateModel{/// <summary>
/// 串焊机列表
/// </summary>
public string[] WksIdList { get; set; }/// <summary>
/// 表名
/// </summary>
public string TableName { get; set; }}/// <summary>
/// 根据工作站查询所需参数
/// </summary>
public class GetWelderStationModel{/// <summary>
/// 表名
/// </summary>
public string TableName { get; set; }}/// <summary>
/// 报警查询参数
/// </summary>
public class AlarmRequestModel{public string AreaCode { get; set; }public string ProcessCode { get; set; }public string WksId { get; set; }public string BeginTime { get; set; }public string EndTime { get; set; }}}
