using Apewer;
using SelvaNor.DAL;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Transactions;
namespace Warehouse.DAL.Report.TransferWorkOrderDal
{
    public class TransferWorkOrderDal
    {
    }
}
