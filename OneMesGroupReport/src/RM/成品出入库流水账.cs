/*
 * Builds a finished-goods stock ledger by running eleven queries against each chosen factory's
 * warehouse database. There is one query per kind of receipt, issue or return: production,
 * outsourcing, purchasing, sales and other. All queries return the same column aliases, so their
 * rows bind to Output and are merged into one list, which is re-sorted by business date after each
 * factory. Execute then looks up supplier names, converts main quantities through the rate text
 * and rounds every quantity. GenXlsx turns the finished list into the spreadsheet, which is saved
 * together with a JSON copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NPOI.SS;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesGroup.Business;
using static Extensions;


namespace One.MesGroup.Report.RM
{
    /// <summary>
    /// The title in this attribute differs from both the class name and the file names saved by
    /// Execute, so a search for one of them does not find the others.
    /// </summary>
    [Template("成品出入库流水")]
    public class 成品出入库流水账 : TemplateBase
    {
        /// <summary>
        /// Runs in three stages: query and merge rows per factory, post-process every row, then
        /// build and save the files. It returns a message string on any early exit and null only
        /// after both files are saved.
        /// </summary>
        public override string Execute()
        {
            // The task condition is JSON and binds to Input; a null result means it could not be
            // read as Input, which is reported instead of a partial run.
            var input = Apewer.Json.From(this.Task.Condition).Object<Input>(true, null, false);
            if (input == null)
                return "系统错误：查询条件无效。";
            // At least one factory profile is required, because every row comes from a factory's
            // warehouse database.
            if (input.Factories.IsEmpty())
                return "没有指定厂区。";

            //厂区Profile
            //库存组织
            //业务日期
            //采购合同号
            //单据类型
            //出入库类型
            //出库类别
            //单据号
            //生产订单号
            //生产工单号
            //供应商
            //部门
            //仓库
            //物料编码
            //物料名称
            //物料版本
            //物料描述
            //规格
            //型号
            //研发项目
            //在建工程项目
            //产成品
            //主单位
            //单位
            //换算率
            //入库主数量
            //入库数量
            //出库主数量
            //出库数量
            var list = new List<Output>();
            // A profile that resolves to no factory, a factory without a warehouse database, or a
            // source that is unavailable is skipped without any message. The report then simply
            // has no rows for that plant.
            foreach (var factory_codes in input.Factories)
            {
                // Each entry of Factories is resolved as a profile. The same profile listed twice
                // is queried twice, so its rows appear twice in the report.
                var factory = this.Poly.GetFactoryByProfile(factory_codes);
                // factory is used directly as a truth value, as source is below, so the test
                // relies on how their types convert to bool. A factory without a WhDB value is
                // skipped.
                if (factory && factory.WhDB.NotEmpty())
                {
                    // The source is looked up by the factory's warehouse database name, not by its
                    // profile.
                    var source = this.Poly.GetSource(factory.WhDB);
                    if (source)
                    {
                        // Conditions here apply to every one of the eleven queries. Each query
                        // aliases its head table as a, so a._updated in these conditions refers to
                        // that table.
                        var where_list = new List<string>();
                        if (input.Begin.NotEmpty())
                        {
                            // A text that does not parse gives null and adds no condition, so that
                            // side of the range is left open instead of failing the report.
                            var dt = Apewer.ClockUtility.Parse(input.Begin);
                            // The stamp is inserted as an unquoted number, so a._updated is
                            // compared numerically. The begin bound is inclusive.
                            if (dt != null)
                                where_list.Add($"a._updated >= {dt.Value.Stamp()}");
                        }
                        // Rows are picked by when their head record was last updated, not by the
                        // business_date that is shown and sorted on.
                        if (input.End.NotEmpty())
                        {
                            var dt = Apewer.ClockUtility.Parse(input.End);
                            // The end bound is exclusive. An End at midnight of the day after the
                            // last wanted day therefore covers that whole last day.
                            if (dt != null)
                                where_list.Add($"a._updated < {dt.Value.Stamp()}");
                        }

                        // The fragment starts with " and " because every query below appends it
                        // after its own fixed conditions. With no usable dates it is empty and the
                        // queries are not limited by time.
                        var where_sql = (where_list.Count < 1) ? "" : " and " + string.Join(" and ", where_list);
                        // Single quotes are doubled because the alias is placed inside a quoted
                        // SQL literal in each query. A quote left as it is would end that literal
                        // early.
                        var alias = factory.Alias?.Replace("'", "''");

                        // Production receipts: Mes applications with status 2, pallet quantities
                        // summed per document and material. All eleven queries must return the
                        // same column names, because each result is read into Output by name.
                        var sql1 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.confirm_stockin_time as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '生产入库单' as document_type,--单据类型
                '生产入库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.applyid as document_no,--单据号
                 b.ord_code production_order_number,--生产订单号
                 b.workorder as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 a.materialCode as material_code,--物料编码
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
                sum(b.pallet_qty) as receipt_quantity_main,--入库主数量
                 '' as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_apply a
                left join wh_pack_pallets b on a._key = b.applyKey
				left join rm_material m on a.materialCode = m.Code
                where a._flag = 1 and b._flag = 1 and a.applyType = 'Mes' and a.status = 2 {where_sql}
				group by a.confirm_stockin_time,a.applyid,b.ord_code,b.workorder,b.warehouse_name,
				a.materialCode,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Production returns: back-log rows tied to Mes applications through the
                        // pallet. The summed quantity goes to the issue column, not the receipt
                        // column.
                        var sql2 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.BackTime as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '生产退库单' as document_type,--单据类型
                '生产退库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.code as document_no,--单据号
                 b.ord_code production_order_number,--生产订单号
                 b.workorder as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 b.product_code as material_code,--物料编码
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
                sum(b.pallet_qty) as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_back_log a
                left join wh_pack_pallets b on a.pallet_key = b._key
                left join wh_apply c on b.applyKey = c._key
				left join rm_material m on b.product_code = m.Code
                where a._flag = 1 and b._flag = 1 and c.applyType = 'Mes' {where_sql}
				group by a.BackTime,a.code,b.ord_code,b.workorder,b.warehouse_name,
				b.product_code,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Sales issues: containers with status 3, pallets reached through
                        // wh_combine.
                        var sql3 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '销售出库单' as document_type,--单据类型
                '销售出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.code as document_no,--单据号
                 b.ord_code production_order_number,--生产订单号
                 b.workorder as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 b.product_code as material_code,--物料编码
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
                sum(b.pallet_qty) as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_container a
				left join wh_combine c on a._key = c.container_key
                left join wh_pack_pallets b on c.pallet_key = b._key
				left join rm_material m on b.product_code = m.Code
                where a._flag = 1 and b._flag = 1 and a.status = 3 {where_sql}
				group by a.bill_date,a.code,b.ord_code,b.workorder,b.warehouse_name,
				b.product_code,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Sales returns count as receipts, with pallets reached through the return
                        // serial rows.
                        var sql4 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '销售退库单' as document_type,--单据类型
                '销售退库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_code as document_no,--单据号
                 b.ord_code production_order_number,--生产订单号
                 b.workorder as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 b.product_code as material_code,--物料编码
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
                sum(b.pallet_qty) as receipt_quantity_main,--入库主数量
                '' as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_sales_return_head a
				left join wh_sales_return_serial c on a._key = c.head_key
                left join wh_pack_pallets b on c.pallet_key = b._key
				left join rm_material m on b.product_code = m.Code
                where a._flag = 1 and b._flag = 1 {where_sql}
				group by a.bill_date,a.bill_code,b.ord_code,b.workorder,b.warehouse_name,
				b.product_code,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Outsourced receipts (WY): contract and order numbers come from the
                        // arrival-notice detail, and the work order is left blank.
                        var sql5 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.confirm_stockin_time as business_date,--业务日期
                detail.contract_no as purchase_contract_code,--采购合同号
                '委外入库单' as document_type,--单据类型
                '委外入库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.applyid as document_no,--单据号
                 detail.sale_order production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 a.materialCode as material_code,--物料编码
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
                sum(b.pallet_qty) as receipt_quantity_main,--入库主数量
                 '' as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_apply a
                left join wh_pack_pallets b on a._key = b.applyKey
				left join rm_material m on a.materialCode = m.Code
                left join rm_notice_of_arrival_detail detail on a.doc_detail_key = detail._key
                where a._flag = 1 and b._flag = 1 and a.applyType = 'WY' and a.status = 2 {where_sql}
				group by a.confirm_stockin_time,a.applyid,detail.sale_order,detail.contract_no,b.warehouse_name,
				a.materialCode,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Outsourced returns: same shape as the production returns, but filtered
                        // on the WY application type.
                        var sql6 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.BackTime as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '委外退库单' as document_type,--单据类型
                '委外退库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.code as document_no,--单据号
                 b.ord_code production_order_number,--生产订单号
                 b.workorder as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 b.product_code as material_code,--物料编码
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
                sum(b.pallet_qty) as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_back_log a
                left join wh_pack_pallets b on a.pallet_key = b._key
                left join wh_apply c on b.applyKey = c._key
				left join rm_material m on b.product_code = m.Code
                where a._flag = 1 and b._flag = 1 and c.applyType = 'WY' {where_sql}
				group by a.BackTime,a.code,b.ord_code,b.workorder,b.warehouse_name,
				b.product_code,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Purchase receipts (CG): same joins as the outsourced receipts, different
                        // application type.
                        var sql7 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.confirm_stockin_time as business_date,--业务日期
                detail.contract_no as purchase_contract_code,--采购合同号
                '采购入库单' as document_type,--单据类型
                '采购入库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.applyid as document_no,--单据号
                 detail.sale_order production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 a.materialCode as material_code,--物料编码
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
                sum(b.pallet_qty) as receipt_quantity_main,--入库主数量
                 '' as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_apply a
                left join wh_pack_pallets b on a._key = b.applyKey
				left join rm_material m on a.materialCode = m.Code
                left join rm_notice_of_arrival_detail detail on a.doc_detail_key = detail._key
                where a._flag = 1 and b._flag = 1 and a.applyType = 'CG' and a.status = 2 {where_sql}
				group by a.confirm_stockin_time,a.applyid,detail.contract_no,detail.sale_order,b.warehouse_name,
				a.materialCode,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Purchase returns: the quantity comes from the entry rows with pallet_qty
                        // cast to int, and the active flag is checked on the entry rows, not on
                        // the pallets.
                        var sql8 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                detail.contract_no as purchase_contract_code,--采购合同号
                '采购退库单' as document_type,--单据类型
                '采购退库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 detail.sale_order production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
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
                sum(cast(c.pallet_qty as int)) as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_return_bill a
				left join wh_return_bill_entry c on a._key = c.parent_key
				left join wh_pack_pallets b on c.pallet_key = b._key
				left join rm_material m on a.return_material_code = m.Code
				left join rm_notice_of_arrival_detail detail on a.return_key = detail._key
                where a._flag = 1 and c._flag = 1 and a.status = 1 {where_sql}
				group by a.bill_date,a.bill_no,detail.contract_no,detail.sale_order,b.warehouse_name,
				a.return_material_code,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Other receipts (CPQTRK): same shape as the production receipts.
                        var sql9 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.confirm_stockin_time as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '其他入库单' as document_type,--单据类型
                '其他入库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.applyid as document_no,--单据号
                 b.ord_code production_order_number,--生产订单号
                 b.workorder as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 a.materialCode as material_code,--物料编码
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
                sum(b.pallet_qty) as receipt_quantity_main,--入库主数量
                 '' as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_apply a
                left join wh_pack_pallets b on a._key = b.applyKey
				left join rm_material m on a.materialCode = m.Code
                where a._flag = 1 and b._flag = 1 and a.applyType = 'CPQTRK' and a.status = 2 {where_sql}
				group by a.confirm_stockin_time,a.applyid,b.ord_code,b.workorder,b.warehouse_name,
				a.materialCode,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Other issues: pallets reached through the stock-out entry rows.
                        var sql10 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '其他出库单' as document_type,--单据类型
                '其他出库' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 b.ord_code production_order_number,--生产订单号
                 b.workorder as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 b.warehouse_name as storehouse,--仓库
                 b.product_code as material_code,--物料编码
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
                sum(b.pallet_qty) as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_other_stockout a
				left join wh_other_stockout_entry c on a._key = c.parent_key
				left join wh_pack_pallets b on c.pallet_key = b._key
				left join rm_material m on b.product_code = m.Code
                where a._flag = 1 and c._flag = 1 and a.status = 2 {where_sql}
				group by a.bill_date,a.bill_no,b.ord_code,b.workorder,b.warehouse_name,
				b.product_code,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";
                        // Other-issue returns: the quantity is the number of serial numbers, not a
                        // pallet sum. The warehouse name comes from rm_store, because no pallet
                        // join is made here.
                        var sql11 = $@"select
                '{alias}' as inventory_organization,--库存组织
                a.bill_date as business_date,--业务日期
                '' as purchase_contract_code,--采购合同号
                '其他出库退回单' as document_type,--单据类型
                '其他出库退回' as receipt_issue_type,--出入库类型
                               /* issue_category,--出库类别*/
                 a.bill_no as document_no,--单据号
                 '' production_order_number,--生产订单号
                 '' as production_work_order_no,--生产工单号
                 --'' as supplier,--供应商
                              /*  department,--部门*/
                 stock.Name as storehouse,--仓库
                 c.product_code as material_code,--物料编码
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
                count(c.serial_nbr) as receipt_quantity_main,--入库主数量
                '' as  delivery_quantity_main--出库主数量
                               /*   delivery_quantity,--出库数量*/

                from wh_other_stockout_return a
				left join wh_other_stockout_return_entry c on a._key = c.parent_key
				left join rm_material m on c.product_code = m.Code
				left join rm_stock stock on a.stock_id = stock._key
                where a._flag = 1 and c._flag = 1 and a.status = 2 {where_sql}
				group by a.bill_date,a.bill_no,stock.Name,
				c.product_code,m.Name,m.description,m.specification,m.cunitid,m.castunitid,m.vchangerate";

                        // The order of this list only sets the order in which rows are appended.
                        // The sort below decides the final order.
                        var list_sql = new List<string>();
                        // Each query is run separately on the same connection, and its rows are
                        // appended in this order before the sort.
                        list_sql.Add(sql1);
                        list_sql.Add(sql2);
                        list_sql.Add(sql3);
                        list_sql.Add(sql4);
                        list_sql.Add(sql5);
                        list_sql.Add(sql6);
                        list_sql.Add(sql7);
                        list_sql.Add(sql8);
                        list_sql.Add(sql9);
                        list_sql.Add(sql10);
                        list_sql.Add(sql11);

                        // This marks where the current factory's rows begin, so the fill-in below
                        // touches only the rows this factory just added.
                        var start = list.Count;
                        // One connection is opened per factory. The using block disposes it when
                        // all eleven queries and the sort have finished, or when any of them
                        // throws.
                        using (var client = source.Connect())
                        {
                            // No query result is caught here. A failing query ends Execute with an
                            // exception, and the rows already gathered are discarded.
                            foreach (var item in list_sql)
                            {
                                // Columns bind to Output by name. A property with no matching
                                // alias, such as receipt_quantity or delivery_quantity, keeps its
                                // default value.
                                var result = client.Query<Output>(item);
                                // Rows are appended to the one list shared by all factories, after
                                // those of the factories handled earlier.
                                list.AddRange(result);
                            }

                            //补填
                            foreach (var item in list.Skip(start))
                            {
                                // The profile and alias are set here, in code, because the queries
                                // do not return them.
                                item.profile = factory.Profile;
                                // The alias is the raw value, not the escaped one. It matches
                                // inventory_organization, because the doubled quotes in the SQL
                                // literal read back as single ones.
                                item.factory_alias = factory.Alias;
                            }

                            //排序
                            list.Sort((a, b) =>
                            {
                                // Only business_date decides the order, and it is compared as text
                                // with the culture-aware string.Compare. Dates therefore come out
                                // in time order only when they share one fixed text format.
                                var c1 = string.Compare(a.business_date, b.business_date);
                                if (c1 != 0) return c1;
                                // The sort runs once per factory over the whole accumulated list,
                                // so rows of all factories end up interleaved by date. List.Sort
                                // is not stable, so rows with equal dates may change their
                                // relative order.
                                return 0;
                            });
                        }
                    }
                }
            }
            // If no factory returns any row, this message is returned and no files are saved.
            if (list.Count < 1)
                return "无记录。";


            // The supplier list is loaded once and searched for every row.
            var supplier = this.Poly.Business.ListSupplier(false, true);
            this.Poly.Account.AllUser(true, false);

            // Each row gets its supplier name, then its converted quantities, and then its
            // rounding, in that order. Rounding must come last so the conversion works on
            // full-precision values.
            foreach (var item in list)
            {
                // Rows whose supplier key matches no supplier get a null name, because First falls
                // back to null and ?. stops there.
                item.supplier_name = Apewer.CollectionUtility.FindAll(supplier, x => x.Key == item.supplier).First(default(Supplier))?.Company?.Name;

                // An empty or null rate skips the conversion, and receipt_quantity and
                // delivery_quantity stay 0.
                if (item.conversion_rate.NotEmpty())
                {
                    // The rate is read as "a/b", and quantity = main quantity × b / a. For
                    // example, "1/12" with a main quantity of 5 gives 5 × 12 / 1 = 60.
                    var conv = item.conversion_rate.Split('/');
                    // This loop runs once so that break can skip the conversion. A rate that is not
                    // two numbers leaves the converted quantities at their default of 0.
                    for (int i = 0; i < 1; i++)
                    {
                        // Parsing is reached only after IsRate accepts the text. The break leaves
                        // the one-pass loop, with both converted quantities unchanged.
                        if (!item.conversion_rate.IsRate())
                            break;
                        // double.Parse reads the text with the current culture's number format.
                        // conv[0] is the part before the slash.
                        var value1 = double.Parse(conv[0]);
                        // conv[1] is the part after the slash. It multiplies the main quantity,
                        // while the first part divides it.
                        var value2 = double.Parse(conv[1]);

                        // Double division does not throw on a zero divisor. If value1 is 0, the
                        // result is infinity, or NaN when the main quantity is also 0.
                        item.receipt_quantity = item.receipt_quantity_main * value2 / value1;
                        // The issue side uses the same factor. Each query sums only one of the two
                        // main columns, so normally only one side of the pair is non-zero.
                        item.delivery_quantity = item.delivery_quantity_main * value2 / value1;
                    }
                }


                // All four quantities are rounded to 4 decimal places after the conversion, so the
                // division is done at full precision first.
                item.receipt_quantity_main = Math.Round(item.receipt_quantity_main, 4);
                // Math.Round with no mode rounds a value exactly halfway to the even last digit,
                // as in banker's rounding.
                item.receipt_quantity = Math.Round(item.receipt_quantity, 4);
                // The main quantities are rounded here too, so the spreadsheet and JSON never show
                // more than 4 decimal places for any quantity.
                item.delivery_quantity_main = Math.Round(item.delivery_quantity_main, 4);
                item.delivery_quantity = Math.Round(item.delivery_quantity, 4);
            }
                // The JSON is built from the same sorted, converted and rounded list that the
                // spreadsheet uses, so both files hold the same rows in the same order.
                var json = Apewer.Json.From(list);
            var xlsx = GenXlsx(list);

            // The file-name tag holds the period, each factory alias and the material code, if one
            // was given.
            var head = $"【{Apewer.ClockUtility.DateTime(input.Begin).Lucid()}-{Apewer.ClockUtility.DateTime(input.End).Lucid()}】";

            // The tag follows the order of Factories as given, not the row order.
            foreach (var profile in input.Factories)
            {
                // This loop uses GetFactory instead of GetFactoryByProfile. A profile that gives
                // null here adds nothing to the tag.
                var f = this.Poly.GetFactory(profile);
                if (f == null) continue;
                // Each alias is wrapped in its own pair of brackets, as in 【A】【B】 for two
                // factories.
                head += "【" + f.Alias;
                head += "】";
            }
            if (input.MaterialCode.NotEmpty())
            {
                // The material code appears only in the tag. The queries above do not filter on
                // it.
                head += $"【{input.MaterialCode}】";
            }
            // The tag is cut to 50 characters to keep the spreadsheet file name short. The cut can
            // fall in the middle of an alias.
            if (head.Length > 50)
            {
                // The first 50 characters are kept. For a 60-character tag the last 10 are
                // dropped, which can include closing brackets.
                head = head.Substring(0, 50);
            }

            // The JSON file name is fixed. Only the spreadsheet name carries the tag.
            base.SaveFile("成品出入库流水账.json", json.ToString().Bytes(), false);
            // The tag makes the spreadsheet name differ per period and factory set, while the JSON
            // name stays fixed.
            base.SaveFile("成品出入库流水账" + head + ".xlsx", xlsx, true);



            // null signals success. Every failure path above returns a message string instead.
            return null;
        }

        /// <summary>
        /// Builds a single-sheet workbook: one styled header row, then one row per ledger entry in
        /// list order.
        /// </summary>
        byte[] GenXlsx(List<Output> list)
        {
            // The workbook is built entirely in memory and returned as bytes. Nothing is written
            // to disk here.
            var workbook = new XSSFWorkbook();

            #region 初始化样式 =================================================================================

            // The data style has thin borders and centered text, but no font is set, so data cells
            // use the workbook's default font.
            var normal = workbook.CreateCellStyle();
            var head = workbook.CreateCellStyle();
            // The colour index comes from the HSSF palette but is set on an XSSF style, where it
            // is read as an indexed colour.
            head.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.SeaGreen.Index;
            // A fill colour shows only with a fill pattern, so the solid pattern is what makes the
            // header shading visible.
            head.FillPattern = FillPattern.SolidForeground;
            // One bold 11-point font is created and shared by every header cell through the header
            // style.
            var bold_font = (XSSFFont)workbook.CreateFont();
            bold_font.FontHeightInPoints = 11;
            bold_font.IsBold = true;
            head.SetFont(bold_font);
            head.BorderTop = BorderStyle.Thin;
            head.BorderBottom = BorderStyle.Thin;
            head.BorderLeft = BorderStyle.Thin;
            head.BorderRight = BorderStyle.Thin;
            normal.BorderTop = BorderStyle.Thin;
            normal.BorderBottom = BorderStyle.Thin;
            normal.BorderLeft = BorderStyle.Thin;
            normal.BorderRight = BorderStyle.Thin;
            normal.Alignment = HorizontalAlignment.Center;
            head.Alignment = HorizontalAlignment.Center;
            #endregion =====================================================================================


            // The single sheet holds the header in row 0 and the data rows after it.
            var sheet = workbook.CreateSheet("sheet1");
            // This order must match the value order passed to AddCells below: 22 columns, one per
            // header.
            var headTexts = new string[] {
                 "库存组织",
                 "业务日期",
                 "采购合同号",
                 "单据类型",
                 "出入库类型",
                 "单据号",
                 "生产订单号",
                 "生产工单号",
                 "供应商",
                 "仓库",
                 "物料编码",
                 "物料名称",
                 "物料版本",
                 "物料描述",
                 "规格",
                 "主单位",
                 "单位",
                 "换算率",
                 "入库主数量",
                 "入库数量",
                 "出库主数量",
                 "出库数量"
            };
            #region 生成表头
            // Row 0 is the header. The data rows added below must not use this index.
            var rowHead = sheet.CreateRow(0);
            for (int i = 0; i < headTexts.Length; i++)
            {
                // Cells are created by index, so header position i lines up with value i in each
                // AddCells call.
                var cell = rowHead.CreateCell(i);
                cell.SetCellValue(headTexts[i]);
                cell.CellStyle = head;
            }
            #endregion

            #region 生成数据
            // Rows are written in list order, which is the date order set by the sort in Execute.
            foreach (var item in list)
            {
                // Each row's values are listed in the same order as headTexts. The supplier column
                // shows the looked-up name, not the key.
                sheet.AddCells(new object[] {
                    item.inventory_organization,
                     item.business_date,
                    item.purchase_contract_code,
                    item.document_type,
                    item.receipt_issue_type,
                    item.document_no,
                    item.production_order_number,
                    item.production_work_order_no,
                    item.supplier_name,
                    item.storehouse,
                    item.material_code,
                    item.material_name,
                    item.material_version,
                    item.item_description,
                    item.specifications,
                    item.main_unit,
                    item.unit,
                    item.conversion_rate,
                    item.receipt_quantity_main,
                    item.receipt_quantity,
                    item.delivery_quantity_main,
                    item.delivery_quantity
                    }, normal);
            }
            #endregion

            #region 结束
            // These bytes are passed unchanged to SaveFile as the spreadsheet's content.
            return workbook.ToBytes();
            #endregion
        }
        /// <summary>
        /// Bound from the task condition. Factories holds factory profiles. Begin and End are date
        /// strings, and either one may be empty.
        /// </summary>
        class Input
        {
            /// <summary>
            /// Each value is a factory profile. It is resolved per query loop and again, by another
            /// lookup, for the file-name tag.
            /// </summary>
            public string[] Factories { get; set; }
            /// <summary>
            /// Parsed into an inclusive lower bound on a._updated. It is also shown in the
            /// file-name tag.
            /// </summary>
            public string Begin { get; set; }
            /// <summary>
            /// Parsed into an exclusive upper bound on a._updated. It is also shown in the
            /// file-name tag.
            /// </summary>
            public string End { get; set; }

            public string[] supplier { get; set; }

            /// <summary>
            /// Added to the spreadsheet file-name tag when it is not empty.
            /// </summary>
            public string MaterialCode { get; set; }
        }
        /// <summary>
        /// Property names must match the column aliases in the queries. profile, factory_alias and
        /// supplier_name are filled in after the queries run.
        /// </summary>
        class Output
        {
            /// <summary>
            /// Filled by each query from the factory alias, which is placed in the SQL as a
            /// literal.
            /// </summary>
            public string inventory_organization { get; set; }

            /// <summary>
            /// Comes from confirm_stockin_time, BackTime or bill_date, depending on the query. It
            /// is kept as text and is the only sort key.
            /// </summary>
            public string business_date { get; set; }

            /// <summary>
            /// Filled only by the outsourced receipt, purchase receipt and purchase return queries,
            /// from the arrival-notice detail. The other queries return an empty string.
            /// </summary>
            public string purchase_contract_code { get; set; }

            /// <summary>
            /// A fixed literal per query, so it tells which of the eleven queries produced the row.
            /// </summary>
            public string document_type { get; set; }

            /// <summary>
            /// A fixed literal per query, paired with document_type.
            /// </summary>
            public string receipt_issue_type { get; set; }

            public string issue_category { get; set; }

            /// <summary>
            /// Comes from applyid, code, bill_code or bill_no of the head table, depending on the
            /// query.
            /// </summary>
            public string document_no { get; set; }

            /// <summary>
            /// Comes from the pallet's ord_code, or from detail.sale_order in the outsourced and
            /// purchase queries. It is empty for other-issue returns.
            /// </summary>
            public string production_order_number { get; set; }

            /// <summary>
            /// Empty in the outsourced receipt, purchase receipt, purchase return and other-issue
            /// return queries, and taken from the pallet otherwise.
            /// </summary>
            public string production_work_order_no { get; set; }

            /// <summary>
            /// Compared with each supplier's Key to find supplier_name.
            /// </summary>
            public string supplier { get; set; }

            public string department { get; set; }

            /// <summary>
            /// The pallet's warehouse_name in ten queries, or rm_store's Name for other-issue
            /// returns.
            /// </summary>
            public string storehouse { get; set; }

            /// <summary>
            /// Taken from the application, the pallet or the return bill, depending on the query.
            /// It is also the join key into rm_material.
            /// </summary>
            public string material_code { get; set; }

            public string material_name { get; set; }

            /// <summary>
            /// Every query returns the literal '1'.
            /// </summary>
            public string material_version { get; set; }

            public string item_description { get; set; }

            public string specifications { get; set; }

            public string model { get; set; }

            public string randd_project { get; set; }

            public string projects_under_construction { get; set; }

            public string finished_products { get; set; }

            /// <summary>
            /// From rm_material.cunitid. It is empty when the material code matches no material,
            /// because the join is a left join.
            /// </summary>
            public string main_unit { get; set; }

            /// <summary>
            /// From rm_material.castunitid, the unit of the converted quantities.
            /// </summary>
            public string unit { get; set; }

            /// <summary>
            /// Text of the form "a/b". When IsRate accepts it, converted quantity = main quantity ×
            /// b / a.
            /// </summary>
            public string conversion_rate { get; set; }

            /// <summary>
            /// A sum of pallet quantities, or a count of serial numbers for other-issue returns. It
            /// is rounded to 4 decimal places in Execute.
            /// </summary>
            public double receipt_quantity_main { get; set; }

            /// <summary>
            /// Not returned by any query. It is set only by the rate conversion and is otherwise 0.
            /// </summary>
            public double receipt_quantity { get; set; }

            /// <summary>
            /// A sum of pallet quantities, with the purchase-return sum taken from the entry rows
            /// as int.
            /// </summary>
            public double delivery_quantity_main { get; set; }

            /// <summary>
            /// Not returned by any query. It is set only by the rate conversion and is otherwise 0.
            /// </summary>
            public double delivery_quantity { get; set; }

            /// <summary>
            /// Set from the factory after its queries run. It is not one of the spreadsheet
            /// columns.
            /// </summary>
            public string profile { get; set; }

            /// <summary>
            /// Set from the raw factory alias after the queries run. It is not one of the
            /// spreadsheet columns.
            /// </summary>
            public string factory_alias { get; set; }

            /// <summary>
            /// Set in Execute from the supplier list, and null when no supplier key matches. It is
            /// shown in the supplier column.
            /// </summary>
            public string supplier_name { get; set; }
        }
    }
}
