/*
 * Builds the byte frames sent to the reader, each as a new array laid out as 0x0A, 0xFF, a length
 * byte, a command code, any parameters, then a checksum. The length byte counts every byte after
 * it, so a 6-byte frame carries 0x03 and the 19-byte SetIP frame carries 0x10. Every builder fills
 * the frame first and calls CheckSum last, because CheckSum reads all bytes but the final slot.
 * ReaderAPI sends these frames through ReaderUtil and checks the replies with the same checksum
 * rule.
 */
using System;

namespace OR2127API
{
    class Cmd
    {
        /// <summary>
        /// Gen2多标签盘存
        /// </summary>
        /// <returns></returns>
        public static byte[] Gen2MultiTagInventory()
        {
            // ReaderManager.Reader reads the reply to this frame, taking a status byte at offset 3
            // and a two-byte tag count at offsets 4 and 5.
            byte[] buffer = new byte[6];
            buffer[0] = 0x0A;
            buffer[1] = 0xFF;
            buffer[2] = 0x03;
            buffer[3] = 0x80;
            buffer[4] = 0x00;
            buffer[5] = CheckSum(buffer);
            return buffer;
        }
        /// <summary>
        /// 带框号获取盘存标签数据
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte[] GetTagData(int count)
        {
            byte[] buff = new byte[6];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x03;
            buff[3] = 0x41;
            // The cast keeps only the low byte and no range check is made, so a count of 258 is
            // sent as 2.
            buff[4] =(byte) count;
            buff[5] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// 清除标签缓存区
        /// </summary>
        /// <returns></returns>
        public static byte[] ClearIDBuffer()
        {
            byte[] buff = new byte[5];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x02;
            buff[3] = 0x44;
            buff[4] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// 停止多标签盘存
        /// </summary>
        /// <returns></returns>
        public static byte[] Gen2MultiTagInventoryStop()
        {
            byte[] buff = new byte[5];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x02;
            buff[3] = 0x81;
            buff[4] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// 读数据区
        /// </summary>
        /// <param name="add"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static byte[] Read( int add, int start,int end)
        {
            // Bytes 4 to 7 are sent as zero, and the casts cut add, start and end to their low
            // byte each, so values above 255 wrap.
            byte[] buff = new byte[12];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x09;
            buff[3] = 0x88;
            buff[4] = 0x00;
            buff[5] = 0x00;
            buff[6] = 0x00;
            buff[7] = 0x00;
            buff[8] = (byte)add;
            buff[9] = (byte)start;
            buff[10] = (byte)end;
            buff[11] = CheckSum(buff);
            return buff;
        }

        /// <summary>
        /// Only value[0] and value[1] are sent, each cut to its low byte, so value needs at least
        /// two entries or indexing throws; further entries are ignored.
        /// </summary>
        public static byte[] Write(int add, int start, int[] value)
        {
            byte[] buff = new byte[13];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x0A;
            buff[3] = 0x89;
            buff[4] = 0x00;
            buff[5] = 0x00;
            buff[6] = 0x00;
            buff[7] = 0x00;
            buff[8] = (byte)add;
            buff[9] = (byte)start;
            buff[10] = (byte)value[0];
            buff[11] = (byte)value[1];
            buff[12] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// 读取硬件/软件版本
        /// MajorVersion, MinorVersion
        /// </summary>
        /// <returns></returns>
        public static byte[] GetFirmwareVersionCmd()
        {
            byte[] buff = new byte[5];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x02;
            buff[3] = 0x22;
            buff[4] = CheckSum(buff);
            return buff;
        }

        public static byte[] GetRfPower()
        {
            byte[] buff = new byte[5];
            buff[0] = 0x0A;
            buff[1] = 0XFF;
            buff[2] = 0x02;
            buff[3] = 0x26;
            buff[4] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// 设置功率
        /// </summary>
        /// <param name="power"></param>
        /// <returns></returns>
        public static byte[] SetRfPower(int[] power)
        {
            // A null or short array yields a null frame, on which ReaderAPI.SetPower sends nothing
            // and returns null.
            if (power == null || power.Length < 4)
            {
                return null;
            }
            else
            {
                byte[] buff = new byte[9];
                buff[0] = 0x0A;
                buff[1] = 0xFF;
                buff[2] = 0x06;
                buff[3] = 0x25;
                // Convert.ToByte throws OverflowException for any value outside 0 to 255, unlike
                // the plain casts in Read and Write, so an out-of-range power fails here before
                // ReaderAPI.SetPower writes anything.
                buff[4] = Convert.ToByte(power[0]);
                buff[5] = Convert.ToByte(power[1]);
                buff[6] = Convert.ToByte(power[2]);
                buff[7] = Convert.ToByte(power[3]);
                buff[8] = CheckSum(buff);
                return buff;
            }
        }
        /// <summary>
        /// 获取IP
        /// </summary>
        /// <returns></returns>
        public static byte[] GetIP()
        {
            byte[] buff = new byte[5];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x02;
            buff[3] = 0x2B;
            buff[4] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// 设置IP
        /// </summary> 
        /// <param name="address"></param>
        /// <returns></returns>
        public static byte[] SetIP(int[] address)
        {
            // address must hold at least 12 values, each 0 to 255; a shorter array throws
            // IndexOutOfRangeException and a larger value throws OverflowException. Entries past
            // index 11 are ignored.
            byte[] buff = new byte[19];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x10;
            buff[3] = 0x2C;
            buff[4] = Convert.ToByte(address[0]);
            buff[5] = Convert.ToByte(address[1]);
            buff[6] = Convert.ToByte(address[2]);
            buff[7] = Convert.ToByte(address[3]);
            buff[8] = Convert.ToByte(address[4]);
            buff[9] = Convert.ToByte(address[5]);
            buff[10] = Convert.ToByte(address[6]);
            buff[11] = Convert.ToByte(address[7]);
            buff[12] = Convert.ToByte(address[8]);
            buff[13] = Convert.ToByte(address[9]);
            buff[14] = Convert.ToByte(address[10]);
            buff[15] = Convert.ToByte(address[11]);
            // Bytes 16 and 17 are fixed and never depend on address.
            buff[16] = 0x64;
            buff[17] = 0x00;
            buff[18] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// 设置IP生效，重新启动
        /// </summary>
        /// <returns></returns>
        public static byte[] Update()
        {
            byte[] buff = new byte[6];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x03;
            buff[3] = 0x2F;
            buff[4] = 0x05;
            buff[5] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// reSet
        /// </summary>
        /// <returns></returns>
        public static byte[] ReSet()
        {
            byte[] buff = new byte[5];
            buff[0] = 0x0A;
            buff[1] = 0xFF;
            buff[2] = 0x02;
            buff[3] = 0x21;
            buff[4] = CheckSum(buff);
            return buff;
        }
        /// <summary>
        /// Returns the two's complement of the low byte of the sum of all bytes except the last, so
        /// the whole frame, checksum included, sums to a multiple of 256. For ClearIDBuffer the
        /// bytes 0x0A, 0xFF, 0x02 and 0x44 sum to 0x14F, and the checksum is 0xB1, since 0x4F +
        /// 0xB1 = 0x100.
        /// </summary>
        public static byte CheckSum(byte[] data)
        {
            int checksum = 0;
            // The last slot is skipped because the result goes there, and it is still zero when
            // the builders call this.
            for (int i = 0; i < data.Length - 1; i++)
            {
                checksum += data[i];
            }
            // ~checksum + 1 is the negated sum, and the cast keeps only its low 8 bits.
            return (byte)(~checksum + 1);
        }
    }
}
