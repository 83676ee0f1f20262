/*
 * Maps AlarmCode table rows to objects with three NVarChar191 text columns: an alarm code together
 * with its name and its message.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Laminator
{
    /// <summary>
    /// 层压机的报警代码（AlarmCode 表）：Name 为报警的英文名，Message 为报警信息。
    /// </summary>
    [Serializable]
    [Table("AlarmCode")]
    public class AlarmCode
    {
        [Column(ColumnType.NVarChar191)]
        public string Code { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Name { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string Message { get; set; }
    }
}
