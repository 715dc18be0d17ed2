/*
 * Loads a firmware image from a .hex, .ihex or .bin file into hex_data, then on merge computes a
 * CRC-32 or 32-bit word sum over a user-given length starting at the first non-0xFF byte, and
 * stores that value and the length as two 4-byte words at a user-given address past the image end.
 * Opening a file sets hex_data, validAddress and filetype; CreatNewHex builds new_data from them,
 * and a save method writes it in the format the file was loaded in. The text box handlers keep
 * address and length as 8-digit hex multiples of 4, with the length following the address as it is
 * typed.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;


namespace MCUChecksum
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Target address of the checksum and length words, parsed from the address box on merge.
        /// </summary>
        public uint CRCAddress = 0;
        /// <summary>
        /// 1 for .hex, 2 for .bin, 3 for .ihex; merge picks the save format from it, and any value
        /// other than 1 or 2 saves as ihex.
        /// </summary>
        int filetype;
        public int Length;
        /// <summary>
        /// Whole loaded image indexed by absolute address; for hex input, bytes that no record
        /// writes are 0xFF.
        /// </summary>
        public byte[] hex_data;
        /// <summary>
        /// Image plus the 8 bytes holding checksum and length, built by CreatNewHex and handed to a
        /// save method.
        /// </summary>
        public byte[] new_data;
        public int check_type = 0;
        /// <summary>
        /// First non-0xFF offset of a hex image, 0 for a bin file; the checksum range starts here.
        /// </summary>
        public int validAddress;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void open_file_Click (object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Title = "载入Hex/Bin文件";
            ofd.Filter = "Hex Files|*.hex|iHex Files|*.ihex|Bin Files|*.bin|All Files|*.*";
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == true)
            {
                bool result = true;
                // These extensions load in any letter case. Another extension or a corrupt file is
                // refused and clears the file name, so merge asks for a file again.
                if (Path.GetExtension(ofd.FileName).ToLowerInvariant() == ".hex")
                {
                    result = OpenHex(ofd.FileName);
                    // filetype is set even when loading fails; the cleared file name is what keeps
                    // merge from running.
                    filetype = 1;
                }
                else if (Path.GetExtension(ofd.FileName).ToLowerInvariant() == ".bin")
                {
                    // OpenBin returns no status, so result stays true for a bin file.
                    OpenBin(ofd.FileName);
                    filetype = 2;
                }
                else if (Path.GetExtension(ofd.FileName).ToLowerInvariant() == ".ihex")
                {
                    result = OpenHex(ofd.FileName);
                    filetype = 3;
                }
                else
                    result = false;
                if (!result)
                {
                    MessageBox.Show("文件格式错误，载入失败");
                    filename.Text = "";
                }
                else
                    filename.Text = ofd.FileName;


            }
        }

        private bool OpenHex(string filename)
        {
            string hex = "";
            string[] hex_string;
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                StreamReader reader = new StreamReader(fileStream);

                hex = reader.ReadToEnd();
                try
                {
                    // Each piece holds one record's digits followed by its line break; the piece
                    // before the first colon is normally empty and skipped.
                    string[] lines = hex.Split(':');
                    ArrayList baseAddresses = new ArrayList();
                    ArrayList dataLines = new ArrayList();
                    foreach (string line in lines)
                    {
                        if (line != "")
                        {
                            if (line.Substring(6, 2) == "02")
                            {
                                int t = Convert.ToInt32(line.Substring(8, 4), 16) << 4;
                                baseAddresses.Add(t);
                            }
                            else if (line.Substring(6, 2) == "04")
                            {   //linear address
                                int t = Convert.ToInt32(line.Substring(8, 4), 16) << 16;
                                baseAddresses.Add(t);
                            }
                            else if (line.Substring(6, 2) == "00")
                            {
                                dataLines.Add(line);
                            }
                        }

                    }
                    hex_string = (string[])dataLines.ToArray(typeof(string));
                    int length = hex_string.Length;
                    // The image end is the address plus byte count of the last data record in file
                    // order: a final record "100100..." gives 0x100 + 0x10 = 0x110.
                    var dataEnd = Convert.ToInt32(hex_string[length - 1].Substring(2, 4), 16) + Convert.ToInt32(hex_string[length - 1].Substring(0, 2), 16);
                    // With no 02 or 04 records the object sequence is empty and Max returns null, so
                    // the size is just dataEnd.
                    var maxBaseAddress = baseAddresses.ToArray().Max();
                    // With a 04 record of 0001 the array becomes 0x10000 + 0x110 = 0x10110 bytes
                    // long.
                    var all = maxBaseAddress == null ? dataEnd : (int)maxBaseAddress + dataEnd;
                    // Bytes that no record writes keep the InitByteArray fill.
                    hex_data = HexEditHelper.InitByteArray(all, 32);
                    // The parser rereads the address records itself and also checks each record's
                    // length and checksum, which this pre-scan does not.
                    int status = HexEditHelper.HexStringToByteArray(lines, ref hex_data);
                    if (status != ConstantDefine.S_OK)
                    {
                        return false;
                    }
                    // If every byte is 0xFF, validAddress stays 0.
                    validAddress = 0;
                    // The first non-0xFF byte starts the checksum range and the left end of the
                    // range label; the right end is the last index of the array.
                    for (int i =0; i < hex_data.Length; i++)
                    {
                        if (hex_data[i] != 0xff)
                        {
                            validAddress = i;
                            break;
                        }
                    }
                    FileRange.Content = string.Format("当前文件空间范围：0x{0} ~ 0x{1}", Convert.ToString(validAddress, 16).PadLeft(8, '0').ToUpper(),Convert.ToString(all - 1, 16).PadLeft(8, '0').ToUpper());
                    return true;
                }
                catch
                {
                    // A short record, a bad hex digit or no data record at all is a format error.
                    return false;
                }
            }
        }

        private void OpenBin(string filename)
        {
            FileStream fStream = new FileStream(filename,FileMode.Open, FileAccess.Read);

            BinaryReader bReader = new BinaryReader(fStream);

            long Size = fStream.Length;
            validAddress = 0;

            // The file is taken as an image at address 0, one array byte per file byte.
            hex_data = new byte[Size];

            bReader.Read(hex_data, 0, hex_data.Length);
            fStream.Close();
            bReader.Close();
            FileRange.Content = string.Format("当前文件空间范围：0x00000000 ~ 0x{0}", Convert.ToString(Size - 1, 16).PadLeft(8, '0').ToUpper());
        }

        /// <summary>
        /// 新建HEX文件数据
        /// </summary>
        public int CreatNewHex(uint address, int length)
        {
            // Returns S_InvalidData when the length exceeds the address, S_UnEmptyData when the
            // address is not past the end of hex_data (equal to its length is refused too),
            // otherwise S_OK with new_data built.
            if (length > address)
                return ConstantDefine.S_InvalidData;    //计算长度大于当前校验地址，数据无效
            byte[] NewByte;
            // Counting starts at validAddress, so leading 0xFF bytes of a hex image are not in the
            // checksum.
            byte[] new_hex = hex_data.Skip(validAddress).ToArray<byte>();
            uint crc;
            if (address > hex_data.Length)
            {
                // A range longer than the data is padded with 0xFF, a shorter one cut: 0x100 image
                // bytes from validAddress 0 and length 0x200 give 0x100 data bytes then 0x100
                // bytes of 0xFF.
                if (length > new_hex.Length)
                {
                    NewByte = new byte[length];
                    for (int i = 0; i < NewByte.Length; i++)
                    {
                        NewByte[i] = 0xff;
                    }
                    new_hex.CopyTo(NewByte, 0);
                }
                else
                    NewByte = new_hex.Take(length).ToArray<byte>();
            }
            else
            {
                return ConstantDefine.S_UnEmptyData;    //覆盖原内容，数据有效，防止覆盖重要数据
            }

            // The CRC uses the default seed; the sum reads 4-byte little-endian words and needs a
            // length that is a multiple of 4.
            if (crc_rb.IsChecked == true)
            {
                crc = ChecksumHelper.GetCRC32(NewByte);
            }
            else
            {
                crc = ChecksumHelper.GetChecksum32(NewByte);
            }

            byte[] crc_byte = BitConverter.GetBytes(crc);
            byte[] length_byte = BitConverter.GetBytes(length);
            // Output is the whole image, 0xFF filler up to address, the checksum at address and
            // the length at address + 4, both in BitConverter order; in the example above with
            // address 0x200, new_data is 0x208 bytes.
            new_data = new byte[address + 8];
            for (int j = 0; j < new_data.Length; j++)
            {
                new_data[j] = 0xff;
            }
            hex_data.CopyTo(new_data, 0);
            crc_byte.CopyTo(new_data, address);
            length_byte.CopyTo(new_data, address + 4);
            return ConstantDefine.S_OK;
        }

        private void checksum_addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            short d;
            // Typed text that does not parse as a hex short is blocked before it reaches the box.
            if (!short.TryParse(e.Text, NumberStyles.HexNumber, null, out d))
            {
                e.Handled = true;
            }
        }

        private void checksum_addr_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The length follows the address as typed, so by default it equals the address value,
            // which passes the length check in CreatNewHex.
            checksum_length.Text= checksum_addr.Text;
        }

        private void checksum_length_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            short d;
            if (!short.TryParse(e.Text, NumberStyles.HexNumber, null, out d))
            {
                e.Handled = true;
            }
        }

        private void merge_btn_Click(object sender, RoutedEventArgs e)
        {
            #region Check
            // Checks run in order: address present, length present and nonzero, file loaded; the
            // first failure shows a message and stops.
            if (checksum_addr.Text != "")
            {
                CRCAddress = Convert.ToUInt32(checksum_addr.Text, 16);
                
            }
            else
            {
                MessageBox.Show("目标地址为空");
                return;
            }
            

            // Text such as "00000000" parses to 0 and is refused.
            if ((checksum_length.Text == "") || (Convert.ToInt32(checksum_length.Text, 16) == 0))
            {
                MessageBox.Show("数据长度不能为空并且要大于0");
                return;
            }
            else
                Length = Convert.ToInt32(checksum_length.Text, 16);

            if (filename.Text == "")
            {
                MessageBox.Show("未选择文件");
                return;
            }

            #endregion

            int result = CreatNewHex(CRCAddress, Length);
            if (result == ConstantDefine.S_UnEmptyData)
            {
                MessageBox.Show("校验和保存地址与Hex/Bin文件冲突，请重新选择地址");
                return;
            }
            else if(result == ConstantDefine.S_InvalidData)
            {
                MessageBox.Show("校验和计算长度大于存放地址，数据无效");
                return;
            }
            else
            {
                if (filetype == 1)
                {
                    result = SaveHex(new_data);
                }
                else if(filetype == 2)
                {
                    result = SaveBin(new_data);
                }
                else
                {
                    result = SaveIHex(new_data);
                }
                // A cancelled save dialog returns S_Fail, which shows no message.
                if (result == ConstantDefine.S_OK)
                {
                    MessageBox.Show("数据合并成功！文件已保存");
                }
            }
            
        }

        private int SaveHex(byte[] hex)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Title = "保存Hex文件";
            sfd.DefaultExt = ".hex";        //默认后缀名
            sfd.Filter = "Hex Files|*.hex|All Files|*.*";
            if (sfd.ShowDialog() == true)
            {
                string content;
                // The helper writes no end record, so a fixed one is appended; its 0xFF makes
                // 00+00+00+01+FF wrap to 0.
                HexEditHelper.ByteArrayToHexString(hex, out content);
                content += ":00000001FF\r\n";
                File.WriteAllText(sfd.FileName, content);
                return ConstantDefine.S_OK;
            }
            return ConstantDefine.S_Fail;
        }

        private int SaveIHex(byte[] hex)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Title = "保存Hex文件";
            sfd.DefaultExt = ".ihex";        //默认后缀名
            sfd.Filter = "IHex Files|*.ihex|All Files|*.*";
            if (sfd.ShowDialog() == true)
            {
                string content;
                // Same as the hex save but with type 02 address records from
                // ByteArrayToiHexString.
                HexEditHelper.ByteArrayToiHexString(hex, out content);
                content += ":00000001FF\r\n";
                File.WriteAllText(sfd.FileName, content);
                return ConstantDefine.S_OK;
            }
            return ConstantDefine.S_Fail;
        }

        private int SaveBin(byte[] hex)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Title = "保存Bin文件";
            sfd.DefaultExt = ".bin";        //默认后缀名
            sfd.Filter = "Bin Files|*.bin|All Files|*.*";
            if (sfd.ShowDialog() == true)
            {
                Stream stream = new FileStream(sfd.FileName, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(stream);
                // Writes new_data byte for byte, including the 0xFF filler before the checksum
                // address.
                bw.Write(hex);
                bw.Close();
                stream.Close(); 
                return ConstantDefine.S_OK;
            }
            return ConstantDefine.S_Fail;
        }

        /// <summary>
        /// 将原始数据转成hex字符串
        /// 输入:byte型，我的reader是byte型，不转化，编写相关dal的framework时不支持byte型
        /// </summary>
        /// <param name="data"></param>
        /// <returns>转换后类型</returns>
        public static int ByteArrayToHexString(byte[] data, out string hex_str)
        {
            // Unlike the HexEditHelper writer, every 0xFFFF word is dropped, not only leading
            // ones, and each closes the pending record, so blank gaps split the output into
            // separate runs.
            StringBuilder sb = new StringBuilder();
            StringBuilder hexString = new StringBuilder();

            int data_size_in_byte = 2;
            int mark = 0xFFFF;
            int datum = mark;


            List<byte> byteArray = new List<byte>();

            uint baseLinear = 0;
            int baseLinearCounter = -1;
            bool newline = false;

            for (int i = 0; i < data.Length / data_size_in_byte; i++)
            {
                int dataInt;
                if (data_size_in_byte == 2)
                    dataInt = BitConverter.ToInt16(data, i * data_size_in_byte);
                else
                    dataInt = BitConverter.ToInt32(data, i * data_size_in_byte);

                // Example: bytes 01 02 FF FF 03 04 give ":020000000102FB" then ":020004000304F3",
                // since 256 - (02+00+00+00+01+02) = 0xFB and 256 - (02+00+04+00+03+04) = 0xF3.
                if ((dataInt & mark) == datum )
                    newline = true;
                else
                {


                    if (byteArray.Count == 0)
                        baseLinear = (uint)(i * data_size_in_byte);


                    for (int k = 0; k < data_size_in_byte; k++)
                        byteArray.Add(data[i * data_size_in_byte + k]);
                    if (byteArray.Count >= ConstantDefine.HexLineBase)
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

                        // A type 04 record is emitted whenever bits 16 and up of the record
                        // address change, as in HexEditHelper.
                        int LinearAddr = (int)baseLinear / (1 << 16);
                        if (baseLinearCounter != LinearAddr)
                        {
                            string linearAddrStr =
                                "02000004" +
                                Convert.ToString(LinearAddr, 16).PadLeft(4, '0');

                            sb.Append(":");
                            sb.Append(linearAddrStr);
                            sb.Append(Convert.ToString((byte)(256 - GetChecksum(linearAddrStr)), 16).PadLeft(2, '0'));
                            sb.Append("\r\n");

                            baseLinearCounter = LinearAddr;
                        }

                        hexString.Append(Convert.ToString((int)(baseLinear % (1 << 16)), 16).PadLeft(4, '0'));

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
        private void checksum_length_LostFocus(object sender, RoutedEventArgs e)
        {
            if(checksum_length.Text != "")
            {
                int temp = Convert.ToInt32(checksum_length.Text, 16);
                // Rounds down to a multiple of 4 and shows 8 uppercase digits: "1237" becomes
                // "00001234".
                checksum_length.Text = Convert.ToString(temp / 4 * 4, 16).ToUpper().PadLeft(8, '0');
            }
        }

        private void quit_btn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void checksum_addr_LostFocus(object sender, RoutedEventArgs e)
        {
            if (checksum_addr.Text != "")
            {
                var temp = Convert.ToInt32(checksum_addr.Text, 16);
                // Same rounding for the address; the new text also fires the text-changed handler,
                // and the length ends up equal to the rounded address.
                checksum_addr.Text = Convert.ToString(temp / 4 * 4, 16).ToUpper().PadLeft(8,'0');
                checksum_length.Text = checksum_addr.Text;
            }
        }
    }
}
