using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Business
{
    public class ContractAccessor : AccessorBase
    {
        /// <summary>
        /// 根据状态查询列表
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public List<Contract> GetContractByStatus(List<int> status)
        {
            string condition = string.Empty;
            // Each status is appended with a trailing comma and the last one is trimmed, so {0, 1}
            // becomes "0,1". An empty list leaves "in ()", which the database will reject.
            status.ForEach(a => { condition += $"{a},"; });
            condition = condition.Trim(',');
            // The values are concatenated into the SQL rather than bound as parameters; this stays
            // safe only because the list holds ints. Rows with _flag other than 1 are excluded.
            string sql = "select * from biz_contract where enabled in (" + condition  + ") and _flag = 1";
            return Query<Contract>(sql).ToList();
        }

        /// <summary>
        /// 根据合同号查询
        /// </summary>
        /// <param name="contractNo"></param>
        /// <returns></returns>
        public Contract GetContractSingle(string contractNo)
        {
            string sql = "select * from biz_contract where contract_no = @contractNo and _flag = 1";
            var parameters = new Dictionary<string, object>() { { "@contractNo", contractNo ?? string.Empty } };
            return Query<Contract>(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="contractNo"></param>
        /// <param name="enabled"></param>
        /// <param name="currentPage"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<Contract> GetContracts(string contractNo, int enabled, int currentPage, int pageSize)
        {
            string con = string.Empty;
            var parameters = new Dictionary<string, object>();
            if (contractNo.NotEmpty()) 
            { 
                // CHARINDEX greater than zero matches the number anywhere inside contract_no. The
                // filter and its parameter are added only when a number is given.
                con = " and CHARINDEX(@contractNo, contract_no) > 0";
                parameters.Add("@contractNo", contractNo);
            }
            // Skips (currentPage - 1) * pageSize rows: page 3 of 20 starts at row 40. currentPage
            // must be at least 1, because a negative offset is an error. Only rows whose enabled
            // matches the given value and whose _flag is 1 are returned.
            parameters.Add("@enabled", enabled);
            string sql = $@"select * from biz_contract
                        where enabled = @enabled and _flag = 1 {con}
                        ORDER BY sync_stamp
                        offset {(currentPage - 1) * pageSize} row FETCH next {pageSize} row ONLY";
            return Query<Contract>(sql, parameters).ToList();
        }
    }
}
