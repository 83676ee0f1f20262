using Apewer;
using Apewer.Source;
using System;

namespace One.Wms
{
    /// <summary>
    /// Keeps the task records of one store. A task is added ready (stage 2), which is what the sync
    /// client lists; Begin marks it running (3), then Finish (4), Cancel (5) or Fail (6) ends it.
    /// </summary>
    public class TaskService<T> : IDisposable where T : TaskRecord, new()
    {
        public const long Ready = 2;
        public const long Running = 3;
        public const long Finished = 4;
        public const long Canceled = 5;
        public const long Failed = 6;

        readonly bool _throw;

        public IDbClient Source { get; private set; }

        public TaskService(IDbClient source, bool throwException = true)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            _throw = throwException;
        }

        public void Dispose() { }

        string Result(string error)
        {
            if (error.NotEmpty() && _throw) throw new SqlException(error);
            return error;
        }

        /// <summary>Adds a ready task; with <paramref name="unique"/>, an unfinished task of the same handler and content is not added again.</summary>
        public string Add(string profile, string handler, string content, bool unique = false)
        {
            if (handler.IsEmpty()) return Result("未指定任务处理程序。");
            if (unique)
            {
                var sql = "select count(*) from " + TableAttribute.Parse(typeof(T)).Name + " where _flag = 1 and _handler = @handler and content = @content and _stage in (2, 3)";
                using (var query = Source.Query(sql, new { handler, content }))
                {
                    if (!query.Success) return Result(query.Message);
                    if (query.Int64() > 0) return null;
                }
            }
            var record = new T { Profile = profile, Handler = handler, Content = content, Stage = Ready };
            record.ResetKey();
            record.Created = DateTime.Now.Stamp();
            record.Updated = record.Created;
            return Result(Source.Insert(record, null, true));
        }

        string SetStage(string key, long stage, string by, string message)
        {
            var record = Source.Get<T>(key, 1);
            if (record == null) return Result("任务不存在。");
            record.Stage = stage;
            if (by != null) record.HandledBy = by;
            record.Message = message;
            record.Updated = DateTime.Now.Stamp();
            return Result(Source.Update(record));
        }

        public string Begin(string key, string by) => SetStage(key, Running, by, null);

        public string Finish(string key, string message) => SetStage(key, Finished, null, message);

        public string Cancel(string key, string message) => SetStage(key, Canceled, null, message);

        public string Fail(string key, string message) => SetStage(key, Failed, null, message);
    }
}
