using One;
using System;

namespace One.SoldeVel.Jalvirio
{
    /// <summary>
    /// 表示 ERP 系统用于在每个请求的头部放置数字签名的参数集合。
    /// </summary>
    [Serializable]
    public sealed class ErpAuth
    {
        /// <summary>
        /// 获取或设置 ERP 系统的主机地址。
        /// </summary>
        public string Site { get; set; }

        /// <summary>
        /// 获取或设置 ERP 系统的帐户组。
        /// </summary>
        public string Realm { get; set; }

        /// <summary>
        /// 获取或设置在 ERP 系统中申请的使用者密钥。
        /// </summary>
        public string ConsumerKey { get; set; }

        /// <summary>
        /// 获取或设置在 Erp 系统中申请的使用者密钥的加密秘钥。
        /// </summary>
        public string ConsumerSecret { get; set; }

        /// <summary>
        /// 获取或设置在 ERP 系统中申请的访问密钥。
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// 获取或设置在 Erp 系统中申请的访问密钥的加密秘钥。
        /// </summary>
        public string TokenSecret { get; set; }

        /// <summary>
        /// 获取 ERP 系统中计算数字签名的方式。
        /// </summary>
        public string SignatureMethod => "HMAC-SHA256";

        /// <summary>
        /// 获取 ERP 系统中使用的 API 版本。
        /// </summary>
        public string Version => "1.0";

        /// <summary>
        /// 从配置文件中读取身份验证参数。
        /// </summary>
        public static ErpAuth FromConfig()
        {
            var auth = new ErpAuth();
            // Every GetString and GetInt32 call throws when its setting is missing. A partly
            // configured environment therefore fails on the first absent key instead of returning
            // an incomplete object.
            auth.Site = GetString("jalvirio-erp-site");         // ERP 主机。
            auth.Realm = GetString("jalvirio-erp-realm");       // ERP 账户组。
            auth.ConsumerKey = GetString("jalvirio-erp-consumer-key");       // ERP 使用者密钥。
            auth.ConsumerSecret = GetString("jalvirio-erp-consumer-secret"); // ERP 使用者密钥的加密秘钥。
            auth.AccessToken = GetString("jalvirio-erp-access-token");       // ERP 访问密钥。
            auth.TokenSecret = GetString("jalvirio-erp-token-secret");       // ERP 访问密钥的加密秘钥。
            // The script IDs are read after the credentials, so a missing credential is reported
            // before any script ID.
            auth.ScriptInf05 = GetInt32("jalvirio-erp-script-inf05");
            auth.ScriptInf10 = GetInt32("jalvirio-erp-script-inf10");
            auth.ScriptInf11 = GetInt32("jalvirio-erp-script-inf11");
            auth.ScriptInf13 = GetInt32("jalvirio-erp-script-inf13");
            auth.ScriptInf15 = GetInt32("jalvirio-erp-script-inf15");
            if (auth.Site.IsEmpty()) return null;
            if (auth.Realm.IsEmpty()) return null;
            return auth;
        }

        static string GetString(string name)
        {
            // Each setting is looked up by name through OneProgram.Settings.
            var value = One.OneProgram.Settings(name);
            // The exception message quotes the setting name so the missing key can be found
            // directly in the configuration.
            if (value.IsEmpty()) throw new System.Exception("【" + name + "】的值未配置。");
            return value;
        }

        /// <summary>
        /// 从“测试环境”获取身份验证参数。（以便于调式 ERP 而无需修改配置）
        /// </summary>
        public static ErpAuth FromTestEnv()
        {
            // This preset fills every field directly and never throws; only the host may come from
            // the setting jalvirio-erp-test-site.
            var auth = new ErpAuth();
            auth.Site = One.OneProgram.Settings("jalvirio-erp-test-site") ?? "https://erp-sandbox.example";
            auth.Realm = "REALM_PLACEHOLDER";
            auth.ConsumerKey = "CONSUMER_KEY_PLACEHOLDER";
            auth.ConsumerSecret = "CONSUMER_SECRET_PLACEHOLDER";
            auth.AccessToken = "ACCESS_TOKEN_PLACEHOLDER";
            auth.TokenSecret = "TOKEN_SECRET_PLACEHOLDER";
            auth.ScriptInf05 = 705;
            auth.ScriptInf10 = 717;
            auth.ScriptInf11 = 711;
            auth.ScriptInf13 = 716;
            auth.ScriptInf15 = 722;
            return auth;
        }

        static int GetInt32(string name)
        {
            var value = One.OneProgram.Settings(name);
            if (value.IsEmpty()) throw new System.Exception("【" + name + "】的值未配置。");
            // A value that fails to convert comes back as 0 here.
            var integer = OneExtensions.Int32((object)value);
            // A result of 0 is rejected, which means a non-numeric value and a literal 0 are both
            // reported as invalid.
            if (integer == 0) throw new System.Exception("【" + name + "】的值【" + value + "】无效。");
            return integer;
        }

        /// <summary>
        /// 获取项目 05 的脚本 ID。
        /// </summary>
        public int ScriptInf05 { get; set; }

        /// <summary>
        /// 获取项目 10 的脚本 ID。
        /// </summary>
        public int ScriptInf10 { get; set; }

        /// <summary>
        /// 获取项目 11 的脚本 ID。
        /// </summary>
        public int ScriptInf11 { get; set; }

        /// <summary>
        /// 获取项目 13 的脚本 ID。
        /// </summary>
        public int ScriptInf13 { get; set; }
        
        /// <summary>
        /// 获取项目 15 的脚本 ID。
        /// </summary>
        public int ScriptInf15 { get; set; }
    }
}
