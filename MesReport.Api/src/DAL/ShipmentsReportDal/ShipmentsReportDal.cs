/*
 * Read queries behind the shipment print and the shipment ledger: stock locations and pallets,
 * containers and their shipped pallets, customer data, module serials with their bill-of-material
 * attributes, gear rows and stock-out times. Each method builds its SQL with named parameters,
 * opens a mesModel context for that one query, and returns dynamic rows or the first row. A caller
 * can walk from container to pallet with GetContainerList and GetPalletList, then to serials with
 * GetSerialList. GetSerialData gives each serial's work order, which GetGearList takes.
 */
using Warehouse.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesReport.Web;

namespace Warehouse.DAL.ShipmentsReportDal
{
    public class ShipmentsReportDal
    {
        /// <summary>
        /// 发货单打印获取数据
        /// </summary>
        /// <param name="name">仓库名称</param>
        public List<dynamic> ShipmentsReport(string name,string locationname,string palletno)
        {
            using (var Context = new mesModel())
            {
                string sql;
                sql = @"";
                // Filters are appended as " and ..." fragments after "where 1=1", so any
                // combination of filters, including none, still gives valid SQL.
                string sqlwhere = string.Empty;
                var parameters = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(name))
                {
                    sqlwhere += " and a.name = @name    ";
                    parameters.Add("name", name);
                }

                if(!string.IsNullOrEmpty(locationname)) {
                    sqlwhere += " and b.locationname = @locationname    ";
                    parameters.Add("locationname", locationname);
                }


                // The literal '' counts as no filter. A list such as "'P1', 'P2'" is split on
                // commas, and each part is stripped of spaces and single quotes. The parts are
                // bound as @pallet0 = P1 and @pallet1 = P2, giving "c.palletno in(
                // @pallet0,@pallet1 )".
                if (!string.IsNullOrEmpty(palletno) && palletno != "''")
                {
                    var pallets = palletno.Split(',');
                    var names = new List<string>();
                    for (int i = 0; i < pallets.Length; i++)
                    {
                        names.Add("@pallet" + i);
                        parameters.Add("pallet" + i, pallets[i].Trim().Trim('\''));
                    }
                    sqlwhere += " and c.palletno in( " + string.Join(",", names) + " )   ";
                }

                // The pallet condition tests c, the stock-out log, so a pallet filter keeps only
                // rows that have a matching stock-out record. Without that filter, stocks with no
                // location or log still appear, with null columns.
                sql = @"
SELECT name,type,locationname,palletno,stockinlogid FROM wh.dbo.tstock a
left join wh.dbo.tstoragelocation b on a.id=b.stockid
left join wh.dbo.tstockoutlog c on c.storagelocationid=b.id
  where 1=1 " + sqlwhere;
                return Context.DynamicListFromSql(sql, parameters).ToList<dynamic>();
            }
        }

