/*
 * Computes integrity values for firmware images: byte sums of hex-text pairs, little-endian 16-
 * and 32-bit word sums, XOR folds, a table-driven CRC-32, and a CRC-32 over the data with two
 * Hamming ECC bytes added per 16-byte block. The static constructor fills CRC32Table before any
 * member runs, and every CRC overload ends in the ranged GetCRC32. Hamming and GetCRC32ECC keep
 * their work arrays in static fields that each call overwrites.
 */
using System;
using System.Linq;

namespace MCUChecksum
{
    public class ChecksumHelper
    {
        /// <summary>
        /// One byte per bit slot: 64 data bits plus 8 parity bits, fully rewritten on each Hamming
        /// call.
        /// </summary>
        private static byte[] hamming_buffer = new byte[72];
        private static int[] power2 = new int[] { 0, 1, 2, 4, 8, 16, 32, 64 };
        /// <summary>
        /// 类型
        /// </summary>
        public enum ChecksumType
        {
            Checksum32,
            CRC32,
            CRC32ECC,
            Checksum16,
            READ,
        };

        /// <summary>
        /// 计算ISP升级文件Checksum
        /// </summary>
        /// <param name="data">4字节ASCII型的hex</param>
        /// <returns></returns>
        public static byte Checksum(string data)
        {
            byte retCheck = 0;
            // Each two characters are read as one hex byte and added modulo 256; an odd trailing
            // character is ignored, so "FF02" gives 0x01.
            for (int i = 0; i < data.Length / 2; i++)
            {
                retCheck += Convert.ToByte(data.Substring(i * 2, 2), 16);
            }
            return retCheck;
        }
 
        /// <summary>
        /// 计算16位checksum
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ushort GetChecksum16(byte[] data)
        {
            ushort sum = 0;
            for (int i = 0; i < data.Length; i += 2)
            {
                sum += BitConverter.ToUInt16(data, i);
            }
            return sum;
        } 

        /// <summary>
        /// 计算32位checksum
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static UInt32 GetChecksum32(byte[] data)
        {
            UInt32 sum = 0;
            // Sums little-endian 4-byte words modulo 2^32; the length must be a multiple of 4 or
            // the last read runs past the end.
            for (int i = 0; i < data.Length; i += 4)
            {
                sum += BitConverter.ToUInt32(data, i);
            }
            return sum;
        }
        /// <summary>
        /// 对一个字节进行取反
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static byte XOR(byte b)
        {
            // Flips every bit rather than folding data: 0x5A becomes 0xA5.
            return (byte)(b ^ 0xff);
        }

        /// <summary>
        /// 对一组数据进行XOR累加
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte XOR(byte[] data)
        {
            byte xor = data[0];
            for (int i = 1; i < data.Length; i++)
                xor ^= data[i];
            return xor;
        }

        public static byte XOR(byte b, byte[] data)
        {
            byte xor = b;
            for (int i = 0; i < data.Length; i++)
                xor ^= data[i];
            return xor;
        }

        public static byte XOR(byte[] data, int start, int length)
        {
            byte xor = data[start];
            for (int i = 1; i < length; i++)
                xor ^= data[start + i];
            return xor;
        }

