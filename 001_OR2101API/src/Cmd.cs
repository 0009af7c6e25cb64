/*
 * Builds the byte frames sent to the reader. Each frame starts 0x0A 0xFF, then a byte counting the
 * bytes after it, then a command code, any parameters and a final CheckSum byte. For example, the
 * 6-byte inventory frame carries 0x03 because a command, a parameter and a checksum follow.
 * ReaderAPI writes these arrays through ReaderUtil.WriteData and checks replies with the same
 * checksum rule in CheckRcv. SetRfPower returns null instead of a frame when fewer than four
 * powers are given.
 */
using System;

namespace OR2101API
{
    class Cmd
    {
        /// <summary>
        /// 具有触发延时的存货盘点指令
        /// </summary>
        /// <returns></returns>
        public static byte[] Gen2MultiTagInventory()
        {
            byte[] bRet = new byte[6];
            bRet[0] = 0x0A;
            bRet[1] = 0xFF;
            bRet[2] = 0x03;
            bRet[3] = 0x80;
            bRet[4] = 0x00;
            // CheckSum sums only the first Length-1 bytes, so the frame can be passed in with its
            // checksum slot still zero and filled in place.
            bRet[5] = CheckSum(bRet);
            return bRet;
        }

        /// <summary>
        /// 获取指定数量的标签数据命令
        /// 如果不为0则返回数据中会包含指令数量个标签数据
        /// 指令数量为0表示不限数量
        /// </summary>
        /// <param name="count">指令数量</param>
        /// <returns></returns>
        public static byte[] GetTagData(int count)
        {
            byte[] bRet = new byte[6];
            bRet[0] = 0x0A;
            bRet[1] = 0xFF;
            bRet[2] = 0x03;
            bRet[3] = 0x41;
            // Only one byte is written here, so a count sent in the frame is limited to the range
            // 0–255.
            bRet[4] = (byte)count;
            bRet[5] = CheckSum(bRet);
            return bRet;
        }

        /// <summary>
        /// 清除标签号码缓冲区命令
        /// 清除所有已经读到的标签号码
        /// </summary>
        /// <returns></returns>
        public static byte[] ClearIDBuffer()
        {
            byte[] bzResult = new byte[5];
            bzResult[0] = 0x0A;
            bzResult[1] = 0xFF;
            bzResult[2] = 0x02;
            bzResult[3] = 0x44;
            bzResult[4] = CheckSum(bzResult);
            return bzResult;
        }

        /// <summary>
        /// 停止命令
        /// 主机发送停止命令后，读写器停止标签操作。
        /// 仅仅针对读标签多个标签指令
        /// </summary>
        /// <returns></returns>
        public static byte[] Gen2MultiTagInventoryStop()
        {
            byte[] bzResult = new byte[5];
            bzResult[0] = 0x0A;
            bzResult[1] = 0xFF;
            bzResult[2] = 0x02;
            bzResult[3] = 0x81;
            bzResult[4] = CheckSum(bzResult);
            return bzResult;
        }

        /// <summary>
        /// 获取固件版本命令
        /// </summary>
        /// <returns></returns>
        public static byte[] GetFirmwareVersionCmd()
        {
            byte[] bzResult = new byte[5];
            bzResult[0] = 0x0A;
            bzResult[1] = 0xFF;
            bzResult[2] = 0x02;
            bzResult[3] = 0x22;
            bzResult[4] = CheckSum(bzResult);
            return bzResult;

        }

        /// <summary>
        /// 获取射频功率的命令
        /// </summary>
        /// <returns></returns>
        public static byte[] GetRfPower()
        {
            byte[] bzResult = new byte[5];
            bzResult[0] = 0x0A;
            bzResult[1] = 0xFF;
            bzResult[2] = 0x02;
            bzResult[3] = 0x26;
            bzResult[4] = CheckSum(bzResult);
            return bzResult;
        }

        /// <summary>
        /// 设置4个端口功率
        /// </summary>
        /// <param name="power">功率数组，代表4个端口</param>
        /// <returns></returns>
        public static byte[] SetRfPower(int[] power)
        {
            // On a null return ReaderAPI.SetPower sends nothing and returns null.
            if (power == null ||
                power.Length < 4)
            {
                return null;
            }
            byte[] bzResult = new byte[9];
            bzResult[0] = 0x0A;
            bzResult[1] = 0xFF;
            bzResult[2] = 0x06;
            bzResult[3] = 0x25;
            // Convert.ToByte throws OverflowException for a power outside 0–255, so the exception
            // reaches the caller and no frame is returned. Elements after the fourth are ignored.
            bzResult[4] = Convert.ToByte(power[0]);
            bzResult[5] = Convert.ToByte(power[1]);
            bzResult[6] = Convert.ToByte(power[2]);
            bzResult[7] = Convert.ToByte(power[3]);
            bzResult[8] = CheckSum(bzResult);
            return bzResult;
        }

        /// <summary>
        /// 校验和
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte CheckSum(byte[] data)
        {
            // The last element is left out because it is the checksum slot itself.
            int length = data.Length - 1;
            int m = 0;
            for (int i = 0; i < length; i++)
            {
                m += data[i];
            }
            // This is the two's complement of the byte sum, so the whole frame sums to 0 mod 256.
            // For 0A FF 02 26 the sum is 0x131, the low byte 0x31 gives 0x100-0x31 = 0xCF, and 0A
            // FF 02 26 CF sums to 0x200.
            return (byte)(~m + 1);
        }
    }
}
