/*
 * Serves report drill-down lists: each public method opens its own mesModel context, gets a SQL
 * string, runs it through DynamicListFromSql and returns the rows as dynamic objects. Most SQL
 * comes from SelvaNor.DAL.ReportDal, but Popoutdata builds the "bz" query inline. ProduincnewZY
 * picks its base query by profile name, then runs two more queries over the returned serial
 * numbers and adds a defect name from each to every row. No state is kept between calls.
 */
using Apewer;
using Apewer.AspNetBridge;
using SelvaNor.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// Holds no fields, so a new ReportDal and mesModel are made per call and disposed with the
    /// using block.
    /// </summary>
    public class PopoutdataDal : ApiController
    {
        public List<dynamic> Popoutdata(string workshop, string workorder, string field)
        {
            using (var mesModel = new mesModel())
            {
                var sql = string.Empty;
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // Lists packed serials that have a pallet and a serial_status other than 'S',
                // where the pallet's highest logged stock-in status is not 2, 3 or 4 or the pallet
                // has no log rows at all.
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
                    // The filter is appended only when given, and quotes are doubled so the value
                    // stays inside the SQL literal, e.g. WO'1 becomes 'WO''1'.
                    if (!string.IsNullOrEmpty(workorder))
                    {
                        sql += " and a.workorder = '" + workorder.Replace("'", "''") + @"'  ";
                    }
                    // area_code comes from the left-joined wo_mfg, so with a workshop filter any
                    // serial without a matching work order row is dropped.
                    if (!string.IsNullOrEmpty(workshop))
                    {
                        sql += " and b.area_code = '" + workshop.Replace("'", "''") + @"'  ";
                    }

                }
                else
                {
                    // Every field value other than "bz" is handed to ReportDal, with the filters
                    // unchanged.
                    sql = dal.PopoutDataSql(workshop, workorder, field);
                }

                // ToList materializes the rows before the context is disposed at the end of the
                // using block.
                return mesModel.DynamicListFromSql(sql).ToList();
            }
        }

        public List<dynamic> Produinc(string workshop, string workorder, string saleorder, string station,string bt,string et, string field)
        {
            using (var mesModel = new mesModel())
            {
                var sql = string.Empty;
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // A plain pass-through: ReportDal builds the query from all seven filters.
                sql = dal.ProduincSql(workshop, workorder, saleorder, station, bt, et, field);
                return mesModel.DynamicListFromSql(sql).ToList();
            }
        }

        public List<dynamic> Produincnew(string workshop, string workorder, string saleorder, string station, string bt, string et, string field, string worktime, string workclass)
        {
            using (var mesModel = new mesModel())
            {
                var sql = string.Empty;
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // Same pass-through as Produinc, with worktime and workclass added.
                sql = dal.ProduincSqlnew(workshop, workorder, saleorder, station, bt, et, field, worktime, workclass);
                return mesModel.DynamicListFromSql(sql).ToList();
            }
        }

        public List<dynamic> ProduincnewZY(string workshop, string workorder, string saleorder, string station, string bt, string et, string field, string worktime, string workclass)
        {
            using (var mesModel = new mesModel())
            {
                var sql = string.Empty;
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                string profile = One.OneProgram.ProfileName;
                switch (profile)
                {
                    // This profile builds its query from the work order and station alone.
                    case "瞩日":
                        sql = dal.ProduincSqlnewZR(workorder, station);
                        break;
                    case "中宇":
                    // Any other profile, including an unset one, takes this branch: the first row
                    // of the front-station query supplies front, or an empty string when that
                    // query returns no rows.
                    default:
                        var hh = mesModel.DynamicListFromSql(dal.ProduincGetFrontStation(workorder, station)).FirstOrDefault();
                        sql = dal.ProduincSqlnewZY(workorder, hh == null ? "" : hh.front, station);
                        break;
                }




                var dynamiclist = mesModel.DynamicListFromSql(sql);

                var q2 = dynamiclist.Select(x=>x.serial_nbr).ToList();
                // Builds the body of an IN list, e.g. serials A1 and B'2 give A1','B''2, which the
                // queries wrap as ('A1','B''2'); with no rows it becomes ('').
                string result = string.Join("','", q2.Select(x => Convert.ToString((object)x).Replace("'", "''")));

                // row_number partitioned by serial and ordered by aiid keeps only the lowest-aiid
                // defect per serial within the defect group named in the literal.
                string wgsql = @"	select * from (
		                select row_number() over(partition by a.serial_nbr order by a.aiid) as number, 
		                a.serial_nbr,b.defect_type_name from mes_main.dbo.defects a 
		                inner join mes_main.dbo.config_defect_type b on b.defect_type_id= a.defect_type_id 
		                inner JOIN mes_main.dbo.config_defect_group c on c.defect_group_id= b.defect_group_id 
		                where c.defect_group_name='外观不良' and a.serial_nbr in ('"+ result + @"')
	                ) as h where h.number = 1";
                var bgsqllost = mesModel.DynamicListFromSql(wgsql);
                // Same shape as the first query, but also requires process_code_desc 'HEL'.
                var helsql = @"select * from (
		                    select row_number() over(partition by a.serial_nbr order by a.aiid) as number, 
		                    a.serial_nbr,b.defect_type_name from mes_main.dbo.defects a 
		                    inner join mes_main.dbo.config_defect_type b on b.defect_type_id= a.defect_type_id 
		                    inner JOIN mes_main.dbo.config_defect_group c on c.defect_group_id= b.defect_group_id
		                    where c.defect_group_name='EL不良' and a.process_code_desc='HEL' 
		                    and a.serial_nbr in ('" + result + @"')
	                    ) as h where h.number = 1";
                var elsqllost = mesModel.DynamicListFromSql(helsql);

                // Each row must support IDictionary<string, object> for these casts, and Add
                // throws if the base query already returns a wgdefct or heldefct column.
                foreach (var item in dynamiclist)
                {
                    // A linear scan per row, so the work grows with rows times defect results; a
                    // missing match stores an empty string rather than null.
                    var data = bgsqllost.FirstOrDefault(x => x.serial_nbr == item.serial_nbr);
                    if (data == null)
                    {
                        ((IDictionary<string, object>)item).Add("wgdefct", "");
                    } else
                    {
                        ((IDictionary<string, object>)item).Add("wgdefct", data.defect_type_name);
                    }


                    var data2 = elsqllost.FirstOrDefault(x => x.serial_nbr == item.serial_nbr);
                    if (data2 == null)
                    {
                        ((IDictionary<string, object>)item).Add("heldefct", "");
                    }
                    else
                    {
                        ((IDictionary<string, object>)item).Add("heldefct", data2.defect_type_name);
                    }
                }

                // Returns the same row objects, now carrying the two added keys.
                return dynamiclist.ToList();
            }

        }

        public List<dynamic> Produinc2(string workshop, string workorder, string saleorder, string station,string wksid, string bt, string et, string field)
        {
            using (var mesModel = new mesModel())
            {
                var sql = string.Empty;
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // Pass-through that also forwards wksid to ReportDal.
                sql = dal.ProduincSql2(workshop, workorder, saleorder, station, wksid, bt, et, field);
                return mesModel.DynamicListFromSql(sql).ToList();
            }
        }

        public List<dynamic> Produinc2new(string workshop, string workorder, string saleorder, string station, string wksid, string bt, string et, string field,string worktime, string workclass)
        {
            using (var mesModel = new mesModel())
            {
                var sql = string.Empty;
                SelvaNor.DAL.ReportDal dal = new SelvaNor.DAL.ReportDal();
                // Pass-through with wksid, worktime and workclass all forwarded to ReportDal.
                sql = dal.ProduincSql2new(workshop, workorder, saleorder, station, wksid, bt, et, field,worktime,workclass);
                return mesModel.DynamicListFromSql(sql).ToList();
            }
        }

    }
}
