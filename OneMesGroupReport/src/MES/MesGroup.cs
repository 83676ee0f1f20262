/*
 * Two report templates that read production records from a MES database through an IDbClient and
 * return them as rows. Each Execute passes a profile selector and a callback to a generic Standard
 * helper; the callback turns the Condition's filters into a WHERE fragment, runs one SQL query and
 * reads the results into Row objects. The first report gathers, per serial number, the latest
 * visit time and workstation at each process stage and computes hour gaps between consecutive
 * stages. The second counts palletized units per work order and grade, and attaches the power and
 * current gear ranges. Filter values are embedded as SQL literals after doubling single quotes,
 * and a failed query throws SqlException.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    [Template("全流程流转时间", "/report/mes/AllProcessTime")]
    public partial class 全流程流转时间 : TemplateBase
    {

        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// The callback receives the database client, the parsed condition and a third object whose
        /// Alias is copied into every row's FactoryAlias, so all rows from one call share the same
        /// alias.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));
        class Condition
        {
            public string Profile { get; set; }         // 连接配置
            public string SerialNbrs { get; set; }   // SN (多个，逗号分隔)
            public string PalletNbrs { get; set; }   // 托盘号 (多个，逗号分隔)
            public string WorkOrder { get; set; }   // 工单 (只取一个工单)
        }

        class Row
        {
            public string FactoryAlias { get; set; }
            public string serial_nbr { get; set; }
            public string hjtime { get; set; }
            public string hjwks { get; set; }
            public string dctime { get; set; }
            public string dcwks { get; set; }
            public string dc_hj { get; set; }
            public string qeltime { get; set; }
            public string qelwks { get; set; }
            public string qel_dc { get; set; }
            public string isrepair { get; set; }
            public string cytime { get; set; }
            public string cywks { get; set; }
            public string cy_qel { get; set; }
            public string postion { get; set; }
            public string cyhjtime { get; set; }
            public string cyheltime { get; set; }
            public string zktime { get; set; }
            public string zk_cy { get; set; }
            public string ivtime { get; set; }
            public string ghtime { get; set; }
            public string nytime { get; set; }
            public string heltime { get; set; }
            public string qctime { get; set; }
            public string bztime { get; set; }
            public string rktime { get; set; }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// A'1 becomes A''1; a null input gives null.
        /// </summary>
        static string Escape(string value) => value?.Replace("'", "''");

        List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            // Starting with the always-true "1 = 1" lets each optional filter be appended with a
            // leading "and" whichever filters are present; with no filters at all, every
            // assembly_status row is queried.
            string whereSusn = " 1 = 1 ";

            if (condition.SerialNbrs.NotEmpty())
            {
                // Values from SplitValues are escaped and joined into an IN list, for example S1
                // and S2 give "and a.serial_nbr in ('S1','S2')".
                whereSusn += " and a.serial_nbr in ('" + string.Join("','", condition.SerialNbrs.SplitValues().Select(Escape)) + "')";
            }

            if (condition.PalletNbrs.NotEmpty())
            {
                whereSusn += " and a.pallet_nbr in ('" + string.Join("','", condition.PalletNbrs.SplitValues().Select(Escape)) + "')";
            }


            if (condition.WorkOrder.NotEmpty())
            {
                whereSusn += " and a.workorder = '" + Escape(condition.WorkOrder) + "'";
            }



            // The innermost query keeps, for each serial number and process code, the visit with
            // the largest aiid. The middle level joins that visit back and uses CASE to place its
            // date and workstation into the column for its process code, leaving other columns
            // null. It also joins EL, IV, PVM, laminate and RL-type qc_visit data. The outer GROUP
            // BY serial_nbr merges these rows, and max picks the one non-null value per column, or
            // the largest when joins yield several.
            var sql = @"select
	x.serial_nbr,
	max(x.m10_visit_date) as hjtime, max(x.m10_wks_desc) as hjwks,
	max(x.m15_visit_date) as dctime, max(x.m15_wks_desc) as dcwks,
	max(x.qel_visit_date) as qeltime,max(x.qel_wks_desc) as qelwks,
	max(x.PhaseTime) as cytime,max(x.cywks) as cywks,max(x.Position) as postion,
	max(x.N40_visit_date) as cyhjtime,max(x.cyhel_visit_date) as cyheltime,
	max(x.M45_visit_date) as zktime, max(x.iv_visit_date) as ivtime,
	max(x.pvm_visit_date) as nytime,max(x.hel_visit_date) as heltime,
	max(x.qc_visit_date) as qctime,max(x.P100_visit_date) as bztime
from (
	select
		x.serial_nbr,
		case x.process_code when 'M10' then v.wks_visit_date end m10_visit_date, case x.process_code when 'M10' then w.wks_desc end m10_wks_desc,
		case x.process_code when 'M15' then v.wks_visit_date end m15_visit_date, case x.process_code when 'M15' then w.wks_desc end m15_wks_desc,
		case x.process_code when 'N40' then v.wks_visit_date end N40_visit_date, case x.process_code when 'N40' then w.wks_desc end N40_wks_desc,
		case x.process_code when 'M45' then v.wks_visit_date end M45_visit_date, case x.process_code when 'M45' then w.wks_desc end M45_wks_desc,
		case x.process_code when 'P100' then v.wks_visit_date end P100_visit_date, case x.process_code when 'P100' then w.wks_desc end P100_wks_desc,
		case e.process_code when 'QEL' then e.wks_visit_date end qel_visit_date,case e.process_code when 'QEL' then ew.wks_desc end qel_wks_desc,
		case e.process_code when 'CYHEL' then e.wks_visit_date end cyhel_visit_date,case e.process_code when 'HEL' then e.wks_visit_date end hel_visit_date,
		i.wks_visit_date as iv_visit_date,p.finish as pvm_visit_date,la.PhaseTime,lw.wks_desc as cywks,la.Position,qc.create_date as qc_visit_date
	from (
		SELECT 
				a.serial_nbr,
				w.process_code,
				max(v.aiid) as aiid
		FROM assembly_status a
		left join trace_workstation_visit v on a.serial_nbr = v.serial_nbr
		left join config_workstation w on v.wks_id = w.wks_id
		WHERE " + whereSusn + @"
		group by a.serial_nbr, w.process_code
	) x
	left join trace_workstation_visit v on v.aiid = x.aiid
	left join config_workstation w on v.wks_id = w.wks_id
	left join mes_level2_iface.dbo.el e ON x.serial_nbr = e.serial_nbr
	left join config_workstation ew ON e.wks_id = ew.wks_id
	left join mes_level2_iface.dbo.iv i ON x.serial_nbr = i.serial_nbr
	left join mes_level2_iface.dbo.PVM_Data p ON p.barcode = x.serial_nbr
	left join mes_level2_iface.dbo.laminate la ON la.LotNumber = x.serial_nbr
	left join config_workstation lw ON la.EquipmentCode = lw.wks_id
	left join qc_visit qc ON qc.serial_nbr = x.serial_nbr and qc.visit_type = 'RL'
) x
group by x.serial_nbr 
";

            var rowset = new List<Row>();

            // 查询
            using (var query = mesMain.Query(sql))
            {
                // Checking Success before reading makes a failed query raise an error instead of
                // returning an empty report.
                if (query.Success == false) throw new SqlException(query);

                for (var r = 0; r < query.Rows; r++)
                {
                    // Each gap field (dc_hj, qel_dc, cy_qel, zk_cy) is filled only when both
                    // timestamps are non-empty. Both are parsed with DateTime.Parse, the earlier
                    // stage is subtracted from the later one, and the result is given in hours to
                    // two decimals. For example, dctime 10:30 and hjtime 08:00 give "2.50". If
                    // either timestamp is empty the field is an empty string, and the value is
                    // negative when the later stage has the earlier time.
                    rowset.Add(new Row
                    {
                        FactoryAlias = factoryAlias,
                        serial_nbr = query.Text(r, "serial_nbr"),
                        hjtime = query.Text(r, "hjtime"),
                        hjwks = query.Text(r, "hjwks"),
                        dctime = query.Text(r, "dctime"),
                        dcwks = query.Text(r, "dcwks"),
                        dc_hj = query.Text(r, "dctime").NotEmpty() && query.Text(r, "hjtime").NotEmpty()?(DateTime.Parse(query.Text(r, "dctime")) - DateTime.Parse(query.Text(r, "hjtime"))).TotalHours.ToString("F2"): "",
                        qeltime = query.Text(r, "qeltime"),
                        qelwks = query.Text(r, "qelwks"),
                        qel_dc = query.Text(r, "qeltime").NotEmpty() && query.Text(r, "dctime").NotEmpty()?(DateTime.Parse(query.Text(r, "qeltime")) - DateTime.Parse(query.Text(r, "dctime"))).TotalHours.ToString("F2"): "" ,
                        isrepair = "",
                        cytime = query.Text(r, "cytime"),
                        cywks = query.Text(r, "cywks"),
                        cy_qel = query.Text(r, "cytime").NotEmpty() && query.Text(r, "qeltime").NotEmpty()?(DateTime.Parse(query.Text(r, "cytime")) - DateTime.Parse(query.Text(r, "qeltime"))).TotalHours.ToString("F2"): "" ,
                        postion = query.Text(r, "postion"),
                        cyhjtime = query.Text(r, "cyhjtime"),
                        cyheltime = query.Text(r, "cyheltime"),
                        zktime = query.Text(r, "zktime"),
                        zk_cy = query.Text(r, "zktime").NotEmpty() && query.Text(r, "cytime").NotEmpty()?(DateTime.Parse(query.Text(r, "zktime")) - DateTime.Parse(query.Text(r, "cytime"))).TotalHours.ToString("F2"): "" ,
                        ivtime = query.Text(r, "ivtime"),
                        ghtime = query.Text(r, "ghtime"),
                        nytime = query.Text(r, "nytime"),
                        heltime = query.Text(r, "heltime"),
                        qctime = query.Text(r, "qctime"),
                        bztime = query.Text(r, "bztime"),
                        rktime = "",
                    });
                }
            }
            // Rows are added in the order the query returned them, one per serial number.
            return rowset;
        }

    }

    [Template("包装产能统计", "/report/mes/PackCapacity")]
    public sealed partial class 包装产能统计 : TemplateBase
    {
        public sealed class Condition
        {
            public string Profile { get; set; }              // 连接配置
            public string AreaCodes { get; set; }            // 工厂
            public string WorkOrders { get; set; }           // 工单
            public string SaleOrders { get; set; }           // 销售订单
        }
        public class Row
        {
            public string factory_alias { get; set; }
            public string descriptions { get; set; }
            public string workorder { get; set; }
            public string sale_order { get; set; }
            public string plan_qty { get; set; }
            public string pack_qty { get; set; }
            public string powerGroup { get; set; }
            public string currentGroup { get; set; }
            public string grade { get; set; }
            public string lowPower { get; set; }
            public string upPower { get; set; }
            public string workType { get; set; }
        }
        public override bool Available() => true;
        public override string Execute() => Standard();

        /// <summary>
        /// This callback ignores the third argument, so no factory alias is passed into this
        /// report's query or rows.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));

        static string Escape(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Each non-empty filter adds one clause that begins with "and", so clauses can follow the
        /// fixed "m.pallet_nbr is not null" condition in any combination. With no filters, every
        /// palletized unit is counted.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            var whereSusn = new List<string>();
            var saleOrders = condition.SaleOrders.SplitValues();
            // Sale orders and area codes are checked against the joined wo_mfg columns, while work
            // orders are checked against assembly_status directly.
            if (saleOrders.NotEmpty()) whereSusn.Add(" and wo.sale_order in ('" + saleOrders.Select(Escape).ToArray().Join("', '") + "') ");
            var workorders = condition.WorkOrders.SplitValues();
            if (workorders.NotEmpty()) whereSusn.Add(" and m.workorder in ('" + workorders.Select(Escape).ToArray().Join("', '") + "') ");
            var factorys = condition.AreaCodes.SplitValues();
            if (factorys.NotEmpty()) whereSusn.Add(" and wo.area_code in ('" + factorys.Select(Escape).ToArray().Join("', '") + "') ");

            // The inner query counts palletized assembly_status rows per work order and power,
            // current and final grade. The outer query joins the work order, looks up the power
            // gear range in NormalGear, and matches the current gear only where its ManagerData
            // equals the matched power gear. It then adds order-type and area descriptions.
            // sum(x.count) recombines inner groups that fall into the same outer group, for
            // example grades with no matching gear row, so pack_qty stays a total.
            var sql = $@"
select
    f.descriptions,
    x.workorder,
    wo.sale_order,
    wo.plan_qty,
    sum(x.count) as pack_qty,
    c.gear as powerGroup,
    d.gear as currentGroup,
    x.final_grade as grade,
    c.min as lowPower,
    c.max as upPower,
    e.descriptions as workType
from (
    select m.workorder, m.power_grade, m.current_grade, m.final_grade, count(*) as count
    from assembly_status m
    left join wo_mfg wo on wo.workorder = m.workorder
    where m.pallet_nbr is not null {whereSusn.Join()}
    group by m.workorder, m.power_grade, m.current_grade, m.final_grade
) x
left join wo_mfg wo on wo.workorder = x.workorder
left join NormalGear c on c.[Type] = 'NormalPowerGear' and c.WorkOrder = x.workorder and c.Gear = x.power_grade
left join NormalGear d on d.[Type] = 'NormalCurrentGear' and d.workorder = x.workorder and d.ManagerData = c.Gear and d.Gear = x.current_grade
left join df_order_type e on e.order_type = wo.Order_Type
left join df_areas f on wo.area_code = f.area_code
group by
    f.descriptions,
    x.workorder,
    wo.sale_order,
    wo.plan_qty,
    c.gear,
    d.gear ,
    x.final_grade,
    c.min,
    c.max,
    e.descriptions
";
            using (var query = mesMain.Query(sql))
            {
                // A failed query throws before any rows are filled.
                if (!query.Success) throw new SqlException(query);
                // Fill<Row> turns the result set into an array of Row, which is returned while the
                // query object is still inside its using block.
                return query.Fill<Row>();
            }
        }
    }
}
