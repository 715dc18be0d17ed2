/*
 * Holds the status codes returned by the hex conversion, parsing and merge routines, with success
 * as 0 and the error codes negative, the data-bytes-per-record limit used by the hex writers, and
 * three fixed integer settings.
 */
namespace MCUChecksum
{
    class ConstantDefine
    {
        #region       错误返回值
        //正常
        public const int S_OK = 0;
        //错误
        public const int S_Fail = -1;
        //中断
        public const int S_Cancelled = 1;
        //无法读取里面的参数
        public const int S_NoCheckEncrypt = -7;
        //数据溢出
        public const int S_Overflow = -2;
        //数据无效
        public const int S_InvalidData = -3;
        //数据非空
        public const int S_UnEmptyData = -4;
        #endregion

        ////不要随便改，可能导致hex文件错乱
        public const int HexLineBase = 16;
        public const int DefaultBaudRate = 7;
        public static readonly int[] SupportBaudRate = { 2400, 4800, 9600, 14400, 19200, 38400, 56000, 115200, 256000 };
        public static readonly int[] SupportTimeout = { 1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 10000 };
    }
}
