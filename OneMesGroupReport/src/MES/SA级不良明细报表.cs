/*
 * Report template that is always available and hands execution to the inherited Standard routine;
 * Condition holds a profile, a date-time string array and an area code.
 */
using System;

namespace One.MesGroup.Report.MES
{
    [Template("SA级不良明细报表", "/report/mes/SAlevelDefectDetail")]
    public partial class SA级不良明细报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }
        public override string Execute()
        {
            return Standard();
        }
        class Condition
        {
            public string Profile { get; set; }
            public string[] DateTime { get; set; }
            public string AreaCode { get; set; }
        }
    }
}
