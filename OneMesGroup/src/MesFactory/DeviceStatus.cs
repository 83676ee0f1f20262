using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>设备状态：由同步工具从厂区的报表库上传到聚合库，字段同报表库的设备状态。</summary>
    [Serializable]
    [Table("device_status", "mes_factory")]
    public class DeviceStatus : MesReport.DeviceStatus
    {
    }

}
