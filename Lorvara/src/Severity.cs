using System;

namespace Lorvara
{
    /// <summary>
    /// Syslog severities as flags, so a filter can combine several; SysLog maps each one to the
    /// syslog levels 0 to 7 in this order.
    /// </summary>
    [Flags]
    public enum Severity
    {
        Emergency = 0x01,
        Alert = 0x02,
        Critical = 0x04,
        Error = 0x08,
        Warning = 0x10,
        Notice = 0x20,
        Informational = 0x40,
        Debug = 0x80,
    }
}
