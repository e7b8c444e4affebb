namespace Lorvara.Net
{
    /// <summary>
    /// Units of an IPP resolution value.
    /// </summary>
    public enum IppUnits
    {
        IPP_RES_PER_INCH = 3,
        IPP_RES_PER_CM = 4,
    }
}
