/*
 * Reads lookup data from the ERP database through the inherited SqlClient: views, organizations,
 * warehouses, bins, receive/issue document types, operators, material delivery document types and
 * manufacturing orders. Each query method builds a select statement, runs it through base Query<T>
 * (or Column for view names), and most sort the rows by a name column before returning them. The
 * two lookups that must identify a single record, GetOrganization and QueryMo, throw when no row
 * or more than one row comes back. The connection string comes from the peldanor-erp-source
 * setting when it is present.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesGroup.Peldanor
{
    public class ErpSource : SqlClient
    {

        // 测试环境.
        private const string TestEnv = "Data Source=10.80.3.150; Initial Catalog=TEST230711; User ID=mes; Password=<password>";

        // 正式环境.
        private const string ProductEnv = "Data Source=10.80.9.53; Initial Catalog=U9CEDB; User ID=mes; Password=<password>";

        /// <summary>
        /// Connects to the connection string of the setting peldanor-erp-source, else to ProductEnv;
        /// TestEnv is declared but not used by this constructor.
        /// </summary>
        public ErpSource() : base(OneProgram.Settings("peldanor-erp-source") ?? ProductEnv, (Timeout)null)
        {
        }

        // 视图名称.
        public String[] ViewNames()
        {
            // Rows of sysobjects with type 'V' are the database's views; Column turns the result
            // into a string array, which is sorted ascending in place before it is returned.
            var text = "select [name], type from [sysobjects] where [type] = 'V'";
            var views = this.Column(text, true);
            views.Ascend();
            return views;
        }

        // 按 ERP 配置获取 ERP 组织.
        public cust_organization GetOrganization(string profile = "")
        {
            // 根据不同配置，在ERP中执行相应的拉取组织SQL
            // ERP组织配置表
            // talbenix【正式与测试】N019
            // obnonor【正式与测试】N007
            // taltevel【正式与测试】N006
            string query = string.Empty;
            // Each ERP organization code is reached by two profile names, a production one and a
            // test one; any other profile, including the empty default, falls through to the same
            // code as talbenix.
            switch (profile)
            {
                case "taltevel":      // 正式
                case "龙嘉测试":  // 测试
                    query = "select * from cust_organization where Code = 'N006'";
                    break;
                case "talbenix":      // 正式
                case "龙启测试":  // 测试
                    query = "select * from cust_organization where Code = 'N019'";
                    break;
                case "obnonor":      // 正式
                case "宇辉测试":  // 测试
                    query = "select * from cust_organization where Code = 'N007'";
                    break;
                default:
                    query = "select * from cust_organization where Code = 'N019'";
                    break;

            }
            // Exactly one organization row is accepted. The error messages quote the profile, so
            // an unknown profile that fell back to the default code is still named in the message.
            var all = base.Query<cust_organization>(query);
            if (all.Length < 1) throw new Exception("ERP 组织中不存在【" + profile + "】。");
            if (all.Length > 1) throw new Exception("ERP 组织中存在多个【" + profile + "】。");
            return all.First();
        }


        public cust_rcvrptdoctype[] GetDocTypeForStockIn(long orgId)
        {
            string query = string.Format("select  * from cust_rcvrptdoctype where org = {0}", orgId);
            var types = base.Query<cust_rcvrptdoctype>(query);
            types.Ascend(x => x.name);
            return types;
        }

        // 查询库房.
        public cust_warehouse[] ListStock(long orgId)
        {
            // The left join counts bin rows per warehouse, but the condition b.bins > 0 is false
            // for a warehouse without bins because its count is null. Only warehouses owning at
            // least one bin are returned, and they are ordered by name.
            var query = String.Format("select a.* from cust_warehouse a left join (select warehouse, count(*) as bins from cust_bin group by warehouse)" +
                " b on a.id = b.warehouse where a.org = {0} and b.bins > 0", orgId);
            var warehouses = Query<cust_warehouse>(query);
            warehouses.Ascend(x => x.name);
            return warehouses;
        }

        // 查询库位.
        public cust_bin[] ListLocation(long whId)
        {
            var query = String.Format("select * from cust_bin where warehouse = {0}", whId);
            var bins = Query<cust_bin>(query);
            bins.Ascend(x => x.binname);
            return bins;
        }

        // 库房收发类别.
        public cust_rcvrptdoctype[] ListRptDocType(long orgId)
        {
            var query = String.Format("select * from cust_rcvrptdoctype where org = {0}", orgId);
            var docTypes = Query<cust_rcvrptdoctype>(query);
            docTypes.Ascend(x => x.name);
            return docTypes;
        }

        public cust_operators[] ListOperators(long orgId)
        {
            var query = String.Format("select * from cust_operators where org = {0}", orgId);
            var docTypes = Query<cust_operators>(query);
            docTypes.Ascend(x => x.Name);
            return docTypes;
        }

        // 查询模型.
        ErpModel[] QueryModels(string sql)
        {
            return base.Query<ErpModel>(sql);
        }

        // 查询模型.
        ErpModel QueryModel(string sql)
        {
            // Only the first row is used, and any further matching rows are ignored.
            var all = base.Query<ErpModel>(sql);
            return all.First();
        }

        // 查询出入库类别.
        public ErpModel QueryRptDocTypeById(long id)
            => QueryModel("select id, code from cust_rcvrptdoctype where id = " + id);

        // 查询物料出库类别
        public CUST_MaterialDeliveryDocType[] QueryMaterialDeliveryDocType(long org)
            => base.Query<CUST_MaterialDeliveryDocType>("select * from CUST_MaterialDeliveryDocType where org = " + org);

        // 获取工单信息.
        // DocNo = 工单号.
        public ErpMo QueryMo(string docNo)
        {
            // 检查参数.
            if (docNo.IsEmpty())
            {
                throw new ArgumentNullException("docNo", "没有指定工单号。");
            }

            // The order number is escaped and quoted. The columns are aliased to id, orgid and
            // docno so that the rows map onto ErpMo.
            var sql = "select mo_id as id, org as orgid, docno from cust_mes_mo where docno = '" + SourceUtility.Escape(docNo) + "'";
            // 执行查询.
            var all = Query<ErpMo>(sql);
            if (all.IsEmpty()) throw new Exception("工单号【" + docNo + "】在 ERP 中不存在。");
            // One row per order number is required: no rows and several rows both throw, and the
            // latter reports the row count.
            if (all.Length > 1) throw new Exception("工单号【" + docNo + "】存在 " + all.Length + " 行记录，无法确定唯一性。");
            return all[0];
        }
    }
}
