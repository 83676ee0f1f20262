using Apewer;
using System;
using System.Collections.Generic;

namespace One.MesReport.Web
{
    // 2021918  成品下线二次修改
    public class DemotionNewModel2
    {

        /// <summary>
        /// Demotion filter. Unlike DemotionModel, WorkOrder, Grade, DefectGroup and DefectType here
        /// are lists, so several values can be passed at once.
        /// </summary>
        public string AreaCode { get; set; }
        public string LineId { get; set; }
        /// <summary>
        /// Null when the request omits the field. A reader must check for null before enumerating.
        /// </summary>
        public List<string> WorkOrder { get; set; }
        public string OrderNbr { get; set; }
        public string PartNbr { get; set; }
        /// <summary>
        /// This is a single string even though the name says list. Any splitting into several
        /// serial numbers happens outside this type.
        /// </summary>
        public string SerialNbrList { get; set; }
        /// <summary>
        /// Also a single string despite the name. Any splitting happens outside this type.
        /// </summary>
        public string PalletNbrList { get; set; }
        public List<string> Grade { get; set; }
        /// <summary>
        /// Times are carried as strings. No format or ordering between BeginTime and EndTime is
        /// enforced here.
        /// </summary>
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string WorkTime { get; set; }
        public string ShiftType { get; set; }
        /// <summary>
        /// DefectGroup and DefectType are independent lists. Nothing here ties a type entry to a
        /// group entry.
        /// </summary>
        public List<string> DefectGroup { get; set; }
        public List<string> DefectType { get; set; }
    }
    #region EL分选
    /// <summary>
    ///  2020723_新批量查询_初判 
    /// </summary>
    public class FirstDefectZRModel
    {
        /// <summary>
        /// Batch query filter for the initial judgement. woList and proList are null, not empty,
        /// when the caller omits them.
        /// </summary>
        public string areaCode { get; set; }
        public List<string> woList { get; set; }
        public List<string> proList { get; set; }
        public string wksid { get; set; }
        /// <summary>
        /// begtime and endtime are plain strings. Nothing here checks their format or that begtime
        /// comes before endtime.
        /// </summary>
        public string begtime { get; set; }
        public string endtime { get; set; }
        public string serialNbr { get; set; }
        public string finalgrade { get; set; }
        public string palletNbr { get; set; }
    }

    /// <summary>
    /// One result row per serial. The base fields have no initializer and stay null unless filled.
    /// The station blocks further down (QEL, MEL, N40, HEL, BH, FX) default to the empty string, so
    /// an unfilled block is sent as "" rather than null.
    /// </summary>
    public class FirstDefectZRResponse
    {
        /// <summary>
        ///  批量查询_初判_EL_M10视频数据  池字段
        /// </summary>
        public string               ord_code { get; set; }
        /// <summary>
        /// wo_code and ord_code are both order identifiers. In RepairDetailList they are labelled
        /// the other way round from their names, so check which one a caller expects before
        /// swapping them.
        /// </summary>
        public string               wo_code { get; set; }
        public string               serial_nbr { get; set; }
        public string               serial_power { get; set; }
        public string               serial_current { get; set; }
        public string               serial_exterior { get; set; }
        public string               serial_el { get; set; }
        public string               serial_final { get; set; }
        public string               m10_lucid { get; set; }
        public string               m10_wks_id { get; set; }
        public string               iv_wks_id { get; set; }
        public string               iv_lucid { get; set; }
        /// <summary>
        /// The IV values are strings, not numbers. Sorting or summing them needs an explicit parse,
        /// and a null or empty value must be handled.
        /// </summary>
        public string               iv_pmax { get; set; }
        public string               iv_voc { get; set; }
        public string               iv_isc { get; set; }
        public string               iv_vpm { get; set; }
        public string               iv_ipm { get; set; }
        public string               iv_ff { get; set; }
        public string               iv_rs { get; set; }
        public string               iv_rsh { get; set; }
        public string               iv_eff { get; set; }
        public string               iv_tmod { get; set; }
        public string               n30_lucid { get; set; }
        public string               n30_wks_id { get; set; }
        public string               n30_layers { get; set; }
        public string               n30_position { get; set; }
        /// <summary>
        /// Defaults to "" so the field is never null in the output, even when no remark was set.
        /// </summary>
        public string               batchremark { get; set; } = "";

