/*
 * Lists every product in config_products with its description, process flow name and coded
 * attributes, returned as dynamic rows from raw SQL.
 */
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using One;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Warehouse.Models.mesModel;

namespace Warehouse.DAL.Config
{
    /// <summary>
    ///  产品数据库操作类
    /// </summary>
    public class ProductsInfoDal : ApiController
    {
        /// <summary>
        /// 查询产品规则
        /// </summary>
        /// <returns></returns>
        public List<object> ProductsInfo()
        {
            using (var db = new mesModel())
            {
                string hql = string.Empty;

                // Both joins are left joins, so a product still appears when its process group or
                // master_part entry is missing, with flow or descriptions null. A product_code
                // matching several master_part rows would appear once per match.
                hql = @"SELECT products.product_code productcode,description.descriptions descriptions,products.family_code familycode,products.busbar_type_desc busbartype,products.crys_type_desc crystype,
  products.mod_spec_desc modulespec,process_group.descriptions flow,products.cell_qty cellqty,products.process_type_desc processtype,products.feature_code_desc featurecode
  FROM [mes_main].[dbo].[config_products] products
  LEFT JOIN [mes_main].[dbo].[config_process_group] process_group 
  on products.process_group_id = process_group.process_group_id
  left join mes_level4_iface.dbo.master_part description
  on description.bom_part_nbr = products.product_code";

                return db.DynamicListFromSql(hql, null).ToList();
            }

        }
    }

}
