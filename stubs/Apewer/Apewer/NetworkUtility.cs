// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Apewer
{

    /// <summary>Network helpers.</summary>
    public static class NetworkUtility
    {

        /// <summary>The answer of HttpPost.</summary>
        public class HttpResult
        {
            public byte[] ResponseData { get; set; }
        }

        /// <summary>Posts the data to the URL; null when no answer came.</summary>
        public static HttpResult HttpPost(string url, byte[] data, int timeout = 30000, string contentType = null)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout > 0 ? timeout : 100000) })
                {
                    var content = new ByteArrayContent(data ?? new byte[0]);
                    if (!string.IsNullOrEmpty(contentType)) content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    using (var response = client.PostAsync(url, content).GetAwaiter().GetResult())
                    {
                        return new HttpResult { ResponseData = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult() };
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("NetworkUtility", "HttpPost", url, ex);
                return null;
            }
        }

        public static HttpResult HttpPost(string url, string data, int timeout = 30000, string contentType = null) => HttpPost(url, TextUtility.Bytes(data), timeout, contentType);

        /// <summary>The HTTP method that the text names (case ignored); NULL when it names none that is known.</summary>
        public static Apewer.Network.HttpMethod ParseHttpMethod(string text)
        {
            switch ((text ?? "").Trim().ToUpperInvariant())
            {
                case "GET": return Apewer.Network.HttpMethod.GET;
                case "POST": return Apewer.Network.HttpMethod.POST;
                default: return Apewer.Network.HttpMethod.NULL;
            }
        }

        /// <summary>True when the text is an IPv4 address.</summary>
        public static bool IsIP(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            var parts = text.Split('.');
            if (parts.Length != 4) return false;
            return parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsDigit) && int.Parse(p) <= 255);
        }

        /// <summary>The first IPv4 address of the host name, or null.</summary>
        public static string Resolve(string host)
        {
            if (string.IsNullOrEmpty(host)) return null;
            if (IsIP(host)) return host;
            try { return Dns.GetHostAddresses(host).FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString(); }
            catch { return null; }
        }

        /// <summary>The MIME type of a file name or extension.</summary>
        public static string Mime(string name)
        {
            if (string.IsNullOrEmpty(name)) return "application/octet-stream";
            var ext = name.Contains(".") ? name.Substring(name.LastIndexOf('.') + 1) : name;
            switch (ext.ToLowerInvariant())
            {
                case "txt": case "log": return "text/plain";
                case "htm": case "html": return "text/html";
                case "css": return "text/css";
                case "js": return "application/javascript";
                case "json": return "application/json";
                case "xml": return "text/xml";
                case "csv": return "text/csv";
                case "png": return "image/png";
                case "jpg": case "jpeg": return "image/jpeg";
                case "gif": return "image/gif";
                case "bmp": return "image/bmp";
                case "svg": return "image/svg+xml";
                case "ico": return "image/x-icon";
                case "pdf": return "application/pdf";
                case "zip": return "application/zip";
                case "xls": return "application/vnd.ms-excel";
                case "xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case "doc": return "application/msword";
                case "docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                default: return "application/octet-stream";
            }
        }

    }

}
