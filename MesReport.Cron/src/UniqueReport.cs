/*
 * Gives defects rows and their qc_visit rows a shared identifier, "sxd-" followed by a new GUID,
 * one serial number at a time. It first selects the serials of defects rows with a null or empty
 * UniqueId, newest first. For each serial it counts the qc_visit rows that also lack an id. Both
 * tables are updated only when that count is one or two. Any exception ends the whole pass and
 * only its message is logged; updates already executed stay in place.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Apewer;
using Apewer.Source;
using Source = Apewer.Source;

namespace One.MesReport.Cron
{
    public class UniqueReport
    {
        public UniqueReport()
        {
            using (Source.IDbClient main = OneSources.MesMain())
            {
                StatisticalData(main);
            }
        }
        
        public void StatisticalData(Source.IDbClient main)
        {
            try
            {
                // A serial with several defect rows appears several times. After its first pass
                // has set ids in both tables, the later passes find no unassigned visits and skip
                // it.
                string serial_nbrSql = "select serial_nbr from mes_main.dbo.defects de  where (UniqueId is null or UniqueId=''  ) order by create_date desc ";
                serialDto[] serial_nbrList = main.Query<serialDto>(serial_nbrSql);

                foreach (serialDto serial_nbrItem in serial_nbrList)
                {
                    string guid = Guid.NewGuid().ToString();
                    guid = "sxd-"+ guid;
                    Logger.Write(this, "开始数据："+ serial_nbrItem.serial_nbr);
                    // 主表defects 赋值唯一ID
                    string serial_nbrSql2 = "  select serial_nbr from mes_main.dbo.qc_visit vis  where (UniqueId is null or UniqueId=''  ) and serial_nbr=@serial_nbr ";
                    serialDto[] CountArray2 = main.Query<serialDto>(serial_nbrSql2, SerialParameters(serial_nbrItem.serial_nbr));
                    // Serials with zero, or more than two, unassigned visits keep a null or empty
                    // id in both tables.
                    if (CountArray2.Count() == 2 || CountArray2.Count() == 1)
                    {
                        string sql = "update  mes_main.dbo.defects set UniqueId='" + guid + "'   where (UniqueId is null or UniqueId=''  ) and serial_nbr=@serial_nbr  ";
                        main.Execute(sql, SerialParameters(serial_nbrItem.serial_nbr), false);

                        // This matches null and '', like the selects, so every visit counted
                        // above is updated.
                        string sql2 = " update mes_main.dbo.qc_visit set   UniqueId='" + guid + "'   where (UniqueId is null or UniqueId=''  ) and serial_nbr=@serial_nbr";
                        main.Execute(sql2, SerialParameters(serial_nbrItem.serial_nbr), false);

                    }


                }




            }
            catch (Exception ex)
            {
                Logger.Write(this, ex.Message);
            }

        }

        private static IDataParameter[] SerialParameters(string serial_nbr)
        {
            // A null serial is sent as an empty string, so it matches rows whose serial_nbr is ''.
            return new IDataParameter[] { new SqlParameter("@serial_nbr", (object)serial_nbr ?? "") };
        }
    }
    /// <summary>
    /// Row shape for Query&lt;T&gt;, receiving the single serial_nbr column of the selects.
    /// </summary>
    public class serialDto
    {
        public string serial_nbr  {get;set; }
    }
}
