using Apewer;
using Excel;
using SelvaNor.DAL;
using SelvaNor.Models;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Data.Entity.Core.Objects;
using System.Transactions;
using Warehouse.Models.Check.Out;
using Warehouse.Models.Report;
using Warehouse.Models.RIMOVE;
namespace Warehouse.DAL.Report.TransferWorkOrderDal
{
    public class TransferWorkOrderDal
    {
    }
}
