/*
 * Maps wh_move_order rows and derives from RmRecord, unlike the WhRecord-based rows beside it.
 * Besides the text keys arrival_key, batch_key and OutOrderKey, it holds Integer status and type
 * columns. It also holds a block of text Ncc fields: storage-in and storage-out codes, a result,
 * an error message and a returned number.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_move_order; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_move_order", "wh")]
    public class WhMoveOrder : RmRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string arrival_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string batch_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string create_time { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string material_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string moveorder { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string nccStorageInCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string out_factory { get; set; }

        [Column("outorder_key", ColumnType.NVarChar, 191)]
        public string OutOrderKey { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string remark { get; set; }

        /// <summary>
        /// status and type are Integer columns with no initializer, so they start at 0 on a new
        /// object until a caller sets them.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int status { get; set; }

        [Column(ColumnType.Integer)]
        public int type { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string user_key { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string user_name { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccErrMsg { get; set; }

        /// <summary>
        /// NccResult is text on this row, whereas WhOtherStockIn, WhReturnBill and several logs
        /// declare it as an Integer column. Values moved between these rows must be converted
        /// between string and int.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string NccResult { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string nccStorageOutCode { get; set; }
    }
}
