/*
 * Public-field records for a version update check. The request holds a four-part version and a
 * platform string, and the response holds a three-part version, required and available flags, and
 * a URL.
 */
namespace DorteNex.Driver.UserPopup
{
    #region REQUESTINFO
    class UpdateRequestInfo
    {
        public int majorVersion;
        public int minorVersion;
        public int releaseVersion;
        public int buildVersion;
        public string platform;
    };
    #endregion

    #region RESPONSEINFO
    class UpdateResponseInfo
    {
        public int majorVersion;
        public int minorVersion;
        public int releaseVersion;
        public bool updateRequired;
        public bool updateAvailable;
        public string latestVersionURL;
    };
    #endregion
}
