/*
 * Serves container loading against the whMSModel warehouse database and the mesModel MES database:
 * user password and permission lookups, pallet and stock queries, and container and binding
 * writes. Most queries are SQL text built by concatenation, with EscapeSql applied to each value
 * and run through DynamicListFromSql; QueryPalletListByContainer passes its value as a parameter
 * instead. Several queries join across the wh and mes_main databases with three-part names and
 * take the stock-in log row with the highest id as a pallet's latest. Each method opens and
 * disposes its own context, so calls share no state.
 */
using System;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;
using System.Data.Entity;
using System.Collections.Generic;
using Warehouse.Models.whMS;
using tcontainer = Warehouse.Models.whMS.tcontainer;
using tcontainerpallet = Warehouse.Models.whMS.tcontainerpallet;


namespace Warehouse.DAL.LCL
{
    public class LCLMSDal
    {
     

        /// <summary>
        /// Looks up the stored Password value by Username, using Email as the user name.
        /// </summary>
        public List<object> AffirmInfo(string Email)
        {
            using (whMSModel whMSEntities = new whMSModel())
            {
                string sql = "select Password \r\n" +
                "  from [wh].[dbo].[tusers]\r\n" +
                "  where Username = '"+ EscapeSql(Email) + "'";
                return whMSEntities.DynamicListFromSql(sql, null).ToList();
            }
        }
        public List<object> SearchUserAuth(string Email)
        {
            using (whMSModel whMSEntities = new whMSModel())
            {
                //搜索条件
                string strWhere = string.Empty;
                // Each condition starts with "and" so it can follow the "where 1=1" in the query
                // text.
                strWhere += "and d.Username  = '" + EscapeSql(Email) + "'  ";

                // Follows permission, role-permission, user-role and user links to return
                // PermissionName for the user. There is no DISTINCT, so a permission granted
                // through two roles appears twice.
                string sql = @"SELECT a.PermissionName
              FROM [wh].[dbo].[tpermission] a
              left join [wh].[dbo].[trolepermissions] b
              on a.PermissionId =b.PermissionId
              left join [wh].[dbo].[tuserroles] c
              on b.RoleId =c.RoleId
              left join [wh].[dbo].[tusers] d
              on c.UserId = d.UserId
              where 1=1 " + strWhere;

                return whMSEntities.DynamicListFromSql(sql, null).ToList();
            }
        }

        public List<object> ChangePassword(string Email,string affirmPassword)
        {
            using (whMSModel whMSEntities = new whMSModel())
            {
                //搜索条件
                string strWhere = string.Empty;
                strWhere += "and Username  = '" + EscapeSql(Email) + "'  ";

                // Writes affirmPassword, as given, into Password for every row whose Username
                // equals Email. The statement is sent through DynamicListFromSql, and whatever
                // that returns is passed back.
                string sql = @"update [wh].[dbo].[tusers] set Password = '" + EscapeSql(affirmPassword) + "'" +
              "\r\n              where 1=1 " + strWhere;

                return whMSEntities.DynamicListFromSql(sql, null).ToList();
            }
        }

        public object QueryPallet(string Pallet)
        {
            using (mesModel mesEntities = new mesModel())
            {
                // Starts from the MES pallet table, so a pallet with no container binding or stock
                // log still returns a row. Those columns come back null, or as empty strings where
                // isnull wraps them.
                string sql = @"select a.id
      ,isnull( a.containerno,'') container
      ,e.pallet_nbr
      ,a.createuser
      ,a.createtime
      ,isnull(a.status,'') status
      ,a.subid,b.id stockid,isnull(b.status,'') stockstatus,b.storagelocationid,c.locationname,d.Count,b.storagelocationconditionid
        ,b.createtime stocktime
        ,e.power_grade 
        ,e.final_grade
        ,e.current_grade as igrade  
        ,e.cell_crys_type_id
        ,e.mod_color
        ,f.crys_type_id as bartype
        ,f.mod_spec_id as modulespec
        ,f.cell_qty as cellqty
        ,isnull( e.oba_spot_check,'') obaspotcheck
from mes_main.dbo.pack_pallets e  
left join wh.dbo.tcontainerpallet a  on a.palletno = e.pallet_nbr
left join mes_main.dbo.config_products f on e.product_code=f.product_code
left join wh.dbo.tstockinlog b 
on e.pallet_nbr=b.palletno and b.id = (select max(id) from wh.dbo.tstockinlog d where d.palletno=e.pallet_nbr)
left JOIN wh.dbo.tstoragelocation c on c.id = b.storagelocationid
left join wh.dbo.tcontainer d on a.ContainerNo=d.ContainerNo
where e.pallet_nbr='" + EscapeSql(Pallet) + "' ORDER BY a.createtime desc";

                // ORDER BY createtime desc together with FirstOrDefault keeps the newest container
                // binding when a pallet has several. The result is null when the pallet number is
                // not in pack_pallets.
                return mesEntities.DynamicListFromSql(sql, null).FirstOrDefault();
            }
        }

