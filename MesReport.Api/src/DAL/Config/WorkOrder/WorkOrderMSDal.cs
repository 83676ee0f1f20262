/*
 * Backs the work-order configuration screen. It creates and edits wo_mfg orders and loads one
 * order or a workshop's order list. It also supplies the text/value pairs that fill its drop-down
 * lists: customers, products, order and sale types, power rules, workshops and generic df_source
 * groups. Lookups come from both mesModel and the level-4 interface model. Each method opens its
 * own context and materializes its result with ToList or Find before the using block disposes it.
 */
using Warehouse.Models.mesModel;
using Warehouse.Models.mesLevel4;
using Warehouse.Models.DTO;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Warehouse.DAL.Config.WorkOrder
{
    /// <summary>
    /// 工单配置操作类
    /// </summary>
    public class WorkOrderMSDal
    {
        /// <summary>
        /// 新增工单
        /// </summary>
        /// <param name="WO"></param>
        /// <returns></returns>
        public int Create(wo_mfg WO)
        {
            using (var context = new mesModel())
            {
                try
                {
                    // Adding then saving inserts the entity as given; SaveChanges returns the
                    // number of rows written, normally 1 for a single new order.
                    context.wo_mfg.Add(WO);
                    return context.SaveChanges();
                }
                catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                {
                    // Entity Framework raises this when the entity fails model validation before
                    // any SQL runs; the per-property errors sit in EntityValidationErrors, and the
                    // exception is passed on to the caller.
                    var error = ex.EntityValidationErrors;
                    throw ex;
                }
                   
            }
        }

        /// <summary>
        /// 编辑工单 
        /// </summary>
        /// <param name="WO"></param>
        /// <returns></returns>
        public int Update(WorkOrderDto WO)
        {
            using (var context = new mesModel())
            {
                // Matches on workorder only and assigns just five columns from the DTO: plan,
                // target and warning quantities, customer and power rule. The other wo_mfg columns
                // are not part of the assignment, and an unknown workorder matches no row.
                return context.wo_mfg.Where(a => a.workorder == WO.workorder).Update(a => new wo_mfg
                {
                    plan_qty = WO.planQty,
                    target_qty = WO.workorderQty,
                    warnning_qty = WO.warnningQty,
                    customer = WO.customer,
                    power_grade_group_id = WO.powerRule
                });
            }        
        }

        /// <summary>
        /// 下拉列表项
        /// </summary>
        /// <returns></returns>
        public List<object> QueryDDL(string Type)
        {
            using (var context = new mesModel())
            {
                // Type selects a df_source group by source_group_name, and an unknown group gives
                // an empty list; ToList<object> boxes the anonymous pairs so the result fits
                // List<object>.
                return context.df_source.Where(a => a.source_group_name == Type).Select(a => new { text = a.source_desc, value = a.source_value }).ToList<object>();
            }
        }

        /// <summary>
        /// 客户列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> QueryCustomer()
        {
            using (var context = new mesLevel4Model())
            {
                // Customer ids become the value and descriptions the text, the same shape as the
                // other drop-down lists.
                return context.customers.Select(a => new { value = a.cust_id, text = a.cust_desc }).ToList();
            }
        }

        /// <summary>
        /// 根据产品编码查询产品
        /// </summary>
        /// <param name="ProductId"></param>
        /// <returns></returns>
        public config_products QueryProduct(string ProductId)
        {
            using (var context = new mesModel())
            {
                // Find looks up config_products by its key and returns null when the code is
                // unknown.
                return context.config_products.Find(ProductId);
            }
        }

        /// <summary>
        /// 产品列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> QueryProduct()
        {
            using (var context = new mesLevel4Model())
            {
                // Only MODULE parts are listed; the text joins code and description with a dash,
                // e.g. part A100 described as Panel shows as A100-Panel.
                return context.master_part.Where(a => a.part_type == "MODULE").Select(a => new { text = a.bom_part_nbr + "-" + a.descriptions, value = a.bom_part_nbr }).ToList();
            }
        }

        /// <summary>
        /// 工单类别列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> QueryWorkOrderType()
        {
            using (var context = new mesModel())
            {
                return context.df_wo_type.Select(a => new { text = a.descriptions, value = a.workorder_type }).ToList();
            }
        }
        
        /// <summary>
        ///  销售类别列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> QuerySaleType()
        {
            using (var context = new mesModel())
            {
                return context.df_order_type.Select(a => new { text = a.descriptions, value = a.order_type }).ToList();
            }
        }

        /// <summary>
        /// 分档列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> QueryPowerRule()
        {
            using (var context = new mesModel())
            {
                // Only groups with active_flag 1 are offered.
                return context.config_power_group.Where(a => a.active_flag == 1).Select(a => new { text = a.descriptions, value = a.power_grade_group_id }).ToList();
            }
        }

        /// <summary>
        /// 分厂列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> QueryWorkshop()
        {
            using (var context = new mesModel())
            {
                // Only areas with active_flag 1 are offered; area_code is the value that Query
                // later filters on.
                return context.df_areas.Where(a => a.active_flag == 1).Select(a => new { text = a.descriptions, value = a.area_code }).ToList();
            }
        }

        /// <summary>
        /// 根据工单号查询工单
        /// </summary>
        /// <param name="WorkOrder"></param>
        /// <returns></returns>
        public List<WorkOrderDto> QueryWorkOrderById(string WorkOrder)
        {
            using (var context = new mesModel())
            {
                // Yields an empty list for an unknown workorder. The DTO uses the screen's field
                // names, e.g. target_qty becomes workorderQty and plan_date becomes startDate.
                return context.wo_mfg.Where(a => a.workorder == WorkOrder).Select(a => new WorkOrderDto
                {
                    cellQty = a.cell_qty,
                    crystalType = a.crys_type,
                    customer = a.customer,
                    oemCustomer = a.OEMcustomer,
                    sale = a.sale_order,
                    saleType = a.Order_Type,
                    gridLineType = a.busbar_type,
                    cellType = a.cell_type,
                    moduleColor = a.mod_color,
                    planQty = a.plan_qty,
                    powerRule = a.power_grade_group_id,
                    products = a.product_code,
                    moduleType = a.mod_type,
                    warnningQty = a.warnning_qty,
                    workorder = a.workorder,
                    workorderQty = a.target_qty,
                    workorderType = a.workorder_type,
                    endDate = a.finish_time,
                    startDate = a.plan_date,
                    workshop = a.area_code
                }).ToList();
            }
        }

        /// <summary>
        /// 工单配置界面查询
        /// </summary>
        /// <param name="WorkShop"></param>
        /// <returns></returns>
        public List<object> Query(string WorkShop)
        {
            using (var db = new mesModel())
            {
                // Every lookup is a left join, so an order whose type, status, area, customer,
                // product or power group has no matching row still appears with a null
                // description. remainning_Qty is plan_qty minus sn_qty, e.g. 1000 and 240 give
                // 760. Rows are limited to one area and sorted newest first.
                string hql = @"
SELECT a.workorder,
a.area_code,e.descriptions area_desc,
a.product_code as product,
b.workorder_type,
b.descriptions workordertype,
a.sale_order as sales
,a.customer,d.cust_desc,a.wo_status,
c.descriptions workorderstatus
,a.plan_qty as planqty
,a.create_date as createtime,
a.create_user,
a.target_qty as targetqty
,a.pack_qty,
a.warnning_qty as warnningqty,
a.sn_qty as lotqty,
a.plan_qty-a.sn_qty remainning_Qty,f.descriptions product_code_desc,a.power_grade_group_id,
g.descriptions powerrule,
a.workorder_ex,
a.plan_date as plandate,
a.cell_supplier_code,a.cell_supplier_desc,a.container_threshold,a.mod_color,a.mod_type,a.busbar_type,a.cell_type,a.cell_qty,a.crys_type
,a.OEMcustomer,a.finish_time,a.Order_Type
 FROM mes_main.dbo.wo_mfg a
 left join mes_main.dbo.df_wo_type b
 on a.workorder_type=b.workorder_type
 left join mes_main.dbo.df_wo_status c
 on a.wo_status=c.wo_status
 left join mes_main.dbo.df_areas e
 on a.area_code=e.area_code
 left join mes_level4_iface.dbo.customers d
 on a.customer=d.cust_id
 left join mes_level4_iface.dbo.master_part f
 on a.product_code=f.bom_part_nbr
left join mes_main.dbo.config_power_group g
	on g.power_grade_group_id=a.power_grade_group_id
 where a.area_code=@workshop
 order by a.create_date desc";

                // The dictionary key workshop binds the @workshop placeholder in the statement.
                return db.DynamicListFromSql(hql, new Dictionary<string, Object>{
                        { "workshop", WorkShop }
                   }).ToList();
            }

        }
    }
}
