/*
 * Builds a raw-material receipt and issue ledger from a JSON query condition and saves it as a
 * JSON file and an Excel workbook. Execute reads the condition, then for each requested factory
 * that has an RM database it builds one shared filter clause and runs twelve SELECT statements,
 * one per kind of document (purchase receipts and returns, material issues and returns, other
 * receipts and issues, sale and rm_wy_stockout issues), into a single list of Output rows. Each
 * factory's new rows are stamped with its profile and alias, and the list is sorted by business
 * date. After all factories, supplier names and unit-converted quantities are filled in, GenXlsx
 * renders the rows into a sheet, and both files are saved. Execute returns a message string when
 * the condition is invalid, no factory is given or nothing is found, and null on success.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Business;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.MesGroup.Report.RM
{
    /// <summary>
    /// The template name given to the attribute is what ties this report class to the task type
    /// that invokes it.
    /// </summary>
    [Template("出入库流水")]
    public class 出入库流水账 : TemplateBase
    {
        /// <summary>
        /// Shape of the JSON in Task.Condition; property names must match the JSON keys for
        /// deserialization to fill them.
        /// </summary>
        private class Input
        {
            /// <summary>
            /// Factory profiles to query; each one is looked up separately and adds its rows to the
            /// same list.
            /// </summary>
            public string[] Factories { get; set; }
            /// <summary>
            /// Start time as text; when it parses, it becomes an inclusive lower bound on the log
            /// row's _created stamp.
            /// </summary>
            public string Begin { get; set; }
            /// <summary>
            /// End time as text; when it parses, it becomes an exclusive upper bound, so rows
            /// stamped exactly at End are left out.
            /// </summary>
            public string End { get; set; }
            /// <summary>
            /// Supplier keys; when present they become an IN list on b.supplierid, with single
            /// quotes doubled.
            /// </summary>
            public string[] supplier { get; set; }
            /// <summary>
            /// Partial material code; spaces are stripped before it is used both in the LIKE filter
            /// and in the xlsx file name.
            /// </summary>
            public string MaterialCode { get; set; }
        }

        /// <summary>
        /// One ledger row; the SELECT aliases in every query must match these property names so
        /// Query&lt;Output&gt; can map the columns.
        /// </summary>
        private class Output
        {
            public string inventory_organization { get; set; }
            public string business_date { get; set; }
            public string purchase_contract_code { get; set; }
            public string document_type { get; set; }
            public string receipt_issue_type { get; set; }
            public string issue_category { get; set; }
            public string document_no { get; set; }
            public string production_order_number { get; set; }
            public string production_work_order_no { get; set; }
            public string supplier { get; set; }
            public string department { get; set; }
            public string storehouse { get; set; }
            public string material_code { get; set; }
            public string material_name { get; set; }
            public string material_version { get; set; }
            public string item_description { get; set; }
            public string specifications { get; set; }
            public string model { get; set; }
            public string randd_project { get; set; }
            public string projects_under_construction { get; set; }
            public string finished_products { get; set; }
            /// <summary>
            /// The unit columns and conversion_rate come from the batch table in some queries and
            /// from the material table in others.
            /// </summary>
            public string main_unit { get; set; }
            public string unit { get; set; }
            /// <summary>
            /// Text in the form "x/y"; when it parses as a rate, it turns main quantities into the
            /// secondary-unit quantities below.
            /// </summary>
            public string conversion_rate { get; set; }
            /// <summary>
            /// Each query fills exactly one of receipt_quantity_main and delivery_quantity_main
            /// with a real column; the other is an empty string literal.
            /// </summary>
            public double receipt_quantity_main { get; set; }
            /// <summary>
            /// No query selects this or delivery_quantity; both start at zero and are computed from
            /// the main quantities and conversion_rate after all queries have run.
            /// </summary>
            public double receipt_quantity { get; set; }
            public double delivery_quantity_main { get; set; }
            public double delivery_quantity { get; set; }
            /// <summary>
            /// profile and factory_alias are set in code after the queries, never by SQL.
            /// </summary>
            public string profile { get; set; }
            public string factory_alias { get; set; }
            /// <summary>
            /// Filled by matching supplier against the supplier list; this, not the raw key, is
            /// what the xlsx supplier column shows.
            /// </summary>
            public string supplier_name { get; set; }
        }

        /// <summary>
        /// Drives the whole report: it validates the condition, queries each factory,
        /// post-processes the rows and saves the files. A return value of null means the files were
        /// saved; any other value is a message for the caller.
        /// </summary>
        public override string Execute()
        {
            // Deserializes the task condition into Input; a result of null is treated as an
            // invalid condition below.
            var read = Apewer.Json.From(base.Task.Condition).Object<Input>();

            if (read == null)
            {
                return "系统错误：查询条件无效。";
            }
            // With no factories there is nothing to query, so the method returns early instead of
            // producing an empty report.
            if (read.Factories.IsEmpty())
            {
                return "没有指定厂区。";
            }

            // Shared across all factories, so rows from every factory end up in one report and one
            // sort order.
            var list = new List<Output>();

            foreach (var item in read.Factories)
            {
                // Looks the factory up by profile; factories that don't resolve, or that have no
                // RmDB name, add no rows.
                var factory = Poly.GetFactoryByProfile(item);

                if (factory && !factory.RmDB.IsEmpty())
                {

                    // Resolves the data source for the factory's RM database; when that fails, the
                    // factory is skipped without an error.
                    var db = Poly.GetSource(factory.RmDB);

                    if (db)
                    {
                        // Filter fragments joined with "and" into one clause that is appended to
                        // each of the twelve queries, so column references here use the aliases a,
                        // b and m.
                        var w = new List<string>();
                        if (read.Begin.NotEmpty())
                        {
                            // Text that fails to parse adds no condition at all, so a bad Begin
                            // silently widens the range instead of failing the report.
                            var value = Apewer.ClockUtility.Parse(read.Begin);
                            // The bound is compared against the numeric stamp of the parsed time,
                            // not a date string, because _created holds a stamp.
                            if (value != null) w.Add(string.Format("a._created >= {0}", value.Value.Stamp()));
                        }
                        if (read.End.NotEmpty())
                        {
                            var value = Apewer.ClockUtility.Parse(read.End);
                            if (value != null) w.Add(string.Format("a._created < {0}", value.Value.Stamp()));
                        }
                        // A supplier array with no elements adds no filter, so every supplier is
                        // included.
                        if (read.supplier != null && read.supplier.Length > 0)
                        {
                            // Every key is wrapped in quotes and joined with "','". For example,
                            // keys A and O'B produce b.supplierid in ( 'A','O''B'), because
                            // doubling the single quote keeps it inside the literal.
                            w.Add("b.supplierid in ( '" + One.OneExtensions.Join(read.supplier.Select(s => s == null ? s : s.Replace("'", "''")).ToArray(), "','", false) + "')");
                        }
                        if (read.MaterialCode.NotEmpty())
                        {
                            // Spaces are removed before the filter is built, and the stripped
                            // value stays in read.MaterialCode for the file name later on.
                            read.MaterialCode = read.MaterialCode.Replace(" ", "");
                            // Wrapping the code in % on both sides matches it anywhere in m.code,
                            // so "12" also matches "A123".
                            w.Add("m.code like '%" + read.MaterialCode.Replace("'", "''") + "%'");
                        }
                        // The leading " and " lets the clause follow each query's fixed WHERE
                        // conditions directly; when there are no filters it adds nothing.
                        var where = (w.Count < 1) ? "" : " and " + string.Join(" and ", w);

                        // Purchase receipts: rows from rm_stock_in_log joined to their batch,
                        // arrival-notice detail, material-type attributes, material and stock.
                        // Only rows whose log and batch both have _flag 1 are kept, and the
                        // quantity goes to the receipt column. The factory alias is written
                        // straight into the SELECT as a literal.
                        var sql_stock_in_log = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                b.warehousingtime as business_date,--业务日期
                noad.contract_no as purchase_contract_code,--采购合同号
                '库存采购入库单' as document_type,--单据类型
                '普通采购入库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.receiptdocno as document_no,--单据号
                 a.saleorder production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 b.supplierid as supplier,--供应商
                              /*  department,--部门*/
                 stock.Name as storehouse,--仓库
                 b.materialcode as material_code,--物料编码
                 mta.materialtypename as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                b.cunitid as main_unit,--主单位
                b.castunitid as unit,--单位
                b.vchangerate as conversion_rate,--换算率
                a.number as receipt_quantity_main,--入库主数量
                 '' as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from rm_stock_in_log a
                left join rm_material_batch b on a.batchid = b._key
                left join rm_notice_of_arrival_detail noad on b.noticedetailkey = noad._key
                left join rm_material_type_attribute mta on b.materialtypeid = mta.materialtypeid
                left join rm_material m on m.code = b.materialcode
                left join rm_stock stock on b.StockId = stock._key
                where a._flag = 1 and b._flag = 1 " + where + "";

                        // Purchase returns from rm_return_bill, matched to arrival-notice details
                        // by return key and material code. The returned quantity goes to the
                        // delivery column, and the WHERE clause requires the notice detail's _flag
                        // to be 1.
                        var sql_return_bill = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                b.bill_date as business_date,--业务日期
                noad.contract_no as purchase_contract_code,--采购合同号
                '库存采购退库单' as document_type,--单据类型
                '普通采购退库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 a.return_no production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 a.return_supplier_key as supplier,--供应商
                              /*  department,--部门*/
                 stock.Name as storehouse,--仓库
                 a.return_material_code as material_code,--物料编码
                 m.Name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量
                a.return_qty as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from rm_return_bill a
                --left join rm_return_bill_entry b on a._key = b.parent_key
                left join rm_notice_of_arrival_detail noad on a.return_key = noad.document_key and a.return_material_code = noad.material_code
                left join rm_stock stock on a.stock_id = stock._key
                left join rm_material m on m.code = a.return_material_code
                where a._flag = 1 and noad._flag = 1 " + where + "";

                        // Material issues: detail rows of rm_stock_out_log under headers with
                        // status 2, with the batch supplying supplier, units and date. The issued
                        // quantity goes to the delivery column.
                        var sql_stock_out_log = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                b.warehousingtime as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料出库单' as document_type,--单据类型
                '普通出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 so.receiptdocno as document_no,--单据号
                  '' as production_order_number,--生产订单号
                 so.workorder as production_work_order_no,--生产工单号
                 b.supplierid as supplier,--供应商
                              /*  department,--部门*/
                 so.stockname as storehouse,--仓库
                 b.materialcode as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                b.cunitid as main_unit,--主单位
                b.castunitid as unit,--单位
                b.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量 
                so.stockoutqty as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_stock_out_log_main a
                left join rm_stock_out_log so on a._key = so.parent_key
                left join rm_material_batch b on so.batchid = b._key
                --left join rm_notice_of_arrival_detail noad on b.noticedetailkey = noad._key
                --left join rm_material_type_attribute mta on b.materialtypeid = mta.materialtypeid
                left join rm_material m on m.code = b.materialcode
                where a._flag = 1 and so._flag = 1 and a.status = 2 " + where + "";

                        // Material returns from rm_stock_return with status 2. Each return batch
                        // row is matched to its material batch by batch number, and the batch
                        // SumNumber goes to the receipt column.
                        var sql_stock_return = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.OutTime as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料退库单' as document_type,--单据类型
                '普通退库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.StockReturnNo as document_no,--单据号
                  '' as production_order_number,--生产订单号
                 a.workorder as production_work_order_no,--生产工单号
                 b.supplierid as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 b.materialcode as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                pbatch.SumNumber as receipt_quantity_main,--入库主数量 
                '' as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_stock_return a
                left join rm_stock_return_pbatch pbatch on a._key = pbatch.StockReturnKey
                left join rm_material_batch b on pbatch.PBatchNo = b.Number
                --left join rm_notice_of_arrival_detail noad on b.noticedetailkey = noad._key
                --left join rm_material_type_attribute mta on b.materialtypeid = mta.materialtypeid
                left join rm_material m on m.code = b.materialcode
				left join rm_stock stock on b.StockId = stock._key
                where a._flag = 1 and pbatch._flag = 1 and a.status = 2 " + where + "";

                        // Other receipts: entries of rm_other_stockin with header status 1. The
                        // supplier comes from the entry itself rather than from a batch, and the
                        // quantity is a receipt.
                        var sql_other_stockin = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料其他入库单' as document_type,--单据类型
                '其他入库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 '' as production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 other.supplier_key as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                other.stockin_qty as receipt_quantity_main,--入库主数量 
                '' as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_other_stockin a
                left join rm_other_stockin_entry other on a._key = other.parent_key
                left join rm_material m on m.code = other.material_code
				left join rm_stock stock on other.stock_key = stock._key
                where a._flag = 1 and other._flag = 1 and a.status = 1 " + where + "";

                        // Returns of other receipts. The supplier comes from the batch matched by
                        // batch_no, and the quantity is placed in the delivery column.
                        var sql_other_stockin_return = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料其他入库退回单' as document_type,--单据类型
                '其他入库退回' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 '' as production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 b.SupplierId as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量 
                other.stockin_qty as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_other_stockin_return a
                left join rm_other_stockin_entry_return other on a._key = other.parent_key
				left join rm_material_batch b on other.batch_no = b.Number
                left join rm_material m on m.code = other.material_code
				left join rm_stock stock on other.stock_key = stock._key
                where a._flag = 1 and other._flag = 1 and a.status = 1 " + where + "";

                        // Other issues whose bill_type is 0; the entry quantity is placed in the
                        // delivery column.
                        var sql_other_stockout = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料其他出库单' as document_type,--单据类型
                '其他出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 '' as production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 b.SupplierId as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量 
                other.stockout_qty as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_other_stockout a
                left join rm_other_stockout_entry other on a._key = other.parent_key
				left join rm_material_batch b on other.batch_no = b.Number
                left join rm_material m on m.code = other.material_code
				left join rm_stock stock on b.StockId = stock._key
                where a._flag = 1 and other._flag = 1 and a.status = 1 and a.bill_type = 0 " + where + "";

                        // Same source as the previous query but for bill_type 2; here stockout_qty
                        // is placed in the receipt column instead of the delivery column.
                        var sql_other_stockout_2 = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料其他出库单' as document_type,--单据类型
                '其他出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 '' as production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 b.SupplierId as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                other.stockout_qty as receipt_quantity_main,--入库主数量 
                '' as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_other_stockout a
                left join rm_other_stockout_entry other on a._key = other.parent_key
				left join rm_material_batch b on other.batch_no = b.Number
                left join rm_material m on m.code = other.material_code
				left join rm_stock stock on b.StockId = stock._key
                where a._flag = 1 and other._flag = 1 and a.status = 1 and a.bill_type = 2 " + where + "";
                        // Sales issues for sale orders with business_type 1, restricted to headers
                        // whose NccResult is 2. The quantity is the sale log's checknumber, placed
                        // in the delivery column.
                        var sql_sale_stockout = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料销售出库单' as document_type,--单据类型
                '销售出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 sale.sale_no as production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 b.SupplierId as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量 
                salelog.checknumber as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_material_sale_log_main a
                left join rm_material_sale_log salelog on a._key = salelog.main_key
				left join rm_material_batch b on salelog.batchno = b.Number
                left join rm_material m on m.code = b.MaterialCode
				left join rm_stock stock on b.StockId = stock._key
				left join rm_material_sale sale on a.sale_no = sale._key
                where a._flag = 1 and salelog._flag = 1 and a.NccResult = 2 and sale.business_type = 1 " + where + "";

                        // Identical to the previous query except that it selects sale orders with
                        // business_type 2.
                        var sql_sale_stockout_2 = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料销售出库单' as document_type,--单据类型
                '销售出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 sale.sale_no as production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 b.SupplierId as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量 
                salelog.checknumber as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_material_sale_log_main a
                left join rm_material_sale_log salelog on a._key = salelog.main_key
				left join rm_material_batch b on salelog.batchno = b.Number
                left join rm_material m on m.code = b.MaterialCode
				left join rm_stock stock on b.StockId = stock._key
				left join rm_material_sale sale on a.sale_no = sale._key
                where a._flag = 1 and salelog._flag = 1 and a.NccResult = 2 and sale.business_type = 2 " + where + "";

                        // Issues from rm_wy_stockout with status 1 and bill_type 1, using the
                        // rm_wy_stockout_entry_AuthorizedState entries. Sale order and work order
                        // come from the header.
                        var sql_wy_stockout = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料销售出库单' as document_type,--单据类型
                '销售出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 a.sale_order as production_order_number,--生产订单号
                 a.work_order as production_work_order_no,--生产工单号
                 b.SupplierId as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量 
                wyentry.stockout_qty as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_wy_stockout a
                left join rm_wy_stockout_entry_AuthorizedState wyentry on a._key = wyentry.parent_key
				left join rm_material_batch b on wyentry.batch_no = b.Number
                left join rm_material m on m.code = b.MaterialCode
				left join rm_stock stock on b.StockId = stock._key
                where a._flag = 1 and wyentry._flag = 1 and a.status = 1 and a.bill_type = 1 " + where + "";

                        // Identical to the previous query except that it selects bill_type 2.
                        var sql_wy_stockout_2 = @"select
                '" + factory.Alias + @"' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '原材料销售出库单' as document_type,--单据类型
                '销售出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 a.sale_order as production_order_number,--生产订单号
                 a.work_order as production_work_order_no,--生产工单号
                 b.SupplierId as supplier,--供应商
                              /*  department,--部门*/
                 stock.name as storehouse,--仓库
                 m.code as material_code,--物料编码
                 m.name as material_name,--物料名称
                 '1' as material_version,--物料版本
                m.description as item_description,--物料描述
                m.specification as specifications,--规格
                     /*'' as model,--型号
                                randd_project,--研发项目
                                projects_under_construction,--在建工程项目
                                finished_products,--产成品*/
                m.cunitid as main_unit,--主单位
                m.castunitid as unit,--单位
                m.vchangerate as conversion_rate,--换算率
                '' as receipt_quantity_main,--入库主数量 
                wyentry.stockout_qty as delivery_quantity_main --出库主数量
                                /*  delivery_quantity,--出库数量*/

                from rm_wy_stockout a
                left join rm_wy_stockout_entry_AuthorizedState wyentry on a._key = wyentry.parent_key
				left join rm_material_batch b on wyentry.batch_no = b.Number
                left join rm_material m on m.code = b.MaterialCode
				left join rm_stock stock on b.StockId = stock._key
                where a._flag = 1 and wyentry._flag = 1 and a.status = 1 and a.bill_type = 2 " + where + "";

                        // Queries run in the order they are added, but the later sort by date
                        // decides the final row order.
                        List<string> lists = new List<string>();

                        lists.Add(sql_stock_in_log);
                        lists.Add(sql_return_bill);
                        lists.Add(sql_stock_out_log);
                        lists.Add(sql_stock_return);
                        lists.Add(sql_other_stockin);
                        lists.Add(sql_other_stockin_return);
                        lists.Add(sql_other_stockout);
                        lists.Add(sql_other_stockout_2);
                        lists.Add(sql_sale_stockout);
                        lists.Add(sql_sale_stockout_2);
                        lists.Add(sql_wy_stockout);
                        lists.Add(sql_wy_stockout_2);
                        // Remembers where this factory's rows begin, so only its own rows are
                        // stamped with its profile and alias below.
                        var start = list.Count;
                        // One connection is opened for all twelve queries of this factory and
                        // disposed when the block ends.
                        using (var connect = db.Connect())
                        {
                            foreach (var sql in lists)
                            {
                                // Each result set is appended as returned; any ordering comes only
                                // from the sort below.
                                var tempOutput = connect.Query<Output>(sql);
                                list.AddRange(tempOutput);
                            }
                            // Rows added earlier belong to other factories and already carry their
                            // own profile and alias, so they are skipped.
                            foreach (var tmpitem in list.Skip(start))
                            {
                                tmpitem.profile = factory.Profile;
                                tmpitem.factory_alias = factory.Alias;
                            }

                            // Sorts the whole shared list, including earlier factories' rows, so
                            // after the last factory every row is in business_date order.
                            list.Sort((a, b) =>
                            {
                                // Dates are compared as strings with culture-aware comparison, so
                                // the order is chronological only while all dates use the same
                                // fixed-width format.
                                var result = string.Compare(a.business_date, b.business_date);
                                if (result != 0)
                                {
                                    return result;
                                }

                                // Rows with equal dates compare as equal, and List.Sort isn't
                                // stable, so their relative order can change.
                                return 0;
                            });
                        }
                    }
                }
            }
            // Also covers the case where every factory was skipped because it didn't resolve or
            // had no database.
            if (list.Count < 1) return "无记录。";
            // Loaded once and reused for every row's supplier name lookup below.
            var listSupplier = Poly.Business.ListSupplier(false, true);
            Poly.Account.AllUser(true, false);
            foreach (var item in list)
            {
                // A linear search per row: the first supplier whose Key equals the row's supplier
                // provides the company name. When there is no match or no company, supplier_name
                // stays null.
                item.supplier_name = listSupplier.Where(x => x.Key == item.supplier).FirstOrDefault()?.Company?.Name;
                // Rows with an empty conversion rate keep zero receipt and delivery quantities.
                if (item.conversion_rate.NotEmpty())
                {
                    // Splitting on '/' gives the numerator and denominator, so "2/1" becomes ["2",
                    // "1"].
                    string[] texts = item.conversion_rate.Split('/');
                    // The loop body runs exactly once; break here only skips the conversion,
                    // acting as an early exit from the block.
                    foreach (var i in new int[1])
                    {
                        // The text must pass IsRate before the parts are parsed, which guards the
                        // Double.Parse calls and the indexing into texts.
                        if (!item.conversion_rate.IsRate())
                        {
                            break;
                        }
                        // Double.Parse uses the current culture, so the separator it expects for
                        // decimals depends on the server's culture settings.
                        var value1 = Double.Parse(texts[0]);
                        var value2 = Double.Parse(texts[1]);
                        // Quantity times the second part, divided by the first part. For example,
                        // with rate "2/1" and a main quantity of 10, the result is 10 * 1 / 2 = 5.
                        item.receipt_quantity = item.receipt_quantity_main * value2 / value1;
                        item.delivery_quantity = item.delivery_quantity_main * value2 / value1;
                    }
                }
                // Rounds to four decimals with Math.Round's default midpoint-to-even rule; both
                // the main and the converted quantities are rounded for the JSON and the sheet.
                item.receipt_quantity_main = Math.Round(item.receipt_quantity_main, 4);
                item.receipt_quantity = Math.Round(item.receipt_quantity, 4);
                item.delivery_quantity_main = Math.Round(item.delivery_quantity_main, 4);
                item.delivery_quantity = Math.Round(item.delivery_quantity, 4);   
            }
            // The JSON holds every Output property, including profile and factory_alias, which
            // don't appear in the sheet.
            var json = Apewer.Json.From(list);
            var xlsx = GenXlsx(list);
            // The file name starts with the Begin and End texts formatted in brackets; each
            // selected factory alias and the stripped material code follow.
            var xlsxName = "【" + Apewer.ClockUtility.DateTime(read.Begin).Lucid() + "-" + Apewer.ClockUtility.DateTime(read.End).Lucid() +"】";
            // Uses GetFactory rather than the profile lookup used for querying; names that don't
            // resolve are left out of the file name only.
            foreach (var item in read.Factories)
            {
                var factory = Poly.GetFactory(item);
                if (factory == null) continue;
                xlsxName += "【" + factory.Alias;
                xlsxName += "】";
            }
            if (read.MaterialCode.NotEmpty())
            {
                xlsxName += "【" + read.MaterialCode + "】";
            }
            // Limits the bracketed part of the name to 50 characters. A long list of factories is
            // cut mid-text, which can drop the closing bracket.
            if (xlsxName.Length > 50) xlsxName = xlsxName.Substring(0, 50);
            // The JSON file always has the same fixed name; only the xlsx name carries the query
            // details.
            SaveFile("出入库流水账.json", json.ToString().Bytes());
            // The third argument differs from the JSON save above; what it controls is decided by
            // SaveFile.
            SaveFile("出入库流水账" + xlsxName +".xlsx", xlsx, true);
            return null;
        }

        /// <summary>
        /// Renders the rows into a single-sheet workbook: a styled header row followed by one
        /// bordered, centered row per Output, and returns the workbook bytes.
        /// </summary>
        private byte[] GenXlsx(List<Output> list)
        {
            var wb = new XSSFWorkbook();
            // cs styles the data cells and hs styles the header cells; each style is created once
            // and shared by every cell that uses it.
            var cs = wb.CreateCellStyle();
            var hs = wb.CreateCellStyle();
            hs.FillForegroundColor = IndexedColors.SeaGreen.Index;
            hs.FillPattern = FillPattern.SolidForeground;

            // The bold 11-point font applies only to the header style; data cells keep the default
            // font.
            XSSFFont headerFont = (XSSFFont)wb.CreateFont();
            headerFont.FontHeightInPoints = 11;
            headerFont.IsBold = true;
            hs.SetFont(headerFont);

            // Both styles get thin borders on all four sides, so the header and data cells form
            // one grid.
            hs.BorderTop = BorderStyle.Thin;
            hs.BorderBottom = BorderStyle.Thin;
            hs.BorderLeft = BorderStyle.Thin;
            hs.BorderRight = BorderStyle.Thin;

            cs.BorderTop = BorderStyle.Thin;
            cs.BorderBottom = BorderStyle.Thin;
            cs.BorderLeft = BorderStyle.Thin;
            cs.BorderRight = BorderStyle.Thin;

            cs.Alignment = HorizontalAlignment.Center;
            hs.Alignment = HorizontalAlignment.Center;

            var sheet = wb.CreateSheet("sheet1");
            // The 22 headers must stay in the same order as the 22 values passed per row below; a
            // change to one list needs the same change to the other.
            string[] headers = {"库存组织", "业务日期", "采购合同号", "单据类型", "出入库类型", "单据号", "生产订单号", "生产工单号", "供应商", "仓库", "物料编码",
                "物料名称", "物料版本", "物料描述", "规格", "主单位", "单位", "换算率", "入库主数量", "入库数量", "出库主数量", "出库数量"};

            // Row 0 is the header, so AddCells presumably appends each data row after it.
            var row1 = sheet.CreateRow(0);

            for (var head_i = 0; head_i < headers.Length; head_i++)
            {
                var cell = row1.CreateCell(head_i);
                cell.SetCellValue(headers[head_i]);
                cell.CellStyle = hs;
            }

            // Rows are written in the sorted order of the list, one sheet row per Output.
            foreach (var item in list)
            {
                // The supplier column shows supplier_name rather than the key. Numeric quantities
                // are passed as doubles, while everything else is passed as text.
                sheet.AddCells(new object[] { item.inventory_organization, item.business_date, item.purchase_contract_code, item.document_type,
                    item.receipt_issue_type, item.document_no, item.production_order_number, item.production_work_order_no,
                    item.supplier_name, item.storehouse, item.material_code, item.material_name,
                    item.material_version, item.item_description, item.specifications,
                    item.main_unit, item.unit, item.conversion_rate, item.receipt_quantity_main, item.receipt_quantity, item.delivery_quantity_main, item.delivery_quantity }, cs);
            }

            return wb.ToBytes();
        }
    }
}
