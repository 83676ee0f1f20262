/*
 * Endpoints for the sync tool: SetVersion stores a version string for the calling sync, and Load
 * reports the sync, its factory and both of the factory's data sources.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.MesGroup.Poly;
using System;

namespace One.MesSync
{

    [Api("Client")]
    public class ClientController : ControllerBase
    {

        [Caption("设置版本", "此 API 仅由同步工具调用")]
        public string SetVersion()
        {
            var value = Request.Parameter("value");
            return Poly.SetSyncVersion(Sync.Key, value);
        }

        [Caption("加载信息", "此 API 仅由同步工具调用")]
        public string Load()
        {
            GC.Collect();
            Response.Data.SetProperty("sync", Sync.Json());

            var f = Poly.GetFactoryByKey(Sync.Factory);
            if (!f) { return "未指定厂区。"; }
            if (f.MesDB.IsEmpty()) { return "厂区未配置 MES 数据源。"; }
            if (f.PolyDB.IsEmpty()) { return "厂区未配置聚合数据源。"; }
            var mesdb = Poly.GetSource(f.MesDB);
            var polydb = Poly.GetSource(f.PolyDB);
            // The factory and both sources are added before the source checks, so a failed source
            // lookup still shows what was resolved; a null return means both sources resolved.
            Response.Data.SetProperty("factory", f.Json());
            Response.Data.SetProperty("mesdb", mesdb.Json());
            Response.Data.SetProperty("polydb", polydb.Json());

            if (!mesdb) { return "无法获取 MES 数据源。"; }
            if (!polydb) { return "无法获取聚合数据源。"; }

            return null;
        }


    }

}
