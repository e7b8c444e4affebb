namespace Lorvara.Net
{
    /// <summary>
    /// Values of the IPP "printer-state" attribute.
    /// </summary>
    public enum IppPrinterState
    {
        IPP_PSTATE_IDLE = 3,
    }
}
