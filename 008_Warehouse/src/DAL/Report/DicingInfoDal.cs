namespace Warehouse.DAL.Report
{
    public class DicingInfoDal
    {
    }
}
