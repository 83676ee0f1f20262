/*
 * Holds the receive-bill form identifier and classes that mirror the nested JSON of a viewed
 * receive bill: header, finance info, entry lines, per-line tax rows and the referenced records.
 * References follow one pattern: a *_Id long that defaults to 0, next to a detail object of the
 * same base name carrying Id, Number and names. Names appear both as Key/Value pairs and as
 * per-locale MultiLanguageText rows. Property names mirror response keys, so renaming one changes
 * what it binds to under name-based serialization.
 */
using System;
using System.Collections.Generic;
using Apewer;


namespace One.MesGroup.VelriVex.Models.MReceiptOrd
{
    /// <summary>
    /// 物料接收
    /// </summary>
    public class MaterialReceiptOrd
    {
        /// <summary>
        /// Form identifier for receive bills; reading it needs an instance.
        /// </summary>
        public readonly string FormId = "PUR_ReceiveBill"; //采购收料标识

    }

    /// <summary>
    /// Top-level shape: a status next to the bill header in Result.
    /// </summary>
    [Serializable]
    public class MReceiptViewResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public MReceiptOrdView Result { get; set; } //返回报头信息
    }
    /// <summary>
    /// 返回报头信息
    /// </summary>
    [Serializable]
    public class MReceiptOrdView
    {
        public long Id { get; set; } //报头信息ID


        public string FFormId { get; set; } //业务对象


        public string BillNo { get; set; } //单据编号

        /// <summary>
        /// In the header, the department and person references are only *_Id longs with no detail
        /// objects, unlike the finance and entry classes.
        /// </summary>
        public long ReceiveDeptId_Id { get; set; } = 0; //收料部门


        public long ReceiverId_Id { get; set; } = 0;//收料人

        public long PurDeptId_Id { get; set; } = 0;//采购部门


        public long PurchaserId_Id { get; set; } = 0;//采购员

        /// <summary>
        /// Finance info and entry lines are lists with no initializer, so they stay null unless the
        /// response fills them.
        /// </summary>
        public List<ReceivefinanceInfo> Receivefinance { get; set; }//应视财务信息


        public List<PurReceiveEntryDetail> PUR_ReceiveEntry { get; set; }//采购信息分录

    }

    /// <summary>
    /// 应视财务信息
    /// </summary>
    [Serializable]
    public class ReceivefinanceInfo
    {
        public long Id { get; set; }//应视财务财务信息ID

        /// <summary>
        /// 价格点
        /// </summary>
        public string PricePoint { get; set; }

        /// <summary>
        /// Each *_Id long defaults to 0, and the detail object below it carries the same record's
        /// Id, Number and names.
        /// </summary>
        public long SettleOrgId_Id { get; set; } = 0;//结算组织ID

        /// <summary>
        /// 结算组织
        /// </summary>
        public ReceivefaceInfoDetail SettleOrgId { get; set; }


        public long SettleCurrId_Id { get; set; } = 0; //结算币别ID

        /// <summary>
        /// 结算币别
        /// </summary>
        public ReceivefaceInfoDetail SettleCurrId { get; set; }


        public long LocalCurrId_Id { get; set; } = 0; //本位币ID

        /// <summary>
        /// 本位币
        /// </summary>
        public ReceivefaceInfoDetail LocalCurrId { get; set; }


        public long ExchangeTypeId_Id { get; set; } = 0;//汇率类型ID

        /// <summary>
        /// 汇率类型
        /// </summary>
        public ReceivefaceInfoDetail ExchangeTypeId { get; set; }


        public double ExchangeRate { get; set; } = 0; //汇率表里获取过来的
    }

    /// <summary>
    /// One shared shape for the settle org, settle currency, local currency and exchange-rate type
    /// references in ReceivefinanceInfo.
    /// </summary>
    [Serializable]
    public class ReceivefaceInfoDetail
    {
        public long Id { get; set; }

        public long msterID { get; set; } = 0;
        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }

        /// <summary>
        /// Names are held twice: as Key/Value pairs here and as per-locale rows in
        /// MultiLanguageText.
        /// </summary>
        public List<NameDetail> Name { get; set; }
        public string Number { get; set; } //编码
    }

    [Serializable]
    public class NameDetail
    {
        public long Key { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class MultiLanguageTextDetail
    {

        /// <summary>
        /// One row per locale, shared by every detail class in this file; Specification is part of
        /// the row alongside Name.
        /// </summary>
        public long PkId { get; set; }
        public long LocaleId { get; set; }
        public string Name { get; set; } //名称
        public string Specification { get; set; } //规格型号
    }


    //采购信息分录
    [Serializable]
    public class PurReceiveEntryDetail
    {
        /// <summary>
        /// One receive line. Numeric fields with initializers start at 0 and flags start at false,
        /// so a value the response omits reads as zero or false.
        /// </summary>
        public long Id { get; set; }

        public long Seq { get; set; } = 0;

        public MaterialIDDetail MaterialID { get; set; } //物料编码

        public string OwnerTypeId { get; set; }//货主类型

        public long OwnerId_Id { get; set; } = 0; //货主ID

        public OwnerIdDetail OwnerId { get; set; } //货主


        public double ActReceiveQty { get; set; } = 0; //实到数量

        /// <summary>
        /// 采购单位
        /// </summary>
        public long PriceUnitId_Id { get; set; } = 0; //采购单位ID

        public PriceUnitIdDetail PriceUnitId { get; set; }//采购单位

        /// <summary>
        /// 单价
        /// </summary>
        public double Price { get; set; } = 0;


        /// <summary>
        /// 仓库
        /// </summary>
        public long StockID_Id { get; set; } = 0; //仓库

        public StockIDDetail StockID { get; set; }


        public long StockLocId_Id { get; set; } = 0; //仓位ID

        /// <summary>
        /// 仓位
        /// </summary>
        public StockLocIdDetail StockLocId { get; set; }


        /// <summary>
        /// 赠品
        /// </summary>
        public bool GiveAway { get; set; } = false;


        /// <summary>
        /// 辅助单位id
        /// </summary>
        public long ExtAuxUnitId_Id { get; set; } = 0;


        /// <summary>
        /// 辅助单位
        /// </summary>
        public ExtAuxUnitIdDetail ExtAuxUnitId { get; set; }




        public double ExtAuxUnitQty { get; set; } = 0; //辅助数量


        /// <summary>
        /// 更新即时库存
        /// </summary>
        public bool IsReceiveUpdateStock { get; set; } = false;



        public double PriceBaseQty { get; set; } = 0; //库存数量




        /// <summary>
        /// MaterialPurchase and PUR_RECEIVEENTRY_TAX are nested lists with no initializer and
        /// remain null unless filled.
        /// </summary>
        public List<MaterialPurchaseDetail> MaterialPurchase { get; set; } //采购辅助属性信息






        /// <summary>
        /// 含税单价
        /// </summary>
        public double TaxPrice { get; set; }

        /// <summary>
        /// 税率%
        /// </summary>
        public double TaxRate { get; set; }

        /// <summary>
        /// 折扣%
        /// </summary>
        public double DiscountRate { get; set; }

        /// <summary>
        /// 折前总金额
        /// </summary>
        public double AllAmountExceptDisCount { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public double PriceDiscount { get; set; } = 0; //优惠价格


        /// <summary>
        /// 折扣额
        /// </summary>
        public double RejectsDiscountAmount { get; set; } = 0;


        /// <summary>
        /// 源单分录内码
        /// </summary>
        public long SalOutStockEntryId { get; set; } = 0;

        /// <summary>
        /// SUBREQBILLSEQ and SUBREQENTRYID keep their upper-case names as written; both default to
        /// 0.
        /// </summary>
        public long SUBREQBILLSEQ { get; set; } = 0;

        /// <summary>
        /// 委外出库通知单id
        /// </summary>
        public long SUBREQENTRYID { get; set; } = 0;


        public List<PURRECEIVEENTRYTAXDetail> PUR_RECEIVEENTRY_TAX { get; set; }//税率
    }

    /// <summary>
    /// 采购信息分录子表
    /// </summary>
    [Serializable]
    public class PURRECEIVEENTRYTAXDetail
    {
        /// <summary>
        /// One tax row of an entry line. Its percentages and amounts are doubles without
        /// initializers, so they start at 0.
        /// </summary>
        public long Id { get; set; }

        public long Seq { get; set; } = 0;

        public long TaxRateId_Id { get; set; } = 0; //税率ID

        /// <summary>
        /// 税率(%)
        /// </summary>
        public double TaxRate { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public double TaxAmount { get; set; }

        /// <summary>
        /// 成本分摊比例%
        /// </summary>
        public double CostPercent { get; set; }

        /// <summary>
        /// 成本分摊成本
        /// </summary>
        public double CostAmount { get; set; }

        /// <summary>
        /// 征税
        /// </summary>
        public bool VAT { get; set; } = false;


        /// <summary>
        /// 销售方代扣代缴
        /// </summary>
        public bool SellerWithholding { get; set; } = false;
        /// <summary>
        /// 购买方代扣代缴
        /// </summary>
        public bool BuyerWithholding { get; set; } = false;
    }






    /// <summary>
    /// 采购辅助明细属性信息实体
    /// </summary>
    [Serializable]
    public class MaterialPurchaseDetail
    {
        /// <summary>
        /// Purchase-side unit settings of a line. ReceiveMinScale and ReceiveMaxScale default to 0,
        /// and each unit comes as an *_Id long plus a detail object.
        /// </summary>
        public long Id { get; set; }

        public long PurchaseUnitID_Id { get; set; } = 0;

        /// <summary>
        /// 采购单位
        /// </summary>
        public PurchaseUnitIDDetail PurchaseUnitID { get; set; }



        public double ReceiveMinScale { get; set; } = 0;
        public double ReceiveMaxScale { get; set; } = 0;


        public long PurchasePriceUnitId_Id { get; set; } = 0;

        /// <summary>
        /// 采购计价单位
        /// </summary>
        public PurchasePriceUnitIdDeatail PurchasePriceUnitId { get; set; }

    }

    /// <summary>
    /// 采购计价单位
    /// </summary>
    [Serializable]
    public class PurchasePriceUnitIdDeatail
    {
        /// <summary>
        /// This class, spelled as written, has the same fields as PurchaseUnitIDDetail: Id,
        /// msterID, Number and MultiLanguageText.
        /// </summary>
        public long Id { get; set; }
        public long msterID { get; set; } = 0;

        public string Number { get; set; } //编码

        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }

    }

    /// <summary>
    /// 采购单位
    /// </summary>
    [Serializable]
    public class PurchaseUnitIDDetail
    {
        public long Id { get; set; }
        public long msterID { get; set; } = 0;
        public string Number { get; set; } //编码
        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
    }


    /// <summary>
    /// 辅助单位
    /// </summary>
    [Serializable]
    public class ExtAuxUnitIdDetail
    {



        /// <summary>
        /// Same fields as PriceUnitIdDetail, including Precision, RoundType and a UNITCONVERTRATE
        /// list.
        /// </summary>
        public long Id { get; set; }


        public long msterID { get; set; } = 0;
        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称

        public List<NameDetail> Name { get; set; }
        public string Number { get; set; } //编码



        public long Precision { get; set; } = 0;  //金额精度
        public string RoundType { get; set; }   //类型

        public List<UNITCONVERTRATEDetail> UNITCONVERTRATE { get; set; }//方向

    }


    /// <summary>
    /// 仓位
    /// </summary>
    [Serializable]
    public class StockLocIdDetail
    {

        /// <summary>
        /// A location carries OPCODE and a reference named F100001, as written, split into the
        /// usual *_Id long and detail object.
        /// </summary>
        public long Id { get; set; }
        public string OPCODE { get; set; }

        public long F100001_Id { get; set; } = 0;

        public F100001Detail F100001 { get; set; }
    }

    /// <summary>
    /// F100001
    /// </summary>
    [Serializable]
    public class F100001Detail
    {
        public long Id { get; set; }
        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
        public List<NameDetail> Name { get; set; }
        public string Number { get; set; } //编码

        public bool Forbid { get; set; } //禁用状态

    }


    /// <summary>
    /// 仓库
    /// </summary>
    [Serializable]
    public class StockIDDetail
    {
        /// <summary>
        /// DefStockStatusId_Id has no initializer but, being a long, still starts at 0 like the
        /// others.
        /// </summary>
        public long Id { get; set; }
        public long msterID { get; set; } = 0;
        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称


        public List<NameDetail> Name { get; set; }
        public string Number { get; set; } //编码

        public bool IsOpenLocation { get; set; }  //启用库位



        public string StockProperty { get; set; }
        public string StockStatusType { get; set; }



        public long DefStockStatusId_Id { get; set; }  //默认库存状态ID

        /// <summary>
        /// 默认库存状态
        /// </summary>
        public DefStockStatusIdDetail DefStockStatusId { get; set; }


    }

    /// <summary>
    /// 默认库存状态
    /// </summary>
    [Serializable]
    public class DefStockStatusIdDetail
    {
        public long Id { get; set; }
        public long msterID { get; set; } = 0;
        public string Number { get; set; } //编码

        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
        public List<NameDetail> Name { get; set; }
    }

    /// <summary>
    /// 物料计价单位
    /// </summary>
    [Serializable]
    public class PriceUnitIdDetail
    {
        public long Id { get; set; }
        public long msterID { get; set; } = 0;
        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
        public List<NameDetail> Name { get; set; }
        public string Number { get; set; } //编码
        public long Precision { get; set; } = 0;  //金额精度
        public string RoundType { get; set; }   //类型

        public List<UNITCONVERTRATEDetail> UNITCONVERTRATE { get; set; }//方向
    }
    [Serializable]
    public class UNITCONVERTRATEDetail
    {
        /// <summary>
        /// Each conversion row holds only an Id and ConvertType text.
        /// </summary>
        public long Id { get; set; }
        public string ConvertType { get; set; }//方向
    }

    /// <summary>
    /// 货主
    /// </summary>
    [Serializable]
    public class OwnerIdDetail
    {

        public long Id { get; set; }
        public long msterID { get; set; } = 0;
        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
        public List<NameDetail> Name { get; set; }
        public string Number { get; set; } //编码
    }

    /// <summary>
    /// 物料编码
    /// </summary>
    [Serializable]
    public class MaterialIDDetail
    {


        /// <summary>
        /// Spelled msterId here, but msterID in the sibling classes; since names mirror response
        /// keys, keep each spelling as it stands.
        /// </summary>
        public long Id { get; set; }
        public long msterId { get; set; } = 0;

        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
        public List<NameDetail> Name { get; set; }
        public string Number { get; set; } //编码

        public long UseOrgId_Id { get; set; } = 0;  //适用组织


        public UseOrgIdDetail UseOrgId { get; set; }

        /// <summary>
        /// Here Specification is a list of Key/Value names, whereas MultiLanguageTextDetail holds
        /// it as a plain string.
        /// </summary>
        public List<NameDetail> Specification { get; set; }  //规格型号


        public List<MaterialStockDetail> MaterialStock { get; set; }


        public List<MaterialQMDetail> MaterialQM { get; set; }



    }

    /// <summary>
    /// 物料质量信息
    /// </summary>
    [Serializable]
    public class MaterialQMDetail
    {

        public long Id { get; set; }

        public bool CheckIncoming { get; set; }  //来料必检

    }
    /// <summary>
    /// 库存辅助明细属性信息实体
    /// </summary>
    [Serializable]
    public class MaterialStockDetail
    {



        /// <summary>
        /// 库存辅助
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Stock unit reference in the usual *_Id long and detail object pattern.
        /// </summary>
        public long StoreUnitID_Id { get; set; } = 0;  //库存单位ID


        public StoreUnitIDDetail StoreUnitID { get; set; }  //库存单位



    }
    /// <summary>
    /// 库存单位
    /// </summary>
    [Serializable]
    public class StoreUnitIDDetail
    {



        public long Id { get; set; }
        public long msterID { get; set; } = 0;
        public string Number { get; set; } //编码

        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
        public List<NameDetail> Name { get; set; }
    }


    [Serializable]
    public class UseOrgIdDetail
    {

        public long Id { get; set; }
        public string Number { get; set; } //编码

        public List<MultiLanguageTextDetail> MultiLanguageText { get; set; }//多语言名称
        public List<NameDetail> Name { get; set; }
    }




    /// <summary>
    /// Holds Id, Name and UererAccount, named as written.
    /// </summary>
    [Serializable]
    public class CreatorDTO
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string UererAccount { get; set; }
    }
}
