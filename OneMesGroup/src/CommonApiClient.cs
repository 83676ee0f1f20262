/*
 * Records one outgoing interface call as a row of common_api_client in mes_group. A record built
 * with the request time keeps that time's stamp in Requested, and Save turns it into Elapsed, so
 * it should be saved after the call returns. Log records a call without timing. Insert errors and
 * exceptions go to Logger and never reach the caller.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("common_api_client", "mes_group")]
    public class CommonApiClient : RecordBase
    {
        /// <summary>
        /// Leaves Requested at 0, so Save records no elapsed time.
        /// </summary>
        public CommonApiClient() { }

        /// <summary>记录在 requested 发起的调用；保存时记下耗时。</summary>
        public CommonApiClient(DateTime requested)
        {
            Requested = requested.Stamp();
        }

        /// <summary>发起调用的时间戳。</summary>
        [Column("_requested", ColumnType.Long)]
        public long Requested { get; set; }

        /// <summary>调用耗时（毫秒）。</summary>
        [Column("_elapsed", ColumnType.Long)]
        public long Elapsed { get; set; }

        [Column("_app", ColumnType.NVarChar, 191)]
        public string App { get; set; }

        [Column("_func", ColumnType.NVarChar, 191)]
        public string Func { get; set; }

        [Column("_request", ColumnType.NText)]
        public string Request { get; set; }

        [Column("_response", ColumnType.NText)]
        public string Response { get; set; }

        [Column("_url", ColumnType.NVarChar, 191)]
        public string Url { get; set; }

        /// <summary>保存到 mes_group，失败时写入日志。</summary>
        public void Save()
        {
            try
            {
                using (var source = OneProgram.GetSource("mes_group"))
                {
                    ResetKey();
                    // Skipped when Requested is 0. For example, Requested 1000 and a current stamp
                    // of 1250 give Elapsed 250.
                    if (Requested > 0) Elapsed = DateTime.Now.Stamp() - Requested;
                    var error = source.Insert(this);
                    // Insert reports failure as a non-empty string rather than by throwing.
                    if (error.NotEmpty()) Logger.Write(nameof(CommonApiClient), App, Func, error);
                }
            }
            catch (Exception ex)
            {
                // Also covers failures while opening the source. The exception is swallowed after
                // logging.
                Logger.Write(nameof(CommonApiClient), App, Func, ex.Message);
            }
        }

        /// <summary>记录一次接口调用。</summary>
        public static void Log(string app, string func, string url, string request, string response)
        {
            new CommonApiClient { App = app, Func = func, Url = url, Request = request, Response = response }.Save();
        }

        public static implicit operator bool(CommonApiClient record) => record != null;
    }

}