        /// <summary>
        /// 批量查询_初判_model的EL      系查询的字段
        /// </summary>
        public string               QEL_def_group { get; set; } = "";  
        /// <summary>
        /// Every field in each station block starts as "". A consumer cannot tell "no record for
        /// this station" from "record with an empty value" just by looking at this row.
        /// </summary>
        public string               QEL_def_type { get; set; } = "";
        public string               QEL_psn { get; set; } = "";
        public string               QEL_wks { get; set; } = "";
        public string               QEL_lucid { get; set; } = "";
        public string               QEL_opername { get; set; } = "";
        public string               QEL_remark { get; set; } = "";
        /// <summary>
        /// 批量查询_初判_model的MEL 
        /// </summary>
        public string               MEL_def_group { get; set; } = "";
        /// <summary>
        /// Same layout as the QEL block. The prefix is the only thing that tells the stations
        /// apart, so a renamed prefix changes the JSON keys callers read.
        /// </summary>
        public string               MEL_def_type { get; set; } = "";
        public string               MEL_psn { get; set; } = "";
        public string               MEL_wks { get; set; } = "";
        public string               MEL_lucid { get; set; } = "";
        public string               MEL_opername { get; set; } = "";
        public string               MEL_remark { get; set; } = "";
        /// <summary>
        /// 批量查询_初判_model的N40
        /// </summary>
        public string               N40_def_group { get; set; } = "";
        /// <summary>
        /// Same layout as the QEL and MEL blocks, with the N40 prefix.
        /// </summary>
        public string               N40_def_type { get; set; } = "";
        public string               N40_psn { get; set; } = "";
        public string               N40_wks { get; set; } = "";
        public string               N40_lucid { get; set; } = "";
        public string               N40_opername { get; set; } = "";
        public string               N40_remark { get; set; } = "";
        /// <summary>
        /// 批量查询_初判_model的HEL 
        /// </summary>
        public string               HEL_def_group { get; set; } = "";
        /// <summary>
        /// Same layout again, with the HEL prefix.
        /// </summary>
        public string               HEL_def_type { get; set; } = "";
        public string               HEL_psn { get; set; } = "";
        public string               HEL_wks { get; set; } = "";
        public string               HEL_lucid { get; set; } = "";
        public string               HEL_opername { get; set; } = "";
        public string               HEL_remark { get; set; } = "";
        /// <summary>
        /// 批量查询_初判_model的BH
        /// </summary>
        public string               BH_def_group { get; set; } = "";
        /// <summary>
        /// Same layout again, with the BH prefix.
        /// </summary>
        public string               BH_def_type { get; set; } = "";
        public string               BH_psn { get; set; } = "";
        public string               BH_wks { get; set; } = "";
        public string               BH_lucid { get; set; } = "";
        public string               BH_opername { get; set; } = "";
        public string               BH_remark { get; set; } = "";
        /// <summary>
        /// 批量查询_初判_model的FX
        /// </summary>
        public string               cfxoperator { get; set; } = "";
        /// <summary>
        /// The operator and time pairs are kept as strings that default to "". An empty time is not
        /// a null time, so parse them with care.
        /// </summary>
        public string               dfxoperator { get; set; } = "";
        public string               cfxtime { get; set; } = "";
        public string               dfxtime { get; set; } = "";
    }

