/*
 * JSON shapes for an authentication API: a user token reference, a QR session with link, id, topic
 * and secret, and a token holding a second token reference. No serializer attributes are set, so
 * property names map exactly as written.
 */
using Lorvara;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace DorteNex.Driver.UserPopup
{
    #region AUTH USER
    internal class TalvetorApiV1AuthUser
    {
        public string tokenReference { get; set; }
    }
    #endregion

    #region CREATE QRLINK
    internal class TalvetorApiV1QrSession
    {
        public string qrCodeLink { get; set; }
        public string id { get; set; }
        public string topic { get; set; }
        public string secret { get; set; }
    }
    #endregion

    #region AUTH TOKEN
    internal class TalvetorApiV1AuthToken
    {
        public string skuarioTokenReference { get; set; }
    }
    #endregion
}
