namespace One.MesGroup.Web.Model {
    /// <summary>
    /// 销售合同数据
    /// </summary>
    public class SaleDataRequest {

        /// <summary>
        /// 合同编号
        /// </summary>
        public string contract_no { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string bill_no { get; set; }

        /// <summary>
        /// 合同数量
        /// </summary>
        public long require_qty { get; set; }

        /// <summary>
        /// 需求功率
        /// </summary>
        public double require_power { get; set; }

        /// <summary>
        /// 产品型号
        /// </summary>
        public string product_code { get; set; }

        /// <summary>
        /// 标称功率
        /// </summary>
        public string power_range { get; set; }

        /// <summary>
        /// 认证要求
        /// </summary>
        public string certification_form { get; set; }

        /// <summary>
        /// 分档要求
        /// </summary>
        public string grading_require { get; set; }

        /// <summary>
        /// 商标要求
        /// </summary>
        public string label_form { get; set; }

        /// <summary>
        /// 电池片颜色要求
        /// </summary>
        public string cell_appearance { get; set; }

        /// <summary>
        /// 接线盒类型
        /// </summary>
        public string jxbox { get; set; }

        /// <summary>
        /// 是否相容组件
        /// </summary>
        public string backplane { get; set; }

        /// <summary>
        /// 边框颜色类型
        /// </summary>
        public string border_form { get; set; }

        /// <summary>
        /// EVA供应商
        /// </summary>
        public string EVA { get; set; }

        /// <summary>
        /// 玻璃供应商
        /// </summary>
        public string glass { get; set; }

    }
}
