/*
 * Marks one method with an entry point name and an ordinal number.
 */
using System;

namespace Lorvara
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class DllExportAttribute : Attribute
    {
        public String EntryPoint { get; set; }
        public Int32 Ordinal { get; set; }
    }
}
