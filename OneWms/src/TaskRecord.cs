using Apewer.Source;
using System;

namespace One.Wms
{
    /// <summary>
    /// A task handed from the WMS to the factory-side sync client (MesSync.Client): the handler names the job,
    /// Content holds its JSON, and the stage tells where it stands (see <see cref="TaskService{T}"/>).
    /// </summary>
    [Serializable]
    public abstract class TaskRecord : OneRecordStamp
    {
        [Column("_profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("_handler", ColumnType.NVarChar, 191)]
        public string Handler { get; set; }

        [Column("_stage", ColumnType.Long)]
        public long Stage { get; set; }

        [Column("_handled_by", ColumnType.NVarChar, 191)]
        public string HandledBy { get; set; }

        [Column("_message", ColumnType.Text)]
        public string Message { get; set; }

        [Column("content", ColumnType.Text)]
        public string Content { get; set; }
    }

    /// <summary>Task of the finished-goods warehouse.</summary>
    [Table("wh_task_record", "wh")]
    public class WhTaskRecord : TaskRecord { }

    /// <summary>Task of the raw-material warehouse.</summary>
    [Table("rm_task_record", "rm")]
    public class RmTaskRecord : TaskRecord { }
}
