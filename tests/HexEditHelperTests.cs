/*
 * Round-trips a byte image through HexEditHelper's Intel HEX writers and parser, with data
 * straddling the 64 KiB boundary so each block needs its own address record, then checks that
 * parsing rejects bad checksums and lengths, reports overflow and applies segment bases.
 */
using System.Linq;
using Xunit;

namespace MCUChecksum.Tests
{
    public class HexEditHelperTests
    {
        const string Block0 = ":10FFF0000102030405060708090A0B0C0D0E0F1079\r\n";
        const string Block1 = ":100000001112131415161718191A1B1C1D1E1F2068\r\n";

        /// <summary>
        /// 0xFFF0 blank bytes, then 1..32 across the 64 KiB boundary.
        /// </summary>
        static byte[] Image()
        {
            byte[] image = Enumerable.Repeat((byte)0xFF, 0x10010).ToArray();
            for (int i = 0; i < 32; i++)
                image[0xFFF0 + i] = (byte)(i + 1);
            return image;
        }

        [Fact]
        public void SaveHex_WritesLinearRecordPerBlockAndReadsBack()
        {
            string hex;
            HexEditHelper.ByteArrayToHexString(Image(), out hex);
            // Only the 32 non-blank bytes are written, as two 16-byte records, each preceded by a
            // type 04 record giving upper address 0000 or 0001.
            Assert.Equal(":020000040000FA\r\n" + Block0 + ":020000040001F9\r\n" + Block1, hex);

            byte[] data = Enumerable.Repeat((byte)0xFF, 0x10010).ToArray();
            Assert.Equal(ConstantDefine.S_OK, HexEditHelper.HexStringToByteArray(hex.Split(':'), ref data));
            Assert.Equal(Image(), data);
        }

        [Fact]
        public void SaveIHex_WritesSegmentRecordOnlyAbove64K()
        {
            string hex;
            HexEditHelper.ByteArrayToiHexString(Image(), out hex);
            // The first block gets no address record and the second a type 02 segment of 0x1000,
            // that is base 0x10000.
            Assert.Equal(Block0 + ":020000021000EC\r\n" + Block1, hex);
        }

        [Fact]
        public void Open_FillsUnwrittenBytesWith0xFF()
        {
            string[] lines = ":020000040000FA\r\n:04010000DEADBEEFC3\r\n:00000001FF\r\n".Split(':');
            byte[] data = HexEditHelper.InitByteArray(0x108, 32);
            Assert.Equal(ConstantDefine.S_OK, HexEditHelper.HexStringToByteArray(lines, ref data));
            byte[] expected = Enumerable.Repeat((byte)0xFF, 0x108).ToArray();
            new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }.CopyTo(expected, 0x100);
            Assert.Equal(expected, data);
        }

        [Fact]
        public void Open_RefusesCorruptRecordsAndAppliesSegmentBase()
        {
            byte[] data = new byte[0x102];
            // Bytes 02+00+00+00+A5+5A sum to 0x101, so the valid checksum is 0xFF, not 0xFE.
            Assert.Equal(ConstantDefine.S_Fail, HexEditHelper.HexStringToByteArray(":02000000A55AFE".Split(':'), ref data));
            // The length field says three data bytes but only two follow.
            Assert.Equal(ConstantDefine.S_Fail, HexEditHelper.HexStringToByteArray(":03000000A55AFF".Split(':'), ref data));
            // Address 0x100 plus four bytes ends at 0x104, past the 0x102-byte array.
            Assert.Equal(ConstantDefine.S_Overflow, HexEditHelper.HexStringToByteArray(":04010000DEADBEEFC3".Split(':'), ref data));

            data = new byte[0x102];
            // Segment 0x0010 times 16 gives base 0x100, so the record fills 0x100 and 0x101, the
            // last two bytes.
            Assert.Equal(ConstantDefine.S_OK, HexEditHelper.HexStringToByteArray(":020000020010EC\r\n:02000000A55AFF".Split(':'), ref data));
            Assert.Equal(new byte[] { 0xA5, 0x5A }, data.Skip(0x100));
            Assert.Equal(0x100, data.Count(b => b == 0));
        }
    }
}
