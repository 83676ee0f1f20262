using One.Wms.Rm;

namespace One.Wms
{
    /// <summary>原料仓服务：连接厂区的原料仓数据库，供同步接口领取任务。</summary>
    public class RmService : WmsService
    {
        /// <summary>原料仓任务。</summary>
        public RmTaskService RtService => new RmTaskService(Source, true);

        /// <summary>列出指定处理程序待处理的任务。</summary>
        public RmTaskRecord[] GetRmTasksByHandler(string handler, string profile) => RtService.GetRmTasksByHandler(handler, profile);
    }
}
