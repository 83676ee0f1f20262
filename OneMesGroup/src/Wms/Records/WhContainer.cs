/*
 * Maps one wh_container row onto properties the Table and Column attributes tie to columns. The
 * row holds code, batch, grades, module details, creator, transport and status. Beside the columns
 * it carries objects attached after a query (Batch, Creator, Transport, Order, Pallets), the first
 * three paired with a stored key. It also has derived views: status forwards to Status, StatusEnum
 * reads Status as WhContainerStatus, and UpdatedLucid formats the inherited Updated value.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_container; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_container", "wh")]
    public class WhContainer : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string BarType { get; set; }

        /// <summary>所属批次（查询后附加）。</summary>
        public WhDeliveryBatch Batch { get; set; }

        /// <summary>
        /// BatchKey is the stored reference. Batch is null until code attaches it, and setting
        /// Batch does not change BatchKey.
        /// </summary>
        [Column("batch_key", ColumnType.NVarChar, 191)]
        public string BatchKey { get; set; }

        /// <summary>
        /// bill_code and BillCode, like bill_date and BillDate, are separate properties, each with
        /// its own Column attribute, so writing one leaves the other as it was.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string bill_code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string bill_date { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BillCode { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string BillDate { get; set; }

        [Column("cell_type", ColumnType.NVarChar, 191)]
        public string CellType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CodePrefix { get; set; }

        /// <summary>
        /// CodeSN is a long kept beside Code and CodePrefix, and nothing in this class builds Code
        /// from the other two.
        /// </summary>
        [Column(ColumnType.Long)]
        public long CodeSN { get; set; }

        /// <summary>创建者（查询后附加）。</summary>
        public MesGroup.Account.User Creator { get; set; }

        [Column("creator_key", ColumnType.NVarChar, 191)]
        public string CreatorKey { get; set; }

        [Column("current_grade", ColumnType.NVarChar, 191)]
        public string CurrentGrade { get; set; }

        [Column("final_grade", ColumnType.NVarChar, 191)]
        public string FinalGrade { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Frame { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string Jbox { get; set; }

        [Column("module_color", ColumnType.NVarChar, 191)]
        public string ModuleColor { get; set; }

        [Column(ColumnType.Long)]
        public long ModulesCount { get; set; }

        [Column("module_spec", ColumnType.NVarChar, 191)]
        public string ModuleSpec { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string NccReturnNO { get; set; }

        /// <summary>
        /// Pallets has no Column attribute and is null until code assigns it.
        /// </summary>
        public WhPackPallets[] Pallets { get; set; }

        /// <summary>更新时间的文本（按此排序）。</summary>
        public string UpdatedLucid => Apewer.ClockUtility.DateTime(Updated).Lucid();

        [Column("power_grade", ColumnType.NVarChar, 191)]
        public string PowerGrade { get; set; }

        /// <summary>
        /// ready_stamp is text while ReadyStamp is a long; they are separate properties, and
        /// nothing here converts between them.
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string ready_stamp { get; set; }

        [Column(ColumnType.Long)]
        public long ReadyStamp { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string SerialFinalGrade { get; set; }

        /// <summary>
        /// status has no Column attribute and forwards to Status, so both spellings read and write
        /// the one stored value.
        /// </summary>
        public int status { get => Status; set => Status = value; }

        [Column(ColumnType.Integer)]
        public int Status { get; set; }

        /// <summary>
        /// Casts Status with no range check. For example, 3 gives SHIPPED, which is also named
        /// Completed and 已发货, while 0 or 13 yields a value with no named member.
        /// </summary>
        public WhContainerStatus StatusEnum => (WhContainerStatus)Status;

        [Column(ColumnType.NVarChar, 191)]
        public string StockName { get; set; }

        [Column("transport_key", ColumnType.NVarChar, 191)]
        public string TransportKey { get; set; }

        /// <summary>运输信息（查询后附加）。</summary>
        public WhTransport Transport { get; set; }

        /// <summary>发货单（查询后附加）。</summary>
        public WhDeliveryOrder Order { get; set; }
    }
}
