/*
 * Declares a delegate that takes an area number and two database clients and returns a bool.
 */
using Apewer;
using Apewer.ConsoleUtility;
using Apewer.Source;

namespace One.MesReport.Cron.Level2
{
    public delegate bool SyncLaminationInArea(int areaNo, IDbClient eap, IDbClient mesLevel2);
}
