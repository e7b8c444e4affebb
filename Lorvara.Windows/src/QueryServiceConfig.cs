namespace Lorvara.Windows
{
    /// <summary>
    /// A service's configuration as QueryServiceConfig reads it.
    /// </summary>
    public class QueryServiceConfig
    {
        public uint ServiceType { get; set; }
        public uint StartType { get; set; }
        public uint ErrorControl { get; set; }
        public string BinaryPathName { get; set; }
        public string LoadOrderGroup { get; set; }
        public string[] Dependencies { get; set; }
        public string ServiceStartName { get; set; }
        public string DisplayName { get; set; }
    }
}
