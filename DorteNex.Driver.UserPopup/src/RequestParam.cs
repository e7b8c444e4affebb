/*
 * Name and value pair that can be built empty, from a name alone, or from both. The two-argument
 * constructor chains to the name-only one before it sets Value.
 */
using System.Net.Http;
using System.Net.NetworkInformation;

namespace DorteNex.Driver.UserPopup
{
    #region REQUEST PARAM
    public class RequestParam
    {
        public RequestParam()
        { }
        public RequestParam(string name)
        {
            Name = name;
        }

        public RequestParam(string name, string value)
            : this(name)
        {
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
    #endregion
}
