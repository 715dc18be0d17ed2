/*
 * Converts integers to byte arrays in a chosen byte order and builds short byte arrays by
 * prepending or appending bytes. The big-endian methods take BitConverter's host-order bytes and
 * reverse them in place with ReverseBytes, while the little-endian ones return BitConverter's
 * bytes unchanged, so both give the named order on a little-endian host.
 */
using System;
using System.Text;

namespace MCUChecksum
{
    class ByteHelper
    {
        /// <summary>
        /// reverse bytes
        /// </summary>
        /// <param name="data"></param>
        public static void ReverseBytes(byte[] data)
        {
            // Swaps mirrored pairs in place up to the midpoint, so the middle byte of an
            // odd-length array stays put: {1,2,3} becomes {3,2,1}; an empty array is left as is.
            for (int i = 0; i < data.Length / 2; i++)
            {
                byte t = data[i];
                data[i] = data[data.Length - 1 - i];
                data[data.Length - 1 - i] = t;
            }
        }

        public static byte[] GetBytesBigEndian(uint data)
        {
            byte[] retByte = BitConverter.GetBytes(data);
            // Example: on a little-endian host 0x12345678 comes back from BitConverter as 78 56 34
            // 12 and leaves here as 12 34 56 78.
            ReverseBytes(retByte);
            return retByte;
        }

        public static byte[] GetBytesBigEndian(int data)
        {
            byte[] retByte = BitConverter.GetBytes(data);
            ReverseBytes(retByte);
            return retByte;
        }

        public static byte[] GetBytesBigEndian(short data)
        {
            byte[] retByte = BitConverter.GetBytes(data);
            ReverseBytes(retByte);
            return retByte;
        }

        public static byte[] GetBytesLittleEnd(uint data)
        {
            return BitConverter.GetBytes(data);
        }

        public static byte[] GetBytesLittleEnd(int data)
        {
            return BitConverter.GetBytes(data);
        }

        public static byte[] GetBytesLittleEnd(short data)
        {
            return BitConverter.GetBytes(data);
        }

        public static byte[] Combine(byte b, byte[] data)
        {
            // Allocates a new array one byte longer and leaves the input unchanged; Combine(0xAA,
            // {1,2}) gives {0xAA,1,2}.
            byte[] newData = new byte[data.Length + 1];
            newData[0] = b;
            Array.Copy(data, 0, newData, 1, data.Length);
            return newData;
        }
        public static byte[] Combine(byte[] data, byte b)
        {
            byte[] newData = new byte[data.Length+1];
            Array.Copy(data, 0, newData, 0, data.Length);
            newData[data.Length] = b;
            return newData;
        }
        public static byte[] Combine(byte b1, byte b2)
        {
            byte[] newData = new byte[2];
            newData[0] = b1;
            newData[1] = b2;
            return newData;
        }
    }
}
