namespace DorteNex.Driver.UserPopup.Shared.Utils
{
}
