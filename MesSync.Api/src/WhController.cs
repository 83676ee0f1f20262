/*
 * Lets a caller move WhTask records through their states. It can list the tasks for a handler,
 * then mark one by key as begun, finished, cancelled or failed. Each action runs inside Wh, which
 * supplies the service, and returns the string from the WhTask call.
 */
using Apewer;

namespace One.MesSync
{
    [Api("Wh")]
    public class WhController : ControllerBase
    {
        /// <summary>
        /// 获取所有需要同步的指定任务。
        /// </summary>
        [Caption("获取所有需要同步的指定任务")]
        public string TaskList()
        {
            return Wh(service =>
            {
                var handler = Request.Parameter("handler");
                // Only the list action validates its parameter; the marking actions forward key
                // exactly as read.
                if (handler.IsEmpty()) { return "未指定要获取记录的类型。"; }
                var tasks = service.WhTask.GetWhTasksByHandler(handler);
                // Response.Set puts the tasks into the response, and its return value becomes the
                // action's result.
                return Response.Set(tasks);
            });
        }

        /// <summary>
        /// 任务标记开始。
        /// </summary>
        [Caption("任务标记开始")]
        public string TaskBegin()
        {
            return Wh(service =>
            {
                var key = Request.Parameter("key");
                // Begin is recorded with the fixed label "RmApi".
                return service.WhTask.Begin(key, "RmApi");
            });
        }

        /// <summary>
        /// 任务标记完成。
        /// </summary>
        [Caption("任务标记完成")]
        public string TaskFinish()
        {
            return Wh(service =>
            {
                var key = Request.Parameter("key");
                // Finish receives no message, unlike Cancel and Fail, which forward the msg
                // parameter.
                return service.WhTask.Finish(key, null);
            });
        }

        /// <summary>
        /// 任务标记取消。
        /// </summary>
        [Caption("任务标记取消")]
        public string TaskCancel()
        {
            return Wh(service =>
            {
                var key = Request.Parameter("key");
                var message = Request.Parameter("msg");
                return service.WhTask.Cancel(key, message);
            });
        }

        /// <summary>
        /// 任务标记失败。
        /// </summary>
        [Caption("任务标记失败")]
        public string TaskFail()
        {
            return Wh(service =>
            {
                var key = Request.Parameter("key");
                var message = Request.Parameter("msg");
                return service.WhTask.Fail(key, message);
            });
        }
    }
}
