/*
 * Maps a row of rm_stockout_crossfactory in the rm schema: the header of a stock-out between
 * factories, with bill and transfer numbers, the out and receiving factory, the operators and a
 * status. All properties are NVarChar of length 191. RStockOutCrossFactoryEntry rows carry a
 * ParentId field of their own.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of rm_stockout_crossfactory; columns as the warehouse code reads and writes them.</summary>
    [Table("rm_stockout_crossfactory", "rm")]
    public class RStockOutCrossFactory : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BillNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FactoryTypeCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string FactoryTypeName { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string materialSaleLey { get; set; }

        /// <summary>
        /// Operator and OperatorId sit beside the OutOperator and ReceiveOperator pairs, so a bill
        /// records three operator identities.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Operator { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OperatorId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutFactory { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutFactoryId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutOperator { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string OutOperatorId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiveFactory { get; set; }

        /// <summary>
        /// ReceiveFactoryId is the only property here that names its column explicitly, as
        /// receive_factory_id. Every other property leaves the name to the attribute's default.
        /// </summary>
        [Column("receive_factory_id", ColumnType.NVarChar, 191)]
        public string ReceiveFactoryId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiveOperator { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string ReceiveOperatorId { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Status { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string TransferNo { get; set; }
    }
}
