using System;
using System.Text.RegularExpressions;

namespace OR2127LIB
{
    /// <summary>
    /// Builds the command frames sent to the reader. Every frame is HEAD, a length byte, the
    /// command byte, the payload, then one checksum byte, so a frame is always payload length plus
    /// DEFAULT_DATA_LEN bytes long.
    /// </summary>
    public class Agreement
    {
        /// <summary>
        /// Frame head byte. HexUtil.Decode splits incoming data on it.
        /// </summary>
        public const byte HEAD = 0xA5;
        /// <summary>
        /// Fixed per-frame overhead: head, length, command and checksum. An empty command is
        /// exactly these four bytes.
        /// </summary>
        public const int DEFAULT_DATA_LEN = 4;

        public const byte SET_SUCCESS = 0x01;
        public const byte SET_ERROR = 0x00;
        /// <summary>
        /// 发送指令
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] SendBytes(byte cmd, byte[] data = null)
        {
            // True when a payload was given. Both the length and the copy loop depend on it.
            bool hasData = data != null;
            // Example: a one-byte payload gives a 5-byte frame. A null payload gives 4 bytes.
            var bytesLength = hasData ? data.Length + DEFAULT_DATA_LEN : DEFAULT_DATA_LEN;
            byte[] sendBytes = new byte[bytesLength];
            sendBytes[0] = HEAD;
            // The length byte counts only the payload, not the whole frame. Both null and empty
            // payloads give a frame length of 4, so both write 0 here. The (byte) cast silently
            // wraps a payload longer than 255.
            sendBytes[1] = bytesLength == DEFAULT_DATA_LEN ? (byte)0 : (byte)data.Length;
            sendBytes[2] = cmd;

            if (hasData)
            {
                // The payload starts at index 3, right after head, length and command, and ends
                // just before the checksum slot.
                for (int i = 0; i < data.Length; i++)
                {
                    sendBytes[i + 3] = data[i];
                }
            }

            // The checksum must be computed last. The checksum slot is still 0 at this point, so
            // it adds nothing to its own sum.
            sendBytes[bytesLength - 1] = GetCheckSum(sendBytes);

            // Writes every outgoing frame to the console as space-separated hex pairs.
            Console.WriteLine("SendBytes：" + Regex.Replace(HexUtil.ByteArrayToHexString(sendBytes), ".{2}", "$0 "));

            return sendBytes;
        }

