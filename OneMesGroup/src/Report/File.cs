/*
 * Maps one report output file row in _report_file, tying a file's name, size, server, path and
 * Download value to its task key; Accessor.ListFile and RevokeFiles select these rows by task.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesGroup.Report
{
    /// <summary>报表文件。</summary>
    [Caption("报表文件")]
    [Table("_report_file", "mes_group")]
    public sealed class File : RecordBase, IToJson
    {

        /// <summary>报表任务标识。</summary>
        [Caption("报表任务标识")]
        [Column("_task", ColumnType.String, 191)]
        public string TaskKey { get; set; }

        /// <summary>文件名称。</summary>
        [Caption("文件名称")]
        [Column("_name", ColumnType.String, 191)]
        public string Name { get; set; }

        /// <summary>文件大小。</summary>
        [Caption("文件大小")]
        [Column("_size", ColumnType.String, 191)]
        public long Size { get; set; }

        /// <summary>文件服务器。</summary>
        [Caption("文件服务器")]
        [Column("_server", ColumnType.String, 191)]
        public string Server { get; set; }

        /// <summary>文件路径。</summary>
        [Caption("文件路径")]
        [Column("_path", ColumnType.Text, 191)]
        public string Path { get; set; }

        /// <summary>用于下载。</summary>
        [Caption("用于下载")]
        [Column("_download", ColumnType.String, 191)]
        public long Download { get; set; }

        /// <summary>
        /// Only key, name, size and Download reach the JSON; task key, server and path are left
        /// out.
        /// </summary>
        public Json ToJson()
        {
            var iValue = Json.NewObject();
            iValue.SetProperty("key", Key);
            iValue.SetProperty("name", Name);
            iValue.SetProperty("size", Size);
            iValue.SetProperty("download", Download);
            return iValue;
        }
    }
}
