namespace Lorvara.Net
{
    /// <summary>
    /// Values of the IPP "print-quality" attribute.
    /// </summary>
    public enum IppQuality
    {
        IPP_QUALITY_NORMAL = 4,
    }
}
