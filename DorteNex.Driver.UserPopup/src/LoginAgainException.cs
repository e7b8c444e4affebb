/*
 * Exception with no message or data; only its type carries meaning.
 */
using System;

namespace DorteNex.Driver.UserPopup
{
    public class LoginAgainException : Exception
    {
        public LoginAgainException() : base()
        {
        }
    }
}
