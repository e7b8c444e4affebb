namespace Lorvara.Net
{
    /// <summary>
    /// Values of the IPP "finishings" attribute.
    /// </summary>
    public enum IppFinishings
    {
        IPP_FINISHINGS_NONE = 3,
    }
}
