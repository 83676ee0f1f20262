/*
 * For the zalsatra, valbenex and tordedor profiles, rewrites every defects.defect_position that
 * contains an x. The numeric codes 1x to 14x become the letters A to N, and each row is saved with
 * its own parameterised update keyed by aiid. The queries go through the MesReport client but name
 * mes_main.dbo.defects in full. Rows run one by one, so rows updated before a failure keep their
 * new values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Apewer;
using Apewer.Source;
using Source = Apewer.Source;

namespace One.MesReport.Cron
{
    public class 修改数据库临时工具
    {
        public 修改数据库临时工具()
        {
            var profileName = OneProgram.ProfileName;
            if (profileName != "zalsatra" && profileName != "valbenex" && profileName != "tordedor")
            {
                return;
            }

            using (Source.IDbClient report = OneSources.MesReport())
            {
                Top(report);
            }

            GC.Collect();
           
        }
        private void Top(Source.IDbClient report)
        {
            string itemSql = "select aiid,defect_position from mes_main.dbo.defects where defect_position like '%x%'";

            postion[] itemArray = report.Query<postion>(itemSql);

            foreach (postion item in itemArray)
            {
                string aiid = item.aiid;
                string defect_position = item.defect_position;

                if (!defect_position.IsNull())
                {
                    // The replacements run in order, so the two-digit codes 10x through 14x are
                    // replaced before the single-digit codes.
                    string defect_positionNew = defect_position
                        .Replace("10x", "J").Replace("11x", "K").Replace("12x", "L").Replace("13x", "M").Replace("14x", "N").Replace("1x", "A").Replace("2x", "B").Replace("3x", "C").Replace("4x", "D").Replace("5x", "E").Replace("6x", "F").Replace("7x", "G").Replace("8x", "H").Replace("9x", "I");

                    // Example: "12x3x" becomes "L3x" after the 12x step and then "LC" after the 3x
                    // step. A value with no listed code, such as "0x", is written back unchanged.
                    string sql = " update mes_main.dbo.defects set defect_position=@defect_position where  aiid =@aiid";
                    var parameters = new IDataParameter[]
                    {
                        new SqlParameter("@defect_position", defect_positionNew),
                        new SqlParameter("@aiid", (object)aiid ?? "")
                    };

                    report.Execute(sql, parameters, false);
                    
                }

            }    
        }
        /// <summary>
        /// Row shape for Query&lt;T&gt;, receiving the aiid and defect_position columns of the
        /// select.
        /// </summary>
        public class postion
        {
            public string aiid { get; set;}

            public string defect_position { get; set;} 
        }
    }
}
