/*
 * Turns a byte array into an uppercase hex string with two digits per byte and no separators, so
 * {0x0A, 0xFF} becomes "0AFF"; ReaderManager uses it for each tag's EPC.
 */
using System;
using System.Linq;
using System.Text;

namespace OR2127API
{
    class HFManage
    {
        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }
    }
}
