/*
 * Runs request/reply exchanges with the reader. Each static method builds a frame with Cmd, writes
 * it through the ReaderUtil singleton, waits 50 ms, reads the reply that has arrived, checks its
 * trailing checksum with CheckRcv and copies out the fields it needs. When no link is open,
 * ReadData returns null, and GetPower, SetPower, Gen2MultiTagInventory and GetTagData then return
 * null. On a bad checksum, GetPower and SetPower return null, GetTagData returns an empty list,
 * and Gen2MultiTagInventory returns a zeroed 3-byte array.
 */
using System;
using System.Collections.Generic;

namespace OR2101API
{
    class ReaderAPI
    {
        /// <summary>
        /// 校检是否符合协议
        /// 返回的命令数据最后位的校验和
        /// 与第一个字节到倒数第二个字节和之和的补数进行比较
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>

        static bool CheckRcv(byte[] data)
        {
            if (data == null || data.Length < 3)
            {
                return false;
            }
            int m = 0;

            for (int i = 0; i < data.Length - 1; i++)
            {
                m += data[i];
            }
            // This is the same rule as Cmd.CheckSum, so a valid reply sums to 0 mod 256 over all
            // its bytes.
            byte bRec = (byte)(~m + 1);
            if (data[data.Length - 1] == bRec)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取功率
        /// 成功返回4个字节的功率数组，失败返回null
        /// 每个端口对应一个字节的功率值
        /// </summary>
        /// <returns></returns>
        public static byte[] GetPower()
        {
            ReaderUtil.GetInstance().WriteData(Cmd.GetRfPower());
            // A serial read returns only the bytes already buffered, so without this wait it can
            // return an empty array, which CheckRcv rejects because it is shorter than 3 bytes.
            System.Threading.Thread.Sleep(50);
            byte[] buffer = ReaderUtil.GetInstance().ReadData();
            if (buffer == null)
            {
                return null;
            }
            if (CheckRcv(buffer))
            {
                byte[] buffer2 = new byte[4];
                // Bytes 4–7 of the reply hold the four port values. A reply with a valid checksum
                // but fewer than 8 bytes makes BlockCopy throw ArgumentException to the caller.
                Buffer.BlockCopy(buffer, 4, buffer2, 0, buffer2.Length);
                return buffer2;
            }
            return null;
        }

        /// <summary>
        /// 设置4个端口的功率
        /// 每个端口对应数组的一个元素
        /// 所含元素少于4个时，设置功率失败
        /// 返回1个字节的状态值
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static byte[] SetPower(int[] buffer)
        {
            byte[] frame = Cmd.SetRfPower(buffer);
            if (frame == null)
            {
                return null;
            }
            ReaderUtil.GetInstance().WriteData(frame);
            System.Threading.Thread.Sleep(50);
            byte[] org = ReaderUtil.GetInstance().ReadData();
            if (org == null)
            {
                return null;
            }
            // On a bad checksum this returns null, as GetPower does.
            byte[] buffer2 = new byte[1];
            if (CheckRcv(org))
            {
                // Reply byte 3 is the status byte, so the reply must be at least 4 bytes long.
                Buffer.BlockCopy(org, 3, buffer2, 0, buffer2.Length);
                return buffer2;
            }
            return null;
        }

        /// <summary>
        /// 具有触发延时的存货盘点指令
        /// </summary>
        /// <returns></returns>
        public static byte[] Gen2MultiTagInventory()
        {
            ReaderUtil.GetInstance().WriteData(Cmd.Gen2MultiTagInventory());
            System.Threading.Thread.Sleep(50);
            byte[] org = ReaderUtil.GetInstance().ReadData();
            if (org == null)
            {
                return null;
            }

            byte[] data = new byte[3];
            data[0] = 0x00;
            if (CheckRcv(org))
            {
                try
                {
                    // This copy confirms that the reply has at least 6 bytes (ReaderManager reads
                    // byte 3 as the status and bytes 4–5 as the count). A shorter reply returns
                    // null. With a bad checksum, the all-zero 3-byte array is returned instead,
                    // and ReaderManager rejects it because its length is not above 5.
                    Buffer.BlockCopy(org, 3, data, 0, data.Length);
                }
                catch(Exception ex)
                {
                    Console.WriteLine("Gen2MultiTagInventory {0}", ex.Message);
                    return null;
                }

                return org;
            }
            else
            {
                return data;
            }
        }

        public byte Gen2MultiTagInventoryStop()
        {
            byte[] buffer = Cmd.Gen2MultiTagInventoryStop();
            return sendCmd(buffer);
        }

        /// <summary>
        /// 返回指令的第一个字节
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private byte sendCmd(byte[] buffer)
        {
            return buffer[0];
        }

        /// <summary>
        /// 获取指定数量的标签数据
        /// 如果为0则返回0个标签数据
        /// 如果失败则返回null
        /// </summary>
        /// <param name="cnt">指令数量,0x00表示不限数量</param>
        /// <returns></returns>
        public static List<byte[]> GetTagData(int cnt)
        {
            List<byte[]> lstInfo = new List<byte[]>();
            ReaderUtil.GetInstance().WriteData(Cmd.GetTagData(cnt));
            System.Threading.Thread.Sleep(50);
            byte[] org = ReaderUtil.GetInstance().ReadData();
            if (org == null ||
                org.Length < 7)
            {
                //获取数据失败，这里不再检索返回null
                return null;
            }
            //校验和检查，确认是否错误
            if (CheckRcv(org))
            {
                //数据信息是否正确0x00成功正确
                if (org[3] == 0x00)
                {
                    int tagCount = org[4];
                    if (tagCount < 1)
                    {
                        return lstInfo;
                    }
                    byte[] buffer;
                    // The buffer drops the 5 leading bytes and the trailing checksum, so a 12-byte
                    // reply gives 6 bytes of tag records.
                    buffer = new byte[org.Length - 6];
                    Buffer.BlockCopy(org, 5, buffer, 0, buffer.Length);
                    int index = 0;
                    for (int i = 0; i < tagCount; i++)
                    {
                        try
                        {
                            // Each record is its length byte L followed by L bytes. If a record
                            // runs past the end, BlockCopy throws, the catch leaves index unmoved
                            // and every later iteration fails the same way, so the list keeps only
                            // the earlier records.
                            int arrlength = buffer[index];
                            byte[] taginfo = new byte[arrlength + 1];
                            Buffer.BlockCopy(buffer, index, taginfo, 0, taginfo.Length);
                            lstInfo.Add(taginfo);
                            // For the buffer 03 AA BB CC 01 DD, the records are [03 AA BB CC] and
                            // [01 DD], and index goes 0→4→6.
                            index += arrlength + 1;
                        }
                        catch (Exception)
                        {
                            //数组溢出
                        }
                    }
                }
            }
            return lstInfo;
        }

        /// <summary>
        /// 清除缓存中标签数据
        /// </summary>
        public static void ClearIDBuffer()
        {
            ReaderUtil.GetInstance().WriteData(Cmd.ClearIDBuffer());
            System.Threading.Thread.Sleep(50);
            // The reply is read and dropped so that it is not mixed into the next exchange's
            // reply.
            ReaderUtil.GetInstance().ReadData();
        }
    }
}
