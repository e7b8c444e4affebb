using Newtonsoft.Json;
using System;
using System.Net;

namespace DorteNex.Driver.UserPopup
{
    internal static class UpdateApi
    {
        /// <summary>
        /// Get an API path without a trailing path separator to join REST call paths
        /// </summary>
        private static string GetApiPath() { return Helper.Config.updateapi.TrimEnd('/'); }
        /// <summary>
        /// Creates information about this version of the PDF driver for submission to the API
        /// </summary>
        private static UpdateRequestInfo GetInfo() {
            Version v = typeof(UpdateApi).Assembly.GetName().Version!;
            UpdateRequestInfo result = new UpdateRequestInfo();
            result.majorVersion = v.Major;
            result.minorVersion = v.Minor;
            result.releaseVersion = v.Build;
            result.buildVersion = v.Revision;
            result.platform = "windows";
            return result;
        }
        /// <summary>
        /// Check whether an update is available by calling the configured update API
        /// </summary>
        /// <param name="updateUrl">Found update download URL</param>
        /// <returns>True if an update is available, false if not</returns>
        public static bool CheckForUpdate(out string updateUrl) {
            // Any network or HTTP error from the call is thrown to the caller, not turned into
            // false.
            using (WebClient webClient = new WebClient()) {
                webClient.Headers["Content-Type"] = "application/json";
                var response = webClient.UploadString(GetApiPath() + "/v1/drivers/version", "PUT", JsonConvert.SerializeObject(GetInfo()));
                var info = JsonConvert.DeserializeObject<UpdateResponseInfo>(response);
                // updateUrl is set even when there is no update; an optional update counts too.
                updateUrl = info.latestVersionURL;
                return info.updateAvailable || info.updateRequired;
            }
        }
    }
}
