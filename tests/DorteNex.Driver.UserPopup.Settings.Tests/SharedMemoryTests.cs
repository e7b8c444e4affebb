/*
 * Checks that named shared memory, created under one name and opened again by that name, shows a
 * second handle the data written through the first. It does this once as a stream and once as a
 * raw pointer. A GUID in each name keeps these mappings apart from any others.
 */
using System;
using System.Runtime.InteropServices;
using Lorvara.Windows;
using Xunit;

namespace DorteNex.Driver.UserPopup.Tests
{
    /// <summary>
    /// Named shared memory, which Mono has and .NET on Linux has not.
    /// </summary>
    public class SharedMemoryTests
    {
        [Fact]
        public void SharedMemoryStream_ShowsWhatTheOtherSideWrote()
        {
            var name = "TalvetorStream" + Guid.NewGuid().ToString("N");
            using (var writer = SharedMemoryStream.Create(name, 4096))
            using (var reader = SharedMemoryStream.Open(name))
            {
                writer.Stream.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
                writer.Stream.Flush();
                var back = new byte[4];
                Assert.Equal(4, reader.Stream.Read(back, 0, 4));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, back);
                // Only a lower bound is checked, since the opened mapping may be longer than the
                // 4096 bytes asked for.
                Assert.True(reader.Stream.Length >= 4096);
            }
        }

        [Fact]
        public unsafe void SharedMemoryPointer_ShowsWhatTheOtherSideWrote()
        {
            var name = "TalvetorPointer" + Guid.NewGuid().ToString("N");
            using (var writer = SharedMemoryPointer.Create(name, 64))
            using (var reader = SharedMemoryPointer.Open(name))
            {
                *(long*)writer.Data = 0x1122334455667788;
                Assert.Equal(0x1122334455667788, *(long*)reader.Data);
            }
        }
    }
}