    /// <summary>
    /// Flat database row. Unlike the response, it carries a single def_* defect set plus
    /// process_code and stamp, so one serial can appear in several rows, one per process or defect.
    /// </summary>
    public class FirstDefectZRDbModel
    {
        /// <summary>
        ///  批量查询_初判_EL_M10视频数据  池字段
        /// </summary>
        public string               serial_nbr { get; set; }
        /// <summary>
        /// stamp is a long with no default, so it is 0 when the source has no value.
        /// </summary>
        public long                 stamp { get; set; }
        public string               process_code { get; set; }
        public string               ord_code { get; set; }
        public string               wo_code { get; set; }
        public string               serial_power { get; set; }
        public string               serial_current { get; set; }
        public string               serial_exterior { get; set; }
        public string               serial_el { get; set; }
        public string               serial_final { get; set; }
        public string               m10_lucid { get; set; }
        public string               m10_wks_id { get; set; }
        public string               iv_wks_id { get; set; }
        public string               iv_lucid { get; set; }
        public string               iv_pmax { get; set; }
        public string               iv_voc { get; set; }
        public string               iv_isc { get; set; }
        public string               iv_vpm { get; set; }
        public string               iv_ipm { get; set; }
        public string               iv_ff { get; set; }
        public string               iv_rs { get; set; }
        public string               iv_rsh { get; set; }
        public string               iv_eff { get; set; }
        public string               iv_tmod { get; set; }
        public string               n30_lucid { get; set; }
        public string               n30_wks_id { get; set; }
        public string               n30_layers { get; set; }
        public string               n30_position { get; set; }
        /// <summary>
        /// Only one generic defect block per row. Which station it belongs to has to be taken from
        /// process_code or def_wks_desc.
        /// </summary>
        public string               def_group_desc { get; set; }        // 缺陷大类
        public string               def_type_desc { get; set; }         // 缺陷小类
        public string               def_position { get; set; }          // 缺陷位置
        public string               def_wks_desc { get; set; }          // 工站
        public string               def_lucid { get; set; }             // 缺陷人
        public string               def_nickname { get; set; }          // 检9 错线线序
        public string               def_remark { get; set; }            // 备注
        /// <summary>
        /// Only these trailing fields default to "". The other string fields stay null when the
        /// source has no value.
        /// </summary>
        public string               batchremark { get; set; } = "";
        public string cfxoperator { get; set; } = "";
        public string dfxoperator { get; set; } = "";
        public string cfxtime { get; set; } = "";
        public string dfxtime { get; set; } = "";
    }
    #endregion

    #region 检九
    /// <summary>
    /// Detail row. Most fields are nullable strings, but positionqty is an int and reads 0 when
    /// absent, so 0 cannot be told apart from "not set".
    /// </summary>
    public class DefaultDetailResponse
    {
        /// <summary>
        /// 通用 相关     (人序电值缺陷成绩)
        /// </summary>
        public string                classShift        { get; set; }    //班次
        /// <summary>
        /// All time values in this class (create_date, hjtime, dctime, cytime, zktime, fxtime) are
        /// strings, so comparing them with each other is string-based unless they are parsed first.
        /// </summary>
        public string                workOrder         { get; set; }    //工单
        public string                serialNbr         { get; set; }    //组件序列号
        public string                defectGroup       { get; set; }    //缺陷大类
        public string                defectType        { get; set; }    //缺陷小类
        public string                defectPosition    { get; set; }    //缺陷位置
        public string                defectRemark      { get; set; }    //备注
        /// <summary>
        /// The grade is text, not an enum, so any value the source supplies passes through
        /// unchanged.
        /// </summary>
        public string                final_grade       { get; set; }    //成绩
        public string                product_code      {get;set;}

        /// <summary>
        /// 通用查询 衡器-  (电池基础信息  )
        /// </summary>
        public string                create_date       { get; set; }    // create_date
        public string                wksDesc           { get; set; }    // 工站名称
        public string                line              { get; set; }    // 线别
        public string                processName       { get; set; }    // 工序名称
        public string                serial_status     { get; set; }    // 产品状态

        /// <summary>
        ///  通用查询衡器_缺陷分选接口_comm 
        /// </summary>
        public string                hjwks             { get; set; }    // 电池基础信息-衡器信息日期
        public string                hjtime            { get; set; }    // 衡器时间
        public string                hjname            { get; set; }    // 衡器操作人

        /// <summary>
        ///  通用查数传_成绩记录表通用接口 cjid
        ///  通用查询数传_插入_电池基础信息
        /// </summary>
        public string                dcwks             { get; set; }    // 电池基础信息-数传工站ID- 选值
        public string                dctime            { get; set; }    // 数传时间
        public string                qelbad            { get; set; }    // qel不良描述
        public string                qelBadPosition    { get; set; }    // qel不良位置
        public string                dcname            { get; set; }    // 数传操作人  改为数传操作人无备注

        /// <summary>
        ///  通用查询_插入_电池基础信息
        /// </summary>
        public string                cywks             { get; set; }    // 电池基础信息-抽样工站ID- 选值
        /// <summary>
        /// The existing note says a null cytime and a filled cytime select different join paths.
        /// Keep null here distinct from "".
        /// </summary>
        public string                cytime            { get; set; }    // 抽样时间- 判断 [若为NULL则连接数传采集 若有值则连接衡器采集)
        public string                cyname            { get; set; }    // 抽样操作人

        /// <summary>
        ///  通用查询_插入_电池基础信息-BH不良来源 选值
        /// </summary>
        public string                position          { get; set; }    // BH不良来源位置

