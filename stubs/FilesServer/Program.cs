// Stand-in for the FILES server (setting files-api), whose client is One's OneFiles: MesSync.Api's Poly/UploadEl, MesGroup.Api's
// OutSource pictures and account icons, Wms.Api's delivery attachments, inspection pictures and WhOpen thumbnails,
// and the report files of OneMesGroup's Runner. Written from that client alone: POST {url}/upload?ext=... keeps the body
// in {folder}/{yyyy}/{MM}/{dd}/{key}.{ext} and answers that path as text; GET {url}/{path} answers the stored
// bytes, and with ?thumbnail=small or ?thumbnail=standard a JPEG made from the stored picture, at most 160 or
// 1024 pixels on its longer side. An empty upload gets 400, a path it doesn't hold 404, a thumbnail of a file
// that is no picture 415.
// Start: dotnet FilesServer.dll [--url=http://127.0.0.1:8096 | --port=8096] [--folder=files]
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace FilesServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(x => x.StartsWith(name))?.Substring(name.Length);
            Start(Arg("--url=") ?? "http://127.0.0.1:" + (Arg("--port=") ?? "8096"), Arg("--folder=") ?? Path.Combine(AppContext.BaseDirectory, "files")).WaitForShutdown();
        }

        public static WebApplication Start(string url, string folder)
        {
            folder = Path.GetFullPath(folder);
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost("/upload", async (HttpContext context) =>
            {
                var memory = new MemoryStream();
                await context.Request.Body.CopyToAsync(memory);
                if (memory.Length < 1) return Results.BadRequest("文件为空。");
                // The client passes a bare extension or a whole file name; the text after its last dot, letters and digits only.
                var extension = new string(((string)context.Request.Query["ext"] ?? "").Split('.').Last().Where(char.IsAsciiLetterOrDigit).Take(16).ToArray());
                var path = DateTime.Now.ToString("yyyy/MM/dd") + "/" + Guid.NewGuid().ToString("N") + (extension.Length > 0 ? "." + extension : "");
                var full = Path.Combine(folder, path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                await File.WriteAllBytesAsync(full, memory.ToArray());
                return Results.Text("/" + path);
            });
            app.MapGet("/{**path}", (string path, string thumbnail) =>
            {
                var full = Path.GetFullPath(Path.Combine(folder, path ?? ""));
                if (!full.StartsWith(folder + Path.DirectorySeparatorChar) || !File.Exists(full)) return Results.NotFound();
                var bytes = File.ReadAllBytes(full);
                if (string.IsNullOrEmpty(thumbnail)) return Results.Bytes(bytes, "application/octet-stream");

                var longest = thumbnail == "small" ? 160 : thumbnail == "standard" ? 1024 : 0;
                if (longest == 0) return Results.BadRequest("缩略图尺寸无效：" + thumbnail);
                using (var picture = SKBitmap.Decode(bytes))
                {
                    if (picture == null) return Results.StatusCode(415);
                    var scale = Math.Min(1.0, (double)longest / Math.Max(picture.Width, picture.Height));
                    var size = new SKSizeI(Math.Max(1, (int)(picture.Width * scale)), Math.Max(1, (int)(picture.Height * scale)));
                    using (var small = picture.Resize(size, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                    using (var jpeg = small.Encode(SKEncodedImageFormat.Jpeg, 85))
                        return Results.Bytes(jpeg.ToArray(), "image/jpeg");
                }
            });
            app.Start();
            return app;
        }
    }
}
