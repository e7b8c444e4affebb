/*
 * JSON shapes for the upload API: a request that ties an upload to a parent id, QR code link and
 * job code, and job ticket metadata with nested finishing options. Every job ticket property is
 * marked to be left out of Newtonsoft output when null, so only the options that are set appear in
 * the body.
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
    #region ASK UPLOAD
    public class PmdApiV1UploadRequest
    {
        public string parentId { get; set; }
        public string qrCodeLink { get; set; }
        public string jobCode { get; set; }
    }
    #endregion

    #region UPDATE UPLOAD
    internal class V1FileMetaJobTicket
    {
        /// <summary>
        /// Nullable so that an unset copy count is left out of the JSON rather than sent as zero.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? copies { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string covering { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? duplex { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? collate { get; set; }
        /// <summary>
        /// Serialized as a nested finishing object, or left out entirely when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public V1FileMetaJobTicketFinish finishing { get; set; }
    }

    internal class V1FileMetaJobTicketFinish
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string staple { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string punch { get; set; }
    }
    #endregion
}
