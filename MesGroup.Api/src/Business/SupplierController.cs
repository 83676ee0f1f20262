/*
 * Supplier endpoints that read the code parameter where needed and call one shared Service. Each
 * puts the service result into the response with SetData and returns null, so errors surface only
 * through that data.
 */
using Apewer;
using Apewer.Web;
using One.MesGroup.Account;
using One.MesGroup.Business;
using One.MesGroup.Open.Models.WmsSupplier;

namespace One.MesGroup.Web.Business
{
    /// <summary>
    /// 供应商管理
    /// </summary>
    [Caption("供应商管理控制器")]
    [Api("Supplier")]
    public class SupplierController : ControllerBase
    {
        private Service service = new Service();
        [Caption("获取供应商列表")]
        public string GetSupplierList()
        {
            var data = service.ListSupplier();
            this.Response.SetData(data);
            return null;
        }

        [Caption("根据供应商代码获取供应商列表")]
        public string GetSupplierByCode()
        {
            var code = this.Request.Parameter("code");
            var data = service.ListSupplierByCode(code);
            this.Response.SetData(data);
            return null;
        }

        [Caption("删除指定供应商")]
        public string DeleteSupplierByCode()
        {
            var code = this.Request.Parameter("code");
            // Deletion goes through a request object holding only the code. The service result is
            // returned as data rather than as a string message.
            var request = new DeleteWmsSupplierRequest();
            request.Code = code;
            var data = this.service.DeleteWmsSupplier(request);
            this.Response.SetData(data);
            return null;
        }

        [Caption("新增或修改供应商信息")]
        public string AddOrEditSupplierByCode()
        {
            var code = this.Request.Parameter("code");
            var name = this.Request.Parameter("name");
            var address = this.Request.Parameter("address");
            var oaId = this.Request.Parameter("oaid");
            var lists = service.ListSupplierByCode(code);
            var suppliers = new WmsSupplierResponse();
            var request = new AddWmsSupplierRequest();
            request.Code = code;
            request.Name = name;
            request.Address = address;
            request.OAId = oaId;
            // Upsert keyed by code: if the code lookup returns any supplier, the request updates
            // it; otherwise a new supplier is added. The same request carries code, name, address
            // and OA id in both branches, so the initial empty response object is always replaced.
            if (lists.Length > 0)
            {
                suppliers = this.service.UpdateWmsSupplier(request);
            }
            else
            {
                suppliers = this.service.AddWmsSupplier(request);
            }
            this.Response.SetData(suppliers);
            return null;
        }

    }
}
