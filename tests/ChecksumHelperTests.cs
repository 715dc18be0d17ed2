/*
 * Pins ChecksumHelper results to fixed values: the standard CRC-32 check value for the ASCII
 * digits 1 to 9, resumed and ECC variants, and worked sums for the 16-bit, hex-string and XOR
 * helpers.
 */
using System.Text;
using Xunit;

namespace MCUChecksum.Tests
{
    public class ChecksumHelperTests
    {
        [Fact]
        public void Merge_Crc32AndChecksum32()
        {
            Assert.Equal(0xCBF43926u, ChecksumHelper.GetCRC32(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(3u, ChecksumHelper.GetChecksum32(new byte[] { 1, 0, 0, 0, 2, 0, 0, 0 }));
        }

        [Fact]
        public void PublicRoutines()
        {
            uint first = ChecksumHelper.GetCRC32(Encoding.ASCII.GetBytes("12345"));
            // XOR with 0xFFFFFFFF undoes the final inversion, so the seeded call resumes the CRC
            // and matches hashing all nine digits at once.
            Assert.Equal(0xCBF43926u, ChecksumHelper.GetCRC32(first ^ 0xFFFFFFFF, Encoding.ASCII.GetBytes("6789")));

            // CRC32 of 18 zero bytes; Hamming(0) is 0 and a 4-byte tail is dropped.
            Assert.Equal(0x671BCF4Du, ChecksumHelper.GetCRC32ECC(new byte[16]));
            Assert.Equal(0x671BCF4Du, ChecksumHelper.GetCRC32ECC(new byte[20]));
            Assert.Equal(0x83, ChecksumHelper.Hamming(1));

            // Little-endian words 0x0002 plus 0xFFFF give 0x10001, kept to 16 bits as 0x0001.
            Assert.Equal(0x0001, ChecksumHelper.GetChecksum16(new byte[] { 0x02, 0x00, 0xFF, 0xFF }));
            Assert.Equal(0x02, ChecksumHelper.Checksum("0102FF"));

            byte[] data = { 1, 2, 4 };
            Assert.Equal(0xF0, ChecksumHelper.XOR(0x0F));
            Assert.Equal(7, ChecksumHelper.XOR(data));
            Assert.Equal(15, ChecksumHelper.XOR(8, data));
            Assert.Equal(6, ChecksumHelper.XOR(data, 1, 2));
        }
    }
}
