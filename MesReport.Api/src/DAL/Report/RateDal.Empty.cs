using SelvaNor.Share;
using System.Dynamic;
using Utility;

namespace Warehouse.DAL.Report
{
    /// <summary>
    /// 收发料统计
    /// </summary>
    public partial class RateDal
    {

    }
}
