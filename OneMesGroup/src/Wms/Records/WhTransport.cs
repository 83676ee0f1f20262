/*
 * Maps one row of wh_transport: a shipment's vehicle, driver, sender and logistics company, the
 * batch, bill, order, container and seal it belongs to, and two long stamps.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_transport; columns as the warehouse code reads and writes them.</summary>
    [Table("wh_transport", "wh")]
    public class WhTransport : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string AutoModel { get; set; }

        /// <summary>
        /// Most properties here name their snake_case column explicitly; AutoModel, CartonNo and
        /// LogisticsCompany give no name in their attribute.
        /// </summary>
        [Column("auto_plate", ColumnType.NVarChar, 191)]
        public string AutoPlate { get; set; }

        [Column("batch_no", ColumnType.NVarChar, 191)]
        public string BatchNo { get; set; }

        [Column("bill_no", ColumnType.NVarChar, 191)]
        public string BillNo { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string CartonNo { get; set; }

        [Column("container_key", ColumnType.NVarChar, 191)]
        public string ContainerKey { get; set; }

        [Column("container_no", ColumnType.NVarChar, 191)]
        public string ContainerNo { get; set; }

        [Column("driver_name", ColumnType.NVarChar, 191)]
        public string DriverName { get; set; }

        /// <summary>
        /// DriverPhone is text, so leading zeros and separators are kept as entered.
        /// </summary>
        [Column("driver_phone", ColumnType.NVarChar, 191)]
        public string DriverPhone { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string LogisticsCompany { get; set; }

        /// <summary>
        /// NoticeStamp and SailStamp are the Long columns notice_stamp and sail_stamp; this class
        /// does no conversion to DateTime.
        /// </summary>
        [Column("notice_stamp", ColumnType.Long)]
        public long NoticeStamp { get; set; }

        [Column("order_code", ColumnType.NVarChar, 191)]
        public string OrderCode { get; set; }

        [Column("sail_stamp", ColumnType.Long)]
        public long SailStamp { get; set; }

        [Column("seal_no", ColumnType.NVarChar, 191)]
        public string SealNo { get; set; }

        [Column("sender_name", ColumnType.NVarChar, 191)]
        public string SenderName { get; set; }
    }
}
