using System.Linq;
using One;
using One.MesReport;

namespace Warehouse.DAL.DashBoardDal
{
    public class WorkshopPowerDal
    {
        public Warehouse.Models.Dashboard.WorkshopPower.LineModel[] QueryLine()
        {
            string sql = @"
select
    line.line_id, line.descriptions as line_desc,
    area.area_code, area.descriptions as area_desc
from mes_main.dbo.df_lines line
left join mes_main.dbo.df_areas area on line.area_code = area.area_code
where line.active_flag = 1 and area.active_flag = 1
order by area.area_code, line.line_id
";
            using (var dao = Dao.MesMain())
            {
                var WO = dao.Query<Warehouse.Models.Dashboard.WorkshopPower.LineModel>(sql);
                return WO;
            }
        }
    }
}
