/*
 * Describes one stock-conversion line as one property per ERP field: material, auxiliary property,
 * quantity, unit, warehouse, location, status, keeper, owner and serial sub-entries. FUnitID,
 * FKeeperTypeId and FOwnerTypeId come pre-filled, so a new instance carries those values unless a
 * caller overwrites them. FStockLocId stays raw Json.
 */
using System;
using System.Collections.Generic;
using Apewer;

namespace One.MesGroup.VelriVex.Models
{
    /// <summary>
    /// 库存其他操作
    /// </summary>
    [Serializable]
    public class StockConvertEntity
    {
        public string FConvertType { get; set; }

        public ERPNumberBase FMaterialId { get; set; }

        public AuxPropId FAuxPropId { get; set; }

        public double FConvertQty { get; set; }


        /// <summary>
        /// Each instance gets its own default unit object, so changing one entity's unit number
        /// leaves others untouched.
        /// </summary>
        public ERPNumberBase FUnitID { get; set; } = new ERPNumberBase() { FNumber = "Pcs" };

        public ERPNumberBase FStockId { get; set; }

        public Apewer.Json FStockLocId { get; set; }
        
        /// <summary>
        /// 可用
        /// </summary>
        public ERPNumberBase FStockStatus { get; set; }

        public ERPNumberBase FKeeperId { get; set; }

        public string FKeeperTypeId { get; set; } = "BD_KeeperOrg";

        public ERPNumberBase FOwnerId { get; set; }

        public string FOwnerTypeId { get; set; } = "BD_OwnerOrg";

        public List<SalSerialSub> FSerialSubEntity { get; set; }
    }
}
