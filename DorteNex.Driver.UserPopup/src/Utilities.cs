/*
 * HTTP request bodies built on StringContent. Utf8Content encodes text as UTF-8, and JsonContent
 * serializes any object with Newtonsoft and then sets a JSON content type.
 */
using Lorvara;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace DorteNex.Driver.UserPopup
{
    #region UTF8 CONTENT
    public class Utf8Content : StringContent
    {
        public Utf8Content(string content)
            : base(content, Encoding.UTF8)
        {
        }
    }
    #endregion

    #region JSON CONTENT
    public class JsonContent : Utf8Content
    {
        public JsonContent(object json)
            : base(JsonConvert.SerializeObject(json))
        {
            // Replaces the text/plain header that StringContent sets, and with it the charset
            // parameter.
            this.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        }
    }
    #endregion
}
