/*
 * Converts between byte images and Intel HEX text. The two writers read the image as 2-byte words,
 * drop leading 0xFFFF words, group the rest into records of up to HexLineBase bytes and emit an
 * address record when the upper 16 bits of a record's address change, type 04 in one writer and
 * type 02 in the other; neither writes an end-of-file record. HexStringToByteArray reads records
 * split on ':' back into a caller-sized array, checking each record's length and checksum.
 * GetChecksum supplies the record sums in both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;

namespace MCUChecksum
{
    /// <summary>
    /// 
    /// format: :LLAAAATTHHHHH...HHHHCC
    ///     :    start code
    ///     LL   length
    ///     AAAA address
    ///     TT   data type
    ///     HH   data range 00-255
    ///     CC   check sum
    /// type 
    ///     00 = data
    ///     01 = end of file
    ///     
    /// </summary>
    class HexEditHelper
    {
        /// <summary>
        /// 将原始数据转成hex字符串
        /// 输入:byte型，我的reader是byte型，不转化，编写相关dal的framework时不支持byte型
        /// </summary>
        /// <param name="data"></param>
        /// <returns>转换后类型</returns>
        public static int ByteArrayToHexString(byte[] data, out string hex_str)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder hexString = new StringBuilder();

            bool is_data_got = false;
            int mod = ConstantDefine.HexLineBase;
            int datum = 0;

            #region 2011-03-03 增加了按2个字节来算，也可以按4个字节(int32)来算
            int data_size_in_byte = 2;
            int mark = 0xFFFF;
            datum = mark;
            #endregion

            List<byte> byteArray = new List<byte>();
            bool newline = false;

            #region 2011-03-03

            uint baseLinear = 0;
            int baseLinearCounter = -1;

            #endregion

            // Only whole 2-byte words are read, so a trailing odd byte is never written out.
            for (int i = 0; i < data.Length / data_size_in_byte; i++)
            {
                int dataInt;
                if (data_size_in_byte == 2)
                    dataInt = BitConverter.ToInt16(data, i * data_size_in_byte);
                else
                    dataInt = BitConverter.ToInt32(data, i * data_size_in_byte);

                // FF FF reads as -1, and masking gives 0xFFFF; such words are skipped only until
                // the first other word appears, after which every word, 0xFFFF included, is kept,
                // so the output is one contiguous run.
                if ((dataInt & mark) == datum && !is_data_got)
                    newline = true;
                else
                {
                    is_data_got = true;

                    #region 2011-03-03

                    // A record's address is the byte offset of its first word, fixed when the
                    // pending list is empty.
                    if (byteArray.Count == 0)
                        baseLinear = (uint)(i * data_size_in_byte);

                    #endregion

                    for (int k = 0; k < data_size_in_byte; k++)
                        byteArray.Add(data[i * data_size_in_byte + k]);
                    // A record is flushed at 16 bytes or at the last word, whichever comes first.
                    if (byteArray.Count >= mod)
                        newline = true;
                    if (i == data.Length / data_size_in_byte - 1 && byteArray.Count > 0)
                        newline = true;
                }
                if (newline)
                {
                    if (byteArray.Count > 0)
                    {
                        hexString.Clear();
                        hexString.Append(Convert.ToString(byteArray.Count, 16).PadLeft(2, '0'));
                        #region 2011-03-03
                       
                        // Upper 16 bits of the record address; a change emits a type 04 record,
                        // e.g. offset 0x10010 gives ":020000040001F9", since 02+00+00+04+00+01 = 7
                        // and 256 - 7 = 0xF9.
                        uint LinearAddr = baseLinear / (1 << 16);
                        if (baseLinearCounter != LinearAddr)
                        {
                            string linearAddrStr = 
                                "02000004" + 
                                Convert.ToString(LinearAddr, 16).PadLeft(4, '0');

                            sb.Append(":");
                            sb.Append(linearAddrStr);
                            sb.Append(Convert.ToString((byte)(256 - GetChecksum(linearAddrStr)), 16).PadLeft(2, '0'));
                            sb.Append("\r\n");

                            baseLinearCounter = (int)LinearAddr;
                        }

                        #endregion
                        // The data record then holds the low 16 bits, type 00, the data and a
                        // two's-complement checksum, so all its bytes sum to 0 modulo 256.
                        hexString.Append(Convert.ToString(baseLinear % (1 << 16), 16).PadLeft(4, '0'));

                        hexString.Append("00");

                        foreach (byte b in byteArray)
                            hexString.Append(Convert.ToString(b, 16).PadLeft(2, '0'));

                        hexString.Append(Convert.ToString((byte)(256 - GetChecksum(hexString.ToString())), 16).PadLeft(2, '0'));

                        hexString.Append("\r\n");
                        sb.Append(":");
                        sb.Append(hexString.ToString());

                        byteArray.Clear();
                    }
                    newline = false;
                }

            }

            hex_str = sb.ToString().ToUpper();

            // Always returns S_OK.
            return ConstantDefine.S_OK;
        }

        public static int ByteArrayToiHexString(byte[] data, out string hex_str)
        {
            // Builds the same records as ByteArrayToHexString; only the address record differs,
            // being type 02 and written only for a nonzero upper part.
            StringBuilder sb = new StringBuilder();
            StringBuilder hexString = new StringBuilder();

            bool is_data_got = false;
            int mod = ConstantDefine.HexLineBase;
            int datum = 0;
            #region 2011-03-03 增加了按2个字节来算，也可以按4个字节(int32)来算
            int data_size_in_byte = 2;
            int mark = 0xFFFF;
            datum = mark;
            #endregion

            List<byte> byteArray = new List<byte>();
            bool newline = false;

            #region 2011-03-03

            uint baseLinear = 0;
            int baseLinearCounter = -1;

            #endregion

            for (int i = 0; i < data.Length / data_size_in_byte; i++)
            {
                int dataInt;
                if (data_size_in_byte == 2)
                    dataInt = BitConverter.ToInt16(data, i * data_size_in_byte);
                else
                    dataInt = BitConverter.ToInt32(data, i * data_size_in_byte);

                if ((dataInt & mark) == datum && !is_data_got)
                    newline = true;
                else
                {
                    is_data_got = true;

                    #region 2011-03-03

                    if (byteArray.Count == 0)
                        baseLinear = (uint)(i * data_size_in_byte);

                    #endregion

                    for (int k = 0; k < data_size_in_byte; k++)
                        byteArray.Add(data[i * data_size_in_byte + k]);
                    if (byteArray.Count >= mod)
                        newline = true;
                    if (i == data.Length / data_size_in_byte - 1 && byteArray.Count > 0)
                        newline = true;
                }
                if (newline)
                {
                    if (byteArray.Count > 0)
                    {
                        hexString.Clear();
                        hexString.Append(Convert.ToString(byteArray.Count, 16).PadLeft(2, '0'));

                        #region 2011-03-03

                        uint LinearAddr = baseLinear / (1 << 16);
                        if (baseLinearCounter != LinearAddr)
                        {
                            string linearAddrStr = "";
                            if (LinearAddr != 0)
                            {
                                // The value is padded on the right, so an upper part of 1 becomes
                                // "1000", which HexStringToByteArray shifts left by 4 back to
                                // 0x10000.
                                linearAddrStr =
                                "02000002" +
                                Convert.ToString(LinearAddr, 16).PadRight(4, '0');

                                sb.Append(":");
                                sb.Append(linearAddrStr);
                                sb.Append(Convert.ToString((byte)(256 - GetChecksum(linearAddrStr)), 16).PadLeft(2, '0'));
                                sb.Append("\r\n");
                            }

                            // The counter advances even when no record is written, so an upper
                            // part of 0 never emits one.
                            baseLinearCounter = (int)LinearAddr;
                        }

                        #endregion
                        hexString.Append(Convert.ToString(baseLinear % (1 << 16), 16).PadLeft(4, '0'));

                        hexString.Append("00");

                        foreach (byte b in byteArray)
                            hexString.Append(Convert.ToString(b, 16).PadLeft(2, '0'));

                        hexString.Append(Convert.ToString((byte)(256 - GetChecksum(hexString.ToString())), 16).PadLeft(2, '0'));

                        hexString.Append("\r\n");
                        sb.Append(":");
                        sb.Append(hexString.ToString());

                        byteArray.Clear();
                    }
                    newline = false;
                }

            }

            hex_str = sb.ToString().ToUpper();

            return ConstantDefine.S_OK;
        }
        /// <summary>
        /// 将hex字符串中的数据转换到byte数组中
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int HexStringToByteArray(string[] lines, ref byte[] data)
        {
            // Returns S_Fail for a malformed or badly summed record or any parse exception, and
            // S_Overflow when a data byte falls past the end of data; bytes from records already
            // applied stay written either way.
            try
            {
                bool outdata = false;

                int linearAddress = 0;
                // Starts at 1 because the lines come from splitting on ':', and element 0 is
                // whatever preceded the first colon.
                for (int i = 1; i < lines.Length; i++)
                {
                    string line = lines[i];

                    while (line.EndsWith("\r\n"))
                        line = line.Substring(0, line.Length - 2);

                    while (line.EndsWith("\n"))
                        line = line.Substring(0, line.Length - 1);

                    int size = int.Parse(line.Substring(0, 2), NumberStyles.HexNumber);

                    // A record is LL, AAAA and TT (4 bytes), LL data bytes and one checksum byte,
                    // two characters each; the end record "00000001FF" must be exactly 10
                    // characters.
                    if (line.Length != ((4 + size + 1) * 2))
                        return ConstantDefine.S_Fail;
                    //字符串加起来结果是0
                    byte check1 = GetChecksum(line.Substring(0, line.Length - 2));
                    //字符串的最后两个字符，是之前内容计算出来的校验值
                    byte check2 = Convert.ToByte(line.Substring((size + 4) * 2, 2), 16);

                    // The stored checksum plus the sum of the other bytes must wrap to 0: for
                    // "00000001FF", 1 + 0xFF = 0x100.
                    if ((byte)(check1 + check2) != 0)
                        return ConstantDefine.S_Fail;

                    switch (line.Substring(6, 2))
                    {
                        case "00":
                            {
                                int address = Convert.ToInt32(line.Substring(2, 4), 16);

                                for (int d = 0; d < size; d++)
                                {
                                    int addr = linearAddress + address + d;
                                    // An out-of-range byte stops only the current record; later
                                    // records are still parsed and S_Overflow is returned at the
                                    // end.
                                    if (addr >= data.Length)
                                    {
                                        outdata = true;
                                        break;
                                    }
                                    data[addr] = Convert.ToByte(line.Substring((4 + d) * 2, 2), 16);
                                }
                            } break;
                        case "01":  //file end
                            // Moving i past the end leaves the loop, so anything after an end
                            // record is ignored.
                            i = lines.Length; break;
                        case "04":  //linear address
                            // Type 04 sets bits 16 to 31 of the base added to later data
                            // addresses, type 02 a base of its value times 16; other record types
                            // are skipped.
                            linearAddress = (Convert.ToInt32(line.Substring(8, 4), 16) << 16); break;
                        case "02":  //segment address
                            linearAddress = (Convert.ToInt32(line.Substring(8, 4), 16) << 4); break;
                    }
                }
                if (outdata)
                    return ConstantDefine.S_Overflow;
                return ConstantDefine.S_OK;
            }
            catch
            {
                return ConstantDefine.S_Fail;
            }
        }

        /// <summary>
        /// 计算这个字符串的校验值
        /// </summary>
        public static byte GetChecksum(string data)
        {
            byte check = 0;
            for (int i = 0; i < data.Length / 2; i++)
            {
                //2个字符对应1个字节的内容
                check += Convert.ToByte(data.Substring(i * 2, 2), 16);
            }
            return check;
        }

        /// <summary>
        /// 初始化用于下载的byte数组
        /// </summary>
        /// <param name="size"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static byte[] InitByteArray(int size, int bit)
        {
            byte[] downloadByte = new byte[size];
            //对于32位就是0xff 0xff 0xff 0xff
            int val = (int)((long)Math.Pow(2, bit) - 1);

            byte hval = (byte)(val >> 8);
            byte lval = (byte)val;
            int j = 0;

            // Only the low 16 bits of val are used, low byte first; an odd size ends with a low
            // byte.
            while (j < size)
            {
                downloadByte[j++] = lval;
                if (j < size)
                    downloadByte[j++] = hval;
            }
            return downloadByte;
        }

        /// <summary>
        /// 判断字符是否可打印
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static char GetASCII(byte data)
        {
            // Only bytes 33 to 125 map to their own characters; space, control codes and 126
            // upward become '.'.
            if (data < 33 || data > 125)
                data = 46;

            return (char)data;
        }

    }
}