        /// <summary>
        /// 发货水表-获取柜子信息
        /// </summary>
        public List<dynamic> GetContainerList(ShipmentWaterModel model)
        {
            // Only containers with a non-empty noticetime are listed. The optional time bounds are
            // inclusive and are bound as the strings given.
            string sql = "select * from wh.dbo.tcontainer where ISNULL(noticetime, '') <> '' ";
            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(model.BeginTime))
            {
                sql += " and noticetime >= @begintime";
                parameters.Add("begintime", model.BeginTime);
            }
            if (!string.IsNullOrEmpty(model.EndTime))
            {
                sql += " and noticetime <= @endtime";
                parameters.Add("endtime", model.EndTime);
            }
            if (!string.IsNullOrEmpty(model.Customer))
            {
                sql += " and customno = @customno";
                parameters.Add("customno", model.Customer);
            }
            if (!string.IsNullOrEmpty(model.ContainerNo))
            {
                sql += " and containerno = @containerno";
                parameters.Add("containerno", model.ContainerNo);
            }
            using (var Context = new mesModel())
            {
                return Context.DynamicListFromSql(sql, parameters).ToList<dynamic>();
            }
        }

        /// <summary>
        /// 发货水表-获取托盘信息
        /// </summary>
        /// <param name="containerNbr">柜号</param>
        public List<dynamic> GetPalletList(string containerNbr)
        {
            // The WHERE conditions on il and cp remove rows the left joins would otherwise keep.
            // Only pallets linked to the container in tcontainerpallet are returned, and their
            // stock-in record must have status 3, the value ShipmentContainer writes.
            string sql = @"
                select pp.*
                from mes_main.dbo.pack_pallets pp
                     left join wh.dbo.tstockinlog il on pp.pallet_nbr = il.palletno
	                 left join wh.dbo.tcontainerpallet cp on cp.palletno = il.palletno
                where il.status = 3
                      and cp.containerno = @containerno";
            using (var Context = new mesModel())
            {
                // A null container number is bound as an empty string rather than null; the later
                // lookups here treat null keys the same way.
                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "containerno", containerNbr ?? "" } }).ToList<dynamic>();
            }
        }

        /// <summary>
        /// 获取客户基础数据
        /// </summary>
        /// <param name="customer">客户编码</param>
        public dynamic GetCustomer(string customer)
        {
            string sql = "select * from mes_main.dbo.df_source where source_group_name = 'OEMCustomer' and source_value = @customer";
            using (var Context = new mesModel())
            {
                // Returns the first OEMCustomer row for the code, or null when none matches.
                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "customer", customer ?? "" } }).FirstOrDefault();
            }
        }

        /// <summary>
        /// 获取序列号
        /// </summary>
        /// <param name="palletNbr">托盘号</param>
        public List<dynamic> GetSerialList(string palletNbr)
        {
            string sql = "select * from mes_main.dbo.assembly_status where pallet_nbr = @palletnbr";
            using (var Context = new mesModel())
            {
                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "palletnbr", palletNbr ?? "" } }).ToList<dynamic>();
            }
        }

        /// <summary>
        /// 序列号查询基础数据
        /// </summary>
        /// <param name="serialNbr">序列号</param>
        public dynamic GetSerialData(string serialNbr)
        {
            // Module spec and busbar type come through the work order's product. jxh is the JBOX
            // component's master part description, and glass is the GLASS component's description.
            // leng is the part attribute whose code comes from the active JBOX attribute named
            // '线缆长度'. ISNULL turns each missing join into an empty string.
            string sql = @"
select ISNULL(cp.mod_spec_desc, '') modDesc,
       ISNULL(cp.busbar_type_desc, '') busBar,
	   ISNULL(mp.descriptions, '') jxh,
	   ISNULL(cma.attr_value, '') leng,
	   ISNULL(mp2.descriptions, '') glass,
	   asData.workorder,
	   asData.final_grade
from mes_main.dbo.assembly_status asData
     left join mes_main.dbo.wo_mfg wo on wo.workorder = asData.workorder
	 left join mes_main.dbo.config_products cp on cp.product_code = wo.product_code

	 left join mes_main.dbo.wks_component wc on wc.workorder = asData.workorder and wc.part_type = 'JBOX'
	 left join mes_level4_iface.dbo.master_part mp on mp.bom_part_nbr = wc.part_nbr

	 left join mes_level4_iface.dbo.df_part_attr dpa on dpa.active_flag = 1 and dpa.part_type = 'JBOX' and dpa.attr_name = '线缆长度'
	 left join mes_main.dbo.config_mat_attr cma on cma.part_nbr = wc.part_nbr and cma.attr_code = dpa.attr_code

	 left join mes_main.dbo.wks_component wc2 on wc2.workorder = asData.workorder and wc2.part_type = 'GLASS'
	 left join mes_level4_iface.dbo.master_part mp2 on mp2.bom_part_nbr = wc2.part_nbr
where asData.serial_nbr = @serialnbr";
            using (var Context = new mesModel())
            {
                // Several JBOX or GLASS components on one work order multiply the joined rows;
                // only the first row is kept.
                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "serialnbr", serialNbr ?? "" } }).FirstOrDefault();
            }
        }

        public List<dynamic> GetGearList(string workOrder)
        {
            // Only the FallCurrentGear and NormalCurrentGear rows of the work order are returned.
            string sql = "select * from mes_main.dbo.NormalGear where WorkOrder = @workorder and Type IN ('FallCurrentGear', 'NormalCurrentGear')";
            using (var Context = new mesModel())
            {
                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "workorder", workOrder ?? "" } }).ToList<dynamic>();
            }
        }

        /// <summary>
        /// 获取货出库时间
        /// </summary>
        public dynamic GetShipmentTime(string palletNbr)
        {
            // Only stockouttype 1 rows count. Style 20 formats createtime as yyyy-mm-dd hh:mi:ss
            // in deliverytime, next to the raw value.
            string sql = "select palletno, createtime, convert(varchar(100), createtime, 20) as deliverytime from wh.dbo.tstockoutlog where stockouttype = 1 and palletno = @palletnbr";
            using (var Context = new mesModel())
            {
                // The return type is declared dynamic, but the value is the full list of matching
                // rows.
                return Context.DynamicListFromSql(sql, new Dictionary<string, object>() { { "palletnbr", palletNbr ?? "" } }).ToList<dynamic>();
            }
        }
    }
}
