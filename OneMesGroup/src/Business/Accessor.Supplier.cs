/*
 * Holds the constructors of the partial Accessor class, together with supplier and customer data
 * access: updating a supplier's status, listing WMS suppliers with their company details, looking
 * up suppliers and customers, and checking that codes are unique. Supplier code, name and contact
 * data live on biz_company and are reached from biz_supplier through company_key, so supplier
 * queries join the two tables. Lookups by customer code or by NCC primary key throw SqlException
 * when the query fails, and throw a plain exception when duplicate active rows are found.
 */
using Apewer.Source;
using One.MesGroup.Open.Models.WmsSupplier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Business
{
    public partial class Accessor : AccessorBase
    {
        public Accessor()
        {
        }

        /// <summary>
        /// Passes the database client on to AccessorBase; the parameterless constructor relies on
        /// AccessorBase's parameterless constructor instead.
        /// </summary>
        public Accessor(IDbClient source) : base(source)
        {
        }

        public string SetSupplierStatus(string key, long status)
        {
            var table = Table<Supplier>();
            key = SourceUtility.Escape(key);
            // Sets _updated to Now along with the new status. Because status is a long, it is
            // inserted without quotes. Rows without _flag = 1 are left unchanged.
            var sql = $"update {table} set _updated = '{Now}', status = {status} where _key = '{key}' and _flag = 1";
            return Update(sql);
        }

        public List<WmsSupplierResponse> GetWmsSupplierList(string key = "", string code = "")
        {
            string where = "";
            // Both filters are optional; with neither, every active supplier is returned. The
            // column aliases name the WmsSupplierResponse properties being filled. The left join
            // keeps suppliers that have no company, with null company columns, unless a code
            // filter is given.
            if (key.NotEmpty())
            {
                where += " and a._key = '" + SourceUtility.Escape(key) + "'";
            }
            if (code.NotEmpty())
            {
                where += " and b.code = '" + SourceUtility.Escape(code) + "'";
            }
            string sql = $@"select a._key as [Key],a.status as Status,a.country as Country, a.region as Region,
                                   b.code as Code,b.name as Name,b.address as Address,b.contact as Contact,b.oa_id as OaId,
                                   b.telephone as Phone
         from biz_supplier a left join biz_company b on a.company_key = b._key
         where a._flag = 1 " + where;
            return Query<WmsSupplierResponse>(sql).ToList();
        }

        /// <summary>
        /// 获取wms供应商信息
        /// </summary>
        /// <param name="code">供应商代码</param>
        /// <returns>Supplier</returns>
        public Supplier GetWmsSupplierByCode(string code)
        {
            code = SourceUtility.Escape(code);
            // Requiring b._flag = 1 in the WHERE clause drops suppliers that have no matching
            // active company, so the left join behaves like an inner join here.
            string sql = $"select a.* from biz_supplier a left join biz_company b on a.company_key = b._key where a._flag = 1 and b._flag = 1 and b.code = '{code}'";
            return Query<Supplier>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 检查供应商代码是否已存在
        /// </summary>
        /// <param name="code">代码</param>
        /// <param name="key">key</param>
        /// <returns></returns>
        public bool CheckSupplierCodeIsExist(string code, string key = "")
        {
            string where = "";
            // The excluded key is compared with the company's _key, not the supplier's, so the key
            // to skip must be a company key.
            if (key.NotEmpty())
            {
                where += " and b._key <> '" + SourceUtility.Escape(key) + "'";
            }
            code = SourceUtility.Escape(code);
            string sql = $"select b._key from biz_supplier a left join biz_company b on a.company_key = b._key where a._flag = 1 and b.code = '{code}' " + where;
            return Query<Company>(sql).Length > 0;
        }

        /// <summary>
        /// 获取产品客户列表
        /// </summary>
        /// <returns></returns>
        public Customer[] GetCustomer()
        {
            // The whole list is loaded first, and only entries with Flag == 1 are kept, in memory
            // rather than in SQL.
            return Source.List<Customer>(0).Where(x => x.Flag == 1).ToArray();
        }

        /// <summary>
        /// 根据客户代码获取客户数据
        /// </summary>
        /// <returns>Customer客户</returns>
        public Customer GetCustomerByNccPk(string code)
        {
            if (code.IsEmpty())
            {
                return null;
            }
            code = SourceUtility.Escape(code);
            // Despite the method name, the argument is matched against the customer code column.
            var sql = $"select * from {Table<Customer>()} where _flag = 1 and code = '{code}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<Customer>();
                // More than one active customer with this code throws; otherwise the single row,
                // or null if none matched, is returned.
                if (contracts.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 客户代码 =【{code}】，请检查。");
                }

                return contracts.FirstOrDefault();
            }
        }

        /// <summary>
        /// 根据NCCPK获取供应商数据
        /// </summary>
        /// <returns>供应商</returns>
        public OASupplier GetSupplierByNccPk(string nccPk)
        {
            if (nccPk.IsEmpty())
            {
                return null;
            }
            nccPk = SourceUtility.Escape(nccPk);
            var sql = $"select * from {Table<OASupplier>()} where _flag = 1 and nccpk = '{nccPk}'";
            using (var query = Source.Query(sql))
            {
                if (!query.Success)
                {
                    throw new SqlException(query);
                }
                var contracts = query.Fill<OASupplier>();
                if (contracts.Length > 1)
                {
                    throw new Exception($"数据库中存在重复的 NccPk =【{nccPk}】，请检查。");
                }

                return contracts.FirstOrDefault();
            }
        }

        /// <summary>
        /// 检查客户代码是否已存在
        /// </summary>
        /// <param name="code">代码</param>
        /// <param name="key">key</param>
        /// <returns></returns>
        public bool CheckCustomerCodeIsExist(string code, string key = "")
        {
            // An empty code is reported as already existing, so an empty code never passes as
            // free.
            if (code.IsEmpty())
            {
                return true;
            }
            string where = "";
            if (key.NotEmpty())
            {
                where += " and _key <> '" + SourceUtility.Escape(key) + "'";
            }
            code = SourceUtility.Escape(code);
            string sql = $"select _key from biz_customer where _flag = 1 and code = '{code}' " + where;
            return Query<Customer>(sql).Length > 0;
        }
    }
}
