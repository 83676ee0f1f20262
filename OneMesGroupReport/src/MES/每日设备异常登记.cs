/*
 * Lists device fault registrations with each row's factory alias, optionally limited to one
 * profile, newest first, and saves them as an xlsx file. Execute calls the parameterless Standard,
 * which parses the condition, runs the query and hands the rows to SaveFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C = One.MesGroup.Report.MES.每日设备异常登记.Condition;
namespace One.MesGroup.Report.MES
{
    [Template("每日设备异常登记", "/report/mes/lp/UnitExceptionRegistration")]
    public sealed partial class 每日设备异常登记 : TemplateBase
    {
        public sealed class Condition
        {
            public string Profile { get; set; }
        }

        public class Row
        {
            public string profile { get; set; }
            public string profileName { get; set; }
            public string _created { get; set; }
            public string area_desc { get; set; }
            public string line_desc { get; set; }
            public string process_desc { get; set; }
            public string wks_desc { get; set; }
            public string shift_id { get; set; }
            public string question { get; set; }
            public string stop_date { get; set; }
            public string firing_date { get; set; }
            public string maintenance_date { get; set; }
        }

        //简介:检查当前配置下可用性。
        public override bool Available()
        {
            return true;
        }
        public override string Execute()
        {
            return Standard();
        }

        /// <summary>
        /// Returns null once the workbook is saved; the output is the file, not the returned
        /// string.
        /// </summary>
        string Standard() { this.SaveFile(Standard(ParseCondition<C>()).ToArray(), "每日设备异常登记.xlsx"); return null; }

        List<Row> Standard(C condition)
        {
            string appendWhere = string.Empty;
            //试运行条件
            if (!condition.Profile.IsEmpty()) appendWhere += $" and a.profile='{condition.Profile.Replace("'", "''")}' ";
            // The left join keeps faults without a matching factory row, leaving profileName null;
            // where 1=1 lets appendWhere begin with and.
            string cmdtext = $@"  select a.*,b._alias as profileName
from mes_group.dbo.velvetor_device_fault a left join 
_poly_fectory b on  a.profile=b._profile 
where 1=1 {appendWhere}  order by _created desc ";

            return Poly.Dao.Query<Row>(cmdtext).ToList();
        }
    }
}
