// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Apewer.Web
{

    /// <summary>API 程序：在 Kestrel 上，把请求交给控制器。</summary>
    public class ApiProgram
    {

        static readonly object Locker = new object();

        /// <summary>API 的选项。</summary>
        public static ApiOptions Options { get; } = new ApiOptions();

        /// <summary>调用控制器的调用器。</summary>
        public static ApiInvoker Invoker { get; } = new ApiInvoker();

        /// <summary>创建程序实例时执行初始化方法。</summary>
        public ApiProgram(Action initializer)
        {
            lock (Locker) initializer?.Invoke();
        }

        /// <summary>在指定端口上运行 Kestrel，处理请求，直到进程结束（阻塞）。</summary>
        protected static void Kestrel(int port)
        {
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.ListenAnyIP(port);
                kestrel.AllowSynchronousIO = true;
                kestrel.Limits.MaxRequestBodySize = Options.MaxRequestBody > 0 ? Options.MaxRequestBody : (long?)null;
            });
            var app = builder.Build();
            app.Run(Invoker.Invoke);
            app.Run();
        }

    }

}
