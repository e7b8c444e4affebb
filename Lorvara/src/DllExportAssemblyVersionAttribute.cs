/*
 * An assembly-level attribute, allowed more than once, that carries a type value plus major and
 * minor numbers.
 */
using System;

namespace Lorvara
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = true, AllowMultiple = true)]
    public class DllExportAssemblyVersionAttribute : Attribute
    {
        public DllExportAssemblyVersionAttributeType Type { get; set; }
        public UInt16 Major { get; set; }
        public UInt16 Minor { get; set; }
    }
}
