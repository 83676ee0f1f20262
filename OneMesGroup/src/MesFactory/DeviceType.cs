using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>设备类型：由同步工具从厂区的报表库上传到聚合库，字段同报表库的设备类型。</summary>
    [Serializable]
    [Table("device_type", "mes_factory")]
    public class DeviceType : MesReport.DeviceType
    {
    }

}
