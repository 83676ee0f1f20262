/*
 * Builds a per-work-order report of the module count at each process stage, the scrapped, packed
 * and stored counts, and the storage rate. Execute goes through the parameterless Standard into
 * the shared generic Standard helper. That helper gets a Profile selector and a callback, which it
 * calls with a database client and the parsed Condition. The private Standard turns the condition
 * into two filter strings and splices them into one SQL text. It then runs the query, throws on
 * failure, and fills Row objects from the result set.
 */
using Apewer;
using Apewer.Source;
using System.Linq;

namespace One.MesGroup.Report.MES
{
    /// <summary>
	/// 工单结批率
	/// </summary>
    [Template("工单结批率", "/report/mes/BatchRate")]
    public sealed partial class 工单结批率 : TemplateBase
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
        /// The callback ignores the helper's third argument and passes only the client and the
        /// condition on.
        /// </summary>
        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x));
        /// <summary>
        /// keys filters the main subquery through alias b, and key filters the latest-visit
        /// subquery through alias d. Each condition has to be added to both.
        /// </summary>
        private Row[] Standard(IDbClient mesMain, Condition condition)
        {
            var keys = string.Empty;
            var key = string.Empty;

            // A null or empty field adds no filter, so with no conditions both subqueries cover
            // every serial in assembly_status and every work order reached through the latest
            // visits.
            if (!string.IsNullOrEmpty(condition.SaleOrders))
            {
                // Sale order and area take a single value and are matched with =, while work
                // orders are split into an IN list.
                keys += " and b.sale_order  = '" + SourceUtility.Escape(condition.SaleOrders) + "'  ";
                // key feeds FIAN2, which keeps each serial's most recent workstation visit and
                // counts by that workstation's process code. Its QJ also counts P100, and the
                // final SELECT takes QJ and CYHJY from FIAN2 rather than FIAN1's own qj and cyhjy.
                key += " and d.sale_order  = '" + SourceUtility.Escape(condition.SaleOrders) + "'  ";
            }
            if (!string.IsNullOrEmpty(condition.WorkOrders))
            {
                // If SplitValues yields W1 and W2, this piece becomes " and b.workorder IN
                // ('W1','W2') ". Each value is escaped before it is quoted.
                keys += " and b.workorder  IN ('" + string.Join("','", condition.WorkOrders.SplitValues().Select(x => SourceUtility.Escape(x))) + "') ";
                key += " and d.workorder  IN ('" + string.Join("','", condition.WorkOrders.SplitValues().Select(x => SourceUtility.Escape(x))) + "') ";
            }
            if (!string.IsNullOrEmpty(condition.AreaCodes))
            {
                // AreaCodes is escaped as one whole string, so the area filter matches a single
                // code only.
                keys += " and b.area_code = '" + SourceUtility.Escape(condition.AreaCodes) + "'  ";
                key += " and d.area_code = '" + SourceUtility.Escape(condition.AreaCodes) + "'  ";
            }
         
            // In FIAN1 the process columns count modules by their current process code that are
            // not scrapped ('S') and not yet on a pallet. zjbf and smbf split the scrapped modules
            // on whether the current process is P01. rk counts modules on a pallet whose highest
            // status is above 2. rkl is rk over all serials as a percentage with 2 decimals, so 45
            // of 60 gives "75.00%".
            var SQLCommand = @"SELECT FIAN1.descriptions,FIAN1.sale_order,FIAN1.OEMcustomer,FIAN1.workorder,FIAN1.plan_qty,FIAN1.qty,
FIAN1.rk,FIAN1.zjbf,FIAN1.smbf,FIAN1.sm,FIAN1.hj,FIAN1.dc,FIAN1.cy,FIAN2.CYHJY,FIAN1.zk,FIAN1.qx,
FIAN2.QJ,FIAN1.bz,FIAN1.rkl,FIAN1.minT,FIAN1.finish_time,FIAN1.maxT
FROM (
		SELECT c.descriptions,b.sale_order,b.OEMcustomer,a.workorder,b.plan_qty,
		COUNT(a.serial_nbr) as qty
		,COUNT(case
		  when (e.palletno IS not null OR e.palletno!='') and (a.pallet_nbr IS not null OR a.pallet_nbr !='') and e.status >2  then 1
		end) as rk
		,count(case
		  when d.process_code !='P01' and a.serial_status = 'S'  then 1
		end) as zjbf
		,count(case
		  when d.process_code ='P01' and a.serial_status = 'S'  then 1
		end) as smbf
		,count(case
		  when d.process_code ='P01' and a.serial_status != 'S' and (a.pallet_nbr IS NULL OR a.pallet_nbr='')  then 1
		end) as sm
		,count(case
		  when d.process_code ='M10' and a.serial_status != 'S' and (a.pallet_nbr IS NULL OR a.pallet_nbr='') then 1
		end) as hj 
		,count(case
		  when d.process_code ='M15' and a.serial_status != 'S' and (a.pallet_nbr IS NULL OR a.pallet_nbr='') then 1
		end) as dc 
		,count(case
		  when d.process_code ='N30' and a.serial_status != 'S' and (a.pallet_nbr IS NULL OR a.pallet_nbr='') then 1
		end) as cy
		,count(case
		  when d.process_code ='N40' and a.serial_status != 'S' and (a.pallet_nbr IS NULL OR a.pallet_nbr='') then 1
		end) as cyhjy
		,count(case
		  when d.process_code ='M45' and a.serial_status != 'S'and (a.pallet_nbr IS NULL OR a.pallet_nbr='') then 1
		end) as zk
		,count(case
		  when d.process_code ='N50' and a.serial_status != 'S' and (a.pallet_nbr IS NULL OR a.pallet_nbr='') then 1
		end) as qx
		,count(case
		  when d.process_code ='N60' and a.serial_status != 'S' and (a.pallet_nbr IS NULL OR a.pallet_nbr='') then 1
		end) as qj
		,count(case
		 when (((a.pallet_nbr IS not null and a.pallet_nbr != '') or a.process_code = 'P100') and a.serial_status != 'S' and  e.palletno IS null) then 1
		end) as bz
		,CAST(CAST(COUNT(case
		  when ((e.palletno IS not null OR e.palletno!='') and e.status >2 )  then 1
		end)*1.0*100/count(a.serial_nbr) as decimal(10,2)) as varchar(50)) +'%' as rkl
		,
		CONVERT(varchar(100),MIN(e.createtime), 120)  as minT,
		CONVERT(varchar(100),b.finish_time, 120) as finish_time,
		CONVERT(varchar(100),MAX(e.createtime), 120) as maxT
		  FROM [mes_main].[dbo].[assembly_status] a
		  left join mes_main.dbo.wo_mfg b
		  on a.workorder =b.workorder
		  left join mes_main.dbo.df_areas c
		  on b.area_code =c.area_code
		  left join mes_main.dbo.df_processes d
		  on a.process_code =d.process_code
		

       --  left join (SELECT a.palletno,MAX(a.status) as status
		--	  ,max(a.createtime) as createtime
		--	  FROM [wh].[dbo].[tstockinlog] a
		--	  group by a.palletno) e
		--  on a.pallet_nbr =e.palletno and e.status in('2','3','4')
     
       left join (SELECT a.pallet_nbr  as palletno,MAX(a.pallet_status) as status
			  ,max(a.pack_date) as createtime
			  FROM  mes_main.dbo.pack_pallets a 
			  group by a.pallet_nbr) e
				 on a.pallet_nbr =e.palletno and e.status >1


		  where 1=1  " + keys + @"  
		  group by c.descriptions,b.sale_order,b.customer,a.workorder,b.plan_qty,b.create_date,b.finish_time,b.OEMcustomer
)FIAN1
LEFT JOIN 
(
			select d.workorder,
		COUNT(case WHEN (b.process_code = 'N60' or b.process_code = 'P100') and C.serial_status != 'S' and (c.pallet_nbr IS NULL OR c.pallet_nbr='') THEN 1 END) as QJ,
		COUNT(case WHEN b.process_code = 'N40' and C.serial_status != 'S' and (c.pallet_nbr IS NULL OR c.pallet_nbr='')  THEN 1 END) as CYHJY
		--COUNT(a.serial_nbr),
				from (select aa.serial_nbr,MAX(aa.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit aa group by serial_nbr) a
		left join mes_main.dbo.trace_workstation_visit e
		on a.serial_nbr = e.serial_nbr and a.wks_visit_date = e.wks_visit_date
		left join mes_main.dbo.config_workstation b
		on e.wks_id = b.wks_id
		left join mes_main.dbo.assembly_status c
		on a.serial_nbr = c.serial_nbr
		left join mes_main.dbo.wo_mfg d
		on c.workorder = d.workorder
		WHERE 1 = 1  " + key + @"  
		group by d.workorder
)FIAN2
on  FIAN1.workorder = FIAN2.workorder
order by FIAN1.finish_time desc
";
            // The SQL goes out as plain text with no parameters. FIAN2 is left-joined, so CYHJY
            // and QJ come back null for a work order with no rows in it.
            using (Apewer.Source.IQuery SQLQuery = mesMain.Query(SQLCommand, null))
                if (!SQLQuery.Success)
                    throw new SqlException(SQLQuery);
                else
                    return SQLQuery.Fill<Row>();
        }

        /// <summary>
        /// Profile only steers the shared helper, while the other three fields are optional
        /// filters.
        /// </summary>
        public sealed class Condition
        {
            public string Profile { get; set; }
            public string AreaCodes { get; set; }
            public string WorkOrders { get; set; }
            public string SaleOrders { get; set; }
        } 
        /// <summary>
        /// All counts come back as strings.
        /// </summary>
        public class Row
        {
            /// <summary>
            /// The query selects no factory_alias column.
            /// </summary>
            public string factory_alias { get; set; }
            public string descriptions { get; set; }
            public string sale_order { get; set; }
            public string OEMcustomer { get; set; }
            public string workorder { get; set; }
            public string plan_qty { get; set; }
            /// <summary>
            /// qty counts every serial of the work order, scrapped ones included, and it is the
            /// divisor behind rkl.
            /// </summary>
            public string qty { get; set; }
            public string rk { get; set; }
            public string zjbf { get; set; }
            public string smbf { get; set; }
            public string sm { get; set; }
            public string hj { get; set; }
            public string dc { get; set; }
            public string cy { get; set; }
            public string CYHJY { get; set; }
            public string zk { get; set; }
            public string qx { get; set; }
            public string QJ { get; set; }
            public string bz { get; set; }
            /// <summary>
            /// rkl is text that already ends in the % sign.
            /// </summary>
            public string rkl { get; set; }
            /// <summary>
            /// minT and maxT are the earliest and latest pack_date among the work order's pallets
            /// with status above 1, formatted with CONVERT style 120. They are null when no such
            /// pallet exists.
            /// </summary>
            public string minT { get; set; }
            public string finish_time { get; set; }
            public string maxT { get; set; }
        }
    }
}
