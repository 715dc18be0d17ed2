/*
 * Checks that ByteHelper splits a 32-bit value into bytes in big- and little-endian order, and
 * that each Combine overload joins its arguments in the order given.
 */
using Xunit;

namespace MCUChecksum.Tests
{
    public class ByteHelperTests
    {
        [Fact]
        public void ByteOrderAndCombine()
        {
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, ByteHelper.GetBytesBigEndian(0x12345678));
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, ByteHelper.GetBytesLittleEnd(0x12345678));
            Assert.Equal(new byte[] { 1, 2, 3 }, ByteHelper.Combine(1, new byte[] { 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, ByteHelper.Combine(new byte[] { 1, 2 }, 3));
            Assert.Equal(new byte[] { 1, 2 }, ByteHelper.Combine(1, 2));
        }
    }
}
