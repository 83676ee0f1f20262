/*
 * Registers a report template that is always available and runs the shared Standard routine; the
 * private Condition holds profile, date and area-code filter values.
 */
using System;

namespace One.MesGroup.Report.MES
{
    [TemplateAttribute("A级不良明细报表", "/report/mes/AlevelDefectDetail")]
    public partial class A级不良明细报表 : TemplateBase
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
