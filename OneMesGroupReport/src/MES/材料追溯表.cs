/*
 * Builds a material traceability report: it starts from material lots, follows trace rows to the
 * module serials that consumed them, and adds each module's work order, process, grade, pallet,
 * stock and shipment flags, plus the supplier, the workstation and a spec value from the pivoted
 * attribute table. The private Standard appends the optional filters to a fixed WHERE clause, runs
 * the query with the client supplied by the base helper's callback, throws SqlException on failure
 * and fills Row objects. GetContainerList is a separate reader that opens its own connection from
 * a source and returns pallet and container pairs tagged with one factory's alias; Standard does
 * not call it.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    #region 模版注册

    [Template("材料追溯表", "/report/mes/MaterialTraceability")]
    public sealed partial class 材料追溯表 : TemplateBase
    {
        /// <summary>
        /// Always returns true, so this template is offered with no precondition.
        /// </summary>
        public override bool Available() => true;

        public override string Execute()
        {

            // The report has a single mode, so Execute only delegates.
            return Standard();
        }

        /// <summary>
        /// The callback ignores its third argument f; only the client and the parsed condition
        /// reach the query.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));
        /// <summary>
        /// Traces material lots to the modules that consumed them, adding the module's work order,
        /// process, grade, pallet and whether that pallet is stocked or shipped.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {

            

            // Clauses are appended after the fixed "where c.serial_nbr is not null", so every lot
            // without a traced module is dropped even though the joins are left joins.
            string where = string.Empty;

            // Child batches may be several values; the mother batch, workstation and area filters
            // take one exact value each despite their plural names.
            if (!string.IsNullOrEmpty(condition.ChildBatches))
            {
                where += " and a.lot_nbr in ('" + string.Join("','", One.OneExtensions.SplitValues(condition.ChildBatches).Select(x => x?.Replace("'", "''"))) + "')  ";
            }
            // Exact match with single quotes doubled, e.g. X'1 is sent as 'X''1'.
            if (!string.IsNullOrEmpty(condition.MotherBatches))
            {
                where += " and a.orig_batch_nbr =  '" + condition.MotherBatches.Replace("'", "''") + "'  ";
            }
            // Serial filter applies to trace rows, so only the components fitted to those modules
            // are returned.
            if (!string.IsNullOrEmpty(condition.Serials))
            {
                where += " and b.serial_nbr in ('" + string.Join("','", One.OneExtensions.SplitValues(condition.Serials).Select(x => x?.Replace("'", "''"))) + "')  ";
            }

            // Compared as a quoted text value against b.wks_id.
            if (!string.IsNullOrEmpty(condition.WksIds))
            {
                where += " and b.wks_id =  '" + condition.WksIds.Replace("'", "''") + "'  ";
            }

            // g is joined through the trace row's workstation, so with this filter set, a trace
            // row whose workstation has no config_workstation row fails the comparison and drops
            // out.
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                where += " and g.area_code = '" + condition.AreaCodes.Replace("'", "''") + "'  ";
            }

            // id is a running number ordered by lot number; it is not stable across different
            // filters.
            string dataSql = "SELECT ROW_NUMBER()OVER(ORDER BY a.lot_nbr) as id,c.workorder,f.descriptions,\r\n" +

              "case\r\n" +
              "when b.part_type = 'CELL' then '电池片'\r\n" +
              "when b.part_type = 'HUILIU' then '汇流条'\r\n" +
              "when b.part_type = 'HULIAN' then '互联条'\r\n" +
              "when b.part_type = 'Solder' then '助焊剂'\r\n" +
              "when b.part_type = 'EVA' then 'EVA'\r\n" +
              "when b.part_type = 'EVA3' then '白膜EVA'\r\n" +
              "when b.part_type = 'EVA2' then '高透EVA'\r\n" +
              "when b.part_type = 'GLASS' then '玻璃'\r\n" +
              "when b.part_type = 'GLASS2' then '玻璃2'\r\n" +
              "when b.part_type = 'BKSHEET' then '背板'\r\n" +
              "when b.part_type = 'LFRAME' then '长型材'\r\n" +
              "when b.part_type = 'SFRAME' then '短型材'\r\n" +
              "when b.part_type = 'JBOX' then '接线盒'\r\n" +
              "when b.part_type = 'JBOXGLUE' then '接线盒胶'\r\n" +
              "when b.part_type = 'ABGLUE' then 'AB胶'\r\n" +
              "when b.part_type = 'AGLUE' then 'A胶'\r\n" +
              "when b.part_type = 'BGLUE' then 'B胶'\r\n" +
              "when b.part_type = 'FRAMEGLUE' then '型材胶'\r\n" +
              "when b.part_type = 'GLUE' then '胶'\r\n" +
              "else ''\r\n" +
              "end as part_type,\r\n" +

              "case\r\n" +
              "when b.part_type='CELL' then h.cell_type\r\n" +
              "when b.part_type = 'HUILIU' then h.huiliu_type\r\n" +
              "when b.part_type = 'HULIAN' then h.hulian_type\r\n" +
              "when b.part_type = 'Solder' then h.solder_type\r\n" +
              "when b.part_type = 'EVA' then h.eva_type\r\n" +
              "when b.part_type = 'EVA2' then h.eva2_type\r\n" +
              "when b.part_type = 'GLASS' then h.glass_type\r\n" +
              "when b.part_type = 'GLASS2' then h.glass2_type\r\n" +
              "when b.part_type = 'BKSHEET' then h.bksheet_type\r\n" +
              "when b.part_type = 'LFRAME' then h.lframe_type\r\n" +
              "when b.part_type = 'SFRAME' then h.sframe_type\r\n" +
              "when b.part_type = 'JBOX' then h.jbox_type\r\n" +
              "when b.part_type = 'JBOXGLUE' then h.jboxglue_type\r\n" +
              "when b.part_type = 'GLUE' then h.glue_type\r\n" +
              "when b.part_type = 'AGLUE' then h.aglue_type\r\n" +
              "when b.part_type = 'BGLUE' then h.bglue_type\r\n" +
              "when b.part_type = 'ABGLUE' then h.abglue_type\r\n" +
              "when b.part_type = 'FRAMEGLUE' then h.frameglue_type\r\n" +
              "else ''\r\n" +
              "end as part_size\r\n"+


              ",a.supplier_lot,ms.[descriptions] supplier,a.lot_nbr,a.orig_batch_nbr,b.serial_nbr,g.wks_desc,c.final_grade,\r\n" +
              "\r\n" +

              "--case\r\n" +
              "--\twhen (c.pallet_nbr IS NULL)  then f.descriptions\r\n" +
              "--\twhen (c.pallet_nbr IS not null and d.containerno IS null and e.palletno IS null)then '包装'\r\n" +
              "--\twhen (c.pallet_nbr IS not null and d.containerno IS not null and e.palletno IS null)then '拼柜'\r\n" +
              "--\twhen (c.pallet_nbr IS not null and e.status = '2')then '入库'\r\n" +
              "--\twhen (c.pallet_nbr IS not null and e.status > '2')then '出货'\r\n" +
              "-- end as statu,\r\n" +
              "\r\n" +

              "'' as statu,\r\n"+

              "case\r\n" +
              "\twhen (c.pallet_nbr IS not NULL)  then c.pallet_nbr\r\n" +
              "\telse '无'\r\n"+
             "end as pallet_nbr,\r\n" +

              "--case\r\n" +
              "--\twhen (d.containerno IS not NULL)  then d.containerno\r\n" +
              "--\telse '无'\r\n" +
              "--end as containerno,\r\n" +
              "\r\n" +

              "'' as containerno,\r\n"+

              "case\r\n" +
             "\twhen e.palletno IS not null then '是'\r\n" +
             "\telse '否'\r\n" +
             "end as isstock,\r\n" +
             "\r\n" +

             "--case\r\n" +
             "--\twhen e.status > '2' then '是'\r\n" +
             "--\telse '否'\r\n" +
             "-- end as isshimp\r\n" +
             "\r\n" +

             "case\r\n" +
             "\twhen e.status > 3 then '是'\r\n" +
             "\telse '否'\r\n"+
             " end as isshimp\r\n" +
             "\r\n" +

             ",CONVERT(varchar(100),a.create_date, 120) as create_date" +




    "\r\n  FROM mes_main.dbo.pack_material_lot a" +
            "\r\n  left join mes_main.dbo.trace_componnet_lot b" +
            "\r\n  on a.lot_nbr =b.lot_nbr" +
            "\r\nleft join [mes_level4_iface].[dbo].[master_supplier] ms" +
            "\r\n  on b.supplier_code=ms.supplier_code" +
            "\r\n  left join mes_main.dbo.assembly_status c" +
            "\r\n  on b.serial_nbr =c.serial_nbr" +
          "\r\n  \r\n"+

            "\r\n -- left join wh.dbo.tcontainerpallet d" +
            "\r\n -- on c.pallet_nbr =d.palletno" +
            "\r\n\r\n--弃用\r\n" +
            "--  left join wh.dbo.tstockinlog e" +
            "\r\n--  on (c.pallet_nbr =e.palletno and e.status>=2)\r\n" +
            "     \r\n" +

          " left join (SELECT a.pallet_nbr  as palletno,MAX(a.pallet_status) as status\r\n"+
			"\t\t\t  ,max(a.pack_date) as createtime\r\n" +
			"\t\t\t  FROM  mes_main.dbo.pack_pallets a \r\n" +
			"\t\t\t  group by a.pallet_nbr) e" +
            "\r\n\t\t\ton c.pallet_nbr =e.palletno and e.status >2" +
            "\r\n" +

            "\r\n  left join mes_main.dbo.df_processes f" +
            "\r\n  on c.process_code =f.process_code" +
            "\r\n  left join mes_main.dbo.config_workstation g" +
            "\r\n  on b.wks_id = g.wks_id" +
            "\r\n\tLEFT JOIN(\r\nselect\r\n  part_nbr, part_type,\r\n  max(cell_type) as cell_type,\r\n  max(huiliu_type) as huiliu_type,\r\n  max(hulian_type) as hulian_type,\r\n  max(solder_type) as solder_type,\r\n  max(eva_type) as eva_type,\r\n  max(eva2_type) as eva2_type,\r\n  max(glass_type) as glass_type,\r\n  max(glass2_type) as glass2_type,\r\n  max(bksheet_type) as bksheet_type,\r\n  max(lframe_type) as lframe_type,\r\n  max(sframe_type) as sframe_type,\r\n  max(jbox_type) as jbox_type,\r\n  max(jboxglue_type) as jboxglue_type,\r\n  max(glue_type) as glue_type,\r\n  max(aglue_type) as aglue_type,\r\n  max(bglue_type) as bglue_type,\r\n  max(abglue_type) as abglue_type,\r\n  max(frameglue_type) as frameglue_type\r\nfrom (\r\n  select part_nbr, part_type, attr_code,  attr_value,\r\n  case when attr_code = 'cell_type' then attr_value else null end cell_type,\r\n  case when attr_code = 'huiliu_type' then attr_value else null end huiliu_type,\r\n  case when attr_code = 'hulian_type' then attr_value else null end hulian_type,\r\n  case when attr_code = 'solder_type' then attr_value else null end solder_type,\r\n  case when attr_code = 'eva_type' then attr_value else null end eva_type,\r\n  case when attr_code = 'eva2_type' then attr_value else null end eva2_type,\r\n  case when attr_code = 'glass_type' then attr_value else null end glass_type,\r\n  case when attr_code = 'glass2_type' then attr_value else null end glass2_type,\r\n  case when attr_code = 'bksheet_type' then attr_value else null end bksheet_type,\r\n  case when attr_code = 'lframe_type' then attr_value else null end lframe_type,\r\n  case when attr_code = 'sframe_type' then attr_value else null end sframe_type,\r\n  case when attr_code = 'jbox_type' then attr_value else null end jbox_type,\r\n  case when attr_code = 'jboxglue_type' then attr_value else null end jboxglue_type,\r\n  case when attr_code = 'glue_type' then attr_value else null end glue_type,\r\n  case when attr_code = 'aglue_type' then attr_value else null end aglue_type,\r\n  case when attr_code = 'bglue_type' then attr_value else null end bglue_type,\r\n  case when attr_code = 'abglue_type' then attr_value else null end abglue_type,\r\n  case when attr_code = 'frameglue_type' then attr_value else null end frameglue_type\r\n  from mes_main.dbo.config_mat_attr\r\n) x\r\ngroup by part_nbr, part_type) h\r\n" +
            "\tON a.part_nbr = h.part_nbr" +
            "\r\n  where c.serial_nbr is not null"+where;





            // In the query above, e joins a pallet only when its highest pallet_status is above 2,
            // so isstock is '是' for status 3 and above, while isshimp also needs status above 3: a
            // pallet at 3 gives isstock '是' and isshimp '否', and one at 4 gives '是' for both. A
            // module without a pallet shows '无' as pallet_nbr. statu and containerno are fixed
            // empty strings. part_type and part_size map only the listed codes and give '' for any
            // other; EVA3 has a label but no spec branch, so its part_size is ''.
            using var dt = mesMain.Query(dataSql);
            if (!dt.Success)
            {
                // A failed query raises an exception built from the result instead of returning an
                // empty array that would read as no data.
                throw new SqlException(dt);
            }
            // Row declares no id property, and the query selects no factory_alias column.
            return dt.Fill<Row>();
        }

        /// <summary>
        /// Reads pallet-to-container pairs from the warehouse tables of one factory; each row is
        /// tagged with that factory's alias.
        /// </summary>
        private List<ContainerModel> GetContainerList(Factory factory, One.MesGroup.Poly.Source source, Condition condition)
        {
            // Holds only the rows of this one factory; a query with no rows returns the empty
            // list.
            var list = new List<ContainerModel>();
            // The status >= 0 condition on d also drops containers with no pallet, because a null
            // status fails the comparison.
            var sql = @"
                    select '" + factory.Alias?.Replace("'", "''") + @"' as factory_alias,
                    d.pallet_nbr,
                    b.code as container_nbr
                    FROM wh_container b
        
                    left join wh_combine c on c.container_key = b._key and c._flag = 1
                    left join wh_pack_pallets d on d._key = c.pallet_key and d._flag = 1
                    left join wh_delivery_batch f on b.batch_key = f._key
                    where  d.status >= 0 group by d.pallet_nbr,b.code ";
            // Opens its own connection per call and closes it before returning.
            using var mesMain = source.Connect();
            // The aliases factory_alias, pallet_nbr and container_nbr match the properties of
            // ContainerModel. The group by returns each pallet and container pair once, even when
            // several combine rows link them.
            var array = mesMain.Query<ContainerModel>(sql);
            // Copies the query result into the list that is returned.
            list.AddRange(array);
            return list;
        }
        /// <summary>
        /// Every filter is optional; an all-empty condition returns every lot that has a traced
        /// serial.
        /// </summary>
        public sealed class Condition
        {
            /// <summary>
            /// Read through the selector that Standard passes to the base helper.
            /// </summary>
            public string Profile { get; set; }
            /// <summary>
            /// One exact area code, matched against the workstation's area.
            /// </summary>
            public string AreaCodes { get; set; }

            /// <summary>
            /// One exact workstation id.
            /// </summary>
            public string WksIds { get; set; }

            /// <summary>
            /// Split by SplitValues, so several child lot numbers may be given in one string.
            /// </summary>
            public string ChildBatches { get; set; }

            /// <summary>
            /// One exact origin batch number.
            /// </summary>
            public string MotherBatches { get; set; }

            public string BeginTime { get; set; }

            public string EndTime { get; set; }

            /// <summary>
            /// Split by SplitValues, so several module serials may be given in one string.
            /// </summary>
            public string Serials { get; set; }
        }
        /// <summary>
        /// 查询的数据对象
        /// </summary>
        public class Row
        {
            /// <summary>
            /// 基地
            /// </summary>
            public string factory_alias { get; set; }

            /// <summary>
            /// 工单号
            /// </summary>
            public string workorder { get; set; }


            /// <summary>
            /// 物料类型
            /// </summary>
            public string part_type { get; set; }

            /// <summary>
            /// 供应商
            /// </summary>
            public string supplier { get; set; }

            /// <summary>
            /// 规格
            /// </summary>
            public string part_size { get; set; }

            /// <summary>
            /// 组件序列号
            /// </summary>
            public string serial_nbr { get; set; }

            /// <summary>
            /// 子批次号
            /// </summary>
            public string lot_nbr { get; set; }

            /// <summary>
            /// 母批次号
            /// </summary>
            public string orig_batch_nbr { get; set; }

            /// <summary>
            /// 工站
            /// </summary>
            public string wks_desc { get; set; }

            /// <summary>
            /// 档位
            /// </summary>
            public string final_grade { get; set; }


            /// <summary>
            /// 包装状态
            /// </summary>
            public string statu { get; set; }

            /// <summary>
            /// 栈板号
            /// </summary>
            public string pallet_nbr { get; set; }

            /// <summary>
            /// 柜号
            /// </summary>
            public string containerno { get; set; }

            /// <summary>
            /// 是否入库
            /// </summary>
            public string isstock { get; set; }

            /// <summary>
            /// 是否发货
            /// </summary>
            public string isshimp { get; set; }

            /// <summary>
            /// 供应商lot
            /// </summary>
            public string supplier_lot { get; set; }

            /// <summary>
            /// 创建时间
            /// </summary>
            public string create_date { get; set; }

            /// <summary>
            /// status and descriptions have no matching column name except descriptions (process
            /// name); status stays at its default.
            /// </summary>
            public long status { get; set; }
            /// <summary>
            /// The process name, found through the module's process_code; null when the module has
            /// no process row.
            /// </summary>
            public string descriptions { get; set; }

        }



        /// <summary>
        /// One pallet and container pair from the warehouse tables, tagged with the factory it was
        /// read from.
        /// </summary>
        public class ContainerModel
        {
            /// <summary>
            /// 基地
            /// </summary>
            public string factory_alias { get; set; }
            /// <summary>
            /// A pallet in several containers appears once per container.
            /// </summary>
            public string pallet_nbr { get; set; }
            /// <summary>
            /// Filled from the code column of wh_container.
            /// </summary>
            public string container_nbr { get; set; }
        }
        #endregion
    }
}
