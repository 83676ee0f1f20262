/*
 * Records one received request and its response as a row of common_api_server in mes_group.
 * Callers fill the request fields, then Save sets Lucid and Stamp from one reading of the clock
 * and inserts the row. Insert errors and exceptions go to Logger under App and Func, not to the
 * caller.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesGroup
{

    /// <summary>收到的接口请求：请求和响应的记录。</summary>
    [Table("common_api_server", "mes_group")]
    public class CommonApiServer : RecordBase
    {
        [Column("ip", ColumnType.NVarChar, 191)]
        public string IP { get; set; }

        [Column("method", ColumnType.NVarChar, 191)]
        public string Method { get; set; }

        [Column("app", ColumnType.NVarChar, 191)]
        public string App { get; set; }

        [Column("func", ColumnType.NVarChar, 191)]
        public string Func { get; set; }

        [Column("url", ColumnType.NVarChar, 191)]
        public string Url { get; set; }

        [Column("request", ColumnType.NText)]
        public string Request { get; set; }

        [Column("response", ColumnType.NText)]
        public string Response { get; set; }

        /// <summary>
        /// Save replaces this with the save time, so any value set beforehand is lost.
        /// </summary>
        [Column("lucid", ColumnType.NVarChar, 191)]
        public string Lucid { get; set; }

        [Column("stamp", ColumnType.Long)]
        public long Stamp { get; set; }

        /// <summary>附加属性已处理（1）。</summary>
        [Column("existattr", ColumnType.Long)]
        public long Existattr { get; set; }

        /// <summary>以当前时间保存到 mes_group，失败时写入日志。</summary>
        public void Save()
        {
            try
            {
                using (var source = OneProgram.GetSource("mes_group"))
                {
                    // One DateTime feeds both fields, so Lucid and Stamp always describe the same
                    // instant.
                    var now = DateTime.Now;
                    Lucid = now.Lucid();
                    Stamp = now.Stamp();
                    ResetKey();
                    var error = source.Insert(this);
                    // Insert signals failure through a non-empty string rather than an exception.
                    if (error.NotEmpty()) Logger.Write(nameof(CommonApiServer), App, Func, error);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(nameof(CommonApiServer), App, Func, ex.Message);
            }
        }
    }

}
