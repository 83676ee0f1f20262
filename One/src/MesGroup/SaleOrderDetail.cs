/*
 * Record mapping for table biz_sale_order_detail in mes_group, holding one order-demand line:
 * order key and number, an id, demand number, sales area and quantity. Columns are declared
 * through Apewer.Source attributes, with the string fields as VarChar of length 191, and shared
 * record behaviour comes from RecordBase.
 */
using Apewer;
using Apewer.Source;

namespace One.MesGroup
{
    [Caption("生产订单明细表"), Table("biz_sale_order_detail", "mes_group")]
    public class SaleOrderDetail : RecordBase
    {
        /// <summary>
        /// 订单Key值
        /// </summary>
        [Caption("订单Key值"), Column(Apewer.Source.ColumnType.VarChar, 191)]
        public string sale_order_key { get; set; }


        /// <summary>
        /// 生产订单号
        /// </summary>
        [Caption("生产订单号"), Column(Apewer.Source.ColumnType.VarChar, 191)]
        public string sale_order { get; set; }


        /// <summary>
        /// 唯一值ID
        /// </summary>
        [Caption("唯一值ID"), Column(Apewer.Source.ColumnType.VarChar, 191)]
        public string id { get; set; }


        /// <summary>
        /// 订单需求号
        /// </summary>
        [Caption("订单需求号"), Column(Apewer.Source.ColumnType.VarChar, 191)]
        public string pro_req_num { get; set; }


        /// <summary>
        /// 销售区域
        /// </summary>
        [Caption("销售区域"), Column(Apewer.Source.ColumnType.VarChar, 191)]
        public string sales_area { get; set; }

        /// <summary>
        /// 需求数量
        /// </summary>
        [Caption("需求数量"), Column(Apewer.Source.ColumnType.VarChar,191)]
        public long product_num { get; set; }

    }
}
