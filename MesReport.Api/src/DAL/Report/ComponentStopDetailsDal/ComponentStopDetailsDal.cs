/*
 * Finds a module's EL record (station, visit time, grade, process code and el_path) together with
 * its pallet and container, and reads FTP settings by Sort. QueryInfoPath and GetSerials choose a
 * query from isDelegate, elSource and elType. The delegate case reads oem_assemblies with an empty
 * container_nbr, the el case reads mes_level2_iface.dbo.el, and the BZHEL and el_hist cases read
 * el_hist. GetSerials only builds SQL, for several serials at once, using the condition from
 * BuildSerialFilter. The instance methods run their query on a new mesModel for each call.
 */
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Warehouse.WebApi.Model;

namespace Warehouse.DAL.Report.ComponentStopDetailsDal
{
    public class ComponentStopDetailsDal
    {
        public List<dynamic> QueryInfoPath(queryinfopathmodel model)
        {
            using (var db = new mesModel())
            {
                string sql = string.Empty;
                // isDelegate is checked first, so a delegated request ignores elSource. An
                // elSource other than el or el_hist leaves sql as an empty string.
                if (model.isDelegate)
                {
                    sql = $@"SELECT top 1 b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,'' container_nbr
                               FROM dbo.oem_assemblies b 
                               left join mes_level2_iface.dbo.el a on a.serial_nbr=b.serial_nbr and a.process_code='{model.elType?.Replace("'", "''")}'
                               where b.serial_nbr='{model.serial_nbr?.Replace("'", "''")}' order by a.wks_visit_date desc";
                }
                else if (model.elSource.ToLower() == "el" && model.elType != "BZHEL")
                {
                    // The left joins keep the assembly_status row even when there is no EL record
                    // for that process code or no pallet. top 1 with wks_visit_date desc keeps
                    // only the latest visit.
                    sql = $@"SELECT top 1 b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,c.container_nbr
                             FROM assembly_status b 
                             left join mes_level2_iface.dbo.el a on a.serial_nbr=b.serial_nbr  and a.process_code='{model.elType?.Replace("'", "''")}'
                             left join pack_pallets c  on b.pallet_nbr=c.pallet_nbr
                             where b.serial_nbr='{model.serial_nbr?.Replace("'", "''")}' order by a.wks_visit_date desc";
                }
                else if (model.elSource.ToLower() == "el" && model.elType == "BZHEL")
                {
                    // BZHEL takes the latest record from el_hist instead of el, and still returns
                    // at most one row.
                    sql = $@"SELECT TOP(1) b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,c.container_nbr
                              FROM assembly_status b 
                              left join mes_level2_iface.dbo.el_hist a on a.serial_nbr=b.serial_nbr and a.process_code='{model.elType}'
                              left join pack_pallets c on b.pallet_nbr=c.pallet_nbr
                              where b.serial_nbr='{model.serial_nbr?.Replace("'", "''")}' ORDER BY a.wks_visit_date DESC";
                }
                else if (model.elSource.ToLower() == "el_hist")
                {
                    // There is no top 1 here, so every el_hist visit for the serial and process
                    // code is returned, in no fixed order.
                    sql = $@"SELECT b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,c.container_nbr
                              FROM assembly_status b 
                              left join mes_level2_iface.dbo.el_hist a on a.serial_nbr=b.serial_nbr and a.process_code='{model.elType?.Replace("'", "''")}'
                              left join pack_pallets c  on b.pallet_nbr=c.pallet_nbr where b.serial_nbr='{model.serial_nbr?.Replace("'", "''")}'";
                }
                return db.DynamicListFromSql(sql).ToList();
            }
        }
        public List<dynamic> QueryInfoPathPicture(queryinfopicmodel model)
        {
            using (var db = new mesModel())
            {
                string sql = "";
                return db.DynamicListFromSql(sql).ToList();
            }
        }

        public string GetPicUrl(string serialNbr, string Sort)
        {
            using (var db = new mesModel())
            {
                // Does the same lookup as the el branch of QueryInfoPath, with Sort as the process
                // code, and keeps only el_path.
                string sql = $@"SELECT top 1 b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,c.container_nbr
                FROM assembly_status b 
                left join mes_level2_iface.dbo.el a on a.serial_nbr=b.serial_nbr and a.process_code='{Sort?.Replace("'", "''")}'
                left join pack_pallets c on b.pallet_nbr=c.pallet_nbr where b.serial_nbr= '{serialNbr?.Replace("'", "''")}' order by a.wks_visit_date desc";
                var result = db.DynamicListFromSql(sql).FirstOrDefault();


                // result is null only when the serial has no assembly_status row. When the serial
                // exists but has no matching EL record, the left join still yields a row, so
                // el_path is returned without the empty-string fallback.
                if(result != null)
                {
                    return result.el_path;
                }
                return "";
            }
        }

        public dynamic GetFtpSetting(string sort)
        {
            using (var db = new mesModel())
            {
                // Returns the first setting for the Sort value, or null when there is none. The
                // overload with no arguments returns every row.
                var sql = $@"select * from [dbo].[FTPSetting] where Sort ='{sort?.Replace("'", "''")}'";
     
                return db.DynamicListFromSql(sql).FirstOrDefault();
            }
            
        }

        public List<dynamic> GetFtpSetting()
        {
            using (var db = new mesModel())
            {
                var sql = $@"select * from [dbo].[FTPSetting] ";

                return db.DynamicListFromSql(sql).ToList();
            }

        }

