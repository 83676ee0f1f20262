/*
 * Pallet query row with number, specification and customer. The quantity is rounded through
 * Round(6) whenever it is set.
 */
using Apewer.Source;

namespace One.Wms
{
    [Table(AllProperties = true)]
    public class PDAQueryPalletsModel
    {
        /// <summary>
        /// 栈板号
        /// </summary>
        public string PalletNbr { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string Specification { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        public string Customer { get; set; }

        private double _Qty;

        /// <summary>
        /// 栈板数量
        /// </summary>
        public double PalletQty
        {
            get { return _Qty; }
            // Because the setter rounds, PalletQty always returns the rounded value and never the
            // value that was assigned.
            set { _Qty = value.Round(6); }
        }
    }
}
