using One.Excel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace One.MesReport.Model
{
    /// <summary>
    /// 销售订单来源分类
    /// </summary>
    public class SaleOrderTypeInfo
    {
        /// <summary>
        /// 销售订单
        /// </summary>
        public string sale_order { get; set; }

        /// <summary>
        /// 来源分类代码
        /// </summary>
        public string SourceGroup_Code { get; set; }

        /// <summary>
        /// 来源分类描述
        /// </summary>
        public string Source_Desc { get; set; }
    }
}
