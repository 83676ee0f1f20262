// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Text;

namespace Apewer
{

    /// <summary>Byte array helpers.</summary>
    public static class BytesUtility
    {

        public static byte[] MD5(byte[] bytes)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create()) return md5.ComputeHash(bytes ?? new byte[0]);
        }

        public static byte[] FromBase64(string text)
        {
            if (string.IsNullOrEmpty(text)) return new byte[0];
            try { return Convert.FromBase64String(text); }
            catch { return new byte[0]; }
        }

        public static string ToBase64(byte[] bytes) => bytes == null ? "" : Convert.ToBase64String(bytes);

        /// <summary>Two hex digits per byte, lowercase unless upper.</summary>
        public static string ToX2(byte[] bytes, bool upper = false)
        {
            if (bytes == null) return "";
            var sb = new StringBuilder(bytes.Length * 2);
            var format = upper ? "X2" : "x2";
            foreach (var b in bytes) sb.Append(b.ToString(format));
            return sb.ToString();
        }

    }

}
