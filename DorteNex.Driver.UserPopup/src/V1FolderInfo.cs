/*
 * Folder entry with id, kind and name strings, mapped to JSON properties of the same names.
 */
using Lorvara;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DorteNex.Driver.UserPopup
{
    #region GET FOLDERS
    public class V1FolderInfo
    {
        public string id { get; set; }
        public string kind { get; set; }
        public string name { get; set; }
    }
    #endregion
}
