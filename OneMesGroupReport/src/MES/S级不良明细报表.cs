/*
 * Report template that is always available and passes execution to the inherited Standard routine;
 * Condition holds a profile, a date-time string array and an area code.
 */
using System;

namespace One.MesGroup.Report.MES
{
    [Template("S级不良明细报表", "/report/mes/SlevelDefectDetail")]
    public partial class S级不良明细报表 : TemplateBase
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
