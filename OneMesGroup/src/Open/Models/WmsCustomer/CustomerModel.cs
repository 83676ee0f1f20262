/*
 * Customer requests and responses: a detail request by code, an add-or-update request, and a list
 * response whose Records array holds Customer from One.MesGroup.Business.
 */
using One.MesGroup.Business;

namespace One.MesGroup.Open.Models.WmsCustomer
{
    #region 请求模型
    class Request
    {

    }




    public class WmsCustomerDetailRequest
    {
        public string Code { get; set; }
    }

    public class WmsAddorUpdateCustomerRequest
    {
        public string Code { get; set; }

        /// <summary>
        /// Status defaults to 1, so an add-or-update that omits it sends 1.
        /// </summary>
        public int Status { get; set; } = 1;

        public string Name { get; set; }

        public string Country { get; set; }

        public string Region { get; set; }

        public string OAId { get; set; }
    }
    #endregion


    #region 响应模型
    class Response
    {

    }
    public class WmsListCustomerResponse : ResponseBase { 

        public Customer[] Records { get; set; }
    }

    #endregion



}
