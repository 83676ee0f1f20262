/*
 * Pulls license files for a portal group on a Cron(60) schedule. The constructor reads the portal
 * URL, group key and API token settings and stops when the key or token is empty. It then fetches
 * the group's license keys and, for each key not yet stored locally, requests and saves that
 * license.
 */
using Apewer;
using One.MesGroup.Server;

namespace One.MesGroup.Cron.Server
{
    [Cron(60)]
    public class SyncPortalLicense
    {
        public SyncPortalLicense()
        {
            var apiUrl = OneProgram.Settings("portal-url");
            var groupKey = OneProgram.Settings("portal-group-key");
            var apiToken = OneProgram.Settings("portal-api-token");
            if (groupKey.IsEmpty() || apiToken.IsEmpty())
                return;

            var client = new ApiClient(apiUrl, null);
            client.Headers.Add("group-key", groupKey);
            client.Headers.Add("api-token", apiToken);
            var keys = FetchKeys(client);
            if (keys.IsEmpty())
                return;

            var keys2 = Service.ListPortalLicenseKeys();
            foreach (var key in keys)
            {
                if (!keys2.Contains(key))
                    SyncLicense(client, key);
            }
        }

        /// <summary>
        /// Returns null unless the reply status is "ok" and carries a truthy licenseKeys property;
        /// otherwise it maps each item's value to a string, trims the list and removes duplicates.
        /// </summary>
        private string[] FetchKeys(ApiClient client)
        {
            var response = client.Post("Group", "ListLicenseKey", null);
            if (response.Status == "ok")
            {
                var licenseKeys = response.Data.GetProperty("licenseKeys");
                if (licenseKeys)
                    return TextUtility.Distinct(OneExtensions.Trim(CollectionUtility.Map(licenseKeys.GetItems(), x => x.Value as string), true));
            }
            return null;
        }

        private void SyncLicense(ApiClient client, string key)
        {
            var response = client.Post("Group", "GetLicense", new { key });
            if (response.Status == "ok")
            {
                var aKey = response.Data.GetProperty("licenseKey");
                var aBase64 = response.Data.GetProperty("base64");
                var aSign = response.Data.GetProperty("signature");
                // A reply whose licenseKey differs from the requested key is ignored, so nothing
                // is saved or logged for it.
                if ((string)aKey == key)
                {
                    Service.SavePortalLicense((string)aKey, (string)aBase64, (string)aSign);
                    Logger.Write(this, "已从服务器获取到新的许可证。", $"licenseKey = {aKey}");
                }
            }
        }
    }
}
