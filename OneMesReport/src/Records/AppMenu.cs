/*
 * Maps a row of app_menu in mes_report, adding only the enabled flag to OneRecord's fields.
 */
using Apewer.Source;
using System;

namespace One.MesReport
{
    /// <summary>
    /// 应用菜单：启用（1）或停用（0）。
    /// </summary>
    [Serializable]
    [Table("app_menu", "mes_report")]
    public class AppMenu : OneRecord
    {
        [Column("enabled", ColumnType.Long)]
        public long Enabled { get; set; }
    }
}