        /// <summary>
        /// 获取校验结果
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        static byte GetCheckSum(byte[] bytes)
        {

            // The sum starts at index 1, so the head byte is left out. It covers length, command,
            // payload and the still-empty checksum slot.
            int sum = 0;
            for (int i = 1; i < bytes.Length; i++)
            {
                sum += bytes[i];
            }
            // Keeps only the low 8 bits of the sum. Example: A5 00 53 gives 0x00 + 0x53 = 0x53, so
            // the frame is A5 00 53 53.
            return (byte)(sum & 0xFF);
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        /// <returns>Z【01 01】</returns>
        public static byte[] ReSetReader()
        {
            return SendBytes(0x01);
        }

        /// <summary>
        /// 恢复出厂设置
        /// </summary>
        /// <returns>Z【01 02】</returns>
        public static byte[] ReFactory()
        {
            return SendBytes(0x02);
        }
        /// <summary>
        /// 获取固件版本
        /// </summary>
        /// <returns>Z【01 03】</returns>
        public static byte[] FirmwareVersion()
        {
            return SendBytes(0x03);
        }

        /// <summary>
        /// 获取设备序列号
        /// </summary>
        /// <returns>Z【01 04】</returns>
        public static byte[] GetSerialNumber()
        {
            return SendBytes(0x04);
        }
        /// <summary>
        /// 获取设备MAC地址
        /// </summary>
        /// <returns>Z【01 05】</returns>
        public static byte[] GetMac()
        {
            return SendBytes(0x05);
        }
        /// <summary>
        /// 设置设备IP地址
        /// </summary>
        /// <param name="IP"></param>
        /// <returns>Z【04 11 nn nn nn nn】</returns>
        public static byte[] SetIP(byte[] IP)
        {
            // The IP is sent as given. Its byte count becomes the length byte.
            return SendBytes(0x11, IP);
        }
        /// <summary>
        /// 获取设备IP地址
        /// </summary>
        /// <returns>Z【01 12】</returns>
        public static byte[] GetIP()
        {
            return SendBytes(0x12);
        }

        /// <summary>
        /// 设置蜂鸣器和LED
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Z【01 13 nn】</returns>
        public static byte[] SetBuzzerLed(byte data)
        {
            return SendBytes(0x13, new byte[] { data });
        }
        /// <summary>
        /// 读取蜂鸣器和LED
        /// </summary>
        /// <returns>Z【 01 14 】</returns>
        public static byte[] GetBuzzerLed()
        {
            return SendBytes(0x14);
        }
        /// <summary>
        /// 设置GPIO状态
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Z【01 15 00】</returns>
        public static byte[] SetGPIOMode(byte data)
        {
            return SendBytes(0x15, new byte[] { data });
        }
        /// <summary>
        /// 读取GPIO状态
        /// </summary>
        /// <returns>Z【01 16】</returns>
        public static byte[] GetGPIOMode()
        {
            return SendBytes(0x16);
        }
        /// <summary>
        /// GPO控制
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Z【02 17 11】</returns>
        public static byte[] SetGPO(byte data)
        {
            return SendBytes(0x17, new byte[] { data });
        }
        /// <summary>
        /// GPI状态查询
        /// </summary>
        /// <returns>Z【01 18】</returns>
        public static byte[] GetGPI()
        {
            return SendBytes(0x18);
        }

        /// <summary>
        /// 设置功率
        /// </summary>
        /// <param name="power"></param>
        /// <returns>Z【02 21 32】</returns>
        public static byte[] SetPower(byte power)
        {
            return SendBytes(0x21, new byte[] { power });
        }
        /// <summary>
        /// 读取功率
        /// </summary>
        /// <returns>Z【01 22】</returns>
        public static byte[] GetPower()
        {
            return SendBytes(0x22);
        }
        /// <summary>
        /// 设置FastID
        /// </summary>
        /// <param name="isFastId"></param>
        /// <returns>Z【02 23 52】</returns>
        public static byte[] SetFastID(byte isFastId)
        {
            return SendBytes(0x23, new byte[] { isFastId });
        }
        /// <summary>
        /// 读取FastID
        /// </summary>
        /// <returns>Z【01 24】</returns>
        public static byte[] GetFastID()
        {
            return SendBytes(0x24);
        }

        /// <summary>
        /// 设置工作频段
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns>Z【02 25 frequency】</returns>
        public static byte[] SetFrequency(byte frequency)
        {
            return SendBytes(0x25, new byte[] { frequency });
        }
        /// <summary>
        /// 读取工作频段
        /// </summary>
        /// <returns>Z【01 26】</returns> 
        public static byte[] GetFrequency()
        {
            return SendBytes(0x26);
        }

        /// <summary>
        /// 设置工作模式
        /// </summary>
        /// <param name="mode"></param>
        /// <returns>Z【02 31 01 盘点模式】</returns>
        public static byte[] SetMode(byte mode)
        {
            return SendBytes(0x31, new byte[] { mode });
        }
        /// <summary>
        /// 读取工作模式
        /// </summary>
        /// <returns>Z【01 32】</returns>
        public static byte[] GetMode()
        {
            return SendBytes(0x32);
        }

        /// <summary>
        /// 设置Out口状态
        /// </summary>
        /// <param name="outPort"></param>
        /// <returns>Z【02 41 00 OUT状态】</returns>
        public static byte[] SetOutPort(byte outPort)
        {
            return SendBytes(0x41, new byte[] { outPort });
        }
        /// <summary>
        /// 读取Out口状态
        /// </summary>
        /// <returns>Z【01 42】</returns>
        public static byte[] GetOutPort()
        {
            return SendBytes(0x42);
        }
        /// <summary>
        /// 设置标签读取区域
        /// </summary>
        /// <param name="readArea"></param>
        /// <returns>Z【06 43 00 + readArea】</returns>
        public static byte[] SetReadArea(byte[] readArea)
        {
            // Every byte[] builder below passes the caller's array through unchanged. The caller
            // must lay out the field order the device expects, and a null array sends a frame with
            // no payload.
            return SendBytes(0x43, readArea);
        }
        /// <summary>
        /// 读取标签读取区域
        /// </summary>
        /// <returns>Z【01 44】</returns>
        public static byte[] GetReadArea()
        {
            return SendBytes(0x44);
        }

        /// <summary>
        /// 设置盘点间隔时间
        /// </summary>
        /// <param name="interval"></param>
        /// <returns>Z【02 45 interval】</returns>
        public static byte[] SetInterval(byte interval)
        {
            return SendBytes(0x45, new byte[] { interval });
        }
        /// <summary>
        /// 读取盘点间隔时间
        /// </summary>
        /// <returns>Z【01 46】</returns>
        public static byte[] GetInterval()
        {
            return SendBytes(0x46);
        }

        /// <summary>
        /// 设置输出数据过滤
        /// </summary>
        /// <param name="distinct"></param>
        /// <returns>Z【06 47 distinct + time】</returns>
        public static byte[] SetDistinct(byte[] distinct)
        {
            return SendBytes(0x47, distinct);
        }
        /// <summary>
        /// 读取输出数据过滤
        /// </summary>
        /// <returns>Z【01 48】</returns>
        public static byte[] GetDistinct()
        {
            return SendBytes(0x48);
        }
        /// <summary>
        /// 设置相同数据输出时间
        /// </summary>
        /// <param name="alarm"></param>
        /// <returns>Z【02 49 time】</returns>
        public static byte[] SetAlarm(byte alarm)
        {
            return SendBytes(0x49, new byte[] { alarm });
        }
        /// <summary>
        /// 获取相同数据输出时间
        /// </summary>
        /// <returns>Z【01 4A】</returns>
        public static byte[] GetAlarm()
        {
            return SendBytes(0x4A);
        }

        /// <summary>
        /// 数据上报
        /// </summary>
        /// <returns>Z【01 4B】</returns>
        public static byte[] DataReport()
        {
            return SendBytes(0x4B);
        }



        /// <summary>
        /// 设置盘点区域
        /// </summary>
        /// <param name="area"></param>
        /// <returns>Z【08 51 IsDistinct + invArea + addr2 + len + time + 00】</returns>
        public static byte[] SetInventoryArea(byte[] area)
        {
            return SendBytes(0x51, area);
        }
        /// <summary>
        /// 读取盘点区域
        /// </summary>
        /// <returns>Z【01 52】</returns>
        public static byte[] GetInventoryArea()
        {
            return SendBytes(0x52);
        }
        /// <summary>
        /// 开始盘点
        /// </summary>
        /// <returns>Z【01 53】</returns>
        public static byte[] OpenInventory()
        {
            return SendBytes(0x53);
        }
        /// <summary>
        /// 停止盘点
        /// </summary>
        /// <returns>Z【01 54】</returns>
        public static byte[] CloseInventory()
        {
            return SendBytes(0x54);
        }
        /// <summary>
        /// 标签读
        /// </summary>
        /// <param name="param"></param>
        /// <returns>Z【09 56 accessPassword + storageArea + start + length】</returns>
        public static byte[] ReadTag(byte[] param)
        {
            return SendBytes(0x56, param);
        }
        /// <summary>
        /// 标签写
        /// </summary>
        /// <param name="param"></param>
        /// <returns>Z【12 57 11 nn + accessPassword + taskSection + start + length + sectionData】</returns>
        public static byte[] WriteTag(byte[] param)
        {
            return SendBytes(0x57, param);
        }

        /// <summary>
        /// 标签锁定
        /// </summary>
        /// <param name="param"></param>
        /// <returns>Z【09 58 accessPassword + lockStatus】</returns>
        public static byte[] LockTag(byte[] param)
        {
            return SendBytes(0x58, param);
        }

        /// <summary>
        /// 标签销毁
        /// </summary>
        /// <param name="param"></param>
        /// <returns>Z【09 59 accessPassword + killStatus】</returns>
        public static byte[] KillTag(byte[] param)
        {
            return SendBytes(0x59, param);
        }
        /// <summary>
        /// 设置标签过滤
        /// </summary>
        /// <param name="param"></param>
        /// <returns> Z【0a 5A selectEPCParam + EPC 】</returns>
        public static byte[] SetTagFilter(byte[] param)
        {
            return SendBytes(0x5A, param);
        }

    }
}
