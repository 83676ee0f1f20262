using One.MesGroup.Business;
using System.Collections.Generic;
using System.Resources;

namespace One.MesGroup.Web.Model {
    /// <summary>
    /// 生产订单数据
    /// </summary>
    public class OrderDataRequest {

        /// <summary>
        /// Property names are kept in snake_case as they stand. When the payload is mapped by name,
        /// renaming one changes the key it binds to.
        /// </summary>
        public string sales_slip_key { get; set; }
        /// <summary>
        /// 销售订单号
        /// </summary>
        public string sale_nbr { get; set; }

        /// <summary>
        /// 销售订单数量
        /// </summary>
        public long sale_num { get; set; }

        /// <summary>
        /// 订单数量
        /// </summary>
        public long product_num { get; set; }

        /// <summary>
        /// 生产工单数量
        /// </summary>
        public long workorder_num { get; set; }

        /// <summary>
        /// 生产基地OA
        /// </summary>
        public string product_factory_oa { get; set; }

        /// <summary>
        /// 交货基地OA
        /// </summary>
        public string delivery_factory_oa { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string customer_code { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string customer { get; set; }

        /// <summary>
        /// 生产计划结束日期
        /// </summary>
        public string product_endtime { get; set;}

        /// <summary>
        /// 订单状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 订单数据状态：生效、已取消
        /// </summary>
        public int data_status { get; set; }

        /// <summary>
        /// 订单创建人工号
        /// </summary>
        public string creater_id { get; set; }

        /// <summary>
        /// 订单创建人姓名
        /// </summary>
        public string creater_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }

        /// <summary>
        /// 合同pk
        /// </summary>
        public string contract_key { get; set; }
        /// <summary>
        /// 合同编号
        /// </summary>
        public string contract_no { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string bill_no { get; set; }

        /// <summary>
        /// 单据状态
        /// 0待执行,
        /// 1正在执行,
        /// 2关闭
        /// </summary>
        public int bill_status { get; set; }

        /// <summary>
        /// 合同数量
        /// </summary>
        public long require_qty { get; set; }

        /// <summary>
        /// 需求功率
        /// </summary>
        public double require_power { get; set; }

        /// <summary>
        /// 需求功率换成MW
        /// </summary>
        public double MW { get; set; }

        /// <summary>
        /// 产品型号
        /// </summary>
        public string product_code { get; set; }

        /// <summary>
        /// 标称功率
        /// </summary>
        public double nominal_power { get; set; }

        /// <summary>
        /// 功率档位
        /// </summary>
        public string power_range { get; set; }


        /// <summary>
        /// 功率下限
        /// </summary>
        public int power_min { get; set; }

        /// <summary>
        /// 功率上限
        /// </summary>
        public int power_max { get; set; }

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
        /// 包装（装箱）要求
        /// </summary>
        public string package_form { get; set; }

        /// <summary>
        /// 交货形式
        /// </summary>
        public string delivery_form { get; set; }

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

        /// <summary>
        /// 合同所属方
        /// </summary>
        public string contract_party { get; set;}

        /// <summary>
        /// 生产订单详细信息
        /// </summary>
        public List<OrderDetail> order_detail { get; set;}
    }

    /// <summary>
    /// One line of order_detail. Its product_num is a long, like the parent's quantities.
    /// </summary>
    public class OrderDetail {
        public string id { get; set; }

        public string product_requirement_number { get; set; }

        public string sales_area { get; set; }

        public long product_num { get; set; }

    }

    /// <summary>
    /// bill_date stays a string, so no date format is checked or converted here.
    /// </summary>
    public class ContainerInfo {
        public string code { get; set; }

        public string bill_code { get; set; }

        public string bill_date { get; set; }
    }

    /// <summary>
    /// One request carries several ord_no values. The list is null if the payload omits it.
    /// </summary>
    public class ShippingSaleProductRequet {
        public List<string> ord_no { get; set; }
    }

    /// <summary>
    /// Several sale_order values are sent in one request. The list is null if absent.
    /// </summary>
    public class OrderInventoryQuantityRequest {
        public List<string> sale_order { get; set; }
    }

    /// <summary>
    /// Most places come as Id and Desc pairs. StopDate and FiringDate are plain strings, so their
    /// format and order are not checked here.
    /// </summary>
    public class AddExceptionTaskRequest {
        public string FactoryId { get; set; }

        public string FactoryName { get; set; }

        public string AreaCode { get; set; }

        public string AreaDesc { get; set; }

        public string LineId { get; set; }

        public string LineDesc { get; set; }

        public string ProcessId { get; set; }

        public string ProcessDesc { get; set; }

        public string WksId { get; set; }

        public string WksDesc { get; set; }

        public string ShiftId { get; set; }

        public string Question { get; set; }

        public string StopDate { get; set; }

        public string FiringDate { get; set; }
    }

    /// <summary>
    /// The two bounds are strings and nothing here enforces that TestTimeBegin precedes
    /// TestTimeEnd.
    /// </summary>
    public class OemModuleSecurityCodeRequest { 
      
        public string TestTimeBegin { get; set;}

        public string TestTimeEnd { get; set;}
    }

}
