/*
 * Accepts inventory data pushed by the sync tool as a raw POST body and passes it to
 * MesGroup.View.Service, built on Poly.Source, together with the profile, template and date-part
 * parameters.
 */
using Apewer;

namespace One.MesSync
{
    [Api("View")]
    public class ViewController : ControllerBase
    {
        /// <summary>
        /// 接收当前这个同步工具上传的库存数据。
        /// </summary>
        [Caption("库存数据同步接口", "此 API 仅由同步工具调用")]
        public string DataSync()
        {

            // A non-POST request is rejected before any parameter or body is read.
            if (Request.Method != Apewer.Network.HttpMethod.POST) { return "仅接收POST方法"; }

            // 检查参数。
            if (Request.Parameter("sync-key", "key").SafeKey().IsEmpty()) { return "未指定同步工具。"; }
            // The key and token only need to be non-empty after SafeKey; neither value is passed
            // to the service.
            if (Request.Parameter("sync-token", "token").SafeKey().IsEmpty()) { return "未指定令牌。"; }
            var template = Request.Parameter("template");
            var profile = Request.Parameter("profile");
            var year = Request.Parameter("year");
            var month = Request.Parameter("month");
            var day = Request.Parameter("day");
            var hour = Request.Parameter("hour");
            // 检查接收到的数据。
            var buffer = Request.PostData;
            // An empty body stops here, so the service never receives zero bytes.
            if (buffer.Length == 0) { return "文件内容为空"; }
            // 实例化服务。
            var service = new MesGroup.View.Service(Poly.Source);
            // 返回 HTML。
            return service.SyncDataToLocal(buffer, profile, template, year, month, day, hour);
        }
    }
}
