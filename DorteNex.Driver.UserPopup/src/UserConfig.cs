/*
 * Login preferences: a remember-username flag, credentials, and a tick count.
 */
namespace DorteNex.Driver.UserPopup
{
    internal class UserConfig
    {
        public bool rememberusername;
        public string username;
        public string password;
        public long passwordticks;
    }
}
