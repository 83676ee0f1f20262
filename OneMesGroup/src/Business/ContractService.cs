/*
 * Reads contracts through ContractAccessor, which only returns rows with _flag = 1, and shapes
 * them into ContractResponse or ContractOptionResponse objects for callers. Codes for type and
 * customer are turned into descriptions using one dictionary of OptionSource entries keyed by
 * Code, loaded from Dao on each read. Writes go through Dao: a change-log row is inserted before
 * each add or edit, and status change, delete, add and edit return the string result of the final
 * Dao call or a message when the contract number is missing or taken.
 */
using Apewer.Source.Putting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Business
{
    /// <summary>
    /// Each method opens its own ContractAccessor in a using block for lookups, while inserts,
    /// updates and deletes use the service's Dao.
    /// </summary>
    public class ContractService : ServiceBase<ContractAccessor>
    {
        /// <summary>
        /// 获取合同单号下拉框
        /// </summary>
        /// <returns></returns>
        public List<ContractOptionResponse> GetContractNoList()
        {
            using (var la = new ContractAccessor())
            {
                // Only contracts whose enabled value is 1 are offered as options.
                var contractList = la.GetContractByStatus(new List<int>() { 1 });
                return contractList.Select(a => new ContractOptionResponse() { Key = a.Key, ContractNo = a.ContractNo }).ToList();
            }
        }

        /// <summary>
        /// 获取合同列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<ContractResponse> GetContractListByPage(GetContractRequest request, out int total)
        {
            total = 0;
            List<ContractResponse> response = new List<ContractResponse>();
            using (var la = new ContractAccessor())
            {
                // All matching rows are loaded and then filtered and paged in memory, so the
                // database query is not limited to one page.
                var contractList = la.GetContractByStatus(new List<int>() { request.IsActive });
                //模糊搜索
                contractList = contractList.Where(a => a.ContractNo.Contains(request.ContractNo)).ToList();
                // The total is counted after the text filter but before paging, so it reflects all
                // matches rather than the page size.
                total = contractList.Count;
                // With PageIndex 2 and PageSize 10 and 25 matches, 10 rows are skipped and rows 11
                // to 20 are returned while total stays 25.
                contractList = contractList.Skip((request.PageIndex - 1) * request.PageSize).Take(request.PageSize).ToList();
                // ToDictionary throws if two options share the same Code.
                var options = Dao.Query<Option.OptionSource>(1).ToDictionary(a => a.Code);
                contractList.ForEach(a => { response.Add(handleContractResponse(a, options)); });
            }
            return response;
        }

        /// <summary>
        /// 获取所有结果集
        /// </summary>
        /// <returns></returns>
        public List<ContractResponse> GetContractList(List<int> status)
        {
            List<ContractResponse> response = new List<ContractResponse>();
            using (var la = new ContractAccessor())
            {
                var contractList = la.GetContractByStatus(status);
                var options = Dao.Query<Option.OptionSource>(1).ToDictionary(a => a.Code);
                contractList.ForEach(a => { response.Add(handleContractResponse(a, options)); });
            }
            return response;
        }

        /// <summary>
        /// Looks up both the type code and the customer code in the same options dictionary; an
        /// empty code or one not in the dictionary yields an empty description instead of null.
        /// Creator is joined as id and name, so CreatorId 7 and Creator admin give "7|admin".
        /// </summary>
        public ContractResponse handleContractResponse(Contract contract, Dictionary<string, Option.OptionSource> options)
        {
            /*字典 获取描述*/
            string type = null;
            if (contract.Type.NotEmpty() && options.TryGetValue(contract.Type, out Option.OptionSource type2))
            {
                type = type2?.Description;
            }
            string customer = null;
            if (contract.Customer.NotEmpty() && options.TryGetValue(contract.Customer, out Option.OptionSource customer2))
            {
                customer = customer2?.Description;
            }
            return new ContractResponse()
            {
                Key = contract.Key,
                ContractNo = contract.ContractNo,
                ContractType = contract.Type,
                ContractTypeDesc = type ?? "",
                Customer = contract.Customer,
                CustomerDesc = customer ?? "",
                Number = contract.Number,
                Mw = contract.Mw,
                IsEnable = contract.Enabled,
                Remark = contract.Remark,
                SyncTime = contract.SyncTime,
                Creator = $"{contract.CreatorId}|{contract.Creator}",
            };
        }

        /// <summary>
        /// 根据合同号查询当条数据
        /// </summary>
        /// <param name="contractNo"></param>
        /// <returns></returns>
        public ContractResponse GetContractSingle(string contractNo)
        {
            using (var la = new ContractAccessor())
            {
                // If no contract matches, null is returned.
                var contract = la.GetContractSingle(contractNo);
                if (contract == null) { return null; }
                // Options are loaded only after a contract is found, so a miss costs no dictionary
                // query.
                var options = Dao.Query<Option.OptionSource>(1).ToDictionary(a => a.Code);
                return handleContractResponse(contract, options);
            }
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="isActive"></param>
        /// <returns></returns>
        public string ChangeContractStatus(string contractNo, bool isActive)
        {
            using (var la = new ContractAccessor())
            {
                var oContract = la.GetContractSingle(contractNo);
                // The message means the contract number does not exist or has been deleted.
                if (oContract == null) { return "该合同号不存在或已删除"; }
                // Maps the flag to 1 for active and 0 for inactive, the same values
                // GetContractByStatus filters on.
                oContract.Enabled = isActive ? 1 : 0;
                // The contract was read through the accessor and is written back through Dao,
                // which returns a string result.
                return Dao.Update(oContract);
            }
        }

        /// <summary>
        /// 删除合同
        /// </summary>
        /// <param name="contractNo"></param>
        /// <returns></returns>
        public string DeleteContract(string contractNo)
        {
            using (var la = new ContractAccessor())
            {
                var contract = la.GetContractSingle(contractNo);
                // Returns the same not-found message as the status change.
                if (contract.IsNull()) { return "该合同号不存在或已删除"; }
                return Dao.Delete(contract); ;
            }
        }

        /// <summary>
        /// 添加合同
        /// </summary>
        /// <param name="request"></param>
        /// <param name="creator"></param>
        /// <param name="creatorId"></param>
        /// <returns></returns>
        public string AddContract(ContractRequest request, string creator, string creatorId)
        {
            using (var la = new ContractAccessor())
            {
                // The accessor is only used for this existence check and is disposed before any
                // writes.
                var contract = la.GetContractSingle(request.ContractNo);
                if (contract.NotNull()) { return "合同号已存在"; }
            }
            // The contract number and remark are stored trimmed; Source is set to 0 and SyncStamp
            // to the current time.
            var oContrack = new Contract()
            {
                ContractNo = request.ContractNo.Trim(),
                Type = request.Type,
                Customer = request.Customer,
                Number = request.Number,
                Mw = request.Mw,
                Enabled = request.IsActive,
                CreatorId = creatorId,
                Creator = creator,
                SyncStamp = DateTime.Now.Stamp(),
                Source = 0,
                Remark = request.Remark?.Trim()
            };
            // The log keeps the request values as given, without trimming, and leaves ChangeType
            // at its default.
            var contractLog = new ContractChangeLog()
            {
                ContractNo = request.ContractNo,
                Type = request.Type,
                Customer = request.Customer,
                Number = request.Number,
                Mw = request.Mw,
                Remark = request.Remark,
                UpdatorId = creatorId,
                Updator = creator,
                UpdateStamp = DateTime.Now.Stamp()
            };
            // The log row is written first and its result is not returned; only the contract
            // insert's result reaches the caller.
            Dao.Insert(contractLog);
            return Dao.Insert(oContrack);
        }

        /// <summary>
        /// 编辑合同
        /// </summary>
        /// <param name="request"></param>
        /// <param name="creator"></param>
        /// <param name="creatorId"></param>
        /// <returns></returns>
        public string EditContract(ContractRequest request, string creator, string creatorId)
        {
            // Declared outside the using block so the loaded contract can be changed after the
            // accessor is disposed.
            Contract contract;
            using (var la = new ContractAccessor())
            {
                contract = la.GetContractSingle(request.ContractNo);
                if(contract == null) { return "该合同号不存在或已删除"; }
            }
            // ContractNo, creator fields and SyncStamp keep their stored values; only these fields
            // take the request's values.
            contract.Type = request.Type;
            contract.Customer = request.Customer;
            contract.Number = request.Number;
            contract.Mw = request.Mw;
            contract.Enabled = request.IsActive;
            contract.Remark = request.Remark;
            // ChangeType 1 marks this log entry as an edit, unlike the entry written by
            // AddContract.
            var contractLog = new ContractChangeLog()
            {
                ContractNo = request.ContractNo,
                Type = request.Type,
                Customer = request.Customer,
                Number = request.Number,
                Mw = request.Mw,
                Remark = request.Remark,
                UpdatorId = creatorId,
                Updator = creator,
                UpdateStamp = DateTime.Now.Stamp(),
                ChangeType = 1
            };
            Dao.Insert(contractLog);
            // As in AddContract, the log is inserted before the update and only the update's
            // result is returned.
            return Dao.Update(contract);
        }
    }

    /// <summary>
    /// 单条合同返回Response
    /// </summary>
    [Serializable]
    public class ContractResponse
    {
        /// <summary>
        /// Copied directly from Contract.Key by handleContractResponse.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 合同号
        /// </summary>
        public string ContractNo { get; set; }
        /// <summary>
        /// 类型code
        /// </summary>
        public string ContractType { get; set; }
        /// <summary>
        /// 类型描述
        /// </summary>
        public string ContractTypeDesc { get; set; }
        /// <summary>
        /// 客户code
        /// </summary>
        public string Customer { get; set; }
        /// <summary>
        /// 客户描述
        /// </summary>
        public string CustomerDesc { get; set; }
        /// <summary>
        /// 台数
        /// </summary>
        public long Number { get; set; }
        /// <summary>
        /// 兆瓦
        /// </summary>
        public string Mw { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public int IsEnable { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 同步时间
        /// </summary>
        public string SyncTime { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Creator { get; set; }
    }

    /// <summary>
    /// 合同下拉框返回Response
    /// </summary>
    public class ContractOptionResponse
    {
        /// <summary>
        /// Filled from Contract.Key for each enabled contract in GetContractNoList.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 合同号
        /// </summary>
        public string ContractNo { get; set; }
    }
}
