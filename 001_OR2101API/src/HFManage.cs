/*
 * Turns a byte array into an uppercase hex string with two digits per byte and no separator, so
 * {0x0A, 0xFF} gives "0AFF". ReaderManager uses it to build each tag's EPC text.
 */
using System;
using System.Linq;
using System.Text;

namespace OR2101API
{
    class HFManage
    {
        /// <summary>
        /// 将byte[]转化为十六进制字符组合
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
