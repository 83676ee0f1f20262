using System;
using Apewer;
using Apewer.Web;
using Apewer.Source;
using One.MesGroup.Account;

// MesGroup.Api 在 Config.HttpPort 上提供服务。
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MesGroup.Api")]

namespace One.MesGroup
{
    /// <summary>
    /// 分页
    /// </summary>
    public class Page
    {
        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        ///每页条数
        /// </summary>    
        public int PageSize { get; set; }
    }
    /// <summary>
    /// Being internal, this class is reachable only from this assembly and the MesGroup.Api friend
    /// assembly declared above.
    /// </summary>
    internal static class Config
    {
        /// <summary>
        /// This is also const, so the same rebuild rule applies to the port.
        /// </summary>
        public const int HttpPort = 8033;

        /// <summary>
        /// Being const, these values are copied into MesGroup.Api when it is compiled. Changing
        /// them requires rebuilding that assembly too.
        /// </summary>
        public const int DenyPassThreshold = 10;
        public const int DenyTicketThreshold = 50;

        /// <summary>
        /// Nothing is cached here. Every read goes straight to Server.Service, so repeated reads
        /// repeat the lookup.
        /// </summary>
        public static string GetConfig(string application, string field)
        {
            return Server.Service.GetConfig(application, field);
        }

        /// <summary>
        /// The service's return string is passed back unchanged. This class adds no checks on
        /// application, field or value.
        /// </summary>
        public static string SetConfig(string application, string field, string value)
        {
            return Server.Service.SetConfig(application, field, value);
        }

    }
    /// <summary>
    /// 订单请求
    /// </summary>
    public class OrderRequestModel
    {

    }
    /// <summary>
    /// 订单请求
    /// </summary>
    [Serializable]
    public class OrderRequest
    {
        /// <summary>
        /// 销售编号
        /// </summary>
        public string demandKey { get; set; }

    }
    /// <summary>
    /// 销售清单
    /// </summary>
    [Serializable]
    public class SaleBillList
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string _key { get; set; }

        /// <summary>
        /// 销售单号
        /// </summary>
        public string bill_no { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public long number { get; set; }


        /// <summary>
        /// 总需求
        /// </summary>
        public long saleNumAll { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        public string customer { get; set; }
    }

    /// <summary>
    /// 合同请求
    /// </summary>
    [Serializable]
    public class ContractRequest
    {
        /// <summary>
        /// 合同号
        /// </summary>
        public string ContractNo { get; set; }

        /// <summary>
        /// 合同类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 客户
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public long Number { get; set; }

        /// <summary>
        /// MW
        /// </summary>
        public string Mw { get; set; } = "";

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 是否生效
        /// </summary>
        public int IsActive { get; set; }

        /// <summary>
        /// 团队
        /// </summary>
        public int Source { get; set; }
    }

    /// <summary>
    /// PageIndex and PageSize come from Page, so one object carries both paging and filter fields.
    /// The int default of IsActive is 0, so an explicit 0 cannot be told apart from an omitted
    /// value.
    /// </summary>
    public class GetContractRequest : Page
    {
        /// <summary>
        /// 合同号
        /// </summary>
        public string ContractNo { get; set; }

        /// <summary>
        /// 是否生效
        /// </summary>
        public int IsActive { get; set; }
    }

    /// <summary>
    /// 订单请求
    /// </summary>
    [Serializable]
    public class SaveOrderRequest
    {
        /// <summary>
        /// 批量货单标识
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// 销售单标识
        /// </summary>
        public string sales_slip_key { get; set; }
        /// <summary>
        /// 销售单编号
        /// </summary>
        public string sale_nbr { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public long sale_num { get; set; }
        /// <summary>
        /// 产品数量
        /// </summary>
        public long product_num { get; set; }
        /// <summary>
        /// 产品厂区
        /// </summary>
        public string product_factory { get; set; }
        /// <summary>
        /// 交付厂区
        /// </summary>
        public string delivery_factory { get; set; }
        /// <summary>
        /// 产品截稿时间
        /// </summary>
        public string product_endtime { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }
    }
    /// <summary>
    /// Every field, including quantities, powers and dates, is a string. Binding therefore does no
    /// numeric or date parsing, and values reach the consumer exactly as sent and must be converted
    /// there.
    /// </summary>
    [Serializable]
    public class SaveSalerequireModel
    {
        /// <summary>
        /// 合同编号
        /// </summary>
        public string contract_key { get; set; }
        /// <summary>
        /// 合同号
        /// </summary>
        public string contract_no { get; set; }
        /// <summary>
        /// 需求主键
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string billno { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string require_qty { get; set; }
        /// <summary>
        /// 需求功率
        /// </summary>
        public string require_power { get; set; }
        /// <summary>
        /// 小订单标识
        /// </summary>
        public string mw { get; set; }
        /// <summary>
        /// 规格编号
        /// </summary>
        public string product_code { get; set; }
        /// <summary>
        /// 规格描述
        /// </summary>
        public string specification { get; set; }
        /// <summary>
        /// 公称功率
        /// </summary>
        public string nominal_power { get; set; }
        /// <summary>
        /// 交付日期
        /// </summary>
        public string delivery_time { get; set; }
        /// <summary>
        /// 功率范围标识 一般1或2
        /// </summary>
        public string power_range { get; set; }
        /// <summary>
        /// 功率范围下限
        /// </summary>
        public string power_min { get; set; }
        /// <summary>
        /// 功率范围上限
        /// </summary>
        public string power_max { get; set; }
        /// <summary>
        /// 认证形式：
        /// </summary>
        public string certification_form { get; set; }
        /// <summary>
        /// 分档要求：
        /// </summary>
        public string grading_require { get; set; }
        /// <summary>
        /// 标签形式：
        /// </summary>
        public string label_form { get; set; }
        /// <summary>
        /// 电池片外观：
        /// </summary>
        public string cell_appearance { get; set; }
        /// <summary>
        /// 包装形式：
        /// </summary>
        public string package_form { get; set; }
        /// <summary>
        /// 接线盒：
        /// </summary>
        public string jxbox { get; set; }
        /// <summary>
        /// 交付形式：
        /// </summary>
        public string delivery_form { get; set; }
        /// <summary>
        /// 背板：
        /// </summary>
        public string backplane { get; set; }
        /// <summary>
        /// EVA(样本)：
        /// </summary>
        public string eva { get; set; }
        /// <summary>
        /// 边框形式：
        /// </summary>
        public string border_form { get; set; }
        /// <summary>
        /// 玻璃(样本)：
        /// </summary>
        public string glass { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }
    }

}
