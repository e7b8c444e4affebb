/*
 * Reads resources embedded in an assembly as a stream, bytes, text, an icon or a bitmap. Each
 * overload that takes a Type uses that type's assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Lorvara
{
    public static class Resources
    {
        #region Public Static Methods
        public static Stream GetStream(Assembly resourceAssembly, String name)
            => resourceAssembly.GetManifestResourceStream(name);
        public static Stream GetStream(Type type, String name)
            => GetStream(type.Assembly, name);

        public static Byte[] GetBytes(Assembly resourceAssembly, String name)
        {
            using (var stream = Resources.GetStream(resourceAssembly, name))
            {
                var retVal = new Byte[stream.Length];
                // The array is sized from the stream's length and filled with a single Read call.
                stream.Read(retVal, 0, retVal.Length);
                return retVal;
            }
        }
        public static Byte[] GetBytes(Type type, String name)
            => GetBytes(type.Assembly, name);

        public static String GetString(Assembly resourceAssembly, String name)
        {
            // Passing true enables byte order mark detection, so resources with a mark are decoded
            // by it; without a mark the reader's UTF-8 default applies.
            using (var stream = new StreamReader(Resources.GetStream(resourceAssembly, name), true))
                return stream.ReadToEnd();
        }
        public static String GetString(Type type, String name)
            => Resources.GetString(type.Assembly, name);

        public static Icon GetIcon(Assembly resourceAssembly, String name)
        {
            using (var stream = GetStream(resourceAssembly, name))
                return new Icon(stream);
        }
        public static Icon GetIcon(Assembly resourceAssembly, String name, int width, int height)
        {
            using (var stream = GetStream(resourceAssembly, name))
                return new Icon(stream, width, height);
        }
        public static Icon GetIcon(Type type, String name)
            => GetIcon(type.Assembly, name);
        public static Icon GetIcon(Type type, String name, int width, int height)
            => GetIcon(type.Assembly, name, width, height);

        /// <summary>
        /// The stream is not disposed here, because GDI+ requires a bitmap's source stream to stay
        /// open for the bitmap's lifetime.
        /// </summary>
        public static Bitmap GetBitmap(Assembly resourceAssembly, String name)
            => new Bitmap(GetStream(resourceAssembly, name));
        public static Bitmap GetBitmap(Type type, String name)
            => new Bitmap(GetStream(type, name));
        #endregion
    }
}
