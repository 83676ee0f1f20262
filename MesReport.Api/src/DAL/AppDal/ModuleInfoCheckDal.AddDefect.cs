/*
 * Builds the SQL insert text for one defects row from a dynamic object. Each of eleven values goes
 * through SqlText and is wrapped in single quotes, including defect_cell_qty. Nothing is executed
 * here.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;

namespace Warehouse.DAL.AppDal
{
    public partial class ModuleInfoCheckDal
    {
        /// <summary>
        /// Casting each member to object makes SqlText bind at compile time rather than
        /// dynamically.
        /// </summary>
        public string addBadnesssSql(dynamic defectInfo)
        {
            // Several columns read differently named members: serial_nbr from module, create_date
            // from create_time, defect_position from position, according_std from accordstd, and
            // operator from operators.
            return "insert into [mes_main].[dbo].[defects] (serial_nbr,wks_id,create_date,defect_type_id,remark,defect_position,according_std,operator,\r\n" +
                          "                           process_code,process_code_desc,defect_cell_qty) values ('" + SqlText((object)defectInfo.module) + "','"
                          + SqlText((object)defectInfo.wks_id) + "','"
                          + SqlText((object)defectInfo.create_time) + "','"
                          + SqlText((object)defectInfo.defect_type_id) + "','"
                          + SqlText((object)defectInfo.remark) + "','"
                          + SqlText((object)defectInfo.position) + "','"
                          + SqlText((object)defectInfo.accordstd) + "','"
                          + SqlText((object)defectInfo.operators) + "','"
                          + SqlText((object)defectInfo.process_code) + "','"
                          + SqlText((object)defectInfo.process_code_desc) + "','"
                          + SqlText((object)defectInfo.defect_cell_qty) + "')";
        }
    }
}
