/*
 * Holds the shared setup for sync tasks. The constructor builds an Api client from three program
 * settings. Connect loads the tool's factory through that client, derives Profile, Alias and
 * MatchedProfiles, opens the MES and poly databases, and runs a callback while MesDB and PolyDB
 * point at them. GetSyncWksId reads PolyDB, so it only works inside that callback, while DataSync,
 * GetMaxCode and SaveSecurityCode go through the Api client. InLock serialises work across all
 * instances through one static lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;

namespace One.MesSync
{
    /// <summary>
    /// 同步任务的基类：Api 调用 MesSync.Api；Connect 从 MesSync.Api 加载同步工具所属的厂区，连接厂区的 MES 库和聚合库，再执行任务。
    /// </summary>
    public abstract class Base
    {
        /// <summary>
        /// Static, so one lock is shared by every Base subclass and instance in the process.
        /// </summary>
        static readonly object Locker = new object();

        public Base()
        {
            // Each instance builds its own Api client from the settings sync-api, sync-key and
            // sync-token.
            Api = new Api(OneProgram.Settings("sync-api"), OneProgram.Settings("sync-key"), OneProgram.Settings("sync-token"));
        }

        /// <summary>MesSync.Api 的客户端。</summary>
        protected Api Api { get; private set; }

        /// <summary>同步工具所属的厂区，Connect 之后可用。</summary>
        protected Factory Factory { get; private set; }

        /// <summary>厂区的配置名称，Connect 之后可用。</summary>
        protected string Profile { get; private set; }

        /// <summary>厂区的别名（未设置时为配置名称），Connect 之后可用。</summary>
        protected string Alias { get; private set; }

        /// <summary>MES 订单可能属于的厂区：本厂区和上级厂区为本厂区的厂区，Connect 之后可用。</summary>
        protected string[] MatchedProfiles { get; private set; }

        /// <summary>厂区的 MES 库，仅在 Connect 的回调中可用。</summary>
        protected IDbClient MesDB { get; private set; }

        /// <summary>厂区的聚合库，仅在 Connect 的回调中可用。</summary>
        protected IDbClient PolyDB { get; private set; }

        /// <summary>加载厂区，连接 MES 库和聚合库，执行回调，再断开连接。</summary>
        protected void Connect(Action action)
        {
            string error = null;
            // Load reports its failure through the callback, which stores the message so the
            // exception below can include it.
            var info = Api.Client.Load(x => error = x);
            if (info == null) throw new Exception("加载同步工具的信息失败：" + error);
            if (info.Factory == null || info.MesDB == null || info.PolyDB == null) throw new Exception("同步工具的厂区、MES 库或聚合库无效。");

            Factory = info.Factory;
            Profile = Factory.Profile;
            Alias = Factory.Alias.IsEmpty() ? Factory.Profile : Factory.Alias;
            // The factory's own profile goes first. For example, factory A with children B and C
            // (ParentKey equal to A's Key) gives [A, B, C]. Children with an empty Profile are
            // left out, and a null factory list leaves just [A].
            var profiles = new List<string> { Profile };
            var factories = Api.Poly.ListFactory();
            if (factories != null) profiles.AddRange(factories.Where(x => x.ParentKey == Factory.Key && x.Profile.NotEmpty()).Select(x => x.Profile));
            // Distinct drops a child whose profile repeats the factory's own profile or another
            // child's.
            MatchedProfiles = profiles.Distinct().ToArray();

            // Both connections are disposed whether the callback returns or throws; the mes
            // connection opens first and is disposed last.
            using (var mes = info.MesDB.Connect())
            using (var poly = info.PolyDB.Connect())
            {
                MesDB = mes;
                PolyDB = poly;
                // The finally clears MesDB and PolyDB before the using blocks dispose the
                // connections, so neither property refers to a disposed client after Connect
                // returns.
                try
                {
                    action?.Invoke();
                }
                finally
                {
                    MesDB = null;
                    PolyDB = null;
                }
            }
        }

        /// <summary>连接本地的报表库（One.json 的数据源 mes_report），执行回调。</summary>
        protected void UseReportDB(Action<IDbClient> action)
        {
            using (var report = OneProgram.GetSource("mes_report"))
            {
                action?.Invoke(report);
            }
        }

        /// <summary>聚合库中属于本厂区的机台。</summary>
        protected string[] GetSyncWksId()
        {
            // Needs PolyDB, so it must run inside a Connect callback. The profile is passed as a
            // parameter, and only rows with _flag = 1 are read.
            using (var query = PolyDB.Query("select wks_id from workstation where _flag = 1 and _profile = @profile", new Dictionary<string, object> { { "@profile", Profile } }))
            {
                if (!query.Success) throw new SqlException(query);
                var ids = new string[query.Rows];
                // Reads column 0 of each row as text; an empty result gives an empty array.
                for (var i = 0; i < ids.Length; i++) ids[i] = query.Text(i, 0);
                return ids;
            }
        }

        /// <summary>上传视图的数据（JSON）。</summary>
        protected void DataSync(string template, DateTime time, string json)
        {
            // A non-empty return value is an error message; it is logged rather than thrown, so a
            // failed upload does not stop the task.
            var error = Api.View.DataSync(template, Profile, time, json);
            if (error.NotEmpty()) Logger.Write(this, template, error);
        }

        /// <summary>集团库中厂区 id 最大的防伪码，没有时返回 NULL。</summary>
        protected MesFactory.SecurityCode GetMaxCode(string profile)
        {
            return Api.Group.GetSecurityCodeMaxId(profile);
        }

        /// <summary>保存防伪码到集团库，返回错误信息。</summary>
        protected string SaveSecurityCode(MesFactory.SecurityCode[] codes)
        {
            return Api.Group.SaveSecurityCode(codes);
        }

        /// <summary>文本的 MD5（十六进制小写），用作记录的主键。</summary>
        protected static string MD5(string text)
        {
            return OneExtensions.MD5(text);
        }

        /// <summary>在所有任务之间互斥地执行。</summary>
        protected static void InLock(Action action)
        {
            lock (Locker)
            {
                // A null action does nothing but still takes and releases the lock.
                action?.Invoke();
            }
        }
    }
}
