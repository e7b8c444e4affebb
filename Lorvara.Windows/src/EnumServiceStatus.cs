namespace Lorvara.Windows
{
    /// <summary>
    /// A dependent service as EnumDependentServices lists it.
    /// </summary>
    public class EnumServiceStatus
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public Win32.SERVICE_STATUS Status { get; set; }
    }
}
