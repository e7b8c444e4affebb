/*
 * Describes one port of a print queue and answers capability questions by querying Win32 with the
 * queue name and the port name each time a property is read. Description and MonitorName come
 * instead from the system port list, and only for local queues; otherwise they are null.
 */
using System.Linq;

namespace Lorvara.Printing
{
    public class PrintQueuePort
    {
        private PrintQueue mQueue;

        private string mName;

        public PrintQueuePort(PrintQueue pq, string name)
        {
            mQueue = pq;
            mName = name;
        }

        public bool Color
        {
            get { return Win32.Win32.PrinterSupportsColor(mQueue.Name, mName); }
        }

        public bool Collate
        {
            get { return Win32.Win32.PrinterSupportsCollate(mQueue.Name, mName); }
        }

        public bool Duplex
        {
            get { return Win32.Win32.PrinterSupportsDuplex(mQueue.Name, mName); }
        }

        public bool Stapling
        {
            // Any nonzero result from the stapling query is reported as true.
            get { return Win32.Win32.PrinterStapling(mQueue.Name, mName) != 0; }
        }

        public int Copies
        {
            get { return Win32.Win32.PrinterMaxCopies(mQueue.Name, mName); }
        }

        public string[] BinNames
        {
            get { return Win32.Win32.PrinterBinNames(mQueue.Name, mName); }
        }

        public string Name
        {
            get { return mName; }
        }

        public Paper[] Papers
        {
            get { return Win32.Win32.PrinterPapers(mQueue.Name, mName); }
        }

        /// <summary>
        /// Finds this port in the system port list by exact, case-sensitive name and applies
        /// selector to it. Returns null if the queue is not local, enumeration returns null or no
        /// port matches.
        /// </summary>
        private T LocalPortInfo<T>(System.Func<EnumPort, T> selector) where T : class
        {
            if (!mQueue.IsLocal) return null;

            // The ports are enumerated again on every call, so each Description or MonitorName
            // read repeats the whole lookup.
            EnumPort[] ports = Win32.Win32.EnumPorts();
            if (ports == null) return null;

            EnumPort port = ports.FirstOrDefault(x => string.Equals(x.PortName, Name, System.StringComparison.InvariantCulture));
            if (port == null) return null;

            return selector(port);
        }

        public string Description
        {
            get { return LocalPortInfo(x => x.Description); }
        }

        public string MonitorName
        {
            get { return LocalPortInfo(x => x.MonitorName); }
        }
    }
}
