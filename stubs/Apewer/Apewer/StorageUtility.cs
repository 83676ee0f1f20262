// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.IO;

namespace Apewer
{

    /// <summary>File and folder helpers.</summary>
    public static class StorageUtility
    {

        /// <summary>The bytes of the file, or an empty array when it can't be read.</summary>
        public static byte[] ReadFile(string path, bool wait = false)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return new byte[0];
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            catch { return new byte[0]; }
        }

        /// <summary>Writes the bytes to the file, creating its folder; false when it fails.</summary>
        public static bool WriteFile(string path, byte[] bytes)
        {
            if (string.IsNullOrEmpty(path)) return false;
            try
            {
                AssureParent(path);
                File.WriteAllBytes(path, bytes ?? new byte[0]);
                return true;
            }
            catch { return false; }
        }

        public static bool AssureDirectory(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            try { Directory.CreateDirectory(path); return true; }
            catch { return false; }
        }

        /// <summary>Creates the folder that holds the path.</summary>
        public static bool AssureParent(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            var parent = Path.GetDirectoryName(Path.GetFullPath(path));
            return parent == null || AssureDirectory(parent);
        }

        public static string CombinePath(params string[] parts)
        {
            if (parts == null || parts.Length < 1) return "";
            var result = "";
            foreach (var part in parts) if (!string.IsNullOrEmpty(part)) result = result.Length == 0 ? part : Path.Combine(result, part.TrimStart('/', '\\'));
            return result;
        }

    }

}