        /// <summary>
        /// 计算ECC校验
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte Hamming(UInt64 data)
        {
            byte ecc;
            // Spreads the 64 data bits, lowest first, over the slots that are not in power2: data
            // bit 0 lands in slot 3, bit 1 in slot 5 and bit 4 in slot 9, since slots 0, 1, 2, 4
            // and 8 are parity.
            for (int i = 0, j = 0; i < 72; i++)
            {
                if (power2.Contains(i))
                {
                    hamming_buffer[i] = 0;  //2^n位
                }
                else
                {
                    hamming_buffer[i] = (byte)(data >> j++ & 1);
                }
            }
            //加入异或对
            for (int i = 0; i < 8; i++)
            {
                int pos = power2[i];
                //第pos位组成的异或对
                for (int j = 0; j < 72; j++)
                {
                    if (power2.Contains(j))
                        continue;
                    // Slot 0 gathers every data bit; parity slot 2^(i-1) gathers the data slots
                    // whose index has bit i-1 set, e.g. slot 5 (binary 101) feeds parity slots 1
                    // and 4.
                    if (i == 0 || ((j >> (i - 1)) % 2 == 1))
                        hamming_buffer[pos] = (byte)(hamming_buffer[pos] ^ hamming_buffer[j]);
                }
            }
            //计算第0位
            for (int i = 1; i < 8; i++)
                hamming_buffer[power2[0]] ^= hamming_buffer[power2[i]];

            //重新整理成一个Byte
            ecc = (byte)((hamming_buffer[0] << 7));
            // Slot 0 has by now also absorbed the seven check bits, so it is the parity over all
            // other slots; it goes to bit 7 and the check bits from slots 1, 2, 4 to 64 go to bits
            // 0 to 6, which never overlap, so the addition acts as a bitwise OR.
            for (int i = 1; i < 8; i++)
                ecc += (byte)(hamming_buffer[power2[i]] << (i - 1));
            return ecc;
        }

        //多项式公式
        static uint[] CRC32Table;
        /// <summary>
        /// Reflected form of the CRC-32 polynomial, matching the right-shifting, low-bit-first
        /// table built below.
        /// </summary>
        static uint polynomial = 0xEDB88320;
        static uint default_seed= 0xffffffff;

        static ChecksumHelper()
        {
            InitCRC32Table();
        }

        public static void InitCRC32Table()
        {
            CRC32Table = new uint[256];
            int i, j;
            uint crc;

            // Each entry is one byte value run through eight shift steps; for i = 128 the single
            // set bit reaches bit 0 only on the eighth step, so entry 128 equals the polynomial
            // and entry 0 is 0.
            for (i = 0; i < 256; i++)
            {
                crc = (uint)i;
                for (j = 8; j > 0; j--)
                {
                    if ((crc & 1) == 1)
                        crc = (crc >> 1) ^ polynomial;
                    else
                        crc >>= 1;
                }
                CRC32Table[i] = crc;
            }
        }

        public static uint GetCRC32(byte[] data)
        {
            return GetCRC32(default_seed, data);
        }

        public static uint GetCRC32(uint seed, byte[] data)
        {
            return GetCRC32(seed, data, 0, data.Length);
        }

        public static uint GetCRC32(uint seed, byte[] data, int start, int length)
        {
            uint crc = seed;

            for (int i = start; i < start + length; i++)
            {
                // The low byte of the running CRC XOR the input byte picks the table entry, and
                // the CRC shifts right by 8 per byte.
                crc = (crc >> 8) ^ CRC32Table[data[i] ^ ((int)crc & 0xff)];
            }
            return crc^0xffffffff; 
        }

        static byte[] crc32ecc_buffer;
        /// <summary>
        /// CRC32 with ECC（漏更新）
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static uint GetCRC32ECC(byte[] data)
        {
            // Only whole 16-byte blocks are used, each growing to 18 bytes: 40 input bytes give 2
            // blocks and a 36-byte buffer, and the last 8 bytes stay out of the CRC.
            int length = (data.Length / 16) * 18; //每16字节一个ECC校验
            if (crc32ecc_buffer == null || crc32ecc_buffer.Length != length)
            {
                crc32ecc_buffer = new byte[length];
            }

            for (int i = 0; i < data.Length / 16; i++)
            {
                Array.Copy(data, i * 16, crc32ecc_buffer, i * 18, 16);
                // Each block's two 8-byte halves are read as little-endian 64-bit values, and
                // their ECC bytes follow the block's 16 data bytes.
                UInt64 t = BitConverter.ToUInt64(data, i * 16);
                crc32ecc_buffer[i * 18 + 16] = Hamming(t);
                t = BitConverter.ToUInt64(data, i * 16 + 8);
                crc32ecc_buffer[i * 18 + 17] = Hamming(t);
            }
            return GetCRC32(crc32ecc_buffer);
        }
    }
}
