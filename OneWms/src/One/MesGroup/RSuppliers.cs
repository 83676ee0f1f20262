using Apewer.Source;
using System;

namespace One.MesGroup
{
    /// <summary>
    /// Each row of the rm_suppliers table maps to one instance; Id exposes the Key inherited from
    /// RecordBase, so the record's primary key comes from the base class rather than a column
    /// declared here. Status is an int and Debt a nullable decimal, yet both are declared as
    /// NVarChar(191) columns like the strings, so values go through the text column type; a null
    /// Debt means no payable amount is recorded.
    /// </summary>
    [Table("rm_suppliers")]
    public class RSuppliers : RecordBase
    {
        /// <summary>
        /// 获取主键。
        /// </summary>
        public string Id => Key;

        /// <summary>
        /// 编号。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        /// <summary>
        /// 名称。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        /// <summary>
        /// 类型。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Type { get; set; }

        /// <summary>
        /// 类型名称。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string TypeName { get; set; }

        /// <summary>
        /// 状态。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public int Status { get; set; }

        /// <summary>
        /// 应付订单总金额。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public decimal? Debt { get; set; }

        /// <summary>
        /// 联系人。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Contact { get; set; }

        /// <summary>
        /// 联系人电话。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string Telephone { get; set; }

        /// <summary>
        /// 联系人地址。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string ContactAddress { get; set; }

        /// <summary>
        /// 创建时间。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string CreateTime { get; set; }

        /// <summary>
        /// 创建人 ID 。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserId { get; set; }

        /// <summary>
        /// 创建人。
        /// </summary>
        [Column(ColumnType.NVarChar, 191)]
        public string CreateUserName { get; set; }
    }
}