        /// <summary>
        /// 通用查询框 shiftid
        /// </summary>
        public string                zkwks             { get; set; }    // 电池基础信息-EL工站ID- 选值
        public string                zktime            { get; set; }    // EL工站时间
        public string                zkname            { get; set; }    // EL工站名称  
        public string                hjdesc            { get; set; }    // 电池基础信息-衡器描述
        public string                dcdesc            { get; set; }    // 数传描述
        public string                zkdesc            { get; set; }    // EL描述

        /// <summary>
        ///  数据传输_成绩记录表通用接口
        /// </summary>
        public int                   positionqty       { get; set; }    // 位置

        /// <summary>
        ///  通用查询_EL分选缺陷查询
        /// </summary>
        public string                fxtime            { get; set; }    // el分选
        public string                fxname            { get; set; }    // el人员
    }
    #endregion

    #region 成品下线 含等级下降
    /// <summary>
    /// 成品下线 含等级下降_查询条件
    /// </summary>
    public class DemotionModel
    {
        /// <summary>
        /// Older demotion filter. WorkOrder and Grade are single strings here, while
        /// DemotionNewModel2 takes lists for them.
        /// </summary>
        public string AreaCode { get; set; }
        public string LineId { get; set; }
        public string WorkOrder { get; set; }
        public string OrderNbr { get; set; }
        /// <summary>
        /// A single string. Any list handling happens outside this type.
        /// </summary>
        public string SerialNbrList { get; set; }
        public string Grade { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string WorkTime { get; set; }
        public string PartNbr { get; set; }
    }
    #endregion

    #region 产能产量 新
    /// <summary>
    /// 产能分析 产能曲线 //产能调整 //获取最近目标产能
    /// </summary>
    public class ProductionCapacityModel
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 班次 1 2
        /// </summary>
        public string ShiftType { get; set; }
        /// <summary>
        /// 工序 12 13
        /// </summary>
        public string ProcessCode { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 目标产能
        /// </summary>
        public int TargetNum { get; set; }
    }

    /// <summary>
    /// 新 产能分析 产能曲线 //产能调整 //获取最近目标产能
    /// </summary>
    public class NewProductionCapacityModel
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 班次 1 2
        /// </summary>
        public string LineId { get; set; }
        /// <summary>
        /// 工序 12 13
        /// </summary>
        public string ProcessCode { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 目标产能
        /// </summary>
        public int TargetNum { get; set; }
    }


    /// <summary>
    /// 产能分析 设置目标产能
    /// </summary>
    public class SetTargetCapacityModel
    {
        /// <summary>
        /// 班次
        /// </summary>
        public string LineId { get; set; }
        /// <summary>
        /// 目标产能
        /// </summary>
        public int Target { get; set; }
    }

    #endregion

    #region 碎片 新
    /// <summary>
    /// 碎片分析 新增碎片数据
    /// </summary>
    public class AddFragmentModel
    {
        /// <summary>
        /// 统计日期
        /// </summary>
        public string StatisticsDate { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public string AreaCode { get; set; }

        /// <summary>
        /// 班次类型 d/n
        /// </summary>
        public string LineId { get; set; }

        /// <summary>
        /// 班次类型 1/2
        /// </summary>
        public int ShiftType { get; set; }

        /// <summary>
        /// 物料碎片
        /// </summary>
        public int MaterialLoss { get; set; }

        /// <summary>
        /// 机台碎片
        /// </summary>
        public int MachineLoss { get; set; }

        /// <summary>
        /// 串焊碎片
        /// </summary>
        public int StringLoss { get; set; }

        /// <summary>
        /// 叠前产出(片)
        /// </summary>
        public int LaminatedCapacity { get; set; }

        /// <summary>
        /// 电池成本(片)
        /// </summary>
        public int CellCost { get; set; }

        /// <summary>
        /// 折叠碎片
        /// </summary>
        public int FoldLoss { get; set; }

        /// <summary>
        /// 碎片率
        /// </summary>
        public decimal FragmentRate { get; set; }

        /// <summary>
        /// 目标碎片率
        /// </summary>
        public decimal TargetRate { get; set; }

        /// <summary>
        /// 物料入格数(格)
        /// </summary>
        public int PickingQuantity { get; set; }

        /// <summary>
        /// 电池投入数(片)
        /// </summary>
        public int InputQuantity { get; set; }

        /// <summary>
        /// 组件合格率
        /// </summary>
        public decimal Yield { get; set; }

        /// <summary>
        /// 人为碎片
        /// </summary>
        public int ArtificialLoss { get; set; }
    }

