/*
 * Status-code values of a response: per RFC 8011, 0x0000–0x00FF mean success, 0x0400–0x04FF client
 * errors and 0x0500–0x05FF server errors.
 */
namespace Lorvara.Net
{
    /// <summary>
    /// IPP status codes (RFC 8011).
    /// </summary>
    public enum IppStatus
    {
        IPP_STATUS_OK = 0x0000,
        IPP_STATUS_OK_IGNORED_OR_SUBSTITUTED = 0x0001,
        IPP_STATUS_OK_CONFLICTING = 0x0002,
        IPP_STATUS_ERROR_BAD_REQUEST = 0x0400,
        IPP_STATUS_ERROR_VERSION_NOT_SUPPORTED = 0x0503,
    }
}
