/*
 * Supplies option lists as dynamic rows: worksites and workshops, each in two variants that read
 * through different contexts and schemas. Every method opens its own context, runs a fixed query
 * with no parameters, and reads all rows into a list before the context is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.mesModel;


namespace Warehouse.DAL.DropDownListDal
{
    public class DropDownListDal
    {

    
        public List<dynamic> worksiteL6()
        {
            using (var Context = new mymesModel())
            {
                var sql = @"SELECT * FROM js_mes.df_worksite_list ";
                return Context.DynamicListFromSql(sql,null).ToList<dynamic>();

            }
        }


        public List<dynamic> worksiteL8()
        {
            using (var Context = new mesModel())
            {
                var sql = @"SELECT *
  FROM [mes_main].[dbo].[df_processes]";
                return Context.DynamicListFromSql(sql, null).ToList<dynamic>();

            }
        }



        public List<dynamic> WorkShopL6()
        {
            using (var Context = new mymesModel())
            {
                // Only linkage rows tagged 'workshop' and in state 'Y' are listed. WorkShopL8
                // builds the same kind of list from df_areas with active_flag = 1, returning only
                // the code and description columns.
                var sql = @"SELECT * FROM js_mes.df_config_condition_linkage
where LINKDESCRIPTION ='workshop' and State = 'Y'";
                return Context.DynamicListFromSql(sql, null).ToList<dynamic>();

            }
        }

        public List<dynamic> WorkShopL8()
        {
            using (var Context = new mesModel())
            {
                var sql = @"SELECT area_code,descriptions
  FROM mes_main.dbo.df_areas
  where active_flag = 1";
                return Context.DynamicListFromSql(sql, null).ToList<dynamic>();

            }
        }



    }
}
