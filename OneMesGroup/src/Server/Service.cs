/*
 * Reads and writes server configuration and stored portal licenses through static calls. Each call
 * opens its own Accessor, makes one call on it and disposes it before returning. The four cloud
 * getters all read through GetConfig under the application name "Cloud", and no state is kept
 * between calls.
 */
namespace One.MesGroup.Server
{

    /// <summary>服务器配置（mes_group 的 _server_config）。</summary>
    public static class Service
    {

        /// <summary>读取配置，不存在时返回空字符串。</summary>
        public static string GetConfig(string application, string field)
        {
            using (var accessor = new Accessor()) return accessor.GetConfig(application, field);
        }

        /// <summary>保存配置，返回错误信息。</summary>
        public static string SetConfig(string application, string field, string value)
        {
            using (var accessor = new Accessor()) return accessor.SetConfig(application, field, value);
        }

        /// <summary>云平台接口的地址。</summary>
        public static string GetCloudApiUrl() => GetConfig("Cloud", "ApiUrl");

        /// <summary>云平台接口的令牌。</summary>
        public static string GetCloudApiToken() => GetConfig("Cloud", "ApiToken");

        /// <summary>本组织在云平台的主键。</summary>
        public static string GetCloudOrgKey() => GetConfig("Cloud", "OrgKey");

        /// <summary>云平台单点登录的地址。</summary>
        public static string GetCloudSsoUrl() => GetConfig("Cloud", "SsoUrl");

        /// <summary>已保存的门户许可证的键。</summary>
        public static System.Collections.Generic.List<string> ListPortalLicenseKeys()
        {
            // Each stored PortalLicense is mapped to its LicenseKey, and the resulting array is
            // copied into a new list that the caller can change.
            using (var accessor = new Accessor()) return new System.Collections.Generic.List<string>(System.Array.ConvertAll(accessor.Query<PortalLicense>(1), x => x.LicenseKey));
        }

        /// <summary>保存从门户获取的许可证，返回错误信息。</summary>
        public static string SavePortalLicense(string key, string base64, string signature)
        {
            // The three arguments form one new PortalLicense, and the Insert result is passed back
            // unchanged as the error text.
            using (var accessor = new Accessor()) return accessor.Insert(new PortalLicense { LicenseKey = key, Base64 = base64, Signature = signature }, true);
        }

    }

}