    /// <summary>
    /// 碎片分析 删除碎片信息
    /// </summary>
    public class DeleteFragmentModel
    {
        /// <summary>
        /// Id 集合
        /// </summary>
        public int[] Ids { get; set; }
    }


    /// <summary>
    /// 碎片分析_查询条件
    /// </summary>
    public class FragmentModel
    {
        /// <summary>
        /// 区间
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 班次
        /// </summary>
        public string ShiftType { get; set; }
        /// <summary>
        /// 线别
        /// </summary>

        public string LineId { get; set; }
        /// <summary>
        /// 起始时间
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
    }
    #endregion

    #region QC缺陷记录及分析
    /// <summary>
    /// QC缺陷记录及分析_查询条件
    /// </summary>
    public class QualityRecordModel
    {

        /// <summary>
        /// 起始时间
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 销售单号
        /// </summary>
        public string SaleOrder { get; set; }
        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 班次类型 a d
        /// </summary>
        public string ShiftType { get; set; }

        //缺陷类型
        public string Type { get; set; }
    }

    /// <summary>
    /// 图片上传及走势分析图_查询条件
    /// </summary>
    public class PictureUploadRecordModel
    {

        /// <summary>
        /// 起始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 组件号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string SerialNum { get; set; }
        /// <summary>
        /// 托盘号
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string PalletNum { get; set; }
        /// <summary>
        /// 工站ID
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Wksid { get; set; }
        /// <summary>
        /// 成绩
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string GradeType { get; set; }
    }
    #endregion

    #region 出货水位图
    /// <summary>
    /// 出货水位图 查询
    /// </summary>
    public class ShipmentWaterModel
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string workOrder { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// 柜号
        /// </summary>
        public string ContainerNo { get; set; }

        /// <summary>
        /// 工单
        /// </summary>
        public string AsDeliveries { get; set; }
    }
    #endregion

    #region 外观 新
    /// <summary>
    /// 外观 QC外观缺陷统计 接口传参类
    /// </summary>
    public class QCDefectModel
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 班次 判断 damapaip2 then danap1
        /// </summary>
        public string LineId { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 缺陷类型 判断 大类/小类
        /// </summary>
        public string DefectType { get; set; }

    }

    /// <summary>
    /// 外观 QC合格率走势图 接口传参类
    /// </summary>
    public class QCQualifiedPassModel
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 年
        /// </summary>
        public string Year { get; set; }
        /// <summary>
        /// 月
        /// </summary>
        public string Month { get; set; }
        /// <summary>
        /// 班次类型 判断DN
        /// </summary>
        public string LineId { get; set; }
        /// <summary>
        /// 起始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
    }
    #endregion

    #region 三大报表 新
    #region 电致缺陷检出 不良位置统计 新
    /// <summary>
    /// 电致缺陷检出 不良位置统计
    /// </summary>
    public class YieldRateLineModel
    {
        /// <summary>
        /// 工站ID
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Station { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }
        /// <summary>
        /// 起始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 线别
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string LineId { get; set; }
    }
    #endregion

    #region 产能分析报表 新

    /// <summary>
    /// 产能分析报表 电池串焊情况（段时间产能入格个数）含班长备注 新
    /// </summary>
    public class LineWeldingRequestModel
    {
        /// <summary>
        /// 产能分析报表 电池串焊情况（段时间产能入格个数） 起始时间
        /// </summary>
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 产能分析报表 电池串焊情况（段时间产能入格个数） 结束时间
        /// </summary>
        public string TestTimeEnd { get; set; }
    }

    /// <summary>
    /// 产能分析报表 串焊投入数
    /// </summary>
    public class InstantCapacityModel
    {
        /// <summary>
        /// 工站ID
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Station { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }
        /// <summary>
        /// 起始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 线别
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string LineId { get; set; }
    }

    /// <summary>
    /// 产能分析报表 段时间 线别 工序 明细 入格数目
    /// </summary>
    public class PeriodCapacityAnalysisLineModel
    {
        /// <summary>
        /// 区域
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }
        /// <summary>
        /// 线别
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string LineId { get; set; }
        /// <summary>
        /// 工序
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Station { get; set; }
        /// <summary>
        /// 起始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
    }
    #endregion

