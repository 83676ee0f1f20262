/*
 * Shapes one entry of a stock-in bill. Scalar fields are mapped to columns of stockinentry, while
 * nested values carry no Column attribute: the ERPNumberBase references, the link array, the
 * serial and tax sub-entity lists and a JSON stock location. InStockEntryLink holds one link from
 * the entry to its source bill. Each new StockInEntry starts with a single link whose rule id is
 * PUR_ReceiveBill-STK_InStock and whose source table name is T_PUR_ReceiveEntry; its source bill
 * id and source id are left null.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.VelriVex.Models
{

    [Table("stockinentry", "mes_group")]
    public class StockInEntry : RecordBase
    {
        [Column("FAllAmountExceptDisCount", ColumnType.NVarChar, 191)]
        public double FAllAmountExceptDisCount { get; set; }

        /// <summary>
        /// Quantities in this class, such as this one and FRealQty, are whole numbers held in int,
        /// while prices, rates and amounts are doubles.
        /// </summary>
        [Column("FAPNotJoinQty", ColumnType.Long)]
        public int FAPNotJoinQty { get; set; }

        /// <summary>
        /// AuxPropId is a nested object with no Column attribute on this class.
        /// </summary>
        public One.MesGroup.VelriVex.Models.AuxPropId FAuxPropId { get; set; }

        [Column("FAuxUnitQty", ColumnType.Long)]
        public int FAuxUnitQty { get; set; }

        [Column("FCheckInComing", ColumnType.Long)]
        public bool FCheckInComing { get; set; }

        [Column("FDiscountRate", ColumnType.NVarChar, 191)]
        public double FDiscountRate { get; set; }

        [Column("FEntryTaxRate", ColumnType.NVarChar, 191)]
        public double FEntryTaxRate { get; set; }

        /// <summary>
        /// References to ERP records such as units, material, owner and stock use ERPNumberBase
        /// from the VelriVex.Models namespace, given by its full name.
        /// </summary>
        public One.MesGroup.VelriVex.Models.ERPNumberBase FExtAuxUnitId { get; set; }

        [Column("FExtAuxUnitQty", ColumnType.Long)]
        public int FExtAuxUnitQty { get; set; }

        [Column("FGiveAway", ColumnType.Long)]
        public bool FGiveAway { get; set; }

        /// <summary>源单（收料通知单）的关联。</summary>
        public InStockEntryLink[] FInStockEntry_Link { get; set; } = new InStockEntryLink[]
        {
            new InStockEntryLink { FInStockEntry_Link_FRuleId = "PUR_ReceiveBill-STK_InStock", FInStockEntry_Link_FSTableName = "T_PUR_ReceiveEntry" }
        };

        [Column("FIsReceiveUpdateStock", ColumnType.Long)]
        public bool FIsReceiveUpdateStock { get; set; }

        [Column("FMaterialDesc", ColumnType.NVarChar, 191)]
        public string FMaterialDesc { get; set; }

        public One.MesGroup.VelriVex.Models.ERPNumberBase FMaterialId { get; set; }

        public One.MesGroup.VelriVex.Models.ERPNumberBase FOWNERID { get; set; }

        /// <summary>
        /// The owner type is a plain string, while the owner itself, FOWNERID, is an ERPNumberBase
        /// reference.
        /// </summary>
        [Column("FOWNERTYPEID", ColumnType.NVarChar, 191)]
        public string FOWNERTYPEID { get; set; }

        [Column("FPrice", ColumnType.NVarChar, 191)]
        public double FPrice { get; set; }

        [Column("FPriceBaseQty", ColumnType.Long)]
        public int FPriceBaseQty { get; set; }

        [Column("FPriceDiscount", ColumnType.NVarChar, 191)]
        public double FPriceDiscount { get; set; }

        public One.MesGroup.VelriVex.Models.ERPNumberBase FPriceUnitID { get; set; }

        [Column("FRealQty", ColumnType.Long)]
        public int FRealQty { get; set; }

        [Column("FRejectsDiscountAmount", ColumnType.NVarChar, 191)]
        public double FRejectsDiscountAmount { get; set; }

        [Column("FRemainInStockBaseQty", ColumnType.Long)]
        public int FRemainInStockBaseQty { get; set; }

        [Column("FRemainInStockQty", ColumnType.Long)]
        public int FRemainInStockQty { get; set; }

        public One.MesGroup.VelriVex.Models.ERPNumberBase FRemainInStockUnitId { get; set; }

        [Column("FRowType", ColumnType.NVarChar, 191)]
        public string FRowType { get; set; }

        /// <summary>
        /// Unlike FInStockEntry_Link, this list has no initializer, so it is null until set.
        /// </summary>
        public List<One.MesGroup.VelriVex.Models.SalSerialSub> FSerialSubEntity { get; set; }

        /// <summary>
        /// This is the source bill's number as text, held beside the structured link in
        /// FInStockEntry_Link.
        /// </summary>
        [Column("FSRCBillNo", ColumnType.NVarChar, 191)]
        public string FSRCBillNo { get; set; }

        public One.MesGroup.VelriVex.Models.ERPNumberBase FStockId { get; set; }

        /// <summary>
        /// The stock location is kept as raw Apewer Json rather than a typed object, so its shape
        /// depends on whoever builds it.
        /// </summary>
        public Apewer.Json FStockLocId { get; set; }

        /// <summary>
        /// Like FSerialSubEntity, this list has no initializer and is null until set.
        /// </summary>
        public List<One.MesGroup.VelriVex.Models.FTaxDetailSubEntityReq> FTaxDetailSubEntity { get; set; }

        [Column("FTaxPrice", ColumnType.NVarChar, 191)]
        public double FTaxPrice { get; set; }

        public One.MesGroup.VelriVex.Models.ERPNumberBase FUnitID { get; set; }

        [Column("FWWPickMtlQty", ColumnType.NVarChar, 191)]
        public double FWWPickMtlQty { get; set; }

        /// <summary>
        /// Lets a record stand in a condition: null is false and any instance is true.
        /// </summary>
        public static implicit operator bool(StockInEntry record) => record != null;
    }


    /// <summary>入库单分录与源单的关联。</summary>
    public class InStockEntryLink
    {
        /// <summary>
        /// This is preset inside the default link of a new StockInEntry; on an InStockEntryLink
        /// built directly, it starts null.
        /// </summary>
        public string FInStockEntry_Link_FRuleId { get; set; }

        public string FInStockEntry_Link_FSTableName { get; set; }

        /// <summary>
        /// The StockInEntry default link leaves this field and FInStockEntry_Link_FSId null.
        /// </summary>
        public string FInStockEntry_Link_FSBillId { get; set; }

        public string FInStockEntry_Link_FSId { get; set; }
    }

}
