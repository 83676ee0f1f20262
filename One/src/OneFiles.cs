/*
 * Talks over HTTP to a file server whose base address is the files-api setting from
 * OneProgram.Settings. Upload posts the raw bytes and returns the trimmed response text, and on
 * failure logs and returns null. The three download methods share Download, which builds the URL
 * and throws when no server is configured or the request fails. Each call makes its own HttpClient
 * through NewClient, disposes it afterwards, and blocks until the asynchronous call finishes.
 */
using Apewer;
using System;
using System.Net.Http;

namespace One
{
    /// <summary>
    /// 文件服务器的客户端，服务器地址取自设置项 files-api。
    /// <para>上传：POST {api}/upload?ext=扩展名，请求体为文件，响应为文件路径；下载：GET {api}/{path}，缩略图附加参数 thumbnail。</para>
    /// </summary>
    public static class OneFiles
    {
        /// <summary>文件服务器的地址。</summary>
        public static string Api { get { return OneProgram.Settings("files-api"); } }

        /// <summary>已配置文件服务器。</summary>
        public static bool Available { get { return Api.NotEmpty(); } }

        /// <summary>上传文件，返回文件路径；失败时返回 NULL。</summary>
        /// <param name="bytes">文件内容。</param>
        /// <param name="extension">扩展名。</param>
        /// <param name="timeout">超时毫秒数。</param>
        public static string Upload(byte[] bytes, string extension, int timeout = 60000)
        {
            // These checks run before any network work, so a missing setting or null content gives
            // null instead of the exception Download throws.
            if (!Available || bytes == null) return null;
            try
            {
                using (var client = NewClient(timeout))
                using (var content = new ByteArrayContent(bytes))
                {
                    // Trailing slashes are trimmed from the setting so exactly one slash comes
                    // before upload, and a null extension becomes an empty ext value.
                    var url = Api.TrimEnd('/') + "/upload?ext=" + Uri.EscapeDataString(extension ?? "");
                    var response = client.PostAsync(url, content).GetAwaiter().GetResult();
                    var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The body is read before the status check so the error text can be logged
                    // with the numeric status code.
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Write("OneFiles", "Upload", (int)response.StatusCode, text);
                        return null;
                    }
                    return text.Trim();
                }
            }
            catch (Exception ex)
            {
                Logger.Write("OneFiles", "Upload", ex.Message);
                return null;
            }
        }

        /// <summary>下载文件。</summary>
        public static byte[] Get(string path, int timeout = 60000) => Download(path, null, timeout);

        /// <summary>下载图片的缩略图。</summary>
        public static byte[] GetThumbnails(string path, int timeout = 60000) => Download(path, "small", timeout);

        /// <summary>下载图片的标准尺寸缩略图。</summary>
        public static byte[] GetThumbnailsStandard(string path, int timeout = 60000) => Download(path, "standard", timeout);

        static byte[] Download(string path, string thumbnail, int timeout)
        {
            if (!Available) throw new InvalidOperationException("没有配置文件服务器（files-api）。");
            // Example: api "a/" and path "/x/y.png" trim to "a" and "x/y.png", giving "a/x/y.png";
            // a null path gives "a/".
            var url = Api.TrimEnd('/') + "/" + (path ?? "").TrimStart('/');
            if (thumbnail != null) url += "?thumbnail=" + thumbnail;
            using (var client = NewClient(timeout))
            {
                return client.GetByteArrayAsync(url).GetAwaiter().GetResult();
            }
        }

        static HttpClient NewClient(int timeout)
        {
            // Zero or negative timeouts fall back to 60 seconds, because HttpClient rejects a
            // non-positive Timeout.
            return new HttpClient() { Timeout = TimeSpan.FromMilliseconds(timeout > 0 ? timeout : 60000) };
        }
    }
}
