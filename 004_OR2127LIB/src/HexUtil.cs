/*
 * Static helpers that turn bytes into uppercase hex text and back, pack bits or little-endian
 * bytes into integers, and cut a received buffer into frames at each head byte. The frame builder
 * logs through the hex formatter. The manager packs GPIO and port flags with the bit helper and
 * builds tag-write payloads from hex text with the parser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OR2127LIB
{
    class HexUtil
    {
        /// <summary>    
        /// 把16进制字节转换为字符串  
        /// </summary>    
        /// <param name="data">需要转换的byte数组</param>    
        /// <returns>转换结果  例如{80,1,10}=>80010A </returns> 
        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder builder = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                builder.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// 将字符串转换为 byte[]
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] StrToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            // An odd digit count gets a trailing zero, so "ABC" becomes "ABC0" and yields {0xAB,
            // 0xC0}. A non-hex character makes Convert.ToByte throw.
            if ((hexString.Length % 2) != 0)
                hexString += "0";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2,2), 16);
            return returnBytes;
        }

        /// <summary>
        /// int转byte 
        /// </summary>
        /// <param name="value">int值</param>
        /// <returns></returns>
        public static byte IntToByte(int value)
        {
            byte[] b = new byte[4];
            // Only the low eight bits are returned, so 300 (0x12C) gives 0x2C.
            b[0] = (byte)(value & 0xff);
            b[1] = (byte)(value >> 8 & 0xff);
            b[2] = (byte)(value >> 16 & 0xff);
            b[3] = (byte)(value >> 24 & 0xff);
            return b[0];
        }
        /// <summary>
        /// byte[]转int
        /// </summary>
        /// <param name="src">byte[]数组</param>
        /// <param name="offset">转换的开始位置</param>
        /// <returns></returns>
        public static int BytesToInt(byte[] src, int offset)
        {
            // Reads four bytes little-endian from offset, so {0x01, 0x02, 0, 0} gives 0x0201 =
            // 513. Fewer than four bytes after offset throws.
            return (src[offset] & 0xFF)
                | ((src[offset + 1] & 0xFF) << 8)
                | ((src[offset + 2] & 0xFF) << 16)
                | ((src[offset + 3] & 0xFF) << 24);
        }
        /// <summary>
        /// byte[]转int 不够填0
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        public static int ByteArrayToInt(byte[] pc)
        {
            // Needs at least four bytes from index 0. Byte order follows the platform's
            // endianness.
            return BitConverter.ToInt32(pc, 0);
        }

        /// <summary>
        /// 获取长度
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        public static int BytesToLength(byte[] pc)
        {
            string str = ByteArrayToHexString(pc);
            // The bytes are read big-endian, and the bits above bit 10 are kept, then doubled. For
            // {0x30, 0x00}: 0x3000 >> 11 = 6, so 12.
            int value = Convert.ToInt32(str, 16) >> 11;

            return value * 2;
        }

        /// <summary>
        /// 转换BitArray 从高位开始
        /// </summary>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static int BitToInt(BitArray bit)
        {
            int result = 0;
            for (int i = bit.Count - 1; i >= 0; i--)
            {
                // Bit i adds 2 to the power i. With bits 0 and 2 set, the result is 5, the byte
                // SetGPIOMode sends for gpo1 = 1 and gpi1 = 1.
                result = bit[i] ? result + (1 << i) : result;
            }
            return result;
        }

        /// <summary>
        /// 转换BitArray 从第一位开始
        /// </summary>
        /// <param name="bit"></param>
        /// <returns></returns>
        public static int BitToIntOne(BitArray bit)
        {

            int result = 0;
            // Computes the same sum as BitToInt.
            for (int i = bit.Count - 1; i >= 0; i--)
            {
                result = bit[i] ? result + (1 << i) : result;
            }
            return result;
        }
        /// <summary>
        /// 按帧头A5拆分数据
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[][] Decode(byte[] bytes)
        {
            // Any A5 byte inside a payload or checksum also starts a new chunk, so such a frame is
            // split in two.
            List<byte>[] list = new List<byte>[bytes.Length + 1];
            // Slot 0 collects bytes before the first head. They are never returned.
            list[0] = new List<byte>();
            int index = 0;

            foreach(byte bt in bytes)
            {
                if (bt != Agreement.HEAD)
                {
                    list[index].Add(bt);
                }
                else
                {
                    index++;
                    list[index] = new List<byte>();
                    list[index].Add(Agreement.HEAD);
                }
                
            }
            // index counts the heads seen. {00, A5, 01, A5, 02} gives {A5 01} and {A5 02}. Input
            // with no head byte gives an empty array.
            byte[][] byteArray = new byte[index][];
            for (int i=0;  i< index; i++)
            {

                byteArray[i] = list[i + 1].ToArray();
            }
            return byteArray;

        }
    }
}
