namespace Lorvara
{
    /// <summary>
    /// Which version of the assembly a DllExportAssemblyVersionAttribute gives.
    /// </summary>
    public enum DllExportAssemblyVersionAttributeType
    {
        Assembly,
        File,
        Product,
    }
}