        /// <summary>
        /// 查询产品等级
        /// </summary>
        /// <param name="ProductCode"></param>
        /// <returns></returns>
        public config_products QueryProduct(string ProductCode)
        {
            using (mesModel mesEntities = new mesModel())
            {
                // Returns null when the product code is unknown.
                return mesEntities.config_products.Where(a => a.product_code == ProductCode).FirstOrDefault();
            }
        }

        public tcontainerpallet QueryContainerBindPallet(string pallet)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // If a pallet has several bindings, the first one returned is used; no ordering is
                // applied.
                return whEntities.tcontainerpallets.Where(a => a.palletno == pallet).FirstOrDefault();
            }
        }

        public List<object> QueryStockInfoByPallet(string pallet)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // Same latest-row lookup as LCLDal.QueryStockInfoByPallet, but it also returns the
                // log id as stockinlogid, the log status and the storage condition id.
                string sql = "select a.id as stockinlogid ,a.palletno,a.storagelocationid ,createtime,b.locationname,a.status,a.storagelocationconditionid from wh.dbo.tstockinlog a left join wh.dbo.tstoragelocation b on a.storagelocationid = b.id\r\n" +
                "where a.id = (select max(id) from tstockinlog where palletno = '" + EscapeSql(pallet) + "' )";
                List<object> stocks = whEntities.DynamicListFromSql(sql, null);
                if (stocks != null)
                {
                    return stocks.ToList();
                }
                return null;
            }
        }

        //取PACKING栈板信息和STOCKIN信息
        public List<Object> QueryPalletinfoAndStockInfo(string Container)
        {
            using (whMSModel mesEntities = new whMSModel())
            {
                // Lists every pallet bound to Container with its latest stock log, location, MES
                // grades and product values, repeating the container's shipment fields on each
                // row. The inner join on tcontainer drops bindings whose container row is missing.
                string sql = "select a.id\r\n" +
      "      ,a.containerno container\r\n" +
      "      ,a.palletno\r\n" +
      "      ,a.createuser\r\n" +
      "      ,a.createtime as lcltime\r\n" +
      "      ,a.status\r\n" +
      "      ,a.subid,isnull(b.id,0) stockid,b.status stockstatus,b.storagelocationid,c.locationname,d.Count \r\n" +
      "      ,e.power_grade as powergrade\r\n" +
        "        ,e.final_grade as finalgrade\r\n" +
        "        ,e.current_grade as igrade\r\n" +
        "        ,e.cell_crys_type_id\r\n" +
        "        ,e.mod_color as color\r\n" +
        "        ,f.crys_type_value as bartype\r\n" +
        "        ,f.mod_spec_value as modulespec\r\n" +
        "        ,f.cell_qty as cellqty\r\n" +
        "        ,[customno]\r\n" +
        "        ,[materialcompany]\r\n" +
        "        ,[plateno]\r\n" +
        "        ,[driver]\r\n" +
        "        ,[driverphone]\r\n" +
        "        ,[drivertype]\r\n" +
        "        ,[driveno]     \r\n" +
        "        ,[shipmentuser] \r\n" +
        "        ,[billlading]\r\n" +
        "        ,[shipmentcarton]\r\n" +
        "        ,[powergrade] as containerpowergrade\r\n" +
        "        ,[color] as containercolor\r\n" +
        "        ,[igrade] as containerigrade\r\n" +
        "        ,[celltype] as containercelltype\r\n" +
        "        ,[finalgrade] as containerfinalgrade\r\n" +
        "        ,[cellqty] as containercellqty\r\n" +
        "        ,[frame] as containerframe\r\n" +
        "        ,[jbox] as containerjbox\r\n" +
        "        ,[bartype] as containerbartype\r\n" +
	    "\t    ,case when bartype is null then f.crys_type_value else bartype end as containerbartypevalue\r\n" +
        "        ,[modulespec] as containermodulespec\r\n" +
		"\t\t,case when modulespec is null then f.mod_spec_value else modulespec end containermodulespecvalue\r\n" +
"from mes_main.dbo.pack_pallets e  \r\n" +
"left join wh.dbo.tcontainerpallet a  on a.palletno = e.pallet_nbr\r\n" +
"left join mes_main.dbo.config_products f on e.product_code=f.product_code\r\n" +
"left join wh.dbo.tstockinlog b \r\n" +
"on a.palletno=b.palletno and b.id = (select max(id) from wh.dbo.tstockinlog d where d.palletno=a.palletno  )\r\n" +
"left JOIN wh.dbo.tstoragelocation c on c.id = b.storagelocationid\r\n" +
"inner join wh.dbo.tcontainer d on a.ContainerNo=d.ContainerNo\r\n" +
"where a.ContainerNo='" + EscapeSql(Container) + "' ORDER BY a.createtime desc";
                // isnull(b.id,0) gives stockid 0 for a pallet with no stock-in log. The case
                // expressions fall back to the product's crys_type_value or mod_spec_value when
                // the unqualified bartype or modulespec column is null.
                return mesEntities.DynamicListFromSql(sql, null).ToList();
            }
        }

        public List<object> QueryPalletAndProduct(string pallets)
        {
            using (mesModel mesEntities = new mesModel())
            {
                // pallets is a comma-separated list such as "P1,P2", split on ',' by the database
                // function Split. The inner join on config_products drops pallets whose product
                // code has no product row.
                return mesEntities.DynamicListFromSql(@"select 
	     a.[pallet_nbr]as palletno
      ,a.[wks_id]
      ,a.[pallet_qty]
      ,a.[pack_date]
      ,a.[product_code]
      ,a.[workorder]
      ,a.[mark_label]
      ,a.[power_grade]as powergrade
      ,a.[final_grade]as finalgrade
      ,a.[current_grade]as igrade
      ,a.[cell_color]
      ,a.[tpt_type]
      ,a.[is_bond]
      ,a.[bonded_code]
      ,a.[pitch_hole]
      ,a.[jbox_type]
      ,a.[cell_crys_type_id]
      ,a.[pallet_status]
      ,a.[container_nbr]
      ,a.[shelve_code]
      ,a.[workorder_original]
      ,a.[packrule_string]
      ,a.[product_code_original]
      ,a.[shift_type]
      ,a.[power_grade_group_id]
      ,a.[mod_color]as color
      ,a.[end_time]
      ,a.[check_nbr]
      ,a.[pallet_station]
	,b.crys_type_id bartype ,b.mod_spec_id modulespec,b.cell_qty cellqty 
	from pack_pallets a 
	inner join config_products b 
	on a.product_code=b.product_code
	where  a.pallet_nbr in (select * from Split('" + EscapeSql(pallets) + "',',') );", null).ToList();
            }
        }

        /// <summary>
        /// 货物出货清单：柜中的托盘与其工单、订单、产品、数量与档位。
        /// </summary>
        public List<object> QueryPalletListByContainer(string container)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // The inner join requires a tcontainer row. The left joins keep a bound pallet
                // even when MES has no pallet, work order or product for it, leaving those columns
                // null. Rows are sorted by pallet number.
                string sql = @"select a.containerno, a.palletno, d.customno, d.billlading, e.workorder, w.sale_order, w.customer, e.product_code, f.mod_spec_desc,
  e.pallet_qty, e.power_grade as powergrade, e.final_grade as finalgrade, e.current_grade as igrade, e.mod_color as color, f.cell_qty as cellqty
from wh.dbo.tcontainerpallet a
inner join wh.dbo.tcontainer d on d.containerno = a.containerno
left join mes_main.dbo.pack_pallets e on e.pallet_nbr = a.palletno
left join mes_main.dbo.wo_mfg w on w.workorder = e.workorder
left join mes_main.dbo.config_products f on f.product_code = e.product_code
where a.containerno = @container
order by a.palletno";
                // The container number goes in as the @container parameter. A null is sent as an
                // empty string, so the parameter always has a value.
                return whEntities.DynamicListFromSql(sql, new Dictionary<string, object> { { "@container", container ?? "" } }).ToList();
            }
        }

        public List<tcontainerpallet> QueryAllPalletOfConatiner(string container)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // Returns every binding row for the container; the list is empty when there are
                // none.
                var pallets = whEntities.tcontainerpallets.Where(a => a.containerno == container);
                if (pallets != null)
                {
                    return pallets.ToList();
                }
                return null;
            }
        }

        public bool UpdateContainerStatus(string container, string status)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // The container's state and every bound pallet's status get the same value in one
                // SaveChanges; true means at least one row changed.
                whEntities.tcontainers.Where(a => a.containerno == container).FirstOrDefault().state = status;
                foreach (var item in whEntities.tcontainerpallets.Where(a => a.containerno == container))
                {
                    item.status = status;
                }
                if (whEntities.SaveChanges() > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public object QueryContainer(string container)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // Inner-joins bindings to their container and groups by the container's own
                // fields, giving one group per container row. maxsubid is the highest subid among
                // its pallets, so subids 1, 2 and 3 give 3. A container with no bound pallets
                // yields null.
                return (from a in whEntities.tcontainerpallets
                                       join b in whEntities.tcontainers on a.containerno equals b.containerno
                                       select new
                                       {
                                           a = a,
                                           b = b
                                       })
                             .Where(a => a.a.containerno == container)
                             .GroupBy(g => new
                             {
                                 g.b.count,
                                 g.b.containerno,
                                 g.b.state,
                                 g.b.bartype,
                                 g.b.cellqty,
                                 g.b.color,
                                 g.b.finalgrade,
                                 g.b.igrade,
                                 g.b.powergrade,
                                 g.b.modulespec
                             })
                             .Select(g => new
                             {
                                 count = g.Key.count,
                                 containerno = g.Key.containerno,
                                 state = g.Key.state,
                                 bartype = g.Key.bartype,
                                 cellqty = g.Key.cellqty,
                                 color = g.Key.color,
                                 finalgrade = g.Key.finalgrade,
                                 igrade = g.Key.igrade,
                                 powergrade = g.Key.powergrade,
                                 modulespec = g.Key.modulespec,
                                 maxsubid = g.Select(x => x.a.subid).Max()
                             }).FirstOrDefault();
            }
        }

        public bool CreateContainer(tcontainer container)
        {
            try
            {
                using (whMSModel whEntities = new whMSModel())
                {
                    whEntities.tcontainers.Add(container);
                    if (whEntities.SaveChanges() > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                var err = e.EntityValidationErrors;
                // Unlike LCLDal.CreateContainer, validation failures are passed on to the caller
                // instead of becoming false.
                throw e;
            }
            
        }

        public bool CreateContainerBindPallet(tcontainerpallet containpallet)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // There is no exception handling here, so any save failure reaches the caller.
                whEntities.tcontainerpallets.Add(containpallet);
                if (whEntities.SaveChanges() > 0)
                {
                    return true;
                }
                return false;
            }

        }

        public List<object> ifContainerDetain(string Containerno)
        {
            using (whMSModel whEntities = new whMSModel())
            {
                // Returns all tcontainer columns for the matching container number as raw rows,
                // not a typed entity.
                string sql = "select * from [wh].[dbo].[tcontainer] where containerno = '" + EscapeSql(Containerno) + "'";
                return whEntities.DynamicListFromSql(sql, null).ToList();
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubling single quotes keeps a value such as O'Neil inside its quoted literal as
            // O''Neil. Null stays null and concatenates as an empty string, so the query then
            // compares against ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
