/*
 * Exposes contract endpoints under the Contract API. Each action reads the JSON body or query
 * parameters and hands them to one shared ContractService. It then either returns the service's
 * string result directly, or stores the result with Response.SetData and returns null. Add and
 * edit also pass the caller's Owner name and nick to the service.
 */
using Apewer;
using Apewer.Web;
using One.MesGroup.Account;
using One.MesGroup.Business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Web.Business
{
    [Caption("合同管理控制器")]
    [Api("Contract")]
    public class ContractController : ControllerBase
    {
        private ContractService service = new ContractService();

        [Caption("新增合同")]
        public string AddContract()
        {
            var data = this.Request.Data.Object<ContractRequest>();
            return this.service.AddContract(data, this.Owner.Name, this.Owner.Nick);
        }

        [Caption("编辑合同")]
        public string EditContract()
        {
            var data = this.Request.Data.Object<ContractRequest>();
            return this.service.EditContract(data , this.Owner.Name, this.Owner.Nick);
        }

        [Caption("获取合同列表")]
        public string GetContractList()
        {
            var contractNo = this.Request.Parameter("contractNo");
            var isActive = this.Request.Parameter("isActive");
            // isActive becomes the single status in the filter list. A missing parameter becomes 0
            // through Convert.ToInt32, and non-numeric text throws FormatException.
            var lists = this.service.GetContractList(new List<int> { Convert.ToInt32(isActive) });
            // Filtering by contract number happens in memory after the fetch. An empty contractNo
            // matches every contract, and results are ordered newest SyncTime first.
            lists = lists.Where(a => a.ContractNo.Contains(contractNo)).OrderByDescending(a => a.SyncTime).ToList();
            this.Response.SetData(lists);
            return null;
        }

        [Caption("调整合同状态")]
        public string ChangeContractStatus()
        {
            var contractNo = this.Request.Parameter("contractNo");
            // Only the exact value "1" means active; any other value, or no value, means inactive.
            var isActive = this.Request.Parameter("isActive") == "1" ? true : false;
            return this.service.ChangeContractStatus(contractNo, isActive);
        }
        [Caption("已启用合同号下拉数据")]
        public string GetContractNoOptions()
        {
            var lists = service.GetContractNoList();
            this.Response.SetData(lists);
            return null;
        }

        [Caption("根据合同号获取合同信息")]
        public string GetContractByNo()
        {
            var contractNo = this.Request.Parameter("contractNo");
            var model = this.service.GetContractSingle(contractNo);
            this.Response.SetData(model);
            return null;
        }
        [Caption("删除合同")]
        public string DelteContract()
        {
            var contractNo = this.Request.Parameter("contractNo");
            return this.service.DeleteContract(contractNo);
        }
    }
}
