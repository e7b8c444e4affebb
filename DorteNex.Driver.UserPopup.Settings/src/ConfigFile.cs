/*
 * Holds settings as public mutable fields with no logic; every bool defaults to false and every
 * string and nullable int to null, so a new instance has all options off and unset.
 */
namespace DorteNex.Driver.UserPopup
{
    public class ConfigFile
    {
        public bool topmost = false;

        public bool legacyloginfirst = false;

        public bool legacyloginonly = false;

        public string? fixedlegacyuser;

        public string? updateapi = null;

        public string? dortenexapi = null;

        public bool rememberusername = false;

        public bool rememberpassword = false;

        /// <summary>
        /// Nullable ints default to null rather than zero, so an absent value can be told apart
        /// from an explicit 0.
        /// </summary>
        public int? logouttimer = null;

        public bool refreshtimer = false;

        public bool hidealljobs = false;

        public bool showlastjob = false;

        public bool showpagenum = false;
        public int? hidetimer=null;

        public string? kuarioapi = null;

        public string? mqtt = null;
        public bool qrcodelogin = false;
        public bool anonymouslogin = false;
        public bool showprintcode = false;
    }
}