    #region 电致缺陷记录报表 报表3 新
    /// <summary>
    /// 电致缺陷记录报表 报表3
    /// </summary>
    public class SerialELDefectRecodeModel
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 班次 判断 damapaip2 then danap1
        /// </summary>
        public string LineId { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 班次
        /// </summary>
        public string ShiftType { get; set; }
    }

    /// <summary>
    /// 站点缺陷记录报表
    /// </summary>
    public class StationDefectModel
    {
        /// <summary>
        /// 区域
        /// </summary>
        public string AreaCode { get; set; }
        /// <summary>
        /// 班次 判断 damapaip2 then danap1
        /// </summary>
        public string LineId { get; set; }

        /// <summary>
        /// 起始日期
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 缺陷类别
        /// </summary>
        public string DefectType { get; set; }

    }
    #endregion

    #region 产能分析报表 不良位置统计 新
    /// <summary>
    /// 产能分析报表 不良位置统计
    /// </summary>
    public class ELStationDataAnalystNew
    {
        /// <summary>
        /// 区域
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string WorkShop { get; set; }
        /// <summary>
        /// 线别
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Line { get; set; }
        /// <summary>
        /// 起始时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeBegin { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string TestTimeEnd { get; set; }
        /// <summary>
        /// 工站
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Station { get; set; }
        /// <summary>
        /// 报表二查询条件 等级
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Grade { get; set; }
    }
    #endregion

    #region 产能分析 报表新增 每日数据
    /// <summary>
    /// ZR产能分析报表 每日数据
    /// </summary>
    public class ZRShiftDailyProductModel
    {
        /// <summary>日期</summary>
        public string date { get; set; }
        /// <summary>工单号（可多选）</summary>
        public List<string> WorkOrder { get; set; }
        /// <summary>班次（为空查全部）</summary>
        public string shiftid { get; set; }
        /// <summary>线ID（为空查全部）</summary>
        public string lineid { get; set; }
    }

    /// <summary>
    /// ZR每日数据（电池下线统计表-报表二）
    /// </summary>
    public class ZRShiftDailyProductInfo
    {
        /// <summary>
        /// Date, Shift and Line are the display forms. ShiftId and LineId are kept alongside them
        /// for identification.
        /// </summary>
        public string Date { get; set; }
        public string WorkOrder { get; set; }
        public string Shift { get; set; }
        public string ShiftId { get; set; }
        public string Line { get; set; }
        public string LineId { get; set; }
        /// <summary>
        /// 计划产出数
        /// </summary>
        public int PlanQty { get; set; }
        /// <summary>
        /// 完成数量
        /// </summary>
        public int Complete { get; set; }
        /// <summary>
        /// 完成率
        /// </summary>
        public string CompleteRate { get; set; }
        /// <summary>
        /// 上班人数
        /// </summary>
        public int ShiftWorkerCount { get; set; }
        /// <summary>
        /// 在岗人数
        /// </summary>
        public int OnWorkerCount { get; set; }
        /// <summary>
        /// 缺勤备注
        /// </summary>
        public string QueqinRemark { get; set; }
        /// <summary>
        /// 原材料数量
        /// </summary>
        public int Yuansun { get; set; }
        /// <summary>
        /// 原材料比率
        /// </summary>
        public int YuansunRate { get; set; }
        /// <summary>
        /// 工艺损材料数量
        /// </summary>
        public int Gongsun { get; set; }
        /// <summary>
        /// 工艺损材料比率
        /// </summary>
        public int GongsunRate { get; set; }
        /// <summary>
        /// 划片碎片
        /// </summary>
        public int Huapian { get; set; }
        /// <summary>
        /// 串焊碎片
        /// </summary>
        public int Chuanhan { get; set; }
        /// <summary>
        /// 叠焊碎片
        /// </summary>
        public int Diehan { get; set; }
        /// <summary>
        /// 拉力实验碎片
        /// </summary>
        public int Lalishiyan { get; set; }
        /// <summary>
        /// 人为碎片
        /// </summary>
        public int Renwei { get; set; }
        /// <summary>
        /// P级电池1
        /// </summary>
        public int LowLevel1 { get; set; }
        /// <summary>
        /// P级电池2
        /// </summary>
        public int LowLevel2 { get; set; }
        /// <summary>
        /// P级电池3
        /// </summary>
        public int LowLevel3 { get; set; }
        /// <summary>
        /// 直通率
        /// </summary>
        public string FPY { get; set; }
        /// <summary>
        /// 大分选超出
        /// </summary>
        public int DFXCQty { get; set; }
        /// <summary>
        /// 电测板测无效
        /// </summary>
        public int DPBCQty { get; set; }
        /// <summary>
        /// 测试主台子板测无效
        /// </summary>
        public int CXZZQty { get; set; }
        /// <summary>
        /// 包装主台子板测无效
        /// </summary>
        public int BZZZQty { get; set; }
        /// <summary>
        /// 划片主台子板测无效
        /// </summary>
        public int HTZZQty { get; set; }