        private static string BuildSerialFilter(string inputSerials)
        {
            // Each part is trimmed of spaces, then of surrounding quotes, and any quotes left
            // inside are doubled. For example, "A1, 'B2'" becomes 'A1' and 'B2'. A null input
            // makes Split throw.
            var serials = inputSerials.Split(',').Select(s => "'" + s.Trim().Trim('\'').Replace("'", "''") + "'");
            // For that input the result is: and ( b.serial_nbr ='A1'or b.serial_nbr ='B2'). SQL
            // Server parses the missing space before "or" because it follows a closing quote.
            return "and ( b.serial_nbr =" + string.Join("or b.serial_nbr =", serials) + ")";
        }

        public static  string GetSerials(bool isDelegate,string inputSerials,string elSource, ref string elType)
        {
            string sql = string.Empty;
            // The escaped copy is taken before the BZHEL branch reassigns elType, so that query
            // still filters on process code BZHEL.
            string elTypeValue = elType?.Replace("'", "''");
            if (isDelegate)
            {
                string tempserials = BuildSerialFilter(inputSerials);
                // ROW_NUMBER, partitioned by serial and ordered newest first, is kept at
                // rownums=1, which gives one row per serial. For example, two visits of A1 return
                // only the later one.
                sql = $@"SELECT serial_nbr,wks_id,wks_visit_date,el_grade,process_code,el_path,pallet_nbr,container_nbr
                                        FROM(
                                        	SELECT b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,'' container_nbr,
                                        	ROW_NUMBER() OVER(PARTITION BY b.serial_nbr ORDER BY a.wks_visit_date desc) rownums
                                        	FROM mes_main.dbo.oem_assemblies b 
                                        	left join mes_level2_iface.dbo.el a on a.serial_nbr=b.serial_nbr and a.process_code='{elTypeValue}'
                                        	left join mes_main.dbo.oem_pallets c on b.pallet_nbr=c.pallet_nbr where  1=1  {tempserials}  )A WHERE A.rownums=1";
            }
            else
            {
                string tempserials = BuildSerialFilter(inputSerials);
                // Outside the delegate case, elSource must not be null, because ToLower is called
                // on it. An elSource that matches no branch returns an empty string.
                if (elSource.ToLower() == "el" && elType != "BZHEL")
                {
                    // This query starts from el and left joins assembly_status, but the serial
                    // filter tests b.serial_nbr, so EL rows with no assembly_status record drop
                    // out. The process code test is in WHERE, so a serial with no matching EL
                    // record gives no row.
                    sql = $@"SELECT serial_nbr,wks_id,wks_visit_date,el_grade,process_code,el_path,pallet_nbr,container_nbr
                                     FROM(
                                     	SELECT a.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,c.container_nbr,
                                     	ROW_NUMBER() OVER(PARTITION BY b.serial_nbr ORDER BY a.wks_visit_date desc) rownums
                                     	FROM mes_level2_iface.dbo.el a 
                                     	left join mes_main.dbo.assembly_status b  on a.serial_nbr=b.serial_nbr
                                     	left join mes_main.dbo.pack_pallets c on b.pallet_nbr=c.pallet_nbr where 1=1  {tempserials}  and a.process_code='{elTypeValue}'
                                     )A  WHERE A.rownums=1";
                }
                else if (elSource.ToLower() == "el" && elType == "BZHEL")
                {
                    sql = $@"SELECT serial_nbr,wks_id,wks_visit_date,el_grade,process_code,el_path,pallet_nbr,container_nbr
                                      FROM(
	                                      SELECT b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,c.container_nbr,
	                                      ROW_NUMBER() OVER(PARTITION BY b.serial_nbr ORDER BY a.wks_visit_date desc) rownums
	                                      FROM mes_level2_iface.dbo.el_hist a
	                                      left join  mes_main.dbo.assembly_status b  on a.serial_nbr=b.serial_nbr	                   
	                                      left join  mes_main.dbo.pack_pallets c  on b.pallet_nbr=c.pallet_nbr
	                                      where 1=1  {tempserials}  and a.process_code='{elTypeValue}'
                                      )A
                                      WHERE A.rownums=1";
                    // The caller sees BZHEL come back as HEL through the ref parameter.
                    elType = "HEL";
                }
                else if (elSource.ToLower() == "el_hist")
                {
                    // The outer query has no rownums filter here, so every el_hist visit of each
                    // listed serial is returned.
                    sql = $@"SELECT serial_nbr,wks_id,wks_visit_date,el_grade,process_code,el_path,pallet_nbr,container_nbr
                                    FROM(
                                    	SELECT b.serial_nbr,a.wks_id,a.wks_visit_date,a.el_grade,a.process_code,a.el_path,b.pallet_nbr,c.container_nbr,
                                    	ROW_NUMBER() OVER(PARTITION BY b.serial_nbr ORDER BY a.wks_visit_date desc) rownums
                                    	FROM  mes_level2_iface.dbo.el_hist a 
                                    	left join mes_main.dbo.assembly_status b  on a.serial_nbr=b.serial_nbr
                                    	left join mes_main.dbo.pack_pallets c on b.pallet_nbr=c.pallet_nbr
                                    	where  1=1  {tempserials}  and a.process_code='{elTypeValue}'  )A";
                }
            }
            return sql;
        }
    }
}
