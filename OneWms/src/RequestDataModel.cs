using Apewer;
using Apewer.Source;
using One;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    #region 出库对象
    /// <summary>
    /// 生产领用 跨厂调出 数据明细表
    /// </summary>
    [Table(AllProperties = true)]
    public class StockoutCrossFactoryEntry
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 出库单ID
        /// </summary>
        public string EntryId { get; set; }
        /// <summary>
        /// 批次ID
        /// </summary>
        public string BatchId { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNumber { get; set; }
        /// <summary>
        /// 物料ID
        /// </summary>
        public string MaterialId { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string MaterialDesc { get; set; }
        /// <summary>
        /// 物料类型名称
        /// </summary>
        public string MaterialTypeName { get; set; }
        /// <summary>
        /// 父级Id
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// 仓库Id
        /// </summary>
        public string StockId { get; set; }
        /// <summary>
        /// 库位Id
        /// </summary>
        public string StockLocationId { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string StockLocationName { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string StockName { get; set; }
        /// <summary>
        /// 调出物料数量
        /// </summary>
        public double StockOutQty { get => _Number; set => _Number = value.Round(6); }
        /// <summary>
        /// 厂家批次
        /// </summary>
        public string SupplierBatchNumber { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string SupplierName { get; set; }


        /// <summary>
        /// 基本单位
        /// </summary>
        public string cunit { get; set; }
        /// <summary>
        /// 辅助单位
        /// </summary>
        public string castunit { get; set; }
        /// <summary>
        /// 单位ID
        /// </summary>
        public string cunitid { get; set; }
        /// <summary>
        /// 辅助单位ID
        /// </summary>
        public string castunitid { get; set; }
        /// <summary>
        /// 单位换算率
        /// </summary>
        public string vchangerate { get; set; }
        /// <summary>
        /// This is the only backing field for StockOutQty. The setter rounds to six decimals, so
        /// 12.3456789 is stored and read back as 12.345679.
        /// </summary>
        private double _Number;
    }
    /// <summary>
    /// 查询生产领料出库的出库单
    /// </summary>
    [Table(AllProperties = true)]
    public class StockoutSearchModel
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        public string BegDate { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// 出库单号
        /// </summary>
        public string BillNo { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public string BillId { get; set; }
    }
    /// <summary>
    /// 物料出库在PAD端返回的表身
    /// </summary>
    [Table(AllProperties = true)]
    public class MaterialStockOutAddModel
    {
        /// <summary>
        /// 工单号
        /// </summary>
        public string workorder { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string productcode { get; set; }
        /// <summary>
        /// 物料批次
        /// </summary>
        public string batchnumber { get; set; }
        /// <summary>
        /// 物料子批次
        /// </summary>
        public string subbatchnumber { get; set; }
        /// <summary>
        /// 出库数量
        /// </summary>
        public double outqty { get => _Number; set => _Number = value.Round(6); }
        /// <summary>
        /// 辅助数量
        /// </summary>
        public double castoutqty { get => _CastNumber; set => _CastNumber = value.Round(6); }
        /// <summary>
        /// outqty and castoutqty keep separate backing fields and are rounded on their own. Nothing
        /// here derives one from the other through vchangerate, so a caller must keep the two
        /// consistent.
        /// </summary>
        private double _Number;
        /// <summary>
        /// Both quantities are rounded to six decimals when set, for example 2.5000004 becomes 2.5.
        /// A sum of rounded values can differ from the rounded sum in the last place.
        /// </summary>
        private double _CastNumber;
        /// <summary>
        /// 出库类型,1生产领用,2委外领用
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 领出仓库ID
        /// </summary>
        public string stockid { get; set; }
        /// <summary>
        /// 领出仓库名称
        /// </summary>
        public string stockname { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        public string areacode { get; set; }
        /// <summary>
        /// 线边库名称
        /// </summary>
        public string linestockname { get; set; }
        /// <summary>
        /// 线边库ID
        /// </summary>
        public string linestockid { get; set; }
        /// <summary>
        /// 出库时间
        /// </summary>
        public string outtime { get; set; }
    }
    /// <summary>
    /// 物料出库-生产领料单
    /// </summary>
    public class MaterialStockOutModel
    {
        /// <summary>
        /// 工单号
        /// </summary>
        public string WorkOrder { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// 出库明细
        /// </summary>
        public List<StockOutLogInfo> OutLogs { get; set; }
        /// <summary>
        /// 调出类型：生产领料、委外领料
        /// </summary>
        public string OutType { get; set; }
        /// <summary>
        /// 项目
        /// </summary>
        public string Project { get; set; }
        /// <summary>
        /// 出库时间
        /// </summary>
        public string OutTime { get; set; }


        //******************************出库信息为生产领料
        /// <summary>
        /// 领料人
        /// </summary>
        public string pick_user { get; set; }
        /// <summary>
        /// 领料部门
        /// </summary>
        public string pick_department { get; set; }
        /// <summary>
        /// 领料部门二级部门
        /// </summary>
        public string pick_department_two { get; set; }

        /// <summary>
        /// 线边库ID
        /// </summary>
        public string linestockid { get; set; }
        /// <summary>
        /// 线边库名称
        /// </summary>
        public string linestockname { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        public string areacode { get; set; }

        /// <summary>
        /// 车间领料申请单ID
        /// </summary>
        public string product_material_apply { get; set; }
        //******************************出库信息为生产领料
    }
    /// <summary>
    /// 物料出库-生产领料明细
    /// </summary>
    public class StockOutLogInfo
    {
        /// <summary>
        /// 明细ID
        /// </summary>
        public string OutLogId { get; set; }
        /// <summary>
        /// 二供供应商
        /// </summary>
        public string SecondSupplier { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string StockId { get; set; }
    }
    /// <summary>
    /// 更改出库类型
    /// </summary>
    public class StockOutTypeChangeModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 出库单
        /// </summary>
        public string BillNo { get; set; }
        /// <summary>
        /// 调出类型
        /// </summary>
        public string OutType { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string Project { get; set; }
    }
    #endregion

    #region 库位
    /// <summary>
    /// 修改货架类
    /// </summary>
    public class EditRLocationModel
    {
        /// <summary>
        /// 主键ID,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string StockId { get; set; }
        /// <summary>
        /// 库位名称
        /// </summary>
        public string LocationName { get; set; }
        /// <summary>
        /// 是否启用：0否，1是
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 容量
        /// </summary>
        public int FullNumber { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Creator { get; set; }
    }
    /// <summary>
    /// 批量导入货架表类
    /// </summary>
    public class ImportRLocationsRequestModel
    {
        /// <summary>
        /// 所属仓库
        /// </summary>
        public string Stock { get; set; }
        /// <summary>
        /// 库位名称
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// 是否启用：0否，1是
        /// </summary>
        public int IsUse { get; set; }
    }
    #endregion

    /// <summary>
    /// 搜索列表类
    /// </summary>
    public class BasePageSearchModel
    {
        /// <summary>
        /// 页码
        /// </summary>
        public int Page { get; set; } = 1;
        /// <summary>
        /// 条数
        /// </summary>
        public int PageSize { get; set; } = 20;
        /// <summary>
        /// 总数
        /// </summary>
        public int Total { get; set; }
    }

    #region 物料调出
    /// <summary>
    /// 编辑物料批次类
    /// 做OA二开 
    /// </summary>
    [Serializable]
    public class AddRMaterialBatchModel
    {
        /// <summary>
        /// Items in this list carry ReceiveNum and vchangerate as strings, so any parsing or
        /// rounding is left to whoever consumes them.
        /// </summary>
        public List<EditRMaterialBatchDetailModel> DataList { get; set; }
    }
    /// <summary>
    /// This pairs an RmOAInfo header with the same kind of detail rows that AddRMaterialBatchModel
    /// carries.
    /// </summary>
    [Serializable]
    public class addOAInfo
    {
        /// <summary>
        /// RmOAInfo is used as given here.
        /// </summary>
        public RmOAInfo OAData { get; set; }
        /// <summary>
        /// These are the same detail row type as AddRMaterialBatchModel.DataList.
        /// </summary>
        public List<EditRMaterialBatchDetailModel> DataList { get; set; }
    }
    /// <summary>
    /// 编辑物料批次类
    /// </summary>
    [Serializable]
    public class EditRMaterialBatchDetailModel
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 收货单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 物料类型Id
        /// </summary>
        public string MaterialTypeId { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 实际收货数量(数据库orgNum)
        /// </summary>

        public string ReceiveNum { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string SupplierBatchNumber { get; set; }
        /// <summary>
        /// 厂家Id
        /// </summary>
        public string SupplierId { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        public string AgentSupplierId { get; set; }

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string StockId { get; set; }
        /// <summary>
        /// 货架ID
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 收货人Id
        /// </summary>
        public string ReceiveUserId { get; set; }
        /// <summary>
        /// 收货日期(不用了)
        /// </summary>
        public string ReceiveTime { get; set; }
        /// <summary>
        /// 是否需要着重检验(未用)
        /// </summary>
        public bool NeedCheck { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string productionTime { get; set; }
        /// <summary>
        /// 有效期类型
        /// </summary>
        public string timeType { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string validTime { get; set; }
        /// <summary>
        /// 收货类型    101 采购
        /// </summary>

        public string ReceiptType { get; set; }
        /// <summary>
        /// 业务类型    F01 采购入库
        /// </summary>
        public string BusinessType { get; set; }
        /// <summary>
        /// 组织
        /// </summary>
        public string PurchaseOrg { get; set; }

        /// <summary>
        /// 采购到货通知单 表体唯一ID
        /// </summary>
        public string Noticedetailkey { get; set; }
        /// <summary>
        /// 订单流水号
        /// </summary>
        public string document_no { get; set; }
        /// <summary>
        /// 订单行唯一号
        /// </summary>
        public string OAonlynumber { get; set; }
        /// <summary>
        /// 基本ID
        /// </summary>
        public string cunitid { get; set; }
        /// <summary>
        /// 辅助ID
        /// </summary>
        public string castunitid { get; set; }
        /// <summary>
        /// 换算率
        /// </summary>
        public string vchangerate { get; set; }

        /// <summary>
        /// 计划到货数量
        /// </summary>
        public string planArrivalNumber { get; set; }
    }
    /// <summary>
    /// 批次打印
    /// </summary>
    public class PrintBatchResultModel
    {
        /// <summary>
        /// 模板编码
        /// </summary>
        public string TemplateCode { get; set; }
        /// <summary>
        /// 物料批次
        /// </summary>
        public string BatchNo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
    #endregion

    #region 物料保存子批次
    /// <summary>
    /// The sub-batches in the list are saved against the single stock and location given on this
    /// object.
    /// </summary>
    [Serializable]
    public class AddSubBatchModel
    {
        /// <summary>
        /// The Id of the target record.
        /// </summary>
        public string Id { get; set; }
        public string StockId { get; set; }
        public string StockName { get; set; }
        public string LocationId { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// Each entry uses RMaterialSubBatchInfo.
        /// </summary>
        public List<RMaterialSubBatchInfo> SubBatchList { get; set; }
    }
    #endregion

    #region 物料接口对象
    /// <summary>
    /// This is a serializable request that carries a source profile, a stock id, a factory code and
    /// the code rows to process.
    /// </summary>
    [Serializable]
    public class SerilRequest
    {
        /// <summary>
        /// Marks the source system, the same way as profile elsewhere.
        /// </summary>
        public string profile { get; set; }
        /// <summary>
        /// The warehouse id that applies to every row in list.
        /// </summary>
        public string stockId { get; set; }
        /// <summary>
        /// 工厂代码
        /// </summary>
        public string factorycode { get; set; }
        /// <summary>
        /// The rows to process. Null and empty are not told apart here.
        /// </summary>
        public List<GetCodeList> list { get; set; }
    }
    /// <summary>
    /// One row of the request. Every field is a string, quantities included, so number parsing
    /// happens elsewhere.
    /// </summary>
    [Serializable]
    public class GetCodeList
    {
        /// <summary>
        /// The row's code.
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// The row's data string.
        /// </summary>
        public string datastring { get; set; }
        /// <summary>
        /// The row's description.
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// The row id.
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// The row's NId.
        /// </summary>
        public string nId { get; set; }
        /// <summary>
        /// The row's name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// The row's waterCode.
        /// </summary>
        public string waterCode { get; set; }
        /// <summary>
        /// The order serial number.
        /// </summary>
        public string document_no { get; set; }
        /// <summary>
        /// The notice detail key.
        /// </summary>
        public string _key { get; set; }
        /// <summary>
        /// The order line unique number.
        /// </summary>
        public string onlyNumber { get; set; }
        /// <summary>
        /// The base unit id.
        /// </summary>
        public string cunitid { get; set; }
        /// <summary>
        /// The auxiliary unit id.
        /// </summary>
        public string castunitid { get; set; }
        /// <summary>
        /// The conversion rate, kept as text.
        /// </summary>
        public string vchangerate { get; set; }
        /// <summary>
        /// The planned arrival quantity, kept as text.
        /// </summary>
        public string planArrivalNumber { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supplier_code { get; set; }
        /// <summary>
        /// 代理供应商编码
        /// </summary>
        public string agency_supplier_code { get; set; }
        /// <summary>
        /// 供应商ID
        /// </summary>
        public string supplier_id { get; set; }
        /// <summary>
        /// 代理供应商ID
        /// </summary>
        public string agency_supplier_id { get; set; }
        /// <summary>
        /// 已收数量
        /// </summary>
        public string hasrecqty { get; set; }
    }
    #endregion

    #region 物料来料检接口
    /// <summary>
    /// The received quantities here are rounded to six decimals. The max limits are not rounded.
    /// </summary>
    public class ReturenSerial
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 厂家名称
        /// </summary>
        public string supplierName { get; set; }
        /// <summary>
        /// 代理商名称
        /// </summary>
        public string agentSupplierName { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string productionTime { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string validTime { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string locationBath { get; set; }

        /// <summary>
        /// 物料编码
        /// </summary>
        public string materialCode { get; set; }

        /// <summary>
        /// 物料类型
        /// </summary>
        public string materialType { get; set; }

        /// <summary>
        /// 物料类型Id
        /// </summary>
        public string materialTypeId { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 实收数量
        /// </summary>
        public double formerReceiveNum { get => _formerReceiveNum; set => _formerReceiveNum = value.Round(6); }
        /// <summary>
        /// 单位辅助数量
        /// </summary>
        public double casReceiveNum { get => _casReceiveNum; set => _casReceiveNum = value.Round(6); }

        /// <summary>
        /// 辅助批次
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// 工厂流程
        /// </summary>
        public string datastring { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string location { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string warehouseName { get; set; }
        /// <summary>
        /// 0内部1客退2供方拒收
        /// </summary>
        public int ruleType { get; set; }
        /// <summary>
        /// 订单流水号
        /// </summary>
        public string document_no { get; set; }
        /// <summary>
        /// These back formerReceiveNum and casReceiveNum and are rounded to six decimals on set.
        /// maxnumber and maxcasnumber have no backing field and are not rounded, so a limit check
        /// can compare a rounded value against an unrounded one.
        /// </summary>
        private double _formerReceiveNum;
        /// <summary>
        /// The auxiliary received quantity is rounded independently of the base quantity and is not
        /// recomputed from vchangerate.
        /// </summary>
        private double _casReceiveNum;
        /// <summary>
        /// 采购到货通知单 表体唯一ID
        /// </summary>
        public string Noticedetailkey { get; set; }
        /// <summary>
        /// 订单行唯一号
        /// </summary>
        public string OAonlynumber { get; set; }

        /// <summary>
        /// 基本ID
        /// </summary>
        public string cunitid { get; set; }
        /// <summary>
        /// 辅助ID
        /// </summary>
        public string castunitid { get; set; }
        /// <summary>
        /// 单位描述
        /// </summary>
        public string cunitdesc { get; set; }
        /// <summary>
        /// 辅助单位描述
        /// </summary>
        public string castunitdesc { get; set; }
        /// <summary>
        /// 换算率
        /// </summary>
        public string vchangerate { get; set; }
        /// <summary>
        /// 计划到货数量
        /// </summary>
        public string planArrivalNumber { get; set; }

        /// <summary>
        /// 有效期类型
        /// </summary>
        public string timeType { get; set; }

        /// <summary>
        /// 最大收货数据
        /// </summary>
        public double maxnumber { get; set; }
        /// <summary>
        /// 最大收货数据
        /// </summary>
        public double maxcasnumber { get; set; }
    }
    /// <summary>
    /// Maps a _key to an integer number. Both are kept as given.
    /// </summary>
    [Table(AllProperties = true)]
    public class SerialNumber
    {
        /// <summary>
        /// The key.
        /// </summary>
        public string _key { get; set; }
        /// <summary>
        /// The integer number for the key.
        /// </summary>
        public int number { get; set; }
    }
    /// <summary>
    /// Holds both WarehouseId/location/id and StockId/LocationId, which are separate properties.
    /// </summary>
    public class BatchRequest
    {
        /// <summary>
        /// This is separate from StockId below.
        /// </summary>
        public string WarehouseId { get; set; }
        /// <summary>
        /// This is separate from LocationId below.
        /// </summary>
        public string location { get; set; }
        /// <summary>
        /// The request id.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string StockId { get; set; }
        /// <summary>
        /// 库位ID
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// 物料数量
        /// </summary>
        public string Number { get; set; }
    }
    #endregion

    #region 无效类型
    /// <summary>
    /// 修改无效类型类
    /// </summary>
    [Table(AllProperties = true)]
    public class EditROptionModel
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 类型(11无效类型,12失败原因)
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public string CreateTime { get; set; }
    }
    #endregion

    #region 仓库
    /// <summary>
    /// 修改修改仓库类
    /// </summary>
    [Table(AllProperties = true)]
    public class EditRStockModel
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 工厂代码
        /// </summary>
        public string Factory { get; set; }
        /// <summary>
        /// 厂部(执行的公司)
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Creator { get; set; }
    }
    #endregion

    #region 供应商
    /// <summary>
    /// 修改供应商类
    /// </summary>
    [Table(AllProperties = true)]
    public class EditSupplierModel
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 供应商类别
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 供应商类别名称
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// 欠款
        /// </summary>
        public decimal Debt { get; set; }
        /// <summary>
        /// 供应商联系人
        /// </summary>
        public string Contact { get; set; }
        /// <summary>
        /// 供应商电话
        /// </summary>
        public string Telephone { get; set; }
        /// <summary>
        /// 供应商地址
        /// </summary>
        public string ContactAddress { get; set; }
    }
    #endregion

    #region 变更状态
    /// <summary>
    /// 变更状态类
    /// </summary>
    [Table(AllProperties = true)]
    public class ChangeStaticModel
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
    }
    #endregion

    #region 质检规则
    /// <summary>
    /// 更新质检规则类
    /// </summary>
    [Table(AllProperties = true)]
    public class UpdateMaterialCheckRuleDetailModel
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 规则名称
        /// </summary>
        public string RuleName { get; set; }
        /// <summary>
        /// 规则类型
        /// </summary>
        public string RuleType { get; set; } = "";
    }
    #endregion

    /// <summary>
    /// 物料属性类
    /// </summary>
    [Table(AllProperties = true)]
    public class RMaterialAttributeClass
    {
        /// <summary>
        /// 属性ID
        /// </summary>
        public string AttributeId { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>
        public string AttrValue { get; set; }
        /// <summary>
        /// 属性值编码
        /// </summary>
        public string AttrValueCode { get; set; }
    }

    /// <summary>
    /// 按表体返回通知单
    /// </summary>
    [Table(AllProperties = true)]
    public class NoticeDetail
    {
        /// <summary>
        /// 采购到货通知表身ID
        /// </summary>
        public string _key { get; set; }
        /// <summary>
        /// 订单流水号
        /// </summary>
        public string document_no { get; set; }
        /// <summary>
        /// 通知单单据id
        /// </summary>
        public string document_key { get; set; }
        /// <summary>
        /// 采购组织
        /// </summary>
        public string branch_id { get; set; }
        /// <summary>
        /// 订单行唯一号
        /// </summary>
        public string onlyNumber { get; set; }
        /// <summary>
        /// 合同号
        /// </summary>
        public string contract_no { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string sale_order { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string material_code { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string material_name { get; set; }
        /// <summary>
        /// 规格型号
        /// </summary>
        public string Specification { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string Descriptiones { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supplier_code { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supplier_desc { get; set; }
        /// <summary>
        /// 供应商ID
        /// </summary>
        public string supplier_id { get; set; }
        /// <summary>
        /// 代理供应商编码
        /// </summary>
        public string agency_supplier_code { get; set; }
        /// <summary>
        /// 代理供应商名称
        /// </summary>
        public string agency_supplier_desc { get; set; }
        /// <summary>
        /// 代理供应商ID
        /// </summary>
        public string agency_supplier_id { get; set; }
        /// <summary>
        /// 计划到货时间
        /// </summary>
        public string planArrivalTime { get; set; }
        /// <summary>
        /// 计划到货数量
        /// </summary>
        public double planArrivalNumber { get => _Number2; set => _Number2 = value.Round(6); }
        /// <summary>
        /// 基本ID
        /// </summary>
        public string cunitid { get; set; }
        /// <summary>
        /// 辅助ID
        /// </summary>
        public string castunitid { get; set; }
        /// <summary>
        /// 换算率
        /// </summary>
        public string vchangerate { get; set; }
        /// <summary>
        /// 来源单据号码(源头单据，单据头子id)
        /// </summary>
        public string csourcebillhid { get; set; }
        /// <summary>
        /// 来源单据表体号码(源头单据，单据分录子ID)
        /// </summary>
        public string csourcebillbid { get; set; }
        /// <summary>
        /// 起始来源单据类型单据号码，单据头子ID，
        /// </summary>
        public string cfirstbillhid { get; set; }
        /// <summary>
        /// 起始来源单据类型单据表体号码，单据分录子ID)
        /// </summary>
        public string cfirstbillbid { get; set; }
        /// <summary>
        /// Timestamps kept as longs.
        /// </summary>
        public long _created { get; set; }
        /// <summary>
        /// The update timestamp, also a long.
        /// </summary>
        public long _updated { get; set; }
        /// <summary>
        /// 外键ID
        /// </summary>
        public string rm_profile { get; set; }
        /// <summary>
        /// The NId.
        /// </summary>
        public string NId { get; set; }
        /// <summary>
        /// The Id.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// The Name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The datastring.
        /// </summary>
        public string datastring { get; set; }
        /// <summary>
        /// The waterCode.
        /// </summary>
        public string waterCode { get; set; }
        /// <summary>
        /// 是否委外件
        /// </summary>
        public string isOEM { get; set; }
        /// <summary>
        /// 源头单据类型
        /// </summary>
        public string csourcetype { get; set; }
        /// <summary>
        /// 源头单据类型
        /// </summary>
        public string csourcetranstype { get; set; }
        /// <summary>
        /// 起始单据类型
        /// </summary>
        public string cfirsttype { get; set; }
        /// <summary>
        /// 起始单据类型
        /// </summary>
        public string cfirsttranstype { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public string ywy { get; set; }
        /// <summary>
        /// _Number backs hasrecqty (received quantity) and _Number2 backs planArrivalNumber. The
        /// names look swapped, so check the property before touching either field. Both setters
        /// round to six decimals, so a plan of 100.0000004 reads back as 100.
        /// </summary>
        private double _Number;
        private double _Number2;
        public string version { get; set; }
        /// <summary>
        /// Rounding happens in the setter, so every path that fills this, whether deserialization,
        /// table mapping or code, stores at most six decimals. Comparing it with planArrivalNumber
        /// therefore compares two already-rounded values.
        /// </summary>
        public double hasrecqty { get => _Number; set =>   _Number = value.Round(6); }
    }

    /// <summary>
    /// 物料加进去之前，加载数据
    /// </summary>
    public class MaterialInfo
    {
        /// <summary>
        /// 初检
        /// </summary>
        public List<RStockInitialData> initial { get; set; }
        /// <summary>
        /// 物料属性
        /// </summary>
        public List<RMaterialAttributeClass> attInfo { get; set; }
    }

    #region 物料来料检
    /// <summary>
    /// 物料来料检
    /// </summary>
    public class RMaterialInfo
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 收货单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 物料类型
        /// </summary>
        public string MaterialType { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 厂家名称
        /// </summary>
        public string SupplierName { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 实收数量
        /// </summary>
        public double ReceiveNum { get => _ReceiveNum; set => _ReceiveNum = value.Round(6); }
        /// <summary>
        /// 原始批次数量
        /// </summary>
        public double FormerReceiveNum { get => _FormerReceiveNum; set => _FormerReceiveNum = value.Round(6); }
        /// <summary>
        /// ReceiveNum and FormerReceiveNum are each rounded to six decimals in their setters. The
        /// backing fields themselves are never rounded, so writing to them directly skips the
        /// rounding.
        /// </summary>
        private double _ReceiveNum;
        /// <summary>
        /// Assign FormerReceiveNum only through its property so that the six-decimal rule holds.
        /// </summary>
        private double _FormerReceiveNum;
    }
    #endregion

    #region 批次
    /// <summary>
    /// 批次
    /// </summary>
    public class BatchList
    {
        /// <summary>
        /// 批次号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public double StockNum { get => _stock_num; set => _stock_num = value.Round(6); }
        /// <summary>
        /// 厂家名称
        /// </summary>
        public string SupplierName { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string StockName { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string LocationName { get; set; }
        /// <summary>
        /// 代理商
        /// </summary>
        public string AgentSupplierName { get; set; }
        /// <summary>
        /// StockNum goes through this field and is rounded to six decimals when set, for example
        /// 7.0000001 becomes 7.
        /// </summary>
        private double _stock_num;
    }
    #endregion

    #region 物料批次
    /// <summary>
    /// 物料批次类
    /// </summary>
    public class MaterialBatchSearchModel : BasePageSearchModel
    {
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 收货单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 物料类型
        /// </summary>
        public string MaterialType { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public int? NeedCheck { get; set; }

        /// <summary>
        /// 物料批次状态（业务层判断使用0异常1待检2合格3不合格4放行）
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string warehouseName { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string location { get; set; }
        /// <summary>
        /// 条件过滤key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The supplier filter.
        /// </summary>
        public string SupplierId { get; set; }
        /// <summary>
        /// 开始时间
        /// yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string startTime { get; set; }
        /// <summary>
        /// 结束时间
        /// yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string endTime { get; set; }
    }
    #endregion
    /// <summary>
    /// Paged batch row. StockNum never reads as null.
    /// </summary>
    [Table(AllProperties = true)]
    public class MaterialBatchPageModel
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 收货单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 物料类型ID
        /// </summary>
        public string MaterialType { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 原始批次数量
        /// </summary>
        public double FormerReceiveNum { get => _FormerReceiveNum; set => _FormerReceiveNum = value.Round(6); }
        /// <summary>
        /// 实收数量
        /// </summary>
        public double ReceiveNum { get => _ReceiveNum; set => _ReceiveNum = value.Round(6); }
        /// <summary>
        /// 批次号
        /// </summary>
        public string SupplierBatchNumber { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public long Status { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string StockId { get; set; }
        /// <summary>
        /// 货架ID
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string StockName { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string LocationName { get; set; }
        /// <summary>
        /// 库存
        /// </summary>
        public double? StockNum { get => _StockNum; set => _StockNum = value.HasValue ? value.Value.Round(6) : 0; }
        /// <summary>
        /// 收货日期
        /// </summary>
        public string ReceiveTime { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        public string ProductionTime { get; set; }

        /// <summary>
        /// 入库时间
        /// </summary>
        public string EnterTime { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public string nccStorageInCode { get; set; }
        /// <summary>
        /// 订单流水号
        /// </summary>
        public string document_no { get; set; }

        /// <summary>
        /// 基本单位
        /// </summary>
        public string cunit { get; set; }
        /// <summary>
        /// 辅助单位
        /// </summary>
        public string castunit { get; set; }
        /// <summary>
        /// 单位换算率
        /// </summary>
        public string vchangerate { get; set; }
        /// <summary>
        /// The three fields below back the rounded quantity properties. Only StockNum also maps
        /// null to 0.
        /// </summary>
        private double _FormerReceiveNum;
        /// <summary>
        /// The received quantity is rounded to six decimals on set.
        /// </summary>
        private double _ReceiveNum;
        /// <summary>
        /// StockNum is nullable on the outside but stored as a plain double: assigning null stores
        /// 0, so a read never returns null and a missing stock value cannot be told apart from a
        /// real zero. Other values are rounded to six decimals, so 3.14159265 reads back as
        /// 3.141593.
        /// </summary>
        private double _StockNum;
        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidTime { get; set; }
        /// <summary>
        /// 来源系统
        /// </summary>
        public string profile { get; set; }
        /// <summary>
        /// 厂家名称
        /// </summary>
        public string SupplierName { get; set; } = "";
        /// <summary>
        /// 代理供应商名
        /// </summary>
        public string AgentSupplierName { get; set; } = "";
    }

    /// <summary>
    /// 批次可拆分
    /// </summary>
    public class AllowBatchMode
    {
        /// <summary>
        /// 收货单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 单位量
        /// </summary>
        public double Num { get => _Number; set => _Number = value.Round(6); }
        /// <summary>
        /// Num is rounded to six decimals when set.
        /// </summary>
        private double _Number;
        /// <summary>
        /// 物料名称
        /// </summary>
        public string MaterialName { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string SupplierBatchNumber { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string StockName { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string LocationName { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 厂家名称
        /// </summary>
        public string SupplierName { get; set; }
        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubNumber { get; set; }
        /// <summary>
        /// 物料类型Id
        /// </summary>
        public string MaterialTypeId { get; set; }
        /// <summary>
        /// 供应商Id
        /// </summary>
        public string SupplierId { get; set; }
        /// <summary>
        /// 代理供应商Id
        /// </summary>
        public string AgentSupplierId { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string ProductionTime { get; set; }
        /// <summary>
        /// 起始批次号
        /// </summary>
        public string OriginalBatchNo { get; set; }
        /// <summary>
        /// 有效期类型
        /// </summary>
        public string TimeType { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidTime { get; set; }
    }
    /// <summary>
    /// 生成子批次
    /// </summary>
    [Table(AllProperties = true)]
    public class SubList
    {
        /// <summary>
        /// 收货单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubNumber { get; set; }
        /// <summary>
        /// 单位量
        /// </summary>
        public string Num { get; set; }
    }
    #region 物料子批次
    /// <summary>
    /// 物料子批次号类
    /// </summary>
    public class MaterialSubBatchModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 批次ID
        /// </summary>
        public string BatchId { get; set; }
        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubNumber { get; set; }
        /// <summary>
        /// 单位量
        /// </summary>
        public double Num { get => _Number; set => _Number = value.Round(6); }
        /// <summary>
        /// Num is rounded to six decimals when set. Unlike SubList.Num, which is a string, this one
        /// is numeric.
        /// </summary>
        private double _Number;
    }
    #endregion

    #region 物料分页列表模型
    /// <summary>
    /// 物料分页列表模型
    /// </summary>
    [Table(AllProperties = true)]
    public class RMaterialPageModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 物料类型ID
        /// </summary>
        public string MaterialTypeId { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 是否启用（0是，1否）
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public string CreateUserId { get; set; }
        /// <summary>
        /// 创建人名称
        /// </summary>
        public string CreateUserName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string Specification { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal RetailPrice { get; set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public decimal TradePrice { get; set; }
        /// <summary>
        /// 最低售价
        /// </summary>
        public decimal MinRetailPrice { get; set; }
        /// <summary>
        /// 进货价
        /// </summary>
        public decimal BuyPrice { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string Picture { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string FormerStock { get; set; }
        /// <summary>
        /// 库存下限量
        /// </summary>
        public int FormerStockNum { get; set; }
        /// <summary>
        /// 存货成本
        /// </summary>
        public decimal FormerCostPrice { get; set; }
        /// <summary>
        /// 合计
        /// </summary>
        public decimal FormerTotal { get; set; }
        /// <summary>
        /// 设备备注
        /// </summary>
        public string FormerRemark { get; set; }
        /// <summary>
        /// 最低库存量
        /// </summary>
        public int MinStockNum { get; set; }
        /// <summary>
        /// 最大库存数量
        /// </summary>
        public int MaxStockNum { get; set; }
    }
    #endregion

    #region 物料基本模型
    /// <summary>
    /// 物料基本模型
    /// </summary>
    [Serializable]
    [Table(AllProperties = true)]
    public class RMaterialMode
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 业务主键
        /// </summary>
        public string NId { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The data string.
        /// </summary>
        public string datastring { get; set; }
        /// <summary>
        /// The waterCode.
        /// </summary>
        public string waterCode { get; set; }
        /// <summary>
        /// 物料单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 物料单位
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string Picture { get; set; }
        /// <summary>
        /// 基本ID
        /// </summary>
        public string cunitid { get; set; }
        /// <summary>
        /// 辅助ID
        /// </summary>
        public string castunitid { get; set; }
        /// <summary>
        /// 辅助
        /// </summary>
        public string castunit { get; set; }
        /// <summary>
        /// 换算率
        /// </summary>
        public string vchangerate { get; set; }
    }
    #endregion

    #region 编辑物料信息对象
    /// <summary>
    /// 编辑物料信息对象
    /// </summary>
    [Serializable]
    public class EditRMaterialModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 物料类型ID
        /// </summary>
        public string MaterialTypeId { get; set; }
        /// <summary>
        /// 物料类型名称
        /// </summary>
        public string MaterialTypeName { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 是否启用（0启用，1不启用）
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public int CreateUserId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string Specification { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal RetailPrice { get; set; }
        /// <summary>
        /// 批发价
        /// </summary>
        public decimal TradePrice { get; set; }
        /// <summary>
        /// 最低售价
        /// </summary>
        public decimal MinRetailPrice { get; set; }
        /// <summary>
        /// 进货价
        /// </summary>
        public decimal BuyPrice { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string Picture { get; set; }


        /// <summary>
        /// 库位
        /// </summary>
        public string FormerStock { get; set; }
        /// <summary>
        /// 库存下限量
        /// </summary>
        public int FormerStockNum { get; set; }
        /// <summary>
        /// 存货成本
        /// </summary>
        public decimal FormerCostPrice { get; set; }
        /// <summary>
        /// 合计
        /// </summary>
        public decimal FormerTotal { get; set; }
        /// <summary>
        /// 设备备注
        /// </summary>
        public string FormerRemark { get; set; }
        /// <summary>
        /// 最低库存量
        /// </summary>
        public int MinStockNum { get; set; }
        /// <summary>
        /// 最大库存数量
        /// </summary>
        public int MaxStockNum { get; set; }
        /// <summary>
        /// 物料属性
        /// </summary>
        public List<RMaterialAttributeClass> Attributes { get; set; }

        /// <summary>
        /// 原始批次数据
        /// 盘点消息发送时用
        /// </summary>
        public List<OpeningData> OpeningData { get; set; }
        /// <summary>
        /// 来源系统
        /// </summary>
        public string profile { get; set; }
    }
    #endregion

    /// <summary>
    /// 初期原始数据
    /// </summary>

    [Serializable]
    public class OpeningData
    {
        /// <summary>
        /// Stock表主键
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string batchNO { get; set; }
        /// <summary>
        /// 项目号（订单号）
        /// </summary>
        public string originalItemNo { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public string formerStock { get; set; }
        /// <summary>
        /// 库存下限量
        /// </summary>
        public string formerStockNum { get; set; }
        /// <summary>
        /// 存货成本
        /// </summary>
        public string formerCostPrice { get; set; }
        /// <summary>
        /// 合计
        /// </summary>
        public string formerTotal { get; set; }
        /// <summary>
        /// 设备备注
        /// </summary>
        public string formerRemark { get; set; }
    }
    #region 物料检验清单分页列表
    /// <summary>
    /// 物料检验清单分页列表
    /// </summary>
    [Table(AllProperties = true)]
    public class RMaterialExamineList
    {
        /// <summary>
        /// 主键Id,为空时添加
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 收货单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 物料类型ID
        /// </summary>
        public string MaterialTypeId { get; set; }
        /// <summary>
        /// 物料类型名称
        /// </summary>
        public string MaterialTypeName { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 原始批次数量
        /// </summary>
        public double FormerReceiveNum { get => _Number; set => _Number = value.Round(6); }
        /// <summary>
        /// 厂家批次
        /// </summary>
        public string SupplierBatchNumber { get; set; }
        /// <summary>
        /// 厂家ID
        /// </summary>
        public string SupplierId { get; set; }
        /// <summary>
        /// 厂家名称
        /// </summary>
        public string SuppliersName { get; set; }

        /// <summary>
        /// 状态0异常1待检2通过3不合格4放行
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 是否生产
        /// </summary>
        public int IsValid { get; set; }
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 收货时间
        /// </summary>
        public string ReceiveTime { get; set; }

        /// <summary>
        /// 基本单位
        /// </summary>
        public string cunit { get; set; }
        /// <summary>
        /// 辅助单位
        /// </summary>
        public string castunit { get; set; }
        /// <summary>
        /// 单位换算率
        /// </summary>
        public string vchangerate { get; set; }
        /// <summary>
        /// FormerReceiveNum goes through this field and is rounded to six decimals on set.
        /// </summary>
        private double _Number;
    }
    #endregion

    #region 分页对象
    /// <summary>
    /// 返回的分页对象
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Table(AllProperties = true)]
    public class PageItem<T> where T : class,new()
    {
        /// <summary>
        /// 页码
        /// </summary>
        public int Page { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// 条数
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 返回的数据
        /// </summary>
        public List<T> DataList { get; set; }
    }
    #endregion

    #region 原材料
    #region 原材料退回
    /// <summary>
    /// 原材料退回列表模型
    /// </summary>
    [Table(AllProperties = true)]
    public class RReturnWareHouseModel
    {
        /// <summary>
        /// 原材料退回ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 退料单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 物料类型ID
        /// </summary>
        public string MaterialTypeId { get; set; }
        /// <summary>
        /// 物料类型名称
        /// </summary>
        public string MaterialTypeName { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public long Unit { get; set; }
        /// <summary>
        /// 物料描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 退料数量
        /// </summary>
        public double ReceiveNum { get => _ReceiveNum; set => _ReceiveNum = value.Round(6); }
        /// <summary>
        /// 原始批次数量
        /// </summary>
        public double FormerReceiveNum { get => _FormerReceiveNum; set => _FormerReceiveNum = value.Round(6); }
        /// <summary>
        /// 厂家批次
        /// </summary>
        public string SupplierBatchNumber { get; set; }
        /// <summary>
        /// 厂家ID
        /// </summary>
        public string SupplierId { get; set; }
        /// <summary>
        /// 厂家名称
        /// </summary>
        public string SuppliersName { get; set; }
        /// <summary>
        /// 代理商
        /// </summary>
        public string AgentSupplierId { get; set; }
        /// <summary>
        /// 代理商
        /// </summary>
        public string AgentSupplierName { get; set; }

        /// <summary>
        /// 状态0不合格，1合格
        /// </summary>
        public long Status { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public long IsValid { get; set; }
        /// <summary>
        /// 仓库Id
        /// </summary>
        public string StockId { get; set; }
        /// <summary>
        /// 库位ID
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string StockName { get; set; }
        /// <summary>
        /// 库位名称
        /// </summary>
        public string LocationName { get; set; }
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 入库时间
        /// </summary>
        public string EnterTime { get; set; }
        /// <summary>
        /// 基本单位
        /// </summary>
        public string cunit { get; set; }
        /// <summary>
        /// 辅助单位
        /// </summary>
        public string castunit { get; set; }
        /// <summary>
        /// 单位换算率
        /// </summary>
        public string vchangerate { get; set; }

        /// <summary>
        /// Both return quantities are rounded to six decimals on set. Unit is a long here, while
        /// other models hold the unit as a string.
        /// </summary>
        private double _ReceiveNum;
        /// <summary>
        /// FormerReceiveNum is rounded the same way as ReceiveNum but kept separately.
        /// </summary>
        private double _FormerReceiveNum;

        /// <summary>
        /// 物料code编码
        /// </summary>
        public string mCode { get; set; }
    }
    #endregion
    #region 原材料退回库接口参数对象
    /// <summary>
    /// 原材料退库接口参数对象
    /// </summary>
    [Serializable]
    public class ReturnHouseRequest
    {
        /// <summary>
        /// 系统标识
        /// </summary>
        public string profile { get; set; }
        /// <summary>
        /// 单据ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 退料原因
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// 退料时间
        /// </summary>
        public string billDate { get; set; }
    }
    #endregion

    #region 原材料状态更改时对象
    /// <summary>
    ///  原材料状态更改时对象
    /// </summary>
    [Serializable]
    public class StatusChangeRequest
    {
        /// <summary>
        /// 系统标识
        /// </summary>
        public string profile { get; set; }
        /// <summary>
        /// 单据ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
    }
    #endregion
    #region 原材料退回单对象
    /// <summary>
    /// 原材料退回对象
    /// </summary>
    [Table(AllProperties = true)]
    public class ReturnHouse
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 批次ID
        /// </summary>
        public string BatchId { get; set; }
        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubNumber { get; set; }
        /// <summary>
        /// 退库数量
        /// </summary>
        public string Num { get; set; }
        /// <summary>
        /// 是否提交
        /// </summary>
        public string IsValid { get; set; }
    }
    #endregion
    #endregion
    #region 物料子批次列表
    /// <summary>
    /// 物料子批次列表
    /// </summary>
    [Table(AllProperties = true)]
    public class RMaterialSubBatchList
    {
        /// <summary>
        /// 批次ID
        /// </summary>
        public int BatchId { get; set; }
        /// <summary>
        /// 子批次
        /// </summary>
        public string SubNumber { get; set; }
        /// <summary>
        /// 是否合格
        /// </summary>
        public string IsValid { get; set; }
    }
    #endregion

    #region 子批次检验列表
    /// <summary>
    /// 子批次检验列表
    /// </summary>
    [Table(AllProperties = true)]
    public class SubBatchCheckList
    {
        /// <summary>
        /// 子批次ID
        /// </summary>
        public string SubBatchId { get; set; }
        /// <summary>
        /// 子批次次号
        /// </summary>
        public string SubNumber { get; set; }
        /// <summary>
        /// 规则名称
        /// </summary>
        public string RuleName { get; set; }
        /// <summary>
        /// 规则值
        /// </summary>
        public string RuleValue { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public string Id { get; set; }
    }
    #endregion
}
