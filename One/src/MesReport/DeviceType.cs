/*
 * Maps one row of mes_report device_type: a device type defined by a source, with its code,
 * caption, company and source ID. ToJson turns the row into a Json object for output. Created and
 * Updated meet IRecordStamp, and GenerateStamp reads the local clock.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    [Caption("设备状态")]
    [Table("device_type", "mes_report")]
    public class DeviceType : OneRecord, IRecordStamp, IToJson
    {
        [Column("source", ColumnType.VARCHAR, 191)]
        [Caption("定义此类型的源")]
        public string Source { get; set; }

        [Column("code", ColumnType.VARCHAR, 191)]
        [Caption("定义此类型的源 Code")]
        public string Code { get; set; }

        [Column("caption", ColumnType.VARCHAR, 191)]
        [Caption("设备名称")]
        public string Caption { get; set; }

        [Column("company", ColumnType.VARCHAR, 191)]
        [Caption("设备厂商")]
        public string Company { get; set; }

        [Column("id", ColumnType.VARCHAR, 191)]
        [Caption("定义此类型的源 ID")]
        public long ID { get; set; }

        [Column("_created", ColumnType.VARCHAR, 191)]
        [Caption("创建时间")]
        public long Created { get; set; }

        [Column("_updated", ColumnType.VARCHAR, 191)]
        [Caption("最后一次更新时间")]
        public long Updated { get; set; }
        public long GenerateStamp()
        {
            return DateTime.Now.Stamp();
        }
        
        public Json ToJson()
        {
            var json = new Json();
            json.SetProperty("key", this.Key);
            json.SetProperty("caption", this.Caption);
            json.SetProperty("company", this.Company);
            // Code and id are optional in the output: an empty Code and an ID of 0 are left out.
            // The key, caption and company properties are always set, whatever their values.
            if (Code.NotEmpty())
                json.SetProperty("code", Code);
            if (ID != 0)
                json.SetProperty("id", ID);
            return json;
        }
    }
}
