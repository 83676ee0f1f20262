/*
 * Runs the laminator device status job under Cron(60) for area number 6.
 */
using Apewer;
using Apewer.Source;
using One.MesReport.Device;

namespace One.MesReport.Cron.NormetoSync
{
    [Cron(60)]
    public sealed class 设备状态_六车间层压机 : 设备状态_GalvevexLaminator
    {
        protected override int AreaNo => 6;
    }
}
