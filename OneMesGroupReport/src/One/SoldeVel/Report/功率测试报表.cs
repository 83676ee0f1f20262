using System.Linq.Expressions;
using One;
using One.MesReport;

namespace One.SoldeVel.Report
{
    public partial class 功率测试报表 : TemplateBase 
    {
    }
}
