using One;
using One.MesGroup;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using One.MesReport;

namespace One.MesGroup.Report
{
    [Template(name: "功率测试报表")]
    public partial class 功率测试报表 : TemplateBase
    {

        /// <summary>
        /// Decides whether a record joins an existing group: all seven keys must match, so a
        /// difference in any one starts a new group.
        /// </summary>
        private static bool IsSameGroup(Pmaxs x, dynamic item)
        {
            // item is dynamic, so each comparison binds at run time and throws if item lacks a
            // member.
            return x.factoryname == item.factoryname
                && x.areaname == item.areaname
                && x.linename == item.linename
                && x.prd_code == item.prd_code
                && x.cell_supname == item.cell_supname
                && x.cell_eff == item.cell_eff
                && x.cell_uop == item.cell_uop;
        }

    }
}
