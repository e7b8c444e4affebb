/*
 * Wraps one print job of a queue, exposing its recorded fields read-only and reading its named
 * properties through Win32 calls that use the owning queue's handle. GetProperties lists every
 * named property and GetProperty fetches one by name. Both hand each native value to Convert,
 * which picks a typed PrintQueueJobProperty from the value's type tag. Native memory is released
 * after conversion, and a nonzero Win32 result makes either method return null rather than throw.
 * PrintQueueJobProperty holds a name, a type tag and a boxed value, and formats them with the
 * invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Lorvara.Printing
{
    public class PrintQueueJob
    {
        /// <summary>
        /// Supplies the handle that the named-property calls use.
        /// </summary>
        private PrintQueue mQueue;

        /// <summary>
        /// Every getter below reads from this record and does not query the spooler again.
        /// </summary>
        private EnumJob mJob;

        public PrintQueueJob(PrintQueue pq, EnumJob job)
        {
            mQueue = pq;
            mJob = job;
        }

        public UInt32 Id
        {
            get { return mJob.JobId; }
        }

        public string MachineName
        {
            get { return mJob.MachineName; }
        }

        public string Username
        {
            get { return mJob.Username; }
        }

        public string Document
        {
            get { return mJob.Document; }
        }

        public string DataType
        {
            get { return mJob.Datatype; }
        }

        public string StatusString
        {
            get { return mJob.StatusString; }
        }

        public UInt32 Status
        {
            get { return mJob.Status; }
        }

        public UInt32 Priority
        {
            get { return mJob.Priority; }
        }

        public UInt32 Position
        {
            get { return mJob.Position; }
        }

        public UInt32 TotalPages
        {
            get { return mJob.TotalPages; }
        }

        public DateTime Submitted
        {
            get { return mJob.Submitted; }
        }

        public unsafe PrintQueueJobProperty[] GetProperties()
        {
            UInt32 count;
            Win32.Win32.PrintNamedProperty* ptr;
            // A nonzero result is a failure and yields null, not an empty array, so callers must
            // tell the two apart.
            if (Win32.Win32.EnumJobNamedProperties(mQueue.Handle, Id, out count, (IntPtr)(&ptr)) != 0) return null;

            List<PrintQueueJobProperty> properties = new List<PrintQueueJobProperty>();
            // Entries whose type Convert does not recognize are skipped, so the result can be
            // shorter than count.
            for (var i = 0; i < count; i++)
            {
                Win32.Win32.PrintNamedProperty printProperty = ptr[i];
                // The entry is copied to a local, and the address of its value field is handed to
                // Convert.
                PrintQueueJobProperty property = Convert(Win32.Win32.SzToString(printProperty.propertyName), &printProperty.propertyValue);
                if (property != null) properties.Add(property);
            }

            // The array is freed only after every entry has been converted, because Convert reads
            // string and buffer data through pointers into it.
            Win32.Win32.FreePrintNamedPropertyArray(count, (IntPtr)(&ptr));
            return properties.ToArray();
        }

        public unsafe PrintQueueJobProperty GetProperty(string property)
        {
            Win32.Win32.PrintPropertyValue value;
            // Returns null when the call fails, so a missing property gives null and the value is
            // never freed in that case.
            if (Win32.Win32.GetJobNamedPropertyValue(mQueue.Handle, Id, property, &value) != 0) return null;
            try
            {
                return Convert(property, &value);
            }
            finally
            {
                // Runs even if Convert throws, so the native value is released on every path after
                // a successful fetch.
                Win32.Win32.FreePrintPropertyValue(&value);
            }
        }

        private unsafe PrintQueueJobProperty Convert(string name, Win32.Win32.PrintPropertyValue* ptr)
        {
            // Maps each native type tag to the matching constructor overload, which sets the Type
            // tag. For example, an Int32 value yields Type Int.
            switch (ptr->ePropertyType)
            {
                case Win32.Win32.EPrintPropertyType.kPropertyTypeString:
                    return new PrintQueueJobProperty(name, Win32.Win32.SzToString(ptr->value.propertyString));

                case Win32.Win32.EPrintPropertyType.kPropertyTypeInt32:
                    return new PrintQueueJobProperty(name, ptr->value.propertyInt32);

                case Win32.Win32.EPrintPropertyType.kPropertyTypeInt64:
                    return new PrintQueueJobProperty(name, ptr->value.propertyInt64);

                case Win32.Win32.EPrintPropertyType.kPropertyTypeByte:
                    return new PrintQueueJobProperty(name, ptr->value.propertyByte);

                case Win32.Win32.EPrintPropertyType.kPropertyTypeBuffer:
                {
                    // Copies the bytes into a managed array sized by cbBuf, so the result stays
                    // usable after the native value is freed. A cbBuf of zero gives an empty
                    // array.
                    byte[] data = new byte[ptr->value.propertyBlob.cbBuf];
                    Marshal.Copy(ptr->value.propertyBlob.pBuf, data, 0, data.Length);
                    return new PrintQueueJobProperty(name, data);
                }

                // Unrecognized types yield null, which GetProperties drops and GetProperty returns
                // as is.
                default:
                    return null;
            }
        }
    }

    public enum PrintQueueJobPropertyType
    {
        String,
        Int,
        Long,
        Byte,
        Buffer
    }

    public class PrintQueueJobProperty
    {
        /// <summary>
        /// Every public constructor routes through here, so Type always matches the overload that
        /// built the property.
        /// </summary>
        private PrintQueueJobProperty(string name, object value, PrintQueueJobPropertyType type)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public PrintQueueJobProperty(string name, string value)
            : this(name, value, PrintQueueJobPropertyType.String)
        {
        }

        public PrintQueueJobProperty(string name, int value)
            : this(name, value, PrintQueueJobPropertyType.Int)
        {
        }

        public PrintQueueJobProperty(string name, long value)
            : this(name, value, PrintQueueJobPropertyType.Long)
        {
        }

        public PrintQueueJobProperty(string name, byte value)
            : this(name, value, PrintQueueJobPropertyType.Byte)
        {
        }

        public PrintQueueJobProperty(string name, byte[] value)
            : this(name, value, PrintQueueJobPropertyType.Buffer)
        {
        }

        public string Name { get; private set; }
        public PrintQueueJobPropertyType Type { get; private set; }
        public object Value { get; private set; }

        public override string ToString()
        {
            CultureInfo info = CultureInfo.InvariantCulture;
            // Buffers print only their length, so a 512-byte value gives "Name: Data (512 bytes)".
            // A null array counts as 0.
            if (Type == PrintQueueJobPropertyType.Buffer)
            {
                byte[] data = (byte[])Value;
                return String.Format(info, "{0}: Data ({1} bytes)", Name, data != null ? data.Length : 0);
            }
            // Other values use the invariant culture so they format the same on every machine. For
            // example, a long 1234567 gives "Name: 1234567".
            return String.Format(info, "{0}: {1}", Name, Convert.ToString(Value, info));
        }
    }
}