        /// <summary>
        /// 上一天A率
        /// </summary>
        public string LastDayARate { get; set; }

        /// <summary>
        /// Null unless it is filled in. Serializing a row that was never filled gives null, not [].
        /// </summary>
        public List<ProcessPassdata> passlist { get; set; }

        /// <summary>
        /// Null unless it is filled in, the same as passlist.
        /// </summary>
        public List<Defectsdata> deflist { get; set; }
    }

    /// <summary>
    /// Pass figures for one process. NGRate is a preformatted string, so it is not recomputed from
    /// ProQty and NGQty here and may not match them.
    /// </summary>
    public class ProcessPassdata
    {
        public string ProcessCode { get; set; }
        /// <summary>
        /// ProQty and NGQty are ints with a default of 0, so a rate built from them must guard
        /// against ProQty being 0.
        /// </summary>
        public int ProQty { get; set; }
        public int NGQty { get; set; }
        public string NGRate { get; set; }
    }

    /// <summary>
    /// One defect count line. Qty is a string, so summing needs parsing and a null or empty Qty
    /// must be handled.
    /// </summary>
    public class Defectsdata
    {
        public string DefectGroupName { get; set; }
        public string DefectTypeName { get; set; }
        public string Qty { get; set; }
    }

    /// <summary>
    /// ZR产能分析报表 每日明细
    /// </summary>
    public class ZRShiftDailyProductDeatilModel
    {
        /// <summary>日期</summary>
        public string date { get; set; }
        /// <summary>工单号</summary>
        public string workorder { get; set; }
        /// <summary>班次（为空查全部）</summary>
        public string shiftid { get; set; }
        /// <summary>线ID（为空查全部）</summary>
        public string lineid { get; set; }
        /// <summary>规格（可多选）</summary>
        public string grade { get; set; }
    }

    /// <summary>
    /// Line信息
    /// </summary>
    public class Linedata
    {
        /// <summary>
        /// LineName is the display text and lineid is the key. Their casing differs, so the JSON
        /// keys differ in the same way.
        /// </summary>
        public string    LineName              {get;set;}
        public string    lineid                {get;set;}
    }
    #endregion

    #region 站点产能报表 新
    /// <summary>
    /// 站点产能报表-产能曲线
    /// </summary>
    public class SiteCapacityModel
    {
        /// <summary>
        /// 车间
        /// </summary>
        public string WorkShop { get; set; }

        /// <summary>
        /// 线别
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// 工序
        /// </summary>
        public string Process { get; set; }

        /// <summary>
        /// 工位
        /// </summary>
        public string WorkStation { get; set; }

        /// <summary>
        /// 开始范围
        /// </summary>
        public string StartValue { get; set; }

        /// <summary>
        /// 结束范围
        /// </summary>
        public string EndValue { get; set; }
        /// <summary>
        /// 工序代码
        /// </summary>
        public string ProcessCode { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
    }

    /// <summary>
    /// 生产进度跟踪报表 电池产出及维修率监控
    /// </summary>
    public class RepairDetailModel
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public string BeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 销售单号
        /// </summary>
        public string SaleOrder { get; set; }
        /// <summary>
        /// 工单号
        /// </summary>
        public string WorkOrder { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string Serials { get; set; }
    }

    /// <summary>
    /// 生产进度跟踪报表 - 查询返回
    /// </summary>
    public class RepairDetailList
    {
        /// <summary>
        /// 组件号
        /// </summary>
        public string serial_nbr { get; set; }
        /// <summary>
        /// 销售单号
        /// </summary>
        public string wo_code { get; set; }
        /// <summary>
        /// 工单号
        /// </summary>
        public string ord_code { get; set; }
        /// <summary>
        /// 电致员工号
        /// </summary>
        public string mel_def_nickname { get; set; }

