namespace Lorvara.Net
{
    /// <summary>
    /// Values of the IPP "orientation-requested" attribute.
    /// </summary>
    public enum IppOrientation
    {
        IPP_ORIENT_PORTRAIT = 3,
        IPP_ORIENT_LANDSCAPE = 4,
    }
}
