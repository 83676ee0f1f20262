using System;
using System.Collections.Generic;

namespace One.MesGroup.Open.Models
{
    public class Model
    {

    }

    #region MaterialBatch

    /// <summary>
    /// Returns batches in the base shape only; use MetBatchResponse for one batch in full detail.
    /// </summary>
    [Serializable]
    public class MatBatchListResponse : ResponseBase
    {
        /// <summary>
        /// 批次信息
        /// </summary>
        public MaterialBatchBase[] Batches { get; set; }
    }

    /// <summary>
    /// Wraps a single batch in full detail, including stock left and creation time.
    /// </summary>
    [Serializable]
    public class MetBatchResponse : ResponseBase
    {
        /// <summary>
        /// 批次信息
        /// </summary>
        public MaterialBatchDetail Batch { get; set; }
    }

    /// <summary>
    /// Derives from RequestBase, so every batch, even inside a response list, carries a Profile
    /// field.
    /// </summary>
    [Serializable]
    public class MaterialBatchBase : RequestBase
    {
        /// <summary>
        /// 唯一键
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 工单
        /// </summary>
        public string WorkOrder { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNumber { get; set; }
        /// <summary>
        /// 子批次号
        /// </summary>
        public string SubBatchNumber { get; set; }
        /// <summary>
        /// 物料编号
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Uom { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public double Count { get; set; }
    }

    [Serializable]
    public class MaterialBatch : MaterialBatchBase
    {
        /// <summary>
        /// 厂商批次号
        /// </summary>
        public string SupplierBatchNo { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string Supplier { get; set; }
        /// <summary>
        /// 次供应商
        /// </summary>
        public string SecondSupplier { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 扩展属性
        /// </summary>
        public MaterialAttribute[] MaterialAttrs { get; set; }
    }

    /// <summary>
    /// Batches go in with supplier data and attributes attached.
    /// </summary>
    [Serializable]
    public class MaterialBatchesRequest : RequestBase
    {
        /// <summary>
        /// 批次信息
        /// </summary>
        public MaterialBatch[] Batches { get; set; }
    }

    /// <summary>
    /// Batches are given by their base fields only; Workorder is set once for the whole delete
    /// request and not per batch.
    /// </summary>
    [Serializable]
    public class MaterialBatchesDeleteRequest : RequestBase
    {
        /// <summary>
        /// 工单
        /// </summary>
        public string Workorder { get; set; }
        /// <summary>
        /// 批次信息
        /// </summary>
        public MaterialBatchBase[] Batches { get; set; }
    }

    /// <summary>
    /// Full view returned for a single batch. It extends MaterialBatch, so it also carries supplier
    /// fields, remarks, attributes and the inherited Profile.
    /// </summary>
    [Serializable]
    public class MaterialBatchDetail : MaterialBatch
    {
        /// <summary>
        /// 库存
        /// </summary>
        public double SurplusQty { get; set; }
        /// <summary>
        /// 物料名称
        /// </summary>
        public string MaterialName { get; set; }
        /// <summary>
        /// 物料类型
        /// </summary>
        public string MaterialTypeCode { get; set; }
        /// <summary>
        /// 物料类型描述
        /// </summary>
        public string MaterialTypeDesc { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string SupplierCode { get; set; }
        /// <summary>
        /// 次供应商编号
        /// </summary>
        public string SecondSupplierCode { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public string CreateTime { get; set; }
    }
    #endregion

    #region Material 
    /// <summary>
    /// Ties one attribute value to a material type through AttrCode and ValueCode.
    /// </summary>
    [Serializable]
    public class MaterialAttributeBase
    {
        /// <summary>
        /// 物料类型
        /// </summary>
        public string MaterialTypeCode { get; set; }
        /// <summary>
        /// 属性编码
        /// </summary>
        public string AttrCode { get; set; }
        /// <summary>
        /// 属性值编码
        /// </summary>
        public string ValueCode { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>
        public string Value { get; set; }
    }

    [Serializable]
    public class MaterialAttribute : MaterialAttributeBase
    {
        /// <summary>
        /// 物料类型名字
        /// </summary>
        public string MaterialTypeDesc { get; set; }
        /// <summary>
        /// 属性名
        /// </summary>
        public string AttrName { get; set; }
    }
    #endregion

    #region Account

    /// <summary>
    /// Serialized user record; IsActive defaults to false when a client leaves it out.
    /// </summary>
    [Serializable]
    public class AccountUser : RequestBase
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string Nick { get; set; }
        /// <summary>
        /// 是否有效
        /// </summary>
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Same fields as AccountUser plus Password; AccountUserResponse returns AccountUser, so the
    /// password is not part of listed users.
    /// </summary>
    [Serializable]
    public class AccountUserAddRequest : AccountUser
    {
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Identifies the account by UserName alone and carries the new Password.
    /// </summary>
    [Serializable]
    public class ChangePwdRequest : RequestBase
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
    }

    [Serializable]
    public class AccountUserResponse : ResponseBase
    {
        /// <summary>
        /// 用户
        /// </summary>
        public List<AccountUser> Users { get; set; }
    }
    #endregion

    /// <summary>
    /// Material master record; dates and most codes are held as text, not typed values.
    /// </summary>
    public class Material
    {
        /// <summary>
        /// 料号
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 料号类型
        /// </summary>
        public string MaterialTypeCode { get; set; }
        /// <summary>
        /// 料号类型名
        /// </summary>
        public string MaterialTypeDesc { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Descriptions { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>
        public List<MaterialAttrValue> Attrs { get; set; }


		/// <summary>
		/// Each property below keeps its source field name and Chinese label inside an inline
		/// comment between the type and the name; the odd comment nesting compiles because C# block
		/// comments do not nest and end at the first closing mark.
		/// </summary>
		public string/*Spec/*规格  (*/ Spec { get; set; }
        public string/*Model/*型号  (*/ Model { get; set; }
        public string/*erpTypeCode/* ERP型号类型 (*/ ErpTypeCode { get; set; }
        public string/*unitId/* 单位 (*/ UnitId { get; set; }
        public string/*astUnitId/* 辅助单位 (*/ AstUnitId { get; set; }
        /// <summary>
        /// Conversion rate between UnitId and AstUnitId, carried as text; callers must parse it
        /// before doing arithmetic.
        /// </summary>
        public string/*changeRate/* 转换率 (*/ ChangeRate { get; set; }
        /// <summary>
        /// Inverted flag held as text: "0" means inspection is needed, "1" means not needed. Do not
        /// read it as a boolean where 1 means yes.
        /// </summary>
        public string/*IsNeedCheck/* 是否需要检验 (0--需要检验 1--不需要检验 */ IsNeedCheck { get; set; }
        public string/*validDays/* 有效期(天) (*/ ValidDays { get; set; }
        /// <summary>
        /// Text code: "0" counts validity from the shipping date, "1" from the production date;
        /// ValidDays is the count in days, also held as text.
        /// </summary>
        public string/*validType/* 有效期类型 (0--发货期  1--生产期 */ ValidType { get; set; }
         
        public string/*cellGrade/* 电池等级 (*/ CellGrade { get; set; }
        public string/*cellColor/* 电池颜色 (*/ CellColor { get; set; }
        public string/*cellEff/* 电池效率 (*/ CellEff { get; set; }
        public string/*cellUop/* 电池UOP (*/ CellUop { get; set; }
        public string/*currentGrade/* 档位 (*/ CurrentGrade { get; set; }
        /// <summary>
        /// Inverted flag held as text: "0" means batch managed, "1" means not. A non-empty value
        /// does not mean true.
        /// </summary>
        public string /*isBatchManage/* 是否批次管理 ( 0--是 1--否 */ IsBatchManage { get; set; }
    }

    public class MaterialType
    {
        /// <summary>
        /// 料号类型
        /// </summary>
        public string MaterialTypeCode { get; set; }
        /// <summary>
        /// 料号类型名
        /// </summary>
        public string MaterialTypeDesc { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 管理类型
        /// </summary>
        public string ManagerType { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// ERP料号类型码
        /// </summary>
        public string ErpCode { get; set; }
    }

    public class MaterialAttr
    {
        /// <summary>
        /// 料号属性类型
        /// </summary>
        public string MaterialTypeCode { get; set; }
        /// <summary>
        /// 料号属性类型名
        /// </summary>
        public string MaterialTypeDesc { get; set; }
        /// <summary>
        /// 料号属性编码
        /// </summary>
        public string AttrCode { get; set; }
        /// <summary>
        /// 料号属性名
        /// </summary>
        public string AttrName { get; set; }
    }

    public class MaterialAttrValue
    {
        /// <summary>
        /// 料号
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 料号属性类型
        /// </summary>
        public string MaterialTypeCode { get; set; }
        /// <summary>
        /// 料号属性类型名
        /// </summary>
        public string MaterialTypeDesc { get; set; }
        /// <summary>
        /// 料号属性编码
        /// </summary>
        public string AttrCode { get; set; }
        /// <summary>
        /// 料号属性名
        /// </summary>
        public string AttrName { get; set; }
        /// <summary>
        /// 料号属性值
        /// </summary>
        public string AttrValue { get; set; }
        /// <summary>
        /// 料号属性值编码
        /// </summary>
        public string AttrValueCode { get; set; }
    }

    public class Product
    {
        /// <summary>
        /// 产品编码
        /// </summary>
        public string ProductCode { get; set; }

        public string FamilyCode { get; set; }
        /// <summary>
        /// Integer ids here default to zero when absent, which cannot be told apart from a real id
        /// of zero.
        /// </summary>
        public int ProcessGroupId { get; set; }

        public int CrysTypeId { get; set; }
        public string CrysTypeDesc { get; set; }

        /// <summary>
        /// 晶体类型(属性值)
        /// </summary>
        public string CrysTypeValue { get; set; }

        public int BusbarTypeId { get; set; }
        public string BusbarTypeDesc { get; set; }

        /// <summary>
        /// 汇流条类型(属性值)
        /// </summary>
        public string BusbarTypeValue { get; set; }

        /// <summary>
        /// Numeric count, while CellQtyDesc and CellQtyValue carry the same quantity as text.
        /// </summary>
        public int CellQty { get; set; }

        /// <summary>
        /// 电池片数量
        /// </summary>
        public string CellQtyDesc { get; set; }

        /// <summary>
        /// 电池片数量(属性值)
        /// </summary>
        public string CellQtyValue { get; set; }

        public int CellColorId { get; set; }
        public string CellColorDesc { get; set; }

        /// <summary>
        /// 电池颜色(属性值)
        /// </summary>
        public string CellColorValue { get; set; }

        public int ModSpecId { get; set; }
        public string ModSpecDesc { get; set; }

        /// <summary>
        /// 组件规格(属性值)
        /// </summary>
        public string ModSpecValue { get; set; }

        public string ModWeight { get; set; }
        public string FgCode { get; set; }
        public string CreateDate { get; set; }
        public string LastUpdate { get; set; }
        public string LastUpdateuser { get; set; }

        /// <summary>
        /// 工艺类型（ID）
        /// </summary>
        public int ProcessType { get; set; }

        public string ProcessTypedesc { get; set; }

        /// <summary>
        /// 工艺类型(属性值)
        /// </summary>
        public string ProcessTypeValue { get; set; }

        /// <summary>
        /// 特征码（ID）
        /// </summary>
        public int FeatureCode { get; set; }

        public string FeatureCodeDesc { get; set; }
        /// <summary>
        /// 特征码(属性值)
        /// </summary>
        public string FeatureCodeValue { get; set; }


        /// <summary>
        /// 序列号规则
        /// </summary>
        public string SerialCodeRule { get; set; }

        /// <summary>
        /// 栈板规则
        /// </summary>
        public string PalletCodeRule { get; set; }


        public List<ProductsAttrData> Attrs { get; set; }
    }

    public class ProductsAttrData
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string Id { get; set; }
        public string AttributeId { get; set; }
        /// <summary>
        /// 属性名
        /// </summary>
        public string AttributeDesc { get; set; }
        public string ProductCode { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 属性编码
        /// </summary>
        public string Code { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 本地化时间
        /// </summary>
        public string CreateTimeLucid => CreateTime.Lucid(true, true, true, true);
        public string CreateUser { get; set; }
    }

    /// <summary>
    /// Bill of materials line bound to one work order and product. SupplierCode defaults to an
    /// empty string, not null, so it is never null unless a caller sets it to null.
    /// </summary>
    public class ConfigBomMfg
    {
        /// <summary>
        /// 工单
        /// </summary>
        public string Workorder { get; set; }
        /// <summary>
        /// 产品型号
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string MaterialCode { get; set; }
        /// <summary>
        /// 是否主料
        /// </summary>
        public short IsPrimary { get; set; }
        /// <summary>
        /// 主料
        /// </summary>
        public string PrimaryPart { get; set; }
        /// <summary>
        /// 工序
        /// </summary>
        public string ProcessCode { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public double SerialRequirement { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Uom { get; set; }
        /// <summary>
        /// 物料类型编码
        /// </summary>
        public string PartType { get; set; }
        /// <summary>
        /// 物料类型描述
        /// </summary>
        public string PartTypeDesc { get; set; }
        /// <summary>
        /// 损耗比例
        /// </summary>
        public double LostRatio { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string OrigBatchNbr { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string SupplierCode { get; set; } = "";
    }


    /// <summary>
    /// Same members as ConfigBom, but a separate type, so one cannot be assigned to the other
    /// without copying.
    /// </summary>
    public class MBom
    {
        /// <summary>
        /// BOM编号
        /// </summary>
        public string BomId { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Descriptions { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 实体
        /// </summary>
        public List<ConfigBomPart> entrys { get; set; }
    }

    public class ConfigBom
    {
        /// <summary>
        /// BOM编号
        /// </summary>
        public string BomId { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Descriptions { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 实体
        /// </summary>
        public List<ConfigBomPart> entrys { get; set; }
    }

    public class ConfigBomPart
    {
        /// <summary>
        /// BOM Code
        /// </summary>
        public string BomId { get; set; }
        /// <summary>
        /// 零件编号
        /// </summary>
        public string BomPartNbr { get; set; }
        /// <summary>
        /// 是否主料
        /// </summary>
        public int IsPrimary { get; set; }
        /// <summary>
        /// 主料
        /// </summary>
        public string PrimaryPart { get; set; }
        /// <summary>
        /// 数量计算方式
        /// </summary>
        private double _Number1;
        /// <summary>
        /// Plain wrapper over a private double; zero when unset. Same quantity meaning as
        /// ConfigBomMfg.SerialRequirement, so values map one to one between the two shapes.
        /// </summary>
        public double SerialRequirement { get { return _Number1; } set { _Number1 = value; } }
        /// <summary>
        /// 单位
        /// </summary>
        public string Uom { get; set; }
        /// <summary>
        /// 物料类型
        /// </summary>
        public string PartType { get; set; }
        /// <summary>
        /// 物料类型描述
        /// </summary>
        public string PartTypeDesc { get; set; }
        /// <summary>
        /// 损耗计算方式
        /// </summary>
        private double _Number2;
        /// <summary>
        /// Plain wrapper over a private double, zero when unset; carries the loss ratio for this
        /// part line, matching ConfigBomMfg.LostRatio.
        /// </summary>
        public double LostRatio { get { return _Number2; } set { _Number2 = value; } }
    }

    /// <summary>
    /// 数据源组
    /// </summary>
    public class DfSourceGroup
    {
        /// <summary>
        /// 数据源组名
        /// </summary>
        public string SourceGroupName { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string SourceGroupDesc { get; set; }
        /// <summary>
        /// 尽量别使用
        /// </summary>
        public string sqlstring { get; set; }
        /// <summary>
        /// 类型DFSR_SOURCE/DFSR_PRD/DFSR_EQP/DFSR_WFR
        /// </summary>
        public string SourceGroupType { get; set; }
    }

    /// <summary>
    /// 数据源实体
    /// </summary>
    public class DfSource
    {
        /// <summary>
        /// 数据源编号
        /// </summary>
        public int SourceId { get; set; }
        /// <summary>
        /// 数据源组名
        /// </summary>
        public string SourceGroupName { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string SourceGroupDesc { get; set; }
        /// <summary>
        /// 实体显示
        /// </summary>
        public string SourceDesc { get; set; }
        /// <summary>
        /// 实体值
        /// </summary>
        public string SourceValue { get; set; }


    }

    public class DfFamilys
    {
        public string FamilyCode { get; set; }
        public string Descriptions { get; set; }
        public string AliasName { get; set; }
        public string CreateTime { get; set; }
    }

    public class Supplier
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string SupplierCode { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Descriptions { get; set; }
    }

    #region Stock
    /// <summary>
    /// Either array may be null or empty; warehouses and locations are sent in one request.
    /// </summary>
    [Serializable]
    public class StockInfoRequest : RequestBase
    {
        /// <summary>
        /// 仓库
        /// </summary>
        public Stock[] Stocks { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public Location[] Locations { get; set; }
    }

    [Serializable]
    public class Stock
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名字
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
    }

    [Serializable]
    public class Location
    {
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string StockCode { get; set; }
        /// <summary>
        /// 库位编码
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 容量
        /// </summary>
        public long FullNumber { get; set; }
        /// <summary>
        /// 区
        /// </summary>
        public string District { get; set; }
    }

    /// <summary>
    /// Code is read together with Type, so the same code may belong to a warehouse or to another
    /// kind of record.
    /// </summary>
    [Serializable]
    public class StockDeleteInfo : RequestBase
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
    }
    #endregion

    public class Defects
    {
        /// <summary>
        /// 工站类型
        /// </summary>
        public string StationType { get; set; }

        public List<DefectList> DefectList { get; set; }
    }

    /// <summary>
    /// Despite the plural name, one instance is one defect record; Defects groups these under a
    /// station type.
    /// </summary>
    public class DefectList
    {
        /// <summary>
        /// 栈板号
        /// 工站TestMAT/AOI的传栈板号
        /// </summary>
        public string SerialNbr { get; set; }
        /// <summary>
        /// wksId
        /// </summary>
        public string WksId { get; set; }
        /// <summary>
        /// 工序
        /// </summary>
        public string ProcessCode { get; set; }
        /// <summary>
        /// 工序名
        /// </summary>
        public string ProcessCodeDesc { get; set; }
        /// <summary>
        /// 测试时间YYYY-MM-DD HH:mm:ss
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 缺陷描述
        /// </summary>
        public string DefectGroupDesc { get; set; }
        /// <summary>
        /// 缺陷类型
        /// </summary>
        public string DefectTypeDesc { get; set; }
        /// <summary>
        /// 缺陷位置
        /// </summary>
        public string DefectPosition { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// 工单
        /// </summary>
        public string Workorder { get; set; }
        /// <summary>
        /// 产品型号
        /// </summary>
        public string ProductCode { get; set; }
    }

    #region Base

    [Serializable]
    public class RequestBase
    {
        /// <summary>
        /// Virtual so derived requests can override how the profile is read or stored. Every
        /// request type below inherits it, including batch, account and stock requests.
        /// </summary>
        public virtual string Profile { get; set; }
    }

    [Serializable]
    public class ResponseBase
    {
    }
    #endregion
}
