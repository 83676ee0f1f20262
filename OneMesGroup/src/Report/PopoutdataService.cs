/*
 * Lists the serial numbers, with sale order, work order, process description and grade, that fall
 * into one popout category, and runs the query on the MES database subscribed for the requested
 * factory. Popoutdata writes the bz packing query itself and otherwise takes SQL from
 * PopoutDataSql, which appends filters to one of two base queries. The work order and workshop
 * filters are optional and have single quotes doubled before being placed in quotes. Dispose does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesGroup.Server;
using Apewer;
using Apewer.Source;
using System.Data;

namespace One.MesGroup.Report
{
    public class PopoutdataService : IDisposable
    {

        public void Dispose()
        {
        }

        public List<PopoutdataDeatail> Popoutdata(string workshop, string workorder, string field , string factory)
        {

            string sql = string.Empty;
            // bz keeps units that have a pallet and are not in status S, but only when their
            // pallet has no stock-in log entry in status 2, 3 or 4, which the left join exposes as
            // a null e.palletno.
            if (field == "bz")
            {
                sql = @"SELECT b.sale_order,b.workorder,a.serial_nbr,'包装' as descriptions,a.final_grade
                          FROM [mes_main].[dbo].[assembly_status] a
                          left join (SELECT a.palletno,MAX(a.status) as status
		                        ,max(a.createtime) as createtime
		                        FROM [wh].[dbo].[tstockinlog] a
		                        group by a.palletno) e
                          on a.pallet_nbr =e.palletno and e.status in('2','3','4')
                          left join mes_main.dbo.wo_mfg b
                          on a.workorder = b.workorder
                          where pallet_nbr is not null and serial_status <> 'S'
                          and e.palletno is null ";
                if (!string.IsNullOrEmpty(workorder))
                {
                    sql += " and a.workorder = '" + workorder.Replace("'", "''") + "'  ";
                }
                // Here workshop filters on the area_code of the joined wo_mfg row, while work
                // order filters the assembly row.
                if (!string.IsNullOrEmpty(workshop))
                {
                    sql += " and b.area_code = '" + workshop.Replace("'", "''") + "'  ";
                }
            }
            else
            {
                sql = PopoutDataSql(workshop, workorder, field);
            }
            var iService = new One.MesGroup.Poly.Service();
            // Only the first factory the split list selects is queried; when none is selected,
            // FirstOrDefault yields null and reading Key throws.
            var factoris = iService.ListFactory().Select(factory.SplitValues()).FirstOrDefault();
            List<PopoutdataDeatail> Detail = new List<PopoutdataDeatail>();
            using (var iDb = iService.MesSubscribedDB(factoris.Key))
            {
                // A missing database returns null rather than an empty list.
                if (iDb == null) return null;
                else
                {
                    using (var iQuery = iDb.Query(sql))
                    {
                        // A failed query throws One.SqlException built from the query result
                        // instead of returning partial data.
                        if (iQuery.Success == false) throw new One.SqlException(iQuery);
                        else
                        {
                            var datas = iQuery.Fill<PopoutdataDeatail>();
                            Detail.AddRange(datas);
                        }
                    }
                }
            }
            return Detail;

        }

        /// <summary>
        /// Builds two filter strings side by side: sql uses the aliases of the assembly query (a
        /// wo_mfg, b assembly_status, c df_processes, e stock-in log) and sql1 those of the
        /// latest-visit query (b config_workstation, c assembly_status, d wo_mfg). Only the string
        /// matching the chosen base query is used.
        /// </summary>
        public string PopoutDataSql(string workshop, string workorder, string field)
        {
            string sql = string.Empty;
            string sql1 = string.Empty;
            if (!string.IsNullOrEmpty(workorder))
            {
                sql += " and a.workorder = '" + workorder.Replace("'", "''") + "'  ";
                sql1 += " and d.workorder = '" + workorder.Replace("'", "''") + "'  ";

            }
            if (!string.IsNullOrEmpty(workshop))
            {
                sql += " and a.area_code = '" + workshop.Replace("'", "''") + "'  ";
                sql1 += " and d.area_code = '" + workshop.Replace("'", "''") + "'  ";

            }
            if (!string.IsNullOrEmpty(field))
            {
                // Most codes filter on the current process description and exclude status S, while
                // zjbf and smbf pick units in status S; CYHJY and QJ filter sql1 on a workstation
                // process code. An unknown field adds nothing, leaving every unpalletized unit of
                // the matching orders.
                switch (field)
                {
                    case "zjbf":
                        sql += "and c.descriptions !='生码' and b.serial_status = 'S'  ";
                        break;
                    case "smbf":
                        sql += "and c.descriptions ='生码' and b.serial_status = 'S'  ";
                        break;
                    case "sm":
                        sql += "and c.descriptions ='生码' and b.serial_status != 'S'  ";
                        break;
                    case "hj":
                        sql += "and c.descriptions ='焊接' and b.serial_status != 'S'  ";
                        break;
                    case "dc":
                        sql += "and c.descriptions ='叠层' and b.serial_status != 'S'  ";
                        break;
                    case "cy":
                        sql += "and c.descriptions ='层压' and b.serial_status != 'S'  ";
                        break;
                    case "CYHJY":
                        sql1 += "and b.process_code = 'N40' and C.serial_status != 'S'  ";
                        break;
                    case "zk":
                        sql += "and c.descriptions ='装框' and b.serial_status != 'S'  ";
                        break;
                    case "qx":
                        sql += "and c.descriptions ='清洗' and b.serial_status != 'S' and (b.pallet_nbr IS NULL OR b.pallet_nbr='')  ";
                        break;
                    case "QJ":
                        sql1 += "and(b.process_code = 'N60' or b.process_code = 'P100') and C.serial_status != 'S'  ";
                        break;
                    case "bz":
                        sql += "and (isnull(b.pallet_nbr, '') <> '' or b.process_code = 'P100') and b.serial_status != 'S' and  e.palletno IS null  ";
                        break;
                }
            }
            string allSql = string.Empty;
            // For example field hj with work order W1 appends and a.workorder = 'W1' and
            // c.descriptions ='焊接' and b.serial_status != 'S' to the assembly query.
            if (field != "CYHJY" && field != "QJ")
            {
                allSql = @"select a.sale_order,a.workorder,b.serial_nbr,c.descriptions,
                        --b.process_code,
                        b.final_grade
                        from mes_main.dbo.wo_mfg a
                        left join mes_main.dbo.assembly_status b
                        on a.workorder = b.workorder
                        left join mes_main.dbo.df_processes c
                        on b.process_code =c.process_code
                        left join (SELECT a.palletno,MAX(a.status) as status
                            ,max(a.createtime) as createtime
                            FROM [wh].[dbo].[tstockinlog] a
                            group by a.palletno) e
                        on b.pallet_nbr =e.palletno and e.status in('2','3','4')
                        where 1=1  and (b.pallet_nbr IS NULL OR b.pallet_nbr='') " + sql;
            }
            else
            {
                // Finds each serial's latest workstation visit date, joins back to that visit and
                // its workstation, then keeps unpalletized units, so CYHJY and QJ filter by the
                // workstation of the last visit rather than by the unit's assembly process.
                allSql = @"select d.sale_order,d.workorder,c.serial_nbr
		,e.descriptions,c.final_grade
		from (select aa.serial_nbr,MAX(aa.wks_visit_date) wks_visit_date from mes_main.dbo.trace_workstation_visit aa --where visit_type != 'H'
    group by serial_nbr) a
		left join mes_main.dbo.trace_workstation_visit f
		on a.serial_nbr = f.serial_nbr and a.wks_visit_date = f.wks_visit_date
		left join mes_main.dbo.config_workstation b
		on f.wks_id = b.wks_id
		left join mes_main.dbo.assembly_status c
		on a.serial_nbr = c.serial_nbr
        left join mes_main.dbo.df_processes e
        on c.process_code =e.process_code
		left join mes_main.dbo.wo_mfg d
		on c.workorder = d.workorder
		WHERE 1 = 1 and (c.pallet_nbr IS NULL OR c.pallet_nbr='') " + sql1;
            }
            return allSql;
        }
    }

}
