/*
 * Builds a machine fingerprint. The constructor fills a key-sorted map with the machine name, the
 * non-loopback network interfaces, and selected WMI properties of the baseboard, BIOS and
 * processor. ToJson and ToSample render that same map, and ToHashText hashes the ToSample text
 * with MD5 into uppercase hex. Because the map is sorted by key, the text and the hash do not
 * depend on the order in which entries are added.
 */
using Apewer;
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace One.Foundation {

    /// <summary>
    /// 获取硬件信息。
    /// </summary>
    public sealed class HardwareInfo : IToJson {

        /// <summary>
        /// Keys must be unique because Add throws on a repeated key, so each WMI class and property
        /// pair can be loaded only once.
        /// </summary>
        SortedDictionary<string, string> _dict = new SortedDictionary<string, string>();

        public HardwareInfo() {
            _dict.Add("MachineName", Environment.MachineName);
            _dict.Add("NetworkInterfaces", ReadNicIdentities().Join(" | "));
            LoadWmiValue("Win32_BaseBoard", "Manufacturer");
            LoadWmiValue("Win32_BaseBoard", "Product");
            LoadWmiValue("Win32_BaseBoard", "SerialNumber");
            LoadWmiValue("Win32_BIOS", "Manufacturer");
            LoadWmiValue("Win32_BIOS", "SerialNumber");
            LoadWmiValue("Win32_BIOS", "ReleaseDate");
            LoadWmiValue("Win32_Processor", "Name");
        }

        void LoadWmiValue(string path, string propertyName) {
            // The values arrive sorted, so when there are several instances the smallest string
            // wins; for example, values "B" and "A" yield "A". A null result is stored as an empty
            // string.
            var value = ReadWmiValues(path, propertyName).First();
            // For example, Win32_BIOS with SerialNumber becomes the key BIOS.SerialNumber.
            var propertyPath = path.Replace("Win32_", "") + "." + propertyName;
            _dict.Add(propertyPath, value ?? "");
        }

        public Json ToJson() {
            var json = Json.NewObject();
            foreach (var pair in _dict) json.SetProperty(pair.Key, pair.Value);
            return json;
        }

        public string ToSample() {
            var sb = new StringBuilder();
            foreach (var pair in _dict) {
                sb.Append(pair.Key);
                sb.Append("=");
                sb.Append(pair.Value);
                // Every line, including the last, ends with CRLF, and this exact text is what
                // ToHashText hashes.
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        public string ToHashText() {
            var bytes = MD5(ToSample().Bytes());
            // Each byte becomes two uppercase hex digits, for example 0x0A becomes "0A", so a
            // 16-byte MD5 digest gives 32 characters.
            return string.Join("", CollectionUtility.Map(bytes, x => x.ToString("X2")));
        }

        static byte[] MD5(byte[] bytes) => ComputeHash<MD5CryptoServiceProvider>(bytes);

        /// <summary>
        /// Returns an empty array when the input is null or hashing throws, and ToHashText then
        /// yields an empty string.
        /// </summary>
        static byte[] ComputeHash<T>(byte[] bytes) where T : HashAlgorithm, new() {
            if (bytes != null) {
                try {
                    using (var h = new T()) {
                        var ret = h.ComputeHash(bytes);
                        h.Clear();
                        return ret;
                    }
                } catch { }
            }
            return new byte[] { };
        }

        static object[] GetWmiProperty(string path, string propertyName) {
            if (path.IsEmpty()) throw new ArgumentNullException(nameof(path));
            if (propertyName.IsEmpty()) throw new ArgumentNullException(nameof(propertyName));
            var mc = new ManagementClass(path);
            var values = new List<object>();
            foreach (var mo in mc.GetInstances()) {
                foreach (var p in mo.Properties) {
                    // Properties are matched by name first, so a class that lacks the property
                    // adds nothing instead of reaching the indexer.
                    if (p.Name != propertyName) continue;
                    var x = mo.Properties[propertyName];
                    if (x == null) return null;
                    values.Add(x.Value);
                }
            }
            return values.ToArray();
        }

        static string[] ReadNicIdentities() {
            var identities = new List<string>();
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in networkInterfaces) {
                // Loopback adapters are skipped, and each identity is the MAC address text, a
                // space, and the adapter description.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                var description = networkInterface.Description;
                var physicalAddress = networkInterface.GetPhysicalAddress();
                var identity = physicalAddress + " " + description;
                identities.Add(identity);
            }
            var result = identities.ToArray();
            return result;
        }

        static string[] ReadWmiValues(string path, string propertyName) {
            var results = GetWmiProperty(path, propertyName);
            var values = new List<string>();
            // Null values and values whose text is empty are dropped; non-string values are kept
            // as their ToString text.
            foreach (var result in results) {
                if (result == null) continue;
                if (result is string s) {
                    if (s == "") continue;
                    values.Add(s);
                } else {
                    var c = result.ToString();
                    if (string.IsNullOrEmpty(c)) continue;
                    values.Add(c);
                }
            }
            // Sorting removes any dependence on WMI enumeration order, so LoadWmiValue picks a
            // stable value.
            values.Sort();
            return values.ToArray();
        }

    }
}
