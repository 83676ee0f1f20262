/*
 * Exposes HTTP actions for customer records that read request parameters, call the shared Service
 * field and put the outcome on Response through SetData before returning null. Lookups by code go
 * through GetCustomerByNccPk. The delete action also accepts a key and returns a message string
 * when nothing matches. The add-or-edit action decides between update and add by whether the code
 * already exists.
 */
using Apewer;
using One.MesGroup.Business;
using One.MesGroup.Open.Models.WmsCustomer;

namespace One.MesGroup.Web.Business {
    [Caption("客户管理控制器")]
    [Api("Customer")]
    public class CustomerController : ControllerBase {
        #region 外观页面

        /// <summary>
        /// One Service instance per controller object, shared by every action below.
        /// </summary>
        Service service = new Service();

        /// <summary>
        /// 获取客户列表
        /// </summary>
        /// <returns></returns>
        [Caption("获取客户列表")]
        public string GetCustomerList() {
            // 查询全部客户
            Customer[] customerList = service.GetCustomerAll();


            Response.SetData(customerList);
            return null;


        }

        /// <summary>
        /// 根据客户代码查询
        /// </summary>
        /// <returns></returns>
        [Caption("根据客户代码获取客户列表")]
        public string GetCustomerByCode() {
            // 按客户代码查询
            string code = Request.Parameter("code");

            Customer customerList = service.GetCustomerByNccPk(code);

            // Wraps the single lookup in an array of length 0 or 1, so the response is list-shaped
            // either way; an unknown code yields an empty array.
            Customer[] data = new Customer[customerList.NotNull() ? 1 : 0];

            if (customerList.NotNull())
            {
                data[0] = customerList;
            }


            Response.SetData(data);
            return null;


        }

        /// <summary>
        /// 根据客户代码删除客户
        /// </summary>
        /// <returns></returns>
        [Caption("删除指定客户")]
        public string DeleteCustomerByCode() {

            string key = Request.Parameter("key");
            string code = Request.Parameter("code");
            //验证客户是否存在
            var customerInfo = service.Get<Customer>(key) ?? service.GetCustomerByNccPk(code);
            // The key lookup is tried first and the code lookup only when it gives null, so the
            // negation here fails only when neither parameter finds a record.
            if (!customerInfo) return "不存在将要删除的记录。";
            // Deletes by the found record's Code rather than the request's code, so a request
            // carrying only a key still deletes the right customer.
            string result = service.DeleteWmsCustomer(customerInfo.Code);
            Response.SetData(result);
            return null;


        }


        /// <summary>
        /// 新增或修改客户信息
        /// </summary>
        /// <remarks>
        /// 新增或修改客户信息
        /// </remarks>
        /// <returns></returns>
        [Caption("新增或修改客户信息")]
        public string AddOrEditCustomerByCode() {

            string code = Request.Parameter("code");
            string name = Request.Parameter("name");
            string country = Request.Parameter("country");
            string region = Request.Parameter("region");
            string oaid = Request.Parameter("oaid");
            var customerInfo = service.GetCustomerByNccPk(code);
            // Placeholder only; both branches below replace it with the service's returned
            // customer.
            Customer data = new Customer();

            WmsAddorUpdateCustomerRequest requestData = new WmsAddorUpdateCustomerRequest();
            requestData.Code = code;
            requestData.Name = name;
            requestData.Country = country;
            requestData.Region = region;
            requestData.OAId = oaid;

            // An existing customer with this code is updated with the same request fields;
            // otherwise a new one is added.
            if (customerInfo.NotNull())
            {
                data = service.UpdateWmsCustomer(requestData);
            }
            else
            {
                data =service.AddWmsCustomer(requestData);
            }
            Response.SetData(data);
            return null;


        }

        #endregion


    }
}
