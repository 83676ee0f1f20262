/*
 * Registers the FQC first-inspection defect detail report route. Execute returns the base Standard
 * result, and the private Condition carries a profile, date-time strings and an area code.
 */
using System;

namespace One.MesGroup.Report.MES
{
    [TemplateAttribute("FQC一次检不良明细", "/report/mes/OneCheckBadDetail")]
    public partial class FQC一次检不良明细 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        private class Condition
        {
            public string Profile { get; set; }

            public string[] DateTime { get; set; }

            public string AreaCode { get; set; }
        }
    }
}
