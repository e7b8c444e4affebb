/*
 * Operation-id values sent in each request header; casting the wire's 16-bit field to this enum
 * needs no mapping.
 */
namespace Lorvara.Net
{
    /// <summary>
    /// IPP operation codes (RFC 8011).
    /// </summary>
    public enum IppOperation
    {
        IPP_OP_PRINT_JOB = 0x0002,
        IPP_OP_VALIDATE_JOB = 0x0004,
        IPP_OP_CANCEL_JOB = 0x0008,
        IPP_OP_GET_JOB_ATTRIBUTES = 0x0009,
        IPP_OP_GET_JOBS = 0x000A,
        IPP_OP_GET_PRINTER_ATTRIBUTES = 0x000B,
    }
}
