/*
 * Keeps the lifecycle of tasks stored as TaskRecord rows. Add inserts a task at stage Created or
 * Ready. Begin, Finish, Cancel and Fail load the row by key and write the new stage through
 * SetStage, whatever the current stage is, stamping Updated. Every error passes through Error,
 * which throws SqlException when the service was built to throw and otherwise returns the message,
 * so callers test for a null record or a non-empty string.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Wms
{
    /// <summary>
    /// 仓库交给工厂同步程序（MesSync.Client）执行的任务。任务新建为 1，就绪为 2（同步程序只领取就绪的任务），
    /// Begin 标记为执行中（3），Finish、Cancel、Fail 分别结束为完成（4）、取消（5）、失败（6）。
    /// </summary>
    public class TaskService<T> : IDisposable where T : TaskRecord, new()
    {
        public const long Created = 1;
        public const long Ready = 2;
        public const long Running = 3;
        public const long Finished = 4;
        public const long Canceled = 5;
        public const long Failed = 6;

        /// <summary>
        /// When true, Error throws instead of returning the message.
        /// </summary>
        readonly bool _throw;

        public IDbClient Source { get; private set; }

        /// <param name="throwException">失败时抛出 <see cref="SqlException"/>，否则返回错误信息或 null。</param>
        public TaskService(IDbClient source, bool throwException = true)
        {
            // A null source fails at construction, not on first use.
            Source = source ?? throw new ArgumentNullException(nameof(source));
            _throw = throwException;
        }

        /// <summary>
        /// Does nothing, so the client passed in stays open and belongs to the caller.
        /// </summary>
        public void Dispose() { }

        string Error(string error)
        {
            // A null or empty error passes through unchanged, so null from Source.Update becomes
            // SetStage's success result.
            if (error.NotEmpty() && _throw) throw new SqlException(error);
            return error;
        }

        /// <summary>新增任务，返回任务记录；失败时为 null。</summary>
        /// <param name="ready">任务是否就绪，可由同步程序领取。</param>
        public T Add(string profile, string handler, string content, bool ready = true)
        {
            // With throwing off, a missing handler returns null without touching the database.
            if (handler.IsEmpty()) { Error("未指定任务处理程序。"); return null; }
            // ready defaults to true, so a plain Add stores stage 2 (Ready) and stage 1 only when
            // ready is false.
            var record = new T { Profile = profile, Handler = handler, Content = content, Stage = ready ? Ready : Created };
            var error = Source.Insert(record, null, true);
            if (error.NotEmpty()) { Error(error); return null; }
            return record;
        }

        string SetStage(string key, long stage, string by, string message)
        {
            var record = Source.Get<T>(key, 1);
            if (record == null) return Error("任务不存在。");
            record.Stage = stage;
            // Only Begin passes by. The other transitions keep the earlier HandledBy.
            if (by != null) record.HandledBy = by;
            // Message is always overwritten, so Begin resets any earlier message to null.
            record.Message = message;
            record.Updated = DateTime.Now.Stamp();
            return Error(Source.Update(record));
        }

        public string Begin(string key, string by) => SetStage(key, Running, by, null);

        public string Finish(string key, string message = null) => SetStage(key, Finished, null, message);

        public string Cancel(string key, string message) => SetStage(key, Canceled, null, message);

        public string Fail(string key, string message) => SetStage(key, Failed, null, message);
    }
}
