/*
 * Holds one container key and pallet key pair, a count, and the WhCombine records sharing that
 * pair. The key properties map to NVarChar(191) columns through Apewer.Source Column attributes,
 * but Records has no attribute.
 */
using Apewer.Source;

namespace One.Wms.WhDelivery
{
    public sealed class DuplicatedCombine
    {
        /// <summary>
        /// 集装箱
        /// </summary>
        [Column("container_key", ColumnType.NVarChar, 191)]
        public string ContainerKey { get; set; }

        /// <summary>
        /// 托盘
        /// </summary>
        [Column("pallet_key", ColumnType.NVarChar, 191)]
        public string PalletKey { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Column("count", ColumnType.NVarChar, 191)]
        public int Count { get; set; }

        /// <summary>
        /// 当前操作相同的箱盘数据
        /// </summary>
        public WhCombine[] Records { get; set; }
    }
}