        /// <summary>
        /// 大类
        /// </summary>
        public string mel_def_type_desc { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        public string mel_def_position { get; set; }

        /// <summary>
        /// 工站
        /// </summary>
        public string mel_def_wks_desc { get; set; }

        /// <summary>
        /// 维修人
        /// </summary>
        public string mel_qc_menders { get; set; }

        /// <summary>
        /// 维修次数
        /// </summary>
        public Int64 mel_qc_change_numer { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public string mel_qc_create { get; set; }

        /// <summary>
        /// 线别
        /// </summary>
        public string mel_def_lucid { get; set; }


        /// <summary>
        /// 目检9员工号
        /// </summary>
        public string ms_def_nickname { get; set; }

        /// <summary>
        /// 大类
        /// </summary>
        public string ms_def_type_desc { get; set; }

        /// <summary>
        /// 工站
        /// </summary>
        public string ms_def_wks_desc { get; set; }

        /// <summary>
        /// 维修人
        /// </summary>
        public string ms_qc_menders { get; set; }

        /// <summary>
        /// 维修次数
        /// </summary>
        public Int64 ms_qc_change_numer { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public string ms_qc_create { get; set; }



        /// <summary>
        /// 组件下线员工号  缺陷大类
        /// </summary>
        public string n40_def_group_desc { get; set; }

        /// <summary>
        /// 缺陷小类
        /// </summary>
        public string n40_def_type_desc { get; set; }

        /// <summary>
        /// 缺陷位置
        /// </summary>
        public string n40_def_position { get; set; }

        /// <summary>
        /// 相关异常线序
        /// </summary>
        public string n40_def_lucid { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string n40_def_remark { get; set; }
    }
    #endregion
    #endregion

    #region 生产情况统计
    /// <summary>
    /// 虚拟工序查询接口入参
    /// </summary>
    public class VirtualIdGetRequest
    {
        /// <summary>
        /// Virtual process query input. All members are strings, so SerialIds carries any list as
        /// one string.
        /// </summary>
        public string WorkShop { get; set; }
        public string Online { get; set; }
        public string WorkOrder { get; set; }
        public string SerialIds { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
    }

    /// <summary>
    /// Raw material batch query input. Every filter is an optional string and is null when omitted.
    /// </summary>
    public class BatchofRawMaterialRequest
    {
        public string WorkOrder { get; set; }
        public string TypeOfMaterial { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
    }
    #endregion

    /// <summary>
    /// 维修率统计接口
    /// </summary>
    public class RepairDcRequest
    {
        /// <summary>
        /// Repair rate query input. StartTime and EndTime are strings that are not validated here.
        /// </summary>
        public string Area { get; set; }
        public string Line { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }

    /// <summary>
    /// 维修率统计接口返回值
    /// </summary>
    public class RepairDcResponse
    {
        /// <summary>
        /// Per area and line repair summary. Counts are Double, while every percentage is a
        /// preformatted string.
        /// </summary>
        public string AreaName { get; set; }
        public string LineName { get; set; }
        public Double PassCount { get; set; }
        public Double DefectCount { get; set; }
        /// <summary>
        /// ThroughQty, OnceRepairQty, SecondRepairQty, ThirdRepairQty and MoreRepairQty each pair
        /// with a string percentage. Nothing here ensures that the pair agree.
        /// </summary>
        public Double ThroughQty { get; set; }
        /// <summary>
        /// This is a string, so a consumer gets whatever formatting was applied. For example, 90 of
        /// 100 might arrive as "90%" or as "90.00".
        /// </summary>
        public string ThroughPercent { get; set; }
        public Double OnceRepairQty { get; set; }
        public string OncePercent { get; set; }
        public Double SecondRepairQty { get; set; }
        public string SecondPercent { get; set; }
        public Double ThirdRepairQty { get; set; }
        public string ThirdPercent { get; set; }
        public Double MoreRepairQty { get; set; }
        public string MorePercent { get; set; }
    }

    /// <summary>
    /// 维修率统计返回值
    /// </summary>
    public class RepairDcResponseResult
    {
        /// <summary>
        /// The list has the same name as its element type. Inside this class, the name refers to
        /// the property, so qualify the type where that matters.
        /// </summary>
        public List<RepairDcResponse> RepairDcResponse { get; set; }
        /// <summary>
        /// Typed as List&lt;Object&gt;, so the row shape is not fixed here and is decided entirely
        /// at serialization time.
        /// </summary>
        public List<Object> SerialDetail { get; set; }
    }
}
