/*
 * Supplier requests and responses: a delete request by code, an add request, and WmsSupplierOpen,
 * whose Records list holds WmsSupplierResponse rows.
 */
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.WmsSupplier
{
    #region 请求模型
    class Request
    {

    }



    public class DeleteWmsSupplierRequest
    {
        public string Code { get; set; }
    }

    public class AddWmsSupplierRequest
    {
        public string Code { get; set; }

        /// <summary>
        /// Status defaults to 1 when not set.
        /// </summary>
        public int Status { get; set; } = 1;

        public string Name { get; set; }

        public string Country { get; set; }

        public string Region { get; set; }

        public string Address { get; set; }

        public string OAId { get; set; }
    }
    #endregion

    #region 响应模型
    class Response
    {

    }


    public class WmsSupplierOpen : ResponseBase
    {
        public List<WmsSupplierResponse> Records { get; set; }
    }

    public class WmsSupplierResponse
    {
        public string Key { get; set; }

        /// <summary>
        /// Status is long here but int on AddWmsSupplierRequest, so copying a record back into a
        /// request needs an explicit cast.
        /// </summary>
        public long Status { get; set; }

        public string Country { get; set; }

        public string Region { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string OaId { get; set; }

        public string Address { get; set; }
        /// <summary>
        /// Contact and Phone appear only on the response row, not on the add request.
        /// </summary>
        public string Contact { get; set; }
        public string Phone { get; set; }
    }



    #endregion

}
